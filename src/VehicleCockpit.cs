/*
 * Each frame, while the cockpit object is active, this reads the vehicle's steering angle, pedal
 * inputs, speed, engine state and RPM, and the fuel level, and turns them into local rotations of
 * the wheel, pedals, levers and gauge needles. ExplicitInit must run before Update, since it sets
 * the vehicle reference and the cached reciprocals. Pedals, levers and the RPM needle ease toward
 * their targets at capped angular speeds, while the speed and fuel needles jump straight to
 * theirs.
 */
using UnityEngine;

public class VehicleCockpit : Cockpit
{
    #region SERIALIZED FIELDS

    [Space(8)]
    public Transform SteeringWheel;
    public float SteerMaxTurnAngle = 175;         // degrees
    public Useful.ElemName SteerAxis = Useful.ElemName.Y;

    [Space(8)]
    public Transform ThrottlePedal;
    public float PedalsMaxPressedAng = -20;         // degrees
    public float PedalsMaxAngSpeed = 60;         // degrees/sec
    public Transform BrakesPedal;

    [Space(5)]
    public Transform GearShifterLever;
    public float GearShifterParkAngle = 20;
    public float GearShifterAngInc = 13.333f;

    [Space(5)]
    public Transform HandBrakeLever;
    public float HandBrakeOFFAngle = 90;
    public float HandBrakeONAngle = 45;

    [Space(5)]
    public float LeversAngSpeed = 90;            // degrees/sec

    [Space(5)]
    public Transform RPMNeedle;
    public float RPMNeedleZeroAng = -144;        // degrees
    public float RPMNeedleFullAng = 144;         // degrees
    public float RPMFullVal = 4000;              // rpm

    [Space(5)]
    public Transform SpeedNeedle;
    public float SpeedNeedleZeroAng = -144;      // degrees
    public float SpeedNeedleFullAng = 144;       // degrees
    public float SpeedFullVal = 160;             // km/hour

    [Space(5)]
    public Transform FuelNeedle;
    public float FuelZeroAng = -72;              // degrees
    public float FuelFullAng = 72;               // degrees

    #endregion

    #region FIELDS

    VehiclePhysics vehicle;
    float rpmFullValInv;
    float speedFullValInv;

    #endregion

    public override void ExplicitInit()
    {
        base.ExplicitInit();
        vehicle = physSystem as VehiclePhysics;
        // Reciprocals let Update multiply instead of divide; Lerp clamps its factor, so readings
        // above full scale pin the needle at the full angle.
        rpmFullValInv = 1f / RPMFullVal;
        speedFullValInv = 1f / SpeedFullVal;
    }

