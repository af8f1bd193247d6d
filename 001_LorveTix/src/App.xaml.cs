/*
 * Holds the app-wide state and the main window's navigation. MainWindow's constructor builds the
 * menu and calls AppController.Initialise, which sets the folder paths, loads the settings store
 * from disk, replaces it when the device fingerprint no longer matches, and builds the SOLVEREX
 * controller from it. Pages then reach the store, the controller and the overlays through
 * AppController's static members. Picking a menu item creates a fresh view and shows it in the
 * frame. An update is downloaded by a worker to update.msi, which closing the window launches and
 * the next load deletes; add_app_user checks its form, authenticates the session if needed and
 * creates the account on a worker.
 */
using System;
using System.Windows;

namespace LorveTix {
    
    
    public partial class App : System.Windows.Application {
    }
    /// <summary>
    /// Static holder shared by all pages; store and main stay null until Initialise runs from
    /// MainWindow's constructor.
    /// </summary>
    public static class AppController
    {
            /// <summary>
            /// Persisted settings, replaced with a new DataStore when the file is missing or
            /// unreadable, or when it was activated on another device.
            /// </summary>
            public static LorveTix.AppClasses.DataStore store;
            public static bool ShowFilters = false;
            /// <summary>
            /// Stays null unless store.API_Configured was true when Initialise ran.
            /// </summary>
            public static GARREVEL.SOLVEREXController SOLVEREX_Controller;
            public static string app_data;
            public static string offline_data;
            public static string update_file;
            public static string LastBrowseFolder = null;
            /// <summary>
            /// Full path of settings.store under app_data; set in Initialise just before
            /// LoadSettings reads it.
            /// </summary>
            private static string settings_store;
            public static bool debug_mode = false;
            /// <summary>
            /// Entries appended by pages such as add_app_user while debug_mode is on.
            /// </summary>
            public static System.Collections.Generic.List<LorveTix.AppClasses.DebugData> debug_data;
            public static MainWindow main;
            public static void Initialise(MainWindow window)
            {
                main = window;
                // All three paths sit under the roaming application data folder and share the same
                // SOLVEREX-Panel root.
                app_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\SOLVEREX-Panel";
                offline_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\SOLVEREX-Panel\Offline";
                update_file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\SOLVEREX-Panel\update.msi";
                debug_data = new System.Collections.Generic.List<LorveTix.AppClasses.DebugData>();
                // app_data has to exist before SaveStores can write settings.store into it.
                if (!System.IO.Directory.Exists(app_data))
                {
                    System.IO.Directory.CreateDirectory(app_data);
                }
                if (!System.IO.Directory.Exists(offline_data))
                {
                    System.IO.Directory.CreateDirectory(offline_data);
                }
            settings_store = app_data + @"\settings.store";
            LoadSettings();
            // An activated store carries the fingerprint it was registered on, which
            // Activation.Register writes into store.Device. If this machine's fingerprint differs,
            // the whole store, serial and API settings included, is replaced by a new DataStore.
            string device = LorveTix.Functions.FingerPrint.Value();
            if(store.Activated && store.Device != device)
            {
                store = new LorveTix.AppClasses.DataStore();
            }
            // Advanced setup also passes pool, client and URL; otherwise the two-argument
            // constructor is used.
            if(store.API_Configured)
            {
                if(store.AdvancedSetup)
                    SOLVEREX_Controller = new GARREVEL.SOLVEREXController(store.API_Name, store.API_Key, store.API_Pool, store.API_Client, store.API_URL);
                else
                    SOLVEREX_Controller = new GARREVEL.SOLVEREXController(store.API_Name, store.API_Key);
                // A saved token is reused only when it is non-empty and valid for more than five
                // more minutes. For example, at 10:00 an expiry of 10:04 fails the check, so the
                // controller starts without a token and has to get a new one.
                if (store.API_Token.Length > 0 && store.API_Expiry > DateTime.Now.AddMinutes(5))
                {
                    SOLVEREX_Controller.token = store.API_Token;
                    SOLVEREX_Controller.token_expiry = store.API_Expiry;
                }
            }
        }
            
