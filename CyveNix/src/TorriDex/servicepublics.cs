/*
 * Declares the shared data types used in service calls: version checks, result and status enums,
 * communication identifiers, partner and partnership records, and environment and backup details.
 * Most types are plain field holders. The comparison methods form a chain: PartnerInfo and
 * PartnerInfo2 compare their OnePartner records, OnePartner compares its CommsId, and
 * CommsIdAndIdent adds a CommsIdent comparison. Each comparison checks reference equality and null
 * before comparing fields. PartnerInfo2 converts to PartnerInfo through MakePartnerV1.
 */
using System;
using ZalmeliaClientServer;
using CyveNix;

namespace TorriDex
{
	[NCoverIgnore]
	public class ServicePublics : ServicePublicsBase
	{
		/// <summary>
		/// These constants set the version that CallerVersion assumes by default (1.21) and the
		/// lowest version that SupportsLibJingle accepts (2.1).
		/// </summary>
		public const ushort majorVersionAssumedForServiceCall = 1;
		public const ushort minorVersionAssumedForServiceCall = 21;
		public const ushort majorVersionAssumedForLibJingle = 2;
		public const ushort minorVersionAssumedForLibJingle = 1;

		public ServicePublics () {}

		[NCoverIgnore]
		public class CallerVersion
		{
			public uint				versionMajor;
			public uint				versionMinor;

			public CallerVersion()
			{
				SetMinimal();
			}

			public CallerVersion(uint _major, uint _minor)
			{
				versionMajor = _major;
				versionMinor = _minor;
			}

			public void SetMinimal()
			{
				versionMajor = majorVersionAssumedForServiceCall;
				versionMinor = minorVersionAssumedForServiceCall;
			}

			public void SetLibJingle()
			{
				versionMajor = majorVersionAssumedForLibJingle;
				versionMinor = minorVersionAssumedForLibJingle;
			}

			/// <summary>
			/// Compares major first, then minor. For example, 1.21 and 2.0 give false, while 2.1
			/// and 3.0 give true.
			/// </summary>
			public bool SupportsLibJingle()
			{
				return versionMajor > majorVersionAssumedForLibJingle
					|| (versionMajor == majorVersionAssumedForLibJingle && versionMinor >= minorVersionAssumedForLibJingle);
			}
		}

		/// <summary>
		/// Values run from 0 upward: Success is 0 and Error is 5.
		/// </summary>
		public enum ServiceReturn : int
		{
			Success = 0,
			ExpiredToken,
			InvalidToken,
			Blocked,
			Informational,
			Error
		}

		// for server compatibility, we must avoid adding new enums at the start of the
		// list or avoid changing the number values
		public enum CommsType 
		{ 
			Skype = 0,
			Libjingle,
			Facebook,
			Oauth,
			Direct
		}

		public enum ServerType
		{
			xmpp = 0,
			turn,
			stun
		}

		/// <summary>
		/// unassigned is value 0, so it is the value of a field that has never been set.
		/// </summary>
		public enum SiteActionType { unassigned, account, buy, licenses, orders, support }
		public enum CreationRequest {AlwaysCreate, ReuseBeforeCreate, ReuseBeforeRenewBeforeCreate}

		public enum FeedbackType
		{
			Error = 0,
			Uninstall
		}

		[NCoverIgnore]
		public class MessageSummary
		{
			public int				messageId;
			public Visibility		visibilityOfMessage;
			public MessageType		typeOfMessage;
		}

		public enum Visibility
		{
			Current = 0,
			Deleted,
			Withdrawn,
			Generated
		}

		public enum MessageType
		{
			Error = 0,
			Warning,
			Informational
		}

		public enum ErrorField
		{
			overall			=	0,
			userEmailAddress,
			passwordHash,
			passwordQ,
			passwordA,
			firstName,
			lastName,
			country
		}

		[NCoverIgnore]
		public class ErrorFieldReasonPair
		{
			public ErrorField				field;
			public ErrorReason				reason;

						public ErrorFieldReasonPair(ErrorField _field, ErrorReason _reason) {field = _field; reason = _reason;}
						public ErrorFieldReasonPair(){}
		}

		[NCoverIgnore]
		public class CommsId
		{
			public  byte[]			commsHandle;
			public	CommsType		commsType;

			public CommsId()
			{
				commsHandle = new byte[0];
				commsType = CommsType.Skype;
			}

			/// <summary>
			/// The array reference is stored as given, so later changes to the caller's array show
			/// through this object.
			/// </summary>
			public CommsId(byte[] _commsPattern, CommsType _commsType)
			{
				commsHandle = _commsPattern;
				commsType = _commsType;
			}

