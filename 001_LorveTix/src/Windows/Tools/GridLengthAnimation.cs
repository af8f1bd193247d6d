/*
 * Produces pixel GridLength values between From and To, so a Grid row height or column width can
 * be the target of an animation.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LorveTix.Windows.Tools
{
    /// <summary>
    /// Animates a GridLength (row height / column width) in pixels from From to To.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// From and To are dependency properties, so the copy that Freezable makes through
        /// CreateInstanceCore carries them over.
        /// </summary>
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(double), typeof(GridLengthAnimation));
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(double), typeof(GridLengthAnimation));

        public double From
        {
            get { return (double)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double To
        {
            get { return (double)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double progress = animationClock.CurrentProgress.Value;
            // Progress runs from 0 to 1: From 0, To 200 at progress 0.25 gives 50 pixels. The
            // default origin and destination are ignored, so From and To must both be set.
            return new GridLength(From + (To - From) * progress);
        }
    }
}
