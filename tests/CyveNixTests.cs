using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using BackupTasks;
using CyveNix;
using ElvaTor;
using LocalCtrl;
using RalbeVel;
using ZalvoRix;
using Xunit;

namespace Zalmelia.Tests
{
    // UserSettings as ZalmeliaCLStartup starts it (GetSettings, location startup, Save/FreeSettings), with the user's
    // local data folder (Mono: $XDG_DATA_HOME) pointed at a temp folder before UserSettings is first touched.
    public class CyveNixTests : IDisposable
    {
        private static readonly string s_Data = Path.Combine(Path.GetTempPath(), "zt_cyvenix_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Dir = Path.Combine(s_Data, "work");
        // Local indexes are created in this drive's root folder first (ChooseAndAddLocationForSerial).
        private static readonly string s_IndexRoot = Path.Combine("/", BackupIndexManager.DefaultRootBackupIndexFolder);
        private static readonly bool s_IndexRootExisted = Directory.Exists(s_IndexRoot);

        public CyveNixTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", s_Data);
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            UserSettings settings = UserSettings.Settings;
            if (settings.HasBackupIndexManager)
            {
                settings.BackupIndexManager.UnloadAll();
                foreach (BackupIndexLocation location in settings.BackupIndexManager.GetAllLocations())
                    if (location.IndexBasePath.StartsWith(s_IndexRoot, StringComparison.Ordinal) && Directory.Exists(location.IndexBasePath))
                        Directory.Delete(location.IndexBasePath, true);
            }
            UserSettings.FreeSettings();
            if (!s_IndexRootExisted && Directory.Exists(s_IndexRoot) && Directory.GetDirectories(s_IndexRoot).Length == 0)
                Directory.Delete(s_IndexRoot, true);
            FreeSettingsAndDelete(s_Data);
        }

        // The program may still read UserSettings.Settings on a pool thread after a test has freed them (a user
        // message is reported to the web service, a partner update is sent), and that makes the settings folder again
        // in the test's data folder; so settings are freed and the folder deleted until it stays gone.
        internal static void FreeSettingsAndDelete(string folder)
        {
            for (int tries = 0; Directory.Exists(folder); tries++)
            {
                UserSettings.FreeSettings();
                try { Directory.Delete(folder, true); }
                catch (IOException) when (tries < 50) { }
                Thread.Sleep(200);
            }
        }

        private static UserSettings restart()
        {
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            if (settings.ZalmeliaSecrets == null)
            {
                settings.ZalmeliaSecrets = new ZalmeliaSecrets(0, 32, 16); // as CwsHelper.Login stores them
                settings.Save(PersistItems.State);
            }
            if (settings.HasBackupIndexManager && settings.BackupIndexManager.DoLocationStartup())
                settings.Save(PersistItems.BackupIndexManager);
            return settings;
        }

        [Fact]
        public void SettingsAndStateRoundTripWithProtectedFields()
        {
            UserSettings settings = restart();
            Assert.StartsWith(s_Data, UserSettings.Settings.BasePath);
            settings.Email = "ann@example.org";
            settings.Password = new byte[] { 1, 2, 3, 4 };
            settings.ProxyPassword = "secret proxy";
            settings.License = ZalmeliaLicense.Pro;
            settings.Save(PersistItems.Settings | PersistItems.State);

            string files = string.Concat(Array.ConvertAll(Directory.GetFiles(settings.BasePath), File.ReadAllText));
            Assert.DoesNotContain("ann@example.org", files);
            Assert.DoesNotContain("secret proxy", files);

            settings = restart();
            Assert.Equal("ann@example.org", settings.Email);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, settings.Password);
            Assert.Equal("secret proxy", settings.ProxyPassword);
            Assert.True(settings.IsPro);
        }

