// Stands in for the Google Mobile Ads plug-in's MobileAds: starts the (stand-in) ad network.
// Stand-in only: FailNextLoad, SkipNextShow and Reset let a test steer the network.
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        private static bool initialized;
        private static string nextLoadFailure;
        private static bool skipNextShow;

        /// <summary>
        /// Stand-in only: the request of the last ad load (interstitial or rewarded), or null.
        /// </summary>
        public static AdRequest LastRequest { get; internal set; }

        public static void Initialize(string appId)
        {
            initialized = true;
        }

        /// <summary>
        /// Stand-in only: the next ad request fails to load with this message.
        /// </summary>
        public static void FailNextLoad(string message)
        {
            nextLoadFailure = message;
        }

        /// <summary>
        /// Stand-in only: the next ad shown is closed early (a rewarded video then gives no reward).
        /// </summary>
        public static void SkipNextShow()
        {
            skipNextShow = true;
        }

        /// <summary>
        /// Stand-in only: back to an uninitialised network with no loaded rewarded video.
        /// </summary>
        public static void Reset()
        {
            initialized = false;
            nextLoadFailure = null;
            skipNextShow = false;
            LastRequest = null;
            RewardBasedVideoAd.Instance.Unload();
        }

        // Why a request fails now (null when it loads): before Initialize, or a failure a test asked for.
        internal static string TakeLoadFailure()
        {
            if (!initialized)
                return "Mobile Ads SDK not initialized";
            string failure = nextLoadFailure;
            nextLoadFailure = null;
            return failure;
        }

        internal static bool TakeSkip()
        {
            bool skip = skipNextShow;
            skipNextShow = false;
            return skip;
        }
    }
}
