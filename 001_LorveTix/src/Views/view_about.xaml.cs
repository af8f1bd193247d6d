/*
 * Builds the About page's text when the page loads, using bold and plain runs plus four hyperlinks
 * spread over two text blocks. OPage_Loaded first creates each hyperlink and attaches its Launch
 * handler, then clears both text blocks and appends inlines in display order, so the on-screen
 * layout follows the order of the Add calls. Every launcher passes a fixed URI to Process.Start,
 * which hands it to the shell's handler for that scheme. The markup wires two more actions: a
 * footer border that opens another page, and a New button that shows a view_new dialog through
 * AppController.
 */
using LorveTix.AppClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net.Sockets;
using System.Xml.Serialization;
using GARREVEL;
using GARREVEL.Serialise;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace LorveTix.Views {
    /// <summary>
    /// Interaction logic for view_about.xaml
    /// </summary>
    public partial class view_about : OPage {
        public view_about() {
            InitializeComponent();
        }

        private void btn_done_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e) {

            // Each Hyperlink wraps a Run with a hand cursor, and its Click handler is attached
            // before the link goes into a text block, so a click reaches the matching Launch
            // method.
            var hEmail = new Hyperlink(new Run("support@northgate-soft.example") {Cursor = Cursors.Hand});
            hEmail.Click += LaunchMail;

            var hWELNEFEN = new Hyperlink(new Run("northgate-soft.example") { Cursor = Cursors.Hand });
            hWELNEFEN.Click += LaunchWELNEFEN;

            var hSOLVEREX = new Hyperlink(new Run("gamepayment.technology") { Cursor = Cursors.Hand });
            hSOLVEREX.Click += LaunchSOLVEREX;

            var hTerms = new Hyperlink(new Run("View") { Cursor = Cursors.Hand });
            hTerms.Click += LaunchTerms;

            // Both blocks are cleared before anything is added, so if Loaded fires again the text
            // is rebuilt rather than duplicated.
            tbk_info.Inlines.Clear();
            tbk_solverex.Inlines.Clear();
            tbk_info.Inlines.Add(new Run("SOLVEREX Explorer\r\n\r\n") {FontSize = 20});
            tbk_info.Inlines.Add(new Run("Version: ") {FontWeight = FontWeights.Bold});
            tbk_info.Inlines.Add(new Run(Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\r\n"));
            tbk_info.Inlines.Add(new Run("SOLVEREX API Version: ") { FontWeight = FontWeights.Bold });
            tbk_info.Inlines.Add(new Run("2.0"+"\r\n\r\n"));

            tbk_info.Inlines.Add(new Run("Northgate Softworks Company\r\n") { FontWeight = FontWeights.Bold });
            tbk_info.Inlines.Add(new Run("Unit 4\r\n"));
            tbk_info.Inlines.Add(new Run("Example Street \r\n"));
            tbk_info.Inlines.Add(new Run("Example Trading Estate \r\n"));
            tbk_info.Inlines.Add(new Run("Sampletown \r\n"));
            tbk_info.Inlines.Add(new Run("AB1 2CD \r\n\r\n"));

            tbk_info.Inlines.Add(new Run("T: ") { FontWeight = FontWeights.Bold });
            tbk_info.Inlines.Add(new Run("0100 000 0001 \r\n"));

            tbk_info.Inlines.Add(new Run("F: ") { FontWeight = FontWeights.Bold });
            tbk_info.Inlines.Add(new Run("0100 000 0002\r\n"));

            tbk_info.Inlines.Add(new Run("E: ") { FontWeight = FontWeights.Bold });
            // The link sits inline between its bold label and a trailing run that ends the line.
            tbk_info.Inlines.Add(hEmail);
            tbk_info.Inlines.Add(new Run(" \r\n"));

            tbk_info.Inlines.Add(new Run("W: ") { FontWeight = FontWeights.Bold });
            tbk_info.Inlines.Add(hWELNEFEN);
            tbk_info.Inlines.Add(new Run(" \r\n\r\n"));

            // The year is formatted from DateTime.Now when the page loads, so it follows the local
            // machine clock.
            tbk_info.Inlines.Add(new Run("© Northgate Softworks Company " + string.Format("{0:yyyy}", DateTime.Now) + "\r\n\r\n"));
            tbk_info.Inlines.Add(new Run("Terms & Conditions: "));
            tbk_info.Inlines.Add(hTerms);
            tbk_info.Inlines.Add(new Run("\r\n\r\n"));

            // The leading line breaks push this column's text down relative to the first column.
            tbk_solverex.Inlines.Add(new Run("\r\n\r\n\r\nPlease note this application is not affiliated with Game Payment Technology (SOLVEREX), Polar Moment or BACTA in any way.\r\n\r\nThe API interface used to provide the information in this application is provided and maintained by SOLVEREX.\r\n\r\nThe credentials needed to connect to this service are provided to you by SOLVEREX.\r\n\r\nFor more information please contact SOLVEREX or visit:\r\n"));
            tbk_solverex.Inlines.Add(new Run("W: ") { FontWeight = FontWeights.Bold });
            tbk_solverex.Inlines.Add(hSOLVEREX);
            tbk_solverex.Inlines.Add(new Run("\r\n\r\nYour credentials are stored locally on your computer, Northgate Softworks cannot see these details and will never be able to access the service as you or see any data associated with your account."));

        }

        private void LaunchMail(object sender, RoutedEventArgs e) {
            // The mailto scheme makes the shell open the default mail client with the address
            // filled in.
            System.Diagnostics.Process.Start("mailto:support@northgate-soft.example");
        }

        private void LaunchWELNEFEN(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://northgate-soft.example");
        }

        private void LaunchSOLVEREX(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://gamepayment.technology");
        }

        /// <summary>
        /// MouseDown does not filter by button, so any mouse button on the footer border opens the
        /// page.
        /// </summary>
        private void bdr_oneos_MouseDown(object sender, MouseButtonEventArgs e) {
            System.Diagnostics.Process.Start("https://northgate-soft.example/oneos.php");
        }

        private void LaunchTerms(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://northgate-soft.example/documents/solverex-terms.php");
        }

        /// <summary>
        /// Each click shows a fresh view_new instance through AppController.
        /// </summary>
        private void btn_new_Click(object sender, RoutedEventArgs e) {
            AppController.ShowDialog(new view_new());
        }
    }
}
