/*
 * Drives a Unity camera that follows the selected camera pivot of the current CamViews. Each
 * frame, OnPreCull picks a placement from the pivot's kind: floating follow, tracking or
 * auto-rotate, interior look-around, free orbit, attached (rigid, shaking or lagging), person, or
 * a plain fixed pose. SetCamPivot is where a pivot switch resets the shared state before OnPreCull
 * uses it: offsets, shake, FOV limits and clip planes. OnPaning writes drag and pinch input into
 * that same state. FixedUpdate drives the wind sound from the physics speed, shifts the world back
 * toward the origin once the camera strays past RepositionThreshold, and then runs the registered
 * fixed-step callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake reads the Camera on this object into MainCamera, so the attribute makes sure one is
/// present.
/// </summary>
[RequireComponent (typeof (Camera))]
public class FollowCams : MonoBehaviour
{
    /// <summary>
    /// Wind settings: FixedUpdate turns the physics speed into a 0..1 fraction of WindMaxSpeed, or
    /// of WindMaxSpeedPerson for a person pivot. That fraction sets the pitch between the two pitch
    /// bounds and the volume as a share of WindVolume.
    /// </summary>
    [Range(0f, 1f)] public float WindVolume = 0.15f;
    public float WindMinPitch = 0.2f;
    public float WindMaxPitch = 0.7f;
    public float WindMaxSpeed = 100f;
    public float WindMaxSpeedPerson = 10f;

    /// <summary>
    /// Second camera whose field of view SetCamerasFOV keeps equal to MainCamera's. While it is
    /// enabled, person-mode clip planes switch to the seated or default values.
    /// </summary>
    public Camera NearCamera;

    /// <summary>
    /// SelectNextCamPivot cycles only through the first NumActiveFlavours entries. SetFlavours sets
    /// that count to the index of an Invalid entry, and SelectCamPivot replaces any flavour found
    /// at or past that index with CamFlavours[0].
    /// </summary>
    [Space (4f)]
    public CamPivot.Flavour[] CamFlavours; // all possible, with spaces inbetween
    public int NumActiveFlavours { get; private set; }

    /// <summary>
    /// Spring constants for ApplyShaking: ComputeInterior uses the interior one and ComputeAttached
    /// the exterior one. Both, and the damper, are multiplied by elastCoef. Shaking happens only
    /// while elastCoef lies strictly between 0 and MaxElastCoef.
    /// </summary>
    [Space (8f)]
    public float ShakeSpringCoefInterior = 1200f;
    public float ShakeSpringCoefExterior = 40f;
    public float ShakeDamperCoef = 8f;
    /// <summary>
    /// MinElastCoef is also used as a plain 0.1 fraction, by ResetOrbitPos for the starting
    /// distance and by OnPaning for the floating height limit.
    /// </summary>
    const float MinElastCoef = 0.1f;
    const float MaxElastCoef = 5f;

    /// <summary>
    /// Near-plane distances that SetClipPlanes uses in person mode. Awake derives the near-check
    /// sphere offsets and radius from PersonNearPlaneMed once, so later edits of it leave the
    /// checks unchanged.
    /// </summary>
    [Space (8f)]
    public float PersonNearPlaneMin = 0.1f;
    public float PersonNearPlaneMed = 0.4f;
    [Space (8f)]
    public float SeatedNearPlaneMin = 0.5f;
    public LayerMask PersonNearCheckLayers;

    /// <summary>
    /// Bounds for the free-orbit desiredDistance, applied after scroll and pinch zoom.
    /// ResetOrbitPos also picks its starting distances between them.
    /// </summary>
    [Space (8f)]
    public float MaxDistance = 100f;
    public float MinDistance = 3f;

    /// <summary>
    /// OnPreCull sends MainCamera to each of these receivers after the camera has been placed.
    /// SetTrackOther looks for the tracked object among them to decide on delayed tracking.
    /// </summary>
    [Space (8f)]
    public List<Useful.EventReceivers> CamPosReceivers; // called before Fixed
    const float ReposDuration = 0.2f; // called after Fixed, objects must be rigidbodies
    /// <summary>
    /// Distance from the world origin that triggers ComputeReposition. Awake squares it so the
    /// check can compare sqrMagnitude without a square root.
    /// </summary>
    [Space (8f)]
    public float RepositionThreshold = 1000f;
    /// <summary>
    /// Entries present before the first AddReposObject or ClearAndDestroyReposObjects call count as
    /// defaults, and ClearAndDestroyReposObjects never destroys them.
    /// </summary>
    public List<Transform> RepositionObjects; // also children
    public List<ParticleSystem> RepositionParticles;
    public List<Useful.EventReceivers> RepositionReceivers;
    /// <summary>
    /// -1 means the number of default entries in RepositionObjects has not been recorded yet.
    /// </summary>
    private int numDefaultReposObjects = -1;

    /// <summary>
    /// Invoked at the end of every FixedUpdate, after the reposition check and the wind update.
    /// </summary>
    event Useful.SimpleEventHandler fixedUpdates;

    [Space (8f)]
    public AudioListener AudioListener;
    public AudioClip WindClip;

    public GameObject[] HUDItemsUI;
    [Space (8f)]
    public Transform CalibrateHUDGyro;

    public Camera MainCamera { get; private set; }
    private AudioSource windSoundSource;

    // primitive / forces effects
    private Vector3 shakeSpeed;
    /// <summary>
    /// Spring state of ApplyShaking. SetCamPivot zeroes both when entering an interior or attached
    /// pivot, so motion from the previous view does not carry over.
    /// </summary>
    private Vector3 shakeOffset;

    // related to previous state
    private float repositionThresholdSq;
    /// <summary>
    /// Buffer reused by ComputeReposition for every particle system. It only grows, up to the
    /// largest maxParticles seen.
    /// </summary>
    private ParticleSystem.Particle[] tempReposParticles;
    /// <summary>
    /// Holds float.MinValue until the first world shift, and while it does the check runs from
    /// OnPreCull rather than FixedUpdate. After a shift it starts at ReposDuration and counts down
    /// in FixedUpdate.
    /// </summary>
    private float reposTimer;
    /// <summary>
    /// ComputeFollow records the camera's height offset from its target and that offset's rate of
    /// change each frame. During a shift it extrapolates the offset instead of chasing the target
    /// height, which has jumped.
    /// </summary>
    private float reposCameraHeightDiff;
    private float reposCameraHeightDelta;

    /// <summary>
    /// Current CamViews, or null when there is none; FixedUpdate skips the wind update while it is
    /// null.
    /// </summary>
    private CamViews views;
    // pivot
    private CamPivot crtPivot;
    /// <summary>
    /// Any means SelectNextCamPivot cycles through CamFlavours; any other group means it cycles
    /// through the pivots of views.Pivots that belong to that group.
    /// </summary>
    private CamPivot.Grouping groupPivots;
    /// <summary>
    /// Index of crtPivot's flavour in CamFlavours, or -1 when the flavour is not listed, because
    /// SetCamPivot sets it with FindIndex.
    /// </summary>
    private int crtFlavourIdx;
    // primitive
    private float eulerAngleXOffset;
    /// <summary>
    /// Pan offsets in degrees applied on top of the pivot. The Y offset is used by both floating
    /// and attached pivots, the X offset only by attached ones, and SetCamPivot clears them for
    /// those kinds.
    /// </summary>
    private float eulerAngleYOffset;

    // defaults / ranges
    const float InsideLowLimitFOV = 20f;
    const float OutsideLowLimitFOV = 20f;
    /// <summary>
    /// Clip planes from the inspector, captured in Awake and restored whenever no variable or
    /// person plane applies.
    /// </summary>
    private float defaultNearPlane;
    private float defaultFarPlane;
    // far
    [Range(0f, 0.1f)] [Space (8f)] public float HeightLerp = 0.04f;
    [Range(0.01f, 0.1f)] public float RotationLerp = 0.015f;
    /// <summary>
    /// 0 scales the fraction linearly with frame time. Any other value uses 1-(1-f)^(dt*60), which
    /// gives the same result per unit of time at any frame rate.
    /// </summary>
    [Space (5f)] public int SmoothVersion = 1;
    [Space (5f)] public float AutoRotateAngularSpeed = 10f;
    /// <summary>
    /// OnPreCull's tracking calls lower trackTransitionAnim from PI by PI*ChangeTrackingSpeed per
    /// second. At 0.5 one such call per frame would take 2 s to finish the transition.
    /// </summary>
    public float ChangeTrackingSpeed = 0.5f;
    /// <summary>
    /// Factors on the floating pivot's height and distance, read through HeightReduced and
    /// DistanceReduced. ResetCamViews sets both back to 1, and SetReducedDistHeightFactor animates
    /// them.
    /// </summary>
    [Range(0.4f, 1f)] public float ReducedDistFactor = 1f;
    [Range(0.4f, 1f)] public float ReducedHeightFactor = 1f;
    // inside
    private Vector3 viewEulerDefault; //constant
    /// <summary>
    /// viewEulerNow holds the applied look angles. viewEulerPrev holds the angles at drag start,
    /// and its z acts as a flag: a negative value makes ComputeInterior ease back toward
    /// viewEulerDefault.
    /// </summary>
    private Vector3 viewEulerNow;
    private Vector3 viewEulerPrev;
    private float lateralTurnDeviation;
    /// <summary>
    /// Its meaning depends on the pivot. Interior pivots get Lerp(MaxElastCoef, MinElastCoef,
    /// elasticity), while attached pivots copy the elasticity directly. In ComputeAttached a
    /// positive value means shaking, zero means rigid, and a negative value means elastic lag.
    /// </summary>
    private float elastCoef;
    /// <summary>
    /// In each current/limit FOV pair, a current value of 0 means it was never set. A limit of 0,
    /// or any limit at or below the low limit, turns zooming off, because each FOV function
    /// requires limit &gt; low limit.
    /// </summary>
    private float insideCurrentFOV;
    private float insideLimitFOV;
    /// <summary>
    /// OnPaning multiplies this by the current FOV, so the view pans more slowly when zoomed in.
    /// </summary>
    [Range(0.5f, 4f)] [Space (8f)] public float PanSensitivity = 2.5f;
    public float LimitViewAngleSide = 170f;
    /// <summary>
    /// Negative euler x pitches the view up, so the upward limit is negative.
    /// </summary>
    public float LimitViewAngleUp = -45f; // looking up
    public float LimitViewAngleDn = 60f; // looking down
    public float FloatPanSensitivity = 200f;
    public float FloatPanHeightMultip = 10f;
    public float FloatPanLimitDeltaAng = 200f;
    public float InsideZoomRateMouse = 1000f;
    public float InsideZoomRatePinch = 100f;
    // fly
    private float height;
    /// <summary>
    /// Follow offsets of a floating pivot. SetCamPivot initialises them from PrmHeight and
    /// PrmDistance, and a vertical pan in OnPaning changes height.
    /// </summary>
    private float distance;
    /// <summary>
    /// When set on a floating pivot, ComputeTracking aims from the pivot toward this transform and
    /// replaces ComputeFollow. trackVerticalAngleOffset raises the aimed point by that angle.
    /// </summary>
    private Transform trackOther;
    private float trackTransitionAnim;
    private float trackVerticalAngleOffset;
    /// <summary>
    /// Camera forward captured on the first frame of a tracking transition; the direction is
    /// slerped from it toward the target.
    /// </summary>
    private Vector3 pinnedDirection;
    /// <summary>
    /// True when a CamPosReceiver belongs to the tracked object. In that case OnPreCull tracks only
    /// after those receivers have run.
    /// </summary>
    private bool delayedTracking;
    private bool autoRotate;
    private float outsideCurrentFOV;
    private float outsideLimitFOV;
    public float OutsideZoomRateMouse = 1000f;
    public float OutsideZoomRatePinch = 100f;
    // orbit
    private float mouseX;
    /// <summary>
    /// Orbit drag input written by OnPaning and consumed by ComputeOrbit.
    /// </summary>
    private float mouseY;
    private float xDeg;
    private float yDeg;
    /// <summary>
    /// Eases toward desiredDistance in ComputeOrbit. A value of 0 tells ResetOrbitPos the orbit has
    /// never been initialised.
    /// </summary>
    private float currentDistance;
    private float desiredDistance;
    public float XSpeed = 10;
    public float YSpeed = 10;
    public int YMinLimit = 0;
    public int YMaxLimit = 70;
    public float ZoomRateMouse = 60.0f;
    public float ZoomRatePinch = 6.0f;
    public float ZoomDampening = 5.0f;
    /// <summary>
    /// Fraction by which orbit yaw input decays toward zero on each ComputeOrbit frame, which gives
    /// the spin its inertia.
    /// </summary>
    public float InertiaLerpFactor = 0.5f;

    /// <summary>
    /// Captures the default clip planes and derives the near-check spheres: with PersonNearPlaneMed
    /// at 0.4 the side offset is 0.16, the forward offset 0.28 and the radius 0.3. It also stores
    /// this instance in Useful.UseFollowCams and marks that no world shift has happened yet.
    /// </summary>
    void Awake ()
    {
        MainCamera = GetComponent<Camera>();
        defaultNearPlane = MainCamera.nearClipPlane;
        defaultFarPlane = MainCamera.farClipPlane;
        personNearCheckMask = PersonNearCheckLayers.value;
        personNearX = 0.4f * PersonNearPlaneMed;
        personNearZ = 0.7f * PersonNearPlaneMed;
        personNearRad = 0.75f * PersonNearPlaneMed;

        Useful.UseFollowCams = this;
        repositionThresholdSq = RepositionThreshold * RepositionThreshold;
        reposTimer = float.MinValue;
        // Dynamic mode updates the listener's velocity in the frame loop, which matches a camera
        // moved in OnPreCull rather than by physics.
        AudioListener.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
    }

    void Start ()
    {
        // Creates the wind source and routes it into the SFX manager's inside mixer group. It
        // starts at once, and FixedUpdate then sets its pitch and volume every step.
        windSoundSource = Useful.AddSoundEffect (gameObject, WindClip, true, 0f, 1f, false, -99f, 99f, 1f, 500f);
        windSoundSource.outputAudioMixerGroup = Useful.UseSFXManager.InsideMixerGroup;
        windSoundSource.Play ();
    }

    void OnDestroy ()
    {
        Useful.RemoveSoundSource (windSoundSource);
    }

    /// <summary>
    /// Wind example: with WindMaxSpeed 100 and a speed of 50, b is 0.5, so pitch is Lerp(0.2, 0.7,
    /// 0.5) = 0.45 and volume is 0.5 * 0.15 = 0.075.
    /// </summary>
    void FixedUpdate ()
    {
        // The check moves here only after the first shift has set reposTimer. Before that,
        // OnPreCull performs it.
        if (reposTimer != float.MinValue)
        {
            ComputeReposition ();
        }

        if (views != null)
        {
            float a = !IsCrtPivotPerson ? WindMaxSpeed : WindMaxSpeedPerson;
            float b = Mathf.InverseLerp (0f, a, views.PhysSystem.Velo);
            windSoundSource.pitch = Mathf.Lerp (WindMinPitch, WindMaxPitch, b);

            // Inside a cabin only the volume is halved; the pitch stays as computed.
            if (crtPivot.Categ == CamPivot.Category.Interior)
                b *= 0.5f;
            Useful.ChangeSoundSourceVolumeSelf (windSoundSource, b * WindVolume);
        }

        if (fixedUpdates != null)
        {
            fixedUpdates ();
        }
    }

    public CamPivot CrtCamPivot { get { return crtPivot; } }
    public CamPivot.Category CrtCamGategory { get { return crtPivot != null ? crtPivot.Categ : CamPivot.Category.Undefined; } }
    public CamPivot.Grouping CrtCamGroup { get { return crtPivot != null ? crtPivot.Group : CamPivot.Grouping.Any; } }
    public bool IsCrtPivotSpecial { get { return crtPivot != null && crtPivot.Categ >= CamPivot.Category.Extra1; } }
    public bool IsCrtPivotInside { get { return crtPivot != null && crtPivot.Categ == CamPivot.Category.Interior; } }
    public bool IsCrtPivotPerson { get { return crtPivot != null && crtPivot.Flavo == CamPivot.Flavour.Person_Attached; } }
    public bool IsCrtPivotHorizontal { get { return crtPivot != null && (crtPivot.IsFloating || crtPivot.Categ == CamPivot.Category.Cinematic); } }

    /// <summary>
    /// Examples: the third of 12 cameras gives "03/12", and the third of 5 gives "3 / 5".
    /// </summary>
    public string CrtCamString
    {
        get
        {
            int crtIdx, numTotal;
            if (groupPivots == CamPivot.Grouping.Any)
            {
                crtIdx = crtFlavourIdx;
                numTotal = NumActiveFlavours;
                // In Any mode, a pivot whose flavour is not among the active ones shows "-".
                if (crtIdx >= numTotal)
                    return "-";
            }
            else
            {
                if (crtPivot != null && views != null)
                {
                    crtIdx = views.FindCamPivotIdxInGroup (crtPivot.Flavo, groupPivots);
                    numTotal = views.GetNumPivotsFromGroup (groupPivots);
                }
                else
                    return "-";
            }
            if (numTotal >= 10)
                return string.Format ("{0:00}/{1:00}", crtIdx + 1, numTotal);
            return string.Format ("{0} / {1}", crtIdx + 1, numTotal);
        }
    }

    /// <summary>
    /// Returns 0 at the pivot's widest FOV and 1 at InsideLowLimitFOV. For example, with a limit of
    /// 60 and a current FOV of 40 it returns 0.5.
    /// </summary>
    public float CrtRelativeFOVPerson { get { return Mathf.InverseLerp (insideLimitFOV, InsideLowLimitFOV, insideCurrentFOV); } }

    public PhysSystem CrtCamPhysSystem { get { return views == null ? null : views.PhysSystem; } }

    public float MaxViewingDistance { get { return defaultFarPlane; } }

    public bool AutoRotateAroundTarget
    {
        get { return autoRotate; }
        set
        {
            // Turning auto-rotate off arms a full tracking transition, so the next tracking pass
            // starts from the current forward instead of snapping.
            autoRotate = value;
            if (value == false)
                trackTransitionAnim = Mathf.PI;
        }
    }

    /// <summary>
    /// Floating height and distance after the dezoom factors; every floating placement reads these.
    /// </summary>
    private float HeightReduced { get { return height * ReducedHeightFactor; } }
    private float DistanceReduced { get { return distance * ReducedDistFactor; } }
    #region camera pivot relative positioning
    /// <summary>
    /// Places the camera right before culling. The branches are tested in order, so a floating
    /// pivot wins over its category and Interior wins over Cinematic and attached.
    /// </summary>
    void OnPreCull ()
    {
        // Does nothing for render-to-texture passes, and without a pivot.
        if (Useful.IsRenderingInTexture || crtPivot == null)
            return;

        // Until the first shift, the reposition check runs once per rendered frame here.
        if (reposTimer == float.MinValue)
            ComputeReposition ();

        if (crtPivot.IsFloating)
        {
            // Floating priority is auto-rotate, then tracking, then follow. While tracking is
            // delayed, ComputeTracking(true) returns true without moving the camera, so follow is
            // skipped as well.
            if (!ComputeAutoRotate () && !ComputeTracking (true))
                ComputeFollow ();
        }
        else if (crtPivot.Categ == CamPivot.Category.Interior)
        {
            ComputeInterior ();
        }
        else if (crtPivot.Categ == CamPivot.Category.Cinematic)
        {
            if (crtPivot.Flavo == CamPivot.Flavour.Free_Orbit)
                ComputeOrbit ();
        }
        else if (crtPivot.IsAttached)
        {
            ComputeAttached ();
        }
        else if (crtPivot.Flavo == CamPivot.Flavour.Person_Attached)
        {
            ComputePerson ();
        }
        else
        {
            // Pivots of any other kind take the pivot's pose directly, with optional near-plane
            // adaptation.
            transform.position = crtPivot.GetPositionWithDistHeight (true);
            transform.rotation = crtPivot.Rotation;
            if (crtPivot.VariableClipPlanes)
                SetClipPlanes (2, true);
        }

        // Receivers run after placement, so they can react to the camera's final pose for this
        // frame.
        foreach (Useful.EventReceivers evReceiver in CamPosReceivers)
        {
            evReceiver.SendMessage (MainCamera);
        }

        // Second tracking pass. For delayed tracking this is the only one, and it runs after
        // receivers such as the tracked object have updated their positions.
        if (crtPivot.IsFloating)
        {
            // smooth rotate to tracking if needed
            ComputeTracking (false);
        }

        Useful.UseSFXManager.RefreshInsideAttenuation ();
    }

    #region compute attatched
    /// <summary>
    /// Places an attached camera. A positive elastCoef means spring shaking without pan offsets,
    /// zero means rigidly on the pivot with the pan offsets applied, and a negative value means the
    /// camera lags the pivot's rotation elastically.
    /// </summary>
    void ComputeAttached ()
    {
        Vector3 position = crtPivot.Position;
        Quaternion rotation = crtPivot.Rotation;

        if (elastCoef > 0f)
        {
            transform.position = ApplyShaking (position, false);
            transform.rotation = rotation;
        }
        else
        {
            if (elastCoef == 0f)
            {
                transform.position = position;
                transform.rotation = rotation * Quaternion.Euler (new Vector3 (-eulerAngleXOffset, eulerAngleYOffset, 0f));
            }
            else
            {
                // Lag example: with elastCoef -0.1 at 60 fps the catch-up fraction is 1-0.9 = 0.1.
                // As |eulerAngleYOffset| goes from 90 to 140 the fraction rises to 1, so
                // far-turned views follow the pivot at once.
                float deltaTime = Time.deltaTime;
                float lerp = Mathf.InverseLerp (90f, 140f, Mathf.Abs (eulerAngleYOffset));
                lerp = Mathf.Lerp (1f - Mathf.Pow (1f + elastCoef, deltaTime * 60f), 1f, lerp);

                Vector3 forwardAxis;
                Vector3 forward = crtPivot.transform.forward;
                // originPos is the point on the pivot's forward axis level with the CamViews
                // origin, and the camera swings around it.
                float distToPivotPlane = Vector3.Dot (forward, views.transform.position - position);
                Vector3 originPos = position + forward * distToPivotPlane;
                Vector3 newPositon = originPos - transform.position;
                if (eulerAngleXOffset != 0f || eulerAngleYOffset != 0f)
                {
                    // Pan offsets rotate the target orientation around the views' up and right
                    // axes before the lag is applied.
                    rotation = Quaternion.AngleAxis (eulerAngleYOffset, views.transform.up) * Quaternion.AngleAxis (-eulerAngleXOffset, views.transform.right) * rotation;
                    forward = rotation * Vector3.forward;
                    forwardAxis = rotation * Vector3.up;
                }
                else
                {
                    forwardAxis = crtPivot.transform.up;
                }
                // Projects the camera-to-origin vector onto the target forward and up axes. This
                // builds a look direction that keeps the camera's current lean but drops any
                // sideways offset.
                float pivotPlaneDist = Vector3.Dot (forward, newPositon);// offset front-back
                float pivotPlaneSide = Vector3.Dot (forwardAxis, newPositon);// offset up-down
                forward = forward * pivotPlaneDist + forwardAxis * pivotPlaneSide;
                forwardAxis = Vector3.Slerp (transform.up, forwardAxis, 10f * lerp);
                // Blends the look toward the target rotation by lerp, then puts the camera back at
                // the same distance from originPos along the new forward.
                transform.rotation = Quaternion.Slerp (Quaternion.LookRotation (forward, forwardAxis), rotation, lerp);
                transform.position = originPos - (transform.forward * distToPivotPlane);
            }
        }

        FOVKeyboardZoom (OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
    }
    #endregion

    #region compute person attached
    /// <summary>
    /// Person view: pivot pose plus near-plane checks every frame, since the environment around a
    /// walking person changes constantly.
    /// </summary>
    void ComputePerson ()
    {
        transform.position = crtPivot.Position;
        transform.rotation = crtPivot.Rotation;
        SetClipPlanes (1, true);
        FOVKeyboardZoom (InsideZoomRateMouse, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
    }
    #endregion

    #region compute interior

    /// <summary>
    /// Interior look-around: pivot position plus lateral slide and spring shake, with a rotation
    /// made of the parent rotation and the pan angles.
    /// </summary>
    void ComputeInterior ()
    {
        // Reset flag set by a drag that ended with a reset. It eases 5% per frame back to the
        // default and keeps viewEulerPrev in step, so a new drag starts from the eased angles.
        if (viewEulerPrev.z < 0f) // reset
        {
            viewEulerNow = Vector3.Lerp (viewEulerNow, viewEulerDefault, 0.05f);
            viewEulerPrev.x = viewEulerNow.x;
            viewEulerPrev.y = viewEulerNow.y;
        }

        float fraction = Mathf.Sign (lateralTurnDeviation);// if 0, that will be on neutral position is not affected anyway
        // With LimitViewAngleSide 170 and a positive deviation, yaw 10 gives 0, yaw 90 gives 0.5
        // and yaw 170 gives 1. Looking to the opposite side clamps to 0, so there is no slide.
        fraction = Mathf.InverseLerp (fraction * 10f, fraction * LimitViewAngleSide, viewEulerNow.y);
        Vector3 newTargetPosition = crtPivot.Position + crtPivot.LateralAxis * lateralTurnDeviation * fraction;
        transform.position = ApplyShaking (newTargetPosition, true);
        transform.rotation = crtPivot.ParentRotation * Quaternion.Euler (viewEulerNow);

        FOVKeyboardZoom (InsideZoomRateMouse, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
    }

    #endregion

    #region compute fly

    /// <summary>
    /// Follows a floating pivot from behind, easing its yaw toward the pivot yaw plus the pan
    /// offset and its height toward the pivot height plus HeightReduced, at DistanceReduced behind
    /// it.
    /// </summary>
    void ComputeFollow ()
    {
        float deltaTime = Time.deltaTime;

        float targetDegrees = crtPivot.EulerAngles.y + eulerAngleYOffset;
        float targetHeight = crtPivot.Position.y + HeightReduced;

        float angles = transform.eulerAngles.y;
        float currentHeight = transform.position.y;
        // Per-frame fraction example: with RotationLerp 0.015 at 30 fps, version 0 gives 0.03 and
        // version 1 gives 1-0.985^2 = 0.0298.
        if (SmoothVersion == 0)
        {
            angles = Mathf.LerpAngle (angles, targetDegrees, RotationLerp * deltaTime * 60f);
            currentHeight = Mathf.Lerp (currentHeight, targetHeight, HeightLerp * deltaTime * 60f);
        }
        else
        {
            angles = Mathf.LerpAngle (angles, targetDegrees, 1f - Mathf.Pow (1f - RotationLerp, deltaTime * 60f));
            currentHeight = Mathf.Lerp (currentHeight, targetHeight, 1f - Mathf.Pow (1f - HeightLerp, deltaTime * 60f));
        }

        Quaternion rotation = Quaternion.Euler (0f, angles, 0f);
        Vector3 newPosition = crtPivot.Position - (rotation * Vector3.forward * DistanceReduced);
        // Outside a shift it takes the eased height and records the offset and its rate. The
        // tiny-dt guard avoids dividing by zero on a paused frame.
        if (reposTimer <= 0f)
        {
            newPosition.y = currentHeight;
            float heightDiff = currentHeight - targetHeight;
            reposCameraHeightDelta = (deltaTime <= 0.000001f) ? 0f : (heightDiff - reposCameraHeightDiff) / deltaTime;
            reposCameraHeightDiff = heightDiff;
        }
        else
        {
            reposCameraHeightDiff += reposCameraHeightDelta * deltaTime;
            // During a shift the extrapolated offset is weighted by reposTimer/ReposDuration:
            // fully at 0.2 s left, and half at 0.1 s left.
            newPosition.y = Mathf.Lerp (currentHeight, targetHeight + reposCameraHeightDiff, reposTimer / ReposDuration);
        }
        transform.position = newPosition;

        transform.LookAt (crtPivot.transform);
        FOVKeyboardZoom (OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
    }

    /// <summary>
    /// Aims from above the pivot toward trackOther and puts the camera DistanceReduced behind the
    /// pivot on that line. It returns false only when nothing is tracked.
    /// </summary>
    bool ComputeTracking (bool skipIfDelayed)
    {
        if (trackOther == null)
            return false;

        // to remove delay, tell other object to recompute position before tracking
        if (delayedTracking == true)
        {
            if (skipIfDelayed == true)
                return true;
        }
        float deltaTime = Time.deltaTime;

        Vector3 posOther = trackOther.position;
        float customVerticalAngle = trackVerticalAngleOffset;
        Vector3 pivotPos = crtPivot.Position + Vector3.up * HeightReduced;

        Vector3 targetDir = posOther - pivotPos;
        float hypotenuse = targetDir.magnitude;
        // Raises the aimed point by distance * tan(offset). For example, 100 m away with a 10°
        // offset gives about 17.6 m.
        float tangentXhypo = hypotenuse * Mathf.Tan (customVerticalAngle * Mathf.Deg2Rad);
        posOther += Vector3.up * tangentXhypo;

        targetDir = posOther - pivotPos;
        targetDir.Normalize ();
        if (trackTransitionAnim > 0f)
        {
            // The value is exactly PI only on the first pass after a transition was armed, so the
            // start direction is pinned once.
            if (trackTransitionAnim == Mathf.PI)
                pinnedDirection = transform.forward;

            trackTransitionAnim = Mathf.Clamp (trackTransitionAnim - Mathf.PI * ChangeTrackingSpeed * deltaTime, 0f, Mathf.PI);
            if (trackTransitionAnim > 0f)
            {
                // Cosine easing runs from 0 at PI to 1 at 0, which makes the swing start and end
                // slowly.
                float lerpFract = (Mathf.Cos (trackTransitionAnim) + 1f) / 2f;
                targetDir = Vector3.Slerp (pinnedDirection, targetDir, lerpFract);
            }
        }
        transform.position = pivotPos - targetDir * DistanceReduced;
        transform.rotation = Quaternion.LookRotation (targetDir);

        FOVKeyboardZoom (OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
        return true;
    }

    /// <summary>
    /// Circles the pivot while auto-rotate is on: the forward turns by AutoRotateAngularSpeed
    /// degrees per real second, which is 10°/s by default, and the camera looks back at the pivot.
    /// </summary>
    bool ComputeAutoRotate ()
    {
        if (autoRotate == false)
            return false;

        Vector3 posPivot = crtPivot.Position;
        float dist = DistanceReduced;

        transform.position = posPivot - Quaternion.Euler (0f, AutoRotateAngularSpeed * Useful.RealDT, 0f) * transform.forward * dist;
        transform.LookAt (crtPivot.transform);

        return true;
    }
    #endregion

    #region compute orbit

    /// <summary>
    /// Free orbit: applies pending drag input to the angles, applies scroll zoom proportional to
    /// the distance, eases the distance, then places the camera.
    /// </summary>
    void ComputeOrbit ()
    {
        float deltaTime = Time.deltaTime;

        bool hasChanged = false;
        if (mouseX != 0f || mouseY != 0f)
        {
            hasChanged = true;
            xDeg += mouseX * XSpeed;
            yDeg -= mouseY * YSpeed;
            yDeg = Useful.ClampAngle (yDeg, YMinLimit, YMaxLimit);

            // Yaw input halves each frame at the default 0.5 factor, giving an inertial spin;
            // pitch input is used once.
            mouseX = Mathf.Lerp (mouseX, 0f, InertiaLerpFactor);
            mouseY = 0f;
        }

        if (Useful.UseTouchControls == false)
        {
            float scrollAxis = Input.GetAxis ("Mouse ScrollWheel");
            if (scrollAxis != 0f)
            {
                // Zoom is relative to the current distance. A scroll of 0.1 at 1/60 s with rate 60
                // shrinks a 50 m distance by 5 m.
                desiredDistance -= (scrollAxis * deltaTime) * ZoomRateMouse * Mathf.Abs (desiredDistance);

                desiredDistance = Mathf.Clamp (desiredDistance, MinDistance, MaxDistance);
            }
        }

        currentDistance = Mathf.Lerp (currentDistance, desiredDistance, deltaTime * ZoomDampening);

        SetOrbitPosRot (crtPivot.Position, hasChanged);
    }

    /// <summary>
    /// Rotation is written only when the angles changed; the position is always put on the forward
    /// line at currentDistance.
    /// </summary>
    void SetOrbitPosRot (Vector3 pivotPos, bool setRotation)
    {
        if (setRotation)
            transform.rotation = Quaternion.Euler (yDeg, xDeg, 0f);

        transform.position = pivotPos - transform.forward * currentDistance;
    }

    /// <summary>
    /// Initialises the orbit only once, while currentDistance is 0. With the default bounds it
    /// starts at 12.7 m and eases out to 51.5 m from the current viewing angle.
    /// </summary>
    void ResetOrbitPos (Vector3 pivotPos)
    {
        if (currentDistance == 0f)
        {
            currentDistance = Mathf.Lerp (MinDistance, MaxDistance, MinElastCoef);
            desiredDistance = Mathf.Lerp (MinDistance, MaxDistance, 0.5f);
            transform.LookAt (pivotPos, Vector3.up);
            // Signs the yaw by which way the camera's right axis turned from world right; the
            // pitch is the angle between the camera's up and world up.
            float offset = Vector3.Cross (Vector3.right, transform.right).y > 0f ? -1 : 1;
            xDeg = offset * Vector3.Angle (Vector3.right, transform.right);
            yDeg = Vector3.Angle (Vector3.up, transform.up);
        }
    }

    #endregion

    /// <summary>
    /// Once the camera lies farther than the threshold from the origin, subtracts the camera
    /// position from the listed objects, world-space particles and receivers, so that point becomes
    /// the new origin. It returns true when a shift happened.
    /// </summary>
    private bool ComputeReposition ()
    {
        Vector3 vReposOffset = transform.position;// reposition offset
        if (vReposOffset.sqrMagnitude < repositionThresholdSq)
        {
            if (reposTimer > 0f)
                reposTimer -= Time.deltaTime;
            return false;
        }

        // Starts the window in which ComputeFollow extrapolates its height instead of following
        // the jump.
        reposTimer = ReposDuration;// will lerp up camera pivot and fly camera

        foreach (Transform objTransform in RepositionObjects)
        {
            objTransform.position -= vReposOffset;
        }

        int i;
        ParticleSystem particleSys;
        // Goes backwards so that removing destroyed systems does not skip entries.
        for (i = RepositionParticles.Count - 1; i >= 0; i--)
        {
            particleSys = RepositionParticles[i];
            if (particleSys == null)
            {
                RepositionParticles.RemoveAt (i);
                continue;
            }

            // Local-space particles move with their transform, so only world-space systems are
            // shifted.
            if (particleSys.simulationSpace != ParticleSystemSimulationSpace.World)
                continue;

            if (tempReposParticles == null || tempReposParticles.Length < particleSys.maxParticles)
                tempReposParticles = new ParticleSystem.Particle[particleSys.maxParticles];

            int n = particleSys.GetParticles (tempReposParticles);
            for (int j = n - 1; j >= 0; j--)
            {
                tempReposParticles[j].position -= vReposOffset;
            }
            // Writes back only the n live particles read from the shared buffer.
            particleSys.SetParticles (tempReposParticles, n);
        }

        foreach (Useful.EventReceivers evReceiver in RepositionReceivers)
        {
            evReceiver.SendMessage (vReposOffset);
        }
        return true;
    }

    #endregion

#region static test methods
    /// <summary>
    /// Returns the flavour list as plain ints.
    /// </summary>
    public int[] GetFlavours ()
    {
        int[] flavs = new int[CamFlavours.Length];
        for (int i = flavs.Length - 1; i >= 0; i--) 
        {
            flavs[i] = (int)CamFlavours[i];
        }
        return flavs;
    }

    /// <summary>
    /// Overwrites CamFlavours from vals, which must not be longer than it, and keeps the current
    /// flavour selected at its new index. atStart selects index 0 instead.
    /// </summary>
    public void SetFlavours (int[] vals, bool atStart = false)
    {
        CamPivot.Flavour lastFlavour = crtFlavourIdx < 0 ? CamPivot.Flavour.Invalid : CamFlavours[crtFlavourIdx];
        for (int i = 0; i < vals.Length; i++) 
        {
            CamPivot.Flavour flav = (CamPivot.Flavour)vals[i];
            CamFlavours[i] = flav;
            if (flav == CamPivot.Flavour.Invalid)
            {
                // The active count becomes the index of an Invalid entry; with several Invalid
                // entries the last one wins.
                NumActiveFlavours = i;
            }
            else if (flav == lastFlavour)
            {
                crtFlavourIdx = i;
            }
        }
        if (atStart)
            crtFlavourIdx = 0;
    }
#endregion

#region logic related to camera selection

    /// <summary>
    /// Switches to new views: unloads the old ones, infers the pivot group from the physics type
    /// when Any is given, clears tracking and dezoom, then selects a pivot.
    /// </summary>
    public void ResetCamViews (CamViews views, CamPivot.Flavour resetToFlavour = CamPivot.Flavour.Invalid, CamPivot.Grouping group = CamPivot.Grouping.Any)
    {
        if (this.views != null && this.views != views)
            this.views.UnloadCamViews (this);
        this.views = views;

        if (group == CamPivot.Grouping.Any)
        {
            if (views != null)
            {
                PhysTypeSystem physType = views.PhysSystem.TypeSystem;
                if (physType == PhysTypeSystem.Aircraft)
                    group = CamPivot.Grouping.AircraftDefault;
                else if (physType == PhysTypeSystem.Vehicle)
                    group = CamPivot.Grouping.VehicleBase;
                else // type person
                    group = CamPivot.Grouping.PersonBase;
            }
            else
            {
                group = CamPivot.Grouping.AircraftDefault; // attempt at default
            }
        }
        groupPivots = group;

        trackOther = null;
        ReducedDistFactor = ReducedHeightFactor = 1f;
        if (views != null)
        {
            bool wasFound = false;
            // Tries the requested flavour in any group, otherwise the remembered flavour but only
            // within the group, and falls back to the next pivot.
            if (resetToFlavour != CamPivot.Flavour.Invalid)
            {
                wasFound = SelectCamPivot (resetToFlavour, true);
            }
            else if (crtFlavourIdx >= 0)
            {
                wasFound = SelectCamPivot (CamFlavours[crtFlavourIdx], true, groupPivots);
            }
            if (wasFound == false)
                SelectNextCamPivot (true);
        }
        else
        {
            crtPivot = null;
        }
    }

    public bool SelectCamPivot (CamPivot.Flavour flavour, bool setDefaultPos = false, CamPivot.Grouping useGroup = CamPivot.Grouping.Any)
    {
        // A view the settings have disabled (listed past NumActiveFlavours) falls back to the first enabled one.
        if (Array.IndexOf (CamFlavours, flavour) >= NumActiveFlavours)
            flavour = CamFlavours[0];
        CamPivot foundPivot = views.FindCamPivotByFlavour (flavour);
        // Fails without changing anything when the pivot is missing or outside the requested
        // group.
        if (foundPivot == null || (useGroup != CamPivot.Grouping.Any && foundPivot.Group != useGroup))
            return false;

        SetCamPivot (foundPivot, setDefaultPos);
        return true;
    }

    // used only when scrolling between camera pivots
    public CamPivot.Flavour SelectNextCamPivot (bool setDefaultFollowPos = false)
    {
        // In Any mode it steps through the active flavours with wraparound and stops at the first
        // that resolves. In group mode it takes the first pivot of the group after the current
        // one. For example, with group pivots A, B, C and current C, it wraps to A.
        int idxFound = -1;
        if (groupPivots == CamPivot.Grouping.Any)
        {
            // try all registered cameras
            for (int retry = NumActiveFlavours - 1; retry >= 0; retry--)
            {
                crtFlavourIdx = (crtFlavourIdx + 1) >= NumActiveFlavours ? 0 : (crtFlavourIdx + 1);
                CamPivot.Flavour flav = CamFlavours[crtFlavourIdx];
                if (SelectCamPivot (flav, setDefaultFollowPos))
                    return flav;
            }
        }
        else
        {
            // try only cameras specific to this group
            CamPivot.Flavour flavFound = (crtPivot == null ? CamPivot.Flavour.Invalid : crtPivot.Flavo);
            bool limitFound = false;
            for (int i = 0; i < views.Pivots.Length; i++) 
            {
                CamPivot piv = views.Pivots[i];
                if (piv.Group == groupPivots)
                {
                    if (limitFound)
                    {
                        SetCamPivot (piv, setDefaultFollowPos);
                        return piv.Flavo;
                    }
                    if (piv.Flavo == flavFound)
                        limitFound = true;
                    if (idxFound < 0)
                        idxFound = i;
                }
            }
        }
        // Fallback: the first pivot of the group, or Pivots[0] when none matched; this call does
        // not set the default position.
        if (views.Pivots.Length > 0)
        {
            SetCamPivot (views.Pivots[Mathf.Max (0, idxFound)]);
            return crtPivot.Flavo; // default
        }

        crtPivot = null;
        return CamPivot.Flavour.Invalid; // no camera was found
    }

    /// <summary>
    /// Makes nextPivot current. It resets the state of that pivot kind, sets the FOV, records the
    /// flavour index, informs the views, and then sets the clip planes.
    /// </summary>
    private void SetCamPivot (CamPivot nextPivot, bool setDefaultPos = false)
    {
        Vector3 posPivot = nextPivot.Position;
        bool categInsideDesired = false;
        bool flavPersonDesired = (nextPivot.Flavo == CamPivot.Flavour.Person_Attached);

        #region reset shared camera properties
        if (nextPivot.IsFloating == true)
        {
            distance = nextPivot.PrmDistance;
            height = nextPivot.PrmHeight;
            eulerAngleYOffset = 0f;
            // Places the camera behind and above the pivot at once instead of easing in from the
            // old view.
            if (setDefaultPos)
            {
                float angles = nextPivot.EulerAngles.y;
                float currentHeight = posPivot.y + HeightReduced;
                Quaternion rotation = Quaternion.Euler (0f, angles, 0f);
                transform.position = posPivot;
                transform.position -= rotation * Vector3.forward * DistanceReduced;
                Useful.ChangeTransformPos (transform, Useful.ElemName.Y, currentHeight);
                transform.LookAt (posPivot);
            }
            reposCameraHeightDiff = 0f;
            reposCameraHeightDelta = 0f;
        }
        else
        {
            if (trackOther != null)
                trackOther = null;
            if (nextPivot.Categ == CamPivot.Category.Interior)
            {
                categInsideDesired = true;
                // With MaxElastCoef 5 and MinElastCoef 0.1, an elasticity of 0 gives 5, which
                // means no shaking, and an elasticity of 1 gives 0.1.
                elastCoef = Mathf.Lerp (MaxElastCoef, MinElastCoef, nextPivot.PrmElasticity);
                viewEulerDefault = nextPivot.transform.localEulerAngles;
                if (viewEulerDefault.x > 180f) 
                    viewEulerDefault.x -= 360f; // simplify euler angles from (0f, 360f) to (-180f, 180f)
                if (viewEulerDefault.y > 180f) 
                    viewEulerDefault.y -= 360f; // simplify euler angles from (0f, 360f) to (-180f, 180f)
                viewEulerDefault.z = 0f;
                viewEulerPrev = viewEulerNow = viewEulerDefault;
                shakeSpeed = shakeOffset = Vector3.zero;
                lateralTurnDeviation = nextPivot.PrmLateralTurnDev;
            }
            else if (nextPivot.IsAttached)
            {
                transform.position = nextPivot.Position;
                transform.rotation = nextPivot.Rotation;
                elastCoef = nextPivot.PrmElasticity;
                shakeSpeed = shakeOffset = Vector3.zero;
                eulerAngleXOffset = 0f;
                eulerAngleYOffset = 0f;
            }
            else if (nextPivot.Flavo == CamPivot.Flavour.Free_Orbit)
            {
                ResetOrbitPos (posPivot);
                SetOrbitPosRot (posPivot, true);
            }
        }
        #endregion

        #region set current camera fov
        float crtFOV = nextPivot.FieldOfView;
        // The user's zoom is kept across pivots when it is within the new limit. For example, with
        // a limit of 60, a current FOV of 40 stays, a current of 0 becomes 60, and a current of 70
        // drops to 60. Interior and person pivots share the inside pair.
        if (nextPivot.IsZoomable)
        {
            if ((categInsideDesired || flavPersonDesired)) // cabinas (no ghost)
            {
                insideLimitFOV = crtFOV;
                if (insideCurrentFOV == 0f || insideCurrentFOV > insideLimitFOV)
                {
                    insideCurrentFOV = crtFOV;
                }
                else
                {
                    crtFOV = insideCurrentFOV;
                }
            }
            else
            {
                outsideLimitFOV = crtFOV;
                if (outsideCurrentFOV == 0f || outsideCurrentFOV > outsideLimitFOV)
                {
                    outsideCurrentFOV = crtFOV;
                }
                else
                {
                    crtFOV = outsideCurrentFOV;
                }
            }
        }
        else
        {
            // Only Interior clears the inside limit; any other pivot, including a non-zoomable
            // person pivot, clears the outside limit.
            if (categInsideDesired)
                insideLimitFOV = 0f;
            else
                outsideLimitFOV = 0f;
        }
        SetCamerasFOV (crtFOV);
        if (categInsideDesired == false)
            Useful.UseSFXManager.TrySetInsideAttenuation (false);
        #endregion

        CamPivot oldPivot = crtPivot;// characters control will remove forced status if the case
        // -1 when the flavour is not listed in CamFlavours, which SetFlavours and ResetCamViews
        // both check.
        crtFlavourIdx = Array.FindIndex (CamFlavours, delegate (CamPivot.Flavour f) { return f == nextPivot.Flavo; });
        crtPivot = nextPivot;// not reset

        // update character control based on pivot hud setting
        views.PrepareSwitchToNewCamPivot (nextPivot, oldPivot, this);

        #region near clip plane setup based on cam pivot settings
        // These calls pass false, so no sphere check runs at the switch; the per-frame calls in
        // OnPreCull do the checks.
        if (nextPivot.VariableClipPlanes)
            SetClipPlanes (flavPersonDesired ? 1 : 2, false);
        else if (categInsideDesired)
            SetClipPlanes (1, true);
        else
            SetClipPlanes (0, false);
        #endregion
    }

    /// <summary>
    /// Makes the next outside pivot start at its own FOV.
    /// </summary>
    public void ResetOutsideFOVParam ()
    {
        outsideCurrentFOV = 0f;
    }
#endregion

#region logic related to camera tracking & custom positioning (extern)

    /// <summary>
    /// Starts tracking, or stops it when given null. A transition arms the eased swing, a floating
    /// pivot's height returns to its preset, and delayedTracking is set if the target is a
    /// camera-position receiver.
    /// </summary>
    public void SetTrackOther (Transform trackOther, float trackVerticalAngleOffset = 0f, bool transition = true)
    {
        this.trackOther = trackOther;
        this.trackVerticalAngleOffset = trackVerticalAngleOffset;
        trackTransitionAnim = transition ? Mathf.PI : 0f;
        if (crtPivot != null && crtPivot.IsFloating)
            height = crtPivot.PrmHeight;
        delayedTracking = false;

        // test if are bindings between tracket object and delayed callbacks
        if (trackOther != null)
        {
            foreach (Useful.EventReceivers evReceiver in CamPosReceivers)
            {
                if (evReceiver.ReceiverObject == trackOther.gameObject)
                {
                    delayedTracking = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Switches only when the new target is strictly closer to the camera than the current one.
    /// Passing null while something is tracked clears tracking.
    /// </summary>
    public void SetTrackOtherIfCloser (Transform trackOther, float trackVerticalAngleOffset = 0f, bool transition = true)
    {
        if (this.trackOther == trackOther)
            return;

        // select by closest distance (rocket seeked more than 1 target ground with different vertical offsets)
        if (this.trackOther != null && trackOther != null)
        {
            Vector3 currentPos = transform.position;
            Vector3 oldDist = currentPos - this.trackOther.position;
            if (oldDist.sqrMagnitude <= (currentPos - trackOther.position).sqrMagnitude)
                return;
        }

        SetTrackOther (trackOther, trackVerticalAngleOffset, transition);
    }

    public bool IsTrackOtherThis (Transform checkTrackOther)
    {
        return this.trackOther == checkTrackOther;
    }
#endregion

#region camera FOV functions

    public void SetCamerasFOV (float fov)
    {
        NearCamera.fieldOfView = MainCamera.fieldOfView = fov; 
    }

    /// <summary>
    /// Toggles the near camera and removes its layer from MainCamera while it is on. For instance,
    /// layer 8 corresponds to mask bit 256.
    /// </summary>
    public void EnableDisableNearCamera (bool enable)
    {
        NearCamera.enabled = enable;
        if (enable)
            MainCamera.cullingMask &= ~(1 << Useful.NearRenderLayer);
        else
            MainCamera.cullingMask |= (1 << Useful.NearRenderLayer);
    }

    /// <summary>
    /// A slider value of 0 gives the widest FOV and 1 gives InsideLowLimitFOV; nothing happens when
    /// zoom is off.
    /// </summary>
    public void FOVSliderPersonZoom (float sliderVal)
    {
        if (insideLimitFOV > InsideLowLimitFOV)
        {
            insideCurrentFOV = Mathf.Lerp (insideLimitFOV, InsideLowLimitFOV, sliderVal);
            SetCamerasFOV (insideCurrentFOV);
        }
    }

    void FOVPinchZoom (AxSimpleDrag.DragData dragData, float zoomRate, ref float crtFOV, float lowLimitFOV, float maxLimitFOV)
    {
        if (maxLimitFOV > lowLimitFOV)
        {
            // Vertical and horizontal pinch deltas combine. With rate 100, a delta of 0.05 narrows
            // the view by 5°, clamped to the range.
            float delta = dragData.DeltaY - dragData.DeltaX;
            crtFOV = Mathf.Clamp (crtFOV - delta * zoomRate, lowLimitFOV, maxLimitFOV);
            SetCamerasFOV (crtFOV);
        }
    }

    void FOVKeyboardZoom (float zoomRate, ref float crtFOV, float lowLimitFOV, float maxLimitFOV)
    {
        if (Useful.UseTouchControls == false && maxLimitFOV > lowLimitFOV)
        {
            float scrollAxis = Input.GetAxis ("Mouse ScrollWheel");
            if (scrollAxis != 0f)
            {
                // A scroll of 0.1 at 1/60 s with rate 1000 narrows the view by about 1.7°.
                crtFOV = Mathf.Clamp (crtFOV - scrollAxis * Time.deltaTime * zoomRate, lowLimitFOV, maxLimitFOV);
                SetCamerasFOV (crtFOV);
            }
        }
    }
#endregion

#region camera primitive effects based on physics acceleration state

    /// <summary>
    /// Spring-damper offset driven by the negated physics acceleration. It returns the position
    /// unchanged when elastCoef is outside (0, MaxElastCoef).
    /// </summary>
    Vector3 ApplyShaking (Vector3 unshakenPos, bool interior)
    {
        if (elastCoef >= MaxElastCoef || elastCoef <= 0f)
            return unshakenPos;

        // The step is capped at 0.05 s so that a long frame cannot blow up the integration.
        float deltaTime = Mathf.Min(Time.deltaTime, 0.05f);
        // About 0.02 at 60 fps, so the offset takes only a small part of each integrated step,
        // which smooths the shake.
        float lerpFract = 1f - Mathf.Pow (0.98f, Time.deltaTime * 60f);
        Vector3 shakeInput = -views.PhysSystem.Acceleration; // gravity is part of acceleration

        Vector3 direction = shakeOffset.sqrMagnitude < 0.00001f ? Vector3.zero : shakeOffset.normalized;
        float constant = interior ? ShakeSpringCoefInterior : ShakeSpringCoefExterior;

        // The restoring term points along the offset and is scaled per axis by its absolute size;
        // the damper opposes the speed.
        shakeSpeed = ((shakeInput - (constant * elastCoef * Vector3.Scale (direction, Vector3.Max (shakeOffset, -shakeOffset))) - (ShakeDamperCoef * elastCoef * shakeSpeed)) * deltaTime) + shakeSpeed;
        shakeOffset = Vector3.Lerp (shakeOffset, shakeOffset + (shakeSpeed * deltaTime), lerpFract);

        return unshakenPos + shakeOffset;
    }
#endregion

#region repositioning objects, useful to keep low float precision when having many inter-actor interactions at long distance

    /// <summary>
    /// The first call records how many objects were assigned in the inspector.
    /// </summary>
    public void AddReposObject (Transform objTransform)
    {
        if (numDefaultReposObjects < 0)
            numDefaultReposObjects = RepositionObjects.Count;
        RepositionObjects.Add (objTransform);
    }

    public void RemReposObject (Transform objTransform)
    {
        RepositionObjects.Remove (objTransform);
    }

    public void ClearAndDestroyReposObjects ()
    {
        if (numDefaultReposObjects < 0)
            numDefaultReposObjects = RepositionObjects.Count;

        Transform obj;
        // With 3 defaults and 2 added objects, this destroys indices 4 and 3 and keeps the
        // defaults.
        for (int i = RepositionObjects.Count - 1; i >= numDefaultReposObjects; i--) 
        {
            obj = RepositionObjects[i];
            RepositionObjects.RemoveAt (i);
            DestroyImmediate (obj.gameObject);
        }
    }

    public void AddReposParticles (ParticleSystem particleSys)
    {
        // Null or duplicate systems are not added and only log a warning.
        if (particleSys != null && RepositionParticles.Find (delegate (ParticleSystem ps) { return ps == particleSys; }) == null)
            RepositionParticles.Add (particleSys);
        else
            Debug.LogWarning ("Add Repos Particles");
    }

    /// <summary>
    /// Removes the first match, or logs a warning if the system is not listed.
    /// </summary>
    public void RemoveReposParticles (ParticleSystem particleSys)
    {
        int foundIdx = RepositionParticles.FindIndex (delegate (ParticleSystem ps) { return ps == particleSys; });
        if (foundIdx >= 0)
            RepositionParticles.RemoveAt (foundIdx);
        else
            Debug.LogWarning ("Remove Repos Particles");
    }

    /// <summary>
    /// Values of AddEventReceiver's pos1Repos2 argument.
    /// </summary>
    public static class FollowCamEventType
    {
        public const int MainMoved = 1; // camera-position receivers
    }

    public Useful.EventReceivers AddEventReceiver (int pos1Repos2, GameObject receiver, string func)
    {
        // 1 selects the camera-position receivers; any other value selects the reposition
        // receivers.
        List<Useful.EventReceivers> receiversList = (pos1Repos2 == 1) ? CamPosReceivers : RepositionReceivers;

        Useful.EventReceivers newEvReceiver = new Useful.EventReceivers ();
        newEvReceiver.SetObjectAndFunc (receiver, func);
        receiversList.Add (newEvReceiver);

        return newEvReceiver;
    }

    public void RemoveEventReceiver (int pos1Repos2, Useful.EventReceivers evReceiver)
    {
        List<Useful.EventReceivers> receiversList = (pos1Repos2 == 1) ? CamPosReceivers : RepositionReceivers;
        receiversList.Remove (evReceiver);
    }

    public void AddFixedUpdateCallback (Useful.SimpleEventHandler eventHandler)
    {
        fixedUpdates += eventHandler;
    }

    public void RemFixedUpdateCallback (Useful.SimpleEventHandler eventHandler)
    {
        fixedUpdates -= eventHandler;
    }
#endregion

#region special camera views reached by dezoom
    /// <summary>
    /// Coroutine that blends both dezoom factors to the new values over time real seconds. Lerp
    /// clamps its fraction, so the last step lands exactly on the new values; a time of 0 changes
    /// nothing.
    /// </summary>
    public IEnumerator SetReducedDistHeightFactor (float newDistFactor, float newHeightFactor, float time = 1f)
    {
        float oldDistFactor = ReducedDistFactor;
        float oldHeightFactor = ReducedHeightFactor;

        float timeLeft = time;
        while (timeLeft > 0f)
        {
            timeLeft -= Useful.RealDT;
            ReducedDistFactor = Mathf.Lerp (newDistFactor, oldDistFactor, timeLeft / time);
            ReducedHeightFactor = Mathf.Lerp (newHeightFactor, oldHeightFactor, timeLeft / time);
            yield return null;
        }
    }

    /// <summary>
    /// Sets the orbit goal and rotation directly; ComputeOrbit then eases the distance.
    /// </summary>
    public void SetOrbit (float dist, float xDeg, float yDeg)
    {
        desiredDistance = dist;
        this.xDeg = xDeg;
        this.yDeg = yDeg;

        transform.rotation = Quaternion.Euler (yDeg, xDeg, 0f);
    }
#endregion

#region camera at near distance to objects primitive near plane spheres checks

    /// <summary>
    /// A farPlane of 0 or below means near * 20000; for example, 0.1 gives 2000.
    /// </summary>
    public void SetClipPlanes (float nearPlane, float farPlane = 0f)
    {
        MainCamera.nearClipPlane = nearPlane;
        MainCamera.farClipPlane = farPlane <= 0f ? nearPlane * 20000f : farPlane;
    }

    private int personNearCheckMask;
    private float personNearX;
    private float personNearZ;
    private float personNearRad;
    private float variableClipPlanesTimer;
    /// <summary>
    /// Mode 2 shrinks the default near plane while environment geometry is just ahead. Mode 1 picks
    /// the person near planes, or seated or default planes when the near camera is on. Mode 0
    /// restores the defaults. After a hit, the small plane is held for 1 s so it does not flicker.
    /// </summary>
    public void SetClipPlanes (int off0Person1Other2, bool intersectCloseEnv)
    {
        if (off0Person1Other2 == 2) // standart - has variable clip plane setting
        {
            float nearPlane;
            if (intersectCloseEnv)
            {
                // The sphere reaches from the camera to 1.5 times the default near distance ahead.
                if (CheckEnvSpheresForClipPlane (defaultNearPlane * 0.75f))
                {
                    nearPlane = PersonNearPlaneMin;
                    variableClipPlanesTimer = 1f;
                }
                else if (variableClipPlanesTimer > 0f)
                {
                    nearPlane = PersonNearPlaneMin;
                    variableClipPlanesTimer -= Useful.RealDT;
                }
                else
                {
                    nearPlane = defaultNearPlane;
                }
            }
            else
            {
                nearPlane = defaultNearPlane;
                variableClipPlanesTimer = 0f;
            }

            // Writes only when the value changed, because this runs every frame.
            if (MainCamera.nearClipPlane != nearPlane)
            {
                float farPlane = (nearPlane != defaultNearPlane) ? nearPlane * 20000f : defaultFarPlane;
                SetClipPlanes (nearPlane, farPlane);
            }
        }
        else if (off0Person1Other2 == 1) // can be person
        {
            // Person planes apply only while the near camera is off.
            if (NearCamera.enabled == false)
            {
                float nearPlane;
                if (intersectCloseEnv)
                {
                    if (CheckNearSpheresForClipPlane ())
                    {
                        nearPlane = PersonNearPlaneMin;
                        variableClipPlanesTimer = 1f;
                    }
                    else if (variableClipPlanesTimer > 0f)
                    {
                        nearPlane = PersonNearPlaneMin;
                        variableClipPlanesTimer -= Useful.RealDT;
                    }
                    else
                    {
                        nearPlane = PersonNearPlaneMed;
                    }
                }
                else
                {
                    // Without the check, the smallest plane is used and the hold timer is primed.
                    nearPlane = PersonNearPlaneMin;
                    variableClipPlanesTimer = 1f;
                }

                if (MainCamera.nearClipPlane != nearPlane)
                    SetClipPlanes (nearPlane);
            }
            else if (views.IsSeatingCloseToEnv && intersectCloseEnv != false)
            {
                // A seated view close to geometry uses the fixed seated plane; the far plane
                // follows at 20000 times it.
                if (MainCamera.nearClipPlane != SeatedNearPlaneMin)
                    SetClipPlanes (SeatedNearPlaneMin);
            }
            else
            {
                SetClipPlanes (defaultNearPlane, defaultFarPlane);
            }
        }
        else
        {
            SetClipPlanes (defaultNearPlane, defaultFarPlane);
        }
    }

    /// <summary>
    /// Ignores trigger colliders.
    /// </summary>
    bool CheckEnvSpheresForClipPlane (float radius)
    {
        return Physics.CheckSphere (transform.position + transform.forward * radius, radius, Useful.MaskEnviro, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Checks two spheres, one left and one right of a point just ahead of the camera, against the
    /// person layers.
    /// </summary>
    bool CheckNearSpheresForClipPlane ()
    {
        Vector3 checkPos = transform.position + transform.forward * personNearZ;
        Vector3 checkOffset = transform.right * personNearX;
        if (Physics.CheckSphere (checkPos - checkOffset, personNearRad, personNearCheckMask, QueryTriggerInteraction.Ignore) || 
            Physics.CheckSphere (checkPos + checkOffset, personNearRad, personNearCheckMask, QueryTriggerInteraction.Ignore))
            return true;
        return false;
    }
#endregion

    #region screen position computing
    /// <summary>
    /// Routes drag input by pivot kind. Interior and attached drags set angles, a floating drag
    /// sets height and yaw, an orbit drag feeds the orbit inputs, and every branch except orbit can
    /// pinch-zoom the FOV.
    /// </summary>
    void OnPaning (AxSimpleDrag.DragData dragData)
    {
        if (crtPivot.Categ == CamPivot.Category.Interior)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
            {
                // Offsets count from the drag start. At FOV 60 the factor is 150°, so a 0.1 offset
                // turns 15°.
                float crtSensitivity = MainCamera.fieldOfView * PanSensitivity;
                float moveY = -dragData.OffsetY * crtSensitivity;// relative up/down
                float moveX = dragData.OffsetX * crtSensitivity;// relative side/left/right
                viewEulerNow.x = Mathf.Clamp (viewEulerPrev.x + moveY, LimitViewAngleUp, LimitViewAngleDn);
                viewEulerNow.y = Mathf.Clamp (viewEulerPrev.y + moveX, -LimitViewAngleSide, LimitViewAngleSide);
                // A new drag cancels a pending reset.
                viewEulerPrev.z = 0f;// not reset
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom (dragData, InsideZoomRatePinch, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
            {
                // Flags ComputeInterior to ease back and restores the pivot FOV, although
                // insideCurrentFOV keeps the zoomed value.
                viewEulerPrev.z = -1f;// reset
                SetCamerasFOV (crtPivot.FieldOfView);
            }
            else
            {// normal end of interaction
                viewEulerPrev = viewEulerNow;
            }
        }
        else if (crtPivot.IsFloating)
        {
            // While tracking, panning is ignored; only pinch still works.
            if (trackOther == null)
            {
                if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
                {
                    // For example, height 5 and distance 20 give ±(4.5+2)*10 = ±65.
                    float limitHeight = (crtPivot.PrmHeight * 0.9f + crtPivot.PrmDistance * MinElastCoef) * FloatPanHeightMultip;
                    height = Mathf.Clamp (height - dragData.DeltaY * FloatPanSensitivity, -limitHeight, limitHeight);
                    // Yaw per frame is limited to 200°/s times the frame time, about 3.3° at 60
                    // fps.
                    float maxDeltaAng = FloatPanLimitDeltaAng * Time.deltaTime;
                    float pandAng = Mathf.Clamp (dragData.DeltaX * FloatPanSensitivity * 2f, -maxDeltaAng, maxDeltaAng);
                    eulerAngleYOffset = Useful.ClampAngle (eulerAngleYOffset + pandAng, -360f);
                }
                else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
                {
                    height = crtPivot.PrmHeight;
                    eulerAngleYOffset = 0f;
                }
            }
            if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom (dragData, OutsideZoomRatePinch, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
            }
        }
        else if (crtPivot.IsAttached)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
            {
                float maxDeltaAng = FloatPanLimitDeltaAng * Time.deltaTime;
                float pandAng = Mathf.Clamp (dragData.DeltaY * FloatPanSensitivity * 2f, -maxDeltaAng, maxDeltaAng);
                // Vertical drag pitches, limited to ±80°.
                eulerAngleXOffset = Useful.ClampAngle (eulerAngleXOffset + pandAng, -80f, 80f);
                pandAng = Mathf.Clamp (dragData.DeltaX * FloatPanSensitivity * 2f, -maxDeltaAng, maxDeltaAng);
                eulerAngleYOffset = Useful.ClampAngle (eulerAngleYOffset + pandAng, -360f);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom (dragData, OutsideZoomRatePinch, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
            {
                eulerAngleXOffset = 0f;
                eulerAngleYOffset = 0f;
            }
        }
        else if (crtPivot.Flavo == CamPivot.Flavour.Free_Orbit && dragData.Flag != AxSimpleDrag.DragFlag.Began)
        {
            if (dragData.Flag != AxSimpleDrag.DragFlag.Pinch)
            {
                // A drag with no horizontal motion keeps decaying the previous yaw input instead
                // of stopping the spin at once.
                mouseX = (dragData.DeltaX == 0f) ? Mathf.Lerp (mouseX, 0f, InertiaLerpFactor) : dragData.DeltaX;
                mouseY = dragData.DeltaY;
            }
            else
            {
                float delta = dragData.DeltaY - dragData.DeltaX;
                // Pinch zoom is relative to the distance, like scroll zoom, and clamped to the
                // distance bounds.
                desiredDistance -= delta * ZoomRatePinch * Mathf.Abs (desiredDistance);
                desiredDistance = Mathf.Clamp (desiredDistance, MinDistance, MaxDistance);
            }
        }
        else if (crtPivot.Flavo == CamPivot.Flavour.Person_Attached)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom (dragData, InsideZoomRatePinch, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
            }
        }
    }
    #endregion
}
