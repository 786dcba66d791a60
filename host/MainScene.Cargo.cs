// The main scene's cargo and weapons part: the rounds the ammo manager knows, the game panel's aim controls, and the gunship, cargo aircraft, hook tilt-wing and their loads and targets that the cargo and gunship missions fly.
using System.Collections.Generic;
using UnityEngine;

public static partial class MainScene
{
    /// <summary>
    /// The cargo and weapons prefabs under the asset names MissionPrefabs gives them, and the cargo
    /// plane's entry in the vehicles' data (where its cargo bay's pivot is, for loads set in it).
    /// </summary>
    private static void RegisterCargoWeaponsPrefabs(MissionsManager mng)
    {
        Resources.Add("Aircraft/Gunship", BuildGunship());
        Resources.Add("Vehicles/TargetTruck", BuildTargetTruck());
        Resources.Add("Aircraft/CargoPlane", BuildCargoPlane());
        Resources.Add("Cargo/SupplyCrate", BuildSupplyCrate());
        Resources.Add("Aircraft/HookTiltwing", BuildHookTiltwing());
        Resources.Add("Cargo/SlingCrate", BuildSlingCrate());
        MissionsManager.VehiclePrepPrms prep = new MissionsManager.VehiclePrepPrms
        {
            NamePrefabData = "Aircraft/CargoPlane", Length = 8f, PivotAboveGnd = 1.325f, PivotCargoLocal = CargoPivot,
            CargoMaxLongitude = 1.5f, CargoMinLongitude = -2.5f,
        };
        FillObject(prep, mng.transform, 1);
        mng.VehiclesPrep = new List<MissionsManager.VehiclePrepPrms>(mng.VehiclesPrep ?? new MissionsManager.VehiclePrepPrms[0]) { prep }.ToArray();
    }

    /// <summary>
    /// M-03: the cargo plane cruising north 300 m up at 200 km/h with two supply crates in its bay,
    /// 600 m short of the runway, where they are to be dropped. M-04: the gunship cruising north
    /// 300 m up at 200 km/h, 900 m short of a truck parked on the runway. M-05: the hook tilt-wing
    /// on the runway, wings up, the sling crate 8 m to its right.
    /// </summary>
    private static List<Mission.MsObj> CargoWeaponsObjectsOf(string code)
    {
        if (code == "M-05")
        {
            return new List<Mission.MsObj>
            {
                MsObj(0, "HookTiltwing", new Vector3(0f, 1.325f, -300f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.VTOLInitialState, "1")),
                MsObj(1, "SlingCrate", new Vector3(8f, 0f, -300f), 0f),
            };
        }
        if (code == "M-03")
        {
            return new List<Mission.MsObj>
            {
                MsObj(0, "CargoPlane", new Vector3(0f, 300f, -600f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "200")),
                MsObj(1, "SupplyCrate", null, 0f, (Mission.MsTypeParam.SetInTransport, "0; 0.8; 0")),
                MsObj(2, "SupplyCrate", null, 0f, (Mission.MsTypeParam.SetInTransport, "0; -0.6; 0")),
            };
        }
        return new List<Mission.MsObj>
        {
            MsObj(0, "Gunship", new Vector3(0f, 300f, -900f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "200")),
            MsObj(1, "TargetTruck", new Vector3(0f, 1f, 0f), 0f),
        };
    }

    // Their gates: two beyond the runway, 300 m up (40 m up for the tilt-wing, along it).
    private static (int Id, char Kind, Vector3 Pos, float Scale)[] CargoWeaponsRouteOf(string code)
    {
        bool low = code == "M-05";
        return new[] { (1, 'N', new Vector3(0f, low ? 40f : 300f, low ? 0f : 1000f), 5f), (2, 'N', new Vector3(0f, low ? 40f : 300f, low ? 400f : 2000f), 5f) };
    }

