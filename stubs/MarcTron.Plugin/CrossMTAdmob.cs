/*
 * STAND-IN for the ad plug-in's CrossMTAdmob (not served by any registry here; ad services are not
 * rebuilt). It shows no ads. It raises its events in the order a served ad would: a load raises
 * loaded, showing a rewarded ad raises the earned reward, so the code behind each ad runs.
 */
using System;
using MarcTron.Plugin.Extra;

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static MTAdmobStandIn Current { get; } = new MTAdmobStandIn();
    }

    public class MTAdmobStandIn
    {
        private bool _interstitialLoaded;
        private bool _rewardedLoaded;

        public event EventHandler OnInterstitialLoaded;
        public event EventHandler<MTEventArgs> OnInterstitialFailedToLoad;
        public event EventHandler OnRewardedLoaded;
        public event EventHandler<MTEventArgs> OnUserEarnedReward;

        public bool UserPersonalizedAds { get; set; }

        /// <summary>No sound is played, so there is nothing to mute.</summary>
        public void SetAppMuted(bool muted)
        {
        }

        public void LoadInterstitial(string adUnit)
        {
            _interstitialLoaded = true;
            OnInterstitialLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsInterstitialLoaded() => _interstitialLoaded;

        /// <summary>Shows nothing; a shown interstitial is used up, as a served one is.</summary>
        public void ShowInterstitial() => _interstitialLoaded = false;

        public void LoadRewarded(string adUnit, object options = null)
        {
            _rewardedLoaded = true;
            OnRewardedLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void ShowRewarded()
        {
            if (!_rewardedLoaded)
                return;
            _rewardedLoaded = false;
            OnUserEarnedReward?.Invoke(this, new MTEventArgs());
        }
    }
}
