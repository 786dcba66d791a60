// The mission jobs as a player runs them from the start program: a mission started from its briefing and flown to its end screen, a crash, pause and restart, skipping, the basic training, and the rules they rest on.
using UnityEngine;
using Xunit;
using static TestGame;

public class MissionJobsTests : EngineTest
{
    const float Dt = 1f / 50f;

    // From the missions menu: the mission's button, then START in its briefing.
    private static void StartFromBriefing(UIManager ui, string code)
    {
        Tap(ui, code);
        Tap(ui, "StartButton");
        Assert.Equal(code, ui.MissionsMng.CrtMission.MissionCode);
    }

    // From the missions menu: the mission's button, SKIP in its briefing, YES to the fee.
    private static void SkipFromBriefing(UIManager ui, string code)
    {
        Tap(ui, code);
        Tap(ui, "SkipButton");
        Assert.Contains("SKIP THIS MISSION FOR 100 WINGS?", ScreenPrinter.Print(ui));
        Tap(ui, "YesButton");
    }

    // Holds the wings level and the present heading and height for a while.
    private static void HoldLevel(AircraftPhysics phys, float seconds)
    {
        Transform t = phys.transform;
        Vector3 target = t.position + Useful.GetPlanarVector(t.forward).normalized * 500f;
        for (float time = 0f; time < seconds; time += Dt)
        {
            target += Useful.GetPlanarVector(phys.Velocity) * Dt;
            Steer(phys, target);
            EngineLoop.Frame(Dt);
        }
    }

    // ---------- a mission from its briefing to its end screen ----------

    [Fact]
    public void MissionStartedFromItsBriefing_IsFlownThroughItsCheckpointsToTheEndScreen()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        StartFromBriefing(ui, "T-01");

        // The gameplay panel is up on the player's trainer, made from its prefab as the mission's object 0.
        Mission mission = mng.CrtMission;
        Assert.True(ui.GamePanel.gameObject.activeInHierarchy);
        Assert.False(ui.MenusPanel.gameObject.activeInHierarchy);
        Assert.Equal(Mission.TypeGameplay.Route, mission.TypeOfMission);
        Assert.Equal(ControlStatus.Active, mission.CrtControllable.State);
        Assert.Same(mission.MissionObjects[0].GameObjReference, mission.CrtControllable.gameObject);
        Assert.Equal(3, mission.NumCheckpoints);

        FlyRoute(mng, 90f);

        // Each gate was collected by its own check as the trainer passed it (lifting off and
        // climbing along the runway); the last one ended the mission.
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(3, mng.NumCheckpointsReached);
        Assert.Equal(0, mng.NumCheckpointsMissed);
        Assert.Equal(ControlStatus.NoUserInput, mission.CrtControllable.State);
        Assert.Contains("LEVEL COMPLETED", ScreenPrinter.Print(ui));

        Tap(ui, "EndPauseButton");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("== EndMenu ==", screen);
        Assert.Contains("GeneralInfoLabel: LEVEL COMPLETED", screen);
        Assert.Contains("ProgressVal1: SUCCESS", screen);
        Assert.Contains("ProgressVal3: 3 / 3", screen);
        Assert.Contains("ProgressVal5: +40", screen);
        Assert.Equal(200 + 40, mng.GetCrtNumW());
        Assert.Equal(LockState.CanGoNext, mission.LockStatus);

        // Back to the menu: the mission the reward opened has its briefing up.
        Tap(ui, "EndMenuBackToMenu");
        Assert.Contains("TitleLabel: TUTORIAL T-02 - BASIC FLIGHT", ScreenPrinter.Print(ui));
        errors.AssertNone();

        ui = Restart(prefsFile);
        Assert.Equal(200 + 40, ui.MissionsMng.GetCrtNumW());
        Assert.Equal(LockState.CanGoNext, ui.MissionsMng.FindMission("T-01").LockStatus);
        Assert.Equal(LockState.Unlocked, ui.MissionsMng.FindMission("T-02").LockStatus);
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("ProgressLabel: 1 / 15", screen);
        Assert.Contains("[T-02] T-02 | BASIC FLIGHT | +60", screen);

