using System;
using System.IO;
using CyveNix;
using ElvaTor;
using LocalCtrl;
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

        static CyveNixTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", s_Data);
        }

        public CyveNixTests()
        {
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
            Directory.Delete(s_Data, true);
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
    }
}
