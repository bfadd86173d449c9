using System;
using System.IO;
using CyveNix;
using ElvaTor;
using LocalCtrl;
using RalbeVel;
using Xunit;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The command line's jobs: CommandLineProcessor created as ZalmeliaCLStartup creates it, after its start steps
    /// (UserSettings with the data folder at a temp folder, location startup), behind the Pro licence check.
    /// </summary>
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class CommandLineTests : IDisposable
    {
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "zt_cl_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Src, m_IndexDir;
        private readonly StringWriter m_Out = new StringWriter();
        private readonly TextWriter m_Console = Console.Out;

        public CommandLineTests()
        {
            m_Src = Path.Combine(m_Data, "src");
            m_IndexDir = Path.Combine(m_Data, "index");
            Directory.CreateDirectory(Path.Combine(m_Src, "sub"));
            Directory.CreateDirectory(m_IndexDir);
            File.WriteAllText(Path.Combine(m_Src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(m_Src, "sub", "b.txt"), "bravo");
            Console.SetOut(m_Out);
        }

        public void Dispose()
        {
            Console.SetOut(m_Console);
            if (UserSettings.Settings.HasBackupIndexManager)
                UserSettings.Settings.BackupIndexManager.UnloadAll();
            UserSettings.FreeSettings();
            Directory.Delete(m_Data, true);
        }

        // ZalmeliaCLStartup's steps before the processor, with a backup set selecting m_Src and its index in m_IndexDir.
        private void start(bool withBackupSet)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Data, "user"));
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            settings.ZalmeliaSecrets = new ZalmeliaSecrets(0, 32, 16);
            if (withBackupSet)
            {
                foreach (BackupItem defaultItem in settings.BackupItemManager.GetBackupItems())
                    defaultItem.Selected = false;
                uint id = settings.BackupItemManager.GetNextUserId();
                LocalCtrlFile lcf = new LocalCtrlFile(id);
                lcf.IncludePath(m_Src, true, true);
                BackupItem item = new BackupItem(id, BackupItemType.Folder, null, "Docs", "", true);
                item.SetFolderLcf(m_Src, lcf);
                settings.BackupItemManager.AddBackupItem(item);
                settings.BackupItemManager.ConfigureLCFAndIndexes(settings.BackupLCFManager, settings.BackupIndexManager);
                settings.BackupIndexManager.GetBackupIndexForSerial(item.Serial);
                settings.BackupIndexManager.UnloadBackupIndexForSerial(item.Serial);
                settings.BackupIndexManager.MoveIndex(item.Serial, m_IndexDir);
            }
            settings.Save(PersistItems.Everything);
            if (settings.HasBackupIndexManager && settings.BackupIndexManager.DoLocationStartup())
                settings.Save(PersistItems.BackupIndexManager);
        }

        private int run(params string[] args)
        {
            using (CommandLineProcessor processor = new CommandLineProcessor(args))
                return processor.Run();
        }

        [Fact]
        public void NoCommandPrintsTheUsage()
        {
            start(false);
            Assert.Equal(1, run("/t"));
            Assert.Contains("Usage:", m_Out.ToString());
        }

        [Fact]
        public void BadSwitchIsReportedAndTheRestRuns()
        {
            start(true);
            Assert.Equal(0, run("/x", "/l"));
            Assert.Contains("Unrecognised command - '/x'", m_Out.ToString());
        }

        [Fact]
        public void LocalBackupBacksUpTheChosenFiles()
        {
            start(true);
            Assert.Equal(0, run("/l"));
            string output = m_Out.ToString();
            Assert.Contains(Path.Combine(m_Src, "sub", "b.txt"), output);
            Assert.Contains("LOCAL BACKUP COMPLETED", output);
            string serial = LCFManager.GetCurrentSerialForPath(m_Src);
            Assert.Equal(2, Directory.GetFiles(UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(serial), "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void LocalVerifyChecksTheBackup()
        {
            start(true);
            Assert.Equal(0, run("/l"));
            Assert.Equal(0, run("/v"));
            Assert.Contains("LOCAL VERIFY FINISHED", m_Out.ToString());
        }
    }
}
