using GoogleMobileAds.Api;
using System;
  
namespace GoogleMobileAds.Common
{  
    //Common interface for an interstitial ad
    public interface IInterstitialClient  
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

        // Creates an interstitial ad with the given ID.
        void CreateInterstitialAd(string adUnitId);
        
        // Loads a new ad into this interstitial object.
        void LoadAd(AdRequest request);
        
        // Returns wether an ad has been loaded and is ready to play.
        bool IsLoaded();
        
        // Show the current interstitial ad.
        void ShowInterstitial();
        
        // Cleans up and disposes all resources referenced by this interstitial ad request.
        // Useful in mediation scenarios to inlcude the Google interstitial ad as a potential ad
        // without loading one, and then disposing of the interstitial in the event that another
        // ad network returns faster.
        void DestroyInterstitial();
    }  
}
