/*
 * Lists the shared AppController.debug_data entries one per line, rebuilding the list when the
 * page loads and each time the refresh border is clicked.
 */
using LorveTix.AppClasses;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LorveTix.Views {
    /// <summary>
    /// Interaction logic for view_debug.xaml
    /// </summary>
    public partial class view_debug : OPage {
        public view_debug() {
            InitializeComponent();
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e) {
            RefreshView();
        }

        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e) {
            RefreshView();
        }

        /// <summary>
        /// Clearing first makes each refresh replace the list rather than append to it. An empty
        /// collection shows a placeholder line instead.
        /// </summary>
        private void RefreshView() {
            tbk_debug.Inlines.Clear();
            if (AppController.debug_data.Count > 0) {
                foreach (DebugData data in AppController.debug_data) {
                    // The format has minutes but no seconds, so entries logged within the same
                    // minute show the same timestamp.
                    tbk_debug.Inlines.Add(new Run(string.Format("{0:dd/MM/yyyy HH:mm}", data.Date) + " - " + data.Message + "\r\n"));
                }
            } else {
                tbk_debug.Inlines.Add(new Run("No debug data available"));
            }
        }
    }
}
