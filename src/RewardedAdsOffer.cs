using UnityEngine;

public class RewardedAdsOffer : MonoBehaviour
{
    /// <summary>
    /// AdsSystem handler that queues a rewarded ad.
    /// </summary>
    private const string WatchFunction = "OnWatchRewardedAd";

    public UIButtonMessage WatchButton;

    public UILabel RewardLabel;

    private MenuBase hostMenu;

    private bool placed;

    private Vector3 localPos;

    private Vector3 localScale;

    /// <summary>
    /// Shown: the offer moves under the menu at its own local placement and sends its clicks to the
    /// ads system. Hidden: it leaves only if that menu is the one holding it.
    /// </summary>
    public void Reposition(MenuBase menu, bool shown, AdsSystem adsSystem)
    {
        if (!placed)
        {
            localPos = transform.localPosition;
            localScale = transform.localScale;
            placed = true;
        }

        if (shown)
        {
            hostMenu = menu;
            transform.parent = menu.transform;
            transform.localPosition = localPos;
            transform.localScale = localScale;
            gameObject.SetActive(true);

            WatchButton.target = adsSystem.gameObject;
            WatchButton.functionName = WatchFunction;
            Refresh(adsSystem);
        }
        else if (hostMenu == menu)
        {
            hostMenu = null;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The button works only while a rewarded ad is ready on either network.
    /// </summary>
    public void Refresh(AdsSystem adsSystem)
    {
        bool ready = adsSystem.HasMobRewardedAd || adsSystem.IsAnyUnityAdReady;
        WatchButton.GetComponent<UIButton>().isEnabled = ready;
        RewardLabel.text = string.Format("+{0}", AdsSystem.RewardedAdsNumWings);
    }
}
