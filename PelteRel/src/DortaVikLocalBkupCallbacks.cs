/*
 * Holds the client's backup handlers and exposes them to the DortaVik service as a remotable
 * object. Because the class derives from MarshalByRefObject, the delegates from the FileBkup,
 * FolderBkup, Progress and ZalmeliaThreadStateChange properties carry a reference back to this
 * instance. When another process invokes them, the call crosses back into the owning process.
 * There each Callback method forwards to the handler stored by RegisterCallbacks, or does nothing
 * when none is set.
 */
using System;
using BackupTasks;
using System.Runtime.Remoting.Channels;
using System.Security.Permissions;
using ElvaTor;

namespace PelteRel
{
   [Serializable]
   public class DortaVikLocalBkupCallbacks : MarshalByRefObject
   {
      BkupTask.FileBkupDelegate           m_FileBkupDelegate;
      BkupTask.FolderBkupDelegate         m_FolderBkupDelegate;
      BkupTask.ProgressDelegate           m_ProgressDelegate;
      IZalmeliaThread.ZalmeliaThreadStateChangeDelegate
                                          m_ZalmeliaThreadStateChange;

      public DortaVikLocalBkupCallbacks()
      {
         m_FileBkupDelegate = null;
         m_FolderBkupDelegate = null;
         m_ProgressDelegate = null;
         m_ZalmeliaThreadStateChange = null;
      }

      /// <summary>
      /// Returns the registered handler's answer for each file, so that handler decides the result
      /// the calling side receives.
      /// </summary>
      public BkupTask.FileStartResult FileBkupCallback(
         BkupTask.FileProgress            progress,
         string srcFile, string destFile,
         Exception                        ex,
         long                             fileSize
         )
      {
         if ( m_FileBkupDelegate != null )
         {
            return m_FileBkupDelegate(
               progress, srcFile, destFile, ex, fileSize);
         }
         else
         {
            // With no file delegate registered, every file is reported as Success.
            return BkupTask.FileStartResult.Success;
         }
      }


      public void FolderBkupCallback(
         BkupTask.FolderProgress progress,
         string                  folder,
         Exception               exception
         )
      {
         if ( m_FolderBkupDelegate != null )
         {
            m_FolderBkupDelegate(progress, folder, exception);
         }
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
      /// Handlers can be set or replaced at any time, even after the property delegates were handed
      /// out, because each callback reads its field when it runs; passing null silences that event.
      /// </summary>
      public void RegisterCallbacks(
         BkupTask.FileBkupDelegate           fileBkupCallback,
         BkupTask.FolderBkupDelegate         folderBkupCallback,
         BkupTask.ProgressDelegate           progressCallback,
         IZalmeliaThread.ZalmeliaThreadStateChangeDelegate
                                             zalmeliaThreadStateChangeCallback
                                                )
      {
         m_FileBkupDelegate = fileBkupCallback;
         m_FolderBkupDelegate = folderBkupCallback;
         m_ProgressDelegate = progressCallback;
         m_ZalmeliaThreadStateChange = zalmeliaThreadStateChangeCallback;
      }


      /// <summary>
      /// Builds a new delegate on every read, bound to this instance rather than to the registered
      /// handler, which is why later RegisterCallbacks calls still take effect.
      /// </summary>
      public BkupTask.FileBkupDelegate FileBkup
      {
         get
         {
            return new BkupTask.FileBkupDelegate(
               this.FileBkupCallback );
         }
      }

      public BkupTask.FolderBkupDelegate FolderBkup
      {
         get
         {
            return new BkupTask.FolderBkupDelegate(
               this.FolderBkupCallback );
         }
      }

      public BkupTask.ProgressDelegate Progress
      {
         get
         {
            return new BkupTask.ProgressDelegate(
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
