// Tests of the cockpit instruments and HUD, the air-to-air refuel and the VTOL hover jobs: the game's own scripts, stepped by EngineLoop frames.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class InstrumentsRefuelTests : EngineTest, System.IDisposable
{
    const float Dt = 1f / 50f;

    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

    public InstrumentsRefuelTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    // Scripts' exceptions are logged by the engine loop, not thrown: none may have happened.
    void AssertNoErrors()
    {
        errors.AssertNone();
    }

    void System.IDisposable.Dispose()
    {
        errors.Dispose();
        Dispose();
    }

    // ---------- job 26: cockpit instruments, HUD, warnings, markers, messages ----------

    // The marker the display keeps for a target.
    static MarkersDisplay.Marker MarkerOf(MarkersDisplay display, MonoBehaviour target)
    {
        var markers = (IEnumerable<MarkersDisplay.Marker>)typeof(MarkersDisplay).GetField("markers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(display);
        foreach (MarkersDisplay.Marker m in markers)
        {
            if (m.Target == target)
                return m;
        }
        return null;
    }

    [Fact]
    public void InFlightTheHUDShowsTheAircraftsValues_AStallSoundsItsAlarm_TheMarkerSitsOnTheCheckpoint_AndTheEndIsAMessage()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        PanelGame panel = ui.GamePanel;
        // The first mission of the run: the HUD follows the aircraft the mission linked.
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        MissionsManager mng = ui.MissionsMng;
        Mission mission = mng.CrtMission;
        Assert.Equal("T-01", mission.MissionCode);
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        HeadsUpDisplay hud = panel.GetModule<ModuleAircraftScreensUI>().HUD;

        WarningsDisplay warn = panel.WarnDisplay;
        AudioSource alarm = System.Array.Find(warn.GetComponents<AudioSource>(), a => a.clip == warn.AlarmsClips[0]);
        Assert.NotNull(alarm);
        MarkersDisplay markers = panel.MarkDisplay;

        // The pilot: take off and climb gently; past the first gate, throttle to idle and hold the
        // nose high until the stall warning; then recover (nose well down while the wing stalls,
        // then a gentle climb) and fly on until the mission ends.
        int phase = 0;
        bool checkedInFlight = false, stallAlarm = false;
        Input.SetAxis("Throttle", 1f);
        for (float time = 0f; time < 90f && mng.MissionOver == 0; time += Dt)
        {
            // Nose-up wanted (rad) for each phase; PitchAngle is positive nose down.
            float noseUp = phase == 0 ? (phys.IsAirborne || phys.ForwardSpeed > phys.TakeOffSpeed ? 0.1f : float.NaN)
                : phase == 1 ? 0.6f : (phys.IsStalling ? -0.5f : 0.08f);
            SetPitchAxis(float.IsNaN(noseUp) ? 0f : Mathf.Clamp(2f * (noseUp + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);

            if (phase == 0 && !checkedInFlight && phys.GroundDist > 3f)
            {
                checkedInFlight = true;
                // The HUD reads the aircraft in the units set: speed and altitude.
                output.WriteLine("HUD {0} {1}, {2} {3}", hud.SpeedLabel.text, hud.SpeedUnitLabel.text, hud.AltLabel.text, hud.AltUnitLabel.text);
                Assert.Equal((phys.FwdAndBackSpeed * Useful.GetSpeedConversion()).ToString("F0"), hud.SpeedLabel.text);
                Assert.Equal((phys.Altitude * Useful.GetAltitudeConversion()).ToString("F0"), hud.AltLabel.text);
                Assert.Equal(Useful.GetSpeedUnitString(Useful.UnitsStandard.None), hud.SpeedUnitLabel.text);
                Assert.True(phys.ForwardSpeed * 3.6f > 100f);

                // The next gate's arrow sits at the gate's point on the screen.
                Checkpoint cp = mission.FirstCrtCheckpoint;
                MarkersDisplay.Marker marker = MarkerOf(markers, cp);
                Assert.NotNull(marker);
                Vector3 vp = Useful.UseFollowCams.MainCamera.WorldToViewportPoint(cp.FocalTrans.position);
                float hOver2 = Useful.UseUIScreenHeight * 0.5f, wOver2 = hOver2 * Useful.UseScreenAspect;
                Vector3 arrow = marker.InstArrow.transform.localPosition;
                output.WriteLine("gate {0} viewport {1} arrow {2}", cp.Id, vp, arrow);
                Assert.True(vp.z > 0f && vp.x > 0f && vp.x < 1f && vp.y > 0f && vp.y < 1f, "gate off screen: " + vp);
                Assert.Equal((vp.x * 2f - 1f) * wOver2, arrow.x, 2);
                Assert.Equal((vp.y * 2f - 1f) * hOver2, arrow.y, 2);
            }
            else if (phase == 0 && mng.NumCheckpointsReached >= 1 && phys.GroundDist > 5f)
            {
                phase = 1;
                Input.SetAxis("Throttle", -1f);
            }
            else if (phase == 1 && System.Array.Exists(warn.MessageLabels, l => l.text == "STALL!"))
            {
                // The aircraft sent the stall warning: its text and the alarm at the stall pitch.
                output.WriteLine("STALL at {0:F1} s, {1:F1} m/s, {2:F0} m up", time, phys.ForwardSpeed, phys.GroundDist);
                stallAlarm = alarm.isPlaying && alarm.pitch == warn.AlarmStallPitch;
                Assert.True(phys.IsStallingHighAbove);
                phase = 2;
                Input.SetAxis("Throttle", 1f);
            }
        }
        Input.ResetAll();

        Assert.True(checkedInFlight, "never climbed");
        Assert.Equal(2, phase);
        Assert.True(stallAlarm, "no stall alarm");
        // The last gate passed or missed ends the mission: the end message shows.
        output.WriteLine("end {0}: {1} / {2}", mng.MissionOver, panel.MsgDisplay.Title.text, panel.MsgDisplay.Msg.text);
        Assert.Equal(1, mng.MissionOver);
        Assert.True(panel.MsgDisplay.Container.activeInHierarchy);
        Assert.Equal("LEVEL COMPLETED", panel.MsgDisplay.Title.text);
        AssertNoErrors();
    }

    // ---------- job 28: air-to-air refuel ----------

    static FuelSystem.RefuelState RefuelStateOf(FuelSystem fuel)
    {
        return (FuelSystem.RefuelState)typeof(FuelSystem).GetField("refuelStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fuel);
    }

    [Fact]
    public void AirborneRequestBringsTheTankersDrogueToTheProbeAndFillsTheTankToCapacity()
    {
        Useful.PitchInvert = false;
        ServicesWorld world = new ServicesWorld();

        // The player's aircraft at 600 m, heading north at 200 km/h, a third full, refuelable in
        // flight (a mission's RefuelableInFlight parameter).
        GameObject go = Object.Instantiate(Prefabs.BuildAircraft("Receiver"));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        phys.SetInFlight(new Vector3(0f, 600f, 0f), Vector3.zero, 200f);
        Prefabs.Init(go);
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        fuel.CrtQuantityNormalized = 0.3f;
        fuel.CanRefuelInMidAir = true;
        world.SetPlayer(go);
        go.SetActive(true);
        go.GetComponent<AircraftUserInput>().State = ControlStatus.Active;

        // The mission's tanker 40 m ahead, its deployed drogue at the height of the probe.
        GameObject tankerGo = Object.Instantiate(InstrumentsRigs.BuildTanker("Tanker"));
        AircraftTanker tanker = tankerGo.GetComponent<AircraftTanker>();
        tankerGo.GetComponent<AircraftPhysics>().SetInFlight(new Vector3(0f, 603.9f, 40f), Vector3.zero, 200f);
        Prefabs.Init(tankerGo);
        world.AddMissionObject(tankerGo);
        tankerGo.SetActive(true);
        EngineLoop.Frames(10, Dt);
        float trim = -phys.PitchAngle;

        fuel.RequestRefuelFromNearest();
        Assert.Equal(FuelSystem.RefuelState.AirPreparing, RefuelStateOf(fuel));
        Assert.Equal(FuelSystem.RefuelState.AirPreparing, tanker.RefuelStatus);

        // Full throttle: the formation auto-brakes hold the speed that closes on the tanker.
        Input.SetAxis("Throttle", 1f);
        List<FuelSystem.RefuelState> states = new List<FuelSystem.RefuelState> { FuelSystem.RefuelState.AirPreparing };
        float sumDy = 0f;
        float maxSeen = 0f, before = fuel.CrtQuantity;
        Transform drogue = tanker.Pods[0].Drogue;
        for (float time = 0f; time < 150f; time += Dt)
        {
            // The pilot holds the probe at the drogue's height.
            float dy = drogue.position.y - fuel.ProbeTip.position.y;
            sumDy += dy * Dt;
            float noseUp = trim + Mathf.Clamp(0.05f * dy + 0.01f * sumDy - 0.03f * phys.Velocity.y, -0.1f, 0.1f);
            Input.SetAxis("Pitch", Mathf.Clamp(2f * (noseUp + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            FuelSystem.RefuelState now = RefuelStateOf(fuel);
            if (now != states[states.Count - 1])
                states.Add(now);
            maxSeen = Mathf.Max(maxSeen, fuel.CrtQuantity);
            if (((int)(time / Dt)) % 250 == 0)
                output.WriteLine("t {0:F0} state {1}/{2} fuel {3:F1} tip {4} drogue {5} speed {6:F1}/{7:F1}", time, now, tanker.RefuelStatus, fuel.CrtQuantity,
                    fuel.ProbeTip.position, drogue.position, phys.ForwardSpeed, tanker.AircraftPhys.ForwardSpeed);
            if (now == FuelSystem.RefuelState.None)
                break;
        }
        output.WriteLine("{0} -> {1} l through {2}", before, fuel.CrtQuantity, string.Join(", ", states));
        Assert.Equal(new[]
        {
            FuelSystem.RefuelState.AirPreparing, FuelSystem.RefuelState.AirDisconnected, FuelSystem.RefuelState.AirTransferring,
            FuelSystem.RefuelState.AirFinishing, FuelSystem.RefuelState.None
        }, states);
        // Filled to the brim, never past it; the drogue stowed again.
        Assert.Equal(fuel.Capacity, maxSeen);
        Assert.True(fuel.CrtQuantity > fuel.Capacity - 0.1f);
        for (int i = 0; i < 250 && tanker.RefuelStatus != FuelSystem.RefuelState.None; i++)
            EngineLoop.Frame(Dt);
        Assert.True(tanker.Pods[0].IsStowed);
        AssertNoErrors();
    }

    // ---------- job 24: VTOL hover and the in-person wings/blades ----------

    [Fact]
    public void HoverAutopilotHoldsTheTiltWingsPlaceAndHeight()
    {
        Rigs.World();
        // The tilt-wing with its VTOL autopilot, cruising north at 600 m, handed to the autopilot
        // as a mission hands an aircraft to its AI.
        GameObject go = Object.Instantiate(InstrumentsRigs.BuildVTOL("TiltWing"));
        VTOLAIInput ai = go.GetComponent<VTOLAIInput>();
        TiltWingPhysics phys = go.GetComponent<TiltWingPhysics>();
        phys.SetInFlight(new Vector3(0f, 600f, 0f), Vector3.zero, 160f);
        Prefabs.Init(go);
        go.SetActive(true);
        go.GetComponent<AircraftUserInput>().State = ControlStatus.ExternalInput;
        EngineLoop.Frames(5, Dt);

        // The autopilot engaged as its panel's stabilize does (the present height and heading),
        // then the hover toggle.
        ai.AutoPilotMode = true;
        ai.APAltitude = phys.Altitude;
        ai.APHeading = phys.Heading;
        ai.Active = true;
        ai.IsInHoverFlightMode = true;
        Assert.True(ai.IsInHoverFlightMode);

        Assert.True(phys.NormalizedTgtThrustAng == 1f, "hover asks for the VTOL thrust angle");
        Vector3 held = go.transform.position;

        // From 160 km/h it brakes, turns its thrust up and comes back; after a minute it hovers:
        // for the next 15 s it stays within a few metres of where hover began, at the AP height.
        EngineLoop.Frames((int)(60f / Dt), Dt);
        float maxOff = 0f, maxDh = 0f;
        for (float time = 0f; time < 15f; time += Dt)
        {
            EngineLoop.Frame(Dt);
            Vector3 off = go.transform.position - held;
            off.y = 0f;
            maxOff = Mathf.Max(maxOff, off.magnitude);
            maxDh = Mathf.Max(maxDh, Mathf.Abs(phys.Altitude - ai.APAltitude));
        }
        output.WriteLine("hovering: {0:F1} m off the held place at most, {1:F1} m off the AP height, thrust angle {2:F2}, speed {3:F1} m/s",
            maxOff, maxDh, phys.NormalizedCrtThrustAng, phys.Velocity.magnitude);
        Assert.Equal(1f, phys.NormalizedCrtThrustAng);
        Assert.True(maxOff < 5f, "drifted " + maxOff + " m");
        Assert.True(maxDh < 3f, "height off by " + maxDh + " m");
        Assert.True(phys.Velocity.magnitude < 1.5f);
        AssertNoErrors();
    }

    // ---------- the rules these rest on ----------

    [Fact]
    public void ARepeatedWarningKeepsOneLineAndItsAlarm_ThenTheLineClearsAndTheAlarmFadesOut()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        // In play (the display works while the game panel is up): the aircraft waits on the runway.
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        WarningsDisplay warn = ui.GamePanel.WarnDisplay;
        AudioSource alarm = System.Array.Find(warn.GetComponents<AudioSource>(), a => a.clip == warn.AlarmsClips[0]);
        PhysSystem aircraft = ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;

        // An aircraft stalling for 3 s sends the warning every 0.5 s.
        for (int i = 0; i < 150; i++)
        {
            if (i % 25 == 0)
                aircraft.SendWarningEventMessage(WarningsDisplay.WarnType.Stall);
            EngineLoop.Frame(Dt);
        }
        string[] lines = System.Array.ConvertAll(warn.MessageLabels, l => l.text);
        output.WriteLine("lines: {0}", string.Join(" | ", lines));
        Assert.Single(System.Array.FindAll(lines, l => l == "STALL!"));
        Assert.True(alarm.isPlaying);

        // Then none (the last came 0.5 s ago): the line goes after its linger time, the alarm after
        // its own and a 1 s fade.
        float lineGone = -1f, alarmGone = -1f;
        for (float t = 0f; t < 5f; t += Dt)
        {
            EngineLoop.Frame(Dt);
            if (lineGone < 0f && System.Array.TrueForAll(warn.MessageLabels, l => l.text != "STALL!" || l.alpha == 0f))
                lineGone = t;
            if (alarmGone < 0f && !alarm.isPlaying)
                alarmGone = t;
        }
        output.WriteLine("line gone after {0:F2} s, alarm after {1:F2} s", lineGone, alarmGone);
        Assert.InRange(lineGone, warn.TimeLingerMessage - 0.5f - 0.05f, warn.TimeLingerMessage - 0.5f + 0.05f);
        Assert.InRange(alarmGone, warn.TimeLingerAlarm + 0.5f - 0.05f, warn.TimeLingerAlarm + 0.5f + 0.05f);
        AssertNoErrors();
    }
}
