/*
 * Adds water driving to a floatable vehicle. Steering sets the rudder angle, and throttle pushes
 * the hull from a thruster point while the propeller models spin. When it enters or leaves the
 * water it plays or reverses an animation and restores the angular drag. Propellers, bow flaps and
 * rudders that start off or are wrecked reduce the propulsion or the rudder range by their
 * Fraction. Periodic checks stall the engine if the hull stays too deep and run the base class's
 * flood-door sinking.
 */
using UnityEngine;

public class VehicleAmphibious : VehicleFloatable
{
    [Space(5)]
    public float ViscousEffect = 0.2f;
    [Space(5)]
    public float RudderMaxAngle = 25f;
    public float PropMinRPM = 59f;
    public float PropMaxRPM = 317f;

    [Space(5)]
    public Vector3 ThrusterLocalPos;
    public Floatable.WaterDevice[] WaterDevices;

    [Space(5)]
    public string AnimEnterWaterClipName;

    /// <summary>
    /// Both start at 1 in Start and are reduced by the Fraction of each disabled propeller or bow
    /// flap, multiplying the thrust.
    /// </summary>
    private float propulsionSum;
    private float propulsionCoef;
    private float originalAngularDrag;
    /// <summary>
    /// Planar distance of the thruster from the origin, used to turn yaw rate into a speed for the
    /// drag.
    /// </summary>
    private float radiusApplyForce;
    private float crtRudderAngle;
    private AnimationState animState;
    private bool dangerEngineStop;

    override protected void Awake()
    {
        base.Awake();

        if (!string.IsNullOrEmpty(AnimEnterWaterClipName))
        {
            Animation anim = GetComponent<Animation>();
            if (anim != null)
                animState = anim[AnimEnterWaterClipName];
        }

        originalAngularDrag = ownRigid.angularDrag;
        radiusApplyForce = Useful.GetPlanarVector(ThrusterLocalPos).magnitude;
    }

    private void Start()
    {
        propulsionSum = 1f;
        propulsionCoef = 1f;

        foreach (Floatable.WaterDevice wd in WaterDevices)
        {
            // Devices tagged to start off are subtracted and marked deactivated here. The
            // Deactivated check in OnApplyDamageEffect then stops them being subtracted a second
            // time.
            if (wd.Trans.CompareTag(Useful.TagStartsOff))
            {
                float fraction = wd.Fraction;

                if (wd.DeviceType == Floatable.WaterDeviceType.Propeller)
                    propulsionSum -= fraction;
                else if (wd.DeviceType == Floatable.WaterDeviceType.BowFlap)
                    propulsionCoef -= fraction;
                else
                    RudderMaxAngle -= fraction;

                wd.Deactivated = true;
            }
        }
    }

    override protected void InWaterFixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        bool newInWater = InWater;
        if (vehicle.InWater != newInWater)
        {
            vehicle.InWater = newInWater;

            if (newInWater)
                ExecuteInWaterAnimation(1f);
            else
            {
                ExecuteInWaterAnimation(-1f);
                ownRigid.angularDrag = originalAngularDrag; // reset Drag
                dangerEngineStop = false;                   // clear danger state
            }
        }

        // The rudder moves smoothly toward the steering target at a rate of dt × 5 per step, with
        // its sign opposite to the steering input.
        crtRudderAngle = Mathf.Lerp(crtRudderAngle, -RudderMaxAngle * vehicle.SteerInput, dt * 5f);
        // This loop runs from the end and stops at the first propeller-type device, while the
        // propeller loop below runs from the start and stops at the first non-propeller. Together
        // they reach every device only if all propellers come first in the array.
        for (int i = WaterDevices.Length - 1; i >= 0; i--)
        {
            Floatable.WaterDevice wd = WaterDevices[i];
            if (wd.DeviceType < Floatable.WaterDeviceType.Propeller)    // from Propeller on, devices are props
            {
                if (!wd.Deactivated)
                    wd.Trans.localEulerAngles = new Vector3(0f, crtRudderAngle, 0f);
            }
            else
                break;
        }

