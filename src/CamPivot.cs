using UnityEngine;

/// <summary>
/// The pose comes from this transform; the kind of view and its follow parameters from the
/// inspector fields below.
/// </summary>
public class CamPivot : MonoBehaviour
{
    /// <summary>
    /// Kind of view. Ordered: Extra1 and above are special views.
    /// </summary>
    public enum Category
    {
        Undefined = 0,
        Floating = 1,
        Interior = 2,
        Cinematic = 3,
        Extra1 = 10
    }

    /// <summary>
    /// Saved as ints (PlayerPrefs "CamFlavours" and "CamUsedLast", FollowCams.CamFlavours), so the
    /// numbers never change. One order, by kind of view, in steps of ten so each kind has room:
    /// exterior 1, floating 10.., attached 20.., cockpit 30.., orbit 40, weapon 50.., person 60.
    /// 0 is no flavour (an empty slot) and 255 (Invalid) the menu's "disabled" separator.
    /// </summary>
    public enum Flavour
    {
        Exterior = 1,
        Forward_Floating = 10,
        Track_Rabbit_Floating = 11,
        Forward_Attached = 20,
        Left_Attached = 21,
        Cockpit_Captain = 30,
        Cockpit_Copilot = 31,
        Cockpit_Center = 32,
        Cockpit_Close_Captain = 33,
        Cockpit_Close_Copilot = 34,
        Cockpit_Instruments = 35,
        Free_Orbit = 40,
        Weapon_Near = 50,
        Weapon_Top = 51,
        Person_Attached = 60,
        Invalid = 255
    }

    /// <summary>
    /// Set of pivots switched through together; Any is no filter. The default groups of the
    /// aircraft, vehicle and person equal Any: FollowCams.ResetCamViews picks them by craft type,
    /// and FollowCams switches in the order set in MenuSettings (CamFlavours) only while its group
    /// is Any. The special groups (aim, weapons) switch through their own pivots only.
    /// </summary>
    public enum Grouping
    {
        Any = 0,
        AircraftDefault = Any,
        VehicleBase = Any,
        PersonBase = Any,
        AircraftAim = 10,
        GunshipAim = 11,
        AirSearchCam = 12,
        AirWeapon = 13,
        AirGunship = 14
    }

    public Flavour Flavo = Flavour.Invalid;
    public Category Categ = Category.Undefined;
    public Grouping Group = Grouping.Any;
    /// <summary>
    /// Where the vehicle's cockpit shows its HUD and screens while this view is on (None: not shown).
    /// </summary>
    public Cockpit.HUDPivot HUDType = Cockpit.HUDPivot.None;

    /// <summary>
    /// Moves and turns rigidly with the vehicle (with optional elastic shaking).
    /// </summary>
    [Space(5)]
    public bool IsAttached;
    public bool IsZoomable = true;
    /// <summary>
    /// Near clip plane shrinks when the view gets close to the environment.
    /// </summary>
    public bool VariableClipPlanes;

    [Space(5)]
    public float FieldOfView = 60f;
    /// <summary>
    /// Follow distance behind and height above the pivot.
    /// </summary>
    public float PrmDistance = 20f;
    public float PrmHeight = 5f;
    /// <summary>
    /// Interior views: 0 rigid to 1 most shaking. Attached views: above 0 shaking, 0 rigid, below 0
    /// (down to -1) the view lags behind the vehicle's turns.
    /// </summary>
    public float PrmElasticity;
    /// <summary>
    /// Lateral shift (m) of an interior view when looking to the side.
    /// </summary>
    public float PrmLateralTurnDev;

    public bool IsFloating
    {
        get { return Categ == Category.Floating; }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    public Quaternion Rotation
    {
        get { return transform.rotation; }
    }

    public Vector3 EulerAngles
    {
        get { return transform.eulerAngles; }
    }

    public Quaternion ParentRotation
    {
        get { return transform.parent != null ? transform.parent.rotation : Quaternion.identity; }
    }

    /// <summary>
    /// Right axis of the vehicle carrying the pivot.
    /// </summary>
    public Vector3 LateralAxis
    {
        get { return transform.parent != null ? transform.parent.right : transform.right; }
    }

    /// <summary>
    /// PrmDistance behind the pivot along its own forward, and PrmHeight above it along its own up
    /// when addHeight is set.
    /// </summary>
    public Vector3 GetPositionWithDistHeight(bool addHeight)
    {
        Vector3 pos = transform.position - transform.forward * PrmDistance;
        if (addHeight)
        {
            pos += transform.up * PrmHeight;
        }
        return pos;
    }
}
