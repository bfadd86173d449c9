/*
 * Holds one backup partner's record and guards each changeable value with a single shared
 * ReaderWriterLock, so many threads can read at once while a setter has the field to itself. The
 * identity values (Id, Type, LocalHandle, Handle) are fixed by the constructor and read without
 * the lock. Every other value is set through its property, so setter rules such as trimming the
 * display name and clamping quotas also apply to constructor arguments. Quotas are stored in
 * bytes, and their GB views divide or multiply by OneGB; the limits come from application settings
 * read on each use. Static helpers turn permission values into resource strings for display.
 */
using System;
using System.Security.Permissions;
using System.Threading;

namespace CyveNix
{
    /// <summary>
    /// Encapsulates members and interfaces for a backup partner.
    /// </summary>
    public class BackupPartner
    {
        /// <summary>
        /// Binary gigabyte, 2^30 bytes. Quota byte counts are divided by this for the GB views, so
        /// 1610612736 bytes reads as 1 GB.
        /// </summary>
        public const long OneGB = 1073741824;

        /// <summary>
        /// One lock shared by every locked property. Each acquire waits up to 360000 ms (six
        /// minutes), and ReaderWriterLock's acquire methods throw ApplicationException when that
        /// time runs out instead of returning.
        /// </summary>
        private ReaderWriterLock _rwLock = new ReaderWriterLock();

        /// <summary>
        /// These four fields are written only in the constructor and their properties have getters
        /// alone, which is why those getters read them without taking the lock.
        /// </summary>
        private int _id;
        private LocalCommsType _type;
        private string _localHandle;
        private string _handle;
        private string _email;
        private string _displayName;
        private CommsPermission _sendPermission;
        private CommsPermission _receivePermission;
        private long _sendQuota;
        private long _receiveQuota;
        private long _localStoreSize;
        private long _remoteStoreSize;
        private bool _remoteIntegrity;
        private DateTime _lastUpdate;
        private BackupPartnerChanges _changes;
        private bool _inviter;
        private DateTime _nextResponse;
        private DateTime _lastBackup;
        private bool _backupTo;
        private bool _backupFrom;
        private PartnerPriority _priority;
        private int _zalmeliaMajorVer;
        private int _zalmeliaMinorVer;

        /// <summary>
        /// Internal, so instances can only be created from within the same assembly. Arguments are
        /// not stored raw: see the assignments below for which ones are normalised.
        /// </summary>
        internal BackupPartner(int id,
                               LocalCommsType type,
                               string localHandle,
                               string handle,
                               string email,
                               string displayName,
                               CommsPermission sendPermission,
                               CommsPermission receivePermission,
                               long sendQuota,
                               long receiveQuota,
                               long localStoreSize,
                               long remoteStoreSize,
                               bool remoteIntegrity,
                               DateTime lastUpdate,
                               BackupPartnerChanges changes,
                               bool inviter,
                               DateTime nextResponse,
                               DateTime lastBackup,
                               bool backupTo,
                               bool backupFrom,
                               PartnerPriority priority,
                               int zalmeliaMajorVer,
                               int zalmeliaMinorVer)
        {
            // Identity fields are written directly because their properties have no setters. From
            // Email onward each assignment goes through a setter, so a null display name becomes
            // empty and is trimmed to MaxNameChars. Both quotas are also clamped into the settings
            // range, so the stored values can differ from the arguments passed.
            _id = id;
            _type = type;
            _localHandle = localHandle;
            _handle = handle;
            this.Email = email;
            this.DisplayName = displayName;
            this.SendPermission = sendPermission;
            this.ReceivePermission = receivePermission;
            this.SendQuota = sendQuota;
            this.ReceiveQuota = receiveQuota;
            this.LocalStoreSize = localStoreSize;
            this.RemoteStoreSize = remoteStoreSize;
            this.RemoteIntegrity = remoteIntegrity;
            this.LastUpdate = lastUpdate;
            this.Changes = changes;
            this.Inviter = inviter;
            this.NextResponse = nextResponse;
            this.LastBackup = lastBackup;
            this.BackupTo = backupTo;
            this.BackupFrom = backupFrom;
            this.Priority = priority;
            this.ZalmeliaMajorVer = zalmeliaMajorVer;
            this.ZalmeliaMinorVer = zalmeliaMinorVer;
        }

