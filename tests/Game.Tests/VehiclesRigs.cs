// Test rigs for the world tests: an island and a mast of the game's own classes, and a scene mission that places objects.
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
}
