using System;
using UnityEngine;

public abstract class AimController : ExplicitInitBehaviour
{
    public enum AimType
    {
        MaintainDirection,      // the camera keeps its angles relative to the aircraft
        MaintainPoint           // the camera keeps looking at the point it was left on
    }

    /// <summary>
    /// One aim mode: the group of the camera pivots it uses and its angle limits, in degrees.
    /// </summary>
    [Serializable]
    public class AimModeParams
    {
        public CamPivot.Grouping Group;
        /// <summary>
        /// A second group that also selects this mode, e.g. GunshipAim for the AirGunship mode; Any for none.
        /// </summary>
        public CamPivot.Grouping SelectedByGroup = CamPivot.Grouping.Any;

        [Space(5)]
        public float MinElevationAngle = -90f;
        public float MaxElevationAngle = 20f;
        public float DefaultElevationAngle = -30f;

        [Space(5)]
        public float MinTraverseAngle = -180f;
        public float MaxTraverseAngle = 180f;
        public float DefaultTraverseAngle = 0f;

        [Space(5)]
        public int NumZoomLevels = 4;
        public float ZoomFactorPerLevel = 2f;   // each level divides the pivot's field of view by this
    }

    public AimModeParams[] AimModes;
    public AimPoint AimPoint;

    [Space(5)]
    public float PanSensitivity = 1f;           // degrees per drag unit and degree of field of view
    public float PinchZoomStep = 0.1f;          // pinch amount that changes the zoom by one level
    public float MaxLockDistance = 20000f;      // metres, farthest point MaintainPoint can hold

    public AimType AimMode { get; set; }

    /// <summary>
    /// Zoom level the camera is heading to, normalized 0 (widest) .. 1 (closest).
    /// </summary>
    public float NextZoomLevel
    {
        get
        {
            if (crtMode == null || crtMode.NumZoomLevels <= 1)
                return 0f;
            return (float)nextZoomIdx / (crtMode.NumZoomLevels - 1);
        }
    }

    protected FollowCams cams;
    protected MarkersDisplay markersDisplay;
    protected AimModeParams crtMode;
    protected float crtElevationAngle, nextElevationAngle;
    protected float crtTraverseAngle, nextTraverseAngle;

    private CamViews views;
    private int nextZoomIdx;
    private float crtFOV;
    private float pinchAccum;
    private bool hasLockedPoint;
    private Vector3 lockedPointWC;              // held point of MaintainPoint, in world container space

    public override void ExplicitInit()
    {
        cams = Useful.UseFollowCams;
        views = GetComponent<CamViews>();
        initialized = true;
    }

    protected virtual void OnDestroy()
    {
        if (crtMode != null)
            RemoveAimPointMarkers();
    }

    /// <summary>
    /// Starts the mode selected by modeGroup: its camera pivots, its default angles and the widest zoom.
    /// </summary>
    public virtual void SetCurrentAimMode(CamPivot.Grouping modeGroup, MarkersDisplay markersDisplay)
    {
        if (!initialized)
            ExplicitInit();

        AimModeParams mode = FindMode(modeGroup);
        if (mode != null && mode == crtMode)
        {
            // Same mode again: only the camera and the markers are brought back.
            if (cams.CrtCamGroup != mode.Group)
                cams.ResetCamViews(views, CamPivot.Flavour.Invalid, mode.Group);
            if (markersDisplay != this.markersDisplay)
            {
                RemoveAimPointMarkers();
                AddAimPointMarkers(markersDisplay);
            }
            return;
        }

        if (crtMode != null)
            FinishCurrentAimMode();
        if (mode == null)
            return;

        crtMode = mode;
        crtElevationAngle = nextElevationAngle = Mathf.Clamp(mode.DefaultElevationAngle, mode.MinElevationAngle, mode.MaxElevationAngle);
        crtTraverseAngle = nextTraverseAngle = Mathf.Clamp(mode.DefaultTraverseAngle, mode.MinTraverseAngle, mode.MaxTraverseAngle);
        nextZoomIdx = 0;
        pinchAccum = 0f;
        hasLockedPoint = false;

        cams.ResetCamViews(views, CamPivot.Flavour.Invalid, mode.Group);
        SetCrtPivotAimZoom(true);
        AddAimPointMarkers(markersDisplay);
    }

    protected virtual void FinishCurrentAimMode()
    {
        RemoveAimPointMarkers();
        crtMode = null;
        hasLockedPoint = false;
    }

