/*
 * A WPF user control that wraps main_datagrid with a filter row (dg_filters), a totals bar
 * (dg_totals) and a "no results" message. Column setup is driven by per-column flag, width and
 * order strings: SetDatagridConfiguration loads them into StaticColumns, BuildDataGrid picks the
 * selected columns, and SetUpDataGrid creates the grid columns and passes total and average column
 * indices to the totals bar. GetCurrentConfiguration first calls SaveWidths to read the live grid
 * back, then emits the same '#'-separated layout. StaticColumns must be filled before
 * SetDatagridConfiguration, which must run before BuildDataGrid. Print copies the default
 * collection view into a FlowDocument on a BackgroundWorker and shows a preview when it completes;
 * Export passes the same data to a DataGridExporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Input.StylusPlugIns;

using LorveTix.AppClasses;
using LorveTix.Functions;
using LorveTix.Windows.Tools;
using LiveCharts.Configurations;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using GARREVEL;
using System.Windows.Threading;

namespace LorveTix.Components
{
    /// <summary>
    /// Interaction logic for VDataGrid.xaml
    /// </summary>
    public partial class VDataGrid : UserControl
    {
        /// <summary>
        /// Changing ShowTotals or ShowCount calls ShowTotalsBar; both default to false.
        /// </summary>
        public static readonly DependencyProperty ShowTotalsProperty = DependencyProperty.Register("ShowTotals", typeof(bool), typeof(VDataGrid), new PropertyMetadata(false, (d, e) => ((VDataGrid)d).ShowTotalsBar()));
        public static readonly DependencyProperty ShowCountProperty = DependencyProperty.Register("ShowCount", typeof(bool), typeof(VDataGrid), new PropertyMetadata(false, (d, e) => ((VDataGrid)d).ShowTotalsBar()));
        /// <summary>
        /// Exposes the inner main_datagrid; the setter is private and is assigned once in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.Register("DataGrid", typeof(DataGrid), typeof(VDataGrid));
        public static readonly DependencyProperty InPageStyleProperty = DependencyProperty.Register("InPageStyle", typeof(bool), typeof(VDataGrid));
        public static readonly DependencyProperty RoundedBottomProperty = DependencyProperty.Register("RoundedBottom", typeof(bool), typeof(VDataGrid));

        public bool ShowTotals
        {
            get { return (bool)GetValue(ShowTotalsProperty); }
            set { SetValue(ShowTotalsProperty, value); }
        }

        public bool InPageStyle
        {
            get { return (bool)GetValue(InPageStyleProperty); }
            set { SetValue(InPageStyleProperty, value); }
        }

        public bool ShowCount
        {
            get { return (bool)GetValue(ShowCountProperty); }
            set { SetValue(ShowCountProperty, value); }
        }

        public bool RoundedBottom
        {
            get { return (bool)GetValue(RoundedBottomProperty); }
            // Values set from XAML or bindings go through SetValue without reaching this setter,
            // so SetStyle copies the property to dg_totals again in the constructor and on every
            // BuildDataGrid.
            set { SetValue(RoundedBottomProperty, value); dg_totals.RoundedBottom = value; }
        }

        public DataGrid DataGrid
        {
            get { return (DataGrid)GetValue(DataGridProperty); }
            private set { SetValue(DataGridProperty, value); }
        }

        /// <summary>
        /// One flag per static column, index-aligned with StaticColumns; only "1" marks a column as
        /// shown.
        /// </summary>
        public string[] OptionsData;
        /// <summary>
        /// Holds the flags as of the last build, so BuildDataGrid can compare them with OptionsData
        /// to detect a change.
        /// </summary>
        private string[] CurrentOptionsData;
        /// <summary>
        /// Width and position per static column, index-aligned with StaticColumns; a value of 0
        /// means "not set" when a configuration is loaded.
        /// </summary>
        public int[] ColumnWidths;
        public int[] ColumnOrder;
        public string[] ExtraData;
        /// <summary>
        /// Stays false until the first BuildDataGrid, which forces that first build even when the
        /// flags are unchanged.
        /// </summary>
        public bool InitialBuild;
        /// <summary>
        /// Every available column, filled by the caller before configuration is loaded;
        /// SelectedColumns holds the shown subset.
        /// </summary>
        public List<DGPrintClass.DGColumn> StaticColumns = new List<DGPrintClass.DGColumn>();
        public List<DGPrintClass.DGColumn> SelectedColumns = new List<DGPrintClass.DGColumn>();

        private DispatcherTimer timer;
        /// <summary>
        /// Print state written by Print and RunPrintClick, then read by the worker and the
        /// completion handler.
        /// </summary>
        private bool print_to_page;
        private bool totals;
        private bool is_landscape;
        private VPrintPreview documentViewer;
        private DGPrintClass pr;
        private OPage print_page;
        private FlowDocument document;
        private BackgroundWorker printWorker;
        private string print_title;

        public VDataGrid()
        {
            InitializeComponent();
            // Must be set before any method that uses DataGrid, such as SetSource or
            // RunPrintClick.
            DataGrid = main_datagrid;

            SetStyle();
        }

        private void SetStyle()
        {
            dg_totals.RoundedBottom = RoundedBottom;
        }

        /// <summary>
        /// Sets the source of the data grid.
        /// it assigns the itemsource of the main_datagrid to the passed parameter
        /// then refreshes the no results message
        /// </summary>
        /// <param name="source"></param>
        public void SetSource(System.Collections.IEnumerable source)
        {
            DataGrid.ItemsSource = source;

            RefreshMessage();
        }

        public void RefreshMessage()
        {
            // The handler reads neither argument, so passing nulls is enough to refresh the
            // message.
            this.main_datagrid_SourceUpdated(null, null);
            dg_totals.sumTotals();
        }

        public void ShowMessage(bool show)
        {
            ShowMessage(show, "No results available", false);
        }

        public void ShowMessage(bool show, string message)
        {
            ShowMessage(show, message, false);
        }

        public void ShowMessage(bool show, string message, bool show_filter_clear)
        {
            lbl_results.Text = message;

            if (show == true) bdr_results.Visibility = Visibility.Visible;
            else bdr_results.Visibility = Visibility.Collapsed;

            if (show_filter_clear == true) lbl_clear.Visibility = Visibility.Visible;
            else lbl_clear.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the row style in code so that the caller's MouseMove handler is attached to every
        /// row; it replaces any existing RowStyle. FindResource throws if TextBrush or PrimaryBrush
        /// is not in scope.
        /// </summary>
        public void RowStyleSetter(MouseEventHandler mouseMoveHandler)
        {
            //Create DataGrid row style
            Style style = new Style() { TargetType = typeof(DataGridRow) };

            style.Setters.Add(new EventSetter()
            {
                Event = DataGridRow.MouseMoveEvent,
                Handler = mouseMoveHandler
            });

            //Create alternating rows
            Trigger primary = new Trigger { Property = DataGridRow.AlternationIndexProperty, Value = 0 };
            // Alternation index 0 is white and index 1 is WhiteSmoke; the grid's AlternationCount
            // decides whether index 1 is ever reached.
            primary.Setters.Add(new Setter(DataGridRow.BackgroundProperty, new SolidColorBrush(Colors.White)));
            Trigger secondary = new Trigger { Property = DataGridRow.AlternationIndexProperty, Value = 1 };
            secondary.Setters.Add(new Setter(DataGridRow.BackgroundProperty, new SolidColorBrush(Colors.WhiteSmoke)));

            //Create mouse over style
            Trigger hoverBackground = new Trigger { Property = DataGridRow.IsMouseOverProperty, Value = true };
            // Alpha 32 over dark grey gives a translucent hover tint, so the alternating colours
            // still show through.
            hoverBackground.Setters.Add(new Setter(DataGridRow.BackgroundProperty, new SolidColorBrush(Color.FromArgb(32, 64, 64, 64))));
            Trigger hoverForeground = new Trigger { Property = DataGridRow.IsMouseOverProperty, Value = true };
            hoverForeground.Setters.Add(new Setter(DataGridRow.ForegroundProperty, (SolidColorBrush)this.FindResource("TextBrush")));

            //Create seleceted items style
            MultiTrigger selected = new MultiTrigger();
            selected.Conditions.Add(new Condition { Property = DataGridRow.IsSelectedProperty, Value = true });
            selected.Conditions.Add(new Condition { Property = Selector.IsSelectionActiveProperty, Value = true });
            selected.Setters.Add(new Setter(DataGridRow.BackgroundProperty, (SolidColorBrush)this.FindResource("PrimaryBrush")));
            selected.Setters.Add(new Setter(DataGridRow.ForegroundProperty, new SolidColorBrush(Colors.White)));

            //Create selected but inactive items style
            MultiTrigger selectedinactive = new MultiTrigger();
            selectedinactive.Conditions.Add(new Condition { Property = DataGridRow.IsSelectedProperty, Value = true });
            selectedinactive.Conditions.Add(new Condition { Property = Selector.IsSelectionActiveProperty, Value = false });
            selectedinactive.Setters.Add(new Setter(DataGridRow.BackgroundProperty, (SolidColorBrush)this.FindResource("PrimaryBrush")));
            selectedinactive.Setters.Add(new Setter(DataGridRow.ForegroundProperty, new SolidColorBrush(Colors.White)));

            // When several triggers match, the later one wins, so selection overrides hover and
            // hover overrides alternation.
            style.Triggers.Add(primary);
            style.Triggers.Add(secondary);
            style.Triggers.Add(hoverBackground);
            style.Triggers.Add(hoverForeground);
            style.Triggers.Add(selected);
            style.Triggers.Add(selectedinactive);

            main_datagrid.RowStyle = style;
        }

        private void lbl_clear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dg_filters.ClearFilters();
            ShowMessage(false);
        }

        public void ClearFilters()
        {
            dg_filters.ClearFilters();

            // Shows the message only when no items are left after the filters are cleared.
            if (DataGrid.Items.Count > 0) ShowMessage(false);
            else ShowMessage(true);
        }

        public void ToggleFilters(bool show)
        {
            ToggleFilters(show, true);

            AppController.ShowFilters = show;
        }

        public void ToggleFilters(bool show, bool update_core)
        {
            // When the requested state differs from the stored one, row 0 is animated from its
            // current height to 0 or 30. Otherwise it is set straight to the stored state with no
            // animation.
            if (show != AppController.ShowFilters)
            {
                if (!show)
                    GridAnimate.AnimateRowHeight(ContentGrid, 0, ContentGrid.RowDefinitions[0].ActualHeight, 0);
                else
                    GridAnimate.AnimateRowHeight(ContentGrid, 0, ContentGrid.RowDefinitions[0].ActualHeight, 30);
            }
            else
            {
                if (AppController.ShowFilters) ContentGrid.RowDefinitions[0].Height = new GridLength(30);
                else ContentGrid.RowDefinitions[0].Height = new GridLength(0);
            }

            // When update_core is false the shared AppController flag is left alone, so the next
            // call compares against the old state.
            if (update_core) AppController.ShowFilters = show;
        }

        /// <summary>
        /// Data is a saved configuration split on '#': [0] flags, [1] widths, [2] order, optional
        /// [3] extra. Example: {"1,0,1","120,80,90","0,2,1"} gives OptionsData [1,0,1], and
        /// StaticColumns get widths 120, 80, 90 and positions 0, 2, 1. Each list must have as many
        /// entries as StaticColumns, otherwise the loops go out of range; non-numeric entries make
        /// Convert.ToInt32 throw.
        /// </summary>
        public void SetDatagridConfiguration(string[] Data)
        {
            CurrentOptionsData = new string[] { "" };

            if (Data.Length >= 3)
            {
                OptionsData = Data[0].Split(',');
                CurrentOptionsData = Data[0].Split(',');
                string[] widths = Data[1].Split(',');
                string[] order = Data[2].Split(',');

                // Only exactly four parts fill ExtraData. Otherwise it holds a single null entry,
                // which string.Join writes as empty, so the saved string ends with "#".
                if (Data.Length == 4)
                    ExtraData = Data[3].Split(',');
                else
                    ExtraData = new string[1];

                ColumnWidths = new int[OptionsData.Length];
                ColumnOrder = new int[OptionsData.Length];

                for (int i = 0; i < StaticColumns.Count(); i++)
                {
                    ColumnWidths[i] = Convert.ToInt32(widths[i].Trim());
                    StaticColumns[i].Width = ColumnWidths[i];

                    ColumnOrder[i] = Convert.ToInt32(order[i].Trim());
                    StaticColumns[i].Position = ColumnOrder[i];
                }
            }
            else
            {
                // With fewer than three parts, widths and order stay all zero, so the loop below
                // leaves each column's own Width and Position.
                OptionsData = Data[0].Split(',');
                CurrentOptionsData = Data[0].Split(',');
                ColumnWidths = new int[OptionsData.Length];
                ColumnOrder = new int[OptionsData.Length];
                ExtraData = new string[1];
            }

            // Entries of 0 leave the column's existing Width or Position unchanged.
            for (int i = 0; i < OptionsData.Length; i++)
            {
                if (ColumnWidths[i] > 0) StaticColumns[i].Width = ColumnWidths[i];
                if (ColumnOrder[i] > 0) StaticColumns[i].Position = ColumnOrder[i];
            }
        }

        /// <summary>
        /// Produces the layout SetDatagridConfiguration reads, e.g. "1,0,1#120,80,90#0,2,1". A
        /// hidden column keeps its last stored width and position.
        /// </summary>
        public string GetCurrentConfiguration()
        {
            // Refreshes ColumnWidths and ColumnOrder from the live grid first, so resizing and
            // dragging by the user are saved.
            SaveWidths();

            string currentSettings = string.Join(",", OptionsData);
            currentSettings += "#" + string.Join(",", ColumnWidths);
            currentSettings += "#" + string.Join(",", ColumnOrder);

            if (ExtraData != null) currentSettings += "#" + string.Join(",", ExtraData);

            return currentSettings;
        }

        public void BuildDataGrid()
        {
            SetStyle();

            string opts = string.Join(",", OptionsData).Trim();
            string cur_opts = string.Join(",", CurrentOptionsData).Trim();
            
            // Rebuilds only when the flags changed or on the first build; otherwise the existing
            // grid columns are kept.
            if (opts != cur_opts || InitialBuild == false)
            {
                if (opts != cur_opts)
                {
                    // After a change in which columns are shown, positions reset to StaticColumns
                    // order (0, 1, 2, …), which discards the saved order.
                    int cur_pos = 0;
                    foreach (DGPrintClass.DGColumn column in StaticColumns)
                    {
                        column.Position = cur_pos;
                        cur_pos++;
                    }
                }

                // Filters are cleared only when the number of shown columns changes; swapping one
                // column for another keeps them.
                int old_count = SelectedColumns.Count();
                SelectedColumns.Clear();

                for (int i = 0; i < StaticColumns.Count; i++)
                {
                   if (OptionsData[i] == "1")
                   {
                       SelectedColumns.Add(StaticColumns[i]);
                       // Mirroring the flags here makes cur_opts equal opts on the next call, so
                       // an unchanged configuration does not rebuild.
                       CurrentOptionsData[i] = "1";
                   }
                   else CurrentOptionsData[i] = "0";
                }

                //clear filters
                if(old_count != SelectedColumns.Count())
                {
                    if(dg_filters != null)
                    {
                        dg_filters.ClearFilters();
                    }    
                }

                InitialBuild = true;

                SetUpDataGrid();
            }
        }

        /// <summary>
        /// Swaps the binding of each checkbox, combo box and text column for a two-way binding on
        /// the same path that updates the source on every change. The type test is exact, so
        /// subclasses are skipped. Only the path, plus StringFormat for text columns, is carried
        /// over; other settings such as a Converter are dropped. Each such column must already have
        /// a Binding with a Path.
        /// </summary>
        public void UpdateBinding()
        {
            foreach(DataGridColumn c in main_datagrid.Columns)
            {
                if(c.GetType() == typeof(DataGridCheckBoxColumn))
                {
                    Binding oldBnd = (Binding)((DataGridCheckBoxColumn)c).Binding;
                    Binding newBnd = new Binding(oldBnd.Path.Path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    ((DataGridCheckBoxColumn)c).Binding = newBnd;
                }

                else if(c.GetType() == typeof(DataGridComboBoxColumn))
                {
                    Binding oldBnd = (Binding)((DataGridComboBoxColumn)c).SelectedValueBinding;
                    Binding newBnd = new Binding(oldBnd.Path.Path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    ((DataGridComboBoxColumn)c).SelectedValueBinding = newBnd;
                }

                else if (c.GetType() == typeof(DataGridTextColumn))
                {
                    Binding oldBnd = (Binding)((DataGridTextColumn)c).Binding;
                    Binding newBnd = new Binding(oldBnd.Path.Path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, StringFormat = oldBnd.StringFormat };
                    ((DataGridTextColumn)c).Binding = newBnd;
                }
            }
        }

        private void SetUpDataGrid()
        {
            //sort the columns so that the data grid creates them in the correct display index
            SelectedColumns.Sort((x, y) => x.Position.CompareTo(y.Position));
            
            //set up data grid
            main_datagrid.Columns.Clear();

            //create columns for grid
            int count = 0;
            // Indices into Columns of columns that show a sum or an average; a column flagged as
            // both counts only as a total.
            List<int> total_columns = new List<int>();
            List<int> average_columns = new List<int>();
            
            foreach (DGPrintClass.DGColumn column in this.SelectedColumns)
            {
                if (column.TotalColumn)
                {
                    total_columns.Add(count);
                }

                else if (column.AverageColumn)
                {
                    average_columns.Add(count);
                }

                // The running index is also the column's place in the Columns collection, which
                // matches the indices stored above.
                main_datagrid.Columns.Add(column.CreateColumn(count));
                count++;
            }

            // Throws InvalidOperationException when no column is selected.
            SelectedColumns.Last().IsLast = true;

            // Rebinds the filter row to this control after the columns are recreated.
            dg_filters.SetWELNEFENDataGrid(this);

            dg_totals.DataGrid = main_datagrid;
            dg_totals.TotalColumns = total_columns.ToArray();
            dg_totals.AverageColumns = average_columns.ToArray();
        }

        private void MainDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // First part is to sync column header with cell column
            // Second part is to make sure that even when there's no vertical scrollbar,
            // header will still sync in properly in case horizontal scroll bar appears.
            dg_filters.FilterScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
            // Keeps the filter and totals rows aligned horizontally with the cells.
            dg_totals.TotalsScroll.ScrollToHorizontalOffset(e.HorizontalOffset);

            // Finds the grid's own ScrollViewer, the first one found depth-first, to read the
            // computed scrollbar visibility.
            ScrollViewer sv = FindVisualChild<ScrollViewer>(main_datagrid);

            Visibility vertVis = sv.ComputedVerticalScrollBarVisibility;
            Visibility horzVis = sv.ComputedHorizontalScrollBarVisibility;

            // Tells the filter row whether the vertical scrollbar is currently showing.
            if (vertVis == Visibility.Visible)
            {
                dg_filters.ScrollAdjust(true);
            }

            else
            {
                dg_filters.ScrollAdjust(false);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of the requested type in child
        /// order, or null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        private void main_datagrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // After the user drags a column, positions are stored and the totals are summed again
            // with the refreshed indices.
            UpdatePositions();
            dg_totals.sumTotals();
        }

        /// <summary>
        /// Matches grid columns to StaticColumns by header text, taking the first match, so headers
        /// must be unique. Total and average indices come from the Columns collection, which a drag
        /// does not reorder; only DisplayIndex changes.
        /// </summary>
        private void UpdatePositions()
        {
            List<int> total_columns = new List<int>();
            List<int> average_columns = new List<int>();

            foreach (DataGridColumn column in main_datagrid.Columns)
            {
                foreach (DGPrintClass.DGColumn dg_column in StaticColumns)
                {
                    if (dg_column.Header == column.Header.ToString())
                    {
                        dg_column.Position = column.DisplayIndex;

                        if (dg_column.TotalColumn)
                        {
                            total_columns.Add(main_datagrid.Columns.IndexOf(column));
                        }

                        else if (dg_column.AverageColumn)
                        {
                            average_columns.Add(main_datagrid.Columns.IndexOf(column));
                        }

                        // Convert.ToInt32 rounds to the nearest integer, with ties to even; e.g.
                        // an actual width of 120.6 is stored as 121.
                        dg_column.Width = Convert.ToInt32(column.ActualWidth);
                        break;
                    }
                }
            }

            dg_filters.DataGrid = main_datagrid;
            dg_totals.DataGrid = main_datagrid;
            dg_totals.TotalColumns = total_columns.ToArray();
            dg_totals.AverageColumns = average_columns.ToArray();
        }

        /// <summary>
        /// Copies the live DisplayIndex and width into StaticColumns, then into the arrays by
        /// StaticColumns index. ColumnWidths and ColumnOrder must already be sized by
        /// SetDatagridConfiguration.
        /// </summary>
        private void SaveWidths()
        {
            foreach (DataGridColumn column in main_datagrid.Columns)
            {
                foreach (DGPrintClass.DGColumn dg_column in StaticColumns)
                {
                    if (dg_column.Header == column.Header.ToString())
                    {
                        dg_column.Position = column.DisplayIndex;
                        dg_column.Width = Convert.ToInt32(column.ActualWidth);
                        break;
                    }
                }
            }

            int count = 0;
            foreach (DGPrintClass.DGColumn dg_column in StaticColumns)
            {
                ColumnWidths[count] = dg_column.Width;
                ColumnOrder[count] = dg_column.Position;
                count++;
            }
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each Start leads to a single tick.
            timer.Stop();

            GridAnimate.AnimateColumnWidth(save_grid, 0, 130, 0);
        }

        private void ShowTotalsBar()
        {
            // Sets the totals row to 30 when either flag is on; turning both off leaves the row as
            // it was.
            if (ShowTotals || ShowCount)
            {
                ContentGrid.RowDefinitions[2].Height = new GridLength(30);
            }

            if (ShowCount) dg_totals.ShowCount = true;
        }

        public void Print(string Title, OPage page, bool PrintToPage)
        {
            // Defaults to landscape.
            Print(Title, page, PrintToPage, true);
        }

        public void Print(string Title, OPage page, bool PrintToPage, bool IsLandscape)
        {
            print_page = page;
            is_landscape = IsLandscape;
            
            // The worker and its handlers are created once and reused by later prints.
            if (printWorker == null)
            {
                SetUpWorker();
            }

            print_title = Title;
            print_to_page = PrintToPage;
            RunPrintClick();
        }

        private void SetUpWorker()
        {
            printWorker = new BackgroundWorker();
            printWorker.DoWork += PrintWorker_DoWork;
            printWorker.RunWorkerCompleted += PrintWorker_RunWorkerCompleted;
        }

        private void RunPrintClick()
        {
            // The default view is the one the grid shows, so the print follows its current sort
            // and filter.
            ICollectionView view = CollectionViewSource.GetDefaultView(DataGrid.ItemsSource);

            if (view != null)
            { 
                // The view is enumerated to count rows; above 1500 rows the user must confirm
                // before the print continues.
                if (view.Cast<object>().Count() > 1500 )
                {
                    if (!AppController.ShowQuestion(question_overlay.CONFIRM, "There are over 1500 rows of data, are you sure you wish to continue?\r\nYour system may become unresponsive while preparing the print preview.")) return;
                }

                if (view.Cast<object>().Count() == 0)
                {
                    AppController.ShowMessage(message_overlay.INFORMATION, "There is nothing to print.");
                }

                else
                {
                    pr = new DGPrintClass();

                    int column_count = 0;
                    totals = false;
                    // Relies on SelectedColumns being in the same order as DataGrid.Columns, as
                    // SetUpDataGrid created them, to copy each live width. A group-total flag is
                    // set if any shown column is a total column.
                    foreach (DataGridColumn column in DataGrid.Columns)
                    {
                        SelectedColumns[column_count].Width = (int)column.ActualWidth;
                        if (SelectedColumns[column_count].TotalColumn)
                            totals = true;
                        column_count++;
                    }

                    if(print_page != null)
                    {
                        print_page.ShowLoadingSplash("Generating print..");
                    }

                    // A request made while the worker is still busy does not start a second run.
                    if (!printWorker.IsBusy)
                        printWorker.RunWorkerAsync(view);
                }
            }

            else
            {
                AppController.ShowMessage(message_overlay.INFORMATION, "There is nothing to print.");
            }
        }

        private void PrintWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (print_page != null)
                print_page.HideLoadingSplash();

            // e.Error is set when DoWork throws; the preview is shown only after a successful
            // build.
            if (e.Error == null && document != null)
            {
                SimpleDelegate showPreview = new SimpleDelegate(() =>
                {
                    documentViewer = new VPrintPreview(document, is_landscape, print_title);

                    // Printing to the page requires that a non-null page was passed to Print.
                    if(print_to_page)
                        print_page.ShowDialog(documentViewer, true, true);

                    else
                        AppController.ShowDialog(documentViewer, true, true);
                });

                // Queues the preview on the control's dispatcher.
                this.Dispatcher.BeginInvoke(showPreview);
            }
            else
                AppController.ShowMessage(message_overlay.ERROR, "There was an error creating the print document, please try again");
        }

        public delegate void SimpleDelegate();
        /// <summary>
        /// Runs on a worker thread: it builds one group holding every item of the view in view
        /// order, using the shown columns, and stores the result in the document field for the
        /// completion handler.
        /// </summary>
        private void PrintWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ICollectionView view = (ICollectionView)e.Argument;

            document = new FlowDocument();

            pr = new DGPrintClass();
            pr.Columns = SelectedColumns;

            if (totals == true)
                pr.ShowGroupTotals = true;

            DGPrintClass.DGDataGroup main_group = new DGPrintClass.DGDataGroup();
            main_group.GroupHeader = print_title;
            main_group .Data = new List<object>();

            if (view != null)
            {
                foreach (var v in view)
                {
                    main_group.Data.Add(v);
                }
                
                pr.DataGroups.Add(main_group);

                document = pr.WriteToDocument(print_title, is_landscape);
            }
        }

        /// <summary>
        /// Builds the same single-group data as printing, with columns sorted by Position, but
        /// synchronously and without the row-count checks.
        /// </summary>
        public void Export(string Title, OPage page)
        {
            DGPrintClass pr = new DGPrintClass();
            pr.Columns = SelectedColumns;
            pr.Columns.Sort((x, y) => x.Position.CompareTo(y.Position));
            DGPrintClass.DGDataGroup main_group = new DGPrintClass.DGDataGroup();
            main_group.GroupHeader = Title;
            main_group.Data = new List<object>();

            ICollectionView view = CollectionViewSource.GetDefaultView(DataGrid.ItemsSource);

            if (view != null)
            {
                foreach (var v in view)
                {
                    main_group.Data.Add(v);
                }

                pr.DataGroups.Add(main_group);

                DataGridExporter exporter = new DataGridExporter(pr, Title);

                // Shows the exporter on the given page, or on the application when page is null.
                if (page != null) page.ShowDialog(exporter, true, false);
                else AppController.ShowDialog(exporter, true, false);
            }
        }

        private void main_datagrid_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Items.Count reflects the grid's current filter, so a filtered-out grid also shows
            // the "no results" message.
            if (main_datagrid.Items.Count > 0)
            {
                ShowMessage(false);
            }

            else
                ShowMessage(true);
        }
    }
}
