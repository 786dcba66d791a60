using System.Collections.Generic;  

namespace GoogleMobileAds.Common
{  
    /// <summary>
    /// Native custom template ad interface client.
    /// </summary>
    public interface ICustomNativeTemplateClient{
        // Gets the template id.
        string GetTemplateId();
        // Return the image for the asset with the given key as a byte array.
        byte[] GetImageByteArray(string key);

        // Get the available asset names.
        List<string> GetAvailableAssetNames();

        // Gets the string value for the given key.
        string GetText(string key);

        // Record a click for the given asset.
        void PerformClick(string assetName);

        // Record an impression has occurred.
        void RecordImpression();
    }
}
