/*
 * Lets background work drive the overlay's caption and progress bar by queuing every change onto
 * the control's Dispatcher thread with BeginInvoke. The count and max fields are therefore only
 * read and written on that thread, and the queued updates run in call order, so SetupBar must be
 * called before any UpdateBar.
 */
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Interaction logic for ProgressOverlay.xaml
    /// </summary>
    public partial class ProgressOverlay : UserControl
    {
        private int count;
        private int max;

        public ProgressOverlay()
        {
            InitializeComponent();
        }

        public void SetupBar(int size)
        {
            SimpleDelegate simpleDelegate = () =>
            {
                max = size;
                count = 0;
                pbar.Value = 0;
                pbar.Maximum = size;
            };

            Dispatcher.BeginInvoke(simpleDelegate);
        }

        public void SetText(string s)
        {
            SimpleDelegate simpleDelegate = () =>
            {
                loadingOverlay_description.Text = s;
            };

            Dispatcher.BeginInvoke(simpleDelegate);
        }

        public void UpdateBar()
        {
            SimpleDelegate simpleDelegate = () =>
            {
                // Wraps at the maximum, so with a size of 3 the successive values are 1, 2, 3, 0,
                // 1.
                if (count == max)
                    count = 0;
                else
                    count++;

                pbar.Value = count;
            };

            Dispatcher.BeginInvoke(simpleDelegate);
        }

        private delegate void SimpleDelegate();
    }
}
