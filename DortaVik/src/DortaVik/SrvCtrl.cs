/*
 * Lets a caller check and stop three background tasks (local backup, check-deleted and restore)
 * and read how many backup index objects are open for a path. Each task is reached through a
 * static field on its own class. Every stop method asks the task to stop, may wait for it to end,
 * and then reads its state again. The class derives from MarshalByRefObject, so a caller in
 * another application domain or process can use it by reference.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using System.ServiceProcess;
using ZalvoRix;
using ElvaTor;

namespace DortaVik
{
    public class SrvCtrl : MarshalByRefObject, PelteRel.IDortaVikCtrl, IDisposable
    {

        public SrvCtrl()

        {



        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool IsLocalBkupTaskRunning()
        {

            // The null check makes this report false before any backup object exists, instead of
            // throwing.
            return (LocalBackup.m_BkupObject != null)

            ? LocalBackup.m_BkupObject.IsAlive : false;

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool IsCheckDeletedTaskRunning()
        {

            return (LocalCheckDeleted.m_CheckDeletedObject != null)

                       ? LocalCheckDeleted.m_CheckDeletedObject.IsAlive : false;

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool IsRestoreTaskRunning()
        {

            return (LocalRestore.m_RestoreObject != null)

                       ? LocalRestore.m_RestoreObject.IsAlive : false;

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool StopLocalBkupTask(int waitTimeout)
        {

            if (IsLocalBkupTaskRunning())
            {

                LocalBackup.m_BkupObject.Stop(true);



                // With a zero or negative timeout, the stop request is sent without waiting, so
                // the result is true only if the task has already ended.
                if (waitTimeout > 0)

                    LocalBackup.m_BkupObject.Join(waitTimeout);

            }



            // The state is read again rather than trusting Join, so true means the task is no
            // longer alive now; it is also true when nothing was running.
            return (!IsLocalBkupTaskRunning());

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool StopCheckDeletedTask(int waitTimeout)
        {

            if (IsCheckDeletedTaskRunning())
            {

                LocalCheckDeleted.m_CheckDeletedObject.Stop(true);



                if (waitTimeout > 0)
                    LocalCheckDeleted.m_CheckDeletedObject.Join(waitTimeout);

            }



            return (!IsCheckDeletedTaskRunning());

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool StopRestoreTask(int waitTimeout)
        {

            if (IsRestoreTaskRunning())
            {

                LocalRestore.m_RestoreObject.Stop(true);



                if (waitTimeout > 0)

                    LocalRestore.m_RestoreObject.Join(waitTimeout);

            }



            return (!IsRestoreTaskRunning());

        }



        [return: MarshalAs(UnmanagedType.U1)]

        public virtual bool StopAllTasks(int waitTimeout)
        {

            // Each result is stored before they are combined, so all three stops are tried even
            // when one fails; each waits on its own, so the waits add up.
            bool bkupStopped = StopLocalBkupTask(waitTimeout);

            bool restoreStopped = StopRestoreTask(waitTimeout);

            bool checkDeletedStopped = StopCheckDeletedTask(waitTimeout);



            return (bkupStopped && restoreStopped && checkDeletedStopped)

                       ? true : false;

        }



        public virtual int GetBackupIndexObjectOpenCount(string backupSetPathAndFilename)
        {

            // Passes the path on unchanged to the static count kept by BackupIndex.
            return (ZalvoRix.BackupIndex.GetBackupIndexObjectOpenCount(backupSetPathAndFilename));

        }



        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]

        public override object InitializeLifetimeService()
        {

            // A null lease keeps the remoted instance alive for as long as its application domain
            // lives.
            return null;

        }



        /// <summary>
        /// Releases nothing here; subclasses may override it to free their own resources.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool fDisposing)
        {

        }



        public void Dispose()
        {

            Dispose(true);


            // Dispose has already run, so the finalizer is skipped.
            System.GC.SuppressFinalize(this);

        }



    }

}
