// Refuelling on the ground and in the air, and the tilt-wing's thrust angle and hover autopilot, played from the program's start.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class RefuelTiltWingTests : EngineTest, System.IDisposable
{
    const float Dt = 1f / 50f;

    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

    public RefuelTiltWingTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    void System.IDisposable.Dispose()
    {
        errors.Dispose();
        Dispose();
    }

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
        output.WriteLine("{0}", ScreenPrinter.Print(ui));
        Assert.True(before < 0.85f * fuel.Capacity);

        Tap(ui, "RefuelButton");
        Assert.True(fuel.IsOccupied, "no station took the request: " + Warnings(ui));
        List<FuelSystem.RefuelState> states = RunRefuel(fuel, 60f);
        output.WriteLine("{0} -> {1} l through {2}", before, fuel.CrtQuantity, string.Join(", ", states));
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

    // Free flight named by a passed mission's reward, with the wings for its licence and more.
    static UIManager FreeFlightMenu(string prefsFile, int extraWings)
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        ui.MissionsMng.AddW(extraWings);
        ui.MissionsMng.ChangeMissionLockStatus(ui.MissionsMng.FindMission(Mission.UniqueIdFreeFlight), 2);
        EngineLoop.Frames(Program.FramesPerStep);
        Tap(ui, "FreeFlightTab");
        return ui;
    }

    static void StartFreeFlight(UIManager ui)
    {
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
    }

    [Fact]
    public void InFlightWithTheProbeTheRefuelButtonBringsATankerWhoseDrogueFillsTheTank()
    {
        UIManager ui = FreeFlightMenu(prefsFile, 100);
        Tap(ui, "Hopper");
        Tap(ui, "RefuelProbe");
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "ApproachMain");
        StartFreeFlight(ui);
        Mission mission = ui.MissionsMng.CrtMission;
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
        output.WriteLine("{0} -> {1} l through {2}", before, fuel.CrtQuantity, string.Join(", ", states));
        Assert.Equal(new[]
        {
            FuelSystem.RefuelState.AirPreparing, FuelSystem.RefuelState.AirDisconnected, FuelSystem.RefuelState.AirTransferring,
            FuelSystem.RefuelState.AirFinishing, FuelSystem.RefuelState.None
        }, states);
        Assert.True(fuel.CrtQuantity > fuel.Capacity - 0.1f);
        errors.AssertNone();
    }
}
