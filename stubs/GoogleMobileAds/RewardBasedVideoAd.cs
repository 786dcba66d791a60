// Stands in for the Google Mobile Ads plug-in's RewardBasedVideoAd: the one rewarded video slot, which
// loads at once from the stand-in network and, when shown, opens, rewards and closes.
using System;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        private bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            string failure = MobileAds.TakeLoadFailure();
            if (failure != null)
            {
                loaded = false;
                if (OnAdFailedToLoad != null)
                    OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = failure });
                return;
            }
            loaded = true;
            if (OnAdLoaded != null)
                OnAdLoaded(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>
        /// Shows the loaded video: opening, rewarded (unless a test skips it), then closed. The reward
        /// is one unit; the game pays its own amounts.
        /// </summary>
        public void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            bool skipped = MobileAds.TakeSkip();
            if (OnAdOpening != null)
                OnAdOpening(this, EventArgs.Empty);
            if (!skipped && OnAdRewarded != null)
                OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
            if (OnAdClosed != null)
                OnAdClosed(this, EventArgs.Empty);
        }

        // Stand-in only (through MobileAds.Reset): drops the loaded video and every subscriber.
        internal void Unload()
        {
            loaded = false;
            OnAdLoaded = null;
            OnAdFailedToLoad = null;
            OnAdOpening = null;
            OnAdRewarded = null;
            OnAdClosed = null;
        }
    }
}
