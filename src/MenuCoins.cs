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

	[Space(5f)]
	public GameObject ContainerAdsPacks;

	public GameObject ContainerRegulars;

	[Space(5f)]
	public GameObject NotEnoughFunds;

	public GameObject DevContainer;

	public UISprite DevSampleAds;

	protected UIManager manager;

	protected AdsSystem adsSystem;

	private float disabledRegularAdsAlpha;

	public bool EnableNotEnoughFunds { get; set; }

	public virtual void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		adsSystem = manager.AdsSystem;
		UILabel uILabel = FundsLabel;
		int crtNumW = manager.MissionsMng.GetCrtNumW();
		string text2 = (FundsLabelOnBttn.text = crtNumW.ToString());
		uILabel.text = text2;
		disabledRegularAdsAlpha = RegularAdsLabel.alpha;
		// A null sender only refreshes the labels from the current setting without toggling.
		OnShowRegularAds(null);
		DevSampleAds.enabled = adsSystem.UseAdMobSampleAds;
	}

	public override void SetActive(bool value)
	{
		base.SetActive(value);
		manager.RewardedAds.Reposition(this, value, adsSystem);
		// The not-enough-funds notice shows for one opening only, then the flag resets.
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

	public void EnableDisableAdsPacksAndRegulars()
	{
		if (base.gameObject.activeSelf)
		{
			// Ad packs and regular ads are hidden while a selected pack still has ads remaining.
			bool flag2 = adsSystem.SelPackCrtNumAds <= 0;
			ContainerAdsPacks.SetActive(flag2);
			ContainerRegulars.SetActive(flag2);
		}
	}

	private void OnShowRegularAds(GameObject sender)
	{
		bool flag = adsSystem.CanShowRegularAds;
		if (sender != null)
		{
			flag = !flag;
			adsSystem.PrepareForRegularAds(flag);
			Useful.PlayClickButtonSound();
		}
		RegularAdsLabel.text = ((!flag) ? "DISABLED" : "ENABLED");
		// All three regular-ad widgets share one alpha: full when enabled, the label's initial
		// alpha when disabled.
		float num = (RegularRewardLabel.alpha = (RegularWingsSprite.alpha = ((!flag) ? disabledRegularAdsAlpha : 1f)));
		RegularAdsLabel.alpha = num;
	}

	private void OnDevUseSampleAdsNextTime()
	{
		DevSampleAds.enabled = !DevSampleAds.enabled;
		// Saved as 1 or 0 for the ads system to read on a later start.
		PlayerPrefs.SetInt(AdsSystem.SampleAdsKey, (!DevSampleAds.enabled) ? 0 : 1);
		Useful.PlayClickButtonSound();
	}

	private void OnDevGiveCurrency()
	{
		manager.MissionsMng.AddW(100000);
		Useful.PlayClickButtonSound();
	}

	private void OnDevUnlockEssentials()
	{
		MissionsManager missionsMng = manager.MissionsMng;
		// Marks the rewards of "T-03" as won and unlocks it, then rechecks the saved unlock
		// status.
		Mission mission = missionsMng.FindMission("T-03");
		mission.CheckRewardsWon(0f, mission.NumCheckpoints); // as if done at once with every checkpoint
		missionsMng.ChangeMissionLockStatus(mission, 1);
		missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, unlockNow: true);
		Useful.PlayClickButtonSound();
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
