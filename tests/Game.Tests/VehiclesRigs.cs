// Test rigs for the vehicle, person-door and world tests: prefabs of the game's own classes (trailer, tractor, amphibious truck, aircraft with a door, person) and a scene mission that places them.
using System.Collections.Generic;
using UnityEngine;

public static class VehiclesRigs
{
    /// <summary>
    /// One object of a mission: its prefab (an inactive root, registered as a resource), placement
    /// and its parameters, as a saved mission lists it.
    /// </summary>
    public sealed class Obj
    {
        public string Name;
        public GameObject Prefab;
        public MissionsManager.PrefabType Type;
        public Vector3 Position;
        public float Heading;
        public Mission.MsParam[] Params = new Mission.MsParam[0];
    }

    public static Mission.MsParam Player
    {
        get { return new Mission.MsParam(Mission.MsTypeParam.UserControlled, "0"); }
    }

    public static Mission.MsParam OtherControllable
    {
        get { return new Mission.MsParam(Mission.MsTypeParam.UserControlled, "1"); }
    }

    /// <summary>
    /// The program's start (desktop, 1280 x 720) with one more mission in the scene, made of the
    /// given objects; the scene's prefabs list names each object's prefab, held as a resource.
    /// </summary>
    public static UIManager Boot(string code, params Obj[] objs)
    {
        UIManager ui = Scene(code, objs);
        EngineLoop.Frames(Program.FramesPerStep);
        return ui;
    }

    /// <summary>
    /// The scene of Boot, alive but not yet started (no frame run): more scene objects may be added.
    /// </summary>
    public static UIManager Scene(string code, params Obj[] objs)
    {
        // A fresh process: the look-ray selection's shared state (the camera callback registered
        // once, the latest ray) is static in the game and outlives the engine's reset.
        foreach (string field in new[] { "FixedUpdateCallbackAdded", "ToComputeRaycast", "CrtMaxDistInters", "LatestTimeInters" })
        {
            System.Reflection.FieldInfo f = typeof(PersonInteraction).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : 0f);
        }
        Application.SetPlatform(RuntimePlatform.WindowsPlayer);
        Screen.SetResolution(1280, 720, false);
        UIManager ui = MainScene.Build();
        MissionsManager mng = ui.MissionsMng;

