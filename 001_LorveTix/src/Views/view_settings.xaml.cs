/*
 * Settings page that copies the shared AppController.store values into its controls on load and
 * writes user changes back to that store, saving it with AppController.SaveStores. Theme, debug
 * and advanced-mode check boxes act only after the page has loaded. The verify button validates
 * the entered credentials through a SOLVEREXController and, on success, keeps that controller and
 * the credentials. When the stored serial contains either of two fixed substrings, a list of saved
 * accounts is shown; accounts can be saved from the current fields, reloaded and re-verified by
 * double-click, or removed. The update button checks for a new version and can download it on a
 * BackgroundWorker, closing the main window when the download succeeds.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using LorveTix.Functions;
using GARREVEL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_settings.xaml
    /// </summary>
    public partial class view_settings : OPage
    {
        /// <summary>
        /// Stays false while OPage_Loaded fills the controls, so check box handlers fired by those
        /// assignments skip their side effects; it is set before cb_advanced is filled so that one
        /// does run ToggleAdvanced.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// One worker per page instance, so the IsBusy check in UpdateCheck spans repeated update
        /// clicks.
        /// </summary>
        private System.ComponentModel.BackgroundWorker download_worker;

        public view_settings()
        {
            InitializeComponent();

            download_worker = new System.ComponentModel.BackgroundWorker();
            download_worker.DoWork += Download_worker_DoWork;
            download_worker.RunWorkerCompleted += Download_worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs after DoWork finishes; e.Result holds the bool from
        /// SoftwareUpdater.DownloadVersion, and true closes the main window while false leaves the
        /// app open with an error message.
        /// </summary>
        private void Download_worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            AppController.main.main_progress_overlay.Visibility = Visibility.Hidden;
            if ((bool)e.Result)
            {
                AppController.main.Close();
            }
            else
            {
                AppController.ShowMessage(message_overlay.ERROR, "An error occurred during the download, please try again.");
            }
        }

        /// <summary>
        /// Runs off the UI thread, so it only calls the downloader and touches no controls.
        /// </summary>
        private void Download_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = AppClasses.SoftwareUpdater.DownloadVersion();
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A stored DarkMode of 1 means dark; any other value leaves the box unchecked.
            cb_theme.IsChecked = Properties.Settings.Default.DarkMode == 1;
            cb_debug.IsChecked = AppController.debug_mode;
            tbx_user.Text = AppController.store.API_Name;
            tbx_pass.Password = AppController.store.API_Key;
            tbx_client.Text = AppController.store.API_Client;
            tbx_pool.Text = AppController.store.API_Pool;
            tbx_url.Text = AppController.store.API_URL;
            loaded = true;

            // Because loaded is already true, checking this box fires cb_advanced_Checked and
            // ToggleAdvanced, which shows sp_advanced. If the stored value is false and the box is
            // already unchecked, no event fires and sp_advanced keeps its existing visibility.
            cb_advanced.IsChecked = AppController.store.AdvancedSetup;
            // The account list is shown only when the serial contains one of these two substrings
            // and the store already has an Accounts list.
            if (AppController.store.Serial != null && (AppController.store.Serial.Contains("1212-9887-") || AppController.store.Serial.Contains("1111-2222-")))
            {
                if (AppController.store.Accounts != null)
                {
                    lv_accounts.ItemsSource = AppController.store.Accounts;
                    sp_clients.Visibility = Visibility.Visible;
                }
            }
        }

        private void cb_theme_Checked(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                ThemeManager.ChangeTheme((bool)cb_theme.IsChecked ? 1 : 0);
            }
        }

        private void cb_debug_Checked(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                // Adds or removes the debug menu so the main menu matches the new flag.
                AppController.debug_mode = (bool)cb_debug.IsChecked;
                if (AppController.debug_mode)
                {
                    AppController.main.menu.Add(AppController.main.debug_menu);
                }
                else AppController.main.menu.Remove(AppController.main.debug_menu);
            }
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            if (ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to reset the app data, you will need to re-input your SOLVEREX details again?\r\nAfter reset the application will close."))
            {
                // Clears activation and credential flags and the API name and key, then saves and
                // closes the main window; client, pool and URL are left as stored.
                AppController.store.Activated = false;
                AppController.store.API_Configured = false;
                AppController.store.API_Key = "";
                AppController.store.API_Name = "";
                AppController.store.Set_Up = false;
                AppController.SaveStores();

                AppController.store.Set_Up = false;

                AppController.main.Close();
            }
        }

        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            AppController.ShowLoadingSplash("Checking for updates...");
            AppClasses.SoftwareUpdater.CheckForUpdate(UpdateCheck);
        }

        /// <summary>
        /// Callback passed to SoftwareUpdater.CheckForUpdate; it first hides the splash shown by
        /// btn_update_Click, then offers the download when available is true.
        /// </summary>
        private void UpdateCheck(bool available)
        {
            AppController.HideLoadingSplash();
            if (available)
            {
                if (AppController.ShowQuestion(question_overlay.CONFIRM, "A new version is available, would you like to download it now?"))
                {
                    // RunWorkerAsync throws if the worker is still running, so a second confirm
                    // during a download is ignored.
                    if (!download_worker.IsBusy)
                    {
                        AppController.main.main_progress_overlay.SetText("Downloading update...");
                        AppController.main.main_progress_overlay.SetupBar(10);
                        AppController.main.main_progress_overlay.Visibility = Visibility.Visible;
                        download_worker.RunWorkerAsync();
                    }
                }
            }
            else AppController.ShowMessage(message_overlay.INFORMATION, "There are no updates available at this time, this is the most recent version.");
        }

        private void btn_verify_Click(object sender, RoutedEventArgs e)
        {
            // The branch follows store.AdvancedSetup, which ToggleAdvanced keeps in step with
            // cb_advanced once the page has loaded. Advanced mode needs all five fields non-empty;
            // otherwise only user name and password are needed.
            if(AppController.store.AdvancedSetup)
            {
                if (tbx_client.Text.Length > 0 && tbx_pool.Text.Length > 0 && tbx_url.Text.Length > 0 && tbx_user.Text.Length > 0 && tbx_pass.Password.Length > 0)
                {
                    ActivateSOLVEREX();
                }
                else AppController.ShowMessage(message_overlay.REQUIRED, "Please enter both the username and password as well as all API information.");
            } else
            {
                if (tbx_user.Text.Length > 0 && tbx_pass.Password.Length > 0)
                {
                    ActivateSOLVEREX();
                }
                else AppController.ShowMessage(message_overlay.REQUIRED, "Please enter both the username and password.");
            }
        }

        /// <summary>
        /// The client, pool and URL are written to the store before validation, so they stay in
        /// memory even if validation fails. Credentials, the controller and API_Configured are kept
        /// only when Validate returns true.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            bool _auth = true;
            AppController.store.API_Client = tbx_client.Text;
            AppController.store.API_Pool = tbx_pool.Text;
            AppController.store.API_URL = tbx_url.Text;


            SOLVEREXController controller;
            // Advanced mode passes pool, client and URL to the controller; otherwise only user
            // name and password are given.
            if ((bool)cb_advanced.IsChecked)
            {
                controller = new SOLVEREXController(tbx_user.Text, tbx_pass.Password, tbx_pool.Text, tbx_client.Text, tbx_url.Text);
            }
            else
            {
                controller = new SOLVEREXController(tbx_user.Text, tbx_pass.Password);
            }
            AppController.ShowLoadingSplash("Contacting SOLVEREX...");
            _auth = await controller.Validate();

            AppController.HideLoadingSplash();

            if (_auth)
            {
                AppController.ShowMessage(message_overlay.SUCCESS, "");
                AppController.SOLVEREX_Controller = controller;
                AppController.store.API_Name = tbx_user.Text;
                AppController.store.API_Key = tbx_pass.Password;
                AppController.store.API_Configured = true;

                AppController.SaveStores();
                // btn_save appears only after a successful verify and only for serials that show
                // the account list, so accounts are saved from verified details.
                if(AppController.store.Serial != null && (AppController.store.Serial.Contains("1212-9887-") || AppController.store.Serial.Contains("1111-2222-")))
                {
                    btn_save.Visibility = Visibility.Visible;
                }
            }
            else AppController.ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service or verify the provided details, please try again.");
        }

        private void cb_advanced_Checked(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                ToggleAdvanced();
            }
        }

        private void cb_advanced_Unchecked(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                ToggleAdvanced();

            }
        }

        /// <summary>
        /// Shared by the Checked and Unchecked handlers; it reads the box's current state, so both
        /// events give the right result.
        /// </summary>
        private void ToggleAdvanced()
        {
            AppController.store.AdvancedSetup = (bool)cb_advanced.IsChecked;

            if (AppController.store.AdvancedSetup)
            {
                sp_advanced.Visibility = Visibility.Visible;
            }
            else
            {
                sp_advanced.Visibility = Visibility.Collapsed;
            }
        }

        private void bdr_remove_account_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Accounts are matched by API_Name against the user name box. A match has its fields
        /// overwritten; otherwise a new Account is added. Items.Refresh is needed because a plain
        /// List does not notify the ListView of changes.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            if (AppController.store.Accounts == null)
            {
                // The new list is bound to the ListView here, so later Add calls land in the list
                // that is displayed.
                AppController.store.Accounts = new List<Account>();
                lv_accounts.ItemsSource = AppController.store.Accounts;
            }

            IEnumerable<Account> existing = AppController.store.Accounts.Where(a => a.API_Name == tbx_user.Text);
            if (existing.Any())
            {
                // With duplicate names only the first match is updated.
                Account account = existing.First();
                account.API_Name = tbx_user.Text;
                account.API_Key = tbx_pass.Password;
                account.API_URL = tbx_url.Text;
                account.API_Client = tbx_client.Text;
                account.API_Pool = tbx_pool.Text;
                account.Advanced = (bool)cb_advanced.IsChecked;

                lv_accounts.Items.Refresh();
            }
            else
            {
                Account account = new Account();
                account.API_Name = tbx_user.Text;
                account.API_Key = tbx_pass.Password;
                account.API_URL = tbx_url.Text;
                account.API_Client = tbx_client.Text;
                account.API_Pool = tbx_pool.Text;
                account.Advanced = (bool)cb_advanced.IsChecked;

                AppController.store.Accounts.Add(account);
                lv_accounts.Items.Refresh();
            }
            AppController.SaveStores();
        }

        private void tbx_user_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the user name hides save again, so another successful verify is needed
            // before saving.
            btn_save.Visibility = Visibility.Collapsed;
        }

        private void lv_accounts_Selected(object sender, RoutedEventArgs e)
        {


        }

        private void lv_accounts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lv_accounts.SelectedItems.Count > 0)
            {
                // Only the first selected item is used.
                Account selected_account = (Account)lv_accounts.SelectedItems[0];

                tbx_user.Text = selected_account.API_Name;
                tbx_pass.Password = selected_account.API_Key;
                tbx_client.Text = selected_account.API_Client;
                tbx_pool.Text = selected_account.API_Pool;
                tbx_url.Text = selected_account.API_URL;
                // Setting these fields hides btn_save through tbx_user_TextChanged and, once
                // loaded, runs ToggleAdvanced, so store.AdvancedSetup matches the account before
                // btn_verify_Click picks its branch.
                cb_advanced.IsChecked = selected_account.Advanced;

                // The handler ignores its arguments, so nulls are passed to verify the loaded
                // account at once.
                btn_verify_Click(null, null);
            }
        }

        private void bdr_remove_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lv_accounts.SelectedItems.Count > 0)
            {
                Account selected_account = (Account)lv_accounts.SelectedItems[0];

                if (ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to remove the account: " + selected_account.API_Name))
                {
                    // Removes by reference the same object the ListView shows, then refreshes the
                    // view and saves.
                    AppController.store.Accounts.Remove(selected_account);
                    lv_accounts.Items.Refresh();
                    AppController.SaveStores();
                }
            }
        }
    }
}
