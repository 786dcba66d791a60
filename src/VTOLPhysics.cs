using UnityEngine;

public class VTOLPhysics : AircraftPhysics
{
    /// <summary>
    /// Thrust angle in degrees at normalized angle 1; negative turns the thrust up.
    /// </summary>
    [Space(8f)]
    public float VTOLThrustAngle = -90f;
    /// <summary>
    /// How fast the thrust angle moves toward its target, in degrees per second.
    /// </summary>
    public float ThrustAngleSpeed = 20f;
    /// <summary>
    /// Normalized thrust angle from which the aircraft flies in VTOL (hover) mode.
    /// </summary>
    [Range(0f, 1f)]
    public float VTOLModeNormalizedThrustAng = 0.8f;
    /// <summary>
    /// Local X angle in degrees the hover items (nozzles, nacelles, wings) turn to at normalized angle 1.
    /// </summary>
    public float ThrustHoverItemsAngle = -90f;
    public Transform[] ThrustHoverItems;
    /// <summary>
    /// Thrust acceleration above which thrust vectoring starts adding to the lift, m/s^2.
    /// </summary>
    public float ResponsiveAboveThrustAcc = 4f;
    /// <summary>
    /// Tilt of the thrust from the vertical, in degrees, that gives a full normalized deflection.
    /// </summary>
    public float ThrustDeflMaxAngle = 30f;
    /// <summary>
    /// Vertical speed damping of the auto-thrust altitude hold, in 1/s.
    /// </summary>
    public float AutoThrustVSpeedGain = 0.8f;

    /// <summary>
    /// Current thrust angle in degrees, 0 forward, VTOLThrustAngle at full VTOL.
    /// </summary>
    protected float crtThrustAngle;
    /// <summary>
    /// 0..1, how far the thrust direction has turned toward VTOL.
    /// </summary>
    protected float lerpThrustDir;
    /// <summary>
    /// 0..1, how far the aircraft is in its full VTOL configuration; weights the hover thrust.
    /// </summary>
    protected float lerpThrustFull;

    private bool autoThrust;

    public float NormalizedCrtThrustAng { get; private set; }
    public float NormalizedTgtThrustAng { get; private set; }
    /// <summary>
    /// Tilt of the thrust from the vertical toward the nose (+) or the tail (-), -1..1.
    /// </summary>
    public float NormalizedThrustDeflAng { get; private set; }

    /// <summary>
    /// 0 auto-thrust off, 1 on but waiting for the VTOL thrust angle, 2 holding the altitude.
    /// </summary>
    public int VTOLAutoThrustState
    {
        get
        {
            if (!autoThrust)
                return 0;
            return NormalizedCrtThrustAng >= VTOLModeNormalizedThrustAng ? 2 : 1;
        }
    }

    /// <summary>
    /// Target from a joystick thumb or a slider: y = -1 asks for full VTOL, 0 for forward thrust.
    /// </summary>
    public void ReceiveThrustAngleInput(Vector2 input)
    {
        NormalizedTgtThrustAng = Mathf.Clamp01(-input.y);
    }

    /// <summary>
    /// Puts the thrust angle and the items it turns straight to normalizedState, e.g. from a mission.
    /// </summary>
    public virtual void SetInitialVTOLElements(float normalizedState)
    {
        ExplicitInit();

        NormalizedCrtThrustAng = NormalizedTgtThrustAng = Mathf.Clamp01(normalizedState);
        ApplyThrustAngle();
        ComputeThrustLerpFactors();
        RotateHoverItems();
    }

    protected override void CalculateGeneralValues(float dt)
    {
        base.CalculateGeneralValues(dt);

        ChangeThrustAngle(dt);
        ComputeThrustLerpFactors();
    }

    /// <summary>
    /// Moves the thrust angle toward its target and turns the thrust axis with it.
    /// </summary>
    /// <returns>False if there is no change to normalized crt thrust angle, true otherwise.</returns>
    protected virtual bool ChangeThrustAngle(float dt)
    {
        float prevAng = NormalizedCrtThrustAng;
        float step = ThrustAngleSpeed * dt / Mathf.Max(1f, Mathf.Abs(VTOLThrustAngle));
        NormalizedCrtThrustAng = Mathf.MoveTowards(prevAng, NormalizedTgtThrustAng, step);

        ApplyThrustAngle();

        bool changed = NormalizedCrtThrustAng != prevAng;
        if (changed)
            RotateHoverItems();
        return changed;
    }

