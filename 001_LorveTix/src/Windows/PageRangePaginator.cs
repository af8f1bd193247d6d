/*
 * Wraps another paginator and exposes a slice of its pages, renumbered from zero, so only the
 * chosen range is printed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorveTix.Windows
{
    /// <summary>
    /// Gives only the pages of a print dialog's page range (PageFrom..PageTo, 1-based) of a document.
    /// </summary>
    public class PageRangePaginator : DocumentPaginator
    {
        private readonly DocumentPaginator paginator;
        private readonly int start_index;
        private readonly int end_index;

        public PageRangePaginator(DocumentPaginator paginator, PageRange range)
        {
            this.paginator = paginator;
            // Counting the pages first lets the end be clamped: range 3..10 on a 5-page document
            // gives start 2 and end 4, so three pages.
            paginator.ComputePageCount();
            start_index = range.PageFrom - 1;
            end_index = Math.Min(range.PageTo, paginator.PageCount) - 1;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Page 0 here is page PageFrom of the wrapped paginator.
            return paginator.GetPage(pageNumber + start_index);
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            // A range starting past the last page, e.g. 7..9 of 5, gives start 6 and end 4, so the
            // count is 0 instead of negative.
            get { return Math.Max(0, end_index - start_index + 1); }
        }

        public override Size PageSize
        {
            get { return paginator.PageSize; }
            set { paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return paginator.Source; }
        }
    }
}
