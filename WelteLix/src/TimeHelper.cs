using System;

namespace WelteLix
{
    /// <summary>
    /// Time spans used as lock and wait timeouts.
    /// </summary>
    public static class TimeHelper
    {
        /// <summary>Six minutes in milliseconds (360000).</summary>
        public const int SixMinutesInMS = 6 * 60 * 1000;
    }
}
