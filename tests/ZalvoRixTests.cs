using System;
using System.Collections.Generic;
using System.IO;
using ElvaTor;
using ZalvoRix;
using Xunit;

namespace Zalmelia.Tests
{
    public class ZalvoRixTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_zalvorix_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Bix;
        private readonly string m_A;
        private readonly string m_B;

        public ZalvoRixTests()
        {
            m_A = Path.Combine(m_Dir, "src", "A");
            m_B = Path.Combine(m_A, "B");
            Directory.CreateDirectory(m_B);
            Directory.CreateDirectory(Path.Combine(m_Dir, "bk"));
            m_Bix = Path.Combine(m_Dir, "bk", "cku1.bix");
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private BackupIndex open(bool create)
        {
            return BackupIndex.OpenBackupIndexObject(m_Bix, Path.Combine(m_Dir, "bk"), create, null);
        }

        // As BkupTaskWorker.backupFile adds a version: next record from the index, then add it.
        private static FileRecord backup(BackupIndex index, string folder, string filename, long size, uint attributes)
        {
            FileRecord fr = index.GetNextBackupFileRecord(folder, filename);
            fr.BkupAttributes = attributes;
            fr.OriginalFileSize = size;
            fr.BkupTime = DateTime.UtcNow.Ticks;
            fr.FileSetList = new ushort[] { 3 };
            Assert.True(index.AddBackupFileRecord(fr, false, null, null, true));
            return fr;
        }

        [Fact]
        public void VersionsFilesAndFoldersSurviveReopen()
        {
            BackupIndex index = open(true);
            FileRecord v1 = backup(index, m_A, "a.txt", 10, FileRecord.BkupAttributeEncrypted);
            backup(index, m_A, "a.txt", 20, FileRecord.BkupAttributeEncrypted);
            backup(index, m_B, "b.txt", 30, FileRecord.BkupAttributeDeleted);
            BackupIndex.ReleaseBackupIndexObject(index);
            Assert.Equal(0, BackupIndex.GetBackupIndexObjectOpenCount(m_Bix));

            index = open(false);
            try
            {
                List<FileRecord> versions = index.GetFileBackupVersions(m_A, "a.txt", -1);
                Assert.Equal(new uint[] { 1, 2 }, versions.ConvertAll(v => v.Version).ToArray());
                Assert.Equal(20, versions[1].OriginalFileSize);
                Assert.Equal(BackupIndex.GetBackupFilename(Path.Combine(m_Dir, "bk"), v1), BackupIndex.GetBackupFilename(Path.Combine(m_Dir, "bk"), versions[0]));
                Assert.StartsWith(Path.Combine(m_Dir, "bk", v1.FilenameHash[0].ToString("X2")) + "/", BackupIndex.GetBackupFilename(Path.Combine(m_Dir, "bk"), v1));
                Assert.Equal(3u, index.GetNextBackupFileRecord(m_A, "a.txt").Version);

                uint count = 0;
                List<FileRecord> files = index.GetFilesInFolder(m_A, 100, ref count, null, FileRecord.BkupAttributeRemoved);
                Assert.Equal("a.txt", Assert.Single(files).SrcFilename);
                Assert.Equal(2u, files[0].Version);
                Assert.Empty(index.GetFilesInFolder(m_B, 100, ref count, null, FileRecord.BkupAttributeDeleted));
                Assert.Empty(index.GetFilesInFolder(m_A, 100, ref count, new ushort[] { 4 }, 0));

                List<FolderRecord> sub = index.GetFoldersInFolder(m_A, 100, ref count, null);
                Assert.Equal("B/", Assert.Single(sub).SubfolderName);
                Assert.Equal(1u, sub[0].DeletedFileCount);
                FolderRecord root = Assert.Single(index.GetFoldersInFolder(".", null));
                Assert.Equal("/", root.SubfolderName);

                FolderRecord folder;
                Assert.True(index.GetFolder(m_A, out folder));
                Assert.Equal(2u, folder.FileCount);
                Assert.Equal(3u, folder.VersionCount);
                Assert.Equal(new ushort[] { 3 }, folder.FileSetList);
                Assert.False(index.GetFolder(Path.Combine(m_Dir, "none"), out folder));

                HeaderRecord header;
                Assert.True(index.GetHeader(out header));
                Assert.Equal("CKU", header.Signature);
                Assert.Equal(2u, header.NumFiles);
                Assert.NotEqual(0, header.CreationTime);
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        [Fact]
        public void RemovedVersionsAndRemoveFile()
        {
            BackupIndex index = open(true);
            try
            {
                FileRecord v1 = backup(index, m_A, "a.txt", 10, 0);
                backup(index, m_A, "a.txt", 20, 0);
                v1.BkupAttributes |= FileRecord.BkupAttributeRemoved;
                Assert.True(index.AddBackupFileRecord(v1, true));
                Assert.False(index.AddBackupFileRecord(v1, false));

                Assert.Equal(2, index.GetFileBackupVersions(v1).Count);
                Assert.Single(index.GetFileBackupVersions(v1, false));
                FileRecord found;
                Assert.True(index.GetFileData(m_A + "/a.txt", 0, out found));
                Assert.Equal(2u, found.Version);

                Assert.True(index.RemoveBackupFile(found));
                Assert.Equal(1u, index.NumVersions(m_A, "a.txt"));
                Assert.False(index.RemoveBackupFile(found));
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        [Fact]
        public void RegistryRecordsByKeyAndWildcard()
        {
            BackupIndex index = open(true);
            uint w = RegistryRecord.Wildcard;
            try
            {
                index.AddRegistryRecord(new RegistryRecord(1, 1, 1, new byte[] { 1 }));
                index.AddRegistryRecord(new RegistryRecord(1, 2, 0, new byte[] { 2 }));
                index.AddRegistryRecord(new RegistryRecord(2, 0, 0, new byte[] { 3 }));
                index.AddRegistryRecord(new RegistryRecord(1, 1, 1, new byte[] { 4, 5 }));
                Assert.Throws<ArgumentException>(() => index.AddRegistryRecord(new RegistryRecord(w, 0, 0, new byte[] { 1 })));
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }

            index = open(false);
            try
            {
                Assert.Equal(3, index.GetRegistryRecords(w, w, w).Count);
                List<RegistryRecord> ones = index.GetRegistryRecords(1, w, w);
                Assert.Equal(new byte[] { 4, 5 }, ones[0].Data);
                Assert.Equal(2, ones.Count);
                long since = ones[0].LastRecordWriteTime;
                Assert.Empty(index.GetRegistryRecords(w, w, w, since + 1, false, null));
                RegistryRecord enc = Assert.Single(index.GetRegistryRecords(2, w, w, 0, true, ZalmeliaSecrets.Default()));
                Assert.True(enc.IsEncrypted);
                Assert.Equal(new byte[] { 3 }, enc.CloneDecrypted(ZalmeliaSecrets.Default()).Data);

                index.RemoveRegistryRecords(1, w, w);
                Assert.Equal(2u, Assert.Single(index.GetRegistryRecords(w, w, w)).ID);
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        [Fact]
        public void DeleteBackupIndexRemovesIndexAndSideFiles()
        {
            BackupIndex.ReleaseBackupIndexObject(open(true));
            string bk = Path.Combine(m_Dir, "bk");
            File.WriteAllText(Path.Combine(bk, "cku00001.log"), "");
            File.WriteAllText(Path.Combine(bk, "tmp.edb"), "");
            File.WriteAllText(Path.Combine(bk, "keep.txt"), "");

            Assert.True(BackupIndex.DeleteBackupIndex(bk, "cku1.bix"));
            Assert.Equal(new[] { Path.Combine(bk, "keep.txt") }, Directory.GetFiles(bk));
            Assert.Throws<BackupIndex.BackupIndexException>(() => open(false));
        }
    }
}
