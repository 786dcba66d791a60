/*
 * Flies an aircraft on its own by turning a chase point that moves along a path into roll, pitch,
 * yaw, throttle, brake, gear and reverser commands for AircraftPhysics. On each FixedUpdate with
 * the AI active and a path set, ExecutePathFollowing advances the ChasePoint, builds a close and a
 * far aim vector, derives the control inputs, applies them through Move, then probes the terrain
 * ahead and may rebuild the path. Every generated transit path (heading, go-to, checkpoint,
 * landing approach, loiter, orbit) uses the single id 8000 plus MissionObjectUniqueId, so building
 * one first destroys the previous one. destTransitPath remembers the current destination so that
 * deviations and resume events can rebuild the intended path. ExplicitInit has to run before the
 * ChasePoint is built, because it converts the inspector graphs in place to metres per second.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AircraftPhysics))]
public class AircraftAIInput : ExplicitInitBehaviour
{
    /// <summary>
    /// Takes the place of FlatDotLimit while landing. It is compared with the absolute sideways
    /// alignment of the goal, so a larger value makes the wings-level landing branch apply to
    /// larger lateral corrections.
    /// </summary>
    private const float FlatDotLimitLanding = 0.34f; // 70 degrees cone
    /// <summary>
    /// Added to 8000 to form the id of this aircraft's generated path. DestroyTransitPath removes
    /// whatever path carries that id, so two aircraft sharing a value would remove each other's
    /// paths.
    /// </summary>
    [HideInInspector] public int MissionObjectUniqueId;

    /// <summary>
    /// Passed to the ChasePoint. It also sets the full-stop distance on the ground (below it, or
    /// below twice it when the target is behind) and the minimum squared aim distance for ground
    /// steering.
    /// </summary>
    [Space(5)]
    [Range(1.0f, 3.0f)]
    public float MinDistThreshold = 1.2f;
    /// <summary>
    /// Entered in km/h and converted to m/s by ExplicitInit. Together with the flight limit, it
    /// picks which acceleration rebuilds the speed of a low-speed turn-radius entry.
    /// </summary>
    public float SpeedGroundCentrifugalAccLimit = 80.0f;
    public float SpeedFlightCentrifugalAccLimit = 180.0f;

    /// <summary>
    /// Point on the aircraft from which paths start and aiming is measured. Its local height also
    /// sets APOffsetAltitude.
    /// </summary>
    [Space(5)]
    public Transform PathPivot;
    /// <summary>
    /// Speed (x) to deceleration (y) graph. x is converted from km/h to m/s in ExplicitInit. The
    /// stop-distance formulas only give positive results when y is negative.
    /// </summary>
    [Space(5)]
    public Vector2[] SpeedDecel;
    /// <summary>
    /// Each entry holds a turn radius (x), a speed (y, km/h before init) and a distance for a true
    /// stop (z). Entry 0 supplies the lowest speed and minDistAhead. ExplicitInit repairs the other
    /// entries, and the result is handed to the ChasePoint.
    /// </summary>
    [Space(5)]
    public Vector3[] TurnRadSpeedDist;
    /// <summary>
    /// Height added to the close aim point during a high-G maneuver, so the aircraft aims above the
    /// path.
    /// </summary>
    public float UpOffsetHighGManeuver;
    [Space(5)]
    public float DeviationClose = 12.0f;
    public float DeviationFar = 80.0f;
    /// <summary>
    /// Multiplier range for the aim offset, picked by how fast the deviation is shrinking: no
    /// closing rate uses the minimum, a closing rate of 1 m/s or more uses the maximum.
    /// </summary>
    public float DeviationFactorMin = 0.2f;
    public float DeviationFactorMax = 1.05f;
    /// <summary>
    /// When the agent counts as inside the path, this lets the aim offset go negative, down to
    /// minus this value at far deviation.
    /// </summary>
    [Range(0, 1)]
    public float DeviationAllowNegative = 0.5f;
    /// <summary>
    /// Scales the lateral crosswind correction of the aim point during landing.
    /// </summary>
    public float DeviationWindFactor = 3.0f;
    /// <summary>
    /// AimDistAheadMin is the least look-ahead of the close aim point. Med sets the far aim point,
    /// and Max ends the node scan in a high-G maneuver.
    /// </summary>
    public float AimDistAheadMin = 150.0f;
    public float AimDistAheadMed = 300.0f;
    public float AimDistAheadMax = 500.0f;

    /// <summary>
    /// The roll limits below are given in degrees and converted to radians in ExplicitInit, before
    /// they are compared with radian angles in ComputeYawPitchRollGear.
    /// </summary>
    [Space(5)]
    public float FlatRollMinAngle = 15.0f;
    public float FlatRollMaxAngle = 150.0f;
    /// <summary>
    /// Minimum absolute sideways alignment for rolling when the aircraft is nearly wings level and
    /// not landing. Below it the aircraft counts as out of roll limits.
    /// </summary>
    public float FlatDotLimit = 0.10f;
    /// <summary>
    /// Gain from sideways alignment to yaw in the wings-level landing branch.
    /// </summary>
    public float FlatYawFactor = 3.0f;

    [Space(5)]
    public float RollThresholdMaxAngle = 85.0f;
    public float RollAngleHighGManeuver = 30.0f;
    /// <summary>
    /// Scales the roll target from 40 to 80 degrees. At exactly 1, while Flying with no segment
    /// speed limit, the throttle is held full.
    /// </summary>
    [Range(0, 1)]
    public float Aggressivity = 0.9f;
    /// <summary>
    /// Multiplied by Useful.Gravity to give the largest centripetal acceleration used when
    /// ExplicitInit rebuilds turn speeds.
    /// </summary>
    public float FlightCentrifugalGLimit = 4.0f;

    /// <summary>
    /// APSlopeCoef is the normal climb or descent slope factor for generated paths.
    /// GetUsableSlopeCoef blends toward APSafeSlopeCoef when climbing slowly, and APSafeSlopeCoef
    /// also sets the climb-stall test.
    /// </summary>
    public float APSlopeCoef = 1.0f;
    public float APSafeSlopeCoef = 0.6f;
    /// <summary>
    /// Base turn radius. Heading paths use twice this value, go-to paths use one to two times it,
    /// and collision deviations shrink it down to 40 percent.
    /// </summary>
    public float APTurnRadius = 400.0f;
    /// <summary>
    /// Length of the extra segment appended by AddResumePathExtension.
    /// </summary>
    public float APExtensionLen = 600.0f;
    /// <summary>
    /// Half the downward offset of PathPivot, rounded up. For example, a pivot local y of -3 gives
    /// ceil(1.5) = 2.
    /// </summary>
    public float APOffsetAltitude { get; private set; }
    /// <summary>
    /// Turn radius for deviation paths, set by AvoidCollisionsAndStalls.
    /// </summary>
    [HideInInspector] public float APTempTurnRadius;
    /// <summary>
    /// Target speed in m/s. APTempSpeed is the working value that collisions may change and that
    /// FixedUpdate ramps back up toward APSpeed.
    /// </summary>
    [HideInInspector] public float APSpeed;
    [HideInInspector] public float APTempSpeed;
    /// <summary>
    /// Target altitude above Useful.UseOriginY. The Temp variant is the altitude used for collision
    /// deviations.
    /// </summary>
    [HideInInspector] public float APAltitude;
    [HideInInspector] public float APTempAltitude;
    /// <summary>
    /// Target heading for parametric paths. The Temp variant holds the deviation heading set by
    /// collision avoidance.
    /// </summary>
    [HideInInspector] public float APHeading;
    [HideInInspector] public float APTempHeading;

    [Space(5)]
    public List<ChasePoint.RoutePoint> Route; // must serialize

    /// <summary>
    /// Any nonzero value, in degrees, replaces the computed roll target in flight.
    /// </summary>
    public float ForceRollAngle; // only for dbg
    
    [Space(5)]
    public bool ExclusiveWhenActive; // if True, another AI cannot override me while I'm active (with exceptions)
    
    [Space(5)]
    [Range(-1, 1)] public int DebugShowChasePoint;

    /// <summary>
    /// Setting this also toggles the physics speed-based steer limit: it is off while the AI steers
    /// and back on when it releases control.
    /// </summary>
    public virtual bool Active
    {
        get
        {
            return active;
        }
        set
        {
            active = value;
            aircraftPhys.LimitSteerAngleWithSpeed = !value;

            // On activation the span of tracked segments is reset, so following restarts from the
            // current path state.
            if (value)
            {
                aircraftPhys.ChangeFlapsToAuto(false);
                if (chasePoint != null) chasePoint.ResetSegmentsSpan(true);
            }
            else
            {
                // Turning off the autopilot defers removal of the path to the next FixedUpdate
                // through toRemovePath instead of destroying it here.
                if (AutoPilotMode)
                {
                    AutoPilotMode = false;
                    toRemovePath = true;
                }

                // canAutoReturn uses three states: 0 means disabled, 1 means pending and 2 means
                // the auto-return landing is running.
                if (canAutoReturn == 2) canAutoReturn = 1; // set to pending back to normal state
                crtIntention = Intention.Undefined;
            }
        }
    }
    /// <summary>
    /// Has a side effect: whenever it returns true it also clears ExclusiveWhenActive, so later
    /// checks stay overridable.
    /// </summary>
    public bool CanOverrideNow
    {
        get
        {
            if (!active || !ExclusiveWhenActive || ReachedFullStop)
            {
                ExclusiveWhenActive = false;
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// True only when the chase point reports a full stop, the speed is under 0.1 and the throttle
    /// is essentially zero. It reads chasePoint, which exists only after Awake.
    /// </summary>
    public bool ReachedFullStop
    {
        get
        {
            return chasePoint.ReachingFullStop && aircraftPhys.Velo < 0.1f && aircraftPhys.Throttle < 0.001f;
        }
    }
    public AircraftPhysics Aircraft
    {
        get
        {
            return aircraftPhys;
        }
    }

    public bool AutoPilotMode { get; set; }
    /// <summary>
    /// False while an auto-return landing runs (state 2), even though AutoPilotMode stays set.
    /// </summary>
    public bool AutoPilotModeInUse
    {
        get
        {
            return AutoPilotMode && canAutoReturn < 2;
        }
    }
    public bool CanAutoReturn
    {
        get
        {
            return canAutoReturn > 0;
        }
        // Setting it always restarts at the pending state 1 and never directly at the running
        // state 2.
        set
        {
            canAutoReturn = (!value) ? 0 : 1; // always set to start pending
        }
    }

    /// <summary>
    /// The three path kinds share the generated-path id range and are told apart by
    /// destTransitPath. Checkpoint paths have DataBool set, landing paths have a Segment, and
    /// loiter paths have neither. A runway checkpoint stores both a segment and DataBool, so it
    /// counts as checkpoint and landing at once.
    /// </summary>
    public bool IsCheckpointPath
    {
        get
        {
            return (chasePoint.PathById >= 8000) && (destTransitPath != null) && destTransitPath.DataBool;
        }
    }
    public bool IsLandingPath
    {
        get
        {
            return (chasePoint.PathById >= 8000) && (destTransitPath != null) && (destTransitPath.Segment != null);
        }
    }
    public bool IsLoiterPath
    {
        get
        {
            return (chasePoint.PathById >= 8000) && (destTransitPath != null) && (destTransitPath.Segment == null) && (!destTransitPath.DataBool);
        }
    }

    public virtual bool APSpeedActiveInUI
    {
        get
        {
            return true; // force,dev-stuff
        }
    }
    
    /// <summary>
    /// Pitch angle for flight without a path, converted from degrees to radians.
    /// </summary>
    protected float FlatPitchRadians
    {
        get
        {
            return aircraftPhys.PitchAngleInFlightOffset * Mathf.Deg2Rad;
        }
    }

    public override void ExplicitInit()
    {
        // The early return keeps the in-place unit conversions below from being applied a second
        // time to the same arrays.
        if (initialized) return;

        // cache
        aircraftPhys = GetComponent<AircraftPhysics>();

        int i;

        // turn kmh to ms
        for (i = SpeedDecel.Length - 1; i >= 0; --i)
        {
            // 5/18 converts km/h to m/s, for example 180 km/h becomes 50 m/s.
            Vector2 sd = SpeedDecel[i];
            sd.x *= 5.0f / 18.0f;
            SpeedDecel[i] = sd;
        }
        SpeedGroundCentrifugalAccLimit *= 5.0f / 18.0f;
        SpeedFlightCentrifugalAccLimit *= 5.0f / 18.0f;

        // predefined limits
        float flightVMin = 3.0f;
        // The three values act as centripetal accelerations in v = sqrt(r * a). For a 300 m radius
        // they give speeds of 30 m/s (flightVMin), about 42.4 m/s (groundVMin) and sqrt(300 *
        // groundVMax).
        float groundVMin = flightVMin * 2.0f;
        float groundVMax = Useful.Gravity * FlightCentrifugalGLimit;

        // Entry 0 is only converted to m/s. Its speed becomes the floor for the others, and its
        // stop distance becomes minDistAhead.
        Vector3 t = TurnRadSpeedDist[0];
        t.y *= 5.0f / 18.0f;
        float lowestSpeed = t.y;
        minDistAhead = t.z;
        TurnRadSpeedDist[0] = t;

        // compute the others
        for (i = TurnRadSpeedDist.Length - 1; i > 0; --i)
        {
            // The loop runs from the last entry down to 1. Entry 0 was handled above and is not
            // recomputed.
            float radiusTR = TurnRadSpeedDist[i].x;

            // turn kmh to ms
            float speedTR = TurnRadSpeedDist[i].y * 5.0f / 18.0f; 

            // if lower than the lowest speed, recompute graph speed for this turn radius
            if (speedTR < lowestSpeed)
            {
                // A speed below the floor is rebuilt from the largest acceleration first. If that
                // speed is under the flight limit, a smaller acceleration is used, and if it is
                // still under the ground limit, the smallest one is used, never going below
                // lowestSpeed.
                speedTR = Mathf.Sqrt(radiusTR * groundVMax);

                if (speedTR < SpeedFlightCentrifugalAccLimit)
                    speedTR = Mathf.Sqrt(radiusTR * groundVMin);

                if (speedTR < SpeedGroundCentrifugalAccLimit)
                    speedTR = Mathf.Max(lowestSpeed, Mathf.Sqrt(radiusTR * flightVMin));
            }

            float distForTrueStop = TurnRadSpeedDist[i].z;

            // A stop distance shorter than minDistAhead is rebuilt as v^2 / (-2a) from the
            // deceleration graph. For example, 50 m/s with a = -5 gives 2500 / 10 = 250 m, and the
            // result never drops below minDistAhead.
            if (distForTrueStop < minDistAhead)
            {
                distForTrueStop = Mathf.Max
                (
                    minDistAhead,
                    speedTR * speedTR / (-2.0f * Useful.GetOutputFromGraph(speedTR, SpeedDecel))
                );
            }

            TurnRadSpeedDist[i] = new Vector3(radiusTR, speedTR, distForTrueStop);
        }

        // AP params
        FlatRollMinAngle *= Mathf.Deg2Rad;
        // Converted once here, because every later comparison uses radian angles.
        FlatRollMaxAngle *= Mathf.Deg2Rad;
        RollThresholdMaxAngle *= Mathf.Deg2Rad;
        RollAngleHighGManeuver *= Mathf.Deg2Rad;

        crtIntention = Intention.Undefined;
        // Starts very high, so the speed target caps nothing until a path build sets it from
        // APSpeed.
        APTempSpeed = 100000.0f;
        APOffsetAltitude = Mathf.Ceil(-PathPivot.localPosition.y * 0.5f); // even altitude numbers are prettier

        initialized = true;
    }

    private void Awake()
    {
        ExplicitInit();

        // Built after ExplicitInit so that it receives the already converted TurnRadSpeedDist
        // table.
        chasePoint = new ChasePoint(Path.AgentType.Aircraft, gameObject, PathPivot, TurnRadSpeedDist, MinDistThreshold, Route);
    }
    private void Start()
    {
        // An intention set before Start is kept. Otherwise, an aircraft within 2 units of the
        // ground starts in Landing and any other one in Flying.
        if (crtIntention == Intention.Undefined)
        {
            aircraftPhys.CalculateAltitudeAndGroundDist();
            crtIntention = (aircraftPhys.GroundDist < 2.0f) ? Intention.Landing : Intention.Flying;
        }

        // debug visuals
        if (DebugShowChasePoint != 0)
        {
            // The marker spheres have their colliders removed at once so they don't touch physics
            // or the raycasts used for collision avoidance.
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider coll = go.GetComponent<Collider>();
            DestroyImmediate(coll);
            debugChasePoint = go.transform;
            debugChasePoint.localScale = 4.0f * Vector3.one;

            go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            coll = go.GetComponent<Collider>();
            DestroyImmediate(coll);
            debugChasePointFar = go.transform;
            debugChasePointFar.localScale = 8.0f * Vector3.one;

            // Optional container whose children show the tracked path segments in DebugUpdate.
            debugLinesParent = Useful.UseWorldContainer.transform.Find("TestingAI");
        }
    }

    private void OnDestroy()
    {
        // Removes this aircraft's generated path from the paths manager, so it does not outlive
        // the object.
        DestroyTransitPath(false);

        if (debugChasePoint != null) Destroy(debugChasePoint.gameObject);
        if (debugChasePointFar != null) Destroy(debugChasePointFar.gameObject);
    }

    private void OnForwardReverse(int val)
    {
    }
    private void OnStartTakeOff()
    {
        crtIntention = Intention.TakeOff;
    }
    private void OnStartLanding()
    {
        crtIntention = Intention.Landing;
    }
    private void OnRemovePath()
    {
        toRemovePath = true;
    }
    private void OnExtendPath()
    {
        // Resetting the checked distance makes the next AvoidCollisionsAndStalls run a fresh probe
        // along the extended path.
        distCheckedForCollisions = 0.0f; // recheck collisions
    }
    /// <summary>
    /// Rebuilds the path for the stored destination. A checkpoint destination re-targets the
    /// current first checkpoint, a landing destination searches from its airport again, and a
    /// loiter keeps circling. With no checkpoint left or no destination, a heading path follows
    /// APHeading.
    /// </summary>
    private void OnResumePath()
    {
        bool setParametric = false;
        if (destTransitPath != null)
        {
            if (destTransitPath.DataBool) // if cp
            {
                Checkpoint cp = Useful.UseCrtMission.FirstCrtCheckpoint;

                if (cp != null) SetCheckpointPath(cp);
                else setParametric = true;
            }
            else if (IsLandingPath)
            {
                SetNearestLandingPath(destTransitPath.Segment);
            }
            else // loiter
            {
                SetLoiterPath(false);
            }
        }
        else setParametric = true;

        if (setParametric)
        {
            SetParametricPath();
        }
    }
    /// <summary>
    /// A checkpoint counts as collected only when the current first checkpoint matches the stored
    /// destination in x and z, so reaching a stale destination does not collect a newer checkpoint.
    /// </summary>
    private void OnReachedCheckpoint()
    {
        // update collected data and status
        Checkpoint cp = Useful.UseCrtMission.FirstCrtCheckpoint;
        if (cp != null && destTransitPath != null)
        {
            Vector3 cpLoc = cp.Position;
            Vector3 destLoc = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);

            if (Mathf.Approximately(cpLoc.x, destLoc.x) && Mathf.Approximately(cpLoc.z, destLoc.z))
            {
                cp.IsCollected = Checkpoint.Collected.Yes;
                cp.SetCollectedData(aircraftPhys);
            }
        }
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

    /// <summary>
    /// Zeroing the checked distance forces a collision probe on the next physics step for the new
    /// path.
    /// </summary>
    private void SetTransitPath(Path transitPath, bool takeOff = false)
    {
        SetNewPath(transitPath);

        distCheckedForCollisions = 0.0f; // recheck collisions
        crtIntention = takeOff ? Intention.TakeOff : Intention.Flying;
    }
    /// <summary>
    /// Deviations pass true so that destTransitPath survives and the original destination can be
    /// rebuilt when the deviation ends.
    /// </summary>
    private void DestroyTransitPath(bool keepTransitDest = false)
    {
        int missionPathId = 8000 + MissionObjectUniqueId;
        Useful.UsePathsManager.DestroyAndRemovePath(null, missionPathId);

        if (!keepTransitDest)
            destTransitPath = null;
    }
    /// <summary>
    /// Returns a lead time in seconds. Rolling takes nothing when no turn is needed or the aircraft
    /// is already banked toward the turn side; otherwise it takes 0.4 to 0.8 s as |roll| grows to
    /// 1.5 rad. Climbing takes up to 0.4 s for a 10 m change, and the longer of the two wins.
    /// Example: roll 0.75 against the turn gives 0.6 s.
    /// </summary>
    private float TimePrepTransitPath(float signTurn, float endAltitudeWS, bool isDeviation = false)
    {
        float timeRoll, timeClimb;
        float crtRoll = aircraftPhys.RollAngle;

        if (Mathf.Approximately(signTurn, 0.0f) || (crtRoll < -0.1f && signTurn < 0.0f) || (crtRoll > 0.1f && signTurn > 0.0f))
        {
            timeRoll = 0.0f;
        }
        else
        {
            timeRoll = 0.4f * (1.0f + Mathf.InverseLerp(0.0f, 1.5f, Mathf.Abs(crtRoll)));
        }

        // An altitude change of 5 m gives InverseLerp 0.5, so 0.2 s of climb time.
        timeClimb = Mathf.InverseLerp(0.0f, 10.0f, Mathf.Abs(endAltitudeWS - aircraftPhys.Position.y));
        timeClimb *= 0.4f;

        return Mathf.Max(timeRoll, timeClimb);
    }
    /// <summary>
    /// The extra segment at the end carries ResumePath and NoCollisionCheck, so the path leads back
    /// to the stored destination and is not probed again in that stretch.
    /// </summary>
    private void AddResumePathExtension(Path newPath, bool addNewSegment = true)
    {
        PathSegment ext = addNewSegment ?
            newPath.AddSegment(null, APExtensionLen, false, false) :
            newPath.LastSegment;
        ext.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ResumePath, string.Empty), true);
        ext.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.NoCollisionCheck, string.Empty), true);
    }

    public virtual void RefreshPathSpeed()
    {
        // Resets the working target speed immediately, without the gradual ramp that FixedUpdate
        // applies.
        APTempSpeed = APSpeed;
    }
    /// <summary>
    /// Rebuilds whichever path kind is active so that a new APAltitude takes effect. Any path kind
    /// other than checkpoint or loiter falls back to a heading path.
    /// </summary>
    public virtual void RefreshPathAltitude()
    {
        if (IsCheckpointPath)
        {
            RefreshCheckpointPath(true);
        }
        else if (IsLoiterPath)
        {
            SetLoiterPath(false);
        }
        else
        {
            SetParametricPath();
        }
    }

    /// <summary>
    /// Without forced, the path is rebuilt only when the first checkpoint has moved away from the
    /// stored destination in x or z. If no checkpoint remains, the next path is chosen by
    /// OnResumePath.
    /// </summary>
    private void RefreshCheckpointPath(bool forced = false)
    {
        if (!IsCheckpointPath)
            return;

        Mission mission = Useful.UseCrtMission;
        Checkpoint cp = mission.FirstCrtCheckpoint;

        if (cp != null)
        {
            Vector3 cpLoc = cp.Position;
            Vector3 destLoc = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);

            if (forced || (!Mathf.Approximately(cpLoc.x, destLoc.x) || !Mathf.Approximately(cpLoc.z, destLoc.z)))
            {
                SetCheckpointPath(cp);
            }
        }
        else OnResumePath(); // next path by path order
    }

    public virtual void SetParametricPath()
    {
        SetParametricPath(0.0f, -1.0f);
    }
    /// <summary>
    /// With spiralSide 0, builds a turn onto a heading; otherwise builds a spiral toward that side.
    /// A positive distDeviation marks a collision deviation, which uses the Temp heading, altitude
    /// and turn radius, is length-limited and ends in a resume extension.
    /// </summary>
    protected void SetParametricPath(float spiralSide, float distDeviation)
    {
        bool isDeviation = distDeviation > 0.0f;

        DestroyTransitPath(isDeviation);

        Vector3 planarForward; 
        float signTurn; //  > 0 right, < 0 left

        if (spiralSide == 0.0f)
        {
            // The heading turns Vector3.forward in the plane, and the sign of the planar cross
            // product gives the turn side.
            planarForward = Useful.RotateVectorInPlane(Vector3.forward, isDeviation ? APTempHeading : APHeading);
            signTurn = Useful.CrossInPlane(aircraftPhys.FlatForward, planarForward);
        }
        else
        {
            planarForward = Vector3.zero;
            signTurn = spiralSide;
        }

        int missionPathId = 8000 + MissionObjectUniqueId;
        Path finalPath;
        Vector3 transitStart = PathPivot.position;
        Vector3 transitVelo = aircraftPhys.VeloNorm;
        float altEnd = Useful.UseOriginY + (isDeviation ? APTempAltitude : APAltitude);
        // Normal heading paths use twice the base radius, for example 2 * 400 = 800 m. Deviations
        // use the reduced radius set by collision avoidance.
        float crtTurnRadius = isDeviation ? APTempTurnRadius : APTurnRadius + APTurnRadius;
        // Lead-in length is speed times prep time, for example 100 m/s * 0.6 s = 60 m.
        float crtTransitionLen = aircraftPhys.ForwardSpeed * TimePrepTransitPath(signTurn, altEnd, isDeviation);
        float slope = GetUsableSlopeCoef(altEnd);

        if (spiralSide == 0.0f) // direct V-B
        {
            // Only deviations longer than 1 pass a positive slope. The default call with -1 passes
            // it negated.
            finalPath = Useful.UsePathsManager.GenerateTurnPath(missionPathId,
                transitStart, transitVelo, altEnd,
                planarForward, crtTurnRadius, crtTransitionLen, (distDeviation > 1.0f) ? slope : -slope,
                isDeviation ? distDeviation : float.MaxValue // no limit, until we hit again in some collision
            );
        }
        else // spiral
        {
            finalPath = Useful.UsePathsManager.GenerateSpiralPath(missionPathId,
                transitStart, transitVelo, altEnd,
                spiralSide, crtTurnRadius, crtTransitionLen, -slope
            );
        }

        if (!isDeviation) // parametric after path end
        {
            // A non-deviation heading path carries an ExtendPath parameter of 5000 at its end, so
            // it keeps going until something else replaces it.
            finalPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ExtendPath, "5000"), true);
            APTempSpeed = APSpeed;
        }
        else // after deviation we need to resume the previous parametric path
        {
            AddResumePathExtension(finalPath);
        }
        SetTransitPath(finalPath, false);
    }
    
    /// <summary>
    /// Builds a path from the pivot to endPos, ending along endDir when that is nonzero. Deviations
    /// keep the stored destination, cannot transition and end with a resume extension. The built
    /// path is returned so callers can tag its last segment.
    /// </summary>
    private Path SetGoToPath(Vector3 endPos, Vector3 endDir, bool isDeviation = false, bool canTransition = true)
    {
        DestroyTransitPath(isDeviation);

        Vector3 planarForward = aircraftPhys.FlatForward;
        Vector3 flatToTarget = Useful.GetPlanarVector(endPos - transform.position);
        float magFlatToTarget = flatToTarget.magnitude;

        // A target almost straight below leaves a zero direction, so no turn side is derived from
        // it.
        if (magFlatToTarget > 0.01f)
            flatToTarget /= magFlatToTarget;
        else
            flatToTarget = Vector3.zero;

        float signTurn = Useful.CrossInPlane(planarForward, flatToTarget); //  > 0 right, < 0 left
        float crtTransitionLen = aircraftPhys.ForwardSpeed * TimePrepTransitPath(signTurn, endPos.y, isDeviation);
        
        float slope = GetUsableSlopeCoef(endPos.y);

        // small correction: compute turn rad with a sin factor that applies when wanted speed is close to current
        float crtTurnRadius = -1.0f;
        if (!isDeviation)
        {
            APTempSpeed = APSpeed;

            // The dot product is the cosine of the angle, so 0.5 corresponds to 60 degrees.
            float sinFlightToTarget = Vector3.Dot(planarForward, flatToTarget); // must be > 0.5, which means < 60 degrees between them
            if (sinFlightToTarget > 0.5f)
            {
                if (endDir != Vector3.zero)
                    sinFlightToTarget = Mathf.Min(Vector3.Dot(planarForward, endDir), sinFlightToTarget);

                if (sinFlightToTarget > 0.5f) // end also roughly on path
                {
                    // Example with APTurnRadius 400: a dot of 0.7 gives high01 0.5 and a generic
                    // radius of 600. A target 1500 m away gives 450, which lies between 400 and
                    // 600 and is kept.
                    float high01 = Mathf.InverseLerp(0.5f, 0.9f, sinFlightToTarget); // rapid increase
                    float turnRadiusGeneric = Mathf.Lerp(APTurnRadius, APTurnRadius + APTurnRadius, high01);

                    crtTurnRadius = Mathf.Clamp(magFlatToTarget * 0.3f, APTurnRadius, turnRadiusGeneric);
                }
            }
        }
        // Targets off to the side, deviations and a misaligned end direction all fall back to the
        // base turn radius.
        if (crtTurnRadius < 0.0f)
            crtTurnRadius = APTurnRadius;

        int missionPathId = 8000 + MissionObjectUniqueId;
        Path finalPath = Useful.UsePathsManager.GenerateGoToPath(missionPathId,
            PathPivot.position,
            aircraftPhys.VeloNorm,
            endPos,
            endDir,
            crtTurnRadius,
            crtTransitionLen,
            slope,
            isDeviation ? false : canTransition // cannot transition deviation paths
        );

        if (isDeviation)
        {
            AddResumePathExtension(finalPath);
        }

        SetTransitPath(finalPath);
        return finalPath;
    }
    /// <summary>
    /// A free checkpoint gets a go-to path at a clamped altitude. Any other checkpoint must lie on
    /// a runway centreline, and the aircraft is then sent into the best approach of that runway. If
    /// no runway fits, the destination is cleared and the next path is chosen by OnResumePath.
    /// </summary>
    public virtual void SetCheckpointPath(Checkpoint cp)
    {
        Vector3 endPos = cp.Position;

        if (cp.TypeCheckpoint == Checkpoint.CheckType.Free)
        {
            CheckpointFree cpFree = cp as CheckpointFree;

            Vector3 pos = transform.position;
            Vector3 deltaPos = endPos - pos;
            Vector3 deltaPosFlat = Useful.GetPlanarVector(deltaPos);

            float dist = deltaPosFlat.magnitude;
            float angleFlatToEndPos = Vector3.Angle(deltaPosFlat, aircraftPhys.VeloNorm);

            // Heading far off the target lengthens the distance by the turn arc, for example 90
            // degrees at radius 400 gives about 628 m, which allows a larger altitude change.
            if (angleFlatToEndPos > 20.0f) // extend dist
            {
                dist = Mathf.Max(dist, APTurnRadius * angleFlatToEndPos * Mathf.Deg2Rad);
            }

            float safeAltitudeWS = GetSafeAltitude(endPos);
            
            // The end altitude is the higher of the checkpoint's minimum and the autopilot or safe
            // altitude. It is then kept between the descent and climb slopes the distance allows.
            float minAlt = pos.y - dist * PathsManager.SafeMaxSlopeDown;
            float maxAlt = pos.y + dist * PathsManager.SafeMaxSlopeUp;
            float altitudeOffsettedApMin = Useful.UseOriginY + Mathf.Max(APAltitude, safeAltitudeWS);
            endPos.y = Mathf.Clamp(Mathf.Max(cpFree.MinWorldSpaceY, altitudeOffsettedApMin), minAlt, maxAlt);

            Path finalPath = SetGoToPath(endPos, Vector3.zero, false);
            // The final segment raises ReachedCheckpoint, which leads to OnReachedCheckpoint and
            // its collection test.
            finalPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ReachedCheckpoint, string.Empty), true); // end ? tell me & check

            destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(endPos), true, safeAltitudeWS);
        }
        else
        {
            Vector3 cpForward = cp.transform.forward;
            Vector3 currentPosition = transform.position;
            Vector3 currentVelo = aircraftPhys.VeloNorm;

            // Distances are measured from where the aircraft will be in 4 seconds, so approaches
            // already passed lose out.
            Vector3 posAheadOfMe = currentPosition + aircraftPhys.Velocity * 4.0f; // at least 4 seconds ahead
            Runway.Approach bestApproach = null;

            // search inside runways 
            Airport[] allAirports = Useful.UseWorldContainer.Airports;
            foreach (Airport airport in allAirports)
            {
                foreach (Runway runway in airport.Runways) // runways have some limits, so loop on 2 directions
                {
                    for (int i = 0; i < 2; ++i) // main + back
                    {
                        Path crtRunwayPath = (i == 0) ? runway.MainDir : runway.BackDir;
                        // A runway without a main direction stops the check before its back
                        // direction too.
                        if (crtRunwayPath == null)
                            break;

                        PathSegment rwSegment = crtRunwayPath.FirstSegment; // first segment, only 1
                        float dotDirs = Vector3.Dot(rwSegment.Forward, cpForward);
                        // Runway directions that differ from the checkpoint's facing by more than
                        // about 25.8 degrees are skipped.
                        if (dotDirs < 0.9f)
                            continue; // not enough aligned

                        // The in-plane cross value of the runway direction with the offset to the
                        // checkpoint is compared with 10 to decide whether the checkpoint lies
                        // near the centreline.
                        float alignment = Useful.CrossInPlane(rwSegment.Forward, endPos - rwSegment.PointStart.Position);
                        if (Mathf.Abs(alignment) < 10.0f) // cp roughly on rw centerline
                        {
                            float bestDist = float.MaxValue;
                            foreach (Runway.Approach approach in runway.Approaches)
                            {
                                if (approach.Segment.PathParent == crtRunwayPath)
                                {
                                    if (approach.IsValidApproachFor(currentPosition, currentVelo))
                                    {
                                        Vector3 apprLoc = approach.Location; // check current dist to approach and also dist to futurePos - to get a lead time
                                        Vector3 deltaPos = posAheadOfMe - apprLoc;
                                        float dist = deltaPos.sqrMagnitude;
                                        // Squared distances are compared. An approach more than 20
                                        // degrees off adds its turn arc before the comparison.
                                        // Example: 1000 m away at 45 degrees becomes 1000 + 400 *
                                        // 0.785, about 1314 m.
                                        if (bestDist > dist) // first candidate better approach
                                        {
                                            float angleToAppr = Vector3.Angle(deltaPos, approach.Direction);
                                            if (angleToAppr > 20.0f) // extend dist
                                            {
                                                float newLen = APTurnRadius * angleToAppr * Mathf.Deg2Rad + Mathf.Sqrt(dist);
                                                dist = newLen * newLen;
                                                if (bestDist < dist)
                                                    continue; // not the best
                                            }

                                            bestDist = dist; // update best dist

                                            bestApproach = approach; // best approach
                                        }
                                    }
                                }
                            }
                            // The first runway direction whose centreline holds the checkpoint
                            // ends the direction loop, even when none of its approaches was valid.
                            break; // found our runway candidate, stop checking
                        }
                    }

                    if (bestApproach != null)
                        break;
                }

                if (bestApproach != null)
                    break;
            }

            if (bestApproach != null)
                SetLandingPath(bestApproach, cp);
            else
            {
                destTransitPath = null; // invalidate transit destination
                OnResumePath(); // next path by path order
            }
        }
    }

    public virtual void SetNearestLandingPath()
    {
        SetNearestLandingPath(null);
    }
    /// <summary>
    /// Does nothing while already landing. The airport comes from the previous approach segment
    /// when one is given; otherwise it is the airport nearest in the plane to
    /// closestPointToAirport, which defaults to the point 4 seconds ahead. The best valid approach
    /// there gets a landing path; if none is valid, the next path is chosen by OnResumePath.
    /// </summary>
    protected void SetNearestLandingPath(PathSegment prevApproachSegment, Vector3 closestPointToAirport = default(Vector3))
    {
        if (crtIntention == Intention.Landing)
            return;

        Vector3 currentPosition = transform.position;
        Vector3 currentVelo = aircraftPhys.VeloNorm;
        Airport airportSearchedNow = null;

        if (prevApproachSegment != null)
            airportSearchedNow = prevApproachSegment.PathParent.GetComponentInParent<Airport>();
        // A zero vector means the caller gave no point, so the position 4 seconds ahead is used.
        if (closestPointToAirport == default(Vector3))
            closestPointToAirport = currentPosition + aircraftPhys.Velocity * 4.0f; // at least 4 seconds ahead

        float bestDist = float.MaxValue;
        if (airportSearchedNow == null)
        {
            Airport[] allAirports = Useful.UseWorldContainer.Airports;
            foreach (Airport ap in allAirports)
            {
                Vector3 dirToAirport = Useful.GetPlanarVector(ap.transform.position - closestPointToAirport);
                float dist = dirToAirport.sqrMagnitude;
                if (bestDist > dist)
                {
                    bestDist = dist;
                    airportSearchedNow = ap;
                }
            }

            // The airport search left a planar distance in bestDist, so it is reset before the
            // approach distances are compared.
            bestDist = float.MaxValue;
        }

        Runway.Approach bestApproach = null; // search inside this airport
        foreach (Runway runway in airportSearchedNow.Runways)
        {
            foreach (Runway.Approach apr in runway.Approaches)
            {
                if (apr.IsValidApproachFor(currentPosition, currentVelo))
                {
                    Vector3 aprLoc = apr.Location; // check current dist to approach and also dist to futurePos - to get a lead time
                    Vector3 deltaPos = aprLoc - closestPointToAirport;
                    float dist = deltaPos.sqrMagnitude;
                    if (bestDist > dist) // first candidate better approach 
                    {
                        float angleToAppr = Vector3.Angle(deltaPos, apr.Direction);
                        // This search penalizes approaches more than 10 degrees off, stricter than
                        // the 20 used for checkpoints.
                        if (angleToAppr > 10.0f) // extend dist
                        {
                            float newLen = APTurnRadius * angleToAppr * Mathf.Deg2Rad + Mathf.Sqrt(dist);
                            dist = newLen * newLen;
                            if (bestDist < dist)
                                continue; // not the best
                        }

                        bestDist = dist; // update best dist

                        bestApproach = apr; // best approach
                    }
                }
            }
        }
        
        if (bestApproach != null)
            SetLandingPath(bestApproach);
        else
        {
            destTransitPath = null; // invalidate transit destination
            OnResumePath(); // next path by path order
        }
    }
    /// <summary>
    /// Starts only for an aircraft that is not the one currently controlled, and only when it is
    /// more than SizeExtent above that one or more than 100 m away (squared 10000). With checkOnly,
    /// it just reports whether the conditions hold, though it may still switch the control state.
    /// </summary>
    protected virtual bool SetAutoReturnLanding(bool checkOnly = false)
    {
        Controllable crtC = Useful.UseCrtControllable;
        if (crtC.gameObject != gameObject)
        {
            Vector3 crtCPos = crtC.transform.position;
     
            if (transform.position.y - crtCPos.y > aircraftPhys.SizeExtent // if I am above current 
                || (transform.position - crtCPos).sqrMagnitude > 10000.0f) // Or I am too far away
            {
                if (!active) // set control status (and set AI active inside)
                {
                    Controllable c = GetComponent<Controllable>();
                    c.State = ControlStatus.ExternalInput;
                }

                if (!checkOnly)
                {
                    // State 2 keeps AutoPilotModeInUse false and is turned back to pending when
                    // the AI is deactivated.
                    canAutoReturn = 2; // set to active, can't be managed from inside
                    ObjectLights lights = GetComponent<ObjectLights>();
                    if (lights != null && !lights.AreBulbsOn) // set lights on, to be visible from afar
                        lights.OnToggleBulbs(null);
                    APSpeed = aircraftPhys.MaxSpeed;
                    AutoPilotMode = true;

                    // The nearest airport is searched from the controlled object's position, not
                    // from this aircraft.
                    SetNearestLandingPath(null, crtCPos);
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The go-to path ends at the approach location along its direction. Its last segment then
    /// switches to the runway approach path by id. With a checkpoint, the stored destination is the
    /// checkpoint position, flagged as a checkpoint.
    /// </summary>
    protected void SetLandingPath(Runway.Approach approach, Checkpoint cpLanding = null)
    {
        Path finalPath = SetGoToPath(approach.Location, approach.Direction, false);
        finalPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ChangePath, approach.Segment.PathParent.PathId.ToString()), true); // end ? change path w/ specific id

        if (cpLanding != null)
        {
            destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(cpLanding.Position), true);
        }
        else
        {
            destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(approach.Location), false);
        }
    }
    /// <summary>
    /// Keeps circling the stored loiter point and flips the stored turn side. A new point, chosen
    /// when one is asked for or when no loiter is active, is the current position with a random
    /// side.
    /// </summary>
    public virtual void SetLoiterPath(bool newLoiterPoint)
    {
        float turnSide;
        Vector3 loiterPoint;
        Vector3 pos = transform.position;

        if (newLoiterPoint || !IsLoiterPath)
        {
            loiterPoint = pos;
            turnSide = Mathf.Sign(Random.Range(-1.0f, 1.0f));
        }
        else
        {
            loiterPoint = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
            turnSide = -destTransitPath.Data2;
        }
        
        // Three quarters of a circle at radius 400 is about 1885 m, which bounds how much altitude
        // the loiter may gain or lose.
        float deltaCircularPathAltitude = APTurnRadius * 270.0f * Mathf.Deg2Rad; // 3/4 of a circle
        float safeAltitudeWS = GetSafeAltitude();
        float minAlt = pos.y - deltaCircularPathAltitude * PathsManager.SafeMaxSlopeDown;
        float maxAlt = pos.y + deltaCircularPathAltitude * PathsManager.SafeMaxSlopeUp;
        float altitudeOffsettedApMin = Useful.UseOriginY + Mathf.Max(APAltitude, safeAltitudeWS);
        loiterPoint.y = Mathf.Clamp(altitudeOffsettedApMin, minAlt, maxAlt);
        
        // The path ends perpendicular to the current flat heading toward the turn side, and
        // transitions are disabled.
        Path finalPath = SetGoToPath(loiterPoint, Useful.RotateVectorInPlane90(aircraftPhys.FlatForward, turnSide), false, false);

        AddResumePathExtension(finalPath);

        destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(loiterPoint), false, safeAltitudeWS, turnSide);
    }
    /// <summary>
    /// The orbit centre keeps the pivot's x and z. Its height is the current altitude clamped
    /// between the minimum and maximum ground distances above the pivot.
    /// </summary>
    public void SetOrbitPath(Vector3 orbitPivotOnGnd, APOrbitParams orbitPrms)
    {
        DestroyTransitPath(false);

        Vector3 pos = transform.position;

        Vector3 middlePosWS = new Vector3
        (
            orbitPivotOnGnd.x,
            Mathf.Clamp(pos.y, orbitPivotOnGnd.y + orbitPrms.GndDistMin, orbitPivotOnGnd.y + orbitPrms.GndDistMax),
            orbitPivotOnGnd.z
        );
        int missionPathId = 8000 + MissionObjectUniqueId;
        Path transitPath = Useful.UsePathsManager.GenerateOrbitPathEx(missionPathId,
            pos, transform.forward,
            middlePosWS, orbitPrms.InnerRadius, orbitPrms.OuterRadius, orbitPrms.GndDistMin, orbitPrms.SpeedLimit
        );
        SetTransitPath(transitPath);
    }
    
    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        // With a zero step the rest is skipped, so the speed ramp and the path state stay
        // unchanged.
        if (dt <= 0.0f) return; // game paused need perform nothing

        // Removal runs before anything else, so a deactivation from the Active setter takes effect
        // on the next physics step.
        if (toRemovePath)
        {
            SetNewPath(null); // will invoke OnPathDone
            DestroyTransitPath(false); // includes the scenario when we have no path: SetNewPath(null) above won't call OnPathDone
            toRemovePath = false;
        }

        // A pending auto-return only starts once the aircraft is airborne.
        if (canAutoReturn == 1 && aircraftPhys.IsAirborne) // pending is set at path done, wait for airborne
        {
            SetAutoReturnLanding();
        }

        if (!active)
        {
            DebugUpdate(Vector3.zero, null);
            return;
        }

        isGrounded = aircraftPhys.IsGrounded;
        if (chasePoint.Path != null && !aircraftPhys.IsMostlyDestroyed)
        {
            // Raising the target at 30 per second, for example 0.6 per 0.02 s step, lets speed
            // recover gradually after collision avoidance lowered it.
            if (APTempSpeed < APSpeed) // increase by accceleration (let's not apply the same abrupt retarding deceleration brake)
                APTempSpeed += 30.0f * dt;
            ExecutePathFollowing(dt); // apply path following
        }
        else
        {
            ExecuteInertialMovement(dt);
        }
    }

    /// <summary>
    /// Runs one step of path following. Chase point update, aim, steer, attitude and throttle are
    /// computed in that order, because each stage reads the fields the previous one set. Gear and
    /// reversers are toggled only when their state differs, then collisions and the checkpoint
    /// position are checked.
    /// </summary>
    protected virtual void ExecutePathFollowing(float dt)
    {
        float magnitude = aircraftPhys.ForwardSpeed, deceleration = Useful.GetOutputFromGraph(magnitude, SpeedDecel);

        // Read before the update, so ComputeAimDirection can derive the rate of deviation change.
        float prevDeviation = chasePoint.ProjSegmentAgent.ApproxDeviation;
        Vector3 posTarget = chasePoint.Update(dt, magnitude, deceleration);
        
        ComputeAimDirection(posTarget, prevDeviation, dt);

        float directionSteer, magnitudeSteer, directionAngle;
        ComputeSteerParams(out directionSteer, out magnitudeSteer, out directionAngle);

        float roll, pitch, yaw;
        bool gear;
        int pitchAbsolute;
        ComputeYawPitchRollGear(directionSteer, magnitudeSteer,
            out roll, out pitch, out yaw, out gear, out pitchAbsolute);

        float throttle, brakes;
        bool reversers;
        // Strong steering cuts the target speed to at most half (1 - 0.5 * 1).
        ComputeThrottleBrakesReversers(deceleration, 1.0f - 0.5f * magnitudeSteer, directionAngle,
            out throttle, out brakes, out reversers);
        
        if (aircraftPhys.Reversers != reversers)
        {
            aircraftPhys.ToggleReverserState(false);
        }

        // Gear changes are not requested while its animation plays, so repeated toggles do not
        // pile up.
        if (aircraftPhys.GearDown != gear && !aircraftPhys.GearAnimPlaying)
        {
            aircraftPhys.ToggleLandingGear(false);
        }

        aircraftPhys.Move(dt, roll, pitch, yaw, throttle, brakes, true, pitchAbsolute, 2);
        chasePoint.VelAlignmentFactor = 1.0f - 0.8f * magnitudeSteer;

        AvoidCollisionsAndStalls(dt); // avoid roadblocks if possible
        RefreshCheckpointPath();
    }
    /// <summary>
    /// Without a path, or when mostly destroyed, the aircraft keeps its throttle with no roll or
    /// yaw input. On the ground under autopilot it brakes fully and turns reversers off.
    /// </summary>
    protected virtual void ExecuteInertialMovement(float dt)
    {
        // try to keep pitch aligned with horizon (low sinus curve)
        float brake = 0.0f, crtPitchAngle;
        if (isGrounded)
        {
            crtPitchAngle = 0.0f;
            if (AutoPilotMode)
            {
                brake = 1.0f;
                if (aircraftPhys.Reversers)
                    aircraftPhys.ToggleReverserState(false);
            }
        }
        else
        {
            crtPitchAngle = FlatPitchRadians;
        }
        
        aircraftPhys.Move(dt, 0.0f, crtPitchAngle, 0.0f, aircraftPhys.Throttle, brake, true, 1, 2);
    }

    /// <summary>
    /// On the ground the aim is simply the chase point. In flight the close aim looks at least the
    /// current deviation ahead and is pushed toward the path direction by an amount that depends on
    /// deviation and its closing rate. The far aim is sampled further on, or in a high-G maneuver
    /// taken as the most off-heading path node within AimDistAheadMax.
    /// </summary>
    private void ComputeAimDirection(Vector3 posTarget, float prevDeviation, float dt)
    {
        Vector3 pos = PathPivot.position;

        // Compute the aiming direction
        Vector3? posTargetFar = null;
        
        if (!isGrounded)
        {
            SegProj agentInfo = chasePoint.ProjSegmentAgent;
            float deviation = agentInfo.ApproxDeviation;
            float horizDist = agentInfo.HDist;
            float aimDistAhead = Mathf.Max(AimDistAheadMin, deviation);

            // non-kinematic offaxis offsetting
            agentInfo = chasePoint.GetPositionAhead(aimDistAhead);
            pathDirAhead = agentInfo.Segment.GetNormalDirection(agentInfo.RelativeLoc);
            if (!highGManeuver)
            {
                // on runways, which are deviation free due to true landing, just make an exception and aim true
                if (!agentInfo.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway))
                {
                    Vector3 deltaPos = agentInfo.Location - pos;
                    Vector3 directionAimClose = deltaPos.normalized;

                    // Dot 0.999 is about 2.56 degrees, below which no offset is applied.
                    if (Vector3.Dot(pathDirAhead, directionAimClose) < 0.999f) // == 2.55 degree min difference
                    {
                        Vector3 directionOffset = pathDirAhead - directionAimClose;
                        Vector3 directionOffset_Norm = directionOffset.normalized;

                        float deviationV = (deviation - prevDeviation) / dt;

                        float inside = chasePoint.ProjSegmentAgent.IsInside ? DeviationAllowNegative : 0.0f;
                        // Example with Far 80 and Close 12: a deviation of 46 gives 0.5. If the
                        // agent is inside, with 0.5 allowed, this becomes 0.5 * 1.5 - 0.5 = 0.25,
                        // and at far deviation it goes down to -0.5.
                        float deviation01 = Mathf.InverseLerp(DeviationFar, DeviationClose, deviation) * (1.0f + inside) - inside;
                        // Continuing with 0.5, deviation 46 and a closing rate of 0.5 m/s, the
                        // factor is Lerp(0.2, 1.05, 0.5) = 0.625, giving an offset of 0.5 * 46 *
                        // 0.625, about 14.4 m.
                        deviation01 *= deviation * Mathf.Lerp(DeviationFactorMin, DeviationFactorMax, -deviationV);
                        
                        if (crtIntention == Intention.Landing)
                        {
                            Vector3 planarRight = transform.right;
                            // The absolute y keeps the crosswind correction from pushing the aim
                            // point downward when banked.
                            planarRight.y = Mathf.Abs(planarRight.y);

                            float wind = aircraftPhys.LateralWind;
                            float windDir = Mathf.Sign(wind);
                            // The correction grows with lateral wind up to 10 and fades with
                            // horizontal distance from the path, in the same Far to Close band as
                            // deviation.
                            float deltaDistCorr = horizDist * Mathf.InverseLerp(DeviationFar, DeviationClose, horizDist) * windDir *
                                Mathf.InverseLerp(0.0f, 10.0f, wind * windDir) * // don't offset too much if small amount of wind 
                                DeviationWindFactor;

                            posTarget = agentInfo.Location + directionOffset_Norm * deviation01 - planarRight * deltaDistCorr;
                        }
                        else
                        {
                            posTarget = agentInfo.Location + directionOffset_Norm * deviation01;
                        }
                    }
                    else
                    {
                        posTarget = agentInfo.Location;
                    }
                }
                else
                {
                    posTarget = agentInfo.Location;
                }

                aimDirClose = posTarget - pos;

                // The far aim is only sampled when the medium distance lies beyond the close
                // look-ahead; otherwise both aims are the same.
                if (AimDistAheadMed > aimDistAhead)
                {
                    agentInfo = chasePoint.GetPositionAhead(AimDistAheadMed);
                    aimDirFar = agentInfo.Location - pos;
                    posTargetFar = agentInfo.Location;
                }
                else
                {
                    aimDirFar = aimDirClose;
                }
            }
            else
            {
                posTarget = agentInfo.Location + Vector3.up * UpOffsetHighGManeuver;
                aimDirClose = aimDirFar = posTarget - pos;

                float traversedLen = aimDistAhead;
                float minDotAlign = float.MaxValue;
                // Walks the path nodes ahead, clamping the last sample to AimDistAheadMax, and
                // keeps the point with the lowest dot against the nose, the one that needs the
                // most turning.
                while (traversedLen < AimDistAheadMax)
                {
                    Vector3 posAhead = chasePoint.GetNodesPositionAhead(ref traversedLen);
                    if (traversedLen > AimDistAheadMax)
                    {
                        posAhead = chasePoint.GetPositionAhead(AimDistAheadMax).Location;
                    }

                    Vector3 delta = posAhead - pos;
                    float dotHdg = Vector3.Dot(transform.forward, delta.normalized);
                    if (minDotAlign > dotHdg) // better
                    {
                        aimDirFar = delta;

                        minDotAlign = dotHdg;
                        posTargetFar = posAhead;
                    }
                }
            }
        }
        else // on ground
        {
            pathDirAhead = transform.forward;
            aimDirClose = aimDirFar = posTarget - pos; // just chasePointPos , no need for complex aiming: on ground i take it slow and use normal steer
        }
        
        // debug
        DebugUpdate(posTarget, posTargetFar);
    }
    
    /// <summary>
    /// Only used on the ground or during take-off. In flight all three outputs are zero and
    /// attitude comes from the alignment logic instead. directionSteer is the turn sign, and
    /// magnitudeSteer is the planar angle over 90 degrees, capped at 1, so 45 degrees gives 0.5.
    /// </summary>
    private void ComputeSteerParams(out float directionSteer, out float magnitudeSteer, out float directionAngle)
    {
        if (isGrounded || crtIntention == Intention.TakeOff)
        {
            if (aimDirClose.sqrMagnitude > MinDistThreshold)
            {
                Vector3 goal_norm = Useful.GetPlanarVector(aimDirClose, true);
                Vector3 planarForward = Useful.GetPlanarVector(transform.forward, true);
                Vector3 cross = Vector3.Cross(planarForward, goal_norm);

                directionSteer = (cross.y < 0) ? -1.0f : 1.0f;
                directionAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(planarForward, goal_norm), -1.0f, 1.0f));
                magnitudeSteer = Mathf.Min(2.0f * directionAngle / Mathf.PI, 1.0f);
                return;
            }
        }

        directionSteer = magnitudeSteer = directionAngle = 0.0f;
    }

    /// <summary>
    /// Take-off pitches in stages by speed and keeps the gear down below 10 m. On the ground it
    /// steers with yaw and starts take-off when the segment asks for it. In flight it aligns with
    /// the less-aligned of the two aim vectors through roll plus a pitch/yaw split, and switches to
    /// Landing on final approach. The final yaw is blended with the previous raw yaw input.
    /// </summary>
    private void ComputeYawPitchRollGear(float directionSteer, float magnitudeSteer,
        out float roll, out float pitch, out float yaw, out bool gear, out int pitchAbsolute)
    {
        float speed = aircraftPhys.ForwardSpeed;

        if (crtIntention == Intention.TakeOff)
        {
            float dGnd = aircraftPhys.GroundDist;
            gear = dGnd < 10.0f;

            // Pitch input is held at zero below stall speed, then goes halfway between the
            // take-off and the optimal angle of attack, and then to the optimal angle once fast
            // enough and clear of the ground.
            if (speed < aircraftPhys.StallSpeed)
            {
                pitch = 0.0f;
            }
            else if (speed < aircraftPhys.TakeOffSpeed || dGnd < aircraftPhys.GroundClearance)
            {
                pitch = -(aircraftPhys.AngleOfAttackTakeOff + aircraftPhys.AngleOfAttackOptimal) * 0.5f * Mathf.Deg2Rad;
            }
            else
            {
                pitch = -aircraftPhys.AngleOfAttackOptimal * Mathf.Deg2Rad;
            }

            pitchAbsolute = 1;
            yaw = directionSteer * magnitudeSteer;
            roll = 0.0f;

            // Take-off behaviour ends only above one aircraft length and off runway segments.
            if (dGnd > aircraftPhys.Length && !chasePoint.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway))
            {
                // if
                //  1. away from ground, and
                //  2. not on runway (that is, a valid take off) then
                // meaning: flying -> stop having take off behavior
                crtIntention = Intention.Flying;
            }

            highGManeuver = false;
        }
        else
        {
            if (isGrounded)
            {
                yaw = directionSteer * magnitudeSteer;
                pitch = roll = 0.0f;
                pitchAbsolute = 1;
                gear = true;

                if (chasePoint.Segment.PrmsStartTakeOff(chasePoint.RelLocSegment))
                {
                    OnStartTakeOff();
                }

                highGManeuver = false;
            }
            else
            {
                // will try to normal alignment to aircraft :
                // goal = aimDirFar
                Vector3 currentAoA_norm = aircraftPhys.ForwardAxisAoA;
                Vector3 flatRight_norm = aircraftPhys.FlatRight;
                Vector3 flatUp_norm = Vector3.Cross(currentAoA_norm, flatRight_norm);

                aimDirClose.Normalize();
                aimDirFar.Normalize();
                float dotFlatClose = Vector3.Dot(currentAoA_norm, aimDirClose);
                float dotFlatFar = Vector3.Dot(currentAoA_norm, aimDirFar);

                Vector3 midAlignVector;
                float dotInitial;
                // The aim vector with the lower dot, the less aligned one, is the goal, so the
                // larger correction is always handled.
                if (dotFlatClose < dotFlatFar)
                {
                    dotInitial = dotFlatClose;
                    midAlignVector = aimDirClose;
                }
                else
                {
                    dotInitial = dotFlatFar;
                    midAlignVector = aimDirFar;
                }
                // Removing the forward component leaves the goal's direction in the plane across
                // the nose, which roll, pitch and yaw act on.
                Vector3 goal_planeOrth = midAlignVector - currentAoA_norm * dotInitial;
                float alignmentFlatRight = Vector3.Dot(flatRight_norm, goal_planeOrth);
                float absAlignmentFlatRight = Mathf.Abs(alignmentFlatRight);
                float angleFlatOrth = Vector3.Angle(flatUp_norm, goal_planeOrth) * Mathf.Deg2Rad;
                float angleFlat0180 = Mathf.Abs(aircraftPhys.RollAngle); // normally is 0...180
                float maxDotAlignArcCos = (crtIntention != Intention.Landing) ? FlatDotLimit : FlatDotLimitLanding;

                // Out of limits means either nearly wings level with the goal nearly straight up
                // or barely to the side, or the goal far behind the lift direction with the bank
                // well short of it.
                bool outLimits =
                    (angleFlat0180 < FlatRollMinAngle && (angleFlatOrth < FlatRollMinAngle || absAlignmentFlatRight < maxDotAlignArcCos)) ||
                    (angleFlatOrth > FlatRollMaxAngle && (angleFlatOrth - angleFlat0180 > RollThresholdMaxAngle));

                if (crtIntention == Intention.Landing && outLimits) // landing: keep wings level, use pitch and yaw only
                {
                    // Pitch toward the goal's elevation minus the current angle of attack, with
                    // wings level.
                    pitch = -(aircraftPhys.AngleOfAttack - (Vector3.Angle(midAlignVector, Vector3.up) - 90.0f)) * Mathf.Deg2Rad;
                    pitchAbsolute = 1;
                    yaw = alignmentFlatRight * FlatYawFactor;
                    roll = 0.0f;
                    highGManeuver = false;
                }
                else
                {
                    float dotPathAhead = Vector3.Dot(currentAoA_norm, pathDirAhead);
                    if (!outLimits) // get the big picture only when we are in roll limits
                    {
                        // Within roll limits the alignment blends in the path direction ahead, so
                        // the maneuver follows the path's overall shape.
                        dotInitial = (dotPathAhead + dotInitial) * 0.5f;
                    }

                    // flight: use directionFar which mostly include up-down AoA + roll alignment
                    if (ForceRollAngle == 0.0f) // normal roll alignment
                    {
                        // Example: a sideways alignment of 0.195 maps to 0.5, and with
                        // Aggressivity 0.9 (76 degrees) the roll target is 38 degrees toward the
                        // goal's side.
                        float alignmentFlatRight01 = Mathf.InverseLerp(0.04f, 0.35f, absAlignmentFlatRight);
                        roll = Mathf.Sign(alignmentFlatRight) * alignmentFlatRight01 * Mathf.Lerp(40.0f, 80.0f, Aggressivity) * Mathf.Deg2Rad;
                    }
                    else // dbg - force roll
                    {
                        roll = ForceRollAngle * Mathf.Deg2Rad;
                    }

                    // normal flight pitch yaw maintenance
                    float alignmentFlatGoalUp = Vector3.Dot(goal_planeOrth, transform.up);
                    float alignmentFlatGoalRight = Vector3.Dot(goal_planeOrth, transform.right);
                    float signYaw = Mathf.Sign(alignmentFlatGoalUp);
                    float signPitch = Mathf.Sign(alignmentFlatGoalRight);
                    float acosInitialDot = Mathf.Acos(Mathf.Clamp01(dotInitial)) * Mathf.Rad2Deg;
                    // The control magnitude reaches full at 10 degrees of misalignment and shrinks
                    // linearly below that.
                    float maxPitchDev = Mathf.InverseLerp(0.0f, 10.0f, acosInitialDot);

                    alignmentFlatGoalUp *= signYaw; // we need positive number
                    if (alignmentFlatGoalUp > 1e-6f) // avoid very small values
                    {
                        alignmentFlatGoalRight *= signPitch; // we need positive number
                        if (alignmentFlatGoalRight > 1e-6f)
                        {
                            // cross planes
                            if (alignmentFlatGoalUp > alignmentFlatGoalRight)
                            {
                                // The larger of the two components is scaled to maxPitchDev and
                                // the other keeps its ratio. Example: up 0.3 and right 0.1 with
                                // maxPitchDev 1 give up 1 and right about 0.333.
                                alignmentFlatGoalRight *= maxPitchDev / alignmentFlatGoalUp;
                                alignmentFlatGoalUp = maxPitchDev;
                            }
                            else
                            {
                                alignmentFlatGoalUp *= maxPitchDev / alignmentFlatGoalRight;
                                alignmentFlatGoalRight = maxPitchDev;
                            }

                            // The two effects are weighed by the aircraft's input effectiveness.
                            // The stronger axis is scaled down by the effectiveness ratio, so both
                            // axes produce a balanced response.
                            float yawIE = aircraftPhys.YawInputEffect * alignmentFlatGoalUp;
                            float pitchIE = aircraftPhys.PitchInputEffect * alignmentFlatGoalRight;

                            // to max values
                            if (yawIE < pitchIE && pitchIE > 1e-6f)
                            {
                                pitch = -signYaw * (yawIE / pitchIE) * alignmentFlatGoalRight;
                                yaw = signPitch * alignmentFlatGoalRight;
                            }
                            else if (yawIE > 1e-6f)
                            {
                                pitch = -signYaw * alignmentFlatGoalUp;
                                yaw = signPitch * (pitchIE / yawIE) * alignmentFlatGoalUp;
                            }
                            else
                            {
                                pitch = yaw = 0.0f;
                            }
                        }
                        else
                        {
                            pitch = -signYaw * maxPitchDev;
                            yaw = 0.0f;
                        }
                    }
                    else
                    {
                        pitch = 0.0f;
                        yaw = signPitch * maxPitchDev;
                    }

                    pitchAbsolute = 0;

                    bool highRoll = Mathf.Abs(roll) > RollAngleHighGManeuver;
                    // A high-G maneuver is flagged when the path ahead is more than about 31.8
                    // degrees off the nose, the pitch input is below -0.7, or the roll target
                    // exceeds the high-G roll angle.
                    highGManeuver = dotPathAhead < 0.85f || pitch < -0.7f ? true : highRoll;
                }

                if (crtIntention != Intention.Landing)
                {
                    gear = false;

                    if (chasePoint.VerifyOnFinalApproach())
                    {
                        OnStartLanding();
                    }
                }
                else
                {
                    // During landing, gear that is already down stays down. Gear that is up comes
                    // down once speed is at least 1 below the gear-up warning speed.
                    gear = aircraftPhys.GearDown ? true : speed <= aircraftPhys.GearUpWarningSpeed - 1.0f;
                }
            }
        }

        // The output is 70 percent the new yaw and 30 percent the previous raw input, which
        // smooths frame-to-frame changes.
        yaw = Mathf.Lerp(aircraftPhys.YawInputRaw, yaw, 0.7f);
    }

    /// <summary>
    /// The wanted speed is the highest speed from which the aircraft can still slow to the chase
    /// point's future speed over the remaining distance. It is capped by the current limit, and in
    /// flight it never drops below the landing speed required now. Throttle comes from the physics
    /// model, and the excess speed maps to brakes and, on the ground, reversers.
    /// </summary>
    private void ComputeThrottleBrakesReversers(float deceleration, float velAlignmentFactor, float directionAngle,
        out float throttle, out float brakes, out bool reversers)
    {
        float speed = aircraftPhys.ForwardSpeed;
        float distAhead = chasePoint.CurrentDistance;
        float futureWantedSpeed, maxSpeedAllowed = aircraftPhys.LandingSpeedRequiredNow;
        if (crtIntention == Intention.Landing)
        {
            if (isGrounded) // need lower speed - line final approach
            {
                if (chasePoint.VerifyAgentOnFinalApproachSegment()) // applies speed
                {
                    futureWantedSpeed = maxSpeedAllowed;
                }
                else
                {
                    // Off the final approach segment on the ground, the segment limit applies, or
                    // 80 km/h (about 22.2 m/s) without one.
                    futureWantedSpeed = chasePoint.HasSpeedLimitOnSegment ? chasePoint.CurrentSpeedLimitOnSegment : 80.0f / 3.6f;
                }
            }
            else
            {
                futureWantedSpeed = highGManeuver ? aircraftPhys.FullLiftSpeed : maxSpeedAllowed;
            }
        }
        else // use the target speed from AI (includes wanted cp speed)
        {
            futureWantedSpeed = APTempSpeed;
        }
        
        float finalSpeedOnAlignment = Mathf.Min(futureWantedSpeed, chasePoint.FutureWantedSpeed) * velAlignmentFactor;
        // Only on the ground with a zero target: a full stop with brakes when within the
        // threshold, or within twice it with the target at least Useful.PIp2 off. Reversers stay
        // on until speed drops to 1.
        if (finalSpeedOnAlignment <= 0.01f && isGrounded)
        {
            if (distAhead < MinDistThreshold || (distAhead < 2.0f * MinDistThreshold && directionAngle >= Useful.PIp2))
            {
                throttle = 0.0f;
                brakes = 1.0f;
                reversers = speed > 1.0f;
                return;
            }
        }

        float crtDecel = isGrounded ? deceleration * 0.8f : deceleration;
        // solve with v0 / vf  
        // vf^2 - v0^2 = 2 * a * d
        // => v0 = sqrt(vf^2 - 2 * a * d)
        float wantedSpeed = Mathf.Sqrt(finalSpeedOnAlignment * finalSpeedOnAlignment - 2.0f * distAhead * crtDecel);
        // From vf^2 - v0^2 = 2ad. Example: vf 20 m/s, d 100 m and a -3 give sqrt(400 + 600), about
        // 31.6 m/s, which is then capped by the instantaneous limit.
        float maxInstantSpeed = Mathf.Min(futureWantedSpeed, chasePoint.CurrentWantedSpeed) * velAlignmentFactor;
        if (maxInstantSpeed < wantedSpeed)
        {
            wantedSpeed = maxInstantSpeed;
        }
        if (!isGrounded && wantedSpeed < maxSpeedAllowed)
        {
            wantedSpeed = maxSpeedAllowed;
        }

        // throttle to be used
        float fullThrottleTime;
        // Throttle follows the model's estimate unless cruising with no segment limit at full
        // aggressivity. High-G maneuvers always use full throttle.
        if (crtIntention != Intention.Flying || chasePoint.HasSpeedLimitOnSegment || Aggressivity < 1.0f)
        {
            fullThrottleTime = highGManeuver ? 1.0f : aircraftPhys.ComputeThrottleForSpeed(wantedSpeed);
            if (crtIntention == Intention.Flying)
            {
                // When flying, a lower throttle is approached by only 0.5 percent per step, so
                // throttle falls gradually.
                if (aircraftPhys.ThrottleInput > fullThrottleTime)
                {
                    // smooth the throttle time change
                    fullThrottleTime = Mathf.Lerp(aircraftPhys.ThrottleInput, fullThrottleTime, 0.005f);
                }
            }
        }
        else // no limits when aggressive (for cruise speed!!!)
        {
            fullThrottleTime = 1.0f;
        }

        if (speed >= wantedSpeed) // brakes using the rest
        {
            // Excess speed from 0 to 4 maps to brakes from 0 to 1, for example 2 over gives 0.5.
            brakes = Mathf.InverseLerp(0.0f, 4.0f, speed - wantedSpeed);
            // On the ground, more than 4 above the final speed swaps throttle for reversers.
            if (isGrounded && speed - finalSpeedOnAlignment > 4.0f)
            {
                throttle = 0.0f;
                reversers = true;
            }
            else
            {
                throttle = fullThrottleTime;
                reversers = false;
            }
        }
        else // We need an increase over current speed
        {
            // A deficit of 1.5 or more gives full throttle, for example 0.75 short gives halfway
            // between the model throttle and 1.
            throttle = Mathf.Lerp(fullThrottleTime, 1.0f, (wantedSpeed - speed) / 1.5f); // avoid instant throttle change
            brakes = 0.0f;
            reversers = false;
        }
    }

    /// <summary>
    /// Only generated paths are probed. After a clear probe the next one comes after 600 m of
    /// travel, or after 200 m when a climb-stall resume happened; a new path forces one at once. On
    /// a hit it computes a raised safe point and either spirals toward the more open side or builds
    /// a deviation toward it.
    /// </summary>
    private void AvoidCollisionsAndStalls(float dt)
    {
        if (chasePoint.PathById < 8000) // not a procedural path
            return;

        // The remaining probe distance shrinks by distance flown, so probes run once it falls to
        // 1200 or below.
        distCheckedForCollisions -= aircraftPhys.Velo * dt;
        if (distCheckedForCollisions > 1200.0f)
        {
            // reduce this raise
            if (incHeightAfterCollision > 0.0f)
            {
                // Each step without a probe lowers the extra height by 5, so it decays in the
                // multiples of 5 it was raised by.
                incHeightAfterCollision -= 5.0f;
            }

            return;
        }

        // verify collisions about linear velo agent
        float halfWidthWing = aircraftPhys.WingSpan * 0.75f;
        // A wing-based clearance width is used, and the probe covers from the already checked
        // distance out to 1800.
        ChasePointCollision collisionInfo = chasePoint.VerifyCollisions(halfWidthWing, halfWidthWing * 0.25f, distCheckedForCollisions, 1800.0f);
        if (collisionInfo.HasCollided) // next on path
        {
            // start increasing safety height
            incHeightAfterCollision = Mathf.Min(incHeightAfterCollision + 20.0f, 200.0f);
            // Each hit raises the extra height by 20, up to 200. The blend factor starts at the
            // second hit: 60 after three hits gives 0.4.
            float safetyHeight01 = Mathf.InverseLerp(20.0f, 120.0f, incHeightAfterCollision);
            // Clearance is four times the half-width plus the extra height. Example: a wingspan of
            // 20 gives 15, so 60 + 20 = 80 after the first hit.
            Vector3 safetyHeight = Vector3.up * (halfWidthWing * 4.0f + incHeightAfterCollision);

            // replace path, fall-back to V(beginning)
            Vector3 dirToLastVisible = collisionInfo.DirSegment;
            Vector3 fromIdealLastVisible = collisionInfo.PosOnSegment + Vector3.up * 4000.0f;
            Vector3 beyondMaxHeightValue = fromIdealLastVisible + dirToLastVisible * 1000.0f;
            
            if (dirToLastVisible.y < 0.0f)
                dirToLastVisible = Useful.GetPlanarVector(dirToLastVisible, true);

            Vector3 finalPos;
            float finalLen;

            RaycastHit hit;
            // The capsule is swept down from 4000 above the last visible path point along its
            // direction, which finds the highest terrain there.
            if (Physics.CapsuleCast(fromIdealLastVisible, beyondMaxHeightValue, halfWidthWing, Vector3.down, out hit, 4000.0f + halfWidthWing, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
            {
                beyondMaxHeightValue = hit.point + safetyHeight;
                fromIdealLastVisible = collisionInfo.PosOnSegment + safetyHeight;
                // When the terrain ahead is higher than the path point, the target climbs to that
                // height and moves at most 150 along the path direction.
                if (beyondMaxHeightValue.y > fromIdealLastVisible.y)
                {
                    fromIdealLastVisible.y = beyondMaxHeightValue.y;
                    Vector3 vectDiff = beyondMaxHeightValue - fromIdealLastVisible;

                    finalLen = vectDiff.magnitude;
                    if (finalLen > 150.0f)
                        finalLen = 150.0f;

                    finalPos = fromIdealLastVisible + dirToLastVisible * finalLen;
                }
                else
                {
                    finalPos = beyondMaxHeightValue;
                }
            }
            else
            {
                finalPos = collisionInfo.PosOnSegment + dirToLastVisible * 150.0f + safetyHeight;
            }

            // increase current speed limit due to collisions, as to have room for climbing
            APTempSpeed = Mathf.Lerp(APSpeed, aircraftPhys.FullLiftSpeed, safetyHeight01);
            // More hits blend toward a speed with full lift and a turn radius down to 40 percent,
            // which gives room to climb.
            APTempTurnRadius = Mathf.Lerp(APTurnRadius, APTurnRadius * 0.4f, safetyHeight01);
            
            Vector3 pos = transform.position;
            Vector3 crtVelo_norm = aircraftPhys.VeloNorm;

            Vector3 vectSafe = finalPos - pos;
            float deltaSafeAltitude = vectSafe.y;
            float planarDist = Useful.GetPlanarVector(vectSafe).magnitude;
            float slope01 = GetUsableSlopeCoef(pos.y + deltaSafeAltitude);

            // Planar distance needed: the climb run at the safe slope plus the distance the turn
            // needs to level out.
            float minDistToFlatRad = deltaSafeAltitude / PathsManager.SafeMaxSlopeUp + PathsManager.ComputeDistToFlat(crtVelo_norm, APTempTurnRadius, slope01);
            APTempAltitude = aircraftPhys.Altitude + deltaSafeAltitude;
            SetSafeAltitude(APTempAltitude); // mark it, later we need as to compute approach slope needed for landing

            // When there is too little room, the aircraft slows down and spirals. Rays 40 degrees
            // to each side measure clearance, and the side with the farther hit is chosen by sign,
            // with a larger spiral factor after repeated hits.
            if (planarDist < minDistToFlatRad) // if we cannot help it
            {
                // temporary, searching for left or right, if both exist
                APTempSpeed = Mathf.Min(APTempSpeed, aircraftPhys.GearUpWarningSpeed); // decrease turn rad, anyway decrease speed

                float distLeft, distRight;
                Vector3 flatCrtVelo_norm = Useful.GetPlanarVector(crtVelo_norm, true);
                Vector3 sideCheckLeft = Useful.RotateVectorInPlane(flatCrtVelo_norm, -40.0f);
                if (Physics.Raycast(pos, sideCheckLeft, out hit, 1800.0f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
                {
                    distLeft = hit.distance;
                }
                else
                {
                    distLeft = 1800.0f;
                }

                Vector3 sideCheckRight = Useful.RotateVectorInPlane(flatCrtVelo_norm, 40.0f);
                if (Physics.Raycast(pos, sideCheckRight, out hit, 1800.0f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
                {
                    distRight = hit.distance;
                }
                else
                {
                    distRight = 1800.0f;
                }

                float dotDevAngle = Mathf.Lerp(0.1f, 0.35f, safetyHeight01);
                SetParametricPath((distLeft > distRight) ? -dotDevAngle : dotDevAngle, 1.0f);
            }
            else
            {
                // For a checkpoint or loiter destination, the deviation heads toward that
                // destination at its safe altitude instead of along the blocked path.
                if (destTransitPath != null && destTransitPath.Segment == null) // not a landing path
                {
                    dirToLastVisible = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location) - pos;
                    APTempAltitude = GetSafeAltitude();
                }

                APTempHeading = Useful.GetVectorHeading(dirToLastVisible); // this overrides transit path heading
                // The deviation length is the planar distance plus 50. Its end resumes the stored
                // destination through the resume extension.
                SetParametricPath(0.0f, planarDist + 50.0f);
            }
        }
        else
        {
            // No hit, but slow and climbing steeply: the normal path is rebuilt, which may lower
            // the climb.
            if (aircraftPhys.ForwardSpeed < aircraftPhys.LandingSpeedRequiredNow)
            {
                if (aircraftPhys.VeloNorm.y > APSafeSlopeCoef * PathsManager.SafeMaxSlopeUp)
                {
                    OnResumePath(); // back to normal path
                    distCheckedForCollisions = 1400.0f; // shorten next check of collisions
                    return;
                }
            }

            distCheckedForCollisions = 1800.0f;
        }
    }

    /// <summary>
    /// The safe altitude stored with the destination is only ever raised here, never lowered.
    /// </summary>
    private void SetSafeAltitude(float altitudeAboveCollision)
    {
        if (destTransitPath != null && destTransitPath.Data1 < altitudeAboveCollision)
        {
            destTransitPath.Data1 = altitudeAboveCollision; // update safe alt WS
        }
    }
    /// <summary>
    /// Returns the stored safe altitude, or 0 when there is none. Given a location, the value is
    /// returned only if it matches the destination in x and z; a zero vector means no location, so
    /// a point exactly at the origin is treated as no location.
    /// </summary>
    private float GetSafeAltitude(Vector3 loc = default(Vector3))
    {
        if (destTransitPath != null && destTransitPath.Data1 > 0.0f)
        {
            if (loc != Vector3.zero)
            {
                Vector3 destLoc = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
                if (Mathf.Approximately(loc.x, destLoc.x) && Mathf.Approximately(loc.z, destLoc.z))
                { // ok
                    return destTransitPath.Data1;
                }
            }
            else
            {
                return destTransitPath.Data1;
            }
        }

        return 0.0f;
    }
    /// <summary>
    /// Climbs of more than 1 unit blend between APSafeSlopeCoef at landing speed and APSlopeCoef at
    /// full-lift speed. Example: halfway between them, with 0.6 and 1.0, gives 0.8. Level flight
    /// and descents use APSlopeCoef.
    /// </summary>
    private float GetUsableSlopeCoef(float nextAltitudeWS)
    {
        if (nextAltitudeWS > transform.position.y + 1.0f) // climb
        {
            float adapt = Mathf.InverseLerp(aircraftPhys.LandingSpeed, aircraftPhys.FullLiftSpeed, aircraftPhys.ForwardSpeed);
            return Mathf.Lerp(APSafeSlopeCoef, APSlopeCoef, adapt);
        }

        return APSlopeCoef;
    }

    private void DebugUpdate(Vector3 posTarget, Vector3? posTargetFar)
    {
        if (DebugShowChasePoint != 0 && debugChasePoint != null)
        {
            // When the AI becomes inactive, markers and lines are hidden once and the state is set
            // to -1, so later steps skip that work.
            if (!active)
            {
                if (DebugShowChasePoint == 1)
                {
                    debugChasePoint.gameObject.SetActive(false);
                    debugChasePointFar.gameObject.SetActive(false);

                    if (debugLinesParent != null)
                    {
                        foreach (Transform t in debugLinesParent)
                        {
                            t.gameObject.SetActive(false);
                        }
                    }

                    DebugShowChasePoint = -1;
                }
                return;
            }

            DebugShowChasePoint = 1;

            debugChasePoint.gameObject.SetActive(true);
            debugChasePoint.position = posTarget;
            if (posTargetFar.HasValue)
            {
                debugChasePointFar.position = posTargetFar.Value;
                debugChasePointFar.gameObject.SetActive(true);
            }
            else
            {
                debugChasePointFar.gameObject.SetActive(false);
            }

            // draw segment path
            if (debugLinesParent != null)
            {
                // first segment's start
                // last segment's end
                int step = 0;
                // Walks the tracked segments from last to first. Each segment uses three children
                // in turn, one for the start, one for the middle and one for the end. Children
                // left over after the first segment are hidden.
                LinkedListNode<PathSegment> rev = chasePoint.SegmentsSpan.Last;
                foreach (Transform t in debugLinesParent)
                {
                    if (rev != null)
                    {
                        PathSegment crt = rev.Value;

                        float halfScale;
                        Vector3 pos, forward;
                        if (step == 2)
                        {
                            halfScale = crt.EndLength * 0.5f;
                            forward = crt.PointEnd.Forward;
                            pos = crt.PointEnd.Position - forward * halfScale;
                            
                            rev = rev.Previous;
                            step = 0;
                        }
                        else
                        {
                            if (step == 0)
                            {
                                halfScale = crt.StartLength * 0.5f;
                                forward = crt.PointStart.Forward;
                                pos = crt.PointStart.Position + forward * halfScale;
                            }
                            else // 1
                            {
                                halfScale = crt.MidLengthHalf;
                                forward = crt.Forward;
                                pos = crt.Position;
                            }
                            
                            ++step;
                        }

                        t.position = pos;
                        t.rotation = Quaternion.LookRotation(forward);
                        // The look rotation points z along the segment, and the 90 degree turn
                        // about right lines up the child's y axis with it, so scaling y by the
                        // half-length stretches the child along the segment.
                        t.RotateAround(pos, t.right, 90.0f);
                        Useful.ChangeTransformLocalScale(t, Useful.ElemName.Y, halfScale);

                        t.gameObject.SetActive(true);
                    }
                    else
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once brake input reaches full, it starts averaging forward acceleration per speed bucket in
    /// km/h. Each sample goes into the first bucket whose speed is at least the current speed, and
    /// that bucket's y shows the running average.
    /// </summary>
    private void TempMeasureDecelerations(float dt)
    {
        if (averageDecels == null)
        {
            if (aircraftPhys.BrakesInput < 1.0f)
                return; // wait

            averageDecels = new Useful.Averager[TestSpeedDecel.Length];
            for (int i = averageDecels.Length - 1; i >= 0; --i)
            {
                averageDecels[i] = new Useful.Averager();
            }
        }

        float speed = aircraftPhys.ForwardSpeed * Useful.MStoKMH; // go for km/h, feel more comfortable
        float acc = Vector3.Dot(aircraftPhys.Acceleration, aircraftPhys.Forward);

        // insert into slots
        if (speed > 0.1f)
        {
            for (int i = 0; i < TestSpeedDecel.Length; ++i)
            {
                float spd = TestSpeedDecel[i].x;
                if (speed <= spd)
                {
                    averageDecels[i].AddDataPoint(acc);
                    TestSpeedDecel[i].y = averageDecels[i].CrtAverage;

                    break;
                }
            }
        }
    }

    protected bool active;
    protected AircraftPhysics aircraftPhys;
    /// <summary>
    /// Owns the path-following state. It is created in Awake and read by nearly every method
    /// afterward.
    /// </summary>
    ChasePoint chasePoint;

    protected bool isGrounded;

    /// <summary>
    /// Stop distance from the first TurnRadSpeedDist entry. It is the floor for every other entry's
    /// stop distance.
    /// </summary>
    float minDistAhead;

    /// <summary>
    /// pathDirAhead, aimDirClose and aimDirFar are written by ComputeAimDirection and read by
    /// ComputeSteerParams and ComputeYawPitchRollGear in the same step. The latter normalizes the
    /// aim vectors in place.
    /// </summary>
    Vector3 pathDirAhead;
    Vector3 aimDirClose;
    Vector3 aimDirFar;

    /// <summary>
    /// Set during attitude computation and read in the next step by aiming, which then looks up and
    /// scans ahead, and by throttle, which then aims for full-lift speed or full throttle.
    /// </summary>
    bool highGManeuver;

    /// <summary>
    /// Destination of the current generated path, kept across deviations. It is null when no
    /// destination is pending.
    /// </summary>
    SegProj destTransitPath;

    /// <summary>
    /// Remaining distance before the next collision probe. Values of 1200 or below trigger one, and
    /// 0 forces it immediately.
    /// </summary>
    float distCheckedForCollisions;
    float incHeightAfterCollision;

    bool toRemovePath;
    int canAutoReturn;

    public Vector2[] TestSpeedDecel;

    Useful.Averager[] averageDecels;

    Transform debugChasePoint, debugChasePointFar, debugLinesParent;

    enum Intention
    {
        Landing = 0,
        TakeOff = 1,
        Flying = 2,

        Undefined = 255
    }
    /// <summary>
    /// Current flight phase. Landing, TakeOff and Flying choose the branches of attitude and
    /// throttle, and Undefined is resolved from ground distance in Start.
    /// </summary>
    Intention crtIntention;
}
