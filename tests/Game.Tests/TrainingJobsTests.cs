// The training jobs run through their modules' own code: each training mission started as the game starts a mission, its module made as a mission object and driven by its tutorial, checkpoints and messages.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class TrainingJobsTests : EngineTest, System.IDisposable
{
    const float Dt = 1f / 50f;

    readonly ITestOutputHelper output;
    readonly List<string> errors = new List<string>();

    public TrainingJobsTests(ITestOutputHelper output)
    {
        this.output = output;
        Application.logMessageReceived += OnLog;
    }

    // Scripts' exceptions are logged by the engine loop, not thrown (the debug damage panel's reads
    // during a mission switch aside).
    void OnLog(string condition, string stackTrace, LogType type)
    {
        if ((type == LogType.Exception || type == LogType.Error) && !(stackTrace ?? "").Contains("MissionsManager.OnGUI"))
        {
            errors.Add(type + ": " + condition + "\n" + stackTrace);
        }
    }

    void AssertNoErrors()
    {
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    void System.IDisposable.Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Input.ResetAll();
        Dispose();
    }

    /// <summary>
    /// Boots to the main menu (no ads consent), adds the training mission to the scene's missions and
    /// starts it as the briefing's START does: MissionsManager.StartNewMission, then frames until
    /// the gameplay is on.
    /// </summary>
    private MissionsManager StartTraining(string code, out UIManager ui)
    {
        ui = Program.Start(prefsFile);
        if (ui.MessageBox.activeSelf)
        {
            Assert.True(Program.Tap(ui, "NoButton"));
        }
        MissionsManager mng = ui.MissionsMng;
        Assert.NotNull(MainScene.AddTrainingMission(mng, code));
        mng.StartCoroutine(mng.StartNewMission(code));
        EngineLoop.Frames(Program.FramesPerStep, Dt);
        Assert.Equal(code, mng.CrtMission.MissionCode);
        Assert.True(ui.GamePanel.gameObject.activeInHierarchy);
        return mng;
    }

    private static void Tap(UIManager ui, string name)
    {
        Assert.True(Program.Tap(ui, name), "no active widget " + name);
    }

    // Frames until the condition holds (false if the time runs out first).
    private static bool RunUntil(System.Func<bool> done, float maxSeconds)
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

    // ---------- job 16: taxi and take-off training ----------

    [Fact]
    public void TaxiTakeoffTraining_CameraTracksTheNextGate_AndTheTakeoffStepsChangeCameraAndControls()
    {
        MissionsManager mng = StartTraining("TRAIN-TAXI", out UIManager ui);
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
        AssertNoErrors();
    }

    // ---------- job 14: stall training ----------

    [Fact]
    public void StallTraining_GuidesIntoAndOutOfTheStall_AndItsLastTriggerEndsIt()
    {
        MissionsManager mng = StartTraining("TRAIN-STALL", out UIManager ui);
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
        AssertNoErrors();
    }

    // ---------- job 19: emergency landing ----------

    [Fact]
    public void EmergencyLanding_ReportsTheFlatDistanceToTheLandingSiteAsTheMissionsProgress()
    {
        MissionsManager mng = StartTraining("TRAIN-EMERGENCY", out UIManager ui);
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
        AssertNoErrors();
    }
}
