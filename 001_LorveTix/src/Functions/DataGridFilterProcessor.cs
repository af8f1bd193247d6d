using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorveTix.Functions
{
    /// <summary>
    /// Filters a DataGrid's rows by the filter row of DataGridFilterControl: Filters holds one
    /// entry per column in Columns order, text to find in the cell (case-insensitive), "bool:true"
    /// for a ticked checkbox column, or "" for no filter on that column.
    /// </summary>
    public class DataGridFilterProcessor
    {
        public DataGrid SearchDataGrid;
        public bool enableSearch;
        public List<string> Filters = new List<string>();

        public void onSearch()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(SearchDataGrid.ItemsSource);
            if (view == null) return;

            //Setting the filter refreshes the view at once
            view.Filter = enableSearch ? new Predicate<object>(Match) : null;
        }

        public void clear()
        {
            enableSearch = false;
            Filters = new List<string>();
            onSearch();
        }

        private bool Match(object item)
        {
            for (int i = 0; i < Filters.Count && i < SearchDataGrid.Columns.Count; i++)
            {
                if (Filters[i] == "") continue;

                DataGridColumn column = SearchDataGrid.Columns[i];
                if (Filters[i] == "bool:true")
                {
                    if (!true.Equals(GetValue(item, column))) return false;
                }
                else
                {
                    string text = GetText(item, column);
                    if (text == null || text.IndexOf(Filters[i], StringComparison.OrdinalIgnoreCase) < 0) return false;
                }
            }
            return true;
        }

        private static Binding GetBinding(DataGridColumn column)
        {
            if (column is DataGridBoundColumn) return ((DataGridBoundColumn)column).Binding as Binding;
            if (column is DataGridComboBoxColumn) return ((DataGridComboBoxColumn)column).SelectedValueBinding as Binding;
            return null;
        }

        private static object GetValue(object item, DataGridColumn column)
        {
            Binding binding = GetBinding(column);
            if (binding == null || binding.Path == null) return null;
            return GetPathValue(item, binding.Path.Path);
        }

        /// <summary>
        /// The cell's text as the grid shows it: the bound value with the binding's StringFormat,
        /// or for a combo column the display text of the selected option.
        /// </summary>
        private string GetText(object item, DataGridColumn column)
        {
            object value = GetValue(item, column);
            if (value == null) return null;

            DataGridComboBoxColumn combo = column as DataGridComboBoxColumn;
            if (combo != null && combo.ItemsSource != null)
            {
                foreach (object option in combo.ItemsSource)
                {
                    if (Equals(GetPathValue(option, combo.SelectedValuePath), value))
                        return Convert.ToString(GetPathValue(option, combo.DisplayMemberPath));
                }
            }

            CultureInfo culture = SearchDataGrid.Language.GetSpecificCulture();
            string format = GetBinding(column).StringFormat;
            if (!String.IsNullOrEmpty(format))
                return String.Format(culture, format, value);
            return Convert.ToString(value, culture);
        }

        private static object GetPathValue(object item, string path)
        {
            object value = item;
            foreach (string name in path.Split('.'))
            {
                if (value == null) return null;
                PropertyInfo property = value.GetType().GetProperty(name);
                if (property == null) return null;
                value = property.GetValue(value, null);
            }
            return value;
        }
    }
}
