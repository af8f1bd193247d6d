/*
 * An Image that plays an animated GIF by animating its own FrameIndex dependency property from the
 * first frame to the last; each change of FrameIndex swaps Source to that decoded frame. The GIF
 * is decoded from an application pack resource named by GifSource. Playback starts when AutoStart
 * turns true, when the image becomes visible, or on a StartAnimation call, and stops when the
 * image is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace LorveTix.Components
{
    internal class GifImage : Image
    {
        /// <summary>
        /// Set once Initialize has built the decoder and the animation; StartAnimation checks it to
        /// build them on first use.
        /// </summary>
        private bool _isInitialized;
        private GifBitmapDecoder _gifDecoder;
        private Int32Animation _animation;
        public static readonly DependencyProperty FrameIndexProperty;
        public static readonly DependencyProperty AutoStartProperty;
        public static readonly DependencyProperty PlayOnceProperty;
        public static readonly DependencyProperty GifSourceProperty;

        public int FrameIndex
        {
            get => (int)GetValue(FrameIndexProperty);
            set => SetValue(FrameIndexProperty, value);
        }

        private void Initialize()
        {
            // GifSource is appended to the application pack prefix, so it must be a resource path
            // such as /Images/spinner.gif.
            _gifDecoder = new GifBitmapDecoder(new Uri("pack://application:,,," + GifSource), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            // The duration assumes 10 frames per second: 25 frames give 25 / 10 = 2 whole seconds
            // plus (2.5 - 2) * 1000 = 500 ms, so 2.5 s from frame 0 to frame 24.
            _animation = new Int32Animation(
                0, _gifDecoder.Frames.Count - 1, new Duration(
                    new TimeSpan(
                        0, 0, 0, _gifDecoder.Frames.Count / 10,
                        (int)((((double)_gifDecoder.Frames.Count / 10) - (_gifDecoder.Frames.Count / 10)) * 1000))));

            if (!PlayOnce)
                _animation.RepeatBehavior = RepeatBehavior.Forever;
            else
            {
                // In play-once mode the single iteration runs forward and then back to frame 0,
                // then stops.
                _animation.AutoReverse = true;
                _animation.RepeatBehavior = new RepeatBehavior(1);
            }
            // Shows the first frame before any animation runs.
            Source = _gifDecoder.Frames[0];

            _isInitialized = true;
        }

        static GifImage()
        {
            FrameIndexProperty =
                DependencyProperty.Register(
                    nameof(FrameIndex),
                    typeof(int),
                    typeof(GifImage),
                    new UIPropertyMetadata(0, FrameIndexPropertyChanged));

            AutoStartProperty =
                DependencyProperty.Register(
                    nameof(AutoStart),
                    typeof(bool),
                    typeof(GifImage),
                    new UIPropertyMetadata(false, AutoStartPropertyChanged));

            PlayOnceProperty =
                DependencyProperty.Register(
                    nameof(PlayOnce),
                    typeof(bool),
                    typeof(GifImage));

            GifSourceProperty =
                DependencyProperty.Register(
                    nameof(GifSource),
                    typeof(string),
                    typeof(GifImage),
                    new UIPropertyMetadata(
                        string.Empty, GifSourcePropertyChanged));

            // Tying playback to Visibility stops the frame animation while the image is hidden and
            // restarts it when the image is shown.
            VisibilityProperty.OverrideMetadata(typeof(GifImage), new FrameworkPropertyMetadata(VisibilityPropertyChanged));
        }

        private static void VisibilityPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                ((GifImage)sender).StartAnimation();
            }
            else
            {
                ((GifImage)sender).StopAnimation();
            }
        }


        private static void FrameIndexPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var gifImage = sender as GifImage;
            // Needs the decoder, so FrameIndex must not change before Initialize has run; the
            // value indexes Frames directly.
            gifImage.Source = gifImage._gifDecoder.Frames[(int)e.NewValue];
        }

        public bool AutoStart
        {
            get => (bool)GetValue(AutoStartProperty);
            set => SetValue(AutoStartProperty, value);
        }

        public bool PlayOnce
        {
            get => (bool)GetValue(PlayOnceProperty);
            set => SetValue(PlayOnceProperty, value);
        }

        private static void AutoStartPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                (sender as GifImage).StartAnimation();
        }

        public string GifSource
        {
            get => (string)GetValue(GifSourceProperty);
            set => SetValue(GifSourceProperty, value);
        }

        /// <summary>
        /// Each new GifSource rebuilds the decoder and the animation; an animation already running
        /// is not restarted.
        /// </summary>
        private static void GifSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as GifImage).Initialize();
        }

        public void StartAnimation()
        {
            if (!_isInitialized)
                Initialize();

            this.BeginAnimation(FrameIndexProperty, _animation);
        }

        public void StopAnimation()
        {
            // Passing null removes the animation, so FrameIndex returns to its base value, 0
            // unless set otherwise, and Source shows that frame.
            BeginAnimation(FrameIndexProperty, null);
        }
    }
}
