/*
 * Exports the rows held by a DGPrintClass to either an Excel workbook or a delimited text file.
 * The user picks a path through a FileBrowser, which writes it into the matching text box. The
 * export handlers copy the checkbox options onto the print class and set _isExcel, then exportData
 * hands the path to a BackgroundWorker. DoWork calls WriteToExcel or PrintToCSV and stores the
 * bool result. RunWorkerCompleted hides the splash and then either opens the file and closes the
 * page, or shows a success or error message; _isExcel and _fileLocation carry state between the UI
 * thread and the worker.
 */
using LorveTix.AppClasses;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Interaction logic for DataGridExporter.xaml
    /// </summary>
    public partial class DataGridExporter : OPage
    {

        /// <summary>
        /// Written by DoWork from the worker argument and read in RunWorkerCompleted to open the
        /// exported file.
        /// </summary>
        private string _fileLocation;

        private DGPrintClass _printClass;

        private BackgroundWorker _exportWorker;

        /// <summary>
        /// Set by export_excel or export_csv before the worker starts, and read by both worker
        /// handlers to choose the writer and which "open file" checkbox applies.
        /// </summary>
        private bool _isExcel;

        string export_title;

        public DataGridExporter( DGPrintClass printer, string Title)
        {
            InitializeComponent();
            _printClass = printer;
            export_title = Title;
            // One worker is created per page, and its handlers are wired once here, so every
            // export reuses the same worker.
            _exportWorker = new BackgroundWorker();
            _exportWorker.DoWork += _exportWorker_DoWork;
            _exportWorker.RunWorkerCompleted += _exportWorker_RunWorkerCompleted;
        }

        private void _exportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts false and is then replaced by the bool returned from whichever writer runs,
            // which the completion handler casts back to bool.
            e.Result = false;
            string file = (string)e.Argument;
            _fileLocation = file;
            if (_isExcel ) {
                e.Result = _printClass.WriteToExcel(file);
            }
            else {
                e.Result = _printClass.PrintToCSV(file);
            }
        }

        private void _exportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideLoadingSplash();
            // Only a true result takes the success path; false falls through to the error overlay.
            if ( (bool)e.Result ) {
                if (_isExcel) {
                    if (cbx_openFile_excel.IsChecked == true) {
                        try {
                            // Opens the file with the shell's associated program; any failure to
                            // launch is swallowed and the page still closes.
                            System.Diagnostics.Process.Start(_fileLocation);
                        } catch {}
                        Close();
                    }
                    else ShowMessage(message_overlay.SUCCESS, "Export complete", this);
                }
                else {
                    if (cbx_openFile_csv.IsChecked == true) {
                        try {
                            System.Diagnostics.Process.Start(_fileLocation);
                        }
                        catch { }
                        Close();
                    }
                    else ShowMessage(message_overlay.SUCCESS, "Export complete", this);
                }
            }
            else ShowMessage(message_overlay.ERROR, "There was an error exporting the data please try again.");
        }

        /// <summary>
        /// A Type of 0 opens an xlsx-filtered browser that fills tbx_file_excel; any other value
        /// opens a csv browser that fills tbx_file_csv.
        /// </summary>
        private void LaunchFileBrowser (int Type) {
            if (Type == 0) {
                FileBrowser fb = new FileBrowser(tbx_file_excel, true, "xlsx");
                AppController.ShowBrowser(fb);
            }
            else {
                FileBrowser fb = new FileBrowser(tbx_file_csv, true, "csv");
                AppController.ShowBrowser(fb);
            }
        }

        private void browse_file_XL(object sender, RoutedEventArgs e)
        {
            LaunchFileBrowser(0);
        }

        private void browse_file_CSV(object sender, RoutedEventArgs e)
        {
            LaunchFileBrowser(1);
        }

        private void cancel_export(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void export_excel(object sender, RoutedEventArgs e)
        {
            if (tbx_file_excel.Text.Length > 0) {
                _printClass.ShowGroupTotals = cbx_totals_excel.IsChecked.Value;
                _printClass.ShowHeaders = cbx_headers_excel.IsChecked.Value;
                // Excel export always resets the delimiter to a comma, whatever was last used for
                // CSV.
                _printClass.Delimiter = ",";
                _isExcel = true;
                exportData(tbx_file_excel.Text);
            }
            else ShowMessage(message_overlay.REQUIRED, "Please select an export file location");
        }
        private void export_csv(object sender, RoutedEventArgs e)
        {
            _isExcel = false;
            if (tbx_file_csv.Text.Length > 0)
            {
                // With a custom delimiter, the text is used verbatim, so ";" or a multi-character
                // value such as "||" is passed straight to the print class.
                if (cbx_customDelimiter.IsChecked == true)
                {
                    if (tbx_delimiter.Text.Length > 0)
                    {
                        _printClass.ShowGroupTotals = cbx_totals_csv.IsChecked.Value;
                        _printClass.ShowHeaders = cbx_headers_csv.IsChecked.Value;
                        _printClass.Delimiter = tbx_delimiter.Text;
                        exportData(tbx_file_csv.Text);
                    }
                    else ShowMessage(message_overlay.REQUIRED, "Please enter a custom delimiter filed such as a comma etc");
                }
                else
                {
                    _printClass.ShowGroupTotals = cbx_totals_csv.IsChecked.Value;
                    _printClass.ShowHeaders = cbx_headers_csv.IsChecked.Value;
                    _printClass.Delimiter = ",";
                    exportData(tbx_file_csv.Text);
                }                
            }
            else ShowMessage(message_overlay.REQUIRED, "Please select an export file location");
        }

        private bool checkFileLocation()
        {
            if (tbx_file_csv.Text.Length > 0 && tbx_file_excel.Text.Length > 0) return true;
            else return false;
        }

        private void exportData( string file)
        {
            // A click while an export is still running is ignored, because calling RunWorkerAsync
            // on a busy worker throws InvalidOperationException.
            if ( !_exportWorker.IsBusy)
            {
                ShowLoadingSplash("Exporting data..");
                _exportWorker.RunWorkerAsync(file);
            }
        }

        private void rb_excel_Checked(object sender, RoutedEventArgs e)
        {
            // tabControl can still be null if this Checked handler fires while the XAML is being
            // loaded.
            if (tabControl != null) tabControl.SelectedIndex = 0;
        }

        private void rb_csv_Checked(object sender, RoutedEventArgs e)
        {
            if (tabControl != null) tabControl.SelectedIndex = 1;
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On a free trial, the trial overlay is shown as soon as the page loads.
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "", this);
            }
        }
    }
}
