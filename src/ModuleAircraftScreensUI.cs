/*
 * Links the HUD and screens display to an aircraft that is the given mechanism or sits on it. UI
 * containers show only when one is found, and the in-person button needs a controllable
 * PersonPhysics too. Damage reports refresh the damage screen and briefly switch to it.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class ModuleAircraftScreensUI : ModuleGameUI
{
    [Space(5)] public HeadsUpDisplay HUD;
    public HUDScreensDisplay ScreensDisplay;

    [Space(5)] public GameObject InPersonButton;

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        AircraftPhysics aircraft = null;
        if (mechanism != null)
        {
            aircraft = mechanism as AircraftPhysics;
            if (aircraft == null)
                aircraft = mechanism.GetComponent<AircraftPhysics>();
        }

        if (aircraft != null)
        {
            foreach (GameObject UIContainer in UIContainers)
                UIContainer.SetActive(true);

            InPersonButton.SetActive(gamePanel.FindControllablePhysSystem<PersonPhysics>() != null);
        }
        else
        {
            foreach (GameObject UIContainer in UIContainers)
                UIContainer.SetActive(false);
        }

        // Linked even when aircraft is null, passing the null on.
        HUD.LinkToAircraft(aircraft);
        ScreensDisplay.LinkToPhysSystem(aircraft, gamePanel);
    }


    private void OnViewDamageEffect(Damageable.DamageData dmgData)
    {
        // None and OutRunway damage never update the damage page.
        if (dmgData.DamageType != Damageable.DamageType.None &&
            dmgData.DamageType != Damageable.DamageType.OutRunway)
        {
            ScreenDMG dmgScreen = ScreensDisplay.FindScreen<ScreenDMG>();
            // Without a ScreenDMG nothing happens; any warning switches to it, passing 3f.
            if (dmgScreen != null)
            {
                dmgScreen.SetViewOfDamage(dmgData);

                // Also switch to that screen for a moment if damaged...
                if (dmgData.WarnType != WarningsDisplay.WarnType.None)
                {
                    ScreensDisplay.SwitchToScreen<ScreenDMG>(3f);
                }
            }
        }
    }
}
