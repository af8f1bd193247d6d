using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LorveTix.Windows.Tools;

namespace LorveTix.Functions
{
    /// <summary>
    /// Opens and closes grid rows and columns with a short animation.
    /// </summary>
    public static class GridAnimate
    {
        public static void AnimateRowHeight(Grid grid, int row, double from, double to)
        {
            Animate(grid.RowDefinitions[row], RowDefinition.HeightProperty, from, to);
        }

        public static void AnimateColumnWidth(Grid grid, int column, double from, double to)
        {
            Animate(grid.ColumnDefinitions[column], ColumnDefinition.WidthProperty, from, to);
        }

        private static void Animate(DefinitionBase definition, DependencyProperty property, double from, double to)
        {
            //The end size becomes the definition's own value; the animation only plays over it
            definition.SetValue(property, new GridLength(to));
            definition.BeginAnimation(property, new GridLengthAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(250),
                FillBehavior = FillBehavior.Stop
            });
        }
    }
}
