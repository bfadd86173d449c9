using System;
using SKYPE4COMLib;

namespace CyveNix
{
	/// <summary>
	/// Builds the steps of a connection test to one partner, in the order they are run: Skype is
	/// running, Zalmelia is attached to it, the user is online, the partner is online, and the
	/// partner's Zalmelia answers a ping over a peer connection. A step that fails stops the test,
	/// so each step may rely on the ones before it.
	/// </summary>
	public static class TestConnectionStepFactory
	{
		public static ITestConnectionStep[] GetTestConnectionSteps(BackupPartner partner)
		{
			if (partner == null)
			{
				throw new ArgumentNullException("partner");
			}

			return new ITestConnectionStep[]
			{
				new SkypeOnlineStep(),
				new AttachedToSkypeStep(),
				new UserStatusStep(),
				new PartnerStatusStep(partner),
				new PingStep(partner)
			};
		}

		private abstract class TestConnectionStep : ITestConnectionStep
		{
			private readonly string _description;
			private readonly string _advice;
			private bool _passed;
			private bool _warning;

			protected TestConnectionStep(string description, string advice)
			{
				_description = description;
				_advice = advice;
			}

			public string Description { get { return _description; } }
			public string Result { get { return _passed ? Properties.Resources.TestConnection_Pass : Properties.Resources.TestConnection_Fail; } }
			public string AdviceMessage { get { return _passed ? null : _advice; } }
			public bool Passed { get { return _passed; } }
			public bool Warning { get { return _warning; } }
			public virtual int EstimatedSeconds { get { return 0; } }

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
			public void RunTestStep()
			{
				_warning = false;
				try
				{
					_passed = Test();
				}
				catch (Exception ex)
				{
					ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Warning, "Test connection step failed: " + _description, ex);
					_passed = false;
				}
			}

			protected void SetWarning()
			{
				_warning = true;
			}

			protected abstract bool Test();
		}

		private class SkypeOnlineStep : TestConnectionStep
		{
			public SkypeOnlineStep()
				: base(Properties.Resources.TestConnectionDescription_SkypeOnline, Properties.Resources.TestConnectionAdvice_SkypeOnline) { }

			protected override bool Test()
			{
				return UserSettings.Settings.Skype.Client.IsRunning;
			}
		}

		private class AttachedToSkypeStep : TestConnectionStep
		{
			public AttachedToSkypeStep()
				: base(Properties.Resources.TestConnectionDescription_AttachedToSkype, Properties.Resources.TestConnectionAdvice_AttachedToSkype) { }

			protected override bool Test()
			{
				return UserSettings.Settings.IsSkypeAPIAttached();
			}
		}

		private class UserStatusStep : TestConnectionStep
		{
			public UserStatusStep()
				: base(Properties.Resources.TestConnectionDescription_UserStatus, Properties.Resources.TestConnectionAdvice_UserStatus) { }

			protected override bool Test()
			{
				return UserSettings.Settings.Skype.CurrentUserStatus == TUserStatus.cusOnline;
			}
		}

		/// <summary>
		/// Online or Skype Me passes; Away, Not Available and Do Not Disturb pass with a warning,
		/// since the partner's client is still signed in.
		/// </summary>
		private class PartnerStatusStep : TestConnectionStep
		{
			private readonly BackupPartner _partner;

			public PartnerStatusStep(BackupPartner partner)
				: base(Properties.Resources.TestConnectionDescription_PartnerStatus, Properties.Resources.TestConnectionAdvice_PartnerStatus)
			{
				_partner = partner;
			}

			protected override bool Test()
			{
				foreach (User user in UserSettings.Settings.Skype.Friends)
				{
					if (string.Compare(user.Handle, _partner.Handle, StringComparison.OrdinalIgnoreCase) == 0)
					{
						switch (user.OnlineStatus)
						{
							case TOnlineStatus.olsOnline:
							case TOnlineStatus.olsSkypeMe:
								return true;
							case TOnlineStatus.olsAway:
							case TOnlineStatus.olsNotAvailable:
							case TOnlineStatus.olsDoNotDisturb:
								SetWarning();
								return true;
						}
						return false;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Opens the control channel to the partner through the peer connection and waits for the
		/// answer to a ping.
		/// </summary>
		private class PingStep : TestConnectionStep
		{
			private readonly BackupPartner _partner;

			public PingStep(BackupPartner partner)
				: base(Properties.Resources.TestConnectionDescription_Ping, Properties.Resources.TestConnectionAdvice_PartnerStatus)
			{
				_partner = partner;
			}

			public override int EstimatedSeconds
			{
				get { return UserSettings.Settings.CommsTimeout; }
			}

			protected override bool Test()
			{
				PeerCommManager manager = UserSettings.Settings.PeerCommManager;
				if (!manager.Connected)
				{
					manager.Connect();
				}
				manager.Ping(_partner.Id);
				return true;
			}
		}
	}
}
