/*
 * Runs the vehicle control panel. LinkTo binds steering, throttle, brakes and auxiliary commands
 * to a VehiclePhysics object and its submodules, or hides and unbinds them when given anything
 * else. Each frame, UpdateUI mirrors the vehicle's state in the lights, the throttle thumb and the
 * steering wheel, then updates every submodule. The vehicle, VehicleUserInput and TrailerCoupling
 * cached by LinkTo are what the cargo, coupling and leave-vehicle handlers act on.
 */
using UnityEngine;

public class ModuleVehicleUI : ModuleGameUI
{
    public VehiclePhysics VehiclePhys { get { return vehicle; } }

    [Space(5f)]
    public SubModuleUI[] SubModules;

    [Space(5f)]
    public AxJoystick SteerJoystick;
    public UILabel SteerLabel;
    public Transform Steering;

    public AxJoystick ThrottleJoystick;

    [Space(5f)]
    public UIButtonMessage BrakesButton;
    public UIButtonMessage AutoBrakesButton;
    public UISprite AutoBrakesLight;

    [Space(5f)]
    public UIButtonMessage ReverseButton;
    public UISprite ReverseLight;

    [Space(5f)]
    public UIButtonMessage CargoTransferButton;
    public TweenColor CargoTransferTween;

    public UIButtonMessage TrailerCouplingButton;
    public TweenColor TrailerCouplingTween;


    // Non-inspector fields.

    private VehiclePhysics vehicle;     // Non-null if we have a current vehicle - to get some data and send control inputs.
    private VehicleUserInput userInput; // Used to link auxiliary commands to buttons, and to refresh user input
                                        // corresponding to chosen ways to steer.


