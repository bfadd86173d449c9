using System;
using System.Resources;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

using CyveNix.Properties;

namespace CyveNix
{
    /// <summary>Exception indicating a networking failure in peer communicator code.</summary>
    /// <seealso cref="PeerCommFailureReason"/>
    [Serializable]
    public class PeerCommException : Exception, ISerializable
    {
        /// <summary>Construct exception with default message and no error code.</summary>
        public PeerCommException() : this(PeerCommFailureReason.Unknown, null, null) { }
        /// <summary>Construct exception with the specified message and no error code.</summary>
        public PeerCommException(string message) : this(PeerCommFailureReason.Unknown, message, null) { }
        /// <summary>
        /// Construct exception with the specified message and inner exception, but no error code.
        /// </summary>
        public PeerCommException(string message, Exception innerException) : this(PeerCommFailureReason.Unknown, message, innerException) { }
        /// <summary>Construct exception with the specified error code and message.</summary>
        public PeerCommException(PeerCommFailureReason reason, string message) : this(reason, message, null) { }
        /// <summary>Construct exception with the specified error code, message, and inner exception.</summary>
        public PeerCommException(PeerCommFailureReason reason, string message, Exception innerException) : base(message, innerException) { _reason = reason; }

        /// <summary>Constructor used when deserializing exception (required for a complete implementation).</summary>
        [SecurityPermission(SecurityAction.Demand, Unrestricted = true)]
        protected PeerCommException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null) { _reason = PeerCommFailureReason.Unknown; return; }
            // The reason is read back as an Int32 under the same name written in GetObjectData;
            // changing the name or the stored type breaks reading previously serialized
            // exceptions.
            _reason = (PeerCommFailureReason)info.GetInt32(ReasonSerializeName);
        }

        /// <summary>Initialize serialization info (required for a complete implementation).</summary>
        [SecurityPermission(SecurityAction.Demand, Unrestricted = true)]
        override public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                // Base data must be written so the base deserializing constructor can restore
                // message and inner exception.
                base.GetObjectData(info, context);
                // Stored as int so the value survives independently of the enum's serialized form;
                // this must stay paired with the read in the deserializing constructor.
                info.AddValue(ReasonSerializeName, (int)_reason);
            }
        }

        /// <summary>Retrieve failure reason code.</summary>
        public PeerCommFailureReason Reason { get { return _reason; } }

        /// <summary>Translate the enumerated reason code to a user-friendly localized string.</summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static String GetLocalizedReason(Exception ex)
        {
            String s = null;
            PeerCommFailureReason failReason = PeerCommFailureReason.Unknown;
            try
            {
                if (ex != null)
                {
                    // Only a PeerCommException carries a reason; any other exception, or null, is
                    // reported as Unknown.
                    PeerCommException pce = ex as PeerCommException;
                    if (pce != null)
                        failReason = pce.Reason;
                }
                ResourceManager rm = Resources.ResourceManager;
                // The resource key is built from the enum name, e.g.
                // PeerCommFailureReason_PeerConnectTimeout, so renaming an enum member orphans its
                // localized text.
                String resName = rm.GetString(String.Format(CultureInfo.InvariantCulture, "PeerCommFailureReason_{0}", failReason));
                // A missing resource falls back to the numeric code in parentheses, e.g. "(7)" for
                // a reason with value 7.
                if (resName == null)
                    resName = "({0})";
                // Each resource string may contain {0}, which receives the numeric reason code; a
                // stray brace in a resource throws here and ends in the catch.
                s = String.Format(CultureInfo.CurrentCulture, resName, (Int32)failReason);
            }
            catch
            {
                // Any failure, including a missing resource assembly or a bad format string,
                // yields an empty string rather than an exception, so callers must tolerate an
                // empty message.
                s = String.Empty;
            }
            return s;
        }

        /// <summary>Create a communicator reason code from a status code.</summary>
        public static PeerCommFailureReason ReasonFromPeerConnectionStatus(IComm.ICommPeer.PeerConnectionStatus status)
        {
            PeerCommFailureReason r;
            switch (status)
            {
                case IComm.ICommPeer.PeerConnectionStatus.Refused:
                    r = PeerCommFailureReason.PeerConnectRefused;
                    break;
                case IComm.ICommPeer.PeerConnectionStatus.Timeout:
                    r = PeerCommFailureReason.PeerConnectTimeout;
                    break;
                case IComm.ICommPeer.PeerConnectionStatus.Invalid:
                // Invalid and Error are treated alike because neither allows a connection to be
                // attempted.
                case IComm.ICommPeer.PeerConnectionStatus.Error:
                    r = PeerCommFailureReason.PeerConnectNotPossible;
                    break;
                // Every status not listed, including values added to the status enum later, maps
                // to PeerConnectOther.
                default:
                    r = PeerCommFailureReason.PeerConnectOther;
                    break;
            }
            // Each mapping is logged at Debug severity so the original status can be traced after
            // it has been collapsed into a reason.
            ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug, String.Format(CultureInfo.InvariantCulture, "ReasonFromPeerConnectionStatus: {0} -> {1}", status, r));
            return r;
        }

        /// <summary>Create a communicator reason code from a transmit result code.</summary>
        public static PeerCommFailureReason ReasonFromTXResult(IComm.ICommCtrlMsg.TxResult result)
        {
            PeerCommFailureReason r;
            switch (result)
            {
                case IComm.ICommCtrlMsg.TxResult.TxTimeout:
                    r = PeerCommFailureReason.MessageTXTimeout;
                    break;
                // Only a timeout is distinguished; every other transmit result maps to
                // MessageTXOther.
                default:
                    r = PeerCommFailureReason.MessageTXOther;
                    break;
            }
            ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug, String.Format(CultureInfo.InvariantCulture, "ReasonFromTXResult: {0} -> {1}", result, r));
            return r;
        }

        /// <summary>Create a communicator reason code from a receive result code.</summary>
        public static PeerCommFailureReason ReasonFromRXResult(IComm.ICommCtrlMsg.RxResult result)
        {
            PeerCommFailureReason r;
            switch (result)
            {
                case IComm.ICommCtrlMsg.RxResult.RxTimeout:
                    r = PeerCommFailureReason.MessageRXTimeout;
                    break;
                case IComm.ICommCtrlMsg.RxResult.InvalidRspType:
                    r = PeerCommFailureReason.MessageRXInvalid;
                    break;
                // Results other than a timeout or an invalid response type map to MessageRXOther.
                default:
                    r = PeerCommFailureReason.MessageRXOther;
                    break;
            }
            ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug, String.Format(CultureInfo.InvariantCulture, "ReasonFromRXResult: {0} -> {1}", result, r));
            return r;
        }

        #region private data
        /// <summary>
        /// Serialization key for the reason; changing it makes older serialized data unreadable.
        /// </summary>
        const string ReasonSerializeName = "PeerCommFailureReason";
        PeerCommFailureReason _reason;
        #endregion
    }
}