        if (newInWater)
        {
            // increases with no. of revolutions and velocity
            float invRadMulNoRev = Mathf.Max(radiusApplyForce * Mathf.Abs(ownRigid.angularVelocity.y), Mathf.Abs(vehicle.FwdAndBackSpeed));
            // Angular drag rises with yaw rate × radius or forward speed, whichever is larger. For
            // example, with r = 2, ω = 0.5 and a speed of 3, it is 3 × 0.2 = 0.6 unless the
            // original drag is higher.
            ownRigid.angularDrag = Mathf.Max(originalAngularDrag, invRadMulNoRev * ViscousEffect);

            if (vehicle.CrtEngineState == VehiclePhysics.EngineState.ON)
            {
                float thrIn = vehicle.ThrottleInput;
                if (thrIn > 0f)
                {
                    float rotAngSpeed = Mathf.Lerp(PropMinRPM, PropMaxRPM, thrIn) * (6f) * dt;      // 6 = RPM * 6 <=> DEG_PER_SEC = RPM * 360 / 60 <=> DEG_PER_SEC = RPM * 6
                    float reverseforward = 1f;
                    if (vehicle.Reverse)
                    {
                        reverseforward = -1f;
                        // Reverse thrust pushes backward at half strength.
                        thrIn *= -0.5f;
                    }

                    Vector3 worldThruster = transform.TransformPoint(ThrusterLocalPos);
                    // The thrust direction turns with the rudder, and the force is applied
                    // off-centre at the thruster so that the hull yaws.
                    Vector3 thrustDir = Quaternion.AngleAxis(crtRudderAngle, transform.up) * vehicle.Forward;
                    ownRigid.AddForceAtPosition(thrustDir * vehicle.MaxAcceleration * thrIn * propulsionSum * propulsionCoef, worldThruster, ForceMode.Acceleration);

                    foreach (Floatable.WaterDevice wd in WaterDevices)
                    {
                        if (wd.DeviceType == Floatable.WaterDeviceType.Propeller)
                        {
                            if (!wd.Deactivated)
                            {
                                // wd.Param scales and signs the spin axis of each propeller, and
                                // reverseforward flips it when reversing.
                                Vector3 axis = reverseforward * wd.Param * Vector3.back;
                                wd.Trans.Rotate(axis, rotAngSpeed, Space.Self);
                            }
                        }
                        else
                            break;
                    }
                }
            }

            if (timerChecks <= 0f)
            {
                if (vehicle.CrtEngineState == VehiclePhysics.EngineState.ON)
                {
                    if (transform.position.y < crtWaterY - DepthStopEngine)
                    {
                        // The engine becomes DEFECTIVE only after two consecutive checks find the
                        // hull below the stop depth. One check at a safe depth clears the warning.
                        if (!dangerEngineStop)
                            dangerEngineStop = true;
                        else
                            vehicle.CrtEngineState = VehiclePhysics.EngineState.DEFECTIVE;
                    }
                    else
                        dangerEngineStop = false;
                }

                SinkWhenFloodDoorsOpen();

                timerChecks = TimeCheck;
            }
            else
                timerChecks -= dt;
        }
    }

    private void ExecuteInWaterAnimation(float sign)
    {
        if (animState == null)
            return;

        // The current time is kept while the speed sign changes, so the animation turns around
        // mid-clip.
        float animTime = animState.time;
        animState.speed = sign;
        animState.time = animTime;

        // Reversing from the start (time 0) jumps to the clip's end so that it can play backward.
        if (sign < 0f && animTime == 0f)
            animState.time = animState.length;

        GetComponent<Animation>().Play(AnimEnterWaterClipName);
    }

    public override void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        base.OnApplyDamageEffect(dmgData);

        foreach (Floatable.WaterDevice wd in WaterDevices)
        {
            // Already deactivated devices are skipped, so each device's Fraction is subtracted at
            // most once.
            if (wd.Deactivated)
                continue;

            Transform trans = wd.Trans;
            // A device counts as wrecked when it or its parent has been moved to the wrecks layer.
            if (trans.gameObject.layer == Useful.WrecksLayer || trans.parent.gameObject.layer == Useful.WrecksLayer)
            {
                float fraction = wd.Fraction;

                if (wd.DeviceType == Floatable.WaterDeviceType.Propeller)
                    propulsionSum -= fraction;
                else if (wd.DeviceType == Floatable.WaterDeviceType.BowFlap)
                    propulsionCoef -= fraction;
                else
                    RudderMaxAngle -= fraction;

                wd.Deactivated = true;
            }
        }
    }
}
