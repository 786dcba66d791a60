using UnityEngine;

public class AimPoint : MonoBehaviour
{
    /// <summary>
    /// Kind of aim point; the value is the MarkersDisplay prefab index of its marker.
    /// </summary>
    public enum TypeAim
    {
        Center = 1,
        Gun = 2,
        Orbit = 3
    }

    public TypeAim TypeAimPoint = TypeAim.Center;

    private MarkersDisplay shownOn;
    private int markerId = -1;

    /// <summary>
    /// Shows the marker; a marker already shown is replaced, so it is never doubled.
    /// </summary>
    public void AddMarker(MarkersDisplay markersDisplay)
    {
        if (markersDisplay == null)
            return;

        if (shownOn != null)
            RemMarker(shownOn);

        markerId = markersDisplay.AddMarker(this);
        shownOn = markersDisplay;
    }

    public void RemMarker(MarkersDisplay markersDisplay)
    {
        if (markersDisplay == null || markersDisplay != shownOn)
            return;

        markersDisplay.RemoveMarker(markerId);
        shownOn = null;
        markerId = -1;
    }
}
