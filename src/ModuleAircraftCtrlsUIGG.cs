/*
 * Adds gunship controls to the aircraft control panel. A mode switch relinks the panel's first
 * controllable between flight and the aircraft's GunshipFireCtrl. A forward gun toggle routes the
 * panning area to that controller and shows its fire button and ammo count. The fire button's
 * active parent doubles as the toggle state, read through IsFwdGunEnabled.
 */
using UnityEngine;
using System;
using System.Linq;
using Random = UnityEngine.Random;

public class ModuleAircraftCtrlsUIGG : ModuleAircraftCtrlsUI
{
    // Combat stuff...
    [Space(10)]
    public UISprite FlightModeLight;
    public UISprite GunshipModeLight;

    [Space(5)]
    public UISprite MainCtrlsLight;

    public UISprite FwdGunLight;
    public UIButtonMessage FwdGunFireButton;
    public UILabel FwdGunAmmoLabel;

    /// <summary>
    /// Found on the aircraft in LinkTo; null without one, which also leaves the fire button with no
    /// target.
    /// </summary>
    private GunshipFireCtrl forwardGunCtrl;


    private bool IsFwdGunEnabled
    {
        get
        {
            return FwdGunFireButton.transform.parent.gameObject.activeSelf;
        }
    }


    public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
    {
        // Runs first so that aircraft is already set or cleared below.
        base.LinkTo(mechanism, missionOver);

        GameObject UIReceiver = null;

        if (aircraft != null)
        {
            forwardGunCtrl = aircraft.GetComponent<GunshipFireCtrl>();
            if (forwardGunCtrl != null)
                UIReceiver = mechanism.gameObject;
        }
        else
        {
            forwardGunCtrl = null;
        }

        // Let 'em listen...
        FwdGunFireButton.target = UIReceiver;
    }

    /// <summary>
    /// Each mission starts in flight mode with the forward gun container off.
    /// </summary>
    public override void AfterLinkToMission()
    {
        FlightModeLight.enabled = true;
        GunshipModeLight.enabled = false;
        SwitchFwdGunContainer(false);
    }

    public override void UpdateUI()
    {
        base.UpdateUI();

        if (forwardGunCtrl != null)
        {
            Turret turret = forwardGunCtrl.GunFwdTransition.TurretForward;
            FwdGunAmmoLabel.text = turret.CrtGun.AmmoCount.ToString();
        }
    }

    private void OnSwitchModes()
    {
        // A lit gunship light means gunship mode, which this switch leaves for flight.
        bool inFlightMode = GunshipModeLight.enabled;

        // Leaving gunship mode unlinks controllable 0 and, with the gun container on, restores
        // air-weapon aim; entering links it to GunshipFireCtrl. The two lights then swap.
        if (inFlightMode)
        {
            gamePanel.LinkToControllable(0, null);

            // If set on aircraft, return to gun controls by default!
            if (IsFwdGunEnabled && forwardGunCtrl != null)
                forwardGunCtrl.SetCurrentAimMode(CamPivot.Grouping.AirWeapon, gamePanel.MarkDisplay);
        }
        else
        {
            gamePanel.LinkToControllable(0, typeof(GunshipFireCtrl));
        }

        FlightModeLight.enabled = inFlightMode;
        GunshipModeLight.enabled = !inFlightMode;

        Useful.PlayClickButtonSound();
    }

    private void OnSwitchFwdGun()
    {
        // Turning the gun off resets camera views for any grouping.
        bool switchToGun = !IsFwdGunEnabled;
        SwitchFwdGunContainer(switchToGun);

        if (switchToGun)
        {
            if (forwardGunCtrl != null)
                forwardGunCtrl.SetCurrentAimMode(CamPivot.Grouping.AirWeapon, gamePanel.MarkDisplay);
        }
        else
        {
            gamePanel.ResetCamViews(null, CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
        }

        Useful.PlayClickButtonSound();
    }

    private void SwitchFwdGunContainer(bool switchToGun)
    {
        FwdGunLight.enabled = switchToGun;
        FwdGunFireButton.transform.parent.gameObject.SetActive(switchToGun);
        MainCtrlsLight.enabled = !switchToGun;

        if (switchToGun)
        {
            if (forwardGunCtrl != null)
                gamePanel.PaningArea.Receiver.ReceiverObject = forwardGunCtrl.gameObject;
        }
        else
        {
            // With the gun off, panning goes to the current aim controller if any, else to the
            // cameras.
            AimController aimCtrl = gamePanel.InAimMode;
            gamePanel.PaningArea.Receiver.ReceiverObject = aimCtrl != null ?
                aimCtrl.gameObject : gamePanel.Cams.gameObject;
        }
    }
}
