using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using CyveNix;
using Xunit;

namespace Zalmelia.Tests
{
    // CwsHelper and BackupPartnerManager against the web service stand-in on 127.0.0.1:8731 (started by .ci/run), called
    // as LoginControl, SkypeContactPicker, InviteResponseDialog and the partners page call them. UserSettings is started
    // as CyveNixTests starts it; sharing its collection keeps the two classes from using the singleton at once.
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class WebServiceTests : IDisposable
    {
        private static readonly string s_Data = Path.Combine(Path.GetTempPath(), "zt_cws_" + Guid.NewGuid().ToString("N"));

        public WebServiceTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", s_Data);
            UserSettings.FreeSettings();
            UserSettings.GetSettings();
        }

        public void Dispose()
        {
            CyveNixTests.FreeSettingsAndDelete(s_Data);
        }

        private static string newAccount(string first, out byte[] hash)
        {
            string email = first.ToLowerInvariant() + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            ZalmeliaClientServer.PasswordHashBase.GenerateHash("secret1", out hash);
            bool failedToCall;
            StringCollection errors;
            Assert.True(CwsHelper.CreateAccount(email, hash, "Pet?", "Rex", first, "Lee", "**", false, out failedToCall, out errors));
            return email;
        }

        // LoginControl.Login with "remember me": a changed account clears the partner list.
        private static void logIn(string email, byte[] hash)
        {
            UserSettings settings = UserSettings.Settings;
            bool loginChanged = !string.IsNullOrEmpty(settings.Email) && string.Compare(email, settings.Email, StringComparison.OrdinalIgnoreCase) != 0;
            bool failedToCall;
            Assert.True(CwsHelper.Login(email, hash, loginChanged, out failedToCall));
            settings.Email = email;
            settings.Password = hash;
            if (loginChanged)
                settings.BackupPartnerManager.ClearPartnerList();
        }

        [Fact]
        public void CreateAccountWithoutEmailGetsTheEmailFieldError()
        {
            byte[] hash;
            ZalmeliaClientServer.PasswordHashBase.GenerateHash("secret1", out hash);
            bool failedToCall;
            StringCollection errors;
            Assert.False(CwsHelper.CreateAccount("", hash, "Pet?", "Rex", "Ann", "Lee", "**", false, out failedToCall, out errors));
            Assert.False(failedToCall);
            Assert.Equal(new[] { "E-mail address is too short." }, errors.Cast<string>());
        }

        [Fact]
        public void LoginStoresTokenAndKeysAndPollKeepsTheFreeLicence()
        {
            byte[] hash;
            string email = newAccount("Ann", out hash);
            logIn(email, hash);
            UserSettings settings = UserSettings.Settings;
            Assert.NotNull(settings.ZalmeliaWebServicesToken);
            Assert.NotNull(settings.ZalmeliaSecrets);

            settings.License = ZalmeliaLicense.Pro;
            CwsHelper.RunPeriodicTasks(false);
            Assert.Equal(ZalmeliaLicense.Free, settings.License);
            Assert.False(settings.IsPro);
        }

        [Fact]
        public void UnknownTokenIsClearedAndTheNextPollLogsInAgain()
        {
            byte[] hash;
            logIn(newAccount("Ann", out hash), hash);
            byte[] stale = new byte[32];
            UserSettings.Settings.ZalmeliaWebServicesToken = stale;

            CwsHelper.RunPeriodicTasks(false);
            Assert.Null(UserSettings.Settings.ZalmeliaWebServicesToken);

            CwsHelper.RunPeriodicTasks(false);
            Assert.NotNull(UserSettings.Settings.ZalmeliaWebServicesToken);
            Assert.NotEqual(stale, UserSettings.Settings.ZalmeliaWebServicesToken);
        }

        [Fact]
        public void InvitedPartnerAcceptsAndBothSeeTheirPartnership()
        {
            byte[] annHash, bobHash;
            string bob = newAccount("Bob", out bobHash);
            string ann = newAccount("Ann", out annHash);
            // Skype handles bind to the first account that names them, so each run uses its own.
            string annSkype = ann.Split('@')[0], bobSkype = bob.Split('@')[0];
            logIn(ann, annHash);
            BackupPartnerManager partners = UserSettings.Settings.BackupPartnerManager;
            bool failedToCall, wrongAccount;
            Assert.True(partners.AddPartner(LocalCommsType.Skype, annSkype, bobSkype, 5L * 1073741824L, bob, "Bob",
                true, true, out failedToCall, out wrongAccount));
            BackupPartner invited = partners.GetPartner(LocalCommsType.Skype, annSkype, bobSkype);
            Assert.True(invited.Inviter);
            Assert.Equal(CommsPermission.InvitationPending, invited.SendPermission);

            logIn(bob, bobHash);
            partners.UpdatePartnerList();
            BackupPartner inviter = partners.GetPartner(LocalCommsType.Skype, bobSkype, annSkype);
            Assert.False(inviter.Inviter);
            Assert.Equal(ann, inviter.Email);
            Assert.Equal(CommsPermission.InvitationPending, inviter.ReceivePermission);
            Assert.Equal(CommsPermission.InvitationApproved, inviter.SendPermission);
            inviter.ReceivePermission = CommsPermission.InvitationApproved;
            Assert.True(partners.UpdatePartnerReceiveStatus(inviter.Id, out failedToCall));
            Assert.True(partners.SetActivePartner(inviter.Id, out failedToCall));

            logIn(ann, annHash);
            partners.UpdatePartnerList();
            invited = partners.GetPartner(LocalCommsType.Skype, annSkype, bobSkype);
            Assert.Equal(CommsPermission.InvitationApproved, invited.SendPermission);
            Assert.Equal(bob, invited.Email);
        }

        // A message added reaches the account (AddMessage2: AlterMessage2 answers Success only for a message the account
        // holds); the user's delete goes there too (AlterMessage2 with a stale token clears it).
        [Fact]
        public void MessagesAddedAndDeletedByTheUserReachTheAccount()
        {
            byte[] hash;
            logIn(newAccount("Ann", out hash), hash);
            UserSettings settings = UserSettings.Settings;
            int id = settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, UserMessageType.Information,
                "Backup complete", "Your backup completed " + Guid.NewGuid(), "", "");
            UserMessage added = settings.UserMessageManager.GetMessageList().Find(m => m.Id == id);
            bool failedToCall, reported = false;
            for (int i = 0; i < 50 && !(reported = CwsHelper.DeleteUserMessage(added, out failedToCall)); i++)
                Thread.Sleep(100);
            Assert.True(reported);

            settings.ZalmeliaWebServicesToken = new byte[32];
            settings.UserMessageManager.DeleteMessage(id);
            for (int i = 0; i < 50 && settings.ZalmeliaWebServicesToken != null; i++)
                Thread.Sleep(100);
            Assert.Null(settings.ZalmeliaWebServicesToken);
        }
    }
}
