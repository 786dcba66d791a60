using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;

public class AdsSystem: MonoBehaviour
{
	public enum AdType { None, Static, Video, Rewarded, Interstitial }
	public enum AdsNetwork { UnityAds, AdMob}

	private static readonly string ZoneUnityVideoAd = "video";
	private static readonly string ZoneUnityRewardedAd = "rewardedVideo";

	private static readonly string ErrorSystemNotReady = "The adverts system isn't operational!\n\nMake sure you (RE)START THE APP WITH INTERNET ENABLED if you wish to watch ads and get rewarded.";

	private static readonly string GDPRConsentKey = "GDPRConsent";
	
	private static readonly string ValCurentaKey = "ValCurenta";
	private static readonly string ValTotalaKey = "ValTotala";
	
	private static readonly string ValCumparataKey = "ValCumparata";
	private static readonly string ValImprumutKey = "ValImprumut";
	private static readonly string NumRamaseKey = "NumRamase";
	private static readonly string NumTotalKey = "NumTotal";
	
	private static readonly string RegularAdsKey = "RegularAds";
	public  static readonly string SampleAdsKey = "SampleAds";
	
	public const int StaticAdsNumWings = 50;
	public const int RewardedAdsNumWings = 250;
	public const int PackSmallNumWings = 500;
	public const int PackMediumNumWings = 1000;
	public const int PackLargeNumWings = 1500;
	public const int PackSmallNumAds = 4;
	public const int PackMediumNumAds = 7;
	public const int PackLargeNumAds = 10;
	public const int RegularNumWings = 150;
	
	private const float DisabledTime = 1e6f;
	
	[Space(8)]
	public string UnityAdsAndroidId = string.Empty;
	public string UnityAdsIOSId = string.Empty;
	
	[Space(8)]
	public bool UseAdMobSampleAds = false;
	
	[Space(3)]
	public string AdMobAndroidAppId = string.Empty;
	public string AdMobAndroidStaticId = string.Empty;
	public string AdMobAndroidVideoId = string.Empty;
	public string AdMobAndroidRewardedId = string.Empty;
	
	[Space(3)]
	public string AdMobIOSAppId = string.Empty;
	public string AdMobIOSStaticId = string.Empty;
	public string AdMobIOSVideoId = string.Empty;
	public string AdMobIOSRewardedId = string.Empty;
	
	private UIManager manager;
	private MissionsManager missionMng;

	private string errorText;

	private int selPackNumWings;
	private int selPackCrtNumAds;
	private int selPackTotalNumAds;
	private bool showRegularAds;

	private int crtAdsNetwork;
	
	public string ErrorText { get { return errorText; } }
	
	public int SelPackNumWings { get { return selPackNumWings; } }
	public int SelPackCrtNumAds { get { return selPackCrtNumAds; } }
	public int SelPackTotalNumAds { get { return selPackTotalNumAds; } }
	public bool MustShowPackAds { get { return selPackCrtNumAds > 0; } }
	
	public bool CanShowRegularAds
	{
		get { return showRegularAds; }
		private set { showRegularAds = value; PlayerPrefs.SetInt(RegularAdsKey, value ? 1 : 0); }
	}

	public bool IsAnyUnityAdReady { get { return Advertisement.isInitialized && (Advertisement.IsReady(ZoneUnityVideoAd) || Advertisement.IsReady(ZoneUnityRewardedAd)); } }
	public bool IsAnyMobAdReady { get { return HasMobStaticAd || HasMobVideoAd || HasMobRewardedAd; } }

	public bool HasMobStaticAd { get { return mobStatic != null && mobStatic.IsLoaded(); } }
	public bool HasMobVideoAd { get { return mobVideo != null && mobVideo.IsLoaded(); } }
	public bool HasMobRewardedAd { get { return mobRewarded != null && mobRewarded.IsLoaded(); } }

	public int GDPRConsent { get; set; }
	public string GDPRWarning { get
		{
			if ( GDPRConsent < 3 )
				return "WARNING! There might be fewer ads available because you haven't gave CONSENT.\n\nTo CHANGE CONSENT go back to the main screen and open the PRIVACY POLICY menu.";
			return null;
		} }
	
	private AdCacheAttempt[] cacheAttempts;
	private AdType toShowAd = AdType.None, toRewardAd = AdType.None;
	
	private float freezeUpdateTimer = 0, cooloffVideosTimer = 0;
	
