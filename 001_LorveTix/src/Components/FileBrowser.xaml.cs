/*
 * Provides a page-based picker for files, folders or a save location. The constructor chosen sets
 * the mode: the result goes either to a target TextBox or to a callback, plain files are either
 * listed or hidden, and save mode appends an extension to a typed name. On load, InitialLoad lists
 * the drives and the link pane (Desktop, Documents and Favorites subfolders), then reopens
 * AppController.LastBrowseFolder. Selecting, double-clicking, going to the parent or dropping a
 * file all call LoadDirectory, which refills the shared CurrentDirectory collection and resolves
 * shell shortcuts through Shell32. LastPath, SelectionPath and SelectedItem are kept in step by
 * these handlers, and btn_select_Click validates them and delivers the result.
 */
using LorveTix.AppClasses;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Shapes;

namespace LorveTix.Components
{
    /// <summary>
    /// Interaction logic for FileBrowser.xaml
    /// </summary>
    public partial class FileBrowser : OPage
    {

        /// <summary>
        /// Callback for folder or file selection; set by the FolderSelect constructors and invoked
        /// when no save_select is present.
        /// </summary>
        FolderSelect browse_select;
        /// <summary>
        /// Callback for the save or extension constructor; when it is set, btn_select_Click prefers
        /// it over browse_select.
        /// </summary>
        FileSelect save_select;
        /// <summary>
        /// When false, plain files are not listed (shortcuts still are) and Select requires a
        /// folder.
        /// </summary>
        bool ShowFiles;
        /// <summary>
        /// Folder currently shown; used for parent navigation, kept as the save folder, and
        /// persisted as the last browse folder.
        /// </summary>
        string LastPath;
        /// <summary>
        /// Path handed back on Select; in save mode it stays a folder, and the file name comes from
        /// tbx_Path.
        /// </summary>
        string SelectionPath;
        BrowseItem SelectedItem;
        /// <summary>
        /// In save mode tbx_Path holds the typed file name, so navigation and selection leave its
        /// text alone.
        /// </summary>
        bool IsSave;
        bool  UsesCallback;
        /// <summary>
        /// Extension without its leading dot, such as "csv"; an empty value disables filtering.
        /// </summary>
        public string Extension;



        /// <summary>
        /// Lists files and writes the chosen path into TextboxTarget instead of calling back.
        /// </summary>
        public FileBrowser(TextBox TextboxTarget)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            ShowFiles = true;
            TargetTextBox = TextboxTarget;
            lbl_Header.Content = "Browse ";
            Extension = "";
        }

