/*
 * Shows and edits one machine record against the SOLVEREX service, running each remote call on one
 * of two BackgroundWorkers so the page stays responsive. Each button handler validates input,
 * stores an action code in function and calls ActivateSOLVEREX. That method checks authentication,
 * then runs type_worker if the SLU and retailer lists are not loaded yet, otherwise main_worker.
 * When type_worker finishes and function holds a code other than 9, it calls ActivateSOLVEREX
 * again, so the requested action runs after the lists arrive. main_worker reads the code copied
 * into running, and its completion handler updates current_machine and sets changed, which the
 * parent list page uses to refresh on close.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq;
using GARREVEL;
using LorveTix.Components;
using LorveTix.AppClasses;

namespace LorveTix.Views
{
    public partial class view_machine_details : OPage
    {
        /// <summary>
        /// Machine being shown; completion handlers update this object in place after each
        /// successful call.
        /// </summary>
        SOLVEREX_AWPMachine current_machine;
        /// <summary>
        /// Owning list page; btn_cancel_Click asks it to re-run its search when changed is set.
        /// </summary>
        view_machines parent;

        /// <summary>
        /// Runs the action chosen by running: create/update, SLU remove or connect, GBG enable or
        /// disable, SLU list refresh, or machine removal.
        /// </summary>
        private BackgroundWorker main_worker = null;
        /// <summary>
        /// Loads the SLU and retailer lists once; main_worker is only used after this has set
        /// loaded.
        /// </summary>
        private BackgroundWorker type_worker = null;

        /// <summary>
        /// Latest SLU list, written by both workers and filtered into cbx_slu when they complete.
        /// </summary>
        SOLVEREX_SLUResponse slu_response = null;
        /// <summary>
        /// Response of the last main_worker action other than 9; its statusMessage picks the
        /// failure text shown.
        /// </summary>
        SOLVEREX_PostResponse _response = null;
        SOLVEREX_SLUResponse _slu_response = null;
        /// <summary>
        /// Retailer list from type_worker; only bound to cbx_retailer when its statusCode is 0.
        /// </summary>
        SOLVEREX_RetailerResponse _retailers = null;

        /// <summary>
        /// function is the requested action code; running is its copy at dispatch, so the worker
        /// and its completion handler both switch on the code that actually started.
        /// </summary>
        int function, running;
        private string new_ref;
        private string slu_serial;
        private string notes;

        /// <summary>
        /// Set after any successful change so closing the page refreshes the parent's search.
        /// </summary>
        public bool changed;
        /// <summary>
        /// True once the retailer list has been bound; until then ActivateSOLVEREX runs type_worker
        /// instead of the requested action.
        /// </summary>
        public bool loaded;

        /// <summary>
        /// Values for the create/update calls; mac and site are read from the text boxes on each
        /// ActivateSOLVEREX call, retailer from the combo selection.
        /// </summary>
        private string mac;
        private string retailer;
        private string site;

        /// <summary>
        /// Both workers are built and wired here, so every later ActivateSOLVEREX call can use
        /// them.
        /// </summary>
        public view_machine_details(SOLVEREX_AWPMachine machine, view_machines page)
        {
            InitializeComponent();
            current_machine = machine;
            parent = page;

            main_worker = new BackgroundWorker();
            main_worker.DoWork += new DoWorkEventHandler(main_worker_DoWork);
            main_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(main_worker_RunWorkerCompleted);

            type_worker = new BackgroundWorker();
            type_worker.DoWork += new DoWorkEventHandler(type_worker_DoWork);
            type_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(type_worker_RunWorkerCompleted);
        }

        private void OPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ActivateSOLVEREX();
            SetView();

            tbx_name.Text = current_machine.machineDescription;
            tbx_manufacturer.Text = current_machine.awpManufacturer;
            tbx_serial.Text = current_machine.manufacturersAwpSerialNumber;
            tbx_slu.Text = current_machine.tpSluSerialNumber;
            tbx_ref.Text = current_machine.operatorMachineReference;
            tbx_mac.Text = current_machine.gbgMachineMacAddress;
            // A null note is replaced by an empty string so the text box and the notes field start
            // from the same value.
            if (current_machine.machineNotes == null) current_machine.machineNotes = "";
            tbx_notes.Text = current_machine.machineNotes;
            notes = current_machine.machineNotes;
            tbx_site.Text = current_machine.retailerSite;
        }

        /// <summary>
        /// Besides setting panel and button visibility, this sets function to 9 and calls
        /// ActivateSOLVEREX, so each call also requests the lists (first time) or an SLU list
        /// refresh.
        /// </summary>
        private void SetView()
        {
            function = 9;
            ActivateSOLVEREX();

            // Connected SLU (non-empty serial) shows the current-SLU panel; null or empty shows
            // the connect panel.
            if (current_machine.tpSluSerialNumber!=null && current_machine.tpSluSerialNumber.Length > 0)
            {
                sp_current.Visibility = Visibility.Visible;
                sp_slu.Visibility = Visibility.Collapsed;
            }
            else
            {
                sp_current.Visibility = Visibility.Collapsed;
                sp_slu.Visibility = Visibility.Visible;
            }

            // Status 0 labels the button Activate GBG; any other status labels it Update GBG.
            if (current_machine.gbgStatus == 0)
            {
                btn_update_gbg.Content = "Activate GBG";
            }
            else
            {
                btn_update_gbg.Content = "Update GBG";
            }
            // Status 4 shows only the disable button, below 4 shows both, above 4 hides both; e.g.
            // status 2 gives Update GBG plus disable, both visible.
            if (current_machine.gbgStatus == 4)
            {
                btn_update_gbg.Visibility = Visibility.Collapsed;
                btn_disable_gbg.Visibility = Visibility.Visible;
            }
            else if (current_machine.gbgStatus < 4)
            {
                btn_update_gbg.Visibility = Visibility.Visible;
                btn_disable_gbg.Visibility = Visibility.Visible;
            }
            else
            {
                btn_update_gbg.Visibility = Visibility.Collapsed;
                btn_disable_gbg.Visibility = Visibility.Collapsed;
            }

            tbx_gbg.Text = StatusDefinition.getDisplay(StatusDefinition.GBGStatus, current_machine.gbgStatus);
        }

        public void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (changed) parent.RunSearch();
            Close();
        }

        /// <summary>
        /// Result 1 means the SLU list came back with statusCode 0, 2 means another status, 0 means
        /// an exception; the retailer list does not affect the result.
        /// </summary>
        private void type_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;

            try
            {
                slu_response = AppController.SOLVEREX_Controller.GetSLUList();
                _retailers = AppController.SOLVEREX_Controller.GetRetailerList();

                if (slu_response.statusCode == 0)
                {
                    e.Result = 1;
                }
                else e.Result = 2;
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the list load, so controls are bound here rather than in
        /// DoWork.
        /// </summary>
        private void type_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = (int)e.Result;
            HideLoadingSplash();

            // loaded is only set when the retailer list succeeds, so a failed retailer load makes
            // the next ActivateSOLVEREX call retry type_worker.
            if (_retailers != null && _retailers.statusCode == 0)
            {
                cbx_retailer.ItemsSource = _retailers.payload;
                loaded = true;
            }

            // Preselects the machine's retailer when it has one, before any action reads the
            // selection.
            if (current_machine.retailerName != null)
            {
                cbx_retailer.SelectedValue = current_machine.retailerName;
            }

            if (result == 1)
            {
                // Keeps only SLU entries whose manufacturersAwpSerialNumber is null and sorts them
                // by SLU serial.
                IEnumerable<SOLVEREX_SLUData> query = slu_response.payload.Where(d => d.manufacturersAwpSerialNumber == null);
                cbx_slu.ItemsSource = query.OrderBy(i => i.tpSluSerialNumber);
                // Resumes an action a button requested while the lists were still loading; code 9
                // is skipped because the load already delivered the SLU list.
                if (loaded && function != 9) ActivateSOLVEREX();
            }
            else ShowMessage(message_overlay.ERROR, "An error occurred while loading the types list. Please try again", this);
            
        }

        /// <summary>
        /// Shared entry point for every remote action; it is async only for the Validate call, and
        /// the workers do the rest.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            mac = tbx_mac.Text;
            site = tbx_site.Text;

            bool _auth = true;
            // Without an authenticated session it validates first, showing a splash for the wait;
            // a false result shows the error at the end and starts nothing.
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                HideLoadingSplash();
            }

            if (_auth)
            {
                if(!loaded)
                {
                    // A click while either worker is busy starts nothing, and the request is
                    // dropped rather than queued.
                    if(!type_worker.IsBusy)
                    {
                        ShowLoadingSplash("Loading...");
                        type_worker.RunWorkerAsync();
                    }
                }
                else if (!main_worker.IsBusy)
                {
                    // The retailer token is taken from the current selection at dispatch time,
                    // empty when nothing is selected.
                    if (cbx_retailer.SelectedItem != null)
                        retailer = ((SOLVEREX_Retailer)cbx_retailer.SelectedItem).retailerToken;
                    else
                        retailer = "";

                    ShowLoadingSplash("Loading...");
                    // Copying function into running here keeps later clicks that change function
                    // from altering the action already in progress.
                    running = function;
                    main_worker.RunWorkerAsync();
                }                
            }
            else ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        /// <summary>
        /// Runs off the UI thread and uses only fields captured beforehand, never the controls.
        /// </summary>
        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;

            // Cleared so the failure branch of the completion handler cannot match the message of
            // an earlier response.
            _response = null;

            try
            {
                if (AppController.debug_mode)
                    AppController.debug_data.Add(new DebugData
                    {
                        Date = DateTime.Now,
                        Message = "Function: " + running.ToString()
                    });

                // A code with no case leaves _response null, so the status read below throws and
                // is caught, giving result 0.
                switch (running)
                {
                    case 0:
                        // Code 0 sends the new reference from new_ref; code 3 calls the same
                        // method with the stored reference so only notes, retailer, site and MAC
                        // change.
                        _response = AppController.SOLVEREX_Controller.CreateMachine(current_machine.manufacturersAwpSerialNumber,
                                                                            current_machine.machineTypeToken,
                                                                            new_ref, notes, retailer, site, mac, "");
                        break;
                    case 1:
                        _response = AppController.SOLVEREX_Controller.RemoveSLU(current_machine.tpSluSerialNumber,
                                                                            current_machine.manufacturersAwpSerialNumber,
                                                                            current_machine.machineTypeToken,
                                                                            current_machine.operatorMachineReference);
                        break;
                    case 2:
                        _response = AppController.SOLVEREX_Controller.ConnectSLU(slu_serial,
                                                                            current_machine.manufacturersAwpSerialNumber,
                                                                            current_machine.machineTypeToken,
                                                                            current_machine.operatorMachineReference);
                        break;
                    case 3:
                        _response = AppController.SOLVEREX_Controller.CreateMachine(current_machine.manufacturersAwpSerialNumber,
                                                                            current_machine.machineTypeToken,
                                                                            current_machine.operatorMachineReference,
                                                                            notes, retailer, site, mac, "");
                        break;
                    case 4:
                        // The final argument is false for code 4 and true for code 5 (the disable
                        // button).
                        _response = AppController.SOLVEREX_Controller.EnableGBG(current_machine.manufacturersAwpSerialNumber,
                                                                           current_machine.machineTypeToken,
                                                                           current_machine.operatorMachineReference,false);
                        break;
                    case 5:
                        _response = AppController.SOLVEREX_Controller.EnableGBG(current_machine.manufacturersAwpSerialNumber,
                                                                           current_machine.machineTypeToken,
                                                                           current_machine.operatorMachineReference, true);
                        break;
                    case 9:
                        slu_response = AppController.SOLVEREX_Controller.GetSLUList();
                        break;
                    case 10:
                        _response = AppController.SOLVEREX_Controller.RemoveMachine(current_machine.manufacturersAwpSerialNumber,
                                                                           current_machine.machineTypeToken);
                        break;
                        
                }

                // Code 9 reports through slu_response, every other code through _response, so the
                // status is read from the object that call filled.
                if (running == 9)
                {
                    if (AppController.debug_mode)
                    {
                        AppController.debug_data.Add(new DebugData
                        {
                            Date = DateTime.Now,
                            Message = slu_response.statusCode.ToString() + " - " +
                                        slu_response.statusMessage
                        });
                    }
                    if (slu_response.statusCode == 0)
                    {
                        e.Result = 1;
                    }
                    else e.Result = 2;
                }
                else
                {
                    if (AppController.debug_mode)
                    {
                        AppController.debug_data.Add(new DebugData
                        {
                            Date = DateTime.Now,
                            Message = _response.statusCode.ToString() + " - " +
                                        _response.statusMessage
                        });
                    }
                    if (_response.statusCode == 0)
                    {
                        e.Result = 1;
                    }
                    else e.Result = 2;
                }
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result 0 (exception) and 2 (non-zero status) both take the failure branch below.
            int result = (int)e.Result;

            HideLoadingSplash();

            if (result == 1)
            {
                switch (running)
                {
                    case 0:
                        ShowMessage(message_overlay.SUCCESS, "");
                        // The local machine object is updated only after the service accepts the
                        // change, so a failed call leaves the displayed record as it was.
                        current_machine.operatorMachineReference = new_ref;
                        changed = true;
                        break;
                    case 1:
                        ShowMessage(message_overlay.SUCCESS, "");
                        // Clearing the serial makes SetView switch to the connect panel, and
                        // SetView also requests an SLU refresh.
                        current_machine.tpSluSerialNumber = null;
                        SetView();
                        changed = true;
                        break;
                    case 2:
                        ShowMessage(message_overlay.SUCCESS, "");
                        current_machine.tpSluSerialNumber = slu_serial;
                        tbx_slu.Text = slu_serial;
                        changed = true;
                        SetView();
                        break;
                    case 3:
                        ShowMessage(message_overlay.SUCCESS, "");
                        current_machine.machineNotes = notes;
                        SetView();
                        changed = true;
                        break;
                    case 4:
                    case 5:
                        ShowMessage(message_overlay.SUCCESS, "");
                        // Code 5 stores notAuthorised, code 4 grantedAuthorisation.
                        current_machine.initialRegistrationAuthorisationState = running == 5 ? "notAuthorised" : "grantedAuthorisation";
                        SetView();
                        changed = true;
                        break;
                    case 9:
                        // Same filter as the initial load but without sorting by serial.
                        IEnumerable<SOLVEREX_SLUData> query = slu_response.payload.Where(d => d.manufacturersAwpSerialNumber == null);
                        cbx_slu.ItemsSource = query;
                        break;
                    case 10:
                        changed = true;
                        ShowMessage(message_overlay.SUCCESS, "", this);
                        break;
                    default:
                        ShowMessage(message_overlay.SUCCESS, "");
                        changed = true;
                        break;
                }
            }
            else
            {
                // One service message is matched by substring and shown as information; any other
                // failure, including no response, gets the generic error.
                if (_response != null && _response.statusMessage != null &&
                    _response.statusMessage.Contains("This games machine is not currently requesting authorisation"))
                {
                    ShowMessage(message_overlay.INFORMATION, "This games machine is not currently requesting authorisation, once it does you will be able to accept the activation.");
                }
                else ShowMessage(message_overlay.ERROR, "An error occurred processing your request, please try again.");
            }
            
        }

        /// <summary>
        /// The reference must differ from the stored one and be non-empty; e.g. stored A12 with A12
        /// typed shows information, an empty box shows a required message.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            if (tbx_ref.Text != current_machine.operatorMachineReference)
            {
                if (tbx_ref.Text.Length > 0)
                {
                    function = 0;
                    new_ref = tbx_ref.Text;
                    notes = tbx_notes.Text;
                    if (cbx_retailer.SelectedItem != null)
                        retailer = ((SOLVEREX_Retailer)cbx_retailer.SelectedItem).retailerToken;
                    else
                        retailer = "";
                    ActivateSOLVEREX();
                }
                else ShowMessage(message_overlay.REQUIRED, "The reference cannot be blank.");
            }
            else ShowMessage(message_overlay.INFORMATION, "The reference entered is the same as the current operator ref for this machine.");
        }

        /// <summary>
        /// A retailer selection is required here; its token is read later in ActivateSOLVEREX.
        /// </summary>
        private void btn_update_notes_Click(object sender, RoutedEventArgs e)
        {
            if(cbx_retailer.SelectedItem == null)
            {
                ShowMessage(message_overlay.REQUIRED, "Please select an appropriate retailer");
            }
            else
            {
                function = 3;  
                notes = tbx_notes.Text;
                ActivateSOLVEREX();
            }            
        }

        private void btn_disable_gbg_Click(object sender, RoutedEventArgs e)
        {
            // Declining the confirmation returns before function is changed.
            if (!ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to disable this GBG activation"))
            {
                return;
            }
            function = 5;
            ActivateSOLVEREX();
        }

        private void btn_remove_machine_Click(object sender, RoutedEventArgs e)
        {
            if (ShowQuestion(question_overlay.CONFIRM, "Are you sure you wish to remove this machine, this cannot be undone?"))
            {
                function = 10;
                ActivateSOLVEREX();
            }
        }

        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives this page and the shared machine object.
            ShowDialog(new update_machine_base(current_machine, this));
        }

        private void btn_update_gbg_Click(object sender, RoutedEventArgs e)
        {
            function = 4;
            ActivateSOLVEREX();
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            // Free-trial stores get a notice instead of the SLU removal.
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
            }
            else
            {
                function = 1;
                ActivateSOLVEREX();
            }
                
        }

        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                ShowMessage(message_overlay.FREE, "");
            }
            else if (cbx_slu.SelectedItem != null)
            {
                // The serial is captured before dispatch, so the worker and the completion handler
                // use the same value even if the selection changes.
                slu_serial = ((SOLVEREX_SLUData)cbx_slu.SelectedItem).tpSluSerialNumber;
                function = 2;
                ActivateSOLVEREX();
            }
            else ShowMessage(message_overlay.REQUIRED, "Select the SLU serial to connect");
        }
    }
}
