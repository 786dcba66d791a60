// The trainings of the missions list as a player runs them from the start: listed after the missions, opened in their chain, started from their briefings and flown to their ends through their modules' own code.
using UnityEngine;
using Xunit;
using static TestGame;

public class TrainingJobsTests : EngineTest
{
    const float Dt = 1f / 50f;

    /// <summary>
    /// Boots to the missions list (no ads consent), skips the given trainings from their briefings
    /// for the fee (each opens the next), then starts the training from its briefing.
    /// </summary>
    public static MissionsManager StartTraining(string prefsFile, string code, out UIManager ui, params string[] skipped)
    {
        ui = BootDecliningAdsConsent(prefsFile);
        foreach (string skip in skipped)
        {
            Tap(ui, skip);
            Tap(ui, "SkipButton");
            Tap(ui, "YesButton");
        }
        Tap(ui, code);
        Tap(ui, "StartButton");
        EngineLoop.Frames(Program.FramesPerStep, Dt);
        MissionsManager mng = ui.MissionsMng;
        Assert.Equal(code, mng.CrtMission.MissionCode);
        Assert.True(ui.GamePanel.gameObject.activeInHierarchy);
        return mng;
    }

    // Where the runway strip lies now (the world moves with the floating origin).
    private static Vector3 Runway(float z)
    {
        return GameObject.Find("Runway").transform.position + new Vector3(0f, 0f, z);
    }

    // How straight the main camera looks at a point (1: dead ahead).
    private static float CameraAim(Vector3 point)
    {
        Transform cam = Camera.main.transform;
        return Vector3.Dot(cam.forward, (point - cam.position).normalized);
    }

    // ---------- the trainings in the missions list ----------

    [Fact]
    public void Trainings_AreListedAfterTheMissions_AndPassingOneOpensTheNext()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        string screen = ScreenPrinter.Print(ui);
        Assert.True(screen.IndexOf("[M-02]") < screen.IndexOf("[TRAIN-TAXI]"));
        Assert.Contains("[TRAIN-TAXI] TRAIN-TAXI | TAXI AND TAKE-OFF | +30", screen);
        Assert.Contains("[TRAIN-STALL] (off) TRAIN-STALL | STALL RECOVERY", screen);
        Assert.Contains("[TRAIN-FOLLOW] TRAIN-FOLLOW | FORMATION | +40", screen);
        Assert.Contains("ProgressLabel: 0 / 15", screen);

        // The taxi training passed (skipped for the fee here) opens the stall training.
        Tap(ui, "TRAIN-TAXI");
        Assert.Contains("TitleLabel: TUTORIAL TRAIN-TAXI - TAXI AND TAKE-OFF", ScreenPrinter.Print(ui));
        Tap(ui, "SkipButton");
        Tap(ui, "YesButton");
        Assert.Equal(LockState.Unlocked, ui.MissionsMng.FindMission("TRAIN-STALL").LockStatus);
        Assert.Contains("[TRAIN-STALL] TRAIN-STALL | STALL RECOVERY | +40", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }


    // ---------- taxi and take-off training ----------