        // Passed again, it pays no more.
        StartFromBriefing(ui, "T-01");
        FlyRoute(ui.MissionsMng, 90f);
        Assert.Equal(1, ui.MissionsMng.MissionOver);
        Assert.Equal(200 + 40, ui.MissionsMng.GetCrtNumW());
    }

    [Fact]
    public void AircraftDestroyedDuringTheMission_FailsItWithNoReward()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        StartFromBriefing(ui, "T-01");
        Mission mission = mng.CrtMission;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(100, Dt);

        // A click beside the debug damage panel's buttons does nothing; its "Full Fuselage" button
        // (second column, sixth row at 1280 x 720) wrecks the aircraft; its Damageable tells the
        // mission through the reserved receiver.
        Click(new Vector3(1200f, 100f, 0f));
        Assert.False(mission.CrtControllable.GetComponent<Damageable>().WreckTypes[0].IsAppliedAlready);
        Assert.Equal(0, mng.MissionOver);
        Click(new Vector3(440f, 720f - 590f, 0f));
        EngineLoop.Frames(2, Dt);

        Assert.Equal(-1, mng.MissionOver);
        Assert.Contains("LEVEL FAILED", ScreenPrinter.Print(ui));
        Assert.Contains("CAUSE: Aircraft destroyed", ScreenPrinter.Print(ui));
        Tap(ui, "EndPauseButton");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("ProgressVal1: FAILURE", screen);
        Assert.Contains("ProgressVal5: 0", screen);
        Assert.Equal(200, mng.GetCrtNumW());
        Assert.Equal(LockState.Unlocked, mission.LockStatus);
        Assert.Equal(LockState.LockedAway, mng.FindMission("T-02").LockStatus);
        errors.AssertNone();
    }

    // ---------- pause, resume, restart, back to the menu ----------

    [Fact]
    public void PausedMission_ResumesRestartsAndGoesBackToTheMenu()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        StartFromBriefing(ui, "T-01");
        Controllable aircraft = mng.CrtMission.CrtControllable;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(250, Dt);

        Tap(ui, "PauseButton");
        Vector3 pausedAt = aircraft.transform.position;
        float pausedTimer = mng.TimerMission;
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("== PauseMenu ==", screen);
        Assert.Contains("GeneralInfoLabel: T-01 - FIRST TAKEOFF", screen);
        Assert.Contains("ProgressDescr2: CHECKPOINTS REACHED", screen);
        Assert.Contains("ProgressVal2: 0 / 3", screen);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(ControlStatus.Paused, aircraft.State);
        EngineLoop.Frames(50, Dt);
        Assert.Equal(pausedAt, aircraft.transform.position);
        Assert.Equal(pausedTimer, mng.TimerMission);

        Tap(ui, "PauseMenuResume");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(ControlStatus.Active, aircraft.State);
        Assert.True(aircraft.transform.position.z > pausedAt.z + 2f);

        // Restart: the same mission again from its start, a new aircraft on the runway.
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuRestart");
        Assert.Equal("T-01", mng.CrtMission.MissionCode);
        Controllable again = mng.CrtMission.CrtControllable;
        Assert.True(aircraft == null);
        Assert.InRange(again.transform.position.z, -501f, -499f);
        Assert.True(mng.TimerMission < 1f);
        Assert.Equal(ControlStatus.Active, again.State);

        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        Assert.Equal(Mission.TypeGameplay.Menu, mng.CrtMission.TypeOfMission);
        Assert.Contains("== MissionsMenu ==", ScreenPrinter.Print(ui));
        Assert.Equal(LockState.Unlocked, mng.FindMission("T-01").LockStatus);
        Assert.Equal(200, mng.GetCrtNumW());
        errors.AssertNone();
    }

    // ---------- skipping a mission for its fee ----------

    [Fact]
    public void SkipWithEnoughWings_PaysTheFeeAndOpensTheNextMission()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;

        SkipFromBriefing(ui, "T-01");

        // Passed for the fee: no reward wings, but the next mission opens; all saved.
        Assert.Equal(200 - 100, mng.GetCrtNumW());
        Assert.Equal(LockState.CanGoNext, mng.FindMission("T-01").LockStatus);
        Assert.Equal(LockState.Unlocked, mng.FindMission("T-02").LockStatus);
        Assert.Contains("== MissionsMenu ==", ScreenPrinter.Print(ui));
        ui = Restart(prefsFile);
        Assert.Equal(100, ui.MissionsMng.GetCrtNumW());
        Assert.Equal(LockState.CanGoNext, ui.MissionsMng.FindMission("T-01").LockStatus);
        Assert.Equal(LockState.Unlocked, ui.MissionsMng.FindMission("T-02").LockStatus);
        errors.AssertNone();
    }

    [Fact]
    public void SkipWithTooFewWings_IsRefusedWithTheNotice()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        // Opening T-03 costs 150 of the 200 wings.
        Tap(ui, "T-03");
        Assert.Equal(50, mng.GetCrtNumW());

        Tap(ui, "SkipButton");
        Tap(ui, "YesButton");

        Assert.Equal(50, mng.GetCrtNumW());
        Assert.Equal(LockState.Unlocked, mng.FindMission("T-03").LockStatus);
        Assert.True(ui.CoinsMenu.NotEnoughFunds.activeInHierarchy);
        errors.AssertNone();
    }

    // ---------- the basic flight training ----------

    [Fact]
    public void BasicTraining_HandsOverTheControlsStepByStepAndEndsOnItsCheckpoints()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        SkipFromBriefing(ui, "T-01");
        StartFromBriefing(ui, "T-02");

        // The module, made as the mission's object 1, locks every axis and holds the cruise speed.
        Mission mission = mng.CrtMission;
        ModBasicTraining mod = mission.MissionObjects[1].GameObjReference.GetComponent<ModBasicTraining>();
        Assert.NotNull(mod);
        AircraftUserInput input = (AircraftUserInput)mission.CrtControllable;
        Assert.Equal(LimitedControl.All, input.Limited);
        // The welcome message shows half a second in.
        EngineLoop.Frames(25, Dt);
        Assert.Contains("Controls are locked for now", ScreenPrinter.Print(ui));

        Tap(ui, "ContinueButton");
        Assert.Equal(LimitedControl.NoYaw, input.Limited);
        Assert.Contains("PITCH: pull back", ScreenPrinter.Print(ui));

        AircraftPhysics phys = (AircraftPhysics)input.PhysSystem;
        SetPitchAxis(-0.6f);
        EngineLoop.Frames(5, Dt);
        Assert.Equal(LimitedControl.NoYaw, input.Limited);
        SetPitchAxis(0.6f);
        EngineLoop.Frames(5, Dt);
        Assert.Equal(LimitedControl.NoPitch, input.Limited);
        Assert.Contains("ROLL: bank the wings", ScreenPrinter.Print(ui));
        HoldLevel(phys, 3f);

        Input.SetAxis("Roll", 0.6f);
        EngineLoop.Frames(5, Dt);
        Assert.Equal(LimitedControl.Unlimited, input.Limited);
        HoldLevel(phys, 3f);

        // The first series now waits ahead of the aircraft; the second follows once two are flown.
        Assert.Equal(3, mission.FirstCrtCheckpoint.Id);
        FlyRoute(mng, 90f);

        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(4, mng.NumCheckpointsReached);
        Assert.Equal(200 - 100 + 60, mng.GetCrtNumW());
        // Its reward names T-03, whose unlock costs 150: not opened for free.
        Assert.Equal(LockState.Locked, mng.FindMission("T-03").LockStatus);
        Assert.NotEqual(LockState.Unlocked, mng.FindUnlock("RUNWAY-SOUTH").LockStatus);
        errors.AssertNone();
    }
}