    /// <summary>
    /// Simple lerping between forward thrust and the designed VTOL angle.
    /// </summary>
    protected virtual void ComputeThrustLerpFactors()
    {
        lerpThrustDir = NormalizedCrtThrustAng;
        lerpThrustFull = Mathf.InverseLerp(0f, VTOLModeNormalizedThrustAng, NormalizedCrtThrustAng);
    }

    private float baseAngularDrag;

    /// <summary>
    /// In hover the rotors, not the airflow, turn and steady the aircraft: weighted by the VTOL
    /// configuration and the engines running, they act as the airflow at take-off speed.
    /// </summary>
    private float HoverControlSpeed
    {
        get { return lerpThrustFull * EnginesActiveRatio * TakeOffSpeed; }
    }

    public override void ExplicitInit()
    {
        if (!initialized)
            baseAngularDrag = GetComponent<Rigidbody>().angularDrag;
        base.ExplicitInit();
    }

    protected override float GetTorqueFactor(float aeroFactor)
    {
        return Mathf.Max(base.GetTorqueFactor(aeroFactor), HoverControlSpeed);
    }

    protected override void CalculateDrag(float suplimentaryDragFactor = 0f)
    {
        base.CalculateDrag(suplimentaryDragFactor);
        // The angular drag grows with the same speed as the control authority.
        OwnRigid.angularDrag = Mathf.Max(OwnRigid.angularDrag, baseAngularDrag * HoverControlSpeed);
    }

    /// <summary>
    /// Hover thrust fades near the ceiling, from full 1000 m below MaxAltitude to none 1000 m above.
    /// </summary>
    protected override float GetAdjustedThrustAcc()
    {
        float ceilingCoef = Mathf.InverseLerp(MaxAltitude + 1000f, MaxAltitude - 1000f, Altitude);
        return ThrustAcc * Mathf.Lerp(1f, ceilingCoef, lerpThrustFull);
    }

    /// <summary>
    /// While auto-thrust holds the altitude and the pilot gives no throttle input, the throttle is
    /// the one whose upward thrust cancels gravity and damps the vertical speed.
    /// </summary>
    protected override void CalculateThrust(float dt, bool throttleAbsolute, bool throttleNewInput)
    {
        if (VTOLAutoThrustState != 2 || throttleNewInput || reverserState != 0 || EnginesActiveRatio <= 0f)
        {
            base.CalculateThrust(dt, throttleAbsolute, throttleNewInput);
            return;
        }

        float upAccPerThrottle = EnginesActiveRatio * MaxThrustAcc * Mathf.Max(0.1f, axisThrust.y);
        if (ThrustAcc > 0.01f)
            upAccPerThrottle *= GetAdjustedThrustAcc() / ThrustAcc;

        float holdThrottle = Mathf.Clamp01((Useful.Gravity - Velocity.y * AutoThrustVSpeedGain) / upAccPerThrottle);
        Throttle = Mathf.MoveTowards(Throttle, holdThrottle, ThrottleChangeRate * dt);
        ThrustAcc = Mathf.Lerp(ThrustAcc, EnginesActiveRatio * Throttle * MaxThrustAcc, 0.3f);
    }

    /// <summary>
    /// Message from the VTOL thrust button: turning auto-thrust on also asks for the full VTOL angle.
    /// </summary>
    private void OnVTOLThrust()
    {
        autoThrust = !autoThrust;
        if (autoThrust)
            NormalizedTgtThrustAng = 1f;
        Useful.PlayClickButtonSound();
    }

    private void ApplyThrustAngle()
    {
        crtThrustAngle = NormalizedCrtThrustAng * VTOLThrustAngle;
        axisThrust = transform.TransformDirection(Quaternion.AngleAxis(crtThrustAngle, Vector3.right) * axisAoALocal);

        Vector3 flatForward = transform.forward;
        flatForward.y = 0f;
        float deflAngle = Mathf.Atan2(Vector3.Dot(axisThrust, flatForward.normalized), axisThrust.y) * Mathf.Rad2Deg;
        NormalizedThrustDeflAng = Mathf.Clamp(deflAngle / ThrustDeflMaxAngle, -1f, 1f);
    }

    private void RotateHoverItems()
    {
        float ang = NormalizedCrtThrustAng * ThrustHoverItemsAngle;
        foreach (Transform item in ThrustHoverItems)
            Useful.ChangeTransformLocalEulers(item, Useful.ElemName.X, ang);
    }
}
