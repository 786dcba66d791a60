// Free flight's cargo and vehicle items played from the start: the transport carrying a vehicle (dropped on its parachute in flight, driven out on the ground), its packages dropped, the flatbed's packages and the vehicles' armoring.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class FreeFlightCargoTests : EngineTest
{
    /// <summary>
    /// Free flight earned, IN-PERSON played up to its door (the vehicles may be bought), then the
    /// free-flight menu with the transport chosen to fly.
    /// </summary>
    UIManager OpenMenuWithTheTransport()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, "MissionsTab");
        Tap(ui, "T-04");
        Tap(ui, "StartButton");
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 4f), "IN-PERSON not walked");
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        EngineLoop.Frames(Program.FramesPerStep);
        Tap(ui, "FreeFlightTab");
        Tap(ui, FreeFlightScene.TransportName);
        return ui;
    }

    // The vehicle bought (its price asked and paid) and put IN THE AIRCRAFT.
    static void BuyIntoTheTransport(UIManager ui, string vehicle)
    {
        Tap(ui, vehicle);
        Tap(ui, "YesButton");
        Tap(ui, "VehicleInsideButton");
    }

    static void Start(UIManager ui, string startChoice)
    {
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, startChoice);
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        Assert.Equal(Mission.UniqueIdFreeFlight, ui.MissionsMng.CrtMission.MissionCode);
    }

    [Fact]
    public void TheFourByFourInTheTransport_IsDroppedOnItsParachuteInFlight_AndLandsOnItsWheels()
    {
        UIManager ui = OpenMenuWithTheTransport();
        BuyIntoTheTransport(ui, "Truck4x4");
        Tap(ui, "Parachute4x4");
        Start(ui, "ApproachMain");
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        CargoBay bay = transport.GetComponent<CargoBay>();
        Assert.Same(transport, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.True(transport.IsAirborne);

        // In the bay, carried along as the transport flies.
        Assert.Same(bay, truck.InsideCargoBay);
        Assert.Contains(truck.GetComponent<CargoItemVehicle>(), bay.Items);
        Vector3 offset = transport.transform.InverseTransformPoint(truck.transform.position);
        EngineLoop.Frames(50);
        Assert.True((transport.transform.InverseTransformPoint(truck.transform.position) - offset).magnitude < 0.1f);

        // The flat door opened, DROP: out the back on its parachute, down to the ground on its wheels.
        Tap(ui, "MiscButton2");
        EngineLoop.Frames(60);
        Tap(ui, "CargoDropButton");
        Assert.True(RunUntil(() => truck.InsideCargoBay == null && truck.Mobility != PhysSystem.MobilityState.Immobilized, 5f), "not dropped");
        Assert.Empty(bay.Items);
        Parachute chute = truck.GetComponent<Parachute>();
        Assert.True(RunUntil(() => chute.ParaContainer.gameObject.activeSelf, 2f), "no canopy");
        Assert.True(RunUntil(() => Array.TrueForAll(truck.GetComponentsInChildren<WheelCollider>(), w => w.isGrounded), 120f), "not landed at " + truck.transform.position);
        Assert.True(transport.transform.position.y - truck.transform.position.y > 100f);
        errors.AssertNone();
    }
}
