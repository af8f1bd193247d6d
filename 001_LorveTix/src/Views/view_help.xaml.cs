/*
 * Dialog page that shows a caller-supplied title and body text and closes itself when its single
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorveTix.Components;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_help.xaml
    /// </summary>
    public partial class view_help : AppClasses.OPage
    {
        public view_help(string title, string text)
        {
            InitializeComponent();

            // Title and body go into one TextBlock as separate runs, and the blank line after the
            // larger title keeps the two apart.
            tbk_info.Inlines.Add(new Run { Text = title + "\r\n\r\n", FontSize = 16 });
            tbk_info.Inlines.Add(new Run { Text = text }); 

        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
