// The menu jobs as the start program joins them: boot to the main menu, unlocks against the balance, balance, unlocks and settings kept across restarts.
using UnityEngine;
using Xunit;
using static TestGame;

public class MenuJobsTests : EngineTest
{
    /// <summary>
    /// Looks a mission up by its code through the missions manager, so the tests can check its lock
    /// state and unlock cost directly instead of reading them off the printed screen.
    /// </summary>
    private static Mission FindMission(UIManager ui, string code)
    {
        return ui.MissionsMng.FindMission(code);
    }

    [Fact]
    public void Boot_ShowsMainMenuWithMissionsAndStartFunds()
    {
        UIManager ui = Boot(prefsFile);

        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("== MissionsMenu ==", screen);
        Assert.Contains("[T-01] T-01 | FIRST TAKEOFF | +40", screen);
        Assert.Contains("[T-02] (off) T-02", screen);
        Assert.Contains("[M-01] M-01 | ISLAND HOPPER | -400", screen);
        // The coins tab prints the starting balance of 200, and the next check ties that balance
        // to the manager's default start funds.
        Assert.Contains("[CoinsTab] ( ) WINGS | 200", screen);
        Assert.Equal(ui.MissionsMng.DefaultStartFunds, ui.MissionsMng.GetCrtNumW());
        // Right after boot the current mission is the menu itself, not a flyable one.
        Assert.Equal(Mission.TypeGameplay.Menu, ui.MissionsMng.CrtMission.TypeOfMission);
    }

    [Fact]
    public void Restart_KeepsTheSavedBalanceAndTheBoughtMissionWithItsUnlock()
    {
        UIManager ui = Boot(prefsFile);
        // Tapping the locked T-03 buys it, leaving 200 - 150 = 50.
        Tap(ui, "T-03");
        Assert.Equal(50, ui.MissionsMng.GetCrtNumW());

        // The restart reads the same prefs file, so whatever survives it must have been saved
        // there when it was bought.
        ui = Restart(prefsFile);

        Assert.Equal(50, ui.MissionsMng.GetCrtNumW());
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[CoinsTab] ( ) WINGS | 50", screen);
        Assert.Contains("[T-03] T-03 | LANDING | +80 | Trainer", screen);
        Assert.Equal(LockState.Unlocked, FindMission(ui, "T-03").LockStatus);
        // Once bought, the mission's cost reads 0, so tapping it again opens its briefing and
        // leaves the balance at 50.
        Assert.Equal(0, FindMission(ui, "T-03").UnlockCost);
        Tap(ui, "T-03");
        // The unlock that came with the purchase is still shown as open after the restart.
        Assert.Contains("ReqLabel: RUNWAY-SOUTH Unlocked", ScreenPrinter.Print(ui));
        Assert.Equal(50, ui.MissionsMng.GetCrtNumW());
    }

    [Fact]
    public void UnlockCostingMoreThanTheBalance_IsRefusedWithTheNotice()
    {
        UIManager ui = Boot(prefsFile);

        // M-01 costs 400, twice the 200 balance.
        Tap(ui, "M-01");

        Assert.Equal(LockState.Locked, FindMission(ui, "M-01").LockStatus);
        Assert.Equal(200, ui.MissionsMng.GetCrtNumW());
        // A refused purchase opens the coins menu with its notice, and the briefing stays closed.
        Assert.True(ui.CoinsMenu.gameObject.activeInHierarchy);
        Assert.True(ui.CoinsMenu.NotEnoughFunds.activeInHierarchy);
        Assert.False(ui.BriefingMenu.gameObject.activeInHierarchy);
        Assert.Contains("NOT ENOUGH WINGS", ScreenPrinter.Print(ui));
    }

    [Fact]
    public void UnlockCostingLessThanTheBalance_IsPaidAndOpensTheBriefing()
    {
        UIManager ui = Boot(prefsFile);

        Tap(ui, "T-03");

        Assert.Equal(LockState.Unlocked, FindMission(ui, "T-03").LockStatus);
        Assert.Equal(200 - 150, ui.MissionsMng.GetCrtNumW());
        Assert.True(ui.BriefingMenu.gameObject.activeInHierarchy);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("TitleLabel: TUTORIAL T-03 - LANDING", screen);
        Assert.Contains("ReqLabel: RUNWAY-SOUTH Unlocked", screen);
        Assert.Contains("[CoinsTab] ( ) WINGS | 50", screen);
    }

    [Fact]
    public void ChangedSettings_SurviveARestart()
    {
        UIManager ui = Boot(prefsFile);
        Tap(ui, "SettingsButton");
        Assert.Contains("[TerrainBumpCheckbox] (x)", ScreenPrinter.Print(ui));
        Tap(ui, "TerrainBumpCheckbox");
        // One tap on the units slider moves it to 0.5, which the label reads as the aviation
        // standard.
        Tap(ui, "UnitsMeasureSlider");
        Assert.Contains("UnitsStandardLabel: AVIATION STANDARD", ScreenPrinter.Print(ui));

        ui = Restart(prefsFile);
        Tap(ui, "SettingsButton");

        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[TerrainBumpCheckbox] ( )", screen);
        Assert.Contains("[UnitsMeasureSlider] = 0.5", screen);
        Assert.Contains("UnitsStandardLabel: AVIATION STANDARD", screen);
        // The unchecked box also reaches the game's static terrain flag after the restart.
        Assert.False(Useful.TerrainBump);
    }
}
