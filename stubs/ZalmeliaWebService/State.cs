// Stands in for the product's web service (SOAP, "http://www.zalmelia.example/ZalmeliaWebService/"): the service's
// wire enums (named as in the client's ZalmeliaWebServiceProxy.cs) and the records it keeps for accounts,
// partnerships and messages. The whole ServerState is saved to the StateFile setting with XmlSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalmeliaWebService
{
	public enum ServiceReturn { Success, ExpiredToken, InvalidToken, Blocked, Informational, Error }
	public enum LicenseType { Free, Pro, NFRPro }
	public enum CommsType { Skype, Libjingle, Facebook, Oauth, Direct }
	public enum ErrorField { overall, userEmailAddress, passwordHash, passwordQ, passwordA, firstName, lastName, country }
	public enum ErrorReason { Ok, TooShort, TooLong, TooWeak, NotInFormat, AlreadyExists, UnspecifiedError }
	public enum FeedbackType { Error, Uninstall }
	public enum MessageType { Error, Warning, Informational }
	public enum Visibility { Current, Deleted, Withdrawn, Generated }
	public enum PartnerStatus { OpenInviter, FixedInviter, OpenInvitee, FixedInvitee, ClosedInvitee }
	public enum PermissionEnum { None, InvitationPending, InvitationApproved, InvitationRejected, Blocked, Disabled }
	public enum Priority { High, Medium, Low }
	public enum SiteActionType { unassigned, account, buy, licenses, orders, support }

	public class CommsRecord
	{
		public CommsType Type;
		public byte[] Handle;

		public bool Matches(CommsType type, byte[] handle)
		{
			if (Type != type || Handle == null || handle == null || Handle.Length != handle.Length)
				return false;
			for (int i = 0; i < handle.Length; i++)
				if (Handle[i] != handle[i])
					return false;
			return true;
		}
	}

	public class Account
	{
		public int Id;
		public string Email;
		public byte[] PasswordHash;
		public string PasswordQ, PasswordA, FirstName, LastName, Country;
		public bool WantsEmail, WantsActivityRecording, EmailVerified, PartnerListChanged;
		public byte[] EncryptionKey, EncryptionVector;
		public List<CommsRecord> CommsIds = new List<CommsRecord>();
		public DateTime Created;
		public DateTime? LastLocalBackup;
		public long LocalBackupFiles, LocalBackupSizeKb, LocalRestoreFiles, LocalRestoreSizeKb;

		public string DisplayName
		{
			get
			{
				string name = ((FirstName ?? "") + " " + (LastName ?? "")).Trim();
				return name.Length > 0 ? name : Email;
			}
		}
	}

	// One party of a partnership. LabelEmail/LabelName are this party's names for the other party.
	public class Side
	{
		public int AccountId;			// 0 while no account is known for this party
		public CommsRecord Comms;
		public string LabelEmail, LabelName;
		public PermissionEnum GrantedPermission;
		public long GrantedQuota;
		public bool IsSendActive, IsReceiveActive;
		public Priority Priority;		// the priority the other party gave this one
		public DateTime? LastBackup;
		public long BackupFiles, BackupSizeKb, RestoreFiles, RestoreSizeKb;
	}

	public class Partnership
	{
		public int Id;
		public Side Inviter, Invitee;
		public DateTime Modified;

		// Fixed once the invitee has answered the invitation
		public bool IsFixed { get { return Invitee.GrantedPermission != PermissionEnum.InvitationPending; } }
	}

	public class Message
	{
		public int Id, AccountId, PartnerId;
		public MessageType Type;
		public string Title, Body;
		public Visibility Visibility;
		public DateTime Created, Modified;
	}

	public class ServerState
	{
		public int NextAccountId = 1, NextPartnershipId = 1, NextMessageId = 1;
		public List<Account> Accounts = new List<Account>();
		public List<Partnership> Partnerships = new List<Partnership>();
		public List<Message> Messages = new List<Message>();

		public static ServerState Load(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return new ServerState();
			using (FileStream f = File.OpenRead(path))
				return (ServerState)new XmlSerializer(typeof(ServerState)).Deserialize(f);
		}

		public void Save(string path)
		{
			if (string.IsNullOrEmpty(path))
				return;
			string tmp = path + ".tmp";
			using (FileStream f = File.Create(tmp))
				new XmlSerializer(typeof(ServerState)).Serialize(f, this);
			if (File.Exists(path))
				File.Delete(path);
			File.Move(tmp, path);
		}
	}
}
