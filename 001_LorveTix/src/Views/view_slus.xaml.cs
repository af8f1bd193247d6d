/*
 * A page listing the SLU devices returned by the remote service in the dg_slus grid. On load it
 * configures the grid from StaticColumns and runs a search. A search sets function to 0 and goes
 * through ActivateSOLVEREX, which authenticates if needed and then runs solverex_worker. DoWork
 * fetches the list, and RunWorkerCompleted rebuilds the grid and binds the payload.
 * Double-clicking a row opens a details dialog for that item. Export, print, filter and help
 * actions delegate to the grid component or to dialogs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using LorveTix.Components;
using LorveTix.AppClasses;

namespace LorveTix.Views
{
    public partial class view_slus : OPage
    {
        BackgroundWorker solverex_worker = null;

        GARREVEL.SOLVEREX_SLUData selected_slu;

        /// <summary>
        /// Six fixed grid columns. Each Path names a property on the row objects, Type chooses how
        /// the cell is rendered, and Position orders the columns from 1 to 6.
        /// </summary>
        List<DGPrintClass.DGColumn> StaticColumns = new List<DGPrintClass.DGColumn>
        {
            new DGPrintClass.DGColumn { Position = 1, Width = 200, Header = "SLU Serial", Path ="tpSluSerialNumber", Type = DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn { Position = 2, Width = 100, Header = "Req Update", Path = "isSoftwareUpdateRequired", Type = DGPrintClass.DGColumn.TYPE_CHECKBOX, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn { Position = 3, Width = 140, Header = "Last Use", Path = "lastConnect", Type = DGPrintClass.DGColumn.TYPE_DATETIME, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn { Position = 4, Width = 150, Header = "Machine", Path = "machineDescription", Type = DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn { Position = 5, Width = 120, Header = "Serial", Path = "manufacturersAwpSerialNumber", Type = DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn { Position = 6, Width = 120, Header = "Connected", Path = "connected", Type = DGPrintClass.DGColumn.TYPE_DATETIME, IsLast = false, TotalColumn = false},
        }; 

        /// <summary>
        /// Set to 0 by RunSearch before each fetch. RunWorkerCompleted treats 0 as a list response
        /// and any other value as a post response.
        /// </summary>
        int function = 0;
        public view_slus()
        {
            this.InitializeComponent();

            solverex_worker = new BackgroundWorker();
            solverex_worker.DoWork += solverex_worker_DoWork;
            solverex_worker.RunWorkerCompleted += solverex_worker_RunWorkerCompleted;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The configuration string holds six comma-separated values, the same count as
            // StaticColumns.
            dg_slus.StaticColumns = StaticColumns;

            dg_slus.SetDatagridConfiguration(new string[] { "1,1,1,1,1,1" });
            dg_slus.ShowCount = true;

            // The handler is attached to the inner DataGrid, because the selected row is read from
            // there.
            dg_slus.DataGrid.MouseDoubleClick += MainDataGrid_MouseDoubleClick;
            // The first search starts on load. Filter visibility then follows the shared
            // AppController.ShowFilters setting.
            RunSearch();

            dg_slus.ToggleFilters(AppController.ShowFilters);
        }

        private void bdr_refresh_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RunSearch();
        }

        private void RunSearch()
        {
            function = 0;
            ActivateSOLVEREX();
        }

        private void solverex_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (function == 0)
            {
                // Runs on the worker thread. The SLU response is passed through e.Result and cast
                // back on completion.
                e.Result = AppController.SOLVEREX_Controller.GetSLUList();
            } else if (function == 1)
            {

            }
        }

        private void solverex_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppController.HideLoadingSplash();
            // The grid is rebuilt on every completion, before the branch on function, so it
            // happens for both list and post results.
            dg_slus.BuildDataGrid();

            if (function == 0)
            {
                GARREVEL.SOLVEREX_SLUResponse results = (GARREVEL.SOLVEREX_SLUResponse)e.Result;

                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = results.statusCode + " - " + results.statusMessage
                    });
                }

                // The payload becomes the grid source. Its items must be SOLVEREX_SLUData, because
                // the double-click handler casts rows to that type.
                dg_slus.SetSource(results.payload);
            } else
            {
                // Reached for any non-zero function. Here statusCode 0 means success; for other
                // codes, function 1 selects the removal message and any other value selects the
                // pairing message.
                GARREVEL.SOLVEREX_PostResponse res = (GARREVEL.SOLVEREX_PostResponse)e.Result;
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new AppClasses.DebugData()
                    {
                        Date = DateTime.Now,
                        Message = res.statusCode + " - " + res.statusMessage
                    });
                }

                if (res.statusCode == 0)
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

        /// <summary>
        /// Authenticates only when no authenticated session exists. If the worker is already busy,
        /// the new request is dropped silently.
        /// </summary>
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

            if (_auth)
            {
                if (!solverex_worker.IsBusy)
                {
                    AppController.ShowLoadingSplash("Loading...");
                    solverex_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        private void MainDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dg_slus.DataGrid.SelectedItem != null)
            {
                // Opens the details dialog with the clicked item. A double-click with no selected
                // row does nothing.
                GARREVEL.SOLVEREX_SLUData item = (GARREVEL.SOLVEREX_SLUData)dg_slus.DataGrid.SelectedItem;
                AppController.ShowDialog(new view_slu_details(item));
            }
        }

        private void bdr_help_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string title = "SLU's";
            string message = "These are the SLU devices registered to your business.\r\nIf they are currently connected to a machine you will see the details along side.\r\n\r\nUnits will be registered to your business when purchased from SOLVEREX, you cannot manually add them to your account.";

            AppController.ShowDialog(new view_help(title, message));
        }

        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Exports the current grid contents under the given title.
            dg_slus.Export("SLU Devices", null);
        }

        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_slus.Print("SLU Devices", null, false);
        }

        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the inverse of the shared AppController.ShowFilters value, the same setting
            // that Page_Loaded reads.
            dg_slus.ToggleFilters(!AppController.ShowFilters);
        }
    }
}
