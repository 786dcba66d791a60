using GoogleMobileAds.Api;
using System;
  
namespace GoogleMobileAds.Common
{  
    //Common interface for a BannerView
    public interface IBannerClient
    {
        // When an ad finished loading.
        event EventHandler<EventArgs> OnAdLoaded;
        
        // When an ad failed to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        
        // Called when an ad opens an overlay that covers the screen.
        event EventHandler<EventArgs> OnAdOpening;
        
        // Called when an ad is closed.
        event EventHandler<EventArgs> OnAdClosed;
        
        // Called when the user clicks on an ad that will launch another application
        // (such as the App Store), backgrounding the current application.
        event EventHandler<EventArgs> OnAdLeavingApplication;
        
        // Creates a banner view with the specified ad unit ID, ad size, and AdPosition.
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);
        
        // Creates a banner view with the specified ad unit ID, ad size, and x,y position coordinates.
        void CreateBannerView(string adUnitId, AdSize adSize, int x, int y);
        
        // Loads a new ad into the BannerView.
        void LoadAd(AdRequest request);
        
        // Shows this BannerView object's ad if it is hidden.
        void ShowBannerView();
        
        // Hides this BannerView object's ad if it is shown.
        void HideBannerView();
        
        // Cleans up and disposes all resources referenced by this banner view request.
        // Useful in mediation scenarios to inlcude the Google banner ad as a potential ad
        // without loading one, and then disposing of the banner ad in the event that another
        // ad network returns faster.
        void DestroyBannerView();
    }
}
