using System.ComponentModel;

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
            bw.RunWorkerCompleted += (sender, e) => handle(e.Error == null ? (int)e.Result : 0);
            bw.RunWorkerAsync();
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
