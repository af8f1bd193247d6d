/*
 * Code-behind for a control whose markup holds one label named lbl_name.
 */
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Logică de interacțiune pentru AccountDisplay.xaml
    /// </summary>
    public partial class AccountDisplay : UserControl
    {
        public AccountDisplay()
        {
            // Loads the markup; lbl_name stays null until this runs.
            InitializeComponent();
        }
    }
}
