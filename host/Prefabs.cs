// Prefabs: the aircraft, tilt-wing and vehicle prefabs built in code (placeholder art: empty objects, blank meshes).
using System;
using UnityEngine;

/// <summary>
/// Each Build method returns an inactive root holding every component and child the scripts read, with
/// plausible numbers (a small propeller aircraft, a tilt-wing, a 4x4 truck). Like a prefab asset it is
/// not initialized: use it as a prefab (Resources.Add, Instantiate), or call Init on it and then
/// SetActive(true), as Mission does with its instances.
/// </summary>
public static partial class Prefabs
{
    /// <summary>
    /// A high-wing single-engine aircraft with fixed tricycle gear (1000 kg, 10 m span, 8 m long).
    /// At rest on its wheels its origin (the centre of mass) is GroundClearance above the ground.
    /// The flight model steers the velocity along an axis AngleOfAttackInFlight (3 deg) below the nose:
    /// it flies level with the nose 3 deg up and climbs with more; past TakeOffSpeed it rotates off the
    /// runway with 8 to 10 deg.
    /// </summary>
    public static GameObject BuildAircraft(string name)
    {
        GameObject root = Root(name, Useful.AircraftLayerName);
        AircraftPhysics phys = root.AddComponent<AircraftPhysics>();
        AddAircraft(root, phys, true);
        SetSmallAircraftNumbers(phys);
        return root;
    }

    /// <summary>
    /// A tilt-wing transport: wings and rotors turn from forward (0) to upward (-90 deg) with the thrust
    /// angle, and at full extension the rotors lift more than its weight.
    /// </summary>
    public static GameObject BuildTiltWing(string name)
    {
        GameObject root = Root(name, Useful.AircraftLayerName);
        TiltWingPhysics phys = root.AddComponent<TiltWingPhysics>();
        AddAircraft(root, phys, false);
        SetSmallAircraftNumbers(phys);
        phys.MaxSpeed = 500f;
        phys.TakeOffSpeed = 140f;
        phys.LandingSpeed = 130f;
        phys.StallSpeed = 110f;
        phys.FullLiftSpeed = 200f;
        phys.ApproachSpeed = 180f;
        phys.FlapsWarningSpeed = 250f;
        phys.VibrationsSpeed = 560f;
        phys.CriticalSpeed = 620f;
        phys.MaxThrustAcc = 4f;
        phys.MaxThrustAccFull = 11.2f;
        phys.BladesMaxExtension = 1.2f;
        phys.BladesMaxExtTiltForward = 0.6f;
        phys.BladesMaxExtUntilSpeed = 250f;
        phys.BladesFullyRetractAtSpeed = 400f;
        phys.VTOLThrustAngle = -90f;
        phys.ThrustHoverItemsAngle = -90f;
        phys.ThrustAngleSpeed = 20f;
        phys.ResponsiveAboveThrustAcc = 4f;
        phys.PropsInterlinked = true;
        // The span to the blade tips at full extension; the height with the wings up.
        phys.InfoWidth = 10.4f;
        phys.InfoHeight = 4.5f;

        // The wings (with the rotors on them) turn about a spanwise axle over the fuselage.
        Transform axle = Child(root.transform, "WingAxle", new Vector3(0f, 0.8f, 0.3f)).transform;
        phys.WingAxles = new Transform[] { axle };
        phys.ThrustHoverItems = new Transform[0];
        phys.BladesPositiveExt = new Transform[2];
        phys.BladesNegativeExt = new Transform[2];
        phys.Engines = new AircraftPhysics.EnginePropFan[2];
        for (int i = 0; i < 2; i++)
        {
            float side = i == 0 ? -1f : 1f;
            Transform hub = Child(axle, i == 0 ? "RotorL" : "RotorR", new Vector3(side * 4f, 0f, 1.2f)).transform;
            Transform bladePos = Child(hub, "BladePos", Vector3.zero).transform;
            Transform bladeNeg = Child(hub, "BladeNeg", Vector3.zero).transform;
            bladeNeg.localEulerAngles = new Vector3(0f, 0f, 180f);
            phys.BladesPositiveExt[i] = bladePos;
            phys.BladesNegativeExt[i] = bladeNeg;
            phys.Engines[i] = new AircraftPhysics.EnginePropFan
            {
                Trans = hub,
                SpinDir = i == 0 ? AircraftPhysics.EnginePropFan.Spin.CW : AircraftPhysics.EnginePropFan.Spin.CCW,
                Loc = i == 0 ? AircraftPhysics.EnginePropFan.Location.LeftWing : AircraftPhysics.EnginePropFan.Location.RightWing,
                Blades = new Transform[] { bladePos, bladeNeg }
            };
        }
        AddCabin(root);
        return root;
    }

