/*
 * Simulates a trailer that can be hitched to a tractor's TrailerCoupling. It animates the wheel
 * models from their WheelColliders and mirrors the tractor's brakes and lights onto the trailer.
 * AttachDetach creates or removes the ConfigurableJoint that forms the hitch, toggles the support
 * colliders, and starts the legs coroutine. FixedUpdate then reads the speed, drives the wheels
 * and refreshes the bulbs each physics step until the trailer is mostly destroyed. Damage that
 * destroys the trailer detaches it through the coupling and disables its proxy colliders.
 */
using UnityEngine;

public class TrailerPhysics : PhysSystem, IDamageReceiver
{
    /// <summary>
    /// Static scratch buffer shared by every trailer for reading and writing bulb particles. It is
    /// grown to the largest Bulbs count seen.
    /// </summary>
    static private ParticleSystem.Particle[] bufferParticles;

    private const float MaxDeceleration = 10f;

    [Range(0.010f, 0.25f)]
    public float WheelsDampRotation = 0.04f;
    public Transform PivotCoupling;
    public Collider[] SupportColliders;

    [Space(8)]
    public VehiclePhysics.WheelParams[] Wheels;

    [Space(8)]
    public Transform Legs;
    public float LegsFoldingAngSpeed = 180f;

    [Space(8)]
    public Vector3 SizeTrailer;
    public float SizeOffsetZ;
    public Transform CenterOfMass;
    public Vector3 InertiaTensor;

    [Space(8)]
    public ParticleSystem BulbsParticles;
    public ObjectLights.BulbLight[] Bulbs;

    [Space(8)]
    public string ProxyCollidersName;

    /// <summary>
    /// Set in Awake as mass × MaxDeceleration × average ground-wheel radius ÷ ground-wheel count.
    /// For example, 4000 × 10 × 0.5 ÷ 4 gives 5000.
    /// </summary>
    private float brakingTorquePerWheel;
    /// <summary>
    /// Number of wheels handled in each pass of UpdateWheels, so the wheel array is processed as
    /// two halves.
    /// </summary>
    private int halfNumWheels;

    private TrailerCoupling couplingToTractor;
    private ConfigurableJoint jointCoupling;
    /// <summary>
    /// Target local X angle for the legs. A value of -1 means no fold coroutine is running.
    /// </summary>
    private float legsDestAng;

    private float bulbsRefreshTimer;
    private bool bulbsOn;
    private ObjectLights tractorLights;

    private ProxyColliders ownProxyColliders;

    override public PhysTypeSystem TypeSystem
    { get { return PhysTypeSystem.Trailer; } }

    override public ProxyColliders ProxyColl
    { get { return ownProxyColliders; } }

    override public Vector3 Dimensions
    { get { return SizeTrailer; } }

    public VehiclePhysics TractorVehicle
    { get { return couplingToTractor == null ? null : couplingToTractor.Vehicle; } }

    /// <summary>
    /// The initialized guard lets this be called both from Awake and from outside, in either order,
    /// without repeating the setup.
    /// </summary>
    override public void ExplicitInit()
    {
        if (initialized)
            return;

        ownRigid = GetComponent<Rigidbody>();
        halfNumWheels = Wheels.Length / 2;
        legsDestAng = -1f;

        if (bufferParticles == null || bufferParticles.Length < Bulbs.Length)
            bufferParticles = new ParticleSystem.Particle[Bulbs.Length];

        if (!string.IsNullOrEmpty(ProxyCollidersName))
        {
            GameObject colliders = Instantiate(Resources.Load(ProxyCollidersName)) as GameObject;
            ownProxyColliders = colliders.GetComponent<ProxyColliders>();
        }

        initialized = true;
    }

