/*
 * Drives the on-screen aircraft control panel. LinkTo binds the widgets to an AircraftPhysics, or
 * clears them for anything else: it picks one throttle or thrust joystick by engine count and
 * points every joystick and button at the aircraft's GameObject. UpdateUI reads engine, gear,
 * auto-brake, flaps and VTOL auto-thrust state back into labels, lights and bars, and moves
 * joystick thumbs to follow the aircraft when the user is not driving them. OneTimeInit and
 * EnableDisableInput set joystick alpha, axes and the roll/pitch label from the touch and tilt
 * settings, and HideShowJoystick swaps the roll/pitch joystick for a hidden variant. UpdateUI
 * relies on LinkTo having set aircraft, userInput and crtThrottleJoystick together.
 */
using UnityEngine;
using System;
using System.Linq;
using Random = UnityEngine.Random;

public class ModuleAircraftCtrlsUI : ModuleGameUI
{
    /// <summary>
    /// Set by LinkTo and null when no aircraft is linked; UpdateUI checks only this before using
    /// userInput and crtThrottleJoystick.
    /// </summary>
    protected AircraftPhysics aircraft;
    protected AircraftUserInput userInput;
    /// <summary>
    /// The linked aircraft again when it is a VTOLPhysics, else null; it selects thrust over
    /// throttle joysticks, engine bars over thumb activity, and the VTOL thrust button over the
    /// flaps container.
    /// </summary>
    protected VTOLPhysics vtol;

    [Space(5)]
    public AxJoystick RollPitchJoystick;
    public UIWidget RollPitchStick;
    public UIWidget RollPitchYoke;
    public UILabel RollPitchLabel;

    public GameObject HideShowRollPitchObj;
    public UILabel HideShowRollPitchLabel;

    public GameObject HiddenJoystick;
    public GameObject NonPaningAreaRollPitch;
    public GameObject NonPaningAreaSmaller;

    [Space(5)]
    public AxJoystick YawJoystick;

    [Space(5)]
    public AxJoystick[] ThrottleJoysticks;
    public AxJoystick[] ThrustJoysticks;
    public UILabel ThrottleLabel;

    /// <summary>
    /// One bar per engine index, scaled on Y in UpdateUI for VTOLs only.
    /// </summary>
    public Transform[] EngineBars;
    /// <summary>
    /// Below idle RPM a bar grows from 0 to this scale; above idle it grows toward
    /// EngineBarsScaleFullThrust at EngineFullRPM.
    /// </summary>
    public float EngineBarsScaleAtIdle;
    public float EngineBarsScaleFullThrust;

    [Space(5)]
    public UIButtonMessage GearButton;
    public TweenPosition GearLever;
    public UISprite GearDownSprite;
    public UISprite GearUnlockSprite;

    [Space(5)]
    public UIButtonMessage BrakesButton;
    public UIButtonMessage AuxBrakesButton;
    public UIButtonMessage AutoBrakesButton;
    public UILabel AutoBrakesLight;

    [Space(5)]
    public UIButtonMessage ReversersButton;
    public UISprite ReversersLight;

    [Space(5)]
    public GameObject FlapsContainer;
    public UIButtonMessage FlapsDecreaseButton;
    public UIButtonMessage FlapsIncreaseButton;
    public UIButton FlapsDecreaseProps;
    public UIButton FlapsIncreaseProps;
    public UILabel FlapsDecreaseLabel;
    public UILabel FlapsIncreaseLabel;
    public UILabel FlapsLabel;
    private static readonly string FlapsAutoString = "AUTO\nFLAPS";
    private static readonly string FlapsManualString = "MANUAL\nFLAPS";
    private static readonly string FlapsFullString = "FLAPS\nFULL";
    /// <summary>
    /// Indexed by flap position; UpdateUI labels the buttons with the entries just below and just
    /// above the current FlapsIndex.
    /// </summary>
    private static readonly string[] FlapsStrings =
    {
        "FLAPS\nZERO", "FLAPS\n1", "FLAPS\n2", "FLAPS\n3", "FLAPS\n4", "FLAPS\n5"
    };

    [Space(5)]
    public UIButtonMessage VTOLThrustButton;
    public UILabel VTOLThrustLight;