        /// <summary>
        /// Reads DisplayName under the lock and Handle without it, as two separate reads.
        /// </summary>
        public override string ToString()
        {
            string s;

            // DisplayName falls back to Handle when no name is stored, so an unnamed partner
            // prints as the handle alone. Otherwise both are shown: a name of "Sam" with handle
            // "partner42" gives "Sam (partner42)".
            if (this.DisplayName == this.Handle)
            {
                s = this.DisplayName;
            }
            else
            {
                s = this.DisplayName + " (" + this.Handle + ")";
            }

            return s;
        }

        public int Id
        {
            get
            { return _id; }
        }

        public LocalCommsType Type
        {
            get
            { return _type; }
        }

        public string LocalHandle
        {
            get
            { return _localHandle; }
        }

        /// <summary>
        /// Besides identifying the partner, Handle is the fallback value for DisplayName and the
        /// comparison value in ToString.
        /// </summary>
        public string Handle
        {
            get
            { return _handle; }
        }

        /// <summary>
        /// Stored exactly as given, with no null or length handling, unlike DisplayName.
        /// </summary>
        public string Email
        {
            get
            {
                // Same pattern as every locked getter: the field is copied to a local while the
                // reader lock is held, and the local is returned after the lock is released.
                _rwLock.AcquireReaderLock(360000);
                string s = _email;
                _rwLock.ReleaseReaderLock();
                return s;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _email = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public string DisplayName
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                // A null or empty stored name is replaced by Handle, and the replacement is kept
                // in the field. Later reads return the handle until a setter stores a non-empty
                // name. If Handle is itself null, the getter returns null.
                if ((_displayName == null) || (_displayName.Length == 0))
                {
                    _displayName = this.Handle;
                }
                string s = _displayName;
                _rwLock.ReleaseReaderLock();
                return s;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                // Null is stored as empty, so the length check below never sees null. The getter
                // later turns the empty value into Handle.
                if (value == null)
                {
                    _displayName = string.Empty;
                }
                else
                {
                    _displayName = value;
                }
                // Names longer than the MaxNameChars setting are cut to their first MaxNameChars
                // characters. With a limit of 5, "Alexander" would be stored as "Alexa".
                if (_displayName.Length > MaxNameChars)
                {
                    _displayName = _displayName.Substring(0, MaxNameChars);
                }

                _rwLock.ReleaseWriterLock();
            }
        }

