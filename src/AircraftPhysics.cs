/*
 * A rigidbody flight model for propeller aircraft. Each physics step the caller hands pilot inputs
 * to Move, which runs a fixed chain of steps: engine activity, autopilot target speed, velocity
 * and forward speed, thrust, attitude angles, input shaping and G limiting, automatic speed
 * brakes, angle of attack, drag, lift, velocity bending, wind, forces, torque, ground distance,
 * gear wheels, control surfaces, propellers, G factor and warnings. Later steps read properties
 * that earlier steps set in the same call, so the order matters. Inspector values entered in km/h
 * and degrees are converted in place once by ExplicitInit, which Awake calls before measuring the
 * meshes and ordering the wheel colliders. Damage is recorded in a malfunctions array that Move
 * and the public toggle methods read before acting, and warnings go out through
 * WarningEventReceivers.
 */
using Common;
using System;
using UnityEngine;
using FlightSimulator.Instruments;


public class AircraftPhysics : PhysSystem, IDamageReceiver
{
    //constants
    private const float CheckForEmergencyRepeatTime = 0.8f;
    /// <summary>
    /// Shortest sphere-cast length, in metres, for the impact check in CheckForEmergencies; longer
    /// casts are used when 1.2 × warning time × speed is greater.
    /// </summary>
    public const float CheckStandardDistance = 1600f;
    /// <summary>
    /// Largest sideways acceleration, in m/s², allowed while turning on the ground when
    /// LimitSteerAngleWithSpeed is set; the inverse is stored so the steering limit needs no
    /// division each step.
    /// </summary>
    public const float CentrifugalAccLimit = 3f;
    public const float CentrifugalAccLimitInv = 1f / CentrifugalAccLimit;
    private const float FlagWindDisabled = -10000f;
    /// <summary>
    /// Serves as the 0.2 s gap between altitude call-outs and between wheel collision checks, as
    /// the VibrationFactor level above which CalculateTargetSpeed caps speed, and as the small
    /// forward motor torque applied to wheels when no brakes are set.
    /// </summary>
    private const float TimeMinimumCalls = 0.2f;    //repeat time for radio calls 
    /// <summary>
    /// Indices into the flap steps. FlapsPosition is FlapsIndex / IdxFlapsFull, so IdxFlapsFull
    /// must be above zero; with IdxFlapsFull 4, index 2 gives position 0.5.
    /// </summary>
    public int IdxFlapsTakeOff;
    public int IdxFlapsLanding;
    public int IdxFlapsFull;
    /// <summary>
    /// Each surface is turned every step by UpdateControlSurfaces from the input that matches its
    /// Surface type; Awake stores each surface's rest rotation and takes FlapsMaxAngle from the
    /// flaps entry.
    /// </summary>
    public ControlSurface[] ControlSurfaces;

    /// <summary>
    /// GearSpeedBrakesEffect x values are converted from km/h to m/s in ExplicitInit; the array is
    /// passed as a graph to Useful.GetOutputFromGraph with the absolute forward speed to scale the
    /// wheel brake torque.
    /// </summary>
    [Space(8f)]
    public Vector2[] GearSpeedBrakesEffect;//first is speed, second is percentage of increased effect
    public Useful.EventReceivers[] GearEventReceivers;
    public GameObject[] GearParentObjects;
    public string GearAnimClipName;
    /// <summary>
    /// Must be one of the child WheelColliders: Awake moves it to index 0 of wheelColliders and
    /// measures WheelBase from its z position, and UpdateLandingGear steers only index 0.
    /// </summary>
    public WheelCollider SteerableWheel;    //front wheel, the one that can steer
    /// <summary>
    /// ExplicitInit replaces z with MStoKMH / z, so speed in m/s times the new z equals the speed
    /// in km/h divided by the entered z; with z entered as 100 the stiffness reaches y at 100 km/h.
    /// </summary>
    public Vector3 SideStiffnessSteerWheel;   //for the sideway friction of the front wheel (x min speed, y max speed, z (1 / max speed) multiplier)
    public GearWheelsModels[] WheelsModels;
    /// <summary>
    /// Names of methods called through SendMessage on this object; the skid call receives the wheel
    /// link object, the roll call receives the count of wheels touching ground each step. An empty
    /// name skips the call.
    /// </summary>
    public string TireSkidCallbackFunction;
    public string GroundRollCallbackFunction;
    /// <summary>
    /// Their mesh bounds, combined in Awake, give Length, WingSpan, SizeExtent and the nose and
    /// tail z coordinates used by the formation logic.
    /// </summary>
    public MeshFilter[] MainFuselageMeshes;

    [Space(8f)]
    public EnginePropFan[] Engines;
    /// <summary>
    /// EngineIdleRPM must not be zero: ExplicitInit stores its inverse. An engine counts as running
    /// only at or above this RPM.
    /// </summary>
    public float EngineIdleRPM;
    public float EngineFullRPM;
    public float BladeAngleIdle;
    /// <summary>
    /// When set, all propellers spin together at the highest RPM among them and thrust acts through
    /// the centre of mass; when clear, each propeller spins on its own and thrust is applied at the
    /// lateral centre of the running engines.
    /// </summary>
    public bool PropsInterlinked;

    /// <summary>
    /// When set, the autopilot target speed is capped at beforeCriticalSpeed once VibrationFactor
    /// rises above 0.2.
    /// </summary>
    public bool LimitVibrationSpeed;
    /// <summary>
    /// Treated as an acceleration: its component along FlatRight becomes LateralWind, and TotalWind
    /// caches its magnitude the first time CalculateWind runs.
    /// </summary>
    public Vector3 WindForce;
    public Useful.EventReceivers[] WarningEventReceivers;
    /// <summary>
    /// One locator is tested per emergency check, in rotation, so each has its own sphere cast;
    /// IndexCenterLocCheckImpacts picks the one used when velocity and nose disagree.
    /// </summary>
    public Vector4[] LocatorsCheckImpacts;  //XYZ position, W sphere casting radius
    /// <summary>
    /// Resources path of a prefab instantiated in ExplicitInit and destroyed in OnDestroy; empty
    /// means no proxy colliders.
    /// </summary>
    public string ProxyCollidersName;

    [Space(5f)]
    public ParticlesGenerators[] FXParticles;

    /// <summary>
    /// DebugForces, DebugTorque and DebugUpDir are overwritten each step by ApplyForces and
    /// ApplyTorque with the per-unit-mass force and torque just applied.
    /// </summary>
    [Space(10f)]
    public Vector3 DebugForces;
    public Vector3 DebugTorque;
    public Vector3 DebugUpDir;

    //initial speed forces
    private float staticDragFactor;
    /// <summary>
    /// Together with staticDragFactor this is set in ExplicitInit so that at MaxSpeed and drag
    /// factor 1 the rigidbody drag deceleration equals MaxThrustAcc; a wing tip hit doubles it.
    /// </summary>
    private double dynamicDragFactor;
    /// <summary>
    /// Rigidbody angular drag read once at start; CalculateDrag scales it by forward speed.
    /// </summary>
    private float originalAngularDrag;

    //acceleration
    private Vector3 prevVelocity;

    //world space angle of attack
    protected Vector3 axisAoALocal;
    /// <summary>
    /// World-space copy of axisAoALocal, the forward axis pitched by AngleOfAttackInFlight,
    /// refreshed each step; lift, roll torque and velocity bending all use it.
    /// </summary>
    protected Vector3 axisAoAWorld;
    /// <summary>
    /// Local forward axis tilted by AngleOfAttackMax; CalculateForwardSpeed slerps towards it as
    /// angle of attack grows.
    /// </summary>
    protected Vector3 axisMaxAoA;
    /// <summary>
    /// Direction in which thrust is applied; CalculateGeneralValues resets it and axisWings to the
    /// angle of attack axis each step.
    /// </summary>
    protected Vector3 axisThrust;
    protected Vector3 axisWings;

    //autopilot
    private float beforeCriticalSpeed;
    /// <summary>
    /// Two raycast masks: the ground-distance ray ignores aircraft and wrecks, while the impact
    /// sphere cast includes them.
    /// </summary>
    private int layerMaskFull;
    private int layerMaskNoAircraft;
    /// <summary>
    /// Hysteresis margin, in m/s, around wantedSpeed; SetWantedSpeed converts it from km/h by
    /// default.
    /// </summary>
    private float wantedSpeedThreshold;
    /// <summary>
    /// State of the automatic speed hold: 0 means no speed target, 1 means speeding up with brakes
    /// released, -1 means braking, which forces BrakeIntensity to 1.
    /// </summary>
    private float wantedSpeedRateSign;
    /// <summary>
    /// Formation state; while not None, CalculateTargetSpeed follows formationLeadAircraft and
    /// throttle no longer cancels auto brakes.
    /// </summary>
    private ModeFormation formationMode;
    private AircraftPhysics formationLeadAircraft;

    //in flight
    private float setInFlightSpeed;

    //control
    private float bankedTurnAmount;

    //Reversers{0, 1, -1}
    protected int reverserState;
    /// <summary>
    /// Pitch input taken away by ApplyGLimit; it builds up while G is beyond a limit and is reset
    /// to 0 when pitch input is neutral.
    /// </summary>
    private float gLimitPitchReduction;

    //landing and collisions
    private WheelCollider[] wheelColliders;
    /// <summary>
    /// Local z and suspension travel of the left main wheel collider, read in Awake; the swing
    /// suspension animation uses them to spread compression along the aircraft.
    /// </summary>
    private float backWheelCollidersLocalZ;
    private float backWheelCollidersSuspDist;
    /// <summary>
    /// Counts down each step with gear down; wheel collisions are passed to Damageable only when it
    /// reaches zero, then it restarts at 0.2 s.
    /// </summary>
    private float evaluateWheelsHitsTimer;
    private Animation gearAnimation;

    //warnings
    private float checkForEmergenciesTimer;
    /// <summary>
    /// Index of the locator the next impact check uses; it advances by one each check and wraps
    /// around the LocatorsCheckImpacts length.
    /// </summary>
    private int crtLocatorCheckImpact;
    /// <summary>
    /// Cosine of WarnSinkRateAngle, precomputed so the sink rate test compares the vertical
    /// component of the velocity direction directly.
    /// </summary>
    private float warnSinkRateCosine;

    //damages
    protected Damageable damageable;
    /// <summary>
    /// One slot per DamageType value plus an index offset, 100 in all. The initial 0 means working;
    /// -1 marks a broken part, and most checks test for a value below zero.
    /// </summary>
    protected float[] malfunctions;
    /// <summary>
    /// Set in Awake to 60% of RollInputEffect and subtracted on each wing tip hit; from 3, the
    /// first hit leaves 1.2 and the second clamps to 0.
    /// </summary>
    protected float rollEffectDamageValue;
    /// <summary>
    /// Multiplies the lift factor: 1 when intact, 0.15 less per wing tip hit, 0 when a wing is lost
    /// or the aircraft is destroyed, which removes all lift.
    /// </summary>
    protected float wingsHealth;

    /// <summary>
    /// Phase in radians of the sine used for vibration torque, advanced by FrequencyVibration each
    /// second and wrapped at one full period.
    /// </summary>
    private float vibration;
    private float engineReverserRPM;
    private float engineIdleRPMInv;
    /// <summary>
    /// Backing field of FlapsIndex; its setter also updates FlapsPosition, so writes that must keep
    /// both in step go through the property.
    /// </summary>
    private int flapsIndex;
    /// <summary>
    /// Seconds left before another altitude call-out may play; Gear sets it to 0.6 so no call plays
    /// right after gear moves.
    /// </summary>
    private float timerMinimumCalls;
    private ProxyColliders proxyColliders;

    //altitude call-outs in feet
    private static readonly float[] Minimums = new float[] { 10f, 20f, 30f, 40f, 50f, 100f, 200f, 300f, 400f, 500f, 550f };

    /// <summary>
    /// Acceleration in m/s² that full throttle gives with every engine running.
    /// </summary>
    [Space(5f)]
    public float MaxThrustAcc = 4.5f;
    /// <summary>
    /// These speeds are entered in km/h and converted in place to m/s by ExplicitInit; after it
    /// runs every speed comparison in this class is in m/s.
    /// </summary>
    public float MaxSpeed = 780f;
    public float TakeOffSpeed = 240f;
    public float LandingSpeed = 240f;
    public float StallSpeed = 180f;
    public float StallRecoveryFallSpeed = 180f;
    public float FullLiftSpeed = 360f;
    public float ApproachSpeed = 370f;
    public float FlapsWarningSpeed = 450f;
    public float GearUpWarningSpeed = 420f;
    public float GearDownLimitSpeed = 580f;
    /// <summary>
    /// A value of 0 or less makes ExplicitInit use MaxSpeed instead. VibrationFactor ramps from 0
    /// here to 1 at CriticalSpeed.
    /// </summary>
    public float VibrationsSpeed = 820f;
    public float CriticalSpeed = 900f;
    public float GroundShakeSpeed = 700f;
    public float MinTurnAutoSpeed = 18f;
    /// <summary>
    /// Extra landing speed per m/s of crosswind: with 1.2, a 5 m/s lateral wind adds 6 m/s to
    /// WindLandingSpeed.
    /// </summary>
    public float LandingSpeedWindCoef = 1.2f;
    public float GroundShakeDist = 10f;
    /// <summary>
    /// Lift fades to zero over the 1000 m above this altitude; fuel use is also interpolated by
    /// Altitude / MaxAltitude.
    /// </summary>
    public float MaxAltitude = 9000f;

    /// <summary>
    /// Torque multipliers for each control axis; damage changes them at run time, and
    /// IsFullyDestroyed zeroes them.
    /// </summary>
    [Space(8f)]
    public float RollInputEffect = 3f;
    public float PitchInputEffect = 1.5f;
    public float YawInputEffect = 1f;
    public float BankedTurnEffect = 0.2f;
    public float BankedTurnOwnUpAxisLerp = 0.2f;
    /// <summary>
    /// This and the other angles down to AutoPitchMaxAngle are entered in degrees and converted to
    /// radians in ExplicitInit.
    /// </summary>
    public float RollAngleForMaxTurn = 70f;
    public float AbsoluteRollSlowAng = 30f;
    public float AbsolutePitchSlowAng = 10f;
    public float AbsoluteElevationSlowAng = 8f;
    public float AbsoluteSmallDifAng = 2f;
    /// <summary>
    /// Extra pitch authority at low speed: the pitch torque is multiplied by up to 1 + this value
    /// as speed falls from the reference speed to FullLiftSpeed.
    /// </summary>
    [Range(0f, 1f)]
    public float AdjustSlowPitchEffect = 0.4f;

    /// <summary>
    /// Strength of automatic wings levelling and nose levelling when the pilot gives no input; see
    /// AdjustPitchRollYawInputs.
    /// </summary>
    [Space(8f)]
    public float AutoRollLevel = 0.1f;
    public float AutoRollMaxAngle = 10f;
    public float AutoRollLevelSmall = 0.1f;
    public float AutoPitchLevel = 0.1f;
    public float AutoPitchMaxAngle = 5f;
    /// <summary>
    /// Scales the rate at which a stalled aircraft high above ground turns its nose into its
    /// velocity.
    /// </summary>
    public float StallAutoRecover = 1.2f;

    /// <summary>
    /// These angles stay in degrees, matching AngleOfAttack, which is measured with Vector3.Angle.
    /// </summary>
    [Space(8f)]
    public float AngleOfAttackInFlight = 3f;
    public float AngleOfAttackTakeOff = 8f;
    public float AngleOfAttackOptimal = 15f;
    public float AngleOfAttackMax = 25f;
    public float AngleDeflectionMax = 30f;
    /// <summary>
    /// Drag factor added at full flaps, scaled by FlapsPosition.
    /// </summary>
    public float FullFlapsDragFactor = 1.2f;

    /// <summary>
    /// 0 gives rigidbody drag growing only with speed squared; any other value adds the rigidbody's
    /// initial drag as a constant part. ExplicitInit and ComputeThrottleForSpeed both branch on it.
    /// </summary>
    [Space(8f)]
    public int DragVersion = 1;
    /// <summary>
    /// Floor for the rigidbody angular drag, which otherwise is the original angular drag times
    /// forward speed and would reach zero when stopped.
    /// </summary>
    public float MinimumAngularDrag = 0.1f;
    /// <summary>
    /// How fast the velocity is bent towards the angle of attack axis, per second and per unit of
    /// lift factor.
    /// </summary>
    public float AerodynamicEffect = 0.03f;
    /// <summary>
    /// Share of the aircraft mass that multiplies the control torque.
    /// </summary>
    [Range(0.01f, 0.8f)]
    public float MassFractionUsedForTorque = 0.4f;
    /// <summary>
    /// Per-unit-mass inertia; ResetRigidbodyParams multiplies it by the rigidbody mass and aligns
    /// it with the angle of attack axis.
    /// </summary>
    public Vector3 InertiaTensor = new Vector3(110f, 133f, 30f);
    /// <summary>
    /// Throttle change per second; it also sets how fast propeller RPM moves towards its target.
    /// </summary>
    public float ThrottleChangeRate = 0.5f;
    /// <summary>
    /// Fraction of MaxThrustAcc given by reversers; ExplicitInit also places reverser RPM at twice
    /// this fraction between idle and full RPM, so 0.2 gives 40% of that range.
    /// </summary>
    [Range(0f, 0.5f)]
    public float ReverserPercentage = 0.2f;
    public float ReverseMoveDragFactor = 0.1f;
    /// <summary>
    /// Drag factor added at full brake intensity, scaled by SpoilerFactor.
    /// </summary>
    public float SpoilersEffect = 42f;
    public float GearAddedDragFactor = 3f;
    public float WheelsDampRotation = 0.25f;
    /// <summary>
    /// Steering limit in degrees for the nose wheel; it changes by at most ChangeSteerAngleRate
    /// degrees per second.
    /// </summary>
    public float MaxSteerAngle = 55f;
    public float ChangeSteerAngleRate = 75f;
    /// <summary>
    /// Height of the reference point above the wheels: subtracted from altitude and raycast
    /// distance, and Dimensions reports twice this as height.
    /// </summary>
    public float GroundClearance = 4.3f;
    public float BladeAngleForward = 50f;
    public float BladeAngleReverse = 140f;

    /// <summary>
    /// G limits and the per-step rates at which ApplyGLimit reduces pitch input once a limit is
    /// passed; the reduce values bound how much input can be taken away.
    /// </summary>
    [Space(8f)]
    public float GLimitPositive = 5.5f;
    public float GLimitNegative = -3f;
    public float GLimitPositiveDeltaFactor = 0.05f;
    public float GLimitNegativeDeltaFactor = 0.05f;
    public float GLimitPositivePitchInputReduce = -0.9f;
    public float GLimitNegativePitchInputReduce = 0.9f;

