// The game panel's autopilot module: its speed, altitude and heading dials (drag areas), lights and buttons.
using UnityEngine;

public static partial class MainScene
{
    /// <summary>
    /// The autopilot's widgets in one container, shown while the autopilot is linked: the dials
    /// "APSpeedDrag", "APAltitudeDrag", "APHeadingDrag" with their labels and lights, and the
    /// buttons "APStabilizeButton", "APLoiterButton", "APHoverButton", "APSetRouteButton",
    /// "APFollowRouteButton" and "APLandNearButton".
    /// </summary>
    private static void BuildAutoPilot(ModuleAutoPilotUI ap)
    {
        GameObject m = ap.gameObject;
        Transform box = Child(ap.transform, "AutoPilotContainer", false).transform;
        ap.UIContainers = new[] { box.gameObject };
        ap.ActiveColor = Color.white;
        ap.InactiveColor = Color.gray;

        ap.SpeedModulePivot = Child(box, "SpeedModulePivot").transform;
        ap.SpeedModule = Child(box, "SpeedModule").transform;
        APDial(ap.SpeedModule, "APSpeedDrag", m, "OnAPSpeed");
        ap.SpeedValLabel = Label(ap.SpeedModule, "SpeedValLabel", "");
        ap.SpeedUnitLabel = Label(ap.SpeedModule, "SpeedUnitLabel", "");
        ap.SpeedLightOn = Child(ap.SpeedModule, "SpeedLightOn").AddComponent<UISprite>();

        ap.AltModulePivot = Child(box, "AltModulePivot").transform;
        ap.AltModule = Child(box, "AltModule").transform;
        APDial(ap.AltModule, "APAltitudeDrag", m, "OnAPAltitude");
        ap.AltValLabel = Label(ap.AltModule, "AltValLabel", "");
        ap.AltUnitLabel = Label(ap.AltModule, "AltUnitLabel", "");
        ap.AltLightOn = Child(ap.AltModule, "AltLightOn").AddComponent<UISprite>();

        Transform heading = APDial(box, "APHeadingDrag", m, "OnAPHeading");
        ap.HeadingNumericLabel = Label(heading, "HeadingNumericLabel", "");
        ap.HeadingCardinalLabel = Label(heading, "HeadingCardinalLabel", "");
        ap.HeadingLightOn = Child(heading, "HeadingLightOn").AddComponent<UISprite>();

        ap.StabilizeButtonPivot = Child(box, "StabilizeButtonPivot").transform;
        ap.StabilizeButton = Button(box, "APStabilizeButton", "STABILIZE", m, "OnAPStabilize").transform;
        ap.LoiterButtonPivot = Child(box, "LoiterButtonPivot").transform;
        ap.LoiterButton = Button(box, "APLoiterButton", "LOITER", m, "OnAPToggleLoiter").transform;
        ap.LoiterLightOn = Child(ap.LoiterButton, "LoiterLightOn").AddComponent<UISprite>();
        ap.HoverButton = Button(box, "APHoverButton", "HOVER", m, "OnAPToggleHover").transform;
        ap.HoverLightOn = Child(ap.HoverButton, "HoverLightOn").AddComponent<UISprite>();
        Button(box, "APSetRouteButton", "SET ROUTE", m, "OnAPSetRoute");
        ap.FollowRouteLightOn = Child(Button(box, "APFollowRouteButton", "FOLLOW ROUTE", m, "OnAPFollowRoute").transform, "FollowRouteLightOn").AddComponent<UISprite>();
        ap.LandNearLightOn = Child(Button(box, "APLandNearButton", "LAND NEAR", m, "OnAPLandNear").transform, "LandNearLightOn").AddComponent<UISprite>();
        LayOutAutoPilot(ap);
    }

    // A dial: a drag area that sends its drags to the module.
    private static Transform APDial(Transform parent, string name, GameObject module, string function)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<AxSimpleDrag>().Receiver = new Useful.EventReceivers { ReceiverObject = module, CallbackFunction = function };
        return go.transform;
    }

    /// <summary>
    /// The speed, altitude and heading dials in a row at the top of the screen, left of the
    /// middle, each 150 x 80 pixels (the module hangs the speed and altitude dials on their pivots).
    /// </summary>
    private static void LayOutAutoPilot(ModuleAutoPilotUI ap)
    {
        ap.SpeedModulePivot.localPosition = new Vector3(-300f, 250f, 0f);
        ap.AltModulePivot.localPosition = new Vector3(-120f, 250f, 0f);
        ap.HeadingLightOn.transform.parent.localPosition = new Vector3(60f, 250f, 0f);
        foreach (AxSimpleDrag dial in ap.GetComponentsInChildren<AxSimpleDrag>(true))
        {
            dial.GetComponent<BoxCollider>().size = new Vector3(150f, 80f, 1f);
        }
    }
}