    /// <summary>
    /// A cabin a person stands in (its floor and walls among the proxy colliders, CabinProxy) from 2.8 m
    /// behind the pivot to the cockpit 2.7 m ahead, under the wing, the tail cone raised over its back.
    /// </summary>
    public static void AddCabin(GameObject root)
    {
        Transform colliders = root.transform.Find("Colliders");
        colliders.Find("Fuselage").localPosition = new Vector3(0f, 0f, 3.4f);
        colliders.Find("Fuselage").GetComponent<BoxCollider>().size = new Vector3(1.2f, 1.4f, 1.4f);
        colliders.Find("TailCone").localPosition = new Vector3(0f, 1.1f, -2.25f);
    }

    /// <summary>
    /// The proxy colliders (resource "Proxies/" + name, as the aircraft loads them) of a cabin (AddCabin),
    /// for the person only: its floor 5 cm over the ground, its walls either side and at its back, the left
    /// one open at the 1.4 m cabin door, all clear of the aircraft's colliders.
    /// </summary>
    public static void CabinProxy(string name)
    {
        GameObject proxy = ProxyRoot(name);
        (string part, Vector3 pos, Vector3 size)[] cabin =
        {
            ("CabinFloor", new Vector3(0f, -1.325f, -0.1f), new Vector3(1.2f, 0.1f, 5.4f)), ("CabinWallR", new Vector3(0.6f, -0.35f, -0.1f), new Vector3(0.03f, 1.9f, 5.4f)),
            ("CabinWallLAft", new Vector3(-0.6f, -0.35f, -1.5f), new Vector3(0.03f, 1.9f, 2.6f)), ("CabinWallLFore", new Vector3(-0.6f, -0.35f, 1.9f), new Vector3(0.03f, 1.9f, 1.4f)),
            ("CabinWallAft", new Vector3(0f, -0.35f, -2.8f), new Vector3(1.2f, 1.9f, 0.03f)),
        };
        foreach ((string part, Vector3 pos, Vector3 size) in cabin)
        {
            GameObject wall = Child(proxy.transform, part, pos);
            wall.layer = LayerMask.NameToLayer(Useful.ProxyCollPersOnlyLayerName);
            wall.AddComponent<BoxCollider>().size = size;
        }
        proxy.SetActive(true);
        Resources.Add("Proxies/" + name, proxy);
    }

    // An aircraft's proxy colliders' root (kinematic, inactive until built), following its "Colliders".
    static GameObject ProxyRoot(string name)
    {
        GameObject proxy = Root("Proxy" + name, Useful.ProxyCollidersLayerName);
        Rigidbody body = proxy.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        ProxyColliders proxyColliders = proxy.AddComponent<ProxyColliders>();
        proxyColliders.NameMainLinkedTrans = "Colliders";
        MainScene.Fill(proxyColliders);
        return proxy;
    }

