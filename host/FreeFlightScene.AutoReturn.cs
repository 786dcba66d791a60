// Free flight's AutoReturn item: an aircraft left in flight lands by itself.
using System.Collections.Generic;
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
        GameObject b = Button(menu.transform, AutoReturnName, "AUTO RETURN", menu.gameObject, "OnSelectCustomItem");
        b.SetActive(false);
        GameObject highlight = Child(b.transform, "Highlight", Vector3.zero);
        highlight.SetActive(false);
        List<MenuFreeFlight.CustomItem> custom = new List<MenuFreeFlight.CustomItem>(menu.CustomItems)
        {
            new MenuFreeFlight.CustomItem { Name = AutoReturnName, UnlockId = AutoReturnName, Button = b.GetComponent<UIButtonMessage>(), ItemType = FFParamType.ItemAutoReturn, Highlight = highlight },
        };
        menu.CustomItems = custom.ToArray();
        foreach (MenuFreeFlight.AircraftItem aircraft in menu.AircraftItems)
        {
            aircraft.Params = new List<FFParam>(aircraft.Params) { new FFParam { PType = FFParamType.ItemAutoReturn } }.ToArray();
        }
    }
}
