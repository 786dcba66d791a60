/*
 * Numbered parameter ids grouped into blocks: locations from 0, items from 39 and presets from
 * 130. Locations, Items and Presets are the markers 29, 129 and 159 after their blocks.
 */
using UnityEngine;

public enum FFParamType {
    LocationDefault = 0,
    LocationAirport,
    LocationInFlight,
    LocationTransported,
    LocationRunway,
    LocationEngOFF,
    LocationEngON,
    Locations = 29,
    StartLoc,

    ItemLiveryTanker = 39,
    ItemPlanePackages,
    ItemRefuelPods,
    ItemSignalDetect,
    ItemSearchCamera,
    ItemSkyhook,
    ItemLivery,
    ItemJATO,
    ItemRadar,
    ItemRefuelProbe,
    ItemCargoHook,
    ItemHoist,
    ItemRefuelE42,
    ItemRefuelXV40,
    ItemColor,
    ItemVehiclePV40,
    ItemDreamMode,
    
    /// <summary>
    /// Offset from ItemLiveryTanker, so this is 60, and the vehicle items that follow count up to
    /// ItemPlatformTrailer at 67.
    /// </summary>
    ItemBackCover = ItemLiveryTanker + 21,
    ItemSpareWheel,
    Item4x4Parachute,
    ItemAPCParachute,
    ItemTruckPackages,
    ItemRearDevices,
    ItemBowFlap,
    ItemPlatformTrailer,
    /// <summary>
    /// Equals 89, the end of the vehicle items block (60 to 89): the vehicle items not handled
    /// otherwise enable a child item of the vehicle.
    /// </summary>
    ItemArmoringEnd = ItemBackCover + 29,

    /// <summary>
    /// Resolves to 90, right after ItemArmoringEnd, and the call items run on to 95.
    /// </summary>
    ItemAutoPilot = ItemBackCover + 30,
    ItemAutoReturn,
    ItemCallNewAircraft,
    ItemCallNewVehicle,
    ItemCallSkyhookPickup,
    ItemCallVTOLPickup,
    Items = 129,

    /// <summary>
    /// Presets mix offsets from Items with literal values: wind strength 130, fog 135, lightning
    /// 145.
    /// </summary>
    PresetWindStrength = Items + 1,
    PresetWindDirection,
    PresetFogDensity = Items + 6,
    PresetRainIntensity = 140,
    PresetLightningFrequency = Items + 16,
    PresetSeason = 158,
    Presets = 159
}