    /// <summary>
    /// A 4x4 truck (2500 kg, 2 m wide, 5 m long) with four driven wheels, the front pair steering. Its origin
    /// is on the ground under it, as free flight places vehicles on the tarmac (the wheels rest on it).
    /// </summary>
    public static GameObject BuildVehicle(string name)
    {
        GameObject root = Root(name, Useful.VehiclesLayerName);
        Rigidbody rigid = root.AddComponent<Rigidbody>();
        rigid.mass = 2500f;
        rigid.angularDrag = 0.05f;

        GameObject colliders = Child(root.transform, "Colliders", Vector3.zero);
        BoxCollider body = Child(colliders.transform, "Body", new Vector3(0f, 1.35f, 0f)).AddComponent<BoxCollider>();
        body.size = new Vector3(2f, 1.4f, 5f);

        VehiclePhysics phys = root.AddComponent<VehiclePhysics>();
        phys.InitializationOrder = 10;
        // One side front to back, then the other side front to back (VehiclePhysics works on halves,
        // steering each by its first wheel's angle).
        Vector3[] wheelPos =
        {
            new Vector3(-0.85f, 0.55f, 1.6f), new Vector3(-0.85f, 0.55f, -1.5f),
            new Vector3(0.85f, 0.55f, 1.6f), new Vector3(0.85f, 0.55f, -1.5f)
        };
        string[] wheelNames = { "WheelFL", "WheelRL", "WheelFR", "WheelRR" };
        phys.Wheels = new VehiclePhysics.WheelParams[4];
        for (int i = 0; i < 4; i++)
        {
            WheelCollider wc = Child(root.transform, wheelNames[i] + "Collider", wheelPos[i]).AddComponent<WheelCollider>();
            wc.radius = 0.4f;
            wc.suspensionDistance = 0.25f;
            wc.mass = 40f;
            wc.suspensionSpring = new JointSpring { spring = 60000f, damper = 6000f, targetPosition = 0.5f };
            Transform model = Child(root.transform, wheelNames[i], wheelPos[i]).transform;
            bool front = wheelPos[i].z > 0f;
            phys.Wheels[i] = new VehiclePhysics.WheelParams { Model = model, WCollider = wc, Steerable = front, Motor = true };
        }
        phys.FixedAxleLocalZ = -1.5f;
        phys.LimitSteerAngleWithSpeed = true;
        phys.MaxSpeed = 140f;
        phys.MaxAcceleration = 4f;
        phys.MaxDeceleration = 8f;
        phys.MaxSteerAngle = 35f;
        phys.AutoSpeedMin = 10f;
        phys.AutoSpeedMax = 140f;
        phys.InfoSpeed80PercentKMH = 112f;
        phys.SizeVehicle = new Vector3(2f, 2f, 5f);
        phys.GroundClearance = 0.3f;
        phys.CenterOfMass = Child(root.transform, "CenterOfMass", new Vector3(0f, 0.95f, 0f)).transform;
        // Per unit mass (x pitch, y yaw, z roll) of a 2 x 1.8 x 5 m box.
        phys.InertiaTensor = new Vector3(2.4f, 2.4f, 0.6f);
        phys.EngineClip = AudioClip.Create("EngineTruck", 4410, 1, 44100, false);
        phys.WarningEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "_Reserved_WarningsDisplay_" } };
        phys.ProxyCollidersName = "";

        Damageable damageable = root.AddComponent<Damageable>();
        damageable.ParentColliders = colliders.transform;
        damageable.DamageEventReceivers = new Useful.EventReceivers[0];
        damageable.WreckTypes = new Damageable.WreckDetails[0];

        VehicleUserInput input = root.AddComponent<VehicleUserInput>();
        input.InitializationOrder = 20;
        input.CamRabbit = Child(root.transform, "CamRabbit", new Vector3(0f, 2.35f, 6f)).transform;

        AddCamViews(root, CamPivot.Grouping.VehicleBase, new Vector3(0f, 2.05f, 0.3f));
        MeshObject(root.transform, "BodyMesh", new Vector3(2f, 1.4f, 5f), new Vector3(0f, 1.35f, 0f));
        AddVehicleParts(root);
        return root;
    }

    /// <summary>
    /// What Mission does with a fresh instance before switching it on: ExplicitInit on its
    /// ExplicitInitBehaviours in InitializationOrder. Call it on an inactive instance, never on a prefab.
    /// </summary>
    public static void Init(GameObject go)
    {
        ExplicitInitBehaviour[] all = go.GetComponents<ExplicitInitBehaviour>();
        Array.Sort(all, ExplicitInitBehaviour.ComparisonFunc);
        foreach (ExplicitInitBehaviour behaviour in all)
        {
            behaviour.ExplicitInit();
        }
    }

    // ---------- the aircraft's common parts ----------

    // noseProp: one engine with a propeller on the nose (else the caller gives the engines).
    static void AddAircraft(GameObject root, AircraftPhysics phys, bool noseProp)
    {
        Rigidbody rigid = root.AddComponent<Rigidbody>();
        rigid.mass = 1000f;
        // Static drag (AircraftPhysics caps it and works out the dynamic part).
        rigid.drag = 0.005f;
        rigid.angularDrag = 0.05f;
        // ExplicitInit reads the rigidbody; keep the physics ahead of the others.
        phys.InitializationOrder = 10;

        // Solid shapes on the aircraft layer, under the Damageable's parent of colliders.
        GameObject colliders = Child(root.transform, "Colliders", Vector3.zero);
        // The cabin, and a slimmer tail cone rising behind the main wheels: the tail clears the runway up to
        // about 16 deg nose up (a 1.4 m deep box the whole 8 m would touch from 10 deg).
        BoxCollider fuselage = Child(colliders.transform, "Fuselage", new Vector3(0f, 0f, 1.8f)).AddComponent<BoxCollider>();
        fuselage.size = new Vector3(1.2f, 1.4f, 4.6f);
        BoxCollider tailCone = Child(colliders.transform, "TailCone", new Vector3(0f, 0.15f, -2.25f)).AddComponent<BoxCollider>();
        tailCone.size = new Vector3(0.8f, 0.9f, 3.5f);
        BoxCollider wing = Child(colliders.transform, "Wing", new Vector3(0f, 0.8f, 0.3f)).AddComponent<BoxCollider>();
        wing.size = new Vector3(10f, 0.2f, 1.5f);
        BoxCollider tail = Child(colliders.transform, "Tailplane", new Vector3(0f, 0.4f, -3.6f)).AddComponent<BoxCollider>();
        tail.size = new Vector3(3.4f, 0.15f, 0.8f);

        phys.MainFuselageMeshes = new MeshFilter[]
        {
            MeshObject(root.transform, "FuselageMesh", new Vector3(1.2f, 1.4f, 8f), Vector3.zero),
            MeshObject(root.transform, "WingMesh", new Vector3(10f, 0.2f, 1.5f), new Vector3(0f, 0.8f, 0.3f))
        };

        // Fixed gear: nose wheel under the engine steers, mains just behind the centre of mass; no gear animation.
        float wheelY = -0.9f;
        WheelCollider nose = Wheel(root.transform, "NoseWheel", new Vector3(0f, wheelY, 3f));
        WheelCollider left = Wheel(root.transform, "MainWheelL", new Vector3(-1.2f, wheelY, -0.4f));
        WheelCollider right = Wheel(root.transform, "MainWheelR", new Vector3(1.2f, wheelY, -0.4f));
        phys.SteerableWheel = nose;
        phys.WheelsModels = new AircraftPhysics.GearWheelsModels[]
        {
            WheelModel(root.transform, nose, AircraftPhysics.GearWheelsModels.Longitudinal.Steer, AircraftPhysics.GearWheelsModels.Transversal.Center),
            WheelModel(root.transform, left, AircraftPhysics.GearWheelsModels.Longitudinal.Aft, AircraftPhysics.GearWheelsModels.Transversal.Left),
            WheelModel(root.transform, right, AircraftPhysics.GearWheelsModels.Longitudinal.Aft, AircraftPhysics.GearWheelsModels.Transversal.Right)
        };
        phys.GearParentObjects = new GameObject[0];
        phys.GearEventReceivers = new Useful.EventReceivers[0];
        phys.GearAnimClipName = "";
        phys.TireSkidCallbackFunction = "";
        phys.GroundRollCallbackFunction = "";
        // Brake torque (N m) against speed (km/h, converted by ExplicitInit).
        phys.GearSpeedBrakesEffect = new Vector2[] { new Vector2(0f, 1500f), new Vector2(100f, 900f) };
        // Nose wheel side grip: 1 standing, 0.4 from 100 km/h.
        phys.SideStiffnessSteerWheel = new Vector3(1f, 0.4f, 100f);

        if (noseProp)
        {
            // One engine with a two-bladed propeller.
            Transform prop = Child(root.transform, "Propeller", new Vector3(0f, 0f, 4.1f)).transform;
            Transform blade1 = Child(prop, "Blade1", Vector3.zero).transform;
            Transform blade2 = Child(prop, "Blade2", Vector3.zero).transform;
            blade2.localEulerAngles = new Vector3(0f, 0f, 180f);
            phys.Engines = new AircraftPhysics.EnginePropFan[]
            {
                new AircraftPhysics.EnginePropFan
                {
                    Trans = prop,
                    SpinDir = AircraftPhysics.EnginePropFan.Spin.CW,
                    Loc = AircraftPhysics.EnginePropFan.Location.Body,
                    Blades = new Transform[] { blade1, blade2 }
                }
            };
        }

        phys.ControlSurfaces = new AircraftPhysics.ControlSurface[]
        {
            Surface(root.transform, "AileronL", new Vector3(-4f, 0.8f, -0.3f), AircraftPhysics.ControlSurface.TypeSurf.Aileron, AircraftPhysics.ControlSurface.TypeAxis.X, 20f),
            Surface(root.transform, "AileronR", new Vector3(4f, 0.8f, -0.3f), AircraftPhysics.ControlSurface.TypeSurf.Aileron, AircraftPhysics.ControlSurface.TypeAxis.X, -20f),
            Surface(root.transform, "FlapL", new Vector3(-2f, 0.8f, -0.3f), AircraftPhysics.ControlSurface.TypeSurf.Flaps, AircraftPhysics.ControlSurface.TypeAxis.X, 30f),
            Surface(root.transform, "FlapR", new Vector3(2f, 0.8f, -0.3f), AircraftPhysics.ControlSurface.TypeSurf.Flaps, AircraftPhysics.ControlSurface.TypeAxis.X, 30f),
            Surface(root.transform, "Elevator", new Vector3(0f, 0.4f, -4f), AircraftPhysics.ControlSurface.TypeSurf.Elevator, AircraftPhysics.ControlSurface.TypeAxis.X, 25f),
            Surface(root.transform, "Rudder", new Vector3(0f, 1.2f, -4f), AircraftPhysics.ControlSurface.TypeSurf.Rudder, AircraftPhysics.ControlSurface.TypeAxis.Y, 25f)
        };

        // The game panel's warnings display takes this entry over (WarningsDisplay.LinkToWarningsSource).
        phys.WarningEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "_Reserved_WarningsDisplay_" } };
        phys.FXParticles = new AircraftPhysics.ParticlesGenerators[0];
        // Impact probes: left wing tip, nose (the centre one, IndexCenterLocCheckImpacts), right wing tip.
        phys.LocatorsCheckImpacts = new Vector4[]
        {
            new Vector4(-5f, 0.8f, 0.3f, 0.5f), new Vector4(0f, 0f, 4.2f, 0.8f), new Vector4(5f, 0.8f, 0.3f, 0.5f)
        };
        phys.IndexCenterLocCheckImpacts = 1;
        phys.ProxyCollidersName = "";

        Damageable damageable = root.AddComponent<Damageable>();
        damageable.ParentColliders = colliders.transform;
        // The flight model takes the damage (AircraftPhysics.OnApplyDamageEffect, on the aircraft itself).
        damageable.DamageEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "OnApplyDamageEffect" } };
        damageable.WreckTypes = new Damageable.WreckDetails[0];
        damageable.ColliderDimAfterDestroyed = new Vector3(1.2f, 1.4f, 8f);

        AircraftUserInput input = root.AddComponent<AircraftUserInput>();
        input.InitializationOrder = 20;

        // A 200 l tank: about 10 l/h at idle, 45 l/h at full throttle; 5 l/s from a ground station.
        AircraftFuelSystem fuel = root.AddComponent<AircraftFuelSystem>();
        fuel.InitializationOrder = 30;
        fuel.Capacity = 200f;
        fuel.ConsumptionRateMin = 0.003f;
        fuel.ConsumptionRateMax = 0.0125f;
        fuel.ConsRateMaxAltCoef = 0.8f;
        fuel.RefuelRateOnGnd = 5f;
        fuel.Intake = Child(root.transform, "FuelIntake", new Vector3(-0.6f, 0.9f, 0.3f)).transform;
        fuel.ProbeTip = Child(root.transform, "ProbeTip", new Vector3(0f, 0.9f, 2f)).transform;
        fuel.ProbeTip.gameObject.SetActive(false);
        fuel.ProbeAnimClipName = "";
        fuel.IntakeAnimClipName = "";

        AddCamViews(root, CamPivot.Grouping.AircraftDefault, new Vector3(-0.3f, 0.5f, 1f));
    }

    static void SetSmallAircraftNumbers(AircraftPhysics phys)
    {
        // Speeds in km/h, as authored (ExplicitInit turns them into m/s).
        phys.MaxSpeed = 260f;
        phys.TakeOffSpeed = 100f;
        phys.LandingSpeed = 95f;
        phys.StallSpeed = 80f;
        phys.StallRecoveryFallSpeed = 80f;
        phys.FullLiftSpeed = 140f;
        phys.ApproachSpeed = 130f;
        phys.FlapsWarningSpeed = 160f;
        phys.GearUpWarningSpeed = 300f;
        phys.GearDownLimitSpeed = 300f;
        phys.VibrationsSpeed = 300f;
        phys.CriticalSpeed = 340f;
        phys.GroundShakeSpeed = 200f;
        phys.MinTurnAutoSpeed = 15f;
        phys.MaxAltitude = 4000f;

        phys.IdxFlapsTakeOff = 1;
        phys.IdxFlapsLanding = 2;
        phys.IdxFlapsFull = 3;

        phys.MaxThrustAcc = 3.5f;
        phys.EngineIdleRPM = 700f;
        phys.EngineFullRPM = 2700f;
        phys.BladeAngleIdle = 10f;
        phys.BladeAngleForward = 30f;
        phys.BladeAngleReverse = 140f;
        phys.ReverserPercentage = 0.1f;

        // Per unit mass (x pitch, y yaw, z roll) of a light aircraft, scaled for the game's torques.
        phys.InertiaTensor = new Vector3(12f, 15f, 5f);
        phys.GearAddedDragFactor = 0.5f;
        phys.SpoilersEffect = 10f;
        phys.MaxSteerAngle = 30f;
        phys.ChangeSteerAngleRate = 60f;
        phys.GroundClearance = 1.325f;

        phys.InfoLength = 8f;
        phys.InfoWidth = 10f;
        phys.InfoHeight = 2.7f;
        phys.InfoTakeoffDist = 300f;
        phys.InfoLandingDist = 250f;
        phys.InfoSpeed80PercentKMH = 210f;
    }

    // ---------- pieces ----------

    static GameObject Root(string name, string layerName)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layerName);
        return go;
    }

    // Children take their parent's layer, as a prefab's parts do.
    public static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        go.layer = parent.gameObject.layer;
        go.transform.parent = parent;
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    // A text label child.
    public static UILabel Label(Transform parent, string name, string text)
    {
        UILabel label = Child(parent, name, Vector3.zero).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    // A blank mesh whose bounds are a box of the given size (mesh space).
    static MeshFilter MeshObject(Transform parent, string name, Vector3 size, Vector3 center)
    {
        GameObject go = Child(parent, name, Vector3.zero);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        mesh.name = name;
        Vector3 h = size * 0.5f;
        mesh.vertices = new Vector3[] { center - h, center + h };
        mf.sharedMesh = mesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        return mf;
    }

    static WheelCollider Wheel(Transform root, string name, Vector3 localPos)
    {
        WheelCollider wc = Child(root, name + "Collider", localPos).AddComponent<WheelCollider>();
        wc.radius = 0.3f;
        wc.suspensionDistance = 0.25f;
        wc.mass = 15f;
        wc.suspensionSpring = new JointSpring { spring = 30000f, damper = 3000f, targetPosition = 0.5f };
        return wc;
    }

    // A wheel model under a leg link at the collider's place, with its tire smoke.
    static AircraftPhysics.GearWheelsModels WheelModel(Transform root, WheelCollider wc, AircraftPhysics.GearWheelsModels.Longitudinal lon,
        AircraftPhysics.GearWheelsModels.Transversal tra)
    {
        string baseName = wc.gameObject.name.Replace("Collider", "");
        Transform link = Child(root, baseName + "Leg", wc.transform.localPosition).transform;
        Transform model = Child(link, baseName, Vector3.zero).transform;
        ParticleSystem smoke = Child(link, baseName + "Smoke", new Vector3(0f, -wc.radius, 0f)).AddComponent<ParticleSystem>();
        return new AircraftPhysics.GearWheelsModels
        {
            Trans = new Transform[] { model },
            Radius = wc.radius,
            LongitudinalPos = lon,
            TransversalPos = tra,
            SuspensionType = AircraftPhysics.GearWheelsModels.Suspension.Axial,
            TiresSmoke = smoke
        };
    }

    static AircraftPhysics.ControlSurface Surface(Transform root, string name, Vector3 localPos, AircraftPhysics.ControlSurface.TypeSurf surf,
        AircraftPhysics.ControlSurface.TypeAxis axis, float angle)
    {
        return new AircraftPhysics.ControlSurface
        {
            Surface = surf,
            Trans = Child(root, name, localPos).transform,
            Axis = axis,
            Angle = angle
        };
    }

    // An outside follow view, a forward view and a seat view, all in the given group.
    static void AddCamViews(GameObject root, CamPivot.Grouping group, Vector3 seat)
    {
        CamViews views = root.AddComponent<CamViews>();
        views.NearObjects = new GameObject[0];
        GameObject pivots = Child(root.transform, "CamPivots", Vector3.zero);
        Pivot(pivots.transform, "Exterior", new Vector3(0f, 1f, 0f), CamPivot.Flavour.Exterior, CamPivot.Category.Floating, group, 18f, 4f);
        Pivot(pivots.transform, "ForwardFloating", new Vector3(0f, 1.5f, 0f), CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, group, 25f, 6f);
        CamPivot cockpit = Pivot(pivots.transform, "Cockpit", seat, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, group, 0f, 0f);
        cockpit.IsAttached = true;
        cockpit.FieldOfView = 70f;
    }

    static CamPivot Pivot(Transform parent, string name, Vector3 localPos, CamPivot.Flavour flavour, CamPivot.Category categ,
        CamPivot.Grouping group, float distance, float height)
    {
        CamPivot pivot = Child(parent, "Pivot" + name, localPos).AddComponent<CamPivot>();
        pivot.Flavo = flavour;
        pivot.Categ = categ;
        pivot.Group = group;
        pivot.PrmDistance = distance;
        pivot.PrmHeight = height;
        return pivot;
    }
}
