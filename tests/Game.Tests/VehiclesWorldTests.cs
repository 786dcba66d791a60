// Jobs 32, 33 (doors), 39 and 10 (ad packs) run through the game's own code: a mission started from the scene, its HUD buttons and the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class VehiclesWorldTests : EngineTest, IDisposable
{
    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

    public VehiclesWorldTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    // No script raised an exception (the engine logs and carries on).
    void AssertNoScriptErrors()
    {
        errors.AssertNone();
    }

    void IDisposable.Dispose()
    {
        errors.Dispose();
        Dispose();
    }

    // ---------- job 32: trailer, amphibious ----------

    [Fact]
    public void CouplingButtonHitchesTheTrailerWhichFollowsTheTruckAndIsLeftOnTheSecondTap()
    {
        // Truck at x 15 heading +Z; the trailer behind it, its pivot on the truck's.
        UIManager ui = VehiclesRigs.Boot("VEH-TRAILER",
            new VehiclesRigs.Obj { Name = "Truck", Prefab = VehiclesRigs.BuildTractor("Truck"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(15f, 0.825f, -300f), Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Trailer", Prefab = VehiclesRigs.BuildTrailer("Trailer"), Type = MissionsManager.PrefabType.Misc, Position = new Vector3(15f, 0.825f, -305.4f) });
        ModuleVehicleUI module = ui.GamePanel.GetModule<ModuleVehicleUI>();
        // The coupling button sends its order to the module, as the HUD prefab wires it.
        module.TrailerCouplingButton.target = module.gameObject;
        module.TrailerCouplingButton.functionName = "OnReceiveCouplingOrder";
        Mission mission = VehiclesRigs.Start(ui, "VEH-TRAILER");
        TrailerCoupling coupling = VehiclesRigs.Find<TrailerCoupling>(mission, "Truck");
        TrailerPhysics trailer = VehiclesRigs.Find<TrailerPhysics>(mission, "Trailer");
        EngineLoop.Frames(60);
        output.WriteLine("pivots {0} {1}", coupling.PivotCoupling.position, trailer.PivotCoupling.position);

        Assert.Same(module.VehiclePhys, coupling.Vehicle);
        Assert.True(module.TrailerCouplingButton.gameObject.activeInHierarchy);
        Tap(ui, "TrailerCouplingButton");
        Assert.Same(trailer, coupling.Trailer);
        Assert.Same(coupling.Vehicle, trailer.TractorVehicle);
        Assert.False(trailer.SupportColliders[0].enabled);
        EngineLoop.Frames(60);
        // The leg folded up.
        Assert.InRange(trailer.Legs.localEulerAngles.x, 89f, 91f);

        Vector3 start = coupling.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(600);
        Input.SetAxis("Throttle", 0f);
        Vector3 moved = coupling.transform.position - start;
        float gap = (coupling.PivotCoupling.position - trailer.PivotCoupling.position).magnitude;
        output.WriteLine("moved {0}, gap {1}, trailer {2}", moved, gap, trailer.transform.position);
        Assert.True(moved.z > 40f, "drove " + moved.z);
        Assert.True(gap < 0.1f, "pivots apart by " + gap);
        Assert.True(trailer.transform.position.z < coupling.transform.position.z - 4f);
        Assert.InRange(trailer.transform.position.x, 14f, 16f);

        // Stopped: the second tap leaves the trailer on its leg.
        Input.SetAxis("Brakes", 1f);
        EngineLoop.Frames(300);
        Input.SetAxis("Brakes", 0f);
        Tap(ui, "TrailerCouplingButton");
        Assert.Null(coupling.Trailer);
        Assert.Null(trailer.TractorVehicle);
        Assert.True(trailer.SupportColliders[0].enabled);
        EngineLoop.Frames(60);
        Assert.InRange(trailer.Legs.localEulerAngles.x, -1f, 1f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AmphibiousTruckFloatsAtTheWaterlineAndItsPropellerDrivesItOnTheWater()
    {
        // Launched off the home island's shore (its ground ends 8 km out), half a metre above the sea.
        UIManager ui = VehiclesRigs.Boot("VEH-AMPHIBIOUS",
            new VehiclesRigs.Obj { Name = "Amphibious", Prefab = VehiclesRigs.BuildAmphibious("Amphibious"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(9000f, 0.5f, 0f), Params = new[] { VehiclesRigs.Player } });
        Mission mission = VehiclesRigs.Start(ui, "VEH-AMPHIBIOUS");
        VehicleAmphibious amphibious = VehiclesRigs.Find<VehicleAmphibious>(mission, "Amphibious");
        VehiclePhysics vehicle = amphibious.GetComponent<VehiclePhysics>();
        EngineLoop.Frames(240);
        float waterY = Useful.UseWorldContainer.GetWaterY(amphibious.transform.position);
        output.WriteLine("afloat at {0} (water {1}), up {2}", amphibious.transform.position, waterY, amphibious.transform.up);
        Assert.True(amphibious.InWater);
        Assert.True(vehicle.InWater);
        Assert.False(amphibious.IsFlooded);
        // Its 14 m3 float holds 2.5 t with about a quarter metre under: the origin near the waterline.
        Assert.InRange(amphibious.transform.position.y - waterY, -0.2f, 0.3f);
        Assert.True(Mathf.Abs(amphibious.GetComponent<Rigidbody>().velocity.y) < 0.1f);

        Vector3 start = amphibious.transform.position;
        Quaternion propStart = amphibious.WaterDevices[0].Trans.localRotation;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(600);
        Vector3 moved = amphibious.transform.position - start;
        output.WriteLine("moved {0} at {1} m/s, engine {2}", moved, vehicle.FwdAndBackSpeed, vehicle.CrtEngineState);
        Assert.Equal(VehiclePhysics.EngineState.ON, vehicle.CrtEngineState);
        Assert.True(moved.z > 30f, "sailed " + moved.z);
        Assert.True(Mathf.Abs(moved.x) < 2f);
        Assert.InRange(amphibious.transform.position.y - waterY, -0.3f, 0.4f);
        Assert.NotEqual(propStart, amphibious.WaterDevices[0].Trans.localRotation);

        // Steering right: the rudder turns and the heading follows.
        Input.SetAxis("Yaw", 1f);
        EngineLoop.Frames(300);
        output.WriteLine("heading {0}, rudder {1}", vehicle.Heading, amphibious.WaterDevices[1].Trans.localEulerAngles.y);
        Assert.InRange(vehicle.Heading, 20f, 180f);
        Assert.True(amphibious.InWater);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheDriverStepsOutAtTheTrucksExitAndTakesTheWheelAgainFromItsControls()
    {
        UIManager ui = VehiclesRigs.Boot("VEH-WALK",
            new VehiclesRigs.Obj { Name = "Truck", Prefab = VehiclesRigs.BuildWalkAroundTruck("Truck"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(15f, 0.825f, 100f), Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Driver", Prefab = VehiclesRigs.BuildPerson("Driver"), Type = MissionsManager.PrefabType.Person, Position = new Vector3(40f, 0.05f, 100f), Params = new[] { VehiclesRigs.OtherControllable } });
        ModulePersonUI personUI = ui.GamePanel.GetModule<ModulePersonUI>();
        ButtonGeneric[] buttons = VehiclesRigs.InteractButtons(personUI);
        Mission mission = VehiclesRigs.Start(ui, "VEH-WALK");
        VehiclePhysics truck = VehiclesRigs.Find<VehiclePhysics>(mission, "Truck");
        PersonUserInput driver = VehiclesRigs.Find<PersonUserInput>(mission, "Driver");
        ObjectLights lights = truck.GetComponent<ObjectLights>();
        lights.OnToggleLight(null);
        EngineLoop.Frames(60);
        Assert.Same(truck.GetComponent<Controllable>(), mission.CrtControllable);
        Assert.True(lights.LightSource.enabled);

        // Leave the vehicle (the vehicle module's order): lamp off, the driver at the left exit.
        ui.GamePanel.GetModule<ModuleVehicleUI>().SendMessage("OnSwitchVehicleToInPerson");
        EngineLoop.Frames(60);
        Assert.False(lights.LightSource.enabled);
        Assert.Same(driver, mission.CrtControllable);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);
        Vector3 exit = truck.transform.TransformPoint(new Vector3(-2f, -0.8f, 0.5f));
        output.WriteLine("driver at {0}, exit {1}", driver.transform.position, exit);
        Assert.True(new Vector2(driver.transform.position.x - exit.x, driver.transform.position.z - exit.z).magnitude < 0.3f);

        // Facing the driver's door: DRIVE, unlit while the engine is off; the tap hands the truck back.
        Assert.True(buttons[0].gameObject.activeInHierarchy);
        Assert.Equal("DRIVE", buttons[0].Label.text);
        Assert.Equal("DRIVING CONTROLS", personUI.InteractTitle.text);
        Tap(ui, "InteractButton0");
        EngineLoop.Frames(60);
        Assert.Same(truck.GetComponent<Controllable>(), mission.CrtControllable);
        Assert.False(Useful.UseFollowCams.IsCrtPivotPerson);
        Assert.False(buttons[0].gameObject.activeInHierarchy);
        AssertNoScriptErrors();
    }

    // ---------- job 33: a person opens an aircraft door ----------

    [Fact]
    public void PersonLookingAtTheCabinDoorGetsItsButtonAndTheTapOpensTheDoor()
    {
        // The person stands 2.4 m left of the parked aircraft, facing its cabin door.
        UIManager ui = VehiclesRigs.Boot("VEH-DOOR",
            new VehiclesRigs.Obj { Name = "Person", Prefab = VehiclesRigs.BuildPerson("Person"), Type = MissionsManager.PrefabType.Person, Position = new Vector3(-18f, 0.05f, 101f), Heading = 90f, Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Aircraft", Prefab = VehiclesRigs.BuildDoorAircraft("Aircraft"), Type = MissionsManager.PrefabType.Aircraft, Position = new Vector3(-15f, 1.325f, 100f), Params = new[] { VehiclesRigs.OtherControllable } });
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();
        ButtonGeneric[] buttons = VehiclesRigs.InteractButtons(module);
        Mission mission = VehiclesRigs.Start(ui, "VEH-DOOR");
        Interior interior = VehiclesRigs.Find<Interior>(mission, "Aircraft");
        PersonAircraftInteract interact = interior.GetComponent<PersonAircraftInteract>();
        EngineLoop.Frames(60);
        FollowCams cams = Useful.UseFollowCams;
        output.WriteLine("camera {0} looking {1}, pivot {2}", cams.transform.position, cams.transform.forward, cams.CrtCamPivot);
        Assert.True(cams.IsCrtPivotPerson);

        // The look ray picked the door: the person UI shows its title and one button bound to it.
        Assert.Equal("CABIN DOOR", interact.SelectedItemTitle);
        Assert.True(module.InteractTitle.gameObject.activeInHierarchy);
        Assert.Equal("CABIN DOOR", module.InteractTitle.text);
        Assert.True(buttons[0].gameObject.activeInHierarchy);
        Assert.False(buttons[1].gameObject.activeInHierarchy);
        Assert.Same(interior.gameObject, buttons[0].BttnMessage.target);
        Assert.Equal("OnDoorOpen", buttons[0].BttnMessage.functionName);
        Assert.Equal("OPENED", buttons[0].Label.text);
        Assert.False(buttons[0].Sprites[1].enabled);

        Interior.DoorOperation door = interior.DoorsOperations[0];
        Assert.Equal(Interior.DoorState.Closed, door.CrtDoorState);
        Tap(ui, "InteractButton0");
        Assert.True(door.IsOpenOrOpening, "door " + door.CrtDoorState);
        EngineLoop.Frames(90);
        Assert.Equal(Interior.DoorState.Open, door.CrtDoorState);
        Assert.True(buttons[0].Sprites[1].enabled);
        Assert.False(interior.CheckAllDoorsClosed());

        // The same button closes it again.
        Tap(ui, "InteractButton0");
        EngineLoop.Frames(90);
        Assert.Equal(Interior.DoorState.Closed, door.CrtDoorState);
        Assert.False(buttons[0].Sprites[1].enabled);
        AssertNoScriptErrors();
    }

    // ---------- job 39: island streaming, exclusion zone, lights ----------

    // Moves the island so that the main camera sits at that point of the island's own space (the
    // same, for the grid, as the camera moving over a still island), and runs two frames.
    static void CameraAt(IslandGrid island, Vector3 local)
    {
        island.transform.position = Useful.UseFollowCams.transform.position - local;
        EngineLoop.Frames(2);
    }

    static bool Shown(IslandGrid island, string part)
    {
        return island.transform.Find(part).gameObject.activeSelf;
    }

    static int TowerLevel(IslandGrid island)
    {
        ObjectDetail detail = island.transform.Find("Tower").GetComponent<ObjectDetail>();
        int level = -1;
        for (int i = 0; i < detail.LevelsLOD.Length; i++)
        {
            if (detail.LevelsLOD[i].Renderers[0].enabled)
            {
                Assert.True(level < 0, "two tower levels shown");
                level = i;
            }
        }
        return level;
    }

    [Fact]
    public void IslandCellsPickTheirDetailFromTheCameraCellItsAltitudeAndTheDistance()
    {
        UIManager ui = VehiclesRigs.Scene("VEH-NONE");
        IslandGrid island = VehiclesRigs.BuildIsland("WestIsland", new Vector3(-20000f, 0f, 0f), "", 3000f);
        EngineLoop.Frames(Program.FramesPerStep);

        // Over the house's cell, 150 m from it: the near house; the tower, two cells away, coarsest.
        CameraAt(island, new Vector3(500f, 50f, 500f));
        Assert.True(island.IsInitialized);
        Assert.True(Shown(island, "House/HouseNear"));
        Assert.False(Shown(island, "House/HouseFar"));
        Assert.Equal(2, TowerLevel(island));

        // One cell on, 700 m away: the far house.
        CameraAt(island, new Vector3(500f, 50f, 1300f));
        Assert.False(Shown(island, "House/HouseNear"));
        Assert.True(Shown(island, "House/HouseFar"));

        // Over the tower's cell: the tower's finest level; the house, two cells back, hidden.
        CameraAt(island, new Vector3(2400f, 50f, 2400f));
        Assert.Equal(0, TowerLevel(island));
        Assert.False(Shown(island, "House/HouseNear"));
        Assert.False(Shown(island, "House/HouseFar"));

        // Same cell, 3500 m up (above LOD0BelowAltitude): no cell gets the finest level.
        CameraAt(island, new Vector3(2400f, 3500f, 2400f));
        Assert.Equal(1, TowerLevel(island));

        // Next to the tower's cell, low again.
        CameraAt(island, new Vector3(1500f, 50f, 2400f));
        Assert.Equal(1, TowerLevel(island));
        CameraAt(island, new Vector3(2600f, 50f, 2600f));
        Assert.Equal(0, TowerLevel(island));

        // Far beyond the viewing distance every grid object is hidden.
        CameraAt(island, new Vector3(2400f, 50f, 2400f + Useful.UseMaxViewingDistance + 5000f));
        Assert.Equal(-1, TowerLevel(island));
        Assert.False(Shown(island, "House/HouseNear") || Shown(island, "House/HouseFar"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void DrivingIntoALockedIslandsZoneFailsTheMissionAtItsEdge()
    {
        // The truck 700 m short of the locked north island's middle; its zone stops at 500 m and
        // warns from 2500 m.
        UIManager ui = VehiclesRigs.Scene("VEH-ZONE",
            new VehiclesRigs.Obj { Name = "Truck", Prefab = Prefabs.BuildVehicle("Truck"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(15f, 0.825f, -4000f), Params = new[] { VehiclesRigs.Player } });
        IslandGrid island = VehiclesRigs.BuildIsland("NorthIsland", new Vector3(15f, 0f, -3300f), "ISLAND-NORTH", 500f);
        EngineLoop.Frames(Program.FramesPerStep);
        Mission mission = VehiclesRigs.Start(ui, "VEH-ZONE");
        MissionsManager mng = ui.MissionsMng;
        VehiclePhysics truck = VehiclesRigs.Find<VehiclePhysics>(mission, "Truck");
        Assert.True(island.HasExclusionZone);
        Assert.Equal(0, mng.MissionOver);

        Input.SetAxis("Throttle", 1f);
        float dist = float.MaxValue;
        for (int i = 0; i < 3600 && mng.MissionOver == 0; i++)
        {
            EngineLoop.Frame();
            Vector3 d = island.Centroid - truck.transform.position;
            dist = new Vector2(d.x, d.z).magnitude;
            Assert.True(mng.MissionOver == 0 || dist < 500f, "failed at " + dist);
        }
        output.WriteLine("over {0} at {1} m", mng.MissionOver, dist);
        Assert.Equal(-1, mng.MissionOver);
        Assert.InRange(dist, 450f, 500f);
        // Straight to the end menu, time stopped.
        Assert.True(ui.EndMenu.gameObject.activeInHierarchy);
        Assert.Contains("GeneralInfoLabel: LEVEL FAILED", ScreenPrinter.Print(ui));
        Assert.False(ui.GamePanel.gameObject.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);

        // Bought, the island opens: the next mission start lifts the zone for good.
        PlayerPrefs.SetInt("ISLAND-NORTH", 1);
        Useful.UseWorldContainer.InitItemsOnMissionStart(TimeWeatherManager.Season.Summer);
        Assert.False(island.HasExclusionZone);
        AssertNoScriptErrors();
    }

    // The alpha (0..255) of each bulb's particle, in bulb order.
    static float[] BulbAlphas(ParticleSystem particles)
    {
        ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[8];
        int n = particles.GetParticles(buffer);
        float[] alphas = new float[n];
        for (int i = 0; i < n; i++)
        {
            alphas[i] = buffer[i].color.a;
        }
        return alphas;
    }

    [Fact]
    public void AtNightTheMastsSignalBulbsJoinTheWorldsLightsAndItsBeaconFlashes()
    {
        UIManager ui = VehiclesRigs.Boot("VEH-NIGHT",
            new VehiclesRigs.Obj { Name = "Truck", Prefab = Prefabs.BuildVehicle("Truck"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(15f, 0.825f, 100f), Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Mast", Prefab = VehiclesRigs.BuildMast("Mast"), Type = MissionsManager.PrefabType.Misc, Position = new Vector3(40f, 0f, 200f) });
        ui.MissionsMng.FindMission("VEH-NIGHT").TimeOfDayPreset = 2;
        Mission mission = VehiclesRigs.Start(ui, "VEH-NIGHT");
        Assert.True(Useful.UseTimeWeatherMng.LowLighting);

        // The structure's two bulbs are among the world's signal lights (the airports' too), in
        // container space, one quad (four corners at the bulb) each, sized as given or by default.
        WorldContainer world = Useful.UseWorldContainer;
        MeshFilter signal = world.transform.Find("SignalLights").GetComponent<MeshFilter>();
        Assert.True(signal.GetComponent<MeshRenderer>().enabled);
        Mesh mesh = signal.sharedMesh;
        Transform mast = VehiclesRigs.Find<Transform>(mission, "Mast");
        foreach ((float height, float size) in new[] { (30f, 4f), (20f, 2f) })
        {
            Vector3 bulb = world.ConvertToWorldCont(mast.TransformPoint(new Vector3(0f, height, 0f)));
            int first = Array.FindIndex(mesh.vertices, v => (v - bulb).magnitude < 0.01f);
            Assert.True(first >= 0 && first % 4 == 0, "no quad at " + bulb);
            for (int c = 0; c < 4; c++)
            {
                Assert.True((mesh.vertices[first + c] - bulb).magnitude < 0.01f);
                Assert.Equal(size * 0.5f, Mathf.Abs(mesh.uv2[first + c].x), 3);
            }
        }

        // The mast's own lights: the lamp on at night, its bulb lit; the beacon flashes each half second.
        ObjectLights lights = mast.GetComponent<ObjectLights>();
        Assert.True(lights.LightSource.enabled);
        int flips = 0;
        float beacon = BulbAlphas(lights.BulbsParticles)[1];
        for (int i = 0; i < 120; i++)
        {
            EngineLoop.Frame();
            float[] alphas = BulbAlphas(lights.BulbsParticles);
            Assert.Equal(255f, alphas[0]);
            if (alphas[1] != beacon)
            {
                flips++;
                beacon = alphas[1];
            }
        }
        Assert.InRange(flips, 3, 5);

        // The lamp switched off takes its bulb with it; the beacon keeps flashing.
        lights.OnToggleLight(null);
        EngineLoop.Frame();
        Assert.False(lights.LightSource.enabled);
        Assert.Equal(0f, BulbAlphas(lights.BulbsParticles)[0]);
        AssertNoScriptErrors();
    }

    // ---------- rules under the jobs ----------

    [Fact]
    public void DoorsKeepTheirSpeedLimitTheirTwinAndTheirDrag()
    {
        CargoRigs.World();
        GameObject go = UnityEngine.Object.Instantiate(VehiclesRigs.BuildTwinDoorsAircraft("Transport"));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        Prefabs.Init(go);
        go.SetActive(true);
        phys.SetInFlight(new Vector3(-200f, 500f, 0f), Vector3.zero, 120f);
        EngineLoop.Frames(5);
        Interior interior = go.GetComponent<Interior>();
        Interior.DoorOperation cabin = interior.DoorsOperations[0], cargo = interior.DoorsOperations[1], load = interior.DoorsOperations[2];
        Assert.True(phys.Velo > 50f / 3.6f);

        // Flying at 120 km/h the cabin door (limit 50 km/h) stays shut.
        interior.DoorOperationToggle(0);
        EngineLoop.Frames(60);
        Assert.Equal(Interior.DoorState.Closed, cabin.CrtDoorState);

        // The cargo door opens, and once open adds its drag.
        float drag = phys.AdditionalDragFactor;
        interior.DoorOperationToggle(1);
        EngineLoop.Frames(90);
        Assert.Equal(Interior.DoorState.Open, cargo.CrtDoorState);
        Assert.Equal(drag + 0.4f, phys.AdditionalDragFactor, 4);

        // Its twin waits for it to close, then opens; the drag goes with the closed door.
        interior.DoorOperationToggle(2);
        Assert.Equal(Interior.DoorState.ToOpen, load.CrtDoorState);
        Assert.Equal(Interior.DoorState.Closing, cargo.CrtDoorState);
        EngineLoop.Frames(120);
        Assert.Equal(Interior.DoorState.Closed, cargo.CrtDoorState);
        Assert.Equal(Interior.DoorState.Open, load.CrtDoorState);
        Assert.Equal(drag, phys.AdditionalDragFactor, 4);

        // Toggling a door still waiting for its twin calls the wait off.
        interior.DoorOperationToggle(1);
        Assert.Equal(Interior.DoorState.ToOpen, cargo.CrtDoorState);
        interior.DoorOperationToggle(1);
        Assert.Equal(Interior.DoorState.Closed, cargo.CrtDoorState);
        EngineLoop.Frames(120);
        Assert.Equal(Interior.DoorState.Closed, cargo.CrtDoorState);
        Assert.Equal(Interior.DoorState.Closed, load.CrtDoorState);
        AssertNoScriptErrors();
    }

    [Fact]
    public void CouplingNeedsThePivotsTogetherTheTrailersBulbsFollowTheTractorsLampAndRearDamageUncouples()
    {
        // The trailer a metre short of the truck's pivot.
        UIManager ui = VehiclesRigs.Boot("VEH-HITCH",
            new VehiclesRigs.Obj { Name = "Truck", Prefab = VehiclesRigs.BuildTractor("Truck"), Type = MissionsManager.PrefabType.Vehicle, Position = new Vector3(15f, 0.825f, -300f), Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Trailer", Prefab = VehiclesRigs.BuildTrailer("Trailer"), Type = MissionsManager.PrefabType.Misc, Position = new Vector3(15f, 0.825f, -306.4f) });
        Mission mission = VehiclesRigs.Start(ui, "VEH-HITCH");
        TrailerCoupling coupling = VehiclesRigs.Find<TrailerCoupling>(mission, "Truck");
        TrailerPhysics trailer = VehiclesRigs.Find<TrailerPhysics>(mission, "Trailer");
        EngineLoop.Frames(30);
        Assert.Equal(-1, coupling.ExecuteCoupling());
        Assert.Null(coupling.Trailer);

        // Pushed up to the pivot, it hitches.
        Rigidbody body = trailer.GetComponent<Rigidbody>();
        body.position += new Vector3(0f, 0f, 1f);
        trailer.transform.position = body.position;
        EngineLoop.Frames(2);
        Assert.Equal(1, coupling.ExecuteCoupling());
        Assert.Same(trailer, coupling.Trailer);

        // The trailer's bulbs light with the truck's lamp, and go dark with it.
        ObjectLights lamp = coupling.GetComponent<ObjectLights>();
        Assert.Equal(new float[] { 0f, 0f }, BulbAlphas(trailer.BulbsParticles));
        lamp.OnToggleLight(null);
        EngineLoop.Frames(12);
        Assert.Equal(new float[] { 255f, 255f }, BulbAlphas(trailer.BulbsParticles));
        lamp.OnToggleLight(null);
        EngineLoop.Frames(12);
        Assert.Equal(new float[] { 0f, 0f }, BulbAlphas(trailer.BulbsParticles));

        // A wheel hit on the truck leaves the hitch; one on its back breaks it, and the leg comes down.
        lamp.OnToggleLight(null);
        Damageable damageable = coupling.GetComponent<Damageable>();
        coupling.SendMessage("OnApplyDamageEffect", new Damageable.DamageData(Damageable.DamageType.Wheel01, 50f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam.______, null, damageable));
        Assert.Same(trailer, coupling.Trailer);
        coupling.SendMessage("OnApplyDamageEffect", new Damageable.DamageData(Damageable.DamageType.Back, 0f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam.______, null, damageable));
        Assert.Null(coupling.Trailer);
        Assert.Null(trailer.TractorVehicle);
        Assert.True(trailer.SupportColliders[0].enabled);
        EngineLoop.Frames(12);
        Assert.Equal(new float[] { 0f, 0f }, BulbAlphas(trailer.BulbsParticles));
        AssertNoScriptErrors();
    }
}
