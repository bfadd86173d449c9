using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyveNix {
    /// <summary>
    /// Represents a drive that has been detected.  This object
    /// will be serialized/deserialzed in a binary format and transmitted via network sockets.
    /// For this reason be very careful about changing the class;  the class cannot be changed
    /// unless both the peer and replica peer are changed at the same time!
    /// </summary>
    [Serializable]
    public class PeerCommDriveMessage {
        #region ctor
        /// <summary>
        /// Uses session 0, allows repair, sets backup sequence -1 and leaves the instance GUID
        /// empty.
        /// </summary>
        public PeerCommDriveMessage(string serial, string volumeLabel, char hintLetter) :
            this(serial, volumeLabel, hintLetter, 0, true, -1, Guid.Empty) {
        }

        public PeerCommDriveMessage(string serial, string volumeLabel, char hintLetter, ushort sessionId) :
            this(serial, volumeLabel, hintLetter, sessionId, true, -1, Guid.Empty) {
        }

        public PeerCommDriveMessage(
            string serial, 
            string volumeLabel, 
            char hintLetter, 
            ushort sessionId, 
            bool allowRepair,
            int backupSequence,
            Guid instanceGuid
            ) {
            // All state comes in through the constructor. After that, only SessionId and the two
            // index dates can be changed.
            _serial = serial;
            _volumeLabel = volumeLabel;
            _hintLetter = hintLetter;
            _sessionID = sessionId;
            _allowRepair = allowRepair;
            _backupSequence = backupSequence;
            _instanceGuid = instanceGuid;
        }
        #endregion ctor

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
                                                         "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                                                         "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public override string ToString() {
            // First build the text display as we would if we don't know the
            // drive letter, they we'll try to apply the drive letter to
            // decorate our return value

            // NOTE: it is possible that the serial or volume label values
            // has some bogus format characters;  I need to escape those right
            // now!
            string rslt = MiscHelper.GetSerialDisplayString(this.Serial);
            
            // try to build a better output
            try {
                // Only an ASCII letter is treated as a drive letter. Any other character keeps the
                // serial-only text.
                if ((this.HintLetter >= 'a' && this.HintLetter <= 'z') ||
                    (this.HintLetter >= 'A' && this.HintLetter <= 'Z')) {
                    // Builds a root path such as "E:\" for the hint letter.
                    string drive = String.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}:\", this.HintLetter);
                    // If this throws, the catch below falls back to the serial-only text.
                    rslt = MiscHelper.GetDriveDisplayString(
                        drive,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", VolumeLabel),
                        Serial, string.Empty);
                }
            } catch {
                // just use the old format
                rslt = MiscHelper.GetSerialDisplayString(this.Serial);
            }

            
            return rslt;
        }

        /// <summary>
        /// Converts a single drive object to a byte array.
        /// </summary>
        /// <param name="driveMessage">The drive to serialize</param>
        /// <returns>A byte array containing the serialized object</returns>
        public static byte[] ToByteArray(PeerCommDriveMessage driveMessage) {
            // Peers must agree on this layout. The instance is written with BinaryFormatter,
            // including the private field names.
            return DoSerialize(driveMessage);
        }

        /// <summary>
        /// Converts a list of drive messages to a byte array
        /// </summary>
        /// <param name="driveMessageList">The list of drive messages</param>
        /// <returns>A byte array of the serialized list</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
                                                         "CA1002:DoNotExposeGenericLists")]
        public static byte[] ToByteArray(List<PeerCommDriveMessage> driveMessageList) {
            return DoSerialize(driveMessageList);
        }

        /// <summary>
        /// Converts a byte array of a single drive to a drive message object
        /// </summary>
        /// <param name="array">The array containing the serialized drive</param>
        /// <returns>The deserialized drive</returns>
        public static PeerCommDriveMessage FromSingleMessageByteArray(byte[] array) {
            PeerCommDriveMessage rslt = null;
            // Reading uses the same binder as the list version, so the only types it accepts are
            // the ones listed in DriveMessageBinder.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(array)) {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                f.Binder = new DriveMessageBinder();
                // The cast throws if the bytes hold a list rather than a single message.
                rslt = (PeerCommDriveMessage)f.Deserialize(ms);
            }
            return rslt;
        }

        /// <summary>
        /// Converts a byte array of a list of drive messages into a list object
        /// </summary>
        /// <param name="array">Byte array containing the serialized list</param>
        /// <returns>The deserialized list</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
                                                         "CA1002:DoNotExposeGenericLists")]
        public static List<PeerCommDriveMessage> FromMessageListByteArray(byte[] array) {
            List<PeerCommDriveMessage> rslt = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(array)) {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                f.Binder = new DriveMessageBinder();
                // The cast throws if the bytes hold a single message rather than a list.
                rslt = (List<PeerCommDriveMessage>)f.Deserialize(ms);
            }
            return rslt;
        }

        #region public properties

        // v1 properties
        /// <summary>
        /// Drive volume serial number
        /// </summary>
        public string Serial {
            get { return _serial; }
        }

        /// <summary>
        /// Drive volume label
        /// </summary>
        public string VolumeLabel {
            get { return _volumeLabel; }
        }

        /// <summary>
        /// Drive letter where the volume is mounted
        /// </summary>
        public char HintLetter {
            get { return _hintLetter; }
        }

        /// <summary>
        /// This is the only settable v1 value, so a message can be given a new session ID after it
        /// is built.
        /// </summary>
        public ushort SessionId {
            get { return _sessionID; }
            set { _sessionID = value; }
        }

        // v2 properties
        public bool AllowRepair {
            get { return _allowRepair; }
        }

        public int BackupSequence {
            get { return _backupSequence; }
        }

        public Guid InstanceGuid {
            get { return _instanceGuid; }
        }

        // v3 properties
        public DateTime IndexLastModified {
            get { return _indexLastModified; }
            set { _indexLastModified = value; }
        }

        public DateTime IndexCreated {
            get { return _indexCreated; }
            set { _indexCreated = value; }
        }
        #endregion public properties


        #region serialization callbacks

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "sc")]
        [OnDeserializing]
        private void SetPostV1FieldDefaults(StreamingContext sc) {
            // OnDeserializing runs before field values are read. Data from an older peer that
            // lacks these optional fields keeps the defaults set here rather than the type's zero
            // values.
            _allowRepair = true; // default for allow repair is true to preserve existing behavior
            // An empty GUID means the instance is identified from the serial and volume label.
            _instanceGuid = Guid.Empty; // means fall back to instanceguid from 'serial' and 'volume'
            _indexLastModified = DateTime.MinValue; // this will get assigne the moment the drive comes in...
            _indexCreated = DateTime.MinValue;
        }

        [OnDeserialized]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "sc")]
        private void FixupAfterDeserialize(StreamingContext sc) {
            // not currently needed
        }
        #endregion serialization callbacks 

        #region private serialization helper methods

        /// <summary>
        /// Serializes an object into a byte array
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <returns>Array containing the serialized object</returns>
        private static byte[] DoSerialize(object o) {
            byte[] rslt = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                f.Serialize(ms, o);
                // Rewinds the stream so the whole serialized payload is copied from the start.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                rslt = new byte[ms.Length];
                ms.Read(rslt, 0, (int)ms.Length);
            }
            return rslt;
        }

        /// <summary>
        /// Restricts deserialization to the types that make up a drive message or a list of them
        /// </summary>
        private sealed class DriveMessageBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                string messageName = typeof(PeerCommDriveMessage).FullName;
                if (typeName == messageName) return typeof(PeerCommDriveMessage);
                if (typeName == messageName + "[]") return typeof(PeerCommDriveMessage[]);
                // A generic list names its element type with assembly details after the comma, so
                // only the prefix up to that comma is compared.
                if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[" + messageName + ",", StringComparison.Ordinal))
                    return typeof(List<PeerCommDriveMessage>);
                // Guid and DateTime are bound because the message fields use them.
                if (typeName == typeof(Guid).FullName) return typeof(Guid);
                if (typeName == typeof(DateTime).FullName) return typeof(DateTime);
                // Any other type stops deserialization with an exception.
                throw new SerializationException("Unexpected type in drive message: " + typeName);
            }
        }
        
        #endregion serialization helper methods

        #region private fields
        #region v1 fields
        /// <summary>
        /// Renaming or retyping these fields changes the wire format that both peers must share.
        /// </summary>
        private string _serial;
        private string _volumeLabel;
        private char _hintLetter;
        private ushort _sessionID;
        #endregion v1 fields
        #region PostV1 fields (OptionalField'd)

        #region v2 fields
        /// <summary>
        /// OptionalField lets data from an older version that lacks this field still deserialize.
        /// VersionAdded has to match the version in which the field first appeared.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        private bool _allowRepair;
        [OptionalField(VersionAdded = 2)]
        private int _backupSequence;
        [OptionalField(VersionAdded = 2)]
        private Guid _instanceGuid;
        [OptionalField(VersionAdded = 2)]
        private DateTime _indexLastModified;
        #endregion v2 fields

        #region v3 fields
        [OptionalField(VersionAdded = 3)]
        private DateTime _indexCreated;
        #endregion v3 fields

        #endregion PostV1 fields (OptionalField'd)
        #endregion private fields
    }
}
