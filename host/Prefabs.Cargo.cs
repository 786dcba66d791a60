// Prefabs: the free-flight transport with its cargo bay and proxy colliders, the vehicles' cargo parts (a vehicle carried and dropped on its parachute, the flatbed's bay, the armoring).
using System.Collections.Generic;
using UnityEngine;

public static partial class Prefabs
{
    // The transport's bay floor (its vehicles' origin) and the packages' pivot, 0.3 m over the
    // packages' half height, in the aircraft's space: the floor 5 cm over the ground it stands on.
    public static readonly Vector3 TransportFloor = new Vector3(0f, -1.275f, -1.5f);
    static readonly Vector3 TransportPackagesPivot = new Vector3(0f, -0.55f, -1.5f);
    public const float TransportBayHalfLength = 5f;
    const float TransportFlatLength = 1.5f;
    // The bay's roof over the floor, and the cabin door's place along it (free flight's aircraft
    // have it 0.5 m ahead of the pivot).
    const float TransportBayTop = 1f;
    const float TransportCabinDoorZ = 0.5f;

    /// <summary>
    /// The transport: the aircraft with its cabin, wing and tail raised over a 10 m cargo bay
    /// (5 m either side of its pivot, 2.2 m wide, between the main wheels) open to the back, its
    /// nose wheel under the cabin; the bay's floor, walls and roof are proxy colliders (resource
    /// "Proxies/" + name) the vehicles and the person stand on and keep within as it flies.
    /// </summary>
    public static GameObject BuildTransport(string name)
    {
        GameObject root = BuildAircraft(name);
        Transform colliders = root.transform.Find("Colliders");
        (string part, Vector3 pos)[] raised =
        {
            ("Fuselage", new Vector3(0f, 0f, 4.6f)), ("TailCone", new Vector3(0f, 1.6f, -4f)), ("Wing", new Vector3(0f, 1.4f, 0.3f)), ("Tailplane", new Vector3(0f, 1.6f, -4.6f)),
        };
        foreach ((string part, Vector3 pos) in raised)
        {
            colliders.Find(part).localPosition = pos;
        }
        colliders.Find("Fuselage").GetComponent<BoxCollider>().size = new Vector3(1.6f, 1.4f, 2f);
        foreach (string gear in new[] { "NoseWheelCollider", "NoseWheelLeg" })
        {
            root.transform.Find(gear).localPosition = new Vector3(0f, -0.9f, 4.6f);
        }

        GameObject proxy = ProxyRoot(name);
        // The floor runs on over the flat door's length behind the bay.
        BoxCollider floor = Child(proxy.transform, "BayFloor", TransportFloor + new Vector3(0f, -0.05f, -0.5f * TransportFlatLength)).AddComponent<BoxCollider>();
        floor.size = new Vector3(2.2f, 0.1f, 2f * TransportBayHalfLength + TransportFlatLength);
        // The bay's side walls and roof (its top under the tail cone) along the bay, open at the flat
        // door; the left wall either side of the cabin door's opening. The walls stand just clear of
        // the packages at the bay's sides (0.75 m out, 0.8 m wide) and inside the main wheels, the
        // front wall between the loads and the cabin.
        float back = TransportFloor.z - TransportBayHalfLength, front = TransportFloor.z + TransportBayHalfLength;
        (string part, float x, float from, float to)[] walls =
        {
            ("WallR", 1.175f, back, front), ("WallLAft", -1.175f, back, TransportCabinDoorZ - 0.75f), ("WallLFore", -1.175f, TransportCabinDoorZ + 0.75f, front),
        };
        foreach ((string part, float x, float from, float to) in walls)
        {
            Child(proxy.transform, part, new Vector3(x, 0.5f * (TransportFloor.y + TransportBayTop), 0.5f * (from + to))).AddComponent<BoxCollider>().size =
                new Vector3(0.03f, TransportBayTop - TransportFloor.y, to - from);
        }
        Child(proxy.transform, "WallFore", new Vector3(0f, 0.5f * (TransportFloor.y + TransportBayTop), front + 0.05f)).AddComponent<BoxCollider>().size = new Vector3(2.38f, TransportBayTop - TransportFloor.y, 0.03f);
        Child(proxy.transform, "Roof", new Vector3(0f, TransportBayTop + 0.05f, TransportFloor.z)).AddComponent<BoxCollider>().size = new Vector3(2.38f, 0.1f, 2f * TransportBayHalfLength);
        proxy.SetActive(true);
        Resources.Add("Proxies/" + name, proxy);
        root.GetComponent<AircraftPhysics>().ProxyCollidersName = "Proxies/" + name;
        return root;
    }