    private void Awake()
    {
        ExplicitInit();

        int nWheels = Wheels.Length;
        int nGroundWheels = 0;
        float sumWheelRadius = 0f;
        VehiclePhysics.WheelParams wpA = null;
        VehiclePhysics.WheelParams wpB = null;

        // Wheels with a WCollider count as ground wheels. Each model-only wheel borrows the
        // collider of the next ground wheel and stores where it sits along Z between the previous
        // ground wheel and that next one.
        for (int i = 0; i < nWheels; i++)
        {
            VehiclePhysics.WheelParams wp = Wheels[i];

            if (wp.WCollider != null)
            {
                nGroundWheels++;
                sumWheelRadius += wp.WCollider.radius;

                for (int j = i + 1; j < nWheels; j++)
                {
                    if (Wheels[j].WCollider != null)
                    {
                        wpB = Wheels[j];
                        break;
                    }
                }

                wpA = wp;
            }
            else
            {
                // Relies on a ground wheel existing both before and after this wheel in the array.
                wp.WCollider = wpB.WCollider;
                // InverseLerp gives 0 at the previous ground wheel's Z and 1 at the next one's. A
                // wheel halfway between them gets 0.5.
                wp.LerpBetween = Mathf.InverseLerp(wpA.WCollider.transform.localPosition.z,
                                                   wpB.WCollider.transform.localPosition.z,
                                                   wp.Model.localPosition.z);
            }
        }

        sumWheelRadius /= nGroundWheels;
        brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * sumWheelRadius / nGroundWheels;
    }

    private void Start()
    {
        ResetRigidbodyParams();

        for (int i = 0; i < Bulbs.Length; i++)
        {
            ObjectLights.BulbLight bulb = Bulbs[i];
            Color color = bulbsOn ? bulb.Color : Useful.ChangeColorElements(bulb.Color, Useful.ColorElemName.A, 0f);

            // One particle is emitted per bulb, with a 1e6 lifetime so it effectively never dies.
            // Bulbs that are off are emitted fully transparent, and RefreshLightBulbs later
            // recolours these same particles.
            BulbsParticles.Emit(bulb.Location, Vector3.zero, bulb.Size, 1e6f, color);
        }

        if (ownProxyColliders)
            ownProxyColliders.Init(transform, ProxyCollidersName);
    }

    private void OnDestroy()
    {
        if (ownProxyColliders != null)
        {
            Destroy(ownProxyColliders.gameObject);
            ownProxyColliders = null;
        }
    }

    public void AttachDetach(TrailerCoupling coupling)
    {
        // Any previous hitch joint is always removed first, so attaching again or detaching never
        // leaves a stale joint behind.
        if (jointCoupling != null)
        {
            Destroy(jointCoupling);
            jointCoupling = null;
        }

        // Captured before legsDestAng is changed. A coroutine that is already running reads the
        // new target on its next frame, so a second one is not started.
        bool legsMoving = legsDestAng != -1f;

        if (coupling != null)
        {
            // Support colliders are switched off while hitched and back on when released.
            foreach (Collider col in SupportColliders)
                col.enabled = false;

            couplingToTractor = coupling;
            tractorLights = coupling.Vehicle.GetComponent<ObjectLights>();

            jointCoupling = gameObject.AddComponent<ConfigurableJoint>();
            jointCoupling.autoConfigureConnectedAnchor = false;
            jointCoupling.connectedBody = coupling.Vehicle.OwnRigid;

            // Automatic anchor configuration is disabled so that the two coupling pivots are
            // pinned to each other.
            jointCoupling.connectedAnchor = coupling.PivotCoupling.localPosition;
            jointCoupling.anchor = PivotCoupling.localPosition;
            jointCoupling.axis = Vector3.up;
            jointCoupling.secondaryAxis = Vector3.right;
            // All three linear axes are locked, making the hitch a point, and angular Z is locked,
            // so only the two angular axes around up and right stay free.
            jointCoupling.zMotion =
            jointCoupling.yMotion =
            jointCoupling.xMotion = ConfigurableJointMotion.Locked;
            jointCoupling.angularZMotion = ConfigurableJointMotion.Locked;
            // enableCollision keeps the tractor's and trailer's colliders colliding with each
            // other.
            jointCoupling.enableCollision = true;
            jointCoupling.enablePreprocessing = false;

            legsDestAng = 90f;
        }
        else
        {
            couplingToTractor = null;
            tractorLights = null;

            foreach (Collider col in SupportColliders)
                col.enabled = true;

            legsDestAng = 0f;
        }

        ResetRigidbodyParams();

        if (!legsMoving)
            StartCoroutine(FoldUnfoldLegs());

        // Zeroing the timer makes the next RefreshLightBulbs call sync the bulbs immediately.
        bulbsRefreshTimer = 0f;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        if (!IsMostlyDestroyed)
        {
            CalculateForwardSpeed();
            UpdateWheels(dt);
            RefreshLightBulbs(dt);
        }

        if (ownProxyColliders)
            ownProxyColliders.Refresh(dt);
    }

