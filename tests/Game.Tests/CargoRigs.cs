// Test rigs for the cargo, hook, weapon and person tests: objects made of the game's own classes, with the fields a saved prefab carries.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class CargoRigs
{
    /// <summary>
    /// The main scene (world services, cameras, missions, UI), alive and started, with the warning lines.
    /// </summary>
    public static UIManager World()
    {
        UIManager ui = Rigs.World();
        WarningLines(Useful.UseGamePanel.WarnDisplay);
        return ui;
    }

    /// <summary>
    /// The in-game panel's warnings display as its prefab has it: two message lines with frames and
    /// the two alarms (general, stall) the warnings use.
    /// </summary>
    static void WarningLines(WarningsDisplay warn)
    {
        if (warn.AlarmsClips.Length >= 2 && warn.MessageLabels.Length > 0)
        {
            return;
        }
        warn.MessageLabels = new UILabel[2];
        warn.FrameSprites = new UISprite[2];
        for (int i = 0; i < 2; i++)
        {
            warn.MessageLabels[i] = Child(warn.transform, "Message" + i, Vector3.zero).AddComponent<UILabel>();
            warn.FrameSprites[i] = Child(warn.transform, "Frame" + i, Vector3.zero).AddComponent<UISprite>();
        }
        warn.AlarmsClips = new[] { new AudioClip(), new AudioClip() };
        warn.AlarmsVolumes = new[] { 1f, 1f };
        warn.AlarmsPitches = new[] { 1f, 1.2f };
        warn.OneTimeInit();
    }

    /// <summary>
    /// An object that stays inactive until Activate, so its scripts wake with their fields set.
    /// </summary>
    public static GameObject Inactive(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
            go.SetActive(true);
        }
        return go;
    }

    public static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        Serialized(c, 0);
        return c;
    }

    /// <summary>
    /// The engine's serializer never leaves a saved array, list, string or serializable class null.
    /// </summary>
    public static void Serialized(object obj, int depth)
    {
        for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.IsInitOnly)
                {
                    continue;
                }
                Type ft = f.FieldType;
                object value = f.GetValue(obj);
                if (value != null)
                {
                    continue;
                }
                if (ft == typeof(string))
                {
                    f.SetValue(obj, "");
                }
                else if (ft.IsArray)
                {
                    f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                {
                    f.SetValue(obj, Activator.CreateInstance(ft));
                }
                else if (ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsSerializable && depth < 3 &&
                    ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    object inner = Activator.CreateInstance(ft);
                    Serialized(inner, depth + 1);
                    f.SetValue(obj, inner);
                }
            }
        }
    }

    /// <summary>
    /// A legacy Animation holding clips of the given names and lengths.
    /// </summary>
    public static Animation Clips(GameObject go, params (string Name, float Length)[] clips)
    {
        Animation anim = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
        foreach ((string name, float length) in clips)
        {
            anim.AddClip(new AnimationClip(name, length), name);
        }
        return anim;
    }

    /// <summary>
    /// A flat box of terrain at height y.
    /// </summary>
    public static GameObject Ground(float y)
    {
        GameObject ground = new GameObject("Terrain");
        ground.layer = Useful.TerrainsLayer;
        ground.transform.position = new Vector3(0f, y - 5f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(4000f, 10f, 4000f);
        return ground;
    }

    /// <summary>
    /// Mission objects are what the mission made; tests that skip the mission start list theirs here.
    /// </summary>
    public static void AsMissionObject(GameObject go)
    {
        Mission mission = Useful.UseCrtMission;
        Mission.MsObj mo = new Mission.MsObj(Mission.MsObj.NextUniqueId++, go.name);
        mo.GameObjReference = go;
        mission.MissionObjects.Add(mo);
    }

    /// <summary>
    /// As Mission.CreateMissionObject: the object's ExplicitInit scripts in initialization order.
    /// </summary>
    public static void ExplicitInitAll(GameObject go)
    {
        ExplicitInitBehaviour[] all = go.GetComponentsInChildren<ExplicitInitBehaviour>(true);
        Array.Sort(all, ExplicitInitBehaviour.ComparisonFunc);
        foreach (ExplicitInitBehaviour behaviour in all)
        {
            behaviour.ExplicitInit();
        }
    }

    /// <summary>
    /// A person standing at pos: upright body, capsule, walking physics, the player's input and its
    /// attached camera pivot at eye height.
    /// </summary>
    public static PersonUserInput Person(Vector3 pos)
    {
        GameObject go = Inactive("Person");
        go.layer = Useful.PersonsLayer;
        go.transform.position = pos;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 80f;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.height = 1.8f;
        capsule.radius = PersonPhysics.HumanRadius;
        Add<PersonPhysics>(go);
        CamPivot pivot = Child(go.transform, "PivotPerson", new Vector3(0f, 1.7f, 0f)).AddComponent<CamPivot>();
        pivot.Flavo = CamPivot.Flavour.Person_Attached;
        Add<CamViews>(go);
        PersonUserInput input = Add<PersonUserInput>(go);
        return input;
    }

    /// <summary>
    /// A VTOL with its proxy colliders (a resource prefab, as the aircraft loads it) and a cargo hook
    /// (drum, hook, rope prefab, rope meshes), hovering at pos. Call Activate on it.
    /// </summary>
    public static CargoHook HookVTOL(Vector3 pos)
    {
        GameObject proxy = new GameObject("ProxyHookVTOL");
        Rigidbody proxyBody = proxy.AddComponent<Rigidbody>();
        proxyBody.isKinematic = true;
        proxyBody.useGravity = false;
        Add<ProxyColliders>(proxy).NameMainLinkedTrans = "Body";
        Resources.Add("ProxyHookVTOL", proxy);

        GameObject rope = new GameObject("HookRope");
        rope.AddComponent<Rigidbody>().mass = 20f;
        Child(rope.transform, "RopeTip", new Vector3(0f, -1f, 0f));
        EngineLoop.MarkPrefab(rope);

        GameObject go = Inactive("HookVTOL");
        go.layer = Useful.AircraftLayer;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 8000f;
        body.useGravity = false;
        Child(go.transform, "Body", Vector3.zero);
        Add<Damageable>(go);
        VTOLPhysics phys = Add<VTOLPhysics>(go);
        phys.MaxSpeed = 500f;
        phys.StallSpeed = 150f;
        phys.EngineIdleRPM = 600f;
        phys.EngineFullRPM = 1200f;
        phys.SideStiffnessSteerWheel = new Vector3(1f, 1f, 50f);
        phys.ProxyCollidersName = "ProxyHookVTOL";
        Animation anim = Clips(go, ("Gear", 1f));
        anim.clip = anim["Gear"].clip;

        CargoHook hook = Add<CargoHook>(go);
        hook.VTOLPhys = phys;
        hook.CamPivotHook = Child(go.transform, "PivotHook", Vector3.zero).AddComponent<CamPivot>();
        hook.HookDrum = Child(go.transform, "HookDrum", new Vector3(0f, -1f, 0f)).transform;
        hook.HookDrum.localEulerAngles = new Vector3(0f, 0f, -30f);
        hook.Hook = Child(go.transform, "Hook", new Vector3(0f, -1f, 0f)).transform;
        hook.SectionProcRope = Child(go.transform, "SectionProcRope", Vector3.zero).transform;
        hook.ProceduralRope = Child(go.transform, "ProceduralRope", Vector3.zero).AddComponent<MeshFilter>();
        hook.ProceduralRope.gameObject.SetActive(false);
        hook.ClampProceduralRope = new Vector3(0.5f, -1f, 0.5f);
        hook.ProcRopesInHook = Child(hook.Hook, "RopesInHookMesh", Vector3.zero).AddComponent<MeshFilter>();
        hook.RopesInHook = Child(hook.Hook, "RopesInHook", Vector3.zero);
        hook.RopesInHook.SetActive(false);
        hook.LocatorsRopesInHook = Locators(hook.Hook, 0.2f);
        hook.RopePrefab = rope;
        hook.RopeAtachementPos = new Vector3(0f, -1.5f, 0f);
        hook.ExtendedHookYLocalPos = -2.5f;
        hook.InertiaTensorHooked = new Vector3(200f, 200f, 200f);

        phys.SetInFlight(pos, Vector3.zero, 1f);
        return hook;
    }

    static Transform[] Locators(Transform parent, float half)
    {
        Transform[] locators = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            locators[i] = Child(parent, "RopeLocator" + i, new Vector3(i < 2 ? -half : half, 0f, i % 2 == 0 ? -half : half)).transform;
        }
        return locators;
    }

    /// <summary>
    /// A crate with a hook locator and four rope locators, resting on the ground at pos.
    /// </summary>
    public static CargoItem SlingCrate(Vector3 pos, float mass)
    {
        GameObject go = Inactive("SlingCrate");
        go.layer = Useful.CargoItemsLayer;
        go.transform.position = pos;
        go.AddComponent<Rigidbody>().mass = mass;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.5f, 0f);
        box.size = new Vector3(1.5f, 1f, 1.5f);
        CargoItem item = Add<CargoItem>(go);
        item.HalfLength = 0.75f;
        item.HalfWidth = 0.75f;
        item.HookLocator = Child(go.transform, "HookLocator", new Vector3(0f, 1.5f, 0f)).transform;
        item.RopeLocators = Locators(go.transform, 0.7f);
        return item;
    }
}
