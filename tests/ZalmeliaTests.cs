using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using WelteLix;
using Xunit;
using ZalmeliaControls;

namespace Zalmelia.Tests
{
    // The GUI program from its start (ZalmeliaStartup.ZalmeliaMain, in this process under Xvfb), with the web service
    // stand-in on 127.0.0.1:8731 and the Skype stand-in.
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class ZalmeliaTests : IDisposable
    {
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "zt_gui_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", null);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", null);
            CyveNixTests.FreeSettingsAndDelete(m_Data);
        }

        // Each user's own settings, signed in to a new account of the stand-in.
        private UserSettings user(string name, byte[] hash)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Data, name));
            UserSettings.FreeSettings();
            UserSettings settings = UserSettings.GetSettings();
            bool failedToCall;
            StringCollection errors;
            Assert.True(CwsHelper.CreateAccount(name + "@example.org", hash, "Pet?", "Rex", name, "Lee", "**", false, out failedToCall, out errors));
            Assert.True(CwsHelper.Login(name + "@example.org", hash, false, out failedToCall));
            settings.Email = name + "@example.org";
            settings.Password = hash;
            return settings;
        }

        [Fact]
        public void InvitedPartnerIsAskedAndLaterPutsItOffADay()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8), ann = "ann" + tag, bob = "bob" + tag;
            byte[] hash;
            ZalmeliaClientServer.PasswordHashBase.GenerateHash("secret1", out hash);
            // Bob is set up with nothing due; Ann picks him as her partner.
            UserSettings settings = user(bob, hash);
            foreach (BackupItem item in settings.BackupItemManager.GetBackupItems())
                item.Selected = false;
            settings.ConfigurationCompleted = true;
            settings.BackupTime = DateTime.Now.AddMinutes(-1);
            settings.LastBackupCompleted = settings.LastLocalVerify = DateTime.Now;
            settings.Save(PersistItems.Everything);
            bool failedToCall, wrongAccount;
            Assert.True(user(ann, hash).BackupPartnerManager.AddPartner(LocalCommsType.Skype, ann, bob, 5L * 1073741824L,
                bob + "@example.org", "Bob", true, true, out failedToCall, out wrongAccount));
            UserSettings.FreeSettings();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Data, bob));
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", m_Data);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", Path.Combine(m_Data, "bob.txt"));
            File.WriteAllText(Path.Combine(m_Data, "bob.txt"), "handle " + bob + " Bob\ncontact " + ann + " Ann\n");

            // The program runs in a domain of its own: under Mono the first thread that used Windows Forms in a domain
            // gets its quit messages, and in this process that is another test's thread.
            AppDomain program = AppDomain.CreateDomain("Zalmelia", null, AppDomain.CurrentDomain.SetupInformation);
            Thread gui = new Thread(delegate() { program.DoCallBack(answerLater); });
            gui.IsBackground = true;
            gui.Start();
            Assert.True(gui.Join(180000));
            Assert.Equal(true, program.GetData("asked"));

            UserSettings.FreeSettings(); // Ann's AddPartner made settings again on a pool thread (SendUpdatePartnerRequest)
            BackupPartner inviter = UserSettings.GetSettings().BackupPartnerManager.GetPartner(LocalCommsType.Skype, bob, ann);
            Assert.Equal(CommsPermission.InvitationPending, inviter.ReceivePermission);
            Assert.True(inviter.NextResponse > DateTime.Now.AddHours(23));
        }

        // In the program's domain: the program starts; once the invitation dialog shows, Later, then the program is
        // asked to close.
        private static void answerLater()
        {
            new Thread(delegate()
            {
                InviteResponseDialog dialog = null;
                for (int i = 0; i < 600 && dialog == null; i++)
                {
                    Thread.Sleep(100);
                    try { dialog = Application.OpenForms.OfType<InviteResponseDialog>().FirstOrDefault(f => f.Visible); }
                    catch (InvalidOperationException) { } // the list changed under us
                }
                if (dialog != null)
                {
                    dialog.Invoke(new MethodInvoker(((Button)dialog.Controls.Find("buttonLater", true)[0]).PerformClick));
                    AppDomain.CurrentDomain.SetData("asked", true);
                    for (int i = 0; i < 100 && !dialog.IsDisposed; i++) // Later closes the dialog before the program is asked to exit
                        Thread.Sleep(100);
                }
                OtherInstanceChannel.Send(ZalmeliaStartup.InstanceName, OtherInstanceChannel.CloseMessage);
            }) { IsBackground = true }.Start();
            ZalmeliaStartup.ZalmeliaMain(new string[0]);
        }
    }
}
