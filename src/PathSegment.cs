/*
 * Models one path segment between two PathPoints as three pieces: a start piece along the start
 * point's forward direction, a straight middle piece, and an end piece running into the end point
 * along its forward direction. ComputeGeometry derives the piece lengths, puts the segment's
 * transform at the centre of the middle piece, and caches the lengths that the position,
 * direction, turn-radius and projection queries read; Awake runs it and then derives two turn
 * radii. Locations are relative values from 0 at PointStart to 1 at PointEnd. A Params array of
 * kind/value pairs holds per-segment rules read by the Prms methods, and Create, SubDivide and
 * PrepareDestroy build, split and detach segments.
 */
using UnityEngine;
using System;

public sealed class PathSegment : PathItem
{
    #region Public types and constants
    /// <summary>
    /// Sentinel values for the endsLength argument of Create; any other value is taken as an
    /// absolute end length.
    /// </summary>
    public const float CurvedFlag = -1;
    public const float StraightFlag = 0;
    
    /// <summary>
    /// The cap of 0.4 matches the limit Create applies when converting an absolute end length to a
    /// relative one.
    /// </summary>
    public const float DefaultCurveRelLengths = 0.25f;  // <= 0.4f
    public const float DefaultStraightRelLengths = 0.05f;
    public const float ExtremitiesMinLen = 0.1f;
    /// <summary>
    /// Used as the minimum share of total length in the turn-radius blend and as the snap distance
    /// in MovePosition.
    /// </summary>
    public const float ExtremitiesMinLen2 = 0.2f;
    /// <summary>
    /// Radius reported where the path is treated as straight.
    /// </summary>
    public const float TurnRadiusLarge = 1e6f;
    
    public const float SpeedLimitLarge = 100000f;
    /// <summary>
    /// 80 km/h converted to m/s, about 22.2.
    /// </summary>
    public const float TaxiwaySpeedLimitMS = 80 / 3.6f;

    /// <summary>
    /// 400 km/h converted to m/s, about 111.1.
    /// </summary>
    public const float ApproachSpeedLimitMS = 400 / 3.6f;

    /// <summary>
    /// Turn angles from 170° to 179° blend the turn-radius base length in Awake; 179° and above
    /// counts as straight.
    /// </summary>
    const float AngleRad179Deg = 179 * Mathf.Deg2Rad;
    const float AngleRad170Deg = 170 * Mathf.Deg2Rad;

    public enum ParamKind
    {
        Street = 0,
        Taxiway = 16,
        Runway = 20,
        StartTakeOff = 28,
        Flight = 30,                // airplane altitude in ft.
        FinalApproach = 36,         // Rel location on that segment from where final approach ends.
        EntryApproach = 40,         // Rel location on that segment (from segment to next one) from where entry approach begins.
        SpeedLimit = 100,
        ForwardReverse = 110,       // 0 = forward, 1 = reverse, 2 = both ways
        CrossRoadFlavour = 120,     // pedestrian crossroad name
        NoCollisionCheck = 181,     // must be sensitive to being on parent segment for extendable sub-paths, 
                                    // don't check collisions from 0 to seg.RelSpeedLimit[n-1] (speed limit on previous segment)
        ReachedCheckpoint = 180,
        ChangePath = 200,
        ExtendPath = 201,           // for extendable paths - corresponds to the END of this segment!
        ResumePath = 208,           // if not found, use ExtendPath, which is set for the last segment but could as well be set for the first!
        RemovePath = 209,           // for sub-path to be destroyed from where it joined the main
        RestrictToAgent = 210,      // segment can be freely chosen only by agentType, or nobody if not present;
                                    // if agent not present on segment, other agents can choose it arbitrarily.
        DontChooseAtStart = 250,    // segment cannot be chosen, at start, by any(0) or specific (1) agent type, 0 or agentId

    }

    /// <summary>
    /// One rule attached to a segment: a kind plus a string value that the Prms methods parse on
    /// demand, so one struct type serves integer, float and text values.
    /// </summary>
    [Serializable]
    public struct Param
    {
        public ParamKind Kind;
        public string Value;

        public Param(ParamKind kind, string val = "")
        {
            Kind = kind;
            Value = val;
        }

        public int ParseValueInt()
        {
            return Useful.TryParseInt(Value);
        }

        public float ParseValueFloat()
        {
            return Useful.TryParseFloat(Value);
        }
    }

    #endregion