    /// <summary>
    /// The transport's cargo bay and its doors behind the cabin door: the flat door the loads
    /// leave through in flight ("FLAT DOOR", clip "FlatOpen") and the ramp to the ground ("RAMP",
    /// clip "RampOpen"), and the cabin door's collider. The ramp, hinged at the floor's end (the
    /// flat door's length behind the bay), stands shut up to the roof; its clip lowers it onto the
    /// ground 5 cm under the floor, the flat door's lays the flat door (its plate, on the ramp)
    /// level. The plate is a proxy collider following both, so while they are shut it keeps the
    /// loads in. A person works both from the bay's cargo-doors control ("CARGO DOORS").
    /// </summary>
    public static void AddTransportBay(GameObject root)
    {
        float rampLength = TransportBayTop - TransportFloor.y;
        AnimationClip flatOpen = new AnimationClip("FlatOpen", 1f), rampOpen = new AnimationClip("RampOpen", 2f);
        flatOpen.SetCurve("Ramp/FlatDoor", typeof(Transform), "localEulerAngles.x", AnimationCurve.Linear(0f, 0f, 1f, -90f));
        rampOpen.SetCurve("Ramp", typeof(Transform), "localEulerAngles.x", AnimationCurve.Linear(0f, 90f, 2f, -Mathf.Asin(0.05f / rampLength) * Mathf.Rad2Deg));
        Animation anim = root.GetComponent<Animation>();
        anim.AddClip(flatOpen, "FlatOpen");
        anim.AddClip(rampOpen, "RampOpen");
        Interior interior = root.GetComponent<Interior>();
        Transform ramp = Child(root.transform, "Ramp", TransportFloor + new Vector3(0f, 0f, -TransportBayHalfLength - TransportFlatLength)).transform;
        ramp.localEulerAngles = new Vector3(90f, 0f, 0f);
        Transform proxy = Resources.Load<GameObject>(root.GetComponent<AircraftPhysics>().ProxyCollidersName).transform;
        Transform rampProxy = Child(proxy, "Ramp", Vector3.zero).transform;
        BoxCollider plate = Child(rampProxy, "FlatDoor", Vector3.zero).AddComponent<BoxCollider>();
        plate.center = new Vector3(0f, -0.025f, -0.5f * rampLength);
        plate.size = new Vector3(2.2f, 0.05f, rampLength);
        proxy.GetComponent<ProxyColliders>().ProxyLinks = new[]
        {
            new ProxyColliders.ProxyLink { NameLinked = "Ramp", CollTrans = rampProxy, TypeLink = ProxyColliders.TypeProxyLink.LocalRotPos },
            new ProxyColliders.ProxyLink { NameLinked = "Ramp/FlatDoor", CollTrans = plate.transform, TypeLink = ProxyColliders.TypeProxyLink.LocalRotPos },
        };
        interior.DoorsOperations = new List<Interior.DoorOperation>(interior.DoorsOperations)
        {
            new Interior.DoorOperation { TextLabel = "FLAT DOOR", AnimClipName = "FlatOpen", Door = Child(ramp, "FlatDoor", Vector3.zero).transform, AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1 },
            new Interior.DoorOperation { TextLabel = "RAMP", AnimClipName = "RampOpen", Door = ramp, AnimLimitCapsules = new Transform[0], IdxTwinOperation = -1, IdxReparenting = -1 },
        }.ToArray();
        // The cabin door and its person item in the bay's left wall; its panel just outside the opening there,
        // from the floor up to the roof.
        foreach (string part in new[] { "CabinDoor", "CabinDoorFrame" })
        {
            root.transform.Find(part).localPosition = new Vector3(-1.2f, 0.3f, TransportCabinDoorZ);
        }
        AddCabinDoorCollider(root, -1.235f, TransportFloor.y + 0.025f, TransportBayTop - 0.05f);

        CargoBay bay = root.AddComponent<CargoBay>();
        bay.Pivot = Child(root.transform, "CargoBayPivot", TransportPackagesPivot).transform;
        bay.DistFront = TransportBayHalfLength;
        bay.DistBack = TransportBayHalfLength;
        bay.LengthFlat = TransportFlatLength;
        bay.LengthRamp = 2.5f;
        bay.Width = 2.2f;
        bay.Entry = CargoBay.Entrance.Back;
        bay.PhysSystem = root.GetComponent<AircraftPhysics>();
        bay.Interior = interior;
        Saved(bay);

        // On foot, the control at the bay's back works the ramp (RAMP) and the flat door (FLAT).
        PersonAircraftInteract interact = root.GetComponent<PersonAircraftInteract>();
        interact.Items = new List<PersonInteraction.InteractiveItem>(interact.Items)
        {
            InteractItem("CARGO_DOORS 2 1", PersonInteraction.TypeItem.Door, Child(root.transform, "CargoDoorsControl", new Vector3(0.6f, 0.3f, -6.3f)).transform),
        }.ToArray();
    }

