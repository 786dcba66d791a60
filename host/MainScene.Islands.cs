// The main scene's signal mast beside the home runway, in the missions that start there.
using System;
using System.Collections.Generic;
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
        Resources.Add("Structures/" + SignalMastName, Prefabs.BuildMast(SignalMastName));
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs);
        prefabs.Add(new MissionsManager.PrefabData { Name = SignalMastName, AssetName = "Structures/" + SignalMastName, TypePrefab = MissionsManager.PrefabType.Misc, DescriptionColor = Color.white });
        mng.Prefabs = prefabs.ToArray();
        foreach (Mission m in Array.FindAll(mng.Missions, m => m.MissionCode == "T-01" || m.MissionCode == "M-01" || m.MissionCode == "M-02"))
        {
            Mission.MsObj mo = new Mission.MsObj(m.MissionObjects.Count, SignalMastName, prefabs.Count - 1);
            mo.EncodeLocation(new Vector3(-60f, 0f, -300f), Vector3.zero);
            m.MissionObjects.Add(mo);
        }
    }
}
