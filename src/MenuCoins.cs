/*
 * Runs the currency and ads screen. OneTimeInit caches the ads system, shows the funds and syncs
 * the regular-ads toggle. Each SetActive repositions the rewarded ads and, when showing, refreshes
 * which offers are visible. The pack, regular-ads and dev buttons act through the ads system, the
 * missions manager or PlayerPrefs.
 */
using UnityEngine;

public class MenuCoins : MenuBase
{
	[Space(5f)]
	public UICheckbox MenuCheckbox;

	public UILabel FundsLabel;

	public UILabel FundsLabelOnBttn;

	public UILabel RegularAdsLabel;

	public UILabel RegularRewardLabel;

	public UISprite RegularWingsSprite;

	public UIButton StaticAdButton;

	public UIButton VideoAdButton;

	public UILabel SelPackLabel;

	[Space(5f)]
	public GameObject ContainerAdsPacks;

	public GameObject ContainerRegulars;

	[Space(5f)]
	public GameObject NotEnoughFunds;

	public GameObject DevContainer;

	public UISprite DevSampleAds;

	protected UIManager manager;

	protected AdsSystem adsSystem;

	/// <summary>
	/// The regular-ads label's alpha at init, reused as the dimmed look of that label, the reward
	/// label and the sprite while regular ads are off.
	/// </summary>
	private float disabledRegularAdsAlpha;

	/// <summary>
	/// One-shot flag: the next SetActive call, whether showing or hiding, displays the notice and
	/// clears the flag.
	/// </summary>
	public bool EnableNotEnoughFunds { get; set; }

	public virtual void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		adsSystem = manager.AdsSystem;
		int crtNumW = manager.MissionsMng.GetCrtNumW();
		FundsLabel.text = (FundsLabelOnBttn.text = crtNumW.ToString());
		disabledRegularAdsAlpha = RegularAdsLabel.alpha;
		OnShowRegularAds(null);
		DevSampleAds.enabled = adsSystem.UseAdMobSampleAds;
	}

	public override void SetActive(bool value)
	{
		base.SetActive(value);
		manager.RewardedAds.Reposition(this, value, adsSystem);
		if (EnableNotEnoughFunds)
		{
			NotEnoughFunds.SetActive(value: true);
			EnableNotEnoughFunds = false;
		}
		else
		{
			NotEnoughFunds.SetActive(value: false);
		}
		if (value)
		{
			manager.RefreshRewardedAdsMode();
			EnableDisableAdsPacksAndRegulars();
		}
	}

	/// <summary>
	/// While a pack has ads left, the pack and regular offers are hidden and the progress label is
	/// shown instead; 5 ads in total with 3 left reads 2 / 5. Does nothing while the menu is
	/// inactive.
	/// </summary>
	public void EnableDisableAdsPacksAndRegulars()
	{
		if (base.gameObject.activeSelf)
		{
			bool noPackInProgress = adsSystem.SelPackCrtNumAds <= 0;
			ContainerAdsPacks.SetActive(noPackInProgress);
			ContainerRegulars.SetActive(noPackInProgress);
			SelPackLabel.gameObject.SetActive(!noPackInProgress);
			SelPackLabel.text = string.Format("PACK OF {0} WINGS: {1} / {2} ADS SEEN", adsSystem.SelPackNumWings, adsSystem.SelPackTotalNumAds - adsSystem.SelPackCrtNumAds, adsSystem.SelPackTotalNumAds);
		}
	}

	/// <summary>
	/// The static and video buttons work only while their ad is ready.
	/// </summary>
	public void RefreshAdsButtons()
	{
		StaticAdButton.isEnabled = adsSystem.HasMobStaticAd;
		VideoAdButton.isEnabled = adsSystem.HasMobVideoAd || adsSystem.IsAnyUnityAdReady;
	}

	private void OnAdsPackSmall()
	{
		SelectAdsPack(AdsSystem.PackSmallNumWings, AdsSystem.PackSmallNumAds);
	}

	private void OnAdsPackMedium()
	{
		SelectAdsPack(AdsSystem.PackMediumNumWings, AdsSystem.PackMediumNumAds);
	}

	private void OnAdsPackLarge()
	{
		SelectAdsPack(AdsSystem.PackLargeNumWings, AdsSystem.PackLargeNumAds);
	}

	/// <summary>
	/// A pack pays its wings now; its ads show at the next mission switches.
	/// </summary>
	private void SelectAdsPack(int numWings, int numAds)
	{
		Useful.PlayClickButtonSound();
		if (adsSystem.PrepareAdsPack(numWings, numAds))
		{
			EnableDisableAdsPacksAndRegulars();
		}
		else
		{
			manager.SetAdsNetworkError(adsSystem.ErrorText);
		}
	}

	/// <summary>
	/// A null sender, as from OneTimeInit, only shows the current setting. A click flips the
	/// setting and passes it to the ads system.
	/// </summary>
	private void OnShowRegularAds(GameObject sender)
	{
		bool showRegularAds = adsSystem.CanShowRegularAds;
		if (sender != null)
		{
			showRegularAds = !showRegularAds;
			adsSystem.PrepareForRegularAds(showRegularAds);
			Useful.PlayClickButtonSound();
		}
		RegularAdsLabel.text = ((!showRegularAds) ? "DISABLED" : "ENABLED");
		RegularAdsLabel.alpha = (RegularRewardLabel.alpha = (RegularWingsSprite.alpha = ((!showRegularAds) ? disabledRegularAdsAlpha : 1f)));
	}

	/// <summary>
	/// Stores 1 or 0 under SampleAdsKey to match the sprite state it just toggled.
	/// </summary>
	private void OnDevUseSampleAdsNextTime()
	{
		DevSampleAds.enabled = !DevSampleAds.enabled;
		PlayerPrefs.SetInt(AdsSystem.SampleAdsKey, (!DevSampleAds.enabled) ? 0 : 1);
		Useful.PlayClickButtonSound();
	}

	private void OnDevGiveCurrency()
	{
		manager.MissionsMng.AddW(100000);
		Useful.PlayClickButtonSound();
	}

	/// <summary>
	/// Marks the rewards of T-03 as won with all its checkpoints at time 0, sets its lock status to
	/// 1, and checks the in-person unlock at once.
	/// </summary>
	private void OnDevUnlockEssentials()
	{
		MissionsManager missionsMng = manager.MissionsMng;
		Mission mission = missionsMng.FindMission("T-03");
		mission.CheckRewardsWon(0f, mission.NumCheckpoints);
		missionsMng.ChangeMissionLockStatus(mission, 1);
		missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, unlockNow: true);
		Useful.PlayClickButtonSound();
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
