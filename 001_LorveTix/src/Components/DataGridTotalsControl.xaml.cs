/*
 * Draws a footer strip under a WPF DataGrid that shows per-column sums, per-column averages and an
 * optional row count. Assigning DataGrid builds one footer column per grid column, width-bound to
 * it, and one hidden read-only TextBox per column. TotalColumns and AverageColumns hold the column
 * indexes whose boxes are shown. sumTotals reads each listed column's bound value from every row,
 * by reflection or ExpandoObject lookup, and writes the result into the matching box; it reruns
 * whenever the current row changes. Set DataGrid first, then TotalColumns, then AverageColumns,
 * because each step relies on the boxes or visibility the earlier one left.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LorveTix.Components
{
    public partial class DataGridTotalsControl : UserControl
    {
        /// <summary>
        /// Brush from the PageBrush resource, used for the right-hand separator line of every
        /// footer box.
        /// </summary>
        private SolidColorBrush borderBrush;

        private DataGrid _datagrid;

        /// <summary>
        /// Setting the grid rebuilds the whole footer through setUpTotalsView and leaves every box
        /// collapsed, so TotalColumns and AverageColumns must be assigned again afterwards for any
        /// value to show.
        /// </summary>
        public DataGrid DataGrid
        {
            get { return _datagrid; }
            set
            {
                _datagrid = value;
                setUpTotalsView();
            }
        }

        /// <summary>
        /// One box per DataGrid column, in Columns order, so the indexes in TotalColumns and
        /// AverageColumns address boxes directly; null until DataGrid is set.
        /// </summary>
        private List<TextBox> _textBoxes;
        /// <summary>
        /// Indexes into _datagrid.Columns; every index must be below the column count, or the list
        /// and column lookups in the view and sum methods throw.
        /// </summary>
        private int[] _totalColumns;
        private int[] _averageColumns;

        /// <summary>
        /// Assigning shows the boxes for these indexes and collapses every other box, including
        /// average boxes, so AverageColumns has to be set after this.
        /// </summary>
        public int[] TotalColumns
        {
            get { return _totalColumns; }
            set
            {
                _totalColumns = value;
                setColumnViews();
            }
        }

        /// <summary>
        /// Assigning shows these boxes and keeps the total boxes visible; the array must not be
        /// null, because setAvColumnViews enumerates it.
        /// </summary>
        public int[] AverageColumns
        {
            get { return _averageColumns; }
            set
            {
                _averageColumns = value;
                setAvColumnViews();
            }
        }

        /// <summary>
        /// Read only by SetBorder, which runs from the DataGrid, TotalColumns, AverageColumns and
        /// ShowCount setters, so changing this alone does not reshape the corners until one of
        /// those runs.
        /// </summary>
        public bool RoundedBottom
        {
            get { return (bool)GetValue(RoundedBottomProperty); }
            set { SetValue(RoundedBottomProperty, value); }
        }

        public static readonly DependencyProperty ShowCountProperty = DependencyProperty.Register("ShowCount", typeof(bool),
            typeof(DataGridTotalsControl));

        /// <summary>
        /// The setter only reapplies the corners. Whether the counter joins the footer is decided
        /// when DataGrid is set, and its visibility by setColumnViews.
        /// </summary>
        public bool ShowCount
        {
            get { return (bool)GetValue(ShowCountProperty); }
            set
            {
                SetValue(ShowCountProperty, value);
                SetBorder();
            }
        }

        public static readonly DependencyProperty IsCollectionsProperty = DependencyProperty.Register("IsCollections",
            typeof(bool), typeof(DataGridTotalsControl));

        public bool IsCollections
        {
            get { return (bool)GetValue(IsCollectionsProperty); }
            set { SetValue(IsCollectionsProperty, value); }
        }

        private bool _collectionIsCradle = false;

        public bool collectionIsCradle
        {
            get { return _collectionIsCradle; }
            set { _collectionIsCradle = value; }
        }

        /// <summary>
        /// Row-count label spanning all footer columns; created on the first DataGrid assignment
        /// and reused on later ones.
        /// </summary>
        private Label counter;
        private bool _isLoaded;

        public static readonly DependencyProperty RoundedBottomProperty = DependencyProperty.Register("RoundedBottom", typeof(bool),
            typeof(DataGridTotalsControl));

        public DataGridTotalsControl()
        {
            InitializeComponent();
            this.borderBrush = (SolidColorBrush)this.FindResource("PageBrush");
            // Runs the TotalColumns setter, which only sets the corners here because no boxes
            // exist yet, and leaves _totalColumns non-null.
            TotalColumns = new int[0];
        }

        /// <summary>
        /// Rounds the two bottom corners of the outer border by 6 when RoundedBottom is true,
        /// otherwise squares them.
        /// </summary>
        private void SetBorder()
        {
            if (RoundedBottom)
                this.bdr_main.CornerRadius = new CornerRadius(0, 0, 6, 6);
            else
                this.bdr_main.CornerRadius = new CornerRadius(0, 0, 0, 0);
        }

        private void setUpTotalsView()
        {
            this.SetBorder();
            this._textBoxes = new List<TextBox>();
            // Clearing the children also removes the counter label, which is why it is added again
            // below when ShowCount is set.
            mainGrid.ColumnDefinitions.Clear();
            mainGrid.Children.Clear();
            // Each change of the current row reruns sumTotals, so the footer follows the grid.
            _datagrid.Items.CurrentChanged += new EventHandler(Items_CurrentChanged);
            for (int x = 0; x < _datagrid.Columns.Count; x++)
            {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            int colCount = 0;
            foreach (DataGridColumn col in _datagrid.Columns)
            {
                // Binds each footer column's width one-way to its DataGrid column's ActualWidth,
                // so the boxes follow column resizing.
                Binding b = new Binding("ActualWidth");
                b.Mode = BindingMode.OneWay;
                b.Source = col;
                // Boxes go where their column is displayed. A negative DisplayIndex falls back to
                // the column's place in Columns. Example: Columns[2] with DisplayIndex 0 lands in
                // footer column 0, while its box stays _textBoxes[2].
                int position = col.DisplayIndex >= 0 ? col.DisplayIndex : colCount;
                ColumnDefinition c = this.mainGrid.ColumnDefinitions[position];
                c.SetBinding(ColumnDefinition.WidthProperty, b);
                if (col.GetType() != typeof(DataGridCheckBoxColumn))
                {
                    Border bd = new Border();
                    bd.BorderThickness = new Thickness(0);
                    bd.CornerRadius = new CornerRadius(6);
                    bd.Margin = new Thickness(1, 2, 1, 2);
                    bd.Background = (SolidColorBrush)this.FindResource("ControlBackBrush");

                    TextBox t = new TextBox();
                    t.Style = null;
                    t.HorizontalAlignment = HorizontalAlignment.Stretch;
                    t.VerticalAlignment = VerticalAlignment.Stretch;
                    t.Margin = new Thickness(0);
                    t.Background = Brushes.Transparent;
                    t.Padding = new Thickness(2, 2, 4, 2);
                    t.VerticalContentAlignment = VerticalAlignment.Center;
                    t.Foreground = new SolidColorBrush(Colors.White);
                    t.BorderBrush = borderBrush;
                    t.BorderThickness = new Thickness(0, 0, 2, 0);
                    t.IsReadOnly = true;
                    t.TextAlignment = TextAlignment.Right;
                    // Starts hidden; setColumnViews or setAvColumnViews makes it visible when its
                    // index is listed.
                    t.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(t, position);
                    Grid.SetColumnSpan(t, 1);
                    this.mainGrid.Children.Add(t);

                    _textBoxes.Add(t);
                }
                else
                {
                    // Placeholder that keeps list indexes equal to column indexes. It is never
                    // added to mainGrid, so listing a checkbox column shows nothing.
                    _textBoxes.Add(new TextBox() { Visibility = Visibility.Collapsed, Style = null, Background = Brushes.Transparent, BorderBrush = borderBrush, BorderThickness = new Thickness(0, 0, 2, 0), Foreground = Brushes.White, Padding = new Thickness(2), VerticalContentAlignment = VerticalAlignment.Center });
                }
                colCount++;
            }
            if (counter == null)
            {
                counter = new Label();
            }
            this.counter.Margin = new Thickness(10, 0, 0, 0);
            this.counter.VerticalAlignment = VerticalAlignment.Center;
            this.counter.HorizontalAlignment = HorizontalAlignment.Left;
            this.counter.Background = new SolidColorBrush(Colors.Transparent);
            this.counter.Height = 30;
            this.counter.VerticalContentAlignment = VerticalAlignment.Center;
            this.counter.Foreground = new SolidColorBrush(Colors.White);
            Grid.SetColumn(this.counter, 0);
            // Spans every column from column 0, so it lies over whatever box occupies the first
            // footer column.
            Grid.SetColumnSpan(this.counter, _datagrid.Columns.Count());
            // Added only if ShowCount is already true at this point; turning ShowCount on later
            // does not insert it.
            if (ShowCount)
            {
                if (!mainGrid.Children.Contains(this.counter))
                {
                    this.mainGrid.Children.Add(this.counter);
                }
            }
            this._isLoaded = true;
        }

        /// <summary>
        /// Collapses every box, then shows each listed total box. A box gets a left border when the
        /// box to its left is hidden. The counter is hidden when column 0 holds a total, so the two
        /// do not overlap.
        /// </summary>
        private void setColumnViews()
        {
            this.SetBorder();
            bool hideCounter = false;
            if (_textBoxes != null)
            {
                foreach (TextBox t in _textBoxes)
                {
                    t.Visibility = Visibility.Collapsed;
                }
            }
            // Before DataGrid is set there are no boxes, so the indexes are only stored.
            if (_textBoxes == null) return;
            foreach (int c in _totalColumns)
            {
                _textBoxes[c].Visibility = Visibility.Visible;

                // The check sees visibility as set so far in this loop, so order matters. With {3,
                // 2}, box 3 is tested while box 2 is still collapsed and gets the extra left
                // border; with {2, 3} it does not.
                if (c > 0)
                {
                    if (_textBoxes[c - 1].Visibility == Visibility.Collapsed)
                    {
                        _textBoxes[c].BorderThickness = new Thickness(2, 0, 2, 0);
                    }
                }
                else
                {
                    // A total in column 0 would sit under the counter, which starts at column 0.
                    hideCounter = true;
                }
            }
            if (hideCounter)
            {
                if (counter != null)
                {
                    counter.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (ShowCount)
                {
                    if (counter != null)
                    {
                        counter.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses every box that is not a total column, so totals set earlier stay visible. It
        /// then shows each average box with the same left-border rule as setColumnViews.
        /// </summary>
        private void setAvColumnViews()
        {

            this.SetBorder();
            if (_textBoxes != null)
            {
                int count = 0;
                foreach (TextBox t in _textBoxes)
                {
                    if (_totalColumns != null)
                    {
                        if (!_totalColumns.Contains(count))
                            t.Visibility = Visibility.Collapsed;
                    }
                    else
                        t.Visibility = Visibility.Collapsed;
                    count++;
                }
            }
            if (_textBoxes == null) return;
            foreach (int c in _averageColumns)
            {
                _textBoxes[c].Visibility = Visibility.Visible;
                if (c > 0 && _textBoxes[c - 1].Visibility == Visibility.Collapsed)
                {
                    _textBoxes[c].BorderThickness = new Thickness(2, 0, 2, 0);
                }
            }
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            sumTotals();
        }

        /// <summary>
        /// Recomputes every listed total and average and the row count. For each column it takes
        /// the Binding path and finds the property's type on the first row. It then adds up that
        /// path's value on every row, using int, double or decimal arithmetic as the type chooses.
        /// Needs DataGrid set, and each listed column must be a DataGridBoundColumn with a Binding,
        /// or the casts throw.
        /// </summary>
        public void sumTotals()
        {
            if (_totalColumns != null)
            {
                foreach (int t in _totalColumns)
                {
                    Binding b = ((_datagrid.Columns[t] as DataGridBoundColumn).Binding) as Binding;
                    if (_datagrid.Items.Count > 0)
                    {
                        // Only the first row decides the type; later rows are read with the same
                        // cast, so a row holding another type fails it.
                        object firstItem = _datagrid.Items[0];
                        if (firstItem != null)
                        {
                            // An ExpandoObject row has no CLR property for the path, so an
                            // undotted path on such rows finds nothing and the box shows 0.
                            PropertyInfo prop = firstItem.GetType().GetProperty(b.Path.Path);
                            if (prop == null)
                            {
                                // For a dotted path such as Customer.Balance, the Customer value
                                // on the first row supplies the type that holds Balance; only the
                                // first two segments are used.
                                if (b.Path.Path.Contains('.'))
                                {
                                    string[] parts = b.Path.Path.Split('.');
                                    var parentValue = getObjectValue(firstItem, parts[0], false);
                                    prop = parentValue.GetType().GetProperty(parts[1]);
                                }
                            }
                            if (prop != null)
                            {

                                // The property type picks one branch. A type matched by none, such
                                // as long or double?, leaves the box's text unchanged.
                                int intSum = 0;
                                double doubleSum = 0;
                                decimal decimalSum = 0;
                                // Int and nullable int share this branch; a row whose value is
                                // null or not an int fails the unboxing cast, and the empty catch
                                // skips it.
                                if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (true)
                                        {
                                            if (b.Path.Path.Contains('.'))
                                            {
                                                try
                                                {
                                                    intSum += (int)getObjectValue(item, b.Path.Path, true);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    intSum += (int)getObjectValue(item, b.Path.Path, false);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                    // N0 groups thousands in the current culture with no decimals:
                                    // 1200 and 350 give 1,550 under en-US.
                                    _textBoxes[t].Text = String.Format("{0:N0}", intSum);
                                }
                                // Only non-nullable double is matched here, and nothing is caught,
                                // so one failing row throws out of sumTotals.
                                if (prop.PropertyType == typeof(double))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (true)
                                        {
                                            if (b.Path.Path.Contains('.'))
                                            {
                                                doubleSum += (double)getObjectValue(item, b.Path.Path, true);
                                            }
                                            else
                                            {
                                                doubleSum += (double)getObjectValue(item, b.Path.Path, false);
                                            }
                                        }
                                    }
                                    _textBoxes[t].Text = String.Format("{0:N2}", doubleSum);
                                }
                                // Decimal and nullable decimal, with failing rows skipped as in
                                // the int branch. N2 keeps two decimals, so 10.5 and 2.25 give
                                // 12.75.
                                if (prop.PropertyType == typeof(decimal) || prop.PropertyType == typeof(decimal?))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (true)
                                        {
                                            if (b.Path.Path.Contains('.'))
                                            {
                                                try
                                                {
                                                    decimalSum += (decimal)getObjectValue(item, b.Path.Path, true);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    decimalSum += (decimal)getObjectValue(item, b.Path.Path, false);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                    _textBoxes[t].Text = String.Format("{0:N2}", decimalSum);
                                }
                            }
                            else
                            {
                                // No property was found, so no type can be chosen and the box
                                // shows 0.
                                _textBoxes[t].Text = "0";
                            }
                        }
                        else
                        {
                            _textBoxes[t].Text = "0";
                        }
                    }
                    else
                    {
                        _textBoxes[t].Text = "0";
                    }
                }
            }
            // Averages use the same lookup as totals but match only non-nullable int, double and
            // decimal. They catch no failures, so a null or missing value throws out of sumTotals.
            if (_averageColumns != null)
            {
                foreach (int a in _averageColumns)
                {
                    Binding b = ((_datagrid.Columns[a] as DataGridBoundColumn).Binding) as Binding;
                    if (_datagrid.Items.Count > 0)
                    {
                        object firstItem = _datagrid.Items[0];
                        if (firstItem != null)
                        {
                            PropertyInfo prop = firstItem.GetType().GetProperty(b.Path.Path);
                            if (prop == null)
                            {
                                if (b.Path.Path.Contains('.'))
                                {
                                    string[] parts = b.Path.Path.Split('.');
                                    var parentValue = getObjectValue(firstItem, parts[0], false);
                                    prop = parentValue.GetType().GetProperty(parts[1]);
                                }
                            }
                            if (prop != null)
                            {

                                int intSum = 0;
                                double doubleSum = 0;
                                decimal decimalSum = 0;
                                if (prop.PropertyType == typeof(int))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (b.Path.Path.Contains('.'))
                                        {
                                            intSum += (int)getObjectValue(item, b.Path.Path, true);
                                        }
                                        else
                                        {
                                            intSum += (int)getObjectValue(item, b.Path.Path, false);
                                        }
                                    }
                                    // Casting to double before dividing avoids integer division:
                                    // 3, 4 and 4 give 11 / 3 = 3.67, which N0 shows as 4.
                                    _textBoxes[a].Text = String.Format("{0:N0}", (double)intSum / _datagrid.Items.Count);
                                }
                                if (prop.PropertyType == typeof(double))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (b.Path.Path.Contains('.'))
                                        {
                                            doubleSum += (double)getObjectValue(item, b.Path.Path, true);
                                        }
                                        else
                                        {
                                            doubleSum += (double)getObjectValue(item, b.Path.Path, false);
                                        }
                                    }
                                    _textBoxes[a].Text = String.Format("{0:N2}", doubleSum / _datagrid.Items.Count);
                                }
                                if (prop.PropertyType == typeof(decimal))
                                {
                                    foreach (var item in _datagrid.Items)
                                    {
                                        if (b.Path.Path.Contains('.'))
                                        {
                                            decimalSum += (decimal)getObjectValue(item, b.Path.Path, true);
                                        }
                                        else
                                        {
                                            decimalSum += (decimal)getObjectValue(item, b.Path.Path, false);
                                        }
                                    }
                                    if (_datagrid.Items.Count > 0)
                                        _textBoxes[a].Text = String.Format("{0:N2}", decimalSum / _datagrid.Items.Count);
                                }
                            }
                            else
                            {
                                _textBoxes[a].Text = "0";
                            }
                        }
                        else
                        {
                            _textBoxes[a].Text = "0";
                        }
                    }
                    else
                    {
                        _textBoxes[a].Text = "0";
                    }
                }
            }
            // The counter only exists once DataGrid is set, so this line, like the rest of the
            // method, needs a grid first; it counts every item in the view, for example "Results:
            // 12".
            this.counter.Content = "Results: " + _datagrid.Items.Count;
        }

        /// <summary>
        /// Reads one named value from a row. With subItem set, the name is split on dots and
        /// resolved two levels deep by recursion, so A.B.C reads only A.B. ExpandoObject rows are
        /// read through their dictionary, other rows through reflection on the public property,
        /// which throws when no property of that name exists.
        /// </summary>
        static object getObjectValue(object source, string name, bool subItem)
        {
            if (subItem)
            {
                string[] parts = name.Split('.');
                var item = getObjectValue(source, parts[0], false);
                return getObjectValue(item, parts[1], false);
            }
            else
            {
                if (source.GetType() == typeof(ExpandoObject))
                {
                    var dict = source as IDictionary<string, object>;
                    object value;
                    if (dict.TryGetValue(name, out value))
                    {
                        return value;
                    }
                    // A missing key gives the string "Null", not null. In the sums it fails the
                    // numeric cast; the int and decimal total branches skip it, and every other
                    // branch lets the exception propagate.
                    return "Null";
                }
                else
                    return source.GetType().GetProperty(name).GetValue(source, null);
            }
        }
    }
}