    private TrailerCoupling coupling;   // For allowing to start vehicle coupling sequences.



    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);
    }

    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        if (enable && !inMainMenu)
        {
            if (Useful.UseTouchControls)
            {
                // The steering label is built from the bit flags in Useful.SteerInputType; for
                // example, Tilt set and Circular clear gives "TILT ON  |  JOYSTICK X-AXIS".
                string tiltLabel = (Useful.SteerInputType & Useful.MobileControlMethod.Tilt) == 0 ? "OFF" : "ON";
                string joyLabel = (Useful.SteerInputType & Useful.MobileControlMethod.Circular) == 0 ? "X-AXIS" : "CIRCULAR";
                SteerLabel.text = string.Format("TILT {0}  |  JOYSTICK {1}", tiltLabel, joyLabel);
            }
            else if (gamePanel.ShowMobileControls)
            {
                // Without touch controls but with mobile controls shown, the label is fixed.
                SteerLabel.text = "TILT ON  |  JOYSTICK X-AXIS";
            }
        }
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject eventReceiver = null;

        vehicle = !mechanism ? null : mechanism as VehiclePhysics;  // We're only interested in VehiclePhysics.

        if (vehicle != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.VehicleDrive, refreshIfSame: false);
            eventReceiver = vehicle.gameObject;  // We're about to send joystick events to this gameobject.

            // Here we assume the UI user of this module has chosen consistent UI components.
            foreach (GameObject gob in UIContainers)
            {
                gob.SetActive(true);
            }

            // The user-input component comes from the mission's current controllable, not from the
            // vehicle object.
            userInput = gamePanel.Mission.CrtControllable as VehicleUserInput;

            userInput.LinkAuxCommandToButton(
                "AutoBrakes",
                AutoBrakesButton.gameObject,
                "OnClick");
            userInput.LinkAuxCommandToButton(
                "Reversers",
                ReverseButton.gameObject,
                "OnClick");

            // Activation of proper submodules.
            foreach (SubModuleUI subModuleUI in SubModules)
            {
                // Submodules get true when a vehicle is linked and false when unlinking.
                subModuleUI.SubLinkTo(this, true);
            }

            // The coupling button appears only on vehicles carrying a TrailerCoupling, and it
            // starts without blinking.
            coupling = eventReceiver.GetComponent<TrailerCoupling>();
            TrailerCouplingButton.gameObject.SetActive(coupling != null);
            EnableDisableTrailerCouplingBlinking(false);

            RefreshCargoTransferButton(false);
        }
        else
        {
            foreach (GameObject gob in UIContainers)
            {
                gob.SetActive(false);
            }

            foreach (SubModuleUI subModuleUI in SubModules)
            {
                subModuleUI.SubLinkTo(this, false);
            }

            userInput = null;

            coupling = null;
            TrailerCouplingButton.gameObject.SetActive(false);
            CargoTransferButton.gameObject.SetActive(false);
            CargoTransferButton.target = null;
        }

        // The throttle joystick is bound only under touch controls. Steering, brakes, auto-brakes
        // and reverse are bound in every case, and they all get null when unlinking.
        if (Useful.UseTouchControls)
        {
            ThrottleJoystick.eventReceiver = eventReceiver;  // If eventReceiver is null, joystick will be reset.
        }
        SteerJoystick.eventReceiver = eventReceiver;

        BrakesButton.target = eventReceiver;
        AutoBrakesButton.target = eventReceiver;
        ReverseButton.target = eventReceiver;
    }

    public override void UpdateUI()
    {
        if (vehicle == null) return;

        int autoBrakes = vehicle.AutoBrakes;
        // An AutoBrakes value of 0 turns the light off and 1 keeps it steady; any other value
        // makes it blink with Useful.FlickerOn.
        AutoBrakesLight.enabled = autoBrakes != 0 && (autoBrakes == 1 || Useful.FlickerOn);
        ReverseLight.enabled = vehicle.Reverse && Useful.FlickerOn;

        // Unless touch controls drive an active controllable, the thumb just shows the vehicle's
        // throttle. Under active touch control it is only recentred when the throttle is zero.
        if (!Useful.UseTouchControls || gamePanel.Mission.CrtControllable.State != ControlStatus.Active)
        {
            ThrottleJoystick.CalculateAndSetThumbPos(0f, vehicle.ThrottleInput);
        }
        else
        {
            if (vehicle.ThrottleInput == 0f)  // Don't call time-consuming function if we're reading touches.
            {
                ThrottleJoystick.CalculateAndSetThumbPos(0f, 0f);
            }
        }

        // Refresh steering wheel rotation.
        float lerpVal = Mathf.InverseLerp(-vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle);
        float steeringWheelAngle = Mathf.Lerp(-Useful.GetMaxSteeringWheelAngle(), Useful.GetMaxSteeringWheelAngle(), lerpVal);
        Useful.ChangeTransformLocalEulers(Steering, Useful.ElemName.Z, -steeringWheelAngle);

        foreach (SubModuleUI subModuleUI in SubModules)
        {
            subModuleUI.UpdateUI();
        }
    }

    public override void ResetOnLinkOrCamChanged()
    {
        if (userInput != null)
        {
            CamPivot pivot = gamePanel.Cams.CrtCamPivot;
            // Free look stays on unless the current pivot's flavour is Track_Rabbit_Floating;
            // having no pivot also counts as free look.
            userInput.SetFreeLook(pivot == null || pivot.Flavo != CamPivot.Flavour.Track_Rabbit_Floating);
        }
    }

    public void RefreshCargoTransferButton(bool activateForCargoDirector = false)
    {
        if (vehicle == null) return;

        // The bay is looked for on the vehicle first, and only then on a coupled trailer.
        GameObject gob = vehicle.gameObject;
        CargoBay bay = gob.GetComponent<CargoBay>();
        if (bay == null && coupling != null && coupling.Trailer != null)
        {
            bay = coupling.Trailer.GetComponent<CargoBay>();
        }

        // Transfer modes from CargoDirector upward only show the button when the cargo director
        // asks for it.
        bool show = bay != null && (bay.HandleTransfer < CargoBay.TransferMode.CargoDirector || activateForCargoDirector);
        CargoTransferButton.gameObject.SetActive(show);
        // The button targets the bay even while hidden, and targets nothing when no bay is found.
        CargoTransferButton.target = bay == null ? null : bay.gameObject;
        if (show)
        {
            // A normal show stops the blinking and resets the tint to white; a cargo-director
            // request starts the tween.
            if (!activateForCargoDirector)
            {
                CargoTransferTween.enabled = false;
                CargoTransferTween.color = Color.white;
            }
            else
            {
                CargoTransferTween.enabled = true;
            }

            // Disabling or restoring cargo transfer button blinking + interaction goes outside here.
        }
    }

    public void EnableDisableTrailerCouplingBlinking(bool enableForCargoDirector)
    {
        // Turning blinking off also resets the tint, so the button is not left at a mid-tween
        // colour.
        TrailerCouplingTween.enabled = enableForCargoDirector;
        if (!enableForCargoDirector)
        {
            TrailerCouplingTween.color = Color.white;
        }
    }

    private void OnReceiveCouplingOrder()
    {
        if (coupling == null) return;

        // A non-negative result refreshes the cargo button, because coupling can change which
        // trailer's bay is found, and plays the click sound.
        int whoBreak = coupling.ExecuteCoupling();
        if (whoBreak >= 0)
        {
            RefreshCargoTransferButton();
            Useful.PlayClickButtonSound();
        }
    }

    private void OnSwitchVehicleToInPerson()
    {
        // The first check refuses when speed exceeds 1 and CheckOnProxy returns something. The
        // second refuses when the vehicle, or a coupled trailer, cannot be left here. Each shows
        // its own warning and returns before anything changes.
        if (vehicle.Velo > 1f && vehicle.CheckOnProxy() != null)
        {// Cannot abandon vehicle moving now.
            gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleSpeed);
            return;
        }

        if (!vehicle.CanBeLeftHere || (coupling != null && coupling.Trailer != null && !coupling.Trailer.CanBeLeftHere))
        {
            gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleHere);
            return;
        }

        PersonPhysics person = gamePanel.FindControllablePhysSystem<PersonPhysics>();

        // Turn vehicle lights off.
        ObjectLights lights = vehicle.GetComponent<ObjectLights>();
        if (lights != null)
        {
            lights.TurnLightOff();
        }

        // First look for valid exits.
        Transform proposedExit = null;
        // An exit is searched for only when the camera pivot is outside. With no valid exit, the
        // person is resettled inside the vehicle instead.
        if (!gamePanel.Cams.IsCrtPivotInside)
        {
            proposedExit = vehicle.GetComponent<PersonVehicleInteract>().GetValidPersonExitLocation(person);
        }

        // External exit... or person resettles inside.
        if (proposedExit != null)
        {
            person.ResetPos(proposedExit);
        }
        else
        {
            person.ResetPosInside(vehicle, true);
        }

        // The person is positioned before the switch, so it is already placed when control passes
        // to it.
        gamePanel.SwitchToInPerson(person);

        Useful.PlayClickButtonSound();
    }
}
