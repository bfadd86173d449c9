using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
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
        private bool m_Started;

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
            CyveNixTests.FreeSettingsAndDelete(m_Data);
        }

        // ZalmeliaCLStartup's steps before the processor for one user (data folder under m_Data), with a backup set
        // selecting m_Src and its index in m_IndexDir.
        private void start(bool withBackupSet, string user = "user")
        {
            if (m_Started && UserSettings.Settings.HasBackupIndexManager)
                UserSettings.Settings.BackupIndexManager.UnloadAll();
            m_Started = true;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Data, user));
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            if (settings.ZalmeliaSecrets == null)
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

        // A file that can't be read is logged as failed and fails the run; every other file is still stored.
        [Fact]
        public void FileThatCannotBeReadFailsAloneAndTheRestIsStored()
        {
            start(true);
            File.WriteAllText(Path.Combine(m_Src, "sub", "c.txt"), "charlie");
            using (new FileStream(Path.Combine(m_Src, "a.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(1, run("/l"));
            Assert.Contains("BACKUP FAILED: LOCAL", m_Out.ToString());
            string files = UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(LCFManager.GetCurrentSerialForPath(m_Src));
            Assert.Equal(2, Directory.GetFiles(files, "*", SearchOption.AllDirectories).Length);
        }

        // The settings folder (its logs open while the backup runs) is kept out of a set that holds it.
        [Fact]
        public void BackupOfTheFolderHoldingTheSettingsLeavesThemOut()
        {
            start(true, Path.Combine("src", "user"));
            Assert.Equal(0, run("/l"));
            Assert.Contains("LOCAL BACKUP COMPLETED", m_Out.ToString());
            Assert.DoesNotContain(UserSettings.Settings.BasePath, m_Out.ToString());
        }

        [Fact]
        public void LocalVerifyChecksTheBackup()
        {
            start(true);
            Assert.Equal(0, run("/l"));
            // A damaged backup file is reported and removed; a repaired fault does not fail the run.
            string files = UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(LCFManager.GetCurrentSerialForPath(m_Src));
            string damaged = Directory.GetFiles(files, "*", SearchOption.AllDirectories)[0];
            File.WriteAllText(damaged, "overwritten");
            Assert.Equal(0, run("/v"));
            Assert.Contains("BACKUP FAILED: FILE => " + m_Src, m_Out.ToString());
            Assert.Contains("LOCAL VERIFY FINISHED", m_Out.ToString());
            Assert.False(File.Exists(damaged));
        }

        [Fact]
        public void BackupSetShowsTheDriveOfAFolder()
        {
            start(true);
            BackupItem docs = UserSettings.Settings.BackupItemManager.GetBackupItems().Find(item => item.Name == "Docs");
            Assert.Equal("/", docs.GetDriveListDisplayString());
        }

        // A new web-service account logged in as LoginControl does, and its own Skype handle.
        private static string logIn(string first, out string skype)
        {
            string email = first.ToLowerInvariant() + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            skype = email.Split('@')[0];
            byte[] hash;
            ZalmeliaClientServer.PasswordHashBase.GenerateHash("secret1", out hash);
            bool failedToCall;
            StringCollection errors;
            Assert.True(CwsHelper.CreateAccount(email, hash, "Pet?", "Rex", first, "Lee", "**", false, out failedToCall, out errors));
            Assert.True(CwsHelper.Login(email, hash, false, out failedToCall));
            UserSettings.Settings.Email = email;
            UserSettings.Settings.Password = hash;
            return email;
        }

        // CommandLineHost (tests/CommandLineHost) running a command as one of the users, its output gathered.
        private Process host(string user, StringBuilder output, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommandLineHost.exe") + " " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(m_Data, user);
            info.EnvironmentVariables["ZALMELIA_SKYPE_PROFILE"] = Path.Combine(m_Data, user + ".skype");
            info.EnvironmentVariables["ZALMELIA_SKYPE_DIR"] = Path.Combine(m_Data, "skype");
            Process process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => output.AppendLine(e.Data);
            process.BeginOutputReadLine();
            return process;
        }

        [Fact]
        public void RemoteBackupGoesToThePartnerServingWithP()
        {
            // Bob's account first, so Ann can invite him; Bob accepts; Ann sees the approval and backs up locally
            // (her index made under the keys her login stored).
            start(false, "Bob");
            string bobSkype, annSkype;
            string bob = logIn("Bob", out bobSkype);
            UserSettings.Settings.Save(PersistItems.Everything);
            start(false, "Ann");
            logIn("Ann", out annSkype);
            bool failedToCall, wrongAccount;
            Assert.True(UserSettings.Settings.BackupPartnerManager.AddPartner(LocalCommsType.Skype, annSkype, bobSkype,
                1073741824L, bob, "Bob", true, true, out failedToCall, out wrongAccount));
            UserSettings.Settings.Save(PersistItems.Everything);
            File.WriteAllText(Path.Combine(m_Data, "Ann.skype"), "handle " + annSkype + " Ann\ncontact " + bobSkype + " Bob\n");
            File.WriteAllText(Path.Combine(m_Data, "Bob.skype"), "handle " + bobSkype + " Bob\ncontact " + annSkype + " Ann\n");
            start(false, "Bob");
            BackupPartnerManager partners = UserSettings.Settings.BackupPartnerManager;
            partners.UpdatePartnerList();
            BackupPartner inviter = partners.GetPartner(LocalCommsType.Skype, bobSkype, annSkype);
            // As InviteResponseDialog accepts, taking backups from the inviter.
            inviter.ReceivePermission = CommsPermission.Allow;
            inviter.BackupFrom = true;
            Assert.True(partners.UpdatePartnerReceiveStatus(inviter.Id, out failedToCall));
            Assert.True(partners.SetActivePartner(inviter.Id, out failedToCall));
            UserSettings.Settings.Save(PersistItems.Everything);
            start(true, "Ann");
            UserSettings.Settings.BackupPartnerManager.UpdatePartnerList();
            Assert.Equal(0, run("/l"));
            UserSettings.Settings.BackupIndexManager.UnloadAll();
            UserSettings.FreeSettings();
            m_Started = false;

            StringBuilder annOutput = new StringBuilder(), bobOutput = new StringBuilder();
            int exitCode = -1;
            using (Process peer = host("Bob", bobOutput, "/p", "/w:1"))
            {
                try
                {
                    for (int i = 0; i < 200 && !File.Exists(Path.Combine(m_Data, "skype", bobSkype + ".port")); i++)
                        Thread.Sleep(100);
                    using (Process user = host("Ann", annOutput, "/r", "/w:1"))
                    {
                        if (user.WaitForExit(150000))
                        {
                            user.WaitForExit();
                            exitCode = user.ExitCode;
                        }
                        else
                            user.Kill();
                    }
                }
                finally
                {
                    if (!peer.HasExited)
                        peer.Kill();
                    peer.WaitForExit();
                }
            }
            Assert.True(exitCode == 0 && annOutput.ToString().Contains("REMOTE BACKUP COMPLETED"), annOutput + "\n--- partner:\n" + bobOutput);

            // Bob's squatter index holds Ann's two files.
            start(false, "Bob");
            BackupIndexLocation squatter = Assert.Single(UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Squatter));
            int arrived = Directory.GetFiles(squatter.IndexFilesPath, "*", SearchOption.AllDirectories).Length;
            // The partner's index sits on the chosen drive's root, outside the test's folder.
            UserSettings.Settings.BackupIndexManager.UnloadAll();
            Directory.Delete(Path.GetDirectoryName(squatter.IndexBasePath), true);
            Assert.Equal(2, arrived);
        }
    }
}
