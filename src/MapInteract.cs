/*
 * Turns the map's buttons, toggles, mouse wheel and drag gestures into calls on MapDisplay. Reset
 * must run first, and MapDisplay calls it when an interactive map opens: it stores the mission and
 * sets which controls are enabled for the mission type. The toggle handlers set setItem, which
 * decides what a brief tap places in OnPaning: 1 places the user marker, 2 the landing runway, 3 a
 * new checkpoint, and 0 nothing. crtIdxCP tracks the selected free-flight checkpoint used by the
 * remove, step and drag handlers, and other drags pan, pinch-zoom or reset the view.
 */
using UnityEngine;

[RequireComponent(typeof(MapDisplay))]
public class MapInteract : MonoBehaviour
{
    [Space(5)]
    public MapDisplay Map;

    [Space(5)]
    public UILabel FocusPlayerLabel;
    public UIButton FocusMarkerBttn;
    public UIButton FocusOtherBttn;
    [Space(5)]
    public UIButton RemMarkerBttn;
    public UIButton SetLndgRunwayBttn;
    public UIButton RemLndgRunwayBttn;
    public UIButton AddPointBttn;
    public UIButton RemCrtPointBttn;
    public UIButton PrevCrtPointBttn;
    public UIButton NextCrtPointBttn;
    public UILabel CrtPointLabel;
    public UILabel MoveCrtPointInfoLabel;

    /// <summary>
    /// Zoom limits for the wheel and for pinch; MaxZoom is also the focus zoom for a non-mechanical
    /// controlled system.
    /// </summary>
    public float MinZoom = 0.5f;
    public float MaxZoom = 8f;
    /// <summary>
    /// Zoom used when focusing on a mechanical controlled system, on the marker or on another
    /// system.
    /// </summary>
    public float FocusZoom = 4f;
    /// <summary>
    /// Wheel zoom change per unit of scroll per second of real time.
    /// </summary>
    public float ZoomRate = 100f;

    Mission mission;
    /// <summary>
    /// Tap mode set by the toggles and read by OnPaning.
    /// </summary>
    int setItem;
    /// <summary>
    /// Index of the selected checkpoint among the non-landing ones, or -1 when there is none.
    /// </summary>
    int crtIdxCP;
    /// <summary>
    /// Cycling indices passed by ref to FocusIsland and FocusOther, which advance them.
    /// </summary>
    int idxFocusIsland;
    int idxFocusOther;

    //--------------------------------------------------------------------------
    static readonly string FocusOn = "FOCUS ON\n";
    /// <summary>
    /// The focus label text is FocusOn followed by one of these.
    /// </summary>
    static readonly string FocusAircraft = "AIRCRAFT";
    static readonly string FocusVehicle = "VEHICLE";
    static readonly string FocusPerson = "PLAYER";

