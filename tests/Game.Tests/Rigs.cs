// Test rigs: the scene objects the camera and cockpit tests need, wired as the game's scene and prefabs wire them.
using System.Collections.Generic;
using UnityEngine;

public static class Rigs
{
    /// <summary>
    /// A ground vehicle's physics as FollowCams and CamViews read it (type and speed only).
    /// </summary>
    public class RigVehicle : PhysSystem
    {
        public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Vehicle; } }
        public override Vector3 Dimensions { get { return new Vector3(2f, 2f, 4f); } }
        public override void ExplicitInit() { initialized = true; }
    }

    /// <summary>
    /// The sound manager and the main camera with FollowCams (its near camera, audio listener and
    /// RealDTUpdate), with the given camera order; SetFlavours runs as MenuSettings runs it at start.
    /// </summary>
    public static FollowCams MainCamera(params CamPivot.Flavour[] order)
    {
        Useful.UseTouchControls = false;
        new GameObject("SFX").AddComponent<CommonSFXManager>();

        GameObject go = new GameObject("Main Camera");
        go.SetActive(false);
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        go.AddComponent<RealDTUpdate>();
        FollowCams cams = go.AddComponent<FollowCams>();
        GameObject near = new GameObject("Near Camera");
        near.transform.parent = go.transform;
        cams.NearCamera = near.AddComponent<Camera>();
        cams.AudioListener = go.AddComponent<AudioListener>();
        cams.CamFlavours = new CamPivot.Flavour[order.Length];
        cams.CamPosReceivers = new List<Useful.EventReceivers>();
        cams.RepositionObjects = new List<Transform>();
        cams.RepositionParticles = new List<ParticleSystem>();
        cams.RepositionReceivers = new List<Useful.EventReceivers>();
        go.SetActive(true);

        int[] vals = new int[order.Length];
        for (int i = 0; i < order.Length; i++)
            vals[i] = (int)order[i];
        cams.SetFlavours(vals, true);
        return cams;
    }

    public static CamPivot AddPivot(GameObject owner, CamPivot.Flavour flavour, CamPivot.Category categ,
                                    CamPivot.Grouping group, Vector3 localPos, bool attached = false)
    {
        GameObject go = new GameObject("Pivot " + flavour);
        go.transform.parent = owner.transform;
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.identity;
        CamPivot pivot = go.AddComponent<CamPivot>();
        pivot.Flavo = flavour;
        pivot.Categ = categ;
        pivot.Group = group;
        pivot.IsAttached = attached;
        return pivot;
    }

    /// <summary>
    /// A vehicle with four views of the vehicle group: floating, attached, cockpit and orbit.
    /// </summary>
    public static CamViews Vehicle()
    {
        GameObject go = new GameObject("Vehicle");
        go.AddComponent<RigVehicle>();
        CamViews views = go.AddComponent<CamViews>();
        views.NearObjects = new GameObject[0];
        AddPivot(go, CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, CamPivot.Grouping.VehicleBase, new Vector3(0f, 1f, 0f));
        AddPivot(go, CamPivot.Flavour.Forward_Attached, CamPivot.Category.Undefined, CamPivot.Grouping.VehicleBase, new Vector3(0f, 1.5f, 3f), true);
        AddPivot(go, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, CamPivot.Grouping.VehicleBase, new Vector3(-0.4f, 1.2f, 0.5f));
        AddPivot(go, CamPivot.Flavour.Free_Orbit, CamPivot.Category.Cinematic, CamPivot.Grouping.VehicleBase, new Vector3(0f, 1f, 0f));
        return views;
    }

    static T Child<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The UI manager as far as the game panel needs it (the click sound): only its Awake runs.
    /// </summary>
    public static UIManager UIManagerAwake()
    {
        GameObject go = new GameObject("UI Manager");
        go.SetActive(false);
        UIManager manager = go.AddComponent<UIManager>();
        manager.MenusPanel = Child<PanelMenus>(go.transform, "Menus Panel");
        manager.MenusPanel.Root = Child<UIRoot>(go.transform, "UI Root");
        manager.enabled = false;    // Start would boot the whole menu
        go.SetActive(true);
        return manager;
    }

    /// <summary>
    /// The in-game HUD panel with its displays and the given modules, after its one-time init.
    /// </summary>
    public static PanelGame GamePanel(params ModuleGameUI[] modules)
    {
        if (Useful.UseUIManager == null)
            UIManagerAwake();

        UIRoot root = new GameObject("Game UI Root").AddComponent<UIRoot>();
        GameObject go = new GameObject("Game Panel");
        go.transform.parent = root.transform;
        PanelGame panel = go.AddComponent<PanelGunshipGame>();
        panel.Root = root;
        foreach (ModuleGameUI module in modules)
            module.transform.parent = go.transform;
        panel.AnchorLeft = new GameObject("Anchor Left").transform;
        panel.AnchorRight = new GameObject("Anchor Right").transform;
        panel.AnchoredBottomItems = new Transform[0];
        panel.Modules = modules;

        WarningsDisplay warn = Child<WarningsDisplay>(go.transform, "Warnings");
        warn.MessageLabels = new UILabel[0];
        warn.FrameSprites = new UISprite[0];
        warn.AlarmsClips = new AudioClip[0];
        panel.WarnDisplay = warn;

        MarkersDisplay markers = Child<MarkersDisplay>(go.transform, "Markers");
        GameObject container = new GameObject("Markers Container");
        container.transform.parent = markers.transform;
        container.SetActive(false);
        markers.ParentMarkers = container.transform;
        markers.ColorsRelation = new Color[] { Color.white, Color.red, Color.green, Color.blue };
        markers.PrefabsTargetTypes = new GameObject[4];
        for (int i = 1; i < 4; i++)
        {
            GameObject prefab = new GameObject("Marker " + (AimPoint.TypeAim)i);
            prefab.AddComponent<UISprite>();
            markers.PrefabsTargetTypes[i] = EngineLoop.MarkPrefab(prefab);
        }
        panel.MarkDisplay = markers;

        MessageDisplay msg = Child<MessageDisplay>(go.transform, "Messages");
        msg.Back = Child<UISprite>(msg.transform, "Back");
        panel.MsgDisplay = msg;

        panel.CamLabel = Child<UILabel>(go.transform, "Cam Label");
        panel.FPSLabel = Child<UILabel>(go.transform, "FPS Label");
        panel.PaningArea = Child<AxSimpleDrag>(go.transform, "Paning Area");
        panel.PaningArea.Receiver.CallbackFunction = "OnPaning";
        // The markers follow the camera as the scene wires them: a camera-position receiver.
        if (Useful.UseFollowCams != null)
            Useful.UseFollowCams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved, markers.gameObject, "UpdateOnCameraMoved");

        panel.OneTimeInit();
        return panel;
    }

    /// <summary>
    /// The main scene (world services, camera, missions, UI), alive and started.
    /// </summary>
    public static UIManager World()
    {
        UIManager ui = MainScene.Build();
        EngineLoop.Frames(2);
        return ui;
    }

    static Transform Part(Transform parent, string name, Vector3 localPos)
    {
        return CargoRigs.Child(parent, name, localPos).transform;
    }

    /// <summary>
    /// An inactive aircraft: body and flight physics (flaps in two steps); activate it, then SetInFlight.
    /// </summary>
    static GameObject AircraftBody(string name, out AircraftPhysics phys)
    {
        GameObject go = CargoRigs.Inactive(name);
        go.layer = Useful.AircraftLayer;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 5000f;
        body.useGravity = false;
        CargoRigs.Add<Damageable>(go);
        phys = CargoRigs.Add<AircraftPhysics>(go);
        phys.InfoPrefabName = name;
        phys.MaxSpeed = 300f;
        phys.EngineIdleRPM = 600f;
        phys.EngineFullRPM = 1200f;
        phys.IdxFlapsFull = 2;
        phys.FlapsWarningSpeed = 1000f;
        phys.SideStiffnessSteerWheel = new Vector3(1f, 1f, 50f);
        return go;
    }

    /// <summary>
    /// An aircraft in flight with a 3-D cockpit: stick, pedals, thrust, gear, brakes and flaps
    /// levers, a HUD on a folding inside slot, one screen slot whose presets (Inside: "Screens/A",
    /// then "Screens/B") its missions-manager entry names, and two views: floating outside and the
    /// captain's seat (HUD inside). Needs World(); the cockpit is initialized as its mission does.
    /// </summary>
    public static AircraftCockpit CockpitAircraft(out CamViews views)
    {
        const string name = "CockpitAircraft";
        foreach (string screen in new[] { "Screens/A", "Screens/B" })
        {
            GameObject prefab = new GameObject(screen);
            prefab.AddComponent<ScreenCockpit>();
            Resources.Add(screen, prefab);
        }
        MissionsManager mng = Useful.UseMissionsMng;
        List<MissionsManager.VehiclePrepPrms> preps = new List<MissionsManager.VehiclePrepPrms>(mng.VehiclesPrep ?? new MissionsManager.VehiclePrepPrms[0]);
        MissionsManager.VehiclePrepPrms prep = new MissionsManager.VehiclePrepPrms();
        CargoRigs.Serialized(prep, 0);
        prep.NamePrefabData = name;
        prep.ScreensPresets = new[]
        {
            new Cockpit.ScreensPreset { PivotType = Cockpit.HUDPivot.Inside, ScreensPrefabsNames = new[] { "Screens/A" } },
            new Cockpit.ScreensPreset { PivotType = Cockpit.HUDPivot.Inside, ScreensPrefabsNames = new[] { "Screens/B" } },
        };
        preps.Add(prep);
        mng.VehiclesPrep = preps.ToArray();

        AircraftPhysics phys;
        GameObject go = AircraftBody(name, out phys);
        views = CargoRigs.Add<CamViews>(go);
        Transform t = go.transform;
        AddPivot(go, CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, CamPivot.Grouping.AircraftDefault, Vector3.zero);
        CamPivot seat = AddPivot(go, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, CamPivot.Grouping.AircraftDefault, new Vector3(-0.4f, 1f, 3f));
        seat.HUDType = Cockpit.HUDPivot.Inside;

        AircraftCockpit cockpit = CargoRigs.Add<AircraftCockpit>(go);
        cockpit.CockpitTransform = Part(t, "Cockpit", new Vector3(0f, 1f, 3f));
        Transform c = cockpit.CockpitTransform;
        cockpit.ScreensPivots = new[] { Part(c, "ScreenSlot", new Vector3(0f, 0f, 0.6f)) };
        cockpit.Sticks = new[] { Part(c, "Stick", new Vector3(0f, -0.3f, 0.3f)) };
        cockpit.Pedals = new[] { Part(c, "PedalL", new Vector3(-0.2f, -0.6f, 0.7f)), Part(c, "PedalR", new Vector3(0.2f, -0.6f, 0.7f)) };
        cockpit.ThrustLevers = new[] { Part(c, "Thrust", new Vector3(0.3f, -0.2f, 0.4f)) };
        cockpit.GearLever = Part(c, "Gear", new Vector3(-0.3f, -0.1f, 0.5f));
        cockpit.GearDownLight = Part(c, "GearDown", Vector3.zero).gameObject.AddComponent<UISprite>();
        cockpit.GearUnlockLight = Part(c, "GearUnlock", Vector3.zero).gameObject.AddComponent<UISprite>();
        cockpit.BrakesLever = Part(c, "Brakes", new Vector3(0.4f, -0.2f, 0.4f));
        cockpit.FlapsLever = Part(c, "Flaps", new Vector3(0.35f, -0.2f, 0.4f));
        cockpit.FlapsNoneAngleX = 0f;
        cockpit.FlapsFullAngleX = 40f;
        cockpit.LeversAngSpeed = 60f;
        cockpit.HUDsAngSpeed = 90f;

        HeadsUpDisplay hud = CargoRigs.Add<HeadsUpDisplay>(Part(t, "HUD", Vector3.zero).gameObject);
        hud.IsAircraftComponent = false;
        hud.HUDContainer = Part(c, "HUDContainer", Vector3.zero).gameObject;
        Transform h = hud.HUDContainer.transform;
        foreach (string label in new[] { "SpeedLabel", "SpeedTape", "AltLabel", "AltTape", "GyroTape", "GyroFivePlus", "GyroFiveMinus" })
        {
            UILabel l = Part(h, label, Vector3.zero).gameObject.AddComponent<UILabel>();
            l.text = "|";
            typeof(HeadsUpDisplay).GetField(label).SetValue(hud, l);
        }
        hud.CompassPanel = Part(h, "Compass", Vector3.zero).gameObject.AddComponent<UIPanel>();
        cockpit.HUD = hud;
        SlotHUD slot = new SlotHUD();
        slot.TypePivot = Cockpit.HUDPivot.Inside;
        slot.Pivot = Part(c, "HUDSlotInside", new Vector3(0f, 0.3f, 0.5f));
        slot.RetractedAngleX = 90f;
        cockpit.SlotsHUDs = new[] { slot };

        go.SetActive(true);
        phys.SetInFlight(new Vector3(0f, 600f, 0f), Vector3.zero, 200f);
        cockpit.ExplicitInit();
        return cockpit;
    }
}
