/*
 * Base WPF page that lays message, question, loading and dialog overlays over its own root grid
 * and offers helpers to show them. The overlays are built on the first Loaded event, so the Show,
 * Hide and Update helpers only work once the page has loaded. A page is hosted either in another
 * page's dialog overlay, tracked through ParentOverlay, or in an OWindow, tracked through
 * v_ParentWindow, and Close acts on whichever is set. When EnableResize is on, the page follows
 * the hosting overlay's size through a SizeChanged handler that the ParentOverlay setter attaches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorveTix.Components;

namespace LorveTix.AppClasses
{
    public class OPage : Page
    {

        public int Changes = 0;

        public DialogOverlay v_DialogOverlay;
        message_overlay v_Message_Overlay;
        question_overlay v_QuestionDialog;
        public LoadingOverlay v_LoadingOverlay;

        /// <summary>
        /// Set by the OWindow constructor; Close falls back to closing this window when the page
        /// has no parent overlay.
        /// </summary>
        public OWindow v_ParentWindow;

        /// <summary>
        /// Last page passed to either ShowDialog overload, handed back by GetDialogPage.
        /// </summary>
        OPage v_CurrentChildPage;

        /// <summary>
        /// One delegate instance is kept for the page's lifetime because removing a handler with -=
        /// only works with a delegate equal to the one added.
        /// </summary>
        SizeChangedEventHandler v_ResizeEvent;

        bool v_ShowFilters;

        public bool EnableResize;

        DialogOverlay v_ParentOverlay;

        public DialogOverlay ParentOverlay
        {
            get { return v_ParentOverlay; }
            set
            {
                // The previous overlay is remembered so the handler can be detached from it when
                // the property is cleared to null.
                DialogOverlay v_OldOverlay = v_ParentOverlay;
                v_ParentOverlay = value;
                if (v_ParentOverlay != null)
                {
                    try
                    {
                        v_ParentOverlay.SizeChanged += v_ResizeEvent;
                    }
                    catch
                    {

                    }
                }
                else
                {
                    try
                    {
                        // When there was no previous overlay this dereferences null, and the empty
                        // catch absorbs that exception.
                        v_OldOverlay.SizeChanged -= v_ResizeEvent;
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// The overlay fields are null until CreateOverlays runs on Loaded, so these helpers throw
        /// if called earlier.
        /// </summary>
        public void ShowMessage(String Header, String Message)
        {
            v_Message_Overlay.Show(Header, Message);
        }

        public void ShowMessage(String Header, String Message, OPage page)
        {
            v_Message_Overlay.Show(Header, Message, page);
        }

        public void ShowMessage(String Message)
        {
            v_Message_Overlay.Show(Message);
        }

        public bool ShowFilters
        {
            get { return v_ShowFilters; }
            set
            {
                v_ShowFilters = value;
            }
        }

        public void ShowLoadingSplash()
        {
            v_LoadingOverlay.Show("Loading, please wait..");
        }

        public void ShowLoadingSplash(String Message)
        {
            v_LoadingOverlay.Show(Message);
        }

        public void UpdateLoadingSplash(String Message)
        {
            // The label is updated through Dispatcher.BeginInvoke so the method can be called from
            // a worker thread; the change is queued on the page's UI thread and applied later.
            SimpleDelegate d = delegate ()
            {
                v_LoadingOverlay.lbl_message.Content = Message;
            };
            Dispatcher.BeginInvoke(d);
        }

        public void HideLoadingSplash()
        {
            v_LoadingOverlay.Hide();
        }

        /// <summary>
        /// Returns whatever answer the question overlay reports back.
        /// </summary>
        public bool ShowQuestion(String Header, String Message)
        {
            return v_QuestionDialog.Show(Header, Message);
        }

        public bool ShowQuestion(String Message)
        {
            return v_QuestionDialog.Show(question_overlay.CONFIRM, Message);
        }

        public void ShowDialog(OPage Page)
        {
            ShowDialog(Page, false, false);
        }

        /// <summary>
        /// Records the child page so GetDialogPage can return it, and stores Resize in this page's
        /// own EnableResize field.
        /// </summary>
        public void ShowDialog(OPage Page, Boolean EnablePopout, Boolean Resize)
        {
            
            v_CurrentChildPage = Page;

            EnableResize = Resize;

            v_DialogOverlay.ShowDialog(Page, EnablePopout, Resize);

        }

        /// <summary>
        /// Unlike the three-argument overload, this leaves this page's EnableResize unchanged and
        /// always passes false for popout.
        /// </summary>
        public void ShowDialog(OPage Page, Boolean Resize)
        {

            v_CurrentChildPage = Page;

            v_DialogOverlay.ShowDialog(Page,false, Resize);

        }

        public OPage GetDialogPage()
        {
            return v_CurrentChildPage;
        }

        public void Close()
        {
            
            // A page shown inside an overlay closes that overlay and detaches its resize handler;
            // a page in its own OWindow closes the window instead; with neither set, only the
            // collection below runs.
            if (v_ParentOverlay != null)
            {

                v_ParentOverlay.Close();
               
                try
                {
                    v_ParentOverlay.SizeChanged -= v_ResizeEvent;
                }
                catch
                {

                }
                
            }
            else
            {
                if (v_ParentWindow != null)
                {
                    v_ParentWindow.Close();
                }
            }
            // Forces a full garbage collection after every close.
            GC.Collect();
        }

        /// <summary>
        /// Rather than closing, shows the given page in the overlay that hosts this one; without a
        /// parent overlay nothing is shown.
        /// </summary>
        public void Close(OPage page)
        {
            if (v_ParentOverlay != null)
            {
                v_ParentOverlay.ShowDialog(page);
            }
            else
            {
                
            }
            GC.Collect();
        }

        public String PageName;

        public SolidColorBrush TextColour;

        public OPage()
        {
            Loaded += OPage_Loaded;
            Unloaded += OPage_Unloaded;
            PageName = "";
            v_ResizeEvent = new SizeChangedEventHandler(OverlayResize);
            // FindResource throws if no resource with this key is reachable, so constructing a
            // page requires the brush to be defined in application or theme resources.
            TextColour = (SolidColorBrush)FindResource("ControlTextBrush");
            // Resource references are dynamic, so background and text colours follow later changes
            // to these resources.
            SetResourceReference(BackgroundProperty, "PageBrush");
            SetResourceReference(ForegroundProperty, "TextBrush");

            Changes = 0;
        }

        private void OPage_Unloaded(Object sender, RoutedEventArgs e)
        {
   
        }

        bool v_IsLoaded;

        private void OPage_Loaded(Object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when a page is re-added to the visual tree; the flag keeps the
            // overlays from being created and added a second time.
            if (!v_IsLoaded)
                CreateOverlays();

            if (EnableResize)
                ReSize();
          
        }

        public bool RoundedEdging;

        private void CreateOverlays()
        {

            // The page's Content must be a Grid, otherwise this cast throws on first load.
            Grid v_contents = (Grid)Content;

            //create the message_overlay//////////////////////////////////////////////////

            v_Message_Overlay = new message_overlay();
            // A margin of -1 pushes each overlay one pixel past the grid's edges on every side.
            v_Message_Overlay.Margin = new Thickness(-1);
            v_Message_Overlay.Visibility = Visibility.Collapsed;

            //create the questiondialog overlay///////////////////////////////////////////

            v_QuestionDialog = new question_overlay();
            v_QuestionDialog.Margin = new Thickness(-1);
            v_QuestionDialog.Visibility = Visibility.Collapsed;

            //create the loadingsplash overlay////////////////////////////////////////////

            v_LoadingOverlay = new LoadingOverlay();
            v_LoadingOverlay.Margin = new Thickness(-1);
            v_LoadingOverlay.Visibility = Visibility.Collapsed;

            //create the dialog overlay///////////////////////////////////////////////////

            v_DialogOverlay = new DialogOverlay();
            v_DialogOverlay.Margin = new Thickness(-1);
            v_DialogOverlay.Visibility = Visibility.Collapsed;

            // Spanning every defined row and column makes each overlay cover the whole grid; a
            // grid without definitions has a single cell, so no span is needed.
            int rowcount = v_contents.RowDefinitions.Count;
            int columncount = v_contents.ColumnDefinitions.Count;

            if(columncount > 0)
            {
                Grid.SetColumnSpan(v_Message_Overlay, columncount);
                Grid.SetColumnSpan(v_QuestionDialog, columncount);
                Grid.SetColumnSpan(v_LoadingOverlay, columncount);
                Grid.SetColumnSpan(v_DialogOverlay, columncount);
            }

            if(rowcount > 0)
            {
                Grid.SetRowSpan(v_Message_Overlay, rowcount);
                Grid.SetRowSpan(v_QuestionDialog, rowcount);
                Grid.SetRowSpan(v_LoadingOverlay, rowcount);
                Grid.SetRowSpan(v_DialogOverlay, rowcount);
            }//add all of the overlays to the main grid.///////////////////////////////
            
            // Children added later draw on top, so the message overlay sits above the dialog
            // overlay, which sits above the loading and question overlays.
            v_contents.Children.Add(v_QuestionDialog);
            v_contents.Children.Add(v_LoadingOverlay);
            v_contents.Children.Add(v_DialogOverlay);
            v_contents.Children.Add(v_Message_Overlay);
            

            v_IsLoaded = true;
        }

        private void OverlayResize(Object sender, SizeChangedEventArgs e)
        {
            ReSize();
        }

        public void ReSize()
        {
            // Keeps an 80-pixel border inside the overlay but never goes below the minimum size:
            // an overlay 600 wide with MinWidth 400 gives width 520, while one 450 wide gives 400
            // because 450 is less than 480.
            if(EnableResize && v_ParentOverlay != null)
            {
                if (v_ParentOverlay.ActualWidth >= MinWidth + 80)
                {
                    this.Width = v_ParentOverlay.ActualWidth - 80;
                    
                }else
                {
                    this.Width = MinWidth;
                }
                if (v_ParentOverlay.ActualHeight >= MinHeight + 80)
                {
                    this.Height = v_ParentOverlay.ActualHeight - 80;
                    
                }
                else
                {
                    this.Height = MinHeight;
                }
            }
        }

        public String ReportOptions;

        public delegate void SimpleDelegate();

        public Object PageParameter;
    }
}
