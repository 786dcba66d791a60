// The game panel's controls as their prefabs join them (buttons, joysticks, camera button, panning area) and the settings' rows.
using System.Linq;
using UnityEngine;

public static partial class MainScene
{
    // The UI camera's distance (in UI pixels) at which the UI's 720 pixels fill its 60 degree view.
    private static readonly float UICameraDistance = 360f / Mathf.Tan(30f * Mathf.Deg2Rad);

    /// <summary>
    /// The settings' rows, one under the other from the top, so a press reaches the one under it.
    /// </summary>
    private static void LayOutRows(Transform menu)
    {
        int row = 0;
        foreach (Transform t in menu)
        {
            if (t.GetComponent<Collider>() != null)
            {
                t.localPosition = new Vector3(0f, 300f - 40f * row++, 0f);
            }
        }
    }

    /// <summary>
    /// The aircraft controls' buttons in a column at the right, shown with an aircraft, each sending
    /// its handler to the aircraft (the module sets the target); the hide/show joystick button holding
    /// its label; the stick (roll and pitch, in the object that button shows) and the pedals (yaw)
    /// springing back when let go; the throttle levers at the left, staying where left; the
    /// thrust-angle lever; a bar per engine.
    /// </summary>
    private static void AddAircraftControls(ModuleAircraftCtrlsUI ctrls)
    {
        Transform t = Child(ctrls.transform, "AircraftButtons").transform;
        ctrls.UIContainers = new[] { t.gameObject };
        ctrls.GearButton = PanelButton(t, "GearButton", "GEAR", "ReceiveGearInput", 0);
        ctrls.FlapsContainer = Child(t, "FlapsContainer");
        ctrls.FlapsDecreaseButton = PanelButton(ctrls.FlapsContainer.transform, "FlapsDecreaseButton", "", "ReceiveFlapsDecreaseInput", 1);
        ctrls.FlapsIncreaseButton = PanelButton(ctrls.FlapsContainer.transform, "FlapsIncreaseButton", "", "ReceiveFlapsIncreaseInput", 2);
        ctrls.FlapsDecreaseProps = ctrls.FlapsDecreaseButton.GetComponent<UIButton>();
        ctrls.FlapsIncreaseProps = ctrls.FlapsIncreaseButton.GetComponent<UIButton>();
        ctrls.FlapsDecreaseLabel = ctrls.FlapsDecreaseButton.GetComponentInChildren<UILabel>(true);
        ctrls.FlapsIncreaseLabel = ctrls.FlapsIncreaseButton.GetComponentInChildren<UILabel>(true);
        ctrls.VTOLThrustButton = PanelButton(t, "VTOLThrustButton", "VTOL", "OnVTOLThrust", 1);
        ctrls.BrakesButton = PanelButton(t, "BrakesButton", "BRAKES", "ReceiveBrakesInput", 3);
        ctrls.AuxBrakesButton = PanelButton(t, "AuxBrakesButton", "BRAKES", "ReceiveBrakesInput", 4);
        ctrls.BrakesButton.trigger = ctrls.AuxBrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
        ctrls.AutoBrakesButton = PanelButton(t, "AutoBrakesButton", "AUTO BRAKES", "ReceiveAutoBrakesInput", 5);
        ctrls.ReversersButton = PanelButton(t, "ReversersButton", "REVERSE", "ReceiveReverserInput", 6);
        ctrls.HideShowRollPitchLabel = Label(Button(ctrls.transform, "HideShowJoystickButton", null, ctrls.gameObject, "OnHideShowJoystick").transform, "HideShowRollPitchLabel", "");

        ctrls.HideShowRollPitchObj = Child(ctrls.transform, "HideShowRollPitchObj");
        ctrls.RollPitchJoystick = Joystick(ctrls.HideShowRollPitchObj.transform, "RollPitch");
        ctrls.RollPitchJoystick.functionName = "ReceiveRollPitchInput";
        PlaceJoystick(ctrls.RollPitchJoystick, -130f, -190f, 220f, 220f);
        ctrls.YawJoystick = Joystick(ctrls.transform, "Yaw");
        ctrls.YawJoystick.functionName = "ReceiveYawInput";
        ctrls.YawJoystick.yAxis = false;
        PlaceJoystick(ctrls.YawJoystick, 150f, -300f, 240f, 60f);
        foreach (AxJoystick throttle in ctrls.ThrottleJoysticks.Concat(ctrls.ThrustJoysticks))
        {
            throttle.functionName = "ReceiveThrottleInput";
            throttle.resetOnRelease = AxJoystick.ResetOnRelease.None;
            throttle.xAxis = false;
            throttle.thumb.localPosition = new Vector3(0f, -140f, 0f);
            PlaceJoystick(throttle, -560f, -160f, 80f, 280f);
        }
        // The thrust-angle lever stays where it is left; down asks for the VTOL angle.
        AxJoystick lever = ctrls.ThrustAngleJoystick;
        lever.functionName = "ReceiveThrustAngleInput";
        lever.resetOnRelease = AxJoystick.ResetOnRelease.None;
        lever.xAxis = false;
        PlaceJoystick(lever, ctrls.ThrustAngleTransNormalPosX, -200f, 60f, 200f);

        ctrls.EngineBars = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            ctrls.EngineBars[i] = Child(ctrls.transform, "EngineBar" + (i + 1)).transform;
        }
    }

    /// <summary>
    /// The vehicle controls' buttons with the handlers the vehicle's input has, shown with a vehicle,
    /// and the cargo transfer button, which the module shows with a cargo bay to pass cargo to;
    /// its steering joystick where the aircraft's stick is and its throttle where the aircraft's
    /// throttle is, both springing back when let go.
    /// </summary>
    private static void AddVehicleControls(ModuleVehicleUI vehicle)
    {
        vehicle.SteerJoystick = Joystick(vehicle.transform, "Steer");
        PlaceJoystick(vehicle.SteerJoystick, -130f, -190f, 220f, 220f);
        vehicle.ThrottleJoystick = Joystick(vehicle.transform, "Throttle");
        vehicle.ThrottleJoystick.xAxis = false;
        PlaceJoystick(vehicle.ThrottleJoystick, -560f, -160f, 80f, 280f);
        Transform t = Child(vehicle.transform, "VehicleButtons").transform;
        vehicle.UIContainers = new[] { t.gameObject };
        vehicle.BrakesButton = PanelButton(t, "BrakesButton", "BRAKES", "ReceiveBrakesInput", 3);
        vehicle.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
        vehicle.AutoBrakesButton = PanelButton(t, "AutoBrakesButton", "AUTO BRAKES", "ReceiveAutoBrakesInput", 5);
        vehicle.ReverseButton = PanelButton(t, "ReverseButton", "REVERSE", "ReceiveReverseInput", 6);
        vehicle.CargoTransferButton = PanelButton(vehicle.transform, "CargoTransferButton", "TRANSFER", "OnReceiveCargoTransferOrder", 0);
    }

    /// <summary>
    /// The camera button (its label the view's number) at the top right, the pause button at the
    /// top left with the mode buttons in a column under it and the sub-mode buttons beside them,
    /// 100 x 50 pixels each, and the panning area behind the panel's widgets, covering the screen,
    /// whose drags go to the receiver the panel sets (the camera).
    /// </summary>
    private static void AddPanelControls(PanelMainGame panel)
    {
        GameObject cam = Button(panel.SubPanel.transform, "CameraButton", null, panel.gameObject, "OnNextCamera").gameObject;
        cam.transform.localPosition = new Vector3(560f, 300f, 0f);
        cam.GetComponent<BoxCollider>().size = new Vector3(100f, 50f, 1f);
        Transform pause = panel.SubPanel.transform.Find("PauseButton");
        pause.localPosition = new Vector3(-560f, 300f, 0f);
        pause.GetComponent<BoxCollider>().size = new Vector3(100f, 50f, 1f);
        for (int i = 0; i < 3; i++)
        {
            panel.ModeButtons[i].Checkbox.transform.localPosition = new Vector3(-560f, 240f - 60f * i, 0f);
            panel.SubModeButtons[i].Checkbox.transform.localPosition = new Vector3(-450f, 240f - 60f * i, 0f);
            panel.ModeButtons[i].Checkbox.GetComponent<BoxCollider>().size = panel.SubModeButtons[i].Checkbox.GetComponent<BoxCollider>().size = new Vector3(100f, 50f, 1f);
        }
        panel.CamLabel = Label(cam.transform, "CamLabel", "");

        panel.PaningArea.transform.localPosition = new Vector3(0f, 0f, 1f);
        panel.PaningArea.gameObject.AddComponent<BoxCollider>().size = new Vector3(4000f, 4000f, 1f);
        panel.PaningArea.Receiver = new Useful.EventReceivers { CallbackFunction = "OnPaning" };
    }

    // A joystick's place on the screen (its container's), its background sprite of that size (its thumb's
    // travel) and a collider of the same size.
    private static void PlaceJoystick(AxJoystick joystick, float x, float y, float width, float height)
    {
        joystick.transform.parent.localPosition = new Vector3(x, y, 0f);
        Child(joystick.transform, "Background").AddComponent<UISprite>().transform.localScale = new Vector3(width, height, 1f);
        joystick.gameObject.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
    }

    // A game panel button in the column at the right (row 0 at the top), 100 x 50 pixels.
    private static UIButtonMessage PanelButton(Transform parent, string name, string text, string function, int row)
    {
        UIButtonMessage b = Button(parent, name, text, null, function);
        b.transform.localPosition = new Vector3(560f, 200f - 60f * row, 0f);
        b.GetComponent<BoxCollider>().size = new Vector3(100f, 50f, 1f);
        return b;
    }
}
