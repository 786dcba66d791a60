// The main scene as the engine would load it: its root objects built with the game's real classes, plain placeholder objects in place of art.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class MainScene
{
    // Mission data of the scene: code, title, briefing, lock state, unlock ids, rewards ("wings; ids").
    private sealed class MissionData
    {
        /// <summary>
        /// Code is the key that MissionObjectsOf and RouteOf switch on, the name of the mission's
        /// child object and the suffix of its checkpoint set's key "Missions/" + Code. Title,
        /// Briefing and Lock are copied straight onto the Mission component.
        /// </summary>
        public string Code, Title, Briefing;
        public LockState Lock;
        /// <summary>
        /// May stay null; BuildMissionsManager turns null into an empty array, so a mission without
        /// unlock ids gets a zero-length UnlocksIds.
        /// </summary>
        public string[] UnlocksIds;
        /// <summary>
        /// Each string becomes one Complete_Mission reward whose RewardParams is the string
        /// unchanged, e.g. "40; T-02". Null gives a mission with no rewards.
        /// </summary>
        public string[] Rewards;
        /// <summary>
        /// Both default to 0 and are copied to TimeOfDayPreset and WeatherPreset. They match the
        /// ids of the presets BuildTimeWeather creates: TimeOfDay 2 is the id of the "Night"
        /// preset, and Weather 1 is the id of "Haze".
        /// </summary>
        public int TimeOfDay, Weather;
    }

    /// <summary>
    /// The per-mission data the builders read. A code with no case in MissionObjectsOf or RouteOf
    /// (MENU only has objects, VIEWER and FREE-FLIGHT have neither) falls through to
    /// TrainingObjectsOf and TrainingRouteOf.
    /// </summary>
    private static readonly MissionData[] MissionsData =
    {
        new MissionData { Code = "MENU", Title = "Main menu", Briefing = "", Lock = LockState.Unlocked },
        new MissionData { Code = "VIEWER", Title = "Hangar", Briefing = "", Lock = LockState.Unlocked },
        new MissionData { Code = "FREE-FLIGHT", Title = "Free flight", Briefing = "", Lock = LockState.LockedAway },
        new MissionData { Code = "T-01", Title = "FIRST TAKEOFF", Lock = LockState.Unlocked, Rewards = new[] { "40; T-02" },
            Briefing = "Take off from the runway and fly through the three gates ahead, low over the runway." },
        new MissionData { Code = "T-02", Title = "BASIC FLIGHT", Lock = LockState.LockedAway, Rewards = new[] { "60; T-03" }, TimeOfDay = 1,
            Briefing = "Pitch, roll and yaw, one at a time; then fly through the checkpoints ahead." },
        new MissionData { Code = "T-03", Title = "LANDING", Lock = LockState.Locked, UnlocksIds = new[] { "RUNWAY-SOUTH" }, Rewards = new[] { "80; FREE-FLIGHT" },
            Briefing = "Join the circuit, line up with the south runway and land." },
        new MissionData { Code = InPersonCode, Title = "IN-PERSON", Lock = LockState.Unlocked, Rewards = new[] { "50" },
            Briefing = "On foot: walk up to the aircraft and open its cabin door. Playing it opens the vehicles in free flight." },
        new MissionData { Code = "M-01", Title = "ISLAND HOPPER", Lock = LockState.Locked, UnlocksIds = new[] { "ISLAND-NORTH" }, Rewards = new[] { "120; M-02" }, Weather = 1,
            Briefing = "Carry the mail to the north island before the weather closes in." },
        new MissionData { Code = "M-02", Title = "NIGHT DELIVERY", Lock = LockState.LockedAway, Rewards = new[] { "150" }, TimeOfDay = 2,
            Briefing = "Bring the spare parts to the airfield across the bay after dark." },
        new MissionData { Code = "M-03", Title = "AIRDROP", Lock = LockState.Locked, UnlocksIds = new[] { "CARGO-LICENCE" }, Rewards = new[] { "160" },
            Briefing = "Fly the cargo plane through the two gates beyond the runway, 300 m up: they complete the mission. On the way, its flat door opens to drop the supply crates over the runway." },
        new MissionData { Code = "M-04", Title = "GUNSHIP", Lock = LockState.Locked, UnlocksIds = new[] { "GUNSHIP-LICENCE" }, Rewards = new[] { "180" },
            Briefing = "Fly the gunship through the two gates beyond the runway, 300 m up: they complete the mission. On the way, its aim view zooms in on the truck on the runway to fire at it." },
        new MissionData { Code = "M-05", Title = "SLING LOAD", Lock = LockState.Locked, UnlocksIds = new[] { "CARGO-LICENCE" }, Rewards = new[] { "170" },
            Briefing = "Hover the tilt-wing over the crate, lower the hook, hook the crate, lift it and set it down again." },
    };

    // The camera views the main camera offers, in the settings' order; Invalid separates the disabled ones.
    private static readonly CamPivot.Flavour[] CamFlavours =
    {
        CamPivot.Flavour.Exterior, CamPivot.Flavour.Forward_Floating, CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Invalid,
    };

    // Unlocks the missions ask for: id, description, cost in wings.
    private static readonly (string Id, string Descr, int Cost)[] UnlocksData =
    {
        ("RUNWAY-SOUTH", "South runway", 150),
        ("ISLAND-NORTH", "North island", 400),
        ("CARGO-LICENCE", "Cargo flights", 150),
        ("GUNSHIP-LICENCE", "Gunship", 180),
    };

    /// <summary>
    /// Creates the scene's root objects, each built inactive and switched on at the end as the engine
    /// does after loading: the world services first, then the camera, the showcase aircraft, the
    /// missions, the ads and the UI. Awake runs as each comes alive; Start on the next frame.
    /// </summary>
    public static UIManager Build()
    {
        // The project's physics settings: the proxy colliders following an aircraft pass through its own colliders.
        Physics.IgnoreLayerCollision(Useful.AircraftLayer, Useful.ProxyCollidersLayer);
        // Each layer pair is set separately, so both proxy layers pass through the aircraft layer.
        Physics.IgnoreLayerCollision(Useful.AircraftLayer, Useful.ProxyCollPersOnlyLayer);
        // Every root comes from Root, which creates it inactive, so no component added below runs
        // Awake until the final activation loop.
        GameObject world = Root("WorldContainer");
        // Fill runs right after AddComponent, while the object is still inactive, so the
        // component's serialized fields are already set when Awake runs.
        Fill(world.AddComponent<WorldContainer>());

        GameObject sfx = Root("CommonSFXManager");
        Fill(sfx.AddComponent<CommonSFXManager>());
        GameObject mat = Root("CommonMatManager");
        Fill(mat.AddComponent<CommonMatManager>());
        GameObject fueling = Root("FuelingManager");
        // BuildFuelingManager builds on the root passed in and returns the component that Fill
        // completes.
        Fill(BuildFuelingManager(fueling));

        // These two builders create their own roots; the loop at the end reaches those roots
        // through timeWeather.gameObject and cams.gameObject.
        TimeWeatherManager timeWeather = BuildTimeWeather();
        FollowCams cams = BuildMainCamera();

        GameObject paths = Root("PathsManager");
        Fill(paths.AddComponent<PathsManager>());
        GameObject ammo = Root("AmmoTargetsManager");
        Fill(ammo.AddComponent<AmmoTargetsManager>());
        SetAmmoTypes(ammo.GetComponent<AmmoTargetsManager>());
        GameObject damaged = Root("DamagedPartsManager");
        Fill(damaged.AddComponent<DamagedPartsManager>());

        // What the scene lists on the camera: the world moved back with the floating origin, and
        // those told of the repositioning and of the camera's moves.
        cams.RepositionObjects.Add(world.transform);
        // Receivers are registered by object and method name, so each string must match a method
        // on the receiving object exactly. Both receivers here are still inactive.
        cams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved, timeWeather.gameObject, "OnMainCameraMoved");
        cams.AddEventReceiver(Useful.EventReceiverMessage.WOR, timeWeather.gameObject, "OnWorldRepositioned");
        // Like the time-and-weather root, the ammo root gets the repositioning message, so both
        // objects follow a floating-origin shift.
        cams.AddEventReceiver(Useful.EventReceiverMessage.WOR, ammo, "OnWorldRepositioned");

        // The runway comes back through the out parameter because it is activated and listed on
        // the camera separately from the aircraft.
        GameObject aircraft = BuildShowcaseAircraft(out GameObject runway);

        // Built after the camera, because the manager keeps a reference to it, and before the UI,
        // which needs the manager.
        MissionsManager missionsMng = BuildMissionsManager(cams);
        // The runway strip stays put in the world as the origin floats (the missions' checkpoints
        // move with the missions manager, which FreeFlightScene lists).
        cams.RepositionObjects.Add(runway.transform);
        GameObject adsObj = Root("AdsSystem");
        AdsSystem ads = adsObj.AddComponent<AdsSystem>();
        Fill(ads);

        // The UI and the missions manager refer to each other, so the UI is built with the manager
        // first and the manager's UIMng is set afterwards.
        UIManager ui = BuildUI(missionsMng, ads);
        missionsMng.UIMng = ui;
        // Runs on the finished UI, so the panels it adds to already exist.
        AddPersonAndVehicleControls(ui);
        // The HUD markers follow the camera: a camera-position receiver, as the scene lists it.
        cams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved, ui.GamePanel.MarkDisplay.gameObject, "UpdateOnCameraMoved");
        // FreeFlightScene.Build receives the shared services while every root built here is still
        // inactive.
        FreeFlightScene.Build(world.GetComponent<WorldContainer>(), timeWeather, cams, paths.GetComponent<PathsManager>(), missionsMng, ui);

        foreach (GameObject go in new[] { world, sfx, mat, fueling, timeWeather.gameObject, cams.gameObject, paths, ammo, damaged,
            runway, aircraft, missionsMng.gameObject, adsObj, ui.gameObject })
        {
            // Activation follows the array order, so Awake runs on the world services first, then
            // the camera, the runway and aircraft, the missions manager and the ads, and on the UI
            // root last. By then, every reference set above, including missionsMng.UIMng, is
            // already in place.
            go.SetActive(true);
        }
        // The UI manager is the only object handed back; the other roots are reached through the
        // references set above.
        return ui;
    }

    #region World services
    /// <summary>
    /// Builds the hierarchy the manager reads: LightContainer holding MainLight and
    /// LimitedLightDir, Dome holding DomeMesh, and WaterMesh and Lightning directly under the root.
    /// </summary>
    private static TimeWeatherManager BuildTimeWeather()
    {
        GameObject go = Root("TimeWeatherManager");
        TimeWeatherManager twm = go.AddComponent<TimeWeatherManager>();

        Transform lightContainer = Child(go.transform, "LightContainer").transform;
        twm.MainLight = Child(lightContainer, "MainLight").AddComponent<Light>();
        twm.LimitedLightDir = Child(lightContainer, "LimitedLightDir").transform;

        Transform domePivot = Child(go.transform, "Dome").transform;
        twm.DomeMesh = MeshObject(domePivot, "DomeMesh");
        twm.WaterMesh = MeshObject(go.transform, "WaterMesh");
        // Lightning is created inactive, so its particle system stays off until something switches
        // it on.
        twm.Lightning = Child(go.transform, "Lightning", false).AddComponent<ParticleSystem>();

        // Preset ids 0 to 2 are the values that MissionData.TimeOfDay selects. Azimuth turns the
        // light container and elevation tilts the main light, e.g. Noon uses 180 and 60, Night
        // uses 90 and 10.
        twm.TimeOfDayPresets = new List<TimeWeatherManager.TimeOfDayPreset>
        {
            DayPreset(0, "Noon", "DomeNoon", 180f, 60f, true),
            DayPreset(1, "Morning", "DomeMorning", 220f, 25f, true),
            DayPreset(2, "Night", "DomeNight", 90f, 10f, false),
        };
        // Only Haze sets a fog density (0.0006). Clear keeps the default density and differs only
        // in its wind vector.
        twm.WeatherPresets = new List<TimeWeatherManager.WeatherPreset>
        {
            new TimeWeatherManager.WeatherPreset(0, "Clear") { WindForce = new Vector3(0f, 0f, 2f) },
            new TimeWeatherManager.WeatherPreset(1, "Haze") { FogDensity = 0.0006f, WindForce = new Vector3(3f, 0f, 4f) },
        };
        // The dome textures (and their luminance twins) are art: blank stand-ins under the names the presets give.
        foreach (TimeWeatherManager.TimeOfDayPreset preset in twm.TimeOfDayPresets)
        {
            // For the Noon preset this registers "DomeTextures/DomeNoon", and the next line
            // registers "DomeTextures/DomeNoonL". The names come from DomeTexName, so a renamed
            // preset registers under its new name.
            Resources.Add("DomeTextures/" + preset.DomeTexName, Blank(preset.DomeTexName));
            Resources.Add("DomeTextures/" + preset.DomeTexName + "L", Blank(preset.DomeTexName + "L"));
        }
        // Fill only touches fields that are still null, so the lights, meshes and presets assigned
        // above keep their values.
        Fill(twm);
        return twm;
    }

    /// <summary>
    /// Derives every colour of a preset from one base colour. Daylight uses a warm white, night a
    /// blue-grey. Fog and equator ambient take 0.8 of the base and ground ambient 0.5. For Night,
    /// the fog comes out at (0.24, 0.28, 0.4).
    /// </summary>
    private static TimeWeatherManager.TimeOfDayPreset DayPreset(int id, string descr, string dome, float azimuth, float elevation, bool daylight)
    {
        // The daylight flag also sets ambient intensity to 1 or 0.3, main light intensity to 1 or
        // 0.2, and whether the main light is per-pixel.
        Color light = daylight ? new Color(1f, 0.95f, 0.85f) : new Color(0.3f, 0.35f, 0.5f);
        return new TimeWeatherManager.TimeOfDayPreset(id, descr)
        {
            DomeTexName = dome,
            FogColor = light * 0.8f,
            AmbientLightColor = light,
            AmbientEquatorLightColor = light * 0.8f,
            AmbientGroundLightColor = light * 0.5f,
            AmbientLightIntensity = daylight ? 1f : 0.3f,
            LightContainerAzimuth = azimuth,
            MainLightElevation = elevation,
            MainLightColor = light,
            MainLightIntensity = daylight ? 1f : 0.2f,
            MainLightShadow = 0.8f,
            MainLightPerPixel = daylight,
            WaterHorizonColor = new Color(0.3f, 0.5f, 0.6f),
            WaterReflectiveRadius = 0.5f,
            WaterShadowColor = Color.black,
            WaterShadowIntensity = 0.5f,
        };
    }

    /// <summary>
    /// The "MainCamera" tag is what Unity's Camera.main looks for. The AudioListener and the child
    /// NearCamera are stored on FollowCams along with the flavour order.
    /// </summary>
    private static FollowCams BuildMainCamera()
    {
        GameObject go = Root("Main Camera");
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        FollowCams cams = go.AddComponent<FollowCams>();
        go.AddComponent<RealDTUpdate>();
        cams.AudioListener = go.AddComponent<AudioListener>();
        cams.NearCamera = Child(go.transform, "NearCamera").AddComponent<Camera>();
        // Clone gives the camera its own array, so reordering the camera's flavours leaves the
        // static CamFlavours unchanged; BuildSettingsMenu takes its row count from the static
        // array.
        cams.CamFlavours = (CamPivot.Flavour[])CamFlavours.Clone();
        // Fill runs after the explicit assignments and so leaves them alone.
        Fill(cams);
        return cams;
    }

    /// <summary>
    /// The aircraft the main menu shows (the menu mission takes the scene's Controllable), parked on
    /// its wheels on a runway strip.
    /// </summary>
    private static GameObject BuildShowcaseAircraft(out GameObject runway)
    {
        // The layer is looked up by the name in Useful.RunwayLayerName, so that layer name must
        // exist in the project's layer list.
        runway = Root("Runway");
        runway.layer = LayerMask.NameToLayer(Useful.RunwayLayerName);
        BoxCollider strip = runway.AddComponent<BoxCollider>();
        // The centre sits half the box's height below the origin, so the top face lies at y = 0.
        strip.center = new Vector3(0f, -0.5f, 0f);
        // 45 m wide and 1200 m long, so the strip spans z from -600 to 600. The missions' start
        // point at z = -500 lies 100 m inside its south end.
        strip.size = new Vector3(45f, 1f, 1200f);

        GameObject go = Prefabs.BuildAircraft("ShowcaseAircraft");
        // Deactivated so it wakes with the other roots in Build's activation loop instead of right
        // away.
        go.SetActive(false);
        // The height is the aircraft's GroundClearance, so its wheels rest on the strip's top face
        // at y = 0.
        go.transform.position = new Vector3(0f, go.GetComponent<AircraftPhysics>().GroundClearance, 0f);
        return go;
    }
    #endregion

    #region Missions
    /// <summary>
    /// The manager gets its settings, its unlocks, one Mission child per mission data entry, the
    /// registered prefabs and the extra mission content, and is filled last.
    /// </summary>
    private static MissionsManager BuildMissionsManager(FollowCams cams)
    {
        GameObject go = Root("MissionsManager");
        MissionsManager mng = go.AddComponent<MissionsManager>();
        mng.Cams = cams;
        // Amounts in wings, the same unit as the unlock costs and the numbers in the reward
        // strings.
        mng.DefaultStartFunds = 200;
        mng.SkipMissionFee = 100;
        mng.TempMissionObject = Child(go.transform, "TempMissionObject");
        // CpHighlight starts inactive, unlike TempMissionObject.
        mng.CpHighlight = Child(go.transform, "CpHighlight", false);

        List<UnlockAcquisition> unlocks = new List<UnlockAcquisition>();
        // Unlocks keep the order of UnlocksData, and each gets an empty DependOnId.
        foreach ((string id, string descr, int cost) in UnlocksData)
        {
            unlocks.Add(new UnlockAcquisition { UniqueId = id, Description = descr, Cost = cost, DependOnId = "" });
        }
        mng.Unlocks = unlocks.ToArray();

        List<Mission> missions = new List<Mission>();
        // Each mission becomes a child of the manager named by its code, e.g.
        // "MissionsManager/T-01".
        foreach (MissionData data in AllMissionsData)
        {
            GameObject mGo = Child(go.transform, data.Code);
            Mission m = mGo.AddComponent<Mission>();
            m.MissionCode = data.Code;
            m.MissionTitle = data.Title;
            m.MissionBriefing = data.Briefing;
            m.LockStatus = data.Lock;
            // A null list becomes an empty array, so the mission never holds a null UnlocksIds.
            m.UnlocksIds = data.UnlocksIds ?? new string[0];
            m.TimeOfDayPreset = data.TimeOfDay;
            m.WeatherPreset = data.Weather;
            // The plan has a single step carrying the briefing text, which is empty for MENU,
            // VIEWER and FREE-FLIGHT.
            m.MissionPlan = new[] { new Mission.PlanSteps { Text = data.Briefing } };
            m.MissionObjects = MissionObjectsOf(data.Code);
            List<Mission.Reward> rewards = new List<Mission.Reward>();
            // One reward per string. T-01's "40; T-02" becomes one reward, and MENU, which has no
            // rewards, gets an empty Rewards array.
            foreach (string reward in data.Rewards ?? new string[0])
            {
                rewards.Add(new Mission.Reward
                {
                    Description = "Complete the mission",
                    Conditions = Mission.Reward.TypeCondition.Complete_Mission,
                    CondParams = "",
                    RewardParams = reward,
                });
            }
            m.Rewards = rewards.ToArray();
            // Filled after all the mission fields are set, so only the fields left null get
            // values.
            Fill(m);
            missions.Add(m);
        }
        mng.Missions = missions.ToArray();
        // Runs after mng.Missions is set and before Fill(mng), so Prefabs and the checkpoint
        // prefab fields it assigns are kept.
        RegisterMissionPrefabs(mng);
        AddFuelStation(mng);
        AddSignalMast(mng);
        AddInPersonMission(mng);
        // Last step: anything the four calls above left null is filled here, and nothing they set
        // is replaced.
        Fill(mng);
        return mng;
    }

    // The prefabs the missions name (MissionsManager.Prefabs, MsObj.PrefabIdx): name, Resources path, kind.
    private static readonly (string Name, string Asset, MissionsManager.PrefabType Type)[] MissionPrefabs =
    {
        ("Trainer", "Aircraft/Trainer", MissionsManager.PrefabType.Aircraft),
        ("BasicTraining", "Mods/BasicTraining", MissionsManager.PrefabType.Mod),
        ("Gunship", "Aircraft/Gunship", MissionsManager.PrefabType.Aircraft),
        ("TargetTruck", "Vehicles/TargetTruck", MissionsManager.PrefabType.Vehicle),
        ("CargoPlane", "Aircraft/CargoPlane", MissionsManager.PrefabType.Aircraft),
        ("SupplyCrate", "Cargo/SupplyCrate", MissionsManager.PrefabType.CargoItem),
        ("HookTiltwing", "Aircraft/HookTiltwing", MissionsManager.PrefabType.Aircraft),
        ("SlingCrate", "Cargo/SlingCrate", MissionsManager.PrefabType.CargoItem),
    };

    /// <summary>
    /// The mission objects of a mission as its data lists them: the player's aircraft (UserControlled
    /// 0) on the runway or in flight, then the training module that drives it, if any.
    /// </summary>
    private static List<Mission.MsObj> MissionObjectsOf(string code)
    {
        // The list stays empty for any code without a case. That includes MENU's siblings VIEWER
        // and FREE-FLIGHT, and a cargo or weapons code whose CargoWeaponsObjectsOf returns
        // nothing.
        List<Mission.MsObj> objs = new List<Mission.MsObj>();
        switch (code)
        {
            case "MENU":
                // The aircraft on show, back on its stand each time the menu returns.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 1.325f, 0f), 0f, (Mission.MsTypeParam.UserControlled, "0")));
                break;
            case "T-01":
            case "M-01":
            case "M-02":
                // Lined up on the runway's south end, heading north, engine running.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 1.325f, -500f), 0f, (Mission.MsTypeParam.UserControlled, "0"),
                    (Mission.MsTypeParam.FuelQuantity, "0.8")));
                break;
            case "T-03":
                // On a long final to the runway, 60 m up at 150 km/h.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 60f, -1400f), 0f, (Mission.MsTypeParam.UserControlled, "0"),
                    (Mission.MsTypeParam.SetInFlight, "150")));
                // The landing training's module: trigger 1 done once the throttle is back.
                objs.Add(TrainingObj(1, "LandingTraining", null, (Mission.MsTypeParam.ModMissionData, "1")));
                break;
            case "T-02":
                // Cruising north at 200 km/h; the module holds the speed and hands the controls over.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 400f, -700f), 0f, (Mission.MsTypeParam.UserControlled, "0"),
                    (Mission.MsTypeParam.SetInFlight, "200")));
                // Two series of checkpoints: two silent triggers, then the visible ones (one line each).
                objs.Add(MsObj(1, "BasicTraining", null, 0f, (Mission.MsTypeParam.ModMissionData, "1; 2; 3; 4\r\n5; 6; 7; 8")));
                break;
            case "M-03":
            case "M-04":
            case "M-05":
                objs.AddRange(CargoWeaponsObjectsOf(code));
                break;
        }
        // An empty list means the code had no case above, and TrainingObjectsOf supplies the
        // objects instead.
        return objs.Count > 0 ? objs : TrainingObjectsOf(code);
    }

    /// <summary>
    /// The heading is a rotation in degrees about the vertical axis. The parameters are added in
    /// the order given. A null position leaves the object without an encoded location, as with the
    /// training module.
    /// </summary>
    private static Mission.MsObj MsObj(int id, string prefab, Vector3? position, float heading, params (Mission.MsTypeParam Type, string Value)[] prms)
    {
        // The prefab index is the name's position in MissionPrefabs: "Trainer" gives 0 and
        // "BasicTraining" gives 1. A name not in that array gives -1.
        Mission.MsObj mo = new Mission.MsObj(id, prefab, Array.FindIndex(MissionPrefabs, p => p.Name == prefab));
        if (position.HasValue)
        {
            mo.EncodeLocation(position.Value, new Vector3(0f, heading, 0f));
        }
        foreach ((Mission.MsTypeParam type, string value) in prms)
        {
            mo.Params.Add(new Mission.MsParam(type, value));
        }
        return mo;
    }

    /// <summary>
    /// The checkpoints of a mission (Resources "Missions/code"), in route order, each after the one
    /// before: (id, kind, position, scale). N is a normal checkpoint facing along the route, T a
    /// silent trigger its mission or module completes (P one at its place), L a trigger collected once landed and stopped.
    /// </summary>
    private static (int Id, char Kind, Vector3 Pos, float Scale)[] RouteOf(string code)
    {
        // A null result means the mission gets no checkpoint set: RegisterMissionPrefabs skips it.
        switch (code)
        {
            case "T-01":
                // Gates along the runway, from just past the lift-off point.
                return new[] { (1, 'N', new Vector3(0f, 6f, -150f), 3f), (2, 'N', new Vector3(0f, 8f, 150f), 3f), (3, 'N', new Vector3(0f, 10f, 450f), 3f) };
            case "M-01":
            case "M-02":
                // M-01 and M-02 share one route, climbing from 25 m to 120 m and drifting 400 m
                // east.
                return new[] { (1, 'N', new Vector3(0f, 25f, -100f), 3f), (2, 'N', new Vector3(150f, 80f, 400f), 3f), (3, 'N', new Vector3(400f, 120f, 800f), 3f) };
            case "T-03":
                // The first trigger, at the origin, is completed by the mission or its module; the
                // L trigger is the visible landed-and-stopped one.
                return new[] { (1, 'T', Vector3.zero, 1f), (2, 'L', new Vector3(0f, 0f, 0f), 1f) };
            case "T-02":
                // Where the module places them: leaders ahead of the aircraft, followers 400 m on.
                return new[]
                {
                    (1, 'T', Vector3.zero, 1f), (2, 'T', Vector3.zero, 1f), (3, 'N', new Vector3(0f, 400f, 0f), 3f), (4, 'N', new Vector3(0f, 400f, 400f), 3f),
                    (5, 'T', Vector3.zero, 1f), (6, 'T', Vector3.zero, 1f), (7, 'N', new Vector3(0f, 400f, 800f), 3f), (8, 'N', new Vector3(0f, 400f, 1200f), 3f),
                };
            case "M-03":
            case "M-04":
            case "M-05":
                return CargoWeaponsRouteOf(code);
        }
        return TrainingRouteOf(code);
    }

    /// <summary>
    /// Registers what the missions load: the aircraft and module prefabs under their asset names, the
    /// cockpit's damage screen, the checkpoint and route-marker prefabs, and one checkpoint set per
    /// mission under "Missions/code".
    /// </summary>
    private static void RegisterMissionPrefabs(MissionsManager mng)
    {
        // Prefabs are listed in MissionPrefabs order, so a PrefabIdx computed by MsObj points at
        // the matching entry.
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>();
        foreach ((string name, string asset, MissionsManager.PrefabType type) in MissionPrefabs)
        {
            prefabs.Add(new MissionsManager.PrefabData { Name = name, AssetName = asset, TypePrefab = type, DescriptionColor = Color.white });
        }
        mng.Prefabs = prefabs.ToArray();
        // Runs after mng.Prefabs is set, so it can read or extend that array.
        AddTrainingPrefabs(mng);
        // Registered under the same path MissionPrefabs gives "Trainer", "Aircraft/Trainer".
        Resources.Add("Aircraft/Trainer", AddTrainerLightsAndWreck(BuildTrainer()));
        Resources.Add("Mods/BasicTraining", BuildBasicTraining());
        RegisterCargoWeaponsPrefabs(mng);
        GameObject dmg = new GameObject("ScreenDMG");
        dmg.AddComponent<ScreenDMG>().ViewParts = new ScreenDMG.ViewDamagedPart[0];
        // Registered under TrainerDMGScreen, the same key the trainer cockpit's
        // UIScreenDMGPrefabName holds.
        Resources.Add(TrainerDMGScreen, dmg);

        // The checkpoint prefabs are built with the same helpers as the route checkpoints, using
        // id 0, no parent and no previous checkpoint.
        mng.PrefabCheckpointNormal = EngineLoop.MarkPrefab(NormalCheckpoint(null, "CpNormal", 0, Vector3.zero, Vector3.forward, 1f, null).gameObject);
        mng.PrefabCheckpointTrigger = EngineLoop.MarkPrefab(TriggerCheckpoint(null, "CpTrigger", 0, null).gameObject);
        mng.PrefabRouteStop = Marker("RouteStop");
        mng.PrefabRouteFinishNormal = Marker("RouteFinishNormal");
        mng.PrefabRouteFinishLandingStop = Marker("RouteFinishLandingStop");
        mng.PrefabRouteFinishLandingSlow = Marker("RouteFinishLandingSlow");
        mng.PrefabRouteStall = Marker("RouteStall");

        foreach (MissionData data in AllMissionsData)
        {
            var route = RouteOf(data.Code);
            // Codes whose route is null get no set under "Missions/" and are skipped.
            if (route == null)
            {
                continue;
            }
            GameObject set = new GameObject(data.Code);
            // Chains the route: each checkpoint's Previous is the one before it, triggers
            // included, and the first one's Previous is null.
            Checkpoint previous = null;
            for (int i = 0; i < route.Length; i++)
            {
                (int id, char kind, Vector3 pos, float scale) = route[i];
                // Two-digit names: id 3 gives "Cp03" and id 12 gives "Cp12".
                string name = "Cp" + id.ToString("00");
                // Any kind other than N becomes a trigger at its route position. Only L changes
                // the trigger type to LandedAnywhere and makes it visible; T and P both stay
                // silent.
                if (kind != 'N')
                {
                    CheckpointTrigger trigger = TriggerCheckpoint(set.transform, name, id, previous);
                    trigger.transform.position = pos;
                    if (kind == 'L')
                    {
                        trigger.Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
                        trigger.Visible = true;
                    }
                    previous = trigger;
                    continue;
                }
                // Facing from the checkpoint before to the one after.
                Vector3 from = (i > 0 && route[i - 1].Kind == 'N') ? route[i - 1].Pos : pos - Vector3.forward;
                Vector3 to = (i + 1 < route.Length && route[i + 1].Kind == 'N') ? route[i + 1].Pos : pos + (pos - from);
                previous = NormalCheckpoint(set.transform, name, id, pos, to - from, scale, previous);
            }
            // Registered under the mission's code, e.g. "Missions/T-01". The set's children are
            // Cp01, Cp02 and so on, in route order.
            Resources.Add("Missions/" + data.Code, set);
        }
    }

    // A way to break: its damage, the impact speed that causes it on the colliders named, the part it names.
    private static Damageable.WreckDetails Wreck(Damageable.DamageType type, float damage, float impactMinSpeed, Collider[] colliders, Damageable.DamageMsgParam part)
    {
        // Every part list is an empty array and both text fields are empty, so a wreck built here
        // has no null members. Only the type, damage, speed, colliders and part message vary
        // between wrecks.
        return new Damageable.WreckDetails
        {
            DamageType = type,
            Damage = damage,
            ImpactMinSpeed = impactMinSpeed,
            ImpactColliders = colliders,
            PartMsgParam = part,
            PartsChild = new Transform[0],
            PartsTear = new Transform[0],
            PartsHide = new Transform[0],
            PartsShow = new Transform[0],
            CollidersDisable = new Collider[0],
            ScriptsDisable = new MonoBehaviour[0],
            MassTotal = 1000f,
            DoorsRemovedIndices = "",
            CrashSFXParams = "",
        };
    }

    /// <summary>
    /// Used both as the key the damage screen is registered under and as the name the cockpit
    /// loads, so the two always match.
    /// </summary>
    private const string TrainerDMGScreen = "Screens/DMG";

    /// <summary>
    /// The missions' aircraft: the trainer with the damage receivers its mission and game panel take
    /// over by name, and a plain cockpit (levers without models, the damage screen).
    /// </summary>
    private static GameObject BuildTrainer()
    {
        GameObject go = Prefabs.BuildAircraft("Trainer");
        Prefabs.AddGearAnimation(go);
        Damageable damageable = go.GetComponent<Damageable>();
        // The three receivers carry only callback names, with no target set here.
        damageable.DamageEventReceivers = new[]
        {
            new Useful.EventReceivers { CallbackFunction = "_Reserved_Mission_" },
            new Useful.EventReceivers { CallbackFunction = "_Reserved_PanelGame_" },
            new Useful.EventReceivers { CallbackFunction = "OnApplyDamageEffect" },
        };
        // The whole airframe breaks when its body (not a wheel) hits above 25 m/s; a wing (half the
        // airframe's health) only by a direct hit on it or the damage panel, never a ground impact.
        Collider[] wing = { damageable.ParentColliders.Find("Wing").GetComponent<Collider>() };
        // Full damage (100) uses every collider under ParentColliders and a 25 m/s impact speed.
        // Both wing wrecks (50 each) share the single "Wing" collider and a 1000 m/s threshold.
        damageable.WreckTypes = new[]
        {
            Wreck(Damageable.DamageType.Full, 100f, 25f, damageable.ParentColliders.GetComponentsInChildren<Collider>(true), Damageable.DamageMsgParam.the_fuselage),
            Wreck(Damageable.DamageType.LeftWing, 50f, 1000f, wing, Damageable.DamageMsgParam.a_wing),
            Wreck(Damageable.DamageType.RightWing, 50f, 1000f, wing, Damageable.DamageMsgParam.a_wing),
        };
        AircraftCockpit cockpit = go.AddComponent<AircraftCockpit>();
        cockpit.InitializationOrder = 40;
        // Stick, pedals and levers are children of this transform, reached through the short alias
        // c.
        cockpit.CockpitTransform = Child(go.transform, "Cockpit").transform;
        Transform c = cockpit.CockpitTransform;
        cockpit.UIScreenDMGPrefabName = TrainerDMGScreen;
        // Empty arrays: the cockpit has no screen pivots and no HUD slots.
        cockpit.ScreensPivots = new Transform[0];
        cockpit.Sticks = new[] { Child(c, "Stick").transform };
        cockpit.Pedals = new[] { Child(c, "PedalL").transform, Child(c, "PedalR").transform };
        cockpit.ThrustLevers = new[] { Child(c, "ThrustLever").transform };
        cockpit.EngineButtonLevers = new[] { Child(c, "EngineLever").transform };
        cockpit.SlotsHUDs = new SlotHUD[0];
        // AddTrainerHUDAndLevers runs after Fill, so what it assigns replaces any values Fill
        // gave.
        Fill(cockpit);
        AddTrainerHUDAndLevers(go, cockpit);
        return go;
    }

    /// <summary>
    /// The basic flight training module and its tutorial: five message boxes that hand over pitch,
    /// then roll, then full control, then place the two series of checkpoints.
    /// </summary>
    private static GameObject BuildBasicTraining()
    {
        // The tutorial is built first because the module stores it as PrefabTutorial.
        GameObject tutorialGo = new GameObject("BasicTutorial");
        Tutorial tutorial = tutorialGo.AddComponent<Tutorial>();
        tutorial.ForMobiles = false;
        // The boxes play in order, each entering once its enter conditions hold and leaving on its
        // exit conditions, which then calls its callback. The welcome box enters after 500 ms and
        // leaves on the button. Pitch leaves at -30 % pitch input, roll at +30 % roll input, and
        // the checkpoints box after 2000 ms. The final box enters after 2 checkpoints.
        tutorial.SequenceBoxes = new List<Tutorial.TutorialBox>
        {
            TutorialBox(tutorialGo.transform, "WelcomeBox", "Controls are locked for now: the trainer flies itself. Tap CONTINUE.", true,
                Tutorial.InteractionType.ContinueAndExit, "OnEnablePitchControl",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 500) },
                new[] { Cond(Tutorial.ConditionType.Button, Tutorial.ComparisonType.Always, 0) }),
            TutorialBox(tutorialGo.transform, "PitchBox", "PITCH: pull back to raise the nose.", false,
                Tutorial.InteractionType.ContinueAndExit, "OnEnableRollControl",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.PitchInput_percent, Tutorial.ComparisonType.SmallerEqual, -30) }),
            TutorialBox(tutorialGo.transform, "RollBox", "ROLL: bank the wings to the right.", false,
                Tutorial.InteractionType.ContinueAndExit, "OnEnableFullControl",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.RollInput_percent, Tutorial.ComparisonType.BiggerEqual, 30) }),
            TutorialBox(tutorialGo.transform, "CheckpointsBox", "Full control is yours. Fly through the checkpoints ahead.", false,
                Tutorial.InteractionType.NoSlowdown, "OnEnableCheckpoints",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 2000) }),
            TutorialBox(tutorialGo.transform, "FinalBox", "Well flown. Two more checkpoints to finish.", false,
                Tutorial.InteractionType.NoSlowdown, "OnEnableFinalCheckpoints",
                new[] { Cond(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 2) },
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 2000) }),
        };
        // Marked after all five boxes are added, so the prefab holds the whole sequence.
        EngineLoop.MarkPrefab(tutorialGo);

        GameObject go = new GameObject("BasicTraining");
        ModBasicTraining mod = go.AddComponent<ModBasicTraining>();
        mod.PrefabTutorial = tutorialGo;
        // The trainer's numbers: its cruise speed, checkpoints 500 m ahead between 300 and 800 m up.
        mod.AutoSpeed = 200f;
        // The 300 to 800 m band contains T-02's start height and gate altitude of 400 m.
        mod.DistToCheckpoint = 500f;
        mod.MinAltitude = 300f;
        mod.MaxAltitude = 800f;
        return go;
    }

    // A message box: its text on the "MessageLabel" child, a CONTINUE button when the box waits for it.
    private static Tutorial.TutorialBox TutorialBox(Transform tutorial, string name, string text, bool withButton,
        Tutorial.InteractionType interaction, string onExit, Tutorial.Condition[] enter, Tutorial.Condition[] exit)
    {
        // Each box starts inactive, so no message shows until the tutorial enables it.
        GameObject box = Child(tutorial, name, false);
        // The text label takes the name in Tutorial.NameInfoTextLabel.
        Label(box.transform, Tutorial.NameInfoTextLabel, text);
        if (withButton)
        {
            // The button has no target object and sends "OnButtonPress".
            Button(box.transform, "ContinueButton", "CONTINUE", null, "OnButtonPress");
        }
        // The condition arrays are copied into new lists.
        return new Tutorial.TutorialBox
        {
            MessageBox = box,
            Interaction = interaction,
            EventReceiver = new Useful.EventReceivers { CallbackFunction = onExit },
            EnterConditions = new List<Tutorial.Condition>(enter),
            ExitConditions = new List<Tutorial.Condition>(exit),
        };
    }

    /// <summary>
    /// For Checkpoints_reached the value is a count; for TimeWait_ms it is milliseconds; for input
    /// conditions it is a percentage.
    /// </summary>
    private static Tutorial.Condition Cond(Tutorial.ConditionType type, Tutorial.ComparisonType comp, int value)
    {
        return new Tutorial.Condition { Type = type, Comp = comp, Value = value };
    }

    // A normal checkpoint: four 6 x 6 m sectors at scale 1 (12 m across).
    private static CheckpointNormal NormalCheckpoint(Transform set, string name, int id, Vector3 pos, Vector3 forward, float scale, Checkpoint previous)
    {
        // A null set leaves the checkpoint at the scene root, as for the prefab copy.
        GameObject go = new GameObject(name);
        go.transform.parent = set;
        go.transform.position = pos;
        // The forward argument comes from the route's neighbour checkpoints; only its direction
        // matters.
        go.transform.rotation = Quaternion.LookRotation(forward);
        CheckpointNormal cp = go.AddComponent<CheckpointNormal>();
        cp.Id = id;
        cp.TypeCheckpoint = Checkpoint.CheckType.Normal;
        cp.Previous = previous;
        cp.Pieces = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject piece = Child(go.transform, "Sector" + i);
            Mesh mesh = new Mesh { name = "Sector" };
            // Two corner vertices and no triangles give each sector mesh bounds from (0,0,-0.3) to
            // (6,6,0.3).
            mesh.vertices = new[] { new Vector3(0f, 0f, -0.3f), new Vector3(6f, 6f, 0.3f) };
            piece.AddComponent<MeshFilter>().sharedMesh = mesh;
            piece.AddComponent<MeshRenderer>();
            // The scale applies to each sector, not to the checkpoint: at scale 3, each 6 m sector
            // spans 18 m.
            piece.transform.localScale = Vector3.one * scale;
            cp.Pieces[i] = piece.transform;
        }
        return cp;
    }

    // A trigger checkpoint: no model, silent, completed by its mission or module.
    private static CheckpointTrigger TriggerCheckpoint(Transform set, string name, int id, Checkpoint previous)
    {
        // No position is set here; the route loop moves the trigger after creating it.
        GameObject go = new GameObject(name);
        go.transform.parent = set;
        CheckpointTrigger cp = go.AddComponent<CheckpointTrigger>();
        cp.Id = id;
        cp.TypeCheckpoint = Checkpoint.CheckType.Trigger;
        cp.Visible = false;
        cp.Previous = previous;
        return cp;
    }

    /// <summary>
    /// A bare object marked as a prefab, used for the route markers.
    /// </summary>
    private static GameObject Marker(string name)
    {
        return EngineLoop.MarkPrefab(new GameObject(name));
    }
    #endregion

    #region UI
    private static UIManager BuildUI(MissionsManager missionsMng, AdsSystem ads)
    {
        GameObject root = Root("UI Root");
        // The UI root sits 10000 m above the world origin.
        root.transform.position = new Vector3(0f, 10000f, 0f);
        UIRoot uiRoot = root.AddComponent<UIRoot>();
        UIManager ui = root.AddComponent<UIManager>();
        ui.MissionsMng = missionsMng;
        ui.AdsSystem = ads;

        GameObject camGo = Child(root.transform, "Camera");
        camGo.transform.localPosition = new Vector3(0f, 0f, -UICameraDistance);
        // Depth 10 makes this camera render after cameras of lower depth, so the UI draws over the
        // world view.
        camGo.AddComponent<Camera>().depth = 10f;
        camGo.AddComponent<UICamera>();

        // Menus: tabs, back button and the main and overlay menus.
        GameObject menusGo = Child(root.transform, "PanelMenus");
        menusGo.AddComponent<UIPanel>();
        PanelMenus menus = menusGo.AddComponent<PanelMenus>();
        menus.Root = uiRoot;
        // Each menu below is built as an inactive child of PanelMenus and stored on the UI
        // manager.
        ui.MenusPanel = menus;

        Transform tabs = Child(menusGo.transform, "Tabs").transform;
        // The tabs share one radio root and all send "OnMenuTab" to the UI root.
        UICheckbox missionsTab = Tab(tabs, "MissionsTab", "MISSIONS", root);
        UICheckbox briefingTab = Tab(tabs, "BriefingTab", "BRIEFING", root);
        UICheckbox aircraftTab = Tab(tabs, "AircraftTab", "AIRCRAFT", root);
        UICheckbox freeFlightTab = Tab(tabs, "FreeFlightTab", "FREE FLIGHT", root);
        UICheckbox coinsTab = Tab(tabs, "CoinsTab", "WINGS", root);
        // The funds label sits on the WINGS tab and is handed to the coins menu, which updates it.
        UILabel fundsOnBttn = Label(coinsTab.transform, "FundsLabelOnBttn", "");
        Button(menusGo.transform, "SettingsButton", "SETTINGS", root, "OnShowSettings");
        Button(menusGo.transform, "ControlsButton", "CONTROLS", root, "OnShowControls");
        Button(menusGo.transform, "PrivacyButton", "PRIVACY POLICY", root, "OnShowPrivacy");

        // No text, so the button gets no "Label" child; the large and small labels below take that
        // role.
        GameObject back = Button(menusGo.transform, "BackButton", null, root, "OnBack").gameObject;
        ui.BackButton = back;
        ui.BackLabelLarge = Label(back.transform, "BackLabelLarge", "BACK");
        ui.BackLabelSmall = Label(back.transform, "BackLabelSmall", "BACK");

        ui.MissionsMenu = BuildMissionsMenu(menusGo.transform, missionsTab, missionsMng);
        ui.BriefingMenu = BuildBriefingMenu(menusGo.transform, root, briefingTab);
        ui.AircraftMenu = BuildAircraftMenu(menusGo.transform, aircraftTab);
        ui.FreeFlightMenu = BuildFreeFlightMenu(menusGo.transform, root, freeFlightTab);
        ui.SettingsMenu = BuildSettingsMenu(menusGo.transform);
        ui.ControlsMenu = BuildControlsMenu(menusGo.transform);
        ui.CoinsMenu = BuildCoinsMenu(menusGo.transform, coinsTab, fundsOnBttn, ads);
        // Filled after the menu references are set on the UI manager.
        Fill(menus);

        // In-game panel, pause and end menus, the offer, the message box and the fade stay outside the menus.
        ui.GamePanel = BuildGamePanel(root.transform, uiRoot);
        // The pause menu has three progress rows and the end menu five.
        ui.PauseMenu = BuildPauseMenu<MenuPauseMission>(root.transform, "PauseMenu", root, 3);
        ui.EndMenu = BuildPauseMenu<MenuEndMission>(root.transform, "EndMenu", root, 5);
        ui.RewardedAds = BuildRewardedOffer(root.transform);

        GameObject box = Child(root.transform, "MessageBox");
        ui.MessageBox = box;
        ui.MessageLabel = Label(box.transform, "MessageLabel", "");
        GameObject yesNo = Child(box.transform, "MessageYesNo");
        Button(yesNo.transform, "YesButton", "YES", root, "OnMessageYes");
        Button(yesNo.transform, "NoButton", "NO", root, "OnMessageNo");
        ui.MessageYesNo = yesNo;
        GameObject ok = Child(box.transform, "MessageOk");
        // The OK button sends the same "OnMessageNo" message as NO.
        Button(ok.transform, "OkButton", "OK", root, "OnMessageNo");
        ui.MessageOk = ok;

        // Placed inside the coins menu and hidden until an ads error is shown.
        ui.AdsErrorLabel = Label(ui.CoinsMenu.transform, "AdsErrorLabel", "");
        ui.AdsErrorLabel.gameObject.SetActive(false);
        UISprite fade = Child(root.transform, "FadeWidget").AddComponent<UISprite>();
        fade.color = Color.black;
        ui.FadeWidget = fade;
        // Filled last, after every explicit reference on the UI manager is set.
        Fill(ui);
        return ui;
    }

    private static MenuMissions BuildMissionsMenu(Transform parent, UICheckbox tab, MissionsManager missionsMng)
    {
        GameObject go = Child(parent, "MissionsMenu", false);
        MenuMissions menu = go.AddComponent<MenuMissions>();
        menu.MenuCheckbox = tab;
        // Names T-01 as the first mission.
        menu.CodeFirstMission = "T-01";
        menu.BackFunction = "";
        menu.ProgressLabel = Label(go.transform, "ProgressLabel", "");

        // The aircraft icons the mission buttons show, one per aircraft prefab ("Icon" + name, 2:1).
        UIAtlas icons = Child(go.transform, "IconsAtlas").AddComponent<UIAtlas>();
        foreach ((string name, string asset, MissionsManager.PrefabType type) in MissionPrefabs)
        {
            // Every icon sprite has the same 120 x 60 rectangle at the atlas origin, as both its
            // outer and inner rect.
            Rect rect = new Rect(0f, 0f, 120f, 60f);
            icons.spriteList.Add(new UIAtlas.Sprite { name = "Icon" + name, outer = rect, inner = rect });
        }
        AddTrainingIcons(icons);

        // Tutorials are listed on mission buttons, missions on level buttons.
        List<ButtonMission> missionButtons = new List<ButtonMission>();
        List<ButtonLevel> levelButtons = new List<ButtonLevel>();
        foreach (Mission m in missionsMng.Missions)
        {
            // T- and TRAIN- codes get ButtonMission entries, M- codes get ButtonLevel entries, and
            // any other code, such as MENU, gets no button.
            if (m.MissionCode.StartsWith("T-") || m.MissionCode.StartsWith("TRAIN-"))
            {
                GameObject b = TapTarget(go.transform, m.MissionCode, go, "OnMissionSelect");
                ButtonMission bm = b.AddComponent<ButtonMission>();
                bm.Mission = m;
                // The mission button keeps its code label, which starts empty.
                bm.CodeLabel = Label(b.transform, "CodeLabel", "");
                bm.TitleLabel = Label(b.transform, "TitleLabel", "");
                bm.RewardLabel = Label(b.transform, "RewardLabel", "");
                bm.AircraftIcon = Child(b.transform, "AircraftIcon").AddComponent<UISprite>();
                bm.AircraftIcon.atlas = icons;
                bm.Lock = Child(b.transform, "Lock");
                bm.WingUnlock = Child(bm.Lock.transform, "WingUnlock").AddComponent<UISprite>();
                bm.CostUnlockLabel = Label(bm.Lock.transform, "CostUnlockLabel", "");
                // An empty array: the button has no arrow sprites.
                bm.Arrows = new UISprite[0];
                Fill(bm);
                missionButtons.Add(bm);
            }
            else if (m.MissionCode.StartsWith("M-"))
            {
                GameObject b = TapTarget(go.transform, m.MissionCode, go, "OnMissionSelect");
                ButtonLevel bl = b.AddComponent<ButtonLevel>();
                bl.Mission = m;
                // A level button shows its code as fixed text, and the label is not stored on the
                // button.
                Label(b.transform, "CodeLabel", m.MissionCode);
                bl.TitleLabel = Label(b.transform, "TitleLabel", "");
                bl.RewardLabel = Label(b.transform, "RewardLabel", "");
                bl.Lock = Child(b.transform, "Lock");
                bl.WingsUnlock = Child(bl.Lock.transform, "WingsUnlock").AddComponent<UISprite>();
                bl.CostUnlockLabel = Label(bl.Lock.transform, "CostUnlockLabel", "");
                bl.Arrows = new UISprite[0];
                Fill(bl);
                levelButtons.Add(bl);
            }
        }
        menu.MissionButtons = missionButtons.ToArray();
        menu.LevelButtons = levelButtons.ToArray();
        Fill(menu);
        return menu;
    }

    private static MenuBriefing BuildBriefingMenu(Transform parent, GameObject uiRoot, UICheckbox tab)
    {
        GameObject go = Child(parent, "BriefingMenu", false);
        MenuBriefing menu = go.AddComponent<MenuBriefing>();
        menu.MenuCheckboxes = new[] { tab };
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        menu.TitleLabel = Label(go.transform, "TitleLabel", "");
        menu.BriefText = Label(go.transform, "BriefText", "");
        menu.CondText = Label(go.transform, "CondText", "");
        menu.PlanPanel = ListPanel(go.transform, "PlanPanel");
        menu.ReqPanel = ListPanel(go.transform, "ReqPanel");
        menu.RewardsPanel = ListPanel(go.transform, "RewardsPanel");
        // No layout: the plan item gets only what Fill supplies.
        menu.PrefabItemPlan = ItemPrefab<ItemPlanStep>("ItemPlanStep", null);
        // The cost and the wings reward sit in their own containers, which the items show and hide.
        menu.PrefabItemReq = ItemPrefab<ItemReqUnlock>("ItemReqUnlock",
            item => item.WingsCostLabel = Label(Child(item.transform, "WingsCost").transform, "WingsCostLabel", ""));
        menu.PrefabItemRewards = ItemPrefab<ItemReward>("ItemReward",
            item => item.WingsRewardLabel = Label(Child(item.transform, "WingsReward").transform, "WingsRewardLabel", ""));
        Button(go.transform, "StartButton", "START", uiRoot, "OnStartMission");
        Button(go.transform, "SkipButton", "SKIP", uiRoot, "OnSkipMission");
        Fill(menu);
        return menu;
    }

    private static MenuAircraft BuildAircraftMenu(Transform parent, UICheckbox tab)
    {
        GameObject go = Child(parent, "AircraftMenu", false);
        MenuAircraft menu = go.AddComponent<MenuAircraft>();
        menu.MenuCheckbox = tab;
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        // An empty aircraft list.
        menu.Data = new MenuAircraft.AircraftData[0];
        string[] names = { "LandingGearButton", "DoorsButton", "InteriorButton", "LiveryButton" };
        menu.Buttons = new ButtonGeneric[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // The four toggles have an empty message name.
            GameObject b = TapTarget(go.transform, names[i], go, "");
            ButtonGeneric bg = b.AddComponent<ButtonGeneric>();
            bg.BttnMessage = b.GetComponent<UIButtonMessage>();
            bg.BttnCollider = b.GetComponent<BoxCollider>();
            // The toggles light their front sprite when on.
            bg.Sprites = new UIWidget[] { Child(b.transform, "Back").AddComponent<UISprite>(), Child(b.transform, "Front").AddComponent<UISprite>() };
            // Index 1 is the "Front" sprite, the second entry of Sprites.
            bg.IdxFirstFrontSprite = 1;
            Fill(bg);
            menu.Buttons[i] = bg;
        }
        Fill(menu);
        return menu;
    }

    private static MenuFreeFlight BuildFreeFlightMenu(Transform parent, GameObject uiRoot, UICheckbox tab)
    {
        GameObject go = Child(parent, "FreeFlightMenu", false);
        MenuFreeFlight menu = go.AddComponent<MenuFreeFlight>();
        menu.MenuCheckbox = tab;
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        Button(go.transform, "StartFreeFlightButton", "START", uiRoot, "OnStartFreeFlight");
        Fill(menu);
        return menu;
    }

    private static MenuSettings BuildSettingsMenu(Transform parent)
    {
        GameObject go = Child(parent, "SettingsMenu", false);
        MenuSettings menu = go.AddComponent<MenuSettings>();
        // Step count 0 gives a continuous slider. UnitsMeasure has 3 steps, and HUDsColor has 5,
        // one per colour in HUDColors.
        menu.MasterVolumeSlider = Slider(go.transform, "MasterVolumeSlider", go, "OnMasterVolumeChanged", 0);
        menu.AlarmsVolumeSlider = Slider(go.transform, "AlarmsVolumeSlider", go, "OnAlarmsVolumeChanged", 0);
        menu.CollisionWarnTimeSlider = Slider(go.transform, "CollisionWarnTimeSlider", go, "OnCollisionWarnTimeChanged", 0);
        menu.UnitsMeasureSlider = Slider(go.transform, "UnitsMeasureSlider", go, "OnUnitsMeasureChanged", 3);
        menu.UnitsStandardLabel = Label(go.transform, "UnitsStandardLabel", "");
        menu.SpeedUnitLabel = Label(go.transform, "SpeedUnitLabel", "");
        menu.AltitudeUnitLabel = Label(go.transform, "AltitudeUnitLabel", "");
        menu.DistanceUnitLabel = Label(go.transform, "DistanceUnitLabel", "");
        menu.UITransparencySlider = Slider(go.transform, "UITransparencySlider", go, "OnUITransparencyChange", 0);
        menu.UIHUDTransparencySlider = Slider(go.transform, "UIHUDTransparencySlider", go, "OnUIHUDTransparencyChange", 0);
        menu.UIHUDGlasses = new[] { Child(go.transform, "HUDGlass").AddComponent<UISprite>() };
        menu.HUDTransparencySlider = Slider(go.transform, "HUDTransparencySlider", go, "OnHUDTransparencyChange", 0);
        menu.HUDMaterial = new Material(Shader.Find("HUD")) { name = "HUD" };
        menu.HUDsColorSlider = Slider(go.transform, "HUDsColorSlider", go, "OnHUDsColorChange", 5);
        // Five colours, matching the HUD colour slider's 5 steps.
        menu.HUDColors = new[] { Color.green, new Color(0f, 1f, 1f), Color.white, Color.yellow, new Color(1f, 0.5f, 0f) };
        // The two FPS limits: a radio group that can be left with none.
        Transform fpsLimits = Child(go.transform, "FPSLimits").transform;
        menu.FPSLimit30Checkbox = Checkbox(fpsLimits, "FPSLimit30Checkbox", "LIMIT 30 FPS", go, "OnFPSLimit30Checked");
        menu.FPSLimit40Checkbox = Checkbox(fpsLimits, "FPSLimit40Checkbox", "LIMIT 40 FPS", go, "OnFPSLimit40Checked");
        foreach (UICheckbox box in new[] { menu.FPSLimit30Checkbox, menu.FPSLimit40Checkbox })
        {
            box.radioButtonRoot = fpsLimits;
            // Both checkboxes share the FPSLimits root, and optionCanBeNone allows neither limit
            // to be checked.
            box.optionCanBeNone = true;
        }
        menu.TerrainBumpCheckbox = Checkbox(go.transform, "TerrainBumpCheckbox", "TERRAIN DETAIL", go, "OnTerrainBumpChecked");
        menu.BlobShadowCheckbox = Checkbox(go.transform, "BlobShadowCheckbox", "SHADOWS", go, "OnBlobShadowChecked");
        // The auto-level checkbox has no message name and is hidden.
        menu.AutoLevelCheckbox = Checkbox(go.transform, "AutoLevelCheckbox", "AUTO LEVEL", go, "");
        menu.AutoLevelCheckbox.gameObject.SetActive(false);

        // One camera-order row per camera flavour the main camera can hold.
        GameObject camPanel = Child(go.transform, "CamFlavoursPanel");
        menu.CamFlavoursPanel = camPanel.AddComponent<UIPanel>();
        // CamFlavours has four entries, Invalid included, so the rows are CamFlavour1 to
        // CamFlavour4.
        for (int i = 0; i < CamFlavours.Length; i++)
        {
            GameObject row = Child(camPanel.transform, "CamFlavour" + (i + 1));
            CamFlavourItem item = row.AddComponent<CamFlavourItem>();
            item.FlavourLabel = Label(row.transform, "FlavourLabel", "");
            // The sprite is added to the button object itself and stored as the row's up arrow;
            // the down arrow is built the same way.
            item.UpBttnArrow = Button(row.transform, "Up" + (i + 1), "UP", go, "OnCamFlavourMoveUp").gameObject.AddComponent<UISprite>();
            item.DownBttnArrow = Button(row.transform, "Down" + (i + 1), "DOWN", go, "OnCamFlavourMoveDown").gameObject.AddComponent<UISprite>();
        }
        // LayOutRows runs after all rows exist, so it places every one of them.
        LayOutRows(go.transform);
        Fill(menu);
        return menu;
    }

    private static MenuControls BuildControlsMenu(Transform parent)
    {
        GameObject go = Child(parent, "ControlsMenu", false);
        MenuControls menu = go.AddComponent<MenuControls>();
        menu.GroupDesktop = Child(go.transform, "GroupDesktop");
        menu.GroupMobile = Child(go.transform, "GroupMobile");
        menu.KeyboardPitchInvertCheckbox = Checkbox(menu.GroupDesktop.transform, "KeyboardPitchInvertCheckbox", "INVERT PITCH", go, "OnPitchInvertedKeyboard");
        // One label each for the up and down keys.
        menu.KeyboardUpLabels = new[] { Label(menu.GroupDesktop.transform, "KeyUpLabel", "") };
        menu.KeyboardDownLabels = new[] { Label(menu.GroupDesktop.transform, "KeyDownLabel", "") };

        // The six control presets: beginner tilt, full tilt, full joystick, mixed, custom A and B.
        (string name, string func)[] presets =
        {
            ("BeginnerPreset", "OnBeginnerTiltPreset"), ("FullTiltPreset", "OnFullTiltPreset"),
            ("FullJoystickPreset", "OnFullJoystickPreset"), ("MixedPreset", "OnMixedPreset"),
            ("CustomPresetA", "OnCustomPresetA"), ("CustomPresetB", "OnCustomPresetB"),
        };
        Transform presetsGroup = Child(menu.GroupMobile.transform, "Presets").transform;
        menu.Presets = new MenuControls.MobileControlPreset[presets.Length];
        for (int i = 0; i < presets.Length; i++)
        {
            // Labels drop "Preset" and go upper-case: "BeginnerPreset" gives "BEGINNER",
            // "FullTiltPreset" gives "FULLTILT", "CustomPresetA" gives "CUSTOMA".
            UICheckbox box = Checkbox(presetsGroup, presets[i].name, presets[i].name.Replace("Preset", "").ToUpperInvariant(), go, presets[i].func);
            box.radioButtonRoot = presetsGroup;
            box.gameObject.AddComponent<UIButton>();
            // Beginner: tilt to a bank (and pitch) angle; full tilt: tilt to a rate; mixed: tilt roll, joystick pitch.
            bool tiltRoll = i != 2;
            // Traced by index: 0 is tilt roll and pitch with Circular output; 1 is tilt roll and
            // pitch with TiltAndCircular; 2 is joystick roll and pitch; 3 to 5 are tilt roll with
            // joystick pitch. The custom presets therefore start as the mixed layout.
            Useful.MobileControlMethod output = i == 0 ? Useful.MobileControlMethod.Circular : Useful.MobileControlMethod.TiltAndCircular;
            menu.Presets[i] = new MenuControls.MobileControlPreset
            {
                Checkbox = box,
                RollInputType = tiltRoll ? Useful.MobileControlMethod.Tilt : Useful.MobileControlMethod.Joystick,
                RollOutputType = output,
                RollSensitivity = 0.5f,
                RollSmoothness = 0.5f,
                PitchInputType = i == 0 || i == 1 ? Useful.MobileControlMethod.Tilt : Useful.MobileControlMethod.Joystick,
                PitchOutputType = output,
                PitchSensitivity = 0.8f,
                PitchSmoothness = 0.5f,
                SteerInputType = Useful.MobileControlMethod.Tilt,
                SteerSensitivity = 0f,
                MoveSensitivity = 0.5f,
                RotateSensitivity = 0.5f,
            };
        }
        // Five dots each, named RollDot1 to RollDot5 and PitchDot1 to PitchDot5.
        menu.RollGraphDots = Dots(menu.GroupMobile.transform, "RollDot");
        menu.PitchGraphDots = Dots(menu.GroupMobile.transform, "PitchDot");
        BuildTouchControls(menu);
        // The touch controls' widgets sit in the mobile group, hidden on desktop.
        FillObject(menu, menu.GroupMobile.transform, 0);
        return menu;
    }

    private static MenuCoins BuildCoinsMenu(Transform parent, UICheckbox tab, UILabel fundsOnBttn, AdsSystem ads)
    {
        GameObject go = Child(parent, "CoinsMenu", false);
        MenuCoins menu = go.AddComponent<MenuCoins>();
        menu.MenuCheckbox = tab;
        menu.FundsLabelOnBttn = fundsOnBttn;
        Label(go.transform, "Caption", "YOUR WINGS");
        menu.FundsLabel = Label(go.transform, "FundsLabel", "");
        // Inactive until the player runs short of wings.
        menu.NotEnoughFunds = Child(go.transform, "NotEnoughFunds", false);
        Label(menu.NotEnoughFunds.transform, "NotEnoughFundsLabel", "NOT ENOUGH WINGS! Watch an ad to earn more.");

        // Regular ads: a static ad and a video ad, each watched for wings; a toggle for the ads between missions.
        menu.ContainerRegulars = Child(go.transform, "ContainerRegulars");
        // Both ad buttons send their message to the ads object, not to the menu.
        GameObject stat = Button(menu.ContainerRegulars.transform, "WatchStaticAdButton", "WATCH AN AD", ads.gameObject, "OnWatchStaticAd").gameObject;
        Label(stat.transform, "StaticRewardLabel", "+" + AdsSystem.StaticAdsNumWings);
        GameObject video = Button(menu.ContainerRegulars.transform, "WatchVideoAdButton", "WATCH A VIDEO", ads.gameObject, "OnWatchVideoAd").gameObject;
        menu.RegularRewardLabel = Label(video.transform, "RegularRewardLabel", "+" + AdsSystem.RegularNumWings);
        menu.RegularWingsSprite = Child(video.transform, "RegularWingsSprite").AddComponent<UISprite>();
        GameObject toggle = Button(menu.ContainerRegulars.transform, "RegularAdsButton", "ADS BETWEEN MISSIONS", go, "OnShowRegularAds").gameObject;
        menu.RegularAdsLabel = Label(toggle.transform, "RegularAdsLabel", "");
        // The toggle's label starts half transparent.
        menu.RegularAdsLabel.alpha = 0.5f;
        menu.ContainerAdsPacks = Child(go.transform, "ContainerAdsPacks");
        BuildCoinsAds(menu, stat, video);
        // The developer tools are off in a release scene.
        menu.DevContainer = Child(go.transform, "DevContainer", false);
        menu.DevSampleAds = Child(menu.DevContainer.transform, "DevSampleAds").AddComponent<UISprite>();
        Fill(menu);
        return menu;
    }

    private static PanelGame BuildGamePanel(Transform parent, UIRoot uiRoot)
    {
        // PanelMainGame is stored as a PanelGame; the panel starts inactive.
        GameObject go = Child(parent, "PanelGame", false);
        PanelMainGame panel = go.AddComponent<PanelMainGame>();
        panel.OwnUIPanel = go.AddComponent<UIPanel>();
        panel.Root = uiRoot;
        // The HUD modules, each in its own container of the in-play sub-panel.
        Type[] modules =
        {
            typeof(ModuleCommonUI), typeof(ModuleMechanicalCommonUI), typeof(ModuleAircraftCtrlsUI), typeof(ModuleAutoPilotUI),
            typeof(ModuleAircraftScreensUI), typeof(ModuleAimCtrlsUI), typeof(ModuleVehicleUI), typeof(ModulePersonUI),
        };
        panel.SubPanel = Child(go.transform, "SubPanel");
        panel.Modules = new ModuleGameUI[modules.Length];
        for (int i = 0; i < modules.Length; i++)
        {
            // The modules' indices come from the array order: 0 Common, 1 MechanicalCommon, 2
            // AircraftCtrls, 3 AutoPilot, 4 AircraftScreens, 6 Vehicle. The casts below depend on
            // these indices, so reordering the array makes those casts throw.
            panel.Modules[i] = (ModuleGameUI)Child(panel.SubPanel.transform, modules[i].Name).AddComponent(modules[i]);
        }
        // The cockpit screens display the common and screens modules share (no screen prefabs: no art).
        HUDScreensDisplay screens = Child(panel.SubPanel.transform, "HUDScreensDisplay").AddComponent<HUDScreensDisplay>();
        // Filled before either module holds it; both modules share this one display.
        Fill(screens);
        ((ModuleCommonUI)panel.Modules[0]).ScreensDisplay = screens;
        ((ModuleAircraftScreensUI)panel.Modules[4]).ScreensDisplay = screens;
        // The heads-up display; its tapes are drawn with a tick character.
        HeadsUpDisplay hud = Child(panel.Modules[4].transform, "HeadsUpDisplay").AddComponent<HeadsUpDisplay>();
        hud.IsAircraftComponent = false;
        Fill(hud);
        // AltTape is given its label by Fill, so setting its text must come after Fill(hud).
        hud.AltTape.text = "|";
        ((ModuleAircraftScreensUI)panel.Modules[4]).HUD = hud;
        panel.WarnDisplay = Child(go.transform, "WarningsDisplay").AddComponent<WarningsDisplay>();
        panel.MarkDisplay = Child(go.transform, "MarkersDisplay").AddComponent<MarkersDisplay>();
        // The markers: an arrow, one target sprite per prefab index the display uses (0 flag ... 8
        // aircraft with arrow; the aircraft ones carry a label), a colour per relation, a scale row per target type.
        MarkersDisplay markers = panel.MarkDisplay;
        markers.PrefabArrow = MarkerWidget("MarkerArrow", false);
        // Nine target prefabs, MarkerTarget0 to MarkerTarget8; only indices 7 and 8 carry a label.
        markers.PrefabsTargetTypes = new GameObject[9];
        for (int i = 0; i < markers.PrefabsTargetTypes.Length; i++)
        {
            markers.PrefabsTargetTypes[i] = MarkerWidget("MarkerTarget" + i, i >= 7);
        }
        markers.ColorsRelation = new[] { Color.white, Color.red, Color.green, Color.yellow };
        // One scale row per TargetType value up to MapMarker, with every row the same Vector4.
        markers.ScaleFactors = new Vector4[(int)MarkersDisplay.TargetType.MapMarker + 1];
        for (int i = 0; i < markers.ScaleFactors.Length; i++)
        {
            markers.ScaleFactors[i] = new Vector4(10f, 1000f, 1f, 0.5f);
        }
        panel.MsgDisplay = Child(go.transform, "MessageDisplay").AddComponent<MessageDisplay>();
        panel.PaningArea = Child(go.transform, "PaningArea").AddComponent<AxSimpleDrag>();
        panel.EndContainer = Child(go.transform, "EndContainer", false);
        panel.FinishLabel = Label(panel.EndContainer.transform, "FinishLabel", "");
        Button(panel.EndContainer.transform, "EndPauseButton", "CONTINUE", parent.gameObject, "OnPause");
        // Both pause buttons send "OnPause" to the UI root that parent belongs to.
        Button(panel.SubPanel.transform, "PauseButton", "PAUSE", parent.gameObject, "OnPause");
        // One block per UIBlock value except one, each named "Block" plus the name of the value
        // cast from its index.
        panel.UIBlocks = new GameObject[Enum.GetValues(typeof(PanelGame.UIBlock)).Length - 1];
        for (int i = 0; i < panel.UIBlocks.Length; i++)
        {
            panel.UIBlocks[i] = Child(panel.SubPanel.transform, "Block" + (PanelGame.UIBlock)i);
        }
        // Three mode buttons (one per controllable of a mission) in the modes drawer.
        Transform modes = Child(panel.SubPanel.transform, "ModesDrawer").transform;
        panel.ModeButtons = new PanelMainGame.ModeButton[3];
        string[] modeHandlers = { "OnModeButtonOne", "OnModeButtonTwo", "OnModeButtonThree" };
        for (int i = 0; i < panel.ModeButtons.Length; i++)
        {
            UICheckbox box = Checkbox(modes, "ModeButton" + (i + 1), "", go, modeHandlers[i]);
            box.radioButtonRoot = modes;
            // The label is the "Label" child that Checkbox creates; the search includes inactive
            // children.
            panel.ModeButtons[i] = new PanelMainGame.ModeButton { Checkbox = box, Label = box.GetComponentInChildren<UILabel>(true) };
        }
        // Three sub-mode buttons (a mechanism of a controllable, such as its gunship controls) beside them.
        panel.SubModeButtons = new PanelMainGame.SubModeButton[3];
        string[] subModeHandlers = { "OnSubModeButtonOne", "OnSubModeButtonTwo", "OnSubModeButtonThree" };
        for (int i = 0; i < panel.SubModeButtons.Length; i++)
        {
            UICheckbox box = Checkbox(modes, "SubModeButton" + (i + 1), "", go, subModeHandlers[i]);
            box.radioButtonRoot = modes;
            // Sub-mode buttons start with no parent mode button (-1).
            panel.SubModeButtons[i] = new PanelMainGame.SubModeButton { Checkbox = box, Label = box.GetComponentInChildren<UILabel>(true), IdxParentModeButton = -1 };
        }
        panel.CtrlsGroups = new PanelMainGame.CtrlsGroup[0];
        // The aircraft controls: a throttle (and a thrust) joystick per engine count, 1 to 4, and the
        // thrust-angle joystick, each in its own container that the module shows or hides.
        ModuleAircraftCtrlsUI ctrls = (ModuleAircraftCtrlsUI)panel.Modules[2];
        ctrls.ThrottleJoysticks = new AxJoystick[4];
        ctrls.ThrustJoysticks = new AxJoystick[4];
        for (int i = 0; i < 4; i++)
        {
            // Throttle n drives n extra thumbs, e.g. Throttle3Joystick has thumb, thumb1, thumb2
            // and thumb3.
            ctrls.ThrottleJoysticks[i] = Joystick(ctrls.transform, "Throttle" + (i + 1), i + 1);
            ctrls.ThrustJoysticks[i] = Joystick(ctrls.transform, "Thrust" + (i + 1), i + 1);
        }
        // The thrust-angle joystick drives no extra thumbs.
        ctrls.ThrustAngleJoystick = Joystick(ctrls.transform, "ThrustAngle");
        BuildCargoWeaponsControls(panel);
        // The engines drawer: a start button and ON/OFF lights per engine, 1 to 4.
        ModuleMechanicalCommonUI mech = (ModuleMechanicalCommonUI)panel.Modules[1];
        mech.EnginesButtons = new UIButtonMessage[4];
        mech.EnginesLightsON = new UISprite[4];
        mech.EnginesLightsOFF = new UISprite[4];
        for (int i = 0; i < 4; i++)
        {
            // Engine buttons have no target and an empty message name.
            mech.EnginesButtons[i] = Button(mech.transform, "Engine" + (i + 1) + "Button", "ENGINE " + (i + 1), null, "");
            mech.EnginesLightsON[i] = Child(mech.EnginesButtons[i].transform, "LightON").AddComponent<UISprite>();
            mech.EnginesLightsOFF[i] = Child(mech.EnginesButtons[i].transform, "LightOFF").AddComponent<UISprite>();
        }
        AddToggleHUDButton(mech);
        // The warnings: four message lines with their frames, two alarm sounds (stall, overspeed).
        WarningsDisplay warn = panel.WarnDisplay;
        warn.MessageLabels = new UILabel[4];
        warn.FrameSprites = new UISprite[4];
        for (int i = 0; i < 4; i++)
        {
            warn.MessageLabels[i] = Label(warn.transform, "WarningLabel" + (i + 1), "");
            warn.FrameSprites[i] = Child(warn.MessageLabels[i].transform, "Frame").AddComponent<UISprite>();
        }
        // Each clip is 4410 samples, mono, at 44100 Hz: 0.1 s long.
        warn.AlarmsClips = new[] { AudioClip.Create("AlarmStall", 4410, 1, 44100, false), AudioClip.Create("AlarmOverspeed", 4410, 1, 44100, false) };
        warn.AlarmsVolumes = new[] { 1f, 1f };
        warn.AlarmsPitches = new[] { 1f, 1f };
        // The height call-outs, in the order of their warnings (Minimums10 ... Minimums500).
        warn.Minimums = Array.ConvertAll(new[] { 10, 20, 30, 40, 50, 100, 200, 300, 400, 500 }, ft => AudioClip.Create("Minimums" + ft, 4410, 1, 44100, false));
        AddAircraftControls(ctrls);
        AddVehicleControls((ModuleVehicleUI)panel.Modules[6]);
        AddPanelControls(panel);
        BuildRefuelButton(panel);
        BuildAutoPilot((ModuleAutoPilotUI)panel.Modules[3]);
        foreach (ModuleGameUI module in panel.Modules)
        {
            // The modules are filled only after every call above has set its widgets, so Fill adds
            // just the fields still null.
            Fill(module);
        }
        Fill(panel.WarnDisplay);
        Fill(panel.MarkDisplay);
        Fill(panel.MsgDisplay);
        // The message's widgets sit in its container, which shows and hides them as one.
        foreach (Component w in new Component[] { panel.MsgDisplay.Title, panel.MsgDisplay.Msg, panel.MsgDisplay.Back, panel.MsgDisplay.Frame, panel.MsgDisplay.Shadow })
        {
            // Fill(panel.MsgDisplay) created these widgets under the display's own object; this
            // moves them under Container, so the move must come after that Fill.
            w.transform.parent = panel.MsgDisplay.Container.transform;
        }
        Fill(panel.PaningArea);
        Fill(panel);
        return panel;
    }

    // A joystick with its thumb (and a thumb per engine it drives), alone in a container named after it.
    private static AxJoystick Joystick(Transform parent, string name, int drivenThumbs = 0)
    {
        // Each joystick sits alone in its container: "Throttle2" gives Throttle2Container holding
        // Throttle2Joystick.
        GameObject container = Child(parent, name + "Container");
        AxJoystick joystick = Child(container.transform, name + "Joystick").AddComponent<AxJoystick>();
        joystick.thumb = Child(joystick.transform, "thumb").AddComponent<UISprite>().transform;
        joystick.drivenThumbs = new AxJoystick.DrivenThumb[drivenThumbs];
        for (int i = 0; i < drivenThumbs; i++)
        {
            joystick.drivenThumbs[i] = new AxJoystick.DrivenThumb { Trans = Child(joystick.transform, "thumb" + (i + 1)).AddComponent<UISprite>().transform };
        }
        // Depth 1, so a joystick or data object Fill creates inside gets filled once more, at
        // depth 2, and nothing deeper.
        FillObject(joystick, joystick.transform, 1);
        return joystick;
    }

    // A marker prefab: a sprite, and a label for the ones naming their target.
    private static GameObject MarkerWidget(string name, bool withLabel)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<UISprite>();
        if (withLabel)
        {
            Child(go.transform, "Label").AddComponent<UILabel>();
        }
        // Marked as a prefab, so the display copies these templates.
        return EngineLoop.MarkPrefab(go);
    }

    /// <summary>
    /// One builder for both menus, the generic type choosing the component. The buttons are
    /// prefixed with the menu name, e.g. "PauseMenuResume", and send to the UI root.
    /// </summary>
    private static T BuildPauseMenu<T>(Transform parent, string name, GameObject uiRoot, int rows) where T : MenuPauseMission
    {
        GameObject go = Child(parent, name, false);
        T menu = go.AddComponent<T>();
        menu.GeneralInfoLabel = Label(go.transform, "GeneralInfoLabel", "");
        menu.ProgressDescrLabels = new UILabel[rows];
        menu.ProgressValLabels = new UILabel[rows];
        for (int i = 0; i < rows; i++)
        {
            menu.ProgressDescrLabels[i] = Label(go.transform, "ProgressDescr" + (i + 1), "");
            menu.ProgressValLabels[i] = Label(go.transform, "ProgressVal" + (i + 1), "");
        }
        Button(go.transform, name + "Resume", "RESUME", uiRoot, "OnResume");
        Button(go.transform, name + "Restart", "RESTART", uiRoot, "OnRestart");
        Button(go.transform, name + "BackToMenu", "MENU", uiRoot, "OnBackToMenu");
        Fill(menu);
        return menu;
    }

    private static RewardedAdsOffer BuildRewardedOffer(Transform parent)
    {
        GameObject go = Child(parent, "RewardedAdsOffer", false);
        RewardedAdsOffer offer = go.AddComponent<RewardedAdsOffer>();
        // The watch button has no target and an empty message name.
        GameObject watch = TapTarget(go.transform, "WatchRewardedAdButton", null, "");
        Label(watch.transform, "Label", "WATCH A REWARDED VIDEO");
        offer.WatchButton = watch.GetComponent<UIButtonMessage>();
        offer.RewardLabel = Label(watch.transform, "RewardLabel", "");
        return offer;
    }
    #endregion

    #region Placeholders
    private static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // Inactive from the start, so Awake of components added later waits until Build activates
        // the root.
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        // A child active in itself still stays inactive while its root is.
        go.SetActive(active);
        go.transform.parent = parent;
        // Setting parent keeps the world position, so the local position is reset afterwards to
        // put the child on its parent.
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    private static UILabel Label(Transform parent, string name, string text)
    {
        UILabel label = Child(parent, name).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    // A tappable widget: collider, button and a message to its target.
    private static GameObject TapTarget(Transform parent, string name, GameObject target, string function)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        UIButtonMessage msg = go.AddComponent<UIButtonMessage>();
        // The same object gets a collider, a UIButton and a UIButtonMessage carrying the target
        // and function name.
        msg.target = target;
        msg.functionName = function;
        return go;
    }

    private static UIButtonMessage Button(Transform parent, string name, string text, GameObject target, string function)
    {
        GameObject go = TapTarget(parent, name, target, function);
        // Null text adds no label, as for the back button; an empty string still adds an empty
        // "Label".
        if (text != null)
        {
            Label(go.transform, "Label", text);
        }
        return go.GetComponent<UIButtonMessage>();
    }

    private static UICheckbox Checkbox(Transform parent, string name, string text, GameObject receiver, string function)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        UICheckbox box = go.AddComponent<UICheckbox>();
        box.eventReceiver = receiver;
        box.functionName = function;
        // Always adds a "Label" child, even for an empty text, which the mode buttons later find.
        Label(go.transform, "Label", text);
        return box;
    }

    private static UICheckbox Tab(Transform tabs, string name, string text, GameObject uiRoot)
    {
        // All tabs of a group share the same radio root and send "OnMenuTab".
        UICheckbox tab = Checkbox(tabs, name, text, uiRoot, "OnMenuTab");
        tab.radioButtonRoot = tabs;
        return tab;
    }

    // A slider 100 pixels wide, its bar starting at the left edge; steps 0 for any value.
    private static UISlider Slider(Transform parent, string name, GameObject receiver, string function, int steps)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>().size = new Vector3(100f, 10f, 1f);
        UISlider slider = go.AddComponent<UISlider>();
        Transform fg = Child(go.transform, "Foreground").transform;
        // Shifted by half the 100-pixel width, so the foreground starts at the left edge.
        fg.localPosition = new Vector3(-50f, 0f, 0f);
        fg.localScale = new Vector3(100f, 10f, 1f);
        slider.foreground = fg;
        slider.fullSize = new Vector2(100f, 10f);
        slider.numberOfSteps = steps;
        slider.eventReceiver = receiver;
        slider.functionName = function;
        return slider;
    }

    private static UIDraggablePanel ListPanel(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        // An NGUI clip range of 400 x 200 centred on the panel.
        go.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 400f, 200f);
        return go.AddComponent<UIDraggablePanel>();
    }

    // A briefing list item prefab: the item script with its widgets.
    private static GameObject ItemPrefab<T>(string name, Action<T> layout) where T : MonoBehaviour
    {
        GameObject go = new GameObject(name);
        // Inactive while the item is added, laid out and filled, so its Awake waits until the next
        // SetActive(true).
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        T item = go.AddComponent<T>();
        layout?.Invoke(item);
        Fill(item);
        go.SetActive(true);
        return EngineLoop.MarkPrefab(go);
    }

    private static Transform[] Dots(Transform parent, string name)
    {
        // Always five dots, named name1 to name5.
        Transform[] dots = new Transform[5];
        for (int i = 0; i < dots.Length; i++)
        {
            dots[i] = Child(parent, name + (i + 1)).transform;
        }
        return dots;
    }

    private static MeshFilter MeshObject(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.sharedMesh = new Mesh();
        // The material's shader is looked up by the object's name, e.g. "DomeMesh" or "WaterMesh".
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name)) { name = name };
        return mf;
    }

    private static Texture2D Blank(string name)
    {
        // A 1 x 1 texture carrying the given name.
        return new Texture2D(1, 1) { name = name };
    }

    /// <summary>
    /// Gives the fields a saved scene leaves set: blank strings, empty arrays and lists, data objects,
    /// and for each unset widget or object reference a plain child object named after the field (a
    /// placeholder material, texture or sound for asset references). References to the game's own
    /// scripts stay as set.
    /// </summary>
    internal static void Fill(Component c)
    {
        // Owner is the component's own transform, so every object Fill creates goes under the
        // component's object.
        FillObject(c, c.transform, 0);
    }

    private static void FillObject(object obj, Transform owner, int depth)
    {
        // Walks from the runtime type up to, but not including, MonoBehaviour or object, so fields
        // declared on Unity's own base classes are never touched.
        for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            // DeclaredOnly visits each field once, on the type that declares it, while the loop
            // climbs the base types.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // A field counts when it is public or marked SerializeField, is not NonSerialized
                // and is not readonly; static fields are excluded by the Instance flag.
                bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly;
                // Value types are never null, so ints, floats, vectors and enums are always left
                // as they are; only null references get a value.
                if (!serialized || f.GetValue(obj) != null)
                {
                    continue;
                }
                object value = Placeholder(f, owner, depth);
                if (value != null)
                {
                    // When Placeholder returns null the field stays null, e.g. a reference to one
                    // of the game's own scripts.
                    f.SetValue(obj, value);
                }
            }
        }
    }

    private static object Placeholder(FieldInfo f, Transform owner, int depth)
    {
        // The order of checks matters: strings, arrays and List<> come before the HideInInspector
        // check, so hidden fields still get empty collections but no objects.
        Type ft = f.FieldType;
        if (ft == typeof(string))
        {
            return "";
        }
        if (ft.IsArray)
        {
            // A zero-length array of the field's element type.
            return Array.CreateInstance(ft.GetElementType(), 0);
        }
        if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(ft);
        }
        if (f.IsDefined(typeof(HideInInspector), false))
        {
            return null;
        }
        if (ft == typeof(Material))
        {
            // The material is made from a shader looked up by the field's name.
            return new Material(Shader.Find(f.Name)) { name = f.Name };
        }
        if (ft == typeof(Texture2D) || ft == typeof(Texture))
        {
            return Blank(f.Name);
        }
        if (ft == typeof(AudioClip))
        {
            // A 0.1 s mono clip, the same format used for the warning sounds.
            return AudioClip.Create(f.Name, 4410, 1, 44100, false);
        }
        if (ft == typeof(GameObject))
        {
            // A child named after the field, under the owner.
            return Child(owner, f.Name);
        }
        if (ft == typeof(Transform))
        {
            return Child(owner, f.Name).transform;
        }
        Type widget = WidgetType(ft);
        if (widget != null)
        {
            GameObject go = Child(owner, f.Name);
            if (widget == typeof(UIButton))
            {
                // A UIButton also gets a BoxCollider on its object.
                go.AddComponent<BoxCollider>();
            }
            return go.AddComponent(widget);
        }
        // The game's own touch widgets (joysticks, drag areas) with their parts.
        if (depth < 2 && (ft == typeof(AxJoystick) || ft == typeof(AxFloatingJoystick) || ft == typeof(AxSimpleDrag)))
        {
            // Only below depth 2: a joystick found while filling at depth 1 is created and filled
            // at depth 2, and nothing within it gets created.
            Component w = Child(owner, f.Name).AddComponent(ft);
            AxJoystick joystick = w as AxJoystick;
            if (joystick != null)
            {
                // Each created joystick gets a "thumb" sprite child.
                joystick.thumb = Child(w.transform, "thumb").AddComponent<UISprite>().transform;
            }
            FillObject(w, w.transform, depth + 1);
            return w;
        }
        if (depth < 2 && ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
            && ft.GetConstructor(Type.EmptyTypes) != null)
        {
            // A serializable plain class with a parameterless constructor is created and filled at
            // the next depth, its children going under the same owner. Data at depth 0 fills its
            // own nested data at depth 1, while at depth 2 nested data stays null.
            object data = Activator.CreateInstance(ft);
            FillObject(data, owner, depth + 1);
            return data;
        }
        // Any other reference type, such as the game's own components, stays null.
        return null;
    }

    // Widget references get the NGUI widget (abstract ones a sprite) or a plain collider.
    private static Type WidgetType(Type ft)
    {
        if (ft == typeof(UIWidget))
        {
            // UIWidget fields get a UISprite.
            return typeof(UISprite);
        }
        Type[] widgets =
        {
            typeof(UILabel), typeof(UISprite), typeof(UICheckbox), typeof(UISlider), typeof(UIButton), typeof(UIButtonMessage),
            typeof(UIPanel), typeof(UIDraggablePanel), typeof(BoxCollider), typeof(TweenPosition), typeof(TweenColor),
            typeof(MeshFilter), typeof(MeshRenderer), typeof(Camera), typeof(Light),
        };
        // Only exact matches count: a field typed as a subclass of one of these types gets no
        // widget.
        return Array.IndexOf(widgets, ft) >= 0 ? ft : null;
    }
    #endregion
}
