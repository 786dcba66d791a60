// The coins screen's ad widgets as the scene holds them.
using UnityEngine;

public static partial class MainScene
{
    // The watch buttons the screen enables, the ad packs (each pays its wings up front, then shows
    // its ads between missions) and the selected pack's progress.
    private static void BuildCoinsAds(MenuCoins menu, GameObject stat, GameObject video)
    {
        menu.StaticAdButton = stat.GetComponent<UIButton>();
        menu.VideoAdButton = video.GetComponent<UIButton>();
        string[] sizes = { "Small", "Medium", "Large" };
        int[] wings = { AdsSystem.PackSmallNumWings, AdsSystem.PackMediumNumWings, AdsSystem.PackLargeNumWings };
        int[] ads = { AdsSystem.PackSmallNumAds, AdsSystem.PackMediumNumAds, AdsSystem.PackLargeNumAds };
        for (int i = 0; i < sizes.Length; i++)
        {
            Button(menu.ContainerAdsPacks.transform, "AdsPack" + sizes[i] + "Button", "+" + wings[i] + " NOW FOR " + ads[i] + " ADS BETWEEN MISSIONS", menu.gameObject, "OnAdsPack" + sizes[i]);
        }
        menu.SelPackLabel = Label(menu.transform, "SelPackLabel", "");
    }
}
