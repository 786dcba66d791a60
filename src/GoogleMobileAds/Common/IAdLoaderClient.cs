using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// LoadAd starts a request, and the result arrives through one of the two events.
    /// </summary>
    public interface IAdLoaderClient
    {
        // AdLoader callback fired when the custom native template ad successfully loads.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // Callback fired when the ad fails to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Requests an ad to be loaded into the AdLoader with specified request.
        void LoadAd(AdRequest request);
    }
}
