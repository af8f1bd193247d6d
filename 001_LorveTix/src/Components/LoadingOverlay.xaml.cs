/*
 * A loading overlay that counts nested Show calls and hides only after an equal number of Hide
 * calls, choosing a dark or light image from the DarkMode setting each time it is shown.
 */
using LorveTix.Properties;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Components
{
    public partial class LoadingOverlay : UserControl
    {
        /// <summary>
        /// Number of Show calls not yet matched by Hide; two Shows then one Hide leave it at 1 and
        /// the overlay visible.
        /// </summary>
        int splash_count;
        public LoadingOverlay()
        {
            InitializeComponent();
            splash_count = 0;
        }

        public void Show()
        {
            if(Settings.Default.DarkMode > 0)
            {
                img_dark.Visibility = Visibility.Visible;
                img_light.Visibility = Visibility.Collapsed;
            }
            else
            {
                img_dark.Visibility = Visibility.Collapsed;
                img_light.Visibility = Visibility.Visible;
            }
            splash_count++;
            lbl_message.Content = "Loading...";
            lbl_sub_message.Content = "Please wait";
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unlike Show(), this leaves the sub-message as it was.
        /// </summary>
        public void Show(string message)
        {
            if (Settings.Default.DarkMode > 0)
            {
                img_dark.Visibility = Visibility.Visible;
                img_light.Visibility = Visibility.Collapsed;
            }
            else
            {
                img_dark.Visibility = Visibility.Collapsed;
                img_light.Visibility = Visibility.Visible;
            }
            splash_count++;
            lbl_message.Content = message;
            this.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            // Never drops below 0, so an extra Hide just keeps the overlay collapsed.
            if (splash_count > 0)
                splash_count--;
            if (splash_count < 1)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
