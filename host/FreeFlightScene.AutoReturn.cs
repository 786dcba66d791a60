// Free flight's AutoReturn item: an aircraft left in flight lands by itself.
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    public const string AutoReturnName = "AutoReturn";

    /// <summary>
    /// The custom item "AutoReturn" (open from the start), shown among a chosen aircraft's
    /// parameters: with it checked, the player's aircraft, once left in flight, lands by itself at
    /// the nearest runway (Mission gives its autopilot CanAutoReturn).
    /// </summary>
    private static void AddAutoReturn(MenuFreeFlight menu)
    {
        menu.CustomItems = Append(menu.CustomItems, CustomItem(menu, AutoReturnName, "AUTO RETURN", FFParamType.ItemAutoReturn, AutoReturnName));
        foreach (MenuFreeFlight.AircraftItem aircraft in menu.AircraftItems)
        {
            aircraft.Params = Append(aircraft.Params, new FFParam { PType = FFParamType.ItemAutoReturn });
        }
    }
}
