/*
 * Turns a list of PrintBlock descriptions into a WPF FlowDocument and opens it in a print preview.
 * Each block becomes its own Section, built by a switch on the block's type, with table column
 * widths converted from percentages to pixels by CalculatePageColumnSizes. The preview opens in
 * its own OWindow, as a dialog on the given page, or through AppController when there is no page.
 * getValue and getComboValue are helpers that resolve property paths and status codes to printable
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using LorveTix.Components;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Xps;

namespace LorveTix.AppClasses
{
    public class PrintFactory
    {
        /// <summary>
        /// Millimetres converted to device-independent pixels: 96 per inch divided by 25.4 mm per
        /// inch is about 3.7795, so 210 mm is about 793.7. The static resolution field is
        /// initialised before any instance exists, so these initialisers see its value.
        /// </summary>
        private double A4_width = 210 * resolution;
        private double A4_height = 297 * resolution;
        private static double resolution = 3.77952756;

        public void CreateDocument(List<PrintBlock> DocumentBlocks, String Title, bool IsLandscape, OPage Page)
        {
            CreateDocument(DocumentBlocks, Title, IsLandscape, Page, false);
        }

        public void CreateDocument(List<PrintBlock> DocumentBlocks, String Title, Boolean IsLandscape, OPage Page, Boolean master)
        {
            FlowDocument document = new FlowDocument();

            document.Background = Brushes.White;

            document.IsColumnWidthFlexible = false;
            // A huge fixed column width stops the FlowDocument from splitting pages into several
            // columns, giving one column per page.
            document.ColumnWidth = 999999;
            document.FontFamily = new FontFamily("Sans Serif");
            document.PagePadding = new Thickness(50);
            document.Tag = "Document";
            foreach (PrintBlock p in DocumentBlocks)
            {
                
                // Each block gets its own Section so NewPage can start that block on a new page
                // with BreakPageBefore.
                Section v_section = new Section();
                if (p.NewPage)
                {
                    v_section.BreakPageBefore = true;
                }
                switch (p.Type)
                {
                    case PrintBlock.TYPE_TEXT:
                        Paragraph paragraph = new Paragraph(new Run(p.Text) { FontWeight = p.IsBold ? FontWeights.Bold : FontWeights.Normal });
                        paragraph.Margin = new Thickness(0,0,0,10);
                        // A positive FontSize overrides the default size; zero keeps it.
                        if (p.FontSize > 0)
                            paragraph.FontSize = p.FontSize;
                        v_section.Blocks.Add(paragraph);
                        break;
                    case PrintBlock.TYPE_HEADER:
                        paragraph = new Paragraph(new Run(p.Text) { FontWeight = p.IsBold ? FontWeights.Bold : FontWeights.Normal }) { FontSize = 18 };
                        paragraph.Margin = new Thickness(0, 0, 0, 15);
                        if (p.FontSize > 0)
                            paragraph.FontSize = p.FontSize;
                        v_section.Blocks.Add(paragraph);
                        break;
                    case PrintBlock.TYPE_SUBHEADER:
                        // Subheaders are always bold, whatever IsBold holds.
                        paragraph = new Paragraph(new Run(p.Text) { FontWeight = FontWeights.Bold }) { FontSize = 14 };
                        paragraph.Margin = new Thickness(0, 0, 0, 12);
                        if (p.FontSize > 0)
                            paragraph.FontSize = p.FontSize;
                        v_section.Blocks.Add(paragraph);
                        break;
                    case PrintBlock.TYPE_DIVIDER:
                        Rectangle rect = new Rectangle();
                        rect.Stroke = new SolidColorBrush(Colors.LightGray);
                        rect.StrokeThickness = 1;
                        rect.Height = 1;
                        rect.Margin = new Thickness(0, 5, 0, 5);
                        // NaN width lets the one-pixel rectangle stretch across the available
                        // width, drawing a horizontal rule.
                        rect.Width = double.NaN;

                        BlockUIContainer v_line = new BlockUIContainer(rect);

                        v_section.Blocks.Add(v_line);
                        break;
                    case PrintBlock.TYPE_TABLE:
                        // The block's percentages are overwritten with pixel widths, so rendering
                        // the same block again would scale the already converted values.
                        p.CellSizes = CalculatePageColumnSizes(IsLandscape, p.CellSizes);

                        Table table = new Table();
                        table.RowGroups.Add(new TableRowGroup());
                        // ColumnCount must not exceed the length of CellSizes or of any row, or
                        // the indexing below throws.
                        for (int ic = 0; ic < p.ColumnCount; ic++)
                        {
                            TableColumn column = new TableColumn();
                            column.Width = new GridLength(p.CellSizes[ic]);
                            table.Columns.Add(column);
                        }

                        foreach (String[] s in p.Cells)
                        {
                            TableRow tableRow = new TableRow();
                            for (int i = 0; i < p.ColumnCount; i++)
                            {
                                Paragraph v_paragraph = new Paragraph(new Run(s[i]));
                                TableCell v_cell = new TableCell(v_paragraph);
                                // A styling array whose length equals ColumnCount is applied per
                                // column; any other length applies its first element to every
                                // cell. For example, with three columns, one border thickness
                                // gives every cell the same border.
                                if (p.CellBorders != null)
                                {
                                    if (p.CellBorders.Count() == p.ColumnCount)
                                    {
                                        v_cell.BorderThickness = p.CellBorders[i];
                                    }
                                    else
                                        v_cell.BorderThickness = p.CellBorders[0];
                                }else
                                {
                                    v_cell.BorderThickness = new Thickness(0,0,0,0);
                                }

                                if (p.CellWeights != null)
                                {
                                    if (p.CellWeights.Count() == p.ColumnCount)
                                    {
                                        v_paragraph.FontWeight = p.CellWeights[i];
                                    }
                                    else
                                        v_paragraph.FontWeight = p.CellWeights[0];
                                }

                                if (p.CellAlignment != null)
                                {
                                    if (p.CellAlignment.Count() == p.ColumnCount)
                                    {
                                        v_paragraph.TextAlignment = p.CellAlignment[i];
                                    }
                                    else
                                        v_paragraph.TextAlignment = p.CellAlignment[0];
                                }

                                if (p.CellBrush != null)
                                {
                                    if (p.CellBrush.Count() == p.ColumnCount)
                                    {
                                        v_cell.Background = p.CellBrush[i];
                                    }
                                    else
                                        v_cell.Background = p.CellBrush[0];
                                }

                                if (p.CellBorderBrush != null)
                                    v_cell.BorderBrush = p.CellBorderBrush;
                                else
                                    v_cell.BorderBrush = Brushes.LightGray;

                                if (p.FontSize > 0)
                                    v_paragraph.FontSize = p.FontSize;
                                tableRow.Cells.Add(v_cell);
                            }
                            // The first row is printed bold as a header; IndexOf compares array
                            // references, so a row array added twice is treated as being at its
                            // first position.
                            if (p.Cells.IndexOf(s) == 0)
                                tableRow.FontWeight = FontWeights.Bold;

                            // With LastRowTotals set, the final row is also bold.
                            if((p.Cells.IndexOf(s) == p.Cells.Count - 1) && p.LastRowTotals)
                                tableRow.FontWeight = FontWeights.Bold;

                            table.RowGroups[0].Rows.Add(tableRow);
                        }

                        v_section.Blocks.Add(table);

                        break;
                    case PrintBlock.TYPE_SCREEN:
                        Paragraph v_p = new Paragraph();
                        // The control must be a Grid; adding a UIElement to Inlines wraps it in an
                        // InlineUIContainer so the live control is rendered in the document.
                        v_p.Inlines.Add((Grid)p.Control);
                        v_section.Blocks.Add(v_p);
                        break;
                        
                
                }
                document.Blocks.Add(v_section);
            }
            VPrintPreview preview = new VPrintPreview(document, IsLandscape, Title);

            // master opens the preview in a separate window; otherwise it is shown as a dialog on
            // the given page, or through AppController when no page is given.
            if (master)
            {
                OWindow v_window = new OWindow(preview);
                v_window.Show();
            }
            else if (Page != null)
                Page.ShowDialog(preview);
            else
                AppController.ShowDialog(preview);
        }

        /// <summary>
        /// Follows a property path one name per level: for ["Customer", "Name"], index 0 reads
        /// obj.Customer and recurses with index 1, which is the last, so it returns that object's
        /// Name. A null anywhere along the path yields the string "Null", and a name with no
        /// matching public property throws.
        /// </summary>
        private object getValue(object obj, string[] hierachy,int index)
        {
            
            if (obj == null)
            {
                return "Null";
            }else
            { 
                if (index < hierachy.Length - 1)
                {
                    return getValue(obj.GetType().GetProperty(hierachy[index]).GetValue(obj, null), hierachy, index + 1);
                }else
                {
                    return obj.GetType().GetProperty(hierachy[index]).GetValue(obj, null);
                }
            }
        }

        /// <summary>
        /// Returns the display text of the first entry whose value matches, or an empty string if
        /// none does.
        /// </summary>
        private String getComboValue(int value, StatusCodes[] source)
        {
            foreach (StatusCodes v_co in source)
            {
                if (v_co.value == value)
                    return (v_co.display);
            }
            return ("");
        }

        /// <summary>
        /// Widths are percentages of the page width in 96-DPI pixels minus 100: portrait is 8 × 96
        /// − 100 = 668, so 1% is 6.68 pixels and 25% is 167; landscape is 11.5 × 96 − 100 = 1004,
        /// so 1% is 10.04 pixels.
        /// </summary>
        static double[] CalculatePageColumnSizes(Boolean IsLandscape, double[] widths)
        {
            List<double> v_pixelWidths = new List<double>();

            double resolution = 96;

            double v_SmallPageX = 8 * resolution;
            double v_LargePageX = 11.5 * resolution;

            double v_DesiredPagesize;
            if (IsLandscape)
            {
                v_DesiredPagesize = v_LargePageX - 100;
            }
            else
            {
                v_DesiredPagesize = v_SmallPageX - 100;
            }

            double v_pixelsPerPercent = v_DesiredPagesize / 100;

            foreach (double d in widths)
            {
                v_pixelWidths.Add(d * v_pixelsPerPercent);
            }
            return v_pixelWidths.ToArray();
        }

    }
}
