/*
 * Lists the saved settlement and income records in the offline data folder in a grid, and lets the
 * user open, print, export, delete and copy them. A BackgroundWorker reads each file in that
 * folder on a background thread into a fresh collection. The collection is handed to the grid only
 * when the worker completes. Double-clicking a row branches on the stored record's Type: type 0
 * builds a list of print blocks and sends it to a PrintFactory, and type 1 opens a dialog.
 * CopyData runs when the import dialog calls back into this page, and an import starts a new load
 * afterwards.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GARREVEL;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_offline_data.xaml
    /// </summary>
    public partial class view_offline_data : OPage
    {
        /// <summary>
        /// Loaded records for the grid. RunSearch replaces this with a new empty collection on each
        /// reload, and the worker then fills it.
        /// </summary>
        private ObservableCollection<OFL_DataStore> files;
        /// <summary>
        /// Loads the files off the UI thread. Its IsBusy flag is the only thing that stops reloads
        /// from overlapping.
        /// </summary>
        private BackgroundWorker file_worker;
        /// <summary>
        /// Print layout built by BuildPrint and read straight after by the double-click handler. It
        /// only holds the blocks for the settlement that was opened last.
        /// </summary>
        private List<PrintBlock> print_sections;

        /// <summary>
        /// Only creates the worker and wires its events here. Setting up the grid and running the
        /// first load wait for the Loaded event.
        /// </summary>
        public view_offline_data()
        {
            InitializeComponent();
            files = new ObservableCollection<OFL_DataStore>();
            file_worker = new BackgroundWorker();
            file_worker.DoWork += File_worker_DoWork;
            file_worker.RunWorkerCompleted += File_worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns. It binds the grid to the filled collection
        /// here, not while the background thread is still adding items.
        /// </summary>
        private void File_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppController.HideLoadingSplash();
            dg_files.SetSource(files);
        }

        /// <summary>
        /// Runs on the worker thread and only adds to the collection, which no grid is bound to
        /// yet.
        /// </summary>
        private void File_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reads every file in the folder, whatever its extension, so a stray file just goes
            // through the try below.
            string[] filePaths = Directory.GetFiles(AppController.offline_data);
            foreach (string filePath in filePaths)
            {
                try
                {
                    // A file that throws while loading, or whose result isn't an OFL_DataStore, is
                    // skipped silently by the empty catch, and the loop goes on with the next
                    // file.
                    OFL_DataStore res = (OFL_DataStore)AppController.DataLoad(filePath);

                    // A load that returns null adds no row, so the grid only counts files that
                    // gave a record.
                    if (res != null)
                        files.Add(res);
                }
                catch { }
            }
        }
        /// <summary>
        /// Fixed grid columns. Each Path names a property of OFL_DataStore: Name, Date and Type.
        /// The Type column shows the stored number through the StatusDefinition.OfflineTypes combo
        /// source rather than as a raw value.
        /// </summary>
        readonly List<DGPrintClass.DGColumn> StaticColumns = new List<DGPrintClass.DGColumn>()
        {
            new DGPrintClass.DGColumn() { Position = 1, Width = 400, Header="File", Path="Name", Type=DGPrintClass.DGColumn.TYPE_STRING, IsLast = false, TotalColumn=false},
            new DGPrintClass.DGColumn() { Position = 2, Width = 100, Header="Saved", Path="Date", Type=DGPrintClass.DGColumn.TYPE_DATE, IsLast = false, TotalColumn=false},
            new DGPrintClass.DGColumn() { Position = 3, Width = 150, Header="Type", Path="Type", Type=DGPrintClass.DGColumn.TYPE_COMBO, IsLast = false, TotalColumn=false, ComboSource = StatusDefinition.OfflineTypes}
           };

        /// <summary>
        /// Steps run in order: the grid needs its columns and configuration before BuildDataGrid,
        /// and the first load starts only after the grid exists.
        /// </summary>
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            dg_files.StaticColumns = StaticColumns;
            dg_files.SetDatagridConfiguration(new string[] { "1,1,1" });
            dg_files.ShowCount = true;
            // Attaches to the inner DataGrid, so a double-click anywhere on it fires. The handler
            // checks SelectedItem before doing anything.
            dg_files.DataGrid.MouseDoubleClick += MainDataGrid_MouseDoubleClick;
            dg_files.BuildDataGrid();
            // Starts the async load. The grid stays empty until the worker completes.
            RunSearch();
            dg_files.ToggleFilters(AppController.ShowFilters);
        }

        /// <summary>
        /// The help text gets an extra paragraph when the store is in free trial.
        /// </summary>
        private void bdr_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string header = "Offline Data";
            string text = "SOLVEREX only provide access to 6 months of income and settlement data via their API service, you can store data offline here to view beyond 6 months or to keep records." + "\r\n\r\n" +
                "When viewing income data click the save offline icon to save your current search offline." + "\r\n\r\n" + "When viewing a settlement, click the save offline icon to store a copy here.";

            if (AppController.store.Free_Trial)
            {
                text += "\r\n\r\n" + "Offline data is not available in the free version, please purchase a licence to enable this feature.";
            }

            AppController.ShowDialog(new view_help(header, text));
        }

        /// <summary>
        /// Exports the grid's current rows under the title "offline Data".
        /// </summary>
        private void bdr_export_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_files.Export("offline Data", null);
        }

        /// <summary>
        /// Prints the grid's rows through the grid component itself, not through BuildPrint.
        /// </summary>
        private void bdr_print_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_files.Print("offline Data", null, false);
        }

        /// <summary>
        /// Reloads the folder contents. It does nothing while a load is already running.
        /// </summary>
        private void bdr_refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunSearch();
        }
        /// <summary>
        /// Public so that other code, such as an import, can trigger a reload.
        /// </summary>
        public void RunSearch()
        {
            // A call made while the worker is busy is dropped rather than queued, so files written
            // during a load show up only on a later refresh.
            if (!file_worker.IsBusy)
            {
                // A new collection is created so the next load doesn't add to the old rows. The
                // grid keeps showing the previous collection until RunWorkerCompleted binds this
                // one.
                files = new ObservableCollection<OFL_DataStore>();
                AppController.ShowLoadingSplash();
                file_worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Opens the record under the double-click according to its stored Type. Any Type other
        /// than 0 or 1 does nothing.
        /// </summary>
        private void MainDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dg_files.DataGrid.SelectedItem != null)
            {
                OFL_DataStore res = (OFL_DataStore)dg_files.DataGrid.SelectedItem;

                switch (res.Type)
                {
                    // Type 0 records hold settlement data. The nested downloaded_data is laid out
                    // into print_sections, and those blocks are handed to a new PrintFactory as a
                    // document titled "SOLVEREX Settlement Details".
                    case 0:
                        SOLVEREX_SettlementData solverex_data = (SOLVEREX_SettlementData)res.Data;
                        BuildPrint(solverex_data.downloaded_data);
                        PrintFactory pf = new PrintFactory();
                        pf.CreateDocument(print_sections, "SOLVEREX Settlement Details", true, null);
                        break;
                    // Type 1 records go whole to view_performance, which gets the store object
                    // rather than its Data.
                    case 1:
                        AppController.ShowDialog(new view_performance(res), false, true);
                        break;
                }
            }
        }
        #region Print settlement data   
        /// <summary>
        /// Fills print_sections from top to bottom. The order blocks are added in is the order they
        /// print: header, reference table, divider, financial summary, bonus, charges, settlement,
        /// and then transactions, SLU devices and metering, each on a new page. In every table the
        /// alignment, weight and size arrays give one entry per column, and each row supplies one
        /// string per column.
        /// </summary>
        private void BuildPrint(SOLVEREX_SettlementDetailData res)
        {
            // Starts a new list on each call, so a document never holds blocks from an earlier
            // settlement.
            print_sections = new List<PrintBlock>();

            print_sections.Add(new PrintBlock() { Text = "SOLVEREX Settlement Details", Type = PrintBlock.TYPE_HEADER });

            // Four-column key/value table: bold right-aligned labels next to values. Missing
            // nullable dates print as empty strings, not as a formatted default date.
            print_sections.Add(new PrintBlock()
            {
                Type = PrintBlock.TYPE_TABLE,
                CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                CellWeights = new System.Windows.FontWeight[] { System.Windows.FontWeights.Bold, System.Windows.FontWeights.Normal, System.Windows.FontWeights.Bold, System.Windows.FontWeights.Normal },
                CellSizes = new double[] { 8, 15, 10, 63 },
                Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Operator: ",res.parameters.@operator,"Processed: ", (!res.parameters.processed.HasValue ? "" : string.Format("{0:dd/MM/yyyy}",res.parameters.processed))
                            },
                            new string[]
                            {
                                "SOLVEREX Ref: ", res.parameters.settlementToken,"Period start: ",(!res.parameters.periodStart.HasValue ? "" : string.Format("{0:dd/MM/yyyy}",res.parameters.periodStart))
                            },
                            new string[]
                            {
                                "Invoice no: ",res.parameters.invoiceNumber,"Period end: ",(!res.parameters.periodEnd.HasValue ? "" : string.Format("{0:dd/MM/yyyy}",res.parameters.periodEnd))
                            }
                        },
                FontSize = 11
            });

            print_sections.Add(new PrintBlock() { Type = PrintBlock.TYPE_DIVIDER });

            print_sections.Add(new PrintBlock() { Text = "Financial Summary", Type = PrintBlock.TYPE_SUBHEADER });

            // Amounts are stored as integers in hundredths and shown with two decimals after
            // dividing by 100.0. Deposits add the plain and award deposit totals first, so 12345
            // plus 655 gives 13000, which prints as "130.00". Withdrawals are summed the same way.
            print_sections.Add(new PrintBlock()
            {
                Type = PrintBlock.TYPE_TABLE,
                CellWeights = new System.Windows.FontWeight[] { System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal },
                CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                CellSizes = new double[] { 15, 10, 75 },
                Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Total machine deposits",string.Format("{0:0.00}",(res.totals.totalAwpDepositAmount+res.totals.totalAwpAwardDepositAmount)/100.0),""
                            },
                            new string[]
                            {
                                "Total machine withdrawals",string.Format("{0:0.00}",(res.totals.totalAwpWithdrawalAmount+res.totals.totalAwpAwardWithdrawalAmount)/100.0),""
                            },
                            new string[]
                            {
                                "Gross settlement amount",string.Format("{0:0.00}",res.totals.grossSettlementAmount/100.0),""
                            }
                        },
                FontSize = 11
            });

            // Bold text line that labels the bonus table below.
            print_sections.Add(new PrintBlock()
            {
                Text = "Bonus Plays",
                Type = PrintBlock.TYPE_TEXT,
                IsBold = true,
                FontSize = 11,
            });

            // Shows the award deposit and withdrawal totals on their own. The Financial Summary
            // figures above already include them.
            print_sections.Add(new PrintBlock()
            {
                Type = PrintBlock.TYPE_TABLE,
                CellWeights = new System.Windows.FontWeight[] { System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal },
                CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                CellSizes = new double[] { 15, 10, 75 },
                Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "SOLVEREX funded bonus paid in",string.Format("{0:0.00}",res.totals.totalAwpAwardDepositAmount/100.0),""
                            },
                            new string[]
                            {
                                "SOLVEREX funded bonus collected",string.Format("{0:0.00}",res.totals.totalAwpAwardWithdrawalAmount/100.0),""
                            }
                        },
                FontSize = 11
            });

            print_sections.Add(new PrintBlock()
            {
                Text = "Charges",
                Type = PrintBlock.TYPE_TEXT,
                IsBold = true,
                FontSize = 11,
            });

            // Charges table. activeSluCount is a count formatted with no decimals and is not
            // divided by 100. The all-empty row prints as a blank line that sets the reclaim
            // amount apart from the totals above it.
            print_sections.Add(new PrintBlock()
            {
                Type = PrintBlock.TYPE_TABLE,
                CellWeights = new System.Windows.FontWeight[] { System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal, System.Windows.FontWeights.Normal },
                CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                CellSizes = new double[] { 15, 10, 75 },
                Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Deposit transaction charges",string.Format("{0:0.00}",res.totals.totalAwpDepositFeeAmount/100.0),""
                            },
                            new string[]
                            {
                                "Withdrawal transaction charges",string.Format("{0:0.00}",res.totals.totalAwpWithdrawalFeeAmount/100.0),""
                            },
                            new string[]
                            {
                                "Active SLUs in period",string.Format("{0:0}",res.totals.activeSluCount),""
                            },
                            new string[]
                            {
                                "SLU fees for period",string.Format("{0:0.00}",res.totals.totalSluDailyFeeAmount/100.0),""
                            },
                            new string[]
                            {
                                "Net charges",string.Format("{0:0.00}",res.totals.totalFeesAmount/100.0),""
                            },
                            new string[]
                            {
                                "VAT",string.Format("{0:0.00}",res.totals.totalVatAmount/100.0),""
                            },
                            new string[]
                            {
                                "Total charges",string.Format("{0:0.00}",res.totals.totalFeesInclVatAmount/100.0),""
                            },
                            new string[]
                            {
                                "","",""
                            },
                            new string[]
                            {
                                "Bonus money recharges",string.Format("{0:0.00}",res.totals.totalAwpAwardReclaimAmount/100.0),""
                            }
                        },
                FontSize = 11
            });

            print_sections.Add(new PrintBlock()
            {
                Text = "Settlement",
                Type = PrintBlock.TYPE_TEXT,
                IsBold = true,
                FontSize = 11,
            });


            // This table has no CellWeights, unlike the other summary tables, and it holds the
            // single net settlement figure.
            print_sections.Add(new PrintBlock()
            {
                Type = PrintBlock.TYPE_TABLE,
                CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                CellSizes = new double[] { 15, 10, 75 },
                Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Net settlement",string.Format("{0:0.00}",res.totals.netSettlementAmount/100.0),""
                            }
                        },
                FontSize = 11
            });

            // NewPage makes the transactions section start on its own page.
            print_sections.Add(new PrintBlock()
            {
                Text = "Transactions",
                NewPage = true,
                Type = PrintBlock.TYPE_SUBHEADER,
                IsBold = true
            });

            // When transactions is null, only the subheader prints: no table and no "no data"
            // message.
            if (res.transactions != null)
            {
                // Seventeen columns with a header row built in. The last column is an empty filler
                // with size 3 that every data row matches with an empty string.
                PrintBlock gridTransactions = new PrintBlock
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Center, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Center, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Center, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Left },
                    CellSizes = new double[] { 10, 7, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 15, 5, 5, 3 },
                    Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Date","Type","EFT Amount","Bonus Amount","Total Amount","Fee %","Charge","Recharge %","Recharge","Currency","Manufacturer","Serial no","Op ref","SLU","App Credit","App Payment",""
                            }
                        },
                    FontSize = 10
                };
                // An empty list still prints the header row and then a message. A non-empty list
                // prints the header and one row per transaction.
                if (res.transactions.Count > 0)
                {
                    foreach (SOLVEREX_SD_Transactions v in res.transactions)
                    {
                        // The timestamp is cast to long and turned into a date by the AppTools
                        // helper. The total column adds amount and awardAmount before dividing, so
                        // 500 and 250 give "7.50". Percentage and fee fields are also divided by
                        // 100, so a stored 250 prints as "2.50".
                        gridTransactions.Cells.Add(new string[]
                        {
                             string.Format("{0:dd/MM/yyyy HH:mm}",AppTools.ConvertTimestampToDateGMTFromMilli((long)v.timestamp)),
                             v.transactionType,
                             string.Format("{0:0.00}",Convert.ToDouble(v.amount)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.awardAmount)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.amount+v.awardAmount)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.awpTransactionFeePctBp)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.awpTransactionFeeAmount)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.operatorAwardFeePctBp)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.awpAwardReclaimAmount)/100),
                             v.currencyCode,
                             v.machineManufacturer,
                             v.manufacturersAwpSerialNumber,
                             v.operatorMachineReference,
                             v.sluSerialNumber,
                             string.Format("{0:0.00}",Convert.ToDouble(v.appCreditMeterDelta)/100),
                             string.Format("{0:0.00}",Convert.ToDouble(v.appPaymentMeterDelta)/100),
                             ""
                        });
                    }
                    print_sections.Add(gridTransactions);
                }
                else
                {
                    // Header row kept here so the empty table still shows its columns above the
                    // message.
                    print_sections.Add(gridTransactions);
                    print_sections.Add(new PrintBlock()
                    {
                        Text = "There is no transaction data",
                        Type = PrintBlock.TYPE_TEXT,
                        IsBold = true,
                        FontSize = 11
                    });
                }
            }

            // SLU section on a new page. It uses the same rules as transactions for null and empty
            // lists.
            print_sections.Add(new PrintBlock()
            {
                Text = "Active SLU Devices",
                NewPage = true,
                Type = PrintBlock.TYPE_SUBHEADER,
                IsBold = true
            });

            if (res.slus != null)
            {
                // The last column is an empty spacer with size 40, and each data row ends with an
                // empty string to fill it.
                PrintBlock gridSlus = new PrintBlock()
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right },
                    CellSizes = new double[] { 30, 10, 10, 10, 40 },
                    Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "SLU Serial","Daily Charge","First Used","Total Charge",""
                            }
                        },
                    FontSize = 11
                };
                if (res.slus.Count > 0)
                {
                    foreach (SOLVEREX_SD_Slus v in res.slus)
                    {
                        // The daily charge cell sums numberOfdays and sluDailyFeeAmount across all
                        // dailyFees entries. Two entries of 10 and 5 days with fees of 150 each
                        // give "15 Days @ 3.00". activatedTimestampStr is cast to long and
                        // formatted like the transaction dates.
                        gridSlus.Cells.Add(new string[]
                        {
                            v.sluSerialNumber,
                            v.dailyFees.Sum(i => i.numberOfdays).ToString()+" Days @ "+string.Format("{0:0.00}",Convert.ToDouble(v.dailyFees.Sum(i => i.sluDailyFeeAmount))/100),
                            string.Format("{0:dd/MM/yyyy HH:mm}",AppTools.ConvertTimestampToDateGMTFromMilli((long)v.activatedTimestampStr)),
                            string.Format("{0:0.00}",Convert.ToDouble(v.totalSingleSluDailyFeeAmount)/100),
                            ""
                        });
                    }

                    print_sections.Add(gridSlus);
                }
                else
                {
                    print_sections.Add(gridSlus);
                    print_sections.Add(new PrintBlock()
                    {
                        Text = "There is no SLU data",
                        Type = PrintBlock.TYPE_TEXT,
                        IsBold = true,
                        FontSize = 11,
                    });
                }
            }

            // Metering section on a new page, with the same rules for null and empty lists.
            print_sections.Add(new PrintBlock()
            {
                Text = "Metering",
                NewPage = true,
                Type = PrintBlock.TYPE_SUBHEADER,
                IsBold = true
            });

            // Eight columns: two machine identifiers and then six meter amounts, each divided by
            // 100 for display.
            if (res.meters != null)
            {
                PrintBlock gridMeters = new PrintBlock
                {
                    Type = PrintBlock.TYPE_TABLE,
                    CellAlignment = new System.Windows.TextAlignment[] { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right, System.Windows.TextAlignment.Right },
                    CellSizes = new double[] { 20, 20, 10, 10, 10, 10, 10, 10 },
                    Cells = new List<string[]>()
                        {
                            new string[]
                            {
                                "Operator ref","Serial no","e-Cash In","e-Cash Out","Bonus In","Bonus Out","App Credit","App Payment"
                            }
                        },
                    FontSize = 11
                };
                // Empty meters still print the header row followed by the message.
                if (res.meters.Count > 0)
                {
                    foreach (SOLVEREX_SD_Meters v in res.meters)
                    {
                        gridMeters.Cells.Add(new string[]
                        {
                            v.operatorMachineReference,
                            v.manufacturersAwpSerialNumber,
                            string.Format("{0:0.00}",Convert.ToDouble(v.totalAwpDepositMeterAmount)/100),
                            string.Format("{0:0.00}",Convert.ToDouble(v.totalAwpWithdrawalMeterAmount)/100),
                            string.Format("{0:0.00}",Convert.ToDouble(v.totalAwpAwardDepositMeterAmount)/100),
                            string.Format("{0:0.00}",Convert.ToDouble(v.totalAwpAwardWithdrawalMeterAmount)/100),
                            string.Format("{0:0.00}",Convert.ToDouble(v.appCreditMeterDelta)/100),
                            string.Format("{0:0.00}",Convert.ToDouble(v.appPaymentMeterDelta)/100)
                        });
                    }

                    print_sections.Add(gridMeters);
                }
                else
                {
                    print_sections.Add(gridMeters);
                    print_sections.Add(new PrintBlock()
                    {
                        Text = "There is no meter data",
                        Type = PrintBlock.TYPE_TEXT,
                        IsBold = true,
                        FontSize = 11
                    });
                }
            }
        }

        #endregion

        /// <summary>
        /// Deletes the selected record's file after the user confirms. Without a selection it only
        /// shows a prompt.
        /// </summary>
        private void bdr_delete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (dg_files.DataGrid.SelectedItem != null)
            {
                OFL_DataStore res = (OFL_DataStore)dg_files.DataGrid.SelectedItem;
                // ShowQuestion returns true only when the user confirms. Any other answer leaves
                // the file in place.
                if (AppController.ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to delete the selected file from offline storage?"))
                {
                    try
                    {
                        // The path is rebuilt as the folder plus the record's Name plus
                        // ".solverex". The delete only reaches the file when the file name matches
                        // Name. On success the list is reloaded, and any exception shows the error
                        // message instead of reloading.
                        File.Delete(AppController.offline_data + "\\" + res.Name + ".solverex");
                        AppController.ShowMessage(message_overlay.SUCCESS, "");
                        RunSearch();
                    }
                    catch
                    {
                        AppController.ShowMessage(message_overlay.ERROR, "There was an error removing the file, please try again.");
                    }
                }
            }
            else
                AppController.ShowMessage(message_overlay.REQUIRED, "Please select a file in the list to delete then click the trash icon.");
        }

        /// <summary>
        /// Opens the import/export dialog, which gets this page so that it can call CopyData.
        /// </summary>
        private void bdr_move_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // In free trial the dialog is never opened.
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
            }
            else
                AppController.ShowDialog(new view_import(this));
        }

        /// <summary>
        /// Copies ".solverex" files between the offline folder and the given location. When import
        /// is true the files come into the folder, and when it is false they go out to the
        /// location. Files that already exist by name at the target are skipped, not overwritten.
        /// </summary>
        public void CopyData(string location, bool import)
        {
            try
            {
                // Import copies from location into the offline folder and then reloads the grid.
                // Export doesn't reload, because the folder itself is unchanged.
                if (import)
                {
                    string[] filePaths = Directory.GetFiles(location);
                    foreach (string filePath in filePaths)
                    {
                        // EndsWith here is case-sensitive, so a file ending in a differently cased
                        // extension isn't copied.
                        if (filePath.EndsWith(".solverex"))
                        {
                            FileInfo fi = new FileInfo(filePath);
                            // Matching by file name alone means an incoming file is ignored
                            // whenever a file of the same name is already stored, even if its
                            // contents differ.
                            if (!File.Exists(AppController.offline_data + "\\" + fi.Name))
                            {
                                File.Copy(filePath, AppController.offline_data + "\\" + fi.Name);
                            }
                        }
                    }
                    RunSearch();
                }
                else
                {
                    // Export reads from the offline folder, and only the top level of it, into
                    // location.
                    string[] filePaths = Directory.GetFiles(AppController.offline_data);
                    foreach (string filePath in filePaths)
                    {
                        if (filePath.EndsWith(".solverex"))
                        {
                            FileInfo fi = new FileInfo(filePath);
                            if (!File.Exists(location + "\\" + fi.Name))
                            {
                                File.Copy(filePath, location + "\\" + fi.Name);
                            }
                        }
                    }
                }
                // The success message shows for both directions, including when no file matched or
                // every file was skipped.
                AppController.ShowMessage(message_overlay.SUCCESS, "");
            }
            catch (Exception)
            {
                // An exception partway through stops the loop. Files copied before it stay copied,
                // and the message names the direction from the import flag.
                AppController.ShowMessage(message_overlay.ERROR, "There was an error " + (import ? "importing" : "exporting") + " the files, please try again.");
            }
        }

        /// <summary>
        /// Passes the inverse of the current AppController.ShowFilters to the grid to switch its
        /// filter row.
        /// </summary>
        private void bdr_filter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_files.ToggleFilters(!AppController.ShowFilters);
        }
    }
}
