// Free flight's person, the platform trailer item and the home island's bay: what free flight gives a player on foot and in the vehicles.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    public const string PersonName = "Person";
    public const string TrailerName = "PlatformTrailer";

    // The person's spot: beside the home airfield's vehicle stand (100, -300, heading east), 3 m
    // north of a vehicle parked there, facing its driver's door.
    private static readonly Vector3 PersonSpot = new Vector3(100.5f, 0.05f, -297f);

    /// <summary>
    /// Free flight's second element, the person (the player's second controllable); the platform
    /// trailer the 4x4 may bring (the custom item "PlatformTrailer", 20 m behind it).
    /// </summary>
    private static void AddPersonAndTrailer(MissionsManager mng, MenuFreeFlight menu)
    {
        // The person is the missions' one (T-04's) when they have it.
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs)
        {
            new MissionsManager.PrefabData { Name = TrailerName, AssetName = TrailerName, TypePrefab = MissionsManager.PrefabType.Misc },
        };
        Resources.Add(TrailerName, Prefabs.BuildTrailer(TrailerName));
        if (mng.FindPrefabIdx(PersonName) < 0)
        {
            prefabs.Add(new MissionsManager.PrefabData { Name = PersonName, AssetName = PersonName, TypePrefab = MissionsManager.PrefabType.Person });
            Resources.Add(PersonName, Prefabs.BuildPerson(PersonName));
        }
        mng.Prefabs = prefabs.ToArray();

        Mission freeFlight = Array.Find(mng.Missions, m => m.MissionCode == Mission.UniqueIdFreeFlight);
        Mission.MsObj person = Object(mng, 1, PersonName, 1, Vector3.zero);
        person.EncodeLocation(PersonSpot, new Vector3(0f, 180f, 0f));
        freeFlight.MissionObjects.Insert(1, person);

        menu.CustomItems = Append(menu.CustomItems, CustomItem(menu, TrailerName, "PLATFORM TRAILER", FFParamType.ItemPlatformTrailer, TrailerName));
        MenuFreeFlight.VehicleItem truck = menu.VehicleItems[0];
        truck.Params = new[] { truck.Params[0], new FFParam { PType = FFParamType.ItemPlatformTrailer } };
    }

    /// <summary>
    /// The sea 1.5 m below the home island's ground; the island all of its 16 km square but a
    /// 200 m wide bay from its south shore (x 400 to 600, z up to -200), open water 300 m ahead
    /// of a vehicle on the home airfield's vehicle stand (heading east).
    /// </summary>
    private static void AddIslandGround(WorldContainer world, GameObject terrain)
    {
        world.WaterLevel = -1.5f;
        (Vector3 centre, Vector3 size)[] parts =
        {
            (new Vector3(-3800f, 0f, 0f), new Vector3(8400f, 1f, 16000f)),
            (new Vector3(4300f, 0f, 0f), new Vector3(7400f, 1f, 16000f)),
            (new Vector3(500f, 0f, 3900f), new Vector3(200f, 1f, 8200f)),
        };
        foreach ((Vector3 centre, Vector3 size) in parts)
        {
            BoxCollider box = terrain.AddComponent<BoxCollider>();
            box.center = centre;
            box.size = size;
        }
    }
}
