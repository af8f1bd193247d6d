/*
 * Turns column definitions and lists of row objects into report output: DataGrid columns, a
 * delimited text file, an Excel workbook (ClosedXML), an A4 FlowDocument or an HTML string. A
 * caller fills Columns and DataGroups, sets flags such as ShowHeaders and ShowGroupTotals, then
 * calls one writer. Each writer walks the groups in order, reads each cell from the row object by
 * property name, formats it by the column's Type code and adds totals into decimal arrays indexed
 * by column position. The FlowDocument and HTML writers first call CalculatePageColumnSizes, which
 * stores width and font scales on each column so the table fits the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace LorveTix.AppClasses
{
    /// <summary>
    /// Holds the settings shared by every writer. Position matters throughout: the index of a
    /// DGColumn in Columns is the index used in each writer's Total arrays and by the
    /// GroupFilter1Column and GroupFilter2Column values of a DGDataGroup, so reordering Columns
    /// changes which property is grouped on and which slot a total lands in.
    /// </summary>
    public class DGPrintClass
    {
        /// <summary>
        /// Multiplier applied to the A4 millimetre sizes below: 210 × 3.77952756 ≈ 793.7 and 297 ×
        /// 3.77952756 ≈ 1122.5. Those results are compared directly with the summed DGColumn.Width
        /// values in CalculatePageColumnSizes and written as the HTML table width, so column widths
        /// are treated as the same unit.
        /// </summary>
        private static double resolution = 3.77952756;
        // Set PageSize.
        private double A4_width = 210 * resolution;
        /// <summary>
        /// Landscape output reuses this height as the usable page width, swapping the two
        /// dimensions rather than keeping separate landscape fields.
        /// </summary>
        private double A4_height = 297 * resolution;

        /// <summary>
        /// Describes a single report column: which property to read from each row, its header, its
        /// width and the Type code that decides both the on-screen DataGrid column kind and the
        /// text, Excel or print format every export writer uses for its values.
        /// </summary>
        public class DGColumn
        {
            /// <summary>
            /// Type codes read by Type. The switches in this file test the literal numbers, not
            /// these fields, so a value here and the matching case label must stay equal; codes
            /// with no case in a writer are skipped by that writer.
            /// </summary>
            public static int TYPE_STRING = 0;
            public static int TYPE_INT = 1;
            public static int TYPE_DECIMAL = 2;
            public static int TYPE_DATE = 3;
            public static int TYPE_DATETIME = 4;
            public static int TYPE_TIMESPAN = 5;
            public static int TYPE_CHECKBOX = 6;
            public static int TYPE_MONEY = 7;//Money is displayed with two decimal places right aligned
            public static int TYPE_TIME = 8;
            public static int TYPE_COMBO = 9;
            /// <summary>
            /// Code 10 has no named field here; CreateColumn and the FlowDocument writer treat it
            /// as a status column that shows a coloured cell and no text.
            /// </summary>
            public static int TYPE_NULLINT = 11;
            public static int TYPE_NULLDECIMAL = 12;
            public static int TYPE_NULLMONEY = 13;
            public static int TYPE_DECIMAL_3DP = 14;

            /// <summary>
            /// Built in code, so it needs no application resource; used for CentreContent columns
            /// that are not in position 0.
            /// </summary>
            private Style CentreStyle = new Style(typeof(TextBlock))
            {
                Setters = { new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center) }
            };

            /// <summary>
            /// Looked up in the running application's resources each time a DGColumn is
            /// constructed. FindResource throws when a key is missing, so a DGColumn can only be
            /// created inside a WPF application whose resources define every key named in these
            /// initialisers.
            /// </summary>
            private Style CentreHeaderStyle = (Style)Application.Current.FindResource("ColumnHeaderStyleCentre");
            private Style HighlightColumnStyle = (Style)Application.Current.FindResource("HighlightColumnStyle");

            /// <summary>
            /// Element style for ordinary string columns that are neither first, centred,
            /// collection nor colour-styled; the colour variant below replaces it when
            /// IsColourStyle is set.
            /// </summary>
            private Style TrimmedColumnStyle = (Style)
                Application.Current.FindResource("TrimmedColumnStyle");
            private Style TrimmedColumnColourStyle = (Style)
                Application.Current.FindResource("TrimmedColumnColourStyle");
            private Style TrimmedWrapColumnStyle = (Style)
                Application.Current.FindResource("TrimmedWrapColumnStyle");
            /// <summary>
            /// Three styles for grids flagged IsCollection: right-aligned money cells, the first
            /// column, and every other column.
            /// </summary>
            private Style CollectionRightStyle = (Style)
                Application.Current.FindResource("CollDecimalColumnStyle");
            private Style CollectionFirstColumn = (Style)
                Application.Current.FindResource("CollFirstColumnStyle");
            private Style CollectionStyle = (Style)
                Application.Current.FindResource("CollColumnStyle");
            /// <summary>
            /// Right alignment with five units of right padding; ApplyStyle gives it to money and
            /// nullable money columns outside collection grids when they are neither first nor
            /// centred.
            /// </summary>
            private Style RightStyle = new Style(typeof(TextBlock))
            {
                Setters = { 
                new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right),
                new Setter(TextBlock.PaddingProperty,new Thickness(2,2,5,1))
                }
            };

            /// <summary>
            /// Left alignment with five units of padding on each side, given to the column at index
            /// 0 of an ordinary grid regardless of its Type.
            /// </summary>
            private Style FirstColumn = new Style(typeof(TextBlock))
            {
                Setters = { 
                new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left),
                new Setter(TextBlock.PaddingProperty,new Thickness(5,2,5,1))
                }
            };

            /// <summary>
            /// Starts the three SQL text properties as empty strings. Every other property keeps
            /// the language default (null strings, zero numbers, false flags, null arrays), so
            /// ContentFormat must be assigned before a time column (Type 8) is built or written,
            /// and ComboSource before a combo column is written.
            /// </summary>
            public DGColumn()
            {
                SQLCount = "";
                SQLSum = "";
                SQLAverage = "";
            }
            /// <summary>
            /// Reused as the grid header, the CSV header field, the Excel header cell and the print
            /// and HTML header cells.
            /// </summary>
            public string Header { get; set; }
            /// <summary>
            /// Property name read from each row. A dotted value such as "Order.Customer.Name" is
            /// walked one property at a time by getValue in the paths that support it; for
            /// ExpandoObject rows the whole Path is a dictionary key. The grouped FlowDocument and
            /// HTML layouts only accept a plain property name on the row's own type.
            /// </summary>
            public string Path { get; set; }
            /// <summary>
            /// Grid column width. CalculatePageColumnSizes also sums these values against the page
            /// width, and the print and HTML writers multiply each by PrintScale.
            /// </summary>
            public int Width { get; set; }
            public int Position { get; set; }
            /// <summary>
            /// One of the codes above. It picks the DataGrid column kind in CreateColumn and the
            /// formatting branch in each writer; an unknown code becomes a string column on screen
            /// but yields an empty CSV field and no Excel, print or HTML cell.
            /// </summary>
            public int Type { get; set; }
            /// <summary>
            /// Read only by PrintToCSV, which omits the delimiter after a column carrying this
            /// flag; a flag on a middle column joins that field to the next one in the output line.
            /// </summary>
            public bool IsLast { get; set; }
            /// <summary>
            /// Marks a column whose values are summed into the totals rows. The writers unbox with
            /// (int) or (decimal) according to Type, so the row property must hold exactly that
            /// boxed type or the cast throws.
            /// </summary>
            public bool TotalColumn { get; set; }
            public bool AverageColumn { get; set; }
            /// <summary>
            /// Both scales are written by CalculatePageColumnSizes at the start of each
            /// FlowDocument or HTML export and read only afterwards; their defaults of zero would
            /// give zero-width columns and zero-size fonts.
            /// </summary>
            public double PrintScale { get; set; }
            public double PrintFontScale { get; set; }
            public string SQLColumn { get; set; }
            /// <summary>
            /// Centres grid cells and headers, and centres print cells for most types; a money
            /// column still right-aligns its printed values.
            /// </summary>
            public bool CentreContent { get; set; }
            /// <summary>
            /// Used only by checkbox columns: true gives an editable box with CheckBoxStyle, false
            /// a read-only box with LockedCheckBoxStyle.
            /// </summary>
            public bool ColumnEdit { get; set; }
            /// <summary>
            /// .NET format string for time columns, wrapped as "{0:" + ContentFormat + "}"; an
            /// empty string falls back to a fixed pattern in each writer. For example "HH:mm"
            /// renders 14:05:33 as "14:05".
            /// </summary>
            public string ContentFormat { get; set; }
            /// <summary>
            /// Value/display pairs for combo columns; getComboValue matches a row's integer against
            /// the value member to find the text shown in exports.
            /// </summary>
            public StatusCodes[] ComboSource { get; set; }
            /// <summary>
            /// Chooses the colour variant of the trimmed style for plain string columns that are
            /// not first, centred or part of a collection.
            /// </summary>
            public bool IsColourStyle { get; set; }
            public bool GroupBy { get; set; }
            public string SQLSum { get; set; }
            public string SQLCount { get; set; }
            public string SQLAverage { get; set; }
            /// <summary>
            /// Switches ApplyStyle and string columns to the collection styles loaded from
            /// application resources.
            /// </summary>
            public bool IsCollection { get; set; }
            public bool IsCollectionCradle { get; set; }
            /// <summary>
            /// When set, ApplyStyle replaces the centred header style with the
            /// "ColumnHeaderStyle3Centre" resource.
            /// </summary>
            public bool IsInpageStyle { get; set; }
            public double ColumnSizePercentage { get; set; }//this value is used when deciding on what size to make the column 
            //based on the users screen resolution

            private void ApplyStyle(int index, DataGridTextColumn c)
            {
                // This overwrites the field itself, so the swap persists for every later
                // CreateColumn call on this instance; only columns built after the swap see the
                // new header style.
                if (IsInpageStyle) CentreHeaderStyle = (Style)Application.Current.FindResource("ColumnHeaderStyle3Centre");

                // Branches are tried in priority order and the first match wins: position 0, then
                // CentreContent, then IsCollection, then money types. A centred first column
                // therefore still gets the left-aligned first-column style, and a non-money column
                // outside collections keeps WPF's default text style.
                if (index == 0)
                {
                    if (IsCollection)
                    {
                        c.ElementStyle = CollectionFirstColumn;
                    }
                    else c.ElementStyle = FirstColumn;
                }
                else if (CentreContent)
                {
                    c.ElementStyle = CentreStyle;
                    c.HeaderStyle = CentreHeaderStyle;
                }
                else if (IsCollection)
                {
                    // Inside collection grids, money and nullable money get the right-aligned
                    // collection style and every other type the plain collection style.
                    if (Type == TYPE_MONEY || Type == TYPE_NULLMONEY)
                    {
                        c.ElementStyle = CollectionRightStyle;
                    }
                    else c.ElementStyle = CollectionStyle;
                }
                else
                {
                    // Outside collections only money types are restyled; decimals, dates and other
                    // types in non-first, non-centred positions keep the default left alignment.
                    if (Type == TYPE_MONEY || Type == TYPE_NULLMONEY)
                    {
                        c.ElementStyle = RightStyle;
                    }
                }
            }

            /// <summary>
            /// Builds a new DataGridColumn for grid position index. Text columns bind Path with
            /// UpdateSourceTrigger.PropertyChanged, so edits reach the row object on every change
            /// rather than on cell exit, and MinWidth 5 keeps a resized column from collapsing to
            /// nothing. Index feeds ApplyStyle, where 0 means the first-column style.
            /// </summary>
            public DataGridColumn CreateColumn(int index)
            {
                switch (Type)
                {
                    // Integer columns bind without a format, so the value's own ToString text is
                    // shown, e.g. 1500 as "1500".
                    case 1: //Int
                        var col1 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged},
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col1);
                        return col1;
                    // Fixed two decimal places with no thousands separator: 3.456 shows "3.46" and
                    // 1234.5 shows "1234.50".
                    case 2: //decimal/Double
                        var col2 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:0.00}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col2);
                        return col2;
                    // Date only in day/month/year order, e.g. "05/03/2024"; any time part is
                    // hidden.
                    case 3: ////Dates
                        var col3 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:dd/MM/yyyy}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col3);
                        return col3;
                    // Day/month/year followed by 24-hour time, e.g. "05/03/2024 14:05".
                    case 4: //DateTime
                        var col4 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:dd/MM/yyyy HH:mm}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col4);
                        return col4;
                    // Custom TimeSpan format with literal colons: 1 day 2 hours 5 minutes renders
                    // "1:02:05"; seconds are dropped.
                    case 5: //TimeSpan
                        var col5 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:d':'hh':'mm}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col5);
                        return col5;
                    // Checkboxes always bind two-way. ElementStyle and IsReadOnly both follow
                    // ColumnEdit, so a locked column cannot be toggled, and ApplyStyle is not
                    // called for this kind.
                    case 6: //CheckBox
                        return new DataGridCheckBoxColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path)
                            {
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            },
                            MinWidth = 5,
                            Width = Width,
                            ElementStyle = ColumnEdit ? (Style)Application.Current.FindResource("CheckBoxStyle")
                                : (Style)Application.Current.FindResource("LockedCheckBoxStyle"),
                            IsReadOnly = !ColumnEdit
                        };
                    // Group-separated two decimals ("N2"), e.g. 1234.5 → "1,234.50" under a
                    // culture that groups with commas; the two-way binding lets edits write back
                    // to the row.
                    case 7: //Money is displayed with two decimal places right aligned
                        var col7 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path)
                            {
                                StringFormat = "{0:N2}",
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col7);
                        return col7;
                    // With ContentFormat "HH:mm" the binding format becomes "{0:HH:mm}"; an empty
                    // ContentFormat shows date and time. A null ContentFormat throws here because
                    // Length is read first.
                    case 8: //Time
                        var col8 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = ContentFormat.Length > 0 ? "{0:" + ContentFormat + "}" : "{0:dd/MM/yyyy HH:mm}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col8);
                        return col8;
                    // Combo columns bind the selected value, not text: the row's value is matched
                    // against each item's "value" member and the item's "display" member is shown.
                    // No ApplyStyle call is made.
                    case 9: //Combo
                        return new DataGridComboBoxColumn
                        {
                            Header = Header,
                            SelectedValueBinding = new Binding(Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            ItemsSource = ComboSource,
                            DisplayMemberPath = "display",
                            SelectedValuePath = "value",
                            MinWidth = 5,
                            Width = Width
                        };
                    // Status columns have no binding and a fixed 10-unit width; the highlight cell
                    // style supplies the visual, and the header is blank whatever Header holds.
                    case 10: //Status
                        return new DataGridTextColumn
                        {
                            Header = "",
                            MinWidth = 10,
                            Width = 10,
                            IsReadOnly = true,
                            CellStyle = HighlightColumnStyle
                        };
                    case 11: //NULLABLE INT
                        var col11 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col11);
                        return col11;
                    case 12: //NULLABLE Decimal
                        var col12 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:0.00}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col12);
                        return col12;
                    // HeaderStyle takes the CentreHeaderStyle value current at this moment.
                    // ApplyStyle may then swap that field for IsInpageStyle columns, but only
                    // reassigns this column's header when CentreContent is set.
                    case 13: //Money(NaNable double) is displayed with two decimal places right aligned
                        var col13 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path)
                            {
                                StringFormat = "{0:N2}",
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            },
                            MinWidth = 5,
                            Width = Width,
                            HeaderStyle = CentreHeaderStyle
                        };
                        ApplyStyle(index, col13);
                        return col13;
                    // Three fixed decimals without grouping: 1.23456 shows "1.235".
                    case 14: //decimal with 3 decimal places
                        var col14 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { StringFormat = "{0:0.000}", UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };
                        ApplyStyle(index, col14);
                        return col14;
                    // Handles Type 0 and every code not listed above. Styling is chosen here
                    // instead of in ApplyStyle except for collection grids, adding the trimmed and
                    // colour styles that ApplyStyle never uses.
                    default: //String
                        var col0 = new DataGridTextColumn
                        {
                            Header = Header,
                            Binding = new Binding(Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                            MinWidth = 5,
                            Width = Width
                        };

                        // Collection grids go through ApplyStyle, which for a string column yields
                        // the first-column, centred or plain collection style.
                        if (IsCollection)
                        {
                            ApplyStyle(index, col0);
                        }
                        else if (index == 0)
                        {
                            col0.ElementStyle = FirstColumn;
                        }
                        else if (CentreContent)
                        {
                            col0.ElementStyle = CentreStyle;
                            col0.HeaderStyle = CentreHeaderStyle;
                        }
                        else if (IsColourStyle)
                        {
                            col0.ElementStyle = TrimmedColumnColourStyle;
                        }
                        else
                        {
                            col0.ElementStyle = TrimmedColumnStyle;
                        }
                        return col0;
                } //End column switch
            }
        } //end of DGColumn Class

        /// <summary>
        /// One block of rows printed together with its own totals row. GroupResults asks the
        /// FlowDocument and HTML writers to split the rows by the text of one or two column values;
        /// the CSV and Excel writers ignore the grouping fields and write rows in list order.
        /// </summary>
        public class DGDataGroup
        {
            public string GroupHeader { get; set; }
            /// <summary>
            /// Row objects read by property name. The grouped layouts take the type from the first
            /// row and use it for every row, so all rows in a grouped block must share that type.
            /// </summary>
            public List<Object> Data { get; set; }
            //should we group and print the results
            public bool GroupResults { get; set; }
            /// <summary>
            /// Index into Columns whose Path names the property grouped on. Each row's value is
            /// turned into text with ToString, so a null value throws, and rows whose text matches
            /// form one group.
            /// </summary>
            public int GroupFilter1Column { get; set; }
            /// <summary>
            /// Index of the second-level grouping column. Values of 0 or less disable the second
            /// level, so the column at index 0 cannot serve as the second filter.
            /// </summary>
            public int GroupFilter2Column { get; set; }
        }

        /// <summary>
        /// Sets the writer defaults: empty column and group lists, headers on, group totals off,
        /// empty report text, and a comma as the CSV delimiter.
        /// </summary>
        public DGPrintClass() //Constructor
        {
            Columns = new List<DGColumn>();
            DataGroups = new List<DGDataGroup>();
            ShowGroupTotals = false;
            ShowHeaders = true;
            ReportHeader = "";
            ReportDescription = "";
            Delimiter = ",";
        }
        public List<DGColumn> Columns { get; set; }
        public List<DGDataGroup> DataGroups { get; set; }
        public int[] TotalsColumns { get; set; }
        public int[] AverageColumns { get; set; }
        public bool ShowGroupTotals { get; set; }
        public bool ShowHeaders { get; set; }
        public string ReportHeader { get; set; }
        public string ReportDescription { get; set; }
        /// <summary>
        /// Separator written between CSV fields and after each header; it is not used by any other
        /// writer.
        /// </summary>
        public string Delimiter { get; set; }

        private Table Table { get; set; }

        /// <summary>
        /// Writes every group's rows to a delimited text file, one line per row, returning true on
        /// success. The file is created or overwritten; any exception is caught, the writer is
        /// closed and false is returned, leaving whatever lines were already written on disk.
        /// </summary>
        public bool PrintToCSV(string fileLocation)
        {
            System.IO.StreamWriter reportCSV = null;
            try
            {
                // This StreamWriter constructor overwrites an existing file and writes UTF-8 text.
                reportCSV = new System.IO.StreamWriter(fileLocation);
                //Write the headers
                if (ShowHeaders)
                {
                    // Every header, the last included, is followed by the delimiter, so headers A
                    // and B give "A,B," while data lines drop the delimiter after the IsLast
                    // column. Headers are written without quotes.
                    string HeaderList = "";
                    foreach (DGColumn dc in Columns)
                    {
                        HeaderList += dc.Header + Delimiter;
                    }
                    reportCSV.WriteLine(HeaderList);
                }
                // Groups follow each other directly with no separator line; each group gets its
                // own Total array, so totals restart at zero per group.
                foreach (DGDataGroup grp in DataGroups)
                {
                    int ColCount = Columns.Count;
                    // One slot per column position; only TotalColumn columns of summable types are
                    // ever added to.
                    decimal[] Total = new decimal[Columns.Count];
                    foreach (var d in grp.Data)
                    {
                        string line = "";
                        // The type is read per row, so rows of different types can share a group
                        // here as long as each has the properties named by Path.
                        Type rowType = d.GetType();
                        int ColIndex = 0;

                        foreach (DGColumn c in Columns)
                        {
                            PropertyInfo pinfo = null;
                            object val = null;
                            //if path contains a point then it is pathing is SomeClass.ChildClass.PropertyName
                            if (c.Path.Contains('.'))
                            {
                                pinfo = rowType.GetProperty(c.Path);
                                // getValue walks each segment of the path; a null link part-way
                                // returns the text "Null", which is then formatted like any other
                                // value.
                                val = getValue(d, c.Path.Split('.'), 0);
                            }
                            //if an expando object then use its dictionary
                            else if (rowType == typeof(ExpandoObject))
                            {
                                //Expandoobject implements an IDictionary of its key/value pairs
                                //so lets use that to access the value we need based on path
                                IDictionary<string, object> expandoValues = (ExpandoObject)d;
                                // An absent key leaves val null, which the string branch writes as
                                // an empty quoted field.
                                expandoValues.TryGetValue(c.Path, out val);
                            }
                            else
                            {
                                // GetProperty returns null for an unknown name, so the GetValue
                                // call throws and the outer catch turns the whole export into a
                                // false result.
                                pinfo = rowType.GetProperty(c.Path);
                                val = pinfo.GetValue(d, null);
                            }

                            // Each branch appends the formatted value; codes without a branch (10
                            // and unknown codes) add nothing, leaving an empty field between
                            // delimiters.
                            switch (c.Type)
                            {
                                case 0://string
                                    // Values are wrapped in double quotes so delimiters inside the
                                    // text stay within one field; Convert.ToString(null) gives an
                                    // empty string, so a null becomes "".
                                    line += "\"" + Convert.ToString(val).Replace("\r\n", " ") + "\"";//dont want carriage returns appearing in our csv
                                    break;
                                case 1://int
                                    // The total uses an unboxing cast, so the property must be a
                                    // boxed int; a null value throws at ToString.
                                    line += val.ToString();
                                    if (c.TotalColumn) Total[ColIndex] += (int)val;
                                    break;
                                case 2://decimal
                                    // N2 then comma removal: 1234.567 becomes "1,234.57" and then
                                    // "1234.57", keeping the delimiter out of the number under
                                    // comma-grouping cultures.
                                    line += string.Format("{0:N2}", val).Replace(",", "");
                                    if (c.TotalColumn) Total[ColIndex] += (decimal)val;
                                    break;
                                case 3://date
                                    line += string.Format("{0:dd/MM/yyyy}", val);
                                    break;
                                case 4://datetime
                                    line += string.Format("{0:dd/MM/yyyy HH:mm}", val);
                                    break;
                                case 5://timespan
                                    line += string.Format("{0:d':'hh':'mm}", val);
                                    break;
                                case 6://bool
                                    // Convert.ToInt32 maps true to 1 and false or null to 0; a
                                    // value that cannot convert throws, is swallowed, and leaves
                                    // 0. Only 1 prints "Yes", so 2 prints "No".
                                    int b = 0;
                                    try
                                    {
                                        b = Convert.ToInt32(val);
                                    }
                                    catch { }

                                    line += b == 1 ? "Yes" : "No";
                                    break;
                                case 7://money
                                    line += string.Format("{0:N2}", val).Replace(",", "");
                                    if (c.TotalColumn) Total[ColIndex] += Convert.ToDecimal(val);
                                    break;
                                case 8://time
                                    // Without ContentFormat the value prints as "HH:mm:ss", e.g.
                                    // 14:05:33; with one, that pattern is used instead.
                                    line += c.ContentFormat.Length > 0 ? string.Format("{0:" + c.ContentFormat + "}", val) : string.Format("{0:HH:mm:ss}", val);
                                    break;
                                case 9://combo
                                    // Writes the display text of the first ComboSource entry whose
                                    // value equals the row's integer, or an empty field when none
                                    // match.
                                    line += getComboValue((int)val, c.ComboSource);
                                    break;
                                case 11://Nullable int
                                    // Nullable columns write an empty field for null and leave
                                    // that row out of the total.
                                    if (val != null)
                                    {
                                        line += val.ToString();
                                        if (c.TotalColumn) Total[ColIndex] += (int)val;
                                    }
                                    else
                                        line += "";
                                    break;
                                case 12://Nullable decimal
                                    if (val != null)
                                    {
                                        line += string.Format("{0:N2}", val).Replace(",", "");
                                        if (c.TotalColumn) Total[ColIndex] += (decimal)val;
                                    }
                                    else
                                        line += "";
                                    break;
                                case 13://Money(NaNable double) is displayed with two decimal places right aligned
                                    // Same output as nullable decimal; the total's (decimal) cast
                                    // needs a boxed decimal value.
                                    if (val != null)
                                    {
                                        line += string.Format("{0:N2}", val).Replace(",", "");
                                        if (c.TotalColumn) Total[ColIndex] += (decimal)val;
                                    }
                                    else
                                        line += "";
                                    break;
                                case 14://decimal 3dp
                                    // Three decimals with separators stripped: 1234.5678 →
                                    // "1,234.568" → "1234.568".
                                    line += string.Format("{0:N3}", val).Replace(",", "");
                                    if (c.TotalColumn) Total[ColIndex] += (decimal)val;
                                    break;
                            }
                            //only add seperator if not the last column
                            if (!c.IsLast)
                            {
                                // The delimiter is added even when the branch above wrote nothing,
                                // so every column still takes one field position.
                                line += Delimiter;
                            }
                            ColIndex++;
                        }
                        // WriteLine ends each row with the writer's line terminator; line breaks
                        // inside string values were already replaced by spaces.
                        reportCSV.WriteLine(line);
                    }

                    // The totals line follows the group's last data row. A delimiter precedes
                    // every column but the first, giving ColCount−1 separators regardless of
                    // IsLast; non-total columns stay empty and totals print with decimal ToString,
                    // so int totals 4 and 6 give "10" and 3.50 + 1.25 gives "4.75".
                    if (ShowGroupTotals)
                    {
                        //Done a foreach the data we can now add the group total row
                        string Totals = "";
                        int j = 0;
                        while (j < ColCount)
                        {
                            if (j > 0) Totals += Delimiter;
                            DGColumn column = Columns[j];
                            if (column.TotalColumn) Totals += Total[j];
                            j++;
                        }
                        reportCSV.WriteLine(Totals);
                    }
                } //end of groups loop
                // Close flushes buffered text to the file before success is reported.
                reportCSV.Close();
                return true;
            }
            catch
            {
                // The writer exists only if the file was opened; closing it releases the file
                // handle so a failed export does not keep the file locked.
                if (reportCSV != null) reportCSV.Close();
                return false;
            }
        }

        /// <summary>
        /// Builds a single-sheet workbook holding all groups one after another and saves it to
        /// fileLocation, returning true on success. Cells are written by 1-based row and column, a
        /// bold totals row follows each group when ShowGroupTotals is set, and column widths and an
        /// auto-filter are applied last. Any exception is caught and returns false.
        /// </summary>
        public bool WriteToExcel(string fileLocation)
        {
            try
            {
                int c = 0;
                // Next worksheet row to write, 1-based; it moves to 2 when a header row is
                // written.
                int row = 1;

                var workbook = new ClosedXML.Excel.XLWorkbook();
                // The single worksheet is always named "Contacts", whatever the report holds.
                var ws = workbook.Worksheets.Add("Contacts");
                int ColIndex = 0;
                if (ShowHeaders)
                {
                    c = 1;
                    foreach (DGColumn dc in Columns)
                    {
                        // Header cells go in row 1 in Columns order, bold with a thin bottom
                        // border.
                        ws.Cell(1, c).Value = dc.Header;
                        ws.Cell(1, c).Style.Font.SetBold().Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                        // Widths set here only reflect the header text; the loop near the end
                        // adjusts them again after the data is written.
                        ws.Column(c).AdjustToContents();//a quick method to set column widths.
                        c++;
                    }
                    row++;
                }
                //Set the cell styles depening on values types
                c = 1;
                // Sets a whole-column horizontal alignment by Type for codes 0 to 7; later codes
                // keep the sheet default.
                foreach (DGColumn dc in Columns)
                {
                    switch (dc.Type)
                    {
                        case 0://string
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            break;
                        case 1://int
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            break;
                        case 2://decimal
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                            break;
                        case 3://date
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            break;
                        case 4://datetime
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            break;
                        case 5://timespan
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            break;
                        case 6://bool
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Center);
                            break;
                        case 7://money
                            ws.Column(c).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                            break;
                    }
                    c++;
                }
                foreach (DGDataGroup grp in DataGroups)
                {
                    int ColCount = Columns.Count;
                    // Totals restart for every group, indexed by column position like Columns.
                    decimal[] Total = new decimal[Columns.Count];
                    foreach (var d in grp.Data)
                    {
                        // Read per row, so rows of different types can share a group in this
                        // writer.
                        Type rowType = d.GetType();
                        ColIndex = 0;

                        while (ColIndex < ColCount)
                        {
                            DGColumn col = Columns[ColIndex];

                            PropertyInfo pinfo = null;
                            object val = null;
                            //if path contains a point then it is pathing is SomeClass.ChildClass.PropertyName
                            if (col.Path.Contains('.'))
                            {
                                pinfo = rowType.GetProperty(col.Path);
                                // getValue follows a dotted path; a null link part-way yields the
                                // text "Null" in the cell.
                                val = getValue(d, col.Path.Split('.'), 0);
                            }
                            //if an expando object then use its dictionary
                            else if (rowType == typeof(ExpandoObject))
                            {
                                //Expandoobject implements an IDictionary of its key/value pairs
                                //so lets use that to access the value we need based on path
                                IDictionary<string, object> expandoValues = (ExpandoObject)d;
                                // An absent key leaves val null, giving an empty cell for most
                                // types.
                                expandoValues.TryGetValue(col.Path, out val);
                            }
                            else
                            {
                                pinfo = rowType.GetProperty(col.Path);
                                // An unknown property name makes pinfo null and GetValue throws,
                                // ending the export with false.
                                val = pinfo.GetValue(d, null);
                            }

                            // Cells are addressed with ColIndex + 1 because columns are 1-based in
                            // the worksheet; codes without a branch leave the cell empty.
                            switch (col.Type)
                            {
                                case 0://string
                                    // Forcing the Text data type keeps digit-only strings, such as
                                    // codes with leading zeros, from being stored as numbers.
                                    ws.Cell(row, ColIndex + 1).SetValue(val); ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Text;
                                    break;
                                case 1://int
                                    ws.Cell(row, ColIndex + 1).SetValue(val); ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                    // Only types 1, 2, 7 and 14 feed the totals in this writer;
                                    // nullable numeric columns are written but never summed.
                                    if (col.TotalColumn) Total[ColIndex] += (int)val;
                                    break;
                                case 2://decimal
                                    ws.Cell(row, ColIndex + 1).SetValue(val); ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                    // The "#,##0.00" pattern shows 1234.5 as "1,234.50" while the
                                    // stored number stays exact.
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0.00";
                                    if (col.TotalColumn) Total[ColIndex] += (decimal)val;
                                    break;
                                case 3://date
                                    ws.Cell(row, ColIndex + 1).SetValue(val);
                                    // The value is written as-is and the cell pattern shows it as
                                    // day/month/year.
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "dd/MM/yyyy";
                                    break;
                                case 4://datetime
                                    ws.Cell(row, ColIndex + 1).SetValue(val);
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "dd/MM/yyyy HH:mm";
                                    break;
                                case 5://timespan
                                    // The Excel TimeSpan data type stores a duration rather than a
                                    // date.
                                    ws.Cell(row, ColIndex + 1).SetValue(val); ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.TimeSpan;
                                    break;
                                case 6://bool
                                    int b = 0;
                                    try
                                    {
                                        b = Convert.ToInt32(val);
                                    }
                                    catch { }

                                    // Same Yes/No rule as the other writers: only a value
                                    // converting to 1 gives "Yes", and failed conversions give
                                    // "No".
                                    ws.Cell(row, ColIndex + 1).SetValue(b == 1 ? "Yes" : "No"); ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Text;
                                    break;
                                case 7://money
                                    ws.Cell(row, ColIndex + 1).SetValue(val);
                                    ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0.00";
                                    // Convert.ToDecimal accepts any numeric boxed type here,
                                    // unlike the unboxing casts used by decimal columns.
                                    if (col.TotalColumn) Total[ColIndex] += Convert.ToDecimal(val);
                                    break;
                                case 8://time
                                    ws.Cell(row, ColIndex + 1).SetValue(val);
                                    // The ContentFormat text is used directly as the Excel display
                                    // pattern, falling back to "HH:mm:ss" when it is empty.
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = col.ContentFormat.Length > 0 ? col.ContentFormat : "HH:mm:ss";
                                    break;
                                case 9://combo
                                    // Writes the matched ComboSource display text as a Text cell,
                                    // or an empty string when no item matches.
                                    ws.Cell(row, ColIndex + 1).SetValue(getComboValue((int)val, col.ComboSource));
                                    ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Text;
                                    break;
                                case 11://Nullable int
                                    // Null values become an empty string cell; present values are
                                    // stored as numbers with grouped formatting.
                                    if (val != null)
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue(val);
                                        ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                        ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0";
                                    }
                                    else
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue("");
                                    }
                                    break;
                                case 12://Nullable decimal
                                    if (val != null)
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue(val);
                                        ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                        ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0.00";
                                    }
                                    else
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue("");
                                    }
                                    break;
                                case 13://Money(NaNable double) is displayed with two decimal places right aligned
                                    if (val != null)
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue(val);
                                        ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                        ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0.00";
                                    }
                                    else
                                    {
                                        ws.Cell(row, ColIndex + 1).SetValue("");
                                    }
                                    break;
                                case 14://decimal 3dp
                                    ws.Cell(row, ColIndex + 1).SetValue(val);
                                    ws.Cell(row, ColIndex + 1).DataType = ClosedXML.Excel.XLDataType.Number;
                                    ws.Cell(row, ColIndex + 1).Style.DateFormat.Format = "#,##0.000";
                                    // Three-decimal display pattern; 1234.5678 shows "1,234.568".
                                    if (col.TotalColumn) Total[ColIndex] += (decimal)val;
                                    break;
                            }
                            ColIndex++;
                        }
                        row++;
                    }

                    // Every cell across the totals row is bold with top and bottom borders, but
                    // only TotalColumn cells receive a value.
                    if (ShowGroupTotals)
                    {
                        //Done a foreach the data we can now add the group total row
                        ColIndex = 0;
                        while (ColIndex < ColCount)
                        {
                            DGColumn col = Columns[ColIndex];
                            // The decimal total is written as a number, so Excel can sum or chart
                            // it.
                            if (col.TotalColumn) ws.Cell(row, ColIndex + 1).SetValue(Total[ColIndex]);
                            ws.Cell(row, ColIndex + 1).Style.Font.SetBold().Border.SetTopBorder(ClosedXML.Excel.XLBorderStyleValues.Thin).Border.SetBottomBorder(ClosedXML.Excel.XLBorderStyleValues.Thin);
                            ColIndex++;
                        }
                        // The row counter moves past the totals row, so the next group starts
                        // directly underneath.
                        row++;
                    }
                } //end of groups loop


                //Set Column Autowidths and a filter on the headers
                for (int x = 1; x <= Columns.Count; x++)
                {
                    // Runs after all data is present so widths cover the longest value, not just
                    // the header.
                    ws.Column(x).AdjustToContents();
                }
                // The filter spans the used range; with headers on, row 1 becomes the filter row.
                ws.RangeUsed().SetAutoFilter();
                // Saving is the last step, so a failure while writing cells leaves no file.
                workbook.SaveAs(fileLocation);
                GC.Collect();
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a missing property or a failed cast, is reported only as
                // false.
                return false;
            }
        }

        /// <summary>
        /// Creates an A4 FlowDocument that can be printed or merged into a XPSDocument for onscreen viewing.
        /// </summary>
        /// <param name="Title">Report Title to appear in the header</param>
        /// <param name="IsLandscape">Page Orientation</param>
        /// <returns>Flow DOcument containing the required Block object type to generate printer ready print out.</returns>
        public FlowDocument WriteToDocument(string Title, bool IsLandscape)
        {
            // Coloured output with no extra information paragraph.
            return WriteToDocument(Title, IsLandscape, true, "");
        }
        public FlowDocument WriteToDocument(string Title, bool IsLandscape, string ExtraInformation)
        {
            // Coloured output with an extra information paragraph when the text is not empty.
            return WriteToDocument(Title, IsLandscape, true, ExtraInformation);
        }

        /// <summary>
        /// Builds a FlowDocument holding a title, a printed timestamp, optional extra text and one
        /// table of all groups, each group ending in a footer totals row when ShowGroupTotals is
        /// set. Grouped blocks are split by the text of one or two column values, with heading rows
        /// and subtotal rows per value. UseColours switches between black, white and grey fills and
        /// a plain look with a border above footer totals.
        /// </summary>
        public FlowDocument WriteToDocument(string Title, bool IsLandscape, bool UseColours, string extra_information)
        {
            // Only assigned to visible elements when UseColours is true, where it becomes black.
            SolidColorBrush BackBrush = new SolidColorBrush();
            if (UseColours)
                BackBrush = Brushes.Black;

            //Create an A4 Flow document to be used as a page
            CalculatePageColumnSizes(IsLandscape);
            // CalculatePageColumnSizes has just run, which every width and font below depends on.
            // The base size is 11: title 19, extra text 13, and cells 11 × PrintFontScale, e.g. 11
            // × 0.8 = 8.8.
            int FontSize = 11;
            FlowDocument pageDocument = new FlowDocument();

            pageDocument.IsColumnWidthFlexible = false;
            // A fixed column width far wider than any page keeps the text in one column across the
            // page.
            pageDocument.ColumnWidth = 999999;
            pageDocument.FontFamily = new FontFamily("Sans Serif");
            // The title is stored on the document for code that later receives only the
            // FlowDocument.
            pageDocument.Tag = Title;

            Paragraph titleP = new Paragraph(new Run(Title));
            titleP.FontSize = (FontSize + 8);

            // The timestamp is taken at build time in day/month/year 24-hour form.
            Paragraph topP = new Paragraph(new Run("Printed: " + string.Format("{0: dd/MM/yyyy HH:mm}", DateTime.Now)));
            topP.FontSize = (FontSize);

            if (UseColours)
            {
                titleP.Foreground = BackBrush;
            }


            pageDocument.Blocks.Add(titleP);
            pageDocument.Blocks.Add(topP);

            // The extra paragraph is added only for non-empty text; a null argument throws at
            // Length.
            if (extra_information.Length > 0)
            {
                Paragraph extraInfo = new Paragraph(new Run(extra_information));
                extraInfo.FontSize = (FontSize + 2);

                if (UseColours)
                {
                    extraInfo.Foreground = BackBrush;
                }
                pageDocument.Blocks.Add(extraInfo);
            }



            // All rows, from headers to footers, are appended in order to this single row group.
            Table table = new Table();
            table.RowGroups.Add(new TableRowGroup());

            foreach (DGColumn d in Columns)
            {
                var tcol = new TableColumn();
                // Two units are taken off before scaling: Width 100 with PrintScale 0.8 gives (100
                // − 2) × 0.8 = 78.4.
                tcol.Width = new GridLength((d.Width - 2) * d.PrintScale);
                table.Columns.Add(tcol);
            }

            if (ShowHeaders)
            {
                TableRow headerRow = new TableRow();
                foreach (DGColumn d in Columns)
                {
                    Paragraph headerParagraph = new Paragraph(new Run(d.Header));
                    // Header fonts use the column's font scale, so they shrink with the data when
                    // the table is too wide.
                    headerParagraph.FontSize = (FontSize) * d.PrintFontScale;
                    TableCell cell = new TableCell(headerParagraph);
                    cell.BorderThickness = new Thickness(0, 0, 0, 1);
                    // Money headers are always centred; other headers follow CentreContent.
                    if (d.Type == DGColumn.TYPE_MONEY)
                        cell.TextAlignment = TextAlignment.Center;
                    else
                        cell.TextAlignment = d.CentreContent ? TextAlignment.Center : TextAlignment.Left;
                    headerRow.Cells.Add(cell);
                }
                headerRow.FontWeight = FontWeights.Bold;

                if (UseColours)
                {
                    // With colours the header row is white on black; otherwise it uses the
                    // document's default colours.
                    headerRow.Foreground = Brushes.White;
                    headerRow.Background = BackBrush;
                }

                table.RowGroups[0].Rows.Add(headerRow);
            }
            //Write the data to the flow document
            foreach (DGDataGroup grp in DataGroups)
            {
                int ColCount = Columns.Count;
                // Footer totals for this group, indexed by column position.
                decimal[] Total = new decimal[Columns.Count];

                // Splitting only happens for non-empty groups that ask for it; other groups fall
                // to the flat layout below.
                if (grp.GroupResults == true && grp.Data.Count > 0)
                {
                    object[] groupData = grp.Data.ToArray();
                    // Properties are resolved once from the first row's type and reused for every
                    // row, so all rows must share that type and plain property names are required.
                    Type rowType = groupData[0].GetType();
                    //Look up the property of the first group filter column
                    PropertyInfo pinfo_gf1c = rowType.GetProperty(Columns[grp.GroupFilter1Column].Path);
                    //Get distinct group filter1 values. We can then divide up the values base on the filter Columns
                    List<string> gf1values = new List<string>();

                    // Collects distinct group texts in first-appearance order: rows with values B,
                    // A, B produce headings B then A.
                    foreach (object o in groupData)
                    {
                        object gf1value = pinfo_gf1c.GetValue(o, null);
                        string gf1valueString = gf1value.ToString();
                        if (!gf1values.Contains(gf1valueString)) gf1values.Add(gf1valueString);
                    }

                    foreach (string gf1 in gf1values)
                    {
                        // Totals for the current first-level value only, printed after its rows.
                        decimal[] groupTotal = new decimal[Columns.Count];
                        //write gf1 string value followed by the header row.
                        var paragraph = new Paragraph(new Run(gf1));
                        paragraph.FontWeight = FontWeights.Bold;
                        // The heading font uses the first column's PrintScale rather than its font
                        // scale.
                        paragraph.FontSize = FontSize * Columns[0].PrintScale;
                        TableRow gf1RowTableRow = new TableRow();
                        TableCell gf1RowTableCell = new TableCell(paragraph);
                        // Spanning every column lets the heading text run across the full table
                        // width.
                        gf1RowTableCell.ColumnSpan = ColCount;
                        gf1RowTableRow.Cells.Add(gf1RowTableCell);
                        table.RowGroups[0].Rows.Add(gf1RowTableRow);

                        //Now we need to group by filter2 and write them with their follwing filter1 column value = g1 loop variable
                        if (grp.GroupFilter2Column > 0)
                        {
                            // Keeps just the rows belonging to the current first-level value,
                            // preserving their order.
                            List<object> grpDataGF1 = new List<object>();
                            foreach (object o in groupData)
                            {
                                object gf1value = pinfo_gf1c.GetValue(o, null);
                                string gf1valueString = gf1value.ToString();
                                if (gf1valueString == gf1)
                                {
                                    grpDataGF1.Add(o);
                                }
                            }
                            PropertyInfo pinfo_gf2c = rowType.GetProperty(Columns[grp.GroupFilter2Column].Path);
                            List<string> gf2values = new List<string>();
                            // Second-level values come from every row in the block, not only the
                            // current first-level rows, so some of them may have no rows here.
                            foreach (object o in groupData)
                            {
                                object gf2value = pinfo_gf2c.GetValue(o, null);
                                string gf2valueString = gf2value.ToString();
                                if (!gf2values.Contains(gf2valueString)) gf2values.Add(gf2valueString);
                            }

                            foreach (string gf2 in gf2values)
                            {
                                // WriteGF2Header records that at least one row matched this
                                // second-level value; HeaderStoredForWriting makes sure its
                                // heading row is added once, just before the first match.
                                bool WriteGF2Header = false;
                                bool HeaderStoredForWriting = false;
                                decimal[] groupGF2Total = new decimal[Columns.Count];

                                //write gf2 string value followed by the header row.
                                paragraph = new Paragraph(new Run(gf2));
                                paragraph.FontWeight = FontWeights.Bold;
                                paragraph.FontSize = FontSize * Columns[0].PrintScale;
                                // The heading row is built in advance but added only when a row
                                // matches, so unmatched second-level values leave nothing in the
                                // table.
                                TableRow gf2RowTableRow = new TableRow();
                                TableCell gf2RowTableCell = new TableCell(paragraph);
                                gf2RowTableCell.ColumnSpan = ColCount;
                                gf2RowTableRow.Cells.Add(gf2RowTableCell);

                                foreach (object o in grpDataGF1)
                                {
                                    object gf2value = pinfo_gf2c.GetValue(o, null);
                                    string gf2valueString = gf2value.ToString();
                                    if (gf2valueString == gf2)
                                    {
                                        WriteGF2Header = true;

                                        if (HeaderStoredForWriting == false)
                                        {
                                            // Added on the first matching row, so the heading sits
                                            // directly above its rows.
                                            table.RowGroups[0].Rows.Add(gf2RowTableRow);
                                            HeaderStoredForWriting = true;
                                        }

                                        int j = 0;
                                        TableRow trow = new TableRow();
                                        // This layout only renders types 0 to 5; a column of any
                                        // other type adds no cell, leaving the row shorter than
                                        // the header.
                                        while (j < ColCount)
                                        {
                                            DGColumn c = Columns[j];
                                            PropertyInfo pinfo = rowType.GetProperty(c.Path);
                                            object val = pinfo.GetValue(o, null);
                                            switch (c.Type)
                                            {
                                                case 0://string
                                                    paragraph = new Paragraph(new Run(Convert.ToString(val)));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    trow.Cells.Add(new TableCell(paragraph)
                                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                    break;
                                                case 1://int
                                                    paragraph = new Paragraph(new Run(string.Format("{0:N0}", val).Replace(",", "")));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    trow.Cells.Add(new TableCell(paragraph)
                                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                    if (c.TotalColumn)
                                                    {
                                                        // Each value goes into three totals: the block
                                                        // footer, the current first-level subtotal and the
                                                        // current second-level subtotal.
                                                        Total[j] += (int)val;
                                                        groupTotal[j] += (int)val;
                                                        groupGF2Total[j] += (int)val;
                                                    }
                                                    break;
                                                case 2://decimal
                                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    TableCell cell = new TableCell(paragraph);
                                                    cell.TextAlignment = TextAlignment.Right;
                                                    trow.Cells.Add(cell);
                                                    if (c.TotalColumn)
                                                    {
                                                        Total[j] += (decimal)val;
                                                        groupTotal[j] += (decimal)val;
                                                        groupGF2Total[j] += (decimal)val;
                                                    }
                                                    break;
                                                case 3://date
                                                    paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy}", val)));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    trow.Cells.Add(new TableCell(paragraph)
                                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                    break;
                                                case 4://datetime
                                                    paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy HH:mm}", val)));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    trow.Cells.Add(new TableCell(paragraph)
                                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                    break;
                                                case 5://timespan
                                                    paragraph = new Paragraph(new Run(string.Format("{0:d':'hh':'mm}", val)));
                                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                                    trow.Cells.Add(new TableCell(paragraph)
                                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                    break;
                                            }
                                            j++;
                                        }
                                        //We know which group heading we are within and we are writing a new row
                                        table.RowGroups[0].Rows.Add(trow);
                                    }

                                }//End of foreach datum of the same group that we are processing

                                //if GF2 values written for the given gf1 value then print GF2 sub totals
                                if (ShowGroupTotals & WriteGF2Header)
                                {
                                    // Second-level subtotal row, written only when rows matched;
                                    // non-total columns get empty cells so later cells stay under
                                    // their own columns.
                                    TableRow trow = new TableRow();
                                    int j = 0;
                                    while (j < ColCount)
                                    {
                                        DGColumn c = Columns[j];
                                        if (c.TotalColumn)
                                        {
                                            // N2 keeps thousands separators here, e.g. 1234.5 →
                                            // "1,234.50"; only TYPE_DECIMAL cells are
                                            // right-aligned.
                                            paragraph = new Paragraph(new Run(string.Format("{0:N2}", groupGF2Total[j])));
                                            paragraph.FontSize = FontSize * c.PrintFontScale;
                                            TableCell tcell = new TableCell(paragraph);
                                            if (c.Type == DGColumn.TYPE_DECIMAL) tcell.TextAlignment = TextAlignment.Right;
                                            trow.Cells.Add(tcell);
                                        }
                                        else
                                        {
                                            TableCell tcell = new TableCell(new Paragraph(new Run("")));
                                            trow.Cells.Add(tcell);
                                        }
                                        j++;
                                    }
                                    // The wheat background always applies, whatever UseColours
                                    // says.
                                    trow.Background = Brushes.Wheat;
                                    table.RowGroups[0].Rows.Add(trow);
                                }
                            }
                        }
                        else
                        {
                            //We now have the first groupfilter group and can loop thought the fullresults and write them to the table based on this value
                            foreach (object o in groupData)
                            {
                                // Without a second level, every row in the block is scanned once
                                // per first-level value and the matching rows are written in their
                                // original order.
                                object gf1value = pinfo_gf1c.GetValue(o, null);
                                string gf1valueString = gf1value.ToString();

                                //If the value of the group filter is gf1 then write out the data to the doc
                                if (gf1valueString == gf1)
                                {
                                    int j = 0;
                                    TableRow trow = new TableRow();
                                    while (j < ColCount)
                                    {
                                        DGColumn c = Columns[j];
                                        PropertyInfo pinfo = rowType.GetProperty(c.Path);
                                        object val = pinfo.GetValue(o, null);
                                        switch (c.Type)
                                        {
                                            case 0://string
                                                paragraph = new Paragraph(new Run(Convert.ToString(val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;
                                            case 1://int
                                                paragraph = new Paragraph(new Run(string.Format("{0:N0}", val).Replace(",", "")));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (int)val;
                                                    groupTotal[j] += (int)val;
                                                }
                                                break;
                                            case 2://decimal
                                                paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                TableCell cell = new TableCell(paragraph);
                                                cell.TextAlignment = TextAlignment.Right;
                                                // Right padding of five keeps decimal values off the
                                                // cell's right border.
                                                cell.Padding = new System.Windows.Thickness(0, 0, 5, 0);
                                                trow.Cells.Add(cell);
                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                            case 3://date
                                                paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;
                                            case 4://datetime
                                                paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy HH:mm}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;
                                            case 5://timespan
                                                paragraph = new Paragraph(new Run(string.Format("{0:d':'hh':'mm}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;

                                            case 6://Nagged Check
                                                // Same Yes/No rule as the exports: only a value
                                                // converting to 1 prints "Yes", and failed
                                                // conversions leave 0.
                                                int nag = 0;
                                                try
                                                {
                                                    nag = Convert.ToInt32(val);
                                                }
                                                catch
                                                {
                                                }
                                                paragraph = new Paragraph(new Run(nag == 1 ? "Yes" : "No"));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                paragraph.TextAlignment = TextAlignment.Center;
                                                trow.Cells.Add(new TableCell(paragraph));
                                                break;
                                            case 7://Money(decimal) is displayed with two decimal places right aligned
                                                paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                // Money cells are right-aligned whatever
                                                // CentreContent says, and keep thousands separators
                                                // in this layout.
                                                trow.Cells.Add(new TableCell(paragraph) { TextAlignment = TextAlignment.Right });

                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                            case 8://Time
                                                paragraph = new Paragraph(new Run(c.ContentFormat.Length > 0 ? string.Format("{0:" + c.ContentFormat + "}", val) : string.Format("{0:HH:mm:ss}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;
                                            case 9://combo
                                                paragraph = new Paragraph(new Run(getComboValue((int)val, c.ComboSource)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                break;
                                            case 10://status
                                                // Status cells carry no text; the background brush
                                                // comes from StatusDefinition.GetBrush for the row's
                                                // integer, which must be a boxed int.
                                                trow.Cells.Add(new TableCell() { Background = StatusDefinition.GetBrush((int)val) });
                                                break;
                                            case 11://Nullable int
                                                // A null value formats to an empty string, leaving
                                                // the cell blank.
                                                paragraph = new Paragraph(new Run(string.Format("{0:N0}", val).Replace(",", "")));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                // Nullable totals skip null rows; present values are
                                                // unboxed as int.
                                                if (c.TotalColumn && val != null)
                                                {
                                                    Total[j] += (int)val;
                                                    groupTotal[j] += (int)val;
                                                }
                                                break;
                                            case 12://Nullable Double
                                                paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph)
                                                { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                                if (c.TotalColumn && val != null)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                            case 13://Money(NaN doubles) is displayed with two decimal places right aligned
                                                paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                trow.Cells.Add(new TableCell(paragraph) { TextAlignment = TextAlignment.Right });

                                                if (c.TotalColumn && val != null)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                            case 14://decimal 3dp
                                                paragraph = new Paragraph(new Run(string.Format("{0:N3}", val)));
                                                paragraph.FontSize = FontSize * c.PrintFontScale;
                                                TableCell cell3dp = new TableCell(paragraph);
                                                cell3dp.TextAlignment = TextAlignment.Right;
                                                cell3dp.Padding = new System.Windows.Thickness(0, 0, 5, 0);
                                                trow.Cells.Add(cell3dp);
                                                // Three-decimal cells are right-aligned with
                                                // padding, whatever CentreContent says.
                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                        }
                                        j++;
                                    }
                                    //We know which group heading we are within and we are writing a new row
                                    table.RowGroups[0].Rows.Add(trow);
                                }
                            }///end of for each loop adding the FullResult Data to the IF in relation with the Group Value 
                        }

                        if (ShowGroupTotals)
                        {
                            // First-level subtotal row after the group's rows or second-level
                            // blocks; only total columns get values.
                            TableRow trow = new TableRow();
                            int j = 0;
                            while (j < ColCount)
                            {
                                DGColumn c = Columns[j];
                                if (c.TotalColumn)
                                {
                                    // Totals here drop thousands separators: 1234.5 prints
                                    // "1234.50".
                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", groupTotal[j]).Replace(",", "")));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    TableCell tcell = new TableCell(paragraph)
                                    { Padding = new Thickness(2) };
                                    // Decimal and money subtotals are right-aligned; other total
                                    // cells keep the default alignment.
                                    if (c.Type == DGColumn.TYPE_DECIMAL || c.Type == DGColumn.TYPE_MONEY) tcell.TextAlignment = TextAlignment.Right;

                                    trow.Cells.Add(tcell);
                                }
                                else
                                {
                                    TableCell tcell = new TableCell(new Paragraph(new Run("")));
                                    trow.Cells.Add(tcell);
                                }
                                j++;
                            }
                            // Coloured output uses white on grey; plain output forces black text.
                            if (UseColours)
                            {
                                trow.Background = Brushes.Gray;
                                trow.Foreground = Brushes.White;
                            }
                            else
                            {
                                trow.Foreground = Brushes.Black;
                            }

                            table.RowGroups[0].Rows.Add(trow);
                        }
                    }
                }
                else
                {
                    //we have no filter groups so just plot all the results
                    IList<object> groupData = grp.Data;

                    // Flat layout, used when GroupResults is false or the group is empty; rows are
                    // written in list order.
                    foreach (object o in groupData)
                    {
                        // Each row's own type is used, so mixed row types in one block are allowed
                        // here.
                        Type rowType = o.GetType();
                        int j = 0;
                        TableRow trow = new TableRow();
                        while (j < ColCount)
                        {
                            DGColumn c = Columns[j];
                            // Computed before the branch; it is only read when the path is plain
                            // and the row is not an ExpandoObject.
                            PropertyInfo pinfo = rowType.GetProperty(c.Path);
                            //if path contains a point then it is pathing is SomeClass.ChildClass.PropertyName
                            object val;
                            Paragraph paragraph;
                            if (c.Path.Contains("."))
                            {
                                // getValue walks a dotted path; a null link part-way yields the
                                // text "Null".
                                val = getValue(o, c.Path.Split('.'), 0);
                            }
                            //if an expando object then use its dictionary
                            else if (rowType == typeof(ExpandoObject))
                            {
                                //ExpandoObject implements an IDictionary of its key/value pairs
                                //so lets use that to access the value we need based on path
                                IDictionary<string, object> expandoValues = (ExpandoObject)o;
                                // A missing key leaves val null, which the line below turns into
                                // an empty string.
                                expandoValues.TryGetValue(c.Path, out val);
                            }
                            else
                            {
                                val = pinfo.GetValue(o, null);
                            }
                            //in case the value is returned null.  At present I dont want to write any null to the report.  
                            //this is left to the column style overrides.
                            if (val == null) val = "";

                            // After null becomes "", formatting gives blank text, and the nullable
                            // branches test for "" instead of null before adding to totals.
                            switch (c.Type)
                            {
                                case 0://string
                                    paragraph = new Paragraph(new Run(val.ToString()));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 1://int
                                    paragraph = new Paragraph(new Run(string.Format("{0:N0}", val).Replace(",", "")));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    if (c.TotalColumn)
                                    {
                                        // A non-nullable int column needs a boxed int here; the
                                        // empty string left by a null would fail this cast.
                                        Total[j] += (int)val;
                                    }
                                    break;
                                case 2://decimal
                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    TableCell cell = new TableCell(paragraph);
                                    cell.TextAlignment = TextAlignment.Right;
                                    trow.Cells.Add(cell);
                                    if (c.TotalColumn)
                                    {
                                        Total[j] += (decimal)val;
                                    }
                                    break;
                                case 3://date
                                    paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 4://datetime
                                    paragraph = new Paragraph(new Run(string.Format("{0:dd/MM/yyyy HH:mm}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 5://timespan
                                    paragraph = new Paragraph(new Run(string.Format("{0:d':'hh':'mm}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 6://Nagged Check
                                    int nag = 0;
                                    try
                                    {
                                        nag = Convert.ToInt32(val);
                                    }
                                    catch
                                    {
                                    }
                                    // An empty string from a null fails conversion, the exception
                                    // is swallowed and "No" is printed.
                                    paragraph = new Paragraph(new Run(nag == 1 ? "Yes" : "No"));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    paragraph.TextAlignment = TextAlignment.Center;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 7://Money(decimal) is displayed with two decimal places right aligned
                                    // In this layout money drops thousands separators: 1234.5
                                    // prints "1234.50", with five units of right padding.
                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", val).Replace(",", "")));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = TextAlignment.Right, Padding = new Thickness(0, 0, 5, 0) });

                                    if (c.TotalColumn)
                                    {
                                        // Convert.ToDecimal accepts any numeric boxed type for
                                        // money totals.
                                        Total[j] += Convert.ToDecimal(val);
                                    }
                                    break;
                                case 8://Time
                                    paragraph = new Paragraph(new Run(c.ContentFormat.Length > 0 ? string.Format("{0:" + c.ContentFormat + "}", val) : string.Format("{0:HH:mm:ss}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;

                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 9://combo
                                    paragraph = new Paragraph(new Run(getComboValue((int)val, c.ComboSource)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    break;
                                case 10://status
                                    // Status cells take their background from
                                    // StatusDefinition.GetBrush, with no text.
                                    trow.Cells.Add(new TableCell() { Background = StatusDefinition.GetBrush((int)val) });
                                    break;
                                case 11://Nullable int
                                    paragraph = new Paragraph(new Run(string.Format("{0:N0}", val).Replace(",", "")));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    // Equals(val, "") spots nulls replaced above, so blank rows
                                    // add nothing to the total.
                                    if (c.TotalColumn && !Equals(val, ""))
                                    {
                                        Total[j] += (int)val;
                                    }
                                    break;
                                case 12://Nullable decimal
                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left });
                                    if (c.TotalColumn && !Equals(val, ""))
                                    {
                                        Total[j] += (decimal)val;
                                    }
                                    break;
                                case 13://Money(NaN doubles) is displayed with two decimal places right aligned
                                    paragraph = new Paragraph(new Run(string.Format("{0:N2}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    trow.Cells.Add(new TableCell(paragraph)
                                    { TextAlignment = TextAlignment.Right });

                                    if (c.TotalColumn && !Equals(val, ""))
                                    {
                                        Total[j] += (decimal)val;
                                    }
                                    break;
                                case 14://decimal 3dp
                                    paragraph = new Paragraph(new Run(string.Format("{0:N3}", val)));
                                    paragraph.FontSize = FontSize * c.PrintFontScale;
                                    TableCell cell3dp = new TableCell(paragraph);
                                    cell3dp.TextAlignment = TextAlignment.Right;
                                    trow.Cells.Add(cell3dp);
                                    if (c.TotalColumn)
                                    {
                                        // Three-decimal totals need a boxed decimal value.
                                        Total[j] += (decimal)val;
                                    }
                                    break;
                            }
                            j++;
                        }
                        //We know which group heading we are within and we are writing a new row
                        table.RowGroups[0].Rows.Add(trow);

                    }
                    groupData = null;
                }
                //Footer Row
                if (ShowGroupTotals)
                {
                    // Footer row for the whole block, using Total, which every layout above adds
                    // to.
                    TableRow trow = new TableRow();
                    int j = 0;
                    while (j < ColCount)
                    {
                        DGColumn c = Columns[j];
                        if (c.TotalColumn)
                        {
                            // Footer totals keep thousands separators: 1234.5 prints "1,234.50".
                            Paragraph grpTotalParagraph = new Paragraph(new Run(string.Format("{0:N2}", Total[j])));
                            grpTotalParagraph.FontSize = FontSize * c.PrintFontScale;
                            TableCell tcell = new TableCell(grpTotalParagraph)
                            { Padding = new Thickness(2, 2, 5, 2) };
                            // Decimal and money footers are right-aligned; other totals follow
                            // CentreContent.
                            if (c.Type == DGColumn.TYPE_DECIMAL || c.Type == DGColumn.TYPE_MONEY) tcell.TextAlignment = TextAlignment.Right;
                            else tcell.TextAlignment = c.CentreContent ? TextAlignment.Center : TextAlignment.Left;
                            // Without colours each footer cell gets a thin black top border to
                            // separate totals from the data.
                            if (!UseColours)
                            {
                                tcell.BorderBrush = Brushes.Black;
                                tcell.BorderThickness = new Thickness(0, 1, 0, 0);
                            }
                            trow.Cells.Add(tcell);
                        }
                        else
                        {
                            TableCell tcell = new TableCell(new Paragraph(new Run("")));
                            if (!UseColours)
                            {
                                tcell.BorderBrush = Brushes.Black;
                                tcell.BorderThickness = new Thickness(0, 1, 0, 0);
                            }
                            trow.Cells.Add(tcell);
                        }
                        j++;

                    }
                    if (UseColours)
                    {
                        // Coloured footers are white on grey, matching the group subtotal rows.
                        trow.Background = Brushes.Gray;
                        trow.Foreground = Brushes.White;
                    }
                    else
                    {
                        trow.Foreground = Brushes.Black;
                    }
                    table.RowGroups[0].Rows.Add(trow);
                }
            } //End of Data group loop

            // The table goes in after the title blocks, so it prints below them.
            pageDocument.Blocks.Add(table);
            return pageDocument;
        }

        /// <summary>
        /// Builds an HTML page with a title, optional paragraph and one table, mirroring the
        /// FlowDocument layout: header row, grouped or flat rows, subtotal rows and a footer per
        /// block. Text values and headings are HTML-encoded; numbers and dates are inserted as
        /// formatted text. Only types 0 to 5 produce data cells; other types are skipped.
        /// </summary>
        public string WriteToHTML(string Title, bool IsLandscape, string ExtraInformation)
        {

            // The title is encoded before insertion, so characters such as < and & show as text.
            string report = "<!DOCTYPE html><html>\r\n<head>\r\n<title>" + System.Net.WebUtility.HtmlEncode(Title) + "</title>\r\n</head>\r\n"
                + "<style>\r\n"
                + "table, th, td { border: 1px solid #333333; border-spacing: 0px;} "
                + "body{font-family:calibri;}"
                + "</style>";

            // FindResource throws when "ControlBackBrush" is not in the application's resources,
            // so this writer also needs the running WPF application.
            SolidColorBrush BackBrush = (SolidColorBrush)Application.Current.FindResource("ControlBackBrush");

            // Sets PrintScale and PrintFontScale, which the widths and font sizes below use.
            CalculatePageColumnSizes(IsLandscape);
            report += "<H2>" + System.Net.WebUtility.HtmlEncode(Title) + "</H2>\r\n";

            // A null ExtraInformation throws here; an empty one adds no paragraph.
            if (ExtraInformation.Length > 0)
            {
                report += "<p>" + System.Net.WebUtility.HtmlEncode(ExtraInformation) + "</p>\r\n";
            }


            // Table width in whole units without separators: portrait 793.7 becomes "794",
            // landscape 1122.5 becomes "1123".
            report += (IsLandscape) ? "<table style=\"width: " + string.Format("{0:N0}", A4_height).Replace(",", "")
                + "px \">\r\n" : "<table style=\"width: " + string.Format("{0:N0}", A4_width).Replace(",", "") + "px \">\r\n";

            if (ShowHeaders)
            {
                // Header row is white text on a fixed dark blue-grey fill.
                report += "<tr style=\"background-color:#455a64" + ";color:#ffffff;\">\r\n";
                foreach (DGColumn d in Columns)
                {
                    // Header width is Width × PrintScale rounded: Width 120 with scale 0.75 gives
                    // "90px".
                    report += "<th style=\"width: " + string.Format("{0:N0}", d.Width * d.PrintScale).Replace(",", "") + "px;text-align:left\">\r\n";
                    // Font size is 12 × PrintFontScale rounded: a scale of 0.7437 gives 8.92,
                    // written "9px".
                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * d.PrintFontScale)).Replace(",", "") + "px;text-align:left;\"><b>"
                        + System.Net.WebUtility.HtmlEncode(d.Header) + "</b></span></th>\r\n";
                }
                report += "</tr>\r\n";
            }

            //Write the data to the table
            foreach (DGDataGroup grp in DataGroups)
            {
                int ColCount = Columns.Count;
                // Block footer totals, indexed by column position.
                decimal[] Total = new decimal[Columns.Count];

                // Same split rule as the FlowDocument: only non-empty blocks with GroupResults are
                // grouped.
                if (grp.GroupResults == true && grp.Data.Count > 0)
                {
                    object[] groupData = grp.Data.ToArray();
                    // Properties come from the first row's type and are reused for every row in
                    // the block.
                    Type rowType = groupData[0].GetType();
                    //Look up the property of the first group filter column
                    PropertyInfo pinfo_gf1c = rowType.GetProperty(Columns[grp.GroupFilter1Column].Path);
                    //Get distinct group filter1 values. We can then divide up the values base on the filter Columns
                    List<string> gf1values = new List<string>();

                    // Distinct first-level texts in first-appearance order; a null value throws at
                    // ToString.
                    foreach (object o in groupData)
                    {
                        object gf1value = pinfo_gf1c.GetValue(o, null);
                        string gf1valueString = gf1value.ToString();
                        if (!gf1values.Contains(gf1valueString)) gf1values.Add(gf1valueString);
                    }

                    foreach (string gf1 in gf1values)
                    {
                        decimal[] groupTotal = new decimal[Columns.Count];

                        // Writes a row with the first-level text in bold, sized from the first
                        // column's font scale.
                        report += "<tr style =\"text-align:left;\">\r\n";
                        report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * Columns[0].PrintFontScale)).Replace(",", "") + "px;text-align:left;\"><b>"
                            + System.Net.WebUtility.HtmlEncode(gf1) + "</b></span></th>\r\n";
                        report += "</tr>\r\n";

                        //Now we need to group by filter2 and write them with their following filter1 column value = g1 loop variable
                        if (grp.GroupFilter2Column > 0)
                        {
                            // Rows belonging to the current first-level value, in original order.
                            List<object> grpDataGF1 = new List<object>();
                            foreach (object o in groupData)
                            {
                                object gf1value = pinfo_gf1c.GetValue(o, null);
                                string gf1valueString = gf1value.ToString();
                                if (gf1valueString == gf1)
                                {
                                    grpDataGF1.Add(o);
                                }
                            }
                            PropertyInfo pinfo_gf2c = rowType.GetProperty(Columns[grp.GroupFilter2Column].Path);
                            List<string> gf2values = new List<string>();
                            // Second-level values are gathered from the whole block, so some may
                            // have no rows under the current first-level value.
                            foreach (object o in groupData)
                            {
                                object gf2value = pinfo_gf2c.GetValue(o, null);
                                string gf2valueString = gf2value.ToString();
                                if (!gf2values.Contains(gf2valueString)) gf2values.Add(gf2valueString);
                            }

                            foreach (string gf2 in gf2values)
                            {
                                // The second-level heading is written once, just before its first
                                // matching row, and the subtotal only when rows matched.
                                bool WriteGF2Header = false;
                                bool HeaderStoredForWriting = false;
                                decimal[] groupGF2Total = new decimal[Columns.Count];


                                foreach (object o in grpDataGF1)
                                {
                                    object gf2value = pinfo_gf2c.GetValue(o, null);
                                    string gf2valueString = gf2value.ToString();
                                    if (gf2valueString == gf2)
                                    {
                                        WriteGF2Header = true;

                                        if (HeaderStoredForWriting == false)
                                        {
                                            //HTM Header Row Store
                                            report += "<tr>\r\n";
                                            report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * Columns[0].PrintFontScale)).Replace(",", "") + "px;text-align:left;\">" + System.Net.WebUtility.HtmlEncode(gf2) + "</span></th>\r\n";
                                            report += "</tr>\r\n";
                                            HeaderStoredForWriting = true;
                                        }

                                        int j = 0;
                                        report += "<tr>\r\n";
                                        // Only types 0 to 5 write cells; others add nothing to the
                                        // row.
                                        while (j < ColCount)
                                        {
                                            DGColumn c = Columns[j];
                                            PropertyInfo pinfo = rowType.GetProperty(c.Path);
                                            object val = pinfo.GetValue(o, null);
                                            switch (c.Type)
                                            {
                                                case 0://string
                                                    report += "<th style=\"text-align:left;\">\r\n";
                                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                        + "px;text-align:left;\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(val)) + "</span></th>\r\n";
                                                    break;
                                                case 1://int
                                                    report += "<th style=\"text-align:left;\">\r\n";
                                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "") + "px;text-align:left;\">"
                                                        + string.Format("{0:N0}", val).Replace(",", "") + "</span></th>\r\n";

                                                    if (c.TotalColumn)
                                                    {
                                                        // Adds to the block footer, the first-level subtotal
                                                        // and the second-level subtotal.
                                                        Total[j] += (int)val;
                                                        groupTotal[j] += (int)val;
                                                        groupGF2Total[j] += (int)val;
                                                    }

                                                    break;
                                                case 2://decimal
                                                    report += "<th style=\"text-align:right;\">\r\n";
                                                    // Decimal cells format the font size with N2, e.g.
                                                    // 12 × 1 gives "12.00px", and the value with
                                                    // thousands separators.
                                                    report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                                        + string.Format("{0:N2}", val) + "</span></th>\r\n";

                                                    if (c.TotalColumn)
                                                    {
                                                        Total[j] += (decimal)val;
                                                        groupTotal[j] += (decimal)val;
                                                        groupGF2Total[j] += (decimal)val;
                                                    }
                                                    break;
                                                case 3://date
                                                    report += "<th style=\"text-align:left;\">\r\n";
                                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                        + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy}", val) + "</span></th>\r\n";
                                                    break;
                                                case 4://datetime
                                                    report += "<th style=\"text-align:left;\">\r\n";
                                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                        + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy HH:mm}", val) + "</span></th>\r\n";
                                                    break;
                                                case 5://timespan
                                                    report += "<th style=\"text-align:left;\">\r\n";
                                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                        + "px;text-align:left;\">" + string.Format("{0:d':'hh':'mm}", val) + "</span></th>\r\n";
                                                    break;
                                            }
                                            j++;
                                        }
                                        report += "</tr>\r\n";
                                    }

                                }//End of foreach datum of the same group that we are processing

                                //if GF2 values written for the given gf1 value then print GF2 sub totals
                                if (ShowGroupTotals & WriteGF2Header)
                                {
                                    // Second-level subtotals use a wheat background; decimals
                                    // print N2, other totals N0 without separators.
                                    report += "<tr  style=\"background-color:#F5DEB3;\">\r\n";
                                    int j = 0;
                                    while (j < ColCount)
                                    {
                                        DGColumn c = Columns[j];
                                        if (c.TotalColumn)
                                        {
                                            if (c.Type == DGColumn.TYPE_DECIMAL)
                                            {
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                                    + string.Format("{0:N2}", groupGF2Total[j]) + "</span></th>\r\n";
                                            }
                                            else
                                            {
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "") + "px;text-align:left;\">"
                                                    + string.Format("{0:N0}", groupGF2Total[j]).Replace(",", "") + "</span></th>\r\n";
                                            }
                                        }
                                        else
                                        {
                                            report += "<th></th>\r\n";
                                        }
                                        j++;
                                    }
                                    report += "</tr>\r\n";
                                }
                            }
                        }
                        else
                        {
                            //We now have the first groupfilter group and can loop thought the fullresults and write them to the table based on this value
                            foreach (object o in groupData)
                            {
                                // Without a second level the block is scanned once per first-level
                                // value and matching rows are written in order.
                                object gf1value = pinfo_gf1c.GetValue(o, null);
                                string gf1valueString = gf1value.ToString();

                                //If the value of the group filter is gf1 then write out the data
                                if (gf1valueString == gf1)
                                {
                                    report += "<tr>\r\n";
                                    int j = 0;
                                    while (j < ColCount)
                                    {
                                        DGColumn c = Columns[j];
                                        PropertyInfo pinfo = rowType.GetProperty(c.Path);
                                        object val = pinfo.GetValue(o, null);
                                        switch (c.Type)
                                        {
                                            case 0://string
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                    + "px;text-align:left;\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(val)) + "</span></th>\r\n";
                                                break;
                                            case 1://int
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                    + "px;text-align:left;\">" + string.Format("{0:N0}", val).Replace(",", "") + "</span></th>\r\n";

                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (int)val;
                                                    groupTotal[j] += (int)val;
                                                }

                                                break;
                                            case 2://decimal
                                                report += "<th style=\"text-align:right;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                                    + string.Format("{0:N2}", val) + "</span></th>\r\n";

                                                if (c.TotalColumn)
                                                {
                                                    Total[j] += (decimal)val;
                                                    groupTotal[j] += (decimal)val;
                                                }
                                                break;
                                            case 3://date
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                    + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy}", val) + "</span></th>\r\n";
                                                break;
                                            case 4://datetime
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                    + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy HH:mm}", val) + "</span></th>\r\n";
                                                break;
                                            case 5://timespan
                                                report += "<th style=\"text-align:left;\">\r\n";
                                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                                    + "px;text-align:left;\">" + string.Format("{0:d':'hh':'mm}", val) + "</span></th>\r\n";
                                                break;
                                        }
                                        j++;
                                    }
                                    //We know which group heading we are within and we are writing a new row
                                    report += "</tr>\r\n";
                                }
                            }///end of for each loop adding the FullResult Data to the IF in relation with the Group Value 
                        }

                        if (ShowGroupTotals)
                        {
                            // First-level subtotal row on a light grey background after its rows.
                            report += "<tr  style=\"background-color:#E3E3E3;\">\r\n";
                            int j = 0;
                            while (j < ColCount)
                            {
                                DGColumn c = Columns[j];
                                if (c.TotalColumn)
                                {
                                    if (c.Type == DGColumn.TYPE_DECIMAL)
                                    {
                                        report += "<th style=\"text-align:left;\">\r\n";
                                        report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                            + string.Format("{0:N2}", groupTotal[j]) + "</span></th>\r\n";
                                    }
                                    else
                                    {
                                        report += "<th style=\"text-align:left;\">\r\n";
                                        report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "") + "px;text-align:left;\">"
                                            + string.Format("{0:N0}", groupTotal[j]).Replace(",", "") + "</span></th>\r\n";
                                    }
                                }
                                else
                                {
                                    report += "<th></th>\r\n";
                                }
                                j++;
                            }
                            report += "</tr>\r\n";
                        }
                    }
                }
                else
                {
                    //we have no filter groups so just plot all the results
                    IList<object> groupData = grp.Data;

                    // Flat layout for ungrouped or empty blocks; each row's own type is used.
                    foreach (object o in groupData)
                    {
                        Type rowType = o.GetType();
                        int j = 0;
                        report += "<tr>\r\n";
                        while (j < ColCount)
                        {
                            DGColumn c = Columns[j];
                            PropertyInfo pinfo = rowType.GetProperty(c.Path);
                            object val = null;
                            // Dotted paths go through getValue, ExpandoObject rows through their
                            // dictionary, and other rows through reflection.
                            if (c.Path.Contains('.')) val = getValue(o, c.Path.Split('.'), 0);
                            else if (rowType == typeof(ExpandoObject)) ((IDictionary<string, object>)o).TryGetValue(c.Path, out val);
                            else val = pinfo.GetValue(o, null);
                            switch (c.Type)
                            {
                                case 0://string
                                    report += "<th style=\"text-align:left;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                        + "px;text-align:left;\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(val)) + "</span></th>\r\n";
                                    break;
                                case 1://int
                                    report += "<th style=\"text-align:left;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                        + "px;text-align:left;\">" + string.Format("{0:N0}", val).Replace(",", "") + "</span></th>\r\n";

                                    if (c.TotalColumn)
                                    {
                                        Total[j] += (int)val;
                                    }

                                    break;
                                case 2://decimal
                                    report += "<th style=\"text-align:right;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                        + string.Format("{0:N2}", val) + "</span></th>\r\n";

                                    if (c.TotalColumn)
                                    {
                                        Total[j] += (decimal)val;
                                    }

                                    break;
                                case 3://date
                                    report += "<th style=\"text-align:left;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                        + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy}", val) + "</span></th>\r\n";
                                    break;
                                case 4://datetime
                                    report += "<th style=\"text-align:left;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                        + "px;text-align:left;\">" + string.Format("{0:dd/MM/yyyy HH:mm}", val) + "</span></th>\r\n";
                                    break;
                                case 5://timespan
                                    report += "<th style=\"text-align:left;\">\r\n";
                                    report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "")
                                        + "px;text-align:left;\">" + string.Format("{0:d':'hh':'mm}", val) + "</span></th>\r\n";
                                    break;
                            }
                            j++;
                        }
                        //We know which group heading we are within and we are writing a new row
                        report += "</tr>\r\n";

                    }
                    groupData = null;
                }
                //Footer Row
                if (ShowGroupTotals)
                {
                    // Block footer on a darker grey background, with decimals in N2 and other
                    // totals N0 without separators.
                    report += "<tr  style=\"background-color:#C2C2C2;\">\r\n";
                    int j = 0;
                    while (j < ColCount)
                    {
                        DGColumn c = Columns[j];
                        if (c.TotalColumn)
                        {
                            if (c.Type == DGColumn.TYPE_DECIMAL)
                            {
                                report += "<th style=\"text-align:left;\">\r\n";
                                report += "<span style=\"font-size:" + string.Format("{0:N2}", (12 * c.PrintFontScale)) + "px;text-align:right;\">"
                                    + string.Format("{0:N2}", (Total[j])) + "</span></th>\r\n";
                            }
                            else
                            {
                                report += "<th style=\"text-align:left;\">\r\n";
                                report += "<span style=\"font-size:" + string.Format("{0:N0}", (12 * c.PrintFontScale)).Replace(",", "") + "px;\">"
                                    + string.Format("{0:N0}", (Total[j])).Replace(",", "") + "</span></th>\r\n";
                            }

                        }
                        else
                        {
                            report += "<th></th>\r\n";
                        }
                        j++;

                    }
                    report += "</tr>\r\n";
                }
            } //End of Data group loop
            // Closes the table and the page; the result is returned as a string, and nothing is
            // written to disk.
            report += "</table>\r\n";
            report += "</html>";
            return report;
        }

        public void CreateTable()
        {
        }

        /// <summary>
        /// Follows a split property path from obj one name per call: for "Order.Customer.Name",
        /// index 0 reads Order, index 1 reads Customer from it, and the last index returns Name's
        /// value.
        /// </summary>
        private object getValue(object obj, string[] hierachy, int index)
        {
            // A null object at any level returns the text "Null" instead of throwing, so a broken
            // chain still fills the cell.
            if (obj == null)
            {
                return "Null";
            }

            // Every segment but the last is read and passed down with index + 1; a name missing on
            // the current type makes GetProperty return null and throws.
            if (index < hierachy.Length - 1)
            {
                return getValue(obj.GetType().GetProperty(hierachy[index])
                    .GetValue(obj, null), hierachy, index + 1);
            }
            else
            {
                // The last segment's value is returned as-is, including null.
                return obj.GetType().GetProperty(hierachy[index]).GetValue(obj, null);
            }
        }

        /// <summary>
        /// Linear search of the combo items: the first entry whose value equals value supplies its
        /// display text, and no match returns an empty string. A null source throws when
        /// enumerated.
        /// </summary>
        private string getComboValue(int value, StatusCodes[] source)
        {
            foreach (var i in source)
            {
                if (i.value == value) return i.display;
            }
            return "";
        }

        /// <summary>
        /// Fits the table to the page by giving every column one shared scale. The widths are
        /// summed and compared with the page width less 50. If they fit, scales stay at 1;
        /// otherwise both scales become MaxWidth / RequiredWidth. For example, portrait widths
        /// summing 1000 against 793.7 − 50 = 743.7 give 0.7437 for every column.
        /// </summary>
        private void CalculatePageColumnSizes(bool IsLandscape)
        {
            int RequiredWidth = 0;
            //Checks the fit of the columns or isn't in the print area
            foreach (DGColumn d in Columns)
            {
                // The raw Width values are summed, without the two units the FlowDocument later
                // takes off each column.
                RequiredWidth += d.Width;
            }
            double MaxWidth = 0;
            // Landscape allows 1122.5 − 50 = 1072.5; portrait allows 743.7.
            if (IsLandscape)
                MaxWidth = A4_height - 50;
            else
                MaxWidth = A4_width - 50;

            double PageScale = 1;//This is number to scale the columns by so they fit on the page 0.5 = half, 1.1 = 10% larger.
            //Start by Scaling the Font SIze
            foreach (DGColumn d in Columns)
            {
                // The test does not change inside the loop, so all columns get the same result:
                // scaled together, or all left at 1.
                if (RequiredWidth > MaxWidth)
                {
                    PageScale = MaxWidth / RequiredWidth;
                    d.PrintFontScale = PageScale;
                    d.PrintScale = PageScale;
                }
                else
                {
                    // Columns that fit keep full-size fonts; PageScale is still 1 here, so widths
                    // stay unscaled too.
                    d.PrintFontScale = 1;
                    d.PrintScale = PageScale;
                }
            }
        }
    }
}
