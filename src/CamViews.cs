using UnityEngine;

public class CamViews : MonoBehaviour
{
    /// <summary>
    /// In switching order; when left empty, the CamPivots of the children in hierarchy order.
    /// </summary>
    [SerializeField]
    private CamPivot[] pivots;

    /// <summary>
    /// Shown only while seated here (with the near camera on).
    /// </summary>
    public GameObject[] NearObjects;

    /// <summary>
    /// Seats close to walls or glass: a seated view uses a smaller near clip plane.
    /// </summary>
    public bool IsSeatingCloseToEnv;

    private PhysSystem physSystem;
    private Interior interior;
    private Cockpit cockpit;
    private bool interiorLookedUp;
    private bool interiorShownByCam;

    public CamPivot[] Pivots
    {
        get
        {
            if (pivots == null || pivots.Length == 0)
                pivots = GetComponentsInChildren<CamPivot>(true);
            return pivots;
        }
    }

    public PhysSystem PhysSystem
    {
        get
        {
            if (physSystem == null)
                physSystem = GetComponent<PhysSystem>();
            return physSystem;
        }
    }

    /// <summary>
    /// Null when the object has no interior.
    /// </summary>
    public Interior Interior
    {
        get
        {
            LookUpParts();
            return interior;
        }
    }

    public void ChangeNearObjects(bool show)
    {
        foreach (GameObject nearObj in NearObjects)
        {
            nearObj.SetActive(show);
        }
    }

    public CamPivot FindCamPivotByFlavour(CamPivot.Flavour flavour)
    {
        foreach (CamPivot pivot in Pivots)
        {
            if (pivot.Flavo == flavour)
                return pivot;
        }
        return null;
    }

    /// <summary>
    /// Position of the pivot among the pivots of the group, or -1.
    /// </summary>
    public int FindCamPivotIdxInGroup(CamPivot.Flavour flavour, CamPivot.Grouping group)
    {
        int idx = 0;
        foreach (CamPivot pivot in Pivots)
        {
            if (group == CamPivot.Grouping.Any || pivot.Group == group)
            {
                if (pivot.Flavo == flavour)
                    return idx;
                idx++;
            }
        }
        return -1;
    }

    public int GetNumPivotsFromGroup(CamPivot.Grouping group)
    {
        int numPivots = 0;
        foreach (CamPivot pivot in Pivots)
        {
            if (group == CamPivot.Grouping.Any || pivot.Group == group)
                numPivots++;
        }
        return numPivots;
    }

    /// <summary>
    /// Called by FollowCams once nextPivot is current: the interior is shown by the camera only
    /// from an interior view (its receivers then redo the sound damping), and the cockpit shows
    /// its model inside and its HUD and screens where the view's HUDType says.
    /// </summary>
    public void PrepareSwitchToNewCamPivot(CamPivot nextPivot, CamPivot oldPivot, FollowCams cams)
    {
        bool inside = nextPivot.Categ == CamPivot.Category.Interior;
        if (inside || interiorShownByCam)
            ShowInteriorByCam(inside);
        ShowCockpit(inside, nextPivot.HUDType);
    }

    /// <summary>
    /// Called by FollowCams when it leaves these views for another object's.
    /// </summary>
    public void UnloadCamViews(FollowCams cams)
    {
        if (interiorShownByCam)
            ShowInteriorByCam(false);
        ShowCockpit(false, Cockpit.HUDPivot.None);
    }

    private void LookUpParts()
    {
        if (!interiorLookedUp)
        {
            interior = GetComponent<Interior>();
            cockpit = GetComponent<Cockpit>();
            interiorLookedUp = true;
        }
    }

    /// <summary>
    /// Only a cockpit its mission object has initialized is switched.
    /// </summary>
    private void ShowCockpit(bool inside, Cockpit.HUDPivot hudType)
    {
        LookUpParts();
        if (cockpit == null || !cockpit.IsInitialized)
            return;
        if (cockpit.IsInside != inside)
            cockpit.PrepareForInsideView(inside);
        cockpit.SwitchHUDAndScreens(hudType);
    }

    private void ShowInteriorByCam(bool show)
    {
        interiorShownByCam = show;
        if (Interior != null)
            Interior.ChangeInnerObjectsVisibility(show, 1);
    }
}
