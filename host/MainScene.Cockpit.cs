// The trainer's cockpit HUD on its folding slot and its flaps lever's travel, and the game panel's HUD button.
using UnityEngine;

public static partial class MainScene
{
    /// <summary>
    /// The trainer's HUD (its tapes drawn with a tick character) on a slot over the instrument panel,
    /// shown from the captain's seat; the flaps lever 10 degrees a notch (30 at full), the levers
    /// turning at 60 degrees a second.
    /// </summary>
    private static void AddTrainerHUDAndLevers(GameObject go, AircraftCockpit cockpit)
    {
        Transform c = cockpit.CockpitTransform;
        HeadsUpDisplay hud = go.AddComponent<HeadsUpDisplay>();
        hud.HUDContainer = Child(c, "HUDContainer");
        FillObject(hud, hud.HUDContainer.transform, 0);
        hud.AltTape.text = "|";
        cockpit.HUD = hud;
        cockpit.SlotsHUDs = new[] { new SlotHUD { TypePivot = Cockpit.HUDPivot.Inside, Pivot = Child(c, "HUDSlotInside").transform } };
        go.transform.Find("CamPivots/PivotCockpit").GetComponent<CamPivot>().HUDType = Cockpit.HUDPivot.Inside;
        cockpit.FlapsFullAngleX = 30f;
        cockpit.LeversAngSpeed = 60f;
    }

    // The HUD button with its light, sending its handler to the aircraft's cockpit (the module sets the target).
    private static void AddToggleHUDButton(ModuleMechanicalCommonUI mech)
    {
        mech.ToggleHUDButton = Button(mech.transform, "ToggleHUDButton", "HUD", null, "OnToggleHUD");
        mech.ToggleHUDLight = Child(mech.ToggleHUDButton.transform, "ToggleHUDLight").AddComponent<UISprite>();
    }
}