    #region Public fields
    public int SegmentId;
    public PathPoint PointStart, PointEnd;

    /// <summary>
    /// Fraction of the straight start-to-end distance taken by the start piece; ComputeGeometry
    /// overwrites it when given an absolute length.
    /// </summary>
    [Range(0.05f, 0.45f)]
    public float StartRelLength = DefaultCurveRelLengths;

    [Range(0.05f, 0.45f)]
    public float EndRelLength = DefaultCurveRelLengths;

    [Space(6f)]
    public Param[] Params;

    #endregion

    #region Private fields
    /// <summary>
    /// Cached by ComputeGeometry and serialized so values computed outside play mode are kept with
    /// the object.
    /// </summary>
    [SerializeField, HideInInspector]
    private float totalLength;

    [SerializeField, HideInInspector]
    private float startLength;

    [SerializeField, HideInInspector]
    private float endLength;

    [SerializeField, HideInInspector]
    private float midLengthHalf;

    #endregion

    #region Properties

    /// <summary>
    /// The owning path is taken from the start point, so PointStart must be assigned before this is
    /// read.
    /// </summary>
    public override Path PathParent
    {
        get { return PointStart.Path; }
    }

    public float TotalLength { get { return totalLength; } }
    public float StartLength { get { return startLength; } }
    public float EndLength { get { return endLength; } }

    /// <summary>
    /// Full length of the middle piece, stored as a half because queries measure from its centre.
    /// </summary>
    public float MidLength { get { return midLengthHalf + midLengthHalf; } }
    public float MidLengthHalf { get { return midLengthHalf; } }
    /// <summary>
    /// Share left for the middle piece; with both ends at 0.25 it is 0.5.
    /// </summary>
    public float MidRelLength { get { return 1 - StartRelLength - EndRelLength; } }

    /// <summary>
    /// Set in Awake; GetTurnRadius returns these near each end.
    /// </summary>
    public float TurnRadStart { get; private set; }
    public float TurnRadEnd { get; private set; }

    #endregion

