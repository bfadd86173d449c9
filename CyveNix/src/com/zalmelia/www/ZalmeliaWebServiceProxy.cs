namespace CyveNix.com.zalmelia.www {
    using Environment = TorriDex.ServicePublics.Environment;
    
    
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    public enum FeedbackType {
        Error,
        Uninstall,
    }
    
    public interface IZalmeliaWebServices {
        bool Login2(CallerVersion version, string userEmailAddress, CommsId[] existing_userCommsIds, byte[] passwordHash, Environment userEnvironment, bool areEncryptionKeysWanted, ushort encryptionKeyLength, out byte[] webServiceToken, out byte[] encryptionKey, out byte[] encryptionVector, out CommsIdAndIdent[] supported_userCommsIds);
        bool CreateAccount2(CallerVersion version, string userEmailAddress, byte[] passwordHash, string passwordQ, string passwordA, string firstName, string lastName, string country, bool wantsEmail, bool wantsActivityRecording, byte[] securitySignature, out ErrorFieldReasonPair[] listErrors);
        bool SendFeedback2(CallerVersion version, string feedback, FeedbackType typeOfFeedback, string originatingEmailAddress);
        bool CheckForUpdate(uint currentMajor, uint currentMinor, out uint availableMajor, out uint availableMinor, out bool isUpdateMandatory, out string downloadURL);
        ServiceReturn InvitePartner2(CallerVersion version, byte[] webServiceToken, CommsId userCommsId, CommsId partnerCommsId, string partnerEmail, string partnerName, long sendQuotaRequested, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, out PartnerStatus status, out int partnershipId);
        ServiceReturn Poll2(CallerVersion version, byte[] webServiceToken, out LicenseType licenseStatus, out bool partnerListChanged, out bool emailVerified, out LicenseType[] availableUpdates);
        ServiceReturn PartnerStatus2(CallerVersion version, byte[] webServiceToken, out PartnerInfo2[] listPartners, out bool emailVerified);
        ServiceReturn UpdateInviterPartner2(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum receivePermissionGranted, long receiveQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, out CommsIdent inviteeCommsIdent, out CommsIdent inviterCommsIdent, out PartnerStatus status);
        ServiceReturn UpdateInviteePartner2(CallerVersion version, byte[] webServiceToken, string partnerEmail, string partnerName, PermissionEnum sendPermissionGranted, long sendQuotaGranted, int partnershipId, bool isSendActive, bool isReceiveActive, Priority priority, out CommsIdent inviteeCommsIdent, out CommsIdent inviterCommsIdent, out PartnerStatus status);
        ServiceReturn LocalBackupComplete2(CallerVersion version, byte[] webServiceToken, ActivityDetail detail);
        ServiceReturn LocalRestoreComplete2(CallerVersion version, byte[] webServiceToken, int numberOfFiles, long totalRestoreSizeKb);
        ServiceReturn RemoteBackupComplete2(CallerVersion version, byte[] webServiceToken, int partnershipId, bool isInviter, ActivityDetail detail);
        ServiceReturn RemoteRestoreComplete2(CallerVersion version, byte[] webServiceToken, int remotePartnershipId, bool isInviter, int numberOfFiles, long totalRestoreSizeKb);
        ServiceReturn AddMessage2(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId);
        ServiceReturn AlterMessage2(CallerVersion version, byte[] webServiceToken, MessageType messageType, string title, string body, int partnerId, Visibility visibility);
        ServiceReturn IssueSiteAccessToken2(CallerVersion version, byte[] webServiceToken, SiteActionType action, out string pagePath);
        ServiceReturn SendEmail2(CallerVersion version, byte[] webServiceToken, string fromEmail, string toEmail, string subject, string body, out string message);
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    public enum LicenseType {
        Free,
        Pro,
        NFRPro,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    public enum MessageType {
        Error,
        Warning,
        Informational,
    }
    
    
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    public enum ServerType {
        xmpp,
        turn,
        stun,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    public enum ServiceReturn {
        Success,
        ExpiredToken,
        InvalidToken,
        Blocked,
        Informational,
        Error,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    public enum SiteActionType {
        unassigned,
        account,
        buy,
        licenses,
        orders,
        support,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zalmelia.com/ZalmeliaWebService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    public enum Visibility {
        Current,
        Deleted,
        Withdrawn,
        Generated,
    }
}