			/// <summary>
			/// Arrays that are the same reference, including both null, match at once. If only one
			/// array is null, the result is false. Only two distinct non-null arrays reach
			/// ValidationBase.EqualByValue.
			/// </summary>
			public bool EqualByValue(CommsId that)
			{
				if (that == this)  return true;
				if (that == null)  return false;
				if (commsType != that.commsType)  return false;
				if (commsHandle == that.commsHandle)  return true;
				if (commsHandle == null || that.commsHandle == null)  return false;
				return ValidationBase.EqualByValue(commsHandle, that.commsHandle);
			}
		}

		[NCoverIgnore]
		public class CommsIdent
		{
			byte[]	ident;
			/// <summary>
			/// Each instance has its own one-byte array, and its single element is 0. Both
			/// constructors store it whenever no ident is given, so the ident field is never null
			/// after construction.
			/// </summary>
			byte[] unknownIdent = new byte[1];

			public CommsIdent() {ident = unknownIdent;}
			public CommsIdent(byte[] _commsIdent)
			{
				if (_commsIdent == null)
					ident = unknownIdent;
				else
					ident = _commsIdent;
			}

			/// <summary>
			/// A null ident, or any one-byte array holding 0, is returned as this instance's own
			/// unknownIdent array, so the result is never null.
			/// </summary>
			public	byte[] GetBytesWithNullIdent()
			{
				if (isUnknown())
					return unknownIdent;

				return ident;
			}

			public bool isUnknown()
			{
				return (ident == null || (ident.GetLength(0) == 1 && ident[0] == 0));
			}

			/// <summary>
			/// Two unknown idents count as equal even when they are different arrays, for example a
			/// null ident and a {0} ident. An unknown ident never equals a known one.
			/// </summary>
			public bool EqualByValue(CommsIdent that)
			{
				if (that == this)  return true;
				if (that == null)  return false;
				if (ident == that.ident)  return true;
				if (isUnknown() && that.isUnknown())
					return true;
				if (isUnknown() || that.isUnknown())
					return false;
				return ValidationBase.EqualByValue(ident, that.ident);
			}
		}

		[NCoverIgnore]
		public class CommsIdAndIdent:
			CommsId
		{
			public  CommsIdent				commsIdent;

			public CommsIdAndIdent()
			{
				commsIdent = new CommsIdent();
			}

			public CommsIdAndIdent(byte[] _commsPattern, CommsType _commsType, byte[] _commsIdent)
				: base(_commsPattern, _commsType)
			{
				commsIdent = new CommsIdent(_commsIdent);
			}

			public bool isIdentUnknown()
			{
				return commsIdent.isUnknown();
			}

			/// <summary>
			/// This overload is chosen only when the argument's static type is CommsIdAndIdent. It
			/// checks the handle and type through the base class, then the ident.
			/// </summary>
			public bool EqualByValue(CommsIdAndIdent that)
			{
				if (that == this)  return true;
				if (that == null)  return false;
				if (base.EqualByValue(that) == false)  return false;
				return commsIdent.EqualByValue(that.commsIdent);
			}
		}

		[NCoverIgnore]
		public class OnePartner
		{
			public  CommsId					commsId;
			public	string					partnerEmail;
			public  string					partnerName;
			public	string					zalmeliaEmail;
			public	string					zalmeliaFirstName;
			public	string					zalmeliaLastName;
			public	PermissionEnum			grantedPermission;
			public	long					grantedQuota;
			public  DateTime?				lastBackup;

		    /// <summary>
		    /// The copy gets a new CommsId object but shares the same handle array. It needs
		    /// commsId to be non-null. When called on a OnePartner2, the result is a plain
		    /// OnePartner, without the ident, send and receive flags or priority.
		    /// </summary>
		    public OnePartner AsOnePartnerCopy()
		    {
                var result = new OnePartner();
                result.commsId = new CommsId(commsId.commsHandle, commsId.commsType);
                result.partnerEmail     = partnerEmail;
                result.partnerName      = partnerName;
                result.zalmeliaEmail       = zalmeliaEmail;
                result.zalmeliaFirstName   = zalmeliaFirstName;
                result.zalmeliaLastName    = zalmeliaLastName;
                result.grantedPermission = grantedPermission;
                result.grantedQuota     = grantedQuota;
                if (lastBackup.HasValue)
                    result.lastBackup = lastBackup;
                else
                    result.lastBackup = null;
                return result;
		    }

