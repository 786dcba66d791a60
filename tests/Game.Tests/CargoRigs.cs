// Test rigs for the person tests: objects made of the game's own classes, with the fields a saved prefab carries.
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
}
