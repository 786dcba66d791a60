/*
 * Coins menu that only stores the manager and its ads system on init, and on show or hide asks the
 * rewarded ads to reposition against this menu.
 */
using UnityEngine;

public class MenuTestCoins : MenuCoins {

	public UILabel SystemReadyLabel;
	public UILabel LocStaticAdLabel;
	public UILabel LocVideoAdLabel;
	public UILabel LocRewardedAdLabel;

	private bool prevReady = false;
	private bool prevStatic = false;
	private bool prevVideo = false;
	private bool prevRewarded = false;

	public override void OneTimeInit (UIManager manager) {
		this.manager = manager;
		adsSystem = manager.AdsSystem;
	}

	public override void SetActive(bool value) {
		gameObject.SetActive(value);
		manager.RewardedAds.Reposition(this, value, adsSystem);
	}

	void Update () {
	}
}
