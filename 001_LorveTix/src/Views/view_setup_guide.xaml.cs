/*
 * A first-run setup wizard page that moves the user through main_tab by setting SelectedIndex
 * rather than by tab headers. It offers three paths: paid serial registration, free-account
 * registration through a BackgroundWorker, and validation of remote service credentials in a
 * simple or an advanced form. Shared application state lives in AppController.store, and the
 * credential fields are written there only after validation succeeds. The last step saves the
 * stores and starts the tour. Tab 2 follows either registration, tab 3 holds the advanced
 * credential inputs, and tab 4 follows successful validation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;
using LorveTix.Components;
using LorveTix.AppClasses;
using LorveTix.Functions;
using System.Windows.Controls;
using LorveTix.Properties;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_setup_guide.xaml
    /// </summary>
    public partial class view_setup_guide : OPage
    {
        /// <summary>
        /// Stays false until OPage_Loaded finishes, so setting cb_theme.IsChecked during load does
        /// not trigger a theme change through cb_theme_Checked.
        /// </summary>
        bool loaded = false;

        /// <summary>
        /// The worker runs on a pool thread and cannot read controls, so name, email and company
        /// are copied from the text boxes on the UI thread before RunWorkerAsync.
        /// </summary>
        BackgroundWorker register_worker = null;
        string name;
        string email;
        string company;

        public view_setup_guide()
        {
            this.InitializeComponent();

            register_worker = new BackgroundWorker();
            register_worker.DoWork += Register_worker_DoWork;
            register_worker.RunWorkerCompleted += Register_worker_RunWorkerCompleted;
        }

        private void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            if (ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to exit before completing setup?"))
            {
                AppController.main.Close();
            }
        }

        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            // A serial of 7 or more characters is sent; one of 6 or fewer only shows the prompt.
            // Registration is asynchronous and reports back through RegComplete with an integer
            // result code.
            if (tbx_serial.Text.Length>6)
            {
                AppController.ShowLoadingSplash("Attempting to register...");
                Activation.RegisterSoftware(RegComplete, tbx_serial.Text);
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "Please enter a validate serial number.");
            }
        }

        private void RegComplete(int res)
        {
            // ShowRegistrationResult presents the outcome and returns whether to advance; only a
            // true result moves the wizard to tab 2.
            if (Activation.ShowRegistrationResult(this, res, tbx_serial.Text))
                main_tab.SelectedIndex = 2;
        }

        private void btn_validate_Click(object sender, RoutedEventArgs e)
        {
            ActivateSOLVEREX();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // SaveStores signals success only by returning 1; any other value shows the error and
            // the tour does not start.
            if (AppController.SaveStores() == 1)
            {
                ShowMessage(message_overlay.SUCCESS, "", this);

                AppController.StartTour();
            } else
            {
                ShowMessage(message_overlay.ERROR, "There was an error setting up your software, please try again. If the problem persists please contact support.");
            }
        }

        private void cb_theme_Checked(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                // IsChecked is a nullable bool, so both null and false map to theme 0 and only
                // true maps to 1.
                ThemeManager.ChangeTheme(cb_theme.IsChecked == true ? 1 : 0);
            }
        }

        /// <summary>
        /// Runs on the UI thread as async void; awaiting Validate keeps the window responsive while
        /// the splash is shown. Each call builds a new controller and replaces the previous
        /// AppController.SOLVEREX_Controller, even if validation later fails.
        /// </summary>
        async void ActivateSOLVEREX()
        {
            bool _auth = true;
            string user;
            string pass;

            // AdvancedSetup is set by cb_advanced_Checked. In this branch the URL, client and pool
            // go into the store before validation, so they remain even when validation fails.
            if (AppController.store.AdvancedSetup)
            {
                user = tbx_name_adv.Text;
                pass = tbx_pass_adv.Text;

                AppController.store.API_URL = tbx_url.Text;
                AppController.store.API_Client = tbx_client.Text;
                AppController.store.API_Pool = tbx_pool.Text;

                AppController.SOLVEREX_Controller = new GARREVEL.SOLVEREXController(user, pass, AppController.store.API_Pool, AppController.store.API_Client, AppController.store.API_URL);
            } else
            {
                user = tbx_name.Text;
                pass = tbx_pass.Text;

                AppController.SOLVEREX_Controller = new GARREVEL.SOLVEREXController(user, pass);
            }

            ShowLoadingSplash("Contacting SOLVEREX...");
            // The initial true in _auth is always overwritten here, because this method validates
            // on every call.
            _auth = await AppController.SOLVEREX_Controller.Validate();
            HideLoadingSplash();


            if (_auth)
            {
                // Only write to store if successful
                AppController.store.API_Name = user;
                AppController.store.API_Key = pass;
                
                // Both flags are set together and only on success.
                AppController.store.API_Configured = true;
                AppController.store.Set_Up = true;

                main_tab.SelectedIndex = 4;
            }
            else
                ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // loaded is still false here, so this assignment does not fire a theme change.
            cb_theme.IsChecked = Settings.Default.DarkMode == 1;
            if (AppController.store.Serial != null)
                tbx_serial.Text = AppController.store.Serial;

            loaded = true;
        }

        private void btn_free_Click(object sender, RoutedEventArgs e)
        {
            main_tab.SelectedIndex = 1;
        }

        private void btn_free_continue_Click(object sender, RoutedEventArgs e)
        {
            if (tbx_free_name.Text.Length>2)
            {
                if (tbx_free_email.Text.Contains('.') && tbx_free_email.Text.Contains('@') && tbx_free_email.Text.Length>4)
                {
                    // A click while a registration is already running is ignored without any
                    // message.
                    if (!register_worker.IsBusy)
                    {
                        name = tbx_free_name.Text;
                        email = tbx_free_email.Text;
                        company = tbx_free_company.Text;

                        AppController.ShowLoadingSplash("Registering free account");
                        register_worker.RunWorkerAsync();
                    }
                } else
                {
                    ShowMessage(message_overlay.REQUIRED, "Please provide a valid email address");
                }
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "Please provide your name");
            }
        }

        private void btn_free_exit_Click(object sender, RoutedEventArgs e)
        {
            main_tab.SelectedIndex = 0;
        }

        private void lbl_terms_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the terms page in the default browser through the shell.
            System.Diagnostics.Process.Start("https://vendor-site.example/documents/solverex-terms.php");
        }

        private void cb_advanced_Checked(object sender, RoutedEventArgs e)
        {
            // Moves to the advanced credential tab and records the choice, which ActivateSOLVEREX
            // reads to pick its branch.
            main_tab.SelectedIndex = 3;
            AppController.store.AdvancedSetup = true;
        }

        private void Register_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppController.HideLoadingSplash();
            // e.Result carries the reply string returned by Transmit in Register_worker_DoWork.
            // The comparison uppercases it first, so "ok" and "Ok" count as success too.
            string reply = (string)e.Result;

            if (reply.ToUpper().StartsWith("OK"))
            {
                AppController.store.Free_Trial = true;
                // The trial flag and the last-used timestamp are recorded only on a successful
                // reply.
                AppController.store.LastUsed = DateTime.Now;

                main_tab.SelectedIndex = 2;
            } else
            {
                ShowMessage(message_overlay.REQUIRED, "There was an error registering, please try again ensuring you have an active internet connection.");
            }
        }

        private void Register_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            WELNEFENServerConnection sdk = new WELNEFENServerConnection();
            // This runs on the worker thread, and the device fingerprint is stored before
            // transmitting, so it is kept whatever the server replies.
            string device = LorveTix.Functions.FingerPrint.Value();

            AppController.store.Device = device;

            // Builds one comma-separated command. Each user-supplied field and the device value go
            // through AppTools.StringEncodeTo64 before they are joined.
            string result = sdk.Transmit("GPTP,FREEREG," + AppTools.StringEncodeTo64(email) + "," + AppTools.StringEncodeTo64(name) + "," + AppTools.StringEncodeTo64(company) + "," + AppTools.StringEncodeTo64(device) + ",16");

            e.Result = result;
        }
    }
}
