using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer {
    /// <summary>
    /// Keeps one copy of the installer running. The first copy listens on a loopback port; a
    /// second copy finds the port taken and asks the first copy to come to the front.
    /// </summary>
    internal static class SingleInstance {
        private const int Port = 48620;

        private static TcpListener listener;

        /// <summary>
        /// Claims the installer for this process.
        /// </summary>
        /// <returns>false if another copy already runs.</returns>
        public static bool Start() {
            try {
                listener = new TcpListener(IPAddress.Loopback, Port);
                listener.Start();
            } catch (SocketException) {
                listener = null;
                return false;
            }
            listener.BeginAcceptTcpClient(ShowRequested, listener);
            return true;
        }

        /// <summary>
        /// Asks the running copy to activate its window.
        /// </summary>
        public static void ShowFirstInstance() {
            try {
                using (TcpClient client = new TcpClient()) client.Connect(IPAddress.Loopback, Port);
            } catch (SocketException) {
                // The first copy has exited meanwhile.
            }
        }

        /// <summary>
        /// Releases the installer for another copy.
        /// </summary>
        public static void Stop() {
            if (listener != null) listener.Stop();
            listener = null;
        }

        /// <summary>
        /// A second copy connected: bring the wizard window to the front and wait for the next one.
        /// </summary>
        private static void ShowRequested(IAsyncResult result) {
            TcpListener owner = (TcpListener)result.AsyncState;
            try {
                owner.EndAcceptTcpClient(result).Close();
            } catch (ObjectDisposedException) {
                return;
            } catch (SocketException) {
                return;
            }
            FormCollection forms = Application.OpenForms;
            if (forms.Count > 0) forms[0].BeginInvoke(new MethodInvoker(forms[0].Activate));
            owner.BeginAcceptTcpClient(ShowRequested, owner);
        }
    }
}