    /// <summary>
    /// Vibration sine frequency in radians per second and the torque amplitude applied near
    /// critical speed or when rolling fast on the ground.
    /// </summary>
    [Space(5f)]
    public float FrequencyVibration = 62.831856f;
    public float AmplitudeVibration = 1000f;

    /// <summary>
    /// Degrees, converted to radians in ExplicitInit; the sink rate angle is measured from straight
    /// down.
    /// </summary>
    [Space(5f)]
    public float WarnBankAngle = 110f;
    public float WarnSinkRateAngle = 50f;
    public int IndexCenterLocCheckImpacts = 1;

    [Space(5f)]
    public float InfoLength = 45.1f;
    public float InfoWidth = 42.4f;
    public float InfoHeight = 14.7f;
    public float InfoTakeoffDist = 580f;
    public float InfoLandingDist = 420f;
    public float InfoSpeed80PercentKMH = 716f;

    /// <summary>
    /// Speed hold target in m/s; negative means none. SetWantedSpeed sets it.
    /// </summary>
    private float wantedSpeed = -1f;
    /// <summary>
    /// Index into Minimums of the last call-out played, and of the band the aircraft was in at the
    /// previous check, so each call plays once while descending.
    /// </summary>
    private int lastMinimumCall = -1;
    private int prevMinimum = -1;