    protected virtual void Update()
    {
        if (crtMode == null)
            return;

        // Leaving the mode's camera pivots (another camera or controllable chosen) ends the mode.
        if (cams.CrtCamGroup != crtMode.Group)
        {
            FinishCurrentAimMode();
            return;
        }

        if (!Useful.UseTouchControls)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0f)
                StepZoom(scroll > 0f ? 1 : -1);
        }

        if (AimMode == AimType.MaintainPoint && hasLockedPoint)
            AimAtLockedPoint();

        SetCrtPivotAimZoom(false);
    }

    /// <summary>
    /// Eases the angles and the field of view toward their next values (at once with reset), turns
    /// the current pivot by them and puts the aim point where the pivot looks from.
    /// </summary>
    protected virtual void SetCrtPivotAimZoom(bool reset = false)
    {
        CamPivot pivot = cams.CrtCamPivot;
        if (pivot == null)
            return;

        float fov = pivot.FieldOfView / Mathf.Pow(crtMode.ZoomFactorPerLevel, nextZoomIdx);
        if (reset)
        {
            crtElevationAngle = nextElevationAngle;
            crtTraverseAngle = nextTraverseAngle;
            crtFOV = fov;
        }
        else
        {
            // Closes 10% of the gap per frame at 60 fps, whatever the frame rate.
            float lerp = 1f - Mathf.Pow(0.9f, Time.deltaTime * 60f);
            crtElevationAngle = Mathf.Lerp(crtElevationAngle, nextElevationAngle, lerp);
            crtTraverseAngle = Mathf.Lerp(crtTraverseAngle, nextTraverseAngle, lerp);
            crtFOV = Mathf.Lerp(crtFOV, fov, lerp);
        }

        pivot.transform.localEulerAngles = new Vector3(-crtElevationAngle, crtTraverseAngle, 0f);
        cams.SetCamerasFOV(crtFOV);

        AimPoint.transform.rotation = pivot.Rotation;
        AimPoint.transform.position = pivot.Position;
    }

    protected virtual void AddAimPointMarkers(MarkersDisplay markersDisplay)
    {
        this.markersDisplay = markersDisplay;
        AimPoint.AddMarker(markersDisplay);
    }

    protected virtual void RemoveAimPointMarkers()
    {
        AimPoint.RemMarker(markersDisplay);
    }

    /// <summary>
    /// Message from the panning area: drag turns the aim within the mode's limits, pinch zooms,
    /// double click resets; releasing a drag holds the new point in MaintainPoint.
    /// </summary>
    private void OnPaning(AxSimpleDrag.DragData dragData)
    {
        if (crtMode == null)
            return;

        switch (dragData.Flag)
        {
            case AxSimpleDrag.DragFlag.Normal:
                float degPerUnit = PanSensitivity * crtFOV;
                nextTraverseAngle = Mathf.Clamp(nextTraverseAngle + dragData.DeltaX * degPerUnit, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
                nextElevationAngle = Mathf.Clamp(nextElevationAngle + dragData.DeltaY * degPerUnit, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
                hasLockedPoint = false;
                break;

            case AxSimpleDrag.DragFlag.Pinch:
                pinchAccum += dragData.DeltaY - dragData.DeltaX;
                while (pinchAccum >= PinchZoomStep) { StepZoom(1); pinchAccum -= PinchZoomStep; }
                while (pinchAccum <= -PinchZoomStep) { StepZoom(-1); pinchAccum += PinchZoomStep; }
                break;

            case AxSimpleDrag.DragFlag.EndedReset:
                nextElevationAngle = Mathf.Clamp(crtMode.DefaultElevationAngle, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
                nextTraverseAngle = Mathf.Clamp(crtMode.DefaultTraverseAngle, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
                nextZoomIdx = 0;
                hasLockedPoint = false;
                break;

            default:    // drag ended or brief click
                pinchAccum = 0f;
                LockAimedPoint();
                break;
        }
    }

    /// <summary>
    /// Message from the zoom joystick: y 0..1 picks the zoom level.
    /// </summary>
    private void ReceiveZoomInput(Vector2 input)
    {
        if (crtMode == null)
            return;
        nextZoomIdx = Mathf.RoundToInt(Mathf.Clamp01(input.y) * Mathf.Max(0, crtMode.NumZoomLevels - 1));
    }

    private AimModeParams FindMode(CamPivot.Grouping modeGroup)
    {
        foreach (AimModeParams mode in AimModes)
        {
            if (mode.Group == modeGroup)
                return mode;
        }
        if (modeGroup != CamPivot.Grouping.Any)
        {
            foreach (AimModeParams mode in AimModes)
            {
                if (mode.SelectedByGroup == modeGroup)
                    return mode;
            }
        }
        return null;
    }

    private void StepZoom(int dir)
    {
        nextZoomIdx = Mathf.Clamp(nextZoomIdx + dir, 0, Mathf.Max(0, crtMode.NumZoomLevels - 1));
    }

    /// <summary>
    /// Holds the point the aim looks at, if something is hit within MaxLockDistance.
    /// </summary>
    private void LockAimedPoint()
    {
        hasLockedPoint = false;
        CamPivot pivot = cams.CrtCamPivot;
        if (pivot == null)
            return;

        Vector3 dir = pivot.Rotation * Vector3.forward;
        RaycastHit hit;
        if (Physics.Raycast(pivot.Position, dir, out hit, MaxLockDistance, Useful.UseAmmoTargetsMng.HitLayersMask))
        {
            lockedPointWC = Useful.UseWorldContainer.ConvertToWorldCont(hit.point);
            hasLockedPoint = true;
        }
    }

    /// <summary>
    /// Next angles that make the pivot look at the held point, within the mode's limits.
    /// </summary>
    private void AimAtLockedPoint()
    {
        Transform pivotParent = cams.CrtCamPivot.transform.parent;
        if (pivotParent == null)
            return;

        Vector3 toPoint = Useful.UseWorldContainer.ConvertToWorldSpace(lockedPointWC) - cams.CrtCamPivot.Position;
        Vector3 local = pivotParent.InverseTransformDirection(toPoint);
        float traverse = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        float elevation = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;

        nextTraverseAngle = Mathf.Clamp(traverse, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
        nextElevationAngle = Mathf.Clamp(elevation, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
    }
}
