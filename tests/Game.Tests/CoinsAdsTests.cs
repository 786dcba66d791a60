// Coins and ads as a player meets them: consent and the privacy entry, the watch buttons, the ads between missions and the ad packs.
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;
using static TestGame;

public class CoinsAdsTests : EngineTest
{
    // AdsSystem's Update caches the ads within ten seconds of the consent.
    private static void WaitForAds()
    {
        EngineLoop.Frames(12 * 60);
    }

    // An ad's reward follows it once the update freeze after its opening has passed.
    private static void WaitForReward()
    {
        EngineLoop.Frames(4 * 60);
    }

    /// <summary>
    /// Selects T-01 in the missions list and starts it; the assert makes a failed start fail here,
    /// before any wing count depends on it.
    /// </summary>
    private static void StartT01(UIManager ui)
    {
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        Assert.Equal("T-01", ui.MissionsMng.CrtMission.MissionCode);
    }

    [Fact]
    public void TheWatchButtonsTurnOnWhileTheCoinsScreenIsOpen_AndTheRewardedVideoPaysKeptAfterARestart()
    {
        // A boot with nothing saved asks for consent, and YES answers it before the coins screen
        // is opened.
        UIManager ui = Boot(prefsFile);
        Tap(ui, "YesButton");
        Tap(ui, "CoinsTab");
        string screen = ScreenPrinter.Print(ui);
        // Right after consent no ad is cached yet, so all three watch buttons are off.
        Assert.Contains("[WatchStaticAdButton] (off)", screen);
        Assert.Contains("[WatchVideoAdButton] (off)", screen);
        Assert.Contains("[WatchRewardedAdButton] (off)", screen);

        // Once the ads are cached, each button shows its reward: 50, 150 and 250 wings.
        WaitForAds();
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("[WatchStaticAdButton] WATCH AN AD | +50", screen);
        Assert.Contains("[WatchVideoAdButton] WATCH A VIDEO | +150", screen);
        Assert.Contains("[WatchRewardedAdButton] WATCH A REWARDED VIDEO | +250", screen);

        Tap(ui, "WatchRewardedAdButton");
        WaitForReward();
        // 450 is the 200 wings a new player holds plus the rewarded video's 250.
        Assert.Contains("[CoinsTab] (x) WINGS | 450", ScreenPrinter.Print(ui));
        // Restart reads the same prefs file, so this checks that the earned wings were saved.
        ui = Restart(prefsFile);
        Assert.Equal(450, ui.MissionsMng.GetCrtNumW());
    }

    [Fact]
    public void TheStaticAndVideoAdsPayTheirWings_ASkippedRewardedVideoNothing()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        WaitForAds();
        Tap(ui, "CoinsTab");

        Tap(ui, "WatchStaticAdButton");
        WaitForReward();
        // After the static ad, the total is 200 plus 50 (the +50 on its label) = 250. The video
        // then adds 150, for 400.
        Assert.Equal(200 + AdsSystem.StaticAdsNumWings, ui.MissionsMng.GetCrtNumW());
        Tap(ui, "WatchVideoAdButton");
        WaitForReward();
        Assert.Equal(200 + AdsSystem.StaticAdsNumWings + AdsSystem.RegularNumWings, ui.MissionsMng.GetCrtNumW());