        [Fact]
        public void BackupIndexLocationIsCreatedForThisMachinesDriveAndFoundAgain()
        {
            string serial = LCFManager.GetCurrentSerialForPath(m_Dir);
            Assert.Equal(8, serial.Length);
            Assert.Equal('/', Win32Helper.GetLetterForSerial(serial));

            UserSettings settings = restart();
            settings.BackupIndexManager.GetBackupIndexForSerial(serial);
            Assert.StartsWith(s_IndexRoot, settings.BackupIndexManager.GetLocationForSerial(serial).IndexBasePath);
            settings.BackupIndexManager.UnloadBackupIndexForSerial(serial);
            settings.BackupIndexManager.MoveIndex(serial, m_Dir);
            settings.Save(PersistItems.BackupIndexManager);

            settings = restart();
            Assert.True(settings.BackupIndexManager.HasLocationForSerial(serial));
            string indexPath = settings.BackupIndexManager.GetIndexPathForSerial(serial);
            Assert.StartsWith(m_Dir, indexPath);
            Assert.True(File.Exists(indexPath));
            Assert.Equal(BackupIndexStatus.Ok, settings.BackupIndexManager.GetIndexStatus(serial, true, true));
        }

        [Fact]
        public void SelectedBackupItemIsConfiguredIntoTheDrivesLcfGroup()
        {
            string folder = Path.Combine(m_Dir, "Docs");
            Directory.CreateDirectory(folder);
            UserSettings settings = restart();
            uint id = settings.BackupItemManager.GetNextUserId();
            LocalCtrlFile lcf = new LocalCtrlFile(id);
            lcf.IncludePath(folder, true, true);
            BackupItem item = new BackupItem(id, BackupItemType.Folder, null, "Docs", "", true);
            item.SetFolderLcf(folder, lcf);
            settings.BackupItemManager.AddBackupItem(item);

            settings.BackupItemManager.ConfigureLCFAndIndexes(settings.BackupLCFManager, settings.BackupIndexManager);

            LcfGroup group = settings.BackupLCFManager.GetGroupForSerial(item.Serial);
            Assert.True(group.IsPathIncluded(id, folder));
            Assert.False(group.IsPathIncluded(id, m_Dir));
        }

        [Fact]
        public void BackupLogIsWrittenAndReadBack()
        {
            LogManager log = restart().BackupLogManager;
            log.Log(LogEntryType.File, LogEntrySeverity.Ok, Path.Combine(m_Dir, "a.txt"), null, 10);
            log.Log(LogEntryType.File, LogEntrySeverity.Error, Path.Combine(m_Dir, "b.txt"), new IOException("locked"), 20);
            log.EndLog();

            log.OpenCurrentLog();
            Assert.Equal(2, log.GetLogEntries(false));
            Assert.Equal(1, log.GetLogEntries(true));
            LogEntryType type;
            LogEntrySeverity severity;
            string path, error;
            DateTime date;
            long size;
            int version;
            Assert.True(log.GetLogEntry(0, true, out type, out severity, out path, out error, out date, out size, out version));
            Assert.Equal(Path.Combine(m_Dir, "b.txt"), path);
            Assert.Equal(LogEntrySeverity.Error, severity);
            Assert.Contains("locked", error);
            Assert.Equal(20, size);
            log.CloseCurrentLog();
        }