    /// <summary>
    /// The hook tilt-wing: the tilt-wing with a plain cockpit, its proxy colliders (a resource, as
    /// the aircraft loads them) and a cargo hook under the fuselage: drum, hook, rope (a prefab whose
    /// tip is its first child) and the rope meshes.
    /// </summary>
    private static GameObject BuildHookTiltwing()
    {
        Prefabs.CabinProxy("HookTiltwing");

        GameObject go = Prefabs.BuildTiltWing("HookTiltwing");
        Transform t = go.transform;
        // A plain cockpit (a thrust and an engine lever for each engine) with the damage screen the game
        // panel shows.
        AircraftCockpit cockpit = go.AddComponent<AircraftCockpit>();
        cockpit.InitializationOrder = 40;
        cockpit.CockpitTransform = Prefabs.Child(t, "Cockpit", new Vector3(0f, 0.6f, 1f)).transform;
        cockpit.UIScreenDMGPrefabName = TrainerDMGScreen;
        cockpit.ScreensPivots = new Transform[0];
        cockpit.SlotsHUDs = new SlotHUD[0];
        cockpit.Sticks = new[] { Prefabs.Child(cockpit.CockpitTransform, "Stick", Vector3.zero).transform };
        AircraftPhysics.EnginePropFan[] engines = go.GetComponent<AircraftPhysics>().Engines;
        cockpit.ThrustLevers = System.Array.ConvertAll(engines, e => Prefabs.Child(cockpit.CockpitTransform, "ThrustLever", Vector3.zero).transform);
        cockpit.Pedals = new[] { Prefabs.Child(cockpit.CockpitTransform, "PedalL", Vector3.zero).transform, Prefabs.Child(cockpit.CockpitTransform, "PedalR", Vector3.zero).transform };
        cockpit.EngineButtonLevers = System.Array.ConvertAll(engines, e => Prefabs.Child(cockpit.CockpitTransform, "EngineLever", Vector3.zero).transform);
        Fill(cockpit);
        AddCargoHook(go);
        return go;
    }

    /// <summary>
    /// A tilt-wing's cargo hook under its fuselage: drum, hook, rope (a prefab whose tip is its
    /// first child) and the rope meshes, the rope hung from the hook tilt-wing's proxy colliders.
    /// </summary>
    public static CargoHook AddCargoHook(GameObject go)
    {
        VTOLPhysics phys = go.GetComponent<VTOLPhysics>();
        phys.ProxyCollidersName = "Proxies/HookTiltwing";
        Transform t = go.transform;
        GameObject rope = new GameObject("HookRope");
        rope.AddComponent<Rigidbody>().mass = 20f;
        Prefabs.Child(rope.transform, "RopeTip", new Vector3(0f, -1f, 0f));
        EngineLoop.MarkPrefab(rope);
        CargoHook hook = go.AddComponent<CargoHook>();
        hook.InitializationOrder = 50;
        hook.VTOLPhys = phys;
        hook.CamPivotHook = Prefabs.Child(t.Find("CamPivots"), "PivotHook", Vector3.zero).AddComponent<CamPivot>();
        hook.HookDrum = Prefabs.Child(t, "HookDrum", new Vector3(0f, -0.7f, 0f)).transform;
        hook.HookDrum.localEulerAngles = new Vector3(0f, 0f, -30f);
        hook.Hook = Prefabs.Child(t, "Hook", new Vector3(0f, -0.8f, 0f)).transform;
        hook.SectionProcRope = Prefabs.Child(t, "SectionProcRope", Vector3.zero).transform;
        hook.ProceduralRope = Prefabs.Child(t, "ProceduralRope", Vector3.zero).AddComponent<MeshFilter>();
        hook.ProceduralRope.gameObject.SetActive(false);
        hook.ClampProceduralRope = new Vector3(0.5f, -1f, 0.5f);
        hook.ProcRopesInHook = Prefabs.Child(hook.Hook, "RopesInHookMesh", Vector3.zero).AddComponent<MeshFilter>();
        hook.RopesInHook = Prefabs.Child(hook.Hook, "RopesInHook", Vector3.zero);
        hook.RopesInHook.SetActive(false);
        hook.LocatorsRopesInHook = Locators(hook.Hook, 0.2f);
        hook.RopePrefab = rope;
        hook.RopeAtachementPos = new Vector3(0f, -1f, 0f);
        hook.ExtendedHookYLocalPos = -2f;
        hook.InertiaTensorHooked = new Vector3(200f, 200f, 200f);
        Fill(hook);
        return hook;
    }