        // The next ad shown ends skipped, so the rewarded video's 250 is never added and the total
        // stays at 200 + 50 + 150 = 400.
        MobileAds.SkipNextShow();
        Tap(ui, "WatchRewardedAdButton");
        WaitForReward();
        Assert.Equal(400, ui.MissionsMng.GetCrtNumW());
        Assert.Contains("[CoinsTab] (x) WINGS | 400", ScreenPrinter.Print(ui));
    }

    [Fact]
    public void WithRegularAdsOn_AMissionSwitchShowsAVideoThatPays_NotAgainWithinItsCoolOff()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        WaitForAds();
        Tap(ui, "CoinsTab");
        // With consent given and nothing changed, ads between missions start enabled.
        Assert.Contains("[RegularAdsButton] ADS BETWEEN MISSIONS | ENABLED", ScreenPrinter.Print(ui));
        Tap(ui, "MissionsTab");

        // Leaving the menu for a mission is a switch, so its video plays and pays RegularNumWings.
        StartT01(ui);
        WaitForReward();
        Assert.Equal(200 + AdsSystem.RegularNumWings, ui.MissionsMng.GetCrtNumW());

        Tap(ui, "PauseButton");
        // Going back to the menu is another switch, but it comes within the cool-off, so no ad
        // plays and the total does not change.
        Tap(ui, "PauseMenuBackToMenu");
        WaitForReward();
        Assert.Equal(Mission.TypeGameplay.Menu, ui.MissionsMng.CrtMission.TypeOfMission);
        Assert.Equal(200 + AdsSystem.RegularNumWings, ui.MissionsMng.GetCrtNumW());
    }

    [Fact]
    public void WithRegularAdsOff_AMissionSwitchShowsNoAd_AlsoAfterARestart()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "CoinsTab");
        // One tap turns the setting from ENABLED to DISABLED; the restart below checks that this
        // choice was saved.
        Tap(ui, "RegularAdsButton");
        Assert.Contains("[RegularAdsButton] ADS BETWEEN MISSIONS | DISABLED", ScreenPrinter.Print(ui));

        ui = Restart(prefsFile);
        // The ads are cached first, so a missing ad can only come from the setting and not from an
        // empty cache.
        WaitForAds();
        StartT01(ui);
        WaitForReward();
        Assert.Equal(200, ui.MissionsMng.GetCrtNumW());
    }

    [Fact]
    public void AnAdsPackPaysItsWingsUpFront_ItsAdsShowAtTheNextSwitches_KeptAcrossARestart()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "CoinsTab");
        // No ad cached yet: no pack, no wings, the error on the coins screen.
        Tap(ui, "AdsPackSmallButton");
        Assert.Equal(200, ui.MissionsMng.GetCrtNumW());
        Assert.Contains("AdsErrorLabel: The adverts system isn't operational!", ScreenPrinter.Print(ui));

        WaitForAds();
        Tap(ui, "AdsPackSmallButton");
        string screen = ScreenPrinter.Print(ui);
        // The pack pays at once: 200 + 500 = 700. While it runs, the other packs and the
        // watch-video offer are hidden.
        Assert.Contains("[CoinsTab] (x) WINGS | 700", screen);
        Assert.Contains("SelPackLabel: PACK OF 500 WINGS: 0 / 4 ADS SEEN", screen);
        Assert.DoesNotContain("[AdsPackMediumButton]", screen);
        Assert.DoesNotContain("[WatchVideoAdButton]", screen);

        // Its first ad at the next switch: no wings (they were paid), one ad fewer to go.
        Tap(ui, "MissionsTab");
        StartT01(ui);
        WaitForReward();
        Assert.Equal(700, ui.MissionsMng.GetCrtNumW());
        // Four ads in the pack, one seen, leaves three.
        Assert.Equal(3, ui.AdsSystem.SelPackCrtNumAds);

        ui = Restart(prefsFile);
        Tap(ui, "CoinsTab");
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("[CoinsTab] (x) WINGS | 700", screen);
        // The restart keeps the count of ads seen, as well as the wings.
        Assert.Contains("SelPackLabel: PACK OF 500 WINGS: 1 / 4 ADS SEEN", screen);

        // The other three, one at each switch once the videos' cool-off has passed; then the packs
        // and the regular offers are back.
        for (int seen = 2; seen <= 4; seen++)
        {
            // 450 frames of 0.1 s make 45 seconds, enough to pass the cool-off between videos.
            EngineLoop.Frames(450, 0.1f);
            // The tabs alternate, so every tap changes the screen: Aircraft for seen 2 and 4,
            // Missions for seen 3.
            Tap(ui, seen % 2 == 0 ? "AircraftTab" : "MissionsTab");
            WaitForReward();
            // After each ad the count left drops: 2, then 1, then 0.
            Assert.Equal(4 - seen, ui.AdsSystem.SelPackCrtNumAds);
        }
        Tap(ui, "CoinsTab");
        screen = ScreenPrinter.Print(ui);
        Assert.Equal(700, ui.MissionsMng.GetCrtNumW());
        // With none left the pack is over: its label is gone and the offers are back, while the
        // wings stay at 700.
        Assert.DoesNotContain("SelPackLabel", screen);
        Assert.Contains("[AdsPackSmallButton]", screen);
        Assert.Contains("[WatchVideoAdButton] WATCH A VIDEO", screen);
    }

    [Fact]
    public void AfterNo_NoAdIsLoadedAndTheCoinsScreenSaysWhy_ThePrivacyEntryAsksAgainAndYesLoadsThem()
    {
        UIManager ui = Boot(prefsFile);
        // NO declines consent to personalised ads.
        Tap(ui, "NoButton");
        // The answer is kept: the next start asks nothing.
        ui = Restart(prefsFile);
        Assert.False(ui.MessageBox.activeSelf);
        WaitForAds();
        // The start screen shows no error; the consent warning appears only on the coins screen.
        Assert.DoesNotContain("AdsErrorLabel", ScreenPrinter.Print(ui));
        Tap(ui, "CoinsTab");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[WatchRewardedAdButton] (off)", screen);
        Assert.Contains("AdsErrorLabel: WARNING! There might be fewer ads available because you haven't gave CONSENT.", screen);

        // The privacy entry asks the consent question again, and YES then lets the ads load.
        Tap(ui, "PrivacyButton");
        Assert.Contains("MessageLabel: PRIVACY: DO YOU CONSENT TO PERSONALISED ADS?", ScreenPrinter.Print(ui));
        Tap(ui, "YesButton");
        WaitForAds();
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("[WatchRewardedAdButton] WATCH A REWARDED VIDEO", screen);
        Assert.DoesNotContain("AdsErrorLabel", screen);
    }
}