    /// <summary>
    /// The cabin door's collider among the aircraft's, following the door (Interior.RefreshDoorCollider):
    /// a panel 5 cm thick over the door's 1.4 m opening, its middle at x, from bottom to top, clear of
    /// the proxy's colliders; and its proxy door in line with the cabin's wall just inside it (1.3 m long,
    /// so that opened it stays clear of the aircraft's colliders ahead), following the door too (a proxy
    /// link, gone with the door once it is ejected), which keeps a person aboard off the aircraft's own.
    /// </summary>
    public static void AddCabinDoorCollider(GameObject root, float x, float bottom, float top)
    {
        Interior.DoorOperation cabin = root.GetComponent<Interior>().DoorsOperations[0];
        BoxCollider door = Child(root.transform.Find("Colliders"), "CabinDoorCollider", cabin.Door.localPosition).AddComponent<BoxCollider>();
        door.center = new Vector3(x - cabin.Door.localPosition.x, 0.5f * (bottom + top) - cabin.Door.localPosition.y, 0f);
        door.size = new Vector3(0.05f, top - bottom, 1.4f);
        cabin.DoorCollider = door;
        ProxyColliders proxy = Resources.Load<GameObject>(root.GetComponent<AircraftPhysics>().ProxyCollidersName).GetComponent<ProxyColliders>();
        BoxCollider inner = Child(proxy.transform, cabin.Door.name, cabin.Door.localPosition).AddComponent<BoxCollider>();
        inner.center = door.center + new Vector3(0.06f, 0f, 0f);
        inner.size = new Vector3(0.03f, top - bottom, 1.3f);
        proxy.ProxyLinks = new List<ProxyColliders.ProxyLink>(proxy.ProxyLinks)
        {
            new ProxyColliders.ProxyLink { NameLinked = cabin.Door.name, CollTrans = inner.transform, TypeLink = ProxyColliders.TypeProxyLink.LocalRotPos },
        }.ToArray();
    }

    /// <summary>
    /// A vehicle as a transport's cargo (5 m long, 2 m wide), with a cargo parachute (canopy
    /// container, clips "ParaDeploy" and "ParaDeflate") when it can be dropped.
    /// </summary>
    public static void AddVehicleCargo(GameObject root, bool parachute)
    {
        CargoItemVehicle item = Saved(root.AddComponent<CargoItemVehicle>());
        item.Vehicle = root.GetComponent<VehiclePhysics>();
        item.HalfLength = 2.5f;
        item.HalfWidth = 1f;
        if (!parachute)
        {
            return;
        }
        Parachute chute = AddParachute(root, 4f);
        chute.HeightApplyForce = 4f;
        item.Parachute = chute;
    }

    /// <summary>
    /// Fittings a vehicle shows only when free flight's items ask for them (children left
    /// inactive, found by name): each a box of the given size at its place.
    /// </summary>
    public static void AddFittings(GameObject root, params (string Name, Vector3 Pos, Vector3 Size)[] fittings)
    {
        foreach ((string name, Vector3 pos, Vector3 size) in fittings)
        {
            GameObject fitting = Child(root.transform, name, pos);
            MeshObject(fitting.transform, name + "Mesh", size, Vector3.zero);
            fitting.SetActive(false);
        }
    }

    /// <summary>
    /// The flatbed's cargo bay: its bed over the cab and body, 10 m of it (the packages' pivot
    /// 0.45 m over the body's top), loaded and unloaded at the back.
    /// </summary>
    public static void AddFlatbedBay(GameObject root)
    {
        CargoBay bay = root.AddComponent<CargoBay>();
        bay.Pivot = Child(root.transform, "CargoBayPivot", new Vector3(0f, 2.5f, 0f)).transform;
        bay.DistFront = TransportBayHalfLength;
        bay.DistBack = TransportBayHalfLength;
        bay.Width = 2f;
        bay.Entry = CargoBay.Entrance.Back;
        bay.PhysSystem = root.GetComponent<VehiclePhysics>();
        Saved(bay);
    }

    /// <summary>
    /// A package's walk-around interaction: a person looking at it within 0.8 m of its middle
    /// (from anywhere) may drop it from an aircraft's bay (AIRDROP).
    /// </summary>
    public static void AddCargoInteract(GameObject package)
    {
        PersonCargoInteract interact = Saved(package.AddComponent<PersonCargoInteract>());
        interact.Items = new[]
        {
            new PersonInteraction.InteractiveItem { Params = "PACKAGE", ItemType = PersonInteraction.TypeItem.Cargo, Container = package.transform, Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) } },
        };
    }
}
