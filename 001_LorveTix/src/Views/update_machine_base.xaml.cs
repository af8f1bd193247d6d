/*
 * Changes the serial number and machine type of an existing machine on the SOLVEREX service. On
 * load the page shows the current serial and fills the model box from the cached type list,
 * fetching it through type_worker when the cache is null. It then selects the entry whose token
 * matches the machine's type. Saving stores changed values in new_serial and new_token and starts
 * main_worker through ActivateSOLVEREX. On success the parent detail page is marked changed and
 * its cancel handler is called.
 */
using LorveTix.AppClasses;
using LorveTix.Components;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Views
{
    public partial class update_machine_base : OPage
    {
        /// <summary>
        /// Typed as OPage, but main_worker_RunWorkerCompleted casts it to view_machine_details or
        /// view_NEW_machine_details, so it must be one of these two.
        /// </summary>
        OPage parent;
        BackgroundWorker main_worker;
        BackgroundWorker type_worker;

        /// <summary>
        /// Set on the UI thread in btn_save_Click before main_worker starts, then read by
        /// main_worker_DoWork.
        /// </summary>
        string new_serial, new_token;
        bool save_new;

        /// <summary>
        /// Supplies the old serial, type token and operator reference that identify the machine in
        /// the update request.
        /// </summary>
        GARREVEL.SOLVEREX_AWPMachine current_machine;

        public update_machine_base(GARREVEL.SOLVEREX_AWPMachine machine, OPage page)
        {
            InitializeComponent();

            current_machine = machine;
            this.parent = page;

            main_worker = new BackgroundWorker();
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;

            type_worker = new BackgroundWorker();
            type_worker.DoWork += type_worker_DoWork;
            type_worker.RunWorkerCompleted += type_worker_RunWorkerCompleted;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Requires both a model and a non-empty serial.
            if (cbx_model.SelectedItem != null && tbx_serial.Text.Length > 0)
            {
                // The request is skipped only when both serial and type are unchanged. For
                // example, the same serial with a new model still goes ahead.
                if (tbx_serial.Text == current_machine.manufacturersAwpSerialNumber && ((GARREVEL.SOLVEREX_AWPType)cbx_model.SelectedItem).machineTypeToken == current_machine.machineTypeToken)
                {
                    ShowMessage(message_overlay.INFORMATION, "Your selection matches the current settings.");
                }
                else
                {
                    new_serial = tbx_serial.Text;
                    GARREVEL.SOLVEREX_AWPType type = (GARREVEL.SOLVEREX_AWPType)cbx_model.SelectedItem;
                    new_token = type.machineTypeToken;

                    ActivateSOLVEREX();
                }
            }
            else
                ShowMessage(message_overlay.REQUIRED, "Type and serial are required.");
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {

            tbx_serial.Text = current_machine.manufacturersAwpSerialNumber;

            if (AppController.SOLVEREX_Controller.AWP_Types == null)
            {
                ActivateSOLVEREXTypes();
            }
            else
            {
                // The list is bound in the order the service returned it, not sorted as in
                // add_machine.
                cbx_model.ItemsSource = AppController.SOLVEREX_Controller.AWP_Types.payload;
                // Preselects the machine's current type. If no token matches, the box is left with
                // no selection.
                foreach (GARREVEL.SOLVEREX_AWPType item in cbx_model.ItemsSource)
                {
                    if (item.machineTypeToken == this.current_machine.machineTypeToken)
                    {
                        cbx_model.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        #region BACKGROUND
        private void main_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;
            try
            {
                // The old identifying values are passed first, followed by the new serial and
                // token.
                GARREVEL.SOLVEREX_PostResponse response = AppController.SOLVEREX_Controller.UpdateMachineSerial(current_machine.manufacturersAwpSerialNumber, current_machine.machineTypeToken, current_machine.operatorMachineReference, new_serial, new_token);
                if (AppController.debug_mode)
                {
                    AppController.debug_data.Add(new DebugData { Date = DateTime.Now, Message = response.statusCode + " - " + response.statusMessage });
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
        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = (int)e.Result;

            HideLoadingSplash();

            if (result == 1)
            {

                // This is an exact type check, so any parent that is not view_machine_details
                // takes the view_NEW_machine_details branch.
                if (parent.GetType() == typeof(view_machine_details))
                {
                    ((view_machine_details)parent).changed = true;
                    ((view_machine_details)parent).btn_cancel_Click(null, null);

                }
                else
                {
                    ((view_NEW_machine_details)parent).changed = true;
                    ((view_NEW_machine_details)parent).btn_cancel_Click(null, null);
                }
                    // Shown through AppController after the parent's cancel handler has run.
                    AppController.ShowMessage(message_overlay.SUCCESS, "");

            }
            else
                ShowMessage(message_overlay.ERROR, "An error occurred while updating the machine, please try again.\r\nIf this problem persists contact the system administrator.");
        }

        private void type_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;
            try
            {
                GARREVEL.SOLVEREX_AWPTypesResponse response = AppController.SOLVEREX_Controller.GetAWPTypesList();
                if (response.statusCode == 0)
                {
                    AppController.SOLVEREX_Controller.AWP_Types = response;
                    // Only the type cache is refreshed here; the retailer cache is left untouched.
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

            if (result == 1)
            {
                // Same binding and preselection as OPage_Loaded, applied once the fresh list has
                // arrived.
                cbx_model.ItemsSource = AppController.SOLVEREX_Controller.AWP_Types.payload;
                foreach (GARREVEL.SOLVEREX_AWPType item in cbx_model.ItemsSource)
                {
                    if (item.machineTypeToken == current_machine.machineTypeToken)
                    {
                        cbx_model.SelectedItem = item;
                        break;
                    }
                }
            }
            else
                ShowMessage(message_overlay.ERROR, "An error occurred while loading the types list. Please try again", this);
        }
        /// <summary>
        /// Validates the session if needed, then starts main_worker. A request made while the
        /// worker is busy is dropped.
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
                ShowMessage(message_overlay.ERROR, "Unable to contact SOLVEREX service, please try again.");
        }
        /// <summary>
        /// Same pattern as ActivateSOLVEREX, but it starts type_worker to load the type list.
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

    }
}
