using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BackupTasks;
using ElvaTor;
using LocalCtrl;
using PelteRel;
using Xunit;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The DortaVik service started as a client starts it (DortaVikConnection(true)), run under mono-service,
    /// and a local backup run in it over IPC remoting.
    /// </summary>
    public class DortaVikServiceTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_service_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            ServiceControlManager.ServiceManager.Stop(ServiceCtrl.DortaVikServiceName);
            for (int i = 0; i < 50 && ServiceCtrl.GetDortaVikStatus() != System.ServiceProcess.ServiceControllerStatus.Stopped; i++)
                Thread.Sleep(100);
            Directory.Delete(m_Dir, true);
        }

        [Fact]
        public void LocalBackupRunsInTheService()
        {
            string src, lcf, bix, files;
            makeSet(out src, out lcf, out bix, out files);

            DortaVikConnection connection = new DortaVikConnection(true);
            connection.ConnectClient("DortaVikClient");
            List<string> backedUp = new List<string>();
            DortaVikLocalBkupCallbacks callbacks = new DortaVikLocalBkupCallbacks();
            callbacks.RegisterCallbacks((progress, file, bkup, ex, size) =>
            {
                if (progress == BkupTask.FileProgress.Success)
                    lock (backedUp) backedUp.Add(Path.GetFileName(file));
                return BkupTask.FileStartResult.Success;
            }, null, null, null);

            Assert.Throws<ZalmeliaException>(() => initialise(connection, callbacks, lcf, bix, files, LcfGroup.CalculateChecksum(lcf) + 1));
            initialise(connection, callbacks, lcf, bix, files, LcfGroup.CalculateChecksum(lcf));
            connection.DortaVikLocalBackup.Start();
            Assert.True(connection.DortaVikLocalBackup.Join(30000));
            Assert.False(connection.DortaVikCtrl.IsLocalBkupTaskRunning());
            Assert.Null(connection.DortaVikLocalBackup.LastException);
            backedUp.Sort();
            Assert.Equal(new[] { "a.txt", "b.txt" }, backedUp);
            Assert.True(connection.DortaVikCtrl.StopAllTasks(1000));
            connection.Disconnect();
        }

        [Fact]
        public void RestoreAndCheckDeletedRunInTheService()
        {
            string src, lcf, bix, files;
            makeSet(out src, out lcf, out bix, out files);
            new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234").Save(Path.Combine(m_Dir, "deleted.bdg"));
            DortaVikConnection connection = new DortaVikConnection(true);
            connection.ConnectClient("DortaVikClient");
            DortaVikLocalBkupCallbacks callbacks = new DortaVikLocalBkupCallbacks();
            initialise(connection, callbacks, lcf, bix, files, LcfGroup.CalculateChecksum(lcf));
            connection.DortaVikLocalBackup.Start();
            Assert.True(connection.DortaVikLocalBackup.Join(30000));

            // The Redirector goes to the service with each request.
            File.Delete(Path.Combine(src, "a.txt"));
            // Sizing the restore only writes no file.
            connection.DortaVikLocalRestore.Initialise(true, true, true, lcf, Path.Combine(m_Dir, "deleted.bdg"), bix, files, ZalmeliaSecrets.Default(),
                true, true, 0, null, null, null, new Redirector(Path.DirectorySeparatorChar), null, "/usr/bin/xdelta3");
            connection.DortaVikLocalRestore.Start();
            Assert.True(connection.DortaVikLocalRestore.Join(30000));
            Assert.False(File.Exists(Path.Combine(src, "a.txt")));
            connection.DortaVikLocalRestore.Initialise(false, true, true, lcf, Path.Combine(m_Dir, "deleted.bdg"), bix, files, ZalmeliaSecrets.Default(),
                true, true, 0, null, null, null, new Redirector(Path.DirectorySeparatorChar), null, "/usr/bin/xdelta3");
            connection.DortaVikLocalRestore.Start();
            Assert.True(connection.DortaVikLocalRestore.Join(30000));
            Assert.Null(connection.DortaVikLocalRestore.LastException);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(src, "a.txt")));

            File.Delete(Path.Combine(src, "b.txt"));
            connection.DortaVikLocalCheckDeleted.Initialise(true, true, bix, files, ZalmeliaSecrets.Default(), new Redirector(Path.DirectorySeparatorChar), null);
            connection.DortaVikLocalCheckDeleted.Start();
            Assert.True(connection.DortaVikLocalCheckDeleted.Join(30000));
            Assert.Null(connection.DortaVikLocalCheckDeleted.LastException);
            connection.Disconnect();
            ZalvoRix.BackupIndex index = ZalvoRix.BackupIndex.OpenBackupIndexObject(bix, files, false, null);
            ZalvoRix.FileRecord a, b;
            Assert.True(index.GetFileData(src, "a.txt", 0, out a));
            Assert.True(index.GetFileData(src, "b.txt", 0, out b));
            ZalvoRix.BackupIndex.ReleaseBackupIndexObject(index);
            Assert.False(a.IsDeleted);
            Assert.True(b.IsDeleted);
        }

        // Two files in src, a backup set (group file) selecting src, and an empty index folder.
        private void makeSet(out string src, out string lcf, out string bix, out string files)
        {
            src = Path.Combine(m_Dir, "src");
            lcf = Path.Combine(m_Dir, "set.bdg");
            bix = Path.Combine(m_Dir, "idx", "index.bix");
            files = Path.Combine(m_Dir, "idx", "files");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(src, "b.txt"), "bravo");
            LcfGroup group = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            group.IncludePath(src, true, true);
            group.Save(lcf);
        }

        private static void initialise(DortaVikConnection connection, DortaVikLocalBkupCallbacks callbacks, string lcf, string bix, string files, long checksum)
        {
            connection.DortaVikLocalBackup.Initialise(false, true, true, true, lcf, null, bix, files, ZalmeliaSecrets.Default(), false,
                callbacks.FileBkup, callbacks.FolderBkup, callbacks.Progress, "/usr/bin/xdelta3", checksum);
        }
    }
}
