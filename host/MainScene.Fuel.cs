// The main scene's refuelling: the game panel's refuel button and the fuel station beside the runway start.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class MainScene
{
    private const string FuelStationName = "FuelStation";

    /// <summary>
    /// The fueling manager: it spawns free flight's tanker and lays hoses of 1 m pieces (a blank
    /// mesh along +Z, scaled to each stretch).
    /// </summary>
    private static FuelingManager BuildFuelingManager(GameObject go)
    {
        FuelingManager fueling = go.AddComponent<FuelingManager>();
        fueling.TankerPrefabName = FreeFlightScene.TankerName;
        GameObject hose = new GameObject("HoseSegment");
        hose.SetActive(false);
        Mesh mesh = new Mesh { name = "HoseSegment" };
        mesh.vertices = new[] { new Vector3(-0.05f, -0.05f, 0f), new Vector3(0.05f, 0.05f, 1f) };
        hose.AddComponent<MeshFilter>().sharedMesh = mesh;
        hose.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Hose" };
        fueling.HoseSegmentPrefab = EngineLoop.MarkPrefab(hose);
        return fueling;
    }

    /// <summary>
    /// The refuel button ("RefuelButton") in the panel's fuel block, which the panel always shows, in
    /// the column at the right under the aircraft's buttons;
    /// the mechanical module points it at the linked aircraft or vehicle.
    /// </summary>
    private static void BuildRefuelButton(PanelGame panel)
    {
        Transform block = panel.UIBlocks[(int)PanelGame.UIBlock.FuelBlock].transform;
        panel.GetModule<ModuleMechanicalCommonUI>().RefuelButton = PanelButton(block, "RefuelButton", "REFUEL", "RequestRefuelFromNearest", 7);
    }

    /// <summary>
    /// The missions that start on the runway (T-01, M-01, M-02) have a fuel station 25 m left of
    /// the aircraft: an object of theirs, as refuel requests look among the mission's objects.
    /// </summary>
    private static void AddFuelStation(MissionsManager mng)
    {
        AddToRunwayStarts(mng, FuelStationName, "Vehicles/", BuildFuelStation(), new Vector3(-25f, 0f, -500f));
    }

    /// <summary>
    /// A prefab (a Misc one, under that resources folder) made an object of the missions that start
    /// on the runway (T-01, M-01, M-02), at that place.
    /// </summary>
    private static void AddToRunwayStarts(MissionsManager mng, string name, string folder, GameObject prefab, Vector3 position)
    {
        Resources.Add(folder + name, prefab);
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs);
        prefabs.Add(new MissionsManager.PrefabData { Name = name, AssetName = folder + name, TypePrefab = MissionsManager.PrefabType.Misc, DescriptionColor = Color.white });
        mng.Prefabs = prefabs.ToArray();
        foreach (Mission m in Array.FindAll(mng.Missions, m => m.MissionCode == "T-01" || m.MissionCode == "M-01" || m.MissionCode == "M-02"))
        {
            Mission.MsObj mo = new Mission.MsObj(m.MissionObjects.Count, name, prefabs.Count - 1);
            mo.EncodeLocation(position, Vector3.zero);
            m.MissionObjects.Add(mo);
        }
    }

    /// <summary>
    /// A ground fuel station without a tank of its own: hose drum, hose and nozzle; 10 l/s within 30 m.
    /// </summary>
    private static GameObject BuildFuelStation()
    {
        GameObject go = Root(FuelStationName);
        FuelStation station = go.AddComponent<FuelStation>();
        station.TransferRate = 10f;
        station.MaxRangeTransfer = 30f;
        station.DistHoseAround = 1.5f;
        station.HoseDrum = Child(go.transform, "HoseDrum").transform;
        station.HoseDrum.localPosition = new Vector3(0f, 1f, 0f);
        station.HoseFromDrum = Child(station.HoseDrum, "HoseFromDrum");
        Child(station.HoseFromDrum.transform, "HoseStart");
        station.FuelNozzle = Child(station.HoseDrum, "Nozzle").transform;
        station.FuelNozzle.localPosition = new Vector3(0.3f, 0f, 0f);
        return go;
    }
}
