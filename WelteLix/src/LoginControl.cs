/*
 * Signs a user in with an email and password and, when the create checkbox is ticked, first
 * creates an account from the extra fields. The host sets ShowNewAccount and DefaultIsNewAccount
 * before the control loads, because the Load handler reads them only once, through Init, to fill
 * the question and country lists or to hide the new-account fields. After that, UpdateState
 * enables or disables those fields whenever the checkbox changes. Login runs DoValidation, hashes
 * the password, calls CwsHelper to create the account and then to log in, and stores the outcome
 * in UserSettings. When the email differs from the saved one, Login first pauses the host's tasks
 * through ZalmeliaControl and ends by requesting a shutdown.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using ZalmeliaClientServer;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    [SuppressMessage("Microsoft.Naming",
        "CA1726:UsePreferredTerms",
        MessageId = "Login")]
    public partial class LoginControl : UserControl
    {
        /// <summary>
        /// Read only by Init during Load. When ShowNewAccount is false, the create box is forced
        /// unchecked whatever this holds.
        /// </summary>
        private bool _defaultIsNewAccount;
        /// <summary>
        /// Read once in Init during Load, so changing it after the control has loaded does not
        /// change which fields are shown.
        /// </summary>
        private bool _showNewAccount;
        /// <summary>
        /// May be null. Login then switches accounts without pausing or waiting for any background
        /// tasks.
        /// </summary>
        private IZalmeliaControl _zalmeliaControl;
        /// <summary>
        /// Gap between each input and its error icon, applied to all seven error providers in
        /// LoginControl_Load.
        /// </summary>
        private const Int32 ErrorProviderSpacing = 3;

        public LoginControl()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which is where labelPasswordTip is created.
            labelPasswordTip.Font = UserSettings.Settings.FontNormalItalic;
        }

        /// <summary>
        /// Hidden from the designer's property grid, so the host assigns it in code.
        /// </summary>
        [Browsable(false)]
        public IZalmeliaControl ZalmeliaControl
        {
            get { return _zalmeliaControl; }
            set { _zalmeliaControl = value; }
        }

        /// <summary>
        /// Returns true only when CwsHelper.Login succeeds. If the user declines the account-switch
        /// prompt, it returns false at once and nothing is saved. On every other path, including
        /// failed validation, the saveLogin choice is persisted before returning.
        /// </summary>
        [SuppressMessage("Microsoft.Naming",
            "CA1726:UsePreferredTerms",
            MessageId = "Login")]
        [SuppressMessage("Microsoft.Naming",
            "CA1726:UsePreferredTerms",
            MessageId = "0#Login")]
        public bool Login(bool saveLogin)
        {
            // Stays false unless the server login succeeds. It decides whether credentials are
            // stored and whether the restart sequence at the end runs.
            bool returnValue = false;

            bool success = false;
            // Set only after the user agrees to switch accounts. It is passed to CwsHelper.Login
            // and triggers the partner and stats reset after a successful login.
            bool loginChanged = false;

            // Both stay null when validation fails. returnValue is then false, so they are never
            // written to settings.
            string email = null;
            byte[] newPassword = null;

            if (DoValidation())
            {
                // The trimmed password is what gets hashed, so leading or trailing spaces typed in
                // the password box do not affect sign-in.
                email = textBoxEmail.Text.Trim();
                ZalmeliaClientServer.PasswordHashBase.GenerateHash(
                    textBoxPassword.Text.Trim(), out newPassword);

                // Check if this is a different user than last login
                //   NOTE: If we got to DoValidation() the UserSettings.Settings.Email
                //         can only be null on the first start of Zalmelia, odds are small. 
                // If we are are logging with a new email
                if (!string.IsNullOrEmpty(UserSettings.Settings.Email) &&
                    string.Compare(textBoxEmail.Text.Trim(),
                    UserSettings.Settings.Email,
                    true,
                    CultureInfo.InvariantCulture) != 0)
                {
                    // Need to clear backed up files list so Zalmelia will not try to 
                    //   access the files for the (logged on) user other than the new login user
                    if (ZalmeliaMessageBox.Show(this,
                        Properties.Resources.LoginControl_MBChangeTitle,
                        Properties.Resources.LoginControl_MBChangeMessage,
                        ZalmeliaMessageBoxButtons.YesNo,
                        ZalmeliaMessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        // Returning here skips the SaveLogin persistence below, so declining
                        // leaves settings untouched.
                        return false;
                    }

                    // else user clicked yes

                    loginChanged = true;

                    if (_zalmeliaControl != null)
                    {
                        // Task starts are blocked first so the loop below can reach Idle, rather
                        // than new tasks keeping the host busy.
                        _zalmeliaControl.PreventTasks();
                        // Wait until _zalmeliaControl.LocalState is ZalmeliaLocalState.Idle
                        //   so any task already started completes before the
                        //   login details are changed below.
                        while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
                        {
                            // We need the form's event queue to run, as we are the only thread
                            // So everything happens on same thread
                            Application.DoEvents();
                        }
                    }
                }
                // else we are loggin in with same login email

                // Check if we are on the create new account tab
                if (checkBoxCreate.Checked) // create new account
                {
                    // Kept when no country is selected, for example when the current region
                    // matched no item in Init.
                    string iso3166 = "**"; // "**" indicates not specified
                    if (comboBoxCountry.SelectedItem != null)
                    {
                        // Init fills this list only with CountryComboItem objects, so Iso3166
                        // yields the selected two-letter region code.
                        CountryComboItem country = comboBoxCountry.SelectedItem as
                            CountryComboItem;
                        iso3166 = country.Iso3166;
                    }

                    bool isInternetError;
                    StringCollection resultCodes;

                    // Sends the trimmed values. The first and last names may be empty, since
                    // validation only caps them at 64 characters.
                    success = CwsHelper.CreateAccount(email, newPassword,
                        comboBoxQuestion.Text.Trim(),
                        textBoxAnswer.Text.Trim(),
                        textBoxFirstName.Text.Trim(), textBoxLastName.Text.Trim(),
                        iso3166, checkBoxOptIn.Checked,
                        out isInternetError, out resultCodes);
                    // A network error takes precedence over the result codes. success keeps
                    // whatever CreateAccount returned, and the login step below runs only if it is
                    // true.
                    if (isInternetError)
                    {
                        using (InternetErrorDialog i = new InternetErrorDialog())
                        {
                            i.ShowDialog(this);
                        }
                    }
                    else if (!success)
                    {
                        // Each server result code is placed on its own line in the reason text.
                        // For example, two codes A and B give "A", a line break, "B", a line
                        // break. With no codes, a generic reason resource is used.
                        string failReason = string.Empty;
                        if (resultCodes.Count > 0)
                        {
                            StringBuilder reasons = new StringBuilder();
                            foreach (string result in resultCodes)
                            {
                                reasons.AppendLine(result);
                            }

                            failReason = reasons.ToString();
                        }
                        else
                        {
                            failReason = Properties.Resources.MBCreateAccountFailed_DefaultReason;
                        }

                        ZalmeliaMessageBox.Show(Parent, Properties.Resources.MBCreateAccountFailed_Title,
                            string.Format(
                            CultureInfo.CurrentCulture, Properties.Resources.MBCreateAccountFailed_Message, failReason),
                            ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                    }
                }
                else
                {
                    // Signing into an existing account needs no creation step, so login goes ahead
                    // directly.
                    success = true;
                }

                if (success)
                {
                    bool passwordIsIncorrect;
                    // Uses the same hash computed above, so a just-created account is logged into
                    // at once with the password the user chose.
                    returnValue = CwsHelper.Login(email, newPassword, loginChanged,
                        out passwordIsIncorrect);

                    // When passwordIsIncorrect is reported, the internet error dialog is shown,
                    // and the login-failed box below is not.
                    if (passwordIsIncorrect)
                    {
                        using (InternetErrorDialog i = new InternetErrorDialog())
                        {
                            i.ShowDialog(this);
                        }
                    }
                    else if (!returnValue) // explicitly false
                    {
                        ZalmeliaMessageBox.Show(Parent, Properties.Resources.MBLoginFailed_Title,
                            Properties.Resources.MBLoginFailed_Message, ZalmeliaMessageBoxButtons.Ok,
                            ZalmeliaMessageBoxIcon.Error);
                    }                    
                }
            }
            else
            {
                // Email or Password text box validation failed...
                // Validation dealt with on-screen
                // We need to tell the caller to keep the dialog open though!
                ZalmeliaMessageBox.Show(Parent, Properties.Resources.MBFormError_Title,
                    Properties.Resources.MBFormError_Messsage, ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Warning);
            }

            // Only a successful login touches the stored email and password hash. A failed attempt
            // leaves the earlier stored values as they were.
            if (returnValue) // if logged in successfully
            {
                // We can save the details now
                if (saveLogin)
                {
                    UserSettings.Settings.Email = email;
                    // Stores the hash produced by PasswordHashBase.GenerateHash, not the typed
                    // text.
                    UserSettings.Settings.Password = newPassword;
                }
                else
                {
                    // With the email cleared, LoginControl_Load will not prefill the address next
                    // time, because it requires a non-null, valid email.
                    UserSettings.Settings.Email = null;
                    UserSettings.Settings.Password = null;
                }
            }

            // Regardless of whether logged on in or not, remember user decision
            //   to save the password or not.
            UserSettings.Settings.SaveLogin = saveLogin;
            // Persists SaveLogin and, after a successful login, the email and hash set just above.
            UserSettings.Settings.Save(PersistItems.LoginCommon);

            if (loginChanged)
            {
                if (returnValue)
                {
                    // After the restart notice, the previous account's partner list and backup
                    // stats are cleared and saved, then a shutdown is broadcast. The next start
                    // therefore begins with no data from the old account.
                    ZalmeliaMessageBox.Show(Parent, Properties.Resources.LoginControlRestartZalmeliaMB_Title,
                        Properties.Resources.LoginControlRestartZalmeliaMB_Message,
                        ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
                    UserSettings.Settings.BackupPartnerManager.ClearPartnerList();
                    UserSettings.Settings.BackupStats.Reset();
                    UserSettings.Settings.Save(PersistItems.GuiCache | PersistItems.BackupStats);
                    UserSettings.Settings.BroadcastShutdownRequest();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Shown in the designer. Init reads it only when ShowNewAccount is true.
        /// </summary>
        [Category("Zalmelia")]
        [Description("Is the new account checkbox checked by default (note, has no effect if ShowNewAccount is false)")]
        [Browsable(true)]
        public bool DefaultIsNewAccount
        {
            get { return _defaultIsNewAccount; }
            set { _defaultIsNewAccount = value; }
        }

        /// <summary>
        /// When false, Init unchecks and hides the create box and hides every new-account field, so
        /// Login and DoValidation take only the sign-in path.
        /// </summary>
        [Category("Zalmelia")]
        [Description("Does the control support creating a new account?")]
        [Browsable(true)]
        public bool ShowNewAccount
        {
            get { return _showNewAccount; }
            set { _showNewAccount = value; }
        }

        // Returns true if validation successful
        private bool DoValidation()
        {
            // Every check runs even after one fails, so all bad fields are flagged together. Each
            // check also clears its own error icon when it passes, so the icons reflect the latest
            // attempt.
            bool isValid = true;

            if (CwsHelper.IsEmailValid(textBoxEmail.Text.Trim()))
            {
                errorProviderEmail.SetError(textBoxEmail, null);
            }
            else
            {
                isValid = false;
                errorProviderEmail.SetError(textBoxEmail, Properties.Resources.LoginControl_ErrorEmail);
            }

            // The minimum of 6 applies to the trimmed text; for example, "  abc12 " trims to 5
            // characters and fails. The same 6 appears in this message and in the tip text set in
            // LoginControl_Load.
            if (textBoxPassword.Text.Trim().Length >= 6)
            {
                errorProviderPassword.SetError(textBoxPassword, null);
            }
            else
            {
                isValid = false;
                errorProviderPassword.SetError(textBoxPassword,
                    string.Format(
                    CultureInfo.CurrentCulture, Properties.Resources.LoginControl_ErrorPassword,
                    (ushort)6));
            }

            if (checkBoxCreate.Checked)
            {
                // Compared exactly as typed, without trimming. A trailing space in only one box
                // therefore fails here, even though Login trims the password before hashing.
                if (textBoxPassword.Text == textBoxConfirmPassword.Text)
                {
                    errorProviderConfirmPasssword.SetError(textBoxConfirmPassword, null);
                }
                else
                {
                    isValid = false;
                    errorProviderConfirmPasssword.SetError(textBoxConfirmPassword, Properties.Resources.LoginControl_ErrorConfirmPassword);
                }

                // The question box is editable, so the user may type their own question. After
                // trimming it must be 1 to 256 characters.
                if (comboBoxQuestion.Text.Trim().Length >= 1 && comboBoxQuestion.Text.Trim().Length <= 256)
                {
                    errorProviderQ.SetError(comboBoxQuestion, null);
                }
                else
                {
                    isValid = false;
                    errorProviderQ.SetError(comboBoxQuestion,
                        string.Format(
                        CultureInfo.CurrentCulture, Properties.Resources.LoginControl_ErrorQ,
                        (ushort)1, (ushort)256));
                }

                // The answer must be 1 to 64 characters after trimming. A blank or all-space
                // answer fails.
                if (textBoxAnswer.Text.Trim().Length >= 1 && textBoxAnswer.Text.Trim().Length <= 64)
                {
                    errorProviderA.SetError(textBoxAnswer, null);
                }
                else
                {
                    isValid = false;
                    errorProviderA.SetError(textBoxAnswer,
                        string.Format(
                        CultureInfo.CurrentCulture, Properties.Resources.LoginControl_ErrorA,
                        (ushort)1, (ushort)64));
                }

                // The names are optional: empty passes, and only more than 64 characters fails.
                if (textBoxFirstName.Text.Trim().Length <= 64)
                {
                    errorProviderFirstName.SetError(textBoxFirstName, null);
                }
                else
                {
                    isValid = false;
                    errorProviderFirstName.SetError(textBoxFirstName,
                        string.Format(
                        CultureInfo.CurrentCulture, Properties.Resources.LoginControl_ErrorFirstNameLen, (ushort)64));
                }

                if (textBoxLastName.Text.Trim().Length <= 64)
                {
                    errorProviderLastName.SetError(textBoxLastName, null);
                }
                else
                {
                    isValid = false;
                    errorProviderLastName.SetError(textBoxLastName,
                        string.Format(
                        CultureInfo.CurrentCulture, Properties.Resources.LoginControl_ErrorLastNameLen, (ushort)64));
                }
            }
            else
            {
                // Reset/clear all errors on create new account fields
                errorProviderConfirmPasssword.SetError(textBoxConfirmPassword, null);
                errorProviderQ.SetError(comboBoxQuestion, null);
                errorProviderA.SetError(textBoxAnswer, null);
                errorProviderFirstName.SetError(textBoxFirstName, null);
                errorProviderLastName.SetError(textBoxLastName, null);
            }

            return isValid;
        }

        /// <summary>
        /// Pairs the two-letter region code sent to CreateAccount with a display name. ToString
        /// returns the display name, so the combo box shows it and its Sorted setting orders
        /// countries by that name.
        /// </summary>
        class CountryComboItem
        {
            string _iso3166;
            string _displayName;

            public CountryComboItem(string iso3166, string displayName)
            {
                _iso3166 = iso3166;
                _displayName = displayName;
            }

            public override string ToString()
            {
                return DisplayName;
            }

            public string Iso3166
            {
                get { return _iso3166; }
            }

            public string DisplayName
            {
                get { return _displayName; }
            }
        }

        /// <summary>
        /// Runs on Load and on every checkbox change. In create mode the new-account fields are
        /// enabled and the forgot-password link is disabled; in sign-in mode it is the reverse.
        /// Visibility set by Init is left alone.
        /// </summary>
        private void UpdateState()
        {
            if (checkBoxCreate.Checked)
            {
                linkForgotPassword.Enabled = false;
                labelPasswordTip.Visible = true;
                labelConfirmPassword.Enabled = true;
                textBoxConfirmPassword.Enabled = true;
                labelSecurityQuestion.Enabled = true;
                comboBoxQuestion.Enabled = true;
                labelSecurityAnswer.Enabled = true;
                textBoxAnswer.Enabled = true;
                labelOptional.Enabled = true;
                labelFirstName.Enabled = true;
                textBoxFirstName.Enabled = true;
                labelLastName.Enabled = true;
                textBoxLastName.Enabled = true;
                labelCountry.Enabled = true;
                comboBoxCountry.Enabled = true;
                checkBoxOptIn.Enabled = true;
            }
            else
            {
                linkForgotPassword.Enabled = true;
                labelPasswordTip.Visible = false;
                labelConfirmPassword.Enabled = false;
                textBoxConfirmPassword.Enabled = false;
                labelSecurityQuestion.Enabled = false;
                comboBoxQuestion.Enabled = false;
                labelSecurityAnswer.Enabled = false;
                textBoxAnswer.Enabled = false;
                labelOptional.Enabled = false;
                labelFirstName.Enabled = false;
                textBoxFirstName.Enabled = false;
                labelLastName.Enabled = false;
                textBoxLastName.Enabled = false;
                labelCountry.Enabled = false;
                comboBoxCountry.Enabled = false;
                checkBoxOptIn.Enabled = false;
            }
        }

        /// <summary>
        /// Sets up the fields once per Load, depending on ShowNewAccount. It must run before
        /// UpdateState so the enabled states match the checkbox value set here.
        /// </summary>
        private void Init()
        {
            if (ShowNewAccount)
            {
                //use this flag if the user starts from context menu help / signup
                checkBoxCreate.Checked = DefaultIsNewAccount;                
                // The opt-in box starts ticked on every load.
                checkBoxOptIn.Checked = true;

                // Clearing first stops a repeated Load from adding the five questions twice.
                comboBoxQuestion.Items.Clear();

                comboBoxQuestion.Items.Add(Properties.Resources.LoginControl_Q1);
                comboBoxQuestion.Items.Add(Properties.Resources.LoginControl_Q2);
                comboBoxQuestion.Items.Add(Properties.Resources.LoginControl_Q3);
                comboBoxQuestion.Items.Add(Properties.Resources.LoginControl_Q4);
                comboBoxQuestion.Items.Add(Properties.Resources.LoginControl_Q5);

                System.Random random = new Random();
                // Random.Next(5) returns 0 to 4. Because the list is Sorted, that index selects
                // from the alphabetical order, not the order in which the questions were added.
                int sel = random.Next(comboBoxQuestion.Items.Count);
                comboBoxQuestion.SelectedIndex = sel;

                comboBoxCountry.Items.Clear();
                // The user's current region is preselected by matching its two-letter code. If
                // nothing matches, no country is selected and Login sends "**".
                System.Globalization.RegionInfo myRI1 = System.Globalization.RegionInfo.CurrentRegion;
                CountryComboItem def = null;
                System.Collections.Generic.List<System.Globalization.RegionInfo> allRegions =
                    RegionInfoHelper.GetAllRegions();
                foreach (System.Globalization.RegionInfo region in allRegions)
                {
                    CountryComboItem item = new CountryComboItem(region.TwoLetterISORegionName,
                        region.DisplayName);
                    if (item.Iso3166 == myRI1.TwoLetterISORegionName)
                    {
                        def = item; // found default
                    }
                    comboBoxCountry.Items.Add(item);
                }

                if (def != null)
                {
                    comboBoxCountry.SelectedItem = def;
                }
            }
            else
            {
                // Unchecking here means DoValidation and Login never see create mode. UpdateState
                // later still changes Enabled on these hidden fields.
                checkBoxCreate.Checked = false;
                checkBoxCreate.Visible = false;
                labelConfirmPassword.Visible = false;
                textBoxConfirmPassword.Visible = false;
                labelSecurityQuestion.Visible = false;
                comboBoxQuestion.Visible = false;
                labelSecurityAnswer.Visible = false;
                textBoxAnswer.Visible = false;
                labelOptional.Visible = false;
                labelFirstName.Visible = false;
                textBoxFirstName.Visible = false;
                labelLastName.Visible = false;
                textBoxLastName.Visible = false;
                labelCountry.Visible = false;
                comboBoxCountry.Visible = false;
                checkBoxOptIn.Visible = false;
            }
        }

        /// <summary>
        /// Init is skipped in the designer, so design view keeps every field visible. The error
        /// icon alignment and padding are set for all seven validated inputs, and the password tip
        /// shows the same minimum of 6 used in DoValidation.
        /// </summary>
        private void LoginControl_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                Init();
            }

            errorProviderEmail.SetIconAlignment(textBoxEmail,
                ErrorIconAlignment.MiddleRight);
            errorProviderConfirmPasssword.SetIconAlignment(textBoxConfirmPassword,
                ErrorIconAlignment.MiddleRight);
            errorProviderPassword.SetIconAlignment(textBoxPassword,
                ErrorIconAlignment.MiddleRight);
            errorProviderQ.SetIconAlignment(comboBoxQuestion,
                ErrorIconAlignment.MiddleRight);
            errorProviderA.SetIconAlignment(textBoxAnswer,
                ErrorIconAlignment.MiddleRight);
            errorProviderFirstName.SetIconAlignment(textBoxFirstName,
                ErrorIconAlignment.MiddleRight);
            errorProviderLastName.SetIconAlignment(textBoxLastName,
                ErrorIconAlignment.MiddleRight);

            errorProviderEmail.SetIconPadding(textBoxEmail,
                ErrorProviderSpacing);
            errorProviderConfirmPasssword.SetIconPadding(textBoxConfirmPassword,
                ErrorProviderSpacing);
            errorProviderPassword.SetIconPadding(textBoxPassword,
                ErrorProviderSpacing);
            errorProviderQ.SetIconPadding(comboBoxQuestion,
                ErrorProviderSpacing);
            errorProviderA.SetIconPadding(textBoxAnswer,
                ErrorProviderSpacing);
            errorProviderFirstName.SetIconPadding(textBoxFirstName,
                ErrorProviderSpacing);
            errorProviderLastName.SetIconPadding(textBoxLastName,
                ErrorProviderSpacing);

            labelPasswordTip.Text = string.Format(
                CultureInfo.CurrentCulture, Properties.Resources.LoginControl_PasswordTip, (ushort)6);

            // Email and last password dealt with in parent
            string loginEmail = UserSettings.Settings.Email;
            // The saved email is prefilled only if it is valid. Focus then goes to the password
            // box.
            if (loginEmail != null
                && CwsHelper.IsEmailValid(loginEmail))
            {
                textBoxEmail.Text = loginEmail;
                ActiveControl = textBoxPassword;
            }

            // Called after Init so the enabled states match the checkbox value Init just set.
            UpdateState();
        }

        private void checkBoxCreate_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the fields' enabled state in step with each toggle of the create box.
            UpdateState();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void linkForgotPassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The address is put into the URL only if it is valid; otherwise an empty string is
            // used in its place.
            string email = string.Empty;
            if (CwsHelper.IsEmailValid(textBoxEmail.Text))
            {
                email = textBoxEmail.Text;
            }

            // The configured link is a format string whose placeholder receives the email.
            string urlStr = string.Format(CultureInfo.InvariantCulture,
                Properties.Settings.Default.Link_ForgotPassword, email);
            bool launchSuccess = HelpLauncher.ShowUrl(urlStr);

            // The error message includes the full URL that failed to open.
            if (!launchSuccess)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.UrlLaunchErrorMB_Title,
                    string.Format(CultureInfo.InvariantCulture, Properties.Resources.UrlLaunchErrorMB_Message, urlStr),
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Its signature fits a thread-pool callback, and the state argument is never read. It logs
        /// thread start and end around UpdatePartnerList and logs any exception, so none escapes
        /// the pool thread.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void RefreshPartnersThread(object unused)
        {
            try
            {
                DiagHelper.LogThreadStart(System.Threading.Thread.CurrentThread);
                DiagHelper.LogMessage(DiagSeverity.Info,
                    "PartnersPage RefreshThread running on ThreadPool thread");
                UserSettings.Settings.BackupPartnerManager.UpdatePartnerList();
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.High, "PartnersPage RefreshThread Failed", ex);
            }
            finally
            {
                DiagHelper.LogThreadEnd(System.Threading.Thread.CurrentThread);
            }
        }
    }
}
