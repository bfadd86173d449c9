namespace CyveNix.com.zalmelia.www {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Environment = TorriDex.ServicePublics.Environment;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ZalmeliaWebServicesSoap", Namespace="http://www.zalmelia.example/ZalmeliaWebService")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EnvironmentBase))]
    [NCoverIgnore]
    public class ZalmeliaWebServices : System.Web.Services.Protocols.SoapHttpClientProtocol, IZalmeliaWebServices {
        private System.Threading.SendOrPostCallback SendEmail2OperationCompleted;
        
        private System.Threading.SendOrPostCallback IssueSiteAccessToken2OperationCompleted;
        
        private System.Threading.SendOrPostCallback BackupCompleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteBackupComplete2OperationCompleted;
        
        private System.Threading.SendOrPostCallback LocalBackupComplete2OperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateAccountOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateAccount2OperationCompleted;
        
        private System.Threading.SendOrPostCallback SendFeedbackOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendFeedback2OperationCompleted;
        
        private System.Threading.SendOrPostCallback InvitePartnerOperationCompleted;
        
        private System.Threading.SendOrPostCallback InvitePartner2OperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateInviterPartnerOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateInviterPartner2OperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateInviteePartnerOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateInviteePartner2OperationCompleted;
        
        private System.Threading.SendOrPostCallback LoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback Login2OperationCompleted;
        
        private System.Threading.SendOrPostCallback PartnerStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback PartnerStatus2OperationCompleted;
        
        private System.Threading.SendOrPostCallback FixedPartnerVerification2OperationCompleted;
        
        private System.Threading.SendOrPostCallback IsEmailVerified2OperationCompleted;
        
        private System.Threading.SendOrPostCallback PollOperationCompleted;
        
        private System.Threading.SendOrPostCallback Poll2OperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangeLicense2OperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckForUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServiceStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback RestoreCompleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerLocation2OperationCompleted;
        
        private System.Threading.SendOrPostCallback AddMessage2OperationCompleted;
        
        private System.Threading.SendOrPostCallback AlterMessage2OperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteRestoreComplete2OperationCompleted;
        
        private System.Threading.SendOrPostCallback LocalRestoreComplete2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEndpoints2OperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteEndpoint2OperationCompleted;
        
        private System.Threading.SendOrPostCallback ComponentStatusOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public ZalmeliaWebServices() {
            this.Url = global::CyveNix.Properties.Settings.Default.CyveNix_com_zalmelia_www_ZalmeliaWebServices;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event SendEmail2CompletedEventHandler SendEmail2Completed;
        
        public event IssueSiteAccessToken2CompletedEventHandler IssueSiteAccessToken2Completed;
        
        public event BackupCompleteCompletedEventHandler BackupCompleteCompleted;
        
        public event RemoteBackupComplete2CompletedEventHandler RemoteBackupComplete2Completed;
        
        public event LocalBackupComplete2CompletedEventHandler LocalBackupComplete2Completed;
        
        public event CreateAccountCompletedEventHandler CreateAccountCompleted;
        
        public event CreateAccount2CompletedEventHandler CreateAccount2Completed;
        
        public event SendFeedbackCompletedEventHandler SendFeedbackCompleted;
        
        public event SendFeedback2CompletedEventHandler SendFeedback2Completed;
        
        public event InvitePartnerCompletedEventHandler InvitePartnerCompleted;
        
        public event InvitePartner2CompletedEventHandler InvitePartner2Completed;
        
        public event UpdateInviterPartnerCompletedEventHandler UpdateInviterPartnerCompleted;
        
        public event UpdateInviterPartner2CompletedEventHandler UpdateInviterPartner2Completed;
        
        public event UpdateInviteePartnerCompletedEventHandler UpdateInviteePartnerCompleted;
        
        public event UpdateInviteePartner2CompletedEventHandler UpdateInviteePartner2Completed;
        
        public event LoginCompletedEventHandler LoginCompleted;
        
        public event Login2CompletedEventHandler Login2Completed;
        
        public event PartnerStatusCompletedEventHandler PartnerStatusCompleted;
        
        public event PartnerStatus2CompletedEventHandler PartnerStatus2Completed;
        
        public event FixedPartnerVerification2CompletedEventHandler FixedPartnerVerification2Completed;
        
        public event IsEmailVerified2CompletedEventHandler IsEmailVerified2Completed;
        
        public event PollCompletedEventHandler PollCompleted;
        
        public event Poll2CompletedEventHandler Poll2Completed;
        
        public event ChangeLicense2CompletedEventHandler ChangeLicense2Completed;
        
        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;
        
        public event ServiceStatusCompletedEventHandler ServiceStatusCompleted;
        
        public event RestoreCompleteCompletedEventHandler RestoreCompleteCompleted;
        
        public event GetServerLocation2CompletedEventHandler GetServerLocation2Completed;
        
        public event AddMessage2CompletedEventHandler AddMessage2Completed;
        
        public event AlterMessage2CompletedEventHandler AlterMessage2Completed;
        
        public event RemoteRestoreComplete2CompletedEventHandler RemoteRestoreComplete2Completed;
        
        public event LocalRestoreComplete2CompletedEventHandler LocalRestoreComplete2Completed;
        
        public event GetEndpoints2CompletedEventHandler GetEndpoints2Completed;
        
        public event DeleteEndpoint2CompletedEventHandler DeleteEndpoint2Completed;
        
        public event ComponentStatusCompletedEventHandler ComponentStatusCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/SendEmail2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn SendEmail2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, string fromEmail, string toEmail, string subject, string body, out string message) {
            object[] results = this.Invoke("SendEmail2", new object[] {
                        version,
                        webServiceToken,
                        fromEmail,
                        toEmail,
                        subject,
                        body});
            message = ((string)(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void SendEmail2Async(CallerVersion version, byte[] webServiceToken, string fromEmail, string toEmail, string subject, string body) {
            this.SendEmail2Async(version, webServiceToken, fromEmail, toEmail, subject, body, null);
        }
        
        public void SendEmail2Async(CallerVersion version, byte[] webServiceToken, string fromEmail, string toEmail, string subject, string body, object userState) {
            if ((this.SendEmail2OperationCompleted == null)) {
                this.SendEmail2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendEmail2OperationCompleted);
            }
            this.InvokeAsync("SendEmail2", new object[] {
                        version,
                        webServiceToken,
                        fromEmail,
                        toEmail,
                        subject,
                        body}, this.SendEmail2OperationCompleted, userState);
        }
        
        private void OnSendEmail2OperationCompleted(object arg) {
            if ((this.SendEmail2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendEmail2Completed(this, new SendEmail2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/IssueSiteAccessToken2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn IssueSiteAccessToken2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, SiteActionType action, out string pagePath) {
            object[] results = this.Invoke("IssueSiteAccessToken2", new object[] {
                        version,
                        webServiceToken,
                        action});
            pagePath = ((string)(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void IssueSiteAccessToken2Async(CallerVersion version, byte[] webServiceToken, SiteActionType action) {
            this.IssueSiteAccessToken2Async(version, webServiceToken, action, null);
        }
        
        public void IssueSiteAccessToken2Async(CallerVersion version, byte[] webServiceToken, SiteActionType action, object userState) {
            if ((this.IssueSiteAccessToken2OperationCompleted == null)) {
                this.IssueSiteAccessToken2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnIssueSiteAccessToken2OperationCompleted);
            }
            this.InvokeAsync("IssueSiteAccessToken2", new object[] {
                        version,
                        webServiceToken,
                        action}, this.IssueSiteAccessToken2OperationCompleted, userState);
        }
        
        private void OnIssueSiteAccessToken2OperationCompleted(object arg) {
            if ((this.IssueSiteAccessToken2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IssueSiteAccessToken2Completed(this, new IssueSiteAccessToken2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/BackupComplete", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn BackupComplete([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int partnershipId, bool isInviter) {
            object[] results = this.Invoke("BackupComplete", new object[] {
                        webServiceToken,
                        partnershipId,
                        isInviter});
            return ((ServiceReturn)(results[0]));
        }
        
        public void BackupCompleteAsync(byte[] webServiceToken, int partnershipId, bool isInviter) {
            this.BackupCompleteAsync(webServiceToken, partnershipId, isInviter, null);
        }
        
        public void BackupCompleteAsync(byte[] webServiceToken, int partnershipId, bool isInviter, object userState) {
            if ((this.BackupCompleteOperationCompleted == null)) {
                this.BackupCompleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBackupCompleteOperationCompleted);
            }
            this.InvokeAsync("BackupComplete", new object[] {
                        webServiceToken,
                        partnershipId,
                        isInviter}, this.BackupCompleteOperationCompleted, userState);
        }
        
        private void OnBackupCompleteOperationCompleted(object arg) {
            if ((this.BackupCompleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BackupCompleteCompleted(this, new BackupCompleteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/RemoteBackupComplete2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn RemoteBackupComplete2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int partnershipId, bool isInviter, ActivityDetail detail) {
            object[] results = this.Invoke("RemoteBackupComplete2", new object[] {
                        version,
                        webServiceToken,
                        partnershipId,
                        isInviter,
                        detail});
            return ((ServiceReturn)(results[0]));
        }
        
        public void RemoteBackupComplete2Async(CallerVersion version, byte[] webServiceToken, int partnershipId, bool isInviter, ActivityDetail detail) {
            this.RemoteBackupComplete2Async(version, webServiceToken, partnershipId, isInviter, detail, null);
        }
        
        public void RemoteBackupComplete2Async(CallerVersion version, byte[] webServiceToken, int partnershipId, bool isInviter, ActivityDetail detail, object userState) {
            if ((this.RemoteBackupComplete2OperationCompleted == null)) {
                this.RemoteBackupComplete2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteBackupComplete2OperationCompleted);
            }
            this.InvokeAsync("RemoteBackupComplete2", new object[] {
                        version,
                        webServiceToken,
                        partnershipId,
                        isInviter,
                        detail}, this.RemoteBackupComplete2OperationCompleted, userState);
        }
        
        private void OnRemoteBackupComplete2OperationCompleted(object arg) {
            if ((this.RemoteBackupComplete2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteBackupComplete2Completed(this, new RemoteBackupComplete2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/LocalBackupComplete2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn LocalBackupComplete2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, ActivityDetail detail) {
            object[] results = this.Invoke("LocalBackupComplete2", new object[] {
                        version,
                        webServiceToken,
                        detail});
            return ((ServiceReturn)(results[0]));
        }
        
        public void LocalBackupComplete2Async(CallerVersion version, byte[] webServiceToken, ActivityDetail detail) {
            this.LocalBackupComplete2Async(version, webServiceToken, detail, null);
        }
        
        public void LocalBackupComplete2Async(CallerVersion version, byte[] webServiceToken, ActivityDetail detail, object userState) {
            if ((this.LocalBackupComplete2OperationCompleted == null)) {
                this.LocalBackupComplete2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLocalBackupComplete2OperationCompleted);
            }
            this.InvokeAsync("LocalBackupComplete2", new object[] {
                        version,
                        webServiceToken,
                        detail}, this.LocalBackupComplete2OperationCompleted, userState);
        }
        
        private void OnLocalBackupComplete2OperationCompleted(object arg) {
            if ((this.LocalBackupComplete2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LocalBackupComplete2Completed(this, new LocalBackupComplete2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/CreateAccount", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CreateAccount(string userEmailAddress, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] securitySignature, out ErrorFieldReasonPair[] listErrors) {
            object[] results = this.Invoke("CreateAccount", new object[] {
                        userEmailAddress,
                        passwordHash,
                        passwordQ,
                        passwordA,
                        firstName,
                        lastName,
                        country,
                        wantsEmail,
                        securitySignature});
            listErrors = ((ErrorFieldReasonPair[])(results[1]));
            return ((bool)(results[0]));
        }
        
        public void CreateAccountAsync(string userEmailAddress, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, byte[] securitySignature) {
            this.CreateAccountAsync(userEmailAddress, passwordHash, passwordQ, passwordA, firstName, lastName, country, wantsEmail, securitySignature, null);
        }
        
        public void CreateAccountAsync(string userEmailAddress, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, byte[] securitySignature, object userState) {
            if ((this.CreateAccountOperationCompleted == null)) {
                this.CreateAccountOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateAccountOperationCompleted);
            }
            this.InvokeAsync("CreateAccount", new object[] {
                        userEmailAddress,
                        passwordHash,
                        passwordQ,
                        passwordA,
                        firstName,
                        lastName,
                        country,
                        wantsEmail,
                        securitySignature}, this.CreateAccountOperationCompleted, userState);
        }
        
        private void OnCreateAccountOperationCompleted(object arg) {
            if ((this.CreateAccountCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateAccountCompleted(this, new CreateAccountCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/CreateAccount2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CreateAccount2(CallerVersion version, string userEmailAddress, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, bool wantsActivityRecording, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] securitySignature, out ErrorFieldReasonPair[] listErrors) {
            object[] results = this.Invoke("CreateAccount2", new object[] {
                        version,
                        userEmailAddress,
                        passwordHash,
                        passwordQ,
                        passwordA,
                        firstName,
                        lastName,
                        country,
                        wantsEmail,
                        wantsActivityRecording,
                        securitySignature});
            listErrors = ((ErrorFieldReasonPair[])(results[1]));
            return ((bool)(results[0]));
        }
        
        public void CreateAccount2Async(CallerVersion version, string userEmailAddress, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, bool wantsActivityRecording, byte[] securitySignature) {
            this.CreateAccount2Async(version, userEmailAddress, passwordHash, passwordQ, passwordA, firstName, lastName, country, wantsEmail, wantsActivityRecording, securitySignature, null);
        }
        
        public void CreateAccount2Async(CallerVersion version, string userEmailAddress, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, bool wantsActivityRecording, byte[] securitySignature, object userState) {
            if ((this.CreateAccount2OperationCompleted == null)) {
                this.CreateAccount2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateAccount2OperationCompleted);
            }
            this.InvokeAsync("CreateAccount2", new object[] {
                        version,
                        userEmailAddress,
                        passwordHash,
                        passwordQ,
                        passwordA,
                        firstName,
                        lastName,
                        country,
                        wantsEmail,
                        wantsActivityRecording,
                        securitySignature}, this.CreateAccount2OperationCompleted, userState);
        }
        
        private void OnCreateAccount2OperationCompleted(object arg) {
            if ((this.CreateAccount2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateAccount2Completed(this, new CreateAccount2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/SendFeedback", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendFeedback(string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress) {
            object[] results = this.Invoke("SendFeedback", new object[] {
                        feedback,
                        typeOfFeedback,
                        originatingEmailAddress});
            return ((bool)(results[0]));
        }
        
        public void SendFeedbackAsync(string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress) {
            this.SendFeedbackAsync(feedback, typeOfFeedback, originatingEmailAddress, null);
        }
        
        public void SendFeedbackAsync(string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress, object userState) {
            if ((this.SendFeedbackOperationCompleted == null)) {
                this.SendFeedbackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendFeedbackOperationCompleted);
            }
            this.InvokeAsync("SendFeedback", new object[] {
                        feedback,
                        typeOfFeedback,
                        originatingEmailAddress}, this.SendFeedbackOperationCompleted, userState);
        }
        
        private void OnSendFeedbackOperationCompleted(object arg) {
            if ((this.SendFeedbackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendFeedbackCompleted(this, new SendFeedbackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/SendFeedback2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendFeedback2(CallerVersion version, string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress) {
            object[] results = this.Invoke("SendFeedback2", new object[] {
                        version,
                        feedback,
                        typeOfFeedback,
                        originatingEmailAddress});
            return ((bool)(results[0]));
        }
        
        public void SendFeedback2Async(CallerVersion version, string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress) {
            this.SendFeedback2Async(version, feedback, typeOfFeedback, originatingEmailAddress, null);
        }
        
        public void SendFeedback2Async(CallerVersion version, string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress, object userState) {
            if ((this.SendFeedback2OperationCompleted == null)) {
                this.SendFeedback2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendFeedback2OperationCompleted);
            }
            this.InvokeAsync("SendFeedback2", new object[] {
                        version,
                        feedback,
                        typeOfFeedback,
                        originatingEmailAddress}, this.SendFeedback2OperationCompleted, userState);
        }
        
        private void OnSendFeedback2OperationCompleted(object arg) {
            if ((this.SendFeedback2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendFeedback2Completed(this, new SendFeedback2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/InvitePartner", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn InvitePartner([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, out PartnerStatus status, out int partnershipId) {
            object[] results = this.Invoke("InvitePartner", new object[] {
                        webServiceToken,
                        userCommsId,
                        partnerCommsId,
                        partnerEmail,
                        partnerName,
                        sendQuotaRequested,
                        receivePermissionGranted,
                        receiveQuotaGranted});
            status = ((PartnerStatus)(results[1]));
            partnershipId = ((int)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void InvitePartnerAsync(byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted) {
            this.InvitePartnerAsync(webServiceToken, userCommsId, partnerCommsId, partnerEmail, partnerName, sendQuotaRequested, receivePermissionGranted, receiveQuotaGranted, null);
        }
        
        public void InvitePartnerAsync(byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, object userState) {
            if ((this.InvitePartnerOperationCompleted == null)) {
                this.InvitePartnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInvitePartnerOperationCompleted);
            }
            this.InvokeAsync("InvitePartner", new object[] {
                        webServiceToken,
                        userCommsId,
                        partnerCommsId,
                        partnerEmail,
                        partnerName,
                        sendQuotaRequested,
                        receivePermissionGranted,
                        receiveQuotaGranted}, this.InvitePartnerOperationCompleted, userState);
        }
        
        private void OnInvitePartnerOperationCompleted(object arg) {
            if ((this.InvitePartnerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InvitePartnerCompleted(this, new InvitePartnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/InvitePartner2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn InvitePartner2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, out PartnerStatus status, out int partnershipId) {
            object[] results = this.Invoke("InvitePartner2", new object[] {
                        version,
                        webServiceToken,
                        userCommsId,
                        partnerCommsId,
                        partnerEmail,
                        partnerName,
                        sendQuotaRequested,
                        receivePermissionGranted,
                        receiveQuotaGranted});
            status = ((PartnerStatus)(results[1]));
            partnershipId = ((int)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void InvitePartner2Async(CallerVersion version, byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted) {
            this.InvitePartner2Async(version, webServiceToken, userCommsId, partnerCommsId, partnerEmail, partnerName, sendQuotaRequested, receivePermissionGranted, receiveQuotaGranted, null);
        }
        
        public void InvitePartner2Async(CallerVersion version, byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, object userState) {
            if ((this.InvitePartner2OperationCompleted == null)) {
                this.InvitePartner2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInvitePartner2OperationCompleted);
            }
            this.InvokeAsync("InvitePartner2", new object[] {
                        version,
                        webServiceToken,
                        userCommsId,
                        partnerCommsId,
                        partnerEmail,
                        partnerName,
                        sendQuotaRequested,
                        receivePermissionGranted,
                        receiveQuotaGranted}, this.InvitePartner2OperationCompleted, userState);
        }
        
        private void OnInvitePartner2OperationCompleted(object arg) {
            if ((this.InvitePartner2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InvitePartner2Completed(this, new InvitePartner2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/UpdateInviterPartner", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn UpdateInviterPartner([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, out PartnerStatus status) {
            object[] results = this.Invoke("UpdateInviterPartner", new object[] {
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        receivePermissionGranted,
                        receiveQuotaGranted,
                        partnershipId});
            status = ((PartnerStatus)(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void UpdateInviterPartnerAsync(byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId) {
            this.UpdateInviterPartnerAsync(webServiceToken, partnerEmail, partnerName, receivePermissionGranted, receiveQuotaGranted, partnershipId, null);
        }
        
        public void UpdateInviterPartnerAsync(byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, object userState) {
            if ((this.UpdateInviterPartnerOperationCompleted == null)) {
                this.UpdateInviterPartnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateInviterPartnerOperationCompleted);
            }
            this.InvokeAsync("UpdateInviterPartner", new object[] {
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        receivePermissionGranted,
                        receiveQuotaGranted,
                        partnershipId}, this.UpdateInviterPartnerOperationCompleted, userState);
        }
        
        private void OnUpdateInviterPartnerOperationCompleted(object arg) {
            if ((this.UpdateInviterPartnerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateInviterPartnerCompleted(this, new UpdateInviterPartnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/UpdateInviterPartner2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn UpdateInviterPartner2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, out CommsIdent inviteeCommsIdent, out CommsIdent inviterCommsIdent, out PartnerStatus status) {
            object[] results = this.Invoke("UpdateInviterPartner2", new object[] {
                        version,
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        receivePermissionGranted,
                        receiveQuotaGranted,
                        partnershipId,
                        isSendActive,
                        isReceiveActive,
                        priority});
            inviteeCommsIdent = ((CommsIdent)(results[1]));
            inviterCommsIdent = ((CommsIdent)(results[2]));
            status = ((PartnerStatus)(results[3]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void UpdateInviterPartner2Async(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority) {
            this.UpdateInviterPartner2Async(version, webServiceToken, partnerEmail, partnerName, receivePermissionGranted, receiveQuotaGranted, partnershipId, isSendActive, isReceiveActive, priority, null);
        }
        
        public void UpdateInviterPartner2Async(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, object userState) {
            if ((this.UpdateInviterPartner2OperationCompleted == null)) {
                this.UpdateInviterPartner2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateInviterPartner2OperationCompleted);
            }
            this.InvokeAsync("UpdateInviterPartner2", new object[] {
                        version,
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        receivePermissionGranted,
                        receiveQuotaGranted,
                        partnershipId,
                        isSendActive,
                        isReceiveActive,
                        priority}, this.UpdateInviterPartner2OperationCompleted, userState);
        }
        
        private void OnUpdateInviterPartner2OperationCompleted(object arg) {
            if ((this.UpdateInviterPartner2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateInviterPartner2Completed(this, new UpdateInviterPartner2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/UpdateInviteePartner", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn UpdateInviteePartner([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, out PartnerStatus status) {
            object[] results = this.Invoke("UpdateInviteePartner", new object[] {
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        sendPermissionGranted,
                        sendQuotaGranted,
                        partnershipId});
            status = ((PartnerStatus)(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void UpdateInviteePartnerAsync(byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId) {
            this.UpdateInviteePartnerAsync(webServiceToken, partnerEmail, partnerName, sendPermissionGranted, sendQuotaGranted, partnershipId, null);
        }
        
        public void UpdateInviteePartnerAsync(byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, object userState) {
            if ((this.UpdateInviteePartnerOperationCompleted == null)) {
                this.UpdateInviteePartnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateInviteePartnerOperationCompleted);
            }
            this.InvokeAsync("UpdateInviteePartner", new object[] {
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        sendPermissionGranted,
                        sendQuotaGranted,
                        partnershipId}, this.UpdateInviteePartnerOperationCompleted, userState);
        }
        
        private void OnUpdateInviteePartnerOperationCompleted(object arg) {
            if ((this.UpdateInviteePartnerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateInviteePartnerCompleted(this, new UpdateInviteePartnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/UpdateInviteePartner2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn UpdateInviteePartner2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, out CommsIdent inviteeCommsIdent, out CommsIdent inviterCommsIdent, out PartnerStatus status) {
            object[] results = this.Invoke("UpdateInviteePartner2", new object[] {
                        version,
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        sendPermissionGranted,
                        sendQuotaGranted,
                        partnershipId,
                        isSendActive,
                        isReceiveActive,
                        priority});
            inviteeCommsIdent = ((CommsIdent)(results[1]));
            inviterCommsIdent = ((CommsIdent)(results[2]));
            status = ((PartnerStatus)(results[3]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void UpdateInviteePartner2Async(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority) {
            this.UpdateInviteePartner2Async(version, webServiceToken, partnerEmail, partnerName, sendPermissionGranted, sendQuotaGranted, partnershipId, isSendActive, isReceiveActive, priority, null);
        }
        
        public void UpdateInviteePartner2Async(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, object userState) {
            if ((this.UpdateInviteePartner2OperationCompleted == null)) {
                this.UpdateInviteePartner2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateInviteePartner2OperationCompleted);
            }
            this.InvokeAsync("UpdateInviteePartner2", new object[] {
                        version,
                        webServiceToken,
                        partnerEmail,
                        partnerName,
                        sendPermissionGranted,
                        sendQuotaGranted,
                        partnershipId,
                        isSendActive,
                        isReceiveActive,
                        priority}, this.UpdateInviteePartner2OperationCompleted, userState);
        }
        
        private void OnUpdateInviteePartner2OperationCompleted(object arg) {
            if ((this.UpdateInviteePartner2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateInviteePartner2Completed(this, new UpdateInviteePartner2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/Login", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Login(string userEmailAddress, CommsId userCommsId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] passwordHash, string machineGUID, bool areEncryptionKeysWanted, ushort encryptionKeyLength, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] webServiceToken, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] encryptionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] encryptionVector) {
            object[] results = this.Invoke("Login", new object[] {
                        userEmailAddress,
                        userCommsId,
                        passwordHash,
                        machineGUID,
                        areEncryptionKeysWanted,
                        encryptionKeyLength});
            webServiceToken = ((byte[])(results[1]));
            encryptionKey = ((byte[])(results[2]));
            encryptionVector = ((byte[])(results[3]));
            return ((bool)(results[0]));
        }
        
        public void LoginAsync(string userEmailAddress, CommsId userCommsId, byte[] passwordHash, string machineGUID, bool areEncryptionKeysWanted, ushort encryptionKeyLength) {
            this.LoginAsync(userEmailAddress, userCommsId, passwordHash, machineGUID, areEncryptionKeysWanted, encryptionKeyLength, null);
        }
        
        public void LoginAsync(string userEmailAddress, CommsId userCommsId, byte[] passwordHash, string machineGUID, bool areEncryptionKeysWanted, ushort encryptionKeyLength, object userState) {
            if ((this.LoginOperationCompleted == null)) {
                this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
            }
            this.InvokeAsync("Login", new object[] {
                        userEmailAddress,
                        userCommsId,
                        passwordHash,
                        machineGUID,
                        areEncryptionKeysWanted,
                        encryptionKeyLength}, this.LoginOperationCompleted, userState);
        }
        
        private void OnLoginOperationCompleted(object arg) {
            if ((this.LoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoginCompleted(this, new LoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/Login2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Login2(CallerVersion version, string userEmailAddress, CommsId[] existing_userCommsIds, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] passwordHash, Environment userEnvironment, bool areEncryptionKeysWanted, ushort encryptionKeyLength, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] webServiceToken, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] encryptionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] encryptionVector, out CommsIdAndIdent[] supported_userCommsIds) {
            object[] results = this.Invoke("Login2", new object[] {
                        version,
                        userEmailAddress,
                        existing_userCommsIds,
                        passwordHash,
                        userEnvironment,
                        areEncryptionKeysWanted,
                        encryptionKeyLength});
            webServiceToken = ((byte[])(results[1]));
            encryptionKey = ((byte[])(results[2]));
            encryptionVector = ((byte[])(results[3]));
            supported_userCommsIds = ((CommsIdAndIdent[])(results[4]));
            return ((bool)(results[0]));
        }
        
        public void Login2Async(CallerVersion version, string userEmailAddress, CommsId[] existing_userCommsIds, byte[] passwordHash, Environment userEnvironment, bool areEncryptionKeysWanted, ushort encryptionKeyLength) {
            this.Login2Async(version, userEmailAddress, existing_userCommsIds, passwordHash, userEnvironment, areEncryptionKeysWanted, encryptionKeyLength, null);
        }
        
        public void Login2Async(CallerVersion version, string userEmailAddress, CommsId[] existing_userCommsIds, byte[] passwordHash, Environment userEnvironment, bool areEncryptionKeysWanted, ushort encryptionKeyLength, object userState) {
            if ((this.Login2OperationCompleted == null)) {
                this.Login2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogin2OperationCompleted);
            }
            this.InvokeAsync("Login2", new object[] {
                        version,
                        userEmailAddress,
                        existing_userCommsIds,
                        passwordHash,
                        userEnvironment,
                        areEncryptionKeysWanted,
                        encryptionKeyLength}, this.Login2OperationCompleted, userState);
        }
        
        private void OnLogin2OperationCompleted(object arg) {
            if ((this.Login2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Login2Completed(this, new Login2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/PartnerStatus", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn PartnerStatus([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, out PartnerInfo[] listPartners) {
            object[] results = this.Invoke("PartnerStatus", new object[] {
                        webServiceToken});
            listPartners = ((PartnerInfo[])(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void PartnerStatusAsync(byte[] webServiceToken) {
            this.PartnerStatusAsync(webServiceToken, null);
        }
        
        public void PartnerStatusAsync(byte[] webServiceToken, object userState) {
            if ((this.PartnerStatusOperationCompleted == null)) {
                this.PartnerStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPartnerStatusOperationCompleted);
            }
            this.InvokeAsync("PartnerStatus", new object[] {
                        webServiceToken}, this.PartnerStatusOperationCompleted, userState);
        }
        
        private void OnPartnerStatusOperationCompleted(object arg) {
            if ((this.PartnerStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PartnerStatusCompleted(this, new PartnerStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/PartnerStatus2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn PartnerStatus2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, out PartnerInfo2[] listPartners, out bool emailVerified) {
            object[] results = this.Invoke("PartnerStatus2", new object[] {
                        version,
                        webServiceToken});
            listPartners = ((PartnerInfo2[])(results[1]));
            emailVerified = ((bool)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void PartnerStatus2Async(CallerVersion version, byte[] webServiceToken) {
            this.PartnerStatus2Async(version, webServiceToken, null);
        }
        
        public void PartnerStatus2Async(CallerVersion version, byte[] webServiceToken, object userState) {
            if ((this.PartnerStatus2OperationCompleted == null)) {
                this.PartnerStatus2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnPartnerStatus2OperationCompleted);
            }
            this.InvokeAsync("PartnerStatus2", new object[] {
                        version,
                        webServiceToken}, this.PartnerStatus2OperationCompleted, userState);
        }
        
        private void OnPartnerStatus2OperationCompleted(object arg) {
            if ((this.PartnerStatus2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PartnerStatus2Completed(this, new PartnerStatus2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/FixedPartnerVerification2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn FixedPartnerVerification2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int partnershipId, bool isInviter, out bool emailVerifiedForUser, out bool emailVerifiedForCounterpart) {
            object[] results = this.Invoke("FixedPartnerVerification2", new object[] {
                        version,
                        webServiceToken,
                        partnershipId,
                        isInviter});
            emailVerifiedForUser = ((bool)(results[1]));
            emailVerifiedForCounterpart = ((bool)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void FixedPartnerVerification2Async(CallerVersion version, byte[] webServiceToken, int partnershipId, bool isInviter) {
            this.FixedPartnerVerification2Async(version, webServiceToken, partnershipId, isInviter, null);
        }
        
        public void FixedPartnerVerification2Async(CallerVersion version, byte[] webServiceToken, int partnershipId, bool isInviter, object userState) {
            if ((this.FixedPartnerVerification2OperationCompleted == null)) {
                this.FixedPartnerVerification2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixedPartnerVerification2OperationCompleted);
            }
            this.InvokeAsync("FixedPartnerVerification2", new object[] {
                        version,
                        webServiceToken,
                        partnershipId,
                        isInviter}, this.FixedPartnerVerification2OperationCompleted, userState);
        }
        
        private void OnFixedPartnerVerification2OperationCompleted(object arg) {
            if ((this.FixedPartnerVerification2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixedPartnerVerification2Completed(this, new FixedPartnerVerification2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/IsEmailVerified2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn IsEmailVerified2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, bool resendVerificationEmailIfNeeded, out string email, out bool emailVerified) {
            object[] results = this.Invoke("IsEmailVerified2", new object[] {
                        version,
                        webServiceToken,
                        resendVerificationEmailIfNeeded});
            email = ((string)(results[1]));
            emailVerified = ((bool)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void IsEmailVerified2Async(CallerVersion version, byte[] webServiceToken, bool resendVerificationEmailIfNeeded) {
            this.IsEmailVerified2Async(version, webServiceToken, resendVerificationEmailIfNeeded, null);
        }
        
        public void IsEmailVerified2Async(CallerVersion version, byte[] webServiceToken, bool resendVerificationEmailIfNeeded, object userState) {
            if ((this.IsEmailVerified2OperationCompleted == null)) {
                this.IsEmailVerified2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsEmailVerified2OperationCompleted);
            }
            this.InvokeAsync("IsEmailVerified2", new object[] {
                        version,
                        webServiceToken,
                        resendVerificationEmailIfNeeded}, this.IsEmailVerified2OperationCompleted, userState);
        }
        
        private void OnIsEmailVerified2OperationCompleted(object arg) {
            if ((this.IsEmailVerified2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsEmailVerified2Completed(this, new IsEmailVerified2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/Poll", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn Poll([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, out LicenseType licenseStatus, out bool partnerListChanged) {
            object[] results = this.Invoke("Poll", new object[] {
                        webServiceToken});
            licenseStatus = ((LicenseType)(results[1]));
            partnerListChanged = ((bool)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void PollAsync(byte[] webServiceToken) {
            this.PollAsync(webServiceToken, null);
        }
        
        public void PollAsync(byte[] webServiceToken, object userState) {
            if ((this.PollOperationCompleted == null)) {
                this.PollOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPollOperationCompleted);
            }
            this.InvokeAsync("Poll", new object[] {
                        webServiceToken}, this.PollOperationCompleted, userState);
        }
        
        private void OnPollOperationCompleted(object arg) {
            if ((this.PollCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PollCompleted(this, new PollCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/Poll2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn Poll2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, out LicenseType licenseStatus, out bool partnerListChanged, out bool emailVerified, out LicenseType[] availableUpdates) {
            object[] results = this.Invoke("Poll2", new object[] {
                        version,
                        webServiceToken});
            licenseStatus = ((LicenseType)(results[1]));
            partnerListChanged = ((bool)(results[2]));
            emailVerified = ((bool)(results[3]));
            availableUpdates = ((LicenseType[])(results[4]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void Poll2Async(CallerVersion version, byte[] webServiceToken) {
            this.Poll2Async(version, webServiceToken, null);
        }
        
        public void Poll2Async(CallerVersion version, byte[] webServiceToken, object userState) {
            if ((this.Poll2OperationCompleted == null)) {
                this.Poll2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnPoll2OperationCompleted);
            }
            this.InvokeAsync("Poll2", new object[] {
                        version,
                        webServiceToken}, this.Poll2OperationCompleted, userState);
        }
        
        private void OnPoll2OperationCompleted(object arg) {
            if ((this.Poll2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Poll2Completed(this, new Poll2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/ChangeLicense2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn ChangeLicense2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, LicenseType currentLicenseStatus, LicenseType desiredLicenseStatus, out string message) {
            object[] results = this.Invoke("ChangeLicense2", new object[] {
                        version,
                        webServiceToken,
                        currentLicenseStatus,
                        desiredLicenseStatus});
            message = ((string)(results[1]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void ChangeLicense2Async(CallerVersion version, byte[] webServiceToken, LicenseType currentLicenseStatus, LicenseType desiredLicenseStatus) {
            this.ChangeLicense2Async(version, webServiceToken, currentLicenseStatus, desiredLicenseStatus, null);
        }
        
        public void ChangeLicense2Async(CallerVersion version, byte[] webServiceToken, LicenseType currentLicenseStatus, LicenseType desiredLicenseStatus, object userState) {
            if ((this.ChangeLicense2OperationCompleted == null)) {
                this.ChangeLicense2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangeLicense2OperationCompleted);
            }
            this.InvokeAsync("ChangeLicense2", new object[] {
                        version,
                        webServiceToken,
                        currentLicenseStatus,
                        desiredLicenseStatus}, this.ChangeLicense2OperationCompleted, userState);
        }
        
        private void OnChangeLicense2OperationCompleted(object arg) {
            if ((this.ChangeLicense2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangeLicense2Completed(this, new ChangeLicense2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/CheckForUpdate", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckForUpdate(uint currentMajor, uint currentMinor, out uint availableMajor, out uint availableMinor, out bool isUpdateMandatory, out string downloadURL) {
            object[] results = this.Invoke("CheckForUpdate", new object[] {
                        currentMajor,
                        currentMinor});
            availableMajor = ((uint)(results[1]));
            availableMinor = ((uint)(results[2]));
            isUpdateMandatory = ((bool)(results[3]));
            downloadURL = ((string)(results[4]));
            return ((bool)(results[0]));
        }
        
        public void CheckForUpdateAsync(uint currentMajor, uint currentMinor) {
            this.CheckForUpdateAsync(currentMajor, currentMinor, null);
        }
        
        public void CheckForUpdateAsync(uint currentMajor, uint currentMinor, object userState) {
            if ((this.CheckForUpdateOperationCompleted == null)) {
                this.CheckForUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckForUpdateOperationCompleted);
            }
            this.InvokeAsync("CheckForUpdate", new object[] {
                        currentMajor,
                        currentMinor}, this.CheckForUpdateOperationCompleted, userState);
        }
        
        private void OnCheckForUpdateOperationCompleted(object arg) {
            if ((this.CheckForUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckForUpdateCompleted(this, new CheckForUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/ServiceStatus", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ServiceStatus(out string requestip, out string location, out string dbuser, out string dbsource, out string connectionResult) {
            object[] results = this.Invoke("ServiceStatus", new object[0]);
            requestip = ((string)(results[1]));
            location = ((string)(results[2]));
            dbuser = ((string)(results[3]));
            dbsource = ((string)(results[4]));
            connectionResult = ((string)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void ServiceStatusAsync() {
            this.ServiceStatusAsync(null);
        }
        
        public void ServiceStatusAsync(object userState) {
            if ((this.ServiceStatusOperationCompleted == null)) {
                this.ServiceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnServiceStatusOperationCompleted);
            }
            this.InvokeAsync("ServiceStatus", new object[0], this.ServiceStatusOperationCompleted, userState);
        }
        
        private void OnServiceStatusOperationCompleted(object arg) {
            if ((this.ServiceStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ServiceStatusCompleted(this, new ServiceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/RestoreComplete", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn RestoreComplete([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb) {
            object[] results = this.Invoke("RestoreComplete", new object[] {
                        webServiceToken,
                        remotePartnershipId,
                        isInviter,
                        numberOfFiles,
                        totalRestoreSizeKb});
            return ((ServiceReturn)(results[0]));
        }
        
        public void RestoreCompleteAsync(byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb) {
            this.RestoreCompleteAsync(webServiceToken, remotePartnershipId, isInviter, numberOfFiles, totalRestoreSizeKb, null);
        }
        
        public void RestoreCompleteAsync(byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb, object userState) {
            if ((this.RestoreCompleteOperationCompleted == null)) {
                this.RestoreCompleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRestoreCompleteOperationCompleted);
            }
            this.InvokeAsync("RestoreComplete", new object[] {
                        webServiceToken,
                        remotePartnershipId,
                        isInviter,
                        numberOfFiles,
                        totalRestoreSizeKb}, this.RestoreCompleteOperationCompleted, userState);
        }
        
        private void OnRestoreCompleteOperationCompleted(object arg) {
            if ((this.RestoreCompleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RestoreCompleteCompleted(this, new RestoreCompleteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/GetServerLocation2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn GetServerLocation2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, ServerType serverType, out string serverDomain, out string serverUrl, out UserAtEndpoint user, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] keyServerAuthentication, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] vectorServerAuthentication) {
            object[] results = this.Invoke("GetServerLocation2", new object[] {
                        version,
                        webServiceToken,
                        serverType});
            serverDomain = ((string)(results[1]));
            serverUrl = ((string)(results[2]));
            user = ((UserAtEndpoint)(results[3]));
            keyServerAuthentication = ((byte[])(results[4]));
            vectorServerAuthentication = ((byte[])(results[5]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void GetServerLocation2Async(CallerVersion version, byte[] webServiceToken, ServerType serverType) {
            this.GetServerLocation2Async(version, webServiceToken, serverType, null);
        }
        
        public void GetServerLocation2Async(CallerVersion version, byte[] webServiceToken, ServerType serverType, object userState) {
            if ((this.GetServerLocation2OperationCompleted == null)) {
                this.GetServerLocation2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerLocation2OperationCompleted);
            }
            this.InvokeAsync("GetServerLocation2", new object[] {
                        version,
                        webServiceToken,
                        serverType}, this.GetServerLocation2OperationCompleted, userState);
        }
        
        private void OnGetServerLocation2OperationCompleted(object arg) {
            if ((this.GetServerLocation2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerLocation2Completed(this, new GetServerLocation2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/AddMessage2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn AddMessage2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId) {
            object[] results = this.Invoke("AddMessage2", new object[] {
                        version,
                        webServiceToken,
                        messageType,
                        title,
                        body,
                        partnerId});
            return ((ServiceReturn)(results[0]));
        }
        
        public void AddMessage2Async(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId) {
            this.AddMessage2Async(version, webServiceToken, messageType, title, body, partnerId, null);
        }
        
        public void AddMessage2Async(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId, object userState) {
            if ((this.AddMessage2OperationCompleted == null)) {
                this.AddMessage2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddMessage2OperationCompleted);
            }
            this.InvokeAsync("AddMessage2", new object[] {
                        version,
                        webServiceToken,
                        messageType,
                        title,
                        body,
                        partnerId}, this.AddMessage2OperationCompleted, userState);
        }
        
        private void OnAddMessage2OperationCompleted(object arg) {
            if ((this.AddMessage2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddMessage2Completed(this, new AddMessage2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/AlterMessage2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn AlterMessage2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId, Visibility visibility) {
            object[] results = this.Invoke("AlterMessage2", new object[] {
                        version,
                        webServiceToken,
                        messageType,
                        title,
                        body,
                        partnerId,
                        visibility});
            return ((ServiceReturn)(results[0]));
        }
        
        public void AlterMessage2Async(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId, Visibility visibility) {
            this.AlterMessage2Async(version, webServiceToken, messageType, title, body, partnerId, visibility, null);
        }
        
        public void AlterMessage2Async(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId, Visibility visibility, object userState) {
            if ((this.AlterMessage2OperationCompleted == null)) {
                this.AlterMessage2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnAlterMessage2OperationCompleted);
            }
            this.InvokeAsync("AlterMessage2", new object[] {
                        version,
                        webServiceToken,
                        messageType,
                        title,
                        body,
                        partnerId,
                        visibility}, this.AlterMessage2OperationCompleted, userState);
        }
        
        private void OnAlterMessage2OperationCompleted(object arg) {
            if ((this.AlterMessage2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AlterMessage2Completed(this, new AlterMessage2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/RemoteRestoreComplete2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn RemoteRestoreComplete2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb) {
            object[] results = this.Invoke("RemoteRestoreComplete2", new object[] {
                        version,
                        webServiceToken,
                        remotePartnershipId,
                        isInviter,
                        numberOfFiles,
                        totalRestoreSizeKb});
            return ((ServiceReturn)(results[0]));
        }
        
        public void RemoteRestoreComplete2Async(CallerVersion version, byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb) {
            this.RemoteRestoreComplete2Async(version, webServiceToken, remotePartnershipId, isInviter, numberOfFiles, totalRestoreSizeKb, null);
        }
        
        public void RemoteRestoreComplete2Async(CallerVersion version, byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb, object userState) {
            if ((this.RemoteRestoreComplete2OperationCompleted == null)) {
                this.RemoteRestoreComplete2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteRestoreComplete2OperationCompleted);
            }
            this.InvokeAsync("RemoteRestoreComplete2", new object[] {
                        version,
                        webServiceToken,
                        remotePartnershipId,
                        isInviter,
                        numberOfFiles,
                        totalRestoreSizeKb}, this.RemoteRestoreComplete2OperationCompleted, userState);
        }
        
        private void OnRemoteRestoreComplete2OperationCompleted(object arg) {
            if ((this.RemoteRestoreComplete2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteRestoreComplete2Completed(this, new RemoteRestoreComplete2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/LocalRestoreComplete2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn LocalRestoreComplete2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int numberOfFiles, long totalRestoreSizeKb) {
            object[] results = this.Invoke("LocalRestoreComplete2", new object[] {
                        version,
                        webServiceToken,
                        numberOfFiles,
                        totalRestoreSizeKb});
            return ((ServiceReturn)(results[0]));
        }
        
        public void LocalRestoreComplete2Async(CallerVersion version, byte[] webServiceToken, int numberOfFiles, long totalRestoreSizeKb) {
            this.LocalRestoreComplete2Async(version, webServiceToken, numberOfFiles, totalRestoreSizeKb, null);
        }
        
        public void LocalRestoreComplete2Async(CallerVersion version, byte[] webServiceToken, int numberOfFiles, long totalRestoreSizeKb, object userState) {
            if ((this.LocalRestoreComplete2OperationCompleted == null)) {
                this.LocalRestoreComplete2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLocalRestoreComplete2OperationCompleted);
            }
            this.InvokeAsync("LocalRestoreComplete2", new object[] {
                        version,
                        webServiceToken,
                        numberOfFiles,
                        totalRestoreSizeKb}, this.LocalRestoreComplete2OperationCompleted, userState);
        }
        
        private void OnLocalRestoreComplete2OperationCompleted(object arg) {
            if ((this.LocalRestoreComplete2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LocalRestoreComplete2Completed(this, new LocalRestoreComplete2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/GetEndpoints2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn GetEndpoints2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, out EndpointDetail[] listEndpoints, out int currentEndpointId) {
            object[] results = this.Invoke("GetEndpoints2", new object[] {
                        version,
                        webServiceToken});
            listEndpoints = ((EndpointDetail[])(results[1]));
            currentEndpointId = ((int)(results[2]));
            return ((ServiceReturn)(results[0]));
        }
        
        public void GetEndpoints2Async(CallerVersion version, byte[] webServiceToken) {
            this.GetEndpoints2Async(version, webServiceToken, null);
        }
        
        public void GetEndpoints2Async(CallerVersion version, byte[] webServiceToken, object userState) {
            if ((this.GetEndpoints2OperationCompleted == null)) {
                this.GetEndpoints2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEndpoints2OperationCompleted);
            }
            this.InvokeAsync("GetEndpoints2", new object[] {
                        version,
                        webServiceToken}, this.GetEndpoints2OperationCompleted, userState);
        }
        
        private void OnGetEndpoints2OperationCompleted(object arg) {
            if ((this.GetEndpoints2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEndpoints2Completed(this, new GetEndpoints2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/DeleteEndpoint2", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServiceReturn DeleteEndpoint2(CallerVersion version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] webServiceToken, int deleteableEndpointId) {
            object[] results = this.Invoke("DeleteEndpoint2", new object[] {
                        version,
                        webServiceToken,
                        deleteableEndpointId});
            return ((ServiceReturn)(results[0]));
        }
        
        public void DeleteEndpoint2Async(CallerVersion version, byte[] webServiceToken, int deleteableEndpointId) {
            this.DeleteEndpoint2Async(version, webServiceToken, deleteableEndpointId, null);
        }
        
        public void DeleteEndpoint2Async(CallerVersion version, byte[] webServiceToken, int deleteableEndpointId, object userState) {
            if ((this.DeleteEndpoint2OperationCompleted == null)) {
                this.DeleteEndpoint2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteEndpoint2OperationCompleted);
            }
            this.InvokeAsync("DeleteEndpoint2", new object[] {
                        version,
                        webServiceToken,
                        deleteableEndpointId}, this.DeleteEndpoint2OperationCompleted, userState);
        }
        
        private void OnDeleteEndpoint2OperationCompleted(object arg) {
            if ((this.DeleteEndpoint2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteEndpoint2Completed(this, new DeleteEndpoint2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.zalmelia.example/ZalmeliaWebService/ComponentStatus", RequestNamespace="http://www.zalmelia.example/ZalmeliaWebService", ResponseNamespace="http://www.zalmelia.example/ZalmeliaWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ComponentStatus(string item, out string status, out long metric) {
            object[] results = this.Invoke("ComponentStatus", new object[] {
                        item});
            status = ((string)(results[1]));
            metric = ((long)(results[2]));
            return ((bool)(results[0]));
        }
        
        public void ComponentStatusAsync(string item) {
            this.ComponentStatusAsync(item, null);
        }
        
        public void ComponentStatusAsync(string item, object userState) {
            if ((this.ComponentStatusOperationCompleted == null)) {
                this.ComponentStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnComponentStatusOperationCompleted);
            }
            this.InvokeAsync("ComponentStatus", new object[] {
                        item}, this.ComponentStatusOperationCompleted, userState);
        }
        
        private void OnComponentStatusOperationCompleted(object arg) {
            if ((this.ComponentStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ComponentStatusCompleted(this, new ComponentStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
