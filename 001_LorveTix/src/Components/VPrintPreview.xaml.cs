/*
 * Shows a FlowDocument in a viewer sized as an A4 page and lets the user switch orientation, print
 * it or save it as a PDF. The constructor lays the document out as a portrait page with black text
 * on white. OPage_Loaded marks the page as loaded and, when landscape was requested, checks the
 * landscape radio button, whose handler swaps width and height. Printing sends the document's
 * paginator, or a page-range wrapper around it, to a PrintDialog. Saving picks a file through
 * FileBrowser and writes the bytes from ToPDF, which renders each page to a PNG image inside an
 * iTextSharp document. Both print and save stop early when the store's Free_Trial flag is set.
 */
using LorveTix.AppClasses;
using LorveTix.Functions;
using LorveTix.Windows;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorveTix.Components
{
    public partial class VPrintPreview : OPage
    {

        // 210mm (in size of A4)
        //       = 210/25.4 (inch/mm ratio)
        //       = 8.2677165 (in inches)
        //       = 8.2677165 x 96 gives your value (793.7007936 pixels) for a DPI of 96.
        // 297mm = 297/25.4 (inch/mm ratio)
        //       = 11.6929134 (in inches)
        //       = 11.6929134 x 96 gives your value (1122.5196064 pixels) for a DPI of 96.

        bool isLoaded;
        /// <summary>
        /// Holds the chosen orientation, which sets the print ticket and the sizes of the PDF page
        /// and of each rendered bitmap.
        /// </summary>
        bool isLandscape;
        /// <summary>
        /// Pixels per millimetre at 96 DPI (96 / 25.4); multiplying it by the A4 millimetre sizes
        /// gives the values worked out in the comment above.
        /// </summary>
        static double res = 3.77952756;
        private readonly double width = 210 * res;
        private readonly double height = 297 * res;
        private string title;

        public VPrintPreview(FlowDocument doc, bool IsLandscape, string Title)
        {
            InitializeComponent();
            // isLoaded stays false until OPage_Loaded, so the orientation handlers do not resize
            // the document before the page has loaded.
            isLoaded = false;
            title = Title;
            isLandscape = IsLandscape;
            CrossThreadFunction.AttachToCurrentThread(doc);
            doc.Background = System.Windows.Media.Brushes.White;
            doc.Foreground = System.Windows.Media.Brushes.Black;
            // The document is always laid out in portrait here; a landscape request is applied
            // later, in OPage_Loaded.
            viewer.Document = doc;
            viewer.Document.PageHeight = height;
            viewer.Document.PageWidth = width;
        }

        private void btn_print_Click(object sender, RoutedEventArgs e)
        {

            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
                return;
            }

            if (viewer.Document != null)
            {
                var printDialog = new PrintDialog();
                printDialog.UserPageRangeEnabled = true;

                if (printDialog.ShowDialog() == true)
                {
                    // The orientation is written to the ticket after the dialog closes, so it
                    // replaces whatever orientation the user picked there. The page size comes
                    // from the document's current PageWidth and PageHeight.
                    if (isLandscape)
                        printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
                    else
                        printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;

                    var paginatorSource = viewer.Document as IDocumentPaginatorSource;

                    // When the user chose a page range, PageRangePaginator wraps the document
                    // paginator with printDialog.PageRange; otherwise every page is printed.
                    if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
                    {
                        var newPaginator = new PageRangePaginator(paginatorSource.DocumentPaginator, printDialog.PageRange);
                        printDialog.PrintDocument(newPaginator, "Printing...");
                    }
                    else
                    {
                        printDialog.PrintDocument(paginatorSource.DocumentPaginator, "Printing...");
                    }
                }
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The document is detached from the viewer after the page closes.
            Close();
            viewer.Document = null;
        }

        private void rb_portrait_Checked(object sender, RoutedEventArgs e)
        {
            isLandscape = false;
            if (isLoaded)
            {
                viewer.Document.PageHeight = height;
                viewer.Document.PageWidth = width;
                viewer.UpdateLayout();
            }
        }

        private void rb_landscape_Checked(object sender, RoutedEventArgs e)
        {
            isLandscape = true;
            if (isLoaded)
            {
                // Landscape swaps the stored A4 dimensions, giving a page about 1122.5 units wide
                // by 793.7 high; UpdateLayout makes the viewer re-measure at once.
                viewer.Document.PageHeight = width;
                viewer.Document.PageWidth = height;
                viewer.UpdateLayout();
            }
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            // isLoaded is set first, so rb_landscape_Checked, when raised by this IsChecked
            // change, actually resizes the document.
            if (isLandscape) rb_landscape.IsChecked = true;

            // Padding and the tertiary background are applied only when the page has a parent
            // window.
            if (v_ParentWindow != null)
            {
                viewer.Padding = new Thickness(10);
                gr_back.Background = (SolidColorBrush)FindResource("TertiaryColourBrush");
            }
        }

        #region


        private void img_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string header = "Paper Options";
            string text = @"When printing to pre-printed paper these options will add a margin at the top (header) and bottom (footer) of the page to avoid printing on your company paperwork with images.

The size of the margins are stated below, your pre-printed paperwork should be in line with these:

Header: 65mm from the top of the paper
Footer: 40mm from the bottom of the paper";
            ShowMessage(header, text);

        }

        private void img_email_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void img_save_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
                return;
            }

            AppController.ShowBrowser(new FileBrowser(FileSelected, true, "pdf"));
        }

        private void FileSelected(string file)
        {
            // An empty path does nothing. Any exception from rendering or writing shows the error
            // overlay instead of propagating.
            if (file.Length > 0)
            {
                try
                {
                    byte[] bytes = ToPDF();
                    FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                    ShowMessage(message_overlay.SUCCESS, "");
                }
                catch
                {
                    ShowMessage(message_overlay.ERROR, "There was an error writing to the selected file location, please try again.");
                }
            }
        }

        private byte[] ToPDF()
        {

            // Pages are taken at the document's current PageWidth and PageHeight, so the page
            // count follows the orientation chosen.
            DynamicDocumentPaginator paginator = ((IDocumentPaginatorSource)viewer.Document).DocumentPaginator as DynamicDocumentPaginator;
            int pageCount = paginator.PageCount;

            MemoryStream pdfStream = new MemoryStream();
            // The PDF page rectangle uses the same 1240 by 1765 numbers as the bitmaps, swapped
            // for landscape, with zero margins so images are placed from the page edge.
            iTextSharp.text.Document pdfDocument = new iTextSharp.text.Document(new Rectangle(
                isLandscape ? 1765 : 1240, 
                isLandscape ? 1240 : 1765), 
                0, 0, 0, 0);
            PdfWriter pdfWriter = PdfWriter.GetInstance(pdfDocument, pdfStream);
            pdfDocument.AddAuthor("");
            pdfDocument.AddCreator("");
            pdfDocument.Open();

            for (int i = 0; i < pageCount; i++)
            {
                DocumentPage page = paginator.GetPage(i);
                // A page without a visual is skipped and produces no PDF page.
                if (page.Visual != null)
                {

                    // At 150 DPI each 96-DPI unit becomes 150/96 = 1.5625 pixels. The portrait
                    // width of 793.7 units therefore maps to 1240 pixels, and the height of 1122.5
                    // units to about 1754 of the 1765 rows.
                    RenderTargetBitmap rendertarget = new RenderTargetBitmap(
                        isLandscape ? 1765 : 1240, 
                        isLandscape ? 1240 : 1765, 
                        150d, 150d, PixelFormats.Pbgra32);
                    
                    rendertarget.Render(page.Visual);
                    BitmapImage img = new BitmapImage();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();

                    encoder.Frames.Add(BitmapFrame.Create(rendertarget));
                    iTextSharp.text.Image image;

                    // The PNG is encoded into memory and rewound, so iTextSharp reads it from the
                    // start.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        image = iTextSharp.text.Image.GetInstance(ms);
                    }
                    pdfDocument.Add(image);
                }
            }

            // The document is closed before the writer so its content is complete;
            // MemoryStream.ToArray still returns the bytes even if the writer has closed the
            // stream.
            pdfDocument.Close();
            pdfWriter.Close();

            byte[] pdfBytes = pdfStream.ToArray();
            pdfStream.Close();

            return pdfBytes;
        }
        #endregion


    }
}
