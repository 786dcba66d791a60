// Stands in for the Unity engine's hook from the player loop into physics: EngineLoop calls
// RunSimulation once per fixed step; the physics part implements Simulate.
namespace UnityEngine
{
    public static partial class Physics
    {
        static partial void Simulate(float deltaTime);
        internal static void RunSimulation(float deltaTime) { Simulate(deltaTime); }
    }
}
