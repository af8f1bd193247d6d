/*
 * Copies the key and name text boxes into the shared AppController.store when save is clicked.
 * Nothing is validated, so empty text is stored as is.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for APISetUp.xaml
    /// </summary>
    public partial class APISetUp : Page
    {
        public APISetUp()
        {
            InitializeComponent();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            AppController.store.API_Key = tbx_key.Text;
            AppController.store.API_Name = tbx_name.Text;
        }
    }
}
