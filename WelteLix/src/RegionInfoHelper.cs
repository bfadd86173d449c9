using System;
using System.Collections.Generic;
using System.Globalization;

namespace WelteLix
{
    /// <summary>
    /// Lists the countries (regions) known to the runtime, for the country picker.
    /// </summary>
    public static class RegionInfoHelper
    {
        /// <summary>
        /// Returns one RegionInfo per two-letter ISO region, from the specific cultures, sorted by
        /// display name.
        /// </summary>
        public static List<RegionInfo> GetAllRegions()
        {
            Dictionary<string, RegionInfo> regions = new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    RegionInfo region = new RegionInfo(culture.Name);
                    if (region.TwoLetterISORegionName.Length == 2 && !regions.ContainsKey(region.TwoLetterISORegionName))
                    {
                        regions.Add(region.TwoLetterISORegionName, region);
                    }
                }
                catch (ArgumentException)
                {
                    // Cultures without a region (e.g. invariant or neutral ones) are skipped.
                }
            }
            List<RegionInfo> list = new List<RegionInfo>(regions.Values);
            list.Sort(delegate(RegionInfo a, RegionInfo b) { return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture); });
            return list;
        }
    }
}
