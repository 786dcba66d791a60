// Stands in for the Unity engine's Light and LightRenderMode: the light's settings, kept as set.
namespace UnityEngine
{
    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public float shadowStrength { get; set; } = 1f;

        public LightRenderMode renderMode { get; set; }
    }
}