            /// <summary>
            /// Selecting index 0 raises lv_menu_SelectionChanged, which opens Home, the first menu
            /// entry; trial users also get the Upgrade entry appended.
            /// </summary>
            public static void StartTour()
            {
                main.lv_menu.SelectedIndex = 0;
                if(store.Free_Trial)
                    main.menu.Add(main.upgrade_menu);
            }
            /// <summary>
            /// These helpers forward to overlay controls on main, so they need Initialise to have
            /// run and must be called on the UI thread.
            /// </summary>
            public static void ShowLoadingSplash()
            {
                main.main_loading_overlay.Show();
            }
            public static void ShowLoadingSplash(string message)
            {
                main.main_loading_overlay.Show(message);
            }
            public static void HideLoadingSplash()
            {
                main.main_loading_overlay.Hide();
            }
            public static void ShowMessage(string header , string message)
            {
                main.main_message_overlay.Show(header,message);
            }

            /// <summary>
            /// This overload also hands the page to the message overlay, as add_app_user does after
            /// a plain save.
            /// </summary>
            public static void ShowMessage(string header, string message, LorveTix.AppClasses.OPage page)
            {
                main.main_message_overlay.Show(header, message,page);
            }
            /// <summary>
            /// Returns the overlay's answer to the question.
            /// </summary>
            public static bool ShowQuestion(string header, string message)
            {
                return main.main_question_overlay.Show(header, message);
            }
            public static void ShowDialog(LorveTix.AppClasses.OPage page)
            {
                AppController.main.main_overlay.ShowDialog(page);
            }
            public static void ShowDialog(LorveTix.AppClasses.OPage page, bool popout, bool resize)
            {
                AppController.main.main_overlay.ShowDialog(page, popout, resize);
            }
            public static void ShowBrowser(LorveTix.AppClasses.OPage page)
            {
                AppController.main.main_browser_overlay.ShowDialog(page);
            }
            /// <summary>
            /// A missing file and a failed load both leave store as a new DataStore, so store is
            /// not null after this returns.
            /// </summary>
            private static void LoadSettings()
            {
                if (System.IO.File.Exists(settings_store))
                {
                    store = (LorveTix.AppClasses.DataStore)DataLoad(settings_store);
                    if(store == null)
                    {
                        store = new LorveTix.AppClasses.DataStore();
                        return;
                    }
                }
                else
                {
                    store = new LorveTix.AppClasses.DataStore();
                    return;
                }
            }
            /// <summary>
            /// LastUsed only moves forward: if the clock reads earlier than the saved value, the
            /// saved value is kept. Returns DataSave's 1 for written or 0 for failed.
            /// </summary>
            public static int SaveStores()
            {
                if (DateTime.Now > store.LastUsed)
                {
                    store.LastUsed = DateTime.Now;
                }
                return DataSave(settings_store, store);
            }
            /// <summary>
            /// Serialises Data with BinaryConverter and overwrites the file at Location. Any
            /// exception, whether from serialising or from writing, is printed to the console and
            /// reported as 0 instead of being thrown.
            /// </summary>
            public static int DataSave(string Location, object Data)
            {
                try
                {
                    byte[] bytes = LorveTix.Functions.BinaryConverter.ObjectToBytes(Data);
                    System.IO.File.WriteAllBytes(Location, bytes);

                    return 1;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Save error: "+e.Message);
                    return 0;
                }

            }
            /// <summary>
            /// Inverse of DataSave: a missing file, a read error or bytes that fail to deserialise
            /// all give null.
            /// </summary>
            public static object DataLoad(string location)
            {
                try
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(location);
                    return LorveTix.Functions.BinaryConverter.BytesToObject(bytes);
                }
                catch (Exception)
                {
                    return null;
                }
            }
    }
}

namespace LorveTix.Views {
    public partial class add_app_user : LorveTix.AppClasses.OPage {
        
        /// <summary>
        /// The user list this form was opened from; its search is rerun after a plain save.
        /// </summary>
        private view_app_users parent;
        /// <summary>
        /// Runs CreateEngineerAccount off the UI thread. The IsBusy check in ActivateSOLVEREX stops
        /// a second submission while one is running.
        /// </summary>
        private System.ComponentModel.BackgroundWorker main_worker;
        
