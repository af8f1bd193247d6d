using System;
using System.ComponentModel;

namespace LorveTix.AppClasses
{
    public static class Activation
    {
        // 0 error, 1 registered, 2 serial registered on another device, 3 device limit reached, 4 invalid serial
        public delegate void RegistrationComplete(int Result);

        public static void RegisterSoftware(RegistrationComplete handle, string serial)
        {
            RunRegistration v_reg = new RunRegistration(handle, serial);
            v_reg.run();
        }

        private class RunRegistration
        {
            RegistrationComplete mx_handler;
            string mx_serial;
            int _result;

            public RunRegistration(RegistrationComplete handle, string serial)
            {
                mx_handler = handle;
                mx_serial = serial;
                _result = 0;
            }

            public void run()
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = false;
                bw.WorkerReportsProgress = false;
                bw.DoWork += bw_DoWork;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync();
            }

            private void bw_DoWork(object sender, DoWorkEventArgs e)
            {
                try
                {
                    _result = Register(mx_serial);
                }
                catch (Exception)
                {
                    _result = 0;
                }
            }

            private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                mx_handler(_result);
            }
        }

        private static int Register(string serial)
        {
            WELNEFENServerConnection v_vc = new WELNEFENServerConnection();
            string device = LorveTix.Functions.FingerPrint.Value();

            AppController.store.Device = device;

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
