// Stands in for the product's web service (the 17 operations the client calls: CwsHelper and BackupPartnerManager in
// 004). Accounts, tokens, partnerships and messages are kept in memory (and saved to the StateFile setting); feedback,
// e-mail requests and backup/restore reports are recorded in the LogFile setting. It is also the licence server:
// Poll2 always answers the Free licence.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ZalmeliaWebService
{
	public class Service
	{
		class Session
		{
			public int AccountId;
			public DateTime Created;
		}

		readonly object _lock = new object();
		readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		readonly Dictionary<string, SiteActionType> _siteTokens = new Dictionary<string, SiteActionType>();
		readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
		readonly ServerState _state;
		readonly string _stateFile, _logFile;
		readonly TimeSpan _tokenLifetime;

		public Service(string baseDir)
		{
			string stateFile = Setting("StateFile", "");
			_stateFile = stateFile.Length == 0 ? null : Path.Combine(baseDir, stateFile);
			_logFile = Path.Combine(baseDir, Setting("LogFile", "ZalmeliaWebService.log"));
			_tokenLifetime = TimeSpan.FromMinutes(double.Parse(Setting("TokenLifetimeMinutes", "1440")));
			_state = ServerState.Load(_stateFile);
		}

		static string Setting(string key, string fallback)
		{
			return ConfigurationManager.AppSettings[key] ?? fallback;
		}

		public bool Invoke(string operation, SoapRequest r, SoapResponse w)
		{
			lock (_lock)
			{
				switch (operation)
				{
					case "Login2": Login2(r, w); break;
					case "Poll2": Poll2(r, w); break;
					case "CreateAccount2": CreateAccount2(r, w); break;
					case "SendEmail2": SendEmail2(r, w); break;
					case "CheckForUpdate": CheckForUpdate(r, w); break;
					case "AddMessage2": AddMessage2(r, w); break;
					case "AlterMessage2": AlterMessage2(r, w); break;
					case "IssueSiteAccessToken2": IssueSiteAccessToken2(r, w); break;
					case "SendFeedback2": SendFeedback2(r, w); break;
					case "PartnerStatus2": PartnerStatus2(r, w); break;
					case "UpdateInviterPartner2": UpdatePartner2(r, w, true); break;
					case "UpdateInviteePartner2": UpdatePartner2(r, w, false); break;
					case "InvitePartner2": InvitePartner2(r, w); break;
					case "RemoteBackupComplete2": RemoteComplete2(r, w, true); break;
					case "LocalBackupComplete2": LocalBackupComplete2(r, w); break;
					case "RemoteRestoreComplete2": RemoteComplete2(r, w, false); break;
					case "LocalRestoreComplete2": LocalRestoreComplete2(r, w); break;
					default: return false;
				}
				return true;
			}
		}

		// ---- accounts and sessions ----

		void CreateAccount2(SoapRequest r, SoapResponse w)
		{
			string email = (r.Str("userEmailAddress") ?? "").Trim();
			byte[] passwordHash = r.Bytes("passwordHash");
			string q = r.Str("passwordQ") ?? "", a = r.Str("passwordA") ?? "";
			string first = r.Str("firstName") ?? "", last = r.Str("lastName") ?? "", country = r.Str("country") ?? "";
			List<KeyValuePair<ErrorField, ErrorReason>> errors = new List<KeyValuePair<ErrorField, ErrorReason>>();

			if (email.Length == 0)
				errors.Add(Error(ErrorField.userEmailAddress, ErrorReason.TooShort));
			else if (email.Length > 128)
				errors.Add(Error(ErrorField.userEmailAddress, ErrorReason.TooLong));
			else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				errors.Add(Error(ErrorField.userEmailAddress, ErrorReason.NotInFormat));
			else if (FindAccount(email) != null)
				errors.Add(Error(ErrorField.userEmailAddress, ErrorReason.AlreadyExists));
			if (passwordHash == null || passwordHash.Length == 0)
				errors.Add(Error(ErrorField.passwordHash, ErrorReason.TooShort));
			CheckLength(errors, ErrorField.passwordQ, q, 1, 200);
			CheckLength(errors, ErrorField.passwordA, a, 1, 200);
			CheckLength(errors, ErrorField.firstName, first, 0, 64);
			CheckLength(errors, ErrorField.lastName, last, 0, 64);
			if (country != "**" && !Regex.IsMatch(country, "^[A-Za-z]{2}$"))
				errors.Add(Error(ErrorField.country, ErrorReason.NotInFormat));
			if (errors.Count == 0 && !IsSignatureValid(r.Bytes("securitySignature"), email, passwordHash, q, a))
				errors.Add(Error(ErrorField.overall, ErrorReason.UnspecifiedError));

			if (errors.Count == 0)
			{
				Account account = new Account
				{
					Id = _state.NextAccountId++, Email = email, PasswordHash = passwordHash, PasswordQ = q, PasswordA = a,
					FirstName = first, LastName = last, Country = country, WantsEmail = r.Bool("wantsEmail"),
					WantsActivityRecording = r.Bool("wantsActivityRecording"),
					// no verification mail can be sent from here, so the address counts as verified
					EmailVerified = true, Created = DateTime.UtcNow,
					EncryptionKey = RandomBytes(32), EncryptionVector = RandomBytes(16),
				};
				_state.Accounts.Add(account);
				BindInvitations(account);
				Save();
				Log("CreateAccount2 {0} (id {1})", email, account.Id);
			}

			w.Value("CreateAccount2Result", errors.Count == 0);
			w.Start("listErrors");
			foreach (KeyValuePair<ErrorField, ErrorReason> e in errors)
				w.Start("ErrorFieldReasonPair").Value("field", e.Key).Value("reason", e.Value).End();
			w.End();
		}

		static KeyValuePair<ErrorField, ErrorReason> Error(ErrorField field, ErrorReason reason)
		{
			return new KeyValuePair<ErrorField, ErrorReason>(field, reason);
		}

		static void CheckLength(List<KeyValuePair<ErrorField, ErrorReason>> errors, ErrorField field, string value, int min, int max)
		{
			if (value.Trim().Length < min)
				errors.Add(Error(field, ErrorReason.TooShort));
			else if (value.Length > max)
				errors.Add(Error(field, ErrorReason.TooLong));
		}

		// The client's GalriLio.Signature: Unicode "MMMMmmmm" version text, then the fixed-key encryption of
		// MD5(Unicode(Q + A + email)) followed by the password hash.
		static bool IsSignatureValid(byte[] signature, string email, byte[] passwordHash, string q, string a)
		{
			const int versionBytes = 16;
			if (signature == null || signature.Length <= versionBytes)
				return false;
			if (!Regex.IsMatch(Encoding.Unicode.GetString(signature, 0, versionBytes), "^[0-9]{8}$"))
				return false;
			byte[] cipherText = new byte[signature.Length - versionBytes];
			Array.Copy(signature, versionBytes, cipherText, 0, cipherText.Length);
			byte[] plainText;
			if (!GalriLio.FixedKey.DecryptWithFixedZalmeliaKey(cipherText, out plainText))
				return false;
			byte[] hash;
			using (MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.Unicode.GetBytes(q + a + email));
			byte[] expected = new byte[hash.Length + passwordHash.Length];
			hash.CopyTo(expected, 0);
			passwordHash.CopyTo(expected, hash.Length);
			return SameBytes(plainText, expected);
		}

		void Login2(SoapRequest r, SoapResponse w)
		{
			Account account = FindAccount(r.Str("userEmailAddress"));
			bool ok = account != null && SameBytes(account.PasswordHash, r.Bytes("passwordHash"));
			byte[] token = null, key = null, vector = null;
			if (ok)
			{
				token = RandomBytes(32);
				_sessions[Hex(token)] = new Session { AccountId = account.Id, Created = DateTime.UtcNow };
				XmlElement ids = r.Child("existing_userCommsIds");
				if (ids != null)
					foreach (XmlNode n in ids.ChildNodes)
						if (n is XmlElement)
							RegisterComms(account, ReadCommsId((XmlElement)n));
				if (r.Bool("areEncryptionKeysWanted"))
				{
					int keyBytes = Math.Max(16, Math.Min(32, r.Int("encryptionKeyLength") / 8));
					byte[] plainKey = new byte[keyBytes];
					Array.Copy(account.EncryptionKey, plainKey, keyBytes);
					if (!GalriLio.FixedKey.EncryptWithFixedZalmeliaKey(plainKey, out key) ||
						!GalriLio.FixedKey.EncryptWithFixedZalmeliaKey(account.EncryptionVector, out vector))
						throw new InvalidOperationException("Failed to encrypt the account keys");
				}
				BindInvitations(account);
				Save();
			}
			XmlElement env = r.Child("userEnvironment");
			Log("Login2 {0}: {1} (machine {2}, instance {3})", r.Str("userEmailAddress"), ok ? "ok" : "denied",
				SoapRequest.Text(env, "machineName"), SoapRequest.Text(env, "instanceGUID"));

			w.Value("Login2Result", ok).Value("webServiceToken", token).Value("encryptionKey", key).Value("encryptionVector", vector);
			if (ok)
			{
				w.Start("supported_userCommsIds");
				foreach (CommsRecord c in account.CommsIds)
					w.Start("CommsIdAndIdent").Value("commsHandle", c.Handle).Value("commsType", c.Type).Start("commsIdent").End().End();
				w.End();
			}
		}

		// Finds the caller's account, or writes the token failure as the operation's result and returns null.
		// The client treats ExpiredToken and InvalidToken alike: it drops the token and logs in again.
		Account Caller(SoapRequest r, SoapResponse w, string operation)
		{
			byte[] token = r.Bytes("webServiceToken");
			ServiceReturn failure;
			Session session;
			if (token == null || token.Length == 0)
				failure = ServiceReturn.InvalidToken;
			else if (!_sessions.TryGetValue(Hex(token), out session))
				failure = ServiceReturn.ExpiredToken;		// unknown here, e.g. issued before a restart
			else if (DateTime.UtcNow - session.Created > _tokenLifetime)
			{
				_sessions.Remove(Hex(token));
				failure = ServiceReturn.ExpiredToken;
			}
			else
			{
				Account account = _state.Accounts.Find(a => a.Id == session.AccountId);
				if (account != null)
					return account;
				failure = ServiceReturn.InvalidToken;
			}
			w.Value(operation + "Result", failure);
			return null;
		}

		void Poll2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "Poll2");
			if (account == null)
				return;
			bool changed = account.PartnerListChanged;
			account.PartnerListChanged = false;
			// The licence server: every account is on the Free licence, and nothing changes that.
			w.Value("Poll2Result", ServiceReturn.Success).Value("licenseStatus", LicenseType.Free)
				.Value("partnerListChanged", changed).Value("emailVerified", account.EmailVerified)
				.Start("availableUpdates").End();
		}

		// ---- partners ----

		void InvitePartner2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "InvitePartner2");
			if (account == null)
				return;
			CommsRecord mine = ReadCommsId(r.Child("userCommsId"));
			CommsRecord theirs = ReadCommsId(r.Child("partnerCommsId"));
			string partnerEmail = r.Str("partnerEmail") ?? "";
			if (mine == null || theirs == null)
			{
				w.Value("InvitePartner2Result", ServiceReturn.Error);
				return;
			}

			PartnerStatus status;
			int id = 0;
			Account owner = AccountOfComms(mine);
			Account invitee = partnerEmail.Length > 0 ? FindAccount(partnerEmail) : null;
			if (invitee == null)
				invitee = AccountOfComms(theirs);
			if (owner != null && owner != account)
				status = PartnerStatus.ClosedInvitee;		// the inviting handle is bound to another account
			else if (invitee == account)
			{
				w.Value("InvitePartner2Result", ServiceReturn.Error);
				return;
			}
			else
			{
				RegisterComms(account, mine);
				Partnership p = _state.Partnerships.Find(x =>
					(x.Inviter.AccountId == account.Id && x.Invitee.Comms.Matches(theirs.Type, theirs.Handle)) ||
					(x.Invitee.AccountId == account.Id && x.Inviter.Comms.Matches(theirs.Type, theirs.Handle)));
				if (p == null)
				{
					p = new Partnership
					{
						Id = _state.NextPartnershipId++, Modified = DateTime.UtcNow,
						Inviter = new Side
						{
							AccountId = account.Id, Comms = mine, LabelEmail = partnerEmail, LabelName = r.Str("partnerName"),
							GrantedPermission = r.Enum<PermissionEnum>("receivePermissionGranted"),
							GrantedQuota = r.Long("receiveQuotaGranted"), Priority = Priority.High,
						},
						Invitee = new Side
						{
							AccountId = invitee == null ? 0 : invitee.Id, Comms = theirs, LabelEmail = account.Email,
							LabelName = account.DisplayName, GrantedPermission = PermissionEnum.InvitationPending,
							GrantedQuota = r.Long("sendQuotaRequested"), Priority = Priority.High,
						},
					};
					_state.Partnerships.Add(p);
					Changed(p);
					Log("InvitePartner2 {0} invites {1} ({2}): partnership {3}", account.Email, r.Str("partnerName"),
						invitee == null ? "no account yet" : invitee.Email, p.Id);
				}
				id = p.Id;
				status = StatusFor(p, account);
				Save();
			}
			w.Value("InvitePartner2Result", ServiceReturn.Success).Value("status", status).Value("partnershipId", id);
		}

		void PartnerStatus2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "PartnerStatus2");
			if (account == null)
				return;
			account.PartnerListChanged = false;
			w.Value("PartnerStatus2Result", ServiceReturn.Success).Start("listPartners");
			foreach (Partnership p in _state.Partnerships)
			{
				bool inviter = p.Inviter.AccountId == account.Id;
				if (!inviter && p.Invitee.AccountId != account.Id)
					continue;
				Side me = inviter ? p.Inviter : p.Invitee, other = inviter ? p.Invitee : p.Inviter;
				w.Start("PartnerInfo2").Value("partnershipId", p.Id).Value("status", StatusFor(p, account));
				WriteOnePartner(w, "userInfo", me, other, account);
				WriteOnePartner(w, "counterpartInfo", other, me, Account(other.AccountId));
				w.Value("modified", p.Modified).End();
			}
			w.End().Value("emailVerified", account.EmailVerified);
		}

		// OnePartner2 of one party; its partnerEmail/partnerName are the names the viewer (the other party) gave it.
		static void WriteOnePartner(SoapResponse w, string element, Side side, Side namer, Account account)
		{
			w.Start(element);
			w.Start("commsId").Value("commsHandle", side.Comms.Handle).Value("commsType", side.Comms.Type).End();
			w.Value("partnerEmail", namer.LabelEmail).Value("partnerName", namer.LabelName);
			if (account != null)
				w.Value("zalmeliaEmail", account.Email).Value("zalmeliaFirstName", account.FirstName).Value("zalmeliaLastName", account.LastName);
			w.Value("grantedPermission", side.GrantedPermission).Value("grantedQuota", side.GrantedQuota);
			if (side.LastBackup.HasValue)
				w.Value("lastBackup", side.LastBackup.Value);
			w.Value("isSendActive", side.IsSendActive).Value("isReceiveActive", side.IsReceiveActive).Value("priority", side.Priority);
			w.End();
		}

		void UpdatePartner2(SoapRequest r, SoapResponse w, bool asInviter)
		{
			string operation = asInviter ? "UpdateInviterPartner2" : "UpdateInviteePartner2";
			Account account = Caller(r, w, operation);
			if (account == null)
				return;
			int id = r.Int("partnershipId");
			Partnership p = _state.Partnerships.Find(x => x.Id == id);
			if (p == null || (asInviter ? p.Inviter : p.Invitee).AccountId != account.Id)
			{
				w.Value(operation + "Result", ServiceReturn.Error);
				return;
			}
			Side me = asInviter ? p.Inviter : p.Invitee, other = asInviter ? p.Invitee : p.Inviter;
			me.LabelEmail = r.Str("partnerEmail");
			me.LabelName = r.Str("partnerName");
			me.GrantedPermission = r.Enum<PermissionEnum>(asInviter ? "receivePermissionGranted" : "sendPermissionGranted");
			me.GrantedQuota = r.Long(asInviter ? "receiveQuotaGranted" : "sendQuotaGranted");
			// The client sends BackupTo as isSendActive and reads it back from userInfo.isReceiveActive (and
			// BackupFrom the other way round), so the flags are kept crosswise and a round trip leaves them as sent.
			me.IsReceiveActive = r.Bool("isSendActive");
			me.IsSendActive = r.Bool("isReceiveActive");
			other.Priority = r.Enum<Priority>("priority");
			p.Modified = DateTime.UtcNow;
			Changed(p);
			Save();
			Log("{0} {1}: partnership {2}, permission {3}, quota {4}", operation, account.Email, p.Id, me.GrantedPermission, me.GrantedQuota);
			w.Value(operation + "Result", ServiceReturn.Success)
				.Start("inviteeCommsIdent").End().Start("inviterCommsIdent").End()
				.Value("status", StatusFor(p, account));
		}

		static PartnerStatus StatusFor(Partnership p, Account viewer)
		{
			if (p.Inviter.AccountId == viewer.Id)
				return p.IsFixed ? PartnerStatus.FixedInviter : PartnerStatus.OpenInviter;
			return p.IsFixed ? PartnerStatus.FixedInvitee : PartnerStatus.OpenInvitee;
		}

		void Changed(Partnership p)
		{
			foreach (Side s in new[] { p.Inviter, p.Invitee })
			{
				Account a = Account(s.AccountId);
				if (a != null)
					a.PartnerListChanged = true;
			}
		}

		// Invitations to this account's e-mail or comms handles that no account had taken yet.
		void BindInvitations(Account account)
		{
			foreach (Partnership p in _state.Partnerships)
			{
				if (p.Invitee.AccountId != 0 || p.Inviter.AccountId == account.Id)
					continue;
				bool mine = string.Equals(p.Inviter.LabelEmail, account.Email, StringComparison.OrdinalIgnoreCase)
					|| account.CommsIds.Exists(c => c.Matches(p.Invitee.Comms.Type, p.Invitee.Comms.Handle));
				if (mine)
				{
					p.Invitee.AccountId = account.Id;
					p.Modified = DateTime.UtcNow;
					Changed(p);
				}
			}
		}

		// ---- reports ----

		void RemoteComplete2(SoapRequest r, SoapResponse w, bool backup)
		{
			string operation = backup ? "RemoteBackupComplete2" : "RemoteRestoreComplete2";
			Account account = Caller(r, w, operation);
			if (account == null)
				return;
			int id = r.Int(backup ? "partnershipId" : "remotePartnershipId");
			bool isInviter = r.Bool("isInviter");
			Partnership p = _state.Partnerships.Find(x => x.Id == id);
			Side me = p == null ? null : (isInviter ? p.Inviter : p.Invitee);
			if (me == null || me.AccountId != account.Id)
			{
				w.Value(operation + "Result", ServiceReturn.Error);
				return;
			}
			if (backup)
			{
				XmlElement detail = r.Child("detail");
				me.LastBackup = DateTime.UtcNow;
				me.BackupFiles = SoapRequest.Long(detail, "cumulative_files");
				me.BackupSizeKb = SoapRequest.Long(detail, "cumulative_sizeKb");
				p.Modified = DateTime.UtcNow;
				Changed(p);
				Log("{0} {1}: partnership {2}, {3} files, {4} KB (total {5} files, {6} KB)", operation, account.Email, id,
					SoapRequest.Long(detail, "last_files"), SoapRequest.Long(detail, "last_sizeKb"), me.BackupFiles, me.BackupSizeKb);
			}
			else
			{
				me.RestoreFiles += r.Int("numberOfFiles");
				me.RestoreSizeKb += r.Long("totalRestoreSizeKb");
				Log("{0} {1}: partnership {2}, {3} files, {4} KB", operation, account.Email, id, r.Int("numberOfFiles"), r.Long("totalRestoreSizeKb"));
			}
			Save();
			w.Value(operation + "Result", ServiceReturn.Success);
		}

		void LocalBackupComplete2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "LocalBackupComplete2");
			if (account == null)
				return;
			XmlElement detail = r.Child("detail");
			account.LastLocalBackup = DateTime.UtcNow;
			account.LocalBackupFiles = SoapRequest.Long(detail, "cumulative_files");
			account.LocalBackupSizeKb = SoapRequest.Long(detail, "cumulative_sizeKb");
			Save();
			Log("LocalBackupComplete2 {0}: {1} files, {2} KB (total {3} files, {4} KB)", account.Email,
				SoapRequest.Long(detail, "last_files"), SoapRequest.Long(detail, "last_sizeKb"), account.LocalBackupFiles, account.LocalBackupSizeKb);
			w.Value("LocalBackupComplete2Result", ServiceReturn.Success);
		}

		void LocalRestoreComplete2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "LocalRestoreComplete2");
			if (account == null)
				return;
			account.LocalRestoreFiles += r.Int("numberOfFiles");
			account.LocalRestoreSizeKb += r.Long("totalRestoreSizeKb");
			Save();
			Log("LocalRestoreComplete2 {0}: {1} files, {2} KB", account.Email, r.Int("numberOfFiles"), r.Long("totalRestoreSizeKb"));
			w.Value("LocalRestoreComplete2Result", ServiceReturn.Success);
		}

		void AddMessage2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "AddMessage2");
			if (account == null)
				return;
			Message m = new Message
			{
				Id = _state.NextMessageId++, AccountId = account.Id, Type = r.Enum<MessageType>("messageType"),
				Title = r.Str("title") ?? "", Body = r.Str("body") ?? "", PartnerId = r.Int("partnerId"),
				Visibility = Visibility.Current, Created = DateTime.UtcNow, Modified = DateTime.UtcNow,
			};
			_state.Messages.Add(m);
			Save();
			Log("AddMessage2 {0}: message {1} [{2}] {3}", account.Email, m.Id, m.Type, m.Title);
			w.Value("AddMessage2Result", ServiceReturn.Success);
		}

		// A message is named by its type, title, body and partner, as the client sent it to AddMessage2.
		void AlterMessage2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "AlterMessage2");
			if (account == null)
				return;
			MessageType type = r.Enum<MessageType>("messageType");
			string title = r.Str("title") ?? "", body = r.Str("body") ?? "";
			int partnerId = r.Int("partnerId");
			List<Message> found = _state.Messages.FindAll(m => m.AccountId == account.Id && m.Type == type
				&& m.Title == title && m.Body == body && m.PartnerId == partnerId);
			foreach (Message m in found)
			{
				m.Visibility = r.Enum<Visibility>("visibility");
				m.Modified = DateTime.UtcNow;
			}
			Save();
			Log("AlterMessage2 {0}: {1} message(s) '{2}' now {3}", account.Email, found.Count, title, r.Str("visibility"));
			w.Value("AlterMessage2Result", found.Count > 0 ? ServiceReturn.Success : ServiceReturn.Error);
		}

		void SendFeedback2(SoapRequest r, SoapResponse w)
		{
			string feedback = r.Str("feedback");
			if (feedback != null)
				Log("SendFeedback2 [{0}] from '{1}':{2}{3}", r.Str("typeOfFeedback"), r.Str("originatingEmailAddress"),
					System.Environment.NewLine, feedback);
			w.Value("SendFeedback2Result", feedback != null);
		}

		// No mail leaves this machine: the request is written to the log file, where a tester can read it.
		void SendEmail2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "SendEmail2");
			if (account == null)
				return;
			string to = r.Str("toEmail") ?? "";
			if (!Regex.IsMatch(to, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
			{
				w.Value("SendEmail2Result", ServiceReturn.Error).Value("message", "Not an e-mail address: " + to);
				return;
			}
			Log("SendEmail2 {0}: from '{1}' to '{2}', subject '{3}':{4}{5}", account.Email, r.Str("fromEmail"), to,
				r.Str("subject"), System.Environment.NewLine, r.Str("body"));
			w.Value("SendEmail2Result", ServiceReturn.Success).Value("message", "Queued for " + to);
		}

		void IssueSiteAccessToken2(SoapRequest r, SoapResponse w)
		{
			Account account = Caller(r, w, "IssueSiteAccessToken2");
			if (account == null)
				return;
			SiteActionType action = r.Enum<SiteActionType>("action");
			if (action == SiteActionType.unassigned)
			{
				w.Value("IssueSiteAccessToken2Result", ServiceReturn.Error);
				return;
			}
			string token = Hex(RandomBytes(16));
			_siteTokens[token] = action;
			Log("IssueSiteAccessToken2 {0}: {1}", account.Email, action);
			w.Value("IssueSiteAccessToken2Result", ServiceReturn.Success).Value("pagePath", action + ".aspx?sat=" + token);
		}

		void CheckForUpdate(SoapRequest r, SoapResponse w)
		{
			uint major = uint.Parse(Setting("LatestVersionMajor", "1")), minor = uint.Parse(Setting("LatestVersionMinor", "0"));
			long current = r.Long("currentMajor"), currentMinor = r.Long("currentMinor");
			bool newer = major > current || (major == current && minor > currentMinor);
			w.Value("CheckForUpdateResult", newer).Value("availableMajor", major).Value("availableMinor", minor)
				.Value("isUpdateMandatory", newer && bool.Parse(Setting("UpdateMandatory", "false")))
				.Value("downloadURL", newer ? Setting("DownloadUrl", "") : null);
		}

		// ---- helpers ----

		Account FindAccount(string email)
		{
			if (string.IsNullOrEmpty(email))
				return null;
			return _state.Accounts.Find(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		Account Account(int id)
		{
			return id == 0 ? null : _state.Accounts.Find(a => a.Id == id);
		}

		Account AccountOfComms(CommsRecord c)
		{
			return _state.Accounts.Find(a => a.CommsIds.Exists(x => x.Matches(c.Type, c.Handle)));
		}

		// A comms handle belongs to the first account that names it.
		void RegisterComms(Account account, CommsRecord c)
		{
			if (c != null && c.Handle != null && c.Handle.Length > 0 && AccountOfComms(c) == null)
				account.CommsIds.Add(c);
		}

		static CommsRecord ReadCommsId(XmlElement e)
		{
			if (e == null)
				return null;
			return new CommsRecord { Handle = SoapRequest.Bytes(e, "commsHandle") ?? new byte[0], Type = SoapRequest.Enum<CommsType>(e, "commsType") };
		}

		byte[] RandomBytes(int count)
		{
			byte[] b = new byte[count];
			_random.GetBytes(b);
			return b;
		}

		static bool SameBytes(byte[] a, byte[] b)
		{
			if (a == null || b == null || a.Length != b.Length)
				return false;
			int diff = 0;
			for (int i = 0; i < a.Length; i++)
				diff |= a[i] ^ b[i];
			return diff == 0;
		}

		static string Hex(byte[] b)
		{
			return BitConverter.ToString(b).Replace("-", "");
		}

		void Save()
		{
			_state.Save(_stateFile);
		}

		void Log(string format, params object[] args)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + string.Format(format, args);
			Console.WriteLine(line);
			File.AppendAllText(_logFile, line + System.Environment.NewLine);
		}
	}
}