	public bool RefreshCacheAds = true;
	public float BackupCacheTime = 50f;
	public float FreezeUpdateTime = 3f;
	public float CooloffVideosTime = 40f;

	private ShowOptions afterUnityVideoAd, afterUnityRewardedAd;
	private InterstitialAd mobStatic, mobVideo;
	private RewardBasedVideoAd mobRewarded;

	[Space(8f)]
	public AdsNetwork StartingAdsNetwork = AdsNetwork.UnityAds;
	
	public void OneTimeInit(UIManager manager, string prevVersion)
	{
		this.manager = manager;
		this.missionMng = manager.MissionsMng;
		
		bool LoadVal = !missionMng.ResetFunds;
		int crt = SaveVal (missionMng.DefaultStartFunds, ValCurentaKey, LoadVal), tot = SaveVal (missionMng.DefaultStartFunds, ValTotalaKey, LoadVal);
		int pur = SaveVal (0, ValCumparataKey, LoadVal);
		
		SaveLoadPackAds (LoadVal);

		if ( !string.IsNullOrEmpty (prevVersion) )
			CanShowRegularAds = PlayerPrefs.GetInt (RegularAdsKey, 0) > 0;
		else CanShowRegularAds = true;
		
		missionMng.ResetInitialW (crt, tot, pur);

		if ( !UseAdMobSampleAds )
			UseAdMobSampleAds = PlayerPrefs.GetInt (SampleAdsKey, 0) > 0;

		crtAdsNetwork = (int)StartingAdsNetwork;
		InitUnityAds ();
		InitAdMob ();

        // Aici cititi valoarea salvată pentru preferințe GDPR
        int gdpr = PlayerPrefs.GetInt (GDPRConsentKey, 0);
		if ( gdpr > 0 )
			SetGDPRConsent (gdpr);
	}

	private void InitUnityAds()
	{
		if ( !Useful.IsDesktopApp )
			if ( Advertisement.isSupported )
            {
                string playerId = null;
#if UNITY_ANDROID
                // Upload your Android game id.
                playerId = UnityAdsAndroidId;
#elif UNITY_IOS
				// Upload your IOS game id
				playerId = UnityAdsIOSId;
#endif
                Advertisement.Initialize(playerId);
            }

		afterUnityVideoAd = new ShowOptions () { resultCallback = OnVideoUnityAd };
		afterUnityRewardedAd = new ShowOptions() { resultCallback = OnRewardedUnityAd };
	}
	
	private void InitAdMob()
	{
		string appId = AdMobAndroidAppId;
#if UNITY_IOS
		appId = AdMobIOSAppId;
#endif
		
		// Initialize the Google Mobile Ads SDK.
		MobileAds.Initialize(appId);
		
		mobRewarded = RewardBasedVideoAd.Instance;
		if ( mobRewarded != null )
		{
			// Called when an ad request has successfully loaded.
			mobRewarded.OnAdLoaded += OnCacheRewardedMob;
			// Called when an ad request failed to load.
			mobRewarded.OnAdFailedToLoad += OnFailLoadRewardedMob;
			// Called when an ad is shown.
			mobRewarded.OnAdOpening += OnOpeningRewardedMob;
			// Called when the user should be rewarded for watching a video.
			mobRewarded.OnAdRewarded += OnCompleteRewardedMob;
			// Called when the ad is closed.
			mobRewarded.OnAdClosed += OnClosedRewardedMob;
		}
		
		if ( UseAdMobSampleAds )
		{
			AdMobAndroidStaticId = "ca-app-pub-3940256099942544/1033173712";
			AdMobAndroidVideoId = "ca-app-pub-3940256099942544/8691691433";
			AdMobAndroidRewardedId = "ca-app-pub-3940256099942544/5224354917";
#if UNITY_IOS
			AdMobIOSStaticId = "ca-app-pub-3940256099942544/4411468910";
			AdMobIOSVideoId = "ca-app-pub-3940256099942544/5135589807";
			AdMobIOSRewardedId = "ca-app-pub-3940256099942544/1712485313";
#endif
		}
	}

