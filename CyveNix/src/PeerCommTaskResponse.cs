using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyveNix
{
    /// <summary>
    /// Class representing a response to a control request (performBackup / performRestore) made via peer comms protocol.
    /// </summary>
    /// <remarks>
    /// Serializable for comms over Skype
    /// </remarks>
    [Serializable()]
    public class PeerCommTaskResponse
    {
        private StartPeerTaskResult _result;

        /// <summary>
        /// Constructor
        /// </summary>
        public PeerCommTaskResponse(StartPeerTaskResult result)
        {
            _result = result;
        }

        /// <summary>
        /// Serialize taskResponse to a byte array
        /// </summary>
        /// <param name="taskResponse">PeerCommTaskResponse to serialize binary</param>
        /// <returns>Byte array buffer</returns>
        public static byte[] ToByteArray(PeerCommTaskResponse taskResponse)
        {
            byte[] buffer = null;

            // Serialize
            using (MemoryStream memStream = new MemoryStream())
            {
                // The Binder check applies only when reading. Writing puts out whatever the object
                // graph holds.
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Serialize(memStream, taskResponse);

                // Convert to byte array
                memStream.Seek(0, SeekOrigin.Begin);
                buffer = new byte[memStream.Length];
                memStream.Read(buffer, 0, (int)memStream.Length);
            }

            return buffer;
        }

        /// <summary>
        /// Deserialise byte array buffer to a PeerCommTaskResponse
        /// </summary>
        /// <param name="array">Serialized PeerCommTaskResponse (binary)</param>
        /// <returns>Deserialized PeerCommTaskResponse</returns>
        public static PeerCommTaskResponse FromByteArray(byte[] array)
        {
            PeerCommTaskResponse taskResponse = null;

            // Deserialize
            using (MemoryStream memStream = new MemoryStream(array))
            {
                BinaryFormatter binFormatter = new BinaryFormatter();
                // The StartPeerTaskResult field's type is also written into the stream, so it must
                // be allowed beside the outer class. Any new custom field type needs adding here
                // too.
                binFormatter.Binder = new PeerCommMessageBinder(typeof(PeerCommTaskResponse), typeof(StartPeerTaskResult));
                // A message whose root object is a bare StartPeerTaskResult passes the binder, but
                // this cast then throws InvalidCastException.
                taskResponse = (PeerCommTaskResponse)binFormatter.Deserialize(memStream);
            }

            return taskResponse;
        }

        /// <summary>
        /// Get result of request
        /// </summary>
        public StartPeerTaskResult Result
        {
            get { return _result; }
        }
    }
}
