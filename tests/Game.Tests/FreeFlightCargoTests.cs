// Free flight's cargo and vehicle items played from the start: the transport carrying a vehicle (dropped on its parachute in flight, driven out on the ground), its packages dropped by the drop button and by a person aboard, the flatbed's packages (carried, passed into the transport) and the vehicles' armoring.
using System;
using UnityEngine;
using Xunit;
using static TestGame;
using static PersonAircraftTests;

public class FreeFlightCargoTests : EngineTest
{
    /// <summary>
    /// Free flight earned, IN-PERSON played up to its door (the vehicles may be bought), then the
    /// free-flight menu with the transport chosen to fly, alone (the Hopper not used).
    /// </summary>
    UIManager OpenMenuWithTheTransport(bool transport = true)
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        WalkUpInPerson(ui);
        Tap(ui, "FreeFlightTab");
        if (transport)
        {
            Tap(ui, FreeFlightScene.TransportName);
            Tap(ui, FreeFlightScene.HopperName);
            Tap(ui, "AircraftNotUsedButton");
            Tap(ui, FreeFlightScene.TransportName);
        }
        return ui;
    }

    // The vehicle bought (its price asked and paid) and put IN THE AIRCRAFT.
    static void BuyIntoTheTransport(UIManager ui, string vehicle)
    {
        Tap(ui, vehicle);
        Tap(ui, "YesButton");
        Tap(ui, "VehicleInsideButton");
    }

    // Throttle off and the brakes held for two seconds.
    static void Halt()
    {
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        EngineLoop.Frames(120);
        Input.SetAxis("Brakes", 0f);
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

    [Fact]
    public void TheFourByFourInTheTransportOnTheRunway_BacksOutDownItsRamp()
    {
        UIManager ui = OpenMenuWithTheTransport();
        BuyIntoTheTransport(ui, "Truck4x4");
        Start(ui, "OnMainRunway");
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        Assert.Same(transport.GetComponent<CargoBay>(), truck.InsideCargoBay);

        // The ramp lowered, the 4x4 taken: REVERSE and the throttle back it out of the bay onto the runway.
        Tap(ui, "MiscButton3");
        EngineLoop.Frames(120);
        Assert.Equal(Interior.DoorState.Open, transport.GetComponent<CargoBay>().GetRampDoorStatus().CrtDoorState);
        Tap(ui, "ModeButton3");
        Assert.Same(truck, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Tap(ui, "ReverseButton");
        Input.SetAxis("Throttle", 0.5f);
        Assert.True(RunUntil(() => transport.transform.InverseTransformPoint(truck.transform.position).z < -15f, 20f), "still at " + transport.transform.InverseTransformPoint(truck.transform.position));
        Halt();
        Assert.Null(truck.InsideCargoBay);
        Assert.Empty(transport.GetComponent<CargoBay>().Items);
        Assert.All(truck.GetComponentsInChildren<WheelCollider>(), w => Assert.True(w.isGrounded, w.name + " off the ground"));
        Assert.True(Mathf.Abs(transport.transform.InverseTransformPoint(truck.transform.position).x) < 0.5f);
        errors.AssertNone();
    }

    [Fact]
    public void ThePackagesInTheTransport_AreDroppedOnTheirParachutesByTheDropButton()
    {
        UIManager ui = OpenMenuWithTheTransport();
        Tap(ui, "PlanePackages");
        Start(ui, "ApproachMain");
        CargoBay bay = FindNamed<CargoBay>(FreeFlightScene.TransportName);
        Assert.Equal(10, bay.Items.Count);
        Assert.All(bay.Items, c => Assert.Same(bay.Pivot, c.transform.parent));

        // Closed, the flat door keeps them in; opened, DROP lets them all out, one after another.
        Tap(ui, "CargoDropButton");
        EngineLoop.Frames(60);
        Assert.Equal(10, bay.Items.Count);
        Tap(ui, "MiscButton2");
        EngineLoop.Frames(60);
        CargoItemParachute[] packages = bay.GetComponentsInChildren<CargoItemParachute>();
        Tap(ui, "CargoDropButton");
        Assert.True(RunUntil(() => bay.Items.Count == 0, 10f), bay.Items.Count + " left");
        EngineLoop.Frames(100);
        Assert.All(packages, p =>
        {
            Assert.True(p.Parachute.ParaContainer.gameObject.activeSelf, "no canopy");
            Assert.True(p.GetComponent<Rigidbody>().velocity.y < -1f);
            Assert.True(bay.transform.position.y - p.transform.position.y > 5f);
        });
        errors.AssertNone();
    }

    [Fact]
    public void TheFlatbedCarriesItsPackages_AndShowsItsSpareWheel()
    {
        UIManager ui = OpenMenuWithTheTransport(false);
        Tap(ui, "Flatbed");
        Tap(ui, "YesButton");
        Tap(ui, "TruckPackages");
        Tap(ui, "SpareWheel");
        Start(ui, "OnMainRunway");
        VehiclePhysics flatbed = FindNamed<VehiclePhysics>("Flatbed");
        CargoBay bay = flatbed.GetComponent<CargoBay>();
        Assert.True(flatbed.transform.Find("SpareWheel").gameObject.activeInHierarchy);
        Assert.False(flatbed.transform.Find("RearDevices").gameObject.activeInHierarchy);

        // Ten packages on its bed, its panel's button to pass them on reading TRANSFER; driven, it takes them along.
        Assert.Equal(10, bay.Items.Count);
        Tap(ui, "ModeButton3");
        Assert.Contains("[CargoTransferButton] TRANSFER", ScreenPrinter.Print(ui));
        Vector3 start = flatbed.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(180);
        Input.SetAxis("Throttle", 0f);
        Assert.True((flatbed.transform.position - start).magnitude > 10f);
        Assert.Equal(10, bay.Items.Count);
        Assert.All(bay.Items, c => Assert.InRange(flatbed.transform.InverseTransformPoint(c.transform.position).y, 2.45f, 2.55f));
        errors.AssertNone();
    }
    [Fact]
    public void APersonAboardTheTransport_DropsThePackageLookedAt_OnceInFlightWithTheFlatDoorOpen()
    {
        UIManager ui = OpenMenuWithTheTransport();
        Tap(ui, "PlanePackages");
        Start(ui, "StandsEngOn");
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        CargoBay bay = transport.GetComponent<CargoBay>();
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Func<Vector3> aboard = () => transport.transform.InverseTransformPoint(person.transform.position);

        // On foot beside the transport (standing facing its way): back along it, sideways into
        // its bay behind the packages, then turned left, looking down at the last package of the left row.
        Tap(ui, "ModeButton2");
        IntoTheTransportsBay(aboard, -0.3f);
        UICamera.Press(new Vector3(1000f, 360f, 0f));
        Input.SetMousePosition(new Vector3(985f, 330f, 0f));
        EngineLoop.Frames(30);
        UICamera.Release();
        EngineLoop.Frames(30);
        Assert.Contains("[InteractButton0] AIRDROP", ScreenPrinter.Print(ui));
        CargoItem package = bay.Items.Find(c => (transport.transform.InverseTransformPoint(c.transform.position) - new Vector3(-0.75f, -0.55f, -6f)).magnitude < 0.2f);
        Assert.NotNull(package);

        // Not on the ground: it stays in.
        Tap(ui, "InteractButton0");
        Assert.Contains("CAN'T DROP CARGO!", ScreenPrinter.Print(ui));
        EngineLoop.Frames(30);
        Assert.Equal(10, bay.Items.Count);

        // The transport flown off, its flat door opened: the person, still aboard, drops it (the
        // last of its row, so it alone).
        Tap(ui, "ModeButton1");
        Tap(ui, "MiscButton2");
        Input.SetAxis("Throttle", 1f);
        Vector3 ahead = transport.transform.TransformPoint(new Vector3(0f, 100f, 2000f));
        Assert.True(RunUntil(() => { Steer(transport, ahead); return transport.GroundDist > 40f; }, 60f), "not up: " + transport.GroundDist);
        Input.ResetAll();
        Tap(ui, "ModeButton2");
        EngineLoop.Frames(30);
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 2f), "no AIRDROP");
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => package.InsideCargoBay == null, 5f), "not dropped");
        EngineLoop.Frames(60);
        Assert.Equal(9, bay.Items.Count);
        Assert.True(package.GetComponent<CargoItemParachute>().Parachute.ParaContainer.gameObject.activeSelf);
        Vector3 at = aboard();
        Assert.True(Mathf.Abs(at.x) < 1.1f && at.z > -8f && Mathf.Abs(at.y - Prefabs.TransportFloor.y) < 0.1f, "the person fell out: " + at);
        errors.AssertNone();
    }

    // The driver heads the vehicle for a point, slowly (under 3 m/s), forward or (reversing) back first.
    static bool DriveTo(VehiclePhysics vehicle, Vector3 point, bool back, float within)
    {
        return RunUntil(() =>
        {
            Vector3 local = vehicle.transform.InverseTransformPoint(point);
            float off = Mathf.Atan2(local.x, back ? -local.z : local.z);
            Input.SetAxis("Yaw", Mathf.Clamp(3f * off, -1f, 1f));
            Input.SetAxis("Throttle", vehicle.CrtAbsSpeedFromWheels < 3f ? 0.4f : 0f);
            return new Vector2(local.x, local.z).magnitude < within;
        }, 60f);
    }

    [Fact]
    public void TheFlatbedBackedUpToTheTransport_PassesItsPackagesIntoItsBay()
    {
        UIManager ui = OpenMenuWithTheTransport();
        Tap(ui, "Flatbed");
        Tap(ui, "YesButton");
        Tap(ui, "TruckPackages");
        Start(ui, "StandsEngOff");
        CargoBay transport = FindNamed<CargoBay>(FreeFlightScene.TransportName);
        VehiclePhysics flatbed = FindNamed<VehiclePhysics>("Flatbed");
        CargoBay bed = flatbed.GetComponent<CargoBay>();
        Tap(ui, "MiscButton2");
        Tap(ui, "ModeButton3");

        // Round the transport's tail, then back up behind it.
        Transform t = transport.transform;
        foreach (Vector3 point in new[] { new Vector3(8f, 0f, -12f), new Vector3(2f, 0f, -20f), new Vector3(0f, 0f, -28f), new Vector3(0f, 0f, -36f) })
        {
            Assert.True(DriveTo(flatbed, t.TransformPoint(point), false, 2f), "not at " + point + ": " + t.InverseTransformPoint(flatbed.transform.position));
        }
        Halt();
        Tap(ui, "ReverseButton");
        Assert.True(DriveTo(flatbed, t.TransformPoint(new Vector3(0f, 0f, -14f)), true, 1f), "not back: " + t.InverseTransformPoint(flatbed.transform.position));
        Halt();

        // Short pushes until the bed's end meets the transport's (their pivots the two lengths apart).
        float meet = transport.DistBack + transport.LengthFlat + bed.DistBack + bed.LengthFlat;
        Func<float> gap = () => -Vector3.Dot(transport.Pivot.forward, bed.Pivot.position - transport.Pivot.position) - meet;
        Input.SetAxis("Yaw", 0f);
        for (int i = 0; i < 40 && Mathf.Abs(gap()) > 0.1f; i++)
        {
            if (flatbed.Reverse != gap() > 0f)
            {
                Tap(ui, "ReverseButton");
            }
            Input.SetAxis("Throttle", 0.5f);
            EngineLoop.Frames(Mathf.Abs(gap()) > 0.5f ? 12 : 6);
            Input.SetAxis("Throttle", 0f);
            Input.SetAxis("Brakes", 1f);
            EngineLoop.Frames(30);
            Input.SetAxis("Brakes", 0f);
        }
        Assert.InRange(gap(), -0.1f, 0.1f);

        // TRANSFER: the packages move over into the transport's bay (its flat door open).
        Tap(ui, "CargoTransferButton");
        Assert.True(RunUntil(() => transport.Items.Count == 10, 20f), transport.Items.Count + " over");
        Assert.Empty(bed.Items);
        Assert.All(transport.Items, c => Assert.Same(transport.Pivot, c.transform.parent));
        errors.AssertNone();
    }
}
