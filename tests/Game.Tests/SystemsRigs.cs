// Builders for SystemsJobsTests: a crashable craft with its lights, a floating hull and a runway, wired as their prefabs would be.
using UnityEngine;

public static class SystemsRigs
{
    public static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    public static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    /// <summary>A static slab of ground, top face at y = 0 (world).</summary>
    public static GameObject Ground(string layerName)
    {
        GameObject go = new GameObject("Ground");
        go.layer = LayerMask.NameToLayer(layerName);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(400f, 2f, 400f);
        go.transform.position = new Vector3(0f, -1f, 0f);
        return go;
    }

    /// <summary>
    /// A 1000 kg craft: its body collider under "Colliders" (Damageable.ParentColliders), one wreck
    /// type (Full, breaking above 15 m/s) that tears the tail off, and two bulbs (tail light and
    /// left wing tip) whose lights receive the damage events. Left inactive: the caller places it,
    /// then activates it and runs ExplicitInit as Mission.CreateMissionObject does.
    /// </summary>
    public static GameObject Craft(out Damageable damageable, out ObjectLights lights, out Transform tail)
    {
        GameObject go = Inactive("Craft");
        go.layer = LayerMask.NameToLayer("Aircraft");
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 1000f;

        Transform colliders = Child(go.transform, "Colliders", Vector3.zero).transform;
        GameObject hull = Child(colliders, "Body", new Vector3(0f, 0.5f, 0f));
        hull.layer = go.layer;
        hull.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 6f);

        tail = Child(go.transform, "Tail", new Vector3(0f, 1f, -3f)).transform;
        tail.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        tail.gameObject.AddComponent<MeshRenderer>();

        damageable = go.AddComponent<Damageable>();
        damageable.ParentColliders = colliders;
        damageable.DamageEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "OnApplyDamageEffect" } };
        damageable.WreckTypes = new[]
        {
            new Damageable.WreckDetails
            {
                DamageType = Damageable.DamageType.Full,
                Damage = 100f,
                ImpactMinSpeed = 15f,
                ImpactColliders = new Collider[0],
                PartMsgParam = Damageable.DamageMsgParam.the_fuselage,
                PartsChild = new Transform[0],
                PartsTear = new[] { tail },
                PartsHide = new Transform[0],
                PartsShow = new Transform[0],
                CollidersDisable = new Collider[0],
                ScriptsDisable = new MonoBehaviour[0],
                MassTotal = 1000f,
                MassBigParts = 200f,
                NumBigParts = 1,
                DoorsRemovedIndices = "",
                CrashSFXParams = "",
            },
        };
        damageable.WreckPartCamTrack = tail;

        lights = go.AddComponent<ObjectLights>();
        lights.LightSource = Child(go.transform, "Light", new Vector3(0f, 0.5f, 3f)).AddComponent<Light>();
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(100f, 1f) };
        lights.BulbsParticles = Child(go.transform, "Bulbs", Vector3.zero).AddComponent<ParticleSystem>();
        lights.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Placement = Damageable.DamageType.Tail, Location = new Vector3(0f, 1f, -3f) },
            new ObjectLights.BulbLight { Placement = Damageable.DamageType.LeftWingTip, Location = new Vector3(-2f, 0.5f, 0f) },
        };
        lights.FlashSequences = new ObjectLights.FlashSequence[0];
        lights.WingParents = new Transform[0];
        return go;
    }

    /// <summary>
    /// A 4 t hull held up by one 2 x 2 x 2 m float (unit water density: 8 t of lift when under), so
    /// it floats half under, its centre at the waterline. The float breaks on a lethal hit (Full).
    /// </summary>
    public static Floatable Hull(Vector3 position)
    {
        GameObject go = Inactive("Hull");
        go.transform.position = position;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = 4f;
        Transform floatBox = Child(go.transform, "Float", Vector3.zero).transform;
        floatBox.localScale = new Vector3(2f, 2f, 2f);
        Floatable floatable = go.AddComponent<Floatable>();
        floatable.Floaters = new[] { new Floatable.Floater { Trans = floatBox, DamageType = Damageable.DamageType.Full } };
        go.SetActive(true);
        return floatable;
    }
}
