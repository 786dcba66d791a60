// The trainer's cockpit HUD on its folding slot, its flaps lever's travel, its lights and the wing its wreck tears off, and the game panel's HUD button.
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

    // The HUD button with its light, at the foot of the column at the right, sending its handler to
    // the aircraft's cockpit (the module sets the target).
    private static void AddToggleHUDButton(ModuleMechanicalCommonUI mech)
    {
        mech.ToggleHUDButton = PanelButton(mech.transform, "ToggleHUDButton", "HUD", "OnToggleHUD", 8);
        mech.ToggleHUDLight = Child(mech.ToggleHUDButton.transform, "ToggleHUDLight").AddComponent<UISprite>();
    }

    /// <summary>
    /// The missions' trainer: a landing light on the nose (the bulb that follows it) and the
    /// navigation lights, red and green at the wing tips and white on the tail, which the damage
    /// events break; a full wreck tears the wing off.
    /// </summary>
    private static GameObject AddTrainerLightsAndWreck(GameObject go)
    {
        ObjectLights lights = go.AddComponent<ObjectLights>();
        lights.LightSource = Child(go.transform, "LandingLight").AddComponent<Light>();
        lights.LightSource.transform.localPosition = new Vector3(0f, 0f, 4.1f);
        lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(100f, 1f) };
        lights.BulbsParticles = Child(go.transform, "Bulbs").AddComponent<ParticleSystem>();
        lights.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Location = new Vector3(0f, 0f, 4.1f), Color = Color.white },
            new ObjectLights.BulbLight { Placement = Damageable.DamageType.LeftWingTip, Location = new Vector3(-5f, 0.8f, 0.3f), Color = Color.red },
            new ObjectLights.BulbLight { Placement = Damageable.DamageType.RightWingTip, Location = new Vector3(5f, 0.8f, 0.3f), Color = Color.green },
            new ObjectLights.BulbLight { Placement = Damageable.DamageType.Tail, Location = new Vector3(0f, 1.2f, -4.1f), Color = Color.white },
        };
        Fill(lights);
        go.GetComponent<Damageable>().WreckTypes[0].PartsTear = new[] { go.transform.Find("WingMesh") };
        return go;
    }
}
