// The main scene's signal mast beside the home runway, in the missions that start there.
using UnityEngine;

public static partial class MainScene
{
    private const string SignalMastName = "SignalMast";

    /// <summary>
    /// The missions that start on the runway (T-01, M-01, M-02) have the airfield's signal mast,
    /// 60 m left of the runway and 300 m south of its middle: an object of theirs, as structures
    /// give their bulbs to the world's lights when the mission makes them.
    /// </summary>
    private static void AddSignalMast(MissionsManager mng)
    {
        AddToRunwayStarts(mng, SignalMastName, "Structures/", Prefabs.BuildMast(SignalMastName), new Vector3(-60f, 0f, -300f));
    }
}
