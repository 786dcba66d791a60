using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Enum specifying the types of native ads.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// AdMob Native Custom Template Ad
        /// </summary>
        CustomTemplate
    }
}
