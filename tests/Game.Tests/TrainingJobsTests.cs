// The trainings of the missions list as a player runs them from the start: listed after the missions, opened in their chain, started from their briefings and flown to their ends through their modules' own code.
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class TrainingJobsTests : EngineTest, System.IDisposable
{
    const float Dt = 1f / 50f;

    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

    public TrainingJobsTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    void System.IDisposable.Dispose()
    {
        errors.Dispose();
        Input.ResetAll();
        Dispose();
    }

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

    // Frames until the condition holds (false if the time runs out first).
    public static bool RunUntil(System.Func<bool> done, float maxSeconds)
    {
        for (float t = 0f; t < maxSeconds; t += Dt)
        {
            if (done())
            {
                return true;
            }
            EngineLoop.Frame(Dt);
        }
        return done();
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
        output.WriteLine(screen);
        Assert.True(screen.IndexOf("[M-02]") < screen.IndexOf("[TRAIN-TAXI]"));
        Assert.Contains("[TRAIN-TAXI] TRAIN-TAXI | TAXI AND TAKE-OFF | +30", screen);
        Assert.Contains("[TRAIN-STALL] (off) TRAIN-STALL | STALL RECOVERY", screen);
        Assert.Contains("[TRAIN-FOLLOW] TRAIN-FOLLOW | FORMATION | +40", screen);
        Assert.Contains("ProgressLabel: 0 / 11", screen);

        // The taxi training passed (skipped for the fee here) opens the stall training.
        Tap(ui, "TRAIN-TAXI");
        Assert.Contains("TitleLabel: TUTORIAL TRAIN-TAXI - TAXI AND TAKE-OFF", ScreenPrinter.Print(ui));
        Tap(ui, "SkipButton");
        Tap(ui, "YesButton");
        Assert.Equal(LockState.Unlocked, ui.MissionsMng.FindMission("TRAIN-STALL").LockStatus);
        Assert.Contains("[TRAIN-STALL] TRAIN-STALL | STALL RECOVERY | +40", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }


    // ---------- job 16: taxi and take-off training ----------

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
        output.WriteLine("at {0}, {1} gates", phys.transform.position, mng.NumCheckpointsReached);
        errors.AssertNone();
    }

    // ---------- job 14: stall training ----------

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
        errors.AssertNone();
    }

    // ---------- job 19: emergency landing ----------

    [Fact]
    public void EmergencyLanding_ReportsTheFlatDistanceToTheLandingSiteAsTheMissionsProgress()
    {
        MissionsManager mng = StartTraining(prefsFile, "TRAIN-EMERGENCY", out UIManager ui, "TRAIN-TAXI", "TRAIN-STALL");
        Mission mission = mng.CrtMission;
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        Assert.Equal(Mission.TypeGameplay.EmergencyLanding, mission.TypeOfMission);

        // Gliding north: the module's distance (height left out) shrinks with the aircraft's.
        EngineLoop.Frames(5, Dt);
        Vector3 site = mission.GetCheckpoint(1).Position;
        Assert.Equal(Useful.GetPlanarVector2D(site - phys.Position).magnitude, mng.Param01Mission, 0);
        float before = mng.Param01Mission;
        EngineLoop.Frames(100, Dt);
        Assert.InRange(mng.Param01Mission, before - 200f, before - 50f);
        Assert.Equal(Useful.GetPlanarVector2D(site - phys.Position).magnitude, mng.Param01Mission, 0);

        // The pause menu shows it as the distance to the location.
        Tap(ui, "PauseButton");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("DISTANCE TO LOCATION", screen);
        Assert.Contains(string.Format("{0:F0} m", mng.Param01Mission), screen);
        errors.AssertNone();
    }
}
