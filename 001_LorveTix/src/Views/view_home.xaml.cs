/*
 * Home page that fills three areas: a news list fetched in the background, a random tip, and a
 * banner shown only in the free trial. On Loaded it shows a placeholder and starts feed_worker. The
 * worker's DoWork stores the parsed feed in the shared feed field, and the completed handler, on
 * the UI thread, renders up to four entries with links. The tip is picked by ShowTip and picked
 * again each time the tip box is clicked. If the NewVersion setting is false, a view_new dialog
 * also opens on every load.
 */
using LorveTix.AppClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_home.xaml
    /// </summary>
    public partial class view_home : AppClasses.OPage
    {
        /// <summary>
        /// Fetches the feed off the UI thread so the page stays responsive while the request waits.
        /// </summary>
        private BackgroundWorker feed_worker;
        /// <summary>
        /// Written by the worker and read in the completed handler. It persists across loads, so a
        /// failed reload leaves the last good feed in place, and it is null only when no load has
        /// succeeded yet.
        /// </summary>
        private SyndicationFeed feed;
        /// <summary>
        /// Created in OPage_Loaded. ShowTip needs it, so no tip can be shown before the page has
        /// loaded.
        /// </summary>
        private Random random;

        /// <summary>
        /// Each entry holds a heading at index 0 and a body at index 1. ShowTip reads both, so
        /// every entry needs two strings.
        /// </summary>
        private static List<string[]> trivia = new List<string[]>
        {
            new string[] { "Offline Data", "You can save performance and settlement data offline to this computer, giving you access to it without an internet connection and beyond the 6 months it is available from SOLVEREX." },
            new string[] { "Dark Mode", "You can switch between light and dark mode in the settings, perfect for night time use." },
            new string[] { "Hourly Data", "You can see the hourly use of your SOLVEREX devices by clicking into the data in the performance chart." },
            new string[] { "Settlement Invoices", "See and print your settlement invoices, and store them offline for your records." },
            new string[] { "Register Machines", "Register your machines with SOLVEREX without the need for the mobile app." },
            new string[] { "Connect SLUs", "You can connect your SLU devices to your machines here and update SOLVEREX with the details." },
            new string[] { "App Users", "Add and control your staff that have access to the SOLVEREX engineering application. You can enable and disable users as you need to." }
        };

        public view_home()
        {
            InitializeComponent();

            feed_worker = new BackgroundWorker();
            feed_worker.DoWork += feed_worker_DoWork;
            feed_worker.RunWorkerCompleted += feed_worker_RunWorkerCompleted;
        }
        
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync on a busy worker throws InvalidOperationException, so a reload during
            // a fetch keeps that fetch's placeholder and lets it finish.
            if (!feed_worker.IsBusy)
            {
                tbx_feed.Inlines.Clear();
                tbx_feed.Inlines.Add(new Run { Text = "News\r\n", FontWeight = FontWeights.Bold, FontSize = 18 });
                tbx_feed.Inlines.Add(new Run { Text = "Loading the latest news, please wait..\r\n\r\n", FontSize = 14 });

                feed_worker.RunWorkerAsync();
            }

            // The banner is only ever made visible here, never collapsed again.
            if (AppController.store.Free_Trial)
            {
                bdr_free.Visibility = Visibility.Visible;
            }

            // Must be assigned before ShowTip runs, because ShowTip indexes trivia through it.
            random = new Random();
            
            ShowTip();

            // Nothing here changes the setting, so the dialog opens on every load while it stays
            // false.
            if (!LorveTix.Properties.Settings.Default.NewVersion)
            {
                AppController.ShowDialog(new view_new());
            }
        }

        private void feed_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rebuilds the list from scratch, which also removes the loading placeholder.
            tbx_feed.Inlines.Clear();
            tbx_feed.Inlines.Add(new Run { Text = "News\r\n", FontWeight = FontWeights.Bold, FontSize = 18 });
            tbx_feed.Inlines.Add(new Run { Text = "The latest SOLVEREX news and articles from the WELNEFEN Systems blog\r\n\r\n", FontSize = 14 });

            try
            {
                if (feed != null)
                {
                    // count starts at 1 and rises after each rendered item, and the loop breaks
                    // once it exceeds 4. After the fourth item it becomes 5, so at most four
                    // entries appear.
                    int count = 1;
                    foreach (SyndicationItem item in feed.Items)
                    {
                        string summary = WebUtility.HtmlDecode(item.Summary.Text);
                        // Long summaries end up exactly 300 characters: a 450-character summary
                        // keeps 297 characters plus "...".
                        if (summary.Length > 300)
                            summary = summary.Substring(0, 297) + "...";

                        tbx_feed.Inlines.Add(new Run { Text = string.Format("{0:dd MMM yyyy}", item.PublishDate) + "   ", FontStyle = FontStyles.Italic });
                        tbx_feed.Inlines.Add(new Run { Text = WebUtility.HtmlDecode(item.Title.Text) + "\r\n", FontWeight = FontWeights.Bold });
                        tbx_feed.Inlines.Add(new Run { Text = summary + "\r\n" });

                        Run more = new Run { Text = "Read more..", Cursor = Cursors.Hand };
                        Hyperlink link = new Hyperlink(more);
                        // The entry's first link is kept in Tag for launchLink. An entry without
                        // links or a summary throws here and falls into the catch below.
                        link.Tag = item.Links[0].Uri.ToString();
                        link.Click += launchLink;
                        tbx_feed.Inlines.Add(link);
                        tbx_feed.Inlines.Add(new Run { Text = "\r\n\r\n" });

                        count++;
                        if (count > 4)
                            break;
                    }
                }
                else
                {
                    tbx_feed.Inlines.Add(new Run { Text = "Could not load blog entries at this time, please try later..", FontSize = 14 });
                }
            }
            catch
            {
                // Any exception while rendering discards the partly built list and leaves only the
                // heading and the failure message.
                tbx_feed.Inlines.Clear();
                tbx_feed.Inlines.Add(new Run { Text = "News\r\n", FontWeight = FontWeights.Bold, FontSize = 18 });
                tbx_feed.Inlines.Add(new Run { Text = "The latest news and articles from the WELNEFEN Systems blog\r\n\r\n", FontSize = 14 });
                tbx_feed.Inlines.Add(new Run { Text = "Could not load blog entries at this time, please try later..", FontSize = 14 });
            }
        }

        private void launchLink(object sender, RoutedEventArgs e)
        {
            // Only absolute http or https addresses are opened. Process.Start hands the address to
            // the shell's default handler, and any other Tag value is ignored.
            string url = ((Hyperlink)sender).Tag.ToString();

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        private void feed_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadFeed();
        }

        /// <summary>
        /// Runs on the worker thread. Any exception is swallowed, so feed keeps its previous value
        /// and the completed handler decides what to show.
        /// </summary>
        private void LoadFeed()
        {
            try
            {
                string url = "http://blog.vmasystems.example/category/solverex/feed";
                using (XmlReader reader = XmlReader.Create(url))
                    feed = SyndicationFeed.Load(reader);
            }
            catch (Exception)
            {
            }
        }

        private void ShowTip()
        {
            // Next(Count) returns 0 to Count-1, which is 0 to 6 for the seven entries, so the same
            // tip can come up twice in a row.
            string[] tip = trivia[random.Next(trivia.Count)];

            tbk_tip.Inlines.Clear();
            tbk_tip.Inlines.Add(new Run { Text = "Tips & Tricks\r\n", FontSize = 18, FontWeight = FontWeights.Bold });
            tbk_tip.Inlines.Add(new Run { Text = "Did You Know?", FontSize = 26, FontWeight = FontWeights.Bold });
            tbk_tip.Inlines.Add(new Run { Text = "\r\n\r\n" + tip[0] + "\r\n", FontSize = 16, FontWeight = FontWeights.Bold });
            tbk_tip.Inlines.Add(new Run { Text = tip[1], FontSize = 14 });
        }

        /// <summary>
        /// Clicking the tip box replaces the tip with another random pick.
        /// </summary>
        private void bdr_tip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowTip();
        }

        private void bdr_upgrade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The trial banner's link opens the Upgrade page.
            AppController.main.lv_menu.SelectedItem = AppController.main.upgrade_menu;
        }
    }
}
