// The main scene's free-flight and hangar data: the home island with its airfields and runways, the aircraft and vehicle prefabs the viewer and free flight create, the free-flight menu's items and the pause menu's map.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    // Unlocks the free-flight items ask for: id, description, cost in wings. An item whose id is
    // not listed here is open from the start.
    private static readonly (string Id, string Descr, int Cost)[] UnlocksData =
    {
        ("FREE-FLIGHT-LICENCE", "Free flight", 250),
        ("Tiltwing", "Tilt-wing transport", 300),
        ("AIRPORT-EAST", "East airfield", 120),
        ("PRESET-NIGHT", "Night, clear", 100),
        ("Truck4x4", "4x4", 150), ("Flatbed", "Flatbed", 200), ("APC", "APC", 250), ("Truck8x8", "8x8", 300), ("FuelTruck", "Fuel truck", 200),
    };

    // The vehicles in MenuFreeFlight's fixed order (4x4, flatbed, APC, 8x8, fuel truck).
    private static readonly string[] VehicleNames = { "Truck4x4", "Flatbed", "APC", "Truck8x8", "FuelTruck" };

    public const string HopperName = "Hopper";
    public const string TiltwingName = "Tiltwing";
    public const string HomeAirportId = "AIRPORT-HOME";
    public const string EastAirportId = "AIRPORT-EAST";
    public const string NightPresetId = "PRESET-NIGHT";

    // CommonMatManager.LiveriesPath: the Resources folder of the livery materials.
    private const string LiveriesPath = "Materials/";

    // The weather preset free flight rewrites with the chosen wind (TimeWeatherManager keeps 0 and 1).
    private const int FreeFlightWeatherId = 2;

    // The hangar floor the viewer's aircraft stand on (top height, centre); on a layer the aircraft's
    // ground ray ignores, so the gear can be worked as on a display stand.
    private const float StandTop = 10f;
    private static readonly Vector3 StandCentre = new Vector3(0f, StandTop, 3000f);

    /// <summary>
    /// Adds the free-flight and hangar data to the scene Build made (before it is switched on).
    /// Lists that other parts of the scene fill are appended to, never replaced.
    /// </summary>
    public static void Build(WorldContainer world, TimeWeatherManager timeWeather, FollowCams cams, PathsManager paths,
        MissionsManager mng, UIManager ui)
    {
        BuildPathPrefabs(paths);
        // The floating origin moves, with the world, the paths (autopilot and AI routes) and the
        // missions' checkpoints (under their missions), all kept in world positions.
        cams.RepositionObjects.Add(paths.transform);
        cams.RepositionObjects.Add(mng.transform);
        BuildWorld(world, cams);
        AddApproaches(world, paths);
        timeWeather.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset(FreeFlightWeatherId, "Free flight") { WindForce = new Vector3(0f, 0f, 1f) });
        mng.FreeFlightWeatherPresetId = FreeFlightWeatherId;

        List<UnlockAcquisition> unlocks = new List<UnlockAcquisition>(mng.Unlocks);
        foreach ((string id, string descr, int cost) in UnlocksData)
        {
            unlocks.Add(new UnlockAcquisition { UniqueId = id, Description = descr, Cost = cost, DependOnId = "" });
        }
        // Free flight in person (and with it the vehicles) opens when the in-person mission unlocks it.
        if (mng.FindUnlock(mng.InPersonUnlockId) == null)
        {
            unlocks.Add(new UnlockAcquisition { UniqueId = mng.InPersonUnlockId, Description = "Free flight in person", Cost = 0, DependOnId = "" });
        }
        mng.Unlocks = unlocks.ToArray();

        BuildPrefabs(mng);
        BuildCheckpointPrefabs(mng, world);

        Mission viewer = Array.Find(mng.Missions, m => m.MissionCode == Mission.UniqueIdViewer);
        viewer.MissionObjects.Add(Object(mng, 0, HopperName, 0, StandCentre + new Vector3(-15f, Clearance(HopperName), 0f)));
        viewer.MissionObjects.Add(Object(mng, 1, TiltwingName, 1, StandCentre + new Vector3(15f, Clearance(TiltwingName), 0f)));

        // Free flight: its first object becomes the chosen aircraft; it is bought with its licence.
        Mission freeFlight = Array.Find(mng.Missions, m => m.MissionCode == Mission.UniqueIdFreeFlight);
        freeFlight.MissionObjects.Add(Object(mng, 0, HopperName, 0, Vector3.zero));
        if (freeFlight.UnlocksIds.Length == 0)
        {
            freeFlight.UnlocksIds = new[] { "FREE-FLIGHT-LICENCE" };
        }

        AddMiscButtons(ui.GamePanel.GetModule<ModuleMechanicalCommonUI>());
        FillAircraftMenu(ui.AircraftMenu);
        FillFreeFlightMenu(ui.FreeFlightMenu);
        AddInFlightRefuelling(mng, ui.FreeFlightMenu);
        AddWeatherLiveriesAndColor(ui.FreeFlightMenu);
        AddPersonAndTrailer(mng, ui.FreeFlightMenu);
        AddTransportAndCargoItems(mng, ui);
        AddAutoReturn(ui.FreeFlightMenu);
        ui.PauseMenu.Map = BuildMap(ui.PauseMenu.transform);
    }

    // Height of an aircraft prefab's origin over the ground it stands on.
    private static float Clearance(string prefab)
    {
        return Resources.Load<GameObject>(prefab).GetComponent<AircraftPhysics>().GroundClearance;
    }

    // A mission object of a registered prefab, player-controlled with the given value, at a place.
    private static Mission.MsObj Object(MissionsManager mng, int id, string prefab, int userControlled, Vector3 pos)
    {
        Mission.MsObj mo = new Mission.MsObj(id, prefab, mng.FindPrefabIdx(prefab));
        mo.Params.Add(new Mission.MsParam(Mission.MsTypeParam.UserControlled, userControlled.ToString()));
        if (pos != Vector3.zero)
        {
            mo.EncodeLocation(pos, Vector3.zero);
        }
        return mo;
    }

    #region Paths and world
    // The paths manager clones these for the routes it makes (autopilot, AI).
    private static void BuildPathPrefabs(PathsManager paths)
    {
        if (paths.PathPrefab != null && paths.PathPrefab.GetComponent<Path>() != null)
        {
            return;
        }
        GameObject path = Inactive("PathPrefab");
        path.AddComponent<Path>();
        GameObject point = Inactive("PathPointPrefab");
        point.AddComponent<PathPoint>().SegmentsIn = new PathSegment[0];
        point.GetComponent<PathPoint>().SegmentsOut = new PathSegment[0];
        GameObject segment = Inactive("PathSegmentPrefab");
        segment.AddComponent<PathSegment>().Params = new PathSegment.Param[0];
        paths.PathPrefab = EngineLoop.MarkPrefab(path);
        paths.PathPointPrefab = EngineLoop.MarkPrefab(point);
        paths.PathSegmentPrefab = EngineLoop.MarkPrefab(segment);
    }

    /// <summary>
    /// The home island (open) with the home airfield, whose runway 36/18 lies on the scene's
    /// runway strip along +Z, and the east airfield (bought), runway 09/27 along +X; the
    /// hangar floor of the viewer.
    /// </summary>
    private static void BuildWorld(WorldContainer world, FollowCams cams)
    {
        GameObject islandGo = Child(world.transform, "HomeIsland", Vector3.zero);
        IslandGrid island = islandGo.AddComponent<IslandGrid>();
        island.UnlockId = "ISLAND-HOME";
        island.DefaultAirportUnlockId = HomeAirportId;
        island.CentroidOffset = new Vector3(2500f, 0f, 0f);
        island.ApproxTotalRadius = 8000f;
        island.MainCamera = cams.GetComponent<Camera>();
        island.NameBaseTerrainMaterial = "HomeIsland";
        GameObject terrain = Child(islandGo.transform, "Terrain", new Vector3(0f, -0.5f, 0f));
        terrain.layer = Useful.TerrainsLayer;
        terrain.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        terrain.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Terrain")) { name = "HomeIsland" };
        AddIslandGround(world, terrain);
        island.TerrainObjects = new[] { terrain };
        // The terrain is the island's grid object (one version, any distance), with its materials.
        island.GridObjects = new[] { new IslandGrid.GridObject { Params = "Terrain", LODVersions = new[] { terrain } } };
        AddTerrainMaterials(island.NameBaseTerrainMaterial);

        Airport home = BuildAirport(islandGo.transform, HomeAirportId, Vector3.zero, 0f, "36", "18", 1120f);
        Airport east = BuildAirport(islandGo.transform, EastAirportId, new Vector3(5000f, 0f, 0f), 90f, "09", "27", 900f);
        world.Islands = Append(world.Islands, island);
        world.Airports = Append(world.Airports, home, east);
        AddNorthIsland(world, cams);

        GameObject stand = Child(world.transform, "HangarFloor", StandCentre + new Vector3(0f, -0.5f, 0f));
        stand.layer = LayerMask.NameToLayer("Ignore Raycast");
        stand.AddComponent<BoxCollider>().size = new Vector3(80f, 1f, 40f);
    }

    /// <summary>
    /// An airfield with one runway (its path points 0.8 above the tarmac, as paths keep them):
    /// each direction runs threshold - touchdown point - far end, with an approach of two legs
    /// joining at the touchdown point (the near leg flown at the small aircraft's approach speed, the
    /// landing begun near its end); two aircraft stands and a vehicle stand beside it.
    /// </summary>
    private static Airport BuildAirport(Transform island, string id, Vector3 pos, float heading, string mainName, string backName, float length)
    {
        GameObject go = Child(island, id, pos);
        go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        Airport airport = go.AddComponent<Airport>();
        airport.UnlockId = id;
        airport.NameAsIslandGrid = id;
        airport.LocAircraftStandsXZRotY = new[] { new Vector3(80f, -300f, 0f), new Vector3(80f, -250f, 0f) };
        airport.LocVehiclesStandsXZRotY = new Vector3(100f, -300f, 90f);
        airport.PosLightTower = new Vector3(120f, 20f, 0f);

        GameObject rwGo = Child(go.transform, "Runway" + mainName, new Vector3(0f, PathPoint.HeightFromGround, 0f));
        rwGo.transform.rotation = go.transform.rotation;
        rwGo.layer = Useful.RunwayLayer;
        Runway runway = rwGo.AddComponent<Runway>();
        runway.Length = length;
        runway.HalfWidth = 20f;
        runway.MainName = mainName;
        runway.BackName = backName;
        runway.MainDir = BuildRunwayPath(rwGo.transform, "Path" + mainName, length, 1f);
        runway.BackDir = BuildRunwayPath(rwGo.transform, "Path" + backName, length, -1f);
        airport.Runways = new[] { runway };
        return airport;
    }

    // Points along the runway's local Z (dir -1: the other way), positions in the runway's space.
    private static Path BuildRunwayPath(Transform runway, string name, float length, float dir)
    {
        GameObject go = Child(runway, name, Vector3.zero);
        go.transform.rotation = runway.rotation;
        Path path = go.AddComponent<Path>();
        float half = length * 0.5f;
        PathPoint threshold = Point(path, "Threshold", new Vector3(0f, 0f, -half * dir), dir);
        PathPoint touchdown = Point(path, "Touchdown", new Vector3(0f, 0f, (-half + Runway.DistToTouchDownLoc) * dir), dir);
        PathPoint end = Point(path, "End", new Vector3(0f, 0f, half * dir), dir);
        PathPoint far = Point(path, "ApproachFar", new Vector3(0f, 300f, (-half - 6000f) * dir), dir);
        PathPoint near = Point(path, "ApproachNear", new Vector3(0f, 100f, (-half - 2000f) * dir), dir);
        PathSegment.Param runwayPrm = new PathSegment.Param(PathSegment.ParamKind.Runway);
        PathSegment.Param flightPrm = new PathSegment.Param(PathSegment.ParamKind.Flight, "1000");
        Segment(threshold, touchdown, runwayPrm);
        Segment(touchdown, end, runwayPrm);
        Segment(far, near, flightPrm);
        Segment(near, touchdown, new PathSegment.Param(PathSegment.ParamKind.FinalApproach, "0.92"), new PathSegment.Param(PathSegment.ParamKind.Flight, "130"));
        path.FirstPoint = threshold;
        path.NumPoints = 5;
        path.NextPointId = 5;
        path.NextSegmentId = 4;
        return path;
    }

    private static PathPoint Point(Path path, string name, Vector3 localPos, float dir)
    {
        GameObject go = Child(path.transform, name, Vector3.zero);
        go.transform.position = path.transform.TransformPoint(localPos);
        go.transform.rotation = path.transform.rotation * Quaternion.Euler(0f, dir > 0f ? 0f : 180f, 0f);
        PathPoint point = go.AddComponent<PathPoint>();
        point.Path = path;
        point.PointId = path.transform.childCount - 1;
        point.SegmentsIn = new PathSegment[0];
        point.SegmentsOut = new PathSegment[0];
        return point;
    }

    // Straight segments; their geometry is computed when they wake with the world.
    private static void Segment(PathPoint from, PathPoint to, params PathSegment.Param[] prms)
    {
        GameObject go = Child(from.Path.transform, "Seg_" + from.name + "_" + to.name, Vector3.zero);
        PathSegment seg = go.AddComponent<PathSegment>();
        seg.PointStart = from;
        seg.PointEnd = to;
        seg.StartRelLength = seg.EndRelLength = PathSegment.DefaultStraightRelLengths;
        seg.Params = prms;
        from.AddSegment(seg, false);
        to.AddSegment(seg, true);
    }
    #endregion

    #region Prefabs
    /// <summary>
    /// The aircraft as the hangar and free flight use them: Prefabs' aircraft with a retractable
    /// gear (clip "GearRetract"), a cabin door (clip "DoorOpen"), liveries and an orbit view, and
    /// the autopilot. The vehicles are Prefabs' 4x4 under each vehicle's name (the APC amphibious).
    /// </summary>
    private static void BuildPrefabs(MissionsManager mng)
    {
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs);
        List<MissionsManager.VehiclePrepPrms> preps = new List<MissionsManager.VehiclePrepPrms>(mng.VehiclesPrep);

        // The Hopper's cabin as the tilt-wing's: a person walks in through its cabin door.
        GameObject hopper = Prefabs.BuildAircraft(HopperName);
        Prefabs.AddCabin(hopper);
        Prefabs.CabinProxy(HopperName);
        hopper.GetComponent<AircraftPhysics>().ProxyCollidersName = "Proxies/" + HopperName;
        (string name, GameObject go)[] aircraft = { (HopperName, hopper), (TiltwingName, Prefabs.BuildTiltWing(TiltwingName)), (TransportName, Prefabs.BuildTransport(TransportName)) };
        foreach ((string name, GameObject go) in aircraft)
        {
            string[] liveries = { name + "White", name + "Red" };
            foreach (string livery in liveries)
            {
                Resources.Add(LiveriesPath + livery, new Material(Shader.Find("Standard")) { name = livery });
            }
            AddHangarParts(go, Resources.Load<Material>(LiveriesPath + liveries[0]));
            AddCockpit(go);
            AddWalkAround(go);
            AddAutoPilot(go);
            Resources.Add(name, go);
            prefabs.Add(new MissionsManager.PrefabData { Name = name, AssetName = name, TypePrefab = MissionsManager.PrefabType.Aircraft });
            preps.Add(new MissionsManager.VehiclePrepPrms
            {
                NamePrefabData = name,
                Length = 8f,
                PivotAboveGnd = go.GetComponent<AircraftPhysics>().GroundClearance,
                SetInMotionParams = "180",
                Liveries = liveries,
                ScreensPresets = new Cockpit.ScreensPreset[0],
            });
        }
        GameObject dmg = Inactive("ScreenDMG");
        dmg.AddComponent<ScreenDMG>().ViewParts = new ScreenDMG.ViewDamagedPart[0];
        Resources.Add(DamageScreen, dmg);
        foreach (string name in VehicleNames)
        {
            Resources.Add(name, name == "APC" ? Prefabs.BuildAmphibious(name) : Prefabs.BuildVehicle(name));
            prefabs.Add(new MissionsManager.PrefabData { Name = name, AssetName = name, TypePrefab = MissionsManager.PrefabType.Vehicle });
            preps.Add(new MissionsManager.VehiclePrepPrms
            {
                NamePrefabData = name,
                Length = 5f,
                PivotAboveGnd = 0f,
                SetInMotionParams = "",
                Liveries = new string[0],
                ScreensPresets = new Cockpit.ScreensPreset[0],
            });
        }
        mng.Prefabs = prefabs.ToArray();
        mng.VehiclesPrep = preps.ToArray();
    }

    private const string DamageScreen = "Screens/FreeFlightDMG";

    // A plain cockpit (stick, pedals, a thrust and an engine lever for each engine, gear, brakes and flaps
    // levers without models) with the damage screen the game panel shows.
    private static void AddCockpit(GameObject go)
    {
        AircraftCockpit cockpit = go.AddComponent<AircraftCockpit>();
        cockpit.InitializationOrder = 40;
        cockpit.CockpitTransform = Child(go.transform, "Cockpit", new Vector3(0f, 0.6f, 1f)).transform;
        Transform c = cockpit.CockpitTransform;
        cockpit.UIScreenDMGPrefabName = DamageScreen;
        cockpit.ScreensPivots = new Transform[0];
        cockpit.SlotsHUDs = new SlotHUD[0];
        cockpit.Sticks = new[] { Child(c, "Stick", Vector3.zero).transform };
        cockpit.Pedals = new[] { Child(c, "PedalL", new Vector3(-0.2f, -0.4f, 0.5f)).transform, Child(c, "PedalR", new Vector3(0.2f, -0.4f, 0.5f)).transform };
        AircraftPhysics.EnginePropFan[] engines = go.GetComponent<AircraftPhysics>().Engines;
        cockpit.ThrustLevers = Array.ConvertAll(engines, e => Child(c, "ThrustLever", Vector3.zero).transform);
        cockpit.EngineButtonLevers = Array.ConvertAll(engines, e => Child(c, "EngineLever", Vector3.zero).transform);
        cockpit.GearLever = Child(c, "GearLever", Vector3.zero).transform;
        cockpit.GearDownLight = Child(c, "GearDownLight", Vector3.zero).AddComponent<UISprite>();
        cockpit.GearUnlockLight = Child(c, "GearUnlockLight", Vector3.zero).AddComponent<UISprite>();
        cockpit.BrakesLever = Child(c, "BrakesLever", Vector3.zero).transform;
        cockpit.FlapsLever = Child(c, "FlapsLever", Vector3.zero).transform;
        cockpit.VariousButtons = Child(c, "VariousButtons", Vector3.zero);
    }

    /// <summary>
    /// The person's interactions at an aircraft (Prefabs.AddAircraftInteract) and its cabin door; the tilt-wing's
    /// engines are on its wings, so its seat and panel are further forward, and it has its wings'
    /// tilt and its cargo hook's switch (MainScene.AddCargoHook) further aft.
    /// </summary>
    private static void AddWalkAround(GameObject go)
    {
        Interior interior = go.GetComponent<Interior>();
        AircraftCockpit cockpit = go.GetComponent<AircraftCockpit>();
        PersonInteraction.InteractiveItem door = Prefabs.InteractItem("CABIN_DOOR 0", PersonInteraction.TypeItem.Door, Child(go.transform, "CabinDoorFrame", interior.DoorsOperations[0].Door.localPosition).transform);
        bool tiltWing = go.GetComponent<TiltWingPhysics>() != null;
        if (tiltWing)
        {
            MainScene.AddCargoHook(go);
        }
        // The cabin door's panel just outside the cabin's left wall, from its floor up to the wall's top (the
        // transport's is in its bay's wall, Prefabs.AddTransportBay).
        if (go.name != TransportName)
        {
            Prefabs.AddCabinDoorCollider(go, -0.66f, -1.25f, 0.55f);
        }
        if (!tiltWing)
        {
            Prefabs.AddAircraftInteract(go, interior, cockpit, 2f, 3f, door);
            return;
        }
        Prefabs.AddAircraftInteract(go, interior, cockpit, 2.6f, 3.6f, door,
            Prefabs.InteractItem("WINGS", PersonInteraction.TypeItem.Wings, Child(go.transform, "WingsTilt", new Vector3(-1.5f, 0.6f, -1.3f)).transform),
            Prefabs.InteractItem("CARGO_HOOK", PersonInteraction.TypeItem.CargoHookIn, Child(go.transform, "HookSwitch", new Vector3(-0.4f, 0.3f, -2.3f)).transform));
        PersonAircraftInteract interact = go.GetComponent<PersonAircraftInteract>();
        interact.Items[interact.Items.Length - 1].AreaType = PersonInteraction.TypeArea.Border;
    }

    private static void AddHangarParts(GameObject go, Material livery)
    {
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        Animation anim = Prefabs.AddGearAnimation(go);
        // The cabin door slides 1.5 m forward along the fuselage's side.
        AnimationClip doorOpen = new AnimationClip("DoorOpen", 1f);
        doorOpen.SetCurve("CabinDoor", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0f, 0.5f, 1f, 2f));
        anim.AddClip(doorOpen, "DoorOpen");

        Interior interior = go.AddComponent<Interior>();
        interior.InnerObjects = new GameObject[0];
        interior.InteriorLights = new Light[0];
        interior.Reparentings = new Interior.Reparenting[0];
        interior.DoorsStatesChangedReceivers = new List<Useful.EventReceivers>();
        interior.DoorsOperations = new[]
        {
            new Interior.DoorOperation
            {
                TextLabel = "CABIN DOOR", AnimClipName = "DoorOpen", Door = Child(go.transform, "CabinDoor", new Vector3(-0.6f, 0.3f, 0.5f)).transform,
                AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1, Removable = 2,
            },
        };

        MatIllumOcc mat = go.AddComponent<MatIllumOcc>();
        mat.ShadowSlices = new MatIllumOcc.ShadowSlice[0];
        List<Renderer> renderers = new List<Renderer>();
        foreach (MeshFilter mf in phys.MainFuselageMeshes)
        {
            Renderer r = mf.GetComponent<Renderer>();
            r.sharedMaterial = livery;
            renderers.Add(r);
        }
        mat.OccludedParts = new List<MatIllumOcc.Occluded> { new MatIllumOcc.Occluded { SharedMaterial = livery, AffectedRenderers = renderers.ToArray() } };

        // The hangar's orbit view around the aircraft.
        Transform pivots = go.transform.Find("CamPivots");
        CamPivot orbit = Child(pivots, "PivotOrbit", new Vector3(0f, 1f, 0f)).AddComponent<CamPivot>();
        orbit.Flavo = CamPivot.Flavour.Free_Orbit;
        orbit.Categ = CamPivot.Category.Cinematic;
        orbit.Group = CamPivot.Grouping.AircraftDefault;
        orbit.PrmDistance = 20f;
    }

    /// <summary>
    /// The autopilot of a small aircraft (of a VTOL, the one with the hover mode): turns of 400 m radius, 600 m lead-outs, paths followed
    /// by a pivot at the wheels. Speeds in km/h as authored (ExplicitInit converts them).
    /// </summary>
    public static AircraftAIInput AddAutoPilot(GameObject aircraft)
    {
        AircraftAIInput ai = aircraft.GetComponent<VTOLPhysics>() != null ? aircraft.AddComponent<VTOLAIInput>() : aircraft.AddComponent<AircraftAIInput>();
        ai.InitializationOrder = 25;
        ai.PathPivot = Child(aircraft.transform, "PathPivot", new Vector3(0f, -aircraft.GetComponent<AircraftPhysics>().GroundClearance, 0f)).transform;
        // Deceleration (m/s2, negative) at speed (km/h).
        ai.SpeedDecel = new[] { new Vector2(0f, -2f), new Vector2(100f, -3f), new Vector2(300f, -4f) };
        // Turn radius (m), speed (km/h) and stopping distance (m); row 0 holds the lowest speed
        // and the least distance ahead.
        ai.TurnRadSpeedDist = new[]
        {
            new Vector3(0f, 15f, 20f), new Vector3(20f, 30f, 0f), new Vector3(150f, 100f, 0f), new Vector3(400f, 180f, 0f), new Vector3(2000f, 260f, 0f),
        };
        ai.Route = new List<ChasePoint.RoutePoint>();
        return ai;
    }

    /// <summary>
    /// The free-flight checkpoints the map adds (landing zone, free checkpoint), the markers they
    /// carry and the marker checkpoint the map places, unless the scene has them already.
    /// </summary>
    private static void BuildCheckpointPrefabs(MissionsManager mng, WorldContainer world)
    {
        if (mng.PrefabCheckpointLanding == null || mng.PrefabCheckpointLanding.GetComponent<CheckpointLanding>() == null)
        {
            GameObject go = Inactive("CheckpointLanding");
            CheckpointLanding cp = go.AddComponent<CheckpointLanding>();
            cp.Corners = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject corner = Child(go.transform, "Corner" + i, Vector3.zero);
                Mesh mesh = new Mesh { name = "Corner" };
                mesh.vertices = new[] { Vector3.zero, new Vector3(5f, 0.2f, 5f) };
                corner.AddComponent<MeshFilter>().sharedMesh = mesh;
                corner.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Checkpoint")) { name = "Checkpoint" };
                cp.Corners[i] = corner.transform;
            }
            cp.FocalTransform = Child(go.transform, "Focal", Vector3.zero).transform;
            mng.PrefabCheckpointLanding = EngineLoop.MarkPrefab(go);
            // Active as the asset is (a prefab stays out of the scene), so its copies wake.
            go.SetActive(true);
        }
        if (mng.PrefabCheckpointFree == null || mng.PrefabCheckpointFree.GetComponent<CheckpointFree>() == null)
        {
            GameObject go = Inactive("CheckpointFree");
            CheckpointFree cp = go.AddComponent<CheckpointFree>();
            cp.Flag = Child(go.transform, "Flag", Vector3.zero).transform;
            cp.Ring1 = Child(go.transform, "Ring1", Vector3.zero).transform;
            cp.Ring2 = Child(go.transform, "Ring2", Vector3.zero).transform;
            cp.Sectors = new Transform[6];
            for (int i = 0; i < 6; i++)
            {
                cp.Sectors[i] = Child(go.transform, "Sector" + i, Vector3.zero).transform;
            }
            mng.PrefabCheckpointFree = EngineLoop.MarkPrefab(go);
        }
        if (mng.MarkerCP == null)
        {
            mng.MarkerCP = Child(world.transform, "MarkerCP", Vector3.zero).AddComponent<CheckpointTrigger>();
        }
    }
    #endregion

    #region Menus
    /// <summary>
    /// The hangar lists both aircraft (buttons "HopperButton", "TiltwingButton"); the livery button
    /// shows the livery number.
    /// </summary>
    private static void FillAircraftMenu(MenuAircraft menu)
    {
        menu.Data = new[]
        {
            AircraftData(menu, HopperName, "A high-wing single-engine trainer with a retractable gear."),
            AircraftData(menu, TiltwingName, "A twin-rotor tilt-wing transport that takes off vertically."),
        };
        ButtonGeneric livery = menu.Buttons[3];
        UILabel value = Label(livery.transform, "LiveryValue", "");
        livery.Sprites = new UIWidget[] { livery.Sprites[0], value };
        livery.IdxFirstFrontSprite = 1;
    }

    private static MenuAircraft.AircraftData AircraftData(MenuAircraft menu, string name, string description)
    {
        GameObject b = Button(menu.transform, name + "Button", name.ToUpperInvariant(), menu.gameObject, "OnSelectAircraft");
        ButtonGeneric bg = b.AddComponent<ButtonGeneric>();
        bg.BttnMessage = b.GetComponent<UIButtonMessage>();
        bg.BttnCollider = b.GetComponent<BoxCollider>();
        bg.Label = b.GetComponentInChildren<UILabel>(true);
        bg.Sprites = new UIWidget[] { Child(b.transform, "Back", Vector3.zero).AddComponent<UISprite>() };
        return new MenuAircraft.AircraftData { Name = name, Description = description, Button = bg };
    }

    // An island's terrain materials per season, 3 splats, with and without bump ("Materials/<base>_<season>_3_Bump/_Diffuse").
    private static void AddTerrainMaterials(string baseName)
    {
        foreach (int season in Enum.GetValues(typeof(TimeWeatherManager.Season)))
        {
            foreach (string detail in new[] { "Bump", "Diffuse" })
            {
                string mat = baseName + "_" + season + "_3_" + detail;
                Resources.Add("Materials/" + mat, new Material(Shader.Find("Terrain")) { name = mat });
            }
        }
    }

    /// <summary>
    /// The free-flight menu's items: two aircraft (the tilt-wing bought), the five vehicles (bought
    /// once the in-person mission opened them), three start locations (the home island by heading,
    /// the home airfield and the bought east airfield, each airfield by runway code), the noon and
    /// the bought night presets, and the start location choices as custom items.
    /// </summary>
    private static void FillFreeFlightMenu(MenuFreeFlight menu)
    {
        Transform t = menu.transform;
        GameObject m = menu.gameObject;

        // The parameters panel, which the menu hides and shows as a whole.
        GameObject panel = Child(t, "ParamsPanel", Vector3.zero);
        menu.ParamsCrtName.transform.parent = panel.transform;
        string[] containers = { "AircraftParams", "VehicleParams", "StartLocParams", "PresetParams", "ColorParams" };
        menu.ParamsContainers = new MenuFreeFlight.ParamsContainer[containers.Length];
        for (int i = 0; i < containers.Length; i++)
        {
            GameObject c = Child(panel.transform, containers[i], Vector3.zero);
            menu.ParamsContainers[i] = new MenuFreeFlight.ParamsContainer { Container = c, StatsValues = i < 2 ? Label(c.transform, "Stats", "") : null };
        }

        menu.AircraftItems = new[]
        {
            Controllable<MenuFreeFlight.AircraftItem>(t, m, HopperName, HopperName, false, "OnSelectAircraft", "Top speed: 260 km/h\nRange: 600 km"),
            Controllable<MenuFreeFlight.AircraftItem>(t, m, TiltwingName, TiltwingName, true, "OnSelectAircraft", "Top speed: 500 km/h\nVertical take-off"),
        };
        menu.AircraftStartWith = UsageButton(t, m, "AircraftStartWithButton", "IN FLIGHT", "OnAircraftUsage");
        menu.AircraftParked = UsageButton(t, m, "AircraftParkedButton", "PARKED", "OnAircraftUsage");
        menu.AircraftParkedLabel = Label(menu.AircraftParked.transform, "ParkedLabel", "");
        menu.AircraftNotUsed = UsageButton(t, m, "AircraftNotUsedButton", "NOT USED", "OnAircraftUsage");

        menu.VehicleItems = new MenuFreeFlight.VehicleItem[VehicleNames.Length];
        for (int i = 0; i < VehicleNames.Length; i++)
        {
            menu.VehicleItems[i] = Controllable<MenuFreeFlight.VehicleItem>(t, m, VehicleNames[i], VehicleNames[i], true, "OnSelectVehicle", "Top speed: 140 km/h\nMass: 2.5 t");
        }
        // The vehicle's usage buttons belong to its parameters container (shown once one is chosen).
        Transform vehicleParams = menu.ParamsContainers[1].Container.transform;
        menu.VehicleInsideAircraft = UsageButton(vehicleParams, m, "VehicleInsideButton", "IN THE AIRCRAFT", "OnVehicleUsage");
        menu.VehicleParked = UsageButton(vehicleParams, m, "VehicleParkedButton", "PARKED", "OnVehicleUsage");
        menu.VehicleParkedLabel = Label(menu.VehicleParked.transform, "ParkedLabel", "");
        menu.VehicleNotUsed = UsageButton(vehicleParams, m, "VehicleNotUsedButton", "NOT USED", "OnVehicleUsage");

        // Element 0 must be an island and element 1 an airfield (the default start); the value is
        // a heading for an island, a runway code for an airfield.
        menu.StartLocItems = new[]
        {
            StartLoc(t, m, "HOME ISLAND", "ISLAND-HOME", MenuFreeFlight.StartLocType.Island, "90", false),
            StartLoc(t, m, "HOME AIRFIELD", HomeAirportId, MenuFreeFlight.StartLocType.Airport, "1", false),
            StartLoc(t, m, "EAST AIRFIELD", EastAirportId, MenuFreeFlight.StartLocType.Airport, "1", true),
        };

        menu.TimeOfDayItems = new[]
        {
            Preset(t, m, "NOON", "PRESET-NOON", 0, 0, false),
            Preset(t, m, "NIGHT", NightPresetId, 2, 0, true),
        };

        // Start location choices share one highlight: runway codes (on / approach, either way),
        // the stands, high above, and island headings (45 and up; over 360 random).
        GameObject highlight = Child(t, "StartChoiceHighlight", Vector3.zero);
        highlight.SetActive(false);
        (string name, string code)[] choices =
        {
            ("OnMainRunway", "1"), ("ApproachMain", "10"), ("OnBackRunway", "-1"), ("ApproachBack", "-10"),
            ("StandsEngOff", "Stands"), ("StandsEngOn", "StandsEngON"), ("HighAbove", "HighAbove"),
            ("FromEast", "90"), ("FromWest", "270"), ("RandomHeading", "999"),
        };
        List<MenuFreeFlight.CustomItem> custom = new List<MenuFreeFlight.CustomItem>();
        foreach ((string name, string code) in choices)
        {
            GameObject b = Button(t, name, name.ToUpperInvariant(), m, "OnSelectCustomItem");
            b.SetActive(false);
            custom.Add(new MenuFreeFlight.CustomItem
            {
                Name = name, UnlockId = code, Button = b.GetComponent<UIButtonMessage>(), ItemType = FFParamType.StartLoc, PreventUncheck = true, Highlight = highlight,
            });
        }
        menu.CustomItems = custom.ToArray();
        menu.SystemItems = new MenuFreeFlight.ConfigurableItem[0];
        menu.ColorItem.Params = new FFParam[0];
        // The colour editor's widgets belong to its parameters container.
        Transform color = menu.ParamsContainers[4].Container.transform;
        foreach (Component c in new Component[] { menu.ColorItem.Button, menu.ColorHueSlider, menu.ColorSatSlider, menu.ColorBrightSlider, menu.ColorGlossSlider,
            menu.ColorHueNumeric, menu.ColorSatNumeric, menu.ColorBrightNumeric, menu.ColorGlossNumeric, menu.ColorPreview, menu.ColorGlossPreview })
        {
            c.transform.parent = color;
        }
    }

    private static T Controllable<T>(Transform parent, GameObject menu, string name, string unlockId, bool locked, string function, string stats)
        where T : MenuFreeFlight.ControllableItem, new()
    {
        GameObject b = Button(parent, name, name.ToUpperInvariant(), menu, function);
        GameObject highlight = Child(b.transform, "Highlight", Vector3.zero);
        highlight.SetActive(false);
        return new T
        {
            Name = name, UnlockId = unlockId, Button = b.GetComponent<UIButtonMessage>(), Lock = locked ? Lock(b.transform) : null,
            Highlight = highlight, Stats = stats, Params = new[] { new FFParam { PType = FFParamType.LocationDefault } },
        };
    }

    private static MenuFreeFlight.StartLocItem StartLoc(Transform parent, GameObject menu, string name, string id, MenuFreeFlight.StartLocType type, string value, bool locked)
    {
        GameObject b = Button(parent, "Start" + id, name, menu, "OnSelectStartLoc");
        return new MenuFreeFlight.StartLocItem
        {
            Name = name, UnlockId = id, Button = b.GetComponent<UIButtonMessage>(), Lock = locked ? Lock(b.transform) : null, LocType = type,
            Params = new[] { new FFParam { PType = FFParamType.StartLoc, PValue = value } },
        };
    }

    private static MenuFreeFlight.TimeOfDayItem Preset(Transform parent, GameObject menu, string name, string id, int timeOfDay, int weather, bool locked)
    {
        GameObject b = Button(parent, id, name, menu, "OnSelectTimeOfDay");
        return new MenuFreeFlight.TimeOfDayItem
        {
            Name = name, UnlockId = id, Button = b.GetComponent<UIButtonMessage>(), Lock = locked ? Lock(b.transform) : null,
            TimeOfDayUniqueId = timeOfDay, WeatherUniqueId = weather,
            Params = new[]
            {
                new FFParam { PType = FFParamType.PresetWindStrength }, new FFParam { PType = FFParamType.PresetWindDirection },
                new FFParam { PType = FFParamType.PresetLightningFrequency, PValue = "0" },
            },
        };
    }

    private static GameObject Lock(Transform button)
    {
        GameObject go = Child(button, "Lock", Vector3.zero);
        Label(go.transform, "LockLabel", "LOCKED");
        return go;
    }

    private static UIButton UsageButton(Transform parent, GameObject menu, string name, string text, string function)
    {
        return Button(parent, name, text, menu, function).GetComponent<UIButton>();
    }
    #endregion

    /// <summary>
    /// The game panel's buttons for an aircraft's doors and lights ("MiscButton1".."4"), unless the
    /// scene has them already.
    /// </summary>
    private static void AddMiscButtons(ModuleMechanicalCommonUI module)
    {
        if (module.MiscButtons.Length > 0)
        {
            return;
        }
        module.MiscButtons = new ButtonGeneric[4];
        for (int i = 0; i < module.MiscButtons.Length; i++)
        {
            GameObject b = Button(module.MiscItemsPanel.transform, "MiscButton" + (i + 1), "", null, "");
            ButtonGeneric bg = b.AddComponent<ButtonGeneric>();
            bg.BttnMessage = b.GetComponent<UIButtonMessage>();
            bg.BttnCollider = b.GetComponent<BoxCollider>();
            bg.Label = b.GetComponentInChildren<UILabel>(true);
            bg.Sprites = new UIWidget[] { Child(b.transform, "Back", Vector3.zero).AddComponent<UISprite>(), Child(b.transform, "Front", Vector3.zero).AddComponent<UISprite>() };
            bg.IdxFirstFrontSprite = 1;
            module.MiscButtons[i] = bg;
        }
    }

    #region Map
    /// <summary>
    /// The pause menu's full-screen map ("Map", inactive until the menu opens it): its markers, the
    /// focus buttons, the marker / landing runway / add point modes ("SetMarkerButton",
    /// "SetLandingRunwayButton", "AddPointButton"), the current point's buttons, and "MapArea",
    /// the drag area that places the chosen item where it is tapped.
    /// </summary>
    private static MapDisplay BuildMap(Transform pauseMenu)
    {
        GameObject go = Child(pauseMenu, "Map", Vector3.zero);
        go.SetActive(false);
        MapDisplay map = go.AddComponent<MapDisplay>();
        MapInteract interact = go.AddComponent<MapInteract>();
        map.Interact = interact;
        interact.Map = map;

        // The drag area sits behind the buttons and covers the screen.
        GameObject area = Child(go.transform, "MapArea", new Vector3(0f, 0f, 1f));
        area.AddComponent<BoxCollider>().size = new Vector3(4000f, 4000f, 1f);
        AxSimpleDrag drag = area.AddComponent<AxSimpleDrag>();
        drag.Receiver = new Useful.EventReceivers { ReceiverObject = go, CallbackFunction = "OnPaning" };

        map.ContainerZoom = Child(go.transform, "MapZoom", Vector3.zero).transform;
        map.ContainerMove = Child(map.ContainerZoom, "MapMove", Vector3.zero).transform;
        map.PrefabAircraft = Marker("MapAircraft");
        map.PrefabVehicle = Marker("MapVehicle");
        map.PrefabPerson = Marker("MapPerson");
        map.PrefabCheckpoint = Marker("MapCheckpoint");
        map.PrefabRunwayDir = Marker("MapRunwayDir");
        map.PrefabHighlight = Marker("MapHighlight");
        map.PrefabExclZone = Marker("MapExclZone");
        map.Compass = Child(map.ContainerMove, "Compass", Vector3.zero).transform;
        map.Direction = Child(map.Compass, "Direction", Vector3.zero).transform;
        map.DirToMarker = Child(map.Compass, "DirToMarker", Vector3.zero).transform;
        map.DistScales = new Transform[6];
        for (int i = 0; i < 6; i++)
        {
            map.DistScales[i] = Child(go.transform, "DistScale" + i, Vector3.zero).transform;
        }

        interact.FocusPlayerLabel = Label(Button(go.transform, "FocusPlayerButton", null, go, "OnFocusControllable").transform, "FocusPlayerLabel", "");
        interact.FocusMarkerBttn = Button(go.transform, "FocusMarkerButton", "FOCUS ON MARKER", go, "OnFocusMarker").GetComponent<UIButton>();
        interact.FocusOtherBttn = Button(go.transform, "FocusOtherButton", "FOCUS ON OTHER", go, "OnFocusOther").GetComponent<UIButton>();
        Button(go.transform, "FocusIslandButton", "FOCUS ON ISLAND", go, "OnFocusIsland");
        interact.RemMarkerBttn = Button(go.transform, "RemoveMarkerButton", "REMOVE MARKER", go, "OnRemoveMarker").GetComponent<UIButton>();
        interact.RemLndgRunwayBttn = Button(go.transform, "RemoveLandingButton", "REMOVE LANDING", go, "OnRemoveLandingRunway").GetComponent<UIButton>();
        interact.RemCrtPointBttn = Button(go.transform, "RemovePointButton", "REMOVE POINT", go, "OnRemoveCrtPoint").GetComponent<UIButton>();
        interact.PrevCrtPointBttn = Button(go.transform, "PrevPointButton", "<", go, "OnPrevCrtPoint").GetComponent<UIButton>();
        interact.NextCrtPointBttn = Button(go.transform, "NextPointButton", ">", go, "OnNextCrtPoint").GetComponent<UIButton>();
        interact.CrtPointLabel = Label(go.transform, "CrtPointLabel", "");
        interact.MoveCrtPointInfoLabel = Label(go.transform, "MoveCrtPointInfoLabel", "DRAG TO MOVE THE POINT");

        // The three placing modes: a radio group that can be left with none.
        Transform modes = Child(go.transform, "MapModes", Vector3.zero).transform;
        ModeCheckbox(modes, "SetMarkerButton", "SET MARKER", go, "OnSetMarker");
        interact.SetLndgRunwayBttn = ModeCheckbox(modes, "SetLandingRunwayButton", "SET LANDING RUNWAY", go, "OnSetLandingRunway");
        interact.AddPointBttn = ModeCheckbox(modes, "AddPointButton", "ADD POINT", go, "OnAddPoint");
        return map;
    }

    private static UIButton ModeCheckbox(Transform modes, string name, string text, GameObject receiver, string function)
    {
        GameObject go = Child(modes, name, Vector3.zero);
        go.AddComponent<BoxCollider>();
        UIButton button = go.AddComponent<UIButton>();
        UICheckbox box = go.AddComponent<UICheckbox>();
        box.radioButtonRoot = modes;
        box.optionCanBeNone = true;
        box.eventReceiver = receiver;
        box.functionName = function;
        Label(go.transform, "Label", text);
        return button;
    }

    // A map marker prefab: a sprite, active as its copies show.
    private static GameObject Marker(string name)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<UISprite>();
        return EngineLoop.MarkPrefab(go);
    }
    #endregion

    #region Pieces
    // A prefab's root is built inactive, so its scripts do not wake before it is instantiated.
    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // A tappable button (collider, button, message to the target) with an optional caption.
    private static GameObject Button(Transform parent, string name, string text, GameObject target, string function)
    {
        GameObject go = Child(parent, name, Vector3.zero);
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        UIButtonMessage msg = go.AddComponent<UIButtonMessage>();
        msg.target = target;
        msg.functionName = function;
        if (text != null)
        {
            Label(go.transform, "Label", text);
        }
        return go;
    }

    private static T[] Append<T>(T[] array, params T[] items)
    {
        List<T> list = new List<T>(array ?? new T[0]);
        list.AddRange(items);
        return list.ToArray();
    }
    #endregion
}
