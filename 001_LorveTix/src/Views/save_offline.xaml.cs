/*
 * Saves the given OFL_DataStore as a ".solverex" file in AppController.offline_data, under a name
 * entered by the user and prefilled with the store's current name.
 */
using LorveTix.AppClasses;
using System;
using System.Windows;

namespace LorveTix.Views
{
    public partial class save_offline : OPage
    {
        OFL_DataStore current_store;
        public save_offline(OFL_DataStore store)
        {
            InitializeComponent();

            current_store = store;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            tbx_name.Text = current_store.Name;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // An existing file with the same name is never overwritten; the user must choose
            // another name.
            if (System.IO.File.Exists(AppController.offline_data + @"\" + tbx_name.Text + ".solverex"))
            {
                AppController.ShowMessage(Components.message_overlay.INFORMATION, "A file with this name is already saved offline, please enter a different name.");
            }
            else
            {
                try
                {
                    // The name is assigned before DataSave so the saved data carries it. If
                    // DataSave throws, the store keeps the new name anyway.
                    current_store.Name = tbx_name.Text;
                    AppController.DataSave(AppController.offline_data + @"\" + tbx_name.Text + ".solverex", current_store);
                    AppController.ShowMessage(Components.message_overlay.SUCCESS, "", this);
                }
                catch (Exception)
                {
                    AppController.ShowMessage(Components.message_overlay.ERROR, "There was an error saving the file offline, please try again.");
                }
            }
        }
    }
}
