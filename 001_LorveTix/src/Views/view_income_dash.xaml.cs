/*
 * Page with an empty grid whose constructor only loads its XAML, so it holds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using LorveTix.AppClasses;


namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_income_dash.xaml
    /// </summary>
    public partial class view_income_dash : Page
    {
        public view_income_dash()
        {
            InitializeComponent();
        }
    }
}