            /// <summary>
            /// Compares commsId, permission, quota and lastBackup, but not the email or name
            /// strings. A null commsId matches only a null commsId. Two lastBackup values match
            /// only if both are null or both hold the same DateTime.
            /// </summary>
            public bool EqualByValueExceptNames(OnePartner that)
            {
                if (that == this)
                    return true;

                if (that == null)
                    return false;

                if (commsId == null)
                {
                    if (that.commsId != null)
                        return false;
                }
                else 
                    if (!commsId.EqualByValue(that.commsId))
                        return false;

                if (grantedPermission != that.grantedPermission)
                    return false;

                if (grantedQuota != that.grantedQuota)
                    return false;

                if (lastBackup.HasValue)
                {
                    if (!that.lastBackup.HasValue)
                        return false;

                    if (lastBackup.Value != that.lastBackup.Value)
                        return false;
                }
                else
                {
                    if (that.lastBackup.HasValue)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// The null check in EqualByValueExceptNames runs first, so the string comparisons
            /// never see a null that. The strings are compared with ==, which is ordinal and
            /// case-sensitive.
            /// </summary>
            public bool EqualByValue(OnePartner that)
            {
                if (!EqualByValueExceptNames(that))
                    return false;

                if (partnerEmail != that.partnerEmail)
                    return false;

                if (partnerName != that.partnerName)
                    return false;

                if (zalmeliaEmail != that.zalmeliaEmail)
                    return false;

                if (zalmeliaFirstName != that.zalmeliaFirstName)
                    return false;

                if (zalmeliaLastName != that.zalmeliaLastName)
                    return false;

                return true;
            }
		}

		[NCoverIgnore]
		public class OnePartner2:
		    OnePartner
		{
			/// <summary>
			/// SetCommsIdAndIdent sets this field and the inherited commsId together. Assigning
			/// commsId directly leaves this field unchanged.
			/// </summary>
			CommsIdAndIdent			commsId2;
			public bool				isSendActive;
			public bool				isReceiveActive;
			public Priority			priority;

			public CommsIdAndIdent GetCommsIdAndIdent()
			{
			    return commsId2;
			}

			public void SetCommsIdAndIdent(CommsIdAndIdent id)
			{
			    commsId2 = id;
				commsId = id;
			}

			public bool EqualByValueExceptNames(OnePartner2 that)
			{
				if (!base.EqualByValueExceptNames(that))
				    return false;    // base checked ref eq
				if (isSendActive != that.isSendActive)
				    return false;
				if (isReceiveActive != that.isReceiveActive)
				    return false;
				if (priority != that.priority)
				    return false;

				// The cast selects the CommsId overload, so only handle and type are compared here
				// and the ident is not. This needs SetCommsIdAndIdent to have been called on this
				// object.
				return ((CommsId)GetCommsIdAndIdent()).EqualByValue(that.GetCommsIdAndIdent());
			}

			public bool EqualByValue(OnePartner2 that)
			{
				if (!EqualByValueExceptNames(that))
				    return false;	// ref eq

				// base.EqualByValue runs the OnePartner field checks again before comparing the
				// email and name strings.
				return base.EqualByValue(that);
			}
		}

		/// <summary>
		/// IsInvitationTo pairs OpenInviter with OpenInvitee and FixedInviter with FixedInvitee. No
		/// status is ever paired with ClosedInvitee.
		/// </summary>
		public enum PartnerStatus
		{
			OpenInviter,
			FixedInviter,
			OpenInvitee,
			FixedInvitee,
			ClosedInvitee
		}

		public enum Priority
		{
			High,
			Medium,
			Low
		}

		/// <summary>
		/// None is value 0, so it is the value of a field that has never been set.
		/// </summary>
		public enum PermissionEnum
		{
			None, 
			InvitationPending,
			InvitationApproved,
			InvitationRejected,
			Blocked,
			Disabled
		}

		[NCoverIgnore]
		public class PartnerInfo
		{
			public int				partnershipId;
			public PartnerStatus	status;
			public OnePartner		userInfo;
			public OnePartner		counterpartInfo;
			public DateTime			modified;

			public bool isInviter
			{
				get
				{
					return (  (status == PartnerStatus.OpenInviter)
							|| (status == PartnerStatus.FixedInviter));
				}
			}

			/// <summary>
			/// Compares the time, id and status first, then both partner records by value,
			/// including names. Two null records count as equal.
			/// </summary>
			public bool EqualByValue(PartnerInfo that)
			{
				if (that == this)  return true;
				if (that == null)  return false;
				if (modified != that.modified)  return false;
				if (partnershipId != that.partnershipId)  return false;
				if (status != that.status)  return false;
				if (userInfo == null)
				{
					if (that.userInfo != null)  return false;
				}
				else if ((userInfo.EqualByValue(that.userInfo)) == false)  return false;
				if (counterpartInfo == null)
				{
					if (that.counterpartInfo != null)  return false;
				}
				else if ((counterpartInfo.EqualByValue(that.counterpartInfo)) == false)  return false;
				return true;
			}

			/// <summary>
			/// Checks whether this record is the inviter's view and that record is the invitee's
			/// view of the same partnership. Each side's userInfo is matched against the other
			/// side's counterpartInfo, ignoring names. For example, OpenInviter against OpenInvitee
			/// with equal ids passes, but FixedInviter against OpenInvitee fails. If this record is
			/// an invitee, the result is false, unless both are the same reference.
			/// </summary>
			public bool IsInvitationTo(PartnerInfo that)
			{
				if (that == this)  return true;
				if (that == null)  return false;
				if (partnershipId != that.partnershipId)  return false;
				switch (status)
				{
				case PartnerStatus.OpenInviter:  if (that.status != PartnerStatus.OpenInvitee)  return false;  break;
				case PartnerStatus.FixedInviter: if (that.status != PartnerStatus.FixedInvitee) return false;  break;
				default:                          return false;
				}
				if (userInfo == null)
				{
				    if (that.counterpartInfo != null)
				        return false;
				}
				else {
				    if (!userInfo.EqualByValueExceptNames(that.counterpartInfo))
				        return false;
				}

				if (counterpartInfo == null)
				{
				    if (that.userInfo != null)
				        return false;
				}
				else {
				    if (!counterpartInfo.EqualByValueExceptNames(that.userInfo))
				        return false;
				}

				return true;
			}
		}

		[NCoverIgnore]
		public class PartnerInfo2
		{
			public int				partnershipId;
			public PartnerStatus	status;
			public OnePartner2		userInfo;
			public OnePartner2		counterpartInfo;
			public DateTime			modified;

		    /// <summary>
		    /// userInfo and counterpartInfo, and each of their commsId fields, must be non-null,
		    /// because AsOnePartnerCopy is called on them without a null check.
		    /// </summary>
		    public PartnerInfo MakePartnerV1()
		    {
                var result = new PartnerInfo();

		        result.partnershipId = partnershipId;
                result.status        = status;
                result.modified      = modified;
                result.userInfo        = userInfo.AsOnePartnerCopy();
                result.counterpartInfo = counterpartInfo.AsOnePartnerCopy();

                return result;
		    }

			public bool isInviter
			{
				get
				{
					return ((status == PartnerStatus.OpenInviter) || (status == PartnerStatus.FixedInviter));
				}
			}

			/// <summary>
			/// userInfo is typed OnePartner2, so the OnePartner2 overload runs. That means the send
			/// and receive flags and priority must also match.
			/// </summary>
			public bool EqualByValue(PartnerInfo2 that)
			{
				if (that == this)  
					return true;

			    if (that == null) 
					return false;

			    if (modified != that.modified)  
					return false;

			    if (partnershipId != that.partnershipId)
					return false;

			    if (status != that.status)
					return false;

			    if (userInfo == null)
			    {
			        if (that.userInfo != null)
						return false;
			    }
			    else if ((userInfo.EqualByValue(that.userInfo)) == false)
					return false;
			    
				if (counterpartInfo == null)
			    {
			        if (that.counterpartInfo != null)
						return false;
			    }
			    else if ((counterpartInfo.EqualByValue(that.counterpartInfo)) == false)
					return false;

			    return true;
			}

			/// <summary>
			/// The cross-matching follows PartnerInfo.IsInvitationTo. Here the OnePartner2 overload
			/// is used, so the flags and priority of mirrored records must also agree.
			/// </summary>
			public bool IsInvitationTo(PartnerInfo2 that)
			{
				if (that == this)  return true;
			    if (that == null)  return false;

			    if (partnershipId != that.partnershipId)
					return false;
			    
				switch (status)
			    {
			    case PartnerStatus.OpenInviter:  if (that.status != PartnerStatus.OpenInvitee) return false;  break;
			    case PartnerStatus.FixedInviter: if (that.status != PartnerStatus.FixedInvitee) return false;  break;
			        default:                      return false;
			    }
			    if (userInfo == null)
			    {
			        if (that.counterpartInfo != null)
						return false;
			    }
			    else if (!userInfo.EqualByValueExceptNames(that.counterpartInfo))
					return false;

				if (counterpartInfo == null)
			    {
			        if (that.userInfo != null)
						return false;
			    }
			    else if (!counterpartInfo.EqualByValueExceptNames(that.userInfo))
					return false;
				return true;
			}

		}

		[NCoverIgnore]
		public class ActivityDetail
		{
			public  int				last_files;
			public	long			last_sizeKb;
			public	long			cumulative_files;
			public	long			cumulative_sizeKb;

			public ActivityDetail()
			{
				Initialise();
			}

			/// <summary>
			/// Can be called again to set all counters back to zero.
			/// </summary>
			internal void Initialise()
			{
				last_files = 0;
				last_sizeKb = 0;
				cumulative_files = 0;
				cumulative_sizeKb = 0;
			}

		}

		[NCoverIgnore]
		public class EnvironmentBase
		{
            public string		machineAccount;
            public string		machineName;
            public string		accountSid;
            public string		instanceGUID;

            public EnvironmentBase()
			{
				Initialise();
			}

			/// <summary>
			/// Initialise runs first because it sets instanceGUID to an empty string. Assigning the
			/// GUID afterwards keeps the value passed in.
			/// </summary>
			public EnvironmentBase(string _instanceGUID)
			{
				Initialise();
				instanceGUID = _instanceGUID;
			}

			/// <summary>
			/// instanceGUID starts as an empty string, while the other three fields start as null.
			/// </summary>
			internal void Initialise()
			{
                machineAccount = null;
                machineName = null;
                accountSid = null;
                instanceGUID = string.Empty;
            }
        }

		[NCoverIgnore]
		public class EndpointDetail
            :
            EnvironmentBase
        {
			public	EndpointId		endpointId;
			public	LicenseType		licenseStatus;
			public	int				minutesSinceTokenCreated;

			public EndpointDetail()
			{
				Initialise();
			}

			/// <summary>
			/// The base constructor has already run EnvironmentBase.Initialise, so the base fields
			/// are set twice, to the same values. minutesSinceTokenCreated starts at int.MinValue,
			/// not 0.
			/// </summary>
			internal void Initialise()
			{
				base.Initialise();
				endpointId = new EndpointId();
				minutesSinceTokenCreated = int.MinValue;
				licenseStatus = LicenseType.Free;
			}
		}

		[NCoverIgnore]
		public class Environment
            :
            EnvironmentBase
		{
			public System.Nullable<System.Int32>	zalmeliaMajor;
			public System.Nullable<System.Int32>	zalmeliaMinor;
			public System.Nullable<System.Int32>	osMajor;
			public System.Nullable<System.Int32>	osMinor;
			public System.Nullable<System.Int32>	osBuild;
			public System.Nullable<System.Int32>	osRevision;
			public string							osServicePack;
			public string							osPlatform;
			public string							osLocale;
			public System.Nullable<System.Int32>	osUtcDiff;
			public System.Nullable<System.Int32>	clrMajor;
			public System.Nullable<System.Int32>	clrMinor;
			public System.Nullable<System.Int32>	clrBuild;
			public System.Nullable<System.Int32>	clrRevision;

			public Environment()
			{
				Initialise();
			}

			/// <summary>
			/// As in the base class, instanceGUID is assigned after Initialise so that the reset
			/// does not overwrite it.
			/// </summary>
			public Environment(string _InstanceGUID)
			{
				Initialise();
				instanceGUID = _InstanceGUID;
			}

			internal void Initialise()
			{
				base.Initialise();
				// Every nullable version and OS field starts as null, so a value is present only
				// if it was set afterwards.
				zalmeliaMajor = zalmeliaMinor = osMajor = osMinor = osBuild = osRevision = osUtcDiff = null;
				osServicePack = osPlatform = osLocale = null;
				clrMajor = clrMinor = clrBuild = clrRevision = null;
			}
		}

		[NCoverIgnore]
		public class CompletedBackupStatus
		{
			public System.DateTime		lastCompleted;
			public long 				lastSizeBytes;
			public int  				lastFileCount;
			public string				machineGuid;
			public string				backupset;
			public long					cumulativeSizeBytes;
			public long					cumulativeFileCount;
		}

		[NCoverIgnore]
		public class BackupStatus
		{
			public string				location;
			public long					quota;
			public CommsType			remoteCommunication;
			public CompletedBackupStatus	latestBackupset;
			public MessageSummary[]		listMessages;

			/// <summary>
			/// A quota of exactly 0 counts as local. Any other value, including a negative one,
			/// does not.
			/// </summary>
			public bool IsLocal()
			{
				return quota == 0;
			}
		}
	}
}
