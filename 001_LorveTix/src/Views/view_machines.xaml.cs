/*
 * Page listing the machines registered with the tracking service in a configurable grid, with
 * toolbar icons for adding, refreshing, filtering, exporting, printing and help. Loaded sets up
 * the grid and calls RunSearch. RunSearch sets function to 0 and calls ActivateSOLVEREX, which
 * validates the session if needed and then starts solverex_worker. The worker's DoWork reads function
 * to choose the service call, and the completed handler reads function again to decide how to
 * interpret e.Result. Double-clicking a row opens a details dialog that receives this page along
 * with the machine.
 */
using GARREVEL;
using LorveTix.AppClasses;
using LorveTix.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_machines.xaml
    /// </summary>
    public partial class view_machines : OPage
    {
        /// <summary>
        /// Runs service calls off the UI thread. Because ActivateSOLVEREX checks IsBusy, a request made
        /// while one is running is dropped, not queued.
        /// </summary>
        private BackgroundWorker solverex_worker;
        private GARREVEL.SOLVEREX_SLUData selected_slu;
        /// <summary>
        /// Selects the work the worker does and how its result is read, where 0 loads the machine
        /// list. It must be set before the worker starts and stay unchanged until the completed
        /// handler has run.
        /// </summary>
        private int function;

        public view_machines()
        {
            InitializeComponent();

            solverex_worker = new BackgroundWorker();
            solverex_worker.DoWork += solverex_worker_DoWork;
            solverex_worker.RunWorkerCompleted += solverex_worker_RunWorkerCompleted;
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The column definitions are given to the grid before it is configured and before the
            // first search builds it.
            dg_machines.StaticColumns = StaticColumns;

            dg_machines.SetDatagridConfiguration(new[] { "0,1,1,1,1,1,1,1,1,1" } );
            dg_machines.ShowCount = true;
            dg_machines.DataGrid.MouseDoubleClick += MainDataGrid_MouseDoubleClick;

            // RunSearch returns before results arrive, so the filter toggle below applies to the
            // grid before it is filled.
            RunSearch();

            dg_machines.ToggleFilters(AppController.ShowFilters);
        }
        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunSearch();
        }
        /// <summary>
        /// Public, and the add and details dialogs are given this page when they are created.
        /// </summary>
        public void RunSearch()
        {
            function = 0;
            ActivateSOLVEREX();
        }
        /// <summary>
        /// The validation splash is hidden before the loading splash is shown, so only one is
        /// visible at a time. A failed validation shows an error and never starts the worker. If
        /// the worker is busy, nothing happens and no splash appears.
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
                    solverex_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");

        }
        /// <summary>
        /// Runs on a pool thread and hands the response to the completed handler through e.Result.
        /// Only function 0 produces a result here.
        /// </summary>
        private void solverex_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (function == 0)
            {
                e.Result = AppController.SOLVEREX_Controller.GetMachinesList();
            }
            else if (function == 1)
            {
                return;
            }
        }
        private void solverex_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The splash is hidden first, so it is removed whichever branch follows.
            AppController.HideLoadingSplash();

            // The grid is rebuilt before a new source is set.
            dg_machines.BuildDataGrid();

            if (function == 0)
            {
                GARREVEL.SOLVEREX_AWPMachinesResponse results = (GARREVEL.SOLVEREX_AWPMachinesResponse)e.Result;
                // The response's payload becomes the grid's rows, and the double-click handler
                // later casts those rows to SOLVEREX_AWPMachine.
                dg_machines.SetSource(results.payload);

                // In debug mode, each response's status code and message are logged with a
                // timestamp.
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData { Date = DateTime.Now, Message = results.statusCode.ToString() + " - " + results.statusMessage });
                }
            }
            else
            {
                GARREVEL.SOLVEREX_PostResponse results = (GARREVEL.SOLVEREX_PostResponse)e.Result;
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData { Date = DateTime.Now, Message = results.statusCode.ToString() + " - " + results.statusMessage });
                }

                // statusCode 0 counts as success. Any other code gives a removal error when
                // function is 1 and a pairing error otherwise.
                if (results.statusCode == 0)
                {
                    AppController.ShowMessage(message_overlay.SUCCESS, "");
                }
                else
                {
                    if (function == 1)
                        AppController.ShowMessage(message_overlay.ERROR, "There was an error removing the SLU from the machine, please try again.");
                    else
                        AppController.ShowMessage(message_overlay.ERROR, "There was an error pairing the SLU to the selected machine, please try again.");
                }
            }
        }

        private void MainDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no row selected does nothing.
            if (dg_machines.DataGrid.SelectedItem != null)
            {
                GARREVEL.SOLVEREX_AWPMachine machine = (GARREVEL.SOLVEREX_AWPMachine)dg_machines.DataGrid.SelectedItem;
                AppController.ShowDialog(new view_NEW_machine_details(machine, this));
            }
        }
        private void bdr_add_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Free trial users get the trial message and cannot open the add dialog.
            if (AppController.store.Free_Trial)
            {
                AppController.ShowMessage(message_overlay.FREE, "");
            }
            else
                AppController.ShowDialog(new add_machine(this));
        }
        /// <summary>
        /// One definition per grid column, in Position order 1 to 10, and each Path names a
        /// property on the row objects. The GBG Status column is a combo whose choices come from
        /// StatusDefinition.GBGStatus. As a field initializer this list exists before the
        /// constructor runs, so it is ready when Loaded assigns it.
        /// </summary>
        List<AppClasses.DGPrintClass.DGColumn> StaticColumns = new List<AppClasses.DGPrintClass.DGColumn> {
            new AppClasses.DGPrintClass.DGColumn { Position = 1, Width = 200, Header = "SOLVEREX Type", Path = "machineTypeToken", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 2, Width = 200, Header = "Machine", Path = "machineDescription", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 3, Width = 150, Header = "Serial", Path = "manufacturersAwpSerialNumber", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 4, Width = 150, Header = "Manufacturer", Path = "awpManufacturer", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 5, Width = 120, Header = "Operator Ref", Path = "operatorMachineReference", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 6, Width = 200, Header = "SLU", Path = "tpSluSerialNumber", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 7, Width = 120, Header = "Connected", Path = "connected", Type = AppClasses.DGPrintClass.DGColumn.TYPE_DATETIME,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 8, Width = 90, Header = "GBG Status", Path = "gbgStatus", Type = AppClasses.DGPrintClass.DGColumn.TYPE_COMBO, ComboSource = AppClasses.StatusDefinition.GBGStatus, IsLast=false, TotalColumn=false },
                                new AppClasses.DGPrintClass.DGColumn { Position = 9, Width = 120, Header = "Retailer", Path = "retailerName", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
            new AppClasses.DGPrintClass.DGColumn { Position = 10, Width = 200, Header = "Site", Path = "retailerSite", Type = AppClasses.DGPrintClass.DGColumn.TYPE_STRING,IsLast=false, TotalColumn=false },
        };

        private void bdr_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string title = "Machines";
            string text = "These are the machines you have registered with SOLVEREX." +
                            "\r\nYou can add a new one using the + icon above.\r\n" +
                            "\r\nDouble click to view the details, from there you can connect or remove an SLU as well as removing the machine if you have disposed of it.";
            // Free trial users get an extra paragraph about locked features.
            if (AppController.store.Free_Trial)
            {
                text += "\r\n\r\nSome features are not available in the free version, please purchase a licence to enable all features.";
            }

            AppController.ShowDialog(new view_help(title, text));
        }
        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Export and print both use "Machines" as the title.
            dg_machines.Export("Machines", null);
        }

        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_machines.Print("Machines", null, false);
        }

        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the opposite of AppController.ShowFilters, and the flag itself is not changed
            // here.
            dg_machines.ToggleFilters(!AppController.ShowFilters);
        }
    }
}
