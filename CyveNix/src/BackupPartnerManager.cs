using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ElvaTor;
using CyveNix.com.zalmelia.www;
using System.Diagnostics.CodeAnalysis;

namespace CyveNix
{
    public class BackupPartnerManager
    {
        private const int LockTimeout = 360000;
        private const long Kilobyte = 1024;
        private const int BackupPartnerManagerPersistVersion = 1;
        private const string XMLRootElement = "BackupPartners";
        private const string XMLBackupPartner = "BackupPartner";
        private const string XMLBackupPartnerManagerPersistVersion = "Version";
        private const string XMLId = "Id";
        private const string XMLType = "Type";
        private const string XMLLocalHandle = "LocalHandle";
        private const string XMLHandle = "Handle";
        private const string XMLEmail = "Email";
        private const string XMLDisplayName = "DisplayName";
        private const string XMLSendPermission = "SendPermission";
        private const string XMLReceivePermission = "ReceivePermission";
        private const string XMLSendQuota = "SendQuota";
        private const string XMLReceiveQuota = "ReceiveQuota";
        private const string XMLLocalStoreSize = "LocalStoreSize";
        private const string XMLRemoteStoreSize = "RemoteStoreSize";
        private const string XMLRemoteIntegrity = "RemoteIntegrity";
        private const string XMLLastUpdate = "LastUpdate";
        private const string XMLChanges = "Changes";
        private const string XMLInviter = "Inviter";
        private const string XMLNextResponse = "NextResponse";
        private const string XMLLastBackup = "LastBackup";
        private const string XMLBackupTo = "BackupTo";
        private const string XMLBackupFrom = "BackupFrom";
        private const string XMLPriority = "Priority";
        private const string XMLMajorVer = "Major";
        private const string XMLMinorVer = "Minor";
        private string _saveFile;
        private Dictionary<int, BackupPartner> _partners;
        private bool _hasChanges;
        private static ReaderWriterLock _rwLock = new ReaderWriterLock();
        private object _lock;
        private bool _partnerUpdateInProgress;
        public event PartnerUpdatesEventHandler PartnerUpdates;

        public BackupPartnerManager(string saveFile)
        {
            _saveFile = saveFile;
            _partners = new Dictionary<int, BackupPartner>();
            _lock = new object();
        }

        /// <summary>
        /// Removes all partners from the BackupPartnerManager
        /// </summary>
        public void ClearPartnerList()
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                _partners.Clear();
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void UpdatePartnerList()
        {
            bool notifyPartnerUpdated = false;

            try
            {
                bool isPro = UserSettings.Settings.IsPro;

                bool loggedIn;
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    // attempt to log in
                    CwsHelper.Login(out loggedIn);
                }

                // check again in case login failed
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    return;
                }

                DiagHelper.LogMessage(DiagSeverity.Info, "Downloading partner list from CWS");

