/*
 * Shows the SOLVEREX settlements of roughly the last six months (one month on a free trial) in a
 * grid and turns a chosen settlement's details into a printable report or an offline copy. One
 * BackgroundWorker does all network work, and the `function` field tells both its DoWork and
 * completion handlers which job is running: 0 loads the list, 1 fetches details and prints them, 2
 * fetches details and opens the offline save dialog. ActivateSOLVEREX first makes sure the session
 * is authenticated, then starts the worker. Callers must set `token` and `current_data` before
 * asking for mode 1 or 2. Fetched details are cached on the selected settlement, so later prints
 * or saves of it skip the network.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GARREVEL;
using static LorveTix.AppClasses.DGPrintClass;

namespace LorveTix.Views
{
    public partial class view_settlements : OPage
    {
        /// <summary>
        /// Shared by the list load and both detail jobs. If it is already busy when a new job is
        /// requested, no new run starts.
        /// </summary>
        private BackgroundWorker solverex_worker;
        private SOLVEREX_SLUData selected_slu;

        /// <summary>
        /// Job selector read by both worker handlers: 0 = settlement list, 1 = details then print,
        /// 2 = details then offline save. It must not change between DoWork and RunWorkerCompleted.
        /// </summary>
        private int function;
        /// <summary>
        /// Settlement token sent to GetSettlementDetails in modes 1 and 2. It is set from the
        /// selected row just before the worker starts.
        /// </summary>
        private String token;

        /// <summary>
        /// Report layout filled by BuildPrint and handed to PrintFactory.CreateDocument. BuildPrint
        /// replaces the whole list on each call.
        /// </summary>
        private List<PrintBlock> print_sections;
        /// <summary>
        /// Settlement chosen by double-click or download. DoWork writes the fetched detail payload
        /// onto it, and the offline save stores it.
        /// </summary>
        private SOLVEREX_SettlementData current_data;

        /// <summary>
        /// Grid row wrapper that exposes computed money columns next to the raw settlement. Amounts
        /// arrive in hundredths and are divided by 100, e.g. deposit 12000 plus award deposit 550
        /// gives 125.50. The setters discard any value, so the grid cannot change the data through
        /// them.
        /// </summary>
        public class Cradle {
            public SOLVEREX_SettlementData data { get; set; }

            public double deposits
            {
                get { return (data.totalAwpDepositAmount + data.totalAwpAwardDepositAmount) / 100.00; }
                set { }
            }
            public double withdrawals
            {
                get { return (data.totalAwpWithdrawalAmount + data.totalAwpAwardWithdrawalAmount) / 100.00; }
                set { }
            }
            public double fees
            {
                get { return data.totalFeesAmount / 100.00; }
                set { }
            }
            public double vat
            {
                get { return data.totalVatAmount / 100.00; }
                set { }
            }
            public double settlement
            {
                get { return data.netSettlementAmount / 100.00; }
                set { }
            }
        }

        /// <summary>
        /// Reused for every list load: it is cleared and refilled, then passed to the grid again.
        /// </summary>
        private ObservableCollection<Cradle> data_list;

        /// <summary>
        /// Column paths bind against Cradle: "data.…" reaches into the wrapped settlement, and the
        /// bare names use Cradle's computed properties. Only the five money columns are marked
        /// TotalColumn.
        /// </summary>
        private List<DGColumn> StaticColumns = new List<DGColumn>() {
            new DGColumn()
            {
                Position = 1,
                Width = 200,
                Header = "SOLVEREX Ref",
                Path = "data.settlementToken",
                Type = DGColumn.TYPE_STRING,
                IsLast = false,
                TotalColumn = false
            },
            new DGColumn()
            {
                Position = 3,
                Width = 120,
                Header = "Date",
                Path = "data.processed",
                Type = DGColumn.TYPE_DATETIME,
                IsLast = false,
                TotalColumn = false
            },
            new DGColumn()
            {
                Position = 4,
                Width = 100,
                Header = "Deposits",
                Path = "deposits",
                Type = DGColumn.TYPE_MONEY,
                IsLast = false,
                TotalColumn = true
            },
            new DGColumn()
            {
                Position = 5,
                Width = 100,
                Header = "Withdrawals",
                Path = "withdrawals",
                Type = DGColumn.TYPE_MONEY,
                IsLast = false,
                TotalColumn = true
            },
            new DGColumn()
            {
                Position = 6,
                Width = 100,
                Header = "Fees",
                Path = "fees",
                Type = DGColumn.TYPE_MONEY,
                IsLast = false,
                TotalColumn = true
            },
            new DGColumn()
            {
                Position = 7,
                Width = 100,
                Header = "VAT",
                Path = "vat",
                Type = DGColumn.TYPE_MONEY,
                IsLast = false,
                TotalColumn = true
            },
            new DGColumn()
            {
                Position = 8,
                Width = 100,
                Header = "Settlement",
                Path = "settlement",
                Type = DGColumn.TYPE_MONEY,
                IsLast = false,
                TotalColumn = true
            }
        };

        public view_settlements()
        {
            InitializeComponent();

            // Handlers are attached once here, and all three worker modes share them.
            solverex_worker = new BackgroundWorker();
            solverex_worker.DoWork += solverex_worker_DoWork;
            solverex_worker.RunWorkerCompleted += solverex_worker_RunWorkerCompleted; 
       
            data_list = new ObservableCollection<Cradle>();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns and grid settings are applied when the page loads, before the first search
            // fills the grid. The configuration string has seven comma-separated flags, the same
            // count as the static columns.
            dg_settlements.StaticColumns = StaticColumns;
            dg_settlements.SetDatagridConfiguration(new string[] { "1,1,1,1,1,1,1" });
            dg_settlements.ShowCount = true;
            // A double-click on a row opens that settlement's detail report.
            dg_settlements.DataGrid.MouseDoubleClick += MainDataGrid_MouseDoubleClick;
            RunSearch();     
            dg_settlements.ToggleFilters(AppController.ShowFilters);
        }

        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunSearch();
        }

        private void RunSearch()
        {
            // Switches the shared worker back to list mode, since a detail job may have left
            // another value in `function`.
            function = 0;
            ActivateSOLVEREX();
        }

        /// <summary>
        /// Builds the detail report in order: header, parameter table, financial summary, bonus,
        /// charges and settlement tables, then transaction, SLU and metering sections, each headed
        /// with NewPage set. A null list leaves its section with only the subheader. An empty list
        /// still adds the table header row, followed by a "no data" line. This method runs on the
        /// worker thread after a fresh fetch, or on the UI thread when the data is already cached.
        /// </summary>
        private void BuildPrint(SOLVEREX_SettlementDetailData res)
        {
            print_sections = new List<PrintBlock>();

            print_sections.Add(new PrintBlock() { Text = "SOLVEREX Settlement Details", Type = PrintBlock.TYPE_HEADER });

            // Uses four columns of bold label, value, bold label, value. A null date prints as an
            // empty cell instead of being formatted.
            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_TABLE, CellAlignment = new[] { TextAlignment.Right, TextAlignment.Left, TextAlignment.Right, TextAlignment.Left }, CellWeights = new[] { FontWeights.Bold, FontWeights.Normal, FontWeights.Bold, FontWeights.Normal }, CellSizes = new[] { 8.00, 15.00, 10.00, 63.00 }, Cells = new List<string[]>()
                {
                    new string[] {"Operator: ", res.parameters.@operator, "Processed: ", res.parameters.processed==null?"":String.Format("{0:dd/MM/yyyy}", res.parameters.processed)},
                    new string[] {"SOLVEREX Ref: ", res.parameters.settlementToken, "Period start: ", res.parameters.periodStart==null?"":String.Format("{0:dd/MM/yyyy}", res.parameters.periodStart)},
                    new string[] {"", "", "Period end: ", res.parameters.periodEnd==null?"":String.Format("{0:dd/MM/yyyy}", res.parameters.periodEnd)}
                }, FontSize=11});

            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_DIVIDER });
            print_sections.Add(new PrintBlock() { Text = "Financial Summary", Type = PrintBlock.TYPE_SUBHEADER });

            // Each amount is in hundredths, so 10000 + 250 for deposits prints as "102.50". The
            // third, empty cell only pads the row to the table width.
            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_TABLE, CellWeights = new[] { FontWeights.Normal, FontWeights.Normal, FontWeights.Normal }, CellAlignment = new[] { TextAlignment.Left, TextAlignment.Right, TextAlignment.Left }, CellSizes = new[] { 20.00, 10.00, 65.00 }, Cells = new List<string[]>()
                {
                    new string[] { "Total machine deposits", string.Format("{0:0.00}", ((res.totals.totalAwpDepositAmount + res.totals.totalAwpAwardDepositAmount) / 100.00)), ""},
                    new string[] { "Total machine withdrawals", string.Format("{0:0.00}", ((res.totals.totalAwpWithdrawalAmount + res.totals.totalAwpAwardWithdrawalAmount) / 100.00)),  ""},
                    new string[] { "Gross settlement amount", string.Format("{0:0.00}", ((res.totals.grossSettlementAmount) / 100.00)), ""},
                }, FontSize=11});

            print_sections.Add(new PrintBlock() { Text = "Bonus Plays", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });

            // Shows the award components on their own, which are already included in the deposit
            // and withdrawal totals above.
            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_TABLE, CellWeights = new[] { FontWeights.Normal, FontWeights.Normal, FontWeights.Normal }, CellAlignment = new[] { TextAlignment.Left, TextAlignment.Right, TextAlignment.Left }, CellSizes = new[] { 20.00, 10.00, 65.00 }, Cells = new List<string[]>()
                {
                    new string[] { "SOLVEREX funded bonus paid in", string.Format("{0:0.00}", ((res.totals.totalAwpAwardDepositAmount) / 100.00)), ""},
                    new string[] { "SOLVEREX funded bonus collected", string.Format("{0:0.00}", ((res.totals.totalAwpAwardWithdrawalAmount) / 100.00)),  ""},
                }, FontSize=11
            });

            print_sections.Add(new PrintBlock() { Text = "Charges", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });

            // "Active SLUs in period" is a count, so it is formatted with {0:0} and not divided by
            // 100. The blank row separates the recharge line from the charge totals.
            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_TABLE, CellWeights = new[] { FontWeights.Normal, FontWeights.Normal, FontWeights.Normal }, CellAlignment = new[] { TextAlignment.Left, TextAlignment.Right, TextAlignment.Left }, CellSizes = new[] { 20.00, 10.00, 65.00 }, Cells = new List<string[]>()
                {
                    new string[] { "Deposit transaction charges", string.Format("{0:0.00}", (res.totals.totalAwpDepositFeeAmount  / 100.00)), ""},
                    new string[] { "Withdrawal transaction charges", string.Format("{0:0.00}", (res.totals.totalAwpWithdrawalFeeAmount / 100.00)), ""},
                    new string[] { "Active SLUs in period", string.Format("{0:0}", (res.totals.activeSluCount)), ""},
                    new string[] { "SLU fees for period", string.Format("{0:0.00}", (res.totals.totalSluDailyFeeAmount / 100.00)), ""},
                    new string[] { "Net charges", string.Format("{0:0.00}", (res.totals.totalFeesAmount/ 100.00)), ""},
                    new string[] { "VAT", string.Format("{0:0.00}", (res.totals.totalVatAmount/ 100.00)), ""},
                    new string[] { "Total charges", string.Format("{0:0.00}", (res.totals.totalFeesInclVatAmount/ 100.00)), ""},
                    new string[] { "", "", ""},
                    new string[] { "Bonus money recharges",string.Format("{0:0.00}", (res.totals.totalAwpAwardReclaimAmount / 100.00)), ""},
                }, FontSize=11});

            print_sections.Add(new PrintBlock() { Text = "Settlement", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });

            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_TABLE ,CellAlignment = new[] { TextAlignment.Left, TextAlignment.Right, TextAlignment.Left }, CellSizes = new[] { 20.00, 10.00, 65.00 }, Cells = new List<string[]>()
                {
                    new string[] { "Net settlement",  string.Format("{0:0.00}", (res.totals.netSettlementAmount / 100.00)), ""}
                }, FontSize=11});

            // Each of the three list sections adds its subheader even when its list is null.
            print_sections.Add(new PrintBlock() { Text = "Transactions", Type = PrintBlock.TYPE_SUBHEADER, IsBold = true, NewPage = true });

            if (res.transactions != null)
            {
                // The header row fixes 17 columns, matching the 17 entries in CellAlignment and
                // CellSizes. Every data row must also supply exactly 17 cells.
                PrintBlock prt = new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Center, TextAlignment.Right, TextAlignment.Center, TextAlignment.Right, TextAlignment.Center, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left,  TextAlignment.Right, TextAlignment.Right, TextAlignment.Left },
                    CellSizes = new[] { 10.00, 7.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 5.00, 15.00, 5.00, 5.00, 3.00, },
                    Cells = new List<string[]>() {
                        new string[] {"Date",
                        "Type",
                        "EFT Amount",
                        "Bonus Amount",
                        "Total Amount",
                        "Fee %",
                        "Charge",
                        "Recharge %",
                        "Recharge",
                        "Currency",
                        "Manufacturer",
                        "Serial no",
                        "Op ref",
                        "SLU",
                        "App Credit",
                        "App Payment",
                        "",
                        }
                    },
                    FontSize = 10
                };
                if (res.transactions.Count > 0)
                {
                    foreach (SOLVEREX_SD_Transactions tr in res.transactions)
                    {
                        // The timestamp is in milliseconds and is shown in GMT. Amount and award
                        // amount are added before the division, so 500 and 100 give a total of
                        // "6.00". The two fields ending in "PctBp" are basis points, so 250
                        // divided by 100 prints as the percentage "2.50".
                        prt.Cells.Add(new[] {
                            String.Format("{0:dd/MM/yyyy HH:mm}", AppTools.ConvertTimestampToDateGMTFromMilli((Int64)tr.timestamp)),
                            tr.transactionType,
                            String.Format("{0:0.00}", (Convert.ToDouble( tr.amount) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.awardAmount) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble( (tr.amount + tr.awardAmount)) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.awpTransactionFeePctBp) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.awpTransactionFeeAmount) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.operatorAwardFeePctBp) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.awpAwardReclaimAmount) / 100.00)),
                            tr.currencyCode,
                            tr.machineManufacturer,
                            tr.manufacturersAwpSerialNumber,
                            tr.operatorMachineReference,
                            tr.sluSerialNumber,
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.appCreditMeterDelta) / 100.00)),
                            String.Format("{0:0.00}", (Convert.ToDouble(tr.appPaymentMeterDelta) / 100.00)),
                            ""
                        });
                    }
                    print_sections.Add(prt);
                }
                else
                {
                    print_sections.Add(prt);
                    print_sections.Add(new PrintBlock() { Text = "There is no transaction data", Type = PrintBlock.TYPE_TEXT, IsBold=true, FontSize = 11 });
                }
            }

            print_sections.Add(new PrintBlock() { Text = "Active SLU Devices", Type = PrintBlock.TYPE_SUBHEADER, IsBold = true, NewPage = true });

            if (res.slus != null)
            {
                PrintBlock prt = new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Right },
                    CellSizes = new[] { 30.00, 10.00, 10.00, 10.00, 40.00 },
                    Cells = new List<string[]>() { new[] { "SLU Serial", "Daily Charge", "First Used", "Total Charge", "" } },
                    FontSize = 11
                };
                if (res.slus.Count > 0)
                {
                    foreach (SOLVEREX_SD_Slus sl in res.slus)
                    {
                        // The days and the fee amounts are each summed over all of the SLU's daily
                        // fee entries. For example, entries of 10 days at 50 and 5 days at 50
                        // print as "15 Days @ 1.00", because the two amounts 50 and 50 are added.
                        // The total charge uses the separate per-SLU total field.
                        prt.Cells.Add(new[] { sl.sluSerialNumber,
                            (sl.dailyFees.Sum(i => i.numberOfdays)).ToString() + " Days @ " + string.Format("{0:0.00}", (Convert.ToDouble(sl.dailyFees.Sum(i => i.sluDailyFeeAmount)) / 100.00)),
                            String.Format("{0:dd/MM/yyyy HH:mm}", AppTools.ConvertTimestampToDateGMTFromMilli((Int64)sl.activatedTimestampStr)),
                            string.Format("{0:0.00}", (Convert.ToDouble( sl.totalSingleSluDailyFeeAmount)/100.00)),
                            "" });
                    }
                    print_sections.Add(prt);
                }
                else
                {
                    print_sections.Add(prt);
                    print_sections.Add(new PrintBlock() { Text = "There is no SLU data", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });
                }
            }

            print_sections.Add(new PrintBlock() { Text = "Metering", Type = PrintBlock.TYPE_SUBHEADER, IsBold = true, NewPage = true });

            if (res.meters != null)
            {
                PrintBlock prt = new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right },
                    CellSizes = new[] { 20.00, 20.00, 10.00, 10.00, 10.00, 10.00, 10.00, 10.00 },
                    Cells = new List<string[]>() { new[] { "Operator ref", "Serial no", "e-Cash In", "e-Cash Out", "Bonus In", "Bonus Out", "App Credit", "App Payment" } },
                    FontSize = 11
                };
                if (res.meters.Count > 0)
                {
                    foreach (SOLVEREX_SD_Meters me in res.meters)
                    {
                        // Eight cells, in the same order as the eight headers: meter totals in
                        // hundredths, then the app meter deltas.
                        prt.Cells.Add(new[] {
                            me.operatorMachineReference,
                            me.manufacturersAwpSerialNumber,
                            string.Format("{0:0.00}", (Convert.ToDouble( me.totalAwpDepositMeterAmount)/ 100.00)),
                            string.Format("{0:0.00}", (Convert.ToDouble( me.totalAwpWithdrawalMeterAmount) / 100.00)),
                            string.Format("{0:0.00}", (Convert.ToDouble( me.totalAwpAwardDepositMeterAmount) / 100.00)),
                            string.Format("{0:0.00}", (Convert.ToDouble( me.totalAwpAwardWithdrawalMeterAmount) / 100.00)),
                            string.Format("{0:0.00}", (Convert.ToDouble( me.appCreditMeterDelta) / 100.00)),
                            string.Format("{0:0.00}", (Convert.ToDouble( me.appPaymentMeterDelta)/ 100.00)),
                        });
                    }
                    print_sections.Add(prt);
                }
                else
                {
                    print_sections.Add(prt);
                    print_sections.Add(new PrintBlock() { Text = "There is no meter data", Type = PrintBlock.TYPE_TEXT, IsBold = true, FontSize = 11 });
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread. Mode 0 asks for settlements from now back one month on a free
        /// trial, or six months otherwise. Modes 1 and 2 fetch the details for `token`. Mode 1 also
        /// builds the print sections here, so the completion handler only has to send them to
        /// PrintFactory.
        /// </summary>
        private void solverex_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (function == 0) {
                e.Result = AppController.SOLVEREX_Controller.GetSettlements(DateTime.Now.AddMonths(AppController.store.Free_Trial ? -1 : -6), DateTime.Now);
            }
            else
            {
                SOLVEREX_SettlementDetailResponse m = AppController.SOLVEREX_Controller.GetSettlementDetails(token);
                e.Result = m;
                // The payload is cached on the selected settlement before the status is checked.
                // Later double-clicks or saves of the same row use this cache and make no new
                // request.
                current_data.downloaded_data = m.payload;

                if (function == 1 && m.statusCode == 0)
                {
                    BuildPrint(m.payload);
                }
            }
        }
        /// <summary>
        /// Runs after DoWork finishes. It always hides the splash and rebuilds the grid, then
        /// branches on the same `function` value that DoWork used, so the casts match what DoWork
        /// stored in e.Result.
        /// </summary>
        private void solverex_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppController.HideLoadingSplash();
            dg_settlements.BuildDataGrid();

            if (function == 0)
            {
                SOLVEREX_SettlementResponse m = (SOLVEREX_SettlementResponse)e.Result;

                // In debug mode, each response's status code and message are recorded.
                if (AppController.debug_mode) AppController.debug_data.Add(new DebugData() { Date = DateTime.Now, Message = m.statusCode.ToString() + " - " + m.statusMessage });

                data_list.Clear();
                // The list is fully replaced by the response payload; nothing from earlier loads
                // is kept.
                foreach (SOLVEREX_SettlementData settlement in m.payload)
                {
                    data_list.Add(new Cradle() { data = settlement });
                }

                dg_settlements.SetSource(data_list);
            }
            else
            {
                SOLVEREX_SettlementDetailResponse m = (SOLVEREX_SettlementDetailResponse)e.Result;

                if (AppController.debug_mode) AppController.debug_data.Add(new DebugData() { Date = DateTime.Now, Message = m.statusCode.ToString() + " - " + m.statusMessage });

                // A statusCode of 0 is the only value handled as success. Any other value shows
                // the generic error, whichever detail mode was running.
                if (m.statusCode == 0)
                {
                    if (function == 1)
                    {
                        PrintFactory pr = new PrintFactory();
                        pr.CreateDocument(print_sections, "SOLVEREX Settlement Details", true, null);
                    }
                    else
                    {
                        // Builds the same offline record as the cached path in
                        // bdr_download_MouseDown: the settlement itself, type 0, the current time,
                        // and the settlement token as its name.
                        OFL_DataStore offline_new = new OFL_DataStore();
                        offline_new.Data = current_data;
                        offline_new.Type = 0;
                        offline_new.Date = DateTime.Now;
                        offline_new.Name = current_data.settlementToken;
                        AppController.ShowDialog(new save_offline(offline_new));
                    }
                }
                else
                {
                    AppController.ShowMessage(message_overlay.ERROR, "There was an error loading the data, please try again.");
                }
            }
        }

        /// <summary>
        /// Validates the session only when it is not already authenticated, with its own splash
        /// shown during the wait. The worker starts only if validation succeeds. Because the worker
        /// reads `function`, `token` and `current_data` when it runs, callers set them before
        /// calling this method.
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
                if (!solverex_worker.IsBusy)
                {
                    AppController.ShowLoadingSplash("Loading...");
                    solverex_worker.RunWorkerAsync();
                }
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }
        private void MainDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With cached details the report is built and printed right away on the UI thread.
            // Otherwise the worker is switched to mode 1 for this settlement's token and the
            // details are fetched first.
            if (dg_settlements.DataGrid.SelectedItem != null)
            {
                Cradle cd = ((Cradle)(dg_settlements.DataGrid.SelectedItem));
                current_data = cd.data;

                if (cd.data.downloaded_data != null)
                {
                    BuildPrint(cd.data.downloaded_data);
                    PrintFactory pr = new PrintFactory();
                    pr.CreateDocument(print_sections, "SOLVEREX Settlement Details", true, null);
                }
                else
                {
                    token = cd.data.settlementToken;
                    function = 1;
                    ActivateSOLVEREX();
                }
            }
        }
        private void bdr_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string title = "Settlements";
            // The help text describes the six-month window. On a free trial it adds a note about
            // the 30-day limit, which matches the one-month range DoWork requests.
            string content = "These are the financial settlements made to your business from SOLVEREX in the last 6 months, to view the full " +
                "details please double click on your chosen settlement.\r\n\r\nTo save this settlement offline for access beyond 6 months, please click the save offline icon above.";

            if (AppController.store.Free_Trial)
            {
                content += "\r\n\r\nSome features are not available in the free version, you will only see settlements in the last 30 days.\r\nPlease purchase a licence to enable all features.";
            }

            AppController.ShowDialog(new view_help(title, content));
        }

        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Exports the grid's current list, not the detail report.
            dg_settlements.Export("Settlements", null);
        }

        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Prints the settlement list as shown in the grid; the detail report is printed
            // through double-click.
            dg_settlements.Print("Settlements", null, false);
        }

        private void bdr_download_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Free-trial users cannot save offline, so no selection check or fetch happens for
            // them.
            if (AppController.store.Free_Trial)
            {
                AppController.ShowMessage(message_overlay.INFORMATION, "Saving offline data is not enabled in the free trial. Please purchase a licence to enable this feature.");
            }
            else
            {
                if (dg_settlements.DataGrid.SelectedItem != null)
                {
                    Cradle cd = ((Cradle)(dg_settlements.DataGrid.SelectedItem));
                    current_data = cd.data;

                    // Cached details go straight to the save dialog. Otherwise mode 2 fetches
                    // them, and the completion handler opens the same dialog.
                    if (cd.data.downloaded_data != null)
                    {
                        OFL_DataStore offline_new = new OFL_DataStore();
                        offline_new.Data = current_data;
                        offline_new.Type = 0;
                        offline_new.Date = DateTime.Now;
                        offline_new.Name = current_data.settlementToken;
                        AppController.ShowDialog(new save_offline(offline_new));
                    }
                    else
                    {
                        token = cd.data.settlementToken;
                        function = 2;
                        ActivateSOLVEREX();
                    }
                }
                else
                    AppController.ShowMessage(message_overlay.REQUIRED, "Please select a settlement to save offline from the list, then press the save offline icon.");
            }
        }

        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the opposite of the current AppController.ShowFilters value to the grid.
            dg_settlements.ToggleFilters(!AppController.ShowFilters);
        }
    }
}
