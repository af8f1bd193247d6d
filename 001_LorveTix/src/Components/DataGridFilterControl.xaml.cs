/*
 * Builds a row of filter inputs above a WPF DataGrid, one per column, and passes their values to a
 * DataGridFilterProcessor. Setting DataGrid, directly or through SetWELNEFENDataGrid, rebuilds the
 * row. Ordinary columns get a TextBox inside a rounded Border, a DataGridCheckBoxColumn gets a
 * CheckBox, and each input sits at its column's display position with its width bound to the
 * column's ActualWidth. Filter gathers one string per input in the order the Columns were
 * iterated, then runs the processor's search. When a VDataGrid is attached, Filter also shows or
 * hides a no-results message. Filtering runs on Enter, when a text box becomes empty and on every
 * checkbox toggle, and ClearFilters resets the inputs and the processor.
 */
using LorveTix.AppClasses;
using LorveTix.Functions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorveTix.Components
{
    public partial class DataGridFilterControl : UserControl
    {

        DataGrid _datagrid;
        /// <summary>
        /// Optional; when set, Filter reports an empty result through its ShowMessage.
        /// </summary>
        public VDataGrid _welnefen_datagrid;
        /// <summary>
        /// Holds the TextBox and CheckBox inputs in the order the grid's columns were iterated,
        /// which is the order their values reach FilterProcessor.Filters; it stays null until
        /// DataGrid is first set.
        /// </summary>
        List<Control> _textBoxes;
        /// <summary>
        /// Replaced by every setUpFilters call, so Filter and ClearFilters always work on the
        /// processor of the most recently assigned grid.
        /// </summary>
        public DataGridFilterProcessor FilterProcessor;

        /// <summary>
        /// The handler delegates are kept in fields so DisposeControl can detach the same instances
        /// it attached to each TextBox.
        /// </summary>
        TextChangedEventHandler textChanged;
        KeyEventHandler keyHandler;
        /// <summary>
        /// While false, FilterTextBox_TextChanged does nothing; ClearFilters lowers it so that
        /// emptying each box does not start its own search.
        /// </summary>
        bool _isLoaded;

        Style v_TextBoxStyle;
        System.Windows.Media.SolidColorBrush v_BackgroundBrush;
        public DataGridFilterControl()
        {
            InitializeComponent();

            v_TextBoxStyle = (Style)FindResource("FilterTextBoxStyle");
            v_BackgroundBrush = (System.Windows.Media.SolidColorBrush)FindResource("TertiaryColourBrush");
        }

        public DataGrid DataGrid
        {
            get
            {
                return _datagrid;
            }
            set
            {
                _datagrid = value;
                // Assigning a grid rebuilds the whole filter row and creates a new processor, so
                // any filter values already entered are lost.
                setUpFilters();
            }
        }

        /// <summary>
        /// DataGrid must have been set first, because FilterProcessor and _textBoxes are created
        /// there. Each input adds exactly one entry: a text column holding "abc", an empty text
        /// column and a ticked checkbox column give ["abc", "", "bool:true"].
        /// </summary>
        public void Filter()
        {
            FilterProcessor.enableSearch = true;
            FilterProcessor.Filters = new List<string>();

            foreach (Control item in _textBoxes)
            {
                if (item.GetType() == typeof(TextBox))
                {
                    TextBox control = item as TextBox;
                    FilterProcessor.Filters.Add(control.Text);
                }

                if(item.GetType() == typeof(CheckBox))
                {
                    var cb = item as CheckBox;
                    if (cb.IsChecked == true)
                        FilterProcessor.Filters.Add("bool:true");
                    else
                        FilterProcessor.Filters.Add("");
                }
            }

            FilterProcessor.onSearch();

            // Because every input adds an entry, Filters.Count is above zero whenever the grid has
            // at least one column; the message then depends on how many items remain in the
            // DataGrid after the search.
            if(_welnefen_datagrid != null)
            {
                if (FilterProcessor.Filters.Count > 0)
                {
                    if (_datagrid.Items.Count < 1)
                    {
                        _welnefen_datagrid.ShowMessage(true, "No results for your filter selection", true);
                    }
                    else
                    {
                        _welnefen_datagrid.ShowMessage(false);
                    }
                }
            }
        }

        public void ClearFilters()
        {
            // Lowering _isLoaded stops the TextChanged handler from filtering as each box is
            // emptied. A checkbox going from checked to unchecked still raises Unchecked, which
            // calls Filter.
            _isLoaded = false;
            bool reset_keyboard_focus = false;

            if (_textBoxes != null)
            {
                foreach (var item in _textBoxes)
                {
                    if (item.GetType() == typeof(TextBox))
                    {
                        TextBox control = item as TextBox;
                        control.Text = "";
                    }

                    if (item.GetType() == typeof(CheckBox))
                    {
                        var control = item as CheckBox;
                        control.IsChecked = false;
                    }

                    // If any cleared input had keyboard focus, focus is cleared once the processor
                    // has been reset.
                    if(item.IsKeyboardFocused)
                    {
                        reset_keyboard_focus = true;
                    }

                }
            }

            _isLoaded = true;

            if (FilterProcessor != null)
            {
                FilterProcessor.clear();
            }

            if(reset_keyboard_focus)
            {
                Keyboard.ClearFocus();
            }
        }

        public void SetWELNEFENDataGrid(VDataGrid datagrid)
        {
            _welnefen_datagrid = datagrid;
            // Stores the wrapper for result messages, then builds the filter row for the DataGrid
            // it contains.
            DataGrid = datagrid.DataGrid;
        }

        public void ScrollAdjust(bool show)
        {
            // True adds a 17-unit right margin to FilterScroll; false removes it.
            if (show)
                FilterScroll.Margin = new Thickness(0, 0, 17, 0);
            else
                FilterScroll.Margin = new Thickness(0, 0, 0, 0);
        }

        private void setUpFilters()
        {
            _textBoxes = new List<Control>();
            FilterProcessor = new DataGridFilterProcessor();
            FilterProcessor.SearchDataGrid = _datagrid;

            textChanged = new TextChangedEventHandler(FilterTextBox_TextChanged);
            keyHandler = new KeyEventHandler(FilterTextBox_PreviewKeyDown);

            // Clearing first lets the row be rebuilt from scratch when a different grid is
            // assigned.
            mainGrid.ColumnDefinitions.Clear();
            mainGrid.Children.Clear();

            // One grid column per DataGrid column is created up front, so each filter can then be
            // placed by display index in any order.
            int iCount = 0;
            while (iCount < _datagrid.Columns.Count)
            {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                iCount++;
            }

            iCount = 0;
            foreach (var column in _datagrid.Columns)
            {
                
                System.Windows.Data.Binding widthBinding = new System.Windows.Data.Binding("ActualWidth");
                widthBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                widthBinding.Source = column;

                // A filter sits under the column where it is shown, not where it is declared. If
                // the second declared column has DisplayIndex 0, its filter goes into grid column
                // 0. A negative DisplayIndex falls back to the declaration counter.
                int position = (column.DisplayIndex >= 0) ? column.DisplayIndex : iCount;
                ColumnDefinition cd = mainGrid.ColumnDefinitions[position];
                // The one-way binding to the column's ActualWidth makes each filter column follow
                // the data column as it is resized.
                cd.SetBinding(ColumnDefinition.WidthProperty, widthBinding);

                // Only an exact DataGridCheckBoxColumn gets a CheckBox; every other column type,
                // including a subclass of it, gets a text box.
                if (column.GetType() != typeof(System.Windows.Controls.DataGridCheckBoxColumn))
                {
                    Border border = new Border();
                    border.BorderThickness = new Thickness(0);
                    border.CornerRadius = new CornerRadius(6);
                    border.Margin = new Thickness(1, 2, 2, 2);
                    border.Background = System.Windows.Media.Brushes.LightGray;
                    

                    TextBox txt = new TextBox();
                    txt.HorizontalAlignment = HorizontalAlignment.Stretch;
                    txt.VerticalAlignment = VerticalAlignment.Stretch;
                    txt.Style = null;
                    txt.HorizontalContentAlignment = HorizontalAlignment.Center;
                    txt.VerticalContentAlignment = VerticalAlignment.Center;
                    txt.TextChanged += textChanged;
                    txt.PreviewKeyDown += keyHandler;
                    txt.BorderThickness = new Thickness(0);
                    txt.Background = System.Windows.Media.Brushes.Transparent;

                    border.Child = txt;

                    Grid.SetColumn(border, position);
                    Grid.SetColumnSpan(border, 1);
                    mainGrid.Children.Add(border);

                    _textBoxes.Add(txt);
                }
                else
                {

                    CheckBox ch = new CheckBox();
                    ch.HorizontalAlignment = HorizontalAlignment.Center;
                    ch.VerticalAlignment = VerticalAlignment.Center;
                    // A checkbox filters immediately on each toggle, whereas text boxes wait for
                    // Enter or for the box to become empty.
                    ch.Checked += FilterCheckBox_Checked;
                    ch.Unchecked += FilterCheckBox_Unchecked;
                    ch.Style = (Style)FindResource("BlackCheckBox");
                    ch.Opacity = 0.7;

                    Grid.SetColumn(ch, position);
                    Grid.SetColumnSpan(ch, 1);
                    mainGrid.Children.Add(ch);

                    _textBoxes.Add(ch);
                }
                
                iCount++;
            }

            _isLoaded = true;
        }

        private void FilterCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        private void FilterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        private void FilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Filter();
            }
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing alone does not search. Only a box becoming empty re-runs Filter, so removing
            // a text filter takes effect at once.
            if (_isLoaded)
            {
                var control = (TextBox)sender;
                if (control.Text == "")
                {
                    Filter();
                }
            }
        }

        public void DisposeControl()
        {
            // Only TextBox handlers are detached here; the CheckBox Checked and Unchecked handlers
            // stay attached.
            foreach(var item in _textBoxes)
            {
                var tb = item as TextBox;
                if (tb == null)
                    continue;
                tb.TextChanged -= textChanged;
                tb.PreviewKeyDown -= keyHandler;
            }
        }

    }
}
