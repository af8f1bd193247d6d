/*
 * Registers a new machine with the SOLVEREX service. On load the page fills the model and retailer
 * combo boxes from the lists cached on AppController.SOLVEREX_Controller; if either cache is null,
 * it fetches both lists through type_worker. Both save buttons run SaveMachine, which checks the
 * form, copies the inputs into fields and starts main_worker through ActivateSOLVEREX; that method
 * first validates the session when it is not authenticated. Each worker reports 0 for an
 * exception, 1 for statusCode 0 and 2 for any other status. The completed handlers turn these
 * results into messages and, on success, either clear the form or hand back to the parent page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorveTix.AppClasses;
using LorveTix.Components;
using GARREVEL;

namespace LorveTix.Views
{
    public partial class add_machine : OPage
    {
        /// <summary>
        /// The view_machines page that opened this one; its RunSearch is called after a successful
        /// plain save so its list can show the new machine.
        /// </summary>
        view_machines parent;
        BackgroundWorker main_worker;
        BackgroundWorker type_worker;

        /// <summary>
        /// Assigned by type_worker_DoWork on the worker thread and read by
        /// type_worker_RunWorkerCompleted on the UI thread. It keeps its previous value, null at
        /// first, if GetAWPTypesList throws before it is assigned.
        /// </summary>
        SOLVEREX_RetailerResponse _retailers;
        /// <summary>
        /// Form values captured by SaveMachine on the UI thread, so main_worker_DoWork can pass
        /// them to CreateMachine without touching controls. They must be set before RunWorkerAsync.
        /// </summary>
        string serial, op_ref, code, notes, site, retailer, mac_address, sys_link;
        /// <summary>
        /// Set by the two save buttons before SaveMachine runs; the completed handler reads it to
        /// choose between clearing the form and returning to the parent.
        /// </summary>
        bool save_new;

        /// <summary>
        /// Null when the price of play panel is disabled or a box holds 0 or less, so no value is
        /// sent for that case.
        /// </summary>
        int? pop, cpop;

        public add_machine(view_machines page)
        {
            InitializeComponent();

            this.parent = page;

            main_worker = new BackgroundWorker();
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;

            type_worker = new BackgroundWorker();
            type_worker.DoWork += type_worker_DoWork;
            type_worker.RunWorkerCompleted += type_worker_RunWorkerCompleted;
        }

        #region BACKGROUND
        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // 0 is the default failure code; it stays 0 if CreateMachine throws before a status is
            // read.
            e.Result = 0;
            try
            {
                SOLVEREX_PostResponse response = AppController.SOLVEREX_Controller.CreateMachine(serial, code, op_ref, notes, retailer, site, mac_address, pop, cpop, sys_link);
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData { Date = DateTime.Now, Message = response.statusCode + " - " + response.statusMessage });
                }
                // Only statusCode 0 counts as success; any other code gives 2, which the completed
                // handler reports with the same error as an exception.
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
        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = (int)e.Result;

            // The splash shown by ActivateSOLVEREX is hidden whatever the result.
            HideLoadingSplash();

            if (result == 1)
            {
                if (save_new)
                {
                    ShowMessage(message_overlay.SUCCESS, "");

                    // Resets every input for the next entry. The numeric boxes go back to 0, which
                    // SaveMachine later maps to a null pop and cpop.
                    cbx_model.SelectedItem = null;
                    tbx_ref.Text = "";
                    tbx_serial.Text = "";
                    tbx_mac.Text = "";
                    tbx_notes.Text = "";
                    tbx_sys.Text = "";
                    tbx_site.Text = "";
                    tbx_pop.Number = 0;
                    tbx_cash_pop.Number = 0;
                    cbx_retailer.SelectedItem = null;
                }
                else
                {
                    // The page is passed to ShowMessage here, and the parent's search is rerun so
                    // it picks up the new machine.
                    ShowMessage(message_overlay.SUCCESS, "", this);
                    parent.RunSearch();
                }
            }
            else
                ShowMessage(message_overlay.ERROR, "An error occurred while registering the machine, please try again.\r\nIf this problem persists contact the system administrator.");

        }

        /// <summary>
        /// Fetches both the types and the retailers. Only the types status decides the result code;
        /// the retailer cache is updated only when the types call also succeeds.
        /// </summary>
        private void type_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;
            try
            {
                SOLVEREX_AWPTypesResponse response = AppController.SOLVEREX_Controller.GetAWPTypesList();
                _retailers = AppController.SOLVEREX_Controller.GetRetailerList();
                if (response.statusCode == 0)
                {
                    AppController.SOLVEREX_Controller.AWP_Types = response;
                    // A non-zero retailer status stores null, so the next OPage_Loaded fetches
                    // both lists again.
                    AppController.SOLVEREX_Controller.SOLVEREX_Retailers = _retailers.statusCode == 0 ? _retailers : null;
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
        private void type_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = (int)e.Result;

            HideLoadingSplash();
            //RETAILERS
            if (_retailers != null && _retailers.statusCode == 0)
            {
                // The retailer box is filled independently of the result. For example, a types
                // status of 5 with a retailer status of 0 still fills this box but shows the types
                // error below.
                cbx_retailer.ItemsSource = _retailers.payload.OrderBy(i => i.retailerName);
            }

            if (result == 1)
            {
                cbx_model.ItemsSource = AppController.SOLVEREX_Controller.AWP_Types.payload.OrderBy(i => i.awpTypeDescription);
            }
            else
                ShowMessage(message_overlay.ERROR, "An error occurred while loading the types list. Please try again", this);
        }
        /// <summary>
        /// Validates the session if it is not already authenticated, then starts main_worker. If
        /// the worker is already busy, the request is dropped without a message.
        /// </summary>
        private async void ActivateSOLVEREX()
        {
            bool _auth = true;
            if (!AppController.SOLVEREX_Controller.AuthenticatedSession())
            {
                ShowLoadingSplash("Contacting SOLVEREX...");
                // Awaited on the UI thread, so the splash calls that follow run on that thread.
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
                ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }
        /// <summary>
        /// Same as ActivateSOLVEREX, but starts type_worker to load the model and retailer lists.
        /// </summary>
        private async void ActivateSOLVEREXTypes()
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
                if (!type_worker.IsBusy)
                {
                    ShowLoadingSplash("Loading...");
                    type_worker.RunWorkerAsync();
                }
            }
            else
                ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }
        #endregion

        /// <summary>
        /// Shows lbl_req only when defaultRequiresInitialRegistrationAuthorisation is exactly true;
        /// false and null both hide it.
        /// </summary>
        private void cbx_model_Selected(object sender, RoutedEventArgs e)
        {
            if (cbx_model.SelectedItem != null)
            {
                bool? b = ((SOLVEREX_AWPType)cbx_model.SelectedItem).defaultRequiresInitialRegistrationAuthorisation;
                if (b == true)
                {
                    lbl_req.Visibility = Visibility.Visible;
                }
                else
                    lbl_req.Visibility = Visibility.Collapsed;
            }
            else
                lbl_req.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Enables the price of play panel only for the "MultiplayPulseMachineType" class and sets
        /// lbl_req as cbx_model_Selected does. A null selection hides the label but leaves the
        /// panel in its last state.
        /// </summary>
        private void cbx_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbx_model.SelectedItem != null)
            {
                SOLVEREX_AWPType type = (SOLVEREX_AWPType)cbx_model.SelectedItem;

                if (type.className == "MultiplayPulseMachineType")
                {
                    sp_pop.IsEnabled = true;
                    sp_pop.ToolTip = "Enter price of play values";
                }
                else
                {
                    sp_pop.IsEnabled = false;
                    sp_pop.ToolTip = "Not available on this machine type";
                }
                bool? b = ((SOLVEREX_AWPType)cbx_model.SelectedItem).defaultRequiresInitialRegistrationAuthorisation;
                if (b == true)
                {
                    lbl_req.Visibility = Visibility.Visible;
                }
                else
                    lbl_req.Visibility = Visibility.Collapsed;
            }
            else
                lbl_req.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks run in order: model, retailer, serial, then MAC. The first one that fails shows a
        /// REQUIRED message and nothing is sent.
        /// </summary>
        private void SaveMachine()
        {
            if (cbx_model.SelectedItem != null)
            {
                SOLVEREX_AWPType type = (SOLVEREX_AWPType)cbx_model.SelectedItem;

                if (cbx_retailer.SelectedItem == null)
                    ShowMessage(message_overlay.REQUIRED, "Please select the most appropriate retailer.");
                else if (tbx_serial.Text.Length < 1)
                    ShowMessage(message_overlay.REQUIRED, "Please enter the machine serial number.");
                else
                {
                    // A MAC is required only when the type's authorisation flag is true; a false
                    // or null flag accepts an empty MAC.
                    if (type.defaultRequiresInitialRegistrationAuthorisation == true && tbx_mac.Text.Length < 1)
                    {
                        ShowMessage(message_overlay.REQUIRED, "Please enter the MAC code for GBG machines");
                    }
                    else
                    {
                        // sp_pop.IsEnabled reflects the model type chosen in
                        // cbx_model_SelectionChanged. For example, a pop of 0 becomes null and 25
                        // stays 25.
                        if (sp_pop.IsEnabled)
                        {
                            if (tbx_pop.Number > 0) pop = tbx_pop.Number; else pop = null;
                            if (tbx_cash_pop.Number > 0) cpop = tbx_cash_pop.Number; else cpop = null;
                        }
                        else
                        {
                            pop = null;
                            cpop = null;
                        }
                        // The retailer token is sent, not the name shown in the list.
                        retailer = ((SOLVEREX_Retailer)cbx_retailer.SelectedItem).retailerToken;
                        serial = tbx_serial.Text;
                        notes = tbx_notes.Text;
                        mac_address = tbx_mac.Text;
                        sys_link = tbx_sys.Text;
                        site = tbx_site.Text;

                        // An empty operator reference falls back to the serial; for example,
                        // serial "A1" with a blank reference gives op_ref "A1".
                        if (tbx_ref.Text.Length == 0)
                            op_ref = serial;
                        else
                            op_ref = tbx_ref.Text;

                        code = type.machineTypeToken; 

                        ActivateSOLVEREX();
                    }
                }


            }
            else
                ShowMessage(message_overlay.REQUIRED, "Please select the model from the drop down.");
        }

        /// <summary>
        /// Needs both caches. If either is null, both lists are fetched again; otherwise the cached
        /// lists are bound, sorted by description and by name.
        /// </summary>
        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppController.SOLVEREX_Controller.AWP_Types == null ||
                AppController.SOLVEREX_Controller.SOLVEREX_Retailers == null)
            {
                ActivateSOLVEREXTypes();
            }
            else
            {
                cbx_model.ItemsSource = AppController.SOLVEREX_Controller.AWP_Types.payload.OrderBy(i=>i.awpTypeDescription);
                cbx_retailer.ItemsSource = AppController.SOLVEREX_Controller.SOLVEREX_Retailers.payload.OrderBy(i => i.retailerName);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Set before SaveMachine because main_worker_RunWorkerCompleted reads it.
            save_new = false;
            SaveMachine();
        }

        private void btn_save_new_Click(object sender, RoutedEventArgs e)
        {
            save_new = true;
            SaveMachine();
        }

    }
}