        public add_app_user(view_app_users page) {
            this.InitializeComponent();
            parent = page;
            main_worker = new System.ComponentModel.BackgroundWorker();
            main_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.main_worker_DoWork);
            main_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.main_worker_RunWorkerCompleted);
        }

        private void OPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Result codes for RunWorkerCompleted: 0 for an exception, 1 for created (statusCode 0), 2
        /// when the service answered with any other status. Reads the fields SaveUser copied rather
        /// than the text boxes, because this runs on a worker thread.
        /// </summary>
        private void main_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = 0;
            try
            {
                GARREVEL.SOLVEREX_PostResponse response = AppController.SOLVEREX_Controller.CreateEngineerAccount(f_name, s_name, mobile, email);
                // With debug mode on, the reply's status code and message are recorded in
                // debug_data.
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new LorveTix.AppClasses.DebugData() { Date = DateTime.Now, Message = response.statusCode.ToString() + " - " + response.statusMessage });
                }
                if (response.statusCode == 0)
                {
                    e.Result = 1;
                }
                else
                    e.Result = 2;
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        /// <summary>
        /// Runs on the UI thread, where codes 0 and 2 both show the same error. Save &amp; New
        /// keeps the form open with cleared boxes, while Save passes this page to the success
        /// overlay and reruns the parent's search.
        /// </summary>
        private void main_worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            int response = (int)e.Result;
            this.HideLoadingSplash();
            if (response == 1)
            {
                if (save_new)
                {
                    ShowMessage(LorveTix.Components.message_overlay.SUCCESS, "");
                    tbx_email.Text = ""; tbx_first_name.Text = ""; tbx_mobile.Text = ""; tbx_surname.Text = "";
                }
                else
                {
                    ShowMessage(LorveTix.Components.message_overlay.SUCCESS, "", this);
                    parent.RunSearch();
                }
            }
            else
                ShowMessage(LorveTix.Components.message_overlay.ERROR, "An error occurred while registering the account, please try again.\r\nIf this problem persists contact the system administrator.");
        }

        private void type_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = 0;
            try
            {
                GARREVEL.SOLVEREX_AWPTypesResponse response = AppController.SOLVEREX_Controller.GetAWPTypesList();

                if (response.statusCode == 0)
                {
                    AppController.SOLVEREX_Controller.AWP_Types = response;
                    AppController.SOLVEREX_Controller.Types_Refreshed = DateTime.Now;
                    e.Result = 1;
                }
                else
                    e.Result = 2;
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        /// <summary>
        /// async void, so the button path can call it without awaiting. When the controller has no
        /// authenticated session, it first awaits Validate behind a splash. Only a true result
        /// starts the worker; a false one shows the contact error.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
           
            bool _auth = true;

            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                ShowLoadingSplash("Contacting SOLVEREX...");
                   _auth = await AppController.SOLVEREX_Controller.Validate();
                HideLoadingSplash();
            }

            if (_auth)
            {
                if (!main_worker.IsBusy)
                {
                    ShowLoadingSplash("Loading...");
                    main_worker.RunWorkerAsync();
                }
            }
            else
            {
                ShowMessage(LorveTix.Components.message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
            }
        }


        /// <summary>
        /// Set by the two save buttons before SaveUser and read when the worker finishes, to choose
        /// between clearing the form and returning to the list.
        /// </summary>
        bool save_new;

            

        /// <summary>
        /// Snapshot of the form taken by SaveUser for the worker thread.
        /// </summary>
        string f_name;
        string s_name;
        string mobile;
        string email;

        /// <summary>
        /// Each of the four boxes must hold at least one character, and whitespace counts. The
        /// values are copied before the worker starts, so edits made while it runs do not change
        /// the request.
        /// </summary>
        private void SaveUser()
        {
            if (tbx_first_name.Text.Length < 1 || tbx_email.Text.Length < 1 || tbx_mobile.Text.Length < 1 || tbx_surname.Text.Length < 1)
            {
                ShowMessage(LorveTix.Components.message_overlay.REQUIRED, "All fields are required.");
                return;
            }
            f_name = tbx_first_name.Text;
            s_name = tbx_surname.Text;
            email = tbx_email.Text;
            mobile = tbx_mobile.Text;
            this.ActivateSOLVEREX();
        }

        private void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            save_new = false;
            SaveUser();
        }

        private void btn_save_new_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            save_new = true;
            SaveUser();
        }
    }
}

namespace LorveTix {
    
    
    public partial class MainWindow : System.Windows.Window {
        
