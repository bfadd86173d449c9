using System;
using System.ComponentModel;

namespace CyveNix.com.zalmelia.www
{
	// The asynchronous completion events of the proxy (wsdl.exe form): Results holds the return value then the out values.
	public class ZalmeliaCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly object[] results;
		public ZalmeliaCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
		public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
	}

	public class AddMessage2CompletedEventArgs : ZalmeliaCompletedEventArgs { public AddMessage2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void AddMessage2CompletedEventHandler(object sender, AddMessage2CompletedEventArgs e);
	public class AlterMessage2CompletedEventArgs : ZalmeliaCompletedEventArgs { public AlterMessage2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void AlterMessage2CompletedEventHandler(object sender, AlterMessage2CompletedEventArgs e);
	public class BackupCompleteCompletedEventArgs : ZalmeliaCompletedEventArgs { public BackupCompleteCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void BackupCompleteCompletedEventHandler(object sender, BackupCompleteCompletedEventArgs e);
	public class ChangeLicense2CompletedEventArgs : ZalmeliaCompletedEventArgs { public ChangeLicense2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void ChangeLicense2CompletedEventHandler(object sender, ChangeLicense2CompletedEventArgs e);
	public class CheckForUpdateCompletedEventArgs : ZalmeliaCompletedEventArgs { public CheckForUpdateCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);
	public class ComponentStatusCompletedEventArgs : ZalmeliaCompletedEventArgs { public ComponentStatusCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void ComponentStatusCompletedEventHandler(object sender, ComponentStatusCompletedEventArgs e);
	public class CreateAccountCompletedEventArgs : ZalmeliaCompletedEventArgs { public CreateAccountCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void CreateAccountCompletedEventHandler(object sender, CreateAccountCompletedEventArgs e);
	public class CreateAccount2CompletedEventArgs : ZalmeliaCompletedEventArgs { public CreateAccount2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void CreateAccount2CompletedEventHandler(object sender, CreateAccount2CompletedEventArgs e);
	public class DeleteEndpoint2CompletedEventArgs : ZalmeliaCompletedEventArgs { public DeleteEndpoint2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void DeleteEndpoint2CompletedEventHandler(object sender, DeleteEndpoint2CompletedEventArgs e);
	public class FixedPartnerVerification2CompletedEventArgs : ZalmeliaCompletedEventArgs { public FixedPartnerVerification2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void FixedPartnerVerification2CompletedEventHandler(object sender, FixedPartnerVerification2CompletedEventArgs e);
	public class GetEndpoints2CompletedEventArgs : ZalmeliaCompletedEventArgs { public GetEndpoints2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void GetEndpoints2CompletedEventHandler(object sender, GetEndpoints2CompletedEventArgs e);
	public class GetServerLocation2CompletedEventArgs : ZalmeliaCompletedEventArgs { public GetServerLocation2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void GetServerLocation2CompletedEventHandler(object sender, GetServerLocation2CompletedEventArgs e);
	public class InvitePartnerCompletedEventArgs : ZalmeliaCompletedEventArgs { public InvitePartnerCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void InvitePartnerCompletedEventHandler(object sender, InvitePartnerCompletedEventArgs e);
	public class InvitePartner2CompletedEventArgs : ZalmeliaCompletedEventArgs { public InvitePartner2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void InvitePartner2CompletedEventHandler(object sender, InvitePartner2CompletedEventArgs e);
	public class IsEmailVerified2CompletedEventArgs : ZalmeliaCompletedEventArgs { public IsEmailVerified2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void IsEmailVerified2CompletedEventHandler(object sender, IsEmailVerified2CompletedEventArgs e);
	public class IssueSiteAccessToken2CompletedEventArgs : ZalmeliaCompletedEventArgs { public IssueSiteAccessToken2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void IssueSiteAccessToken2CompletedEventHandler(object sender, IssueSiteAccessToken2CompletedEventArgs e);
	public class LocalBackupComplete2CompletedEventArgs : ZalmeliaCompletedEventArgs { public LocalBackupComplete2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void LocalBackupComplete2CompletedEventHandler(object sender, LocalBackupComplete2CompletedEventArgs e);
	public class LocalRestoreComplete2CompletedEventArgs : ZalmeliaCompletedEventArgs { public LocalRestoreComplete2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void LocalRestoreComplete2CompletedEventHandler(object sender, LocalRestoreComplete2CompletedEventArgs e);
	public class LoginCompletedEventArgs : ZalmeliaCompletedEventArgs { public LoginCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
	public class Login2CompletedEventArgs : ZalmeliaCompletedEventArgs { public Login2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void Login2CompletedEventHandler(object sender, Login2CompletedEventArgs e);
	public class PartnerStatusCompletedEventArgs : ZalmeliaCompletedEventArgs { public PartnerStatusCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void PartnerStatusCompletedEventHandler(object sender, PartnerStatusCompletedEventArgs e);
	public class PartnerStatus2CompletedEventArgs : ZalmeliaCompletedEventArgs { public PartnerStatus2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void PartnerStatus2CompletedEventHandler(object sender, PartnerStatus2CompletedEventArgs e);
	public class PollCompletedEventArgs : ZalmeliaCompletedEventArgs { public PollCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void PollCompletedEventHandler(object sender, PollCompletedEventArgs e);
	public class Poll2CompletedEventArgs : ZalmeliaCompletedEventArgs { public Poll2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void Poll2CompletedEventHandler(object sender, Poll2CompletedEventArgs e);
	public class RemoteBackupComplete2CompletedEventArgs : ZalmeliaCompletedEventArgs { public RemoteBackupComplete2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void RemoteBackupComplete2CompletedEventHandler(object sender, RemoteBackupComplete2CompletedEventArgs e);
	public class RemoteRestoreComplete2CompletedEventArgs : ZalmeliaCompletedEventArgs { public RemoteRestoreComplete2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void RemoteRestoreComplete2CompletedEventHandler(object sender, RemoteRestoreComplete2CompletedEventArgs e);
	public class RestoreCompleteCompletedEventArgs : ZalmeliaCompletedEventArgs { public RestoreCompleteCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void RestoreCompleteCompletedEventHandler(object sender, RestoreCompleteCompletedEventArgs e);
	public class SendEmail2CompletedEventArgs : ZalmeliaCompletedEventArgs { public SendEmail2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void SendEmail2CompletedEventHandler(object sender, SendEmail2CompletedEventArgs e);
	public class SendFeedbackCompletedEventArgs : ZalmeliaCompletedEventArgs { public SendFeedbackCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void SendFeedbackCompletedEventHandler(object sender, SendFeedbackCompletedEventArgs e);
	public class SendFeedback2CompletedEventArgs : ZalmeliaCompletedEventArgs { public SendFeedback2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void SendFeedback2CompletedEventHandler(object sender, SendFeedback2CompletedEventArgs e);
	public class ServiceStatusCompletedEventArgs : ZalmeliaCompletedEventArgs { public ServiceStatusCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void ServiceStatusCompletedEventHandler(object sender, ServiceStatusCompletedEventArgs e);
	public class UpdateInviteePartnerCompletedEventArgs : ZalmeliaCompletedEventArgs { public UpdateInviteePartnerCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void UpdateInviteePartnerCompletedEventHandler(object sender, UpdateInviteePartnerCompletedEventArgs e);
	public class UpdateInviteePartner2CompletedEventArgs : ZalmeliaCompletedEventArgs { public UpdateInviteePartner2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void UpdateInviteePartner2CompletedEventHandler(object sender, UpdateInviteePartner2CompletedEventArgs e);
	public class UpdateInviterPartnerCompletedEventArgs : ZalmeliaCompletedEventArgs { public UpdateInviterPartnerCompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void UpdateInviterPartnerCompletedEventHandler(object sender, UpdateInviterPartnerCompletedEventArgs e);
	public class UpdateInviterPartner2CompletedEventArgs : ZalmeliaCompletedEventArgs { public UpdateInviterPartner2CompletedEventArgs(object[] r, Exception e, bool c, object u) : base(r, e, c, u) { } }
	public delegate void UpdateInviterPartner2CompletedEventHandler(object sender, UpdateInviterPartner2CompletedEventArgs e);
}