    [Space(5)]
    public AxJoystick ThrustAngleJoystick;
    /// <summary>
    /// X positions for the thrust angle joystick's parent: the normal one while the roll/pitch
    /// joystick is shown, the side one while it is hidden.
    /// </summary>
    public float ThrustAngleTransNormalPosX = -298;
    public float ThrustAngleTransSidePosX = -124;

    /// <summary>
    /// The one throttle or thrust joystick in use for the linked aircraft; null when nothing is
    /// linked.
    /// </summary>
    protected AxJoystick crtThrottleJoystick;
    /// <summary>
    /// Flipped by OnHideShowJoystick; only takes effect when HideShowJoystick is not forced to
    /// show.
    /// </summary>
    protected bool joystickHiddenTiltOnly;


    /// <summary>
    /// With neither touch controls nor the mobile overlay, every joystick is dimmed to
    /// DisabledAlpha and the roll/pitch label is cleared; UpdateUI then still moves their thumbs to
    /// mirror the aircraft inputs.
    /// </summary>
    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);

        if (!Useful.UseTouchControls && !gamePanel.ShowMobileControls)
        {
            RollPitchLabel.text = string.Empty;

            // Don't pay attention to touch input!
            RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
            YawJoystick.SetAlpha(PanelGame.DisabledAlpha);

            foreach (AxJoystick joystick in ThrottleJoysticks)
            {
                if (joystick != null)
                    joystick.SetAlpha(PanelGame.DisabledAlpha);
            }
            foreach (AxJoystick joystick in ThrustJoysticks)
            {
                if (joystick != null)
                    joystick.SetAlpha(PanelGame.DisabledAlpha);
            }
        }
    }

    /// <summary>
    /// Acts only when input is enabled outside the main menu. Under touch controls the four
    /// roll/pitch tilt combinations each set a label, an alpha and an axis pair: both tilt dims the
    /// joystick and passes (true, true), roll tilt passes (false, true), pitch tilt passes (true,
    /// false), neither passes (true, true) at full alpha.
    /// </summary>
    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        if (enable && !inMainMenu)
        {
            // True only under touch controls, and cleared when both axes are tilt since no
            // joystick is left to hide.
            bool showHideButton = Useful.UseTouchControls;
            if (Useful.UseTouchControls)
            {
                if (Useful.RollInputType == Useful.MobileControlMethod.Tilt)
                {
                    if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                    {
                        // Both roll and pitch are Tilt for touch input!
                        RollPitchLabel.text = "TILT ON  |  JOYSTICK OFF";
                        RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
                        RollPitchJoystick.SetAxis(true, true);
                        showHideButton = false;  // no joystick at all!
                    }
                    else
                    {
                        RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";
                        RollPitchJoystick.SetAlpha(1);
                        RollPitchJoystick.SetAxis(false, true);
                    }
                }
                else
                {
                    if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                    {
                        RollPitchLabel.text = "PITCH TILT  |  ROLL JOYSTICK"; // fake it!
                        RollPitchJoystick.SetAxis(true, false);
                    }
                    else
                    {
                        RollPitchLabel.text = "TILT OFF  |  JOYSTICK ON";
                        RollPitchJoystick.SetAxis(true, true);
                    }
                    RollPitchJoystick.SetAlpha(1);
                }
            }
            else if (gamePanel.ShowMobileControls)
            {
                RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";
                RollPitchJoystick.SetAlpha(1);
                RollPitchJoystick.SetAxis(false, true);
                // The mobile overlay without touch controls uses a fixed roll-tilt/pitch-joystick
                // layout with no hide button (showHideButton is false off touch), so
                // HideShowJoystick always shows it.
            }

            // true forces the joystick shown and removes the hide toggle; false shows the toggle
            // and applies the user's last choice in joystickHiddenTiltOnly.
            HideShowJoystick(!showHideButton);
        }
    }


    /// <summary>
    /// Only an AircraftPhysics links; any other mechanism, or null, clears the fields and hides the
    /// containers. UIReceiver then stays null, so the closing loops detach every joystick and
    /// button from any receiver.
    /// </summary>
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject UIReceiver = null;

        aircraft = mechanism == null ? null : mechanism as AircraftPhysics;
        if (aircraft != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot, false);
            UIReceiver = mechanism.gameObject;

            vtol = aircraft as VTOLPhysics;
            foreach (GameObject UIContainer in UIContainers)
                UIContainer.SetActive(true);

            // The Gear button has its very own TweenPosition animations...
            if (GearLever != null)
            {
                // Registers this object's OnGear under a reserved name among the aircraft's gear
                // receivers, so gear events play the lever tween.
                Useful.FindAndSetReceiver(
                    aircraft.GearEventReceivers, "_Reserved_PanelGame_", gameObject, "OnGear");
                int gearState = aircraft.GearStateByAnimation;
                // A gear state of 0 or -1 resets the lever tween to 1, any other state to 0, so
                // the lever starts in the position matching the gear.
                GearLever.Reset(
                    (gearState == 0 || gearState == -1) ? 1 : 0); // Hackish...
            }

            // Cockpit peculiarities...
            AircraftCockpit cockpit = aircraft.GetComponent<AircraftCockpit>();
            // Aircraft without an AircraftCockpit fall back to the stick graphic.
            AircraftCockpit.RollPitchHandle rpHandle =
                cockpit == null ? AircraftCockpit.RollPitchHandle.Stick : cockpit.RollPitchHandleType;
            RollPitchJoystick.ResetThumbPos();
            if (rpHandle == AircraftCockpit.RollPitchHandle.Stick)
            {
                RollPitchStick.enabled = true;
                RollPitchYoke.enabled = false;
            }
            else
            {
                RollPitchStick.enabled = false;
                RollPitchYoke.enabled = true;
            }

            YawJoystick.ResetThumbPos();

            // For example a four-engine jet uses ThrottleJoysticks[3]; UpdateUI later indexes that
            // joystick's drivenThumbs per engine, so it needs at least Engines.Length of them.
            if (vtol == null)
            {
                // Throttle joysticks...
                crtThrottleJoystick = ThrottleJoysticks[aircraft.Engines.Length - 1];
            }
            else
            {
                // Thrust joysticks...
                crtThrottleJoystick = ThrustJoysticks[aircraft.Engines.Length - 1];
                // The thrust angle thumb is put on its second axis at the negated normalized
                // current thrust angle.
                ThrustAngleJoystick.CalculateAndSetThumbPos(0, -vtol.NormalizedCrtThrustAng);
            }
            // Must follow the joystick choice above; it puts the thumb at the current throttle.
            ResetThrottleThumbPos();

            // The mission's current controllable, cast to AircraftUserInput; UpdateUI reads its
            // StateUI, State and ThrottleInUseNow, and the three aux commands are wired to the
            // buttons' OnClick.
            userInput = gamePanel.Mission.CrtControllable as AircraftUserInput;
            userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Gear", GearButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Reversers", ReversersButton.gameObject, "OnClick");
        }
        else
        {
            crtThrottleJoystick = null;
            userInput = null;
            vtol = null;

            foreach (GameObject UIContainer in UIContainers)
                UIContainer.SetActive(false);
        }

        // Roll/pitch and yaw joysticks get a receiver only under touch controls; otherwise their
        // receiver is left unchanged.
        if (Useful.UseTouchControls)
        {
            RollPitchJoystick.eventReceiver = UIReceiver;
            YawJoystick.eventReceiver = UIReceiver;
        }

        // Don't respond to a throttle input from a joystick that has been hidden...
        foreach (AxJoystick joystick in ThrottleJoysticks)
        {
            if (joystick != null)
            {
                joystick.transform.parent.gameObject.SetActive(joystick == crtThrottleJoystick);
                joystick.eventReceiver = joystick == crtThrottleJoystick ? UIReceiver : null;
            }
        }
        // ...another round for thrust joysticks...
        foreach (AxJoystick joystick in ThrustJoysticks)
        {
            if (joystick != null)
            {
                joystick.transform.parent.gameObject.SetActive(joystick == crtThrottleJoystick);
                joystick.eventReceiver = joystick == crtThrottleJoystick ? UIReceiver : null;
            }
        }
        // ...and for the thrust angle joystick...
        {
            // Only a VTOL shows the thrust angle joystick and VTOL thrust button, which hides the
            // flaps container; all buttons target UIReceiver, or null when nothing is linked.
            bool isVtol = vtol != null;
            ThrustAngleJoystick.transform.parent.gameObject.SetActive(isVtol);

            ThrustAngleJoystick.eventReceiver = isVtol ? UIReceiver : null;

            FlapsContainer.SetActive(!isVtol);
            VTOLThrustButton.gameObject.SetActive(isVtol);

            BrakesButton.target = UIReceiver;
            AuxBrakesButton.target = UIReceiver;
            AutoBrakesButton.target = UIReceiver;

            GearButton.target = UIReceiver;

            ReversersButton.target = UIReceiver;

            FlapsDecreaseButton.target = UIReceiver;
            FlapsIncreaseButton.target = UIReceiver;

            VTOLThrustButton.target = UIReceiver;
        }
    }


    /// <summary>
    /// Does nothing without an aircraft or while the UI state is ExclusiveAI. Engines are walked
    /// from last to first, and woAReducers counts the working ones, which decides both the throttle
    /// label and, under touch, whether the throttle thumb is parked.
    /// </summary>
    public override void UpdateUI()
    {
        if (aircraft == null)
            return;

        if (userInput.StateUI != ControlStatusUI.ExclusiveAI)
        {
            // Throttle / thrust stuff...
            float throttle = aircraft.Throttle;
            float engIdleRPM = aircraft.EngineIdleRPM;
            int woAReducers = 0;

            int i;
            for (i = aircraft.Engines.Length - 1; i >= 0; i--)
            {
                AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
                // An engine counts as working when its engine malfunction value at index i is not
                // negative, its RPM is above zero and it is not starting at idle RPM.
                bool isWorking = (aircraft.GetMalfunction(Damageable.DamageType.Engine1, i) >= 0) &&
                                 (engine.RPM > 0) && !engine.IsStarting(engIdleRPM);

                // For a non-VTOL each engine's driven thumb on the shared joystick is active only
                // while that engine works.
                if (vtol == null)
                {
                    // For an aircraft, we set the dynamically active state of the corresponding thumbs...
                    crtThrottleJoystick.drivenThumbs[i].Active = isWorking;
                }
                else
                {
                    // For a vtol, we simply change the scale of the corresponding engine energy render...
                    float engineScaleY, engRpm = engine.AbsoluteRPM;
                    // Example: with idle 600 RPM and the engine at 300, InverseLerp gives 0.5 and
                    // the bar is half of EngineBarsScaleAtIdle; at 1600 of a 2600 full RPM it sits
                    // halfway between the idle and full scales. At 0.1 RPM or less the bar is 0.
                    if (engRpm > 0.1f)
                    {
                        // There is always a bit of fuel to keep the engine running (oh well)...
                        if (engRpm < engIdleRPM)
                        {
                            engineScaleY = Mathf.Lerp(0, EngineBarsScaleAtIdle,
                                Mathf.InverseLerp(0, engIdleRPM, engRpm));
                        }
                        else
                        {
                            engineScaleY = Mathf.Lerp(EngineBarsScaleAtIdle, EngineBarsScaleFullThrust,
                                Mathf.InverseLerp(engIdleRPM, aircraft.EngineFullRPM, engRpm));
                        }
                    }
                    else
                    {
                        engineScaleY = 0;
                    }

                    Useful.ChangeTransformLocalScale(EngineBars[i], Useful.ElemName.Y, engineScaleY);
                }

                if (isWorking)
                    woAReducers++;
            }

            // With a working engine the label shows throttle as a whole percentage, e.g. 0.754
            // gives "75%", or "Reverse" with a flickering reversers light; with none working it
            // shows dashes and the light flickers only if reversers are on.
            if (woAReducers > 0)
            {
                // The general text label...
                if (!aircraft.Reversers)
                {
                    ThrottleLabel.text = string.Format("{0:F0}%", throttle * 100);
                    ReversersLight.enabled = false;
                }
                else
                {
                    ThrottleLabel.text = "Reverse";
                    ReversersLight.enabled = Useful.FlickerOn;
                }
            }
            else
            {
                ThrottleLabel.text = "- - - -";
                ReversersLight.enabled = Useful.FlickerOn && aircraft.Reversers;
            }


            // Gear annunciator...
            int gearAnnun = aircraft.GearStateByAnimation;
            GearDownSprite.enabled = gearAnnun == 1;
            GearUnlockSprite.enabled = gearAnnun < 0;


            // Auto brakes annunciator...
            AircraftPhysics.ModeAutoBrakes abMode = aircraft.AutoBrakesMode;
            // Any mode but None shows its enum name and flickers between full and 0.3 alpha.
            if (abMode == AircraftPhysics.ModeAutoBrakes.None)
            {
                AutoBrakesLight.enabled = false;
            }
            else
            {
                AutoBrakesLight.enabled = true;
                AutoBrakesLight.text = abMode.ToString();
                AutoBrakesLight.alpha = Useful.FlickerOn ? 1 : 0.3f;
            }


            // Flaps annunciator...
            int flapsIdx = aircraft.FlapsIndex;

            // Current index over the full index, e.g. "2 / 4".
            FlapsLabel.text = string.Format("{0} / {1}", flapsIdx, aircraft.IdxFlapsFull);

            bool flapsDecIsEnabled, flapsIncIsEnabled;
            // Auto flaps disable the decrease button and offer manual flaps on increase. In manual
            // mode, decrease at index 0 returns to auto; otherwise both buttons name the
            // neighbouring position, e.g. index 2 gives FLAPS 1 and FLAPS 3, and at IdxFlapsFull
            // increase is disabled and reads FLAPS FULL.
            if (aircraft.AutoFlaps)
            {
                FlapsDecreaseLabel.text = FlapsAutoString;
                flapsDecIsEnabled = false;
                FlapsIncreaseLabel.text = FlapsManualString;
                flapsIncIsEnabled = true;
            }
            else
            {
                FlapsDecreaseLabel.text = flapsIdx != 0 ? FlapsStrings[flapsIdx - 1] : FlapsAutoString;
                flapsDecIsEnabled = true;
                if (flapsIdx < aircraft.IdxFlapsFull)
                {
                    FlapsIncreaseLabel.text = FlapsStrings[flapsIdx + 1];
                    flapsIncIsEnabled = true;
                }
                else
                {
                    FlapsIncreaseLabel.text = FlapsFullString;
                    flapsIncIsEnabled = false;
                }
            }

            // Control the enabled state of the background button + label color...
            if (FlapsDecreaseProps.isEnabled != flapsDecIsEnabled)
            {
                FlapsDecreaseProps.isEnabled = flapsDecIsEnabled;
                FlapsDecreaseLabel.color = flapsDecIsEnabled ?
                    gamePanel.ColorNormal : gamePanel.ColorSelected;
            }
            if (FlapsIncreaseProps.isEnabled != flapsIncIsEnabled)
            {
                FlapsIncreaseProps.isEnabled = flapsIncIsEnabled;
                FlapsIncreaseLabel.color = flapsIncIsEnabled ?
                    gamePanel.ColorNormal : gamePanel.ColorSelected;
            }


            // VTOL-specific annunciators (Thrust stuff being at the same level)...
            if (vtol != null)
            {
                // Auto-thrust mode...
                int autoThrustState = vtol.VTOLAutoThrustState;
                // State 1 gives a steady standby light; higher states flicker, reading override
                // while the player holds the throttle and altitude hold otherwise; 0 or below
                // hides the light.
                if (autoThrustState > 0)
                {
                    VTOLThrustLight.enabled = true;

                    if (autoThrustState == 1)
                    {
                        VTOLThrustLight.text = "STNBY.";
                        VTOLThrustLight.alpha = 1;
                    }
                    else
                    {
                        VTOLThrustLight.text = userInput.ThrottleInUseNow ? "OVRRD." : "ALT.\nHOLD";
                        VTOLThrustLight.alpha = Useful.FlickerOn ? 1 : 0.3f;
                    }
                }
                else
                {
                    VTOLThrustLight.enabled = false;
                }
            }

            // The centrally located Roll/Pitch (AKA "Hover") controls...
            if ( !Useful.UseTouchControls ||
                 userInput.State != ControlStatus.Active )
            {
                // We are probably in autopilot mode, most likely going to a given WP,
                // so move controls accordingly...
                RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw);
                YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0);
                crtThrottleJoystick.CalculateAndSetThumbPos(0, throttle);
            }
            else
            {
                // Only if roll & pitch are both controlled via tilt...
                if (Useful.RollInputType == Useful.MobileControlMethod.Tilt &&
                    Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                {
                    RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw);
                }

                // Rud takes precedence over autopilot...
                if (aircraft.YawInputRaw == 0)
                    YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0);

                // Throttle...
                if (woAReducers == 0)
                {
                    // Simple art at the moment...
                    crtThrottleJoystick.CalculateAndSetThumbPos(0, 0, true);
                }
                else if (crtThrottleJoystick.IsPressed)
                {
                    userInput.ThrottleInUseNow = true; // control input takes precedence
                }
                else
                {
                    userInput.ThrottleInUseNow = false;
                    // In VTOL state 2 the thumb follows the throttle and that same value is fed
                    // back through ReceiveThrottleInput.
                    if (vtol != null && vtol.VTOLAutoThrustState == 2)
                    {
                        // We need to go the long way...
                        crtThrottleJoystick.CalculateAndSetThumbPos(0, throttle);
                        userInput.ReceiveThrottleInput(new Vector2(0, throttle));
                    }
                    else
                    {
                        // Nothing from user input, so we are probably being auto-piloted, thus...
                        // Actually, due to a weird rename to Throttle/Thrust, we can set it also this way...
                        if (aircraft.ThrottleInput == 0)
                            crtThrottleJoystick.CalculateAndSetThumbPos(0, throttle);
                    }
                }
            }

            // Roll tilt fake graphics...
            Useful.ChangeTransformLocalEulers(
                RollPitchStick.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 30);
            Useful.ChangeTransformLocalEulers(
                RollPitchYoke.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 60);
        }
    }


    /// <summary>
    /// Does nothing until both a joystick and an aircraft are linked.
    /// </summary>
    public void ResetThrottleThumbPos()
    {
        if (crtThrottleJoystick != null && aircraft != null)
            crtThrottleJoystick.CalculateAndSetThumbPos(0, aircraft.Throttle);
    }


    /// <summary>
    /// Toggle button handler; it redraws with mustShow false, so the toggle itself stays visible.
    /// </summary>
    private void OnHideShowJoystick()
    {
        joystickHiddenTiltOnly = !joystickHiddenTiltOnly;
        HideShowJoystick();
        Useful.PlayClickButtonSound();
    }
    /// <summary>
    /// Shown: the full roll/pitch joystick and its non-panning area are active and the thrust angle
    /// joystick sits at the normal X. Hidden: HiddenJoystick and the smaller non-panning area take
    /// their place and the thrust angle joystick moves to the side X.
    /// </summary>
    private void HideShowJoystick(bool mustShow = false)
    {
        bool showIt;
        if (mustShow)
        {
            showIt = true;
            HideShowRollPitchLabel.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            showIt = !joystickHiddenTiltOnly;
            HideShowRollPitchLabel.transform.parent.gameObject.SetActive(true);
            HideShowRollPitchLabel.text = joystickHiddenTiltOnly ? "SHOW\nJOYSTICK" : "HIDE\nJOYSTICK";
        }

        HideShowRollPitchObj.SetActive(showIt);

        HiddenJoystick.SetActive(!showIt);

        NonPaningAreaRollPitch.SetActive(showIt);
        NonPaningAreaSmaller.SetActive(!showIt);

        Useful.ChangeTransformLocalPos(
            ThrustAngleJoystick.transform.parent, Useful.ElemName.X,
            showIt ? ThrustAngleTransNormalPosX : ThrustAngleTransSidePosX);
    }


    /// <summary>
    /// Reached through the gear receiver registered in LinkTo; the tween plays with true only when
    /// the gear state is -1.
    /// </summary>
    private void OnGear()
    {
        if (aircraft != null)
            GearLever.Play(aircraft.GearStateByAnimation == -1);
    }
}
