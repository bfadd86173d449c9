/*
 * Forwards restore events to handlers that can be set or replaced after the task is built. The
 * four properties hand out delegates bound to this object's own callback methods, so the restore
 * task can hold those. RegisterCallbacks then decides where each event goes. Each callback drops
 * its event while the matching handler is null.
 */
using System;
using System.Security.Permissions;
using ElvaTor;
using ZalvoRix;
using BackupTasks;

namespace PelteRel
{

	[Serializable]
	public class DortaVikLocalRestoreCallbacks : MarshalByRefObject
	{
		#region Private members
	    /// <summary>
	    /// All four handlers start null, and RegisterCallbacks may also leave any of them null; the
	    /// matching events are then discarded rather than raising an error.
	    /// </summary>
	    RestoreTask.FileRestoreDelegate m_FileRestoreDelegate;
	    RestoreTask.FolderRestoreDelegate m_FolderRestoreDelegate;
		RestoreTask.ProgressDelegate m_ProgressDelegate;
	    IZalmeliaThread.ZalmeliaThreadStateChangeDelegate m_ZalmeliaThreadStateChange;
		#endregion

		public DortaVikLocalRestoreCallbacks()
		{
			m_FileRestoreDelegate		= null;
			m_FolderRestoreDelegate		= null;
			m_ProgressDelegate			= null;
			m_ZalmeliaThreadStateChange	= null;
		}

		public void FileRestoreCallback(RestoreTask.FileProgress	progress, 
										FileRecord					fileRecord, 
										string						fullBkupPathAndFilename,
                                        string						fullDestPathAndFilename,
										UInt32						version,
										Exception					exception)
		{
		    if (m_FileRestoreDelegate != null)
		    {
		        // The six arguments are passed through unchanged, including any exception reported
		        // for the file.
		        m_FileRestoreDelegate(progress, fileRecord, fullBkupPathAndFilename, fullDestPathAndFilename, version, exception);
		    }
		}

		public void FolderRestoreCallback(RestoreTask.FolderProgress	progress, 
                                            FolderRecord				folderRecord,
		                                    Exception					exception)
		{
		    if (m_FolderRestoreDelegate != null)
		    {
		        m_FolderRestoreDelegate(progress, folderRecord, exception);
		    }
		}

	    public void ProgressCallback(UInt32 percentageComplete)
		{
			if(m_ProgressDelegate != null)
		    {
		        m_ProgressDelegate(percentageComplete);
		    }
		}
	    
        public void ZalmeliaThreadStateChangeCallback(IZalmeliaThread.ZalmeliaThreadState newThreadState, string threadName)
		{
			if(m_ZalmeliaThreadStateChange != null)
		    {
		        m_ZalmeliaThreadStateChange(newThreadState, threadName);
		    }
		}

		/// <summary>
		/// Overwrites all four handlers in one call, so passing null for one argument switches that
		/// event off even if it was set before.
		/// </summary>
		public void RegisterCallbacks(	RestoreTask.FileRestoreDelegate			fileRestoreCallback,			
		                                RestoreTask.FolderRestoreDelegate		folderRestoreCallback,			
										RestoreTask.ProgressDelegate			progressCallback,
		                                IZalmeliaThread.ZalmeliaThreadStateChangeDelegate	zalmeliaThreadStateChangeCallback)
		{
			m_FileRestoreDelegate		= fileRestoreCallback;
			m_FolderRestoreDelegate		= folderRestoreCallback;
			m_ProgressDelegate			= progressCallback;
            m_ZalmeliaThreadStateChange    = zalmeliaThreadStateChangeCallback;
		}

		public RestoreTask.FileRestoreDelegate FileRestore
		{
			// A new delegate is built on each get, but it targets this instance's
			// FileRestoreCallback, so whoever holds it sees later RegisterCallbacks changes.
			get { return new RestoreTask.FileRestoreDelegate(FileRestoreCallback); }
		}

		public RestoreTask.FolderRestoreDelegate FolderRestore
		{
            get { return new RestoreTask.FolderRestoreDelegate(FolderRestoreCallback); }
		}

		public RestoreTask.ProgressDelegate Progress
		{
			get { return new RestoreTask.ProgressDelegate(ProgressCallback); }
		}
	
		public IZalmeliaThread.ZalmeliaThreadStateChangeDelegate ZalmeliaThreadStateChange
		{
			get { return new IZalmeliaThread.ZalmeliaThreadStateChangeDelegate(ZalmeliaThreadStateChangeCallback); }
		}
		
		/// <summary>
		/// Demands infrastructure permission of callers, as overrides of this lifetime method do.
		/// </summary>
		[ SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.Infrastructure) ]
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting lifetime service never expires this object, so
			// proxies to it stay usable for as long as it exists.
			return null;
		}
	}
}
