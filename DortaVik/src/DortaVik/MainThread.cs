/*
 * Runs the service's background thread, which only waits for a stop signal and then disconnects
 * from the server. The constructor connects to the server and registers four remoting singletons,
 * StartMainThread launches the thread, and StopMainThread halts any backup, restore or
 * deleted-check job before releasing the thread.
 */
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DortaVik;
using System.Runtime.Remoting.Lifetime;
using PelteRel;

namespace DortaVik
{
    /// <summary>
    /// This class implements the main thread of our service.
    /// </summary>
    public class MainThread
    {
        /// <summary>
        /// Created in the constructor but started only by StartMainThread.
        /// </summary>
        private Thread m_MainServiceThread = null;
		private DortaVikConnection	m_DortaVikConnection = null;
        /// <summary>
        /// Set once by StopMainThread; main blocks on it, so the thread ends only after a stop.
        /// </summary>
        private AutoResetEvent m_AbortEvent = null;

        public MainThread() 
        {
			m_MainServiceThread = new Thread(new ThreadStart(main));
            m_AbortEvent = new AutoResetEvent(false);

			// Opened here, before the thread starts, and closed in main's finally block.
			m_DortaVikConnection = new DortaVikConnection( false );
			m_DortaVikConnection.ConnectServer( "DortaVikServer" );

			// Singleton mode means one shared instance per URI serves every remote caller.
			RemotingConfiguration.RegisterWellKnownServiceType( typeof(LocalBackup), "IDortaVikLocalBackup.rem", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType( typeof(LocalRestore), "IDortaVikLocalRestore.rem", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType( typeof(LocalCheckDeleted), "IDortaVikLocalCheckDeleted.rem", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType( typeof(SrvCtrl), "IDortaVikCtrl.rem", WellKnownObjectMode.Singleton);
		}

        public void StartMainThread()
        {
            m_MainServiceThread.Start();
        }

        public void StopMainThread()
        {
			// Jobs are stopped before the abort event is set, so the connection stays open while
			// they shut down; each Join gets a bounded wait.
			if (LocalBackup.m_BkupObject != null)
			{
				LocalBackup.m_BkupObject.Stop( true );
				LocalBackup.m_BkupObject.Join( 60000 );
			}

			if (LocalRestore.m_RestoreObject != null)
			{
				LocalRestore.m_RestoreObject.Stop( true );
				LocalRestore.m_RestoreObject.Join( 20000 );
			}

			if (LocalCheckDeleted.m_CheckDeletedObject != null)
			{
				LocalCheckDeleted.m_CheckDeletedObject.Stop( true );
				LocalCheckDeleted.m_CheckDeletedObject.Join( 20000 );
			}

            m_AbortEvent.Set();
        }

        /// <summary>
        /// Empty body: custom commands are accepted and ignored.
        /// </summary>
        public void ExecuteCommand(int customCommand)
        {
        }
        
        /// <summary>
        /// This method is the entry point for our thread.
        /// </summary>
        private void main()
        {
			try {
				// Wait until service stop() sets event to quit thread
				m_AbortEvent.WaitOne();
            }
			finally {
				// The finally block disconnects even if the wait throws.
				DortaVikConnection conn = m_DortaVikConnection;
				if (conn != null)
					conn.Disconnect();
			}
		}
	}
}