	public void SetGDPRConsent(int gdprConsent)
	{
		if ( gdprConsent < 0 )
		{
			int crt = GDPRConsent;
			gdprConsent = crt <= 0 ? 3 : crt;
		}

		GDPRConsent = gdprConsent;
        // Codul trebuie executat indiferent dacă dumneavoastră ați stocat deja preferințele utilizatorului sau nu
        PlayerPrefs.SetInt (GDPRConsentKey, gdprConsent);
		
		MetaData gdprMetaData = new MetaData("gdpr");
		gdprMetaData.Set("consent", gdprConsent == 3 ? "true" : "false");
		Advertisement.SetMetaData(gdprMetaData);

		if ( gdprConsent == 3 )
			manager.LogAdsNetworkEvent ("GDPR FULL CONSENT");
		else if ( gdprConsent == 2 )
			manager.LogAdsNetworkEvent ("GDPR PARTIAL CONSENT");
		else manager.LogAdsNetworkEvent ("GDPR NO CONSENT");
		
		manager.SetAdsNetworkError ( GDPRWarning );

		if ( cacheAttempts == null )
		{
			cacheAttempts = new AdCacheAttempt[3];
			float time0 = 3f, time1 = MustShowPackAds || CanShowRegularAds ? 9f : DisabledTime, time2 = 4.5f;
			cacheAttempts[0] = new AdCacheAttempt ( AdType.Static, AdsNetwork.AdMob, time0 );
			cacheAttempts[1] = new AdCacheAttempt ( AdType.Video, AdsNetwork.AdMob, time1 );
			cacheAttempts[2] = new AdCacheAttempt ( AdType.Rewarded, AdsNetwork.AdMob, time2 );
		}
	}

	void Update()
	{
		float dt = Useful.RealDT;
		
		if ( cooloffVideosTimer > 0f )
			cooloffVideosTimer -= Mathf.Min ( dt, 1f );
		
		if ( freezeUpdateTimer > 0f )
		{
			freezeUpdateTimer -= dt;
			return;
		}
		
		if ( toRewardAd != AdType.None )
		{
			ReceiveRewardAfter (toRewardAd);
			toRewardAd = AdType.None;
		}

		if ( toShowAd != AdType.None )
		{
			ShowAd ( toShowAd );
			toShowAd = AdType.None;
		}
		else if ( RefreshCacheAds ) TryCacheAds ( dt );
	}
	
	private void ReceiveRewardAfter(AdType adType)
	{
		int add;
		if ( adType == AdType.Video )
		{
			cooloffVideosTimer = CooloffVideosTime;
			if ( selPackCrtNumAds > 0 )
			{
				selPackCrtNumAds--;
				if ( !MustShowPackAds )
				{
					selPackNumWings = 0;
					selPackTotalNumAds = 0;
				}
				SaveLoadPackAds ();
				add = 0;
			}
			else add = RegularNumWings;
		}
		else if ( adType == AdType.Rewarded ) add = RewardedAdsNumWings;
		else add = StaticAdsNumWings;
		
		missionMng.AddW ( add );
		manager.AfterAdShown ( adType, add );
	}
	
	private void TryCacheAds(float dt)
	{
		if ( cacheAttempts == null || GDPRConsent <= 1 ) return;
		
		try
		{
			foreach (AdCacheAttempt adCacher in cacheAttempts)
				if ( adCacher.CanTryNow ( dt ) )
					if ( adCacher.AdsNetwork == AdsNetwork.AdMob )
					{
						if ( adCacher.TypeAd == AdType.Static )
						{
							if ( !HasMobStaticAd ) RequestStaticMob ();	
						}
						else if ( adCacher.TypeAd == AdType.Video )
						{
							if ( !HasMobVideoAd ) RequestVideoMob ();
						}
						else if ( adCacher.TypeAd == AdType.Rewarded )
						{
							if ( !HasMobRewardedAd ) RequestRewardedMob();
						}
					}
		}
		catch(Exception e)
		{
			manager.LogAdsNetworkEvent (string.Format ("! - Caching Exception: {0} -", e.Message));
		}
	}
	
	private AdCacheAttempt FindCacheAttempt(AdType adType, AdsNetwork network)
	{
		return Array.Find (cacheAttempts, (ca) => ca.TypeAd == adType && ca.AdsNetwork == network);
	}
	
	private void SetCacheAttemptToTryAgain(AdType adType, AdsNetwork network, float resetTime = -1f)
	{
		AdCacheAttempt cacheAttempt = FindCacheAttempt (adType, network);
		if ( cacheAttempt != null )
			cacheAttempt.SetToTryAgain (resetTime);
	}
	
