/*
 * Clicking the Done button sets the NewVersion user setting to true, persists it, then closes the
 * page.
 */
namespace LorveTix.Views
{
    using LorveTix.AppClasses;
    using System.Windows;

    /// <summary>
    /// Interaction logic for view_new.xaml
    /// </summary>
    public partial class view_new : OPage
    {
        public view_new()
        {
            InitializeComponent();
        }

        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.NewVersion = true;
            // Without this Save call the flag would stay only in memory and would not survive a
            // restart.
            Properties.Settings.Default.Save();

            Close();
        }
    }
}
