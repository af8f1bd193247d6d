/*
 * Navigates the overlay's frame to a page, optionally setting the page's resize flag, and makes
 * the overlay visible; Close only hides it again.
 */
using LorveTix.AppClasses;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Логика взаимодействия для DialogOverlay.xaml
    /// </summary>
    public partial class DialogOverlay : UserControl
    {
        public DialogOverlay()
        {
            InitializeComponent();
        }

        public void ShowDialog(OPage page)
        {
            page.ParentOverlay = this;
            dialog_frame.Navigate(page);
            this.Visibility = Visibility.Visible;
        }


        public void ShowDialog(OPage page, bool resize)
        {
            page.ParentOverlay = this;
            // Only the overloads with a bool set EnableResize; the one-argument overload leaves
            // the page's existing value unchanged.
            page.EnableResize = resize;
            dialog_frame.Navigate(page);
            this.Visibility = Visibility.Visible;
        }

        public void ShowDialog(OPage page, bool popout, bool resize )
        {
            page.ParentOverlay = this;
            page.EnableResize = resize;
            dialog_frame.Navigate(page);
            this.Visibility = Visibility.Visible;
        }
        public void Close()
        {
            // The frame keeps its current page until the next ShowDialog navigates to another one.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