        public FileBrowser(FolderSelect BrowseCallBack)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            ShowFiles = true;
            UsesCallback = true;
            browse_select = BrowseCallBack;
            lbl_Header.Content = "Browse ";
            Extension = "";
        }

        /// <summary>
        /// Passing true for SelectDirectory hides plain files, so only a folder can be chosen.
        /// </summary>
        public FileBrowser(FolderSelect BrowseCallBack, bool SelectDirectory)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            ShowFiles = !SelectDirectory;
            UsesCallback = true;
            browse_select = BrowseCallBack;
            lbl_Header.Content = "Browse ";
            Extension = "";
        }

        public FileBrowser(FileSelect SaveCallBack, bool isSave, string FileExtension)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            ShowFiles = true;
            UsesCallback = true;
            IsSave = isSave;
            // The path box is editable only in save mode, where the user types a file name.
            tbx_Path.IsReadOnly = !isSave;
            save_select = SaveCallBack;
            Extension = FileExtension;
            lbl_Header.Content = "Browse ";
        }

        public FileBrowser(TextBox TextboxTarget, bool IsFolderBrowser)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            // ShowFiles is false whatever IsFolderBrowser holds, so only folders and shortcuts are
            // listed.
            ShowFiles = false;
            TargetTextBox = TextboxTarget;
            lbl_Header.Content = "Browse ";
            Extension = "";

        }

        public FileBrowser(TextBox TextboxTarget, bool SaveDialog, string FileExtension)
        {
            InitializeComponent();
            CurrentDirectory = new ObservableCollection<BrowseItem>();
            // Files are not listed here, but on Select the Extension is appended to the typed name
            // and the full path goes to the text box.
            ShowFiles = false;
            IsSave = SaveDialog;
            Extension = FileExtension;
            tbx_Path.IsReadOnly = false;
            TargetTextBox = TextboxTarget;
            lbl_Header.Content = "Browse ";
        }
        
        /// <summary>
        /// Shows the "This computer" level by refilling the existing CurrentDirectory with drives
        /// and building a new CurrentLinks for the link pane.
        /// </summary>
        public void InitialLoad()
        {
            string[] drives = Directory.GetLogicalDrives();
            CurrentDirectory.Clear();
            

            CurrentLinks = new ObservableCollection<BrowseItem>();
            string _desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            CurrentLinks.Add(new BrowseItem() { Name = "Desktop", Path = _desktop, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_desktop.png" });
            String _myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            CurrentLinks.Add(new BrowseItem() { Name = "My Documents", Path = _myDocuments, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_folder.png" });

            foreach ( string drive in drives) {
                DirectoryInfo di = new DirectoryInfo(drive);
                CurrentDirectory.Add(new BrowseItem() { Name = di.Name, Path = drive, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_storage.png" });
            }

            DirectoryView.ItemsSource = CurrentDirectory;
            lbl_Header.Content = "Browse: This computer";

            String favoritesPath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            // GetFolderPath returns an empty string when the Favorites folder is not available, so
            // links are added only when a path exists; only its subfolders become links.
            if (favoritesPath.Length > 0)
            {
                String[] favs = Directory.GetDirectories(favoritesPath);
                foreach (string fav in favs)
                {
                    DirectoryInfo fv = new DirectoryInfo(fav);
                    CurrentLinks.Add(new BrowseItem() { Name = fv.Name, Path = fav, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_fav.png" });
                }
            }

            LinksView.ItemsSource = CurrentLinks;
        }

        /// <summary>
        /// Shows one folder: it updates the header and paths, then lists the non-hidden subfolders
        /// followed by the files that pass the shortcut and extension rules.
        /// </summary>
        public void LoadDirectory(string Path)
        {
            DirectoryInfo folder = new DirectoryInfo(Path);
            // A new DirectoryInfo is never null, so the header is always set, even for a path that
            // does not exist.
            if ( folder != null) {
                lbl_Header.Content = "Browse: " + folder.Name;
            }

            LastPath = Path;
            // In save mode the text box keeps the user's typed file name instead of the folder
            // path.
            if (!IsSave)
            {
                tbx_Path.Text = Path;
            }
            SelectionPath = Path;

            string[] dirs = new string[0] ;
            // A folder that cannot be read (access denied, missing) yields an empty list instead
            // of an exception.
            try { dirs = Directory.GetDirectories(Path); }
            catch (Exception) { }

            CurrentDirectory.Clear();

            foreach ( string dir in dirs ) {
                DirectoryInfo di = new DirectoryInfo(dir);
                // Hidden subfolders are skipped; only visible ones are added.
                if ((di.Attributes.HasFlag(FileAttributes.Hidden)))
                {}
                else CurrentDirectory.Add(new BrowseItem() { Name = di.Name, Path = dir, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_folder.png" });
            }

            string[] files = new string[0];
            try { files = Directory.GetFiles(Path); }
            catch { }

            
            foreach (string file in files)
            {
                // Any file whose inspection throws is skipped, and the loop carries on with the
                // rest.
                try
                {
                    FileInfo fi = new FileInfo(file);
                    // Shortcuts are listed whatever ShowFiles and Extension hold. A shortcut to a
                    // folder becomes a directory item, so double-clicking enters the target; a
                    // file target keeps the shortcut's name but uses the target's full path.
                    if ( IsShortcut(file))
                    {
                        string target = this.ResolveShortcut(file);
                        // Skips the empty string returned when resolving fails, and any target of
                        // two characters or fewer.
                        if (target.Length > 2)
                        {
                            FileInfo targetInfo = new FileInfo(target);
                            if (!Directory.Exists(target))
                            {
                                CurrentDirectory.Add(new BrowseItem() { Name = fi.Name, Path = targetInfo.FullName, IsDirectory = false, Image = "/SOLVEREX Panel;component/Images/blue_file.png" });
                            }
                            else CurrentDirectory.Add(new BrowseItem() { Name = fi.Name, Path = target, IsDirectory = true, Image = "/SOLVEREX Panel;component/Images/blue_folder.png" });
                        }

                    }
                    else if ( ShowFiles ) {

                        if ( Extension.Length > 0)
                        {
                            // Both sides are lowercased and fi.Extension includes the dot, so
                            // "Report.CSV" matches an Extension of "csv".
                            if (fi.Extension.ToLower() == "." + Extension.ToLower())
                                CurrentDirectory.Add(new BrowseItem() { Name = fi.Name, Path = file, IsDirectory = false, Image = "/SOLVEREX Panel;component/Images/blue_file.png" });
                        }
                        else CurrentDirectory.Add(new BrowseItem() { Name = fi.Name, Path = file, IsDirectory = false, Image = "/SOLVEREX Panel;component/Images/blue_file.png" });
                        
                    }
                }
                catch { }
                
            }

            DirectoryView.ItemsSource = CurrentDirectory;
        }


        public class BrowseItem {
            public string Name { get; set; }
            public string Path { get; set; }
            public string Image { get; set; }
            public bool IsDirectory { get; set; }
        }

        public delegate void FileSelect(string file);
        public delegate void FolderSelect(string file);

        private TextBox TargetTextBox;
        private bool AllowFileDrop;

        string img_folder;
        string img_storage;
        string img_desktop;
        string img_fav;
        string img_file;
       

        /// <summary>
        /// Items in the main pane; the instance is reused and cleared on each load, so
        /// DirectoryView stays bound to it.
        /// </summary>
        private ObservableCollection<BrowseItem> CurrentDirectory;
        private ObservableCollection<BrowseItem> CurrentLinks;
        
        /// <summary>
        /// Asks the Windows shell, through Shell32 COM, whether the item is a link; any exception,
        /// or an item the shell cannot parse, gives false.
        /// </summary>
        private bool IsShortcut(string path)
        {
            try
            {
                string wDir = System.IO.Path.GetDirectoryName(path);
                string lnk = System.IO.Path.GetFileName(path);
                Shell32.Shell shell = new Shell32.Shell();
                Shell32.Folder folder = shell.NameSpace(wDir);
                Shell32.FolderItem folderItem = folder.ParseName(lnk);
                if (folderItem != null)
                {
                    return folderItem.IsLink;
                }
                else return false;
            }
            catch { return false; }

        }

        /// <summary>
        /// Returns the shell link's target path, or "" when any step throws, including the cast
        /// when the item is not a link.
        /// </summary>
        private string ResolveShortcut(string path)
        {
            try
            {
                string wDir = System.IO.Path.GetDirectoryName(path);
                string lnk = System.IO.Path.GetFileName(path);
                Shell32.Shell shell = new Shell32.Shell();
                Shell32.Folder folder = shell.NameSpace(wDir);
                Shell32.FolderItem folderItem = folder.ParseName(lnk);
                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                return link.Path;
            }
            catch (Exception) { return ""; }
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            // InitialLoad runs first so CurrentLinks exists before the loop below searches it for
            // a link matching the reopened folder.
            InitialLoad();
            if (AppController.LastBrowseFolder != null)
            {
                if (AppController.LastBrowseFolder.Length > 0)
                {
                    LastPath = AppController.LastBrowseFolder;
                    LoadDirectory(LastPath);
                    SelectionPath = LastPath;

                    foreach (BrowseItem fav in CurrentLinks)
                    {
                        if (fav.Path == LastPath)
                        {
                            SelectedItem = fav;
                            break;
                        }
                    }
                }
                else { }            
            }
        }

        /// <summary>
        /// Opens the folder that holds the first dropped item and, when files are listed, selects
        /// that item by full-path match; dropping a folder therefore opens its parent.
        /// </summary>
        private void DirectoryView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                try
                {
                    FileInfo fi = new FileInfo(files[0]);
                    DirectoryInfo folder = fi.Directory;
                    if (folder != null)
                    {
                        LoadDirectory(folder.FullName);
                    }

                    if (ShowFiles)
                    {
                        foreach (BrowseItem browse in DirectoryView.Items)
                        {
                            if (browse.Path == fi.FullName)
                            {
                                DirectoryView.SelectedItem = browse;
                                break;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        private void DirectoryView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DirectoryView.SelectedItem != null)
            {
                BrowseItem item = (BrowseItem)DirectoryView.SelectedItem;
                SelectedItem = item;
                if ( !IsSave) tbx_Path.Text = item.Path;
                // In save mode, clicking a file keeps SelectionPath on the current folder; for
                // example, with LastPath C:\Data, clicking C:\Data\a.csv leaves SelectionPath as
                // C:\Data.
                SelectionPath = (IsSave && !item.IsDirectory) ? LastPath : item.Path;
            }
        }

        private void LinksView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LinksView.SelectedItem != null)
            {
                BrowseItem item = (BrowseItem)LinksView.SelectedItem;
                SelectedItem = item;
                if (!IsSave) tbx_Path.Text = item.Path;
                // Choosing a folder link navigates at once; the double-click handler below does
                // the same.
                SelectionPath = item.Path;
                if (item.IsDirectory)
                {
                    LoadDirectory(item.Path);
                }
            }
        }

        private void LinksView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LinksView.SelectedItem != null)
            {
                BrowseItem item = (BrowseItem)LinksView.SelectedItem;
                if (item.IsDirectory)
                {
                    LoadDirectory(item.Path);
                }
            }
        }

        private void DirectoryView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DirectoryView.SelectedItem != null)
            {
                BrowseItem item = (BrowseItem)DirectoryView.SelectedItem;
                if (item.IsDirectory)
                {
                    LoadDirectory(item.Path);
                }
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void img_parent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // LastPath is null until a folder has been opened. From C:\Data this goes to C:\, and
            // from a drive root, where Parent is null, it returns to the drive list.
            if (LastPath != null)
            {
                if (LastPath.Length > 0)
                {
                    DirectoryInfo di = new DirectoryInfo(LastPath);
                    if (di.Parent != null)
                    {
                        LoadDirectory(di.Parent.FullName);
                    }
                    else InitialLoad();
                }
            }
        }

        private void btn_select_Click(object sender, RoutedEventArgs e)
        {
            if ( SelectionPath == null ) ShowMessage(message_overlay.ERROR, "Please select a valid save location."); 
            else if (SelectionPath.Length < 1) 
                ShowMessage(message_overlay.ERROR, "Please select a valid save location.");
            else
            {
                // The current folder is stored and the settings are saved before the result is
                // delivered, so the next browser opens here.
                AppController.LastBrowseFolder = LastPath;
                Properties.Settings.Default.Save();
                if (!IsSave )
                {
                    if(ShowFiles)
                    {
                        // In file mode a non-directory item must be selected; choosing a folder or
                        // nothing shows "Select a file".
                        if ( SelectedItem != null ) {
                            if (SelectedItem.IsDirectory) ShowMessage(message_overlay.REQUIRED, "Select a file");
                            else {
                                if (UsesCallback)
                                {
                                    // save_select takes precedence when set; otherwise
                                    // browse_select receives the path.
                                    if (save_select != null) save_select(SelectionPath);
                                    else browse_select(SelectionPath);
                                }
                                else TargetTextBox.Text = SelectionPath;
                                Close();
                            }
                        } else ShowMessage(message_overlay.REQUIRED, "Select a file");
                        
                    }
                    else 
                    {
                        if ( SelectedItem != null)
                        {
                            // In folder mode the selected item must be a directory.
                            if (!SelectedItem.IsDirectory) ShowMessage(message_overlay.REQUIRED, "Select a folder");
                            else {
                                if (UsesCallback)
                                {
                                    browse_select(SelectionPath);
                                }
                                else TargetTextBox.Text = SelectionPath;
                                Close();
                            }
                        } else ShowMessage(message_overlay.REQUIRED, "Select a folder");                   
                    }
                }
                else
                {
                    if ( tbx_Path.Text.Length > 0)
                    {
                        DirectoryInfo di = new DirectoryInfo(SelectionPath);
                        // Strips a typed extension so it is not doubled. "report.CSV" with
                        // Extension "csv" becomes "report", then SelectionPath C:\Data yields
                        // C:\Data\report.csv; typing just "report" gives the same path.
                        string name = tbx_Path.Text.EndsWith("." + Extension, StringComparison.OrdinalIgnoreCase) ? tbx_Path.Text.Substring(0, tbx_Path.Text.Length - Extension.Length - 1) : tbx_Path.Text;
                        if (UsesCallback)
                        {
                            save_select(di.FullName + "\\" + name + "." + Extension);
                        }
                        else TargetTextBox.Text = di.FullName + "\\" + name + "." + Extension;
                        Close();
                    }
                    else ShowMessage(message_overlay.REQUIRED, "Please enter a file name");                   
                }
            }
        }
    }
}
