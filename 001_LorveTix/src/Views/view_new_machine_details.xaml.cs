/*
 * Shows one machine's record, keeps a working copy of its editable values in fields, and sends
 * each operator action to the SOLVEREX controller on a background worker. Every button sets an
 * operation code in function and then calls ActivateSOLVEREX. ActivateSOLVEREX checks the session, runs
 * type_worker to load the SLU and retailer lists the first time, and runs main_worker for every
 * later request. main_worker_DoWork picks the call from running, the code function held when
 * main_worker started, and reports 0 for an exception, 1
 * for status code 0 and 2 otherwise. main_worker_RunWorkerCompleted writes the change into
 * current_machine and sets changed, while SetView redraws the panels and queues an SLU list
 * refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using GARREVEL;
using System.Linq;
using LorveTix.AppClasses;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_new_machine_details.xaml
    /// </summary>
    public partial class view_NEW_machine_details : OPage
    {
        /// <summary>
        /// The record shown and edited; successful requests write their new values back into this
        /// same object.
        /// </summary>
        SOLVEREX_AWPMachine
            current_machine;
        /// <summary>
        /// List page that is asked to rerun its search on close when anything changed.
        /// </summary>
        view_machines
            parent;
        /// <summary>
        /// type_worker loads the lookup lists once; main_worker runs every request chosen by
        /// function.
        /// </summary>
        BackgroundWorker
            main_worker, type_worker;
        /// <summary>
        /// Latest SLU list, filled by type_worker and by operation 9.
        /// </summary>
        SOLVEREX_SLUResponse
            slu_response;
        /// <summary>
        /// Response of the last main_worker request other than 9; it is reset to null at the start
        /// of each run, so the failure path never reads a stale message.
        /// </summary>
        SOLVEREX_PostResponse
            _response;

        /// <summary>
        /// Operation code for the next request: 0 full update, 1 remove SLU, 2 connect SLU, 3 notes
        /// update, 4 and 5 GBG requests, 9 SLU list refresh, 10 remove machine. It must be set
        /// before ActivateSOLVEREX is called; running keeps the code of the request main_worker runs.
        /// </summary>
        int function, running;
        /// <summary>
        /// Prices sent with operation 0; null when the price panel is hidden or the entered number
        /// is not above zero.
        /// </summary>
        int? pop, cpop;
        /// <summary>
        /// Form values captured on the UI thread before a request, so the worker thread never reads
        /// the controls.
        /// </summary>
        string
            new_ref, slu_serial, notes,
            sys_link;
        /// <summary>
        /// changed makes closing the page refresh the parent list; loaded turns true only once the
        /// retailer list has loaded, and until then ActivateSOLVEREX reloads the lists instead of
        /// running main_worker.
        /// </summary>
        public bool
            changed, loaded;

        string
            mac;
        /// <summary>
        /// Token of the selected retailer, or an empty string when none is selected.
        /// </summary>
        string
            retailer;
        string
            site;
        SOLVEREX_SLUResponse
            _slu_response;
        SOLVEREX_RetailerResponse
            _retailers;

        /// <summary>
        /// Keeps the machine and parent page and wires both workers; no request starts here.
        /// </summary>
        public view_NEW_machine_details(SOLVEREX_AWPMachine machine, view_machines page)
        {
            InitializeComponent();
            current_machine = machine;
            parent = page;
            sys_link = "";

            main_worker = new BackgroundWorker();
            main_worker.DoWork += new DoWorkEventHandler(main_worker_DoWork);
            main_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(main_worker_RunWorkerCompleted);
            type_worker = new BackgroundWorker();
            type_worker.DoWork += new DoWorkEventHandler(type_worker_DoWork);
            type_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(type_worker_RunWorkerCompleted);
        }

        /// <summary>
        /// ActivateSOLVEREX and SetView run before the form is filled, so the list load starts at once;
        /// SetView's own ActivateSOLVEREX call is skipped while type_worker is still busy.
        /// </summary>
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            ActivateSOLVEREX();
            SetView();

            tbx_name.Text = current_machine.machineDescription;
            tbx_manufacturer.Text = current_machine.awpManufacturer;
            tbx_serial.Text = current_machine.manufacturersAwpSerialNumber;
            tbx_slu.Text = current_machine.tpSluSerialNumber;
            tbx_ref.Text = current_machine.operatorMachineReference;
            tbx_mac.Text = current_machine.gbgMachineMacAddress;
            // Convert.ToInt32 shows a missing price as 0, which btn_update_Click later sends as
            // null because only values above zero are kept.
            tbx_cash_pop.Number = Convert.ToInt32(current_machine.cashPriceOfPlay);
            tbx_sys_link.Text = current_machine.operatorMachineMetadata;
            tbx_pop.Number = Convert.ToInt32(current_machine.priceOfPlay);
            // Notes are normalised to an empty string so the textbox and the notes field never
            // start as null.
            if (current_machine.machineNotes == null)
                current_machine.machineNotes = "";
            // Only MultiplayPulseMachine records show the price fields; for the others
            // btn_update_Click sends no prices.
            if (current_machine.className != "MultiplayPulseMachine")
            {
                sp_pop.Visibility = Visibility.Collapsed;
            }

            tbx_notes.Text = current_machine.machineNotes;
            notes = current_machine.machineNotes;
            tbx_site.Text = current_machine.retailerSite;
        }

        /// <summary>
        /// Redraws the SLU and GBG controls from current_machine and also queues a refresh of the
        /// free SLU list as operation 9, so it overwrites function and must run only after a
        /// request has finished.
        /// </summary>
        void SetView()
        {
            function = 9;
            ActivateSOLVEREX();

            // A non-empty SLU serial shows the linked SLU with its remove button; null or empty
            // shows the connect picker instead.
            if (current_machine.tpSluSerialNumber != null && current_machine.tpSluSerialNumber.Length > 0)
            {
                sp_current.Visibility = Visibility.Visible;
                sp_slu.Visibility = Visibility.Collapsed;
            }
            else
            {
                sp_current.Visibility = Visibility.Collapsed;
                sp_slu.Visibility = Visibility.Visible;
            }

            if (current_machine.gbgStatus == 0)
            {
                btn_update_gbg.Content = "Activate GBG";
            }
            else
            {
                btn_update_gbg.Content = "Update GBG";
            }

            // Status 4 shows only the disable button, any lower status only the activate or update
            // button, and any higher status neither. For example, status 0 shows one button
            // labelled Activate GBG, and status 4 shows Disable GBG alone.
            if (current_machine.gbgStatus == 4)
            {
                btn_update_gbg.Visibility = Visibility.Collapsed;
                btn_disable_gbg.Visibility = Visibility.Visible;
            }
            else if (current_machine.gbgStatus < 4)
            {
                btn_update_gbg.Visibility = Visibility.Visible;
                btn_disable_gbg.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_update_gbg.Visibility = Visibility.Collapsed;
                btn_disable_gbg.Visibility = Visibility.Collapsed;
            }

            tbx_gbg.Text = AppClasses.StatusDefinition.getDisplay(AppClasses.StatusDefinition.GBGStatus, current_machine.gbgStatus);
        }

        /// <summary>
        /// Reruns the parent search only when some request succeeded, so closing an unchanged page
        /// costs no reload.
        /// </summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (changed)
                parent.RunSearch();
            Close();
        }

        /// <summary>
        /// Runs on a worker thread and loads both lookup lists. The result reflects only the SLU
        /// list: 1 for status 0, 2 for any other status, 0 on an exception; the retailer list is
        /// checked separately on completion.
        /// </summary>
        void type_worker_DoWork(object sender, DoWorkEventArgs e)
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
                else
                    e.Result = 2;
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        void type_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int res = (int)e.Result;
            HideLoadingSplash();

            // loaded is set only here, so if the retailer list fails, every later ActivateSOLVEREX call
            // retries the list load first and sends the chosen request once the lists have loaded.
            if (_retailers != null && _retailers.statusCode == 0)
            {
                cbx_retailer.ItemsSource = _retailers.payload;
                loaded = true;
            }
            // Selects by retailerName, matching the combo's SelectedValuePath.
            if (current_machine.retailerName != null)
            {
                cbx_retailer.SelectedValue = current_machine.retailerName;
            }

            if (res == 1)
            {
                // Only SLUs whose manufacturersAwpSerialNumber is null are offered, sorted by
                // serial; the operation 9 refresh applies the same filter without sorting.
                var sequ = slu_response.payload.Where(d => d.manufacturersAwpSerialNumber == null);
                cbx_slu.ItemsSource = sequ.OrderBy(i => i.tpSluSerialNumber);
                if (loaded && function != 9)
                    ActivateSOLVEREX();
            }
            else
                ShowMessage(Components.message_overlay.ERROR, "An error occurred while loading the types list. Please try again", this);
        }

        /// <summary>
        /// Entry point for every request. It is async void, so callers continue before it finishes.
        /// It revalidates the session when needed and shows the splash while waiting, then starts
        /// one worker; a click while that worker is busy is silently ignored.
        /// </summary>
        async void ActivateSOLVEREX()
        {
            // mac and site are recaptured from the form on every call, overwriting what
            // btn_update_Click stored.
            mac = tbx_mac.Text;
            site = tbx_site.Text;

            bool _auth = true;
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                ShowLoadingSplash("Contacting SOLVEREX...");
                _auth = await AppController.SOLVEREX_Controller.Validate();
                HideLoadingSplash();
            }

            if (_auth)
            {
                if (!loaded)
                {
                    if (!type_worker.IsBusy)
                    {
                        ShowLoadingSplash("Loading...");
                        type_worker.RunWorkerAsync();
                    }
                }
                else
                {
                    if (!main_worker.IsBusy)
                    {
                        // The retailer token is recomputed here too, so every request, not only
                        // operation 0, carries the current combo selection.
                        if (cbx_retailer.SelectedItem != null)
                            retailer = ((SOLVEREX_Retailer)cbx_retailer.SelectedItem).retailerToken;
                        else
                            retailer = "";

                        ShowLoadingSplash("Loading...");
                        running = function;
                        main_worker.RunWorkerAsync();
                    }
                }
            }
            else
                ShowMessage(Components.message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }

        /// <summary>
        /// Runs on a worker thread and must not touch controls, so it uses only fields captured
        /// beforehand. Any exception, including reading a null response, becomes result 0.
        /// </summary>
        void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;
            _response = null;
            try
            {
                if (AppController.debug_mode)
                    AppController.debug_data.Add(new AppClasses.DebugData() { Date = DateTime.Now, Message = "Function: " + running.ToString() });

                // Operations 0 and 3 both call CreateMachine, but only 0 sends the reference typed
                // in the form and the prices, while 3 keeps the current reference. Any code not
                // listed leaves _response null, so the status check below throws and the result is
                // 0.
                switch (running)
                {
                    case 0:
                        _response = AppController.SOLVEREX_Controller.CreateMachine(
                            current_machine.manufacturersAwpSerialNumber,
                            current_machine.machineTypeToken, new_ref,
                            notes, retailer, site, mac, pop, cpop, sys_link);
                        break;
                    case 1:
                        _response = AppController.SOLVEREX_Controller.RemoveSLU(
                            current_machine.tpSluSerialNumber,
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
                        _response = AppController.SOLVEREX_Controller.CreateMachine(
                            current_machine.manufacturersAwpSerialNumber,
                            current_machine.machineTypeToken,
                            current_machine.operatorMachineReference,
                            notes, retailer, site, mac, sys_link);
                        break;
                    case 4:
                        _response = AppController.SOLVEREX_Controller.EnableGBG(
                            current_machine.manufacturersAwpSerialNumber,
                            current_machine.machineTypeToken,
                            current_machine.operatorMachineReference, false);
                        break;
                    case 5:
                        _response = AppController.SOLVEREX_Controller.EnableGBG(
                            current_machine.manufacturersAwpSerialNumber,
                            current_machine.machineTypeToken,
                            current_machine.operatorMachineReference, true);
                        break;
                    case 9:
                        slu_response = AppController.SOLVEREX_Controller.GetSLUList();
                        break;
                    case 10:
                        _response = AppController.SOLVEREX_Controller.RemoveMachine(
                            current_machine.manufacturersAwpSerialNumber,
                            current_machine.machineTypeToken);
                        break;
                }

                // Operation 9 is judged on the SLU list response; every other operation on
                // _response.
                if (running == 9)
                {
                    if (AppController.debug_mode)
                    {
                        AppController.debug_data.Add(new AppClasses.DebugData() { Date = DateTime.Now, Message = slu_response.statusCode.ToString() + " - " + slu_response.statusMessage });
                    }

                    if (slu_response.statusCode == 0)
                    {
                        e.Result = 1;
                    }
                    else
                        e.Result = 2;
                }
                else
                {
                    if (AppController.debug_mode)
                    {
                        AppController.debug_data.Add(new AppClasses.DebugData() { Date = DateTime.Now, Message = _response.statusCode.ToString() + " - " + _response.statusMessage });
                    }

                    if (_response.statusCode == 0)
                    {
                        e.Result = 1;
                    }
                    else
                        e.Result = 2;
                }
            }
            catch (Exception)
            {
                e.Result = 0;
            }
        }

        /// <summary>
        /// Runs on the UI thread. On success it copies the sent values into current_machine, so the
        /// page reflects the change without reloading the record; on failure nothing in
        /// current_machine is changed.
        /// </summary>
        void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int res = (int)e.Result;
            HideLoadingSplash();

            if (res == 1)
            {
                switch (running)
                {
                    case 0:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        current_machine.operatorMachineReference = new_ref;
                        current_machine.retailerName = (string)cbx_retailer.SelectedValue;
                        current_machine.retailerSite = site;
                        current_machine.priceOfPlay = pop;
                        current_machine.cashPriceOfPlay = cpop;

                        current_machine.machineNotes = notes;
                        current_machine.operatorMachineMetadata = sys_link;
                        changed = true;
                        break;
                    case 1:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        // Clearing the serial before SetView swaps the panel back to the connect
                        // picker, and SetView then refreshes the free SLU list.
                        current_machine.tpSluSerialNumber = null;
                        SetView();
                        changed = true;
                        break;
                    case 2:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        // The chosen serial is stored before SetView so the linked panel is shown
                        // with it.
                        current_machine.tpSluSerialNumber = slu_serial;
                        tbx_slu.Text = slu_serial;
                        changed = true;
                        SetView();
                        break;
                    case 3:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        current_machine.machineNotes = notes;
                        current_machine.operatorMachineMetadata = sys_link;
                        SetView();
                        changed = true;
                        break;
                    // gbgStatus follows the authorisation state, so SetView redraws from the new
                    // state.
                    case 4:
                    case 5:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        current_machine.initialRegistrationAuthorisationState = running == 5 ? "notAuthorised" : "grantedAuthorisation";
                        SetView();
                        changed = true;
                        break;
                    // Reached only after a SetView refresh; it replaces the picker items without
                    // the sort applied on first load and does not set changed.
                    case 9:
                        var sequ = slu_response.payload.Where(d => d.manufacturersAwpSerialNumber == null);
                        cbx_slu.ItemsSource = sequ;
                        break;
                    // The page stays open after removal; changed makes closing it refresh the
                    // parent list.
                    case 10:
                        changed = true;
                        ShowMessage(Components.message_overlay.SUCCESS, "", this);
                        break;
                    default:
                        ShowMessage(Components.message_overlay.SUCCESS, "");
                        changed = true;
                        break;
                }
            }
            else
            {
                //Activation request is not currently pending
                if (_response != null && _response.statusMessage != null && _response.statusMessage.Contains("This games machine is not currently requesting authorisation"))
                {
                    // A failure whose status message contains this text is shown as information
                    // rather than as an error; the check needs _response, so operation 9 failures
                    // always get the generic error.
                    ShowMessage(Components.message_overlay.INFORMATION, "This games machine is not currently requesting authorisation, once it does you will be able to accept the activation.");
                }
                else
                    ShowMessage(Components.message_overlay.ERROR, "An error occurred processing your request, please try again.");
            }
        }

        /// <summary>
        /// Operation 0 sends every editable field; an empty operator reference is refused before
        /// anything is captured.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            if (tbx_ref.Text.Length > 0)
            {
                function = 0;
                new_ref = tbx_ref.Text;
                notes = tbx_notes.Text;
                sys_link = tbx_sys_link.Text;
                // Example: with the panel visible, a price of 150 and a cash price of 0 send pop
                // 150 and cpop null; with the panel hidden both are null.
                if (sp_pop.Visibility == Visibility.Visible)
                {
                    if (tbx_pop.Number > 0)
                        pop = tbx_pop.Number;
                    else
                        pop = null;
                    if (tbx_cash_pop.Number > 0)
                        cpop = tbx_cash_pop.Number;
                    else
                        cpop = null;
                }
                else
                {
                    pop = null;
                    cpop = null;
                }

                mac = tbx_mac.Text;
                if (cbx_retailer.SelectedItem != null)
                    retailer = ((SOLVEREX_Retailer)cbx_retailer.SelectedItem).retailerToken;
                else
                    retailer = "";
                site = tbx_site.Text;
                ActivateSOLVEREX();
            }
            else
                ShowMessage(Components.message_overlay.REQUIRED, "The operator reference cannot be blank.");
        }

        private void btn_update_notes_Click(object sender, RoutedEventArgs e)
        {
            if (cbx_retailer.SelectedItem == null)
            {
                ShowMessage(Components.message_overlay.REQUIRED, "Please select an appropriate retailer");
            }
            else
            {
                function = 3;
                notes = tbx_notes.Text;
                sys_link = tbx_sys_link.Text;
                ActivateSOLVEREX();
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends operation 5, which calls EnableGBG with true.
        /// </summary>
        private void btn_disable_gbg_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowQuestion(Components.question_overlay.CONFIRM, "Are you sure you wish to disable this GBG activation"))
                return;
            else
            {
                function = 5;
                ActivateSOLVEREX();
            }
        }

        /// <summary>
        /// Asks for confirmation because operation 10 removes the machine record on the service.
        /// </summary>
        private void btn_remove_machine_Click(object sender, RoutedEventArgs e)
        {
            if (ShowQuestion(Components.question_overlay.CONFIRM, "Are you sure you wish to remove this machine, this cannot be undone?"))
            {
                function = 10;
                ActivateSOLVEREX();
            }
        }

        private void btn_update_info_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the base-details editor on the same machine object and passes it this page.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            ShowDialog(new update_machine_base(current_machine, this));
        }

        /// <summary>
        /// Sends operation 4, which calls EnableGBG with false, without asking for confirmation.
        /// </summary>
        private void btn_update_gbg_Click(object sender, RoutedEventArgs e)
        {
            function = 4;
            ActivateSOLVEREX();
        }

        /// <summary>
        /// Free trial stores cannot unlink an SLU; the request is never sent.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                ShowMessage(Components.message_overlay.FREE, "");
                return;
            }
            function = 1;
            ActivateSOLVEREX();
        }

        /// <summary>
        /// Also blocked for free trials. The serial is read from the picked item now, because the
        /// worker thread cannot read the combo.
        /// </summary>
        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            if (AppController.store.Free_Trial)
            {
                ShowMessage(Components.message_overlay.FREE, "");
                return;
            }

            if (cbx_slu.SelectedItem != null)
            {
                slu_serial = ((SOLVEREX_SLUData)cbx_slu.SelectedItem).tpSluSerialNumber;
                function = 2;
                ActivateSOLVEREX();
            }
            else
                ShowMessage(Components.message_overlay.REQUIRED, "Select the SLU serial to connect");
        }
    }
}
