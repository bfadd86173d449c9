using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BackupTasks;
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
        private readonly string m_Serial;
        private DialogResult m_Answer;
        private Timer m_Watcher;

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
            string serial = m_Serial = LCFManager.GetCurrentSerialForPath(m_Dir);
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
            m_Watcher?.Stop();
            UserSettings.Settings.BackupIndexManager.UnloadAll();
            CyveNixTests.FreeSettingsAndDelete(s_Data);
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
            m_Answer = boxAnswer;
            Timer timer = m_Watcher = new Timer();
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
                            target.DialogResult = target is ZalmeliaMessageBox ? m_Answer : DialogResult.Cancel;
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

        // The messages the tasks post after a backup, restore, purge and verify open the log their links name; the export
        // advice opens the export dialog.
        [Fact]
        public void MessageLinksOpenTheirLogOrDialog()
        {
            using (Form form = new Form())
            using (UserMessageControl control = new UserMessageControl())
            {
                form.Controls.Add(control);
                Timer watcher = watchModals(DialogResult.No, form);
                form.Show();
                LinkLabel link = (LinkLabel)control.Controls.Find("linkCustom", true)[0];
                foreach (UserMessageType type in new[] { UserMessageType.Backup, UserMessageType.ViewMessageAndRestoreLog, UserMessageType.PurgeResult, UserMessageType.VerifyResult, UserMessageType.Export })
                {
                    UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, type, "Title", "Text", String.Empty, "Link");
                    pump(300);
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    pump(200);
                }
                watcher.Stop();
                Assert.Equal(new[] { "ViewLogDialog", "ViewLogDialog", "ViewLogDialog", "ViewLogDialog", "BackupIndexExportDialog" }, m_Dialogs.ToArray());
            }
        }

        // A wizard widens itself when it loads: centred on the console at the top left it still opens whole on the screen.
        [Fact]
        public void WizardOpensOnTheScreenOverTheConsole()
        {
            using (Form console = new Form())
            using (ConfigurationAssistant wizard = new ConfigurationAssistant())
            {
                console.StartPosition = FormStartPosition.Manual;
                console.Bounds = new System.Drawing.Rectangle(44, 44, 584, 505);
                console.Show();
                wizard.Show(console);
                pump(300);
                Assert.True(wizard.Width > console.Width);
                Assert.True(Screen.GetWorkingArea(wizard).Contains(wizard.Bounds), wizard.Bounds.ToString());
                wizard.Dispose();
            }
        }

        // Backs up one file (not in the backup set) to the local index, as a local backup does.
        private void backupOneFile()
        {
            string src = Path.Combine(s_Data, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            LcfGroup group = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            group.IncludePath(src, true, true);
            group.Save(Path.Combine(s_Data, "set.bdg"));
            BackupIndexLocation location = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(m_Serial);
            BkupTask backup = new BkupTask(false, true, true, false, Path.Combine(s_Data, "set.bdg"), null, location.IndexPath,
                location.IndexFilesPath, UserSettings.Settings.ZalmeliaSecrets, false, (p, s, b, e, size) => BkupTask.FileStartResult.Success,
                null, null, "/usr/bin/xdelta3");
            backup.Start();
            backup.Join();
            Assert.True(backup.TaskCompleted);
        }

        // Shows the wizard and presses Next until the page stays (or the wizard closes); before each press, beforeNext
        // may fill the page. Returns the pages shown.
        private static List<string> walk(ZalmeliaBaseWizard wizard, Action<ZalmeliaBaseWizardPage> beforeNext)
        {
            wizard.Show();
            pump(300);
            Button next = (Button)wizard.Controls.Find("buttonNext", true)[0];
            List<string> pages = new List<string> { wizard.CurrentPage.Name };
            for (int i = 0; i < 8 && wizard.Visible; i++)
            {
                beforeNext?.Invoke(wizard.CurrentPage);
                next.PerformClick();
                pump(300);
                if (!wizard.Visible || wizard.CurrentPage.Name == pages[pages.Count - 1])
                    break;
                pages.Add(wizard.CurrentPage.Name);
            }
            return pages;
        }

        // The local restore: the type page leads to the local page, which lists the index and scans it for deleted
        // items; choosing "restore all" skips the file page, and Finish on the last page ends the wizard with OK.
        [Fact]
        public void RestoreWizardWalksALocalRestoreOfAllItemsToTheEnd()
        {
            backupOneFile();
            using (RestoreWizard wizard = new RestoreWizard())
            {
                Timer watcher = watchModals(DialogResult.Yes, wizard);
                int listed = -1;
                List<string> pages = walk(wizard, page =>
                {
                    if (page.Name == "RWLocalPage")
                        listed = ((ListView)page.Controls.Find("listViewLocal", true)[0]).Items.Count;
                    foreach (Control c in page.Controls.Find("radioRestoreAll", true))
                        ((RadioButton)c).Checked = true;
                });
                Assert.Equal(new[] { "RWTypePage", "RWLocalPage", "RWWelcomePage", "RWOptionsPage", "RWRestorePage" }, pages.ToArray());
                Assert.Equal(1, listed);
                Assert.False(UserSettings.Settings.RestoreIsRemote);
                pump(200);
                watcher.Stop();
                Assert.False(wizard.Visible);
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
        }

        // "Choose files": the backed-up file added with Add File (picked in the item dialog) enables Next, and the wizard
        // goes on to the end.
        [Fact]
        public void RestoreWizardAddFileEnablesNextAndADoubleClickEditsTheRow()
        {
            backupOneFile();
            // The drive hint a backup of the set writes into the index header
            UserSettings.Settings.BackupIndexManager.UpdateIndexHeader(m_Serial, '/', "vol", IndexHeaderVolumeAttributes.None);
            string file = Path.Combine(s_Data, "src", "a.txt");
            using (RestoreWizard wizard = new RestoreWizard())
            {
                Timer watcher = watchModals(DialogResult.Yes, wizard);
                Timer picker = new Timer { Interval = 100 };
                picker.Tick += delegate
                {
                    foreach (Form f in new List<Form>(OpenForms()))
                        if (f is ZalmeliaItemSelectDialog && f.Visible)
                        {
                            // The file's node, reached from the drive node '/' a folder at a time
                            TreeView tree = (TreeView)f.Controls.Find("treeView", true)[0];
                            TreeNode node = null;
                            foreach (TreeNode top in tree.Nodes)
                                foreach (TreeNode drive in top.Nodes)
                                    if (drive.Text.Contains("/"))
                                        node = drive;
                            if (node == null)
                                continue;
                            foreach (string part in file.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                node.Expand();
                                node = new List<TreeNode>(System.Linq.Enumerable.Cast<TreeNode>(node.Nodes)).Find(n => n.Text == part);
                            }
                            tree.SelectedNode = node;
                            ((Button)f.Controls.Find("buttonOK", true)[0]).PerformClick();
                        }
                };
                picker.Start();
                Assert.Equal("RWFilesPage", walk(wizard, page =>
                {
                    foreach (Control c in page.Controls.Find("radioRestoreCustom", true))
                        ((RadioButton)c).Checked = true;
                }).FindLast(name => true));
                Button next = (Button)wizard.Controls.Find("buttonNext", true)[0];
                ((Button)wizard.CurrentPage.Controls.Find("buttonAddFile", true)[0]).PerformClick();
                picker.Stop();
                Assert.True(next.Enabled);
                // A double click on the row opens its edit dialog (under Mono through the list's MouseDoubleClick).
                ListView list = (ListView)wizard.CurrentPage.Controls.Find("listViewBOs", true)[0];
                list.Items[0].Selected = true;
                typeof(ListView).GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
                Assert.Contains("RestoreFileEditDialog", m_Dialogs);
                Assert.Equal(new[] { "RWFilesPage", "RWOptionsPage", "RWRestorePage" }, walk(wizard, null).ToArray());
                pump(200);
                watcher.Stop();
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
        }

        // The item dialog shows "Show deleted items" above the tree and the version below it; choosing a folder hides
        // them and gives their room to the tree.
        [Fact]
        public void ItemDialogTreeTakesTheRoomOfTheHiddenFileOptions()
        {
            int[] heights = new int[2];
            foreach (bool folder in new[] { false, true })
                using (ZalmeliaItemSelectDialog dialog = new ZalmeliaItemSelectDialog())
                {
                    dialog.SetBrowseMode(folder, "Choose");
                    Control tree = dialog.Controls.Find("treeView", true)[0];
                    if (!folder)
                        Assert.True(dialog.Controls.Find("checkShowDeleted", true)[0].Bottom <= tree.Top
                            && tree.Bottom <= dialog.Controls.Find("comboVersion", true)[0].Top);
                    heights[folder ? 1 : 0] = tree.Height;
                }
            Assert.True(heights[1] > heights[0]);
        }

        // A file backed up to the index is not in the (empty) backup set: the preview finds it, and the wizard moves on
        // to the preview and purge pages, where Next waits for the confirmation.
        [Fact]
        public void PurgeWizardPreviewsAFileNotInTheSetAndWaitsForConfirmation()
        {
            backupOneFile();
            UserSettings.Settings.PurgeIsDeleted = false;
            using (PurgeWizard wizard = new PurgeWizard())
            {
                Timer watcher = watchModals(DialogResult.Yes, wizard);
                Assert.Equal(new[] { "PWWelcomePage", "PWPreviewPage", "PWPurgePage" }, walk(wizard, null).ToArray());
                Assert.False(((Button)wizard.Controls.Find("buttonNext", true)[0]).Enabled);
                wizard.Close();
                pump(200);
                watcher.Stop();
                Assert.False(wizard.Visible);
            }
        }

        // A new user with Skype signed in: the welcome page leads to sign-in, where a new account is created on the
        // web service; no partner is chosen (No: go on without one) and no items are picked (Yes: go on), up to the
        // last page.
        [Fact]
        public void ConfigurationAssistantCreatesAnAccountAndWalksToTheBackupPage()
        {
            Directory.CreateDirectory(Path.Combine(s_Data, "skype"));
            File.WriteAllText(Path.Combine(s_Data, "skype", "profile.txt"), "handle ann.user Ann\ncontact bob.user Bob\n");
            string email = "ann" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using (ConfigurationAssistant wizard = new ConfigurationAssistant())
            {
                Timer watcher = watchModals(DialogResult.Yes, wizard);
                List<string> pages = walk(wizard, page =>
                {
                    foreach (string box in new[] { "textBoxEmail", "textBoxPassword", "textBoxConfirmPassword", "textBoxAnswer" })
                        foreach (Control c in page.Controls.Find(box, true))
                            c.Text = box == "textBoxEmail" ? email : box == "textBoxAnswer" ? "Leeds" : "secret12";
                    m_Answer = page.Name == "CAPartnerPage" ? DialogResult.No : DialogResult.Yes;
                });
                Assert.Equal(new[] { "CAWelcomePage", "CALoginPage", "CAPartnerPage", "CAFilesPage", "CABackupPage" }, pages.ToArray());
                Assert.Equal(email, UserSettings.Settings.Email);
                wizard.Close(); // asks first, answered Yes
                pump(200);
                watcher.Stop();
                Assert.False(wizard.Visible);
            }
        }
    }
}
