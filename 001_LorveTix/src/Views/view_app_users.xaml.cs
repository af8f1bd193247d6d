/*
 * Lists SOLVEREX app user accounts in a configurable grid and opens a detail dialog for the row
 * that is double-clicked. RunSearch sets function to 0 and goes through ActivateSOLVEREX, which
 * authenticates the session if needed and then starts the background worker. DoWork fetches the
 * users off the UI thread, and RunWorkerCompleted rebuilds the grid and binds the returned
 * payload. The detail dialog also calls RunSearch after a change. Toolbar borders handle help, add
 * (blocked in free-trial stores), export, print and filter toggling. The function field is shared
 * between starting the worker and both handlers, so it must be set before RunWorkerAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using static LorveTix.AppClasses.DGPrintClass;
using GARREVEL;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_app_users.xaml
    /// </summary>
    public partial class view_app_users : AppClasses.OPage
    {
        /// <summary>
        /// Fixed columns handed to the grid on load. Position orders them, Path names the property
        /// bound on each account row, and the Enabled column shows isEnabled as a checkbox.
        /// </summary>
        List<DGColumn> StaticColumns = new List<DGColumn> ()
        {
            new DGColumn () {Position = 2, Width = 140, Header = "First Name", Path = "givenName", Type = DGColumn.TYPE_STRING, IsLast=false, TotalColumn=false  },
            new DGColumn () {Position = 3, Width = 120, Header = "Surname", Path = "familyName", Type = DGColumn.TYPE_STRING, IsLast=false, TotalColumn=false  },
            new DGColumn () {Position = 6, Width = 80, Header = "Enabled", Path = "isEnabled", Type = DGColumn.TYPE_CHECKBOX, IsLast=false, TotalColumn=false  },
            new DGColumn () {Position = 8, Width = 120, Header = "Mobile", Path = "phoneNumber", Type = DGColumn.TYPE_STRING, IsLast=false, TotalColumn=false  },
            new DGColumn () {Position = 9, Width = 200, Header = "Email", Path = "email", Type = DGColumn.TYPE_STRING, IsLast=false, TotalColumn=false  },
        };
        private BackgroundWorker solverex_worker;
        private SOLVEREX_SLUData selected_slu;
        /// <summary>
        /// A value of 0 loads users; the completion handler treats any other value as an action
        /// result and reports it with a message.
        /// </summary>
        private int function;

        public view_app_users()
        {
            InitializeComponent();

            this.solverex_worker = new BackgroundWorker();
            this.solverex_worker.DoWork += solverex_worker_DoWork;
            this.solverex_worker.RunWorkerCompleted += solverex_worker_RunWorkerCompleted;
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.dg_app_users.StaticColumns = this.StaticColumns;
            this.dg_app_users.SetDatagridConfiguration(new string[] { "1,1,1,1,1" });
            dg_app_users.ShowCount = true;
            // The double-click is hooked on the inner DataGrid, so it opens the details for
            // whichever row is selected.
            this.dg_app_users.DataGrid.MouseDoubleClick += MainDataGrid_MouseDoubleClick;
            // The search starts after the grid is configured, and the filters then follow the
            // app-wide ShowFilters setting.
            this.RunSearch();
            this.dg_app_users.ToggleFilters(AppController.ShowFilters);
        }

        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunSearch();
        }

        /// <summary>
        /// Public so that view_app_user_details can refresh the list after a change. It takes the
        /// same authentication check and busy guard as the refresh button, so a refresh asked for
        /// while one is running is dropped.
        /// </summary>
        public void RunSearch()
        {
            function = 0;
            ActivateSOLVEREX();
        }

        private void solverex_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. Only the service call happens here, and its response
            // is handed back through e.Result.
            if (function == 0)
            {
                e.Result = AppController.SOLVEREX_Controller.GetAppUsers();
            }

            else if (function == 1)
            {
                return;
            }
        }

        private void solverex_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppController.HideLoadingSplash();
            // The grid is rebuilt on every completion, before any source is set.
            this.dg_app_users.BuildDataGrid();
            if (function == 0)
            {
                // The GetAppUsers response's payload supplies the displayed rows. Its status is
                // logged only in debug mode and is never shown to the user.
                GARREVEL.SOLVEREX_EngineerResponse _results = (GARREVEL.SOLVEREX_EngineerResponse)e.Result;
                this.dg_app_users.SetSource(_results.payload);
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = _results.statusCode.ToString() + " - " + _results.statusMessage,
                    });
                }
            }
            else
            {
                GARREVEL.SOLVEREX_EngineerResponse _results = (GARREVEL.SOLVEREX_EngineerResponse)e.Result;
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = _results.statusCode.ToString() + " - " + _results.statusMessage,
                    });
                }

                // A status of 0 shows success. Otherwise the error text is chosen by function: 1
                // gets the removal message and any other value gets the pairing message.
                if (_results.statusCode == 0)
                {
                    AppController.ShowMessage(Components.message_overlay.SUCCESS, "");
                }
                else
                {
                    if (function == 1)
                        AppController.ShowMessage(Components.message_overlay.ERROR, "There was an error removing the SLU from the machine, please try again.");
                    else
                        AppController.ShowMessage(Components.message_overlay.ERROR, "There was an error pairing the SLU to the selected machine, please try again.");
                }
            }
        }

        /// <summary>
        /// If Validate fails, an error shows and no worker starts. A busy worker causes the request
        /// to be dropped silently.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            bool _auth = true;

            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                AppController.ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                AppController.HideLoadingSplash();
            }

            if (_auth)
            {
                if (!this.solverex_worker.IsBusy)
                {
                    AppController.ShowLoadingSplash("Loading...");
                    this.solverex_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(Components.message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        private void MainDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected row is ignored. This page is passed to the dialog so
            // the dialog can call RunSearch when it closes.
            if (this.dg_app_users.DataGrid.SelectedItem != null)
            {
                GARREVEL.SOLVEREX_Engineer _account = (GARREVEL.SOLVEREX_Engineer)this.dg_app_users.DataGrid.SelectedItem;
                AppController.ShowDialog(new view_app_user_details(this, _account));
            }
        }

        private void bdr_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Paragraphs are separated by blank lines built from Environment.NewLine pairs.
            string _header = "App Users";
            string _info = "These users are registered for SOLVEREX app accounts, giving them access to the engineering app." + Environment.NewLine;
            _info += Environment.NewLine;
            _info += "You can add users with the green + icon at the top of the page." + Environment.NewLine;
            _info += Environment.NewLine;
            _info += "Double click a user to see the details, from there you can disable the account if the user is no longer working for you." + Environment.NewLine;
            _info += Environment.NewLine;
            _info += "You can also resend the account activation if they did not complete this in time.";
            AppController.ShowDialog(new view_help(_header, _info));
        }

        private void bdr_add_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Free-trial stores see a message and cannot add users. Otherwise add_app_user
            // receives this page.
            if (AppController.store.Free_Trial)
            {
                AppController.ShowMessage(Components.message_overlay.FREE, "");
            }
            else
                AppController.ShowDialog(new add_app_user(this));
        }

        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.dg_app_users.Export("App Users", null);
        }

        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.dg_app_users.Print("App Users", null, false);
        }

        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the opposite of the current app-wide setting to the grid.
            this.dg_app_users.ToggleFilters(!AppController.ShowFilters);
        }
    }
}