                PartnerInfo2[] partnerList;
                bool enableRapid;
                ServiceReturn ret = UserSettings.Settings.ZalmeliaWebServices.PartnerStatus2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, out partnerList, out enableRapid);
                CwsHelper.CheckForBadToken(ret);
                if ((ret == ServiceReturn.Success) || (ret == ServiceReturn.Informational))
                {
                    bool changes = false;
                    if (!Monitor.TryEnter(_lock, LockTimeout))
                    {
                        throw new TimeoutException();
                    }
                    try
                    {
                        List<int> serviceIds = new List<int>();
                        if (partnerList != null)
                        {
                            foreach (PartnerInfo2 srvPartner in partnerList)
                            {
                                if (UpdatePartnerFromService(srvPartner))
                                {
                                    changes = true;
                                }
                                serviceIds.Add(srvPartner.partnershipId);
                            }
                        }

                        // remove any partners not reported by the service
                        if (RemoveOldPartners(serviceIds))
                        {
                            changes = true;
                        }

                        // sanitize active partners (free accounts may only have one active partner)
                        ValidateActivePartners(isPro);
                    }
                    finally
                    {
                        Monitor.Exit(_lock);
                    }
                    // save if there were changes
                    if (changes)
                    {
                        Save();
                        notifyPartnerUpdated = true;
                    }

                    // dump the partner list to disk for diagnostic purposes
                    DumpPartnersToDiagnosticLog();
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "UpdatePartnerList Failed", e);
            }
            finally
            {
                // notify listeners that the partner list has updated
                if (notifyPartnerUpdated)
                {
                    OnPartnerUpdates();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private bool UpdatePartnerFromService(PartnerInfo2 partnerFromService)
        {
            bool changes = false;

            try
            {
                int partnershipId = partnerFromService.partnershipId;
                LocalCommsType inviteeType = CommsTypeToLocalCommsType(partnerFromService.userInfo.commsId.commsType);
                string inviteeLocal = Encoding.Unicode.GetString(partnerFromService.userInfo.commsId.commsHandle);
                string inviteeHandle = Encoding.Unicode.GetString(partnerFromService.counterpartInfo.commsId.commsHandle);
                string inviteeEmail = partnerFromService.counterpartInfo.partnerEmail;
                if (inviteeEmail == null)
                {
                    inviteeEmail = string.Empty;
                }
                string inviteeDisplayName = partnerFromService.counterpartInfo.partnerName;
                CommsPermission sendPermission = PermissionToCommsPermission(partnerFromService.counterpartInfo.grantedPermission);
                CommsPermission receivePermission = PermissionToCommsPermission(partnerFromService.userInfo.grantedPermission);
                long sendQuota = partnerFromService.counterpartInfo.grantedQuota;
                long receiveQuota = partnerFromService.userInfo.grantedQuota;
                bool inviter = IsInviter(partnerFromService.status);
                PartnerPriority priority = PriorityToPartnerPriority(partnerFromService.counterpartInfo.priority);
                bool partnerBackupFrom = partnerFromService.userInfo.isSendActive;
                bool partnerBackupTo = partnerFromService.userInfo.isReceiveActive;
                DateTime partnerLastBackup = DateTime.MinValue;
                if (partnerFromService.userInfo.lastBackup.HasValue)
                {
                    partnerLastBackup = partnerFromService.userInfo.lastBackup.Value;
                }

                // we are not interested in partners on a different Skype account as they will never get this data since
                // they are unable to fetch this web service from their own account
                if (UserSettings.Settings.IsSkypeAPIAttached())
                {
                    if (string.Compare(UserSettings.Settings.Skype.CurrentUser.Handle, inviteeLocal, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        return false;
                    }
                }

                if (_partners.ContainsKey(partnershipId))
                {
                    BackupPartner partner = _partners[partnershipId];

                    BackupPartnerChanges partnerChanges = BackupPartnerChanges.None;

                    if (inviteeEmail != partner.Email)
                    {
                        partner.Email = inviteeEmail;
                        partnerChanges |= BackupPartnerChanges.Email;
                    }

                    if (inviteeDisplayName != partner.DisplayName)
                    {
                        partner.DisplayName = inviteeDisplayName;
                        partnerChanges |= BackupPartnerChanges.DisplayName;
                    }

                    if ((sendPermission != partner.SendPermission) ||
                        (sendPermission == CommsPermission.InvitationPending))
                    {
                        partner.SendPermission = sendPermission;
                        partnerChanges |= BackupPartnerChanges.SendPermission;
                    }

                    if (receivePermission != partner.ReceivePermission)
                    {
                        partner.ReceivePermission = receivePermission;
                        partnerChanges |= BackupPartnerChanges.ReceivePermission;
                    }

                    if (sendQuota != partner.SendQuota)
                    {
                        partner.SendQuota = sendQuota;
                        partnerChanges |= BackupPartnerChanges.SendQuota;
                    }

                    if (receiveQuota != partner.ReceiveQuota)
                    {
                        partner.ReceiveQuota = receiveQuota;
                        partnerChanges |= BackupPartnerChanges.ReceiveQuota;
                    }

                    if (inviter != partner.Inviter)
                    {
                        partner.Inviter = inviter;
                        partnerChanges |= BackupPartnerChanges.Inviter;
                    }

                    if (partnerLastBackup != partner.LastBackup)
                    {
                        partner.LastBackup = partnerLastBackup;
                        partnerChanges |= BackupPartnerChanges.LastBackup;
                    }

                    if (priority != partner.Priority)
                    {
                        partner.Priority = priority;
                        partnerChanges |= BackupPartnerChanges.Priority;
                    }

                    if (partnerBackupTo != partner.BackupTo)
                    {
                        partner.BackupTo = partnerBackupTo;
                        partnerChanges |= BackupPartnerChanges.BackupTo;
                    }

                    if (partnerBackupFrom != partner.BackupFrom)
                    {
                        partner.BackupFrom = partnerBackupFrom;
                        partnerChanges |= BackupPartnerChanges.BackupFrom;
                    }

                    if (partnerChanges != BackupPartnerChanges.None)
                    {
                        changes = true;
                        partner.Changes = partnerChanges;
                        partner.LastUpdate = DateTime.Now;
                        DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Updated partner ({0}) from CWS, status is {1}", partner.DisplayName, partnerFromService.status));
                    }
                }
                else
                {
                    // new partner
                    changes = true;
                    BackupPartner backupPartner = new BackupPartner(partnershipId, inviteeType, inviteeLocal, inviteeHandle, inviteeEmail,
                        inviteeDisplayName, sendPermission, receivePermission, sendQuota, receiveQuota, 0, 0, true, DateTime.Now,
                        BackupPartnerChanges.All, inviter, DateTime.MinValue, partnerLastBackup, partnerBackupTo, partnerBackupFrom,
                        priority, 0, 0);
                    _partners.Add(partnershipId, backupPartner);
                    DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Added partner ({0}) from CWS, status is {1}", backupPartner.DisplayName, partnerFromService.status));
                }

                return changes;
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "UpdatePartnerFromService Failed", e);
            }
            return changes;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void BackupComplete(int id, long files, long bytes, long totalFiles, long totalBytes)
        {
            try
            {
                BackupRestoreCompleteArg backupRestoreCompleteArg = new BackupRestoreCompleteArg(id, files, bytes, totalFiles, totalBytes);
                ThreadPool.QueueUserWorkItem(new WaitCallback(BackupCompleteThread), backupRestoreCompleteArg);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RemoteBackupComplete Failed", e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void RestoreComplete(int id, long files, long bytes)
        {
            if (UserSettings.Settings.UnitTestMode)
            {
                return;
            }

            try
            {
                BackupRestoreCompleteArg backupRestoreCompleteArg = new BackupRestoreCompleteArg(id, files, bytes, 0, 0);
                ThreadPool.QueueUserWorkItem(new WaitCallback(RestoreCompleteThread), backupRestoreCompleteArg);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RestoreComplete Failed", e);
            }
        }

        /// <summary>
        /// Updates the service to reflect the current state of the specified partner
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public bool UpdatePartnerReceiveStatus(int id, out bool failedToCall)
        {
            bool responded = false;

            failedToCall = false;

            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                if (!_partners.ContainsKey(id))
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "No BackupPartner exists with ID:{0}", id));
                }

                bool loggedIn;
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    // attempt to log in
                    CwsHelper.Login(out loggedIn);
                }

                // check again in case login failed
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    return false;
                }

                BackupPartner partner = _partners[id];

                ServiceReturn sr = ServiceReturn.Error;
                PartnerStatus status = PartnerStatus.ClosedInvitee;
                CommsIdent inviteeCommsId = null;
                CommsIdent inviteeCommsIdForUs = null;

                if (partner.Inviter)
                {
                    try
                    {
                        sr = UserSettings.Settings.ZalmeliaWebServices.UpdateInviterPartner2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, partner.Email, partner.DisplayName, CommsPermissionToPermission(partner.ReceivePermission), partner.ReceiveQuota, partner.Id, partner.BackupTo, partner.BackupFrom, PartnerPriorityToPriority(partner.Priority), out inviteeCommsId, out inviteeCommsIdForUs, out status);
                    }
                    catch (Exception e)
                    {
                        DiagHelper.LogException(DiagSeverity.Error, "Failed to call UpdateInviterPartner web service", e);
                        failedToCall = true;
                    }
                }
                else
                {
                    try
                    {
                        sr = UserSettings.Settings.ZalmeliaWebServices.UpdateInviteePartner2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, partner.Email, partner.DisplayName, CommsPermissionToPermission(partner.ReceivePermission), partner.ReceiveQuota, partner.Id, partner.BackupTo, partner.BackupFrom, PartnerPriorityToPriority(partner.Priority), out inviteeCommsId, out inviteeCommsIdForUs, out status);
                    }
                    catch (Exception e)
                    {
                        DiagHelper.LogException(DiagSeverity.Error, "Failed to call UpdateInviteePartner web service", e);
                        failedToCall = true;
                    }
                }

                CwsHelper.CheckForBadToken(sr);
                if ((sr == ServiceReturn.Success) || (sr == ServiceReturn.Informational))
                {
                    responded = true;
                    DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Updated partner ({0}) to CWS, status is {1}", partner.DisplayName, status));
                }

            }
            finally
            {
                Monitor.Exit(_lock);
            }

            // update sundry services
            SendUpdatePartnerRequest(id);

            return responded;
        }

        /// <summary>
        /// Informs the service of a new invited partner
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public bool AddPartner(LocalCommsType type, string localHandle, string handle, long quota, string email, string displayName, 
            bool backupTo, bool backupFrom, out bool failedToCall, out bool wrongAccount)
        {
            bool responded = false;
            int newPartnerId = -1;

            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                failedToCall = false;
                wrongAccount = false;

                if (handle == null)
                {
                    throw new ArgumentNullException("handle");
                }
                if (localHandle == null)
                {
                    throw new ArgumentNullException("localHandle");
                }
                if (handle.Length == 0)
                {
                    throw new ArgumentException("handle parameter may not be empty", "handle");
                }
                if (localHandle.Length == 0)
                {
                    throw new ArgumentException("localHandle parameter may not be empty", "localHandle");
                }

                bool loggedIn;
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    // attempt to log in
                    CwsHelper.Login(out loggedIn);
                }

                // check again in case login failed
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    return false;
                }

                string targetEmail = email;
                if (targetEmail == null)
                {
                    targetEmail = String.Empty;
                }
                string targetDisplayName = displayName;
                if (displayName == null)
                {
                    targetDisplayName = handle;
                }

                CommsId inviterCommsIdForUs = new CommsId();
                inviterCommsIdForUs.commsType = LocalCommsTypeToCommsType(type);
                inviterCommsIdForUs.commsHandle = Encoding.Unicode.GetBytes(localHandle);
                CommsId targetCommsId = new CommsId();
                targetCommsId.commsType = LocalCommsTypeToCommsType(type);
                targetCommsId.commsHandle = Encoding.Unicode.GetBytes(handle);
                ServiceReturn sr;
                PartnerStatus status;
                try
                {
                    sr = UserSettings.Settings.ZalmeliaWebServices.InvitePartner2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken,
                        inviterCommsIdForUs, targetCommsId, targetEmail, targetDisplayName, Properties.Settings.Default.BackupPartner_DefaultReceiveQuota, PermissionEnum.InvitationApproved, quota, out status, out newPartnerId);
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to call InvitePartner web service", e);
                    failedToCall = true;
                    return false;
                }

                CwsHelper.CheckForBadToken(sr);
                if ((sr == ServiceReturn.Success) || (sr == ServiceReturn.Informational))
                {
                    if (status == PartnerStatus.ClosedInvitee)
                    {
                        // invitation not added because partner is bound to another account, display error
                        responded = false;
                        wrongAccount = true;
                        DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Could not invite a partner as {0} is bound to a different backup.example account ({1})", localHandle, status));
                    }
                    else
                    {
                        responded = true;
                        // first update ourselves locally
                        BackupPartner newPartner = new BackupPartner(newPartnerId, type, localHandle, handle, targetEmail, targetDisplayName, CommsPermission.InvitationPending, CommsPermission.InvitationApproved, Properties.Settings.Default.BackupPartner_DefaultReceiveQuota,
                            Properties.Settings.Default.BackupPartner_DefaultReceiveQuota, 0, 0, true, DateTime.Now, BackupPartnerChanges.None, IsInviter(status), DateTime.MinValue, DateTime.MinValue, backupTo, backupFrom, PartnerPriority.High, 0, 0);

                        if (_partners.ContainsKey(newPartnerId))
                        {
                            _partners[newPartnerId] = newPartner;
                        }
                        else
                        {
                            _partners.Add(newPartnerId, newPartner);
                        }

                        // now update the service with our view and make the new partner active
                        responded = UpdatePartnerReceiveStatus(newPartnerId, out failedToCall);
                        if (responded)
                        {
                            responded = SetActivePartner(newPartnerId, out failedToCall);
                        }
                        DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Invited partner ({0}) through CWS, status is {1}", newPartner.DisplayName, status));
                    }
                }
                else
                {
                    DiagHelper.LogMessage(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "InvitePartner web service failed: ServiceReturn={0}", sr));
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            // service call succeeded, update sundry services
            if (responded)
            {
                SendUpdatePartnerRequest(newPartnerId);
            }

            return responded;
        }

        /// <summary>
        /// Clears the change indicators from all partners in the list
        /// </summary>
        public void ClearAllPartnerChanges()
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                foreach (BackupPartner partner in _partners.Values)
                {
                    partner.Changes = BackupPartnerChanges.None;
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Retrieves a list of all the partners that are able to be contacted on the 
        /// specified medium
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<BackupPartner> GetPartners(LocalCommsType type, string localHandle)
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            List<BackupPartner> list = new List<BackupPartner>();

            try
            {
                foreach (BackupPartner backupPartner in _partners.Values)
                {
                    if ((backupPartner.Type == type) &&
                        (string.Compare(backupPartner.LocalHandle, localHandle, StringComparison.InvariantCultureIgnoreCase) == 0) &&
                        (backupPartner.SendPermission != CommsPermission.Blocked) &&
                        (backupPartner.ReceivePermission != CommsPermission.Blocked))
                    {
                        list.Add(backupPartner);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            return list;
        }

        /// <summary>
        /// Attempts to set the specified partner as the active partner
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public bool SetActivePartner(int id, out bool failedToCall)
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                bool responded = true;
                failedToCall = false;

                if (!_partners.ContainsKey(id))
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "No BackupPartner exists with ID:{0}", id));
                }

                /* make the new active inviter or invitee
                 * if there was a previous inviter or invitee we need to let them know that they have been
                 * supplanted
                 */
                foreach (BackupPartner entry in _partners.Values)
                {
                    if (entry.Id == id)
                    {
                        if (entry.ReceivePermission != CommsPermission.InvitationApproved)
                        {
                            entry.ReceivePermission = CommsPermission.InvitationApproved;

                            // if we fail to update the status of the new partner stop here
                            responded = UpdatePartnerReceiveStatus(entry.Id, out failedToCall);
                            if (!responded)
                            {
                                break;
                            }
                        }
                    }
                    // if we're non-pro check whether this partner is out of date, while we've
                    //  got the object right here
                    else if (!UserSettings.Settings.IsPro &&
                        (entry.ReceivePermission == CommsPermission.InvitationApproved))
                    {
                        entry.ReceivePermission = CommsPermission.Disabled;
                        responded = UpdatePartnerReceiveStatus(entry.Id, out failedToCall);
                        if (!responded)
                        {
                            break;
                        }
                    }
                }

                return responded;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Determines if an id is an accepted partner of ours
        /// </summary>
        public bool HasPartner(int id)
        {
            return (_partners.ContainsKey(id));
        }

        /// <summary>
        /// Determines if the BackupPartner may search for an update to the partner database
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
        }

        /// <summary>
        /// Retrieves a BackupPartner object with the specified ID number
        /// </summary>
        public BackupPartner GetPartner(int id)
        {
            if (!_partners.ContainsKey(id))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "No BackupPartner exists with ID:{0}", id));
            }

            return _partners[id];
        }

        /// <summary>
        /// Retrieves the specified BackupPartner object
        /// </summary>
        public BackupPartner GetPartner(LocalCommsType type, string localHandle, string handle)
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            BackupPartner match = null;
            try
            {
                foreach (BackupPartner backupPartner in _partners.Values)
                {
                    if ((backupPartner.Type == type) &&
                        (string.Compare(backupPartner.LocalHandle, localHandle, StringComparison.InvariantCultureIgnoreCase) == 0) &&
                        (string.Compare(backupPartner.Handle, handle, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        match = backupPartner;
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            return match;
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<BackupPartner> GetActivePartners(LocalCommsType type, string localHandle)
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            List<BackupPartner> list = new List<BackupPartner>();

            try
            {
                foreach (BackupPartner backupPartner in _partners.Values)
                {
                    if ((backupPartner.Type == type) &&
                        (string.Compare(backupPartner.LocalHandle, localHandle, StringComparison.InvariantCultureIgnoreCase) == 0) &&
                        (backupPartner.ReceivePermission == CommsPermission.InvitationApproved))
                    {
                        list.Add(backupPartner);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            return list;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Load()
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                _partners.Clear();

                if (!File.Exists(_saveFile))
                {
                    return;
                }

                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

                xmlReaderSettings.CheckCharacters = true;
                xmlReaderSettings.CloseInput = true;
                xmlReaderSettings.ConformanceLevel = ConformanceLevel.Document;
                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreProcessingInstructions = true;
                xmlReaderSettings.IgnoreWhitespace = true;

                int id = -1;
                LocalCommsType type = LocalCommsType.Skype;
                string localHandle = null;
                string handle = null;
                string email = null;
                string displayName = null;
                CommsPermission sendPermission = CommsPermission.None;
                CommsPermission receivePermission = CommsPermission.None;
                long sendQuota = 0;
                long receiveQuota = 0;
                long localStoreSize = 0;
                long remoteStoreSize = 0;
                bool remoteIntegrity = false;
                DateTime lastUpdate = DateTime.MinValue;
                BackupPartnerChanges changes = BackupPartnerChanges.None;
                bool inviter = true;
                DateTime nextResponse = DateTime.MinValue;
                DateTime lastBackup = DateTime.MinValue;
                bool backupTo = true;
                bool backupFrom = true;
                PartnerPriority priority = PartnerPriority.High;
                int zalmeliaVerMajor = 0;
                int zalmeliaVerMinor = 0;

                using (XmlReader xmlReader = XmlReader.Create(_saveFile, xmlReaderSettings))
                {
                    while (xmlReader.Read())
                    {
                        string nodeName = string.Empty;
                        if (xmlReader.Name != null)
                        {
                            nodeName = xmlReader.Name;
                        }

                        switch (nodeName)
                        {
                            case XMLBackupPartner:
                                if (xmlReader.IsStartElement())
                                {
                                    id = -1;
                                    type = LocalCommsType.Skype;
                                    localHandle = null;
                                    handle = null;
                                    email = null;
                                    displayName = null;
                                    sendPermission = CommsPermission.None;
                                    receivePermission = CommsPermission.None;
                                    sendQuota = 0;
                                    receiveQuota = 0;
                                    localStoreSize = 0;
                                    remoteStoreSize = 0;
                                    remoteIntegrity = false;
                                    lastUpdate = DateTime.MinValue;
                                    changes = BackupPartnerChanges.None;
                                    inviter = true;
                                    nextResponse = DateTime.MinValue;
                                    lastBackup = DateTime.MinValue;
                                    backupTo = true;
                                    backupFrom = true;
                                    priority = PartnerPriority.High;
                                    zalmeliaVerMajor = 0;
                                    zalmeliaVerMinor = 0;
                                }
                                else if (id >= 0)
                                {
                                    _partners.Add(id, new BackupPartner(id, type, localHandle, handle, email, displayName, sendPermission, receivePermission, sendQuota, receiveQuota, localStoreSize, remoteStoreSize, remoteIntegrity, lastUpdate, changes, inviter, nextResponse, lastBackup, backupTo, backupFrom, priority, zalmeliaVerMajor, zalmeliaVerMinor));
                                }
                                else
                                {
                                    DiagHelper.LogMessage(DiagSeverity.Error, "BackupPartnerManager.Load found corrupt partner");
                                }
                                break;

                            case XMLId:
                                id = Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLType:
                                type = (LocalCommsType)Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLMajorVer:
                                zalmeliaVerMajor = Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLMinorVer:
                                zalmeliaVerMinor = Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLLocalHandle:
                                localHandle = xmlReader.ReadString();
                                break;

                            case XMLHandle:
                                handle = xmlReader.ReadString();
                                break;

                            case XMLEmail:
                                email = xmlReader.ReadString();
                                break;

                            case XMLDisplayName:
                                displayName = xmlReader.ReadString();
                                break;

                            case XMLSendPermission:
                                sendPermission = (CommsPermission)Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLReceivePermission:
                                receivePermission = (CommsPermission)Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLSendQuota:
                                sendQuota = Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLReceiveQuota:
                                receiveQuota = Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLLocalStoreSize:
                                localStoreSize = Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLRemoteStoreSize:
                                remoteStoreSize = Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLRemoteIntegrity:
                                remoteIntegrity = Convert.ToBoolean(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLBackupFrom:
                                backupFrom = Convert.ToBoolean(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLBackupTo:
                                backupTo = Convert.ToBoolean(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLLastUpdate:
                                lastUpdate = new DateTime(Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture));
                                break;

                            case XMLChanges:
                                changes = (BackupPartnerChanges)Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLPriority:
                                priority = (PartnerPriority)Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLInviter:
                                inviter = Convert.ToBoolean(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case XMLNextResponse:
                                nextResponse = new DateTime(Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture));
                                break;

                            case XMLLastBackup:
                                lastBackup = new DateTime(Convert.ToInt64(xmlReader.ReadString(), CultureInfo.InvariantCulture));
                                break;

                            default:
                                break;
                        }
                    }
                }

                // work out if we have changes
                UpdateChanges();
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Critical, "BackupPartnerManager Load Failed", e);
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void Save()
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();

                xmlWriterSettings.CheckCharacters = true;
                xmlWriterSettings.CloseOutput = true;
                xmlWriterSettings.ConformanceLevel = ConformanceLevel.Document;
                xmlWriterSettings.Encoding = Encoding.UTF8;
                xmlWriterSettings.Indent = true;

                using (XmlWriter xmlWriter = XmlWriter.Create(_saveFile, xmlWriterSettings))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteComment("Zalmelia Backup BackupPartner File");
                    xmlWriter.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
                    xmlWriter.WriteComment("Do not edit this file directly");
                    xmlWriter.WriteStartElement(XMLRootElement);
                    xmlWriter.WriteAttributeString(XMLBackupPartnerManagerPersistVersion, BackupPartnerManagerPersistVersion.ToString(CultureInfo.InvariantCulture));

                    foreach (BackupPartner backupPartner in _partners.Values)
                    {
                        xmlWriter.WriteStartElement(XMLBackupPartner);

                        xmlWriter.WriteStartElement(XMLId);
                        xmlWriter.WriteValue(backupPartner.Id);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLType);
                        xmlWriter.WriteValue((int)backupPartner.Type);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLLocalHandle);
                        xmlWriter.WriteCData(backupPartner.LocalHandle);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLHandle);
                        xmlWriter.WriteCData(backupPartner.Handle);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLEmail);
                        xmlWriter.WriteCData(backupPartner.Email);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLDisplayName);
                        xmlWriter.WriteCData(backupPartner.DisplayName);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLSendPermission);
                        xmlWriter.WriteValue((int)backupPartner.SendPermission);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLReceivePermission);
                        xmlWriter.WriteValue((int)backupPartner.ReceivePermission);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLSendQuota);
                        xmlWriter.WriteValue(backupPartner.SendQuota);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLReceiveQuota);
                        xmlWriter.WriteValue(backupPartner.ReceiveQuota);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLLocalStoreSize);
                        xmlWriter.WriteValue(backupPartner.LocalStoreSize);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLRemoteStoreSize);
                        xmlWriter.WriteValue(backupPartner.RemoteStoreSize);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLRemoteIntegrity);
                        xmlWriter.WriteValue(backupPartner.RemoteIntegrity);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLLastUpdate);
                        xmlWriter.WriteValue(backupPartner.LastUpdate.Ticks);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLChanges);
                        xmlWriter.WriteValue((int)backupPartner.Changes);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLInviter);
                        xmlWriter.WriteValue(backupPartner.Inviter);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLNextResponse);
                        xmlWriter.WriteValue(backupPartner.NextResponse.Ticks);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLLastBackup);
                        xmlWriter.WriteValue(backupPartner.LastBackup.Ticks);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLBackupTo);
                        xmlWriter.WriteValue(backupPartner.BackupTo);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLBackupFrom);
                        xmlWriter.WriteValue(backupPartner.BackupFrom);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLPriority);
                        xmlWriter.WriteValue((int)backupPartner.Priority);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLMajorVer);
                        xmlWriter.WriteValue(backupPartner.ZalmeliaMajorVer);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement(XMLMinorVer);
                        xmlWriter.WriteValue(backupPartner.ZalmeliaMinorVer);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    xmlWriter.Flush();
                }

                // work out if we have changes
                UpdateChanges();
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        public void DumpPartnersToDiagnosticLog()
        {
            if (!Monitor.TryEnter(_lock, LockTimeout))
            {
                throw new TimeoutException();
            }

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Partner list ({0} partners)", _partners.Values.Count);
                if (_partners.Values.Count > 0)
                {
                    sb.AppendLine();
                    foreach (BackupPartner partner in _partners.Values)
                    {
                        sb.AppendFormat("ID:{0}, Type:{1}, Local Handle:{2}, Partner Handle:{3}, Send:{4}, Receive:{5}, From:{6}, To:{7}",
                            partner.Id, partner.Type, partner.LocalHandle, partner.Handle, partner.SendPermission, partner.ReceivePermission, partner.BackupFrom, partner.BackupTo);
                        sb.AppendLine();
                    }
                }

                DiagHelper.LogMessage(DiagSeverity.Info, sb.ToString());
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Ensures a free account has no more than one active partner
        /// </summary>
        /// <param name="isPro"></param>
        private void ValidateActivePartners(bool isPro)
        {
            if (!isPro)
            {
                // findout if we have more than one active partner - we're not allowed this for a free account
                int activePartners = 0;
                int activePartnerId = -1;
                DateTime activePartnerTime = DateTime.MinValue;
                foreach (BackupPartner backupPartner in _partners.Values)
                {
                    if (backupPartner.ReceivePermission == CommsPermission.InvitationApproved)
                    {
                        activePartners++;
                        if (backupPartner.LastUpdate >= activePartnerTime)
                        {
                            activePartnerTime = backupPartner.LastUpdate;
                            activePartnerId = backupPartner.Id;
                        }
                    }
                }

                // fixup
                if (activePartners > 1)
                {
                    DiagHelper.LogMessage(DiagSeverity.Error, 
                        string.Format(CultureInfo.InvariantCulture, "ValidateActivePartners found {0} active partners, settings {1} to be the only active partner", activePartners, activePartnerId));
                    bool tmp;
                    SetActivePartner(activePartnerId, out tmp);
                }
            }
        }

        /// <summary>
        /// Removes any partners from our array that are not on the validPartners list
        /// </summary>
        /// <param name="validPartners"></param>
        private bool RemoveOldPartners(List<int> validPartners)
        {
            bool changed = false;

            // remove any partners that are not mentioned in the service call
            List<int> partnersToRemove = new List<int>();
            foreach (int partner in _partners.Keys)
            {
                if (!validPartners.Contains(partner))
                {
                    partnersToRemove.Add(partner);
                }
            }

            if (partnersToRemove.Count > 0)
            {
                changed = true;
                foreach (int partnerToRemove in partnersToRemove)
                {
                    DiagHelper.LogMessage(DiagSeverity.Info, string.Format(CultureInfo.InvariantCulture, "RemoveOldPartners - removing partner {0}", partnerToRemove));
                    _partners.Remove(partnerToRemove);
                }
            }

            return changed;
        }

        private void UpdateChanges()
        {
            bool hasChanges = false;

            foreach (BackupPartner partner in _partners.Values)
            {
                if (partner.Changes != BackupPartnerChanges.None)
                {
                    hasChanges = true;
                    break;
                }

                // there is some x-seconds period during which we will
                // ignore pending invitations
                if (partner.ReceivePermission == CommsPermission.InvitationPending &&
                    DateTime.Now >= partner.NextResponse)
                {
                    hasChanges = true;
                    break;
                }
            }

            _hasChanges = hasChanges;
        }

        internal static bool IsInviter(PartnerStatus status)
        {
            switch (status)
            {
                case PartnerStatus.OpenInviter:
                case PartnerStatus.FixedInviter:
                    return true;
                case PartnerStatus.OpenInvitee:
                case PartnerStatus.FixedInvitee:
                case PartnerStatus.ClosedInvitee:
                    return false;
            }

            return true;
        }

        internal static Priority PartnerPriorityToPriority(PartnerPriority partnerPriority)
        {
            switch (partnerPriority)
            {
                case PartnerPriority.High:
                    return Priority.High;
                case PartnerPriority.Medium:
                    return Priority.Medium;
                case PartnerPriority.Low:
                    return Priority.Low;
            }

            return Priority.High;
        }

        internal static PartnerPriority PriorityToPartnerPriority(Priority priority)
        {
            switch (priority)
            {
                case Priority.High:
                    return PartnerPriority.High;
                case Priority.Medium:
                    return PartnerPriority.Medium;
                case Priority.Low:
                    return PartnerPriority.Low;
            }

            return PartnerPriority.High;
        }

        internal static CommsType LocalCommsTypeToCommsType(LocalCommsType localCommsType)
        {
            switch (localCommsType)
            {
                default:
                    return CommsType.Skype;
            }
        }

        internal static LocalCommsType CommsTypeToLocalCommsType(CommsType commsType)
        {
            switch (commsType)
            {
                default:
                    return LocalCommsType.Skype;
            }
        }

        internal static PermissionEnum CommsPermissionToPermission(CommsPermission commsPermission)
        {
            switch (commsPermission)
            {
                case CommsPermission.None:
                default:
                    return PermissionEnum.None;
                case CommsPermission.Blocked:
                    return PermissionEnum.Blocked;
                case CommsPermission.Disabled:
                    return PermissionEnum.Disabled;
                case CommsPermission.InvitationApproved:
                    return PermissionEnum.InvitationApproved;
                case CommsPermission.InvitationPending:
                    return PermissionEnum.InvitationPending;
                case CommsPermission.InvitationRejected:
                    return PermissionEnum.InvitationRejected;
            }
        }

        internal static CommsPermission PermissionToCommsPermission(PermissionEnum permission)
        {
            switch (permission)
            {
                case PermissionEnum.None:
                default:
                    return CommsPermission.None;
                case PermissionEnum.Blocked:
                    return CommsPermission.Blocked;
                case PermissionEnum.Disabled:
                    return CommsPermission.Disabled;
                case PermissionEnum.InvitationApproved:
                    return CommsPermission.InvitationApproved;
                case PermissionEnum.InvitationPending:
                    return CommsPermission.InvitationPending;
                case PermissionEnum.InvitationRejected:
                    return CommsPermission.InvitationRejected;
            }
        }

        private class BackupRestoreCompleteArg
        {
            private int _backupPartnerId;
            private long _files;
            private long _bytes;
            private long _totalFiles;
            private long _totalBytes;

            public BackupRestoreCompleteArg(int backupPartnerId, long files, long bytes, long totalFiles, long totalBytes)
            {
                _backupPartnerId = backupPartnerId;
                _files = files;
                _bytes = bytes;
                _totalFiles = totalFiles;
                _totalBytes = totalBytes;
            }

            public int BackupPartnerId
            {
                get
                {
                    return _backupPartnerId;
                }
            }

            public long Files
            {
                get
                {
                    return _files;
                }
            }

            public long Bytes
            {
                get
                {
                    return _bytes;
                }
            }

            public long TotalFiles
            {
                get
                {
                    return _totalFiles;
                }
            }

            public long TotalBytes
            {
                get
                {
                    return _totalBytes;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SendUpdatePartnerRequest(int id)
        {
            try
            {
                if (!UserSettings.Settings.UnitTestMode)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(UpdatePartnerRequestThread), id);
                }
            }
            catch
            {
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void UpdatePartnerRequestThread(object id)
        {
            try
            {
                DiagHelper.LogThreadStart(Thread.CurrentThread);
                DiagHelper.LogMessage(DiagSeverity.Info, "UpdatePartnerRequestThread running on ThreadPool thread");

                UserSettings.Settings.PeerCommManager.RequestPartnerListUpdate((int)id);

                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
            catch
            {
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnPartnerUpdates()
        {
            try
            {
                if ((PartnerUpdates != null) && (!PartnerUpdateInProgress))
                {
                    PartnerUpdateInProgress = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OnPartnerUpdatesThread));
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "OnPartnerUpdates failed", e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void OnPartnerUpdatesThread(object unused)
        {
            try
            {
                DiagHelper.LogThreadStart(Thread.CurrentThread);
                DiagHelper.LogMessage(DiagSeverity.Info, "OnPartnerUpdatesThread running on ThreadPool thread");

                if (PartnerUpdates != null)
                {
                    PartnerUpdates(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "OnPartnerUpdatesThread failed", e);
            }
            finally
            {
                PartnerUpdateInProgress = false;
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void BackupCompleteThread(object backupCompleteArgObject)
        {
            try
            {
                DiagHelper.LogThreadStart(Thread.CurrentThread);
                DiagHelper.LogMessage(DiagSeverity.Info, "BackupCompleteThread running on ThreadPool thread");

                bool loggedIn;
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    // attempt to log in
                    CwsHelper.Login(out loggedIn);
                }

                BackupRestoreCompleteArg backupCompleteArg = backupCompleteArgObject as BackupRestoreCompleteArg;

                ActivityDetail activityDetail = new ActivityDetail();
                activityDetail.last_files = (int) backupCompleteArg.Files;
                activityDetail.last_sizeKb = backupCompleteArg.Bytes / Kilobyte;
                activityDetail.cumulative_files = backupCompleteArg.TotalFiles;
                activityDetail.cumulative_sizeKb = backupCompleteArg.TotalBytes / Kilobyte;

                if (backupCompleteArg.BackupPartnerId >= 0)
                {
                    if (UserSettings.Settings.BackupPartnerManager.HasPartner(backupCompleteArg.BackupPartnerId))
                    {
                        ServiceReturn sr = UserSettings.Settings.ZalmeliaWebServices.RemoteBackupComplete2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, backupCompleteArg.BackupPartnerId, UserSettings.Settings.BackupPartnerManager.GetPartner(backupCompleteArg.BackupPartnerId).Inviter, activityDetail);
                        CwsHelper.CheckForBadToken(sr);
                    }
                }
                else
                {
                    ServiceReturn sr = UserSettings.Settings.ZalmeliaWebServices.LocalBackupComplete2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, activityDetail);
                    CwsHelper.CheckForBadToken(sr);
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RemoteBackupCompleteThread failed", e);
            }
            finally
            {
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RestoreCompleteThread(object restoreCompleteArgObject)
        {
            try
            {
                DiagHelper.LogThreadStart(Thread.CurrentThread);
                DiagHelper.LogMessage(DiagSeverity.Info, "RestoreCompleteThread running on ThreadPool thread");

                bool loggedIn;
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    // attempt to log in
                    CwsHelper.Login(out loggedIn);
                }

                BackupRestoreCompleteArg restoreCompleteArg = restoreCompleteArgObject as BackupRestoreCompleteArg;

                if (restoreCompleteArg.BackupPartnerId >= 0)
                {
                    if (UserSettings.Settings.BackupPartnerManager.HasPartner(restoreCompleteArg.BackupPartnerId))
                    {
                        ServiceReturn sr = UserSettings.Settings.ZalmeliaWebServices.RemoteRestoreComplete2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, restoreCompleteArg.BackupPartnerId, UserSettings.Settings.BackupPartnerManager.GetPartner(restoreCompleteArg.BackupPartnerId).Inviter, (int)restoreCompleteArg.Files, restoreCompleteArg.Bytes / Kilobyte);
                        CwsHelper.CheckForBadToken(sr);
                    }
                }
                else
                {
                    ServiceReturn sr = UserSettings.Settings.ZalmeliaWebServices.LocalRestoreComplete2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, (int)restoreCompleteArg.Files, restoreCompleteArg.Bytes / Kilobyte);
                    CwsHelper.CheckForBadToken(sr);
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RestoreCompleteThread failed", e);
            }
            finally
            {
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        private bool PartnerUpdateInProgress
        {
            get
            {
                _rwLock.AcquireReaderLock(LockTimeout);
                bool val = _partnerUpdateInProgress;
                _rwLock.ReleaseReaderLock();
                return val;
            }

            set
            {
                _rwLock.AcquireWriterLock(LockTimeout);
                _partnerUpdateInProgress = value;
                _rwLock.ReleaseWriterLock();
            }
        }
    }
}
