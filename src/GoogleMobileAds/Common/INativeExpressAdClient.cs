using GoogleMobileAds.Api;
using System;
  
namespace GoogleMobileAds.Common
{  
    //Common interface for Native Express Ad
    public interface INativeExpressAdClient
    {
        // When an ad finished loading.
        event EventHandler<EventArgs> OnAdLoaded;

        // When an ad failed to load.
        // Provide the error code as a parameter.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        
        // Called when an ad opens an overlay that covers the screen.
        event EventHandler<EventArgs> OnAdOpening;
        
        // Called when an ad is closed.
        event EventHandler<EventArgs> OnAdClosed;
        
        // Called when the user clicks on an ad that will launch another application
        // (such as the App Store), backgrounding the current application.
        event EventHandler<EventArgs> OnAdLeavingApplication;
        
        // Creates an NativeExpressAdView with the specified ad unit ID, ad size, and AdPosition.
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);
        
        // Creates a banner view with the specified ad unit ID, ad size, and x,y position coordinates.
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, int x, int y);
        
        // Loads a new ad into this NativeExpressAdView.
        void LoadAd(AdRequest request);
        
        // Shows this NativeExpressAdView object's ad if it is hidden.
        void ShowNativeExpressAdView();
        
        // Hides this NativeExpressAdView object's ad if it is shown.
        void HideNativeExpressAdView();

        // Cleans up and disposes all resources referenced by this request.
        void DestroyNativeExpressAdView();
    }
}
