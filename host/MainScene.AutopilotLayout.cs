// Where the autopilot's dials lie on the game panel, so a finger pressed on one drags that one.
using UnityEngine;

public static partial class MainScene
{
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