	private sealed class AdCacheAttempt
	{
		public AdType TypeAd;
		public AdsNetwork AdsNetwork;
		public float Timer;
		public int TimeIndex;
		
		public AdCacheAttempt(AdType typeAd, AdsNetwork network, float initialTime)
		{
			TypeAd = typeAd;
			AdsNetwork = network;
			Timer = initialTime;
		}

		public void SetToTryAgain(float resetTime = -1f)
		{
			if ( resetTime > 0f )
				Timer = resetTime;
			else
			{
				if ( resetTime == 0f ) TimeIndex = 0;

				Timer = 0.1f + TimeIndex * 5;
				if ( TimeIndex < 6 ) TimeIndex++;
			}
		}

		public bool CanTryNow(float dt)
		{
			if ( Timer > 0f )
			{
				Timer -= dt;
				if ( Timer <= 0f )
					return true;
			}
			return false;
		}
	}
	
	public bool ShowAd ( AdType adType )
	{
		if ( adType == AdType.Video )
		{
			if ( !CanShowRegularAds && !MustShowPackAds && toShowAd != adType )
				return false;
			
			if ( cooloffVideosTimer > 0f )
				return false;
		}

		errorText = null;
		
		for ( int i=0; i<2; )
		{
			if ( crtAdsNetwork == 0 )
			{
				if ( !Advertisement.isInitialized )
				{
					if ( errorText == null )
						errorText = ErrorSystemNotReady;
				}
				else if ( adType == AdType.Video )
				{
					if ( Advertisement.IsReady (ZoneUnityVideoAd) )
					{
						manager.LogAdsNetworkEvent ("Showing Unity Video Ad");
						Advertisement.Show (ZoneUnityVideoAd, afterUnityVideoAd);
						errorText = null;
						i = 100;
					}
					else errorText = "video";
				}
				else if ( adType == AdType.Rewarded )
				{
					if ( Advertisement.IsReady(ZoneUnityRewardedAd) )
					{
						manager.LogAdsNetworkEvent("Showing Unity Rewarded Ad");
						Advertisement.Show (ZoneUnityRewardedAd, afterUnityRewardedAd);
						errorText = null;
						i = 100;
					}
					else errorText = "rewarded video";
				}
			}
			else if ( crtAdsNetwork == 1 )
			{
				if ( adType == AdType.Static )
				{
					if ( HasMobStaticAd )
					{
						manager.LogAdsNetworkEvent ("Showing AdMob Static Ad");
						mobStatic.Show ();
						errorText = null;
						i = 100;
					}
					else errorText = "static";
				}
				else if ( adType == AdType.Rewarded )
				{
					if ( HasMobRewardedAd )
					{
						manager.LogAdsNetworkEvent ("Showing AdMob Rewarded Ad");
						mobRewarded.Show ();
						errorText = null;
						i = 100;
					}	
					else errorText = "rewarded video";
				}
				else if ( HasMobVideoAd )
				{
					manager.LogAdsNetworkEvent ("Showing AdMob Video Ad");
					mobVideo.Show ();
					errorText = null;
					i = 100;
				}
				else errorText = "video";
			}
			
			i++;
			crtAdsNetwork = (crtAdsNetwork + 1) % 2;
		}
		
		if ( errorText != null )
		{
			if ( errorText == ErrorSystemNotReady )
			{
				errorText = ErrorSystemNotReady;
				manager.LogAdsNetworkEvent ("! - Ads System Not Initialized -");
			}
			else errorText = string.Format ("Could not show {0} ad!\n\nIt's possible that there are no more {0} ads available in your region at this time. Please try later.", errorText);
			
			manager.SetAdsNetworkError (errorText);
			return false;
		}
		
		manager.SetAdsNetworkError (null);
		return true;
	}
	
	public float CheckVideoCachingProgress()
	{
		float timerProgress = Mathf.InverseLerp (CooloffVideosTime, 0f, cooloffVideosTimer);
		
		if ( HasMobVideoAd ) return timerProgress;
		
		if ( Advertisement.IsReady(ZoneUnityVideoAd) )
			return timerProgress;
		
		return Mathf.Min ( timerProgress, 0.8f );
	}