    // Four rope locators at the corners of a square of the given half side.
    private static Transform[] Locators(Transform parent, float half)
    {
        Transform[] locators = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            locators[i] = Prefabs.Child(parent, "RopeLocator" + i, new Vector3(i < 2 ? -half : half, 0f, i % 2 == 0 ? -half : half)).transform;
        }
        return locators;
    }

    /// <summary>
    /// A sling load: a 1.5 m crate of 100 kg with the hook's locator above it and four rope
    /// locators at its top corners.
    /// </summary>
    private static GameObject BuildSlingCrate()
    {
        GameObject go = Root("SlingCrate");
        go.layer = Useful.CargoItemsLayer;
        go.AddComponent<Rigidbody>().mass = 100f;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.75f, 0f);
        box.size = new Vector3(1.5f, 1.5f, 1.5f);
        CargoItem item = go.AddComponent<CargoItem>();
        item.HalfLength = 0.75f;
        item.HalfWidth = 0.75f;
        item.HookLocator = Prefabs.Child(go.transform, "HookLocator", new Vector3(0f, 2f, 0f)).transform;
        item.RopeLocators = Locators(go.transform, 0.7f);
        Fill(item);
        return go;
    }

    // The cargo bay's floor, in the plane: behind the wing, above the centre of mass.
    private static readonly Vector3 CargoPivot = new Vector3(0f, -0.2f, -0.5f);

    /// <summary>
    /// The cargo plane: the trainer airframe, its gear retractable, with a cargo bay (1.5 m ahead of
    /// the pivot to 2.5 m behind it, 1.2 m wide) that opens backward through its flat door ("FLAT
    /// DOOR", a misc button, clip "FlatOpen"): loads go out the back over a 1 m sill; below it the
    /// ramp ("RAMP", clip "RampOpen"); the person's walk-around interactions.
    /// </summary>
    private static GameObject BuildCargoPlane()
    {
        GameObject go = BuildTrainer();
        go.name = "CargoPlane";
        // The trainer's animation holds its gear's clip; the flat door's joins it.
        Animation anim = go.GetComponent<Animation>();
        anim.AddClip(new AnimationClip("FlatOpen", 1f), "FlatOpen");
        anim.AddClip(new AnimationClip("RampOpen", 1f), "RampOpen");
        Interior interior = go.AddComponent<Interior>();
        interior.DoorsOperations = new[]
        {
            new Interior.DoorOperation
            {
                TextLabel = "FLAT DOOR", AnimClipName = "FlatOpen", Door = Prefabs.Child(go.transform, "FlatDoor", new Vector3(0f, -0.2f, -3.5f)).transform,
                AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1,
            },
            new Interior.DoorOperation
            {
                TextLabel = "RAMP", AnimClipName = "RampOpen", Door = Prefabs.Child(go.transform, "Ramp", new Vector3(0f, -0.6f, -3.2f)).transform,
                AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1,
            },
        };
        Fill(interior);
        // On foot, the tail's door control works the ramp (RAMP) and the flat door (FLAT).
        Prefabs.AddAircraftInteract(go, interior, go.GetComponent<AircraftCockpit>(), 2f, 3f,
            Prefabs.InteractItem("CARGO_DOORS 1 0", PersonInteraction.TypeItem.Door, Prefabs.Child(go.transform, "CargoDoorsControl", new Vector3(-0.5f, 0.3f, -3.2f)).transform));
        CargoBay bay = go.AddComponent<CargoBay>();
        bay.Pivot = Prefabs.Child(go.transform, "CargoBayPivot", CargoPivot).transform;
        bay.DistFront = 1.5f;
        bay.DistBack = 2.5f;
        bay.LengthFlat = 1f;
        bay.LengthRamp = 0f;
        bay.Width = 1.2f;
        bay.Entry = CargoBay.Entrance.Back;
        bay.PhysSystem = go.GetComponent<AircraftPhysics>();
        bay.Interior = interior;
        Fill(bay);
        return go;
    }

    /// <summary>
    /// A supply crate (1 x 0.8 x 0.8 m) on a cargo parachute that opens as it leaves the
    /// bay (canopy container, clips "ParaDeploy" and "ParaDeflate").
    /// </summary>
    private static GameObject BuildSupplyCrate()
    {
        GameObject go = Root("SupplyCrate");
        go.layer = Useful.CargoItemsLayer;
        go.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 1f);
        Parachute chute = Prefabs.AddParachute(go, 1f);
        chute.HeightApplyForce = 6f;
        CargoItemParachute item = go.AddComponent<CargoItemParachute>();
        item.Parachute = chute;
        item.HalfLength = 0.5f;
        item.HalfWidth = 0.4f;
        item.CanBeAirdropped = true;
        Fill(item);
        return go;
    }

    /// <summary>
    /// The ammo manager's round types (25 mm and 35 mm armour piercing, 120 mm explosive) and what
    /// they hit: the ground, runways and water stop them, vehicles, aircraft and cargo are targets.
    /// </summary>
    private static void SetAmmoTypes(AmmoTargetsManager mng)
    {
        mng.AmmoTypes = new[]
        {
            Ammo(RoundType.Round25mmAPI, 10f, 0f, 0.5f, 2900f, 25f),
            Ammo(RoundType.Round35mmAPI, 20f, 0f, 1f, 2800f, 35f),
            Ammo(RoundType.Round120mmEX, 200f, 8f, 5f, 1800f, 120f),
        };
        mng.StationaryLayers = (1 << Useful.TerrainsLayer) | (1 << Useful.RunwayLayer) | (1 << Useful.WaterLayer);
        mng.MovableLayers = (1 << Useful.VehiclesLayer) | (1 << Useful.AircraftLayer) | (1 << Useful.CargoItemsLayer);
    }

    // Speed in km/h, radius in mm (AmmoData.Init converts both).
    private static AmmoData Ammo(RoundType type, float damage, float radius, float impulse, float speed, float calibre)
    {
        return new AmmoData
        {
            RoundType = type, Damage = damage, DamageRadius = radius, ImpartedBlastImpulse = impulse, Speed = speed,
            Length = calibre * 0.04f, Radius = calibre, BlastEffectRadius = Mathf.Max(1f, radius), BlastEffectTime = 0.2f,
        };
    }

    /// <summary>
    /// The aim-weapons module as the game panel's prefab holds it: the aim and autopilot groups with
    /// their switch, the zoom joystick (up zooms in), three fire buttons (held down to fire) with their
    /// ammo counts, and the line and orbit buttons. LinkTo aims them, and the paning area's drags,
    /// at the gunship's fire control. The cargo block's buttons (drop, transfer, hook out and in,
    /// hook on and off) go to the controllable with a cargo bay or hook; the aircraft controls get
    /// a VTOL's engine bars.
    /// </summary>
    private static void BuildCargoWeaponsControls(PanelGame panel)
    {
        Transform cargo = panel.UIBlocks[(int)PanelGame.UIBlock.TransferCargo].transform;
        Button(cargo, "CargoDropButton", "DROP", null, "OnReceiveCargoDropOrder");
        Button(cargo, "TransferCargoButton", "TRANSFER", null, "OnReceiveCargoTransferOrder");
        Button(cargo, "HookButton", "HOOK", null, "ExtendRetractHook");
        Button(cargo, "HookAttachButton", "ATTACH", null, "AttachDetachHook");
        // A VTOL's engines show as energy bars (the hook tilt-wing has two), one per engine up to 4.
        ModuleAircraftCtrlsUI ctrls = panel.GetModule<ModuleAircraftCtrlsUI>();
        if (ctrls.EngineBars == null)
        {
            ctrls.EngineBars = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                ctrls.EngineBars[i] = Child(ctrls.transform, "EngineBar" + (i + 1)).transform;
            }
        }

        panel.PaningArea.Receiver.CallbackFunction = "OnPaning";
        ModuleAimCtrlsUI module = panel.GetModule<ModuleAimCtrlsUI>();
        GameObject container = Child(module.transform, "AimContainer");
        module.UIContainers = new[] { container };
        module.AimCtrlsContainer = Child(container.transform, "AimCtrls");
        module.APCtrlsContainer = Child(container.transform, "APCtrls");
        Button(container.transform, "AimCtrlsSwitchButton", "AIM / AP", module.gameObject, "OnSwitchAimCtrls");
        Transform aim = module.AimCtrlsContainer.transform;
        module.ZoomCamJoystick = Joystick(aim, "ZoomCam");
        module.ZoomCamJoystick.xAxis = false;
        module.ZoomCamJoystick.resetOnRelease = AxJoystick.ResetOnRelease.None;
        module.ZoomCamJoystick.functionName = "ReceiveZoomInput";
        module.FireButtons = new UIButtonMessage[3];
        module.AmmoLabels = new UILabel[3];
        for (int i = 0; i < 3; i++)
        {
            module.FireButtons[i] = Button(aim, "Fire0" + (i + 1), "FIRE " + (i + 1), null, "ReceiveFire0" + (i + 1) + "Input");
            module.FireButtons[i].trigger = UIButtonMessage.Trigger.OnPress;
            module.AmmoLabels[i] = Label(module.FireButtons[i].transform, "Ammo0" + (i + 1), "");
        }
        module.SetLinearButton = Button(aim, "SetLinearButton", "LINE", null, "ReceiveSetLinearInput");
        module.SetOrbitButton = Button(aim, "SetOrbitButton", "ORBIT", null, "ReceiveSetOrbitInput");
        module.InLineLight = Child(module.SetLinearButton.transform, "InLineLight").AddComponent<UISprite>();
        module.InOrbitLight = Child(module.SetOrbitButton.transform, "InOrbitLight").AddComponent<UISprite>();
    }

    /// <summary>
    /// The gunship: the trainer airframe with its autopilot, a gatling turret on the left side under
    /// the fire control, and the aim camera under the fuselage (AirGunship views, the mode the
    /// game panel's GUNSHIP sub-mode selects with GunshipAim): down 80 to 10 degrees, 60 either side.
    /// </summary>
    private static GameObject BuildGunship()
    {
        GameObject go = BuildTrainer();
        go.name = "Gunship";
        FreeFlightScene.AddAutoPilot(go);
        Transform t = go.transform;
        CamPivot aimCam = Prefabs.Child(t.Find("CamPivots"), "PivotWeaponTop", new Vector3(-1.5f, -1f, 0f)).AddComponent<CamPivot>();
        aimCam.Flavo = CamPivot.Flavour.Weapon_Top;
        aimCam.Categ = CamPivot.Category.Undefined;
        aimCam.Group = CamPivot.Grouping.AirGunship;
        aimCam.IsAttached = true;
        aimCam.FieldOfView = 60f;

        Turret turret = Prefabs.Child(t, "Turret", new Vector3(-2f, 0f, 0f)).AddComponent<Turret>();
        turret.Base = Prefabs.Child(turret.transform, "Base", Vector3.zero).transform;
        turret.Barrel = Prefabs.Child(turret.Base, "Barrel", Vector3.zero).transform;
        turret.BaseMinTraverse = -90f;
        turret.BaseMaxTraverse = 90f;
        turret.BarrelMinElevation = -85f;
        turret.BaseAngularSpeed = 120f;
        turret.BarrelAngularSpeed = 120f;
        Gatling gun = turret.Barrel.gameObject.AddComponent<Gatling>();
        gun.Muzzle = Prefabs.Child(turret.Barrel, "Muzzle", new Vector3(0f, 0f, 1.5f)).transform;
        gun.Barrels = Prefabs.Child(turret.Barrel, "Barrels", Vector3.zero).transform;
        gun.RoundType = RoundType.Round25mmAPI;
        gun.MaxRange = 3000f;
        gun.RateOfFire = 20f;
        gun.Dispersion = 1f;
        gun.AmmoCount = 300;
        gun.SpinSpeed = 300f;
        gun.TimeBetweenSoundBursts = 0.5f;
        turret.Guns = new Gun[] { gun };
        Fill(gun);
        // No ammo belt model: no trail curves to blend.
        turret.AmmoCurves = new Turret.AmmoCurve[0];
        turret.SectionVectorsBarrel = new Vector3[0];
        turret.SectionVectorsPlatform = new Vector3[0];

        GunshipFireCtrl ctrl = go.AddComponent<GunshipFireCtrl>();
        ctrl.InitializationOrder = 50;
        ctrl.AimModes = new[]
        {
            new AimController.AimModeParams
            {
                Group = CamPivot.Grouping.AirGunship, SelectedByGroup = CamPivot.Grouping.GunshipAim,
                MinElevationAngle = -80f, MaxElevationAngle = -10f, DefaultElevationAngle = -30f,
                MinTraverseAngle = -60f, MaxTraverseAngle = 60f, DefaultTraverseAngle = 0f,
            },
        };
        ctrl.Turrets = new[] { turret };
        ctrl.AimPoint = AimPointOf(t, "AimPoint", AimPoint.TypeAim.Center);
        ctrl.TurretsAimPoints = new[] { AimPointOf(t, "GunAimPoint", AimPoint.TypeAim.Gun) };
        ctrl.OrbitMarker = AimPointOf(t, "OrbitMarker", AimPoint.TypeAim.Orbit);
        ctrl.OrbitParams = new APOrbitParams { InnerRadius = 600f, OuterRadius = 900f, GndDistMin = 300f, GndDistMax = 600f, SpeedLimit = 200f };
        ctrl.GunFwdTransition = new GunshipFireCtrl.GunForwardTransition { TurretNormal = turret, TurretForward = turret };
        Fill(ctrl);
        return go;
    }

    private static AimPoint AimPointOf(Transform parent, string name, AimPoint.TypeAim type)
    {
        AimPoint point = Prefabs.Child(parent, name, Vector3.zero).AddComponent<AimPoint>();
        point.TypeAimPoint = type;
        Fill(point);
        return point;
    }

    /// <summary>
    /// A gunship target: the 4x4 truck, whose body is wrecked after 50 damage of rounds.
    /// </summary>
    private static GameObject BuildTargetTruck()
    {
        GameObject go = Prefabs.BuildVehicle("TargetTruck");
        Damageable damageable = go.GetComponent<Damageable>();
        Damageable.WreckDetails full = new Damageable.WreckDetails
        {
            DamageType = Damageable.DamageType.Full,
            Damage = 100f,
            ProjectileDamageCanTake = 50f,
            ImpactMinSpeed = 30f,
            ImpactColliders = damageable.ParentColliders.GetComponentsInChildren<Collider>(true),
            PartMsgParam = Damageable.DamageMsgParam.the_body,
        };
        FillObject(full, go.transform, 1);
        damageable.WreckTypes = new[] { full };
        return go;
    }
}