        /// <summary>
        /// Bound to lv_menu in Window_Loaded. An entry's position in the list is not its type; the
        /// type chooses the view.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MainWindow.menu_item> menu;
        /// <summary>
        /// Its boolean result from SoftwareUpdater.DownloadVersion decides between closing the
        /// window and showing an error.
        /// </summary>
        private System.ComponentModel.BackgroundWorker download_worker;

        public MainWindow.menu_item debug_menu;
        /// <summary>
        /// Kept out of the initial list and appended only for trial users.
        /// </summary>
        public MainWindow.menu_item upgrade_menu;

        /// <summary>
        /// The theme is applied right after InitializeComponent. Initialise runs at the end of the
        /// constructor, so AppController.store exists before Window_Loaded reads it.
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();
            LorveTix.Functions.ThemeManager.ChangeTheme(LorveTix.Properties.Settings.Default.DarkMode);
            
            SizeToContent = SizeToContent.Manual;
            // Caps the window at the primary screen's maximised size.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                
            menu = new System.Collections.ObjectModel.ObservableCollection<MainWindow.menu_item>();
            this.download_worker = new System.ComponentModel.BackgroundWorker();

            download_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Download_worker_DoWork);
            download_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Download_worker_RunWorkerCompleted);

            debug_menu = new menu_item() { name = "Debug", selected = false, type =10 };

            // The order here is the display order. Type numbers are not in sequence (Machine
            // Takings is 12) and must match the cases in lv_menu_SelectionChanged.
            menu.Add(new menu_item() { name = "Home", selected = false, type = 0 });
            menu.Add(new menu_item() { name = "Dashboard", selected = false, type = 1 });
            menu.Add(new menu_item() { name = "Machine Takings", selected = false, type = 12 });
            menu.Add(new menu_item() { name = "Offline Data", selected = false, type = 8 });
            menu.Add(new menu_item() { name = "SLU's", selected = false, type = 2 });
            menu.Add(new menu_item() { name = "Machines", selected = false, type = 3 });
            menu.Add(new menu_item() { name = "Settlements", selected = false, type = 4 });
            menu.Add(new menu_item() { name = "App Users", selected = false, type = 5 });
            menu.Add(new menu_item() { name = "Site Finder Tools", selected = false, type = 9 });
            menu.Add(new menu_item() { name = "Settings", selected = false, type = 6 });
            menu.Add(new menu_item() { name = "About", selected = false, type = 7 });


            upgrade_menu = new menu_item() { name = "Upgrade", selected = false, type = 11 };
            
            
            AppController.Initialise(this);

            main_loading_overlay.bdr_overlay.CornerRadius = new System.Windows.CornerRadius(0);
            main_overlay.bdr_overlay.CornerRadius = new System.Windows.CornerRadius(0);
        }

        /// <summary>
        /// An update.msi still present at load is left over from an earlier download and is
        /// deleted, so Window_Closing does not run it again. Before setup only the setup guide is
        /// shown; after setup Home is selected and the update check reports to UpdateCheck.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.lv_menu.ItemsSource = this.menu;
            if(System.IO.File.Exists(AppController.update_file))
            {
                System.IO.File.Delete(AppController.update_file);
            }
            if (!AppController.store.Set_Up)
            {
                main_overlay.ShowDialog(new Views.view_setup_guide());
            }
            else
            {
                if (AppController.store.Free_Trial)
                {
                    this.menu.Add(upgrade_menu);
                }
                this.lv_menu.SelectedIndex = 0;
                AppClasses.SoftwareUpdater.CheckForUpdate(UpdateCheck);
            }
        }

        #region UpdateCheckComplete
        /// <summary>
        /// Callback for SoftwareUpdater.CheckForUpdate: hides any loading splash and shows the
        /// update banner when an update is available.
        /// </summary>
        private void UpdateCheck(bool available)
        {
            AppController.HideLoadingSplash();

            if (available)
            {
                this.bdr_update.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

        /// <summary>
        /// Each pick builds a new page instance, so a view reopens in its initial state. Type 13
        /// leaves the other highlights as they are and opens view_new as a dialog instead of
        /// navigating the frame.
        /// </summary>
        private void lv_menu_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if(lv_menu.SelectedItem != null)
            {
                
                menu_item _selected = (menu_item)this.lv_menu.SelectedItem;
                if (_selected.type != 13)
                {
                    foreach (menu_item item in menu)
                    {
                        item.selected = false;
                    }
                }
                switch (_selected.type)
                {

                    case 0:
                        _selected.page = new Views.view_home();
                        _selected.selected = true;
                        break;
                    case 1:
                        _selected.page = new Views.view_performance();
                        _selected.selected = true;
                        break;
                    case 2:
                        _selected.page = new Views.view_slus();
                        _selected.selected = true;
                        break;
                    case 3:
                        _selected.page = new Views.view_machines();
                        _selected.selected = true;
                        break;
                    case 4:
                        _selected.page = new Views.view_settlements();
                        _selected.selected = true;
                        break;
                    case 5:
                        _selected.page = new Views.view_app_users();
                        _selected.selected = true;
                        break;
                    case 6:
                        _selected.page = new Views.view_settings();
                        _selected.selected = true;
                        break;
                    case 7:
                        _selected.page = new Views.view_about();
                        _selected.selected = true;
                        break;
                    case 8:
                        _selected.page = new Views.view_offline_data();
                        _selected.selected = true;
                        break;
                    case 9:
                        _selected.page = new Views.view_site_tools();
                        _selected.selected = true;
                        break;
                    case 10:
                        _selected.page = new Views.view_debug();
                        _selected.selected = true;
                        break;
                    case 11:
                        _selected.page = new Views.view_upgrade();
                        _selected.selected = true;
                        break;
                    case 12:
                        _selected.page = new Views.view_machine_income();
                        _selected.selected = true;
                        break;

                }
                if (_selected.type != 13)
                    main_frame.Navigate(_selected.page);
                else
                {
                    AppController.ShowDialog(new LorveTix.Views.view_new());
                }    
            }

        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left mouse button is not down, such
        /// as on a right click, so the exception is ignored.
        /// </summary>
        private void bdr_title_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
               
            try
            {
                this.DragMove();
            }
            catch 
            {
            }
        }

        private void bdr_close_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void bdr_maximise_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }

          
        }

        /// <summary>
        /// Launches the downloaded installer as the app closes. This is how a finished download
        /// gets installed, since Download_worker_RunWorkerCompleted closes the window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(System.IO.File.Exists(AppController.update_file))
            {
                System.Diagnostics.Process.Start(AppController.update_file);
            }
        }

        private void btn_later_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.bdr_update.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The IsBusy check keeps a second click from starting another download.
        /// </summary>
        private void btn_update_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                
            if(!download_worker.IsBusy)
            {
                AppController.main.main_progress_overlay.SetText("Downloading update...");
                AppController.main.main_progress_overlay.SetupBar(10);
                AppController.main.main_progress_overlay.Visibility = System.Windows.Visibility.Visible;
                download_worker.RunWorkerAsync();
            }
        }

        private void bdr_minimise_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            this.WindowState = System.Windows.WindowState.Minimized;


        }
        /// <summary>
        /// True closes the window, which makes Window_Closing start update.msi; false keeps the app
        /// open and shows an error.
        /// </summary>
        private void Download_worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            AppController.main.main_progress_overlay.Visibility = System.Windows.Visibility.Hidden;
            if((bool)e.Result)
            {
                AppController.main.Close();
            }
            else
            {
                AppController.ShowMessage(LorveTix.Components.message_overlay.ERROR,"An error occurred during the download, please try again.");
            }
        }

        private void Download_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = AppClasses.SoftwareUpdater.DownloadVersion();

        }
        /// <summary>
        /// Menu entry bound to lv_menu. Only selected raises PropertyChanged, and only when its
        /// value actually changes, so changes to name, page or type are not pushed to the list.
        /// </summary>
        public class menu_item : System.ComponentModel.INotifyPropertyChanged
        {
            private bool is_selected;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public string name { get; set; }
            public bool selected
            {
                get
                {
                    return is_selected;
                }

                set
                {
                    if(value != is_selected)
                    {
                        is_selected = value;
                        this.NotifyPropertyChanged("selected");
                    }
                }
            }
            public LorveTix.AppClasses.OPage page { get; set; }

            public int type { get; set; }

            /// <summary>
            /// Raises PropertyChanged for propName when at least one handler is subscribed.
            /// </summary>
            public void NotifyPropertyChanged(string propName)
            {

                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }

        }
    }
}

