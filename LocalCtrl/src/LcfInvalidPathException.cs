using System;

namespace LocalCtrl
{
    [Serializable]
    public class LcfInvalidPathException : Exception
    {
        public LcfInvalidPathException(string message) : base(message)
        {
        }
    }
}
