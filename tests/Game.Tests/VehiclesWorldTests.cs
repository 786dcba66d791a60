// The vehicles, the person, the trailer, the amphibious vehicle and the cockpit played in free flight from the program's start; the north island's cells and zone and the airfield's signal mast in free flight and M-02.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestGame;

public class VehiclesWorldTests : EngineTest
{
    // ---------- the vehicles, the person, the trailer, the amphibious vehicle, the cockpit, from free flight ----------

    static Mission FreeFlight(UIManager ui)
    {
        return ui.MissionsMng.FindMission(Mission.UniqueIdFreeFlight);
    }

    /// <summary>
    /// A player who earned free flight and played T-04 up to its door: the vehicles bought and taken
    /// on the free-flight menu (parked at the home airfield, the 4x4 with its trailer if asked),
    /// free flight started and the given mode button tapped.
    /// </summary>
    static UIManager StartWithVehicles(string prefsFile, string modeButton, bool trailer, params string[] vehicles)
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        WalkUpInPerson(ui);
        Tap(ui, "FreeFlightTab");
        foreach (string vehicle in vehicles)
        {
            Tap(ui, vehicle);
            Tap(ui, "YesButton");
        }
        if (trailer)
        {
            Tap(ui, "Truck4x4");
            Tap(ui, "PlatformTrailer");
        }
        StartFreeFlight(ui);
        Tap(ui, modeButton);
        return ui;
    }

    [Fact]
    public void TruckBoughtInFreeFlight_StandsOnItsWheels_DrivesForwardSteersBrakesAndReverses()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", false, "Truck4x4");
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        Assert.Same(truck, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.All(truck.GetComponentsInChildren<WheelCollider>(), w => Assert.True(w.isGrounded, w.name + " off the ground"));

        // Forward, heading east from the stand.
        Vector3 start = truck.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(180);
        Vector3 moved = truck.transform.position - start;
        Assert.Equal(VehiclePhysics.EngineState.ON, truck.CrtEngineState);
        Assert.True(moved.x > 10f, "drove " + moved.x);
        Assert.True(Mathf.Abs(moved.z) < 0.5f && Mathf.Abs(moved.y) < 0.2f, "left its line: " + moved);

        // Steering right turns it south.
        Input.SetAxis("Yaw", 1f);
        EngineLoop.Frames(60);
        Input.SetAxis("Yaw", 0f);
        Assert.InRange(truck.transform.eulerAngles.y, 100f, 180f);

        // The brakes stop it.
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => truck.CrtAbsSpeedFromWheels < 0.1f, 5f), "still at " + truck.CrtAbsSpeedFromWheels);
        Input.SetAxis("Brakes", 0f);

        // REVERSE, then the throttle backs it up.
        Tap(ui, "ReverseButton");
        Assert.True(truck.Reverse);
        start = truck.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(120);
        Input.SetAxis("Throttle", 0f);
        float back = Vector3.Dot(truck.transform.position - start, truck.transform.forward);
        Assert.True(back < -2f, "reversed " + back);
        errors.AssertNone();
    }

    [Fact]
    public void ThePersonWalksGetsIntoTheTruckAtItsDoorDrivesItAndGetsOutOnItsFreeSide()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton2", false, "Truck4x4");
        Mission mission = ui.MissionsMng.CrtMission;
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        Assert.Same(person, mission.CrtControllable);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);

        // Facing the truck's driver's door: DRIVE. Stepping aside loses it, stepping back finds it again.
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 2f), "no DRIVE button");
        Assert.Contains("[InteractButton0] DRIVE", ScreenPrinter.Print(ui));
        Vector3 start = person.transform.position;
        Input.SetAxis("Roll", 1f);
        EngineLoop.Frames(40);
        Input.SetAxis("Roll", 0f);
        EngineLoop.Frames(10);
        Assert.True(start.x - person.transform.position.x > 1.5f, "did not step aside");
        Assert.Null(Program.FindActive(ui, "InteractButton0"));
        Input.SetAxis("Roll", -1f);
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 3f), "no DRIVE button again");
        Input.SetAxis("Roll", 0f);

        // DRIVE: the truck is driven.
        Tap(ui, "InteractButton0");
        EngineLoop.Frames(30);
        Assert.Same(truck, mission.CrtControllable.PhysSystem);
        Assert.False(Useful.UseFollowCams.IsCrtPivotPerson);
        start = truck.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(120);
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => truck.CrtAbsSpeedFromWheels < 0.1f, 5f));
        Input.SetAxis("Brakes", 0f);
        Assert.True(truck.transform.position.x - start.x > 5f);

        // LEAVE: out on the left (free), beside the driver's door.
        Tap(ui, "LeaveVehicleButton");
        Assert.Same(person, mission.CrtControllable);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);
        Vector3 left = truck.transform.Find("ExitLeft").position;
        Assert.True(new Vector2(person.transform.position.x - left.x, person.transform.position.z - left.z).magnitude < 0.3f);
        errors.AssertNone();
    }

    /// <summary>
    /// The driver backs the truck up until its coupling pivot meets the trailer's, as a player
    /// does: fast while far, then short pushes (back, or forward after an overshoot) and the brakes.
    /// </summary>
    static void BackUpToTheTrailer(UIManager ui, TrailerCoupling coupling, TrailerPhysics trailer)
    {
        VehiclePhysics truck = coupling.Vehicle;
        Func<float> gap = () => (trailer.PivotCoupling.position - coupling.PivotCoupling.position).x;
        Tap(ui, "ReverseButton");
        Input.SetAxis("Throttle", 0.5f);
        Assert.True(RunUntil(() => gap() > -5f, 30f));
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        EngineLoop.Frames(60);
        Input.SetAxis("Brakes", 0f);
        for (int i = 0; i < 60 && Mathf.Abs(gap()) > 0.06f; i++)
        {
            if (truck.Reverse != gap() < 0f)
            {
                Tap(ui, "ReverseButton");
            }
            Input.SetAxis("Throttle", 0.5f);
            EngineLoop.Frames(Mathf.Abs(gap()) > 1f ? 30 : Mathf.Abs(gap()) > 0.3f ? 12 : 6);
            Input.SetAxis("Throttle", 0f);
            Input.SetAxis("Brakes", 1f);
            EngineLoop.Frames(30);
            Input.SetAxis("Brakes", 0f);
        }
        if (truck.Reverse)
        {
            Tap(ui, "ReverseButton");
        }
    }

    [Fact]
    public void TheTruckBacksUpToItsPlatformTrailer_CouplesIt_PullsIt_AndLeavesItOnTheSecondTap()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", true, "Truck4x4");
        TrailerCoupling coupling = FindNamed<TrailerCoupling>("Truck4x4");
        TrailerPhysics trailer = FindNamed<TrailerPhysics>("PlatformTrailer");
        VehiclePhysics truck = coupling.Vehicle;
        Assert.True(Program.FindActive(ui, "TrailerCouplingButton") != null);
        Func<Vector3> gap = () => trailer.PivotCoupling.position - coupling.PivotCoupling.position;

        // Too far: the first tap finds no trailer close enough.
        Tap(ui, "TrailerCouplingButton");
        Assert.Null(coupling.Trailer);

        BackUpToTheTrailer(ui, coupling, trailer);
        Tap(ui, "TrailerCouplingButton");
        Assert.Same(trailer, coupling.Trailer);
        Assert.Same(truck, trailer.TractorVehicle);
        Assert.False(trailer.SupportColliders[0].enabled);

        // Forward: the trailer follows, hitched at the pivot.
        Vector3 start = trailer.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(300);
        Input.SetAxis("Throttle", 0f);
        Assert.True(trailer.transform.position.x - start.x > 20f);
        Assert.True(gap().magnitude < 0.1f, "pivots apart by " + gap().magnitude);
        Assert.True(trailer.transform.position.x < truck.transform.position.x - 4f);

        // Stopped, the second tap leaves it on its leg.
        Input.SetAxis("Brakes", 1f);
        EngineLoop.Frames(300);
        Input.SetAxis("Brakes", 0f);
        Tap(ui, "TrailerCouplingButton");
        Assert.Null(coupling.Trailer);
        Assert.True(trailer.SupportColliders[0].enabled);
        errors.AssertNone();
    }

    [Fact]
    public void TheAmphibiousAPCDrivesIntoTheBay_FloatsAtTheWaterline_AndSailsAndSteersOnIt()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", false, "APC");
        VehicleAmphibious apc = FindNamed<VehicleAmphibious>("APC");
        VehiclePhysics vehicle = apc.GetComponent<VehiclePhysics>();
        float waterY = Useful.UseWorldContainer.GetWaterY(apc.transform.position);
        Assert.False(apc.InWater);

        // East from the stand, 300 m to the bay's shore: slowing down near it, then on into the water.
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() => apc.transform.position.x > 300f, 30f));
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => vehicle.CrtAbsSpeedFromWheels < 5f, 10f));
        Input.SetAxis("Brakes", 0f);
        Input.SetAxis("Throttle", 0.3f);
        Assert.True(RunUntil(() => apc.InWater, 60f), "never reached the water, at " + apc.transform.position);
        Input.SetAxis("Throttle", 0f);
        EngineLoop.Frames(600);
        Assert.True(apc.transform.position.x > 405f && apc.transform.position.x < 590f, "not in the bay: " + apc.transform.position);
        Assert.True(vehicle.InWater);
        Assert.False(apc.IsFlooded);
        // Its 14 m3 float holds 2.5 t with about a quarter metre under: its bottom (0.65 up) that far below the water.
        Assert.InRange(apc.transform.TransformPoint(0f, 0.65f, 0f).y - waterY, -0.45f, -0.05f);
        Assert.True(Mathf.Abs(apc.GetComponent<Rigidbody>().velocity.y) < 0.1f);

        // The propeller drives it on at an amphibious APC's water speed (about 10 km/h); steering
        // right, the rudder turns it south at a boat's rate.
        Rigidbody body = apc.GetComponent<Rigidbody>();
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(300);
        Assert.InRange(body.velocity.magnitude * 3.6f, 8f, 11f);
        Input.SetAxis("Yaw", 1f);
        EngineLoop.Frames(300);
        Assert.InRange(body.angularVelocity.y * Mathf.Rad2Deg, 8f, 25f);
        Assert.InRange(vehicle.Heading, 110f, 200f);
        Assert.True(apc.InWater);
        errors.AssertNone();
    }

    [Fact]
    public void TheTrucksCockpitNeedlesFollowItsSpeedRPMAndFuel_AndItsPanelShowsTheVehicleControls()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", false, "Truck4x4");
        VehicleCockpit cockpit = FindNamed<VehicleCockpit>("Truck4x4");
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        FuelSystem fuel = truck.GetComponent<FuelSystem>();
        string screen = ScreenPrinter.Print(ui);
        foreach (string widget in new[] { "[BrakesButton]", "[AutoBrakesButton]", "[ReverseButton]", "[TrailerCouplingButton]", "[LeaveVehicleButton]" })
        {
            Assert.Contains(widget, screen);
        }
        foreach (string widget in new[] { "Engine1Button", "Engine2Button", "CABIN DOOR", "JumpButton", "AltTape" })
        {
            Assert.DoesNotContain(widget, screen);
        }

        // The camera button to the cab view: the cockpit shows.
        Assert.True(RunUntil(() =>
        {
            Input.SetButtonDown("Camera");
            EngineLoop.Frame();
            return Useful.UseFollowCams.IsCrtPivotInside;
        }, 1f));
        Assert.True(cockpit.CockpitTransform.gameObject.activeSelf);
        EngineLoop.Frames(10);
        // Half a tank (free flight's vehicles): the fuel needle half way (0 deg); at rest, speed needle at zero.
        Assert.Equal(0.5f, fuel.CrtQuantityNormalized, 2);
        Assert.Equal(0f, Useful.ClampAngle180(cockpit.FuelNeedle.localEulerAngles.y), 0);
        Assert.Equal(-144f, Useful.ClampAngle180(cockpit.SpeedNeedle.localEulerAngles.y), 0);
        float rpmIdle = Useful.ClampAngle180(cockpit.RPMNeedle.localEulerAngles.y);

        // Driving: the speed and RPM needles rise, the tank drains and its needle with it.
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(240);
        float kmh = truck.CrtAbsSpeedFromWheels * 3.6f;
        Assert.True(kmh > 30f);
        Assert.Equal(Mathf.Lerp(-144f, 144f, kmh / 160f), Useful.ClampAngle180(cockpit.SpeedNeedle.localEulerAngles.y), 0);
        Assert.True(Useful.ClampAngle180(cockpit.RPMNeedle.localEulerAngles.y) > rpmIdle + 20f);
        Assert.True(fuel.CrtQuantityNormalized < 0.5f);
        Assert.Equal(Mathf.Lerp(-72f, 72f, fuel.CrtQuantityNormalized), Useful.ClampAngle180(cockpit.FuelNeedle.localEulerAngles.y), 1);
        errors.AssertNone();
    }

    // ---------- the north island's cells and zone, the airfield's signal mast ----------

    static IslandGrid NorthIsland()
    {
        return Array.Find(Useful.UseWorldContainer.Islands, ig => ig.UnlockId == FreeFlightScene.NorthIslandId);
    }

    /// <summary>
    /// Free flight started from its menu on the home runway 36's approach: the Hopper in level flight at
    /// 700 m, 6.5 km south of the airfield, heading north (to the north island).
    /// </summary>
    static void StartOnTheApproach(UIManager ui)
    {
        Tap(ui, "FreeFlightTab");
        StartFreeFlight(ui, "StartAIRPORT-HOME", "ApproachMain");
    }

    // Flies on until the main camera is that far along the island's own z.
    static void FlyOnTo(IslandGrid island, float localZ)
    {
        Assert.True(RunUntil(() => island.transform.InverseTransformPoint(Useful.UseFollowCams.transform.position).z > localZ, 400f));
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
    public void FlyingOverTheBoughtNorthIsland_ItsCellsPickTheirObjectsDetailFromTheCamerasCellAndDistance()
    {
        // M-01 asks for the north island: bought on its tap.
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        Tap(ui, "MissionsTab");
        Tap(ui, "M-01");
        Assert.Equal(LockState.Unlocked, ui.MissionsMng.FindUnlock(FreeFlightScene.NorthIslandId).LockStatus);
        StartOnTheApproach(ui);
        IslandGrid island = NorthIsland();
        Assert.False(island.HasExclusionZone);

        // Far beyond the viewing distance every grid object is hidden.
        Assert.Equal(-1, TowerLevel(island));
        Assert.False(Shown(island, "House/HouseNear") || Shown(island, "House/HouseFar"));

        // Over the house's cell, 700 m up and within 1 km of it: the near house; the tower, three cells on, coarsest.
        FlyOnTo(island, -1200f);
        Assert.True(Shown(island, "House/HouseNear"));
        Assert.False(Shown(island, "House/HouseFar"));
        Assert.Equal(2, TowerLevel(island));

        // One cell on, past 1 km from it: the far house.
        FlyOnTo(island, -300f);
        Assert.False(Shown(island, "House/HouseNear"));
        Assert.True(Shown(island, "House/HouseFar"));

        // Next to the tower's cell: its middle level; over it: its finest, the house three cells back hidden.
        FlyOnTo(island, 500f);
        Assert.Equal(1, TowerLevel(island));
        FlyOnTo(island, 1200f);
        Assert.Equal(0, TowerLevel(island));
        Assert.False(Shown(island, "House/HouseNear") || Shown(island, "House/HouseFar"));
        errors.AssertNone();
    }

    [Fact]
    public void FlyingIntoTheLockedNorthIslandsZone_WarnsThenFailsAtItsEdge_UntilM01BuysIt()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        MissionsManager mng = ui.MissionsMng;
        StartOnTheApproach(ui);
        IslandGrid island = NorthIsland();
        Assert.True(island.HasExclusionZone);
        Transform aircraft = mng.CrtMission.CrtControllable.transform;
        Func<float> dist = () => new Vector2(island.Centroid.x - aircraft.position.x, island.Centroid.z - aircraft.position.z).magnitude;

        // Within sight of the island (its zone 2 km round it): the warning.
        Assert.True(RunUntil(() => dist() < 2900f, 400f));
        EngineLoop.Frame();
        Assert.Contains("TURN AWAY! RESTRICTED AREA!", ScreenPrinter.Print(ui));
        Assert.True(RunUntil(() =>
        {
            Assert.True(mng.MissionOver == 0 || dist() < 2000f, "failed at " + dist());
            return mng.MissionOver != 0;
        }, 30f));
        Assert.Equal(-1, mng.MissionOver);
        Assert.InRange(dist(), 1950f, 2000f);
        // Straight to the end menu, time stopped.
        Assert.True(ui.EndMenu.gameObject.activeInHierarchy);
        Assert.Contains("GeneralInfoLabel: LEVEL FAILED", ScreenPrinter.Print(ui));
        Assert.False(ui.GamePanel.gameObject.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);

        // Back in the missions, M-01 bought (it asks for the island): its start lifts the zone for good.
        Tap(ui, "EndMenuBackToMenu");
        Tap(ui, "MissionsTab");
        Tap(ui, "M-01");
        Tap(ui, "StartButton");
        EngineLoop.Frames(Program.FramesPerStep);
        Assert.Equal("M-01", mng.CrtMission.MissionCode);
        Assert.False(island.HasExclusionZone);
        errors.AssertNone();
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
    public void NightDelivery_TheAirfieldsMastJoinsItsBulbsToTheWorldsLights_LightsItsLampAndFlashesItsBeacon()
    {
        // M-01 bought with a rewarded video's wings and flown: its reward opens M-02, flown at night.
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        EngineLoop.Frames(12 * 60);
        Tap(ui, "CoinsTab");
        Tap(ui, "WatchRewardedAdButton");
        EngineLoop.Frames(4 * 60);
        Tap(ui, "MissionsTab");
        Tap(ui, "M-01");
        Tap(ui, "StartButton");
        FlyRoute(ui.MissionsMng, 120f);
        Assert.Equal(1, ui.MissionsMng.MissionOver);
        Tap(ui, "EndPauseButton");
        Tap(ui, "EndMenuBackToMenu");
        Assert.Contains("NIGHT DELIVERY", ScreenPrinter.Print(ui));
        Tap(ui, "StartButton");
        EngineLoop.Frames(Program.FramesPerStep);
        Assert.Equal("M-02", ui.MissionsMng.CrtMission.MissionCode);
        Assert.True(Useful.UseTimeWeatherMng.LowLighting);

        // The structure's two bulbs are among the world's signal lights (the airfield's too), in
        // container space, one quad (four corners at the bulb) each, sized as given or by default.
        WorldContainer world = Useful.UseWorldContainer;
        MeshFilter signal = world.transform.Find("SignalLights").GetComponent<MeshFilter>();
        Assert.True(signal.GetComponent<MeshRenderer>().enabled);
        Mesh mesh = signal.sharedMesh;
        Transform mast = FindNamed<Transform>("SignalMast");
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
        errors.AssertNone();
    }

    // ---------- rules under the jobs ----------

    [Fact]
    public void TheHitchedTrailersBulbsFollowTheTrucksLight()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", true, "Truck4x4");
        TrailerCoupling coupling = FindNamed<TrailerCoupling>("Truck4x4");
        TrailerPhysics trailer = FindNamed<TrailerPhysics>("PlatformTrailer");
        BackUpToTheTrailer(ui, coupling, trailer);
        Tap(ui, "TrailerCouplingButton");
        Assert.Same(trailer, coupling.Trailer);

        // The panel's light button: the trailer's bulbs light with the truck's lamp, and go dark with it.
        Assert.Equal(new float[] { 0f, 0f }, BulbAlphas(trailer.BulbsParticles));
        Tap(ui, "MiscButton1");
        EngineLoop.Frames(12);
        Assert.Equal(new float[] { 255f, 255f }, BulbAlphas(trailer.BulbsParticles));
        Tap(ui, "MiscButton1");
        EngineLoop.Frames(12);
        Assert.Equal(new float[] { 0f, 0f }, BulbAlphas(trailer.BulbsParticles));
        errors.AssertNone();
    }

    [Fact]
    public void LeavingTheTruck_ThePersonGetsOutOnTheRightWhenTheLeftExitIsBlocked()
    {
        UIManager ui = StartWithVehicles(prefsFile, "ModeButton3", true, "Truck4x4");
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Transform trailer = FindNamed<TrailerPhysics>("PlatformTrailer").transform;

        // The driver swerves right and back left, stops, and backs up along the unhitched trailer
        // until it stands along the truck's left side, over its left exit.
        foreach (float yaw in new[] { 1f, -1f })
        {
            Input.SetAxis("Throttle", 0.5f);
            Input.SetAxis("Yaw", yaw);
            EngineLoop.Frames(54);
        }
        Input.SetAxis("Yaw", 0f);
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => truck.CrtAbsSpeedFromWheels < 0.1f, 5f));
        Input.SetAxis("Brakes", 0f);
        Tap(ui, "ReverseButton");
        Input.SetAxis("Throttle", 0.3f);
        Assert.True(RunUntil(() => truck.transform.InverseTransformPoint(trailer.position).z > -2f, 30f));
        Input.SetAxis("Throttle", 0f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => truck.CrtAbsSpeedFromWheels < 0.1f, 5f));
        Vector3 beside = truck.transform.InverseTransformPoint(trailer.position);
        Assert.True(beside.x < -2f && Mathf.Abs(beside.z) < 3f, "trailer at " + beside);

        Vector3 right = truck.transform.Find("ExitRight").position;
        Tap(ui, "LeaveVehicleButton");
        Assert.Same(person, ui.MissionsMng.CrtMission.CrtControllable);
        Assert.True(new Vector2(person.transform.position.x - right.x, person.transform.position.z - right.z).magnitude < 0.3f, "person at " + person.transform.position + ", right exit at " + right);
        errors.AssertNone();
    }
}
