/*
 * Shows a date-range dashboard of machine deposit and withdrawal transactions, with a per-day
 * overview and drill-downs by hour and by machine. Data comes either from
 * AppController.SOLVEREX_Controller after an authentication check in ActivateSOLVEREX, or from an
 * OFL_DataStore passed to the offline constructor. main_worker_DoWork splits the response into one
 * bucket per day inside dashboard_data, and BuildChartView draws those buckets. Clicking a day
 * calls GetDataPointInfo, which re-filters the same response into hourly buckets and a machine
 * list; choosing a machine narrows the view again. The handlers share selected_from, selected_to,
 * days, current_key, view_level and mach_serial. data_series must exist before the worker runs,
 * and the worker must finish before any chart is built.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using LorveTix.Functions;
using LiveCharts.Definitions.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using LiveCharts;
using LiveCharts.Configurations;
using ClosedXML.Excel;
using GARREVEL;
using LiveCharts.Events;
using System.Windows.Threading;
using LiveCharts.Wpf;
using System.Windows.Controls;
using Microsoft.Win32;


namespace LorveTix.Views
{
    public partial class view_performance : OPage
    {
        /// <summary>
        /// Runs main_worker_DoWork off the UI thread. Both places that start it check IsBusy first,
        /// so a request made while a load is running is dropped rather than queued.
        /// </summary>
        BackgroundWorker main_worker;
        /// <summary>
        /// Per-day totals rebuilt on each worker run and read by index in BuildChartView.
        /// Drill-down views leave it untouched, so returning to the overview redraws it without
        /// querying again.
        /// </summary>
        DataClass dashboard_data;
        /// <summary>
        /// Created on the first drill-down and bound once to lv_machines. After that it is edited
        /// in place, never replaced, so the binding and the list selection stay attached.
        /// </summary>
        ObservableCollection<MachineClass> machine_data;

        //Chart data
        SeriesCollection data_series;

        //Transaction data class
        public SOLVEREX_AWPMachineTransactionResponse data_response;

        //Data View and navigation
        int view_level;
        /// <summary>
        /// Index of the day being viewed, counted from selected_from's date. The prev and next
        /// buttons keep it within 0..days.
        /// </summary>
        int current_key;
        /// <summary>
        /// Whole days in the selected range, rounded up. Every per-day loop runs from 0 to days
        /// inclusive, so there are days + 1 buckets.
        /// </summary>
        int days;

        //Data visuals
        bool mach_list_open = false;
        /// <summary>
        /// Set to false while GetDataPointInfo rebuilds the machine list.
        /// lv_machines_SelectionChanged reloads only when it is true, so selection events raised by
        /// list edits do not re-enter the rebuild.
        /// </summary>
        bool data_info_loaded = false;
        /// <summary>
        /// Tracks whether the machine data row is expanded. The toggle methods flip it, so callers
        /// check it before calling to get the state they want.
        /// </summary>
        bool mach_data_open = false;
        /// <summary>
        /// True while column 6 of border_grid has its 13* width; the single-machine view collapses
        /// that column to zero.
        /// </summary>
        bool last_column_open = true;

        //Offline data
        bool offline = false;
        /// <summary>
        /// An empty string means the day view totals every machine. Any other value limits the
        /// drill-down to that serial and puts the page at view level 2.
        /// </summary>
        String mach_serial = "";
        /// <summary>
        /// Created on the first reset alert and reused for later alerts.
        /// </summary>
        DispatcherTimer AlertTimer;
        OFL_DataStore offline_data;

        //Dates
        DateTime selected_from;
        /// <summary>
        /// Both dates are copied from the pickers when a search runs. Queries, labels, file names
        /// and day offsets use these copies, so editing a picker changes nothing until the next
        /// search.
        /// </summary>
        DateTime selected_to;


        /// <summary>
        /// Online mode: the data is fetched when the page loads, through RunSearch.
        /// </summary>
        public view_performance()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Open the dashboard in offline mode
        /// </summary>
        /// <param name="store"></param>
        public view_performance(OFL_DataStore store)
        {
            // Initialize runs first so the worker exists. The store's Data must be the transaction
            // response type, or the cast throws. Setting offline stops DoWork from querying and
            // reuses this response instead.
            InitializeComponent();
            Initialize();
            offline_data = store;
            data_response = (SOLVEREX_AWPMachineTransactionResponse)offline_data.Data;
            offline = true;
        }

        /// <summary>
        /// Initialize the form
        /// </summary>
        private void Initialize()
        {
            // Wires the worker events once per page instance. Both constructors call this before
            // anything else touches main_worker.
            main_worker = new BackgroundWorker();
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;
            PageName = "SOLVEREX Dashboard";
            view_level = 0;
            mach_serial = "";
            last_column_open = true;
        }

        /// <summary>
        /// Sets a default seven-day range, then branches. Offline mode restores the stored range,
        /// locks the pickers, hides the buttons for selecting, downloading and refreshing, shows
        /// close, and starts the worker directly, because no service call is needed. Online mode
        /// searches through RunSearch.
        /// </summary>
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            //Set the dates
            dtp_from.Selected_Date = DateTime.Now.AddDays(-7);
            dtp_to.Selected_Date = DateTime.Now;

            // A free-trial licence keeps the pickers fixed at the default seven-day range.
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
                // Same rounding as RunSearch. For example, a stored span of 6.96 days gives days =
                // 7 and eight day buckets.
                days = Convert.ToInt32(Math.Ceiling((selected_to - selected_from).TotalDays));

                dtp_from.IsEnabled = false;
                dtp_to.IsEnabled = false;

                //Hide all other options
                bdr_download.Visibility = Visibility.Collapsed;
                bdr_select.Visibility = Visibility.Collapsed;
                bdr_refresh.Visibility = Visibility.Collapsed;
                bdr_close.Visibility = Visibility.Visible;

                //Resize Title
                main_grid.RowDefinitions[0].Height = new GridLength(10D);

                // data_series is created before the worker starts, because BuildChartView clears
                // it and fills it again when the worker completes.
                if (!main_worker.IsBusy)
                {
                    data_series = new SeriesCollection();

                    AppController.ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
            {
                // Going through RunSearch means the online path authenticates in ActivateSOLVEREX
                // before loading.
                RunSearch();
            }
        }

        /// <summary>
        /// If either picker is empty the method does nothing. Otherwise it takes the range and goes
        /// on to ActivateSOLVEREX.
        /// </summary>
        private void RunSearch()
        {
            if (dtp_from.Selected_Date.HasValue && dtp_to.Selected_Date.HasValue)
            {
                selected_from = dtp_from.Selected_Date.Value;
                selected_to = dtp_to.Selected_Date.Value;
                // Math.Ceiling rounds any partial day up to a full bucket. A span of 7.2 days
                // gives days = 8, so the worker builds buckets 0..8.
                days = Convert.ToInt32(Math.Ceiling((selected_to - selected_from).TotalDays));

                ActivateSOLVEREX();
            }
        }

        /// <summary>
        /// The menu item's Tag picks a preset: 1 for a week, 2, 3 or 6 for that many months. The
        /// to-date is set to now before the switch, so it changes even when a free-trial licence
        /// blocks the preset.
        /// </summary>
        private void mi_range_Click(object sender, RoutedEventArgs e)
        {
            // A Tag outside 1..4 leaves the from-date unchanged, and the search still runs with to
            // reset to now.
            Int32 i = Convert.ToInt32(((MenuItem)sender).Tag);
            dtp_to.Selected_Date = DateTime.Now;
            Boolean tFree = false;
            switch (i)
            {
                // The one-week preset is the only one open to free-trial licences.
                case 1: //1 Week
                    dtp_from.Selected_Date = DateTime.Now.AddDays(-7);
                    break;
                case 2: //1 Month
                    // On a free trial the message is shown and tFree skips the search below, so
                    // the old data stays on screen.
                    if (AppController.store.Free_Trial)
                    {
                        // Offline pages show messages on themselves; online pages go through
                        // AppController. The same split recurs in the other handlers.
                        if (offline)
                            ShowMessage(message_overlay.FREE, "");
                        else
                            AppController.ShowMessage(message_overlay.FREE, "");
                        tFree = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-1);
                    break;
                case 3: //3 Month
                    if (AppController.store.Free_Trial)
                    {
                        if (offline)
                            ShowMessage(message_overlay.FREE, "");
                        else
                            AppController.ShowMessage(message_overlay.FREE, "");
                        tFree = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-3);
                    break;
                case 4: //6 Month
                    if (AppController.store.Free_Trial)
                    {
                        if (offline)
                            ShowMessage(message_overlay.FREE, "");
                        else
                            AppController.ShowMessage(message_overlay.FREE, "");
                        tFree = true;
                    }
                    else
                        dtp_from.Selected_Date = DateTime.Now.AddMonths(-6);
                    break;
            }

            //Now run the search
            if (!tFree)
                RunSearch();
        }

        /// <summary>
        /// Left-clicking the select border opens its context menu of range presets, which are
        /// handled by mi_range_Click.
        /// </summary>
        private void bdr_select_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bdr_select.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Refresh runs the search again with whatever the pickers now hold.
        /// </summary>
        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunSearch();
        }

        /// <summary>
        /// Saves the current response for reopening offline. This needs a full licence, a completed
        /// search, and at least one transaction in the response.
        /// </summary>
        private void bdr_download_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                AppController.ShowMessage(message_overlay.FREE, "");
            }
            else
            {
                if (data_response != null)
                {
                    if (data_response.payload.awpTransactions.Count > 0)
                    {
                        // Data holds the response object, which the offline constructor casts
                        // back. From and To let the reopened page rebuild the same range and
                        // bucket count. The name uses ddMMyyyy so it contains no slashes.
                        OFL_DataStore store = new OFL_DataStore()
                        {
                            Data = data_response,
                            Type = 1,
                            Date = DateTime.Now,
                            Name = "Performance " + String.Format("{0:ddMMyyyy}", selected_from) + "-" + String.Format("{0:ddMMyyyy}", selected_to),
                            From = this.selected_from,
                            To = this.selected_to
                        };

                        // save_offline is shown as a dialog on this page when offline, or through
                        // AppController otherwise.
                        if (offline)
                            ShowDialog(new save_offline(store));
                        else
                            AppController.ShowDialog(new save_offline(store));
                    }
                    else
                    {
                        AppController.ShowMessage(message_overlay.REQUIRED, "There are no transactions in the current range to save.");
                    }
                }
                else
                {
                    AppController.ShowMessage(message_overlay.REQUIRED, "Please search for data before saving offline.");
                }
            }
        }

        /// <summary>
        /// ExportData is passed to the browser as the callback that gets the chosen path; the
        /// "xlsx" argument is passed along with it.
        /// </summary>
        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
            }
            else
            {
                // The true argument and the extension are passed as they stand to FileBrowser.
                FileBrowser browser = new FileBrowser(ExportData, true, "xlsx");
                AppController.ShowBrowser(browser);
            }
        }

        /// <summary>
        /// Printing is not gated by the free-trial flag here.
        /// </summary>
        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PrintTransactionData();
        }

        /// <summary>
        /// Show the help screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Free-trial users get an extra paragraph about the seven-day limit appended.
            String tMessage = "Select a date range using the from and to picker on the left and click refresh to load the data. Your SOLVEREX data will be shown in the chart below, detailing deposits, withdrawals and NET earnings on each day.\r\n\r\nClick on a specific day to see the use by hour on the selected date, you will also see the machines in use that day.";
            
            if (AppController.store.Free_Trial)
            {
                tMessage += "\r\n\r\nSome features are not available in the free version, you are limited to viewing only the last 7 days of data.\r\nPlease purchase a licence to enable all features.";
            }

            if (offline)
                ShowDialog(new view_help("Performance Data", tMessage));
            else
                AppController.ShowDialog(new view_help("Performance Data", tMessage));
        }

        /// <summary>
        /// Load the data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Result codes: 0 means failure, 1 means buckets were built, and 2 means the
            // response had no transactions. The result starts at 0 and the catch sets 0 again, so
            // any exception ends in the error message.
            e.Result = 0;
            try
            {
                long _from = 0;
                long _to = 0;

                //Query the data
                if (!offline)
                    data_response = AppController.SOLVEREX_Controller.GetMachineTransactions(selected_from.Date, selected_to, "");

                // Online, the query runs from midnight of the from-day up to selected_to. Offline,
                // the response already held is reused. An empty transaction list returns 2 with
                // dashboard_data left unchanged.
                if (data_response.payload.awpTransactions.Count() > 0)
                {
                    // The first bucket starts at midnight of the from-day, so a range that starts
                    // in the afternoon still counts that morning's transactions.
                    DateTime _start_date = selected_from.Date;
                    DateTime _start_end_date = selected_from.AddDays(1).Date;

                    // Bucket edges are turned into epoch milliseconds so they can be compared with
                    // each transaction's timeStamp.
                    _from = ConvertToTimestamp(_start_date);
                    _to = ConvertToTimestamp(_start_end_date);

                    Int32 day = 0;
                    dashboard_data = new DataClass();

                    var chart_start_date = _start_date;

                    // min and max are only written to the console.
                    var min = data_response.payload.awpTransactions.Min(i => i.timeStamp);
                    var max = data_response.payload.awpTransactions.Max(i => i.timeStamp);

                    Console.WriteLine("Min: " + min.ToString());
                    Console.WriteLine("Max: " + max.ToString());
                    
                    // Runs days + 1 times; each pass adds one entry to every list in
                    // dashboard_data, so all the lists stay the same length.
                    while (day <= days)
                    {
                        // The window is half-open, [from, to), so a transaction stamped exactly at
                        // midnight is counted once, in the later day.
                        var _data_list = data_response.payload.awpTransactions.Where(a => a.timeStamp >= _from && a.timeStamp < _to);
                        // transactionType is compared with an exact, case-sensitive match. Rows of
                        // any other type count toward neither deposits nor withdrawals.
                        var _deposits = _data_list.Where(b => b.transactionType.Equals("deposit"));
                        var _withdrawals = _data_list.Where(c => c.transactionType.Equals("withdrawal"));

                        Console.WriteLine(day.ToString() + " " + _from.ToString() + " : " + _to.ToString());
                        Console.WriteLine("Trans: " + _data_list.Count().ToString() + " Dep: " + _deposits.Count().ToString() + " Wit: " + _withdrawals.Count().ToString());

                        int deposit_count = _deposits.Count();
                        int withdrawal_count = _withdrawals.Count();

                        dashboard_data.DepositCount.Add(deposit_count);
                        dashboard_data.WithdrawalCount.Add(withdrawal_count);

                        //Calculate the daily totals
                        decimal da = Convert.ToDecimal(_deposits.Sum(i => i.amount)) / 100;
                        // Amounts and award amounts are divided by 100 to give the two-decimal
                        // values the charts and labels show.
                        decimal wi = Convert.ToDecimal(_withdrawals.Sum(i => i.amount)) / 100;
                        decimal awin = Convert.ToDecimal(_deposits.Sum(i => i.awardAmount)) / 100;
                        decimal awout = Convert.ToDecimal(_withdrawals.Sum(i => i.awardAmount)) / 100;
                        // Running NET up to and including this day. The earlier withdrawals are
                        // stored negated, so summing all four lists gives net so far, and today's
                        // figures are added on top. Example: day 0 has deposits 50, withdrawals 20
                        // and bonus in 5, so tot = 35. Day 1 has deposits 10 and withdrawals 30,
                        // so tot = 35 + (10 - 30) = 15.
                        decimal tot = dashboard_data.Deposits.Sum() + dashboard_data.AwardIn.Sum() + dashboard_data.Withdrawal.Sum() + dashboard_data.AwardOut.Sum() + (da - wi) + (awin - awout);

                        // Withdrawals and award-outs are stored negated so their columns fall
                        // below zero and list sums give net directly.
                        dashboard_data.Deposits.Add(da);
                        dashboard_data.Withdrawal.Add((Decimal.Zero - wi));
                        dashboard_data.AwardIn.Add(awin);
                        dashboard_data.AwardOut.Add((Decimal.Zero - awout));
                        // Daily NET passes through AppTools.CleanCurrency, while TotalNET keeps
                        // the raw running sum.
                        dashboard_data.NET.Add(AppTools.CleanCurrency((da - wi) + (awin - awout)));
                        // One label per bucket, formatted as day/month/year. BuildChartView uses
                        // these as the x-axis labels.
                        dashboard_data.Labels.Add(String.Format("{0:dd/MM/yyyy}", chart_start_date));
                        dashboard_data.TotalNET.Add(tot);
                        dashboard_data.AvgDeposit.Add((deposit_count > 0) ? AppTools.CleanCurrency((da + awin) / deposit_count) : 0);
                        dashboard_data.AvgWithdrawal.Add((withdrawal_count > 0) ? AppTools.CleanCurrency((wi + awout) / withdrawal_count) : 0);

                        // 86400000 ms is one day. Moving both edges keeps each window exactly one
                        // day wide, and chart_start_date advances in step for the labels.
                        _from = _from + 86400000;
                        _to = _to + 86400000;

                        chart_start_date = chart_start_date.AddDays(1);

                        day++;
                    }

                    // Result 1 tells the completion handler to draw the overview.
                    e.Result = 1;
                }
                else
                {
                    // Result 2 means there is nothing to chart; the completion handler shows an
                    // information message.
                    e.Result = 2;
                }
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        /// <summary>
        /// Build the dashboard information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. The splash opened before the worker started is hidden first,
            // whatever the result.
            Int32 _r = (Int32)e.Result;
            AppController.HideLoadingSplash();
            if (_r == 1)
            {
                // The chart is only rebuilt on success, so a failed or empty reload leaves the
                // previous chart showing.
                BuildChartView();
            }
            else if (_r == 2)
            {
                AppController.ShowMessage(message_overlay.INFORMATION, "No data found for the selected date range.");
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "An error occurred while building the dashboard, please reload the form and try again.");
        }

        /// <summary>
        /// Activate the SOLVEREX Connection and load data when ready
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            // Validate is awaited only when no authenticated session exists, with a splash around
            // the call. A failed validation shows an error and loads nothing.
            Boolean _auth = true;
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                AppController.ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                AppController.HideLoadingSplash();
            }

            if (_auth)
            {
                // If a previous load is still running, this request is dropped.
                if (!main_worker.IsBusy)
                {
                    // A fresh SeriesCollection is made for each load; BuildChartView assigns it to
                    // the chart.
                    data_series = new SeriesCollection();

                    AppController.ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        /// <summary>
        /// Build the chart view or the machine chart view based on selection
        /// </summary>
        /// <param name="tChartPoint"></param>
        private void lvc_solverex_chart_DataClick(object sender, ChartPoint tChartPoint)
        {
            // Only the overview reacts to clicks. In the overview each series holds one value per
            // day, so the point's Key is the day index used as current_key.
            if (view_level == 0)
            {
                current_key = tChartPoint.Key;
                GetDataPointInfo();
            }
        }

        private void img_prev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clamped at the first day. The day is reloaded even when it does not change.
            if (current_key > 0)
                current_key -= 1;

            GetDataPointInfo();
        }

        private void img_next_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clamped at the last bucket, index days.
            if (current_key < days)
                current_key += 1;

            GetDataPointInfo();
        }

        /// <summary>
        /// Return to the overview chart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void img_prior_view_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // From a single machine (level 2), clearing mach_serial returns to the same day's
            // all-machine view. From a day view, the overview is redrawn from dashboard_data with
            // no new query.
            if (view_level == 2)
            {
                mach_serial = "";
                GetDataPointInfo();
            }
            else
            {
                BuildChartView();
            }
        }

        #region Build Chart View 

        /// <summary>
        /// Build the default overview chart view
        /// </summary>
        private void BuildChartView()
        {
            // Reads indices 0..days of each dashboard_data list, so it must follow a successful
            // worker run for the current days value. It builds four stacked column series and two
            // line series, fills the summary labels for the whole range, closes the drill-down
            // panels and sets view_level to 0.
            var i = 0;

            //Now build the visual
            data_series.Clear();

            //Add the In & Out data columns
            ChartValues<double> data_in = new ChartValues<double>();
            // The same index loop copies one list into chart values for each of the six series
            // below.
            while (i <= days)
            {
                data_in.Add(Convert.ToDouble(dashboard_data.Deposits[i]));
                i++;
            }

            // Deposit and Bonus In are positive and stack above zero. Bonus Out and Withdrawal
            // hold negated values and fall below it.
            StackedColumnSeries serie_in = new StackedColumnSeries
            {
                Values = data_in,
                Title = "Deposit",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false
            };

            data_series.Add(serie_in);


            //StackedColumn
            i = 0;
            ChartValues<double> data_bonus_in = new ChartValues<double>();
            while (i <= days)
            {
                data_bonus_in.Add(Convert.ToDouble(dashboard_data.AwardIn[i]));
                i++;
            }

            StackedColumnSeries serie_in_bonus = new StackedColumnSeries
            {
                Values = data_bonus_in,
                Title = "Bonus In",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false
            };

            data_series.Add(serie_in_bonus);


            //Column
            i = 0;
            ChartValues<double> data_out_bonus = new ChartValues<double>();
            while (i <= days)
            {
                data_out_bonus.Add(Convert.ToDouble(dashboard_data.AwardOut[i]));
                i++;
            }

            StackedColumnSeries serie_out_bonus = new StackedColumnSeries
            {
                Values = data_out_bonus,
                Title = "Bonus Out",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false
            };

            data_series.Add(serie_out_bonus);

            i = 0;
            ChartValues<double> data_out = new ChartValues<double>();
            while (i <= days)
            {
                data_out.Add(Convert.ToDouble(dashboard_data.Withdrawal[i]));
                i++;
            }

            StackedColumnSeries serie_out = new StackedColumnSeries
            {
                Values = data_out,
                Title = "Withdrawal",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false
            };
            data_series.Add(serie_out);

            //Add the NET Line Data
            i = 0;
            ChartValues<double> data_value = new ChartValues<double>();
            while (i <= days)
            {
                data_value.Add(Convert.ToDouble(dashboard_data.NET[i]));
                i++;
            }

            // Per-day net, bonuses included.
            LineSeries serie = new LineSeries
            {
                Values = data_value,
                Title = "Daily NET"
            };

            data_series.Add(serie);

            //Add the NET Line Data
            i = 0;
            ChartValues<double> data_net = new ChartValues<double>();
            while (i <= days)
            {
                data_net.Add(Convert.ToDouble(dashboard_data.TotalNET[i]));
                i++;
            }

            // Cumulative net from TotalNET, drawn as a second line on the same axis.
            LineSeries serie_total_net = new LineSeries
            {
                Values = data_net,
                Title = "NET Earning"
            };

            data_series.Add(serie_total_net);

            // One x label per day bucket, taken from dashboard_data.Labels.
            lvc_solverex_chart.AxisX = new AxesCollection() { new Axis { Labels = dashboard_data.Labels } };
            lvc_solverex_chart.AxisY = new AxesCollection() { new Axis() { } };
            lvc_solverex_chart.Series = data_series;
            lvc_solverex_chart.LegendLocation = LegendLocation.Top;
            // The tooltip is only restyled when the chart has one. FindResource throws if either
            // brush key is missing from the resources.
            if (lvc_solverex_chart.DataTooltip != null)
            {
                lvc_solverex_chart.DataTooltip.Background = (SolidColorBrush)this.FindResource("PageAltBrush");
                lvc_solverex_chart.DataTooltip.Foreground = (SolidColorBrush)this.FindResource("TextBrush");
            }

            //Calculate Var
            decimal _avg_deposit = 0;
            // Range-wide averages take bonus-inclusive totals over the count of transactions.
            // Example: deposits plus bonus in of 150 over 3 deposits gives 50.00. The withdrawal
            // average is negative because those lists are stored negated.
            decimal _avg_withdrawal = 0;

            var _deposit_count = (dashboard_data.DepositCount.Sum());
            var _withdrawal_count = (dashboard_data.WithdrawalCount.Sum());
            if (_deposit_count > 0)
                _avg_deposit = AppTools.CleanCurrency((dashboard_data.Deposits.Sum() + dashboard_data.AwardIn.Sum()) / _deposit_count);
            if (_withdrawal_count > 0)
                _avg_withdrawal = AppTools.CleanCurrency((dashboard_data.Withdrawal.Sum() + dashboard_data.AwardOut.Sum()) / _withdrawal_count);

            // Players come from the response's distinct account count; the > 0 guard avoids
            // dividing by zero.
            var _players = data_response.payload.distinctPlayerAccounts;
            decimal _avg_deposit_player = 0;
            if (_players > 0)
                _avg_deposit_player = AppTools.CleanCurrency((dashboard_data.Deposits.Sum() + dashboard_data.AwardIn.Sum()) / _players);

            //Summary data
            lbl_total_in.Content = String.Format("{0:0.00}", (dashboard_data.Deposits.Sum() + dashboard_data.AwardIn.Sum()));
            // The out totals display as negative numbers because the underlying lists hold negated
            // values.
            lbl_total_out.Content = String.Format("{0:0.00}", (dashboard_data.Withdrawal.Sum() + dashboard_data.AwardOut.Sum()));
            lbl_bonus_in.Content = String.Format("{0:0.00}", dashboard_data.AwardIn.Sum());
            lbl_bonus_out.Content = String.Format("{0:0.00}", dashboard_data.AwardOut.Sum());
            lbl_deposits.Content = String.Format("{0:0}", dashboard_data.DepositCount.Sum());
            lbl_withdrawals.Content = String.Format("{0:0}", dashboard_data.WithdrawalCount.Sum());
            lbl_avg_deposit.Content = String.Format("{0:0.00}", _avg_deposit);
            lbl_avg_withdrawal.Content = String.Format("{0:0.00}", _avg_withdrawal);
            // These two label pairs are shared with the day view, which changes their captions to
            // machine figures, so the overview sets its own captions back.
            lbl_player_desc.Content = "Players";
            lbl_player_value.Content = String.Format("{0:0}", _players);
            lbl_player_dep_desc.Content = "Avg Deposit";
            lbl_player_dep_value.Content = String.Format("{0:0.00}", _avg_deposit_player);

            //Reset the last column and show it
            if (!last_column_open)
            {
                // Reopens column 6 if a single-machine view collapsed it.
                border_grid.ColumnDefinitions[6].Width = new GridLength(13, GridUnitType.Star);
                last_column_open = true;
            }

            // The toggles flip state, so each is called only when its panel is open.
            if (mach_list_open) ToggleMachineView();
            if (mach_data_open) ToggleMachineDataView();
            bdr_prior_view.Visibility = Visibility.Collapsed;
            lbl_view_desc.Margin = new Thickness(20, 0, 20, 0);
            // The heading shows the selected range as day/month/year dates.
            lbl_view_desc.Content = "Overview " + String.Format("{0:dd/MM/yyyy}", selected_from) + " - " + String.Format("{0:dd/MM/yyyy}", selected_to);
            view_level = 0;
        }

        #endregion

        #region Build Date Point Data

        /// <summary>
        /// Builds the drill-down for day current_key. Without a machine filter it totals every
        /// machine hour by hour; with one it covers only that serial. It also syncs the machine
        /// list with the serials seen that day, redraws the chart, fills the labels and sets
        /// view_level to 1 or 2.
        /// </summary>
        private void GetDataPointInfo()
        {
            // Kept false until the end so that selection changes caused by list edits below do not
            // call back into this method.
            data_info_loaded = false;
            Boolean _resetFilter = false;

            // The filter uses .Date, so the time of day in selected_from does not shift the day
            // window.
            DateTime point_time = selected_from.AddDays(current_key);
            DateTime next_date = point_time.AddDays(1);

            //Setup the blank data lists
            List<decimal> _in = new List<decimal>();
            // Parallel hourly lists; each pass of the hour loop appends exactly one entry to each.
            List<decimal> _out = new List<decimal>();
            List<decimal> _bonus_in = new List<decimal>();
            List<decimal> _bonus_out = new List<decimal>();
            List<decimal> _net = new List<decimal>();
            List<String> _labels = new List<string>();

            // Summary figures default to zero, so a day with no transactions shows zeros and an
            // empty chart.
            decimal deposit = 0;
            decimal deposit_bonus = 0;
            decimal withdrawal = 0;
            decimal withdrawal_bonus = 0;
            decimal dep_avg = 0;
            decimal with_avg = 0;
            int dep_count = 0;
            int with_count = 0;
            decimal total_net = 0;

            String first_date = "";
            String last_date = "";

            //Filter the records for the two dates
            var _data_list = data_response.payload.awpTransactions.Where(a => a.timeStamp >= ConvertToTimestamp(point_time.Date) && a.timeStamp < ConvertToTimestamp(next_date.Date));

            // On an empty day the machine list is cleared and the empty series are still drawn.
            if (_data_list.Count() > 0)
            {
                //Check if the view should remove the active machine filter, if the active machine doesn't exist in this selection, switch to show this day total.
                var mach = _data_list.Select(i => i.manufacturersAwpSerialNumber).Distinct();
                // When prev or next moves to a day on which the chosen machine has no
                // transactions, the filter is dropped and _resetFilter later shows the reset
                // alert.
                if (mach.Count() > 0 && mach_serial.Length > 0)
                {
                    if (!mach.Contains(mach_serial))
                    {
                        mach_serial = "";
                        _resetFilter = true;
                    }
                }

                //Check if this view should restricted to users serial number only
                if (mach_serial.Length > 0)
                {
                    // A provisional heading; it is replaced below once the machine's data is read.
                    lbl_view_desc.Content = String.Format("{0:dd/MM/yyyy}", point_time) + " - Machine: " + mach_serial;
                    //Get the hourly data and populate the ticker
                    var hourly_data = _data_list.Where(a => a.manufacturersAwpSerialNumber.Equals(mach_serial));

                    //Check there is some data
                    if (hourly_data.Count() > 0)
                    {
                        // Summary totals for the selected machine on this day.
                        var _de = hourly_data.Where(b => b.transactionType.Equals("deposit"));
                        var _with = hourly_data.Where(c => c.transactionType.Equals("withdrawal"));

                        var min = hourly_data.Min(i => i.timeStamp);
                        var max = hourly_data.Max(i => i.timeStamp);

                        deposit = Convert.ToDecimal(_de.Sum(i => i.amount)) / 100;
                        withdrawal = Convert.ToDecimal(_with.Sum(i => i.amount)) / 100;
                        deposit_bonus = Convert.ToDecimal(_de.Sum(i => i.awardAmount)) / 100;
                        withdrawal_bonus = Convert.ToDecimal(_with.Sum(i => i.awardAmount)) / 100;

                        with_avg = 0;
                        dep_avg = 0;
                        dep_count = _de.Count();
                        with_count = _with.Count();
                        if (dep_count > 0)
                        {
                            // Average deposit includes bonus in. Example: deposits 40 and bonus 5
                            // over 3 deposits gives 15.
                            dep_avg = (deposit + deposit_bonus) / dep_count;
                        }
                        if (with_count > 0)
                        {
                            // Negated so the average out shows as negative, like the other out
                            // figures.
                            with_avg = Decimal.Zero - (withdrawal + withdrawal_bonus) / with_count;
                        }

                        //Calculate total net
                        total_net = (deposit + deposit_bonus) - (withdrawal + withdrawal_bonus);

                        // total_net above includes bonuses; the hourly net below does not.
                        DateTime first_trans = ConvertTimestampToDate(min);
                        DateTime last_trans = ConvertTimestampToDate(max);

                        first_date = String.Format("{0:HH:mm}", first_trans);
                        last_date = String.Format("{0:HH:mm}", last_trans);

                        lbl_view_desc.Content = "Viewing Machine " + mach_serial + " (" + String.Format("{0:dd/MM/yyyy}", point_time) + ")";

                        //Get the first date time, ignore the millis
                        while (first_trans.Date == last_trans.Date && first_trans.Hour <= last_trans.Hour)
                        {
                            // Each bucket starts on the whole hour, while first_trans keeps its
                            // minutes and advances by an hour. Example: first at 09:40 and last at
                            // 11:05 gives buckets 09:00, 10:00 and 11:00; then first_trans reaches
                            // 12:40 and the loop stops.
                            DateTime start_time = new DateTime(first_trans.Year, first_trans.Month, first_trans.Day, first_trans.Hour, 0, 0);
                            DateTime end_time = start_time.AddHours(1);

                            //Filter the collection to the times selected
                            var _hours = hourly_data.Where(a => a.timeStamp >= ConvertToTimestamp(start_time) && a.timeStamp < ConvertToTimestamp(end_time));

                            // Hours inside the span with no transactions still get a zero entry,
                            // so the x-axis has no gaps.
                            var _hour_deposits = _hours.Where(b => b.transactionType.Equals("deposit"));
                            var _hour_withdrawals = _hours.Where(c => c.transactionType.Equals("withdrawal"));

                            decimal hour_dep = Convert.ToDecimal(_hour_deposits.Sum(i => i.amount)) / 100;
                            decimal hour_with = Convert.ToDecimal(_hour_withdrawals.Sum(i => i.amount)) / 100;
                            decimal hour_dep_bonus = Convert.ToDecimal(_hour_deposits.Sum(i => i.awardAmount)) / 100;
                            decimal hour_with_bonus = Convert.ToDecimal(_hour_withdrawals.Sum(i => i.awardAmount)) / 100;


                            // Hourly net is deposits minus withdrawals only; award amounts are
                            // left out.
                            decimal hour_net = (hour_dep - hour_with);

                            // Outgoing values are negated so they plot below zero, as in the
                            // overview.
                            _in.Add(hour_dep);
                            _out.Add((Decimal.Zero - hour_with));
                            _bonus_in.Add(hour_dep_bonus);
                            _bonus_out.Add((Decimal.Zero - hour_with_bonus));
                            _net.Add(hour_net);
                            _labels.Add(String.Format("{0:HH:mm}", start_time));


                            //Move forward an hour
                            first_trans = first_trans.AddHours(1);
                        }
                    }
                }
                else
                {
                    //Get the range of hours worked on this date
                    if (_data_list.Count() > 0)
                    {
                        //Get the totals for the summary view
                        var _all_de = _data_list.Where(b => b.transactionType.Equals("deposit"));
                        var _all_with = _data_list.Where(c => c.transactionType.Equals("withdrawal"));

                        // The earliest and latest stamps of the day set the hour span and the
                        // heading.
                        var all_min = _data_list.Min(i => i.timeStamp);
                        var all_max = _data_list.Max(i => i.timeStamp);

                        deposit = Convert.ToDecimal(_all_de.Sum(i => i.amount)) / 100;
                        withdrawal = Convert.ToDecimal(_all_with.Sum(i => i.amount)) / 100;
                        deposit_bonus = Convert.ToDecimal(_all_de.Sum(i => i.awardAmount)) / 100;
                        withdrawal_bonus = Convert.ToDecimal(_all_with.Sum(i => i.awardAmount)) / 100;
                        dep_avg = 0;
                        with_avg = 0;
                        dep_count = _all_de.Count();
                        with_count = _all_with.Count();

                        // The averages follow the same rules as the single-machine branch.
                        if (dep_count > 0)
                        {
                            dep_avg = (deposit + deposit_bonus) / dep_count;
                        }
                        if (with_count > 0)
                        {
                            with_avg = Decimal.Zero - (withdrawal + withdrawal_bonus) / with_count;
                        }

                        //Calculate total net
                        total_net = (deposit + deposit_bonus) - (withdrawal + withdrawal_bonus);

                        //Convert to DateTime
                        DateTime all_first_trans = ConvertTimestampToDate(all_min);
                        // Copied so that first_trans can advance through the hours while
                        // all_first_trans keeps the time shown in the heading.
                        DateTime first_trans = all_first_trans;
                        DateTime all_last_trans = ConvertTimestampToDate(all_max);

                        first_date = String.Format("{0:HH:mm}", all_first_trans);
                        last_date = String.Format("{0:HH:mm}", all_last_trans);

                        // Example heading: the day's date followed by the first and last
                        // transaction times, such as 09:40 - 17:15.
                        lbl_view_desc.Content = "Viewing " + String.Format("{0:dd/MM/yyyy}", point_time) + " " + String.Format("{0:HH:mm}", all_first_trans) + " - " + String.Format("{0:HH:mm}", all_last_trans);

                        //Get the first date time, ignore the millis
                        Int32 hour = first_trans.Hour;
                        // Integer hour counter from the first transaction's hour to the last
                        // one's, inclusive. It produces the same buckets as the single-machine
                        // loop.
                        while (hour <= all_last_trans.Hour)
                        {
                            // The bucket start is built from first_trans, which moves forward one
                            // hour per pass alongside the counter.
                            DateTime start_time = new DateTime(first_trans.Year, first_trans.Month, first_trans.Day, first_trans.Hour, 0, 0);
                            DateTime end_time = start_time.AddHours(1);

                            //Filter the collection to the times selected
                            var _hours = _data_list.Where(a => a.timeStamp >= ConvertToTimestamp(start_time) && a.timeStamp < ConvertToTimestamp(end_time));
                            var _hour_deposits = _hours.Where(b => b.transactionType.Equals("deposit"));
                            var _hour_withdrawals = _hours.Where(c => c.transactionType.Equals("withdrawal"));

                            decimal hour_dep = Convert.ToDecimal(_hour_deposits.Sum(i => i.amount)) / 100;
                            decimal hour_with = Convert.ToDecimal(_hour_withdrawals.Sum(i => i.amount)) / 100;
                            decimal hour_dep_bonus = Convert.ToDecimal(_hour_deposits.Sum(i => i.awardAmount)) / 100;
                            decimal hour_with_bonus = Convert.ToDecimal(_hour_withdrawals.Sum(i => i.awardAmount)) / 100;
                            decimal hour_net = (hour_dep - hour_with);

                            // Outgoing values are negated so they plot below zero.
                            _in.Add(hour_dep);
                            _out.Add((Decimal.Zero - hour_with));
                            _bonus_in.Add(hour_dep_bonus);
                            _bonus_out.Add((Decimal.Zero - hour_with_bonus));
                            _net.Add(hour_net);
                            _labels.Add(String.Format("{0:HH:mm}", start_time));

                            //Move forward an hour
                            first_trans = first_trans.AddHours(1);

                            hour++;
                        }
                    }
                }

                //Machines data
                if (machine_data == null)
                {
                    // Created lazily and bound once; later passes only edit its contents.
                    machine_data = new ObservableCollection<MachineClass>();
                    lv_machines.ItemsSource = machine_data;
                }

                if (mach.Count() > 0)
                {
                    //Build the machine list for the associated dates
                    foreach (var m in mach)
                    {
                        // All of this day's transactions for one serial give that machine's row.
                        var _m = _data_list.Where(a => a.manufacturersAwpSerialNumber.Equals(m));
                        var _mde = _m.Where(b => b.transactionType.Equals("deposit"));
                        var _mwi = _m.Where(c => c.transactionType.Equals("withdrawal"));

                        var m_min = _m.Min(i => i.timeStamp);
                        var m_max = _m.Max(i => i.timeStamp);

                        MachineClass _newRow = new MachineClass();
                        _newRow.MachineSerial = m;
                        // The machine name is taken from the first matching transaction.
                        _newRow.MachineName = _m.First().machineDescription;
                        _newRow.FirstTransaction = ConvertTimestampToDate(m_min);
                        _newRow.LastTransaction = ConvertTimestampToDate(m_max);
                        // The site fields are filled with fixed blanks.
                        _newRow.SiteID = 0;
                        _newRow.SiteName = "";
                        _newRow.SiteTown = "";
                        _newRow.SitePostcode = "";

                        decimal tDeposit = Convert.ToDecimal(_mde.Sum(i => i.amount)) / 100;
                        decimal tWithdrawal = Convert.ToDecimal(_mwi.Sum(i => i.amount)) / 100;
                        decimal tDepositBonus = Convert.ToDecimal(_mde.Sum(i => i.awardAmount)) / 100;
                        decimal tWithdrawalBonus = Convert.ToDecimal(_mwi.Sum(i => i.awardAmount)) / 100;
                        // Machine NET includes bonuses in both directions.
                        decimal tNET = (tDeposit + tDepositBonus) - (tWithdrawal + tWithdrawalBonus);
                        _newRow.NET = tNET; 

                        //Find it in the machine list, if not then add it, wise versa
                        Boolean found = false;
                        // An existing row is updated property by property rather than replaced, so
                        // the bound item and any selection survive. Each setter raises
                        // PropertyChanged, so the row redraws.
                        foreach (var existing in machine_data)
                        {
                            if (m == existing.MachineSerial)
                            {
                                existing.MachineSerial = _newRow.MachineSerial;
                                existing.MachineName = _newRow.MachineName;
                                existing.FirstTransaction = _newRow.FirstTransaction;
                                existing.LastTransaction = _newRow.LastTransaction;
                                existing.SiteID = _newRow.SiteID;
                                existing.SiteName = _newRow.SiteName;
                                existing.SiteTown = _newRow.SiteTown;
                                existing.SitePostcode = _newRow.SitePostcode;
                                existing.NET = _newRow.NET;
                                found = true;
                                break;
                            }
                        }

                        // Serials not yet listed are appended.
                        if (!found)
                            machine_data.Add(_newRow);
                    }
                }
                // Rows for serials absent this day are gathered first and removed afterwards,
                // because removing from the collection while iterating it throws.
                ObservableCollection<MachineClass> _removable = new ObservableCollection<MachineClass>();
                foreach (MachineClass mc in machine_data)
                {
                    Boolean found = false;
                    foreach (var fm in mach)
                    {
                        if (fm == mc.MachineSerial)
                        {
                            found = true;
                            break;
                        }
                    }

                    //if its not found, mark for deletion
                    if (!found)
                        _removable.Add(mc);
                }

                // Removing the rows after the loop leaves the list holding exactly this day's
                // serials.
                foreach (MachineClass mc in _removable)
                {
                    machine_data.Remove(mc);
                }

                //Deselect any machine in the list
                if (mach_serial.Length < 1)
                {
                    // With no machine filter the selection is cleared. The handler then sets
                    // mach_serial to empty and, since data_info_loaded is false, does not reload.
                    lv_machines.SelectedItem = null;
                }
            }
            else if (machine_data != null)
                machine_data.Clear();


            //Visualise the data
            //First clear the current series
            data_series.Clear();

            //Add the In & Out data columns
            StackedColumnSeries serie_in = new StackedColumnSeries
            {
                Title = "Deposit",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false,
                Values = new ChartValues<double>()
            };

            // Each drill-down series starts with an empty value list, filled hour by hour below.
            StackedColumnSeries serie_in_bonus = new StackedColumnSeries
            {
                Title = "Bonus In",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false,
                Values = new ChartValues<double>()
            };



            //Column
            StackedColumnSeries serie_out_bonus = new StackedColumnSeries
            {
                Title = "Bonus Out",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false,
                Values = new ChartValues<double>()
            };



            // Withdrawal values arrive already negated in _out.
            StackedColumnSeries serie_out = new StackedColumnSeries
            {
                Title = "Withdrawal",
                StackMode = StackMode.Values, // this is not necessary, values is the default configuration
                DataLabels = false,
                Values = new ChartValues<double>()
            };


            //Add the NET Line Data
            LineSeries serie = new LineSeries
            {
                Title = "NET",
                DataLabels = false,
                Values = new ChartValues<double>()
            };

            // All five hourly lists have the same length, so _in.Count indexes every one of them.
            for (int f = 0; f < _in.Count; f++)
            {
                serie_in.Values.Add(Convert.ToDouble(_in[f]));
                serie_out.Values.Add(Convert.ToDouble(_out[f]));
                serie_in_bonus.Values.Add(Convert.ToDouble(_bonus_in[f]));
                serie_out_bonus.Values.Add(Convert.ToDouble(_bonus_out[f]));
                serie.Values.Add(Convert.ToDouble(_net[f]));
            }

            // These series are added in a different order from BuildChartView.
            data_series.Add(serie_in);
            data_series.Add(serie_out);
            data_series.Add(serie_in_bonus);
            data_series.Add(serie_out_bonus);
            data_series.Add(serie);


            // One label per hour bucket, formatted as HH:mm.
            lvc_solverex_chart.AxisX = new AxesCollection() { new Axis { Labels = _labels } };
            lvc_solverex_chart.AxisY = new AxesCollection() { new Axis() { } };
            lvc_solverex_chart.Series = data_series;

            //Summary data

            lbl_total_in.Content = String.Format("{0:0.00}", (deposit + deposit_bonus));
            // Out figures are negated here for display, since these locals hold positive sums.
            lbl_total_out.Content = String.Format("{0:0.00}", (Decimal.Zero - (withdrawal + withdrawal_bonus)));
            lbl_bonus_in.Content = String.Format("{0:0.00}", deposit_bonus);
            lbl_bonus_out.Content = String.Format("{0:0.00}", (Decimal.Zero - withdrawal_bonus));
            lbl_deposits.Content = String.Format("{0:0}", dep_count);
            lbl_withdrawals.Content = String.Format("{0:0}", with_count);
            lbl_avg_deposit.Content = String.Format("{0:0.00}", dep_avg);
            lbl_avg_withdrawal.Content = String.Format("{0:0.00}", with_avg);
            // First and last transaction times as HH:mm, or empty on a day with no data.
            lbl_first_transaction.Content = first_date;
            lbl_last_transaction.Content = last_date;
            lbl_total_net.Content = String.Format("{0:0.00}", total_net);

            //Close or open machine data detail if required
            if (!mach_list_open) ToggleMachineView();
            // Opens the machine list and data row if closed; BuildChartView closes them again.
            if (!mach_data_open) ToggleMachineDataView();
            bdr_prior_view.Visibility = Visibility.Visible;
            lbl_view_desc.Margin = new Thickness(20, 0, 10, 0);
            // A machine filter gives level 2 and hides column 6. Otherwise the level is 1 and the
            // shared labels show machine count and average NET.
            if (mach_serial.Length > 0)
            {
                view_level = 2;
                img_prior_view.ToolTip = "Return To Day Overview";

                // The single-machine view collapses column 6 to zero width; BuildChartView and the
                // level-1 branch restore it.
                border_grid.ColumnDefinitions[6].Width = new GridLength(0);
                last_column_open = false;
            }
            else
            {
                view_level = 1;
                img_prior_view.ToolTip = "Return To Summary";

                // A reset clears mach_serial, so the alert can only fire in this branch.
                if (_resetFilter)
                    ShowViewResetAlert();

                //Set the last column to open
                if (!last_column_open)
                {
                    // Restores column 6 to 13* after a single-machine view.
                    border_grid.ColumnDefinitions[6].Width = new GridLength(13, GridUnitType.Star);
                    last_column_open = true;
                }

                //Get the summary metrics
                decimal avg_net = 0;
                // Average NET per machine. Example: three machines with NET 30, -10 and 40 give 60
                // / 3 = 20.00. If no machines are listed, both figures stay 0.
                Int32 machines = 0;
                if (machine_data != null && machine_data.Count > 0)
                {
                    machines = machine_data.Count();
                    avg_net = machine_data.Sum(i => i.NET) / machines;
                }


                //Summary data
                lbl_player_desc.Content = "Machines";
                lbl_player_value.Content = String.Format("{0:0}", machines);
                lbl_player_dep_desc.Content = "Avg NET";
                lbl_player_dep_value.Content = String.Format("{0:0.00}", avg_net);
            }

            // From here on, selecting a machine in the list triggers a reload.
            data_info_loaded = true;
        }

        #endregion

        #region SOLVEREX Commands

        /// <summary>
        /// Milliseconds since the Unix epoch. DateTime subtraction ignores Kind, so the wall-clock
        /// value is counted as-is; ConvertTimestampToDate reverses it the same way, so the two
        /// round-trip.
        /// </summary>
        private long ConvertToTimestamp(DateTime V)
        {
            return (long)((V - new DateTime(1970, 1, 1)).TotalMilliseconds);
        }

        #endregion

        /// <summary>
        /// The close button is only made visible in offline mode.
        /// </summary>
        private void bdr_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Convert Millis to data time
        /// </summary>
        /// <param name="_millis"></param>
        /// <returns></returns>
        private DateTime ConvertTimestampToDate(long _millis)
        {
            // The inverse of ConvertToTimestamp: the epoch plus the given milliseconds, with no
            // time-zone change.
            DateTime source_time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return source_time.AddMilliseconds(_millis);
        }

        #region Machine List View

        /// <summary>
        /// Flips mach_list_open and animates column 0 of detail_grid from its current width to 0 or
        /// 200.
        /// </summary>
        private void ToggleMachineView()
        {
            if (mach_list_open)
            {
                mach_list_open = false;
                GridAnimate.AnimateColumnWidth(detail_grid, 0, detail_grid.ColumnDefinitions[0].ActualWidth, 0);
            }
            else
            {
                mach_list_open = true;
                GridAnimate.AnimateColumnWidth(detail_grid, 0, detail_grid.ColumnDefinitions[0].ActualWidth, 200);
            }
        }

        /// <summary>
        /// Flips mach_data_open and animates row 1 of chart_grid from its current height to 0 or
        /// 60.
        /// </summary>
        private void ToggleMachineDataView()
        {
            if (mach_data_open)
            {
                mach_data_open = false;
                GridAnimate.AnimateRowHeight(chart_grid, 1, chart_grid.RowDefinitions[1].ActualHeight, 0);
            }
            else
            {
                mach_data_open = true;
                GridAnimate.AnimateRowHeight(chart_grid, 1, chart_grid.RowDefinitions[1].ActualHeight, 60);
            }
        }

        /// <summary>
        /// Slides the alert column open to 270 wide; AlertTimer_Tick closes it after three seconds.
        /// </summary>
        public void ShowViewResetAlert()
        {
            GridAnimate.AnimateColumnWidth(alert_grid, 0, alert_grid.ColumnDefinitions[0].ActualWidth, 270);

            //Start the alert timer
            if (AlertTimer == null)
            {
                // The timer is created only once, so the Tick handler is attached only once.
                AlertTimer = new DispatcherTimer();
                AlertTimer.Tick += AlertTimer_Tick;
                AlertTimer.Interval = new TimeSpan(0, 0, 3);
            }
            AlertTimer.Start();
        }

        private void AlertTimer_Tick(object sender, EventArgs e)
        {
            // Collapses the alert and stops the timer, so it fires once per alert.
            GridAnimate.AnimateColumnWidth(alert_grid, 0, alert_grid.ColumnDefinitions[0].ActualWidth, 0);
            if (AlertTimer.IsEnabled)
            {
                AlertTimer.Stop();
            }
        }

        /// <summary>
        /// Picking a machine reloads the current day for that serial. Clearing the selection only
        /// forgets the serial and leaves the current view in place.
        /// </summary>
        private void lv_machines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (lv_machines.SelectedItem != null)
            {
                if (data_info_loaded)
                {
                    // The list is bound to MachineClass items, so the as-cast gets the chosen row.
                    MachineClass _data = lv_machines.SelectedItem as MachineClass;
                    mach_serial = _data.MachineSerial;
                    GetDataPointInfo();
                }
            }
            else
            {
                // The current chart is not rebuilt here.
                mach_serial = "";
            }
        }
        #endregion

        /// <summary>
        /// Called by FileBrowser with the chosen path. Writes every transaction in the current
        /// response, for the whole range and not the drilled-down day, to one worksheet. Any
        /// failure, including no search having run, ends in the catch.
        /// </summary>
        private void ExportData(String fileLocation)
        {
            try
            {
                Int32 c = 0;
                Int32 r = 1;

                //Setup the excel doc
                var wb = new XLWorkbook();
                // The workbook has a single sheet.
                var ws_details = wb.Worksheets.Add("Performance Data");

                // Six columns, matching the print table's headers.
                String[] _headers = new string[] {
                "Date/Time",
                "Operator ref",
                "Serial no",
                "Type",
                "Amount In/Out",
                "Bonus In/Out"
            };

                //Write the headers
                c = 1;
                foreach (String _h in _headers)
                {
                    ws_details.Cell(1, c).Value = _h;
                    // Header cells are bold with a thin bottom border; columns are sized to the
                    // headers now and resized after the data is written.
                    ws_details.Cell(1, c).Style.Font.SetBold().Border.SetBottomBorder(XLBorderStyleValues.Thin);
                    ws_details.Column(c).AdjustToContents();
                    c++;
                }

                // Data starts on row 2.
                r++;

                // Text columns are left-aligned and amount columns right-aligned.
                ws_details.Column(1).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws_details.Column(2).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws_details.Column(3).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws_details.Column(4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws_details.Column(5).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                ws_details.Column(6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

                // One row per transaction, in response order.
                foreach (var t in data_response.payload.awpTransactions)
                {
                    ws_details.Cell(r, 1).SetValue(t.date);
                    ws_details.Cell(r, 1).Style.DateFormat.Format = "dd/MM/yyyy HH:mm";
                    ws_details.Cell(r, 2).SetValue(t.operatorMachineReference);
                    // Stored as text, so numeric-looking references are not turned into numbers.
                    ws_details.Cell(r, 2).DataType = XLDataType.Text;
                    ws_details.Cell(r, 3).SetValue(t.manufacturersAwpSerialNumber);
                    ws_details.Cell(r, 3).DataType = XLDataType.Text;
                    ws_details.Cell(r, 4).SetValue(t.transactionType);
                    ws_details.Cell(r, 4).DataType = XLDataType.Text;
                    // Amounts are divided by 100 and shown with thousands separators and two
                    // decimals.
                    ws_details.Cell(r, 5).SetValue(Convert.ToDouble(t.amount) / 100);
                    ws_details.Cell(r, 5).DataType = XLDataType.Number;
                    ws_details.Cell(r, 5).Style.NumberFormat.Format = "#,##0.00";
                    ws_details.Cell(r, 6).SetValue(Convert.ToDouble(t.awardAmount) / 100);
                    ws_details.Cell(r, 6).DataType = XLDataType.Number;
                    ws_details.Cell(r, 6).Style.NumberFormat.Format = "#,##0.00";
                    r++;
                }

                //Adjust the columns to fit the content
                ws_details.Column(1).AdjustToContents();
                // Widths are recomputed now that the data is written.
                ws_details.Column(2).AdjustToContents();
                ws_details.Column(3).AdjustToContents();
                ws_details.Column(4).AdjustToContents();
                ws_details.Column(5).AdjustToContents();
                ws_details.Column(6).AdjustToContents();

                // Apply autofilter to headers
                ws_details.RangeUsed().SetAutoFilter();

                //Save it!
                wb.SaveAs(fileLocation);


                // A collection is forced after saving.
                GC.Collect();

                if (offline)
                    ShowMessage(message_overlay.SUCCESS, "");
                else
                    AppController.ShowMessage(message_overlay.SUCCESS, "");
            }
            catch (Exception ex)
            {
                // In debug mode the failure text is kept in AppController.debug_data before the
                // user sees the error.
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData()
                    {
                        Date = DateTime.Now,
                        Message = "PER Export - " + ex.Message
                    });
                }
                if (offline)
                    ShowMessage(message_overlay.ERROR, "There was an error saving the file, please try again.");
                else
                    AppController.ShowMessage(message_overlay.ERROR, "There was an error saving the file, please try again.");

            }
        }


        /// <summary>
        /// Builds a print document from the response's own requestTotals, not from the chart
        /// buckets, then lists every transaction.
        /// </summary>
        private void PrintTransactionData()
        {
            try
            {
                //Currency result
                Double _net_diff = Convert.ToDouble(data_response.payload.requestTotals.totalDepositAmount + data_response.payload.requestTotals.totalDepositAwardAmount) / 100
                    - Convert.ToDouble(data_response.payload.requestTotals.totalWithdrawalAmount + data_response.payload.requestTotals.totalWithdrawalAwardAmount) / 100;

                //Create the print blocks
                List<PrintBlock> _list = new List<PrintBlock>();
                // Totals come from the service's requestTotals, divided by 100 like the other
                // amounts.
                _list.Add(new PrintBlock() { Text = "SOLVEREX Performance Data", Type = PrintBlock.TYPE_HEADER });
                // Six columns of label and value pairs; the three arrays give the alignment,
                // weight and width of each column in order.
                _list.Add(new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new TextAlignment[] { TextAlignment.Right, TextAlignment.Left, TextAlignment.Right, TextAlignment.Left, TextAlignment.Right, TextAlignment.Left },
                    CellWeights = new FontWeight[] { FontWeights.Bold, FontWeights.Normal, FontWeights.Bold, FontWeights.Normal, FontWeights.Bold, FontWeights.Normal },
                    CellSizes = new double[] { 20, 10, 20, 10, 20, 20 },
                    Cells = new List<String[]>()
                    {
                        new String[]{"Start: ",string.Format("{0:dd/MM/yyyy}", selected_from),"Deposits: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalDepositAmount) / 100)),"Withdrawals: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalWithdrawalAmount) / 100)) },
                        new String[]{"End: ",string.Format("{0:dd/MM/yyyy}", selected_to),"Bonus In: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalDepositAwardAmount) / 100)),"Bonus Out: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalWithdrawalAwardAmount) / 100)) },
                        new String[]{"Total NET: ",string.Format("{0:0.00}",_net_diff),"Total Deposits: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalDepositAmount + data_response.payload.requestTotals.totalDepositAwardAmount) / 100)),"Total Withdrawals: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalWithdrawalAmount + data_response.payload.requestTotals.totalWithdrawalAwardAmount) / 100)) },
                        new String[]{"","","","","",""},
                        new String[]{"Unique players: ",data_response.payload.distinctPlayerAccounts.ToString(),"AVG Deposit: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalDepositAmount + data_response.payload.requestTotals.totalDepositAwardAmount) / Convert.ToDouble(data_response.payload.distinctPlayerAccounts) / 100)),"AVG Withdrawal: ",string.Format("{0:0.00}", (Convert.ToDouble(data_response.payload.requestTotals.totalWithdrawalAmount + data_response.payload.requestTotals.totalWithdrawalAwardAmount)) / Convert.ToDouble(data_response.payload.distinctPlayerAccounts) / 100) },
                    },
                    FontSize = 11
                });


                //Blank Space
                _list.Add(new PrintBlock() { Type = PrintBlock.TYPE_DIVIDER });

                // The subheading for the transaction table that follows.
                _list.Add(new PrintBlock() { Type = PrintBlock.TYPE_SUBHEADER, Text = "Transaction Data" });

                // The table starts with its header row; one row per transaction is added below.
                PrintBlock _dt_block = new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new TextAlignment[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Right, TextAlignment.Right },
                    CellSizes = new double[] { 20, 20, 20, 20, 10, 10 },
                    Cells = new List<String[]>()
                    {
                        new String[]{ "Date/Time", "Operator ref", "Serial no", "Type", "Amount In/Out", "Bonus In/Out" },
                    },
                    FontSize = 11
                };

                //Now build the first data
                if (data_response.payload.awpTransactions.Count() > 0)
                {
                    // Each row mirrors one row of the Excel export.
                    foreach (var _row in data_response.payload.awpTransactions)
                    {
                        _dt_block.Cells.Add(new String[] { String.Format("{0:dd/MM/yyyy HH:mm}", _row.date), _row.operatorMachineReference, _row.manufacturersAwpSerialNumber, _row.transactionType, String.Format("{0:0.00}", Convert.ToDouble(_row.amount) / 100), String.Format("{0:0.00}", Convert.ToDouble(_row.awardAmount) / 100) });
                    }

                    _list.Add(_dt_block);
                }
                else
                {
                    // With no transactions the header-only table is still printed, followed by a
                    // bold notice.
                    _list.Add(_dt_block);
                    _list.Add(new PrintBlock() { Text = "There is no transaction data", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });
                }

                //Build the doc
                var pf = new PrintFactory();
                // In offline mode one extra trailing argument is passed to CreateDocument.
                if (offline)
                    pf.CreateDocument(_list, "SOLVEREX Performance Data", true, null, true);
                else
                    pf.CreateDocument(_list, "SOLVEREX Performance Data", true, null);


            }
            catch (Exception ex)
            {
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData()
                    {
                        Date = DateTime.Now,
                        Message = "PER Export - " + ex.Message
                    });
                }
                if (offline)
                    ShowMessage(message_overlay.ERROR, "There was an error creating the print, please try again.");
                else
                    AppController.ShowMessage(message_overlay.ERROR, "There was an error saving the file, please try again.");

            }
        }

        /// <summary>
        /// Local class to store the range data
        /// </summary>
        private class DataClass
        {
            /// <summary>
            /// Parallel per-day lists: index i in every list refers to the day selected_from.Date
            /// plus i days, and main_worker_DoWork appends to all of them together.
            /// </summary>
            public Int32 ViewType { get; set; }
            public List<decimal> Deposits { get; set; }
            /// <summary>
            /// Stored negated, as are AwardOut values.
            /// </summary>
            public List<decimal> Withdrawal { get; set; }
            public List<decimal> AwardIn { get; set; }
            public List<decimal> AwardOut { get; set; }
            public List<decimal> NET { get; set; }
            public List<decimal> TotalNET { get; set; }
            public List<String> Labels { get; set; }
            public List<Int32> DepositCount { get; set; }
            public List<Int32> WithdrawalCount { get; set; }
            public List<decimal> AvgDeposit { get; set; }
            public List<decimal> AvgWithdrawal { get; set; }

            public DataClass()
            {
                Deposits = new List<decimal>();
                Withdrawal = new List<decimal>();
                AwardIn = new List<decimal>();
                AwardOut = new List<decimal>();
                NET = new List<decimal>();
                Labels = new List<string>();
                DepositCount = new List<Int32>();
                WithdrawalCount = new List<Int32>();
                AvgDeposit = new List<decimal>();
                AvgWithdrawal = new List<decimal>();
                TotalNET = new List<decimal>();
            }
        }

        /// <summary>
        /// A row in the machine list. Every setter raises PropertyChanged, even when the value is
        /// unchanged, so in-place updates from GetDataPointInfo refresh the bound row.
        /// </summary>
        private class MachineClass : INotifyPropertyChanged
        {
            private String _machineName;
            public String MachineName
            {
                get { return _machineName; }
                set
                {
                    _machineName = value;
                    RaisePropertyChanged("MachineName");
                }
            }

            private String _machineSerial;
            public String MachineSerial
            {
                get { return _machineSerial; }
                set
                {
                    _machineSerial = value;
                    RaisePropertyChanged("MachineSerial");
                }
            }

            private decimal _net;
            public decimal NET
            {
                get { return _net; }
                set
                {
                    _net = value;
                    RaisePropertyChanged("NET");
                }
            }

            private DateTime _first;
            public DateTime FirstTransaction
            {
                get { return _first; }
                set
                {
                    _first = value;
                    RaisePropertyChanged("FirstTransaction");
                }
            }

            private DateTime _last;
            public DateTime LastTransaction
            {
                get { return _last; }
                set
                {
                    _last = value;
                    RaisePropertyChanged("LastTransaction");
                }
            }

            private int _siteID;
            public int SiteID
            {
                get { return _siteID; }
                set
                {
                    _siteID = value;
                    RaisePropertyChanged("SiteID");
                }
            }

            private String _siteName;
            public String SiteName
            {
                get { return _siteName; }
                set
                {
                    _siteName = value;
                    RaisePropertyChanged("SiteName");
                }
            }

            private String _siteTown;
            public String SiteTown
            {
                get { return _siteTown; }
                set
                {
                    _siteTown = value;
                    RaisePropertyChanged("SiteTown");
                }
            }

            private String _sitePostcode;
            public String SitePostcode
            {
                get { return _sitePostcode; }
                set
                {
                    _sitePostcode = value;
                    RaisePropertyChanged("SitePostcode");
                }
            }

            /// <summary>
            /// Raised by each property setter with that property's name.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            private void RaisePropertyChanged(string caller)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(caller));
                }
            }
        }
    }
}
