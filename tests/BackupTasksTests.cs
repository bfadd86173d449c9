using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BackupTasks;
using ElvaTor;
using LocalCtrl;
using ZalvoRix;
using Xunit;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The local tasks run as the TaskLocal* wrappers build them: from the LCF group, index and files
    /// paths, started and joined.
    /// </summary>
    public class BackupTasksTests : IDisposable
    {
        private const string XDelta = "/usr/bin/xdelta3";
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_bktasks_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Src, m_Sub, m_Lcf, m_Bix, m_Files;
        private readonly ZalmeliaSecrets m_Secrets = ZalmeliaSecrets.Default();
        private byte[] m_FirstB;
        private long m_BetweenBackups;

        public BackupTasksTests()
        {
            m_Src = Path.Combine(m_Dir, "src");
            m_Sub = Path.Combine(m_Src, "sub");
            m_Lcf = Path.Combine(m_Dir, "backup.bdg");
            m_Bix = Path.Combine(m_Dir, "idx", "index.bix");
            m_Files = Path.Combine(m_Dir, "idx", "files");
            Directory.CreateDirectory(m_Sub);
            Directory.CreateDirectory(m_Files);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private static string text(string word, int lines)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines; i++)
                sb.Append(word).Append(' ').Append(i * 7919 % 1000).Append('\n');
            return sb.ToString();
        }

        private static void run(ZalmeliaThread task)
        {
            task.Start();
            task.Join();
            Assert.True(task.TaskCompleted);
            Assert.Null(task.LastException);
        }

        private static LcfGroup group(string includedPath)
        {
            LcfGroup group = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            if (includedPath != null)
                group.IncludePath(includedPath, true, true);
            return group;
        }

        private void backup(string noCompressLcf = null)
        {
            run(new BkupTask(false, true, true, false, m_Lcf, noCompressLcf, m_Bix, m_Files, m_Secrets, false,
                (p, src, bkup, e, size) => BkupTask.FileStartResult.Success, null, null, XDelta));
        }

        // Backs the tree up, changes b.txt and backs up again (with compression off for the tree if asked).
        private void backupTwice(bool compressionOffTheSecondTime = false)
        {
            File.WriteAllText(Path.Combine(m_Src, "a.txt"), text("alpha", 300));
            File.WriteAllText(Path.Combine(m_Sub, "b.txt"), text("bravo", 2000));
            File.WriteAllText(Path.Combine(m_Sub, "c.txt"), text("charlie", 50));
            group(m_Src).Save(m_Lcf);
            backup();

            m_FirstB = File.ReadAllBytes(Path.Combine(m_Sub, "b.txt"));
            Thread.Sleep(20);
            m_BetweenBackups = DateTime.UtcNow.Ticks;
            Thread.Sleep(20);
            File.WriteAllText(Path.Combine(m_Sub, "b.txt"), text("bravo", 1000) + "changed\n" + text("bravo", 1000));
            File.SetLastWriteTimeUtc(Path.Combine(m_Sub, "b.txt"), DateTime.UtcNow.AddMinutes(1));
            string noCompressLcf = null;
            if (compressionOffTheSecondTime)
            {
                noCompressLcf = Path.Combine(m_Dir, "nocompress.bdg");
                group(m_Src).Save(noCompressLcf);
            }
            backup(noCompressLcf);
        }

        private static FileRecord latest(string bix, string files, string folder, string filename, out string backupFilename)
        {
            BackupIndex index = BackupIndex.OpenBackupIndexObject(bix, files, false, null);
            try
            {
                FileRecord record;
                Assert.True(index.GetFileData(folder, filename, 0, out record));
                backupFilename = BackupIndex.GetBackupFilename(index.BackupPath, record);
                return record;
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OlderVersionRestoresThroughRedirectorToOtherFolder(bool compressionOffTheSecondTime)
        {
            // With compression off, the compressed first version is rewritten as a plain diff.
            backupTwice(compressionOffTheSecondTime);
            string bkup;
            FileRecord b = latest(m_Bix, m_Files, m_Sub, "b.txt", out bkup);
            Assert.Equal(2u, b.Version);
            BackupIndex index = BackupIndex.OpenBackupIndexObject(m_Bix, m_Files, false, null);
            Assert.True(index.GetFileBackupVersions(m_Sub, "b.txt", -1)[0].IsDifference);
            BackupIndex.ReleaseBackupIndexObject(index);

            string restoreDir = Path.Combine(m_Dir, "restore") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(restoreDir);
            Redirector redirector = new Redirector(Path.DirectorySeparatorChar);
            redirector.AddMapping(m_Src, restoreDir);
            group(m_Src).Save(Path.Combine(m_Dir, "restore.bdg"));
            group(null).Save(Path.Combine(m_Dir, "deleted.bdg"));
            List<string> failed = new List<string>();

            run(new RestoreTask(false, false, true, true, Path.Combine(m_Dir, "restore.bdg"), Path.Combine(m_Dir, "deleted.bdg"),
                m_Bix, m_Files, m_Secrets, true, false, m_BetweenBackups,
                (p, fr, bk, dest, v, e) => { if (p == RestoreTask.FileProgress.Failed) failed.Add(dest + ": " + e); },
                null, null, redirector, XDelta));

            Assert.Empty(failed);
            Assert.Equal(m_FirstB, File.ReadAllBytes(Path.Combine(restoreDir, "sub", "b.txt")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Src, "a.txt")), File.ReadAllBytes(Path.Combine(restoreDir, "a.txt")));
        }

        [Fact]
        public void VerifyReportsAndRemovesDamagedBackupFile()
        {
            backupTwice();
            string bkupA;
            latest(m_Bix, m_Files, m_Src, "a.txt", out bkupA);
            byte[] bytes = File.ReadAllBytes(bkupA);
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(bkupA, bytes);
            List<string> results = new List<string>();
            string bkupB;
            latest(m_Bix, m_Files, m_Sub, "b.txt", out bkupB);

            // Another reader holding an intact backup file open does not make it fail.
            using (File.Open(bkupB, FileMode.Open, FileAccess.Read, FileShare.Read))
                run(new VerifyRepairTask(true, true, m_Lcf, m_Bix, m_Files, m_Secrets,
                    (status, src, bk, fr, repaired, e) => results.Add(fr.SrcFilename + ":" + fr.Version + ":" + status),
                    null, VerifyRepairTask.LocalIndexChecks, XDelta));

            Assert.Contains("a.txt:1:ChecksFailed", results);
            Assert.Contains("b.txt:2:Passed", results);
            Assert.DoesNotContain("b.txt:1:ChecksFailed", results);
            Assert.False(File.Exists(bkupA));
            string unused;
            Assert.True(latest(m_Bix, m_Files, m_Src, "a.txt", out unused).IsUnavailable);
        }

        [Fact]
        public void FileWhoseCopyVerifyRemovedIsBackedUpAgain()
        {
            backupTwice();
            string bkupA;
            latest(m_Bix, m_Files, m_Src, "a.txt", out bkupA);
            File.WriteAllText(bkupA, "overwritten");
            run(new VerifyRepairTask(true, true, m_Lcf, m_Bix, m_Files, m_Secrets, null, null, VerifyRepairTask.LocalIndexChecks, XDelta));

            backup();
            Assert.False(latest(m_Bix, m_Files, m_Src, "a.txt", out bkupA).IsUnavailable);
            byte[] a = File.ReadAllBytes(Path.Combine(m_Src, "a.txt"));
            File.Delete(Path.Combine(m_Src, "a.txt"));
            group(null).Save(Path.Combine(m_Dir, "deleted.bdg"));
            run(new RestoreTask(false, false, true, true, m_Lcf, Path.Combine(m_Dir, "deleted.bdg"), m_Bix, m_Files, m_Secrets, true, false, 0,
                null, null, null, new Redirector(Path.DirectorySeparatorChar), XDelta));
            Assert.Equal(a, File.ReadAllBytes(Path.Combine(m_Src, "a.txt")));
        }

        [Fact]
        public void BackupDoesNotEnterTheRootOfAnotherMount()
        {
            string mount = Path.Combine(m_Src, "mnt");
            Directory.CreateDirectory(mount);
            using (Process process = Process.Start("mount", "-t tmpfs tmpfs " + mount))
                process.WaitForExit();
            try
            {
                File.WriteAllText(Path.Combine(mount, "m.txt"), "mounted");
                File.WriteAllText(Path.Combine(m_Sub, "b.txt"), "bravo");
                group(m_Src).Save(m_Lcf);
                backup();
                string unused;
                latest(m_Bix, m_Files, m_Sub, "b.txt", out unused);
                BackupIndex index = BackupIndex.OpenBackupIndexObject(m_Bix, m_Files, false, null);
                FileRecord record;
                bool entered = index.GetFileData(mount, "m.txt", 0, out record);
                BackupIndex.ReleaseBackupIndexObject(index);
                Assert.False(entered);
            }
            finally
            {
                using (Process process = Process.Start("umount", mount))
                    process.WaitForExit();
            }
        }

        [Fact]
        public void SizeOnlyRunLeavesTheSizesInItsGroupFile()
        {
            File.WriteAllText(Path.Combine(m_Src, "a.txt"), text("alpha", 300));
            File.WriteAllText(Path.Combine(m_Sub, "b.txt"), text("bravo", 2000));
            group(m_Src).Save(m_Lcf);
            run(new BkupTask(true, false, true, false, m_Lcf, null, m_Bix, m_Files, m_Secrets, false, null, null, null, XDelta));
            long size = 0;
            foreach (LocalCtrlFile lcf in new LcfGroup(m_Lcf).LcfList.Values)
                size += lcf.SizeToBackup;
            Assert.Equal(new FileInfo(Path.Combine(m_Src, "a.txt")).Length + new FileInfo(Path.Combine(m_Sub, "b.txt")).Length, size);
        }

        [Fact]
        public void CheckDeletedMarksRemovedSourceFileDeleted()
        {
            backupTwice();
            File.Delete(Path.Combine(m_Sub, "c.txt"));

            run(new CheckDeletedTask(true, true, m_Bix, m_Files, m_Secrets, new Redirector(Path.DirectorySeparatorChar), null));

            string unused;
            Assert.True(latest(m_Bix, m_Files, m_Sub, "c.txt", out unused).IsDeleted);
            Assert.False(latest(m_Bix, m_Files, m_Sub, "b.txt", out unused).IsDeleted);
        }

        [Fact]
        public void PurgeRemovesFilesTheBackupGroupNoLongerKeeps()
        {
            backupTwice();
            LcfGroup backupGroup = new LcfGroup(m_Lcf);
            backupGroup.AddToExcludedFileList(Path.Combine(m_Sub, "c.txt"));
            backupGroup.Save();
            string bkupC, bkupB;
            latest(m_Bix, m_Files, m_Sub, "c.txt", out bkupC);
            latest(m_Bix, m_Files, m_Sub, "b.txt", out bkupB);

            run(new DeleteTask(true, true, true, false, new PurgeParams(true, true, 0, false, 0), m_Lcf, m_Bix, m_Files, m_Secrets, null, null, null));

            Assert.False(File.Exists(bkupC));
            Assert.True(File.Exists(bkupB));
            BackupIndex index = BackupIndex.OpenBackupIndexObject(m_Bix, m_Files, false, null);
            try
            {
                Assert.All(index.GetFileBackupVersions(m_Sub, "c.txt", -1), fr => Assert.True(fr.IsRemoved));
                Assert.Equal(2, index.GetFileBackupVersions(m_Sub, "b.txt", -1).FindAll(fr => !fr.IsRemoved).Count);
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        [Fact]
        public void ExportedIndexImportsIntoAnotherLocation()
        {
            backupTwice();
            string exportDir = Path.Combine(m_Dir, "export");
            string bix2 = Path.Combine(m_Dir, "idx2", "index.bix");
            string files2 = Path.Combine(m_Dir, "idx2", "files");
            Directory.CreateDirectory(exportDir);
            Directory.CreateDirectory(files2);

            run(new ExportTask(false, true, true, m_Lcf, m_Bix, m_Files, exportDir, m_Secrets, null, null, null, true, false, 0));
            run(new ImportTask(false, true, true, m_Lcf, bix2, files2, exportDir, m_Secrets, null, null, true, false));

            string bkup, bkup2;
            FileRecord b = latest(m_Bix, m_Files, m_Sub, "b.txt", out bkup);
            FileRecord b2 = latest(bix2, files2, m_Sub, "b.txt", out bkup2);
            Assert.Equal(b.Version, b2.Version);
            Assert.Equal(File.ReadAllBytes(bkup), File.ReadAllBytes(bkup2));
            latest(bix2, files2, m_Src, "a.txt", out bkup2);
            Assert.True(File.Exists(bkup2));

            // An export that lacks a file's data does not report that file as imported.
            string bkupC;
            latest(m_Bix, m_Files, m_Sub, "c.txt", out bkupC);
            byte[] c = File.ReadAllBytes(bkupC);
            foreach (string exported in Directory.GetFiles(exportDir, "*", SearchOption.AllDirectories))
            {
                if (new FileInfo(exported).Length == c.Length && File.ReadAllBytes(exported).SequenceEqual(c))
                    File.Delete(exported);
            }
            string files3 = Path.Combine(m_Dir, "idx3", "files");
            Directory.CreateDirectory(files3);
            List<string> imported = new List<string>();
            ImportTask import = new ImportTask(false, true, true, m_Lcf, Path.Combine(m_Dir, "idx3", "index.bix"), files3, exportDir, m_Secrets,
                (p, src, bk, e, size) => imported.Add(Path.GetFileName(src) + ":" + p), null, true, false);
            import.Start();
            import.Join();
            Assert.IsType<FileNotFoundException>(import.LastException);
            Assert.Contains("c.txt:Failed", imported);
            Assert.DoesNotContain("c.txt:Success", imported);
        }
    }
}
