using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyveNix
{
    /// <summary>
    /// Class representing a response to a status request made via peer comms protocol.
    /// </summary>
    /// <remarks>
    /// Serializable for comms over Skype
    /// </remarks>
    [Serializable()]
    public class PeerCommStatusMessage
    {
        private Int64 _userSpaceUsed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userSpaceUsed">Amount of userspace (in bytes) used by partner</param>
        public PeerCommStatusMessage(Int64 userSpaceUsed)
        {
            _userSpaceUsed = userSpaceUsed;
        }

        /// <summary>
        /// Serialize statusMessage to a byte array
        /// </summary>
        /// <param name="statusMessage">PeerCommStatusMessage to serialize binary</param>
        /// <returns>Byte array buffer</returns>
        public static byte[] ToByteArray(PeerCommStatusMessage statusMessage)
        {
            byte[] buffer = null;

            // Serialize
            using (MemoryStream memStream = new MemoryStream())
            {
                // The Binder check applies only when reading. Writing puts out whatever the object
                // graph holds.
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Serialize(memStream, statusMessage);

                // Convert to byte array
                memStream.Seek(0, SeekOrigin.Begin);
                // The buffer is sized to the whole stream, so one Read copies the full message.
                buffer = new byte[memStream.Length];
                memStream.Read(buffer, 0, (int)memStream.Length);
            }

            return buffer;
        }

        /// <summary>
        /// Deserialise byte array buffer to a PeerCommStatusMessage
        /// </summary>
        /// <param name="array">Serialized PeerCommStatusMessage (binary)</param>
        /// <returns>Deserialized PeerCommStatusMessage</returns>
        public static PeerCommStatusMessage FromByteArray(byte[] array)
        {
            PeerCommStatusMessage statusMessage = null;

            // Deserialize
            using (MemoryStream memStream = new MemoryStream(array))
            {
                BinaryFormatter binFormatter = new BinaryFormatter();
                // Only this class is allowed. Any custom type added as a field must also be listed
                // here, or FromByteArray throws SerializationException.
                binFormatter.Binder = new PeerCommMessageBinder(typeof(PeerCommStatusMessage));
                // A null array throws ArgumentNullException from MemoryStream. An empty or
                // truncated array throws SerializationException from Deserialize.
                statusMessage = (PeerCommStatusMessage)binFormatter.Deserialize(memStream);
            }

            return statusMessage;
        }

        /// <summary>
        /// Get userSpaceUsed (bytes)
        /// </summary>
        public System.Int64 UserSpaceUsed
        {
            get { return _userSpaceUsed; }
        }
    }
}