    //--------------------------------------------------------------------------
    public void Reset(Mission mission, int numOther)
    {
        this.mission = mission;
        idxFocusIsland = 0;
        idxFocusOther = 0;

        // Focus button on the player.
        var controllable = mission.CrtControllable;
        // The label names the kind of the controlled system; an aircraft or vehicle also lowers
        // numOther by one before the focus-other button is enabled.
        string m = FocusOn;
        PhysSystem ph = controllable.PhysSystem;
        if (ph.TypeSystem != PhysTypeSystem.Person)
        {
            if (ph.TypeSystem == PhysTypeSystem.Aircraft)
                m += FocusAircraft;
            else
                m += FocusVehicle;
            numOther--;
        }
        else
        {
            m += FocusPerson;
        }
        FocusPlayerLabel.text = m;

        // Other can be selected only if exists.
        FocusOtherBttn.isEnabled = numOther > 0;

        // Free flight enables landing and checkpoint editing. Other missions uncheck the
        // set-landing and add-point toggles and disable every editing control.
        if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight)
        {
            SetLndgRunwayBttn.isEnabled = true;
            RemLndgRunwayBttn.isEnabled = mission.GetCheckpointByType(Checkpoint.CheckType.Landing, false) != null;
            AddPointBttn.isEnabled = true;
            RefreshCrtPointElements(reset: true);
        }
        else
        {
            var btn = SetLndgRunwayBttn.GetComponent<UICheckbox>();
            if (btn.isChecked)
                btn.isChecked = false;
            btn = AddPointBttn.GetComponent<UICheckbox>();
            if (btn.isChecked)
                btn.isChecked = false;

            SetLndgRunwayBttn.isEnabled = false;
            RemLndgRunwayBttn.isEnabled = false;
            AddPointBttn.isEnabled = false;
            RemCrtPointBttn.isEnabled = false;
            PrevCrtPointBttn.isEnabled = false;
            NextCrtPointBttn.isEnabled = false;
            CrtPointLabel.enabled = false;
            MoveCrtPointInfoLabel.enabled = false;
        }
    }

    //--------------------------------------------------------------------------
    public void UpdateMouseZoom()
    {
        // Only without touch controls. The step is additive: a scroll of 0.1 over 0.02 s at rate
        // 100 adds 0.2, and the result is clamped to MinZoom..MaxZoom.
        if (!Useful.UseTouchControls)
        {
            float inp = Input.GetAxis("Mouse ScrollWheel");
            if (inp != 0f)
            {
                float crtZoom = Map.CrtZoom;
                float nextZoom = Mathf.Clamp(crtZoom + inp * Useful.RealDT * ZoomRate, MinZoom, MaxZoom);
                
                Vector3 mousePos = Input.mousePosition;
                // Center at 0,0 and normalize.
                float ox = 2f * mousePos.x / Screen.width - 1f;
                float oy = 2f * mousePos.y / Screen.height - 1f;
                // Use screen aspect.
                ox *= Useful.UseScreenAspect;

                Map.Zoom(ox, oy, crtZoom, nextZoom);
            }
        }
    }

    //--------------------------------------------------------------------------
    void OnFocusControllable()
    {
        Controllable k = mission.CrtControllable;
        if (k != null)
        {
            PhysSystem ph = k.PhysSystem;
            float zoom;
            // Non-mechanical systems get the closest zoom.
            if (ph.IsMechanical)
            {
                zoom = FocusZoom;
            }
            else
            {
                zoom = MaxZoom;
            }
            Map.Focus(ph.Position, zoom);
            Useful.PlayClickButtonSound();
        }
    }

    //--------------------------------------------------------------------------
    void OnFocusIsland()
    {
        Map.FocusIsland(ref idxFocusIsland);
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnFocusMarker()
    {
        Map.FocusMarker(FocusZoom);
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnFocusOther()
    {
        Map.FocusOther(ref idxFocusOther, FocusZoom);
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnSetMarker(int val)
    {
        // Only a value of ±2 acts: positive selects marker mode and negative clears the mode. The
        // landing and add-point toggles below follow the same rule.
        if (Mathf.Abs(val) == 2)
        {
            setItem = (val <= 0 ? 0 : 1);
            Useful.PlayClickButtonSound();
        }
    }

    //--------------------------------------------------------------------------
    void OnRemoveMarker()
    {
        // Hides the marker and disables the buttons that need one.
        Map.RefreshMarker(false);
        RemMarkerBttn.isEnabled = false;
        FocusMarkerBttn.isEnabled = false;
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnSetLandingRunway(int val)
    {
        if (Mathf.Abs(val) == 2)
        {
            setItem = (val <= 0 ? 0 : 2);
            Useful.PlayClickButtonSound();
        }
    }

    //--------------------------------------------------------------------------
    void OnRemoveLandingRunway()
    {
        Map.RefreshLanding(false);
        RemLndgRunwayBttn.isEnabled = false;
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnAddPoint(int val)
    {
        if (Mathf.Abs(val) == 2)
        {
            setItem = (val <= 0 ? 0 : 3);
            Useful.PlayClickButtonSound();
        }
    }

    //--------------------------------------------------------------------------
    void OnRemoveCrtPoint()
    {
        // Removes the selected checkpoint, then clamps the selection to the shorter list.
        if (crtIdxCP >= 0)
        {
            Map.RefreshCP(crtIdxCP, 0);
            RefreshCrtPointElements();
            Useful.PlayClickButtonSound();
        }
    }

    //--------------------------------------------------------------------------
    void OnPrevCrtPoint()
    {
        // No bound check happens here; RefreshCrtPointElements disables prev and next at the ends
        // and clamps the index.
        crtIdxCP--;
        RefreshCrtPointElements();
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnNextCrtPoint()
    {
        crtIdxCP++;
        RefreshCrtPointElements();
        Useful.PlayClickButtonSound();
    }

    //--------------------------------------------------------------------------
    void OnCrtPointPaning(AxSimpleDrag.DragData dragData)
    {
        // Drags the selected checkpoint: Began shows the move hint, and each Normal step hides it
        // and moves the checkpoint by the drag delta.
        if (crtIdxCP < 0)
            return;

        if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
        {
            if (MoveCrtPointInfoLabel.enabled)
                MoveCrtPointInfoLabel.enabled = false;
            // Move the checkpoint.
            Map.RefreshCP(crtIdxCP, 2, dragData.DeltaX, dragData.DeltaY);
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.Began)
        {
            MoveCrtPointInfoLabel.enabled = true;
        }
    }

    //--------------------------------------------------------------------------
    void RefreshCrtPointElements(bool reset = false)
    {
        // Counts and indices cover only the non-landing checkpoints.
        int numNoLand = mission.NumCheckpointsNoLanding;
        bool activate = numNoLand > 0;
        RemCrtPointBttn.isEnabled = activate;
        if (reset)
        {
            if (activate)
            {
                // Current point is the first not collected one.
                crtIdxCP = 0;
                // Picks the first uncollected checkpoint among the first numNoLand - 1, else the
                // last one. With 3 points and the first two collected, the loop stops at its bound
                // and selects index 2.
                for (; crtIdxCP < numNoLand - 1; ++crtIdxCP)
                    if (mission.AllCheckpoints[crtIdxCP].IsCollected == Checkpoint.Collected.TBD)
                        break;
                PrevCrtPointBttn.isEnabled = crtIdxCP > 0;
                NextCrtPointBttn.isEnabled = crtIdxCP < numNoLand - 1;
            }
            else
            {
                crtIdxCP = -1;
                PrevCrtPointBttn.isEnabled = false;
                NextCrtPointBttn.isEnabled = false;

            }
        }
        else
        {
            // Decreased the number of checkpoints.
            crtIdxCP = Mathf.Clamp(crtIdxCP, -1, numNoLand - 1);
            // After the clamp an empty list leaves the index at -1, because both bounds become -1.
            PrevCrtPointBttn.isEnabled = crtIdxCP > 0;
            NextCrtPointBttn.isEnabled = crtIdxCP < numNoLand - 1;
        }

        CrtPointLabel.enabled = activate;
        if (activate)
        {
            // Shown 1-based, so index 1 of 3 reads "2 / 3".
            CrtPointLabel.text = string.Format("{0} / {1}", crtIdxCP + 1, numNoLand);
        }
        MoveCrtPointInfoLabel.enabled = activate;
        // An index of -1 hides the highlight.
        Map.RefreshCrtCPHighlight(crtIdxCP);
    }

    //--------------------------------------------------------------------------
    void OnPaning(AxSimpleDrag.DragData dragData)
    {
        if (dragData.Flag == AxSimpleDrag.DragFlag.EndedBrief)
        {
            if (setItem == 1)
            {
                Map.RefreshMarker(true, dragData.OffsetX, dragData.OffsetY);
                RemMarkerBttn.isEnabled = true;
                FocusMarkerBttn.isEnabled = true;
                Useful.PlayClickButtonSound();
            }
            else if (setItem == 2)
            {
                if (Map.RefreshLanding(true, dragData.OffsetX, dragData.OffsetY))
                {
                    RemLndgRunwayBttn.isEnabled = true;
                    Useful.PlayClickButtonSound();
                }
                else
                {
                    RemLndgRunwayBttn.isEnabled = false;
                }
            }
            else if (setItem == 3)
            {
                // Inserts after the selected checkpoint, or at 0 when none is selected, and
                // selects the new one only if placement succeeded.
                if (Map.RefreshCP(crtIdxCP + 1, 1, dragData.OffsetX, dragData.OffsetY))
                {
                    // Actually added a point.
                    crtIdxCP++;
                    RefreshCrtPointElements();
                    Useful.PlayClickButtonSound();
                }
            }
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
        {
            Map.ResetScalePos();
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
        {
            Map.MoveWith(dragData.DeltaX, dragData.DeltaY);
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
        {
            // The zoom ratio is DeltaY / DeltaX, applied around the pinch offset.
            Map.ZoomBy(dragData.OffsetX, dragData.OffsetY,
                dragData.DeltaY / dragData.DeltaX, MinZoom, MaxZoom);
        }
    }
}