    #region Public methods
    /// <summary>
    /// Computes geometry from the relative lengths, then a turn radius at each end from the planar
    /// angle between the middle piece and that end point's direction.
    /// </summary>
    private void Awake()
    {
        this.ComputeGeometry();

        Vector3 forward = Useful.GetPlanarVector(Forward, true);

        Vector3 pointForward = Useful.GetPlanarVector(this.PointStart.Forward, true);
        // The start point's direction is negated, so a point facing the same way as the middle
        // piece gives 180°, which counts as straight.
        float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(forward, -pointForward), -1.0F, 1.0F));
        if (angle < AngleRad179Deg)
        {
            // Below 170° the blend is 0 and the shorter base length is used; it moves to the
            // longer one as the angle nears 179°.
            float blend = Mathf.InverseLerp(AngleRad170Deg, AngleRad179Deg, angle);
            float turnLen = Mathf.Min(this.startLength, this.totalLength * DefaultCurveRelLengths);
            float mainLen = Mathf.Max(this.startLength, this.totalLength * ExtremitiesMinLen2);
            // Example: a 90° angle, startLength 5 and totalLength 40 give blend 0, turnLen min(5,
            // 10) = 5 and radius tan(45°) × 5 = 5.
            this.TurnRadStart = Mathf.Tan(angle * 0.5F) * Mathf.Lerp(turnLen, mainLen, blend);
        }
        else
        {
            this.TurnRadStart = TurnRadiusLarge;
        }

        pointForward = Useful.GetPlanarVector(this.PointEnd.Forward, true);
        // Same test at the end, with the middle direction negated so an aligned end point again
        // gives 180°.
        angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(-forward, pointForward), -1.0F, 1.0F)); 
        if (angle < AngleRad179Deg)
        {
            float blend = Mathf.InverseLerp(AngleRad170Deg, AngleRad179Deg, angle);
            float turnLen = Mathf.Min(this.endLength, this.totalLength * DefaultCurveRelLengths);
            float mainLen = Mathf.Max(this.endLength, this.totalLength * ExtremitiesMinLen2);
            this.TurnRadEnd = Mathf.Tan(angle * 0.5F) * Mathf.Lerp(turnLen, mainLen, blend);
        }
        else
        {
            this.TurnRadEnd = TurnRadiusLarge;
        }

    }

    /// <summary>
    /// Updates the segment geometry based on position and orientation of 2 points in the path.
    /// </summary>
    /// <param name="lengthStart">Location of curve/straight handover for start of segment, in absolute terms</param>
    /// <param name="lengthEnd">Location of curve/straight separator for end of segment, in absolute terms.</param>
    public void ComputeGeometry(float lengthStart = -1, float lengthEnd = -1)
    {
        // The relative lengths are fractions of this straight distance between the points, not of
        // totalLength.
        float straightDistance = Vector3.Distance(this.PointStart.LocalPosition, this.PointEnd.LocalPosition);
        float lenMaxEnd;

        lenMaxEnd = straightDistance * 0.45f;  // Ends are limited to 45% of the straight line

        // A positive argument is an absolute length, capped and written back as a relative length;
        // otherwise the stored relative length is used. Example: distance 20 and lengthStart 12
        // cap to 9, so StartRelLength becomes 0.45.
        if (lengthStart > 0)
        {   // defined via lengths
            this.startLength = (lengthStart <= lenMaxEnd) ? lengthStart : lenMaxEnd;
            StartRelLength = startLength / straightDistance;
        }
        else
        {    // defined via relative lengths
            this.startLength = StartRelLength * straightDistance;
        }
        if (lengthEnd > 0)
        {   // defined via lengths
            this.endLength = (lengthEnd <= lenMaxEnd) ? lengthEnd : lenMaxEnd;
            EndRelLength = endLength / straightDistance;
        }
        else
        {    // defined via relative lengths
            this.endLength = EndRelLength * straightDistance;
        }

        // point2 and point3 are the inner ends of the start and end pieces, which bound the middle
        // piece.
        Vector3 point2 = PointStart.Position + PointStart.Forward * this.startLength;
        Vector3 point3 = PointEnd.Position - PointEnd.Forward * this.endLength;
        Vector3 segmentForward = point3 - point2;

        // The transform is moved to the middle piece's centre and turned along it, which
        // GetMidPoint, GetPosition and the projection code rely on.
        base.transform.position = (point2 + point3) * 0.5f;
        base.transform.rotation = Quaternion.LookRotation(segmentForward);
        float dist = segmentForward.magnitude;
 
        // totalLength is what relative locations are scaled by in the conversion methods.
        totalLength = this.startLength + dist + this.endLength;
        midLengthHalf = dist * 0.5f;
    }

    /// <summary>
    /// Recomputes the geometry using the distances from each end point to the nearest end of the middle part.
    /// </summary>
    public void ComputeGeometrySidesLengths()
    {
        // Measures each point's distance to the nearer end of the middle piece placed by the last
        // ComputeGeometry and passes those as absolute lengths, so the ends of the middle piece
        // keep their distance from moved points.
        float lenStart, lenEnd;

        Vector3 delta = this.GetMidPoint(-1) - this.PointStart.Position;
        
        lenStart = delta.magnitude;


        delta = this.GetMidPoint(1) - this.PointEnd.Position;
        lenEnd = delta.magnitude;


        this.ComputeGeometry(lenStart, lenEnd);
    }

    /// <summary>
    /// Replaces the whole Params array with a copy of the arguments.
    /// </summary>
    public void SetParams(params Param[] prms)
    {
        int n = prms.Length;

        Array.Resize(ref Params, n);
        Array.Copy(prms, Params, n);
    }

    /// <summary>
    /// Overwrites the first param of the same kind; when there is none, appends only if allowAppend
    /// is true and otherwise does nothing.
    /// </summary>
    public void AppendModifyParams(Param prm, bool allowAppend = true)
    {
        int n = Array.FindIndex(Params, (Param p) => { return p.Kind == prm.Kind; });

        if (n < 0)
        {
            if (allowAppend)    // not found - append
            {
                n = Params.Length;
                Array.Resize(ref Params, n + 1);
                Params[n] = prm;
            }

            return;
        }

        // found same param kind - replace it
        Params[n] = prm;
    }

    /// <summary>
    /// Replaces this segment's params with a copy of the source segment's array.
    /// </summary>
    public void PrmsCopyFromOther(PathSegment srcSegment)
    {
        int n = srcSegment.Params.Length;

        Array.Resize(ref Params, n);
        Array.Copy(srcSegment.Params, Params, n);

    }

    public bool PrmsIsOfKind(ParamKind paramKind)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == paramKind)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first matching param's parsed value, or int.MinValue when the kind is absent.
    /// </summary>
    public int PrmsIntValue(ParamKind paramKind)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == paramKind)
                return p.ParseValueInt();
        }

        return int.MinValue;
    }

    /// <summary>
    /// Returns the first matching param's parsed value, or float.MinValue when the kind is absent.
    /// </summary>
    public float PrmsFloatValue(ParamKind paramKind)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == paramKind)
                return p.ParseValueFloat();
        }

        return float.MinValue;
    }

    /// <summary>
    /// Walks params in order: Flight, FinalApproach, Taxiway and Street entries overwrite the
    /// running limit, so the last one applying wins, while the first SpeedLimit returns at once.
    /// Example: Street "50" then SpeedLimit "30" gives 30 / 3.6 ≈ 8.33 m/s; no matching params
    /// gives SpeedLimitLarge.
    /// </summary>
    public float PrmsSpeedLimitMS(float relLocation)
    {
        float limit = SpeedLimitLarge;
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.Flight)
            {
                float val = p.ParseValueFloat();
                // A positive value is divided by 3.6 like the km/h entries; zero or less leaves
                // the limit unchanged.
                if (val > 0)
                    limit = val * (1 / 3.6f);

                continue;
            }
   
            if (p.Kind == ParamKind.FinalApproach)
            {
                float val = p.ParseValueFloat();
                // Past the given relative location the approach limit applies; before it this
                // entry changes nothing.
                if (relLocation > val)
                    limit = ApproachSpeedLimitMS;

                continue;
            }

            if (p.Kind == ParamKind.Taxiway)
            {
                limit = TaxiwaySpeedLimitMS;
                continue;
            }

            if (p.Kind == ParamKind.Street)
            {
                limit = p.ParseValueFloat() * (1 / 3.6f); // kmH to m/sec
                continue;
            }

            if (p.Kind == ParamKind.SpeedLimit)
                return p.ParseValueFloat() * (1 / 3.6f); // kmH to m/sec
        }
        return limit;
    }

    /// <summary>
    /// Value of the first ForwardReverse param, or 0 when none exists.
    /// </summary>
    public int PrmsForwardReverse()
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.ForwardReverse)
                return p.ParseValueInt();
        }

        return 0;
    }

    /// <summary>
    /// Only the first StartTakeOff param is checked; true once relLocation is past its value.
    /// </summary>
    public bool PrmsStartTakeOff(float relLocation)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.StartTakeOff)
                return relLocation > p.ParseValueFloat();
        }

        return false;
    }

    /// <summary>
    /// Only the first FinalApproach param is checked; true once relLocation is past its value.
    /// </summary>
    public bool PrmsFinalApproachLanding(float relLocation)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.FinalApproach)
                return relLocation > p.ParseValueFloat();
        }

        return false;
    }

    /// <summary>
    /// Target of the first ChangePath param, or -1 when the segment has none.
    /// </summary>
    public int PrmsChangePathId()
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.ChangePath)
                return p.ParseValueInt();
        }

        return -1;
    }

    /// <summary>
    /// Value of the first ExtendPath param, or 0 when absent.
    /// </summary>
    public float PrmsExtendableDist()
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.ExtendPath)
                return p.ParseValueFloat();
        }

        return 0;
    }

    /// <summary>
    /// Any DontChooseAtStart param with value 0 blocks every agent type; one equal to the agent
    /// type blocks only that type.
    /// </summary>
    public bool PrmsCanChooseAtStart(Path.AgentType agentType)
    {
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.DontChooseAtStart)
            {
                var restrictType = p.ParseValueInt();
                if (restrictType == 0 || restrictType == (int)agentType)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// With no RestrictToAgent params every agent may choose; with some, only an agent type listed
    /// in one of them may. Example: params 2 and 3 allow type 3 and refuse type 1.
    /// </summary>
    public bool PrmsCanChoose(Path.AgentType agentType)
    {
        int agenType = (int)agentType;
        bool canChoose = true;
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.RestrictToAgent)
            {
                if (p.ParseValueInt() == agenType)
                    return true;            // its only for our (but others too- same way) agent type
                
                canChoose = false;          // for now, but may be overridden if others are allowed
            }
        }

        return canChoose;                   // no agent type or others allowed, we can choose
    }

    /// <summary>
    /// A null flavour means no filter and always matches; otherwise an exact string match with a
    /// CrossRoadFlavour param is needed.
    /// </summary>
    public bool PrmsHasCrossRoadFlavour(String flavour)
    {
        if (flavour == null)
            return true;

        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.CrossRoadFlavour && p.Value == flavour)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Not clamped, so values outside 0..1 give distances beyond the segment.
    /// </summary>
    public float ConvertRelLocationToDist(float relLocation)
    {
        return relLocation * totalLength;
    }

    /// <summary>
    /// Clamped, so distances past either end map to 0 or 1.
    /// </summary>
    public float ConvertDistToRelLocation(float dist)
    {
        return Mathf.Clamp01(dist / totalLength);
    }

    #endregion

    #region Private methods
    /// <summary>
    /// sideSign -1 gives the start of the middle piece and +1 its end.
    /// </summary>
    private Vector3 GetMidPoint(float sideSign)
    {
        return Position + sideSign * Forward * this.midLengthHalf;
    }
    #endregion

    #region Sample Collision methods

    /// <summary>
    /// Blends direction over a window twice the length of each end piece, capped at half the
    /// segment: within it the direction slerps between the end point's forward and the middle
    /// direction. Example: StartRelLength 0.25 gives a window to 0.5, and relLocation 0.25 lies
    /// halfway through the blend.
    /// </summary>
    public Vector3 GetNormalDirection(float relLocation)
    {
        float slen = Mathf.Min(0.5f, this.StartRelLength + this.StartRelLength);
        Vector3 normalDir;

        if (relLocation > slen)
        {
            slen = Mathf.Min(0.5f, this.EndRelLength + this.EndRelLength);
            if (relLocation > 1 - slen)
                normalDir = Vector3.Slerp(Forward, this.PointEnd.Forward, (relLocation - (1 - slen)) / slen);
            else
                normalDir = Forward;
        }
        else
        {
            normalDir = Vector3.Slerp(this.PointStart.Forward, Forward, relLocation / slen);
        }

        return normalDir;
    }

    /// <summary>
    /// Step version of GetNormalDirection: the end point's direction inside each end piece, the
    /// middle direction between them.
    /// </summary>
    public Vector3 GetApproxNormalDirection(float relLocation)
    {
        if (relLocation <= this.StartRelLength)
            return this.PointStart.Forward;

        
        if (relLocation >= 1 - this.EndRelLength)
            return this.PointEnd.Forward;

        
        return Forward;
    }

    /// <summary>
    /// The end radius is reported over twice each end piece's relative length, measured from its
    /// own half. Example: StartRelLength 0.05 gives TurnRadStart below 0.1 and TurnRadiusLarge from
    /// 0.1 to 0.5.
    /// </summary>
    public float GetTurnRadius(float relLocation)
    {
        if (relLocation < 0.5f)
            return (relLocation < this.StartRelLength + this.StartRelLength) ? TurnRadStart : TurnRadiusLarge;
        else
            return (relLocation > 1 - (this.EndRelLength + this.EndRelLength)) ? TurnRadEnd : TurnRadiusLarge; 
   }

    /// <summary>
    /// Returns the position on this segment at the given relative location.
    /// </summary>
    /// <param name="relLocation">Relative location from start of segment (0..1)</param>
    /// <returns></returns>
    public Vector3 GetPosition(float relLocation)
    {
        // Out-of-range locations snap to the end points.
        if (relLocation <= 0)
            return PointStart.Position;

        if (relLocation >= 1)
            return PointEnd.Position;

        // Inside the start piece position moves linearly along the start point's forward, reaching
        // point2 at StartRelLength.
        if (relLocation <= this.StartRelLength)
        {
            return PointStart.Position + PointStart.Forward * this.startLength * (relLocation / this.StartRelLength);
        }

        // Factor 1 at relLocation = 1 - EndRelLength gives point3, falling to 0 at relLocation 1,
        // which gives PointEnd.
        if (relLocation >= 1 - this.EndRelLength)
        {
            return PointEnd.Position - PointEnd.Forward * this.endLength * (1 - (relLocation + this.EndRelLength - 1) / this.EndRelLength);
        }

        // blend runs 0..1 across the middle piece, so 2 × blend - 1 spans -1..1 around the centre;
        // with both ends 0.25, relLocation 0.5 returns Position.
        float blend = Mathf.InverseLerp(this.StartRelLength, 1 - this.EndRelLength, relLocation);
        

        return Position + Forward * midLengthHalf * (2 * blend - 1);
    }

    public Vector3 GetPositionByDist(float dist)
    {
        return GetPosition(ConvertDistToRelLocation(dist));
    }

    /// <summary>
    /// Advances by moveDistance and returns the unused remainder in moveDistance, with relLocation
    /// left at 0 or 1 when an end is passed. Example: totalLength 100, relLocation 0.9 and
    /// moveDistance 15 reach 105, so moveDistance becomes 5 and PointEnd is returned.
    /// </summary>
    public Vector3 MovePosition(ref float relLocation, ref float moveDistance, bool snapToEnd = false)
    {
        relLocation = Mathf.Clamp01(relLocation);
        float distOnSegment = ConvertRelLocationToDist(relLocation);
        float dist = distOnSegment + moveDistance;
        if (dist < 0)
        {
            // The remainder stays negative: relLocation 0.1 on length 100 with a move of -15
            // leaves -5.
            moveDistance = moveDistance + distOnSegment;
            relLocation = 0;
            return PointStart.Position;
        }

        if (dist > totalLength)
        {
            moveDistance = moveDistance - (totalLength - distOnSegment);
            relLocation = 1;
            return PointEnd.Position;
        }

        moveDistance = 0;
        // When asked, a stop closer than ExtremitiesMinLen2 to the end is snapped onto PointEnd.
        if (snapToEnd && totalLength - dist < ExtremitiesMinLen2)
        {
            relLocation = 1;
            return PointEnd.Position;
        }

        relLocation = ConvertDistToRelLocation(dist);
        return GetPosition(relLocation);
    }

    /// <summary>
    /// Builds two candidate projections on the half of the segment that contains the point, the end
    /// piece and the middle piece, each clamped to its piece and flagged by whether it fell inside;
    /// a single inside candidate wins, otherwise the one SegProj's &lt;= operator ranks lower.
    /// </summary>
    public SegProj FindPointProjection(Vector3 point)
    {
        SegProj risePt, midPt;
        float delta2EndStart;

        // Signed distance of the point along the middle direction from its centre; zero or less
        // selects the start half.
        float delta2EndMid = Vector3.Dot(point - this.Position, this.Forward);
        if (delta2EndMid <= 0)   // beyond middle of rise
        {
            delta2EndStart = Vector3.Dot(point - this.PointStart.Position, this.PointStart.Forward);
            if (delta2EndStart < 0)   // beyond point pt1
            {
                risePt = new SegProj(this, point, PointStart.Position, 0, false);
            }
            else if (delta2EndStart <= this.startLength)   // our point is between pt1 and outside of rise start
            {
                // Relative location scales linearly over the start piece, from 0 at PointStart to
                // StartRelLength at point2.
                risePt = new SegProj(this, point, PointStart.Position + PointStart.Forward * delta2EndStart,
                    delta2EndStart / startLength * StartRelLength, true);
            }
            else   // beyond outside of rise
            {
                risePt = new SegProj(this, point, PointStart.Position + PointStart.Forward * startLength, StartRelLength, false);
            }

            if (delta2EndMid >= -this.midLengthHalf)
            {
                // Maps -midLengthHalf..0 onto StartRelLength..StartRelLength + MidRelLength / 2,
                // so the middle piece's share is split evenly around its centre.
                midPt = new SegProj(this, point, Position + Forward * delta2EndMid, StartRelLength + MidRelLength * 0.5f * (1 + delta2EndMid / midLengthHalf), true);
            }
            else  // point is beyond angle rise, so it is same as rise start
            {
                midPt = new SegProj(this, point, Position - Forward * midLengthHalf, StartRelLength, false);
            }

            if (risePt.IsInside == midPt.IsInside)
                return risePt <= midPt ? risePt : midPt;
            else
                return risePt.IsInside ? risePt : midPt;
        }

        SegProj angPt;
        // Distance measured backwards from PointEnd along its forward, mirroring the start-piece
        // test.
        float delta2EndPtAngle = Vector3.Dot(point - this.PointEnd.Position, -this.PointEnd.Forward);
        if (delta2EndPtAngle < 0)   // beyond end of rise
        {
            angPt = new SegProj(this, point, PointEnd.Position, 1, false);
        }
        else if (delta2EndPtAngle <= this.endLength)   // our point is between end of straight angle and end of rise
        {
            // Relative location runs from 1 at PointEnd down to 1 - EndRelLength at point3.
            angPt = new SegProj(this, point, PointEnd.Position - PointEnd.Forward * delta2EndPtAngle,
                1 - delta2EndPtAngle / endLength * EndRelLength, true);
        }
        else   // beyond outside of rise
        {
            angPt = new SegProj(this, point, PointEnd.Position - PointEnd.Forward * endLength, 1 - EndRelLength, false);
        }

        if (delta2EndMid <= midLengthHalf)
        {
            midPt = new SegProj(this, point, Position + Forward * delta2EndMid, StartRelLength + MidRelLength * 0.5f * (1 + delta2EndMid / midLengthHalf), true);
        }
        else  // point is beyond angle rise, so it is same as rise end
        {
            midPt = new SegProj(this, point, Position + Forward * midLengthHalf, 1 - EndRelLength, false);
        }

        if (angPt.IsInside == midPt.IsInside)
            return angPt <= midPt ? angPt : midPt;
        else
            return angPt.IsInside ? angPt : midPt;
    }
    #endregion
    #region Gizmos
    protected override Color SelectedGizmoColor
    {
        get { return C1; }
    }

    protected override Color NormalGizmoColor
    {
        get { return C2; }
    }

    /// <summary>
    /// C2 is C1 blended halfway toward white.
    /// </summary>
    private static readonly Color C1 = new Color(0.0f, 0.8f, 0.2f);
    private static readonly Color C2 = Color.Lerp(C1, Color.white, 0.5f);

    const float GizmoDim = 1.2F;
    private static Vector3 GizmoSize = Vector3.one * GizmoDim;

    /// <summary>
    /// Draws the middle piece and end piece in the segment colour, a cube at the centre and the
    /// start piece in the point colour; nothing is drawn while either point is unset.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (PointStart == null || PointEnd == null || !CanDrawGizmo())
            return;

        Gizmos.color = GetCurrentGizmoColor();
        Vector3 l, r;

        l = this.GetMidPoint(-1);
        r = this.GetMidPoint(1);
        Gizmos.DrawLine(l, r);
        Gizmos.DrawLine(r, this.PointEnd.Position);
        Gizmos.DrawCube(Position, GizmoSize);
        Gizmos.color = PathPoint.C1;
        Gizmos.DrawLine(PointStart.Position, l);
    }

    /// <summary>
    /// Static, so it rescales the gizmo cube of every segment; starting from the base size keeps
    /// repeated calls from compounding.
    /// </summary>
    public static void RefreshGizmosScale(float scaleXZ, float scaleY = 1)
    {
        GizmoSize = Vector3.one * GizmoDim;
        GizmoSize.x *= scaleXZ;
        GizmoSize.y *= scaleY;
        GizmoSize.z *= scaleXZ;
        
    }
    #endregion


    #region Creation, Manipulation

    public override bool CanLinkTo(PathItem other)
    {
        return false;           // we cannot be linked to anything
    }

    public void ResetName()
    {
        // Example: SegmentId 7 from point 3 to point 4 on a non-extending path gives
        // "Seg_007_(003-004)".
        name = String.Format("Seg{0}{1:000}_({2:000}-{3:000})", 
            Path.ExtendingPath ? "Ex_" : "_", SegmentId, PointStart.PointId, PointEnd.PointId);
    }


    /// <summary>
    /// Instantiates the prefab under the start point's path and takes the path's NextSegmentId
    /// without advancing it. Example: endsLength 6 over distance 20 gives relative ends of 0.3,
    /// while over distance 10 the 0.6 result is capped to 0.4.
    /// </summary>
    public static PathSegment Create(PathPoint pointStart, PathPoint pointEnd, float endsLength, PathsManager manager)
    {
        Path path = pointStart.Path;
        GameObject go = UnityEngine.Object.Instantiate(manager.PathSegmentPrefab) as GameObject;
        go.transform.parent = path.transform;

        PathSegment segment = go.GetComponent<PathSegment>();

        segment.SegmentId = path.NextSegmentId;
        segment.PointStart = pointStart;
        segment.PointEnd = pointEnd;

        if (endsLength == CurvedFlag)  // curved
        { 
            segment.StartRelLength = segment.EndRelLength = PathSegment.DefaultCurveRelLengths;
        }
        else if (endsLength == StraightFlag) // straight
        {
            segment.StartRelLength = segment.EndRelLength = PathSegment.DefaultStraightRelLengths;
        }
        else
        {
            // The 0.001 floor keeps coincident points from dividing by zero.
            float dist = Mathf.Max(0.001F, Vector3.Distance(pointStart.LocalPosition, pointEnd.LocalPosition));
            segment.StartRelLength = segment.EndRelLength = Mathf.Min(endsLength / dist, 0.4f);
        }

        segment.ResetName();

        // Geometry is computed here only outside the game.
        if (!manager.InGame)
        {
            segment.ComputeGeometry();
        }

        return segment;

    }

    /// <summary>
    /// Divides segment into number (>= 2) of 'divisions'.
    /// </summary>
    /// <param name="divisions">Number of new segments created, greater then 2 ("divide" into "itself")</param>
    /// <param name="manager"></param>
    public void SubDivide(int divisions, PathsManager manager)
    {
        // divisions must be at least 2: the loop exits only when the incremented d equals
        // divisions. This segment is shortened to the first piece and the other pieces come from
        // LinkToPoint calls, so divisions 3 adds 2 points and 2 linked segments.
        Path path = this.PathParent;

        Vector3 points10 = this.PointEnd.Position - this.PointStart.Position;
        Vector3 vecDir10 = points10.normalized;
        // Nested cross products give the start-to-end direction with its component along the start
        // point's forward removed, normalized below.
        Vector3 dirCrs10 = Vector3.Cross(this.PointStart.Forward, Vector3.Cross(this.PointStart.Forward, -vecDir10));
        Vector3 dirCrx10 = dirCrs10.normalized;
        // Distance between the points measured along the end point's forward; the mirrored values
        // follow for the end side.
        float dist10 = Mathf.Abs(Vector3.Dot(-this.PointEnd.Forward, this.PointStart.Position - this.PointEnd.Position));
        // The auxiliary points are chosen so iPoint - vecDir × dist gives PointStart at division 0
        // and PointEnd at division 1, with intermediate points interpolated between.
        Vector3 iPoint1 = this.PointStart.Position + dirCrx10 * dist10;
        Vector3 dirCrs01 = Vector3.Cross(this.PointEnd.Forward, Vector3.Cross(this.PointEnd.Forward, vecDir10));
        Vector3 dirCrx01 = dirCrs01.normalized;
        float dist1z0 = Mathf.Abs(Vector3.Dot(this.PointStart.Forward, this.PointEnd.Position - this.PointStart.Position));
        Vector3 iPointz = this.PointEnd.Position + dirCrx01 * dist1z0;

        PathPoint pointA = this.PointStart, pointB = this.PointEnd;
        Vector3 up = this.transform.up;
        for (int d = 1; ; )
        {
            float division = (float)d / (float)divisions;

            Vector3 vecDir = Vector3.Slerp(dirCrx10, dirCrx01, division);
            float dist = Mathf.Lerp(dist10, dist1z0, division); 
            Vector3 iPoint = Vector3.Lerp(iPoint1, iPointz, division);
            // Each new point faces perpendicular to the interpolated direction within the plane
            // set by this segment's up vector.
            PathPoint pointC = PathPoint.Create(path, iPoint - vecDir * dist, Quaternion.LookRotation(Vector3.Cross(up, vecDir)), manager);
            
            path.NextPointId += 1;
            path.NumPoints += 1;
            
            // The first division reuses this segment: it leaves its old end point, attaches to the
            // new point and has its ends, name and geometry reset.
            if (d == 1)
            { // this becomes first of new segments
                this.PointEnd.RemoveSegment(this, true);
                this.PointEnd = pointC;
                pointC.AddSegment(this, true);
                this.StartRelLength = this.EndRelLength = PathSegment.DefaultCurveRelLengths;
                this.ResetName();
                this.ComputeGeometry();
            }
            else
            {
                pointA.LinkToPoint(pointC, true, manager);
                path.NextSegmentId += 1;
            }

            // After the last intermediate point, the remaining piece is linked to the original end
            // point.
            d += 1;
            if (d == divisions)
            {
                pointC.LinkToPoint(pointB, true, manager);
                path.NextSegmentId += 1;
                break;
            }

            pointA = pointC;
        }

    }

    /// <summary>
    /// Detaches from both points and clears the references, after which gizmo drawing skips this
    /// segment.
    /// </summary>
    public void PrepareDestroy()
    {
        PointStart.RemoveSegment(this, false);
        PointEnd.RemoveSegment(this, true);
        PointStart = PointEnd = null;
    }

    #endregion

}
