// Stand-in for the Skype desktop client as seen through SKYPE4COMLib (Skype4COM): a client that is
// running and signed in on this machine. The signed-in handle and the contacts come from a small
// profile file; a signed-in user is online while it listens on a loopback port recorded in a shared
// directory, which is how the other copies on this machine find it and see it online.
//
//   directory: $ZALMELIA_SKYPE_DIR, else <temp>/zalmelia-skype
//   profile:   $ZALMELIA_SKYPE_PROFILE, else <directory>/profile.txt, read when the object is made:
//                handle <handle> [full name]
//                contact <handle> [full name]     (one line per contact)
//   ports:     <directory>/<handle>.port holds the port the signed-in handle listens on (from Attach)
//   last seen: <directory>/<handle>.seen is written when the handle signs out (User.LastOnline)
//   SkypeOut:  a contact whose handle is a phone number (+...) is a SkypeOut contact
//   IMs:       SendMessage appends "<from>\t<text>" to <directory>/<to>.im.txt
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SKYPE4COMLib
{
    public delegate void _ISkypeEvents_AttachmentStatusEventHandler(TAttachmentStatus Status);
    public delegate void _ISkypeEvents_UserStatusEventHandler(TUserStatus Status);
    public delegate void _ISkypeEvents_ErrorEventHandler(Command pCommand, int Number, string Description);
    public delegate void _ISkypeEvents_ApplicationStreamsEventHandler(Application pApp, ApplicationStreamCollection pStreams);
    public delegate void _ISkypeEvents_ApplicationReceivingEventHandler(Application pApp, ApplicationStreamCollection pStreams);

    /// <summary>
    /// The client's events (Skype4COM raises them on this interface).
    /// </summary>
    public interface _ISkypeEvents_Event
    {
        event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        event _ISkypeEvents_UserStatusEventHandler UserStatus;
        event _ISkypeEvents_ErrorEventHandler Error;
        event _ISkypeEvents_ApplicationStreamsEventHandler ApplicationStreams;
        event _ISkypeEvents_ApplicationReceivingEventHandler ApplicationReceiving;
    }

    public interface ISkype
    {
        User CurrentUser { get; }
        TUserStatus CurrentUserStatus { get; }
        UserCollection Friends { get; }
        TAttachmentStatus AttachmentStatus { get; }
        string Version { get; }
        string ApiWrapperVersion { get; }
        Client Client { get; }
        void Attach(int Protocol, bool Wait);
        void SendMessage(string Username, string Text);
        Application get_Application(string Name);
    }

    public class Skype : ISkype, _ISkypeEvents_Event
    {
        private readonly string m_Dir;
        private readonly User m_CurrentUser;
        private readonly List<User> m_Contacts = new List<User>();
        private readonly Dictionary<string, Application> m_Apps = new Dictionary<string, Application>();
        private TAttachmentStatus m_AttachmentStatus = TAttachmentStatus.apiAttachAvailable;
        private TcpListener m_Listener;
        private int m_NextStreamId = 0;

        public Skype()
        {
            m_Dir = Environment.GetEnvironmentVariable("ZALMELIA_SKYPE_DIR");
            if (String.IsNullOrEmpty(m_Dir))
                m_Dir = Path.Combine(Path.GetTempPath(), "zalmelia-skype");
            string profile = Environment.GetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE");
            if (String.IsNullOrEmpty(profile))
                profile = Path.Combine(m_Dir, "profile.txt");
            if (!File.Exists(profile))
            {
                m_AttachmentStatus = TAttachmentStatus.apiAttachNotAvailable;
                return;
            }
            foreach (string line in File.ReadAllLines(profile))
            {
                string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                User user = new User(this, parts[1], parts.Length > 2 ? parts[2] : "");
                if (parts[0] == "handle")
                    m_CurrentUser = user;
                else if (parts[0] == "contact")
                    m_Contacts.Add(user);
            }
            if (m_CurrentUser == null)
                m_AttachmentStatus = TAttachmentStatus.apiAttachNotAvailable;
        }

        private _ISkypeEvents_AttachmentStatusEventHandler m_AttachmentStatusHandlers;
        event _ISkypeEvents_AttachmentStatusEventHandler _ISkypeEvents_Event.AttachmentStatus
        {
            add { m_AttachmentStatusHandlers += value; }
            remove { m_AttachmentStatusHandlers -= value; }
        }
        public event _ISkypeEvents_UserStatusEventHandler UserStatus;
        public event _ISkypeEvents_ErrorEventHandler Error;
        public event _ISkypeEvents_ApplicationStreamsEventHandler ApplicationStreams;
        public event _ISkypeEvents_ApplicationReceivingEventHandler ApplicationReceiving;

        public User CurrentUser
        {
            get { return m_CurrentUser; }
        }

        public TUserStatus CurrentUserStatus
        {
            get { return m_Listener != null ? TUserStatus.cusOnline : TUserStatus.cusOffline; }
        }

        public UserCollection Friends
        {
            get { return new UserCollection(m_Contacts); }
        }

        public TAttachmentStatus AttachmentStatus
        {
            get { return m_AttachmentStatus; }
        }

        public string Version
        {
            get { return "ZalmeliaSkypeInterop stand-in " + ApiWrapperVersion; }
        }

        public string ApiWrapperVersion
        {
            get { return typeof(Skype).Assembly.GetName().Version.ToString(); }
        }

        public Client Client
        {
            get { return new Client(m_CurrentUser != null); }
        }

        /// <summary>
        /// Signs the application into the client: the user goes online by listening on a loopback
        /// port and recording it for the other copies.
        /// </summary>
        public void Attach(int Protocol, bool Wait)
        {
            if (m_CurrentUser == null)
            {
                setAttachmentStatus(TAttachmentStatus.apiAttachNotAvailable);
                return;
            }
            lock (m_Apps)
            {
                if (m_Listener == null)
                {
                    m_Listener = new TcpListener(IPAddress.Loopback, 0);
                    m_Listener.Start();
                    Directory.CreateDirectory(m_Dir);
                    File.WriteAllText(portFile(m_CurrentUser.Handle), ((IPEndPoint)m_Listener.LocalEndpoint).Port.ToString());
                    AppDomain.CurrentDomain.ProcessExit += delegate { signOut(); };
                    m_Listener.BeginAcceptTcpClient(accept, m_Listener);
                }
            }
            setAttachmentStatus(TAttachmentStatus.apiAttachSuccess);
            _ISkypeEvents_UserStatusEventHandler h = UserStatus;
            if (h != null)
                h(TUserStatus.cusOnline);
        }

        // Goes offline: stops listening and removes the port record (what quitting the client does)
        private void signOut()
        {
            lock (m_Apps)
            {
                if (m_Listener == null)
                    return;
                try { File.Delete(portFile(m_CurrentUser.Handle)); } catch (IOException) { }
                try { File.WriteAllText(seenFile(m_CurrentUser.Handle), DateTime.Now.ToString("o")); } catch (IOException) { }
                m_Listener.Stop();
                m_Listener = null;
            }
            _ISkypeEvents_UserStatusEventHandler h = UserStatus;
            if (h != null)
                h(TUserStatus.cusOffline);
        }

        public void SendMessage(string Username, string Text)
        {
            Directory.CreateDirectory(m_Dir);
            File.AppendAllText(Path.Combine(m_Dir, Username + ".im.txt"), m_CurrentUser.Handle + "\t" + Text + Environment.NewLine);
        }

        public Application get_Application(string Name)
        {
            lock (m_Apps)
            {
                Application app;
                if (!m_Apps.TryGetValue(Name, out app))
                {
                    app = new Application(this, Name);
                    m_Apps[Name] = app;
                }
                return app;
            }
        }

        private void setAttachmentStatus(TAttachmentStatus status)
        {
            m_AttachmentStatus = status;
            _ISkypeEvents_AttachmentStatusEventHandler h = m_AttachmentStatusHandlers;
            if (h != null)
                h(status);
        }

        internal string portFile(string handle)
        {
            return Path.Combine(m_Dir, handle + ".port");
        }

        internal string seenFile(string handle)
        {
            return Path.Combine(m_Dir, handle + ".seen");
        }

        internal DateTime LastOnlineOf(string handle)
        {
            if (OnlineStatusOf(handle) == TOnlineStatus.olsOnline)
                return DateTime.Now;
            string file = seenFile(handle);
            return File.Exists(file) ? File.GetLastWriteTime(file) : DateTime.MinValue;
        }

        internal string NextStreamHandle(string partner)
        {
            lock (m_Apps)
            {
                return partner + ":" + (++m_NextStreamId).ToString();
            }
        }

        /// <summary>
        /// Opens a connection to the handle's listener, or returns null when it is not online.
        /// </summary>
        internal TcpClient Dial(string handle)
        {
            string file = portFile(handle);
            int port;
            if (!File.Exists(file) || !Int32.TryParse(File.ReadAllText(file).Trim(), out port))
                return null;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, port);
                return client;
            }
            catch (SocketException)
            {
                client.Close();
                return null;
            }
        }

        internal TOnlineStatus OnlineStatusOf(string handle)
        {
            if (m_CurrentUser != null && handle == m_CurrentUser.Handle)
                return m_Listener != null ? TOnlineStatus.olsOnline : TOnlineStatus.olsOffline;
            using (TcpClient probe = Dial(handle))
            {
                return probe != null ? TOnlineStatus.olsOnline : TOnlineStatus.olsOffline;
            }
        }

        // An incoming connection: "HELLO <from> <application>" then the application's stream
        private void accept(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
                listener.BeginAcceptTcpClient(accept, listener);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    string hello = Frame.Read(client.GetStream());
                    string[] parts = hello == null ? null : hello.Split('\t');
                    Application app = null;
                    if (parts != null && parts.Length == 3 && parts[0] == "HELLO")
                        lock (m_Apps)
                            m_Apps.TryGetValue(parts[2], out app);
                    if (app == null || !app.Accept(parts[1], client))
                        client.Close();
                }
                catch (IOException)
                {
                    client.Close();
                }
            });
        }

        internal void RaiseApplicationStreams(Application app)
        {
            _ISkypeEvents_ApplicationStreamsEventHandler h = ApplicationStreams;
            if (h != null)
                h(app, app.Streams);
        }

        internal void RaiseApplicationReceiving(Application app, ApplicationStream stream)
        {
            _ISkypeEvents_ApplicationReceivingEventHandler h = ApplicationReceiving;
            if (h != null)
                h(app, new ApplicationStreamCollection(new ApplicationStream[] { stream }));
        }

        internal void RaiseError(string description)
        {
            _ISkypeEvents_ErrorEventHandler h = Error;
            if (h != null)
                h(new Command(), 0, description);
        }
    }

    /// <summary>
    /// The creatable class of the client object.
    /// </summary>
    public class SkypeClass : Skype
    {
    }

    /// <summary>
    /// The client program: running when a profile names the signed-in user.
    /// </summary>
    public class Client
    {
        private readonly bool m_IsRunning;

        internal Client(bool isRunning)
        {
            m_IsRunning = isRunning;
        }

        public bool IsRunning
        {
            get { return m_IsRunning; }
        }

        public void Start(bool Minimized, bool Nosplash)
        {
        }

        public void OpenAddContactDialog(string Username)
        {
        }
    }

    public class Command
    {
    }

    public interface IUser
    {
        string Handle { get; }
        string FullName { get; }
        TOnlineStatus OnlineStatus { get; }
    }

    public class User : IUser
    {
        private readonly Skype m_Skype;
        private readonly string m_Handle;
        private readonly string m_FullName;

        internal User(Skype skype, string handle, string fullName)
        {
            m_Skype = skype;
            m_Handle = handle;
            m_FullName = fullName;
        }

        public string Handle
        {
            get { return m_Handle; }
        }

        public string FullName
        {
            get { return m_FullName; }
        }

        /// <summary>
        /// Online while the user's client listens on its recorded port.
        /// </summary>
        public TOnlineStatus OnlineStatus
        {
            get { return m_Skype.OnlineStatusOf(m_Handle); }
        }

        /// <summary>
        /// Now while online, else when the user last signed out (MinValue if never seen).
        /// </summary>
        public DateTime LastOnline
        {
            get { return m_Skype.LastOnlineOf(m_Handle); }
        }

        /// <summary>
        /// A SkypeOut contact is a phone number, not a Skype user.
        /// </summary>
        public bool IsSkypeOutContact
        {
            get { return m_Handle.StartsWith("+", StringComparison.Ordinal); }
        }
    }

    public class UserCollection : IEnumerable
    {
        private readonly List<User> m_Users;

        internal UserCollection(List<User> users)
        {
            m_Users = new List<User>(users);
        }

        public int Count
        {
            get { return m_Users.Count; }
        }

        public User this[int Index]
        {
            get { return m_Users[Index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Users.GetEnumerator();
        }
    }

    /// <summary>
    /// Length-prefixed UTF-8 strings on a loopback connection.
    /// </summary>
    internal static class Frame
    {
        public static void Write(Stream s, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] len = BitConverter.GetBytes(data.Length);
            s.Write(len, 0, 4);
            s.Write(data, 0, data.Length);
            s.Flush();
        }

        /// <summary>
        /// The next string, or null when the other end has closed.
        /// </summary>
        public static string Read(Stream s)
        {
            byte[] len = readExactly(s, 4);
            if (len == null)
                return null;
            byte[] data = readExactly(s, BitConverter.ToInt32(len, 0));
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        private static byte[] readExactly(Stream s, int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return buf;
        }
    }
}
