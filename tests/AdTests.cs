/*
 * Checks how the ad manager limits interstitials per page and per hour. Each page's count is read
 * from the application properties, under a key built from the page name and the current hour.
 * Before most shows, the manager is reset and reloaded so that an interstitial is ready.
 */
using System;
using BolsaSanidadCV.Start;
using BolsaSanidadCVXamarin.Ad;
using MarcTron.Plugin;
using Xamarin.Forms;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>When AdManager shows an interstitial, from settings/SettingsAd.txt on the replacement storage.</summary>
    public class AdTests : AppTest
    {
        /// <summary>
        /// Gives null when the page has no count yet. Because the hour is part of the key, counts
        /// stored under an earlier clock hour are not seen.
        /// </summary>
        static object Shown(string page) =>
            Application.Current.Properties.TryGetValue("rewardedToday" + page + DateTime.Now.ToString("dd/MM/yyyy HH"), out var n) ? n : null;

        /// <summary>
        /// Clears the manager, loads ads again and waits up to five seconds for the interstitial,
        /// so that the next ShowAd has one ready.
        /// </summary>
        static void LoadedAd()
        {
            AdManager.Reset();
            AdManager.Instance.LoadAds();
            WaitUntil(CrossMTAdmob.Current.IsInterstitialLoaded);
        }

        [Fact]
        public void PageShowsItsAdOnceLoaded()
        {
            LogIn();
            var logs = CaptureLog();
            Host.Show(new BolsaSanidadCValenciana.Views.SituacionLaboralPage());
            WaitUntil(() => Shown("SituacionLaboral") != null);
            Assert.Equal(1, Shown("SituacionLaboral"));
            Assert.Contains("popup hidden", logs);
        }

        [Fact]
        public void SettingsCapAdsPerPageAndHourAndRewardsCount()
        {
            Host.Start(null);
            LoadedAd();
            AdManager.Instance.ShowAd("FichaPersonal").Wait();
            LoadedAd();
            AdManager.Instance.ShowAd("FichaPersonal").Wait();
            Assert.Equal(2, Shown("FichaPersonal"));
            LoadedAd();
            AdManager.Instance.ShowAd("FichaPersonal").Wait();
            // A third show on the same page within the hour leaves the interstitial unused, so the
            // limit is two.
            Assert.True(CrossMTAdmob.Current.IsInterstitialLoaded());

            AdManager.Instance.ShowAd("Departamentos").Wait();
            // The result is null, not zero: no count was ever written for this page, and the
            // loaded interstitial stays unused.
            Assert.Null(Shown("Departamentos"));
            Assert.True(CrossMTAdmob.Current.IsInterstitialLoaded());

            AdManager.Instance.ShowAd("Oposiciones").Wait();
            // Watching a rewarded ad after the interstitial raises this page's count to two.
            CrossMTAdmob.Current.LoadRewarded("unit");
            CrossMTAdmob.Current.ShowRewarded();
            Assert.Equal(2, Shown("Oposiciones"));
            // Settings that can't be read show no ad.
            WithSiteDown(() => AdManager.Instance.ShowAd("Oposiciones").Wait());
            Assert.Equal(2, Shown("Oposiciones"));
        }
    }
}