    private void CalculateForwardSpeed()
    {
        FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;
        ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
    }

    private void UpdateWheels(float dt)
    {
        // The speed is split into sign and magnitude. The magnitude chooses the wheel spin, and
        // the sign gives its direction.
        float fwdAndBackSign = Mathf.Sign(FwdAndBackSpeed);
        float absFAndBSpeed = FwdAndBackSpeed * fwdAndBackSign;
        // Speed is converted to degrees and scaled by 0.2. Dividing by the wheel radius below
        // gives an angular rate that can be compared with the collider's rpm × 6 (which is rpm
        // converted to degrees per second).
        float wheelCircumf = 0.2f * absFAndBSpeed * Mathf.Rad2Deg;
        float frictionTorque;
        float motorTorque1;

        if (couplingToTractor == null)
        {
            // A free-standing trailer always brakes with full torque, so it holds still.
            frictionTorque = brakingTorquePerWheel;
            motorTorque1 = 0f;
        }
        else
        {
            VehiclePhysics vhPhys = couplingToTractor.Vehicle;
            frictionTorque = vhPhys.BrakesInput * brakingTorquePerWheel;
            // While hitched and either throttling or moving faster than 0.01, a motor torque of
            // 0.2 is applied, otherwise 0.
            motorTorque1 = vhPhys.ThrottleInput == 0f && absFAndBSpeed <= 0.01f ? 0f : 0.2f;
        }

        for (int wheel = 0; wheel < Wheels.Length; )
        {
            WheelCollider crtWC = null;
            float angVel1 = 0f;
            float angVel2 = 0f;
            float localPosY1 = 0f;
            float localPosY2 = 0f;

            // Each pass covers halfNumWheels wheels, and crtWC is reset for each half. angVel1 and
            // localPosY1 carry the last directly driven wheel's values, and angVel2 and localPosY2
            // carry the values for the collider just read.
            for (int wp2 = wheel + halfNumWheels; wheel < wp2; wheel++)
            {
                VehiclePhysics.WheelParams wp = Wheels[wheel];
                WheelCollider wc = wp.WCollider;
                Transform wheelTrans = wc.transform;

                // Pose and spin are recomputed only when the collider changes. A model-only wheel
                // triggers this for the next ground wheel's collider, and that ground wheel then
                // reuses the cached result.
                if (wc != crtWC)
                {
                    Vector3 wheelSurfPos;
                    Quaternion wheelSurfRot;
                    wc.GetWorldPose(out wheelSurfPos, out wheelSurfRot);
                    localPosY2 = wheelTrans.localPosition.y - Vector3.Dot(wheelTrans.position - wheelSurfPos, wheelTrans.up);
                    float wheelRad = Mathf.Abs(wc.rpm) * 6f;
                    float speedAngVel = wheelCircumf / wc.radius;
                    // The faster of collider spin and ground speed is used. This keeps the models
                    // turning at road speed even when the collider's rpm lags.
                    angVel2 = dt * fwdAndBackSign * (wheelRad < speedAngVel ? speedAngVel : wheelRad);

                    crtWC = wc;
                }

                float angVel;
                float localPosY;

                // A LerpBetween of 0 marks a wheel driven directly by its collider, and only such
                // wheels receive brake and motor torque. Model-only wheels blend between their
                // neighbours. At 0.5, for example, they get the average spin and height.
                if (wp.LerpBetween == 0f)
                {
                    wc.brakeTorque = frictionTorque;
                    wc.motorTorque = motorTorque1;
                    angVel = angVel1 = angVel2;
                    localPosY = localPosY1 = localPosY2;
                }
                else
                {
                    angVel = Mathf.LerpAngle(angVel1, angVel2, wp.LerpBetween);
                    localPosY = Mathf.Lerp(localPosY1, localPosY2, wp.LerpBetween);
                }

                // The accumulated angle is clamped so that it does not grow without bound.
                wp.RotAngle = Useful.ClampAngle(wp.RotAngle + angVel, -360f);
                wp.Model.rotation = wheelTrans.rotation * Quaternion.Euler(wp.RotAngle, 0f, 0f);
                Useful.ChangeTransformLocalPos(wp.Model, Useful.ElemName.Y, localPosY);
            }
        }
    }

