// The transport's ramp and flat door played from the start: shut, they keep the 4x4 carried in its bay; opened, it backs out.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class TransportRampTests : EngineTest
{
    // Free flight with the transport chosen to fly, alone, on the given start.
    static UIManager StartTheTransport(UIManager ui, string startChoice, string vehicle = null)
    {
        Tap(ui, "FreeFlightTab");
        Tap(ui, FreeFlightScene.TransportName);
        Tap(ui, FreeFlightScene.HopperName);
        Tap(ui, "AircraftNotUsedButton");
        Tap(ui, FreeFlightScene.TransportName);
        if (vehicle != null)
        {
            Tap(ui, vehicle);
            Tap(ui, "YesButton");
            Tap(ui, "VehicleInsideButton");
        }
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, startChoice);
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        return ui;
    }

    [Fact]
    public void TheFourByFourInTheTransport_StaysInWithTheRampShut_AndBacksOutWithItOpen()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        WalkUpInPerson(ui);
        StartTheTransport(ui, "OnMainRunway", "Truck4x4");
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        CargoBay bay = transport.GetComponent<CargoBay>();
        Func<float> z = () => transport.transform.InverseTransformPoint(truck.transform.position).z;

        // Shut: REVERSE and the throttle take it back to the ramp, no further.
        Tap(ui, "ModeButton3");
        Tap(ui, "ReverseButton");
        Input.SetAxis("Throttle", 0.5f);
        EngineLoop.Frames(400);
        Input.SetAxis("Throttle", 0f);
        EngineLoop.Frames(60);
        Assert.InRange(z(), -8f + 2.5f - 0.3f, -1.5f);

        // The ramp lowered: it backs out down it onto the runway.
        Tap(ui, "ModeButton1");
        EngineLoop.Frames(60);
        Assert.Same(bay, truck.InsideCargoBay);
        Assert.False(truck.CanExitCargoBay);
        Tap(ui, "MiscButton3");
        Assert.True(RunUntil(() => bay.GetRampDoorStatus().CrtDoorState == Interior.DoorState.Open, 5f), "ramp not open");
        Tap(ui, "ModeButton3");
        Input.SetAxis("Throttle", 0.5f);
        Assert.True(RunUntil(() => z() < -15f, 20f), "still at " + z());
        Input.SetAxis("Throttle", 0f);
        Assert.Null(truck.InsideCargoBay);
        errors.AssertNone();
    }
}
