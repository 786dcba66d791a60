// Free flight's in-flight refuelling: the refuel probe item of the aircraft and the air tanker the fueling manager spawns.
using System.Collections.Generic;
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    // The prefab FuelingManager spawns ahead of an aircraft that asks for fuel in flight.
    public const string TankerName = "Tanker";

    /// <summary>
    /// The aircraft's "RefuelProbe" item (a custom item: checked, the aircraft starts refuelable in
    /// flight) and the tanker prefab.
    /// </summary>
    private static void AddInFlightRefuelling(MissionsManager mng, MenuFreeFlight menu)
    {
        menu.CustomItems = Append(menu.CustomItems, CustomItem(menu, "RefuelProbe", "REFUEL PROBE", FFParamType.ItemRefuelProbe, "RefuelProbe"));
        foreach (MenuFreeFlight.AircraftItem item in menu.AircraftItems)
        {
            item.Params = Append(item.Params, new FFParam { PType = FFParamType.ItemRefuelProbe });
        }

        GameObject tanker = BuildTanker(TankerName);
        AddAutoPilot(tanker);
        Resources.Add(TankerName, tanker);
        mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = TankerName, AssetName = TankerName, TypePrefab = MissionsManager.PrefabType.Aircraft });
    }

    /// <summary>
    /// An air tanker: the small aircraft with a 3000 l tank, a centre refuelling pod at its tail whose
    /// drogue trails 20 m back and 3 m down on a hose of two sections, and its sound controller (the
    /// missions switch Doppler on for other aircraft). Inactive, like a prefab.
    /// </summary>
    private static GameObject BuildTanker(string name)
    {
        GameObject go = Prefabs.BuildAircraft(name);
        Transform t = go.transform;
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        fuel.Capacity = 3000f;

        AircraftTanker tanker = go.AddComponent<AircraftTanker>();
        tanker.InitializationOrder = 40;
        tanker.FuelSystem = fuel;
        tanker.TransferRate = 100f;
        tanker.PodsParent = Child(t, "Pods", new Vector3(0f, 0f, -4f)).transform;
        tanker.StowedDroguesPos = Vector3.zero;
        tanker.DeployedDroguesPos = new Vector3(0f, -3f, -20f);
        Transform drogue = Child(tanker.PodsParent, "Drogue", Vector3.zero).transform;
        GameObject hose = Child(t, "ProceduralHose", Vector3.zero);
        hose.AddComponent<MeshRenderer>();
        tanker.Pods = new List<AircraftTanker.RefuelingPod>
        {
            new AircraftTanker.RefuelingPod { Drogue = drogue, ProceduralHose = hose.AddComponent<MeshFilter>() }
        };
        tanker.SectionProcHose = Child(t, "SectionProcHose", Vector3.zero).transform;
        tanker.LocatorsSectionsProcHose = new[]
        {
            Child(tanker.PodsParent, "HoseLocator1", new Vector3(0f, -1f, -8f)).transform,
            Child(tanker.PodsParent, "HoseLocator2", new Vector3(0f, -3f, -20f)).transform,
        };
        go.AddComponent<AircraftSounds>();
        return go;
    }

    /// <summary>
    /// A custom item of the menu, named as its button: the button (shown with its owner's
    /// parameters) and its highlight, both hidden until then.
    /// </summary>
    private static MenuFreeFlight.CustomItem CustomItem(MenuFreeFlight menu, string name, string text, FFParamType type, string unlockId)
    {
        GameObject b = Button(menu.transform, name, text, menu.gameObject, "OnSelectCustomItem");
        b.SetActive(false);
        GameObject highlight = Child(b.transform, "Highlight", Vector3.zero);
        highlight.SetActive(false);
        return new MenuFreeFlight.CustomItem { Name = name, UnlockId = unlockId, Button = b.GetComponent<UIButtonMessage>(), ItemType = type, Highlight = highlight };
    }
}
