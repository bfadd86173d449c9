/*
 * Manages a .NET Remoting IPC link between a client process and the DortaVik service. On the
 * client side, the constructor makes sure the service is running, and ConnectClient then registers
 * a channel for this process and builds proxies to four well-known objects. On the service side,
 * ConnectServer registers the channel those objects are reached on. All connection state sits in
 * static fields, so every instance reads and replaces the same channel and proxies, and Disconnect
 * or Dispose clears them for all of them.
 */
using System;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Xml.Serialization;
using System.ServiceProcess;

using ElvaTor;

namespace PelteRel
{
   public class DortaVikConnection : IDisposable
   {
      /// <summary>
      /// Static like the other fields, so disposing any instance marks the shared state as
      /// disposed; the constructor sets it back to false.
      /// </summary>
      static bool                         m_Disposed = false;
      static bool                         m_IsConnected = false;
      /// <summary>
      /// The one registered channel: the service's channel after ConnectServer, or the client's own
      /// after ConnectClient, and null once Disconnect has run.
      /// </summary>
      static System.Runtime.Remoting.Channels.Ipc.IpcChannel
                                          m_IpcChannel = null;

      static string                       m_ConnectionName = null;

      /// <summary>
      /// Only ConnectClient sets the four proxies and only Disconnect clears them, so in a process
      /// that calls just ConnectServer they stay null.
      /// </summary>
      static IDortaVikLocalBackup         m_DortaVikLocalBackup = null;
      static IDortaVikLocalRestore        m_DortaVikLocalRestore = null;
      static IDortaVikLocalCheckDeleted   m_DortaVikLocalCheckDeleted = null;
      static IDortaVikCtrl                m_DortaVikCtrl = null;
      /// <summary>
      /// Constructor. Ensure that the DortaVik service has been installed and is running
      /// </summary>
      public DortaVikConnection(bool isClient)
      {
         m_Disposed = false;

         if (isClient)
         {
            // A service that is already starting passes this test, so the instance is built before
            // the service has reached Running.
            if ( ( ElvaTor.ServiceCtrl.GetDortaVikStatus() != ServiceControllerStatus.Running) &&
                 ( ElvaTor.ServiceCtrl.GetDortaVikStatus() != ServiceControllerStatus.StartPending)  )
            {
               // Only an administrator tries to start the service; for anyone else a stopped
               // service goes straight to the check below and throws.
               if (ElvaTor.SystemInfo.IsAdmin())
               {
                  ElvaTor.ServiceCtrl.StartZalmeliaService(
                     10000,
                     1);
               }

               // Checked again after the start attempt, so a service still in StartPending because
               // its start has not finished also throws here.
               if ( ElvaTor.ServiceCtrl.GetDortaVikStatus() != ServiceControllerStatus.Running)
               {
                  throw new ZalmeliaException(
                     "You must start the DortaVik service manually" );
               }
            }
         }
      }

      /// <summary>
      /// The service's side: an IPC channel named after the connection, on which the service registers its
      /// four well-known objects.
      /// </summary>
      public void ConnectServer(string connectionName)
      {
         m_ConnectionName = connectionName;
         m_IpcChannel = createChannel(connectionName);
         // The false argument turns off the ensureSecurity option of the channel registration.
         ChannelServices.RegisterChannel(m_IpcChannel, false);
         m_IsConnected = true;
      }