    protected override void Update()
    {
        // While hidden, nothing moves; parts keep their last poses and resume easing from there.
        if (CockpitTransform.gameObject.activeSelf == false) return;

        #region SHARED VARS

        float dt = Time.deltaTime;
        // Shared per-frame step for the levers; the hand brake and RPM needle use twice this.
        float moveQuant = LeversAngSpeed * dt;
        float absSpeedM = vehicle.CrtAbsSpeedFromWheels;

        #endregion

        #region STEERING WHEEL

        // Maps the vehicle steer range onto the wheel's range, e.g. MaxSteerAngle 35 and
        // CrtSteerAngle 17.5 give 0.75, then 87.5 degrees with the default 175.
        float crtTurnNorm = Mathf.InverseLerp(-vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle);
        float crtTurnAng = Mathf.Lerp(-SteerMaxTurnAngle, SteerMaxTurnAngle, crtTurnNorm);
        // rotate the wheel around the Y axis of its local space
        SteeringWheel.localEulerAngles = new Vector3(0, crtTurnAng, 0);

        #endregion

        #region PEDALS

        // --- ACCELERATION/BRAKING
        float throttle = vehicle.ThrottleInput;
        // Target is throttle times the pressed angle, e.g. 0.5 gives -10 degrees, reached at most
        // 60 degrees per second; MoveTowardsAngle copes with localEulerAngles reading -10 as 350.
        Useful.ChangeTransformLocalEulers(
            ThrottlePedal, Useful.ElemName.X,
            Mathf.MoveTowardsAngle(ThrottlePedal.localEulerAngles.x, throttle * PedalsMaxPressedAng, PedalsMaxAngSpeed * dt)
        );

        float braking = vehicle.BrakesInput;
        Useful.ChangeTransformLocalEulers(
           BrakesPedal, Useful.ElemName.X,
           Mathf.MoveTowardsAngle(BrakesPedal.localEulerAngles.x, braking * PedalsMaxPressedAng, PedalsMaxAngSpeed * dt)
        );

        #endregion

        #region GEAR SHIFTER

        // The shifter is optional; pedals, wheel and needles have no null check and must be
        // assigned.
        if (GearShifterLever != null)
        {
            float toAng;

            // special case: throttle+brake both pressed
            if (throttle > 0 && braking > 0)
            {
                // Pressing both pedals shows the same pose as coasting forward.
                toAng = GearShifterParkAngle - 2 * GearShifterAngInc;
            }
            else if (vehicle.Reverse == false)
            {
                // With the defaults (park 20, step 13.333) the targets are park 20, reverse about
                // 6.7, coasting about -6.7, driving -20.
                if (absSpeedM < 0.01f)
                {
                    toAng = GearShifterParkAngle;
                }
                else if (throttle == 0)
                {
                    toAng = GearShifterParkAngle - 2 * GearShifterAngInc;
                }
                else
                {
                    toAng = GearShifterParkAngle - 3 * GearShifterAngInc;
                }
            }
            else // reverse
            {
                toAng = GearShifterParkAngle - GearShifterAngInc;
            }

            Useful.ChangeTransformLocalEulers(
                GearShifterLever, Useful.ElemName.X,
                Mathf.MoveTowardsAngle(GearShifterLever.localEulerAngles.x, toAng, moveQuant)
            );
        }

        #endregion

        #region HAND BRAKE

        if (HandBrakeLever != null)
        {
            float toAng;

            // The hand brake shows engaged only when the vehicle is nearly still and the engine is
            // not ON.
            if (absSpeedM < 0.01f && vehicle.CrtEngineState != VehiclePhysics.EngineState.ON)
            {
                toAng = HandBrakeONAngle;
            }
            else
            {
                toAng = HandBrakeOFFAngle;
            }
            Useful.ChangeTransformLocalEulers(
                HandBrakeLever, Useful.ElemName.X,
                Mathf.MoveTowardsAngle(HandBrakeLever.localEulerAngles.x, toAng, moveQuant * 2)
            );
        }

        #endregion

        #region RPM INDICATOR

        // E.g. 2000 rpm with full scale 4000 gives 0.5, so the needle aims at 0 degrees between
        // -144 and 144.
        float crtAngle = Mathf.Lerp(RPMNeedleZeroAng, RPMNeedleFullAng, vehicle.CrtEngineRPM * rpmFullValInv);
        crtAngle = Mathf.MoveTowardsAngle(RPMNeedle.localEulerAngles.y, crtAngle, moveQuant * 2);
        RPMNeedle.localEulerAngles = new Vector3(0, crtAngle, 0);

        #endregion

        #region SPEED INDICATOR

        // Speed is scaled by Useful.MStoKMH to match SpeedFullVal; this needle is not eased.
        crtAngle = Mathf.Lerp(SpeedNeedleZeroAng, SpeedNeedleFullAng, absSpeedM * Useful.MStoKMH * speedFullValInv);
        SpeedNeedle.localEulerAngles = new Vector3(0, crtAngle, 0);

        #endregion

        #region FUEL INDICATOR

        // The fuel level comes from the base class's fuelSystem as a 0 to 1 fraction.
        crtAngle = Mathf.Lerp(FuelZeroAng, FuelFullAng, fuelSystem.CrtQuantityNormalized);
        FuelNeedle.localEulerAngles = new Vector3(0, crtAngle, 0);

        #endregion
    }
}
