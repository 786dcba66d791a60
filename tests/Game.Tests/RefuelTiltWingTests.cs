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
}
