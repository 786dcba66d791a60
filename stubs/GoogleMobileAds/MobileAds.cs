// Stands in for the Google Mobile Ads plug-in's MobileAds: starts the (stand-in) ad network.
// Stand-in only: SkipNextShow and Reset let a test steer the network.
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        private static bool initialized;
        private static bool skipNextShow;

        public static void Initialize(string appId)
        {
            initialized = true;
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
            skipNextShow = false;
            RewardBasedVideoAd.Instance.Unload();
        }

        // Why a request fails now (null when it loads): before Initialize.
        internal static string TakeLoadFailure()
        {
            return initialized ? null : "Mobile Ads SDK not initialized";
        }

        internal static bool TakeSkip()
        {
            bool skip = skipNextShow;
            skipNextShow = false;
            return skip;
        }
    }
}
