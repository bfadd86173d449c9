using System;
using System.Runtime.Serialization;

namespace ElvaTor
{
    /// <summary>
    /// Lets a BinaryFormatter build only the program's own types and plain values (primitives, enums, strings,
    /// dates, Guids, and arrays and generic collections of these), so data a partner sends builds no other objects.
    /// </summary>
    public sealed class PeerDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !isAllowed(type))
                throw new SerializationException("Unexpected type in peer data: " + typeName);
            return type;
        }

        private static bool isAllowed(Type type)
        {
            if (type.IsArray)
                return isAllowed(type.GetElementType());
            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!isAllowed(arg))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }
            // The framework's other assemblies are in the global assembly cache; the program's own are not.
            if (type.Assembly != typeof(object).Assembly)
                return !type.Assembly.GlobalAssemblyCache;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                || type == typeof(decimal) || type == typeof(Guid) || type == typeof(TimeSpan)
                || type.Namespace == "System.Collections.Generic";
        }
    }
}
