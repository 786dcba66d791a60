// The transport's ramp and flat door played from the start: shut, they keep the 4x4 carried in its bay; opened, it backs out; a person in the bay works both with its cargo-doors control.
using System;
using UnityEngine;
using Xunit;
using static TestGame;
using static PersonAircraftTests;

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

    [Fact]
    public void APersonInTheTransportsBay_OpensAndShutsItsRampAndFlatDoor_WithItsCargoDoorsControl()
    {
        UIManager ui = StartTheTransport(OpenFreeFlightMenu(prefsFile), "StandsEngOn");
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        CargoBay bay = transport.GetComponent<CargoBay>();
        Func<Vector3> aboard = () => transport.transform.InverseTransformPoint(person.transform.position);
        // The height of the ramp's plate end over the floor, in the transport's space.
        Func<float> plateEnd = () => transport.transform.InverseTransformPoint(transport.transform.Find("Ramp/FlatDoor").TransformPoint(0f, 0f, -2f)).y - Prefabs.TransportFloor.y;
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();

        // On foot beside it: back along it, sideways into the bay's back, facing its control.
        Tap(ui, "ModeButton2");
        IntoTheTransportsBay(aboard, 0.4f);
        Assert.Equal("CARGO DOORS", module.InteractTitle.text);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[InteractButton0] RAMP", screen);
        Assert.Contains("[InteractButton1] FLAT", screen);
        Assert.True(plateEnd() > 1.9f);

        // RAMP: down onto the ground behind, then up again; FLAT: laid level, then up again.
        foreach ((string button, Interior.DoorOperation door) in new[] { ("InteractButton0", bay.GetRampDoorStatus()), ("InteractButton1", bay.GetFlatDoorStatus()) })
        {
            Tap(ui, button);
            Assert.True(RunUntil(() => door.CrtDoorState == Interior.DoorState.Open, 5f), door.TextLabel + " not open");
            Assert.InRange(plateEnd(), -0.1f, 0.05f);
            Tap(ui, button);
            Assert.True(RunUntil(() => door.CrtDoorState == Interior.DoorState.Closed, 5f), door.TextLabel + " not shut");
            Assert.True(plateEnd() > 1.9f);
        }
        errors.AssertNone();
    }
}
