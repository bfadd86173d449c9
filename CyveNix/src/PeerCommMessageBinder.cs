using System;
using System.Runtime.Serialization;

namespace CyveNix
{
    /// <summary>
    /// Restricts deserialization of peer comms messages to the expected types.
    /// </summary>
    internal sealed class PeerCommMessageBinder : SerializationBinder
    {
        /// <summary>
        /// Kept exactly as passed in. An empty list rejects every type.
        /// </summary>
        private readonly Type[] _allowedTypes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="allowedTypes">Types that may appear in the message</param>
        public PeerCommMessageBinder(params Type[] allowedTypes)
        {
            _allowedTypes = allowedTypes;
        }

        /// <summary>
        /// Resolve a serialized type name to one of the allowed types
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type allowedType in _allowedTypes)
            {
                // Matches on the full type name only and ignores assemblyName, so the same type
                // from another assembly build still binds.
                if (allowedType.FullName == typeName)
                {
                    return allowedType;
                }
            }

            // Any type not on the list aborts the whole deserialization, not just one field.
            throw new SerializationException("Unexpected type in peer comms message: " + typeName);
        }
    }
}
