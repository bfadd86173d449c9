/*
 * Wraps calls to a remote web service reached through UserSettings.Settings.ZalmeliaWebServices,
 * sharing one session token kept in UserSettings.Settings. Login fetches that token, and the first
 * time or on request also fetches, decrypts and stores key material. Most later calls return false
 * without calling the service while the token is null. CheckForBadToken clears the token when a
 * reply says it expired or is invalid, so the next RunPeriodicTasks logs in again before polling.
 * Most methods catch every exception, log it, and set a failedToCall out flag, which separates a
 * call that threw from one the service turned down.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using CyveNix.com.zalmelia.www;
using ElvaTor;

namespace CyveNix
{
    /// <summary>
    /// Call CWS (Zalmelia Web Service)
    /// </summary>
    public static class CwsHelper
    {
        /// <summary>
        /// Current service return means the session is bad
        /// </summary>
        public static bool CheckForBadToken(ServiceReturn serviceReturn)
        {
            // Only the two token failures count as a bad session. Any other return, including
            // Error or Blocked, leaves the token as it is and yields false.
            switch (serviceReturn)
            {
                // Clearing the shared token makes RunPeriodicTasks log in on its next run. Until
                // then the token-gated methods below return false without calling the service.
                case ServiceReturn.ExpiredToken:
                case ServiceReturn.InvalidToken:
                    // reset token so we log back in
                    UserSettings.Settings.ZalmeliaWebServicesToken = null;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Perform periodic tasks
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static void RunPeriodicTasks(bool forcePartnerUpdate)
        {
            // Any exception raised during the run, whether from the poll, the license save or the
            // partner update, is logged here and not rethrown, so a timer-style caller keeps
            // running.
            try
            {
                // make sure we have good creds
                if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
                {
                    bool failed;
                    // Login stores a new token on success. If it fails, this run stops before
                    // polling, and because the token is still null the next run tries to log in
                    // again.
                    if (!CwsHelper.Login(out failed))
                    {
                        return;
                    }
                }

                // tell CWS we're alive, get back the most up to date state
                DiagHelper.LogMessage(DiagSeverity.Debug, "Polling CWS");
                LicenseType licenseType;
                bool partnerList;
                bool otherFlag;
                LicenseType[] licenseTypes;
                // The values used afterwards are licenseType, the current license as the service
                // sees it, and partnerList, a request from the service to refresh partners.
                ServiceReturn ret = UserSettings.Settings.ZalmeliaWebServices.Poll2(UserSettings.Settings.ZalmeliaCallerVersion, UserSettings.Settings.ZalmeliaWebServicesToken, out licenseType, out partnerList, out otherFlag, out licenseTypes);
                // Error, Blocked or a token failure ends the run before the license or partners
                // are touched. CheckForBadToken also clears the token on expiry, so the next run
                // logs in first.
                if (ret == ServiceReturn.Error ||
                    ret == ServiceReturn.Blocked ||
                    CheckForBadToken(ret))
                {
                    return;
                }

                // update user's license
                ZalmeliaLicense updatedLicense = CwsHelper.LicenseTypeToZalmeliaLicense(licenseType);
                // State is saved only when the mapped license actually changes, so an unchanged
                // poll writes nothing.
                if (UserSettings.Settings.License != updatedLicense)
                {
                    UserSettings.Settings.License = updatedLicense;
                    UserSettings.Settings.Save(PersistItems.State);
                }

                // do we need to manually update our partner list (i.e., we haven't just done it automatically)?
                _periodicTaskCount++;
                // The counter only advances on polls that got this far. With a cycle of 10, it
                // starts at 10, so the first good poll reaches 11, forces a refresh and resets to
                // 0. Later polls count 1 to 9 with no forced refresh, and the tenth reaches 10 and
                // forces one again. A partnerList request from the service or forcePartnerUpdate
                // refreshes without waiting, and forcePartnerUpdate also resets the count.
                if (_periodicTaskCount >= Properties.Settings.Default.PeriodicTaskGetPartnerCycle ||
                    forcePartnerUpdate)
                {
                    partnerList = true;
                    _periodicTaskCount = 0;
                }

                if (partnerList)
                {
                    UserSettings.Settings.BackupPartnerManager.UpdatePartnerList();
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RunPeriodicTasks Failed", e);
            }
        }

        /// <summary>
        /// Check that an email looks valid
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            // Passes the address straight to the shared validator and returns its answer; there is
            // no exception handling here.
            return GalriLio.EmailValidation.IsEmailValid(email);
        }

        /// <summary>
        /// Log-in with the CWS using saved credentials.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public static bool Login(out bool failedToCall)
        {
            // Uses the saved email and password and passes updateKeys as false, so keys are
            // requested only when none are stored yet.
            return Login(UserSettings.Settings.Email, UserSettings.Settings.Password, false, out failedToCall);
        }

        /// <summary>
        /// Log-in with the CWS using explicitly provided credentials
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
        public static bool Login(string email, byte[] password, bool updateKeys, out bool failedToCall)
        {
            // The two results give three outcomes. True with failedToCall false means logged in.
            // False with failedToCall false means the service refused. False with failedToCall
            // true means the call or the key handling threw.
            bool result = false;
            failedToCall = false;
            try
            {
                byte[] serviceToken, zalmeliaKey, zalmeliaIV;
                bool convertKeys = false;
                // Keys are requested when none are stored or the caller forces it. The same flag
                // later decides whether the returned key and IV are decrypted and saved.
                if ((UserSettings.Settings.ZalmeliaSecrets == null) || updateKeys)
                {
                    convertKeys = true;
                }

                // gather info about this instance and user
                CommsId[] commsIds = null;
                // Identity gathering is best effort. Any failure reading the attached client's
                // current user sends no identities rather than stopping the login.
                try
                {
                    if (UserSettings.Settings.IsSkypeAPIAttached())
                    {
                        // The handle is sent as UTF-16 bytes (Encoding.Unicode), the same encoding
                        // used to decode the returned identities below.
                        CommsId commsId = new CommsId
                        {
                            commsType = CommsType.Skype,
                            commsHandle = Encoding.Unicode.GetBytes(UserSettings.Settings.Skype.CurrentUser.Handle),
                        };
                        commsIds = new CommsId[]
                        {
                            commsId
                        };
                    }
                }
                catch
                {
                    commsIds = null;
                }

                CallerVersion callerVersion = UserSettings.Settings.ZalmeliaCallerVersion;

                TorriDex.ServicePublics.Environment environment = new TorriDex.ServicePublics.Environment();
                // If the current Windows identity or its SID cannot be read, the account SID is
                // sent as null and the login goes on.
                try
                {
                    environment.accountSid = WindowsIdentity.GetCurrent().User.ToString();
                }
                catch
                {
                    environment.accountSid = null;
                }
                // The environment record describes the runtime, OS version, machine, user, locale
                // and time zone, each read from the running process at login time.
                environment.clrBuild = System.Environment.Version.Build;
                environment.clrMajor = System.Environment.Version.Major;
                environment.clrMinor = System.Environment.Version.Minor;
                environment.clrRevision = System.Environment.Version.Revision;
                environment.zalmeliaMajor = (int)callerVersion.versionMajor;
                environment.zalmeliaMinor = (int)callerVersion.versionMinor;
                environment.instanceGUID = UserSettings.Settings.InstanceId.ToString();
                environment.machineAccount = System.Environment.UserName;
                environment.machineName = System.Environment.MachineName;
                environment.osBuild = System.Environment.OSVersion.Version.Build;
                environment.osLocale = System.Windows.Forms.Application.CurrentCulture.ToString();
                environment.osMajor = System.Environment.OSVersion.Version.Major;
                environment.osMinor = System.Environment.OSVersion.Version.Minor;
                environment.osPlatform = System.Environment.OSVersion.Platform.ToString();
                environment.osRevision = System.Environment.OSVersion.Version.Revision;
                environment.osServicePack = System.Environment.OSVersion.ServicePack;
                // Minutes from UTC at the present moment, including daylight saving. For example,
                // UTC+05:30 gives 330 and UTC-08:00 gives -480.
                environment.osUtcDiff = (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;

                DiagHelper.LogMessage(DiagSeverity.Debug, "Logging in to CWS");

                CommsIdAndIdent[] myCommsIds;
                // Login2 returns true on success. Through out parameters it gives the session
                // token, the key and IV in encrypted form, and the identities linked to the
                // account.
                result = UserSettings.Settings.ZalmeliaWebServices.Login2(callerVersion,
                                                                       email,
                                                                       commsIds,
                                                                       password,
                                                                       environment,
                                                                       convertKeys,
                                                                       256,
                                                                       out serviceToken,
                                                                       out zalmeliaKey,
                                                                       out zalmeliaIV,
                                                                       out myCommsIds);

                // Returned identities are only logged. A handle that cannot be decoded is logged
                // as empty, because a null argument formats as an empty string.
                if (myCommsIds != null && myCommsIds.Length > 0)
                {
                    // log other communication identities
                    foreach (CommsIdAndIdent ident in myCommsIds)
                    {
                        string handle = null;
                        try
                        {
                            handle = Encoding.Unicode.GetString(ident.commsHandle);
                        }
                        catch { }
                        DiagHelper.LogMessage(DiagSeverity.Debug, string.Format(CultureInfo.InvariantCulture,
                                                                                "Login - supported commsId: Type={0}, Ident={1}, Handle={2}",
                                                                                ident.commsType,
                                                                                ident.commsIdent,
                                                                                handle));
                    }
                }

                // The token is stored before key handling. If decryption throws below, the method
                // reports failure through the catch, but the new token stays in settings.
                if (result)
                {
                    // store login info
                    UserSettings.Settings.ZalmeliaWebServicesToken = serviceToken;

                    // (re)convert the keys?
                    if (convertKeys)
                    {
                        // get out the keys and unpad
                        if (!GalriLio.FixedKey.DecryptWithFixedZalmeliaKey(ref zalmeliaKey))
                        {
                            throw new InvalidOperationException("Failed to decrypt");
                        }
                        if (!GalriLio.FixedKey.DecryptWithFixedZalmeliaKey(ref zalmeliaIV))
                        {
                            throw new InvalidOperationException("Failed to decrypt");
                        }

                        // only want 128 bits
                        const int zalmeliaCryptoBlockBytes = 128 / 8;
                        // The IV is cut to its first 16 bytes (128 / 8), while the key is stored
                        // at whatever length it decrypted to. An IV shorter than 16 bytes makes
                        // the copy throw, which the outer catch reports as failure.
                        byte[] unpaddedIV = new byte[zalmeliaCryptoBlockBytes];
                        for (int i = 0; i < zalmeliaCryptoBlockBytes; i++)
                        {
                            unpaddedIV[i] = zalmeliaIV[i];
                        }

                        // store them - note that there is no expectation or guarantee that these values will be constant over time
                        ZalmeliaSecrets zalmeliaSecrets = new ZalmeliaSecrets("Zalmelia", zalmeliaKey, unpaddedIV);
                        // The new secrets replace the stored ones, and state is saved only in this
                        // branch. A login that keeps the existing keys therefore updates the token
                        // in memory without saving settings here.
                        UserSettings.Settings.ZalmeliaSecrets = zalmeliaSecrets;

                        // write new settings
                        UserSettings.Settings.Save(PersistItems.State);
                    }
                }
                else
                {
                    // The service answered but refused, so failedToCall stays false.
                    DiagHelper.LogMessage(DiagSeverity.Error, "Login Failed (denied by CWS)");
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "Login Failed (couldn't call CWS)", e);
            }

            return result;
        }

        /// <summary>
        /// Create a new user account on the server using explicit attributes which are used if and only if credentials to connect
        /// to the CWS do not exist (e.g., a new installation only)
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public static bool CreateAccount(string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, out bool failedToCall, out StringCollection localizedErrors)
        {
            // Email and password come from the saved settings; every other field comes from the
            // caller.
            return CreateAccount(UserSettings.Settings.Email, UserSettings.Settings.Password, passwordQ, passwordA, firstName, lastName, country, wantsEmail, out failedToCall, out localizedErrors);
        }

        /// <summary>
        /// Create a new user account on the server
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool CreateAccount(string email, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, out bool failedToCall, out StringCollection localizedErrors)
        {
            bool result = false;
            failedToCall = false;
            // The error collection is always created, so callers can read it even when the result
            // is true or the call threw.
            localizedErrors = new StringCollection();
            try
            {
                ErrorFieldReasonPair[] errors;

                // generate a signature on the inputs - this is required to prevent spamming of the CWS
                byte[] signature = null;
                // The signature is computed over email, password hash, question, answer and the
                // app's major and minor version. A false result from the signer becomes an
                // exception, so it shows up as failedToCall with no localized errors.
                if (!GalriLio.Signature.GenerateSignature(email,
                                                                         passwordHash,
                                                                         passwordQ,
                                                                         passwordA,
                                                                         (ushort)UserSettings.Settings.ZalmeliaMajorVersion,
                                                                         (ushort)UserSettings.Settings.ZalmeliaMinorVersion,
                                                                         out signature))
                {
                    throw new InvalidOperationException("Failed to generate security signature");
                }

                result = UserSettings.Settings.ZalmeliaWebServices.CreateAccount2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                               email,
                                                                               passwordHash,
                                                                               passwordQ,
                                                                               passwordA,
                                                                               firstName,
                                                                               lastName,
                                                                               country,
                                                                               wantsEmail,
                                                                               UserSettings.Settings.SendStatsToAccount,
                                                                               signature,
                                                                               out errors);
                // Whenever the service returns any errors, the error list decides the result,
                // whatever CreateAccount2 returned.
                if (errors != null && errors.Length > 0)
                {
                    // special handling for when account already exists
                    if ((errors.Length == 1)
                        && (errors[0].field == ErrorField.userEmailAddress)
                        && (errors[0].reason == ErrorReason.AlreadyExists))
                    {
                        // pretend this work, we'll use the explicit password to try to log in now
                        result = true;
                    }
                    else
                    {
                        result = false;

                        // add all errors to collection
                        foreach (ErrorFieldReasonPair pair in errors)
                        {
                            // Each pair becomes one line of text, in the same order the service
                            // returned them.
                            localizedErrors.Add(CwsHelper.LocalizeErrorFieldReasonPair(pair));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "CreateAccount Failed", e);
            }

            return result;
        }

        /// <summary>
        /// Send user feedback to CWS, used when uninstalling
        /// </summary>
        /// <param name="email">Email address of user, can be empty or null</param>
        /// <param name="message">Feedback from user, can be empty or null</param>
        /// <returns>True if successful</returns>
        public static bool SendFeedbackUninstall(string email, string message)
        {
            // Needs no session token; see DoSendFeedback for the null and length handling.
            return CwsHelper.DoSendFeedback(email, message, FeedbackType.Uninstall);
        }

        /// <summary>
        /// Send user feedback to CWS, used when an exception has occurred
        /// </summary>
        /// <param name="email">Email address of user, can be empty or null</param>
        /// <param name="message">Feedback from user, can be empty or null</param>
        /// <returns>True if successful</returns>
        public static bool SendFeedbackError(string email, string message)
        {
            return CwsHelper.DoSendFeedback(email, message, FeedbackType.Error);
        }

        /// <summary>
        /// Send an email to someone
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static bool SendEmail(string from, string to, string subject, string body, out bool failedToCall)
        {
            // Null arguments throw before any other check. Empty strings are passed on unchanged.
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            if (to == null)
            {
                throw new ArgumentNullException("to");
            }
            if (subject == null)
            {
                throw new ArgumentNullException("subject");
            }
            if (body == null)
            {
                throw new ArgumentNullException("body");
            }

            bool result = false;
            failedToCall = false;

            // need to be logged in
            if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
            {
                // Without a session token no call is made; the result is false and failedToCall
                // stays false.
                return result;
            }

            try
            {
                string message;
                ServiceReturn serviceReturn = UserSettings.Settings.ZalmeliaWebServices.SendEmail2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                                               UserSettings.Settings.ZalmeliaWebServicesToken,
                                                                                               from,
                                                                                               to,
                                                                                               subject,
                                                                                               body,
                                                                                               out message);
                // The return value is ignored here. The call is made only so that an expired or
                // invalid token gets cleared.
                CwsHelper.CheckForBadToken(serviceReturn);
                // Informational also counts as sent, while every other return, including a bad
                // token, gives false.
                if (serviceReturn == ServiceReturn.Success ||
                    serviceReturn == ServiceReturn.Informational)
                {
                    result = true;
                }
                // The service may return a text note alongside any status; it is only logged.
                if (!string.IsNullOrEmpty(message))
                {
                    DiagHelper.LogMessage(DiagSeverity.Debug, string.Format(CultureInfo.InvariantCulture,
                                                                            "SendEmail - CWS reported: {0}",
                                                                            message));
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "SendEmail failed", e);
            }

            return result;
        }

        /// <summary>
        /// Fixed limits exposed as ushort. In this file only FeedbackLengthMax is applied, by
        /// DoSendFeedback.
        /// </summary>
        public static ushort FeedbackLengthMax
        {
            get { return 20000; }
        }

        public static ushort EmailLengthMax
        {
            get { return 128; }
        }

        public static ushort EmailBodyLengthMax
        {
            get { return 20000; }
        }

        public static ushort EmailSubjectLengthMax
        {
            get { return 200; }
        }

        /// <summary>
        /// Check for updates from CWS
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool CheckForUpdate(out uint availableMajor, out uint availableMinor, out bool isUpdateMandatory, out string downloadUrl, out bool failedTocall)
        {
            // All out values are set first, so they hold defaults (0, false, null) if the call
            // throws. The check needs no session token.
            bool result = false;
            availableMajor = 0;
            availableMinor = 0;
            isUpdateMandatory = false;
            downloadUrl = null;
            failedTocall = false;

            try
            {
                DiagHelper.LogMessage(DiagSeverity.Debug,
                                      string.Format(CultureInfo.InvariantCulture,
                                                    "Checking CWS for update to {0:00}.{1:00}",
                                                    UserSettings.Settings.ZalmeliaMajorVersion,
                                                    UserSettings.Settings.ZalmeliaMinorVersion));
                // A true result is logged as an update being available. The versions are shown
                // with two digits, so 4 and 2 log as 04.02.
                result = UserSettings.Settings.ZalmeliaWebServices.CheckForUpdate((uint)UserSettings.Settings.ZalmeliaMajorVersion,
                                                                               (uint)UserSettings.Settings.ZalmeliaMinorVersion,
                                                                               out availableMajor,
                                                                               out availableMinor,
                                                                               out isUpdateMandatory,
                                                                               out downloadUrl);
                if (result)
                {
                    DiagHelper.LogMessage(DiagSeverity.Debug,
                                          string.Format(CultureInfo.InvariantCulture,
                                                        "CWS reports update available to {0:00}.{1:00} (Required={2})",
                                                        availableMajor, availableMinor, isUpdateMandatory));
                }
            }
            catch (Exception e)
            {
                result = false;
                failedTocall = true;
                DiagHelper.LogException(DiagSeverity.Error, "CheckForUpdate Failed", e);
            }

            return result;
        }

        /// <summary>
        /// Report a message for the user - should only call this for extremely important
        /// messages or potential bugs. In general, it's best to use UserMessage.Add to
        /// tell the user stuff.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool ReportUserMessage(UserMessage message, out bool failedToCall)
        {
            bool result = false;
            failedToCall = false;

            // A null message or a missing token returns false without calling the service and
            // without setting failedToCall.
            if (message == null)
            {
                // nothing to report
                return result;
            }

            // need to be logged in
            if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
            {
                return result;
            }

            try
            {
                // Priority is mapped to the service's message type. Title, text and partner id are
                // sent as they are.
                ServiceReturn serviceReturn =
                    UserSettings.Settings.ZalmeliaWebServices.AddMessage2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                       UserSettings.Settings.ZalmeliaWebServicesToken,
                                                                       CwsHelper.UserMessagePriorityToMessageType(message.Priority),
                                                                       message.Title,
                                                                       message.Message,
                                                                       message.PartnerId);
                CwsHelper.CheckForBadToken(serviceReturn);
                // Only Success counts here, unlike SendEmail, which also accepts Informational.
                if (serviceReturn == ServiceReturn.Success)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "ReportUserMessage Failed", e);
            }

            return result;
        }

        /// <summary>
        /// Delete a previously reported message
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool DeleteUserMessage(UserMessage message, out bool failedToCall)
        {
            bool result = false;
            failedToCall = false;

            if (message == null)
            {
                // nothing to report
                return result;
            }

            // need to be logged in
            if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
            {
                return result;
            }

            try
            {
                // The message is not sent by any id. The same type, title, text and partner id
                // that ReportUserMessage sends are passed back with Visibility.Deleted.
                ServiceReturn serviceReturn =
                    UserSettings.Settings.ZalmeliaWebServices.AlterMessage2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                         UserSettings.Settings.ZalmeliaWebServicesToken,
                                                                         CwsHelper.UserMessagePriorityToMessageType(message.Priority),
                                                                         message.Title,
                                                                         message.Message,
                                                                         message.PartnerId,
                                                                         Visibility.Deleted);
                CwsHelper.CheckForBadToken(serviceReturn);
                if (serviceReturn == ServiceReturn.Success)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "DeleteUserMessage Failed", e);
            }

            return result;
        }

        /// <summary>
        /// Get a URL for a particular site endpoint
        /// </summary>
        public static bool GetSiteTokenPage(SiteTokenPage page, out string tokenPage, out bool failedToCall)
        {
            bool result = false;
            tokenPage = null;
            failedToCall = false;

            // need to be logged in
            if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
            {
                return result;
            }

            try
            {
                string tokenValue;
                ServiceReturn serviceReturn =
                    UserSettings.Settings.ZalmeliaWebServices.IssueSiteAccessToken2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                                 UserSettings.Settings.ZalmeliaWebServicesToken,
                                                                                 CwsHelper.SiteTokenPageToSiteActionType(page),
                                                                                 out tokenValue);
                CwsHelper.CheckForBadToken(serviceReturn);
                // Success with a null or empty token value still gives false. Otherwise the value
                // is appended to a fixed site address to build the full page address.
                if (serviceReturn == ServiceReturn.Success && !string.IsNullOrEmpty(tokenValue))
                {
                    result = true;

                    // CWS should return a partial URL
                    tokenPage = string.Format(CultureInfo.InvariantCulture, "https://www.zalmelia.com/{0}", tokenValue);
                }
            }
            catch (Exception e)
            {
                result = false;
                failedToCall = true;
                DiagHelper.LogException(DiagSeverity.Error, "GetSiteTokenPage Failed", e);
            }
            return result;
        }

        /// <summary>
        /// Convert our local site token page into a web service site action type
        /// </summary>
        private static SiteActionType SiteTokenPageToSiteActionType(SiteTokenPage page)
        {
            // Any page other than Purchase, including unknown values, maps to the account action.
            SiteActionType result;
            switch (page)
            {
                case SiteTokenPage.ManageAccount:
                    result = SiteActionType.account;
                    break;
                case SiteTokenPage.Purchase:
                    result = SiteActionType.buy;
                    break;
                default:
                    result = SiteActionType.account;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert our local message priority into a web service message type
        /// </summary>
        private static MessageType UserMessagePriorityToMessageType(UserMessagePriority priority)
        {
            // Unknown priorities are sent as informational.
            MessageType result;
            switch (priority)
            {
                case UserMessagePriority.Information:
                    result = MessageType.Informational;
                    break;
                case UserMessagePriority.Warning:
                    result = MessageType.Warning;
                    break;
                case UserMessagePriority.Error:
                    result = MessageType.Error;
                    break;
                default:
                    result = MessageType.Informational;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert CWS license type to our local concept
        /// </summary>
        private static ZalmeliaLicense LicenseTypeToZalmeliaLicense(LicenseType licenseType)
        {
            // Free and any value this client does not know map to Free, so only Pro and NFRPro
            // raise the stored license.
            ZalmeliaLicense result;
            switch (licenseType)
            {
                case LicenseType.Pro:
                    result = ZalmeliaLicense.Pro;
                    break;
                case LicenseType.NFRPro:
                    result = ZalmeliaLicense.NotForRetailPro;
                    break;
                case LicenseType.Free:
                default:
                    result = ZalmeliaLicense.Free;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Shared by both feedback senders. It needs no session token and reports failure only
        /// through its return value, with no failedToCall flag.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool DoSendFeedback(string email, string message, FeedbackType feedbackType)
        {
            bool result = false;

            // meaningless to send empty/null feedback
            if (message == null)
            {
                // Only null is rejected. An empty message is still sent.
                return false;
            }

            try
            {
                string truncatedMessage = message;
                // Messages at or over the limit are cut to one character below it. For example,
                // 20000 or 25000 characters become 19999, while a 19999-character message is sent
                // whole. The email value is neither checked nor cut.
                if (truncatedMessage.Length >= CwsHelper.FeedbackLengthMax)
                {
                    truncatedMessage = truncatedMessage.Substring(0, CwsHelper.FeedbackLengthMax - 1);
                    DiagHelper.LogMessage(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "DoSendFeedback - message is longer than {0} characters, truncating", CwsHelper.FeedbackLengthMax));
                }
                DiagHelper.LogMessage(DiagSeverity.Debug, "Sending feedback to CWS");
                result = UserSettings.Settings.ZalmeliaWebServices.SendFeedback2(UserSettings.Settings.ZalmeliaCallerVersion,
                                                                              truncatedMessage,
                                                                              feedbackType,
                                                                              email);
                // A false return without an exception is logged separately, so refusals and failed
                // calls can be told apart in the log.
                if (!result)
                {
                    DiagHelper.LogMessage(DiagSeverity.Error, "DoSendFeedback failed (no exception)");
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "DoSendFeedback failed", e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Convert the CWS error (field,reason) pair into something a little more presentable
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private static string LocalizeErrorFieldReasonPair(ErrorFieldReasonPair error)
        {
            // Field and reason are looked up separately from resources, then joined with a space
            // using the current culture. For example, passwordQ/TooShort gives the ErrorFieldQ
            // text, a space, then the ErrorReasonShort text. Unknown values fall back to the
            // overall field and the unknown reason.
            string field = string.Empty;
            string reason = string.Empty;

            switch (error.field)
            {
                case ErrorField.userEmailAddress:
                    field = Properties.Resources.ErrorFieldEmail;
                    break;
                case ErrorField.passwordHash:
                    field = Properties.Resources.ErrorFieldPassword;
                    break;
                case ErrorField.passwordQ:
                    field = Properties.Resources.ErrorFieldQ;
                    break;
                case ErrorField.passwordA:
                    field = Properties.Resources.ErrorFieldA;
                    break;
                case ErrorField.firstName:
                    field = Properties.Resources.ErrorFieldFirstName;
                    break;
                case ErrorField.lastName:
                    field = Properties.Resources.ErrorFieldLastName;
                    break;
                case ErrorField.country:
                    field = Properties.Resources.ErrorFieldCountry;
                    break;
                case ErrorField.overall:
                default:
                    field = Properties.Resources.ErrorFieldOverall;
                    break;
            }


            switch (error.reason)
            {
                case ErrorReason.TooShort:
                    reason = Properties.Resources.ErrorReasonShort;
                    break;
                case ErrorReason.TooLong:
                    reason = Properties.Resources.ErrorReasonLong;
                    break;
                case ErrorReason.TooWeak:
                    reason = Properties.Resources.ErrorReasonWeak;
                    break;
                case ErrorReason.AlreadyExists:
                    reason = Properties.Resources.ErrorReasonExists;
                    break;
                case ErrorReason.NotInFormat:
                    reason = Properties.Resources.ErrorReasonFormat;
                    break;
                case ErrorReason.UnspecifiedError:
                default:
                    reason = Properties.Resources.ErrorReasonUnknown;
                    break;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", field, reason);
        }

        /// <summary>
        /// Starts at the cycle length, so the first successful poll after startup already passes
        /// the threshold and refreshes the partner list.
        /// </summary>
        private static int _periodicTaskCount = Properties.Settings.Default.PeriodicTaskGetPartnerCycle;

        /// <summary>
        /// Reads the setting each time it is accessed, whereas the counter's starting value is
        /// captured once when the type initializes.
        /// </summary>
        internal static int PeriodicTaskGetPartnerCycle
        {
            get { return Properties.Settings.Default.PeriodicTaskGetPartnerCycle; }
        }
    }
}
