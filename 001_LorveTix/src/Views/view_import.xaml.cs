/*
 * Dialog for choosing a folder for offline data and then copying data through the page that opened
 * it. Import and export share the folder box and differ only in the flag passed to the parent's
 * CopyData, true for import and false for export. Both close the dialog after the call and refuse
 * to run while no folder is chosen.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_import.xaml
    /// </summary>
    public partial class view_import : OPage
    {
        /// <summary>
        /// The offline data page that does the copying. It is set once in the constructor.
        /// </summary>
        private view_offline_data parent;

        public view_import(view_offline_data page)
        {
            InitializeComponent();

            this.parent = page;
        }

        private void btn_source_Click(object sender, RoutedEventArgs e)
        {
            // The read-only box cannot be typed into, and it is passed to FileBrowser here.
            FileBrowser fb = new FileBrowser(tbx_folder, true);
            AppController.ShowBrowser(fb);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn_import_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder box shows a required-field message and keeps the dialog open.
            if (this.tbx_folder.Text.Length > 0)
            {
                this.parent.CopyData(this.tbx_folder.Text, true);
                Close();
            } else
                ShowMessage(message_overlay.REQUIRED, "Please select the folder first.");
        }

        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            if (this.tbx_folder.Text.Length > 0)
            {
                this.parent.CopyData(this.tbx_folder.Text, false);
                Close();
            }
            else
                ShowMessage(message_overlay.REQUIRED, "Please select the folder first.");
        }
    }
}
