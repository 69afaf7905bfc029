/*
 * Shows interstitial ads while capping how many appear for each page in each clock hour. One
 * shared instance loads an interstitial through the MTAdmob plugin and passes load failures on as
 * its AdLoadedError event. ShowAd reads the per-page limits from SettingsAdScrapper and keeps a
 * counter in Application.Current.Properties keyed by page and hour. It shows an ad only when the
 * limit has not been reached and one is already loaded, and it never loads one itself.
 */
using BolsaSanidadCVXamarin.Scraper;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MarcTron.Plugin;

namespace BolsaSanidadCVXamarin.Ad
{
    public class AdManager
    {
        /// <summary>
        /// Page name from the latest ShowAd call, used as part of the counter key.
        /// </summary>
        private string _page;
        public delegate void AdLoadEventHandler(object sender, EventArgs e);
        public event AdLoadEventHandler AdLoaded;
        public delegate void AdLoadErrorEventHandler(object sender, EventArgs e);
        public event AdLoadErrorEventHandler AdLoadedError;

        #region Singleton implementation
        /// <summary>
        /// Guards creation and Reset. The unlocked null check in Instance skips taking the lock
        /// once the instance exists.
        /// </summary>
        private static readonly object lockObject = new object();
        private static AdManager instance;

        private AdManager()
        {
            
        }

        /// <summary>
        /// Obtain the instance of class AdManager
        /// </summary>
        public static AdManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new AdManager();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Drops the shared instance so that the next read of Instance builds a new one. The old
        /// instance stops listening to the plugin, so the handlers attached to its events no
        /// longer run.
        /// </summary>
        public static void Reset()
        {
            lock (lockObject)
            {
                instance?.Unsubscribe();
                instance = null;
            }
        }

        /// <summary>
        /// Subscribes to the plugin's loaded, failure and reward events before asking for the load,
        /// so a loaded ad reaches AdLoaded and a failure during loading reaches AdLoadedError. The
        /// earlier subscriptions are dropped first, so each event is raised once.
        /// </summary>
        public void LoadAds()
        {
            Unsubscribe();
            CrossMTAdmob.Current.OnInterstitialLoaded += Current_OnInterstitialLoaded;
            CrossMTAdmob.Current.OnUserEarnedReward += Current_OnUserEarnedReward;
            CrossMTAdmob.Current.OnInterstitialFailedToLoad += Current_OnInterstitialFailedToLoad;
            CrossMTAdmob.Current.LoadInterstitial("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");
            
        }

        private void Unsubscribe()
        {
            CrossMTAdmob.Current.OnInterstitialLoaded -= Current_OnInterstitialLoaded;
            CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
            CrossMTAdmob.Current.OnInterstitialFailedToLoad -= Current_OnInterstitialFailedToLoad;
        }

        private void Current_OnInterstitialFailedToLoad(object sender, MarcTron.Plugin.Extra.MTEventArgs e)
        {
            OnAdLoadedError(new EventArgs());
        }

        protected virtual void OnAdLoaded(EventArgs e)
        {
            AdLoaded?.Invoke(this, e);
        }
        protected virtual void OnAdLoadedError(EventArgs e)
        {
            AdLoadedError?.Invoke(this, e);
        }

        private void Current_OnInterstitialLoaded(object sender, EventArgs e)
        {
            OnAdLoaded(new EventArgs());
        }

        public async Task ShowAd(string page)
        {
            this._page = page;
            // The page argument, not the field, is read below: another call may set the field
            // while this one awaits the settings.
            var settings = await SettingsAdScrapper.GetSettingsAd();
            // The limit for the page is found case-insensitively. A page with no entry, or settings
            // that can't be read (null), never shows an ad.
            var pageNumTimes = settings?.PageNumTimes.FirstOrDefault(x => x.Page.ToLower() == page.ToLower());

            if (pageNumTimes == null)
            {
                return;
            }

            // The key joins "rewardedToday", the page name and the current day and hour, so the
            // count starts again every clock hour. With NumTimes 2, a stored count of 2 makes the
            // method return, while a stored count of 1 lets one more ad through.
            if (Application.Current.Properties.ContainsKey("rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH")))
            {
                // Properties stores objects, so the count is turned into text with ToString before
                // it is parsed.
                if (int.Parse(Application.Current.Properties["rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH")].ToString()) >= pageNumTimes.NumTimes)
                {
                    return;
                }
            }

            // The counter moves only when a loaded ad is actually shown. With nothing loaded the
            // call does nothing.
            if (CrossMTAdmob.Current.IsInterstitialLoaded())
            {
                CrossMTAdmob.Current.ShowInterstitial();
                // The first ad in an hour stores 1. Later ads in the same hour read the count, add
                // one and write it back.
                if (!Application.Current.Properties.ContainsKey("rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH")))
                {
                    Application.Current.Properties.Add("rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH"), 1);
                }
                else
                {
                    var valueRewarded = int.Parse(Application.Current.Properties["rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH")].ToString());
                    valueRewarded++;
                    Application.Current.Properties["rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH")] = valueRewarded;

                }
            }
        }

        private void Current_OnUserEarnedReward(object sender, MarcTron.Plugin.Extra.MTEventArgs e)
        {
            if (!Application.Current.Properties.ContainsKey("rewardedToday" + _page + DateTime.Now.ToString("dd/MM/yyyy HH")))
            {
                Application.Current.Properties.Add("rewardedToday" + _page + DateTime.Now.ToString("dd/MM/yyyy HH"), 1);
            }
            else
            {
                var valueRewarded = int.Parse(Application.Current.Properties["rewardedToday" + _page + DateTime.Now.ToString("dd/MM/yyyy HH")].ToString());
                valueRewarded++;
                Application.Current.Properties["rewardedToday" + _page + DateTime.Now.ToString("dd/MM/yyyy HH")] = valueRewarded;
            }


        }
    }
}
