/*
 * Shows a message box over a half-transparent backdrop, choosing its text and layout from the
 * header string passed to Show. A success header shows an image box and starts a two-second timer
 * whose tick runs Close. Close and the Done button both hide the control and close the OPage
 * remembered from the last Show call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorveTix.AppClasses;

namespace LorveTix.Components
{
	///<summary>
	/// Interaction logic for message_overlay.xaml
	///</summary>
	public partial class message_overlay : UserControl
	{
		public message_overlay()
		{
			this.InitializeComponent();
		}

		public static string INFORMATION = "Information";
		public static string REQUIRED = "Required";
		public static string ERROR = "Error";
		public static string SUCCESS = "Success";
		public static string NULL = "Load Error";
		public static string FREE = "Free Version";


		public void Show(string message)
		{
			this.Show("Info", message, null);
		}

		public void Show(string header ,string message)
		{
			this.Show(header, message, null);
		}

		/// <summary>
		/// Every call first restores the default layout, so a success display does not leave the
		/// text or button hidden for the next message. Headers are matched by string value, and a
		/// success header ignores message entirely.
		/// </summary>
		public void Show(string header, string message, OPage page)
		{
			this.CancelTimer();
			this.bdr_image.Visibility = Visibility.Hidden;
			this.tbk_message.Visibility = Visibility.Visible;
			this.btn_done.Visibility = Visibility.Visible;
			this.box_grid.Margin = new Thickness(20);
			// The page is replaced on each call, so passing null means closing the overlay leaves
			// any page open.
			if (page != null) this.parent_page = page;
			else this.parent_page = null;
			this.lbl_header.Content = header;
			if (header == NULL)
			{
				this.tbk_message.Text = "There was an error loading the data.\r\nThis may have been due to a connection drop, please try again.\r\nIf the problem persists please contact support.";
			}
			else if (header == SUCCESS)
			{
				this.tbk_message.Text = "Success";
				this.btn_done.Visibility = Visibility.Hidden;
				this.tbk_message.Visibility = Visibility.Hidden;
				this.bdr_image.Visibility = Visibility.Visible;
				this.box_grid.Margin = new Thickness(40);
				this.SetTimer();
			}
			else if (header == FREE)
			{
				this.tbk_message.Text = "This function is not available in the free version.\r\nPlease purchase a licence to enable this feature.";
			}
			else
			{
				this.tbk_message.Text = message;
			}
			this.Visibility = Visibility.Visible;
		}


		private void btn_done_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;
			if (this.parent_page != null)
			{
				this.parent_page.Close();
			}
		}


		//Close the cross-page message
		public void Close()
		{
	        // Stopping the timer keeps a pending success tick from closing again after a manual
	        // close.
	        this.CancelTimer();
			this.Visibility = Visibility.Hidden;
	        if (this.parent_page != null) this.parent_page.Close();
	    }














        private DispatcherTimer CloseTimer;
        private EventHandler _tick;
        private OPage parent_page;


        #region Timer

	    /// <summary>
	    /// The timer is created once and reused, and the handler added here is removed again by
	    /// CancelTimer, keeping one subscription per success display.
	    /// </summary>
	    private void SetTimer()
	    {
	        if (this.CloseTimer == null)
	        {
	            this.CloseTimer = new DispatcherTimer();
	            this._tick = new EventHandler(this.Timer_Tick);
	        }
	        this.CloseTimer.Tick += this._tick;
	        this.CloseTimer.Interval = new TimeSpan(0, 0, 2);
	        this.CloseTimer.Start();
	    }

	    private void CancelTimer()
	    {
	        if (this.CloseTimer != null)
	        {
	            if (this.CloseTimer.IsEnabled)
	            {
	                this.CloseTimer.Stop();
	            }
	            this.CloseTimer.Tick -= this._tick;
	        }
	    }

	    /// <summary>
	    /// Fires once, because Close cancels the timer before hiding the overlay.
	    /// </summary>
	    private void Timer_Tick(object sender, EventArgs e)
	    {
	        this.Close();
	    }
        #endregion Timer
    }
}
