/*
 * A page that creates or removes a site listing on the remote service. Each button handler
 * validates its own form, copies the values into fields and sets function, where 0 means create
 * and 1 means remove, and then calls ActivateSOLVEREX. That method authenticates only when the
 * session is not already authenticated, then starts main_worker. DoWork dispatches on function and
 * reduces the response to a result code. RunWorkerCompleted reads that code and the same function
 * value to clear the matching form and show the outcome.
 */
using System;
using System.Windows;
using System.ComponentModel;
using LorveTix.Components;
using LorveTix.AppClasses;

namespace LorveTix.Views

{
    /// <summary>
    /// Interaction logic for view_site_tools.xaml
    /// </summary>
    public partial class view_site_tools : OPage
    {
        BackgroundWorker main_worker = null;

        /// <summary>
        /// Snapshot of the form values, taken on the UI thread so that the worker thread never
        /// reads controls.
        /// </summary>
        string op_ref;
        string name;
        string address;
        string address2;
        string city;
        string state;
        string zip;
        string iso;

        /// <summary>
        /// Selects the operation: 0 creates a listing and 1 removes one. Both DoWork and
        /// RunWorkerCompleted read it.
        /// </summary>
        int function = 0;

        public view_site_tools()
        {
            this.InitializeComponent();

            main_worker = new BackgroundWorker();
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;
        }
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            // Removal needs only a non-empty reference.
            if (tbx_remove_ref.Text.Length>0)
            {
                op_ref = tbx_remove_ref.Text;
                function = 1;

                ActivateSOLVEREX();
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "Please complete all required fields.");
            }
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (tbx_ref.Text.Length>0 && tbx_name.Text.Length>0 && tbx_add1.Text.Length>0 && tbx_postcode.Text.Length>0 && tbx_town.Text.Length>0)
            {
                op_ref = tbx_ref.Text;
                name = tbx_name.Text;
                address = tbx_add1.Text;
                address2 = tbx_add2.Text;
                city = tbx_town.Text;
                state = tbx_county.Text;
                zip = tbx_postcode.Text;
                iso = tbx_country.Text;

                function = 0;

                ActivateSOLVEREX();
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "Please complete all required fields.");
            }
        }

        async void ActivateSOLVEREX()
        {
            bool _auth = true;

            // Only need to re-authenticate if we haven't done it successfully before
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                AppController.ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                AppController.HideLoadingSplash();
            }

            // _auth stays true when the session was already authenticated, so no validation call
            // is made in that case.
            if (_auth)
            {
                // If the worker is already running, the request is dropped without a message.
                if (!main_worker.IsBusy)
                {
                    AppController.ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
                ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result codes: 0 means an exception occurred, 1 means the service returned statusCode
            // 0, and 2 means any other status.
            e.Result = 0;

            try
            {
                GARREVEL.SOLVEREX_PostResponse response = null;

                switch (function)
                {
                    case 0:
                        response = AppController.SOLVEREX_Controller.CreateSiteListing(op_ref, name, address, address2, city, state, zip, iso);
                        break;
                    case 1:
                        response = AppController.SOLVEREX_Controller.RemoveSiteListing(op_ref);
                        break;
                }

                // In debug mode each reply's status code and message are appended to
                // AppController.debug_data.
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = response.statusCode + " - " + response.statusMessage
                    });
                }

                if (response.statusCode == 0)
                {
                    e.Result = 1;
                }
                else
                    e.Result = 2;

            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. Result is always an int set by DoWork, so the cast matches.
            int result = (int)e.Result;
            AppController.HideLoadingSplash();

            if (result == 1)
            {
                // Clears only the form whose operation succeeded, leaving the other form's input
                // intact.
                switch (function)
                {
                    case 0:
                        tbx_ref.Text = "";
                        tbx_name.Text = "";
                        tbx_add1.Text = "";
                        tbx_add2.Text = "";
                        tbx_town.Text = "";
                        tbx_county.Text = "";
                        tbx_postcode.Text = "";
                        tbx_country.Text = "";
                        break;
                    case 1:
                        tbx_remove_ref.Text = "";
                        break;
                }

                ShowMessage(message_overlay.SUCCESS, "");
            }
            else
                ShowMessage(message_overlay.ERROR, "An error occurred while " + (function == 1 ? "de-" : "") + "registering the site, please try again.\r\nIf this problem persists contact the system administrator.");
        }
    }
}
