/*
 * Follows the same pattern as the backup callbacks for the check-deleted task, with only a
 * progress event and a thread-state event. As a MarshalByRefObject, an instance crosses to another
 * process as a reference. Calls made through the delegates from its Progress and
 * ZalmeliaThreadStateChange properties therefore run here, each forwarding to the handler set by
 * RegisterCallbacks if one is set.
 */
using System;
using BackupTasks;


using System.Runtime.Remoting.Channels;
using System.Security.Permissions;
using ElvaTor;

namespace PelteRel
{
   [Serializable]
   public class DortaVikLocalCheckDeletedCallbacks : MarshalByRefObject
   {
      CheckDeletedTask.ProgressDelegate      m_ProgressDelegate;
      IZalmeliaThread.ZalmeliaThreadStateChangeDelegate
                                             m_ZalmeliaThreadStateChange;

      public DortaVikLocalCheckDeletedCallbacks()
      {
         m_ProgressDelegate = null;
         m_ZalmeliaThreadStateChange = null;
      }


      public void ProgressCallback( uint percentageComplete )
      {
         if ( m_ProgressDelegate != null )
         {
            m_ProgressDelegate( percentageComplete );
         }
      }


      public void ZalmeliaThreadStateChangeCallback(
         IZalmeliaThread.ZalmeliaThreadState newThreadState,
         string                        threadName
         )
      {
         if ( m_ZalmeliaThreadStateChange != null )
         {
            m_ZalmeliaThreadStateChange( newThreadState, threadName );
         }
      }

      
      /// <summary>
      /// Either handler may be null, which makes that callback do nothing; the fields are read at
      /// call time, so a replacement works even for delegates already handed out.
      /// </summary>
      public void RegisterCallbacks(
         CheckDeletedTask.ProgressDelegate
                                                progressCallback,
         IZalmeliaThread.ZalmeliaThreadStateChangeDelegate
                                                zalmeliaThreadStateChangeCallback
                                                )
      {
         m_ProgressDelegate = progressCallback;
         m_ZalmeliaThreadStateChange = zalmeliaThreadStateChangeCallback;
      }


      /// <summary>
      /// A fresh delegate on each read, targeting ProgressCallback on this instance rather than the
      /// stored handler.
      /// </summary>
      public CheckDeletedTask.ProgressDelegate Progress
      {
         get
         {
            return new CheckDeletedTask.ProgressDelegate(
               this.ProgressCallback );
         }
      }

      
      public IZalmeliaThread.ZalmeliaThreadStateChangeDelegate ZalmeliaThreadStateChange
      {
         get
         {
            return new IZalmeliaThread.ZalmeliaThreadStateChangeDelegate(
               this.ZalmeliaThreadStateChangeCallback );
         }
      }

      [SecurityPermissionAttribute(SecurityAction.Demand,
      Flags=SecurityPermissionFlag.Infrastructure)]
      public override Object InitializeLifetimeService()
      {
         return null;
      }
   }
}
