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
            AppController.HideLoadingSplash();
            switch (res)
            {
                case 0:
                    ShowMessage(message_overlay.ERROR, "There was an error attempting to register the software, ensure you are connected to the Internet and try again.");
                    break;
                case 1:
                    AppController.store.Serial = tbx_serial.Text;
                    AppController.store.Free_Trial = false;
                    AppController.store.Activated = true;
                    AppController.SaveStores();

                    AppController.ShowMessage(message_overlay.SUCCESS, "");
                    AppController.main.menu.Remove(AppController.main.upgrade_menu);
                    break;
                case 2:
                    ShowMessage(message_overlay.ERROR, "The serial number you have entered has already been registered on another device.");
                    break;

                case 3:
                    ShowMessage(message_overlay.ERROR, "You have activated the maximum number of devices using this serial number.");
                    break;

                case 4:
                    ShowMessage(message_overlay.ERROR, "The serial number you have entered is not valid.");
                    break;

                default:
                    ShowMessage(message_overlay.ERROR, "There was an error attempting to register the software, ensure you are connected to the Internet and try again.");
                    break;
            }
        }
    }
}