    private void RefreshLightBulbs(float dt)
    {
        bulbsRefreshTimer -= dt;
        // The bulbs are checked only when the countdown expires.
        if (bulbsRefreshTimer > 0f)
            return;

        bool mustRefresh = false;

        if (tractorLights != null)
        {
            bool lightSourceOn = tractorLights.LightSource.enabled;
            if (bulbsOn != lightSourceOn)
            {
                bulbsOn = lightSourceOn;
                mustRefresh = true;
            }
            // While hitched, the tractor's light source is polled every 0.1 s.
            bulbsRefreshTimer = 0.1f;
        }
        else
        {
            if (bulbsOn)
            {
                bulbsOn = false;
                mustRefresh = true;
            }
            // Unhitched, polling effectively stops until AttachDetach zeroes the timer.
            bulbsRefreshTimer = 1e6f;
        }

        if (mustRefresh)
        {
            int nParticles = BulbsParticles.GetParticles(bufferParticles);

            // Particle i is paired with Bulbs[i].
            for (int i = 0; i < nParticles; i++)
                bufferParticles[i].color = Bulbs[i].CurrentColor(bulbsOn);

            BulbsParticles.SetParticles(bufferParticles, nParticles);
        }
    }

    private System.Collections.IEnumerator FoldUnfoldLegs()
    {
        // The legs move toward legsDestAng at LegsFoldingAngSpeed degrees per second. The target
        // is 90 when attached and 0 when detached.
        float crtAngle = Legs.localEulerAngles.x;

        while (Mathf.Abs(crtAngle - legsDestAng) > 0.01f)
        {
            crtAngle = Mathf.MoveTowardsAngle(crtAngle, legsDestAng, LegsFoldingAngSpeed * Time.deltaTime);
            Legs.localEulerAngles = new Vector3(crtAngle, 0f, 0f);
            yield return null;
        }

        // Resetting to -1 lets the next AttachDetach start a fresh coroutine.
        legsDestAng = -1f;
    }

    public override void ResetRigidbodyParams()
    {
        ownRigid.centerOfMass = CenterOfMass.localPosition;
        // LookRotation(Vector3.forward) is the identity rotation. The inertia tensor is given per
        // unit mass and scaled by the mass.
        ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
        ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

        foreach (VehiclePhysics.WheelParams wp in Wheels)
            wp.WCollider.wheelDampingRate = WheelsDampRotation;
    }

    public void ApplyDamage(Damageable.DamageData dmgData)
    {
        // Full or Back damage, or HP at or below zero, destroys the trailer. Detaching through the
        // coupling also clears the joint through AttachDetach.
        if (dmgData.DamageType == Damageable.DamageType.Full || dmgData.DamageType == Damageable.DamageType.Back || dmgData.HPRemaining <= 0f)
        {
            IsFullyDestroyed = true;

            if (couplingToTractor != null)
                couplingToTractor.Detach();

            DisableProxyColliders();
        }
    }

    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        ApplyDamage(dmgData);
    }

    override public void DisableProxyColliders()
    {
        if (ownProxyColliders != null)
            ownProxyColliders.DisableWhenDamaged();
    }
}
