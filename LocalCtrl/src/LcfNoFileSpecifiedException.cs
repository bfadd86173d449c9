using System;

namespace LocalCtrl
{
    [Serializable]
    public class LcfNoFileSpecifiedException : Exception
    {
        public LcfNoFileSpecifiedException(string message) : base(message)
        {
        }
    }
}