	public bool PrepareAdsPack(int numWings, int numAds)
	{
		if ( IsAnyMobAdReady || IsAnyUnityAdReady )
		{
			missionMng.AddW (numWings);
			selPackNumWings = numWings;
			selPackCrtNumAds = selPackTotalNumAds = numAds;
			SaveLoadPackAds ();

			// apel auto cache pentru creșterea șansei de afișare
			if ( !HasMobVideoAd )
			{
				AdCacheAttempt cacheAttempt = FindCacheAttempt (AdType.Video, AdsNetwork.AdMob);
				if ( cacheAttempt != null && cacheAttempt.Timer > BackupCacheTime )
					cacheAttempt.SetToTryAgain (0.5f);
			}
			
			return true;
		}
		
		errorText = ErrorSystemNotReady;
		return false;
	}

	public void PrepareForRegularAds(bool showRegularAds)
	{
		CanShowRegularAds = showRegularAds;
		if ( showRegularAds && !HasMobVideoAd )
		{
			AdCacheAttempt cacheAttempt = FindCacheAttempt (AdType.Video, AdsNetwork.AdMob);
			if ( cacheAttempt != null && cacheAttempt.Timer > BackupCacheTime )
				cacheAttempt.SetToTryAgain (0.5f);
		}
	}

	public void SaveCrtVal( int val ) { SaveVal ( val, ValCurentaKey ); }
	public void SaveTotVal( int val ) { SaveVal ( val, ValTotalaKey ); }
	public void SavePurVal( int val ) { SaveVal ( val, ValCumparataKey ); }

	private int SaveVal(int val, string key, bool atStart = false)
	{
		if ( atStart ) val = PlayerPrefs.GetInt ( key, val );
		
		PlayerPrefs.SetInt (key, val);
		
		return val;
	}

	private void SaveLoadPackAds(bool load = false)
	{
		if ( load )
		{
			selPackNumWings = PlayerPrefs.GetInt ( ValImprumutKey, 0 );
			selPackCrtNumAds = PlayerPrefs.GetInt ( NumRamaseKey, 0 );
			selPackTotalNumAds = PlayerPrefs.GetInt ( NumTotalKey, 0 );
		}
		
		PlayerPrefs.SetInt ( ValImprumutKey, selPackNumWings );
		PlayerPrefs.SetInt ( NumRamaseKey, selPackCrtNumAds );
		PlayerPrefs.SetInt ( NumTotalKey, selPackTotalNumAds );
	}

	private void OnWatchStaticAd()
	{
		toShowAd = AdType.Static;
		Useful.PlayClickButtonSound ();
	}

	private void OnWatchRewardedAd()
	{
		toShowAd = AdType.Rewarded;
		Useful.PlayClickButtonSound ();
	}

	private void OnWatchVideoAd()
	{
		toShowAd = AdType.Video;
		Useful.PlayClickButtonSound ();
	}

	private void OnToggleRefreshCache(int val)
	{
		bool refreshCache = val > 0;
		RefreshCacheAds = refreshCache;
		manager.LogAdsNetworkEvent ("Refresh Cache " + ( !refreshCache ? "OFF" : "ON" ));
		if ( Mathf.Abs (val) > 1 )
			Useful.PlayClickButtonSound ();
	}

	private void OnVideoUnityAd(ShowResult result)
	{
		switch ( result )
		{
			case ShowResult.Failed:
				manager.LogAdsNetworkEvent ("! - FAIL Show Unity Video Ad -");
			break;
			
			case ShowResult.Finished:
			case ShowResult.Skipped:
				manager.LogAdsNetworkEvent ("Unity Video Ad Shown");
				toRewardAd = AdType.Video;
			break;
		}
	}

	private void OnRewardedUnityAd(ShowResult result)
	{
		switch ( result )
		{
			case ShowResult.Failed:
				manager.LogAdsNetworkEvent ("! - FAIL Show Unity Rewarded Ad -");
			break;
			case ShowResult.Skipped:
				manager.LogAdsNetworkEvent ("Unity Rewarded Ad Skipped");
			break;
			case ShowResult.Finished:
				manager.LogAdsNetworkEvent ("Unity Rewarded Ad Finished");
				toRewardAd = AdType.Rewarded;
			break;
		}
	}

	private AdRequest IssueAdMobRequest(AdType infoAdType)
	{
        manager.LogAdsNetworkEvent("Issuing AdMob Request for " + infoAdType.ToString());
        
        var builder = new AdRequest.Builder ();
        return builder.AddExtra ("npa", GDPRConsent == 3 ? "0" : "1").Build ();
	}

