// Stand-in for the application-to-application streams of the Skype desktop client (SKYPE4COMLib
// Application, ApplicationStream): an application connects to the same application of a contact,
// and each stream carries strings between the two. Here a stream is a loopback TCP connection to
// the contact's recorded port (see Skype.cs), so two copies of the program on this machine, or two
// client objects in one process, reach each other.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SKYPE4COMLib
{
    public class Application
    {
        private readonly Skype m_Skype;
        private readonly string m_Name;
        private readonly List<ApplicationStream> m_Streams = new List<ApplicationStream>();
        private bool m_Created = false;

        internal Application(Skype skype, string name)
        {
            m_Skype = skype;
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
        }

        internal Skype Skype
        {
            get { return m_Skype; }
        }

        public ApplicationStreamCollection Streams
        {
            get
            {
                lock (m_Streams)
                    return new ApplicationStreamCollection(m_Streams);
            }
        }

        /// <summary>
        /// Registers the application with the client, so contacts can connect to it.
        /// </summary>
        public void Create()
        {
            m_Created = true;
        }

        public void Delete()
        {
            m_Created = false;
            foreach (ApplicationStream stream in Streams)
                stream.Disconnect();
        }

        /// <summary>
        /// Opens a stream to the same application of the user. Fails when the user is not online or
        /// the application there is not created or turns the stream down.
        /// </summary>
        public void Connect(string Username, bool WaitConnected)
        {
            if (!m_Created)
                throw new InvalidOperationException("Application " + m_Name + " is not created");
            TcpClient client = m_Skype.Dial(Username);
            if (client == null)
                throw new InvalidOperationException("User " + Username + " is not online");
            NetworkStream net = client.GetStream();
            try
            {
                Frame.Write(net, "HELLO\t" + m_Skype.CurrentUser.Handle + "\t" + m_Name);
                if (Frame.Read(net) != "OK")
                    throw new InvalidOperationException("User " + Username + " did not accept the connection");
            }
            catch (IOException e)
            {
                client.Close();
                throw new InvalidOperationException("Connection to " + Username + " failed", e);
            }
            catch (InvalidOperationException)
            {
                client.Close();
                throw;
            }
            ApplicationStream stream = new ApplicationStream(this, m_Skype.NextStreamHandle(Username), Username, client);
            lock (m_Streams)
                m_Streams.Add(stream);
            m_Skype.RaiseApplicationStreams(this);
            stream.StartReading();
        }

        // The far end's side of Connect: the new stream is announced before the caller is told OK
        internal bool Accept(string partner, TcpClient client)
        {
            if (!m_Created)
            {
                Frame.Write(client.GetStream(), "NO");
                return false;
            }
            ApplicationStream stream = new ApplicationStream(this, m_Skype.NextStreamHandle(partner), partner, client);
            lock (m_Streams)
                m_Streams.Add(stream);
            m_Skype.RaiseApplicationStreams(this);
            if (stream.Closed)
                return false;
            Frame.Write(client.GetStream(), "OK");
            stream.StartReading();
            return true;
        }

        internal void Received(ApplicationStream stream)
        {
            m_Skype.RaiseApplicationReceiving(this, stream);
        }

        internal void Closed(ApplicationStream stream)
        {
            bool removed;
            lock (m_Streams)
                removed = m_Streams.Remove(stream);
            if (removed)
                m_Skype.RaiseApplicationStreams(this);
        }
    }

    public class ApplicationStream
    {
        private readonly Application m_App;
        private readonly string m_Handle;
        private readonly string m_PartnerHandle;
        private readonly TcpClient m_Client;
        private readonly Queue<string> m_Received = new Queue<string>();
        private readonly object m_WriteLock = new object();
        private volatile bool m_Closed = false;

        internal ApplicationStream(Application app, string handle, string partnerHandle, TcpClient client)
        {
            m_App = app;
            m_Handle = handle;
            m_PartnerHandle = partnerHandle;
            m_Client = client;
        }

        public Application Application
        {
            get { return m_App; }
        }

        /// <summary>
        /// "partner:n", unique among the client's streams.
        /// </summary>
        public string Handle
        {
            get { return m_Handle; }
        }

        public string PartnerHandle
        {
            get { return m_PartnerHandle; }
        }

        /// <summary>
        /// Length of the strings waiting to be read.
        /// </summary>
        public int DataLength
        {
            get
            {
                int n = 0;
                lock (m_Received)
                    foreach (string s in m_Received)
                        n += s.Length;
                return n;
            }
        }

        internal bool Closed
        {
            get { return m_Closed; }
        }

        public void Write(string Text)
        {
            if (m_Closed)
                throw new InvalidOperationException("Stream " + m_Handle + " is closed");
            try
            {
                lock (m_WriteLock)
                    Frame.Write(m_Client.GetStream(), Text);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                Disconnect();
                m_App.Skype.RaiseError("Stream " + m_Handle + " is broken: " + e.Message);
                throw new InvalidOperationException("Stream " + m_Handle + " is broken", e);
            }
        }

        /// <summary>
        /// The next string written by the partner, or an empty string when none is waiting.
        /// </summary>
        public string Read()
        {
            lock (m_Received)
                return m_Received.Count > 0 ? m_Received.Dequeue() : "";
        }

        public void Disconnect()
        {
            if (m_Closed)
                return;
            m_Closed = true;
            m_Client.Close();
            m_App.Closed(this);
        }

        internal void StartReading()
        {
            Thread reader = new Thread(readLoop);
            reader.IsBackground = true;
            reader.Name = "ApplicationStream " + m_Handle;
            reader.Start();
        }

        private void readLoop()
        {
            try
            {
                string text;
                while (!m_Closed && (text = Frame.Read(m_Client.GetStream())) != null)
                {
                    lock (m_Received)
                        m_Received.Enqueue(text);
                    m_App.Received(this);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            Disconnect();
        }
    }

    public class ApplicationStreamCollection : IEnumerable
    {
        private readonly List<ApplicationStream> m_Streams;

        internal ApplicationStreamCollection(IEnumerable<ApplicationStream> streams)
        {
            m_Streams = new List<ApplicationStream>(streams);
        }

        public int Count
        {
            get { return m_Streams.Count; }
        }

        public ApplicationStream this[int Index]
        {
            get { return m_Streams[Index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Streams.GetEnumerator();
        }
    }
}