        // The restore wizard's other-folder choice (RWOptionsPage), then the restore as TaskLocalRestore builds it.
        [Fact]
        public void RestoreToAnotherFolderPutsTheFilesWithTheirFoldersUnderIt()
        {
            string items = Path.Combine(m_Dir, "items"), custom = Path.Combine(m_Dir, "elsewhere");
            Directory.CreateDirectory(Path.Combine(items, "sub"));
            File.WriteAllText(Path.Combine(items, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(items, "sub", "b.txt"), "bravo");
            UserSettings settings = restart();
            string serial = LCFManager.GetCurrentSerialForPath(m_Dir), groupPath = Path.Combine(m_Dir, "backup.bdg");
            LcfGroup group = new LcfGroup('/', "", serial);
            group.IncludePath(items, true, true);
            group.Save(groupPath);
            BackupIndexManager indexes = settings.BackupIndexManager;
            indexes.GetBackupIndexForSerial(serial);
            indexes.UnloadBackupIndexForSerial(serial);
            BkupTask backup = new BkupTask(false, true, true, false, groupPath, null, indexes.GetIndexPathForSerial(serial),
                indexes.GetFilesPathForSerial(serial), settings.ZalmeliaSecrets, false, null, null, null, "/usr/bin/xdelta3");
            backup.Start();
            Assert.True(backup.Join(30000) && backup.LastException == null);
            settings.RestoreLCFManager.AddLcfForDrive(serial, '/', "").IncludePath(items, true, true);
            settings.DeletedLCFManager.AddLcfForDrive(serial, '/', "");
            settings.Save(PersistItems.RestoreOptions);

            settings.RedirectorManager.ClearAndMapDrives(indexes);
            settings.RedirectorManager.UpdateCustomRestorePath(serial, custom, true);
            RestoreTask restore = new RestoreTask(false, false, true, true, settings.RestoreLCFManager.GetGroupPathForSerial(serial),
                settings.DeletedLCFManager.GetGroupPathForSerial(serial), indexes.GetIndexPathForSerial(serial), indexes.GetFilesPathForSerial(serial),
                settings.ZalmeliaSecrets, true, false, 0, new TaskRestoreDelegates(new TaskLocalRestore(serial)).RestoreTask_FileDelegate, null, null,
                settings.RedirectorManager.GetRedirectorForSerial(serial), "/usr/bin/xdelta3");
            restore.Start();
            Assert.True(restore.Join(30000) && restore.LastException == null);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(custom, "a.txt")));
            Assert.Equal("bravo", File.ReadAllText(Path.Combine(custom, "sub", "b.txt")));
            Assert.Equal(2, Directory.GetFiles(custom, "*", SearchOption.AllDirectories).Length);
            Assert.Equal(2, settings.BackupStats.GetPartnerStats(-1).SessionRestoreFiles); // what the restore's end reports
        }

        // The partner's copy of the index is given a location as IndexGetDialog and TaskRemoteGetIndex give it, after
        // the local index's startup (BackupIndexManager.DoIndexStartup).
        [Fact]
        public void PartnersCopyOfTheIndexTakesTheDriveOfTheLocalIndex()
        {
            const int partner = 919;
            string serial = LCFManager.GetCurrentSerialForPath(m_Dir);
            UserSettings settings = restart();
            settings.BackupLCFManager.AddLcfForDrive(serial, '/', "").IncludePath(m_Dir, true, true);
            settings.Save(PersistItems.BackupLCFManager);
            BackupIndexManager.DoIndexStartup();

            BackupIndexLocation remote = settings.BackupIndexManager.ChooseAndAddLocationForSerial(serial, partner, BackupIndexType.Remote, 0);
            HeaderRecord header;
            bool read = settings.BackupIndexManager.GetBackupIndexForSerial(serial, partner, BackupIndexType.Remote).GetHeader(out header);
            settings.BackupIndexManager.UnloadAll();
            Directory.Delete(Path.GetDirectoryName(remote.IndexBasePath.TrimEnd('/')), true);
            Assert.True(read);
            Assert.Equal('/', header.HintDriveLetter);
            Assert.Equal('/', remote.HintLetter);
        }

        [Fact]
        public void FinishedRestoreIsNotRequestedAgainAfterARestart()
        {
            UserSettings settings = restart();
            settings.RestoreRequested = true; // as the console sets it when the wizard ends
            settings.Save(PersistItems.All);
            TaskRestoreFinalize finalize = new TaskRestoreFinalize(false, -1);
            finalize.Start();
            Assert.True(finalize.Join(10000) && !finalize.Failed);

            Assert.False(restart().RestoreRequested);
        }

        // Settings' index search (BackupIndexSearchDialog): a full search of every drive, reporting progress.
        [Fact]
        public void FullIndexSearchFindsTheMovedIndexAndReportsItsDrive()
        {
            string serial = LCFManager.GetCurrentSerialForPath(m_Dir);
            UserSettings settings = restart();
            settings.BackupIndexManager.GetBackupIndexForSerial(serial);
            settings.BackupIndexManager.UnloadBackupIndexForSerial(serial);
            settings.BackupIndexManager.MoveIndex(serial, m_Dir);
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            List<string> reported = new List<string>();
            worker.ProgressChanged += (s, e) => reported.Add((string)e.UserState);
            Dictionary<BackupIndexKey, BackupIndexLocator> found = new Dictionary<BackupIndexKey, BackupIndexLocator>();

            MiscHelper.FindLocatorFiles(false, worker, ref found);

            Assert.Contains("/", reported);
            Assert.Contains(found.Values, l => l.FullPath.StartsWith(m_Dir, StringComparison.Ordinal));
        }
    }
}
