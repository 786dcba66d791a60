namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Starts the Google Mobile Ads SDK with the given app ID.
    /// </summary>
    public interface IMobileAdsClient
    {
        // Initialize the Google Mobile Ads SDK.
        void Initialize(string appId);
    }
}
