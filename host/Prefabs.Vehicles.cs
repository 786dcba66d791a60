// Prefabs: the vehicles' common parts, the trailer, the amphibious vehicle, the person, the aircraft with a door and the tilt-wing showcase.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Prefabs
{
    /// <summary>
    /// What every vehicle carries besides its physics: a 100 l tank, a cab with its needles, shifter
    /// and hand brake, no doors to work, a headlight, a trailer coupling behind the rear bumper, and
    /// its walk-around interactions: the driving controls at the driver's door (looked at within
    /// 0.8 m, from outside) and an exit on each side (left first) facing the vehicle.
    /// </summary>
    static void AddVehicleParts(GameObject root)
    {
        FuelSystem fuel = Saved(root.AddComponent<FuelSystem>());
        fuel.InitializationOrder = 30;
        fuel.Capacity = 100f;
        fuel.ConsumptionRateMin = 0.001f;
        fuel.ConsumptionRateMax = 0.01f;
        fuel.RefuelRateOnGnd = 5f;
        fuel.Intake = Child(root.transform, "FuelIntake", new Vector3(1f, 1.2f, -1f)).transform;

        Interior interior = Saved(root.AddComponent<Interior>());
        VehicleCockpit cockpit = Saved(root.AddComponent<VehicleCockpit>());
        cockpit.InitializationOrder = 40;
        Transform cab = Child(root.transform, "Cab", new Vector3(-0.4f, 1.45f, 1f)).transform;
        cockpit.CockpitTransform = cab;
        cockpit.SteeringWheel = Child(cab, "SteeringWheel", new Vector3(0f, 0f, 0.4f)).transform;
        cockpit.ThrottlePedal = Child(cab, "ThrottlePedal", new Vector3(0.15f, -0.6f, 0.7f)).transform;
        cockpit.BrakesPedal = Child(cab, "BrakesPedal", new Vector3(-0.1f, -0.6f, 0.7f)).transform;
        cockpit.GearShifterLever = Child(cab, "GearShifterLever", new Vector3(0.4f, -0.3f, 0.2f)).transform;
        cockpit.HandBrakeLever = Child(cab, "HandBrakeLever", new Vector3(0.5f, -0.3f, 0f)).transform;
        cockpit.RPMNeedle = Child(cab, "RPMNeedle", new Vector3(-0.1f, 0.1f, 0.6f)).transform;
        cockpit.SpeedNeedle = Child(cab, "SpeedNeedle", new Vector3(0.1f, 0.1f, 0.6f)).transform;
        cockpit.FuelNeedle = Child(cab, "FuelNeedle", new Vector3(0.25f, 0.1f, 0.6f)).transform;

        ObjectLights lights = Saved(root.AddComponent<ObjectLights>());
        lights.LightSource = Child(root.transform, "Headlight", new Vector3(0f, 1.25f, 2.5f)).AddComponent<Light>();
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(40f, 1f) };
        lights.BulbsParticles = Child(root.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        lights.Bulbs = new[] { new ObjectLights.BulbLight { Location = new Vector3(0f, 1.25f, 2.5f) } };

        TrailerCoupling coupling = root.AddComponent<TrailerCoupling>();
        coupling.PivotCoupling = Child(root.transform, "PivotCoupling", new Vector3(0f, 1.05f, -2.8f)).transform;
        coupling.Vehicle = root.GetComponent<VehiclePhysics>();
        // The damage events reach the coupling, as the prefab lists it.
        Useful.EventReceivers receiver = new Useful.EventReceivers();
        receiver.SetObjectAndFunc(root, "OnApplyDamageEffect");
        root.GetComponent<Damageable>().DamageEventReceivers = new[] { receiver };

        PersonVehicleInteract interact = Saved(root.AddComponent<PersonVehicleInteract>());
        interact.Interior = interior;
        interact.Cockpit = cockpit;
        Transform left = Child(root.transform, "ExitLeft", new Vector3(-2f, 0.05f, 0.5f)).transform;
        left.localEulerAngles = new Vector3(0f, 90f, 0f);
        Transform right = Child(root.transform, "ExitRight", new Vector3(2f, 0.05f, 0.5f)).transform;
        right.localEulerAngles = new Vector3(0f, -90f, 0f);
        interact.ExitLocations = new[] { left, right };
        interact.Items = new[]
        {
            new PersonInteraction.InteractiveItem { Params = "DRIVING_CONTROLS", ItemType = PersonInteraction.TypeItem.VehicleControls, AreaType = PersonInteraction.TypeArea.Outside,
                Container = Child(root.transform, "DriverDoor", new Vector3(-0.9f, 1.25f, 0.5f)).transform, Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) } },
        };
    }

    /// <summary>
    /// A 1000 kg centre-axle platform trailer, its origin on the ground: its coupling pivot 2.6 m
    /// ahead of the origin at the truck's pivot height, a body box behind it and a folding leg
    /// whose foot steadies the front while unhitched.
    /// </summary>
    public static GameObject BuildTrailer(string name)
    {
        GameObject root = Root(name, Useful.VehiclesLayerName);
        Rigidbody rigid = root.AddComponent<Rigidbody>();
        rigid.mass = 1000f;
        rigid.angularDrag = 0.05f;
        TrailerPhysics trailer = Saved(root.AddComponent<TrailerPhysics>());
        trailer.PivotCoupling = Child(root.transform, "PivotCoupling", new Vector3(0f, 1.05f, 2.6f)).transform;
        Child(root.transform, "Body", new Vector3(0f, 1.35f, -0.5f)).AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
        trailer.Legs = Child(root.transform, "Legs", new Vector3(0f, 0.85f, 1.9f)).transform;
        BoxCollider foot = Child(trailer.Legs, "Foot", new Vector3(0f, -0.475f, 0f)).AddComponent<BoxCollider>();
        foot.size = new Vector3(0.3f, 0.65f, 0.3f);
        trailer.SupportColliders = new Collider[] { foot };
        trailer.Wheels = new VehiclePhysics.WheelParams[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 pos = new Vector3(i == 0 ? -0.85f : 0.85f, 0.55f, -1.5f);
            WheelCollider wc = Child(root.transform, "WheelCollider" + i, pos).AddComponent<WheelCollider>();
            wc.radius = 0.4f;
            wc.suspensionDistance = 0.25f;
            wc.mass = 40f;
            wc.suspensionSpring = new JointSpring { spring = 30000f, damper = 3000f, targetPosition = 0.5f };
            trailer.Wheels[i] = new VehiclePhysics.WheelParams { Model = Child(root.transform, "Wheel" + i, pos).transform, WCollider = wc };
        }
        trailer.SizeTrailer = new Vector3(2f, 1.5f, 5f);
        trailer.CenterOfMass = Child(root.transform, "CenterOfMass", new Vector3(0f, 1.05f, -1.5f)).transform;
        trailer.InertiaTensor = new Vector3(2.2f, 2.4f, 0.7f);
        trailer.BulbsParticles = Child(root.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        trailer.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Location = new Vector3(-0.9f, 1.45f, -2.5f), Size = 0.2f },
            new ObjectLights.BulbLight { Location = new Vector3(0.9f, 1.45f, -2.5f), Size = 0.2f },
        };
        return root;
    }

    /// <summary>
    /// The 4x4 made amphibious, its mass in tonnes (2.5) as Floatable's unit water density counts
    /// it: one float box the size of its body (14 m3), a propeller and a rudder at the stern.
    /// </summary>
    public static GameObject BuildAmphibious(string name)
    {
        GameObject root = BuildVehicle(name);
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
        VehicleAmphibious amphibious = Saved(root.AddComponent<VehicleAmphibious>());
        Transform floatBox = Child(root.transform, "Float", new Vector3(0f, 1.35f, 0f)).transform;
        floatBox.localScale = new Vector3(2f, 1.4f, 5f);
        amphibious.Floaters = new[] { new Floatable.Floater { Trans = floatBox, DamageType = Damageable.DamageType.Full } };
        amphibious.ThrusterLocalPos = new Vector3(0f, 0.65f, -2.5f);
        amphibious.WaterDevices = new[]
        {
            new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Propeller, Trans = Child(root.transform, "Propeller", new Vector3(0f, 0.65f, -2.5f)).transform, Fraction = 1f, Param = 1f },
            new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Rudder, Trans = Child(root.transform, "Rudder", new Vector3(0f, 0.65f, -2.6f)).transform, Fraction = 10f },
        };
        amphibious.WaterMask = null;
        amphibious.WaterlineMask = null;
        // On the water: about 10 km/h at full thrust (its 4 m/s2 against a drag of 64 m/s2 at 40 km/h,
        // past which the water does damage), turning at about 17 deg/s.
        amphibious.MaxHSpeed = 40f;
        amphibious.MaxHDeceleration = 64f;
        amphibious.ViscousEffect = 5f;
        return root;
    }

    /// <summary>
    /// A person (80 kg, its origin at the feet): walking physics that is let out of a vehicle only
    /// clear of structures, aircraft and vehicles, the player's input with its reserve parachute, its camera
    /// pivot at eye height.
    /// </summary>
    public static GameObject BuildPerson(string name)
    {
        GameObject go = Root(name, Useful.PersonsLayerName);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 80f;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.height = 1.8f;
        capsule.radius = PersonPhysics.HumanRadius;
        PersonPhysics phys = Saved(go.AddComponent<PersonPhysics>());
        phys.CheckMask = (1 << Useful.StructuresLayer) | (1 << Useful.AircraftLayer) | (1 << Useful.VehiclesLayer);
        CamPivot pivot = Child(go.transform, "PivotPerson", new Vector3(0f, 1.7f, 0f)).AddComponent<CamPivot>();
        pivot.Flavo = CamPivot.Flavour.Person_Attached;
        Saved(go.AddComponent<CamViews>());
        PersonUserInput input = Saved(go.AddComponent<PersonUserInput>());
        input.Parachute = AddParachute(go, 2f);
        return go;
    }

    /// <summary>
    /// The aircraft with a cabin door on its left side (index 0, "CABIN DOOR", a 1 s clip), its
    /// walk-around interactions (AddAircraftInteract) and a plain cockpit (pedals, stick, thrust,
    /// engine, gear, brakes and flaps levers without models) whose damage screen is the given resource.
    /// </summary>
    public static GameObject BuildDoorAircraft(string name, string damageScreen)
    {
        GameObject root = BuildAircraft(name);
        Animation anim = root.AddComponent<Animation>();
        anim.AddClip(new AnimationClip("CabinDoorOpen", 1f), "CabinDoorOpen");
        anim.clip = anim["CabinDoorOpen"].clip;
        Interior interior = Saved(root.AddComponent<Interior>());
        Transform door = Child(root.transform, "CabinDoor", new Vector3(-0.65f, 0.2f, 1f)).transform;
        interior.DoorsOperations = new[]
        {
            new Interior.DoorOperation { TextLabel = "CABIN DOOR", AnimClipName = "CabinDoorOpen", Door = door, AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1 },
        };

        AircraftCockpit cockpit = Saved(root.AddComponent<AircraftCockpit>());
        cockpit.CockpitTransform = Child(root.transform, "Cockpit", new Vector3(0f, 0.3f, 1.5f)).transform;
        Transform c = cockpit.CockpitTransform;
        cockpit.Pedals = new[] { Child(c, "PedalL", new Vector3(-0.2f, -0.5f, 0.6f)).transform, Child(c, "PedalR", new Vector3(0.2f, -0.5f, 0.6f)).transform };
        cockpit.Sticks = new[] { Child(c, "Stick", new Vector3(0f, -0.3f, 0.3f)).transform };
        cockpit.ThrustLevers = new[] { Child(c, "ThrustLever", new Vector3(0.2f, -0.2f, 0.4f)).transform };
        cockpit.EngineButtonLevers = new[] { Child(c, "EngineLever", new Vector3(0.1f, 0f, 0.5f)).transform };
        cockpit.GearLever = Child(c, "GearLever", new Vector3(-0.1f, 0f, 0.5f)).transform;
        cockpit.GearDownLight = Child(c, "GearDownLight", new Vector3(-0.1f, 0.05f, 0.5f)).AddComponent<UISprite>();
        cockpit.GearUnlockLight = Child(c, "GearUnlockLight", new Vector3(-0.1f, 0.1f, 0.5f)).AddComponent<UISprite>();
        cockpit.BrakesLever = Child(c, "BrakesLever", new Vector3(0.3f, -0.2f, 0.4f)).transform;
        cockpit.FlapsLever = Child(c, "FlapsLever", new Vector3(0.25f, -0.2f, 0.3f)).transform;
        cockpit.VariousButtons = Child(c, "VariousButtons", new Vector3(0f, 0.1f, 0.5f));
        cockpit.UIScreenDMGPrefabName = damageScreen;

        AddAircraftInteract(root, interior, cockpit, 2f, 3f, InteractItem("CABIN_DOOR 0", PersonInteraction.TypeItem.Door, door));
        return root;
    }

    /// <summary>
    /// An aircraft's walk-around interactions, each looked at within 0.5 m of its spot, the spots
    /// along its left side 1 m or more apart, at a standing person's eye height: the flaps (at the
    /// left flap), each engine (at its propeller's hub), the captain's seat and, 1 m ahead of it,
    /// the flight panel (reached from outside, at the given distances along the aircraft; seated,
    /// the panel is straight ahead), then the given items (its doors, ...).
    /// </summary>
    public static PersonAircraftInteract AddAircraftInteract(GameObject root, Interior interior, AircraftCockpit cockpit, float seatZ, float panelZ,
        params PersonInteraction.InteractiveItem[] others)
    {
        PersonAircraftInteract interact = Saved(root.AddComponent<PersonAircraftInteract>());
        interact.Interior = interior;
        interact.Cockpit = cockpit;
        AircraftPhysics phys = root.GetComponent<AircraftPhysics>();
        List<PersonInteraction.InteractiveItem> items = new List<PersonInteraction.InteractiveItem>();
        items.Add(InteractItem("FLAPS", PersonInteraction.TypeItem.Flaps, root.transform.Find("FlapL")));
        for (int i = 0; i < phys.Engines.Length; i++)
        {
            items.Add(InteractItem("ENGINE " + i, PersonInteraction.TypeItem.Engine, phys.Engines[i].Trans));
        }
        PersonInteraction.InteractiveItem seat = InteractItem("CAPTAIN_SEAT 1", PersonInteraction.TypeItem.CaptainSeat, Child(root.transform, "CaptainSeat", new Vector3(-0.3f, 0.2f, seatZ)).transform);
        seat.AreaType = PersonInteraction.TypeArea.Border;
        items.Add(seat);
        PersonInteraction.InteractiveItem panel = InteractItem("FLIGHT_PANEL", PersonInteraction.TypeItem.FlightPanel, Child(root.transform, "FlightPanel", new Vector3(-0.3f, 0.4f, panelZ)).transform);
        panel.AreaType = PersonInteraction.TypeArea.Border;
        items.Add(panel);
        items.AddRange(others);
        interact.Items = items.ToArray();
        return interact;
    }

    // An item with one spot of 0.5 m at its container.
    public static PersonInteraction.InteractiveItem InteractItem(string prms, PersonInteraction.TypeItem type, Transform container)
    {
        return new PersonInteraction.InteractiveItem { Params = prms, ItemType = type, Container = container, Spheres = new[] { new Vector4(0f, 0f, 0f, 0.5f) } };
    }

    /// <summary>
    /// The tilt-wing showcase model: a wing axle with two rotors (two blades each, extending along
    /// their local X and pitching about it), and three spots a person looks at, 3 m apart along its
    /// left side: the wings, the blades' length and their pitch.
    /// </summary>
    public static GameObject BuildVTOLShowcase(string name)
    {
        GameObject root = Root(name, Useful.AircraftLayerName);
        Child(root.transform, "Body", new Vector3(0f, 1f, 0f)).AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 10f);
        VTOLDemo demo = Saved(root.AddComponent<VTOLDemo>());
        Transform axle = Child(root.transform, "WingAxle", new Vector3(0f, 2.2f, 0f)).transform;
        demo.WingAxles = new[] { axle };
        demo.BladesPositiveExt = new Transform[2];
        demo.BladesNegativeExt = new Transform[2];
        demo.Blades = new Transform[4];
        for (int i = 0; i < 2; i++)
        {
            Transform hub = Child(axle, "Rotor" + i, new Vector3(i == 0 ? -4f : 4f, 0f, 1.2f)).transform;
            demo.BladesPositiveExt[i] = Child(hub, "BladePos", Vector3.zero).transform;
            demo.BladesNegativeExt[i] = Child(hub, "BladeNeg", Vector3.zero).transform;
            demo.Blades[2 * i] = Child(demo.BladesPositiveExt[i], "Blade", Vector3.zero).transform;
            demo.Blades[2 * i + 1] = Child(demo.BladesNegativeExt[i], "Blade", Vector3.zero).transform;
        }
        PersonVTOLInteract interact = Saved(root.AddComponent<PersonVTOLInteract>());
        (string title, PersonInteraction.TypeItem type, float z)[] spots =
        {
            ("WINGS", PersonInteraction.TypeItem.Wings, 3f), ("BLADES_LENGTH", PersonInteraction.TypeItem.BladesLen, 0f), ("BLADES_PITCH", PersonInteraction.TypeItem.BladesAng, -3f),
        };
        interact.Items = Array.ConvertAll(spots, s => new PersonInteraction.InteractiveItem
        {
            Params = s.title, ItemType = s.type,
            Container = Child(root.transform, s.title, new Vector3(-1.2f, 1.7f, s.z)).transform,
            Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) },
        });
        return root;
    }

    /// <summary>
    /// A parachute: its canopy (hidden until deployed) at that height above the root, its deploy and
    /// deflate clips on the root's animation.
    /// </summary>
    internal static Parachute AddParachute(GameObject root, float canopyHeight)
    {
        Parachute chute = Saved(root.AddComponent<Parachute>());
        chute.ParaContainer = Child(root.transform, "ParaContainer", new Vector3(0f, canopyHeight, 0f)).transform;
        chute.ParaContainer.gameObject.SetActive(false);
        chute.Anim = root.AddComponent<Animation>();
        chute.Anim.AddClip(new AnimationClip("ParaDeploy", 0.5f), "ParaDeploy");
        chute.Anim.AddClip(new AnimationClip("ParaDeflate", 0.5f), "ParaDeflate");
        chute.DeployClipName = "ParaDeploy";
        chute.DeflateClipName = "ParaDeflate";
        return chute;
    }

    /// <summary>
    /// A component as its prefab holds it: its fields filled as the scene's are (MainScene.Fill).
    /// </summary>
    static T Saved<T>(T component) where T : Component
    {
        MainScene.Fill(component);
        return component;
    }
}
