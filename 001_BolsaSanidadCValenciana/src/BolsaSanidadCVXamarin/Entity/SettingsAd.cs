/*
 * Holds the per-page ad limits: each entry pairs a page name with its hourly interstitial cap.
 */
using System.Collections.Generic;

namespace BolsaSanidadCVXamarin.Entity
{
    public class SettingsAd
    {
        public List<PageNumTimes> PageNumTimes { get; set; } = new List<PageNumTimes>();
    }

    public class PageNumTimes
    {
        public string Page { get; set; }
        public int NumTimes { get; set; }
    }
}