        public CommsPermission SendPermission
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                CommsPermission perm = _sendPermission;
                _rwLock.ReleaseReaderLock();
                return perm;
            }
            // Only code in this assembly can change the send permission, while the receive
            // permission setter below is public.
            internal set
            {
                _rwLock.AcquireWriterLock(360000);
                _sendPermission = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// One of the two values RelationshipDisplayString switches on; this one is checked first.
        /// </summary>
        public CommsPermission ReceivePermission
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                CommsPermission perm = _receivePermission;
                _rwLock.ReleaseReaderLock();
                return perm;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _receivePermission = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public long SendQuota
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                long quota = _sendQuota;
                _rwLock.ReleaseReaderLock();
                return quota;
            }
            // Internal like SendPermission. The value passes through AdjustQuota before it is
            // stored, so a request below the minimum or above the maximum is saved as that bound.
            internal set
            {
                _rwLock.AcquireWriterLock(360000);
                _sendQuota = AdjustQuota(value);
                _rwLock.ReleaseWriterLock();
            }
        }

        public long SendQuotaGB
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                // Integer division drops any partial GB, so the GB view never rounds up. For
                // example, 2684354560 bytes (2.5 GB) reads as 2, and writing that 2 back stores
                // exactly 2 GB, losing the half.
                long quota = _sendQuota / OneGB;
                _rwLock.ReleaseReaderLock();
                return quota;
            }
            internal set
            {
                _rwLock.AcquireWriterLock(360000);
                // The GB count is converted to bytes before clamping, so the same limits apply as
                // for SendQuota. With a 1 to 100 GB range, 0 is stored as 1073741824 bytes and 500
                // as 107374182400 bytes.
                _sendQuota = AdjustQuota(value * OneGB);
                _rwLock.ReleaseWriterLock();
            }
        }

        public long ReceiveQuota
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                long quota = _receiveQuota;
                _rwLock.ReleaseReaderLock();
                return quota;
            }
            // Public, unlike the send side, but clamped the same way through AdjustQuota.
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _receiveQuota = AdjustQuota(value);
                _rwLock.ReleaseWriterLock();
            }
        }

        public long ReceiveQuotaGB
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                // Truncates to whole GB in the same way as SendQuotaGB.
                long quota = _receiveQuota / OneGB;
                _rwLock.ReleaseReaderLock();
                return quota;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                // Same byte conversion and clamping as the SendQuotaGB setter.
                _receiveQuota = AdjustQuota(value * OneGB);
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Both store sizes are saved as given, with no clamping or sign check, unlike the quotas.
        /// </summary>
        public long LocalStoreSize
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                long size = _localStoreSize;
                _rwLock.ReleaseReaderLock();
                return size;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _localStoreSize = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public long RemoteStoreSize
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                long size = _remoteStoreSize;
                _rwLock.ReleaseReaderLock();
                return size;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _remoteStoreSize = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool RemoteIntegrity
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                bool integrity = _remoteIntegrity;
                _rwLock.ReleaseReaderLock();
                return integrity;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _remoteIntegrity = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The DateTime is stored unchanged, including its Kind; no time zone conversion is done
        /// here.
        /// </summary>
        public DateTime LastUpdate
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                DateTime lu = _lastUpdate;
                _rwLock.ReleaseReaderLock();
                return lu;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _lastUpdate = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public BackupPartnerChanges Changes
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                BackupPartnerChanges v = _changes;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _changes = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool Inviter
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                bool v = _inviter;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _inviter = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public DateTime NextResponse
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                DateTime v = _nextResponse;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _nextResponse = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public DateTime LastBackup
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                DateTime v = _lastBackup;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _lastBackup = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool BackupTo
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                bool v = _backupTo;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _backupTo = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool BackupFrom
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                bool v = _backupFrom;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _backupFrom = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public PartnerPriority Priority
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                PartnerPriority pr = _priority;
                _rwLock.ReleaseReaderLock();
                return pr;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _priority = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public int ZalmeliaMajorVer
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                int v = _zalmeliaMajorVer;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _zalmeliaMajorVer = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public int ZalmeliaMinorVer
        {
            get
            {
                _rwLock.AcquireReaderLock(360000);
                int v = _zalmeliaMinorVer;
                _rwLock.ReleaseReaderLock();
                return v;
            }
            set
            {
                _rwLock.AcquireWriterLock(360000);
                _zalmeliaMinorVer = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Return a friendly relationship string.
        /// </summary>
        public string RelationshipDisplayString()
        {
            // Every branch below, including both defaults, overwrites this initial empty value.
            string rv = string.Empty;

            // The outer switch picks the relationship from ReceivePermission. SendPermission is
            // only consulted when receive is InvitationApproved, which yields a combined string
            // such as RelationshipActiveBlocked. In every other receive state the send side has no
            // effect on the result.
            switch (this.ReceivePermission)
            {
                case CommsPermission.InvitationApproved:
                    switch (this.SendPermission)
                    {
                        case CommsPermission.InvitationApproved:
                            rv = Properties.Resources.RelationshipActiveActive;
                            break;
                        case CommsPermission.Blocked:
                            rv = Properties.Resources.RelationshipActiveBlocked;
                            break;
                        case CommsPermission.Disabled:
                            rv = Properties.Resources.RelationshipActiveDisabled;
                            break;
                        case CommsPermission.InvitationPending:
                            rv = Properties.Resources.RelationshipActiveInvited;
                            break;
                        case CommsPermission.InvitationRejected:
                            rv = Properties.Resources.RelationshipActiveRejected;
                            break;
                        // Covers a send permission of None, or any value not listed, while receive
                        // is approved.
                        default:
                            rv = Properties.Resources.RelationshipActiveNone;
                            break;
                    }
                    break;
                case CommsPermission.Blocked:
                    rv = Properties.Resources.RelationshipBlocked;
                    break;
                case CommsPermission.Disabled:
                    rv = Properties.Resources.RelationshipDisabled;
                    break;
                case CommsPermission.InvitationPending:
                    rv = Properties.Resources.RelationshipInvited;
                    break;
                case CommsPermission.InvitationRejected:
                    rv = Properties.Resources.RelationshipRejected;
                    break;
                // A receive permission of None, or any value not listed above, ends here.
                default:
                    rv = Properties.Resources.RelationshipNone;
                    break;
            }

            return rv;
        }

        /// <summary>
        /// Return a friendly comms permission string.
        /// </summary>
        public static string CommsPermissionDisplayString(CommsPermission permission)
        {
            string rv = string.Empty;

            // Maps a single permission to its resource string, independent of any partner's state.
            switch (permission)
            {
                case CommsPermission.InvitationApproved:
                    rv = Properties.Resources.CommsPermission_Active;
                    break;
                case CommsPermission.Blocked:
                    rv = Properties.Resources.CommsPermission_Blocked;
                    break;
                case CommsPermission.Disabled:
                    rv = Properties.Resources.CommsPermission_Disabled;
                    break;
                case CommsPermission.InvitationPending:
                    rv = Properties.Resources.CommsPermission_Pending;
                    break;
                case CommsPermission.InvitationRejected:
                    rv = Properties.Resources.CommsPermission_Rejected;
                    break;
                // None shares its branch with default, so an unrecognised value displays the same
                // as None.
                case CommsPermission.None:
                default:
                    rv = Properties.Resources.CommsPermission_None;
                    break;
            }

            return rv;
        }

        /// <summary>
        /// The quota limits are read from Properties.Settings.Default on every access rather than
        /// cached in this class. AdjustQuota reads both limits for each clamp.
        /// </summary>
        public static int MinQuotaGB
        {
            get
            { return Properties.Settings.Default.PartnerQuotaMinGB; }
        }

        public static int MaxQuotaGB
        {
            get
            { return Properties.Settings.Default.PartnerQuotaMaxGB; }
        }

        /// <summary>
        /// The DisplayName setter trims names to this length. A value of 0 would store every name
        /// as empty, which the getter then reports as Handle.
        /// </summary>
        public static int MaxNameChars
        {
            get
            { return Properties.Settings.Default.PartnerNameMaxChars; }
        }

        public static int DefaultQuotaGB
        {
            get
            {
                // The default receive quota setting is held in bytes. Dividing by OneGB truncates
                // it to whole GB before the cast, so 1.5 GB worth of bytes gives 1.
                return (int)(Properties.Settings.Default.BackupPartner_DefaultReceiveQuota / OneGB);
            }
        }

        /// <summary>
        /// Clamps a byte count into the range MinQuotaGB to MaxQuotaGB, expressed in bytes. The int
        /// limits are multiplied by the long OneGB, so the products are computed as long and cannot
        /// overflow for any int setting. With limits of 1 and 100, 524288000 bytes becomes
        /// 1073741824, 200 GB becomes 107374182400, and 50 GB is returned unchanged.
        /// </summary>
        private static long AdjustQuota(long quota)
        {
            long ret = quota;

            // Anything below the minimum, including zero and negative counts, is raised to the
            // minimum.
            if (ret < MinQuotaGB * OneGB)
            {
                ret = MinQuotaGB * OneGB;
            }

            // The maximum check runs after the minimum check. If the settings ever put the minimum
            // above the maximum, every input comes back as the maximum.
            if (ret > MaxQuotaGB * OneGB)
            {
                ret = MaxQuotaGB * OneGB;
            }

            return ret;
        }
    }
}