        GameObject go = new GameObject(code);
        go.transform.parent = mng.transform;
        Mission mission = go.AddComponent<Mission>();
        CargoRigs.Serialized(mission, 0);
        mission.MissionCode = code;
        mission.MissionTitle = code;
        mission.LockStatus = LockState.Unlocked;
        mission.MissionPlan = new[] { new Mission.PlanSteps { Text = code } };

        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs);
        int id = 1;
        foreach (Obj obj in objs)
        {
            Resources.Add("Prefabs/" + obj.Name, obj.Prefab);
            prefabs.Add(new MissionsManager.PrefabData { Name = obj.Name, AssetName = "Prefabs/" + obj.Name, TypePrefab = obj.Type });
            Mission.MsObj mo = new Mission.MsObj(id++, obj.Name, prefabs.Count - 1);
            mo.EncodeLocation(obj.Position, new Vector3(0f, obj.Heading, 0f));
            mo.Params.AddRange(obj.Params);
            mission.MissionObjects.Add(mo);
        }
        mng.Prefabs = prefabs.ToArray();
        List<Mission> missions = new List<Mission>(mng.Missions);
        missions.Add(mission);
        mng.Missions = missions.ToArray();
        return ui;
    }

    /// <summary>
    /// Starts the mission as the briefing's START does (UIManager.StartMission), and runs the loop
    /// through the switch.
    /// </summary>
    public static Mission Start(UIManager ui, string code)
    {
        Mission mission = ui.MissionsMng.FindMission(code);
        ui.SendMessage("StartMission", mission);
        EngineLoop.Frames(Program.FramesPerStep);
        return mission;
    }

    public static T Find<T>(Mission mission, string name) where T : Component
    {
        return mission.GetMissionGameObject(mission.MissionObjects.Find(mo => mo.Description == name).UniqueId).GetComponent<T>();
    }

    static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = CargoRigs.Child(parent, name, localPos);
        go.layer = parent.gameObject.layer;
        return go;
    }

    /// <summary>
    /// The 4x4 truck with a coupling pivot behind its rear bumper (1 m above the ground at rest) and
    /// a lamp.
    /// </summary>
    public static GameObject BuildTractor(string name)
    {
        GameObject root = Prefabs.BuildVehicle(name);
        TrailerCoupling coupling = root.AddComponent<TrailerCoupling>();
        coupling.PivotCoupling = Child(root.transform, "PivotCoupling", new Vector3(0f, 0.2f, -2.8f)).transform;
        coupling.Vehicle = root.GetComponent<VehiclePhysics>();
        // The damage events reach the coupling, as the prefab lists it.
        Damageable damageable = root.GetComponent<Damageable>();
        Useful.EventReceivers receiver = new Useful.EventReceivers();
        receiver.SetObjectAndFunc(root, "OnApplyDamageEffect");
        damageable.DamageEventReceivers = new[] { receiver };
        // Its lamp, whose state the hitched trailer's bulbs follow.
        ObjectLights lights = CargoRigs.Add<ObjectLights>(root);
        lights.LightSource = Child(root.transform, "Headlight", new Vector3(0f, 0.4f, 2.5f)).AddComponent<Light>();
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(40f, 1f) };
        lights.BulbsParticles = Child(root.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        lights.Bulbs = new[] { new ObjectLights.BulbLight { Location = new Vector3(0f, 0.4f, 2.5f) } };
        return root;
    }

    /// <summary>
    /// A 1000 kg centre-axle trailer (its mass over its two wheels, as the engine's wheels carry a
    /// body's whole weight): its coupling pivot 2.6 m ahead of its origin at the tractor's pivot
    /// height, a body box behind it and a folding leg whose foot steadies the front while unhitched.
    /// </summary>
    public static GameObject BuildTrailer(string name)
    {
        GameObject root = CargoRigs.Inactive(name);
        root.layer = Useful.VehiclesLayer;
        Rigidbody rigid = root.AddComponent<Rigidbody>();
        rigid.mass = 1000f;
        rigid.angularDrag = 0.05f;
        TrailerPhysics trailer = CargoRigs.Add<TrailerPhysics>(root);
        trailer.PivotCoupling = Child(root.transform, "PivotCoupling", new Vector3(0f, 0.2f, 2.6f)).transform;
        Child(root.transform, "Body", new Vector3(0f, 0.5f, -0.5f)).AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
        trailer.Legs = Child(root.transform, "Legs", new Vector3(0f, 0f, 1.9f)).transform;
        BoxCollider foot = Child(trailer.Legs, "Foot", new Vector3(0f, -0.475f, 0f)).AddComponent<BoxCollider>();
        foot.size = new Vector3(0.3f, 0.65f, 0.3f);
        trailer.SupportColliders = new Collider[] { foot };
        trailer.Wheels = new VehiclePhysics.WheelParams[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 pos = new Vector3(i == 0 ? -0.85f : 0.85f, -0.3f, -1.5f);
            WheelCollider wc = Child(root.transform, "WheelCollider" + i, pos).AddComponent<WheelCollider>();
            wc.radius = 0.4f;
            wc.suspensionDistance = 0.25f;
            wc.mass = 40f;
            wc.suspensionSpring = new JointSpring { spring = 30000f, damper = 3000f, targetPosition = 0.5f };
            trailer.Wheels[i] = new VehiclePhysics.WheelParams { Model = Child(root.transform, "Wheel" + i, pos).transform, WCollider = wc };
        }
        trailer.SizeTrailer = new Vector3(2f, 1.5f, 5f);
        trailer.CenterOfMass = Child(root.transform, "CenterOfMass", new Vector3(0f, 0.2f, -1.5f)).transform;
        trailer.InertiaTensor = new Vector3(2.2f, 2.4f, 0.7f);
        trailer.BulbsParticles = Child(root.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        trailer.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Location = new Vector3(-0.9f, 0.6f, -2.5f), Size = 0.2f },
            new ObjectLights.BulbLight { Location = new Vector3(0.9f, 0.6f, -2.5f), Size = 0.2f },
        };
        return root;
    }

    /// <summary>
    /// The 4x4 truck made amphibious, its mass in tonnes (2.5) as Floatable's unit water density
    /// counts it: one float box the size of its body (14 m3), a propeller and a rudder at the
    /// stern.
    /// </summary>
    public static GameObject BuildAmphibious(string name)
    {
        GameObject root = Prefabs.BuildVehicle(name);
        // Tonnes: the mass, the wheels and their springs scaled by 1/1000 alike.
        root.GetComponent<Rigidbody>().mass = 2.5f;
        foreach (WheelCollider wc in root.GetComponentsInChildren<WheelCollider>(true))
        {
            wc.mass *= 0.001f;
            JointSpring spring = wc.suspensionSpring;
            spring.spring *= 0.001f;
            spring.damper *= 0.001f;
            wc.suspensionSpring = spring;
        }
        VehicleAmphibious amphibious = root.AddComponent<VehicleAmphibious>();
        CargoRigs.Serialized(amphibious, 0);
        Transform floatBox = Child(root.transform, "Float", new Vector3(0f, 0.5f, 0f)).transform;
        floatBox.localScale = new Vector3(2f, 1.4f, 5f);
        amphibious.Floaters = new[] { new Floatable.Floater { Trans = floatBox, DamageType = Damageable.DamageType.Full } };
        amphibious.ThrusterLocalPos = new Vector3(0f, -0.2f, -2.5f);
        amphibious.WaterDevices = new[]
        {
            new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Propeller, Trans = Child(root.transform, "Propeller", new Vector3(0f, -0.2f, -2.5f)).transform, Fraction = 1f, Param = 1f },
            new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Rudder, Trans = Child(root.transform, "Rudder", new Vector3(0f, -0.2f, -2.6f)).transform, Fraction = 10f },
        };
        amphibious.WaterMask = null;
        amphibious.WaterlineMask = null;
        return root;
    }

    /// <summary>
    /// The small aircraft with a cabin door on its left side (index 0, "CABIN DOOR", a 1 s clip), its
    /// walk-around interactions (the door, looked at within 0.8 m of its middle) and a cockpit.
    /// </summary>
    public static GameObject BuildDoorAircraft(string name)
    {
        GameObject root = Prefabs.BuildAircraft(name);
        Animation anim = CargoRigs.Clips(root, ("CabinDoorOpen", 1f));
        anim.clip = anim["CabinDoorOpen"].clip;
        Interior interior = CargoRigs.Add<Interior>(root);
        Transform door = Child(root.transform, "CabinDoor", new Vector3(-0.65f, 0.2f, 1f)).transform;
        interior.DoorsOperations = new[]
        {
            new Interior.DoorOperation { TextLabel = "CABIN DOOR", AnimClipName = "CabinDoorOpen", Door = door, AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1 },
        };

        AircraftCockpit cockpit = CargoRigs.Add<AircraftCockpit>(root);
        cockpit.CockpitTransform = Child(root.transform, "Cockpit", new Vector3(0f, 0.3f, 1.5f)).transform;
        cockpit.Pedals = new[] { Child(cockpit.CockpitTransform, "Pedals", new Vector3(0f, -0.5f, 0.6f)).transform };
        cockpit.Sticks = new[] { Child(cockpit.CockpitTransform, "Stick", new Vector3(0f, -0.3f, 0.3f)).transform };

        PersonAircraftInteract interact = CargoRigs.Add<PersonAircraftInteract>(root);
        interact.Interior = interior;
        interact.Cockpit = cockpit;
        interact.Items = new[]
        {
            new PersonInteraction.InteractiveItem { Params = "CABIN_DOOR 0", ItemType = PersonInteraction.TypeItem.Door, Container = door, Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) } },
        };
        return root;
    }

    /// <summary>
    /// A person (walking physics, the player's input, its camera pivot at eye height) with the
    /// reserve parachute its input holds.
    /// </summary>
    public static GameObject BuildPerson(string name)
    {
        GameObject go = CargoRigs.Person(Vector3.zero).gameObject;
        go.name = name;
        Parachute chute = CargoRigs.Add<Parachute>(go);
        chute.ParaContainer = Child(go.transform, "ParaContainer", new Vector3(0f, 2f, 0f)).transform;
        chute.ParaContainer.gameObject.SetActive(false);
        chute.Anim = CargoRigs.Clips(go, ("ParaDeploy", 0.5f), ("ParaDeflate", 0.5f));
        chute.DeployClipName = "ParaDeploy";
        chute.DeflateClipName = "ParaDeflate";
        go.GetComponent<PersonUserInput>().Parachute = chute;
        return go;
    }

    /// <summary>
    /// The person module's interaction buttons as its prefab has them (the scene's placeholder
    /// module has none): a back sprite, a front light, a label and a button message each.
    /// </summary>
    public static ButtonGeneric[] InteractButtons(ModulePersonUI module)
    {
        ButtonGeneric[] buttons = new ButtonGeneric[3];
        for (int i = 0; i < buttons.Length; i++)
        {
            GameObject go = Child(module.transform, "InteractButton" + i, Vector3.zero);
            go.AddComponent<BoxCollider>();
            ButtonGeneric button = go.AddComponent<ButtonGeneric>();
            UISprite back = Child(go.transform, "Back", Vector3.zero).AddComponent<UISprite>();
            back.transform.localScale = new Vector3(80f, 60f, 1f);
            UISprite front = Child(go.transform, "Light", Vector3.zero).AddComponent<UISprite>();
            button.Sprites = new UIWidget[] { back, front };
            button.IdxFirstFrontSprite = 1;
            button.Label = Child(go.transform, "Label", Vector3.zero).AddComponent<UILabel>();
            button.BttnMessage = go.AddComponent<UIButtonMessage>();
            button.BttnCollider = go.GetComponent<BoxCollider>();
            go.SetActive(false);
            buttons[i] = button;
        }
        module.InteractButtons = buttons;
        return buttons;
    }

    /// <summary>
    /// An island of the world container (listed in its Islands, as the scene lists them): a 6 x 6
    /// grid of 1 km cells around its origin seen by the main camera, a 6 km square of terrain
    /// (top at the sea level), and two grid objects: a house with a near (400 m) and a far (1200 m)
    /// version in cell (0, 0) at (600, 600), and a tower whose three detail levels ObjectDetail
    /// switches ("OD") in cell (2, 2) at (2500, 2500).
    /// </summary>
    public static IslandGrid BuildIsland(string name, Vector3 position, string unlockId, float radius)
    {
        WorldContainer world = Useful.UseWorldContainer;
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(world.transform, false);
        go.transform.localPosition = position;
        IslandGrid island = go.AddComponent<IslandGrid>();
        CargoRigs.Serialized(island, 0);
        island.UnlockId = unlockId;
        island.SizeGridCell = 1000f;
        island.NumDivGrid = 6;
        island.ApproxTotalRadius = radius;
        island.MainCamera = Useful.UseFollowCams.GetComponent<Camera>();
        island.NameBaseTerrainMaterial = name;

        GameObject terrain = Child(go.transform, "Terrain", new Vector3(0f, -0.5f, 0f));
        terrain.layer = Useful.TerrainsLayer;
        terrain.AddComponent<BoxCollider>().size = new Vector3(6000f, 1f, 6000f);
        terrain.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Terrain")) { name = name };
        island.TerrainObjects = new[] { terrain };

        GameObject house = Child(go.transform, "House", new Vector3(600f, 0f, 600f));
        GameObject near = Child(house.transform, "HouseNear", Vector3.zero);
        GameObject far = Child(house.transform, "HouseFar", Vector3.zero);
        GameObject tower = Child(go.transform, "Tower", new Vector3(2500f, 0f, 2500f));
        ObjectDetail detail = tower.AddComponent<ObjectDetail>();
        detail.LevelsLOD = new ObjectDetail.LevelLOD[3];
        for (int i = 0; i < 3; i++)
        {
            Renderer r = Child(tower.transform, "TowerLOD" + i, Vector3.zero).AddComponent<MeshRenderer>();
            detail.LevelsLOD[i] = new ObjectDetail.LevelLOD { Renderers = new[] { r } };
        }
        island.GridObjects = new[]
        {
            new IslandGrid.GridObject { Params = "House; 400; 1200", LODVersions = new[] { near, far }, CenterLocalPos = new Vector3(600f, 0f, 600f) },
            new IslandGrid.GridObject { Params = "Tower; OD", LODVersions = new[] { tower }, CenterLocalPos = new Vector3(2500f, 0f, 2500f) },
        };
        List<IslandGrid> islands = new List<IslandGrid>(world.Islands);
        islands.Add(island);
        world.Islands = islands.ToArray();
        go.SetActive(true);
        return island;
    }

    /// <summary>
    /// A 30 m radio mast: two red signal bulbs on top for the world's lights (Structure), and its
    /// own lights (ObjectLights): a lamp switched on at night with its bulb, and a beacon whose
    /// bulb flashes half a second on, half a second off.
    /// </summary>
    public static GameObject BuildMast(string name)
    {
        GameObject go = CargoRigs.Inactive(name);
        Structure structure = CargoRigs.Add<Structure>(go);
        structure.Bulbs = new[]
        {
            new Structure.BulbLight { Location = new Vector3(0f, 30f, 0f) },
            new Structure.BulbLight { Location = new Vector3(0f, 20f, 0f), Size = 2f },
        };
        ObjectLights lights = CargoRigs.Add<ObjectLights>(go);
        lights.LightSource = Child(go.transform, "Lamp", new Vector3(0f, 5f, 0f)).AddComponent<Light>();
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(50f, 1f) };
        lights.UpdateIntensityTime = 0f;
        lights.StartEnabledAtNight = true;
        lights.BulbsParticles = Child(go.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        lights.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Location = new Vector3(0f, 5f, 0f), Color = Color.white },
            new ObjectLights.BulbLight { Location = new Vector3(0f, 31f, 0f), Color = Color.red, IdxFlashSequence = 0 },
        };
        lights.FlashSequences = new[] { new ObjectLights.FlashSequence { Intervals = new[] { 0.5f, 0.5f } } };
        return go;
    }

    /// <summary>
    /// The door aircraft with two more doors on the right: a cargo door (adding 0.4 to the drag
    /// while open) and a load door, twins that never stand open together; the cabin door may only
    /// move below 50 km/h.
    /// </summary>
    public static GameObject BuildTwinDoorsAircraft(string name)
    {
        GameObject root = BuildDoorAircraft(name);
        CargoRigs.Clips(root, ("CargoDoorOpen", 1f), ("LoadDoorOpen", 0.5f));
        Interior interior = root.GetComponent<Interior>();
        interior.DoorsOperations[0].SpeedLimit = 50f;
        interior.DoorsOperations = new[]
        {
            interior.DoorsOperations[0],
            new Interior.DoorOperation { TextLabel = "CARGO DOOR", AnimClipName = "CargoDoorOpen", Door = Child(root.transform, "CargoDoor", new Vector3(0.65f, 0f, -1f)).transform, AnimLimitCapsules = new Transform[0], IdxTwinOperation = 2, IdxReparenting = -1, AddedDrag = 0.4f },
            new Interior.DoorOperation { TextLabel = "LOAD DOOR", AnimClipName = "LoadDoorOpen", Door = Child(root.transform, "LoadDoor", new Vector3(0.65f, 0f, -2f)).transform, AnimLimitCapsules = new Transform[0], IdxTwinOperation = 1, IdxReparenting = -1 },
        };
        return root;
    }

    /// <summary>
    /// The 4x4 truck a person can leave and take again: an exit on its left (at the ground, facing
    /// the truck), its driving controls at the driver's door (looked at within 0.8 m, from
    /// outside), a cab with no doors to operate, a cockpit and a lamp.
    /// </summary>
    public static GameObject BuildWalkAroundTruck(string name)
    {
        GameObject root = Prefabs.BuildVehicle(name);
        CargoRigs.Clips(root, ("Idle", 1f));
        Interior interior = CargoRigs.Add<Interior>(root);
        interior.DoorsOperations = new Interior.DoorOperation[0];
        VehicleCockpit cockpit = CargoRigs.Add<VehicleCockpit>(root);
        cockpit.CockpitTransform = Child(root.transform, "Cab", new Vector3(-0.4f, 0.6f, 1f)).transform;
        ObjectLights lights = CargoRigs.Add<ObjectLights>(root);
        lights.LightSource = Child(root.transform, "Headlight", new Vector3(0f, 0.4f, 2.5f)).AddComponent<Light>();
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(40f, 1f) };
        lights.BulbsParticles = Child(root.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        lights.Bulbs = new[] { new ObjectLights.BulbLight { Location = new Vector3(0f, 0.4f, 2.5f) } };

        PersonVehicleInteract interact = CargoRigs.Add<PersonVehicleInteract>(root);
        interact.Interior = interior;
        interact.Cockpit = cockpit;
        Transform exit = Child(root.transform, "ExitLeft", new Vector3(-2f, -0.8f, 0.5f)).transform;
        exit.localEulerAngles = new Vector3(0f, 90f, 0f);
        interact.ExitLocations = new[] { exit };
        interact.Items = new[]
        {
            new PersonInteraction.InteractiveItem { Params = "DRIVING_CONTROLS", ItemType = PersonInteraction.TypeItem.VehicleControls, AreaType = PersonInteraction.TypeArea.Outside,
                Container = Child(root.transform, "DriverDoor", new Vector3(-0.9f, 0.4f, 0.5f)).transform, Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) } },
        };
        return root;
    }
}
