/*
 * Shows a yes/no question over the current UI and returns the answer to the caller while the UI
 * thread keeps handling messages. Show makes the control visible and loops, pumping the dispatcher
 * every 20 ms, until a button or the Y or N key calls hide. hide records the answer in _result and
 * ends the loop. The text overloads fill in the header and message before entering that loop.
 */
using LorveTix.AppClasses;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LorveTix.Components
{
    public partial class question_overlay : UserControl
    {

        public static string REQUIRED = "Required";
        public static string CONFIRM = "Confirm";
        public static string ERROR = "Error";
        public static string SUCCESS = "Success";


        /// <summary>
        /// _hideRequest is reset on each Show, so the control can be shown again. _result keeps the
        /// last answer, which Show returns if the dispatcher shuts down before a choice is made.
        /// </summary>
        bool _hideRequest = false;
        bool _result;

        public question_overlay()
        {
            InitializeComponent();
        }

        public bool Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            _hideRequest = false;
            // The next part creates a looping action that keeps the UI alive, this way all the UI threads don't hang waiting for a click in this case
            while (!_hideRequest)
            {
                // If the window is shutting down we should exit the loop
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                // Dispatch the pending messages.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => { })); 

                // 20ms delay to not hog the UI
                Thread.Sleep(20);
            }

            // Once the loop ends, the now-hidden control is made focusable and focus is requested
            // for it again.
            this.Focusable = true;

            setFocus();


            // return the input value
            return _result;
        }

        public bool Show(string Text)
        {
            this.Focusable = true;

            setFocus();

            // Passes an empty header to the two-argument overload.
            return Show("", Text);
        }
        public bool Show(string Header, string Text)
        {
            this.Focusable = true;

            setFocus();

            lbl_header.Content = Header;
            tbk_message.Text = Text;
            // The No button holds keyboard focus while the question waits for an answer.
            btn_no.Focus();
            return Show();
        }

        #region button input


        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            _result = false;
            hide();
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            _result = true;
            hide();
        }

        private void hide()
        {
            _hideRequest = true;
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Y answers yes and N answers no, the same as the buttons; other keys are ignored.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Y)
            {
                _result = true;
                hide();
            }
            else if (e.Key == Key.N)
            {
                _result = false;
                hide();
            }
        }

        private void setFocus()
        {
            // Focus is queued at Input priority rather than set directly, so it runs when the
            // dispatcher reaches that work, for example during Show's pumping loop.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                this.Focus();
            }));
        }
    }
}
