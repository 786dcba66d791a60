// Refuelling on the ground and in the air, and the tilt-wing's thrust angle and hover autopilot, played from the program's start.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

public class RefuelTiltWingTests : EngineTest
{
    const float Dt = 1f / 50f;

    static FuelSystem.RefuelState RefuelStateOf(FuelSystem fuel)
    {
        return (FuelSystem.RefuelState)typeof(FuelSystem).GetField("refuelStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fuel);
    }

    // Runs the loop until the receiver's refuel ends (or the time is up): the states it passed.
    static List<FuelSystem.RefuelState> RunRefuel(FuelSystem fuel, float maxSecs, System.Action pilot = null)
    {
        List<FuelSystem.RefuelState> states = new List<FuelSystem.RefuelState> { RefuelStateOf(fuel) };
        for (float t = 0f; t < maxSecs && states[states.Count - 1] != FuelSystem.RefuelState.None; t += Dt)
        {
            pilot?.Invoke();
            EngineLoop.Frame(Dt);
            FuelSystem.RefuelState now = RefuelStateOf(fuel);
            if (now != states[states.Count - 1])
                states.Add(now);
        }
        return states;
    }

    static string Warnings(UIManager ui)
    {
        return string.Join(" | ", System.Array.ConvertAll(ui.GamePanel.WarnDisplay.MessageLabels, l => l.text));
    }

    [Fact]
    public void OnTheRunwayTheRefuelButtonFillsTheTankFromTheFuelStation_AFullTankNeedsNone()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        Mission mission = ui.MissionsMng.CrtMission;
        AircraftFuelSystem fuel = mission.CrtControllable.GetComponent<AircraftFuelSystem>();
        FuelStation station = mission.GetComponentsOfMissionObjects<FuelStation>()[0];
        float before = fuel.CrtQuantity;
        Assert.True(before < 0.85f * fuel.Capacity);

        Tap(ui, "RefuelButton");
        Assert.True(fuel.IsOccupied, "no station took the request: " + Warnings(ui));
        List<FuelSystem.RefuelState> states = RunRefuel(fuel, 60f);
        Assert.Equal(new[]
        {
            FuelSystem.RefuelState.GndConnected, FuelSystem.RefuelState.GndTransferring, FuelSystem.RefuelState.GndDisconnected, FuelSystem.RefuelState.None
        }, states);
        Assert.Equal(fuel.Capacity, fuel.CrtQuantity, 1);
        Assert.Equal(FuelSystem.RefuelState.None, station.RefuelStatus);

        Tap(ui, "RefuelButton");
        Assert.False(fuel.IsOccupied);
        Assert.Contains("NO NEED TO REFUEL!", Warnings(ui));
        errors.AssertNone();
    }

    [Fact]
    public void InFlightWithTheProbeTheRefuelButtonBringsATankerWhoseDrogueFillsTheTank()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Mission mission = StartFreeFlight(ui, "Hopper", "RefuelProbe", "StartAIRPORT-HOME", "ApproachMain");
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        AircraftFuelSystem fuel = phys.GetComponent<AircraftFuelSystem>();
        Assert.True(fuel.CanRefuelInMidAir);
        Assert.Empty(mission.GetComponentsOfMissionObjects<AircraftTanker>());
        float trim = -phys.PitchAngle;

        Tap(ui, "RefuelButton");
        AircraftTanker tanker = mission.GetComponentsOfMissionObjects<AircraftTanker>()[0];
        Assert.Equal(FuelSystem.RefuelState.AirPreparing, RefuelStateOf(fuel));
        Transform drogue = tanker.Pods[0].Drogue;
        // Spawned 300 m ahead and 30 m above.
        Vector3 ahead = tanker.transform.position - phys.Position;
        Assert.Equal(300f, Vector3.Dot(ahead, phys.FlatForward), 0);
        Assert.Equal(30f, ahead.y, 0);

