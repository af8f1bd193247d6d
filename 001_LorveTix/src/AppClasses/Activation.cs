/*
 * Registers a serial number with the licensing server for this device. RegisterSoftware runs
 * Register on a worker and passes the result code to a callback. The caller then hands that code
 * to ShowRegistrationResult, which on success stores the serial and ends the trial, and otherwise
 * shows the matching error on the page.
 */
using System.ComponentModel;
using LorveTix.Components;

namespace LorveTix.AppClasses
{
    public static class Activation
    {
        // 0 error, 1 registered, 2 serial registered on another device, 3 device limit reached, 4 invalid serial
        public delegate void RegistrationComplete(int Result);

        public static void RegisterSoftware(RegistrationComplete handle, string serial)
        {
            // The server is asked on a worker; the result comes back on the calling (UI) thread.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) => e.Result = Register(serial);
            // An exception thrown in Register arrives as e.Error and is reported as 0, the error
            // code.
            bw.RunWorkerCompleted += (sender, e) => handle(e.Error == null ? (int)e.Result : 0);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the page the result of RegisterSoftware; a registration stores the serial and ends the
        /// trial. True when the software is now registered.
        /// </summary>
        public static bool ShowRegistrationResult(OPage page, int result, string serial)
        {
            AppController.HideLoadingSplash();
            switch (result)
            {
                // Success is shown on the main window; errors are shown on the calling page.
                case 1:
                    AppController.store.Serial = serial;
                    AppController.store.Free_Trial = false;
                    AppController.store.Activated = true;
                    AppController.SaveStores();

                    AppController.ShowMessage(message_overlay.SUCCESS, "");
                    return true;
                case 2:
                    page.ShowMessage(message_overlay.ERROR, "The serial number you have entered has already been registered on another device.");
                    break;

                case 3:
                    page.ShowMessage(message_overlay.ERROR, "You have activated the maximum number of devices using this serial number.");
                    break;

                case 4:
                    page.ShowMessage(message_overlay.ERROR, "The serial number you have entered is not valid.");
                    break;

                default:
                    page.ShowMessage(message_overlay.ERROR, "There was an error attempting to register the software, ensure you are connected to the Internet and try again.");
                    break;
            }
            return false;
        }

        /// <summary>
        /// The fingerprint is written to the store before the server call, whatever the answer. It
        /// reaches disk at the next SaveStores, such as the one on success.
        /// </summary>
        private static int Register(string serial)
        {
            WELNEFENServerConnection v_vc = new WELNEFENServerConnection();
            string device = LorveTix.Functions.FingerPrint.Value();

            AppController.store.Device = device;

            // The reply is uppercased, so the prefixes match in any case. A reply with none of the
            // four prefixes maps to 0.
            string result = v_vc.Transmit("GPTP,REGISTER," + AppTools.StringEncodeTo64(serial) + "," + AppTools.StringEncodeTo64(device) + ",16").ToUpper();

            if (result.StartsWith("OK"))
                return 1;
            if (result.StartsWith("USED"))
                return 2;
            if (result.StartsWith("LIMIT"))
                return 3;
            if (result.StartsWith("INVALID"))
                return 4;
            return 0;
        }
    }
}
