/*
 * Holds one centered label whose content setText replaces, and the control keeps no other state.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Components
{
	/// <summary>
	/// Interaction logic for DataGridOverlayMessage.xaml
	/// </summary>
	public partial class DataGridOverlayMessage : UserControl
	{
		public DataGridOverlayMessage()
		{
			this.InitializeComponent();
		}

		public void setText(string text)
		{
			this.lbl_message.Content = text;
		}
	}
}