    public bool ShowcasedInViewer { get; set; }
    public override PhysTypeSystem TypeSystem
    {
        get { return PhysTypeSystem.Aircraft; }
    }
    public Vector3 ForwardAxisAoA
    {
        get { return axisAoAWorld; }
    }
    public float Altitude { get; private set; }
    public override float GroundDist { get; protected set; }
    public float Throttle { get; protected set; }
    public float ThrustAcc { get; protected set; }
    /// <summary>
    /// Current thrust as a fraction of MaxThrustAcc; ComputeOptimalFlaps uses it to detect a
    /// low-power approach.
    /// </summary>
    public float ThrustNormalized
    {
        get { return ThrustAcc / MaxThrustAcc; }
    }
    public bool Reversers
    {
        get { return this.reverserState == 1; }
    }
    /// <summary>
    /// True when reversers are deployed and either no brakes are pressed or the aircraft still
    /// moves forward; only then do reversers give thrust and use fuel at the reverser rate.
    /// </summary>
    public bool ReversersNoBrakes
    {
        get { return this.reverserState == 1 && (this.BrakesInput == 0f || this.FwdAndBackSpeed > 0.01f); }
    }
    /// <summary>
    /// Direction of travel; at speeds of 0.01 m/s or less it falls back to normalized, which
    /// returns zero for a zero velocity.
    /// </summary>
    public Vector3 VeloNorm
    {
        get { return this.Velo > 0.01f ? this.ownRigid.velocity / this.Velo : this.ownRigid.velocity.normalized; }
    }
    public Vector3 FlatForward { get; private set; }
    public Vector3 FlatRight { get; private set; }
    public Vector3 RealForceUp { get; private set; }
    /// <summary>
    /// Width is WingSpan, height twice GroundClearance, depth Length.
    /// </summary>
    public override Vector3 Dimensions
    {
        get { return new Vector3(this.WingSpan, this.GroundClearance + this.GroundClearance, this.Length); }
    }
    public float Length { get; private set; }
    public float WingSpan { get; private set; }
    public float WheelBase { get; private set; }
    public float SizeExtent { get; private set; }
    public float FrontMostZCoord { get; private set; }
    public float RearMostZCoord { get; private set; }
    public override float Heading { get; protected set; }
    public override ProxyColliders ProxyColl
    {
        get { return this.proxyColliders; }
    }
    public float AngleOfAttack { get; private set; }
    public float AngleDeflection { get; private set; }
    public float LongitWind { get; protected set; }
    public float LateralWind { get; protected set; }
    public float TotalWind { get; private set; }
    public float BellyLandingSpeed { get; private set; }
    public float WindLandingSpeed
    {
        get { return this.LandingSpeed + Mathf.Abs(this.LateralWind) * LandingSpeedWindCoef; }
    }
    /// <summary>
    /// Belly landing speed applies once the gear is marked damaged.
    /// </summary>
    public virtual float LandingSpeedRequiredNow
    {
        get
        {
            return (this.GearDamagedShortcut) ? this.BellyLandingSpeed : this.WindLandingSpeed;
        }
    }
    /// <summary>
    /// True with gear down, below full lift speed and descending.
    /// </summary>
    public bool MightBeLanding
    {
        get { return this.GearDown && (this.ForwardSpeed < this.FullLiftSpeed && this.Velocity.y < 0f); }
    }
    public float MaxSpeedKmph
    {
        get { return this.MaxSpeed * Useful.MStoKMH; }
    }
    public bool AutoFlaps { get; private set; }
    public bool AutoLevel { get; set; }
    /// <summary>
    /// FlapsPosition is set together with the index; with IdxFlapsFull 0 the division gives
    /// infinity or NaN.
    /// </summary>
    public int FlapsIndex
    {
        get { return this.flapsIndex; }
        protected set
        {
            this.flapsIndex = value;
            this.FlapsPosition = value / (float)this.IdxFlapsFull;
        }
    }
    public float FlapsPosition { get; private set; }
    public float FlapsMaxAngle { get; private set; }
    public bool GearDown { get; private set; }
    public bool GearDownOrLowering
    {
        get
        {
            int gearStateByAnimation = this.GearStateByAnimation;
            return gearStateByAnimation == 1 || gearStateByAnimation == -2;
        }
    }
    public bool GearAnimPlaying
    {
        get { return this.gearAnimation != null && this.gearAnimation.IsPlaying(this.GearAnimClipName); }
    }
    /// <summary>
    /// Returns 0 for gear up, 1 for gear down, -1 while the clip plays forward (retracting) and -2
    /// while it plays backward (deploying); ToggleLandingGear uses speed 1 to retract and -1 to
    /// deploy.
    /// </summary>
    public int GearStateByAnimation
    {
        get
        {
            if (this.gearAnimation == null || !this.gearAnimation.IsPlaying(this.GearAnimClipName))
            {
                return (!this.GearDown) ? 0 : 1;
            }
            return (this.gearAnimation[this.GearAnimClipName].speed <= 0f) ? -2 : -1;
        }
    }
    public bool IsGrounded { get; private set; }
    /// <summary>
    /// Needs no wheel contact and either more than 5 m of ground clearance, or more than 2 m while
    /// faster than stall speed.
    /// </summary>
    public virtual bool IsAirborne
    {
        get { return !this.IsGrounded && (this.GroundDist > 5f || (this.GroundDist > 2f && this.ForwardSpeed > this.StallSpeed)); }
    }
    public bool IsAboveGndOrFast
    {
        get { return this.GroundDist > 2f || this.ForwardSpeed >= this.TakeOffSpeed; }
    }
    /// <summary>
    /// Any of three conditions: too slow, angle of attack at or past its maximum, or sideslip at or
    /// past its maximum. A forward speed of 0.1 m/s or less sets AngleOfAttack to 180, so a stopped
    /// aircraft also counts as stalling.
    /// </summary>
    public virtual bool IsStalling
    {
        get
        {
            return this.ForwardSpeed < this.StallSpeed || this.AngleOfAttack >= this.AngleOfAttackMax || this.AngleDeflection >= this.AngleDeflectionMax;
        }
    }
    /// <summary>
    /// Dimensions.y is twice GroundClearance, so this is a stall more than that height above
    /// ground.
    /// </summary>
    public bool IsStallingHighAbove
    {
        get { return this.GroundDist > this.Dimensions.y && this.IsStalling; }
    }
    public virtual bool IsVectorVisible
    {
        get { return this.IsAboveGndOrFast; }
    }
    public float GFactor { get; private set; }
    public float WetFactor { get; set; }
    /// <summary>
    /// 0 below VibrationsSpeed, rising to 1 at CriticalSpeed; above 0 the warning fires, at 1 extra
    /// torque and tail damage start.
    /// </summary>
    public float VibrationFactor
    {
        get { return Mathf.InverseLerp(this.VibrationsSpeed, this.CriticalSpeed, this.ForwardSpeed); }
    }
    /// <summary>
    /// Spoiler strength: 1 on the ground; in the air 0.3 at MaxSpeed rising to 0.6 at or below
    /// TakeOffSpeed.
    /// </summary>
    public float SpoilerFactor
    {
        get { return (!this.IsGrounded) ? 0.3f + 0.3f * Mathf.InverseLerp(this.MaxSpeed, this.TakeOffSpeed, this.ForwardSpeed) : 1f; }
    }
    /// <summary>
    /// The pilot's brake input, except that the speed hold in its braking phase forces full
    /// braking.
    /// </summary>
    public float BrakeIntensity
    {
        get { return (this.wantedSpeedRateSign >= 0f) ? this.BrakesInput : 1f; }
    }
    /// <summary>
    /// 0 while thrust is at least 0.01, otherwise 1 while rolling at 0.4 m/s or more and 2 when
    /// nearly stopped; UpdateLandingGear brakes whenever it is above 0.
    /// </summary>
    public int ParkingBrakes
    {
        get
        {
            return (this.ThrustAcc >= 0.01f) ? 0 : ((Mathf.Abs(this.FwdAndBackSpeed) >= 0.4f) ? 1 : 2);
        }
    }
    public bool AutoBrakes { get; private set; }
    public virtual float AutoBrakesThrottleLimit
    {
        get { return 0.9f; }
    }
    /// <summary>
    /// With auto brakes on: FORM in formation, APPR or LNDG by gear state above 2 m, TAXI
    /// otherwise; None when auto brakes are off.
    /// </summary>
    public virtual ModeAutoBrakes AutoBrakesMode
    {
        get
        {
            if (this.AutoBrakes)
            {
                if (this.formationMode != ModeFormation.None)
                {
                    return ModeAutoBrakes.FORM;
                }
                if (this.GroundDist > 2f)
                {
                    return (!this.GearDown) ? ModeAutoBrakes.APPR : ModeAutoBrakes.LNDG;
                }
                else
                {
                    return ModeAutoBrakes.TAXI;
                }
            }
            return ModeAutoBrakes.None;
        }
    }
    public float TargetSpeed { get; protected set; }
    /// <summary>
    /// True when the speed hold is active with a target of exactly zero.
    /// </summary>
    public bool ZeroAutoSpeed
    {
        get { return this.wantedSpeed == 0f && this.wantedSpeedRateSign != 0f; }
    }
    public bool LimitSteerAngleWithSpeed { get; set; }
    public float EnginesInitialRPM { get; set; }
    public float EnginesActiveRatio { get; private set; }
    public float EnginesActiveRatioWithShutdown { get; private set; }
    /// <summary>
    /// Returns true for an empty Engines array as well.
    /// </summary>
    public bool EnginesAllStopped
    {
        get
        {
            foreach (EnginePropFan engine in this.Engines)
            {
                if (!engine.IsStopped)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public float EngineReverserRPM
    {
        get { return this.engineReverserRPM; }
    }
    /// <summary>
    /// The getter needs the base flag and RollInputEffect at zero, which the setter provides. The
    /// setter does not read the assigned value: any assignment marks body and aircraft destroyed,
    /// zeroes all control effects and lowers linear drag.
    /// </summary>
    public override bool IsFullyDestroyed
    {
        get
        {
            return base.IsMostlyDestroyed && this.RollInputEffect == 0f;
        }
        set
        {
            base.IsBodyDestroyed = true;
            base.IsMostlyDestroyed = true;
            this.PitchInputEffect = this.RollInputEffect = this.YawInputEffect = this.BankedTurnEffect = 0f;
            this.ownRigid.drag = 0.05f;
        }
    }
    public bool GearDamagedShortcut { get; private set; }
    public bool FlapsDamagedShortcut { get; private set; }
    public float LastCheckedDist { get; private set; }
    /// <summary>
    /// Pitch offset in degrees that grows with bank: -AngleOfAttackInFlight at wings level, 0 at
    /// 90° of roll, +AngleOfAttackInFlight inverted. With 3° and a 45° roll it gives -1.5.
    /// </summary>
    public float PitchAngleInFlightOffset
    {
        get
        {
            float t;
            float absRollAngle = Mathf.Abs(this.RollAngle);
            if (absRollAngle < Useful.PIp2)
            {
                t = -Mathf.InverseLerp(Useful.PIp2, 0f, absRollAngle);
            }
            else
            {
                t = Mathf.InverseLerp(Useful.PIp2, Mathf.PI, absRollAngle);
            }
            return this.AngleOfAttackInFlight * t;
        }
    }
    public float RollAngle { get; private set; }
    public float PitchAngle { get; private set; }
    public float PitchElevation { get; private set; }
    public float RollInput { get; private set; }
    public float RollInputRaw { get; private set; }
    public float PitchInput { get; private set; }
    public float PitchInputRaw { get; private set; }
    public float YawInput { get; private set; }
    public float YawInputRaw { get; private set; }
    public float ThrottleInput { get; private set; }
    public float BrakesInput { get; private set; }

    /// <summary>
    /// Converts speeds and angles in place, so a second run would convert them again; the
    /// initialized flag makes later calls return at once.
    /// </summary>
    public override void ExplicitInit()
    {
        if (this.initialized)
        {
            return;
        }

        // Forward axis pitched by the in-flight angle of attack; lift, roll torque and speed
        // measurements use it instead of the plain nose direction.
        this.axisAoALocal = Quaternion.Euler(this.AngleOfAttackInFlight, 0f, 0f) * Vector3.forward;
        this.axisMaxAoA = Quaternion.Euler(this.AngleOfAttackMax, 0f, 0f) * Vector3.forward;

        //convert to m/s
        this.MaxSpeed *= Useful.KMHtoMS;
        this.TakeOffSpeed *= Useful.KMHtoMS;
        this.LandingSpeed *= Useful.KMHtoMS;
        this.StallSpeed *= Useful.KMHtoMS;
        this.StallRecoveryFallSpeed *= Useful.KMHtoMS;
        this.FullLiftSpeed *= Useful.KMHtoMS;
        this.ApproachSpeed *= Useful.KMHtoMS;
        this.FlapsWarningSpeed *= Useful.KMHtoMS;
        this.GearUpWarningSpeed *= Useful.KMHtoMS;
        this.GearDownLimitSpeed *= Useful.KMHtoMS;
        // Non-positive values mean "use MaxSpeed", which is already in m/s at this point, so only
        // a given value is converted.
        this.VibrationsSpeed = (this.VibrationsSpeed <= 0f) ? this.MaxSpeed : (this.VibrationsSpeed * Useful.KMHtoMS);
        this.CriticalSpeed *= Useful.KMHtoMS;
        this.GroundShakeSpeed *= Useful.KMHtoMS;
        this.MinTurnAutoSpeed *= Useful.KMHtoMS;
        // Only the speed (x) of each brake curve point is converted; the effect value (y) stays as
        // entered.
        for (int i = 0; i < this.GearSpeedBrakesEffect.Length; i++)
        {
            Vector2 speedBrakesEffect = this.GearSpeedBrakesEffect[i];
            this.GearSpeedBrakesEffect[i] = Useful.ChangeVector2(speedBrakesEffect, Useful.ElemName.X, new float[]
            {
                speedBrakesEffect.x * Useful.KMHtoMS
            });
        }
        // Turns the entered km/h speed into a multiplier on m/s, so speed × z reaches 1 at that
        // speed.
        this.SideStiffnessSteerWheel.z = Useful.MStoKMH / this.SideStiffnessSteerWheel.z;

        // 90% of the way from VibrationsSpeed to CriticalSpeed; the autopilot uses it as a speed
        // cap when LimitVibrationSpeed is set.
        this.beforeCriticalSpeed = Mathf.Lerp(this.VibrationsSpeed, this.CriticalSpeed, 0.9f);

        //convert angles to radians
        this.RollAngleForMaxTurn *= Mathf.Deg2Rad;
        this.AbsoluteRollSlowAng *= Mathf.Deg2Rad;
        this.AbsolutePitchSlowAng *= Mathf.Deg2Rad;
        this.AbsoluteElevationSlowAng *= Mathf.Deg2Rad;
        this.AbsoluteSmallDifAng *= Mathf.Deg2Rad;
        this.AutoRollMaxAngle *= Mathf.Deg2Rad;
        this.AutoPitchMaxAngle *= Mathf.Deg2Rad;
        this.WarnBankAngle *= Mathf.Deg2Rad;
        this.WarnSinkRateAngle *= Mathf.Deg2Rad;
        // The sink rate test compares veloNorm.y with minus this cosine, which is true when the
        // flight path lies within WarnSinkRateAngle of straight down.
        this.warnSinkRateCosine = Mathf.Cos(this.WarnSinkRateAngle);

        this.EnginesInitialRPM = this.EngineIdleRPM;
        this.engineIdleRPMInv = 1f / this.EngineIdleRPM;
        // RPM used while reversers are out.
        this.engineReverserRPM = Mathf.Lerp(this.EngineIdleRPM, this.EngineFullRPM, this.ReverserPercentage * 2f);

        //layer mask
        this.layerMaskNoAircraft = LayerMask.GetMask(new string[]
        {
            Useful.DefaultLayerName,
            Useful.TerrainsLayerName,
            Useful.WaterLayerName,
            Useful.RunwayLayerName,
            Useful.StructuresLayerName
        });
        // The full mask adds the aircraft and wreck layers, so impact warnings also consider other
        // aircraft.
        this.layerMaskFull = this.layerMaskNoAircraft | 1 << Useful.AircraftLayer | 1 << Useful.WrecksLayer;

        this.ownRigid = base.GetComponent<Rigidbody>();

        //extract initial speed forces
        this.staticDragFactor = ownRigid.drag;
        // Drag is set each step as rigidbody linear drag, which slows the body by roughly drag ×
        // speed per second. Version 0 makes drag = v² × k, so at MaxSpeed the deceleration
        // MaxSpeed³ × k equals MaxThrustAcc.
        if (DragVersion == 0)
        {
            this.dynamicDragFactor = MaxThrustAcc / Mathf.Pow(MaxSpeed, 3);
        }
        else
        {
            // Version 1 keeps the rigidbody's initial drag s as a constant part: drag = s + v² ×
            // k, with k chosen so MaxSpeed × (s + MaxSpeed² × k) equals MaxThrustAcc. s is capped
            // at 0.8 of MaxThrustAcc / MaxSpeed so k stays positive; with 4.5 m/s² and 216.7 m/s
            // the cap is about 0.0166.
            float accAt1 = MaxThrustAcc / MaxSpeed;
            if (this.staticDragFactor > CheckForEmergencyRepeatTime * accAt1)
            {
                this.staticDragFactor = CheckForEmergencyRepeatTime * accAt1;
                Debug.Log("Static Drag Factor Too High!!");
            }
            dynamicDragFactor = (accAt1 - this.staticDragFactor) / Mathf.Pow(MaxSpeed, 2f);
        }
        // CalculateDrag scales this value by forward speed each step.
        originalAngularDrag = ownRigid.angularDrag;


        FlapsIndex = 0;
        AutoFlaps = true;
        AdditionalDragFactor = 1f;

        // 100 slots, all 0, meaning every part works until damage sets a slot to -1.
        malfunctions = new float[100];

        if (!String.IsNullOrEmpty(ProxyCollidersName))
        {
            // The proxy object is a separate instance, not a child; Start initializes it with this
            // transform and OnDestroy destroys it.
            GameObject proxyPrefab = (GameObject)Instantiate(Resources.Load(ProxyCollidersName));
            proxyColliders = proxyPrefab.GetComponent<ProxyColliders>();
        }

        // FlatForward starts as straight up, the same value CalculateRollAndPitchAngles gives for
        // a vertical nose; ApplyTorque skips banked turn torque while FlatForward.y is 1 or more.
        FlatForward = Vector3.up;
        FlatRight = transform.right;
        // Negative marks the wind magnitude as not yet computed; CalculateWind fills it on first
        // use.
        TotalWind = -1f;

        initialized = true;
    }

    /// <summary>
    /// ExplicitInit must run first, because LandingSpeed is read later here and must already be in
    /// m/s.
    /// </summary>
    private void Awake()
    {
        ExplicitInit();

        // A new Bounds is a zero-size box at the local origin, so the origin is always inside the
        // combined box.
        Bounds bounds = new Bounds();
        foreach (MeshFilter mf in MainFuselageMeshes)
        {
            bounds.Encapsulate(mf.sharedMesh.bounds);
        }
        Length = bounds.size.z;
        WingSpan = bounds.size.x;
        SizeExtent = bounds.size.magnitude * 0.5f;
        FrontMostZCoord = bounds.center.z + Length * 0.5f;
        RearMostZCoord = bounds.center.z - Length * 0.5f;

        // The rest of the class reads index 0 as the steerable wheel, 1 as the left main wheel and
        // higher indices as the right side; the loop swaps each collider into that slot by its
        // local x position.
        wheelColliders = base.GetComponentsInChildren<WheelCollider>();
        //order the wheel colliders: steerable wheel first, then the left one, then the right one
        for (int i = this.wheelColliders.Length - 1; i >= 0; i--)
        {
            WheelCollider wheelCollider = this.wheelColliders[i];
            int matchIndex;
            if (wheelCollider == this.SteerableWheel)
            {
                matchIndex = 0;
            }
            else if (wheelCollider.transform.localPosition.x < 0f)
            {
                // Left side is negative local x; this collider also provides the suspension data
                // used for the swing gear animation.
                matchIndex = 1;

                this.backWheelCollidersLocalZ = wheelCollider.transform.localPosition.z;
                this.backWheelCollidersSuspDist = wheelCollider.suspensionDistance;
                // Distance along z between nose wheel and left main wheel; the speed-based
                // steering limit uses it as the turning lever.
                this.WheelBase = Mathf.Abs(this.SteerableWheel.transform.localPosition.z - this.backWheelCollidersLocalZ);
            }
            else
            {
                matchIndex = 2;
            }

            // Swap the current collider with whatever sits in its target slot.
            if (i != matchIndex)
            {
                this.wheelColliders[i] = this.wheelColliders[matchIndex];
                this.wheelColliders[matchIndex] = wheelCollider;
            }
        }

        //extract other parameters for the models
        foreach (GearWheelsModels wcm in this.WheelsModels)
        {
            // The parent of the first wheel transform is the suspension link that is moved or
            // rotated: axial links store their rest y position, swing links their rest x angle in
            // the -180..180 range.
            Transform t = wcm.Trans[0].parent;
            if (wcm.SuspensionType == GearWheelsModels.Suspension.Axial)
            {
                wcm.InitialSuspensionPos = t.localPosition.y;
            }
            else
            {
                wcm.InitialSuspensionPos = Useful.ClampAngle180(t.localEulerAngles.x);
            }
        }
        foreach (ControlSurface cs in this.ControlSurfaces)
        {
            // Rest rotation that Rotate multiplies with the deflection each step.
            cs.DefaultLocalRotation = cs.Trans.localRotation;
            if (cs.Surface == ControlSurface.TypeSurf.Flaps)
            {
                FlapsMaxAngle = Mathf.Abs(cs.Angle);
            }
        }

        this.damageable = base.GetComponent<Damageable>();

        // The Damageable component must be present here, since it is read without a null check; a
        // value of 0.1 or less means fall back to LandingSpeed.
        float bellyLSpeed = this.damageable.GetBellyLandingSpeed();
        // One m/s below the chosen value.
        this.BellyLandingSpeed = ((bellyLSpeed <= 0.1f) ? this.LandingSpeed : bellyLSpeed) - 1f;
        // 60% of the configured roll effect, subtracted on each wing tip hit.
        this.rollEffectDamageValue = this.RollInputEffect * 0.6f;
        this.wingsHealth = 1f;
    }

    private void Start()
    {
        // Sets centre of mass, inertia and wheel damping; it needs wheelColliders, which Awake
        // fills.
        ResetRigidbodyParams();

        // The gear clip is taken from an Animation component on this object; without one, gear
        // toggling is refused.
        this.gearAnimation = base.GetComponent<Animation>();
        if (this.gearAnimation != null)
        {
            if (String.IsNullOrEmpty(this.GearAnimClipName))
            {
                this.GearAnimClipName = this.gearAnimation.clip.name;
            }
            var gearAnimationState = this.gearAnimation[this.GearAnimClipName];
            gearAnimationState.layer = 0;
            gearAnimationState.speed = -1f;
            // Playing backward (speed -1) is the deploy direction; starting at 10% of the clip
            // makes it reach the start almost at once.
            gearAnimationState.time = gearAnimationState.length * 0.1f; //needed to deploy the gear instantly
            this.gearAnimation.Play(this.GearAnimClipName);
        }

        float crtEngineRPM;
        // SetInFlight called before Start sets a speed: the aircraft starts airborne, engines at
        // the throttle's RPM, and velocity along the angle of attack axis. Otherwise it starts on
        // the ground with gear down and engines at EnginesInitialRPM.
        if (setInFlightSpeed > 0f)
        {
            IsGrounded = false;
            crtEngineRPM = Mathf.Lerp(this.EngineIdleRPM, this.EngineFullRPM, this.Throttle);
            axisAoAWorld = transform.TransformDirection(axisAoALocal);
            // prevVelocity is set too, so the first acceleration reading does not show a jump from
            // zero.
            ownRigid.velocity = prevVelocity = axisAoAWorld * setInFlightSpeed;
            CalculateAltitudeAndGroundDist();
        }
        else
        {
            GearDown = true;
            crtEngineRPM = EnginesInitialRPM;
        }

        // Tire smoke particles are registered with the follow cameras here and removed again in
        // OnDestroy.
        foreach (GearWheelsModels wcm in WheelsModels)
        {
            Useful.UseFollowCams.AddReposParticles(wcm.TiresSmoke);
        }
        foreach (EnginePropFan epf in Engines)
        {
            epf.BladesAngle = BladeAngleIdle;
            epf.RPM = crtEngineRPM;
        }

        if (proxyColliders)
        {
            proxyColliders.Init(transform, ProxyCollidersName);
        }
    }

    /// <summary>
    /// Undoes Start's particle registration and destroys the separately instantiated proxy
    /// colliders.
    /// </summary>
    protected virtual void OnDestroy()
    {
        foreach (GearWheelsModels wcm in WheelsModels)
        {
            Useful.UseFollowCams.RemoveReposParticles(wcm.TiresSmoke);
        }
        if (proxyColliders != null)
        {
            Destroy(proxyColliders.gameObject);
            proxyColliders = null;
        }
    }

    /// <summary>
    /// Runs one physics step. rollAbsolute and pitchAbsolute make the inputs target angles in
    /// radians instead of rates; pitchAbsolute 1 targets pitch angle, 2 adds the elevation steering
    /// mode. throttleState picks absolute (±2) or rate (±1) throttle, and a negative value means no
    /// new throttle input this step.
    /// </summary>
    public void Move(float dt, float rollInput, float pitchInput, float yawInput, float throttleInput, float brakesInput, bool rollAbsolute, int pitchAbsolute, int throttleState)
    {
        CalculateEnginesActiveRatio();

        bool throttleAbsolute, throttleNewInput;
        // Example: -2 gives absolute without new input, 1 gives rate mode with new input.
        if (throttleState < 0)
        {
            throttleAbsolute = (throttleState == -2);
            throttleNewInput = false;
        }
        else
        {
            throttleAbsolute = (throttleState == 2);
            throttleNewInput = true;
        }

        if (!IsMostlyDestroyed)
        {
            // A wing slot of -1 means that wing is gone: with both gone roll is zeroed, with one
            // gone roll is offset by 0.6 towards the lost side and rate input is clamped to ±0.3.
            float leftWing = GetMalfunction(Damageable.DamageType.LeftWing);
            float rightWing = GetMalfunction(Damageable.DamageType.RightWing);
            if (leftWing == -1f && rightWing == -1f)
            {
                this.RollInput = 0f;
            }
            else if (leftWing == -1f)
            {
                RollInput = (!rollAbsolute ? Mathf.Clamp(rollInput, -0.3f, 0.3f) : rollInput) - 0.6f;
            }
            else if (rightWing == -1f)
            {
                RollInput = (!rollAbsolute ? Mathf.Clamp(rollInput, -0.3f, 0.3f) : rollInput) + 0.6f;
            }
            else
            {
                RollInput = !rollAbsolute ? Mathf.Clamp(rollInput, -1f, 1f) : rollInput;
            }

            // With the tail gone the aircraft yaws fully to one side and loses pitch control.
            if (GetMalfunction(Damageable.DamageType.Tail) == -1f)
            {
                this.YawInput = -1f;
                this.PitchInput = 0f;
            }
            else
            {
                this.YawInput = Mathf.Clamp(yawInput, -1f, 1f);
                this.PitchInput = ((pitchAbsolute <= 0) ? Mathf.Clamp(pitchInput, -1f, 1f) : pitchInput);
            }

            // Rate mode accepts -1 so throttle can be lowered; absolute mode clamps the target to
            // 0..1.
            this.ThrottleInput = Mathf.Clamp(throttleInput, (!throttleAbsolute) ? -1f : 0f, 1f);
            this.BrakesInput = brakesInput;

            // With no engine at idle RPM or above, throttle is driven to zero in absolute mode.
            if (this.EnginesActiveRatio == 0f)
            {
                this.ThrottleInput = 0f;
                throttleAbsolute = true;
            }
            // Any forward throttle input retracts the reversers.
            if (throttleInput > 0f && this.reverserState != 0)
            {
                this.reverserState = 0;
            }
        }
        else
        {
            // When mostly destroyed, pilot input is ignored: rate-mode throttle winds down at full
            // rate and brakes are released.
            rollAbsolute = false;
            pitchAbsolute = 0;
            this.ThrottleInput = (!throttleAbsolute) ? -1 : 0;
            this.BrakesInput = 0f;
        }

        // Order matters: forward speed needs velocity from CalculateGeneralValues, input shaping
        // needs the attitude angles, drag needs the brake state from AutoSpeedBrakes, torque needs
        // the aero factor, and the gear update needs the ground point. CalculateForwardSpeed reads
        // AngleOfAttack from the previous step.
        CalculateTargetSpeed();
        CalculateGeneralValues(dt);
        CalculateForwardSpeed();
        CalculateThrust(dt, throttleAbsolute, throttleNewInput);
        CalculateRollAndPitchAngles(dt);
        AdjustPitchRollYawInputs(rollAbsolute, pitchAbsolute);
        AutoSpeedBrakes();
        CalculateAngleOfAttackAndDeflection();
        CalculateDrag();
        float liftFactor = CalculateLiftFactor();
        float aeroFactor = CalculateAerodynamicEffect(dt, liftFactor);
        CalculateWind(dt);
        ApplyForces(liftFactor);
        ApplyTorque(aeroFactor);
        Vector3 gndProjPoint = CalculateAltitudeAndGroundDist();
        UpdateLandingGear(dt, gndProjPoint);
        UpdateControlSurfaces(dt);
        UpdatePropFans(dt);
        CalculateGFactor(dt);

        CheckForEmergencies(dt);

        // setInFlightSpeed only survives one step: Start and UpdateLandingGear act on it during
        // this call.
        if (setInFlightSpeed != 0f)
        {
            setInFlightSpeed = 0f;
        }

        // Proxy colliders are refreshed after the body has moved for this step.
        if (proxyColliders)
        {
            proxyColliders.Refresh(dt);
        }
    }

    /// <summary>
    /// Counts engines at or above idle RPM: 3 of 4 gives 0.75. With none running,
    /// EnginesActiveRatioWithShutdown is 0 if any engine has positive RPM below idle (spinning up)
    /// and -1 if all are at zero or below.
    /// </summary>
    protected void CalculateEnginesActiveRatio()
    {
        int enginesPresent = 0;
        bool allStopped = true;
        foreach (EnginePropFan epf in Engines)
        {
            if (epf.RPM >= EngineIdleRPM)
            {
                enginesPresent++;
            }
            else if (epf.RPM > 0f)
            {
                allStopped = false;
            }
        }
        if (enginesPresent == 0)
        {
            EnginesActiveRatio = 0f;
            this.EnginesActiveRatioWithShutdown = !allStopped ? 0 : -1;
        }
        else
        {
            EnginesActiveRatioWithShutdown = EnginesActiveRatio = (float)enginesPresent / Engines.Length;
        }
    }

    /// <summary>
    /// Sets TargetSpeed in m/s, or -1 when no speed should be held. Auto brakes take priority
    /// (formation, approach, taxi); otherwise the vibration cap or the pilot's wanted speed
    /// applies.
    /// </summary>
    protected virtual void CalculateTargetSpeed()
    {
        float speed = -1f;
        if (this.AutoBrakes)
        {
            if (this.formationMode != ModeFormation.None)
            {
                AircraftPhysics plane = this.formationLeadAircraft;
                if (plane != null)
                {
                    bool follow = this.formationMode != ModeFormation.FollowThenCancel;
                    // Only follow a leader flying roughly the same way; the dot product of flat
                    // headings must exceed 0.1.
                    float fwdDot = Vector3.Dot(this.FlatForward, plane.FlatForward);
                    if (fwdDot > 0.1f)
                    {
                        // Gap from own nose to the leader's tail, measured along the leader's
                        // heading on the horizontal plane.
                        Vector3 posNose = this.Position + this.Forward * this.FrontMostZCoord;
                        Vector3 posTail = plane.Position + plane.Forward * plane.RearMostZCoord;
                        Vector3 toLead = Useful.GetPlanarVector(posTail - posNose);
                        float distFwd = Vector3.Dot(toLead, plane.FlatForward);
                        if (follow)
                        {
                            // Following: over 1000 m ahead or more than 500 m behind gives full
                            // speed.
                            if (distFwd > 1000f || distFwd < -500f)
                            {
                                speed = this.MaxSpeed;

                            }
                            else if (distFwd > 0f)
                            {
                                // Between 2 m and 1000 m ahead, speed rises from the leader's
                                // speed (divided by the heading dot, at least LandingSpeed) to
                                // MaxSpeed; at 501 m it is about halfway.
                                float lerp = Mathf.InverseLerp(2f, 1000f, distFwd);
                                speed = Mathf.Lerp(Mathf.Max(this.LandingSpeed, plane.ForwardSpeed / fwdDot), this.MaxSpeed, lerp);
                            }
                            else
                            {
                                // With the leader behind the nose, speed blends from LandingSpeed
                                // at -500 m up to 90% of the leader's speed at 2 m, so the
                                // follower drops back.
                                float lerp2 = Mathf.InverseLerp(-500f, 2f, distFwd);
                                speed = Mathf.Lerp(this.LandingSpeed, Mathf.Max(this.LandingSpeed, plane.ForwardSpeed * 0.9f), lerp2);
                            }
                        }
                        else if (distFwd > -50f && distFwd < 1000f)
                        {
                            // FollowThenCancel keeps following only while the leader is between 50
                            // m behind and 1000 m ahead and within 100 m sideways (10000 is 100
                            // squared); otherwise the speed stays negative and the formation ends.
                            float distVert = Vector3.Dot(toLead, this.Forward);
                            float distLat2 = toLead.sqrMagnitude - distVert * distVert;
                            if (distLat2 < 10000f)
                            {
                                float lerp3 = Mathf.InverseLerp(2f, 1000f, distFwd);
                                speed = Mathf.Lerp(Mathf.Max(this.LandingSpeed, plane.ForwardSpeed / fwdDot), this.MaxSpeed, lerp3);
                            }
                        }
                    }
                    else if (follow)
                    {
                        speed = this.MaxSpeed;
                    }
                }
                // No usable speed: formation mode is cancelled, which also turns auto brakes off.
                if (speed < 0f)
                {
                    SetFormationAutoBrakes(null, ModeFormation.None, 0);        //cancel formation mode
                }
            }
            else if (GroundDist > 2f)
            {
                // In the air without formation: approach speed with gear up, landing speed with
                // gear down.
                speed = (!GearDown) ? ApproachSpeed : LandingSpeed;
            }
            else
            {
                // Taxi speed shrinks with yaw input squared: full yaw gives MinTurnAutoSpeed, half
                // yaw moves 25% of the way there.
                speed = Mathf.Lerp(22.222223f, this.MinTurnAutoSpeed, this.YawInput * this.YawInput);
            }
        }

        if (speed < 0f)
        {
            // With LimitVibrationSpeed set, once VibrationFactor passes 0.2 the target becomes
            // beforeCriticalSpeed even if the pilot wanted more.
            if (LimitVibrationSpeed && this.VibrationFactor > TimeMinimumCalls)
            {
                speed = this.beforeCriticalSpeed;
            }
            else
            {
                speed = (this.wantedSpeedRateSign != 0f) ? wantedSpeed : -1f;
            }
        }
        this.TargetSpeed = speed;
    }

    /// <summary>
    /// Velocity magnitude, finite-difference acceleration and the vibration phase must be fresh
    /// before the rest of Move reads them.
    /// </summary>
    protected virtual void CalculateGeneralValues(float dt)
    {
        //velocity
        this.Velo = this.ownRigid.velocity.magnitude;
        // A zero or negative dt would divide by zero, so acceleration is taken as zero.
        this.Acceleration = (dt <= 0f) ? Vector3.zero : (this.ownRigid.velocity - this.prevVelocity) / dt;
        this.prevVelocity = this.ownRigid.velocity;

        //vibration
        this.vibration = (this.vibration + dt * this.FrequencyVibration) % 6.2831855f;

        // Thrust and wing axes are reset to the angle of attack axis here; virtual methods later
        // in the step may read them.
        this.axisAoAWorld = transform.TransformDirection(this.axisAoALocal);
        this.axisThrust = this.axisWings = this.axisAoAWorld;
    }

    /// <summary>
    /// Measures speed along an axis that tilts from the nose towards the max angle of attack axis
    /// as angle of attack grows, so a steep flight path still counts mostly as forward.
    /// </summary>
    protected virtual void CalculateForwardSpeed()
    {
        // AngleOfAttack is the previous step's value, since CalculateAngleOfAttackAndDeflection
        // runs later in Move; 180 from a stopped aircraft clamps t to 1.
        float t = Mathf.InverseLerp(0f, this.AngleOfAttackMax, this.AngleOfAttack);
        Vector3 axisDirLocal = Vector3.Slerp(Vector3.forward, this.axisMaxAoA, t);
        Vector3 velocityLocal = base.transform.InverseTransformDirection(this.ownRigid.velocity);
        // FwdAndBackSpeed keeps its sign for reverse motion; ForwardSpeed clamps it at zero.
        this.FwdAndBackSpeed = Vector3.Dot(axisDirLocal, velocityLocal);
        this.ForwardSpeed = Mathf.Max(0f, this.FwdAndBackSpeed);
    }

    /// <summary>
    /// Moves Throttle towards ThrottleInput, then turns it into ThrustAcc scaled by the share of
    /// running engines.
    /// </summary>
    protected virtual void CalculateThrust(float dt, bool throttleAbsolute, bool throttleNewInput)
    {
        float newThrustAcc = 0f;
        // With reversers out, thrust is ReverserPercentage of maximum unless brakes hold the
        // aircraft still; throttle is pulled to zero meanwhile.
        if (this.reverserState == 1)
        {
            if (ReversersNoBrakes)
            {
                newThrustAcc = (float)EnginesActiveRatio * this.ReverserPercentage * this.MaxThrustAcc;
            }
            this.ThrottleInput = 0f;
            throttleAbsolute = true;
        }

        // Absolute mode moves Throttle towards the target at ThrottleChangeRate per second: with
        // 0.5 and 0.02 s steps, 0.01 per step. Rate mode adds input × rate × dt and clamps to
        // 0..1.
        if (throttleAbsolute)
        {
            if (ThrottleInput > Throttle)
            {
                Throttle = Mathf.Min(Throttle + this.ThrottleChangeRate * dt, ThrottleInput);
            }
            else if (ThrottleInput < Throttle)
            {
                Throttle = Mathf.Max(ThrottleInput, Throttle - this.ThrottleChangeRate * dt);
            }
        }
        else
        {
            Throttle = Mathf.Clamp01(Throttle + ThrottleInput * this.ThrottleChangeRate * dt);
        }

        // Forward thrust is recomputed only without reversers; with them the reverser value from
        // above is kept.
        if (this.reverserState == 0)
        {
            newThrustAcc = (float)EnginesActiveRatio * this.Throttle * this.MaxThrustAcc;
        }
        // Moves 30% of the way per call, so the smoothing depends on the step rate.
        this.ThrustAcc = Mathf.Lerp(this.ThrustAcc, newThrustAcc, 0.3f); //not very accurate but works
    }

    /// <summary>
    /// Derives pitch, roll and heading from the nose projected on the horizontal plane; a nose
    /// pointing straight up or down has no projection and takes the fallback.
    /// </summary>
    private void CalculateRollAndPitchAngles(float dt)
    {
        Vector3 flatForward = Useful.ChangeVector3(transform.forward, Useful.ElemName.Y, new float[]
        {
            0f
        });
        // Below this squared length the nose is vertical and the angles below would be unstable.
        if (flatForward.sqrMagnitude > 1E-06f)
        {
            flatForward.Normalize();

            // Nose up gives a negative PitchAngle in radians.
            PitchAngle = -Mathf.Atan2(transform.forward.y, Vector3.Dot(flatForward, transform.forward));
            FlatRight = Vector3.Cross(Vector3.up, flatForward);

            Vector3 localFlatRight = transform.InverseTransformDirection(FlatRight);
            // Roll is the angle of the horizontal right axis as seen in local x/y, in radians
            // within ±π.
            RollAngle = Mathf.Atan2(localFlatRight.y, localFlatRight.x);

            float degAngleFromFwd = Vector3.Angle(Vector3.forward, flatForward);
            // Degrees clockwise from world +Z, in the range 0..360.
            Heading = ((flatForward.x >= 0f) ? degAngleFromFwd : (360f - degAngleFromFwd));
        }
        else
        {
            // Marks the vertical case: FlatForward becomes roughly up, which ApplyTorque checks
            // before adding banked turn torque.
            flatForward.y = 1f;
            this.FlatRight = base.transform.right;
        }
        this.FlatForward = flatForward;

        // Lift direction, perpendicular to both the angle of attack axis and the wings.
        this.RealForceUp = Vector3.Cross(this.axisAoAWorld, base.transform.right);
    }

    /// <summary>
    /// Turns raw inputs into control demands: absolute roll or pitch targets become shaped rates,
    /// auto roll and auto pitch level the aircraft without input, and pitchAbsolute 2 converts a
    /// flight path target into pitch and yaw.
    /// </summary>
    private void AdjustPitchRollYawInputs(bool rollAbsolute, int pitchAbsolute)
    {
        float input;
        float crtVal;
        float adjustedCrtAngle;
        float decay;

        // Error to the target angle becomes a demand that falls off near the target: with a 30°
        // slow angle and 2° small angle, a 15° error gives 0.5² = 0.25, a 1° error about 0.033^1.5
        // ≈ 0.006.
        if (rollAbsolute)
        {
            input = this.RollInput;
            crtVal = Mathf.Sign(input - this.RollAngle);
            adjustedCrtAngle = crtVal * (input - this.RollAngle);
            decay = Mathf.InverseLerp(0f, this.AbsoluteRollSlowAng, adjustedCrtAngle);
            this.RollInput = crtVal * Mathf.Pow(decay, 1f + Mathf.InverseLerp(0f, this.AbsoluteSmallDifAng, adjustedCrtAngle));
        }
        this.RollInputRaw = this.RollInput;

        if (pitchAbsolute >= 1)
        {
            input = this.PitchInput;
            crtVal = Mathf.Sign(input - this.PitchAngle);
            adjustedCrtAngle = crtVal * (input - this.PitchAngle);
            // pitchAbsolute 1 uses the pitch slow angle; 2 uses the elevation slow angle.
            float returnAngDelta = (pitchAbsolute != 1) ? this.AbsoluteElevationSlowAng : this.AbsolutePitchSlowAng;
            decay = Mathf.InverseLerp(0f, returnAngDelta, adjustedCrtAngle);
            this.PitchInput = crtVal * Mathf.Pow(decay, 1f + Mathf.InverseLerp(0f, AbsoluteSmallDifAng, adjustedCrtAngle));
            // Keeps the requested angle for the elevation mode below.
            PitchElevation = input;
        }

        float rollAngleSign = Mathf.Sign(this.RollAngle);
        float rollAngle = this.RollAngle * rollAngleSign;
        // No roll input: within AutoRollMaxAngle the correction is proportional to the bank;
        // beyond it a fixed correction applies, weaker while pitch input is held.
        if (RollInput == 0f)
        {
            if (rollAngle < this.AutoRollMaxAngle)
            {
                RollInput = -this.RollAngle * AutoRollLevel;
            }
            else
            {
                RollInput = -rollAngleSign * this.AutoRollMaxAngle * ((this.PitchInput != 0f) ? this.AutoRollLevelSmall : this.AutoRollLevel);
            }
        }
        YawInputRaw = YawInput;
        // Modes 0 and 1 end in this block; only elevation mode 2 continues to the turn logic
        // below.
        if (pitchAbsolute < 2)
        {
            PitchInputRaw = PitchInput;
            // Auto pitch only in clean, fast flight without pitch input, and only with high thrust
            // or in formation.
            if (PitchInputRaw == 0f && !GearDown && ForwardSpeed > TakeOffSpeed)
            {
                //auto pitch so that the wings point towards the direction of move + AngleOfAttackInFlight
                if (ThrustAcc > 0.6f * MaxThrustAcc || (int)this.formationMode != 0)
                {
                    // Pitch error in radians including the in-flight angle of attack; the
                    // correction shrinks to zero as the error nears AutoPitchMaxAngle and is
                    // clamped by the error in degrees, so errors under 1° are scaled down further.
                    float myPitch = this.PitchAngle + AngleOfAttackInFlight * Mathf.Deg2Rad;
                    float sign = Mathf.Sign(myPitch);
                    float coef = Mathf.Max(0f, (this.AutoPitchMaxAngle - sign * myPitch) / this.AutoPitchMaxAngle);
                    this.PitchInput = -sign * coef * this.AutoPitchLevel * Mathf.Clamp01(sign * myPitch * Mathf.Rad2Deg);
                }
            }

            // Banked turns use the sine of the roll angle unless pulling with positive pitch input
            // or rolled past 126°.
            bankedTurnAmount = (PitchInputRaw <= 0f && rollAngle < 126f * Mathf.Deg2Rad) ? Mathf.Sin(RollAngle) : 0f;

            // Mode 0 and 1 inputs are G limited here.
            ApplyGLimit();
            return;
        }

        // Elevation mode: bank up to RollAngleForMaxTurn sets how hard to turn. The desired change
        // combines a sideways part from bank and a vertical part from pitch input, then is split
        // into pitch and yaw along the lift and wing axes.
        float turnFactor = Mathf.InverseLerp(0f, this.RollAngleForMaxTurn, rollAngle);
        Vector3 dif = FlatRight * turnFactor * rollAngleSign -
            Vector3.Cross(this.axisAoAWorld, FlatRight) * PitchInput;
        float pitchValue;
        float yawValue;
        // Components of the wanted turn along lift (pitch) and along the wings (yaw); signs are
        // removed and put back at the end.
        float difElev = Vector3.Dot(dif, RealForceUp);
        float difLat = Vector3.Dot(dif, base.transform.right);
        float elevSign = Mathf.Sign(difElev);
        float latSign = Mathf.Sign(difLat);
        difElev *= elevSign;
        if (difElev > 1E-06f)
        {
            difLat *= latSign;
            if (difLat > 1E-06f)
            {
                // Scales both parts so the larger equals the stronger of turn factor and pitch
                // input, keeping their ratio.
                float norm = Mathf.Max(turnFactor, Mathf.Abs(PitchInput));
                if (difElev > difLat)
                {
                    difLat *= norm / difElev;
                    difElev = norm;
                }
                else
                {
                    difElev *= norm / difLat;
                    difLat = norm;
                }
                // Compares the components weighted by each axis's effect and scales the weaker one
                // down, so that axis does not outpace the other.
                float Y = this.YawInputEffect * difElev;
                float X = this.PitchInputEffect * difLat;
                if (Y < X && X > 1E-06f)
                {
                    pitchValue = -elevSign * (Y / X) * difLat;
                    yawValue = latSign * difLat;
                }
                else if (Y > 1E-06f)
                {
                    pitchValue = -elevSign * difElev;
                    yawValue = latSign * (X / Y) * difElev;
                }
                else
                {
                    pitchValue = yawValue = 0f;
                }
            }
            else
            {
                pitchValue = -elevSign * difElev;
                yawValue = 0f;
            }
        }
        else
        {
            pitchValue = 0f;
            yawValue = latSign * difLat;
        }

        // Raw and shaped pitch match in this mode; on the ground yaw is left for steering.
        this.PitchInputRaw = this.PitchInput = Mathf.Clamp(pitchValue, -1f, 1f);
        if (!this.IsGrounded)
        {
            this.YawInput = GetYawInputInAbsoluteElevationMode(pitchValue, yawValue);
        }
        this.bankedTurnAmount = 0f;
    }

    /// <summary>
    /// Returns true when pitch input was nonzero and has been adjusted. Positive input is checked
    /// against GLimitNegative: at G -3.6 with limit -3 and factor 0.05 the reduction grows by 0.01
    /// per call, up to GLimitNegativePitchInputReduce; inside the limit it shrinks back towards 0.
    /// </summary>
    private bool ApplyGLimit()
    {
        if (this.PitchInput > 1E-06f)
        {
            float deltaPitch = GLimitNegativeDeltaFactor * (GLimitNegative - GFactor) / -GLimitNegative;
            this.gLimitPitchReduction = Mathf.Clamp(this.gLimitPitchReduction + deltaPitch, 0f, this.GLimitNegativePitchInputReduce);
            PitchInput -= gLimitPitchReduction;

            return true;
        }
        if (this.PitchInput < -1E-06f)
        {
            // Negative input mirrors this: at G 6.6 with limit 5.5 the reduction moves 0.01
            // further below zero per call, down to GLimitPositivePitchInputReduce, so subtracting
            // it weakens the pull.
            float deltaPitch = GLimitPositiveDeltaFactor * (GLimitPositive - GFactor) / GLimitPositive;
            this.gLimitPitchReduction = Mathf.Clamp(this.gLimitPitchReduction + deltaPitch, this.GLimitPositivePitchInputReduce, 0f);
            PitchInput -= gLimitPitchReduction;
            return true;
        }

        // Neutral pitch clears the reduction, so the next demand starts unlimited.
        gLimitPitchReduction = 0f;

        return false;
    }

    /// <summary>
    /// Runs the G limit in elevation mode and, if pitch was cut, cuts yaw by the same ratio so the
    /// turn keeps its shape; the result is added to the raw yaw input and clamped to ±1.
    /// </summary>
    protected virtual float GetYawInputInAbsoluteElevationMode(float pitch, float yaw)
    {
        float val = this.YawInputRaw + (this.ApplyGLimit() ? yaw * (PitchInput / pitch) : yaw);
        return Mathf.Clamp(val, -1, 1);
    }

    /// <summary>
    /// Hysteresis on the speed hold: while speeding up, braking starts once |speed| reaches target
    /// + threshold (at most 1.2 × target); while braking, it stops below target - threshold (at
    /// least 0.8 × target). Target 100 m/s with threshold 5 brakes at 105 and releases at 95.
    /// </summary>
    private void AutoSpeedBrakes()
    {
        float tgtSpeed = this.TargetSpeed;
        // No target: the hold goes idle and BrakeIntensity follows the pilot again.
        if (tgtSpeed < 0f)
        {
            wantedSpeedRateSign = 0f;
            return;
        }

        float fAS = Mathf.Abs(this.FwdAndBackSpeed);
        if (wantedSpeedRateSign >= 0f)
        {
            if (tgtSpeed == wantedSpeed)
            {
                tgtSpeed = Mathf.Min(tgtSpeed + wantedSpeedThreshold, tgtSpeed * 1.2f);
            }
            if (fAS >= tgtSpeed)
            {
                wantedSpeedRateSign = -1;
            }
        }
        else
        {
            // Targets other than the pilot's wanted speed use a fixed 0.02 m/s margin.
            float minThreshold = (tgtSpeed == wantedSpeed) ? wantedSpeedThreshold : 0.02f;
            tgtSpeed = Mathf.Max(tgtSpeed - minThreshold, tgtSpeed * CheckForEmergencyRepeatTime);
            if (fAS < tgtSpeed)
            {
                wantedSpeedRateSign = 1;
            }
        }

        // Opening throttle past the limit turns auto brakes off outside formation, falling back to
        // the pilot's wanted speed if one is set.
        if (AutoBrakes && this.Throttle > this.AutoBrakesThrottleLimit && (int)this.formationMode == 0)
        {
            AutoBrakes = false;
            this.wantedSpeedRateSign = (wantedSpeed < 0f) ? 0f : 1f;
            SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesOff);
        }
    }

    /// <summary>
    /// Angles in degrees: angle of attack is positive when the airflow comes from below the wings,
    /// and sideslip measures velocity against the right axis.
    /// </summary>
    protected virtual void CalculateAngleOfAttackAndDeflection()
    {
        if (this.ForwardSpeed > 0.1f)
        {
            Vector3 veloNorm = this.VeloNorm;
            this.AngleOfAttack = Vector3.Angle(transform.up, veloNorm) - 90f;
            this.AngleDeflection = 90f - Vector3.Angle(transform.right, veloNorm);
        }
        else
        {
            // 180 for a stopped aircraft makes IsStalling true and lift zero.
            this.AngleOfAttack = 180f;
            this.AngleDeflection = 0f;
        }
    }

    /// <summary>
    /// Adds up drag factors from brakes, gear, flaps and reverse motion, then sets rigidbody drag
    /// from them and the squared speed. A fully destroyed aircraft keeps the 0.05 drag set by
    /// IsFullyDestroyed.
    /// </summary>
    protected virtual void CalculateDrag(float suplimentaryDragFactor = 0)
    {
        if (IsFullyDestroyed)
        {
            return;
        }

        float dragFactor = suplimentaryDragFactor + this.AdditionalDragFactor;
        // Example: full brakes on the ground add SpoilersEffect × 1; in the air at MaxSpeed they
        // add only 0.3 × SpoilersEffect.
        if (this.BrakeIntensity > 0f)
        {
            dragFactor += this.BrakeIntensity * this.SpoilersEffect * this.SpoilerFactor;
        }
        // Damaged gear adds 75% of the normal gear drag.
        if (this.GearDown)
        {
            dragFactor += (this.GearDamagedShortcut) ? this.GearAddedDragFactor * 0.75f : this.GearAddedDragFactor;
        }
        if (this.FlapsIndex > 0)
        {
            dragFactor += this.FlapsPosition * this.FullFlapsDragFactor;
        }
        // Moving backward adds drag growing with speed squared.
        if (this.FwdAndBackSpeed < 0f)
        {
            dragFactor += this.FwdAndBackSpeed * this.FwdAndBackSpeed * this.ReverseMoveDragFactor;
        }

        if (this.DragVersion == 0)
        {
            ownRigid.drag = (float)(this.ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragFactor);
        }
        else
        {
            ownRigid.drag = (float)(staticDragFactor + this.ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragFactor);
        }
        // Turning resistance grows with forward speed, with MinimumAngularDrag as floor.
        float newAngularDrag = originalAngularDrag * ForwardSpeed;
        ownRigid.angularDrag = Mathf.Max(this.MinimumAngularDrag, newAngularDrag);
    }

    /// <summary>
    /// Picks flaps (applying them in auto mode) and returns the lift factor; manual flaps below the
    /// optimum cut lift: one step short gives 0.5, two steps 1 - 0.5 × 2^0.4 ≈ 0.34.
    /// </summary>
    protected virtual float CalculateLiftFactor()
    {
        //AUTO FLAPS
        float flapsLiftFactor;
        float forwardSpeed = this.ForwardSpeed;
        int optimFlaps = this.ComputeOptimalFlaps(forwardSpeed);

        if (this.AutoFlaps)
        {
            this.FlapsIndex = optimFlaps;
            flapsLiftFactor = 1f;
        }
        else
        {
            int indexDif = optimFlaps - this.flapsIndex;
            flapsLiftFactor = ((indexDif <= 0) ? 1f : (1f - 0.5f * Mathf.Pow(indexDif, 0.4f)));
        }

        // At or past maximum angle of attack, or with wings gone, there is no lift.
        if (this.AngleOfAttack >= AngleOfAttackMax || wingsHealth == 0f)
        {
            return 0f;
        }

        return this.ComputeLiftFactorTotal(flapsLiftFactor, this.AngleOfAttack, forwardSpeed) * this.wingsHealth;
    }

    /// <summary>
    /// Ideal flap index for the airspeed. On the ground: take-off flaps unless at full lift speed,
    /// or below stall speed with throttle at 0.75 or less, or below half stall speed. In the air:
    /// none at full lift speed, landing flaps on a slow gear-down approach, and more flaps as speed
    /// falls.
    /// </summary>
    protected int ComputeOptimalFlaps(float airSpeed)
    {
        int result;
        if (this.IsGrounded)
        {
            result = ((airSpeed >= FullLiftSpeed || (airSpeed <= StallSpeed && (Throttle <= 0.75f || airSpeed <= StallSpeed * 0.5f))) ? 0 : this.IdxFlapsTakeOff);
        }
        else if (airSpeed >= FullLiftSpeed)
        {
            result = 0;
        }
        else
        {
            // Midpoint between landing and stall speed; below it flaps blend from IdxFlapsLanding
            // + 1 up to IdxFlapsFull at stall speed.
            float manualUsageSpeedLimit = ((LandingSpeed + StallSpeed) * 0.5f);
            if (airSpeed > manualUsageSpeedLimit)
            {
                if (ThrustNormalized < 0.5f && GearDown)
                {
                    result = this.IdxFlapsLanding;
                }
                else if (airSpeed >= TakeOffSpeed)
                {
                    // Between take-off and full lift speed flaps blend from take-off flaps down to
                    // 1 and are rounded to a whole index.
                    float lerp = Mathf.InverseLerp(this.FullLiftSpeed, this.TakeOffSpeed, airSpeed);
                    result = Mathf.RoundToInt(Mathf.Lerp(1f, (float)IdxFlapsTakeOff, lerp));
                }
                else
                {
                    float lerp = Mathf.InverseLerp(this.TakeOffSpeed, manualUsageSpeedLimit, airSpeed);
                    result = Mathf.RoundToInt(Mathf.Lerp((float)this.IdxFlapsTakeOff, (float)this.IdxFlapsLanding, lerp));
                }
            }
            else
            {             //manual mode
                float lerp = Mathf.InverseLerp(manualUsageSpeedLimit, this.StallSpeed, airSpeed);
                result = Mathf.RoundToInt(Mathf.Lerp((float)(this.IdxFlapsLanding + 1), (float)this.IdxFlapsFull, lerp));
            }
        }
        return result;
    }

    /// <summary>
    /// Lift factor from angle of attack (0 at in-flight angle, 0.65 at take-off angle, 1 at
    /// optimal, down to 0.7 at maximum) and from speed and altitude. When the speed and altitude
    /// factor is below 1, it is shaped by the angle curve and multiplied by flapsLiftFactor; at
    /// full speed it stays 1 unless angle of attack is past optimal.
    /// </summary>
    protected float ComputeLiftFactorTotal(float flapsLiftFactor, float wingsAngleOfAttack, float airSpeed)
    {
        float liftFactor;
        if (wingsAngleOfAttack < this.AngleOfAttackTakeOff)
        {   //low angle of attack, we gradually want to increase the force as much as needed for take off
            liftFactor = Mathf.InverseLerp(this.AngleOfAttackInFlight, this.AngleOfAttackTakeOff, wingsAngleOfAttack) *
                        0.65f;
        }
        else if (wingsAngleOfAttack < this.AngleOfAttackOptimal)
        {   //normal angle of attack for max lift
            liftFactor = Mathf.Lerp(0.65f, 1f, Mathf.InverseLerp(this.AngleOfAttackTakeOff, this.AngleOfAttackOptimal,
                            wingsAngleOfAttack));
        }
        else
        {                            //bad angle, need to decrease the lift gradually
            liftFactor = Mathf.Lerp(1f, 0.7f, Mathf.InverseLerp(this.AngleOfAttackOptimal, this.AngleOfAttackMax,
                            wingsAngleOfAttack));
        }

        // Product of two ramps starting at stall speed, so lift builds slowly: halfway to both end
        // speeds gives 0.25.
        float speedCoef = Mathf.InverseLerp(this.StallSpeed, this.TakeOffSpeed, airSpeed) *
                        Mathf.InverseLerp(this.StallSpeed, this.FullLiftSpeed, airSpeed);

        float liftFactorAtHighAlt = speedCoef * Mathf.InverseLerp(this.MaxAltitude + 1000, this.MaxAltitude, this.Altitude);
        if (liftFactorAtHighAlt < 1f)
        {
            // A better angle of attack raises the exponent, lifting low speed factors: speed
            // coefficient 0.5 with liftFactor 1 gives exponent 3 and 1 - 0.5³ = 0.875.
            float exponent = Mathf.Lerp(0.2f, 3f, liftFactor);
            liftFactorAtHighAlt = (1 - Mathf.Pow(1f - liftFactorAtHighAlt, exponent)) * flapsLiftFactor;
        }
        else if (wingsAngleOfAttack > this.AngleOfAttackOptimal)
        {
            liftFactorAtHighAlt = liftFactor * flapsLiftFactor;
        }
        // At full speed and up to the optimal angle this returns 1, without flaps or angle
        // effects.
        return liftFactorAtHighAlt;
    }

    /// <summary>
    /// Bends the velocity towards the angle of attack axis, or, when stalled high above ground,
    /// turns the body into the airflow. Returns the squared alignment of velocity and axis, scaled
    /// by speed up to take-off speed, which ApplyTorque uses as the aero factor.
    /// </summary>
    private float CalculateAerodynamicEffect(float dt, float liftFactor)
    {
        if (Velo > 0.1f)
        {
            Vector3 veloNorm = this.VeloNorm;
            // Alignment fades below take-off speed, so a slow aircraft has little aerodynamic
            // grip.
            float dot = Vector3.Dot(veloNorm, this.axisAoAWorld) * Mathf.InverseLerp(0f, this.TakeOffSpeed, this.ForwardSpeed);
            dot *= dot;
            // With AerodynamicEffect 0.03, lift 1 and 0.02 s steps this is 0.0006; ForwardSpeed
            // multiplies it later.
            float aeroUse = this.AerodynamicEffect * liftFactor * dt;
            // Stalled high: the stall recovery rate takes over as fall speed approaches
            // StallRecoveryFallSpeed, and the nose turns towards the velocity.
            if (this.IsStallingHighAbove)
            {
                aeroUse = Mathf.Lerp(aeroUse, this.AerodynamicEffect * this.StallAutoRecover * dt,
                            Mathf.InverseLerp(0f, this.StallRecoveryFallSpeed, -ownRigid.velocity.y));
                ownRigid.rotation = Quaternion.Slerp(ownRigid.rotation,
                            Quaternion.LookRotation(ownRigid.velocity, transform.up), aeroUse);
            }
            else
            {
                // Speed is kept and only the direction is blended; Vector3.Lerp clamps the blend
                // at 1.
                Vector3 axisVelocityToTurn = GetAxisToBendVelocityVector(veloNorm).normalized;
                ownRigid.velocity = Velo * Vector3.Lerp(veloNorm, axisVelocityToTurn,
                        dot * aeroUse * GetFactorBendVelocityVector());      //bend the velocity towards the direction the aircraft is oriented
            }

            return dot;
        }

        return 0f;
    }

    /// <summary>
    /// Target direction for velocity bending: the vertical part blends from the velocity's own to
    /// the axis's by how upright the aircraft is, so in a 90° bank velocity is bent only sideways.
    /// </summary>
    protected virtual Vector3 GetAxisToBendVelocityVector(Vector3 veloNorm)
    {
        var axisVelocityToTurn = this.axisAoAWorld;
        axisVelocityToTurn.y = Mathf.Lerp(veloNorm.y, axisVelocityToTurn.y, Mathf.Abs(transform.up.y));
        // A vertical velocity in a knife-edge can leave a near-zero vector; a small y keeps
        // normalizing it defined.
        if (axisVelocityToTurn.sqrMagnitude < 0.0001f)
        {
            axisVelocityToTurn.y = 0.02f;
        }
        return axisVelocityToTurn;
    }

    /// <summary>
    /// Multiplies the bend rate; at 100 m/s with the example rate above each step blends about 6%
    /// towards the axis.
    /// </summary>
    protected virtual float GetFactorBendVelocityVector()
    {
        return this.ForwardSpeed;
    }

    //returns true if wind is considered for landing correction
    protected virtual bool CalculateWind(float dt)
    {
        // Returns whether wind acts; near or on the ground lateral wind is zeroed so it does not
        // push a landing or taxiing aircraft.
        if (this.TotalWind < 0f)
        {
            this.TotalWind = WindForce.magnitude;
        }

        if (this.IsGrounded || this.GroundDist < 2f || this.TotalWind == 0f)
        {
            this.LateralWind = 0f;
            return false;
        }

        this.LateralWind = Vector3.Dot(WindForce, this.FlatRight);
        return true;
    }

    /// <summary>
    /// Adds thrust, lift and wind as forces scaled by mass; a fully destroyed aircraft gets only
    /// extra gravity.
    /// </summary>
    private void ApplyForces(float liftFactor)
    {
        Vector3 totalForce = Vector3.zero;
        this.DebugForces = Vector3.zero;
        float thrustAcc = this.GetAdjustedThrustAcc();
        // Separate engines: thrust acts at the mean lateral position of those at idle or above, so
        // losing one side's engines yaws the aircraft.
        if (!this.PropsInterlinked)
        {
            int nEnginesRunning = 0;
            Vector3 enginesCenterPosition = Vector3.zero;
            foreach (EnginePropFan enginePropFan in this.Engines)
            {
                if (enginePropFan.RPM >= this.EngineIdleRPM)
                {
                    enginesCenterPosition += enginePropFan.Trans.position;
                    nEnginesRunning++;
                }
            }
            if (nEnginesRunning > 0)
            {
                // Only the sideways offset of the engines is kept, so thrust adds yaw but no
                // pitch.
                float lateralDelta = Vector3.Dot(enginesCenterPosition / nEnginesRunning - base.transform.position, base.transform.right);
                enginesCenterPosition = base.transform.position + lateralDelta * base.transform.right;
                // 1 - 2 × reverserState turns thrust backward when reversers are out (state 1
                // gives -1).
                Vector3 acc2 = thrustAcc * this.axisThrust * (float)(1 - 2 * this.reverserState);
                ownRigid.AddForceAtPosition(acc2 * ownRigid.mass, enginesCenterPosition, ForceMode.Force);
                DebugForces += acc2;
            }
        }
        else if (this.ThrustAcc > 0.001f)
        {
            // Interlinked props: thrust goes through the centre of mass with the other forces.
            totalForce += thrustAcc * this.axisThrust * (float)(1 - 2 * this.reverserState);
        }

        //lift force
        if (!this.IsMostlyDestroyed)
        {
            // Lift factor 1 gives one gravity of lift, holding a level aircraft up.
            totalForce += this.RealForceUp * Useful.Gravity * liftFactor;
            totalForce += this.FlatRight * this.LateralWind;
            totalForce += this.FlatForward * this.LongitWind;
            ownRigid.AddForce(totalForce * ownRigid.mass, ForceMode.Force);
            DebugForces += totalForce;
            DebugUpDir = this.RealForceUp;
        }
        else if (this.IsFullyDestroyed)
        {
            // Twice gravity as acceleration, adding to the rigidbody's own gravity if enabled.
            ownRigid.AddForce(Physics.gravity * 2f, ForceMode.Acceleration);
        }
    }

    protected virtual float GetAdjustedThrustAcc()
    {
        return this.ThrustAcc;
    }

    /// <summary>
    /// Builds pitch, roll and yaw torque from the shaped inputs, plus banked turn torque and
    /// vibration torque; control authority grows with forward speed and aero factor.
    /// </summary>
    private void ApplyTorque(float aeroFactor)
    {
        Vector3 totalTorque = Vector3.zero;
        Vector3 extraTorque = Vector3.zero;
        float forwardSpeed = this.ForwardSpeed;
        float torqueFactor;
        if (IsMostlyDestroyed)
        {
            // Wreck: authority follows total speed and the aero factor is replaced by speed.
            torqueFactor = aeroFactor = Velo;
        }
        else
        {
            torqueFactor = this.GetTorqueFactor(aeroFactor);
            aeroFactor = forwardSpeed * aeroFactor;
            // Vibration comes from near critical speed, or at half strength when rolling faster
            // than GroundShakeSpeed within GroundShakeDist of the ground.
            float vibrations = Mathf.Max(this.VibrationFactor, (forwardSpeed > this.GroundShakeSpeed) && GroundDist < this.GroundShakeDist ? 0.5f : 0f);
            if (vibrations > 0f)
            {
                extraTorque = vibrations * base.transform.forward * Mathf.Sin(this.vibration) * this.AmplitudeVibration;
                // At full vibration an extra sideways torque is added and Damageable is asked each
                // step to damage the tail.
                if (vibrations >= 1f)
                {
                    float signUp = Mathf.Sign(base.transform.up.y);
                    extraTorque += signUp * this.AmplitudeVibration * base.transform.right;
                    if (damageable != null)
                    {
                        damageable.ApplyDamage(Damageable.DamageType.Tail, Damageable.DamageMsgParam.______, false);
                    }
                }
            }
        }

        // Pitch boost: below FullLiftSpeed it ramps up towards TakeOffSpeed; above, it ramps up
        // towards MaxSpeed. At FullLiftSpeed there is no boost.
        float maxSpeedForSmoothInput = (forwardSpeed < this.FullLiftSpeed) ? this.TakeOffSpeed : this.MaxSpeed;
        float lerp = Mathf.InverseLerp(maxSpeedForSmoothInput, this.FullLiftSpeed, forwardSpeed);
        totalTorque += this.PitchInput * this.GetPitchTorqueFactor(torqueFactor) * (1f + this.AdjustSlowPitchEffect * lerp * lerp) * base.transform.right;
        // Roll torque about the angle of attack axis; the sign is inverted so positive input rolls
        // the intended way.
        totalTorque += -this.RollInput * this.GetRollTorqueFactor(torqueFactor) * axisAoAWorld;
        totalTorque += this.YawInput * this.GetYawTorqueFactor(torqueFactor) * this.RealForceUp;
        // Skipped when FlatForward marks a vertical nose.
        if (bankedTurnAmount != 0f && this.FlatForward.y < 1f)
        {
            Vector3 axis = Vector3.Lerp(Vector3.Cross(this.axisAoAWorld, this.FlatRight), base.transform.up, this.BankedTurnOwnUpAxisLerp);
            totalTorque += bankedTurnAmount * this.BankedTurnEffect * aeroFactor * axis.normalized;
        }
        // Torque scaled by the share of mass used for torque, so heavier aircraft need the same
        // relative input.
        ownRigid.AddTorque((totalTorque + extraTorque) * ownRigid.mass * this.MassFractionUsedForTorque);
        DebugTorque = totalTorque;
    }

    protected virtual float GetTorqueFactor(float aeroFactor)
    {
        return ForwardSpeed * aeroFactor;
    }

    protected virtual float GetPitchTorqueFactor(float baseTorqueFactor)
    {
        return baseTorqueFactor * this.PitchInputEffect;
    }

    protected virtual float GetRollTorqueFactor(float baseTorqueFactor)
    {
        return baseTorqueFactor * this.RollInputEffect;
    }

    protected virtual float GetYawTorqueFactor(float baseTorqueFactor)
    {
        return baseTorqueFactor * this.YawInputEffect;
    }

    /// <summary>
    /// Altitude is height above UseOriginY minus GroundClearance; GroundDist comes from a downward
    /// ray longer than that by 10 m. Returns the ground point below, or, without a hit, the point
    /// at origin height.
    /// </summary>
    public Vector3 CalculateAltitudeAndGroundDist()
    {
        this.Altitude = transform.position.y - Useful.UseOriginY - this.GroundClearance;

        Ray ray = new Ray(base.transform.position, -Vector3.up);
        RaycastHit raycastHit;
        if (Physics.Raycast(ray, out raycastHit, this.Altitude + 10f, this.layerMaskNoAircraft))
        {
            this.GroundDist = raycastHit.distance - this.GroundClearance;
            return raycastHit.point;
        }
        else
        {
            // No hit within range: ground distance is taken as the altitude.
            this.GroundDist = this.Altitude;
            return transform.position - Vector3.up * (this.Altitude + this.GroundClearance);
        }
    }

    /// <summary>
    /// Switches the wheel colliders with gear state (down when the argument is positive); wheels
    /// with any nonzero malfunction are left alone. Velocity and spin are saved and restored around
    /// the collider change.
    /// </summary>
    private void Gear(float down)
    {
        this.GearDown = (down > 0f);
        if (this.wheelColliders != null)
        {
            Vector3 velocity = this.ownRigid.velocity;
            Vector3 angularVelocity = this.ownRigid.angularVelocity;
            for (int i = this.wheelColliders.Length - 1; i >= 0; i--)
            {
                if (GetMalfunction(Damageable.DamageType.NoseGear, i) == 0f)
                {
                    this.wheelColliders[i].enabled = GearDown;
                }
            }
            this.ownRigid.velocity = velocity;
            this.ownRigid.angularVelocity = angularVelocity;
            ResetRigidbodyParams();
        }
        // Blocks altitude call-outs for 0.6 s after gear moves.
        timerMinimumCalls = 0.6f;
    }

    /// <summary>
    /// Hides gear objects once retraction ends; checking the first object's active state means it
    /// runs once.
    /// </summary>
    private void GearRetractionComplete()
    {
        var gearAnimationState = this.gearAnimation[this.GearAnimClipName];
        if (gearAnimationState.speed > 0f && this.GearParentObjects.Length > 0 && this.GearParentObjects[0].activeSelf)
        {
            foreach (GameObject go in this.GearParentObjects)
            {
                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Drives wheel colliders (brake or motor torque, friction, steering), animates the wheel
    /// models from compression and speed, evaluates wheel collisions, and sets IsGrounded from
    /// wheel contact or a ground distance under 0.5 m.
    /// </summary>
    private void UpdateLandingGear(float dt, Vector3 gndProjPoint)
    {
        AnimationState gearAnimationState;
        // First step after SetInFlight: gear is set up at once by starting the retract clip at
        // 80%.
        if (setInFlightSpeed > 0f && gearAnimation != null)
        {
            gearAnimationState = gearAnimation[GearAnimClipName];
            gearAnimationState.speed = 1f;
            gearAnimationState.time = gearAnimationState.length * 0.8f;
            gearAnimation.Play(GearAnimClipName);
            Gear(0f);
        }

        int wheelsOnTerrain = 0;
        if (GearDown)
        {
            float steerAngle = 0f;
            float rpmToStop;
            float frontWheelRpm = 0f;
            float leftWheelRpm = 0f;
            float rightWheelRpm = 0f;
            float frontCompression = 0f;
            float leftCompression = 0f;
            float rightCompression = 0f;
            float leftOffset, rightOffset;

            Vector3 posNose = base.transform.position;
            Vector3 fwdNose = base.transform.forward;
            float absForwardSpeed = Mathf.Abs(FwdAndBackSpeed);

            // Distance along the nose from the reference point to the ground point below it.
            float fwdDistNoseToFoot = Vector3.Dot(gndProjPoint - posNose, fwdNose);

            float turnFactor;
            float deceleration = BrakeIntensity;
            // Braking: brake torque comes from the speed curve and grows at low speed to limit
            // skids; at 1 m/s the factor is 1 + 2 × 3 = 7. Below 0.4 m/s full brakes are applied.
            if (deceleration > 0f || ParkingBrakes > 0)
            {
                //want to limit the risk of skidding
                turnFactor = 1f + Mathf.Clamp01(3f - absForwardSpeed) * 3f;
                if (absForwardSpeed < 0.4f)
                {
                    deceleration = 1f;
                }
                deceleration *= -Useful.GetOutputFromGraph(absForwardSpeed, GearSpeedBrakesEffect) * turnFactor;
            }
            else
            {
                // No brakes: a small positive motor torque and near-zero forward friction let the
                // wheels roll freely.
                deceleration = TimeMinimumCalls;
                turnFactor = 0.01f;
            }

            // Wheel collision damage is checked only at intervals set by evaluateWheelsHitsTimer.
            bool mustEvalHits = false;
            if (damageable != null)
            {
                evaluateWheelsHitsTimer -= dt;
                if (evaluateWheelsHitsTimer <= 0f)
                {
                    mustEvalHits = true;
                    evaluateWheelsHitsTimer = TimeMinimumCalls;
                }
            }

            for (int i = this.wheelColliders.Length - 1; i >= 0; i--)
            {
                WheelCollider wheelCollider = this.wheelColliders[i];
                // Broken wheels (negative malfunction) are skipped, so they neither brake nor
                // animate.
                if (GetMalfunction(Damageable.DamageType.NoseGear, i) < 0f)
                {
                    continue;
                }

                float distTyreSuspension = 0f;
                WheelFrictionCurve friction = wheelCollider.forwardFriction;
                WheelHit wheelHit;
                if (wheelCollider.GetGroundHit(out wheelHit))
                {
                    wheelsOnTerrain++;
                    // A positive value is motor torque with the free-roll friction; a negative one
                    // becomes brake torque with full friction.
                    if (deceleration > 0f)
                    {
                        wheelCollider.motorTorque = deceleration;
                        wheelCollider.brakeTorque = 0f;
                        friction.stiffness = turnFactor;
                    }
                    else
                    {
                        wheelCollider.motorTorque = 0f;
                        wheelCollider.brakeTorque = -deceleration;
                        friction.stiffness = 1f;
                    }
                    distTyreSuspension = ComputeSuspensionCompression(wheelHit.point, wheelCollider);
                }
                else
                {
                    wheelCollider.motorTorque = 0f;
                    wheelCollider.brakeTorque = 0f;
                    friction.stiffness = 1f;
                }
                wheelCollider.forwardFriction = friction;

                if (distTyreSuspension > 0f)
                {
                    // A wheel touching the ground spins with forward speed; Rad2Deg converts the
                    // speed to degrees per second for a unit radius, later divided by the model
                    // radius.
                    rpmToStop = FwdAndBackSpeed * Mathf.Rad2Deg;
                }
                else
                {
                    // Airborne wheel: its spin winds down towards the ground speed value as
                    // collider rpm × radius falls, with the lerp clamped at 1.
                    rpmToStop = wheelCollider.radius * wheelCollider.rpm * 6f;
                    if (rpmToStop > 0f)
                    {
                        rpmToStop = Mathf.Lerp(0f, FwdAndBackSpeed * Mathf.Rad2Deg, rpmToStop);          //stop the wheel if the airplane stops
                    }
                }

                // Index order from Awake: 0 steers, 1 is left, others are right.
                if (i == 0)
                {       //steerable wheel
                    steerAngle = wheelCollider.steerAngle;
                    float maxSteerAngle;
                    if (this.LimitSteerAngleWithSpeed)
                    {
                        // Keeps sideways acceleration under the limit: tan(steer) = WheelBase ×
                        // limit / v². At 10 m/s with 15 m wheelbase that allows atan(0.45) ≈ 24°.
                        maxSteerAngle = Mathf.Min(this.MaxSteerAngle, 90f - Mathf.Rad2Deg * Mathf.Atan2(absForwardSpeed * absForwardSpeed * CentrifugalAccLimitInv, this.WheelBase));
                    }
                    else
                    {
                        maxSteerAngle = this.MaxSteerAngle;
                    }

                    float targetSteer = this.YawInput * maxSteerAngle;

                    // Steering follows the target at ChangeSteerAngleRate degrees per second.
                    if (targetSteer > steerAngle)
                    {
                        steerAngle = Mathf.Min(steerAngle + this.ChangeSteerAngleRate * dt, targetSteer);
                    }
                    else if (targetSteer < steerAngle)
                    {
                        steerAngle = Mathf.Max(targetSteer, steerAngle - this.ChangeSteerAngleRate * dt);
                    }
                    wheelCollider.steerAngle = steerAngle;
                    frontWheelRpm = rpmToStop;

                    frontCompression = distTyreSuspension;
                    friction = wheelCollider.sidewaysFriction;
                    // Nose wheel side grip moves from x to y as speed rises, reaching y at the
                    // speed given in z.
                    friction.stiffness = Mathf.Lerp(SideStiffnessSteerWheel.x, SideStiffnessSteerWheel.y,
                                            absForwardSpeed * this.SideStiffnessSteerWheel.z);
                    wheelCollider.sidewaysFriction = friction;
                }
                else if (i == 1)
                {
                    leftWheelRpm = rpmToStop;

                    leftCompression = distTyreSuspension;
                }
                else
                {
                    rightWheelRpm = rpmToStop;

                    rightCompression = distTyreSuspension;
                }

                // Damageable is only called for wheels that are compressed.
                if (mustEvalHits && distTyreSuspension != 0f)
                {
                    damageable.EvaluateCollision(wheelCollider, wheelHit.collider, 0);
                }
            }

            // Upright within 45°: left and right gear share the compression at the ground point
            // and differ by their relative compression; otherwise each uses its own.
            if (base.transform.up.y > 0.707f)
            {
                float baseCompression = ComputeSuspensionCompression(gndProjPoint, this.wheelColliders[1]);

                leftOffset = Mathf.Max(0f, baseCompression + (leftCompression - rightCompression));
                rightOffset = Mathf.Max(0f, baseCompression + (rightCompression - leftCompression));
            }
            else
            {
                leftOffset = leftCompression;
                rightOffset = rightCompression;
            }

            foreach (GearWheelsModels wheelsModel in this.WheelsModels)
            {
                Transform wheelLinkTrans = wheelsModel.Trans[0].parent;
                // Spin in degrees per second: wheel speed in degrees for unit radius divided by
                // the model radius.
                float angVelocity = 1f / wheelsModel.Radius;
                float compression;
                float offset;
                if (wheelsModel.LongitudinalPos == GearWheelsModels.Longitudinal.Steer)
                {
                    angVelocity *= frontWheelRpm;
                    compression = frontCompression;
                    offset = 0f;
                    Useful.ChangeTransformLocalEulers(wheelLinkTrans, Useful.ElemName.Y, new float[]
                    {
                       steerAngle
                    });
                }
                else if (wheelsModel.TransversalPos == GearWheelsModels.Transversal.Left)
                {
                    angVelocity *= leftWheelRpm;
                    compression = leftCompression;
                    offset = leftOffset;
                }
                else if (wheelsModel.TransversalPos == GearWheelsModels.Transversal.Right)
                {
                    angVelocity *= rightWheelRpm;
                    compression = rightCompression;
                    offset = rightOffset;
                }
                else
                {
                    angVelocity *= (leftWheelRpm + rightWheelRpm) * 0.5f;
                    compression = (leftCompression + rightCompression) * 0.5f;
                    offset = (leftOffset + rightOffset) * 0.5f;
                }

                // Axial gear slides its link up by the compression; swing gear rotates each link
                // by an angle found from its position along the body.
                if (wheelsModel.SuspensionType == GearWheelsModels.Suspension.Axial)
                {
                    Useful.ChangeTransformLocalPos(wheelLinkTrans, Useful.ElemName.Y, new float[]
                    {
                        wheelsModel.InitialSuspensionPos + compression
                    });
                }
                else
                {        //contracting the shock absorber to simulate terrain continuosness at vertical
                    Vector3 LcWhlPos = wheelsModel.Trans[0].localPosition;
                    float absWheelY = Mathf.Abs(LcWhlPos.y);
                    // Compression change per metre along the aircraft, from the reference point to
                    // the main wheels.
                    float coef2 = (compression - offset) / (this.backWheelCollidersLocalZ - fwdDistNoseToFoot);
                    // Converts a vertical displacement into degrees of swing arm rotation, using
                    // the wheel's distance from its pivot as the arm length (small angle
                    // approximation, Rad2Deg = degrees per radian).
                    float coef = Mathf.Rad2Deg / absWheelY;
                    // Cleared so each distinct parent link is rotated once even when several
                    // wheels share it.
                    wheelLinkTrans = null;
                    for (int j = 0; j < wheelsModel.Trans.Length; j++)
                    {
                        Transform t = wheelsModel.Trans[j].parent;
                        if (t == wheelLinkTrans)
                        {
                            continue;
                        }
                        wheelLinkTrans = t;
                        float dy = Vector3.Dot(wheelLinkTrans.position - posNose, fwdNose) - absWheelY * 0.5f;
                        compression = offset + (dy - fwdDistNoseToFoot) * coef2;
                        // Compressed links are rotated by the compression, capped at the main
                        // wheel suspension travel; free links ease back to rest at 10% per step.
                        if (compression > 0f)
                        {
                            wheelLinkTrans.localEulerAngles = new Vector3(wheelsModel.InitialSuspensionPos + Mathf.Min(compression, backWheelCollidersSuspDist) * coef, 0f, 0f);
                        }
                        else
                        {
                            wheelLinkTrans.localEulerAngles = new Vector3(Mathf.Lerp(Useful.ClampAngle180(wheelLinkTrans.localEulerAngles.x), wheelsModel.InitialSuspensionPos, 0.1f), 0f, 0f); /*with Lerp to avoid rotateAround(localPosition) errors*/
                        }
                    }
                }
                foreach (Transform t in wheelsModel.Trans)
                {
                    t.Rotate(angVelocity * dt, 0f, 0f);
                }
                // Smoke plays when a wheel jumps from near still to over 90°/s, which is a
                // touchdown.
                if (wheelsModel.CrtAngVelocity <= 1f && angVelocity > 90f && wheelsModel.TiresSmoke != null &&
                        wheelsModel.TiresSmoke.isPlaying == false)
                {
                    wheelsModel.TiresSmoke.Play();

                    if (!String.IsNullOrEmpty(this.TireSkidCallbackFunction))
                    {
                        SendMessage(TireSkidCallbackFunction, wheelLinkTrans.gameObject, SendMessageOptions.DontRequireReceiver);
                    }
                }
                wheelsModel.CrtAngVelocity = angVelocity;
            }
        }

        // Grounded if any wheel touches or the ground is within 0.5 m.
        IsGrounded = (wheelsOnTerrain > 0 || GroundDist < 0.5f);

        if (!String.IsNullOrEmpty(this.GroundRollCallbackFunction))
        {
            SendMessage(this.GroundRollCallbackFunction, wheelsOnTerrain, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Compression is the suspension travel minus the free distance to the hit: with travel 0.3 m,
    /// radius 0.5 m and a hit 0.6 m below the wheel centre it is 0.3 - 0.1 = 0.2 m.
    /// </summary>
    private float ComputeSuspensionCompression(Vector3 pointHit, WheelCollider wheelCollider)
    {
        float distToHit = Vector3.Dot(pointHit - wheelCollider.transform.position, -wheelCollider.transform.up);
        return wheelCollider.suspensionDistance - (distToHit - wheelCollider.radius);
    }

    /// <summary>
    /// Each surface type reads its own demand; Rotate eases towards it.
    /// </summary>
    protected virtual void UpdateControlSurfaces(float dt)
    {
        float val1 = this.BrakeIntensity * this.SpoilerFactor;
        // Rudder deflection is half the yaw input at MaxSpeed and full at TakeOffSpeed.
        float val2 = YawInput * 0.5f * (1f + Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed));
        foreach (ControlSurface cs in this.ControlSurfaces)
        {
            switch (cs.Surface)
            {
                case ControlSurface.TypeSurf.Aileron:
                    cs.Rotate(dt, RollInput);
                    break;
                case ControlSurface.TypeSurf.Flaps:
                    cs.Rotate(dt, FlapsPosition);
                    break;
                case ControlSurface.TypeSurf.Rudder:
                    cs.Rotate(dt, val2);
                    break;
                case ControlSurface.TypeSurf.Elevator:
                    cs.Rotate(dt, PitchInput);
                    break;
                case ControlSurface.TypeSurf.Spoiler:
                    cs.Rotate(dt, val1);
                    break;
                // Reversers move at half rate towards 0 or 1.
                case ControlSurface.TypeSurf.Reverser:
                    cs.Rotate(dt * 0.5f, this.reverserState);
                    break;
                case ControlSurface.TypeSurf.Ruddervator:
                    // Ruddervators mix pitch with rudder scaled by the sine of their own angle.
                    cs.Rotate(dt, Mathf.Clamp(PitchInput + val2 * Mathf.Sin(cs.Angle), -1f, 1f));
                    break;
            }
        }
    }

    /// <summary>
    /// RPM sign: positive runs towards the throttle's RPM, negative is shut down and winds towards
    /// zero. Rate is (fraction of idle RPM + 0.001) × ThrottleChangeRate × EngineFullRPM per
    /// second, so starting is slow until idle is reached.
    /// </summary>
    private void UpdatePropFans(float dt)
    {
        float engineRpm = (!this.Reversers) ? Mathf.Lerp(EngineIdleRPM, EngineFullRPM, this.Throttle) : engineReverserRPM;
        // Blades move to their thrust angle only when thrust exceeds 0.05; otherwise the idle
        // angle is kept.
        int v = ((this.ThrustAcc > 0.05f) ? 1 : 0);
        float bladeAngle = Mathf.Lerp(this.BladeAngleIdle, (!Reversers) ? GetBladeAngle() : BladeAngleReverse, v);
        // RPM × 6 × dt is degrees turned this step, since one revolution per minute is 6° per
        // second.
        float d = 360f / 60f * dt;

        float absoluteEngineRpm = 0f;
        foreach (EnginePropFan propFan in Engines)
        {
            float crtPropRpm = propFan.RPM;
            float destRpm, crtAbsoluteRpm;
            // Positive RPM heads to the engine RPM; negative heads to zero, with its magnitude
            // setting the rate.
            if (crtPropRpm > 0f)
            {
                destRpm = engineRpm;
                crtAbsoluteRpm = crtPropRpm;
            }
            else
            {
                destRpm = 0f;
                crtAbsoluteRpm = -crtPropRpm;
            }
            crtPropRpm = Mathf.MoveTowards(crtPropRpm, destRpm, (Mathf.InverseLerp(0f, this.EngineIdleRPM, crtAbsoluteRpm) + 0.001f) * this.ThrottleChangeRate * this.EngineFullRPM * dt);
            crtAbsoluteRpm = Mathf.Abs(crtPropRpm);
            // Separate props spin and pitch their blades by their own RPM; blades only change
            // above 5 RPM.
            if (!this.PropsInterlinked)
            {
                propFan.Trans.Rotate(propFan.SpinAxis, crtAbsoluteRpm * d, Space.Self);

                if (crtAbsoluteRpm > 5f)
                {
                    propFan.ChangeBladesAngle((crtPropRpm > this.EngineIdleRPM) ? bladeAngle : this.BladeAngleIdle);
                }
            }
            else if (absoluteEngineRpm < crtAbsoluteRpm)
            {
                absoluteEngineRpm = crtAbsoluteRpm;
            }
            propFan.RPM = crtPropRpm;
        }

        // Interlinked: every prop spins with the fastest one, at idle blade angle unless above
        // idle RPM.
        if (this.PropsInterlinked)
        {
            float rotationSpeed = absoluteEngineRpm * GetInterlinkedRPMCoef() * d;
            if (absoluteEngineRpm <= this.EngineIdleRPM)
            {
                bladeAngle = this.BladeAngleIdle;
            }
            foreach (EnginePropFan propFan in Engines)
            {
                propFan.Trans.Rotate(propFan.SpinAxis, rotationSpeed, Space.Self);
                if (absoluteEngineRpm > 5f)
                {
                    propFan.ChangeBladesAngle(bladeAngle);
                }
            }
        }
    }

    protected virtual float GetBladeAngle()
    {
        return this.BladeAngleForward;
    }

    protected virtual float GetInterlinkedRPMCoef()
    {
        return 1f;
    }

    /// <summary>
    /// G along the body's up axis including gravity: level steady flight gives 0 - (-1) = 1.
    /// </summary>
    private void CalculateGFactor(float dt)
    {
        Vector3 up = base.transform.up;
        this.GFactor = Vector3.Dot(this.Acceleration, up) / Useful.Gravity - Vector3.Dot(Vector3.down, up);
    }

    /// <summary>
    /// Warns only for the aircraft currently controlled and not mostly destroyed. Stall and bank
    /// checks run every step; sink rate, impact and speed checks run every 0.8 s; altitude
    /// call-outs run on descent with gear down.
    /// </summary>
    private void CheckForEmergencies(float dt)
    {
        if (this.IsMostlyDestroyed)
        {
            return;
        }
        if (Useful.UseCrtControllable.PhysSystem != this)
        {
            return;
        }
        if (this.IsStallingHighAbove)
        {
            SendWarningEventMessage(WarningsDisplay.WarnType.Stall);
        }
        //impending bank
        else if (Mathf.Abs(RollAngle) >= this.WarnBankAngle)
        {
            SendWarningEventMessage(WarningsDisplay.WarnType.BankAngle);
        }

        checkForEmergenciesTimer -= dt;

        if (checkForEmergenciesTimer <= 0f)
        {
            checkForEmergenciesTimer = CheckForEmergencyRepeatTime;

            if (this.Velo > 0.1f)
            {
                Vector3 veloNorm = this.VeloNorm;
                // Flight path within WarnSinkRateAngle of straight down and falling faster than 30
                // m/s.
                if (veloNorm.y < -this.warnSinkRateCosine && ownRigid.velocity.y < -30f)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.SinkRate);
                }

                // When velocity and nose differ noticeably, the centre locator is used for this
                // check.
                float dotPitch = Vector3.Dot(veloNorm, this.Forward);
                if (dotPitch < 0.95f)
                {
                    this.crtLocatorCheckImpact = this.IndexCenterLocCheckImpacts;
                }

                float maxCheckAheadTime = Useful.CollisionWarnTime;
                // Looks ahead 1.2 × warning time of travel, at least the standard distance.
                float dMax = 1.2f * maxCheckAheadTime * this.Velo;
                float maxHitDist = Mathf.Max(dMax, AircraftPhysics.CheckStandardDistance);
                Vector4 locator = this.LocatorsCheckImpacts[this.crtLocatorCheckImpact];
                Vector3 pos = base.transform.TransformPoint(locator.x, locator.y, locator.z);
                // Moving backward: the cast starts 1.5 lengths behind the nose.
                if (dotPitch < 0f)
                {
                    pos -= this.Forward * this.Length * 1.5f;
                }
                Ray ray = new Ray(pos, veloNorm);
                RaycastHit raycastHit;
                // Warn only if the hit lies within the look-ahead, away from the ground, and would
                // be reached within the warning time; the warning depends on the layer hit.
                if (Physics.SphereCast(ray, locator.w, out raycastHit, maxHitDist, layerMaskFull))
                {
                    maxHitDist = raycastHit.distance;
                    if (maxHitDist <= dMax && this.GroundDist > 3f/*not touching ground*/)
                    {
                        float timeToHit = maxHitDist / this.Velo;
                        if (timeToHit <= maxCheckAheadTime)
                        {
                            int layer = raycastHit.transform.gameObject.layer;
                            if (layer == Useful.TerrainsLayer)
                            {               //hit terrain
                                // Terrain warns with gear up, or when high and fast with gear
                                // down; in the last 40% of the warning time it becomes PullUp.
                                if (!this.GearDown || (this.GroundDist > 10f && this.Velo > this.FullLiftSpeed))
                                {
                                    // In the first 60% of the warning time the call is
                                    // Terrain; later it becomes PullUp.
                                    SendWarningEventMessage((timeToHit >= 0.4f * maxCheckAheadTime) ? WarningsDisplay.WarnType.Terrain : WarningsDisplay.WarnType.PullUp);
                                }
                            }
                            else if (layer == Useful.StructuresLayer)
                            {         //hit structures
                                if (!this.GearDown || (this.GroundDist > 20f && this.Velo > this.GearUpWarningSpeed))
                                {
                                    SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                                }
                            }
                            else if (layer == Useful.AircraftLayer)
                            {
                                bool doIt = true;
                                if (raycastHit.rigidbody != null)
                                {
                                    // Another aircraft moving away along our path is not warned
                                    // about.
                                    float dotSpeed = Vector3.Dot(veloNorm, raycastHit.rigidbody.velocity);
                                    if (dotSpeed > 1E-06f)
                                    {
                                        doIt = false;
                                    }
                                }
                                if (doIt)
                                {
                                    SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                                }
                            }
                            else if (layer == Useful.WaterLayer)
                            {        //hit water
                                SendWarningEventMessage(WarningsDisplay.WarnType.PullUp);
                            }
                            else
                            {                               //hit something else
                                SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                            }
                            // After a warning the next check comes sooner: 0.8 × 0.3 = 0.24 s.
                            checkForEmergenciesTimer *= 0.3f;
                        }
                    }
                }
                // Next check uses the next locator.
                this.crtLocatorCheckImpact = (this.crtLocatorCheckImpact + 1) % this.LocatorsCheckImpacts.Length;
                this.LastCheckedDist = maxHitDist;

                // Gear and flap overspeed warnings only away from the ground and only when those
                // parts are not damaged.
                if (this.GroundDist > 3f)
                {
                    if (this.GearDown && this.ForwardSpeed > this.GearUpWarningSpeed && !this.GearDamagedShortcut)
                    {
                        SendWarningEventMessage(WarningsDisplay.WarnType.GearSpeedExceeded);
                    }
                    if (this.flapsIndex > 0 && this.ForwardSpeed > this.FlapsWarningSpeed && !this.FlapsDamagedShortcut)
                    {
                        SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSpeedExceeded);
                    }
                }
            }
            if (this.VibrationFactor > 0f)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.SpeedCritical);
            }
        }

        // Call-outs: descending, wings within 30° of level, gear intact. At 95 ft the search
        // covers indices 5 to 10 and stops at 100 ft; at 35 ft it covers 0 to 5 and stops at 40
        // ft.
        if (this.GearDown && this.GroundDist > 1f)
        {
            if (this.ownRigid.velocity.y < 0f && Mathf.Abs(RollAngle * Mathf.Rad2Deg) < 30f && !GearDamagedShortcut)
            {
                float myVal = this.GroundDist * Useful.MtoFT;
                if (myVal <= Minimums[AircraftPhysics.Minimums.Length - 1])
                {
                    int decMinIdx = (myVal <= Minimums[4]) ? 5 : 10;
                    for (int j = decMinIdx - 5; j <= decMinIdx; j++)
                    {
                        if (myVal <= Minimums[j])
                        {
                            // A call plays when entering a new band from above and no call played
                            // within 0.2 s; the warning type is offset by the band index from a
                            // fixed base.
                            if (this.lastMinimumCall != j && this.prevMinimum >= j && this.timerMinimumCalls <= 0f)
                            {
                                SendWarningEventMessage((WarningsDisplay.WarnType)(240 + j));
                                this.timerMinimumCalls = TimeMinimumCalls;
                                this.lastMinimumCall = j;
                            }
                            // Remembers the band so a climb back does not repeat a call.
                            this.prevMinimum = j;
                            break;
                        }
                    }
                }
            }

            if (this.timerMinimumCalls > 0f)
            {
                this.timerMinimumCalls -= dt;
            }
        }
    }

    /// <summary>
    /// Clears throttle input; optionally the throttle too.
    /// </summary>
    public void SetZeroThrottleInput(bool setThrottleAlso = false)
    {
        this.ThrottleInput = 0f;
        if (setThrottleAlso)
        {
            this.Throttle = 0f;
        }
    }

    /// <summary>
    /// Prepares an in-flight start: IsGrounded clears, speed is stored for the next Move or Start,
    /// and throttle is set, computed for the speed when none is given.
    /// </summary>
    public float SetInFlight(float speedKmph, float throttle = -1f)
    {
        IsGrounded = false;
        this.setInFlightSpeed = speedKmph * Useful.KMHtoMS;
        if (throttle < 0f)
        {
            throttle = ComputeThrottleForSpeed(setInFlightSpeed);
        }
        this.ThrottleInput = (this.Throttle = throttle);

        // Pitches the nose up by AngleOfAttackInFlight, so the angle of attack axis, which Start
        // uses for the velocity, points where the nose pointed before.
        Vector3 flatVector = transform.TransformDirection(Vector3.Reflect(this.axisAoALocal, Vector3.up));
        base.transform.rotation = Quaternion.LookRotation(flatVector, transform.up);

        return throttle;
    }

    /// <summary>
    /// Places and orients the aircraft, then prepares in-flight start.
    /// </summary>
    public float SetInFlight(Vector3 pos, Vector3 euler, float speedKmph)
    {
        transform.position = pos;
        transform.eulerAngles = euler;
        return SetInFlight(speedKmph);
    }

    /// <summary>
    /// Like SetInFlight, but also sets velocity along the given forward; usable before Awake since
    /// the rigidbody is fetched if missing.
    /// </summary>
    public float SetInFlightNow(Vector3 pos, Vector3 forward, float speedKmph)
    {
        float throttle = SetInFlight(speedKmph);

        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        if (ownRigid == null)    //editor use
        {
            ownRigid = GetComponent<Rigidbody>();
        }
        ownRigid.velocity = forward * setInFlightSpeed;

        return throttle;
    }

    //engine runtime functions
    public float ComputeThrottleForSpeed(float speedMps)
    {
        // Before ExplicitInit MaxSpeed is still in km/h, so the m/s input is converted to match.
        float spdCoef = (!initialized) ? Useful.MStoKMH : 1f;
        if (DragVersion == 0)
        {
            // Version 0 drag grows with v³, so throttle is (v / MaxSpeed)³: half speed needs
            // 0.125.
            return Mathf.Clamp01(Mathf.Pow(spdCoef * speedMps / MaxSpeed, 3f));
        }
        double ratio = System.Math.Min(1d, spdCoef * speedMps / MaxSpeed);
        if (!initialized)
        {
            staticDragFactor = GetComponent<Rigidbody>().drag;
        }
        // Version 1: the drag deceleration at speed v is ratio³ × MaxThrustAcc + s × v × (1 -
        // ratio²). Half of 216.7 m/s with s = 0.0166 gives 0.56 + 1.35 ≈ 1.9 m/s², throttle about
        // 0.42.
        float neededAcc = (float)(MaxThrustAcc * System.Math.Pow(ratio, 3) + staticDragFactor * speedMps * (1d - System.Math.Pow(ratio, 2)));
        return Mathf.Clamp01(neededAcc / MaxThrustAcc);
    }

    /// <summary>
    /// Negative speed turns the hold off; inputs default to km/h.
    /// </summary>
    public void SetWantedSpeed(float wantedSpeed, float speedThreshold = 0.02f, bool kmph = true)
    {
        this.wantedSpeed = ((!kmph) ? wantedSpeed : (wantedSpeed * Useful.KMHtoMS));
        this.wantedSpeedThreshold = ((!kmph) ? speedThreshold : (speedThreshold * Useful.KMHtoMS));
        this.wantedSpeedRateSign = (wantedSpeed < 0f) ? 0f : 1f;
    }

    /// <summary>
    /// Returns fuel use per engine share; refueling clears the out-of-fuel state, and running dry
    /// shuts down every engine.
    /// </summary>
    public override float GetConsumptionRate(FuelSystem fuelSystem)
    {
        //refuelled: clear the out of fuel malfunction
        if (GetMalfunction(Damageable.DamageType.OutOfFuel) < 0f && fuelSystem.CrtQuantityNormalized > 1E-06f)
        {
            SetMalfunction(Damageable.DamageType.OutOfFuel, 0, 0f);
        }

        float activeRatio = this.EnginesActiveRatio;
        if (activeRatio == 0f)
        {
            return 0f;
        }

        if (fuelSystem.CrtQuantityNormalized <= 0f)
        {
            SetMalfunction(Damageable.DamageType.OutOfFuel, 0, -1f);
            SendWarningEventMessage(WarningsDisplay.WarnType.OutOfFuel);
            foreach (EnginePropFan ep in Engines)
            {
                ep.ShutDown();
            }
            return 0f;
        }

        // Fuel use moves towards the fuel system's high-altitude rate as Altitude approaches
        // MaxAltitude.
        float cRVal = Mathf.Lerp(1f, fuelSystem.ConsRateMaxAltCoef, Altitude / MaxAltitude);
        // Reversers in use draw fuel at the reverser share, otherwise at throttle.
        float cRVal2 = (!ReversersNoBrakes) ? Throttle : ReverserPercentage;
        return activeRatio * cRVal * fuelSystem.LerpConsumptionRate(cRVal2);
    }

    /// <summary>
    /// Largest engine RPM as a multiple of idle RPM; 0 if there are no engines.
    /// </summary>
    public float GetEnginesIdleRPMFraction()
    {
        float minFactor = 0f;
        foreach (EnginePropFan epf in this.Engines)
        {
            float rpmFactor = epf.RPM * engineIdleRPMInv;
            if (minFactor < rpmFactor)
            {
                minFactor = rpmFactor;
            }
        }
        return minFactor;
    }

    /// <summary>
    /// Starts or stops one engine unless it is broken, starting, shutting down or out of fuel;
    /// returns whether the state changed.
    /// </summary>
    public bool ToggleEngineState(int idxEngine, bool canIssueWarning = true)
    {
        EnginePropFan epf = this.Engines[idxEngine];

        if (this.GetMalfunction(Damageable.DamageType.Engine1, idxEngine) < 0f)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.EngineDefective);
            }
        }
        else if (epf.IsStarting(this.EngineIdleRPM))
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.EngineStarting);
            }
        }
        else if (epf.IsShuttingDown)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.EngineShuttingDown);
            }
        }
        else
        {
            // Stopped engines start; running ones shut down.
            if (epf.RPM == 0f)
            {
                if (this.GetMalfunction(Damageable.DamageType.OutOfFuel) < 0f)
                {
                    if (canIssueWarning)
                    {
                        SendWarningEventMessage(WarningsDisplay.WarnType.OutOfFuel);
                    }
                    return false;
                }
                epf.Start();
            }
            else
            {
                epf.ShutDown();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Auto brakes need both wings. Turning them on in flight first tries to join a leader ahead;
    /// otherwise high throttle blocks them. Turning them off also ends formation.
    /// </summary>
    public bool ToggleAutoBrakes(bool canIssueWarning = true)
    {
        if (this.GetMalfunction(Damageable.DamageType.LeftWing) < 0f || this.GetMalfunction(Damageable.DamageType.RightWing) < 0f)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.SpoilersInoperable);
            }
            return false;
        }
        bool autoBrakes = !this.AutoBrakes;

        if (autoBrakes)
        {
            //search for leader
            if (!IsGrounded && ForwardSpeed > TakeOffSpeed && 
                    SetFormationAutoBrakes(null, ModeFormation.Follow, 0))
            {
                // A leader was found; SetFormationAutoBrakes has turned auto brakes on.
                return true;
            }
            if (this.formationMode == ModeFormation.None && this.Throttle > this.AutoBrakesThrottleLimit)
            {
                if (canIssueWarning)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesThrottleDown);
                }
                return false;
            }
            // The speed hold starts in its speeding-up phase.
            this.wantedSpeedRateSign = 1f;
        }
        else
        {
            this.wantedSpeedRateSign = (this.wantedSpeed < 0f) ? 0f : 1f;

            formationMode = ModeFormation.None;
            formationLeadAircraft = null;
        }
        this.AutoBrakes = autoBrakes;
        return true;
    }

    /// <summary>
    /// Starts or ends formation following. checkForMalfunctions 2 warns on missing wings, 1 refuses
    /// quietly, 0 skips the check. Without a given leader it searches for the nearest airborne
    /// aircraft ahead.
    /// </summary>
    public bool SetFormationAutoBrakes(AircraftPhysics leadAircraft, ModeFormation mode, int checkForMalfunctions = 2)
    {
        if (mode != ModeFormation.None)
        {                     //a mode different than None
            if (checkForMalfunctions > 0)
            {
                if (GetMalfunction(Damageable.DamageType.LeftWing) < 0f ||
                    GetMalfunction(Damageable.DamageType.RightWing) < 0f)
                {
                    if (checkForMalfunctions == 2)
                    {
                        SendWarningEventMessage(WarningsDisplay.WarnType.SpoilersInoperable);
                    }
                    return false;
                }
            }

            // Searching needs IsVectorVisible.
            if (leadAircraft == null && IsVectorVisible)
            {
                AircraftPhysics[] planes = Useful.UseCrtMission.GetComponentsOfMissionObjects<AircraftPhysics>();
                if (planes.Length > 1)
                {
                    Vector3 basePos = base.transform.position;
                    Vector3 veloNorm = this.VeloNorm;
                    float bestDist = float.MaxValue;
                    // Candidate must be airborne, intact, within 5000 m, ahead along our path, and
                    // inside a cylinder of its own size around that path.
                    for (int i = planes.Length - 1; i >= 0; i--)
                    {
                        AircraftPhysics other = planes[i];
                        if (other == this || !other.IsAirborne || other.IsMostlyDestroyed)
                        {
                            continue;
                        }
                        Vector3 difVector = other.Position - basePos;
                        float distSqr = difVector.sqrMagnitude;
                        if (distSqr > 25000000f)//5000 meters
                        {
                            continue;
                        }
                        float distVert = Vector3.Dot(difVector, veloNorm);
                        if (distVert <= 0f)
                        {
                            continue;
                        }
                        // Squared sideways distance, compared with SizeExtent squared.
                        float distLat = distSqr - distVert * distVert;
                        float maxSize = other.SizeExtent;
                        // Nearest candidate wins.
                        if (distLat <= maxSize * maxSize && distSqr < bestDist)
                        {
                            bestDist = distSqr;
                            leadAircraft = other;
                        }
                    }
                }
            }
            if (leadAircraft != null)
            {
                this.formationMode = mode;
                this.formationLeadAircraft = leadAircraft;
                this.wantedSpeedRateSign = 1f;
                this.AutoBrakes = true;
            }
            else
            {
                return false;
            }
        }
        else
        {                           //setting to ModeFormation.None
            // Clears the leader and falls back to the pilot's wanted speed.
            this.formationMode = mode;        //None
            this.formationLeadAircraft = null;
            this.wantedSpeedRateSign = (this.wantedSpeed < 0f) ? 0f : 1f;
            this.AutoBrakes = false;
        }
        return true;
    }

    /// <summary>
    /// Follow becomes FollowThenCancel: the leader is followed until it leaves the close window.
    /// </summary>
    public void SetFormationToCancel()
    {
        if (this.formationMode == ModeFormation.Follow)
        {
            this.formationMode = ModeFormation.FollowThenCancel;
        }
    }

    /// <summary>
    /// Refused without animation, with damaged gear, on the ground (unless in water), while moving,
    /// or when too fast to deploy; gear receivers are told of each move.
    /// </summary>
    public bool ToggleLandingGear(bool canIssueWarning = true)
    {
        if (this.gearAnimation == null)
        {
            return false;
        }
        if (this.GearDamagedShortcut)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.GearInoperable);
            }
            return false;
        }
        if (this.GroundDist <= 1f && !this.InWater)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.GearOnGround);
            }
            return false;
        }

        var gearAnimationState = this.gearAnimation[this.GearAnimClipName];
        if (this.gearAnimation.IsPlaying(this.GearAnimClipName))
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage((gearAnimationState.speed <= 0f) ? WarningsDisplay.WarnType.GearDeploying : WarningsDisplay.WarnType.GearRetracting);
            }
            return false;
        }

        // Retract plays forward from the start; deploy shows the gear objects and plays backward
        // from the end.
        if (this.GearDown)
        {
            //retract
            gearAnimationState.speed = 1f;
            gearAnimationState.time = 0f;
        }
        else
        {
            if (this.ForwardSpeed < this.GearDownLimitSpeed)
            {
                //extract
                foreach (GameObject go in this.GearParentObjects)
                {
                    go.SetActive(true);
                }
                gearAnimationState.speed = -1f;
                gearAnimationState.time = gearAnimationState.length;
            }
            else
            {
                if (canIssueWarning)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.GearSlowDown);
                }
                return false;
            }
        }

        this.gearAnimation.Play(this.GearAnimClipName);

        foreach (Useful.EventReceivers receiver in this.GearEventReceivers)
        {
            receiver.SendMessage(null, base.gameObject);
        }

        return true;
    }

    /// <summary>
    /// Reversers deploy only on the ground or with gear down below 2 m; they retract anywhere. All
    /// engines broken blocks both.
    /// </summary>
    public virtual bool ToggleReverserState(bool canIssueWarning = true)
    {
        if (GetMalfunction(Damageable.DamageType.AllEngines) < 0f)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.ReversersInoperable);
            }
            return false;
        }
        if (this.reverserState == 0)
        {
            if (this.IsGrounded || (this.GearDown && this.GroundDist < 2f))
            {
                this.reverserState = 1;
            }
            else
            {
                if (canIssueWarning)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.NoReversers);
                }
                return false;
            }
        }
        else
        {
            this.reverserState = 0;
        }
        return true;
    }

    /// <summary>
    /// Raising flaps from auto first leaves auto mode at the current index; further raises step up
    /// below FlapsWarningSpeed. Lowering at index 0 returns to auto.
    /// </summary>
    public bool ChangeFlapsState(bool increase, bool canIssueWarning = true)
    {
        if (this.FlapsDamagedShortcut)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
            }
            return false;
        }
        if (increase)
        {
            if (this.AutoFlaps)
            {
                this.AutoFlaps = false;
            }
            else if (this.ForwardSpeed < this.FlapsWarningSpeed)
            {
                if (this.flapsIndex < this.IdxFlapsFull)
                {
                    this.FlapsIndex = this.flapsIndex + 1;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (canIssueWarning)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSlowDown);
                }
                return false;
            }
        }
        else
        {
            if (this.flapsIndex == 0)
            {
                this.AutoFlaps = true;
            }
            else
            {
                this.FlapsIndex = this.flapsIndex - 1;
            }
        }
        return true;
    }

    public bool ChangeFlapsState(float lerp, bool canIssueWarning = true)
    {
        if (this.FlapsDamagedShortcut)
        {
            if (canIssueWarning)
            {
                SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
            }
            return false;
        }
        this.AutoFlaps = false;
        // Truncates: with IdxFlapsFull 4, lerp 0.6 gives index 2.
        this.FlapsIndex = (int)Mathf.Lerp(0f, (float)IdxFlapsFull, lerp);
        return true;
    }

    /// <summary>
    /// Returns to auto flaps from 0, unless flaps are damaged.
    /// </summary>
    public void ChangeFlapsToAuto(bool canIssueWarning = true)
    {
        if (!AutoFlaps)
        {
            if (this.FlapsDamagedShortcut)
            {
                if (canIssueWarning)
                {
                    SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
                }
            }
            else
            {
                FlapsIndex = 0;
                AutoFlaps = true;
            }
        }
    }

    /// <summary>
    /// Slot is the damage type value plus index, such as engine index or wheel index.
    /// </summary>
    public float GetMalfunction(Damageable.DamageType dmgType, int index = 0)
    {
        return this.malfunctions[(int)dmgType + index];
    }

    /// <summary>
    /// Full damage sets every slot not already broken. Setting a wing or back broken also writes
    /// fixed extra slots.
    /// </summary>
    private void SetMalfunction(Damageable.DamageType dmgType, int index = 0, float val = -1f)
    {
        if (dmgType == Damageable.DamageType.Full)
        {
            for (int i = this.malfunctions.Length - 1; i >= 0; i--)
            {
                if (this.malfunctions[i] >= 0f)
                {
                    this.malfunctions[i] = val;
                }
            }
        }
        else
        {
            this.malfunctions[(int)dmgType + index] = val;
            if (val < 0f)
            {
                if (dmgType == Damageable.DamageType.LeftWing)
                {
                    this.malfunctions[12] = val;
                }
                else if (dmgType == Damageable.DamageType.RightWing)
                {
                    this.malfunctions[13] = val;
                }
                else if (dmgType == Damageable.DamageType.Back)
                {
                    this.malfunctions[31] = val;
                }
            }
        }
    }

    /// <summary>
    /// Applies effects for the damage type: flight effects, locked gear or flaps, and engine
    /// shutdown by location. Warns only if the aircraft was not mostly destroyed before.
    /// </summary>
    public void ApplyDamage(Damageable.DamageData dmgData, WarningsDisplay.WarnType warnType = WarningsDisplay.WarnType.SystemsDamaged)
    {
        Damageable.DamageType damageType = dmgData.DamageType;
        bool wasMostlyDestroyed = this.IsMostlyDestroyed;
        EnginePropFan.Location location = EnginePropFan.Location.None;
        // Full damage destroys everything, removes lift and stops all engines.
        if (damageType == Damageable.DamageType.Full)
        {
            this.IsFullyDestroyed = true;
            this.GearDamagedShortcut = true;
            this.FlapsDamagedShortcut = true;
            this.wingsHealth = 0f;   //no lift from wings
            this.PropsInterlinked = false;      //stop interlinking of props rotation
            location = EnginePropFan.Location.All;
            this.DisableProxyColliders();
            if (!wasMostlyDestroyed && warnType != WarningsDisplay.WarnType.None)
            {
                SendWarningEventMessage(warnType);
            }
        }
        else if (damageType != Damageable.DamageType.None && damageType != Damageable.DamageType.OutRunway)
        {
            // No HP left: the aircraft is mostly destroyed, whatever the part.
            if (dmgData.HPRemaining <= 0f)
            {
                this.IsMostlyDestroyed = true;
            }
            if (damageType == Damageable.DamageType.LeftWing)
            {
                // Losing a wing rolls towards it with five times the roll effect, pitches down and
                // removes lift.
                this.RollInput = Mathf.Clamp(this.RollInput - 1f, -1f, 1f);
                this.RollInputEffect *= 5f;
                this.PitchInput = -0.5f;
                this.FlapsDamagedShortcut = true;
                this.wingsHealth = 0f;   //no lift from wings
                this.PropsInterlinked = false;      //stop interlinking of props rotation
                location = EnginePropFan.Location.LeftWing;
            }
            else if (damageType == Damageable.DamageType.RightWing)
            {
                this.RollInput = Mathf.Clamp(this.RollInput + 1f, -1f, 1f);
                this.RollInputEffect *= 5f;
                this.PitchInput = -0.5f;
                this.FlapsDamagedShortcut = true;
                this.wingsHealth = 0f;   //no lift from wings
                this.PropsInterlinked = false;      //stop interlinking of props rotation
                location = EnginePropFan.Location.RightWing;
            }
            else if (damageType == Damageable.DamageType.LeftWingTip)
            {
                // Wing tip hits lower roll effect and lift by 0.15 and double drag; auto roll
                // level turns negative.
                ResetRigidbodyParams();
                this.AutoRollLevel = -0.2f;
                this.RollInputEffect = Mathf.Max(0f, this.RollInputEffect - this.rollEffectDamageValue);
                this.wingsHealth = Mathf.Max(0f, this.wingsHealth - 0.15f);
                this.dynamicDragFactor *= 2d;
            }
            else if (damageType == Damageable.DamageType.RightWingTip)
            {
                ResetRigidbodyParams();
                this.AutoRollLevel = -0.2f;
                this.RollInputEffect = Mathf.Max(0f, this.RollInputEffect - this.rollEffectDamageValue);
                this.wingsHealth = Mathf.Max(0f, this.wingsHealth - 0.15f);
                this.dynamicDragFactor *= 2d;
            }
            else if (damageType == Damageable.DamageType.Back)
            {
                // Losing the back destroys the aircraft with full pitch and doubled yaw.
                this.IsMostlyDestroyed = true;
                this.IsBodyDestroyed = true;
                this.PitchInput = 1f;
                this.PitchInputEffect *= 2f;
                this.YawInput = Mathf.Sign(this.bankedTurnAmount);
                this.YawInputEffect *= 2f;
                location = EnginePropFan.Location.Tail;
            }
            else if (damageType == Damageable.DamageType.Tail)
            {
                this.YawInput = Mathf.Sign(this.bankedTurnAmount);
                this.YawInputEffect *= 2f;
                this.PitchInput = -0.5f;
                location = EnginePropFan.Location.Tail;
            }
            else if (damageType >= Damageable.DamageType.NoseGear &&
                damageType <= Damageable.DamageType.AllLandingGear)
            {
                this.GearDamagedShortcut = true;
                if (damageType == Damageable.DamageType.AllLandingGear)
                {
                    // Marks eight consecutive wheel slots broken.
                    int wheelCount = 8;
                    for (int i = 0; i < wheelCount; i++)
                    {
                        SetMalfunction(Damageable.DamageType.NoseGear, i, -1f);
                    }
                }
            }
            else if (damageType >= Damageable.DamageType.Engine1 &&
                damageType <= Damageable.DamageType.Engine4)
            {
                //single propfan engine
                location = EnginePropFan.Location.This;
            }
            else if (damageType == Damageable.DamageType.AllEngines)
            {
                location = EnginePropFan.Location.All;
            }
            if (!wasMostlyDestroyed && warnType != WarningsDisplay.WarnType.None)
            {
                SendWarningEventMessage(warnType);
            }
        }

        // Marks the damage type's own slot broken.
        this.SetMalfunction(damageType, 0, -1f);
        if (location != EnginePropFan.Location.None)
        {
            bool anyEngineWorking = false;
            for (int i = this.Engines.Length - 1; i >= 0; i--)
            {
                EnginePropFan epf = this.Engines[i];
                // Affected engines spin down (negative RPM) and are marked broken; if none still
                // works, all engines are marked broken.
                if (location == EnginePropFan.Location.All || epf.Loc == location || (location == EnginePropFan.Location.This && damageType == Damageable.DamageType.Engine1 + i))
                {
                    epf.RPM = -epf.AbsoluteRPM;
                    SetMalfunction(Damageable.DamageType.Engine1, i, -1f);
                }
                else if (GetMalfunction(Damageable.DamageType.Engine1, i) >= 0f)
                {
                    anyEngineWorking = true;
                }
            }
            if (!anyEngineWorking) //all engines are damaged
            {
                SetMalfunction(Damageable.DamageType.AllEngines, 0, -1f);
            }
        }
    }

    /// <summary>
    /// Uses the damage data's own warning type.
    /// </summary>
    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        this.ApplyDamage(dmgData, dmgData.WarnType);
    }

    /// <summary>
    /// Centre of mass at origin, inertia aligned with the angle of attack axis and scaled by mass,
    /// and wheel damping set on every collider.
    /// </summary>
    public override void ResetRigidbodyParams()
    {
        this.ownRigid.centerOfMass = Vector3.zero;
        this.ownRigid.inertiaTensorRotation = Quaternion.LookRotation(axisAoALocal);
        this.ownRigid.inertiaTensor = this.InertiaTensor * ownRigid.mass;

        int i = this.wheelColliders.Length - 1;
        while (i >= 0)
        {
            this.wheelColliders[i].wheelDampingRate = this.WheelsDampRotation;
            i--;
        }
    }

    public override void DisableProxyColliders()
    {
        if (this.proxyColliders != null)
        {
            this.proxyColliders.DisableWhenDamaged();
        }
    }

    /// <summary>
    /// Sends the warning to every receiver.
    /// </summary>
    public override void SendWarningEventMessage(WarningsDisplay.WarnType warnType)
    {
        foreach (Useful.EventReceivers recv in this.WarningEventReceivers)
        {
            recv.SendMessage(warnType, base.gameObject);
        }
    }

    /// <summary>
    /// A movable surface. Rotate eases its local rotation towards the rest rotation turned by Angle
    /// × input about one axis.
    /// </summary>
    [Serializable]
    public sealed class ControlSurface
    {
        public ControlSurface()
        {
        }
        public void Rotate(float dt, float input)
        {
            float angleInput = this.Angle * input;
            Quaternion newLocalRotation;
            if (this.Axis == TypeAxis.X)
            {
                newLocalRotation = Quaternion.Euler(angleInput, 0f, 0f);
            }
            else if (this.Axis == TypeAxis.Y)
            {
                newLocalRotation = Quaternion.Euler(0f, angleInput, 0f);
            }
            else
            {
                newLocalRotation = Quaternion.Euler(0f, 0f, angleInput);
            }
            newLocalRotation = this.DefaultLocalRotation * newLocalRotation;
            // Eases by SlerpFactor × dt per step: with 5 and 0.02 s, 10% of the way.
            this.Trans.localRotation = Quaternion.Slerp(this.Trans.localRotation,
                                                        newLocalRotation,
                                                        this.SlerpFactor * dt);
        }
        public ControlSurface.TypeSurf Surface;
        public Transform Trans;
        public ControlSurface.TypeAxis Axis;
        public float Angle;
        public float SlerpFactor = 5f;
        [HideInInspector]
        public Quaternion DefaultLocalRotation;
        public enum TypeAxis
        {
            X,
            Y,
            Z
        }
        public enum TypeSurf
        {
            Flaps,
            Aileron,
            Rudder,
            Elevator,
            Spoiler,
            Reverser,
            Ruddervator
        }
    }

    /// <summary>
    /// One gear wheel set for animation; Trans lists wheels, their parents being the moved links.
    /// </summary>
    [Serializable]
    public sealed class GearWheelsModels
    {
        public GearWheelsModels()
        {
        }

        public Transform[] Trans;
        public float Radius;
        public GearWheelsModels.Longitudinal LongitudinalPos;
        public GearWheelsModels.Transversal TransversalPos;
        public GearWheelsModels.Suspension SuspensionType;
        public ParticleSystem TiresSmoke;
        /// <summary>
        /// Spin from the last step, for touchdown smoke.
        /// </summary>
        [HideInInspector]
        public float CrtAngVelocity;
        /// <summary>
        /// Rest position or angle of the link, stored in Awake.
        /// </summary>
        [HideInInspector]
        public float InitialSuspensionPos;

        public enum Longitudinal
        {
            Steer,
            Fore,
            Aft
        }
        public enum Transversal
        {
            Left,
            Center,
            Right
        }
        public enum Suspension
        {
            Axial,
            Swing
        }
    }

    /// <summary>
    /// One engine and propeller. Positive RPM means running or starting; negative means shut down
    /// and winding down.
    /// </summary>
    [Serializable]
    public sealed class EnginePropFan
    {
        public EnginePropFan()
        {
        }

        public float AbsoluteRPM
        {
            get { return Mathf.Abs(RPM); }
        }
        /// <summary>
        /// At 5 RPM or less the engine counts as stopped.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                return Mathf.Abs(RPM) <= InertiaRPM;
            }
        }
        public bool IsShutDown
        {
            get { return RPM <= 0f; }
        }
        /// <summary>
        /// Shutting down until the magnitude falls to 0.1.
        /// </summary>
        public bool IsShuttingDown
        {
            get { return RPM < 0f && -RPM > CanStartRPM; }
        }
        public bool IsStarting(float idleRPM)
        {
            return RPM > 0f && RPM < idleRPM;
        }
        public bool IsTransitioning(float idleRPM)
        {
            return RPM > 0f ? RPM < idleRPM : -RPM > CanStartRPM;
        }
        /// <summary>
        /// Sets a small positive RPM from which UpdatePropFans spins up.
        /// </summary>
        public void Start()
        {
            RPM = CanStartRPM;
        }
        /// <summary>
        /// Keeps the magnitude but makes it negative, so it winds down.
        /// </summary>
        public void ShutDown()
        {
            RPM = -Mathf.Abs(RPM);
        }
        public float GetThrottle(float idleRPM, float fullRPM)
        {
            return Mathf.InverseLerp(idleRPM, fullRPM, Mathf.Abs(RPM));
        }
        /// <summary>
        /// Blade angle eases 6% towards the target per call.
        /// </summary>
        public void ChangeBladesAngle(float newBladeAngle, float lerp = 0.06f)
        {
            BladesAngle = Mathf.LerpAngle(BladesAngle, newBladeAngle, lerp);
            foreach (Transform blade in this.Blades)
            {
                blade.localEulerAngles = new Vector3(BladesAngle, 0f, 0f);
            }
        }
        /// <summary>
        /// Vector3.back for CW, forward for CCW.
        /// </summary>
        public Vector3 SpinAxis
        {
            get
            {
                return (SpinDir != Spin.CCW) ? Vector3.back : Vector3.forward;
            }
        }
        public Transform Trans;
        public Spin SpinDir;
        public Location Loc;
        public Transform[] Blades;
        [HideInInspector]
        public float RPM;
        [HideInInspector]
        public float BladesAngle;
        public const float CanStartRPM = 0.1f;
        public const float InertiaRPM = 5f;
        public enum Spin
        {
            CW,
            CCW
        }
        public enum Location
        {
            None,
            LeftWing,
            RightWing,
            Tail,
            Body,
            All,
            This
        }
    }

    /// <summary>
    /// Pairs a particle system with the situation it plays in.
    /// </summary>
    [Serializable]
    public sealed class ParticlesGenerators
    {
        public ParticlesGenerators()
        {
        }

        public ParticlesGenerators.Situation EmitSituation;
        public ParticleSystem ParticleSys;
        public enum Situation
        {
            Explosion,
            WingFireL,
            WingFireR,
            WingCondensL,
            WingCondensR,
            Jet,
            Afterburner
        }
    }

    /// <summary>
    /// Auto brake mode names; this class returns None, TAXI, LNDG, APPR and FORM.
    /// </summary>
    public enum ModeAutoBrakes
    {
        None,
        TAXI,
        LNDG,
        APPR,
        FORM,
        VTOL,
        HOVR
    }

    /// <summary>
    /// Follow and FollowThenCancel differ as described in CalculateTargetSpeed.
    /// </summary>
    public enum ModeFormation
    {
        None,
        Follow,
        FollowThenCancel
    }
}
