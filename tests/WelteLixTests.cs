using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CyveNix;
using LocalCtrl;
using WelteLix;
using Xunit;

namespace Zalmelia.Tests
{
    // The settings dialog and the restore wizard as the console opens them, shown non-modally under Xvfb on real
    // UserSettings (started as CyveNixTests starts them: $XDG_DATA_HOME at a temp folder) with one local backup index.
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class WelteLixTests : IDisposable
    {
        private static readonly string s_Data = Path.Combine(Path.GetTempPath(), "zt_weltelix_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Dir = Path.Combine(s_Data, "work");
        private readonly List<string> m_Dialogs = new List<string>();

        public WelteLixTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", s_Data);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", Path.Combine(s_Data, "skype"));
            Directory.CreateDirectory(m_Dir);
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            settings.ZalmeliaSecrets = new ElvaTor.ZalmeliaSecrets(0, 32, 16);
            settings.Save(PersistItems.State);
            // One local index, kept in the work folder (as a backup to this drive leaves it)
            string serial = LCFManager.GetCurrentSerialForPath(m_Dir);
            settings.BackupIndexManager.GetBackupIndexForSerial(serial);
            settings.BackupIndexManager.UnloadBackupIndexForSerial(serial);
            string created = Path.GetDirectoryName(settings.BackupIndexManager.GetLocationForSerial(serial).IndexBasePath + "/");
            settings.BackupIndexManager.MoveIndex(serial, m_Dir);
            if (Directory.Exists(created) && !created.StartsWith(s_Data, StringComparison.Ordinal))
                Directory.Delete(created, true);
            settings.Save(PersistItems.BackupIndexManager);
        }

        public void Dispose()
        {
            UserSettings.Settings.BackupIndexManager.UnloadAll();
            UserSettings.FreeSettings();
            Directory.Delete(s_Data, true);
        }

        private static void pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        // Notes each modal dialog that opens over ours and, after a moment, answers it as a person would: a message
        // box with boxAnswer, any other dialog with Cancel (posted, so the tick never blocks in a nested dialog).
        private Timer watchModals(DialogResult boxAnswer, params Form[] ours)
        {
            Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in new List<Form>(OpenForms()))
                {
                    if (Array.IndexOf(ours, f) >= 0 || !f.Visible)
                        continue;
                    if (!seen.ContainsKey(f))
                    {
                        seen[f] = DateTime.Now;
                        m_Dialogs.Add(f.GetType().Name);
                    }
                    else if (seen[f] != DateTime.MaxValue && DateTime.Now - seen[f] > TimeSpan.FromSeconds(1))
                    {
                        seen[f] = DateTime.MaxValue;
                        Form target = f;
                        f.BeginInvoke((MethodInvoker)delegate
                        {
                            target.DialogResult = target is ZalmeliaMessageBox ? boxAnswer : DialogResult.Cancel;
                        });
                    }
                }
            };
            timer.Start();
            return timer;
        }

        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form f in Application.OpenForms)
                yield return f;
        }

        [Fact]
        public void SettingsDialogShowsEachPageWhenItsTabIsChosen()
        {
            using (ZalmeliaSettingsDialog dialog = new ZalmeliaSettingsDialog(false, null))
            {
                Timer watcher = watchModals(DialogResult.No, dialog);
                dialog.Show();
                pump(300);
                ListView tabs = (ListView)dialog.Controls.Find("listViewPages", true)[0];
                Assert.Equal(5, tabs.Items.Count);
                for (int i = tabs.Items.Count - 1; i >= 0; i--)
                {
                    tabs.Items[i].Selected = true;
                    pump(200);
                    List<string> visible = new List<string>();
                    foreach (Control c in dialog.Controls)
                        if (c is ZalmeliaSettingsBasePage && c.Visible)
                            visible.Add(((ZalmeliaSettingsBasePage)c).DisplayName);
                    Assert.Equal(new[] { tabs.Items[i].Name }, visible.ToArray());
                }
                ((Button)dialog.Controls.Find("buttonCancel", true)[0]).PerformClick();
                pump(200);
                watcher.Stop();
                Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
                Assert.Equal(new[] { "ZalmeliaMessageBox" }, m_Dialogs.ToArray()); // Skype is not attached
            }
        }

        // The local restore: the type page leads to the local page, which lists the index; Next there starts the
        // deleted-items scan, and cancelling it (Yes to its question) keeps the wizard on the local page; closing asks first.
        [Fact]
        public void RestoreWizardWalksToTheLocalPageAndItsScan()
        {
            using (RestoreWizard wizard = new RestoreWizard())
            {
                Timer watcher = watchModals(DialogResult.Yes, wizard);
                wizard.Show();
                pump(300);
                Button next = (Button)wizard.Controls.Find("buttonNext", true)[0];
                List<string> pages = new List<string> { wizard.CurrentPage.Name };
                for (int i = 0; i < 8 && wizard.Visible; i++)
                {
                    next.PerformClick();
                    pump(300);
                    if (wizard.CurrentPage.Name == pages[pages.Count - 1])
                        break;
                    pages.Add(wizard.CurrentPage.Name);
                }
                Assert.Equal(new[] { "RWTypePage", "RWLocalPage" }, pages.ToArray());
                Assert.Single(((ListView)wizard.CurrentPage.Controls.Find("listViewLocal", true)[0]).Items);
                Assert.False(UserSettings.Settings.RestoreIsRemote);
                wizard.Close(); // asks first, answered Yes
                pump(200);
                watcher.Stop();
                Assert.False(wizard.Visible);
                Assert.Equal(new[] { "DeletedScanDialog", "ZalmeliaMessageBox", "ZalmeliaMessageBox" }, m_Dialogs.ToArray());
            }
        }
    }
}
