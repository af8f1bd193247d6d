/*
 * Checks a server for a newer program version and downloads an update file. CheckForUpdate runs
 * the comparison on a BackgroundWorker and passes a true or false result to the caller's callback
 * once the work completes. DownloadVersion runs synchronously and writes the received bytes to
 * AppController.update_file, returning whether that succeeded.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Net.NetworkInformation;

namespace LorveTix.AppClasses
{
    public static class SoftwareUpdater
    {
        public delegate void UpdateCheckComplete(bool Result);     

        /// <summary>
        /// Returns at once; the callback runs later from RunWorkerCompleted, which BackgroundWorker
        /// raises on the starting thread when that thread has a synchronization context, such as
        /// the WPF UI thread.
        /// </summary>
        public static void CheckForUpdate(UpdateCheckComplete handle)
        {
            new RunOnlineCheck(handle).run();
        }

        private class RunOnlineCheck
        {
            UpdateCheckComplete handler;
            /// <summary>
            /// Starts false and stays false if UpdateCheck throws, so any failure is reported as no
            /// update.
            /// </summary>
            bool _result;

            public RunOnlineCheck(UpdateCheckComplete handle)
            {
                handler = handle;
                _result = false;
            }

            public void run()
            {
               

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = false;
                bw.WorkerReportsProgress = false;
                bw.DoWork += bw_DoWork;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync();
            }

            private void bw_DoWork(object sender, DoWorkEventArgs e)
            {
                try
                {
                    _result = UpdateCheck();

                }
                catch (Exception)
                {
                    
                }
            }


            private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                handler(_result);
            }
        }
        private static bool UpdateCheck()
        {
            WELNEFENServerConnection connection = new WELNEFENServerConnection();

            String result = connection.Transmit("GPTP,VERSION");
            // Replies of FAIL or NC, in any letter case, count as no update.
            if (result.ToUpper() != "FAIL" && result.ToUpper() != "NC")
            {
                String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                String[] verparts = result.Split('.');
                String[] myparts = version.Split('.');

                for (int i = 0; i < 4; i++)
                {
                    int v_server = Convert.ToInt32(verparts[i]);
                    int v_mine = Convert.ToInt32(myparts[i]);
                    if (v_server != v_mine)
                        return v_server > v_mine;
                }
                return false;
            }
            else
                return false;
        }

        public static Boolean DownloadVersion()
        {
            try
            {
                WELNEFENServerConnection connection = new WELNEFENServerConnection();

                Byte[] update = connection.GetUpdate("GPTP,UPDATE");
                // The bytes are written only when the connection reports no download error;
                // File.WriteAllBytes replaces any existing file at that path.
                if (!connection.download_error)
                {
                    File.WriteAllBytes(AppController.update_file, update);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                // Any exception while connecting, downloading or writing is reported as false.
                return false;
            }
        }
    }
}
