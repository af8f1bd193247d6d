/*
 * Shows one engineer account's details in a dialog and lets the user resend its activation,
 * disable it or enable it through the SOLVEREX controller. Each button sets the shared function
 * field and then calls ActivateSOLVEREX, which authenticates the session if needed before starting
 * the background worker. DoWork reads function to pick the service call, and RunWorkerCompleted
 * reads the same field to update the local account and the form. The changed flag records any
 * success, so that closing the dialog asks the parent list to search again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static GARREVEL.SOLVEREX_SLUData;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_app_user_details.xaml
    /// </summary>
    public partial class view_app_user_details : AppClasses.OPage
    {
        /// <summary>
        /// Set by every successful action and read only when the dialog closes.
        /// </summary>
        private bool changed = false;
        private view_app_users parent;
        /// <summary>
        /// The row passed in from the list; enable and disable results are written to its isEnabled
        /// and shown again through SetView.
        /// </summary>
        private GARREVEL.SOLVEREX_Engineer current_account;
        private BackgroundWorker main_worker;
        /// <summary>
        /// Picks the action: 0 resend, 1 disable, 2 enable. It is written on the UI thread before
        /// the worker starts and read by both worker handlers, so it must be set before
        /// RunWorkerAsync.
        /// </summary>
        private int function;

        public view_app_user_details(view_app_users page, GARREVEL.SOLVEREX_Engineer account)
        {
            InitializeComponent();
            this.current_account = account;
            this.parent = page;

            this.main_worker = new BackgroundWorker();
            this.main_worker.DoWork += main_worker_DoWork;
            this.main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;
        }

        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            // The list is refreshed only after a success, so closing without changes makes no
            // extra server call.
            if (changed) parent.RunSearch();
            this.Close();
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e) { SetView();  }

        /// <summary>
        /// Copies the account into the form; it runs on load and again after enable or disable, so
        /// the checkbox and button match the new state.
        /// </summary>
        private void SetView()
        {
            this.tbx_email.Text = this.current_account.email;
            this.tbx_first_name.Text = this.current_account.givenName;
            this.tbx_mobile.Text = this.current_account.phoneNumber;
            this.tbx_surname.Text = this.current_account.familyName;
            this.cb_enabled.IsChecked = this.current_account.isEnabled;
            // The label names the action the button will take, which is the opposite of the
            // current state.
            if (this.current_account.isEnabled)
                this.btn_enable.Content = "Disable Account";
            else
                this.btn_enable.Content = "Enable Account";
        }

        private void btn_resend_Click(object sender, RoutedEventArgs e)
        {
            function = 0;
            ActivateSOLVEREX();
        }

        private void btn_enable_Click(object sender, RoutedEventArgs e)
        {
            // Free-trial stores get a message and no request is sent; the resend button has no
            // such check.
            if (AppController.store.Free_Trial)
            {
                ShowMessage(Components.message_overlay.FREE, "");
            }
            else
            {
                if (this.current_account.isEnabled)
                {
                    // Only disabling asks for confirmation, and declining returns before function
                    // is changed.
                    if (!ShowQuestion(Components.question_overlay.CONFIRM, "Are you sure you wish to disable this user account?")) return;

                    function = 1;
                }
                else
                {
                    function = 2;
                }

                ActivateSOLVEREX();
            }
        }

        /// <summary>
        /// Because it is async void, the click handler returns at once. If Validate fails, an error
        /// shows and no worker starts. If the worker is still busy, the request is dropped with no
        /// message.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            bool _auth = true;

            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                HideLoadingSplash();
            }

            if (_auth)
            {
                if (!this.main_worker.IsBusy)
                {
                    ShowLoadingSplash("Loading...");
                    this.main_worker.RunWorkerAsync();
                }
            }
            else
                ShowMessage(Components.message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0; //0 = failed
            GARREVEL.SOLVEREX_PostResponse _response = null;

            try
            {
                switch (function)
                {
                    case 0:
                        _response = AppController.SOLVEREX_Controller.ResendEngineerAccount(this.current_account.email);  //Resend
                        break;

                    case 1:
                        _response = AppController.SOLVEREX_Controller.DisableEngineerAccount(this.current_account.email);  //Disable
                        break;

                    case 2:
                        _response = AppController.SOLVEREX_Controller.EnableEngineerAccount(this.current_account.email);  //Enable
                        break;
                }

                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = _response.statusCode.ToString() + " - " + _response.statusMessage,
                    });
                }

                // A status code of 0 from the service gives 1. Any other code gives 2, which
                // RunWorkerCompleted reports with the same error text as 0.
                if (_response.statusCode == 0)
                {
                    e.Result = 1; //Success
                }
                else
                    e.Result = 2;
            }
            catch (Exception)
            {
                // Any exception, whether from the service call or from the debug log entry, ends
                // as 0.
                e.Result = 0;
            }
        }

        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cast holds because DoWork sets an int first and catches every exception.
            int result = (int)e.Result;
            HideLoadingSplash();

            if (result == 1)
            {
                if (AppController.debug_mode) AppController.debug_data.Add(new AppClasses.DebugData() { Date = DateTime.Now, Message = "Function: " + function.ToString() });
                switch (function)
                {
                    case 0:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        this.changed = true;
                        break;

                    case 1:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        // The local object is updated instead of fetched again, then SetView flips
                        // the checkbox and the button label.
                        this.current_account.isEnabled = false;
                        SetView();
                        this.changed = true;
                        break;

                    case 2:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        this.current_account.isEnabled = true;
                        this.changed = true;
                        SetView();
                        break;

                    default:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        this.changed = true;
                        break;
                }
            }
            else
                ShowMessage(Components.message_overlay.ERROR, "An error occurred processing your request, please try again.");
        }
    }
}
