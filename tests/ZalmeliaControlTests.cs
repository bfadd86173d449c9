using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyveNix;
using ElvaTor;
using LocalCtrl;
using RalbeVel;
using WelteLix;
using Xunit;
using ZalmeliaControls;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The GUI's engine as ZalmeliaStartup creates it (after GetSettings and location startup), and the hand-off
    /// of a second start to the first instance.
    /// </summary>
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class ZalmeliaControlTests : IDisposable
    {
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "zt_control_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Src, m_IndexDir;

        public ZalmeliaControlTests()
        {
            m_Src = Path.Combine(m_Data, "src");
            m_IndexDir = Path.Combine(m_Data, "index");
            Directory.CreateDirectory(Path.Combine(m_Src, "sub"));
            Directory.CreateDirectory(m_IndexDir);
            File.WriteAllText(Path.Combine(m_Src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(m_Src, "sub", "b.txt"), "bravo");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Data, "user"));
        }

        public void Dispose()
        {
            if (UserSettings.Settings.HasBackupIndexManager)
                UserSettings.Settings.BackupIndexManager.UnloadAll();
            CyveNixTests.FreeSettingsAndDelete(m_Data);
        }

        // A configured user with a backup set selecting m_Src, its index in m_IndexDir, no partner comms, and the
        // last backup just done, so that only a request starts one.
        private UserSettings start()
        {
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            settings.ZalmeliaSecrets = new ZalmeliaSecrets(0, 32, 16);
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
            settings.ConfigurationCompleted = true;
            settings.RemoteBackupEnabled = false;
            settings.SquatterBackupEnabled = false;
            settings.BackupTime = DateTime.Now.AddMinutes(-1);
            settings.LastBackupCompleted = DateTime.Now;
            settings.LastLocalVerify = DateTime.Now;
            settings.Save(PersistItems.Everything);
            if (settings.HasBackupIndexManager && settings.BackupIndexManager.DoLocationStartup())
                settings.Save(PersistItems.BackupIndexManager);
            return settings;
        }

        [Fact]
        public void RequestedBackupRunsWithStateAndProgressEvents()
        {
            UserSettings settings = start();
            ZalmeliaControl control = new ZalmeliaControl();
            List<ZalmeliaLocalState> states = new List<ZalmeliaLocalState>();
            List<string> files = new List<string>();
            int progressEvents = 0;
            TaskCompleteEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            control.LocalStateChanged += delegate(object s, LocalStateChangedEventArgs e) { lock (states) states.Add(e.CurrentState); };
            control.FileStarted += delegate(object s, PathEventArgs e) { lock (files) files.Add(e.Path); };
            control.ProgressChanged += delegate { Interlocked.Increment(ref progressEvents); };
            control.LocalTaskComplete += delegate(object s, TaskCompleteEventArgs e) { completed = e; done.Set(); };

            control.StartZalmelia();
            control.GuiStartupComplete();
            Thread.Sleep(1500);
            Assert.Empty(files); // nothing is due until asked for
            control.RequestBackup();
            Assert.True(done.WaitOne(60000), "the backup did not complete");

            Assert.Equal(ZalmeliaLocalState.LocalBackup, completed.AppState);
            Assert.False(completed.Failed || completed.Cancelled);
            Assert.Contains(ZalmeliaLocalState.LocalBackup, states);
            Assert.Contains(Path.Combine(m_Src, "sub", "b.txt"), files);
            Assert.True(progressEvents > 0);
            Assert.False(settings.BackupRequested);
            string serial = LCFManager.GetCurrentSerialForPath(m_Src);
            Assert.Equal(2, Directory.GetFiles(settings.BackupIndexManager.GetFilesPathForSerial(serial), "*", SearchOption.AllDirectories).Length);

            control.RequestShutdown();
            for (int i = 0; i < 100 && !control.IsShutdownComplete; i++)
                Thread.Sleep(100);
            Assert.True(control.IsShutdownComplete);
            Assert.Equal(ZalmeliaLocalState.Idle, control.LocalState);
        }

        // A new user (the Configuration Assistant is open, Skype not running): comms wait for the assistant, so no
        // Skype connect screen is asked for while the user may still untick Skype there.
        [Fact]
        public void NoSkypeScreenIsAskedForWhileTheAssistantIsOpen()
        {
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", Path.Combine(m_Data, "skype"));
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            Assert.True(settings.IsConfigurationAssistantNeeded() && settings.CommsNeeded);
            ZalmeliaControl control = new ZalmeliaControl();
            List<GuiAction> actions = new List<GuiAction>();
            control.StartZalmelia();
            control.GuiStartupComplete();
            for (int i = 0; i < 80; i++, Thread.Sleep(100))
                for (GuiAction action; (action = control.NextGuiAction()) != GuiAction.None; )
                    actions.Add(action);
            control.RequestShutdown();
            for (int i = 0; i < 100 && !control.IsShutdownComplete; i++)
                Thread.Sleep(100);
            Assert.Contains(GuiAction.ConfigurationAssistant, actions);
            Assert.DoesNotContain(GuiAction.SkypeConnect, actions);
        }

        private class Notification : IOtherInstanceNotification
        {
            public readonly ManualResetEvent Shown = new ManualResetEvent(false);
            public void OtherInstanceRequestsShowWindow() { Shown.Set(); }
            public void CloseMessageReceived() { }
        }

        [Fact]
        public void SecondStartHandsOverToTheFirstInstance()
        {
            string name = "zt_instance_" + Guid.NewGuid().ToString("N");
            Notification first = new Notification();
            using (SingleInstanceMutex firstLock = new SingleInstanceMutex(name))
            using (OtherInstanceChannel channel = OtherInstanceChannel.Listen(name, first))
            {
                Assert.True(firstLock.FirstInstance);
                using (SingleInstanceMutex secondLock = new SingleInstanceMutex(name))
                    Assert.False(secondLock.FirstInstance);
                Assert.True(OtherInstanceChannel.Send(name, OtherInstanceChannel.ShowMessage));
                Assert.True(first.Shown.WaitOne(5000));
            }
            // With nobody listening (e.g. the command line holds the lock) the hand-off reports failure.
            Assert.False(OtherInstanceChannel.Send(name, OtherInstanceChannel.ShowMessage));
            File.Delete(Path.Combine(Path.GetTempPath(), name + ".instance.lock"));
        }
    }
}
