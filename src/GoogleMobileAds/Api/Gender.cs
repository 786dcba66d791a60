using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Gender
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Value is not known
        /// </summary>
        Unknown,
        /// <summary>
        /// Male Gender
        /// </summary>
        Male,
        /// <summary>
        /// Female Gender
        /// </summary>
        Female
    }
}
