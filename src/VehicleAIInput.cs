/*
 * Drives a VehiclePhysics along a path as an AI. Each physics step it asks a ChasePoint for a
 * target ahead of the path pivot and turns the angle to that target into steering. It limits speed
 * by the braking distance, the steering angle and the wanted speeds, then converts the speed error
 * into throttle or brakes. Awake converts the tuning tables from km/h and builds the ChasePoint,
 * so that must happen before any path is set. OnForwardReverse switches between the forward and
 * reverse pivots.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleAIInput : MonoBehaviour
{
    [Space(5)]
    [Range(0.4f, 1f)]
    public float InReverseCentrifugalReduction = 0.65f;

    public Transform PathPivotForward;
    public Transform PathPivotReverse;
    [Space(5)]
    public Vector2[] SpeedDecel;
    [Space(5)]
    public Vector3[] TurnRadSpeedDist;

    [Space(5)]
    [Range(1f, 3f)]
    public float MinDistThreshold = 1.2f;

    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;

    [Space(5)]
    public bool DebugShowChasePoint;

    private VehiclePhysics vehiclePhys;
    private ChasePoint chasePoint;
    private float minDistAhead;
    private int forwardReverse;

    private Transform debugChasePoint;

    void Awake()
    {
        vehiclePhys = GetComponent<VehiclePhysics>();

        // Only the X (speed) column is converted, and the deceleration values stay as given.
        for (int i = SpeedDecel.Length - 1; i >= 0; i--)
        {
            Vector2 sd = SpeedDecel[i];
            sd.x *= Useful.KMHtoMS;
            SpeedDecel[i] = sd;
        }

        Vector3 set = TurnRadSpeedDist[0];
        set.y *= Useful.KMHtoMS;
        float crtSpeed = set.y;
        minDistAhead = set.z;
        TurnRadSpeedDist[0] = set;

        for (int i = TurnRadSpeedDist.Length - 1; i > 0; i--)
        {
            float r = TurnRadSpeedDist[i].x;
            float s = TurnRadSpeedDist[i].y * Useful.KMHtoMS;
            // Speeds below row 0 are raised to at least the curve speed √(r × limit). For example,
            // r = 50 with a limit of 2 gives 10 m/s.
            if (s < crtSpeed)
                s = Mathf.Max(crtSpeed, Mathf.Sqrt(r * vehiclePhys.LimitCentrifugalAcceleration));

            float d = TurnRadSpeedDist[i].z;
            // Distances below the minimum are raised to the braking distance s² ÷ (−2 × decel).
            // For example, at 10 m/s with decel −5 this gives 10 m.
            if (d < minDistAhead)
                d = Mathf.Max(minDistAhead, s * s / (-2f * Useful.GetOutputFromGraph(s, SpeedDecel)));

            TurnRadSpeedDist[i] = new Vector3(r, s, d);
        }

        forwardReverse = 1;

        chasePoint = new ChasePoint(Path.AgentType.Vehicle, gameObject, PathPivotForward, TurnRadSpeedDist, MinDistThreshold, Route);
    }

    private void Start()
    {
        if (DebugShowChasePoint)
        {
            GameObject goChasePoint = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider collider = goChasePoint.GetComponent<Collider>();
            DestroyImmediate(collider);

            debugChasePoint = goChasePoint.transform;
            debugChasePoint.localScale = Vector3.one * 2f;
        }
    }

    private void OnDestroy()
    {
        if (debugChasePoint != null)
            Destroy(debugChasePoint.gameObject);
    }

    public void SetNewPath(int newPathId)
    {
        chasePoint.PathById = newPathId;
    }

    public void SetNewPath(Path path)
    {
        chasePoint.Path = path;
    }

    public void ResetRouteAndPath()
    {
        chasePoint.ResetRouteAndPath(Route);
    }

    public void SetRouteEventsReceiver(GameObject receiver)
    {
        chasePoint.Receiver = receiver;
    }

    public void ResumeAfterWait()
    {
        chasePoint.WaitingTime = 1e-5f;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        // A zero timestep would divide badly later in the step and means the game is paused.
        if (dt <= 0f)
            return;

        // ok, here we go: the actual driving stuff :)
        if (chasePoint.Path != null)
        {
            if (vehiclePhys.CrtEngineState == VehiclePhysics.EngineState.OFF)
                vehiclePhys.CrtEngineState = VehiclePhysics.EngineState.ON;

            float fwdAndBackSpeed = Mathf.Abs(vehiclePhys.FwdAndBackSpeed);
            float speedDecel = Useful.GetOutputFromGraph(fwdAndBackSpeed, SpeedDecel);
            // In reverse, the centrifugal limit passed to ChasePoint is scaled down by
            // InReverseCentrifugalReduction.
            float inReverseCoef = forwardReverse <= 0 ? InReverseCentrifugalReduction : 1f;
            Vector3 posTarget = chasePoint.Update(dt, fwdAndBackSpeed, speedDecel, inReverseCoef);

            Vector3 planarFwd = Useful.GetPlanarVector(transform.forward * forwardReverse, true);

            // using wanted point calculate steering
            float steerDir, magnit, dirAngle;
            ComputeSteerParams(posTarget, planarFwd, out steerDir, out magnit, out dirAngle);

            // using steering and wanted point calculate speed then set throttle / brakes
            float throttle, brakes;
            // Full steering (magnit 1) halves the speed allowed in the throttle calculation.
            float velAlignmentFactor = 1f - 0.5f * magnit;
            ComputeThrottleBrakes(fwdAndBackSpeed, speedDecel, velAlignmentFactor, dirAngle, out throttle, out brakes);

            vehiclePhys.Move(dt, steerDir, throttle, brakes);

            // Fed back to the ChasePoint for its next Update, and cut more sharply than the
            // throttle factor, down to 0.2 at full steering.
            chasePoint.VelAlignmentFactor = 1f - 0.8f * magnit;

            DebugUpdate(posTarget);
        }
        else
            vehiclePhys.Move(dt, 0f, 0f, 1f);
    }

    private void ComputeSteerParams(Vector3 posTarget, Vector3 planarFwd, out float directionSteer, out float magnitudeSteer, out float directionAngle)
    {
        Vector3 steerHelper = posTarget - (forwardReverse <= 0 ? PathPivotReverse.position : PathPivotForward.position);

        // Targets within this threshold (compared with the squared offset) give zero steering.
        if (steerHelper.sqrMagnitude > MinDistThreshold)
        {
            // test direction:
            Vector3 destDir = Useful.GetPlanarVector(steerHelper, true);

            directionSteer = Vector3.Cross(planarFwd, destDir).y < 0f ? -1f : +1f;
            directionAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(planarFwd, destDir), -1f, 1f));

            // test magnitude:
            magnitudeSteer = Mathf.Min(2f * directionAngle / Mathf.PI, 1f);

            // Multiplying by forwardReverse flips the steering direction when reversing.
            directionSteer *= magnitudeSteer * forwardReverse;
        }
        else
            directionSteer = magnitudeSteer = directionAngle = 0f;
    }

    private void ComputeThrottleBrakes(float speedAbs, float deceleration, float velAlignmentFactor, 
        float directionAngle, out float throttle, out float brakes)
    {
        float distAhead = chasePoint.CurrentDistance;

        // safety factor for distance
        float futureWantedSpeed = chasePoint.FutureWantedSpeed * velAlignmentFactor;
        // The vehicle stops outright when the next wanted speed is about zero and the target is
        // close, or slightly farther but at or behind 90°.
        if (futureWantedSpeed <= 0.01f && (distAhead < MinDistThreshold || (distAhead < 2f * MinDistThreshold && directionAngle >= Mathf.PI / 2f)))
        {
            throttle = 0f;
            brakes = 1f;
        }
        else
        {
            float safeDeceleration = deceleration * 0.8f;
            // This is the highest current speed that can still brake to the future speed over
            // distAhead using 80% of the deceleration. For example, a future speed of 0, 10 m and
            // decel −5 give √80 ≈ 8.94 m/s.
            float desiredSpeed1 = Mathf.Sqrt(futureWantedSpeed * futureWantedSpeed - 2f * distAhead * safeDeceleration);

            float desiredSpeed2 = vehiclePhys.GetSpeedLimitForSteer(directionAngle);
            float desiredSpeed3 = Mathf.Min(desiredSpeed2, chasePoint.CurrentWantedSpeed * velAlignmentFactor);
            float desiredSpeed = desiredSpeed1 < desiredSpeed3 ? desiredSpeed1 : desiredSpeed3;

            // Brakes scale at 0.8 per m/s of excess speed. For example, 10 against 8.94 gives
            // 0.85. Throttle scales at 1.5 per m/s of shortfall, capped at 1.
            if (speedAbs >= desiredSpeed)
            {
                throttle = 0f;
                brakes = Mathf.Min(1f, (speedAbs - desiredSpeed) * 0.8f);
            }
            else
            {
                // The throttle sign follows forwardReverse, so reverse gets negative throttle.
                throttle = Mathf.Min(1f, (desiredSpeed - speedAbs) * 1.5f) * forwardReverse;
                brakes = 0f;
            }
        }
    }

    public void OnForwardReverse(int val)
    {
        forwardReverse = val;
        chasePoint.ResetPathPivot(val <= 0 ? PathPivotReverse : PathPivotForward);
    }

    private void DebugUpdate(Vector3 posTarget)
    {
        if (DebugShowChasePoint)
            debugChasePoint.position = posTarget;
    }
}
