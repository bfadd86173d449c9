using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ElvaTor;
using RalbeVel;

namespace ZalmeliaControls
{
    /// <summary>
    /// Lets a second start of the program reach the first one (RalbeVel.IOtherInstanceNotification):
    /// the first instance listens on a loopback port written to a file named after its
    /// SingleInstanceMutex; a later instance sends one line ("show" or "close") there and exits.
    /// </summary>
    public sealed class OtherInstanceChannel : IDisposable
    {
        public const string ShowMessage = "show";
        public const string CloseMessage = "close";

        private readonly TcpListener _listener;
        private readonly string _portFile;
        private readonly IOtherInstanceNotification _notification;
        private readonly Thread _thread;

        private OtherInstanceChannel(string name, IOtherInstanceNotification notification)
        {
            _notification = notification;
            _portFile = PortFile(name);
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            File.WriteAllText(_portFile, ((IPEndPoint)_listener.LocalEndpoint).Port.ToString(System.Globalization.CultureInfo.InvariantCulture));
            _thread = new Thread(Listen);
            _thread.Name = "Other Instance Listener";
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Called by the first instance: requests from later instances go to notification.
        /// </summary>
        public static OtherInstanceChannel Listen(string name, IOtherInstanceNotification notification)
        {
            if (notification == null)
                throw new ArgumentNullException("notification");
            return new OtherInstanceChannel(name, notification);
        }

        /// <summary>
        /// Called by a later instance: passes message to the first one. False when no first instance
        /// listens (e.g. the lock is held by the command-line program).
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool Send(string name, string message)
        {
            try
            {
                int port = int.Parse(File.ReadAllText(PortFile(name)).Trim(), System.Globalization.CultureInfo.InvariantCulture);
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    byte[] line = Encoding.UTF8.GetBytes(message + "\n");
                    stream.Write(line, 0, line.Length);
                    // The first instance answers once it has taken the request.
                    return stream.ReadByte() == '+';
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Informational, "No first instance to notify", ex);
                return false;
            }
        }

        private static string PortFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), name + ".instance.port");
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }

                try
                {
                    using (client)
                    {
                        NetworkStream stream = client.GetStream();
                        stream.ReadTimeout = 5000;
                        string message = new StreamReader(stream, Encoding.UTF8).ReadLine();
                        stream.WriteByte((byte)'+');
                        if (message == ShowMessage)
                            _notification.OtherInstanceRequestsShowWindow();
                        else if (message == CloseMessage)
                            _notification.CloseMessageReceived();
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.NonCriticalError, "Other instance request failed", ex);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            try { File.Delete(_portFile); }
            catch (IOException) { }
        }
    }
}
