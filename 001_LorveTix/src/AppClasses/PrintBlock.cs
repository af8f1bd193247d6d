/*
 * Describes one block of a printed document for PrintFactory.CreateDocument, where the Type value
 * picks which other members are read. Table blocks carry rows of strings plus optional styling
 * arrays, and screen blocks carry a control to embed in the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LorveTix.AppClasses
{
    public class PrintBlock
    {
        public bool IsBold = false;

        public const int TYPE_TEXT = 0;
        public const int TYPE_HEADER = 1;
        public const int TYPE_SUBHEADER = 2;
        public const int TYPE_DIVIDER = 3;
        public const int TYPE_TABLE = 4;
        public const int TYPE_SCREEN = 5;

        public int Type { get; set; }

        public int FontSize { get; set; }

        public int ColumnCount { get; set; }

        /// <summary>
        /// Read by the text, header and subheader types.
        /// </summary>
        public String Text { get; set; }

        private List<String[]> _cells;

        /// <summary>
        /// Setting the rows also sets ColumnCount from the length of the first row; an empty list
        /// leaves ColumnCount unchanged, and a null list throws in SetColumnCount.
        /// </summary>
        public List<String[]> Cells
        {
            get { return _cells; }
            set
            {
                _cells = value;
                SetColumnCount();
            }
        }

        /// <summary>
        /// PrintFactory uses the styling arrays per column when their length equals ColumnCount and
        /// otherwise applies the first element to every cell.
        /// </summary>
        public TextAlignment[] CellAlignment { get; set; }

        public bool LastRowTotals = false;

        /// <summary>
        /// Given as percentages of the printable width; PrintFactory replaces them with pixel
        /// widths while building the table.
        /// </summary>
        public double[] CellSizes { get; set; }

        public FontWeight[] CellWeights { get; set; }

        public Thickness[] CellBorders { get; set; }

        public Brush[] CellBrush { get; set; }

        public SolidColorBrush CellBorderBrush { get; set; }

        public bool NewPage = false;

        /// <summary>
        /// For the screen type this must be a Grid, since PrintFactory casts it to one.
        /// </summary>
        public Object Control { get; set; }

        private void SetColumnCount()
        {
            if(Cells.Count > 0)
            {
                ColumnCount = Cells[0].Length;
            }
        }
    }
}
