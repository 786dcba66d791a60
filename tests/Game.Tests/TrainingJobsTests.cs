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
}
