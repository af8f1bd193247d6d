/*
 * Shows per-machine income for a chosen date range by pulling machine transactions from the remote
 * service, or by reusing a response already held in data_response when offline, then grouping them
 * by serial number. For each machine a background worker walks the range one day at a time,
 * building a DataClass row per day and adding each row into the machine's running totals. Page
 * load or a date choice leads to RunSearch, which records the range and calls ActivateSOLVEREX.
 * ActivateSOLVEREX authenticates if needed, resets machine_data and starts the worker. The
 * completion handler hides the splash and either binds machine_data to the grid or shows a message
 * chosen by the worker's result code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using GARREVEL;
using LorveTix.AppClasses;
using LorveTix.Components;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_machine_income.xaml
    /// </summary>
    public partial class view_machine_income : OPage
    {
        /// <summary>
        /// Runs main_worker_DoWork off the UI thread; every start is guarded by IsBusy, so a
        /// request made while a load is running is dropped rather than queued.
        /// </summary>
        BackgroundWorker main_worker;

        DataClass dashboard_data;

        /// <summary>
        /// Filled by the worker and bound to the grid only after the worker completes;
        /// ActivateSOLVEREX replaces it with a fresh collection before each online run.
        /// </summary>
        ObservableCollection<Machine> machine_data;

        /// <summary>
        /// Public so it can be set from outside: in offline mode the worker reads whatever response
        /// is already here instead of fetching one.
        /// </summary>
        public SOLVEREX_AWPMachineTransactionResponse data_response;

        int view_level;
        int current_key;
        /// <summary>
        /// Whole-day span of the range, rounded up; the worker builds days + 1 daily rows per
        /// machine.
        /// </summary>
        int days;
        bool mach_list_open;
        bool data_info_loaded;
        bool mach_data_open;
        bool last_column_open;
        /// <summary>
        /// When set, the range comes from offline_data, the date pickers and range buttons are
        /// hidden or disabled, and no fetch is made.
        /// </summary>
        bool offline;
        string mach_serial;
        OFL_DataStore offline_data;
        /// <summary>
        /// Copies of the picker dates taken when a search starts, so the worker reads fixed values
        /// rather than the controls.
        /// </summary>
        DateTime selected_from;
        DateTime selected_to;

        /// <summary>
        /// One day of totals for one machine; money values are in currency units after dividing the
        /// raw amounts by 100.
        /// </summary>
        class DataClass
        {
            public DateTime Date { get; set; }
            public int DepositCount { get; set; }
            public int WithdrawalCount { get; set; }
            public decimal Deposits { get; set; }
            public decimal Withdrawals { get; set; }
            public decimal AwardIn { get; set; }
            public decimal AwardOut { get; set; }
            public decimal NET { get; set; }
        }

        /// <summary>
        /// A machine row in the grid; its count and money properties are the sums of the daily rows
        /// in Data, accumulated by the worker.
        /// </summary>
        class Machine
        {
            public string Name { get; set; }
            public string Serial { get; set; }
            public int SiteID { get; set; }
            public string Site { get; set; }
            public string Town { get; set; }
            public string Postcode { get; set; }
            public int DepositCount { get; set; }
            public int WithdrawalCount { get; set; }
            public decimal Deposits { get; set; }
            public decimal Withdrawals { get; set; }
            public decimal AwardIn { get; set; }
            public decimal AwardOut { get; set; }
            public decimal NET { get; set; }
            public ObservableCollection<DataClass> Data { get; set; }

            /// <summary>
            /// Strings start empty and Data starts as an empty collection so bindings and Add calls
            /// never meet null.
            /// </summary>
            public Machine()
            {
                Data = new ObservableCollection<DataClass>();
                Name = "";
                Serial = "";
                Site = "";
                Town = "";
                Postcode = "";
            }
        }

        //#### Datagrid STATIC Configuration
        List<DGPrintClass.DGColumn> StaticColumns = new List<DGPrintClass.DGColumn>()
        {
            new DGPrintClass.DGColumn() { Position = 1, Width = 200, Header = "Machine", Path = "Name", Type = DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn() { Position = 2, Width = 150, Header = "Serial", Path = "Serial", Type = DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn = false },
            new DGPrintClass.DGColumn() { Position = 3, Width = 100, Header = "Deposit Count", Path = "DepositCount", Type = DGPrintClass.DGColumn.TYPE_INT, IsLast = false, TotalColumn = true, CentreContent = true},
            new DGPrintClass.DGColumn() { Position = 4, Width = 90, Header = "Deposits", Path = "Deposits", Type = DGPrintClass.DGColumn.TYPE_MONEY, IsLast = false, TotalColumn = true },
            new DGPrintClass.DGColumn() { Position = 5, Width = 100, Header = "Withdraw Count", Path = "WithdrawalCount", Type = DGPrintClass.DGColumn.TYPE_INT, IsLast = false, TotalColumn = true, CentreContent = true },
            new DGPrintClass.DGColumn() { Position = 6, Width = 90, Header = "Withdrawals", Path = "Withdrawals", Type = DGPrintClass.DGColumn.TYPE_MONEY, IsLast = false, TotalColumn = true },
            new DGPrintClass.DGColumn() { Position = 7, Width = 90, Header = "Award In", Path = "AwardIn", Type = DGPrintClass.DGColumn.TYPE_MONEY, IsLast = false, TotalColumn = true },
            new DGPrintClass.DGColumn() { Position = 8, Width = 90, Header = "Award Out", Path = "AwardOut", Type = DGPrintClass.DGColumn.TYPE_MONEY, IsLast = false, TotalColumn = true },
            new DGPrintClass.DGColumn() { Position = 9, Width = 90, Header = "NET Take", Path = "NET", Type = DGPrintClass.DGColumn.TYPE_MONEY, IsLast = false, TotalColumn = true }
        };


        public view_machine_income()
        {
            InitializeComponent();
            Initialise();
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            dg_machines.StaticColumns = StaticColumns;

            //when using static columns, we need to build the config column
            dg_machines.SetDatagridConfiguration(new string[] { "1,1,1,1,1,1,1,1,1" }); //NO CONFIG
            dg_machines.ShowCount = true;
            dg_machines.ShowTotals = true;

            dtp_from.CalendarStartDate = DateTime.Now.AddMonths(-6);
            dtp_from.Selected_Date = DateTime.Now.AddDays(-7);
            dtp_to.Selected_Date = DateTime.Now;

            // Free-trial users cannot change the range, so they keep the default last-seven-days
            // window.
            if (AppController.store.Free_Trial)
            {
                dtp_from.IsEnabled = false;
                dtp_to.IsEnabled = false;
            }

            if (offline)
            {
                dtp_from.Selected_Date = offline_data.From;
                dtp_to.Selected_Date = offline_data.To;

                selected_from = offline_data.From;
                selected_to = offline_data.To;
                // Same rounding as RunSearch, e.g. from 1 Jan 00:00 to 8 Jan 00:00 gives exactly 7
                // days, while to 8 Jan 00:01 gives 7.0007 and rounds up to 8.
                days = Convert.ToInt32(Math.Ceiling((selected_to - selected_from).TotalDays));

                dtp_from.IsEnabled = false;
                dtp_to.IsEnabled = false;

                bdr_select.Visibility = Visibility.Collapsed;
                bdr_refresh.Visibility = Visibility.Collapsed;

                // Offline mode starts the worker directly, skipping authentication and the reset
                // of machine_data done in ActivateSOLVEREX.
                if (!main_worker.IsBusy)
                {
                    AppController.ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
            {
                RunSearch();
            }

            dg_machines.ToggleFilters(AppController.ShowFilters);
        }

        private void Initialise()
        {
            main_worker = new BackgroundWorker();
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;

            PageName = "Machine Income";
        }

        #region Validate/Search
        private void RunSearch()
        {
            // If either picker is empty the search silently does nothing and the grid keeps its
            // previous contents.
            if (dtp_from.Selected_Date.HasValue && dtp_to.Selected_Date.HasValue)
            {
                selected_from = dtp_from.Selected_Date.Value;
                selected_to = dtp_to.Selected_Date.Value;
                days = Convert.ToInt32(Math.Ceiling((selected_to - selected_from).TotalDays));

                ActivateSOLVEREX();
            }
        }


        /// <summary>
        /// Declared async void because it is fired from UI events; the authentication await runs
        /// between showing and hiding the "Contacting" splash.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            bool _auth = true;

            // Validate is only awaited when there is no authenticated session; a failed validation
            // shows an error and leaves the grid untouched.
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                AppController.ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                AppController.HideLoadingSplash();
            }
            if (_auth)
            {
                if (!main_worker.IsBusy)
                {
                    // A new collection is created before each run so results from an earlier range
                    // are not appended to.
                    machine_data = new ObservableCollection<Machine>();
                    AppController.ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }
        #endregion

        #region Main Worker
        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result codes read by the completion handler: 0 means an exception or failure, 1
            // means data was built, 2 means the response held no transactions.
            e.Result = 0;

            try
            {
                long _from = 0;
                long _to = 0;

                if (!offline)
                    data_response = AppController.SOLVEREX_Controller.GetMachineTransactions(selected_from.Date, selected_to, "");

                if (data_response.payload.awpTransactions.Count() > 0)
                {
                    // The first bucket runs from midnight of the start date to midnight of the
                    // next day; both bounds become millisecond timestamps.
                    DateTime _fd = selected_from.Date;
                    DateTime _td = selected_from.AddDays(1).Date;

                    _from = ConvertToTimestamp(_fd);
                    _to = ConvertToTimestamp(_td);

                    //get machines
                    var _machines = data_response.payload.awpTransactions.Select(i => i.manufacturersAwpSerialNumber).Distinct();
                    // Each distinct serial number becomes one Machine row, in the order the
                    // serials first appear in the response.
                    foreach (string machine in _machines)
                    {
                        // The day window is reset for each machine because the previous machine's
                        // loop advanced it to the end of the range.
                        _from = ConvertToTimestamp(_fd);
                        _to = ConvertToTimestamp(_td);

                        var _md = data_response.payload.awpTransactions.Where(d => d.manufacturersAwpSerialNumber == machine);

                        // The machine's display name is taken from its first transaction in the
                        // response.
                        var _m = _md.First();

                        Machine _new_machine = new Machine();
                        _new_machine.Name = _m.machineDescription;
                        _new_machine.Serial = _m.manufacturersAwpSerialNumber;


                        int _d = 0;
                        DateTime _nd = _fd;

                        long min = _md.Min(i => i.timeStamp);
                        long max = _md.Max(i => i.timeStamp);

                        Console.WriteLine("Min: " + min.ToString());
                        Console.WriteLine("Max: " + max.ToString());

                        //loop days
                        while (_d <= days)
                        {
                            // This query is deferred and captures _from and _to by reference, so
                            // every Count and Sum below reads the current window; they must all
                            // run before the window advances at the end of the loop.
                            var _dd = _md.Where(a => a.timeStamp >= _from && a.timeStamp < _to);
                            var _deposits = _dd.Where(b => b.transactionType.Equals("deposit"));
                            var _withdrawals = _dd.Where(c => c.transactionType.Equals("withdrawal"));

                            Console.WriteLine(_d.ToString() + " " + _from.ToString() + " : " + _to.ToString()); 
                            Console.WriteLine("Trans: " + _dd.Count().ToString() + " Dep: " + _deposits.Count().ToString() + " Wit: " + _withdrawals.Count().ToString());

                            DataClass _new_dataclass = new DataClass();
                            _new_dataclass.Date = _nd;

                            _new_dataclass.DepositCount = _deposits.Count();
                            _new_dataclass.WithdrawalCount = _withdrawals.Count();

                            //cash taken into machine is a POSITIVE amount
                            _new_dataclass.Deposits = Convert.ToDecimal(_deposits.Sum(i => i.amount)) / 100;
                            //cash paid out from machine is a NEGATIVE amount
                            _new_dataclass.Withdrawals = 0 - (Convert.ToDecimal(_withdrawals.Sum(i => i.amount)) / 100);

                            //room income generated, this effectively REMOVES cash from a machine
                            _new_dataclass.AwardIn = Convert.ToDecimal(_deposits.Sum(i => i.awardAmount)) / 100;
                            //room income paid out, this effectively ADDS cash to a machine
                            _new_dataclass.AwardOut = 0 - (Convert.ToDecimal(_withdrawals.Sum(i => i.awardAmount)) / 100);

                            //income to the site - negative if money given to the machine, positive if money taken from machine
                            _new_dataclass.NET = _new_dataclass.Deposits + _new_dataclass.Withdrawals + _new_dataclass.AwardIn + _new_dataclass.AwardOut;


                            // Machine totals are built from the daily rows, so the grid's machine
                            // figures always equal the sum of that machine's Data.
                            _new_machine.DepositCount += _new_dataclass.DepositCount;
                            _new_machine.WithdrawalCount += _new_dataclass.WithdrawalCount;
                            _new_machine.Deposits += _new_dataclass.Deposits;
                            _new_machine.Withdrawals += _new_dataclass.Withdrawals;
                            _new_machine.AwardIn += _new_dataclass.AwardIn;
                            _new_machine.AwardOut += _new_dataclass.AwardOut;
                            _new_machine.NET += _new_dataclass.NET;

                            // A row is added for every day in the range, including days with no
                            // transactions, which appear as zeros.
                            _new_machine.Data.Add(_new_dataclass);

                            // Both bounds move forward one day in milliseconds (24 × 60 × 60 ×
                            // 1000), keeping the windows back to back without overlap.
                            _from += 86400000;
                            _to += 86400000;

                            _nd = _nd.AddDays(1);
                            _d++;
                        }

                        machine_data.Add(_new_machine);
                    }
                    e.Result = 1;
                }
                else
                {
                    e.Result = 2;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from the fetch or a missing payload, is reported as
                // code 0 and shown as the generic error message.
                e.Result = 0;
            }
        }

        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, so it is the place where the grid is rebuilt and bound.
            int _result = (int)e.Result;
            AppController.HideLoadingSplash();

            // The grid is rebuilt on every completion, but a source is set only when the worker
            // returned 1.
            dg_machines.BuildDataGrid();

            if (_result == 1)
            {
                dg_machines.SetSource(machine_data);
            }
            else if (_result == 2)
            {
                AppController.ShowMessage(message_overlay.INFORMATION, "No data found for the selected date range.");
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "An error occurred while building the dashboard, please reload the form and try again.");
        }

        #endregion

        #region Events

        private void bdr_refresh_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RunSearch();
        }


        private void bdr_select_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bdr_select.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// The menu item's Tag selects the range; the end date is set to now before the free-trial
        /// check, so it changes even when the search is aborted.
        /// </summary>
        private void mi_range_Click(object sender, RoutedEventArgs e)
        {
            int _tag = Convert.ToInt32(((MenuItem)sender).Tag);
            dtp_to.Selected_Date = DateTime.Now;

            //  1 = last 7 days
            //  2 = last month
            //  3 = last 3 months
            //  4 = last 6 months

            bool _abort = false;
            switch (_tag)
            {
                case 1:
                    dtp_from.Selected_Date = DateTime.Now.AddDays(-7);
                    break;
                case 2:
                    // Free-trial users may only use the seven-day range; in offline mode the
                    // page's own ShowMessage is used instead of the AppController one.
                    if (AppController.store.Free_Trial)
                    {
                        if (offline)
                            ShowMessage(message_overlay.FREE,"");
                        else
                            AppController.ShowMessage(message_overlay.FREE,"");
                        _abort = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-1);
                    break;
                case 3:
                    if (AppController.store.Free_Trial)
                    {
                        if (offline)
                            ShowMessage(message_overlay.FREE, "");
                        else
                            AppController.ShowMessage(message_overlay.FREE, "");
                        _abort = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-3);
                    break;
                case 4:
                    if (AppController.store.Free_Trial)
                    {
                        if (offline)
                            ShowMessage(message_overlay.FREE, "");
                        else
                            AppController.ShowMessage(message_overlay.FREE, "");
                        _abort = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-6);
                    break;
            }

            // A tag outside 1 to 4 leaves the start date unchanged but still searches up to now.
            if (!_abort)
                RunSearch();
        }

        private void bdr_help_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string _title = "Machine Income";
            string _message = "View the income of your machines across your selected time range";
            if (AppController.store.Free_Trial)
            {
                _message += "\r\n\r\nSome features are not available in the free version, please purchase a licence to enable all features.";
            }

            AppController.ShowDialog(new view_help(_title, _message));
        }


        private void bdr_export_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dg_machines.Export("Machine Income", null);
        }

        private void bdr_print_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dg_machines.Print("Machine Income", null, false);
        }

        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the inverse of the current global filter setting, so each click flips the
            // filter row.
            dg_machines.ToggleFilters(!AppController.ShowFilters);
        }

        #endregion


        /// <summary>
        /// Counts milliseconds from 1 Jan 1970 00:00 using the DateTime's value as it stands, with
        /// no time zone conversion; 2 Jan 1970 00:00 gives 86400000.
        /// </summary>
        private long ConvertToTimestamp(DateTime V)
        {
            return (long)(V - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        }

        private void bdr_close_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Inverse of ConvertToTimestamp: 86400000 gives 2 Jan 1970 00:00, with the result's Kind
        /// left Unspecified.
        /// </summary>
        DateTime ConvertTimestampToDate(long _millis)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Add the number of milliseconds to the epoch
            epoch = epoch.AddMilliseconds(_millis);

            return epoch;
        }
    }
}
