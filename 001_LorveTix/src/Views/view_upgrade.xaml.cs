/*
 * Registration page: a serial longer than six characters is sent for registration behind a loading
 * splash, and RegComplete receives the result code.
 */
using System.Windows;
using LorveTix.Components;
using LorveTix.AppClasses;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_upgrade.xaml
    /// </summary>
    public partial class view_upgrade : OPage
    {
        public view_upgrade()
        {
            this.InitializeComponent();
        }

        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            if (tbx_serial.Text.Length>6)
            {
                AppController.ShowLoadingSplash("Attempting to register...");
                Activation.RegisterSoftware(RegComplete, tbx_serial.Text);
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "Please enter a validate serial number.");
            }
        }

        private void RegComplete(int res)
        {
            // ShowRegistrationResult reports the outcome on this page; only when it returns true
            // is the upgrade item taken out of the main menu.
            if (Activation.ShowRegistrationResult(this, res, tbx_serial.Text))
                AppController.main.menu.Remove(AppController.main.upgrade_menu);
        }
    }
}