      /// <summary>
      /// A client's side: a channel of its own, named from the connection name and this process, so the
      /// service's calls on the callback objects cross back; then the four proxies to the service.
      /// </summary>
      public void ConnectClient(string connectionName)
      {
         // Releases any channel left from an earlier connect, since the static slot is reused and
         // registering a second channel under a name already registered fails.
         Disconnect();
         m_ConnectionName = connectionName;
         // The process id keeps client port names apart: connection "Bkup" in process 4120 gives
         // the port "Bkup_4120", so several clients can run beside the service's own port.
         m_IpcChannel = createChannel(connectionName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id);
         ChannelServices.RegisterChannel(m_IpcChannel, false);
         string url = "ipc://" + ServerConnectionName + "/";
         // Activator.GetObject only builds a proxy, so nothing reaches the service until the first
         // call on it, and a service that is not listening shows up only then.
         m_DortaVikLocalBackup = (IDortaVikLocalBackup)Activator.GetObject(typeof(IDortaVikLocalBackup), url + "IDortaVikLocalBackup.rem");
         m_DortaVikLocalRestore = (IDortaVikLocalRestore)Activator.GetObject(typeof(IDortaVikLocalRestore), url + "IDortaVikLocalRestore.rem");
         m_DortaVikLocalCheckDeleted = (IDortaVikLocalCheckDeleted)Activator.GetObject(typeof(IDortaVikLocalCheckDeleted), url + "IDortaVikLocalCheckDeleted.rem");
         m_DortaVikCtrl = (IDortaVikCtrl)Activator.GetObject(typeof(IDortaVikCtrl), url + "IDortaVikCtrl.rem");
         m_IsConnected = true;
      }

      /// <summary>
      /// The connection name the service passes to ConnectServer.
      /// </summary>
      public const string ServerConnectionName = "DortaVikServer";

      private static IpcChannel createChannel(string portName)
      {
         System.Collections.Hashtable properties = new System.Collections.Hashtable();
         properties["name"] = portName;
         properties["portName"] = portName;
         // Both name and portName take the same value; authorizedGroup sets which Windows group
         // may open the named pipe.
         properties["authorizedGroup"] = "Everyone";
         BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
         // The Full filter level lets the server formatter accept object references such as the
         // callback objects and delegates passed in calls, which the default Low level rejects.
         serverSink.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
         return new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverSink);
      }

      private void DisposeConnection()
      {
         // Same rule as Dispose(true): only the first disposal disconnects.
         if ( !m_Disposed )
         {
            Disconnect();
         }

         m_Disposed = true;
      }

      /// <summary>
      /// Can be called any number of times; it always returns true and leaves the four properties
      /// null until the next ConnectClient.
      /// </summary>
      public bool Disconnect()
      {
         if ( m_IpcChannel != null )
         {
            ChannelServices.UnregisterChannel(m_IpcChannel);    

            // Disposed only if the channel type implements IDisposable; otherwise unregistering is
            // the whole release.
            IDisposable   d = m_IpcChannel as IDisposable;
            if ( d != null )
            {
               d.Dispose();
            }

            m_IpcChannel = null;
         }

         m_IsConnected = false;
         m_DortaVikLocalBackup = null;
         m_DortaVikLocalRestore = null;
         m_DortaVikLocalCheckDeleted = null;
         m_DortaVikCtrl = null;

         return true;
      }

      public IDortaVikLocalBackup DortaVikLocalBackup
      {
         get
         {
            return m_DortaVikLocalBackup;
         }
      }

      public IDortaVikLocalRestore DortaVikLocalRestore
      {
         get
         {
            return m_DortaVikLocalRestore;
         }
      }

      public IDortaVikLocalCheckDeleted DortaVikLocalCheckDeleted
      {
         get
         {
            return m_DortaVikLocalCheckDeleted;
         }
      }

      public IDortaVikCtrl DortaVikCtrl
      {
         get
         {
            return m_DortaVikCtrl;
         }
      }




      private void ReleaseUnmanaged()
      {
      }

      /// <summary>
      /// t is true when called from Dispose(); with false the method only runs ReleaseUnmanaged,
      /// which has an empty body.
      /// </summary>
      protected virtual void Dispose( bool t )
      {
         if ( t )
         {
            if ( !m_Disposed )
            {
               Disconnect();
            }

            m_Disposed = true;
         }
         else
         {
            //At shutdown only
            ReleaseUnmanaged();
         }
      }

      #region IDisposable Members

      public void Dispose()
      {
         // Takes care of calling Dispose( true ) and then unregister for finalization
         Dispose( true );
         // The disposal work has already run at this point, so the finalizer is told not to run
         // for this object.
         GC.SuppressFinalize( this );
      }

      #endregion
   }
}