    [Fact]
    public void TaxiTakeoffTraining_CameraTracksTheNextGate_AndTheTakeoffStepsChangeCameraAndControls()
    {
        MissionsManager mng = StartTraining(prefsFile, "TRAIN-TAXI", out UIManager ui);
        Mission mission = mng.CrtMission;
        AircraftUserInput input = (AircraftUserInput)mission.CrtControllable;
        AircraftPhysics phys = (AircraftPhysics)input.PhysSystem;
        FollowCams cams = ui.GamePanel.Cams;
        Assert.NotNull(mission.MissionObjects[1].GameObjReference.GetComponent<ModTaxiTakeoffTraining>());

        // Taxiing (the desktop throttle axis moves the lever: pushed while slower than 8 m/s, pulled
        // back while faster) through the first gate: the floating camera turns to the next one.
        System.Func<int, bool> taxiTo = n =>
        {
            Input.SetAxis("Throttle", phys.ForwardSpeed < 8f ? 1f : -1f);
            return mng.NumCheckpointsReached == n;
        };
        Assert.True(RunUntil(() => taxiTo(1), 30f), "first taxi gate not reached");
        Assert.False(RunUntil(() => taxiTo(2), 1f));
        Assert.Equal(CamPivot.Flavour.Forward_Floating, cams.CrtCamPivot.Flavo);
        Assert.True(CameraAim(mission.GetCheckpoint(2).Position) > 0.99f, "camera not on gate 2");

        // Through the second: the line-up box; ALIGN attaches the view forward and locks the stick.
        Assert.True(RunUntil(() => taxiTo(2), 30f), "second taxi gate not reached");
        Input.SetAxis("Throttle", -1f);
        Assert.True(RunUntil(() => phys.Throttle < 0.5f, 10f));
        Input.SetAxis("Throttle", 0f);
        EngineLoop.Frames(10, Dt);
        Assert.Contains("tap ALIGN", ScreenPrinter.Print(ui));
        Tap(ui, "AlignButton");
        Assert.Equal(CamPivot.Flavour.Forward_Attached, cams.CrtCamPivot.Flavo);
        Assert.Equal(LimitedControl.NoPitch | LimitedControl.NoRoll | LimitedControl.NoYaw, input.Limited);

        // Full throttle hands the stick over; rolling, the line-up trigger is done by the module.
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() => input.Limited == LimitedControl.Unlimited, 5f), "stick not handed over");
        Assert.True(RunUntil(() => mission.GetCheckpoint(3).IsCollected == Checkpoint.Collected.Yes, 20f), "line-up trigger not completed");
        Assert.Equal(4, mission.FirstCrtCheckpoint.Id);

        // Rotating past take-off speed: lift-off turns the view to the left side, the climb-out back forward.
        Assert.True(RunUntil(() =>
        {
            Input.SetAxis("Pitch", phys.ForwardSpeed > phys.TakeOffSpeed ? Mathf.Clamp(3f * (-0.12f - phys.PitchAngle), -0.5f, 0f) : 0f);
            return cams.CrtCamPivot.Flavo == CamPivot.Flavour.Left_Attached;
        }, 40f), "no lift-off");
        Assert.True(RunUntil(() =>
        {
            Input.SetAxis("Pitch", Mathf.Clamp(3f * (-0.15f - phys.PitchAngle), -0.5f, 0.5f));
            return cams.CrtCamPivot.Flavo == CamPivot.Flavour.Forward_Attached;
        }, 40f), "no climb-out");
        // Through the climb-out gates: passed, its reward paid and the stall training opened.
        Assert.True(RunUntil(() =>
        {
            if (mng.MissionOver != 0)
            {
                return true;
            }
            Steer(phys, mission.FirstCrtCheckpoint.Position);
            return false;
        }, 60f), "not ended");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(4, mng.NumCheckpointsReached);
        Assert.Equal(200 + 30, mng.GetCrtNumW());
        Assert.Equal(LockState.Unlocked, mng.FindMission("TRAIN-STALL").LockStatus);
        errors.AssertNone();
    }

    // ---------- stall training ----------

    [Fact]
    public void StallTraining_GuidesIntoAndOutOfTheStall_AndItsLastTriggerEndsIt()
    {
        MissionsManager mng = StartTraining(prefsFile, "TRAIN-STALL", out UIManager ui, "TRAIN-TAXI");
        Mission mission = mng.CrtMission;
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        Assert.NotNull(mission.MissionObjects[1].GameObjReference.GetComponent<ModStallTraining>());
        EngineLoop.Frames(5, Dt);
        Assert.Contains("INDUCE STALL", ScreenPrinter.Print(ui));

        // Throttle back and the nose up (wings level) until the aircraft stalls: the stall checkpoint
        // is done, and the module asks for the recovery.
        Input.SetAxis("Throttle", -1f);
        Assert.True(RunUntil(() =>
        {
            Input.SetAxis("Roll", Mathf.Clamp(-2f * phys.RollAngle, -1f, 1f));
            Input.SetAxis("Pitch", -1f);
            return phys.IsStalling;
        }, 60f), "no stall");
        Assert.True(RunUntil(() => mission.GetCheckpoint(1).IsCollected == Checkpoint.Collected.Yes, 2f), "stall checkpoint not done");
        EngineLoop.Frames(5, Dt);
        Assert.Contains("RECOVER FROM STALL", ScreenPrinter.Print(ui));

        // Nose down with power until flying again: the recovery trigger, then the last one.
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() =>
        {
            Input.SetAxis("Roll", Mathf.Clamp(-2f * phys.RollAngle, -1f, 1f));
            Input.SetAxis("Pitch", phys.IsStalling ? 1f : 0f);
            return mission.GetCheckpoint(2).IsCollected == Checkpoint.Collected.Yes;
        }, 60f), "no recovery");
        Assert.DoesNotContain("RECOVER FROM STALL", ScreenPrinter.Print(ui));
        Input.ResetAll();
        Assert.True(RunUntil(() => mng.MissionOver != 0, 10f), "not ended");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(Checkpoint.Collected.Yes, mission.GetCheckpoint(3).IsCollected);
        Assert.Equal(200 - 100 + 40, mng.GetCrtNumW());
        errors.AssertNone();
    }

    // ---------- T-03: the landing training ----------

    [Fact]
    public void LandingTraining_TakesThePilotFromFinalToTheTouchdown_AndFinishEndsIt()
    {
        // T-03's unlock costs 150 of the 200 wings.
        MissionsManager mng = StartTraining(prefsFile, "T-03", out UIManager ui);
        Mission mission = mng.CrtMission;
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        Assert.NotNull(mission.MissionObjects[1].GameObjReference.GetComponent<ModLandingTraining>());
        EngineLoop.Frames(30, Dt);
        Assert.Contains("throttle back to idle", ScreenPrinter.Print(ui));

        // Throttled back: the module has the approach trigger done, the landing one is next.
        Input.SetAxis("Throttle", -1f);
        Assert.True(RunUntil(() => mission.GetCheckpoint(1).IsCollected == Checkpoint.Collected.Yes, 5f), "approach trigger not done");
        Assert.Equal(2, mission.FirstCrtCheckpoint.Id);
        Assert.Contains("pull back gently to flare", ScreenPrinter.Print(ui));

        // Gliding down to the runway and flaring: on the wheels, FINISH ends the training.
        Assert.True(RunUntil(() => { Glide(phys, Runway(-300f)); return ScreenPrinter.Print(ui).Contains("tap FINISH"); }, 60f), "no touchdown");
        Assert.True(RunUntil(() => { Glide(phys, Runway(-300f)); return phys.IsGrounded; }, 10f), "not on the wheels");
        Tap(ui, "FinishButton");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(200 - 150 + 80, mng.GetCrtNumW());
        Assert.Equal(LockState.CanGoNext, mission.LockStatus);
        errors.AssertNone();
    }

    // ---------- emergency landing ----------

    [Theory]
    [InlineData(-1000f, true)]
    [InlineData(600f, false)]
    public void EngineFailure_LeavesNoThrust_AndOnlyALandingNearTheRunwayWinsTheReward(float brakeFromPastSite, bool won)
    {
        MissionsManager mng = StartTraining(prefsFile, "TRAIN-EMERGENCY", out UIManager ui, "TRAIN-TAXI", "TRAIN-STALL");
        Mission mission = mng.CrtMission;
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        Assert.Equal(Mission.TypeGameplay.EmergencyLanding, mission.TypeOfMission);
        // Started in flight with its gear up: the wheel brakes act once it is lowered.
        Tap(ui, "GearButton");

        // The tank is empty: the engine stops, full throttle gives no thrust.
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() => { Glide(phys, Runway(-300f)); return phys.EnginesActiveRatio == 0f; }, 10f), "engine still running");
        EngineLoop.Frames(100, Dt);
        Assert.Equal(0f, phys.EnginesActiveRatio);
        Assert.Equal(0f, phys.ThrustAcc, 3);

        // The module's distance is the flat one to the landing site; the pause menu shows it.
        Vector3 site = mission.GetCheckpoint(1).Position;
        Assert.Equal(Useful.GetPlanarVector2D(site - phys.Position).magnitude, mng.Param01Mission, 0);
        Tap(ui, "PauseButton");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("DISTANCE TO LOCATION", screen);
        Assert.Contains(string.Format("{0:F0} m", mng.Param01Mission), screen);
        Tap(ui, "PauseMenuResume");

        // Glided down to the runway, its heights called down to 10 ft, and braked to a stop (at
        // once, or only 600 m past the site): passed, rewarded only when stopped within 500 m of
        // the site.
        var calls = new System.Collections.Generic.List<string>();
        Assert.True(RunUntil(() =>
        {
            Glide(phys, Runway(-300f));
            foreach (Transform sfx in ui.GamePanel.WarnDisplay.transform)
            {
                string call = sfx.GetComponent<AudioSource>()?.clip.name;
                if (sfx.name == "TempSFX" && !calls.Contains(call))
                    calls.Add(call);
            }
            if (phys.IsGrounded)
            {
                Input.ResetAll();
                Input.SetAxis("Brakes", phys.Position.z - mission.GetCheckpoint(1).Position.z > brakeFromPastSite ? 1f : 0f);
            }
            return mng.MissionOver != 0;
        }, 180f), "not landed at " + phys.Position);
        Assert.EndsWith("Minimums50 Minimums40 Minimums30 Minimums20 Minimums10", string.Join(" ", calls));
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(won, mng.Param01Mission < 500f);
        Assert.Equal(won, mission.Rewards[0].IsWon);
        Assert.Equal(won ? 80 : 0, mng.GetCrtNumW());
        errors.AssertNone();
    }
}