        // Full throttle: the formation auto-brakes hold the speed that closes on the tanker; the
        // pilot holds the probe at the drogue's height.
        Input.SetAxis("Throttle", 1f);
        float sumDy = 0f, before = fuel.CrtQuantity;
        List<FuelSystem.RefuelState> states = RunRefuel(fuel, 240f, () =>
        {
            float dy = drogue.position.y - fuel.ProbeTip.position.y;
            sumDy += dy * Dt;
            float noseUp = trim + Mathf.Clamp(0.05f * dy + 0.01f * sumDy - 0.03f * phys.Velocity.y, -0.1f, 0.1f);
            SetPitchAxis(Mathf.Clamp(2f * (noseUp + phys.PitchAngle), -1f, 1f));
        });
        Assert.Equal(new[]
        {
            FuelSystem.RefuelState.AirPreparing, FuelSystem.RefuelState.AirDisconnected, FuelSystem.RefuelState.AirTransferring,
            FuelSystem.RefuelState.AirFinishing, FuelSystem.RefuelState.None
        }, states);
        Assert.True(fuel.CrtQuantity > fuel.Capacity - 0.1f);
        errors.AssertNone();
    }

    // The test pilot for n seconds: throttle for the wanted vertical speed (NaN: full), and the stick
    // for no forward speed (hovering) or a gentle climb (in forward flight).
    void Fly(AircraftPhysics phys, float secs, float vSpeed, bool hover, string what, System.Func<bool> until = null)
    {
        for (float t = 0f; t < secs && (until == null || !until()); t += Dt)
        {
            Input.SetAxis("Throttle", float.IsNaN(vSpeed) ? 1f : Mathf.Clamp(0.5f * (vSpeed - phys.Velocity.y), -1f, 1f));
            float noseUp = hover ? Mathf.Clamp(0.03f * phys.ForwardSpeed, -0.2f, 0.2f) : 0.05f;
            SetPitchAxis(Mathf.Clamp(2f * (noseUp + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
        }
    }

    [Fact]
    public void TheTiltWingTakesOffVertically_ItsHoverAutopilotHolds_ItFliesForwardAndBack_AndLandsVertically()
    {
        // Two rewarded videos pay the tilt-wing and the licence.
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        Mission mission = StartFreeFlight(ui, "Tiltwing", "StartAIRPORT-HOME", "StandsEngOn");
        TiltWingPhysics phys = Assert.IsType<TiltWingPhysics>(mission.CrtControllable.PhysSystem);
        VTOLAIInput ai = phys.GetComponent<VTOLAIInput>();
        Assert.NotNull(ai);
        Assert.True(phys.IsGrounded);
        // Started on the stands with the engines on: the thrust already upward.
        Assert.Equal(1f, phys.NormalizedCrtThrustAng);
        Vector3 start = phys.Position;

        // Full power with the thrust upward: it climbs, the pilot keeping it from drifting.
        Fly(phys, 30f, 4f, true, "vertical take-off");
        Fly(phys, 5f, 0f, true, "hover");
        Assert.True(phys.GroundDist > 90f);
        Assert.True(Vector3.Distance(Useful.GetPlanarVector(phys.Position), Useful.GetPlanarVector(start)) < 60f);
        Assert.True(phys.ForwardSpeed < 0.1f * phys.StallSpeed);

        // The autopilot (the panel hands the aircraft to it) and its hover toggle hold the place and height.
        Tap(ui, "SubModeButton1");
        Tap(ui, "APHoverButton");
        Assert.True(ai.IsInHoverFlightMode);
        Vector3 held = phys.Position;
        float maxOff = 0f, maxDh = 0f;
        for (float t = 0f; t < 30f; t += Dt)
        {
            EngineLoop.Frame(Dt);
            maxOff = Mathf.Max(maxOff, Vector3.Distance(Useful.GetPlanarVector(phys.Position), Useful.GetPlanarVector(held)));
            maxDh = Mathf.Max(maxDh, Mathf.Abs(phys.Altitude - ai.APAltitude));
        }
        Assert.True(maxOff < 6f && maxDh < 3f);

        // Back to the pilot: the hover ends, the thrust keeps its angle and the pilot hovers on.
        Tap(ui, "ModeButton1");
        Assert.False(ai.IsInHoverFlightMode);
        Assert.Equal(1f, phys.NormalizedTgtThrustAng);
        Fly(phys, 10f, 0f, true, "hover by hand");
        Assert.Equal(1f, phys.NormalizedCrtThrustAng);
        Assert.True(phys.ForwardSpeed < 0.1f * phys.StallSpeed && phys.GroundDist > 90f);

        // The thrust-angle lever pushed to its top: forward thrust; full power flies it on its wings.
        GameObject lever = Program.FindActive(ui, "ThrustAngleJoystick");
        Click(ScreenOf(ui, lever, new Vector3(0f, 100f, 0f)));
        Assert.Equal(0f, phys.NormalizedTgtThrustAng, 2);
        Fly(phys, 30f, float.NaN, false, "forward flight");
        Assert.Equal(0f, phys.NormalizedCrtThrustAng);
        Assert.True(phys.ForwardSpeed > phys.TakeOffSpeed && phys.GroundDist > 50f);

        // The thrust-angle lever pressed at its foot: upward thrust again, it slows to a hover and
        // comes down vertically.
        Input.SetMousePosition(ui.GetComponentInChildren<Camera>().WorldToScreenPoint(lever.transform.TransformPoint(new Vector3(0f, -100f, 0f))));
        Input.SetMouseButtonDown(0);
        EngineLoop.Frames(3, Dt);
        Assert.InRange(phys.NormalizedTgtThrustAng, 0.98f, 1f);
        Fly(phys, 40f, 0f, true, "back to hover");
        Assert.InRange(phys.NormalizedCrtThrustAng, 0.98f, 1f);
        Assert.True(phys.ForwardSpeed < 3f);
        Fly(phys, 120f, -3f, true, "vertical landing", () => phys.IsGrounded);
        Assert.True(phys.IsGrounded);
        Assert.True(Useful.GetPlanarVector(phys.Velocity).magnitude < 3f && phys.Velocity.y > -4f);
        Assert.False(phys.IsMostlyDestroyed);
        Assert.Equal(0, ui.MissionsMng.MissionOver);
        errors.AssertNone();
    }

    [Fact]
    public void InFlightWithoutTheProbeNoTankerComes()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        StartFreeFlight(ui, "StartAIRPORT-HOME", "ApproachMain");
        Tap(ui, "RefuelButton");
        Assert.Contains("CAN'T REFUEL NOW!", Warnings(ui));
        Assert.Empty(ui.MissionsMng.CrtMission.GetComponentsOfMissionObjects<AircraftTanker>());
        Assert.False(ui.MissionsMng.CrtMission.CrtControllable.GetComponent<FuelSystem>().IsOccupied);
    }

    [Fact]
    public void TheEngineBurnsFuelAtIdle_NotWhenShutDown_AndStartsAgainOnTheEngineButton()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        AircraftPhysics phys = (AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;
        AircraftFuelSystem fuel = phys.GetComponent<AircraftFuelSystem>();
        Assert.True(phys.Engines[0].RPM >= phys.EngineIdleRPM, "engine not running");

        float before = fuel.CrtQuantity;
        EngineLoop.Frames(1000, Dt);
        Assert.Equal(20f * fuel.ConsumptionRateMin, before - fuel.CrtQuantity, 2);
        Tap(ui, "Engine1Button");
        EngineLoop.Frames(100, Dt);
        float left = fuel.CrtQuantity;
        EngineLoop.Frames(500, Dt);
        Assert.Equal(left, fuel.CrtQuantity);

        // The ENGINE button starts it again.
        Tap(ui, "Engine1Button");
        EngineLoop.Frames(200, Dt);
        Assert.Equal(1f, phys.EnginesActiveRatio);
        errors.AssertNone();
    }
}
