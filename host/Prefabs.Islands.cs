// Prefabs: the airfield's signal mast.
using UnityEngine;

public static partial class Prefabs
{
    /// <summary>
    /// A 30 m radio mast: two red signal bulbs on top for the world's lights (Structure), and its
    /// own lights (ObjectLights): a lamp switched on at night with its bulb, and a beacon whose
    /// bulb flashes half a second on, half a second off.
    /// </summary>
    public static GameObject BuildMast(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        Structure structure = Saved(go.AddComponent<Structure>());
        structure.Bulbs = new[]
        {
            new Structure.BulbLight { Location = new Vector3(0f, 30f, 0f) },
            new Structure.BulbLight { Location = new Vector3(0f, 20f, 0f), Size = 2f },
        };
        ObjectLights lights = Saved(go.AddComponent<ObjectLights>());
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