	private void RequestStaticMob()
	{
		string strAdId = AdMobAndroidStaticId;
#if UNITY_IOS
		strAdId = AdMobIOSStaticId;
#endif

		if ( mobStatic != null )
			mobStatic.Destroy ();

		mobStatic = new InterstitialAd (strAdId);
		mobStatic.OnAdLoaded += OnCacheStaticMob;
		mobStatic.OnAdFailedToLoad += OnFailLoadStaticMob;
		mobStatic.OnAdOpening += OnOpeningStaticMob;
		mobStatic.OnAdClosed += OnClosedStaticMob;
		
		mobStatic.LoadAd (IssueAdMobRequest(AdType.Static));
	}
	
	private void OnCacheStaticMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent ("AdMob Static Ad Cached");
		manager.RefreshRewardedAdsMode ();
	}
	
	private void OnFailLoadStaticMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent (string.Format ("! - FAIL Load AdMob Static: {0} -", args.Message));	
		SetCacheAttemptToTryAgain (AdType.Static, AdsNetwork.AdMob, -1f);
	}
	
	private void OnOpeningStaticMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent ("AdMob Opening Static Ad");
		freezeUpdateTimer = FreezeUpdateTime;
		SetCacheAttemptToTryAgain (AdType.Static, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	private void OnClosedStaticMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent ("AdMob Static Ad Closed");
		toRewardAd = AdType.Static;
		
		SetCacheAttemptToTryAgain (AdType.Static, AdsNetwork.AdMob, 0f);
	}
	
	
	private void RequestVideoMob()
	{
		string strAdId = AdMobAndroidVideoId;
#if UNITY_IOS
		strAdId = AdMobIOSVideoId;
#endif

		if ( mobVideo != null )
			mobVideo.Destroy ();
		
		mobVideo = new InterstitialAd (strAdId);
		mobVideo.OnAdLoaded += OnCacheVideoMob;
		mobVideo.OnAdFailedToLoad += OnFailLoadVideoMob;
		mobVideo.OnAdOpening += OnOpeningVideoMob;
		mobVideo.OnAdClosed += OnClosedVideoMob;
		
		mobVideo.LoadAd ( IssueAdMobRequest(AdType.Video) );
	}
	
	private void OnCacheVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent ("AdMob Video Ad Cached");
		manager.RefreshRewardedAdsMode ();
	}

	private void OnFailLoadVideoMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent (string.Format ("! - FAIL Load AdMob Video: {0} -", args.Message));
		SetCacheAttemptToTryAgain (AdType.Video, AdsNetwork.AdMob, -1f);
	}
	
	private void OnOpeningVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent ("AdMob Opening Video Ad");
		freezeUpdateTimer = FreezeUpdateTime;
		SetCacheAttemptToTryAgain (AdType.Video, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	private void OnClosedVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Video Ad Closed");
		toRewardAd = AdType.Video;
		
		SetCacheAttemptToTryAgain ( AdType.Video, AdsNetwork.AdMob, 0f );
	}

	private void RequestRewardedMob()
	{
		if ( mobRewarded == null )
			return;

		string strAdId = AdMobAndroidRewardedId;
#if UNITY_IOS
		strAdId = AdMobIOSRewardedId;
#endif
		
		mobRewarded.LoadAd ( IssueAdMobRequest(AdType.Rewarded), strAdId);
	}
	
	private void OnCacheRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Rewarded Ad Cached");
		manager.RefreshRewardedAdsMode ();
	}
	
	private void OnFailLoadRewardedMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent(string.Format ("! - FAIL Load AdMob Rewarded: {0} -", args.Message));
		SetCacheAttemptToTryAgain (AdType.Rewarded, AdsNetwork.AdMob, -1f);
	}
	
	private void OnOpeningRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Opening Rewarded Ad");
		freezeUpdateTimer = FreezeUpdateTime;
		SetCacheAttemptToTryAgain (AdType.Rewarded, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	private void OnCompleteRewardedMob(object sender, Reward args)
	{
		manager.LogAdsNetworkEvent("AdMob Completed Rewarded Ad");
		toRewardAd = AdType.Rewarded;
	}
	
	private void OnClosedRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Rewarded Ad Closed");
		SetCacheAttemptToTryAgain (AdType.Rewarded, AdsNetwork.AdMob, 0f);
	}
}
