/*
 * STAND-IN for the ad plug-in's CrossMTAdmob (not served by any registry here; ad services are not
 * rebuilt). It shows no ads. It raises its events in the order a served ad would: a load raises
 * loaded (an interstitial's a moment later), showing a rewarded ad raises the earned reward, so
 * the code behind each ad runs.
 */
using System;
using System.Threading.Tasks;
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

        /// <summary>The load completes a moment later, as a served ad's does, after the caller's next lines.</summary>
        public void LoadInterstitial(string adUnit)
        {
            Task.Delay(10).ContinueWith(t =>
            {
                _interstitialLoaded = true;
                OnInterstitialLoaded?.Invoke(this, EventArgs.Empty);
            });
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
