/*
 * Pairs an integer key with a WPF brush used for colour lookups.
 */
using System.Windows.Media;

namespace LorveTix.AppClasses
{
    public class ColourKey
    {
        public int value { get; set; }
        public SolidColorBrush brush { get; set; }
    }
}
