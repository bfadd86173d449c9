using System;
using System.Runtime.Serialization;

namespace ElvaTor
{
    /// <summary>
    /// The product's own exception; Category tells the kind of failure (comms, fatal, file skipped).
    /// </summary>
    [Serializable]
    public class ZalmeliaException : Exception
    {
        public enum Type
        {
            FatalError = 0,
            Fatal = FatalError,
            Comms = 1,
            Communications = Comms,
            NetComms = Comms,
            FileSkipped = 2
        }

        private Type m_Category = Type.FatalError;

        public ZalmeliaException() : base() { }
        public ZalmeliaException(string message) : base(message) { }
        public ZalmeliaException(string message, Exception innerException) : base(message, innerException) { }
        public ZalmeliaException(string message, Type category, Exception innerException) : base(message, innerException)
        {
            m_Category = category;
        }
        protected ZalmeliaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            m_Category = (Type)info.GetInt32("Category");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Category", (int)m_Category);
        }

        public Type Category
        {
            get { return m_Category; }
        }

        /// <summary>
        /// True when the exception or one of its inner exceptions is a comms ZalmeliaException.
        /// </summary>
        public static bool ContainsCommsException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                ZalmeliaException ze = e as ZalmeliaException;
                if (ze != null && ze.Category == Type.Comms)
                    return true;
            }
            return false;
        }
    }
}
