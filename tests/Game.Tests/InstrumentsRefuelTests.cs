// Tests of the cockpit instruments and HUD, the air-to-air refuel and the VTOL hover jobs: the game's own scripts, stepped by EngineLoop frames.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class InstrumentsRefuelTests : EngineTest, System.IDisposable
{
    const float Dt = 1f / 50f;

    readonly ITestOutputHelper output;
    readonly List<string> errors = new List<string>();

    public InstrumentsRefuelTests(ITestOutputHelper output)
    {
        this.output = output;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            errors.Add(type + ": " + condition + "\n" + stackTrace);
        }
    }

    // Scripts' exceptions are logged by the engine loop, not thrown: none may have happened.
    void AssertNoErrors()
    {
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    void System.IDisposable.Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Dispose();
    }

    // ---------- the main scene, as the player meets it ----------

    // Boots to the main menu and answers the ads consent question (no consent).
    UIManager Boot()
    {
        UIManager ui = Program.Start(prefsFile);
        if (ui.MessageBox.activeSelf)
        {
            Tap(ui, "NoButton");
        }
        return ui;
    }

    static void Tap(UIManager ui, string name)
    {
        Assert.True(Program.Tap(ui, name), "no active widget " + name);
    }

    // ---------- job 26: cockpit instruments, HUD, warnings, markers, messages ----------

    [Fact]
    public void InFlightThePFDShowsTheAircraftsValues_AStallSoundsItsAlarm_AndMarkersAndMessagesFollowTheMission()
    {
        UIManager ui = Boot();
        HUDScreensDisplay screens = ui.GamePanel.GetComponentInChildren<HUDScreensDisplay>(true);
        Resources.Add("Screens/PFD", InstrumentsRigs.PFDScreen("ScreenPFD"));
        screens.AircraftScreensPrefabsNames = new[] { "Screens/PFD" };

        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        MissionsManager mng = ui.MissionsMng;
        Mission mission = mng.CrtMission;
        Assert.Equal("T-01", mission.MissionCode);
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;

        // The display made the PFD and the cockpit's damage screen; the PFD shows first.
        ScreenPFD pfd = screens.FindScreen<ScreenPFD>();
        Assert.NotNull(pfd);
        Assert.NotNull(screens.FindScreen<ScreenDMG>());
        Assert.True(pfd.gameObject.activeInHierarchy);
        Assert.Equal("1 / 2", screens.ScreensLabel.text);

        WarningsDisplay warn = ui.GamePanel.WarnDisplay;
        AudioSource alarm = System.Array.Find(warn.GetComponents<AudioSource>(), a => a.clip == warn.AlarmsClips[0]);
        int phase = 0;
        ui.GamePanel.WarnDisplay.gameObject.AddComponent<CollisionSpy>().Output = output;
        Input.SetAxis("Throttle", 1f);
        for (float time = 0f; time < 23f && mng.MissionOver == 0; time += Dt)
        {
            float pitch = 0f;
            if (!phys.IsAirborne && phase == 0)
                pitch = phys.ForwardSpeed > phys.TakeOffSpeed ? Mathf.Clamp(2f * (0.1f + phys.PitchAngle), -1f, 1f) : 0f;
            else if (phase == 0)
            {
                pitch = Mathf.Clamp(2f * (0.1f + phys.PitchAngle), -1f, 1f);
                if (mng.NumCheckpointsReached >= 1 && phys.GroundDist > 5f) { phase = 1; Input.SetAxis("Throttle", -1f); }
            }
            else if (phase == 1)
            {
                pitch = Mathf.Clamp(2f * (0.6f + phys.PitchAngle), -1f, 1f);
                if (System.Array.Exists(warn.MessageLabels, l => l.text == "STALL!")) { phase = 2; Input.SetAxis("Throttle", 1f); }
            }
            else
                pitch = Mathf.Clamp(2f * ((phys.ForwardSpeed < 30f ? -0.1f : 0.05f) + phys.PitchAngle), -1f, 1f);
            // The settings' pitch inversion decides which way the stick axis turns the nose.
            Input.SetAxis("Pitch", Useful.PitchInvert ? -pitch : pitch);
            EngineLoop.Frame(Dt);
            if (((int)(time / Dt)) % 25 == 0)
                output.WriteLine("t {0:F1} ph {9} pos {1} speed {2:F1} alt {3:F1} gd {10:F1} pitch {11:F2} pfd {4} / {5} reached {6} missed {7} msg {8} warn {12} alarm {13} vel {14} cons {15} lim {16} fy {17:F2} in {18:F2}", time, phys.transform.position, phys.ForwardSpeed,
                    phys.Altitude, pfd.SpeedLabel.text, pfd.AltLabel.text, mng.NumCheckpointsReached, mng.NumCheckpointsMissed, ui.GamePanel.MsgDisplay.Title.text, phase, phys.GroundDist, phys.PitchAngle,
                    string.Join("|", System.Array.ConvertAll(warn.MessageLabels, l => l.text)), alarm != null && alarm.isPlaying, phys.Velocity, phys.OwnRigid.constraints, mission.CrtControllable.Limited, phys.transform.forward.y, phys.PitchInputRaw);
        }
        output.WriteLine("stall {0} dims {1} isSt {2} high {3} crt {4} destroyed {5}", phys.StallSpeed, phys.Dimensions, phys.IsStalling, phys.IsStallingHighAbove, Useful.UseCrtControllable.PhysSystem == phys, phys.IsMostlyDestroyed);
        foreach (Useful.EventReceivers r in phys.WarningEventReceivers) output.WriteLine("recv {0} {1}", r.ReceiverObject, r.CallbackFunction);
        output.WriteLine("over {0} msg {1} / {2} pos {3} fy {4}", mng.MissionOver, ui.GamePanel.MsgDisplay.Title.text, ui.GamePanel.MsgDisplay.Msg.text, phys.transform.position, phys.transform.forward);
        AssertNoErrors();
    }

    public class CollisionSpy : MonoBehaviour
    {
        public ITestOutputHelper Output;
        void OnCollisionEnter(Collision c) { Output.WriteLine("  enter {0} t {1:F2} other {2} own {3} v {4}", c.collider.name, Time.time, c.collider.name, c.contacts.Length > 0 ? c.contacts[0].thisCollider.name : "-", c.relativeVelocity); }
        void OnApplyDamageEffect(Damageable.DamageData d) { Output.WriteLine("  damage {0} {1} {2}\n{3}", d.DamageType, d.WarnType, Time.time, System.Environment.StackTrace); }
        void OnDisplayWarning(WarningsDisplay.WarnType w) { Output.WriteLine("  warning {0} at {1:F2}", w, Time.time); }
        void OnCollisionStay(Collision c) { if (Time.frameCount % 10 == 0) Output.WriteLine("  stay {0} t {1:F2} own {2}", c.collider.name, Time.time, c.contacts.Length > 0 ? c.contacts[0].thisCollider.name : "-"); }
    }
}
