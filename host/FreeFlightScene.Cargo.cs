// Free flight's cargo: the transport aircraft with its bay, flat door and ramp, and the items that load it and the vehicles (plane packages, the truck's packages, the vehicles' parachutes and armoring).
using System;
using System.Collections.Generic;
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    public const string TransportName = "Transport";
    // The packages free flight loads: M-03's supply crates, which a person aboard may drop.
    public const string PackagesName = "SupplyCrate";

    /// <summary>
    /// The transport among free flight's aircraft (open to all), its packages item
    /// ("PlanePackages"), and the vehicles' items: the 4x4's parachute, back cover and spare wheel,
    /// the flatbed's packages, spare wheel and rear devices, the APC's parachute and bow flap
    /// (buttons named as the items, shown in the chosen one's parameters); a vehicle's bay's
    /// transfer button on the game panel.
    /// </summary>
    private static void AddTransportAndCargoItems(MissionsManager mng, UIManager ui)
    {
        MenuFreeFlight menu = ui.FreeFlightMenu;
        // The transport, built with the other aircraft: its bay and where loads are set in it.
        GameObject go = Resources.Load<GameObject>(TransportName);
        Prefabs.AddTransportBay(go);
        MissionsManager.VehiclePrepPrms prep = Array.Find(mng.VehiclesPrep, p => p.NamePrefabData == TransportName);
        prep.Length = 14f;
        prep.PivotCargoLocal = prep.PivotPersonLocal = Prefabs.TransportFloor;
        prep.CargoMaxLongitude = TransportBayHalfLength;
        prep.CargoMinLongitude = -TransportBayHalfLength;
        MenuFreeFlight.AircraftItem transport = Controllable<MenuFreeFlight.AircraftItem>(menu.transform, menu.gameObject, TransportName, TransportName, false, "OnSelectAircraft",
            "Top speed: 260 km/h\nCargo bay: 10 m, flat door and ramp");
        menu.AircraftItems = Append(menu.AircraftItems, transport);

        // The vehicles carried in the transport; the 4x4 and the APC dropped on parachutes.
        (string vehicle, bool parachute)[] cargo = { ("Truck4x4", true), ("Flatbed", false), ("APC", true), ("Truck8x8", false), ("FuelTruck", false) };
        foreach ((string vehicle, bool parachute) in cargo)
        {
            Prefabs.AddVehicleCargo(Resources.Load<GameObject>(vehicle), parachute);
        }
        Prefabs.AddFlatbedBay(Resources.Load<GameObject>("Flatbed"));
        Prefabs.AddCargoInteract(Resources.Load<GameObject>("Cargo/" + PackagesName));
        Vector3 wheel = new Vector3(0.8f, 0.4f, 0.8f);
        Prefabs.AddFittings(Resources.Load<GameObject>("Truck4x4"), ("BackCover", new Vector3(0f, 1.4f, -2.6f), new Vector3(2f, 1.2f, 0.1f)), ("SpareWheel", new Vector3(0f, 1.2f, -2.7f), wheel));
        Prefabs.AddFittings(Resources.Load<GameObject>("Flatbed"), ("SpareWheel", new Vector3(0f, 1.2f, -2.7f), wheel), ("RearDevices", new Vector3(0f, 0.8f, -2.6f), new Vector3(2f, 0.3f, 0.2f)));
        Prefabs.AddFittings(Resources.Load<GameObject>("APC"), ("BowFlap", new Vector3(0f, 1f, 2.6f), new Vector3(2f, 1f, 0.1f)));

        (string name, string text, FFParamType type, string value, MenuFreeFlight.ControllableItem owner)[] items =
        {
            ("PlanePackages", "PACKAGES", FFParamType.ItemPlanePackages, PackagesName, transport),
            ("Parachute4x4", "PARACHUTE", FFParamType.Item4x4Parachute, "Parachute", menu.VehicleItems[0]),
            ("BackCover", "BACK COVER", FFParamType.ItemBackCover, "BackCover", menu.VehicleItems[0]),
            ("SpareWheel", "SPARE WHEEL", FFParamType.ItemSpareWheel, "SpareWheel", menu.VehicleItems[0]),
            ("TruckPackages", "PACKAGES", FFParamType.ItemTruckPackages, PackagesName, menu.VehicleItems[1]),
            ("RearDevices", "REAR DEVICES", FFParamType.ItemRearDevices, "RearDevices", menu.VehicleItems[1]),
            ("ParachuteAPC", "PARACHUTE", FFParamType.ItemAPCParachute, "Parachute", menu.VehicleItems[2]),
            ("BowFlap", "BOW FLAP", FFParamType.ItemBowFlap, "BowFlap", menu.VehicleItems[2]),
        };
        List<MenuFreeFlight.CustomItem> custom = new List<MenuFreeFlight.CustomItem>(menu.CustomItems);
        foreach ((string name, string text, FFParamType type, string value, MenuFreeFlight.ControllableItem owner) in items)
        {
            custom.Add(CustomItem(menu, name, text, type, value));
            owner.Params = Append(owner.Params, new FFParam { PType = type });
        }
        // The flatbed's spare wheel is the 4x4's item.
        menu.VehicleItems[1].Params = Append(menu.VehicleItems[1].Params, new FFParam { PType = FFParamType.ItemSpareWheel });
        menu.CustomItems = custom.ToArray();
    }
}
