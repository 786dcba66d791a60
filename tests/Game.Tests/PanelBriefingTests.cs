// The briefings of M-04 and M-03 played from the start: they name the gates that complete the missions.
using UnityEngine;
using Xunit;
using static TestGame;

public class PanelBriefingTests : EngineTest
{
    // M-04 bought (180 of the 200 wings): its briefing names the two gates; left flying, not a shot
    // fired, the gunship passes them and the mission is won (+180), the truck standing. Its reward
    // buys M-03, whose briefing names the same gates.
    [Fact]
    public void M04AndM03BriefingsNameTheGatesThatCompleteThem()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-04");
        Assert.Contains("BriefText: Fly the gunship through the two gates beyond the runway, 300 m up: they complete the mission.", ScreenPrinter.Print(ui));
        Tap(ui, "StartButton");
        Assert.True(RunUntil(() => ui.MissionsMng.MissionOver != 0, 90f), "not over");
        Assert.Equal(1, ui.MissionsMng.MissionOver);
        Assert.False(GameObject.Find("TargetTruck").GetComponent<Damageable>().IsFullyDestroyed);
        Assert.Equal(20 + 180, ui.MissionsMng.GetCrtNumW());
        Tap(ui, "EndPauseButton");
        Tap(ui, "EndMenuBackToMenu");
        Tap(ui, "MissionsTab");
        Tap(ui, "M-03");
        Assert.Contains("BriefText: Fly the cargo plane through the two gates beyond the runway, 300 m up: they complete the mission.", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }
}
