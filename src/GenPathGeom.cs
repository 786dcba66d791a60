using UnityEngine;

/// <summary>
/// This class implements all mathematical operations on path geometry during geometry
/// generation for path to a destination.
/// </summary>
public static class GenPathGeom
{
    #region Setup/initialization

    /// <summary>
    /// One full turn is split into this many equal steps, so each rotation step covers 360/24 = 15
    /// degrees.
    /// </summary>
    public const int NumDivs = 24; // Underlying discretization of rotation
    public const float RotAngle = 360 / (float)NumDivs; // Rotation angle to be used when generating points
    public const float MaxSlopeUp = 0.45f; // Maximum climbing slope for the plane
    public const float MaxSlopeDown = 0.55f; // Maximum descending slope for the plane
    public const float SlopeChangeUp = 0.2f; // The factor at which the slope should be changed when climbing
    public const float SlopeChangeDown = 0.25f; // Slope change factor when descending
    public const float MinDist = 100f; // Minimum distance in any way/direction, when generating a path
    const int NumPointsForStartSlope = 10; // The number of generated points by default before starting to slope

    #endregion

    #region Members

    // Points on the generated path
    public static ArrayR<GenPointGeom> Points = new ArrayR<GenPointGeom>(0, 64);

    #endregion

    #region Standard floating point operations

    public static float GetStandardLength(int arc0Min1Ends2, float radius)
    {
        // PI/12 is 15 degrees in radians, so d is the arc length of one rotation step at this
        // radius; with radius 1000, d is about 261.8.
        float d = Mathf.PI / 12 * radius;
        // 0 gives the full step length, 1 gives 70% of it (the minimum spacing between points) and
        // any other value gives 26%.
        if(arc0Min1Ends2 == 0) return d;
        if(arc0Min1Ends2 == 1) return d * 0.7f;
        return d * 0.26f;
    }
    #endregion

    #region Path generation code

    /// <summary>
    /// Creates the turn path in order to turn towards to desired destination.
    /// </summary>
    /// <returns>The generated path geometry.</returns>
    /// <param name="startPos">Start position.</param>
    /// <param name="startDir">Start direction.</param>
    /// <param name="endAltitude">End altitude.</param>
    /// <param name="endDir">End direction.</param>
    /// <param name="radius">Turning radius.</param>
    /// <param name="distPrep">Distance to travel before turning.</param>
    /// <param name="distTotal">The maximum distance to stop turning.</param>
    /// <param name="slopeCoef">Steepness.</param>
    public static ArrayR<GenPointGeom> CreateTurnPath(Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir,
        float radius, float distPrep, float distTotal, float slopeCoef)
    {
        // Points is one shared static buffer, so each call overwrites the result returned by the
        // previous one.
        Points.ClearCount(); // No points added previously

        GenPointGeom pg = new GenPointGeom(startPos, startDir, 0, false);
        Points.Add(pg);

        // float.MaxValue marks an unbounded path, which later ends with a fixed 5000 unit straight
        // leg.
        bool limitless = distTotal == float.MaxValue;
        float dLen = GetStandardLength(0, radius); // Split up into sections to take the height into account
        distPrep = Mathf.Max(distPrep, MinDist);
        // The point after the straight leg is the first point whose direction is taken as
        // normalized.
        pg = new GenPointGeom(pg.P + pg.V * distPrep, pg.V, 0, true);
        Points.Add(pg);
        distTotal -= distPrep;

        // Altitude changes only begin at this index, so the start and the straight leg stay level.
        int idxStart = Points.Count;

        // The end direction's provided vector component
        Vector3 endDirPlan = Useful.GetPlanarVector(endDir, true);
        // A point towards end position with no height
        Vector3 refDir = startPos + endDirPlan * 20000;

        // The sign of the cross product picks the turn side that brings the heading round to the
        // far reference point.
        float side = -Mathf.Sign(pg.CrossWithSidePoint(refDir));
        Vector3 turnCenter = pg.GetSidePos(side * radius);
        TurnToward(turnCenter, side, refDir, radius);

        int idxLast = Points.Count - 1;
        pg = Points.LastElement;
        // Each turn point is assumed to use up one standard step length from the remaining budget.
        distTotal -= (idxLast - idxStart) * dLen;
        // The straight leg always adds at least one point, and keeps adding until the path has
        // NumPointsForStartSlope points or the budget is spent.
        do // Add dash at the end, to prepare for ending the turn
        {
            pg = new GenPointGeom(pg.P + endDirPlan * dLen, endDirPlan, 0, true);
            Points.Add(pg);
            distTotal -= dLen;
        }
        while(Points.Count < NumPointsForStartSlope && distTotal > 0);
        
        // Only the last turn point and the one before it get smoothed, which softens the switch
        // from arc to straight line.
        SmoothAt(idxLast, MaxSlopeUp);
        SmoothAt(idxLast - 1, 0.85f);

        // Must run before ComputeAltitudes, which reads HDistNext and would otherwise use stale
        // spacing.
        ComputeDistances(); // Distances have changed

        // Compute the altitude, will also add subdivision points if necessary
        ComputeAltitudes(startDir, endAltitude, 0, slopeCoef, idxStart);

        if(distTotal > 0)
        {
            // If the budget ran out inside the straight leg, no final point is added.
            float finalDist = limitless ? 5000 : distTotal;
            pg = new GenPointGeom(Points.LastElement.P + endDirPlan * finalDist, endDirPlan, 0, false);
            // If the last point is nearer than the minimum spacing, it is replaced instead of a
            // new one being added.
            EnsureNotTooClose(pg, GetStandardLength(1, radius));
        }

        // Return the result
        return Points;
    }

    /// <summary>
    /// Creates the spiral path in order to turn and end up in the opposite direction from the start
    /// (or gradually transition between turning and flying to specified destination).
    /// </summary>
    /// <returns>The generated path geometry.</returns>
    /// <param name="startPos">Start position.</param>
    /// <param name="startDir">Start direction.</param>
    /// <param name="endAltitude">End altitude.</param>
    /// <param name="side">Left/right side.</param>
    /// <param name="radius">Desired turning radius.</param>
    /// <param name="distPrep">Distance to travel initially at the start position.</param>
    /// <param name="slopeCoef">Speed of altitude change.</param>
    public static ArrayR<GenPointGeom> CreateSpiralPath(Vector3 startPos, Vector3 startDir, float endAltitude, float side,
        float radius, float distPrep, float slopeCoef)
    {
        // The shared buffer is reset, so any earlier path is lost.
        Points.ClearCount(); // No points added previously

        GenPointGeom pg = new GenPointGeom(startPos, startDir, 0, false);
        Points.Add(pg);

        // The magnitude of side is the tail parameter and its sign is the turn direction; for
        // example -0.3 gives side -1 and tailParam 0.3.
        float tailParam = side;
        side = Mathf.Sign(side);
        tailParam *= side;

        GenPointGeom pgDir = null;
        float rotTgt = 0;
        // If tailParam is 0.5 or less, the exit aim point is rotated by 45 to 135 degrees and
        // placed two radii away; for example tailParam 0.25 gives 90 degrees.
        if(tailParam <= 0.5f)
        {
            rotTgt = Mathf.Lerp(45f, 135f, tailParam * 2);
            pgDir = new GenPointGeom(pg.P + Useful.RotateVectorInPlane(pg.V, side * rotTgt) * radius * 2, pg.V);
        }
        else pgDir = new GenPointGeom(pg.P, pg.V); // tailParam > 0.5

        distPrep = Mathf.Max(distPrep, MinDist);
        pg = new GenPointGeom(pg.P + pg.V * distPrep, pg.V, 0, true);
        Points.Add(pg);
        int idxStart = Points.Count;

        // Turn towards destination, counted between points and destination.
        Vector3 tcThis = pg.GetSidePos(side * radius);
        // The destination circle is on the same side as the first circle, so the aircraft keeps
        // turning the same way.
        Vector3 tcDest = pgDir.GetSidePos(side * radius);
        TurnFromTo(tcThis, side, tcDest, side, radius);

        // Above 0.9 the path makes a full spiral onto the destination circle; otherwise it stops
        // after the first turn, and altitude points are only trimmed.
        bool normalSpiral = tailParam > 0.9f;
        if(normalSpiral)
        {
            // Turn towards destination.
            pg = Points.LastElement;
            // The point is placed where a line from the current point meets the destination circle
            // at a tangent, using acos(radius/distance); the Clamp01 keeps acos defined when the
            // point lies inside the circle.
            Vector3 diff = pg.P - tcDest;
            float iDist = 1 / diff.magnitude;
            diff = Useful.RotateVectorInPlane(diff, side * Mathf.Acos(Mathf.Clamp01(radius * iDist)) * Mathf.Rad2Deg) * iDist;
            GenPointGeom pgNew = new GenPointGeom(tcDest + diff * radius, diff, side, false);
            Points.Add(pgNew);

            // Connect with the next "standard" orbit
            TurnFromTo(tcDest, side, pgDir.P, radius);

            // Add dash at the end, to prepare for flight
            EnsureNotTooClose(pgDir, GetStandardLength(1, radius));
        }

        // Distances have to be known before altitudes are worked out.
        ComputeDistances();

        // Compute the altitude, will also add subdivision points if necessary
        ComputeAltitudes(startDir, endAltitude, side * radius, slopeCoef, idxStart, 0, normalSpiral, !normalSpiral);

        return Points;
    }

    /// <summary>
    /// Crete geometry for a path to a generic GoTo location.
    /// </summary>
    /// <returns>The generated path geometry.</returns>
    /// <param name="startPos">Starting position.</param>
    /// <param name="startDir">Starting direction.</param>
    /// <param name="endPos">Ending position.</param>
    /// <param name="endDir">Ending direction.</param>
    /// <param name="radius">Desired orbit radius.</param>
    /// <param name="distPrep">Distance traveled before turning.</param>
    /// <param name="slopeCoef">Speed of altitude change.</param>
    /// <param name="append">Append the points after the last previously generated point?</param>
    public static ArrayR<GenPointGeom> CreateGoToPath(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir,
        float radius, float distPrep, float slopeCoef, bool append = false)
    {
        int startIdx;
        GenPointGeom curr;

        // Appending continues from the last point of the previous path, and that point's height is
        // reset to startPos.y.
        if(!append || Points.Count == 0)
        {
            Points.ClearCount();
            startIdx = 0;
            // Initial add current geometry
            curr = new GenPointGeom(startPos, startDir, 0, false);
            Points.Add(curr);
        }
        else
        {
            startIdx = Points.Count - 1;
            curr = Points.LastElement;
            curr.P.y = startPos.y;
        }

        GenPointGeom dest = new GenPointGeom(endPos, endDir, 0, false);
        // The whole plan is built flat at the starting height, and ComputeAltitudes adds height
        // afterwards.
        dest.P.y = startPos.y;
        int idxStart, idx1;
        float orbit = 0, orbitD;
        float dist, distM, distP;

        float turnRadius2 = radius * radius;
        // A factor of 1.21 on the squared radius means 1.1 times the radius, so a circle counts as
        // near the destination up to 10% beyond the radius.
        float turnDist2 = turnRadius2 * 1.21f;

        float dLen = GetStandardLength(0, radius);
        float dLen2 = GetStandardLength(1, radius);

        distPrep = Mathf.Max(distPrep, MinDist);
        // The last point is not replaced: a straight leg always follows the previous path.
        curr = new GenPointGeom(curr.P + curr.V * distPrep, curr.V, 0, true);
        Points.Add(curr);

        // Repeatedly add points, until we're at acceptable distance from destination
        while((curr.P - dest.P).sqrMagnitude < 10000)
        {
            curr = new GenPointGeom(curr.P + curr.V * dLen, curr.V, 0, true);
            Points.Add(curr);
        }

        idxStart = Points.Count;
        Vector3 currM = curr.GetSidePos(-radius); // Left of the plane
        Vector3 currP = curr.GetSidePos(radius); // Right of the plane
        if(endDir != Vector3.zero)
        {
            // Destination orbit directions
            Vector3 destM = dest.GetSidePos(-radius);
            Vector3 destP = dest.GetSidePos(radius);

            // Forward prediction geometry, where we want to be (to fly away from destination)
            Vector3 predM = destM + radius * (Useful.RotateVectorInPlane90(destM - curr.P, 1).normalized);
            Vector3 predP = destP + radius * (Useful.RotateVectorInPlane90(destP - curr.P, -1).normalized);

            // Each side's turn circle is scored by its squared distance to the nearer of the two
            // predicted exit points.
            distM = Mathf.Min((currM - predM).sqrMagnitude, (currM - predP).sqrMagnitude);
            distP = Mathf.Min((currP - predM).sqrMagnitude, (currP - predP).sqrMagnitude);
            if(distM < distP)
            {
                dist = (currM - dest.P).sqrMagnitude;
                distP = (currP - dest.P).sqrMagnitude;
                // If that circle already lies close around the destination, the opposite turn is
                // used so the aircraft does not circle the target.
                if(dist < turnDist2)
                {
                    orbit = 1;
                }
                else orbit = -1;
            }
            else
            {
                dist = (currM - dest.P).sqrMagnitude;
                distP = (currP - dest.P).sqrMagnitude;
                if(distP < turnDist2) orbit = -1;
                else orbit = 1;
            }
            Vector3 tcThis = orbit < 0 ? currM : currP; // Plane orbit center

            Vector3 tcFar = tcThis;
            // When the aircraft is more than 4 radii away (16 is 4 squared), the target circle is
            // chosen from a point offset towards the tangent exit.
            if((curr.P - dest.P).sqrMagnitude > turnRadius2 * 16) // Far away
            {
                tcFar = tcThis + radius * Useful.RotateVectorInPlane90(tcThis - dest.P, orbit).normalized;
            }

            // Turn around, towards destination
            distM = (destM - tcFar).sqrMagnitude;
            distP = (destP - tcFar).sqrMagnitude;
            if(distM < distP)
            {
                // The destination turn keeps the same direction as the first turn unless the
                // circles are more than 2.2 radii apart; this avoids an S-bend on nearby circles.
                if(orbit == -1 || (destM - tcThis).sqrMagnitude > turnDist2 * 4) orbitD = -1;
                else orbitD = 1;
            }
            else
            {
                if(orbit == 1 || (destP - tcThis).sqrMagnitude > turnDist2 * 4) orbitD = 1;
                else orbitD = -1;
            }

            Vector3 tcDest = orbitD < 0 ? destM : destP;
            TurnFromTo(tcThis, orbit, tcDest, orbitD, radius);

            idx1 = Points.Count - 1;
            curr = Points.LastElement;

            // Turn towards destination
            Vector3 toDest = dest.P - curr.P;
            // The 0.01 floor keeps the division below from dividing by zero.
            float destDist = Mathf.Max(0.01f, toDest.magnitude);
            // A cosine of 0.94 is roughly 20 degrees; if the aircraft is already aligned with both
            // the heading and the bearing, it flies straight in.
            if(Vector3.Dot(curr.V, dest.V) > 0.94f && Vector3.Dot(curr.V, toDest / destDist) > 0.94f)
            {
                // Straight segments are only subdivided while the path is shorter than
                // NumPointsForStartSlope points past startIdx.
                EnsureNotTooCloseAndSubdivide(dest, dLen2, dLen, NumPointsForStartSlope + startIdx, destDist);
            }
            else
            {
                Vector3 diff = curr.P - tcDest;
                float iDist = 1 / diff.magnitude;
                // This is the tangent point onto the destination circle, found the same way as in
                // the spiral.
                diff = Useful.RotateVectorInPlane(diff, orbitD * Mathf.Acos(Mathf.Clamp01(radius * iDist)) * Mathf.Rad2Deg) * iDist;
                GenPointGeom pgNew = new GenPointGeom(tcDest + diff * radius, diff, orbitD, false);
                EnsureNotTooCloseAndSubdivide(pgNew, dLen2, dLen, NumPointsForStartSlope + startIdx); // Ensure the new point is not too close

                // Connect with destination
                TurnFromTo(tcDest, orbitD, dest.P, radius);

                EnsureNotTooClose(dest, dLen2); // Ensure the destination point is not too close
            }
        }
        else
        {
            // We don't really have a destination direction (destination is at end).

            // Find closest orbit side at destination
            dist = (currM - dest.P).sqrMagnitude;
            float distP2 = (currP - dest.P).sqrMagnitude;
            if(dist < distP2)
            {
                // If the nearer circle lies almost on the destination, the other side is used so
                // the aircraft does not orbit it.
                if(dist <= turnDist2) orbit = 1;
                else orbit = -1;
            }
            else
            {
                if(distP2 <= turnDist2) orbit = -1;
                else orbit = 1;
            }
            Vector3 tcThis = orbit < 0 ? currM : currP; // Plane orbit center

            // Turn towards
            TurnToward(tcThis, orbit, dest.P, radius);

            idx1 = Points.Count - 1;
            curr = Points.LastElement;

            // Ensure the point is not too close
            EnsureNotTooCloseAndSubdivide(dest, dLen2, dLen, NumPointsForStartSlope + startIdx);
            // dest was built with endDir equal to zero, so its direction is set from the approach
            // here.
            dest.V = (dest.P - curr.P).normalized; // Ensure directions are right
            orbitD = orbit;
        }
        SmoothAt(idx1, MaxSlopeUp);
        SmoothAt(idx1 - 1, 0.85f);

        // Starting at startIdx keeps the distances of earlier appended points unchanged.
        ComputeDistances(startIdx); // Distances have changed

        // Compute the altitude, will also add subdivision points if necessary
        ComputeAltitudes(startDir, endPos.y, orbitD * radius, slopeCoef, idxStart, startIdx);

        return Points;
    }

    /// <summary>
    /// Turns from a certain direction in an orbit circle with the specified center, until facing the another
    /// circle, with the specified turn direction and orbit center.
    /// </summary>
    /// <param name="fromCenter">Center of the first orbit circle to turn along.</param>
    /// <param name="fromSide">Turning direction for the first circle.</param>
    /// <param name="toCenter">Center of the second orbit circle to turn to face.</param>
    /// <param name="toSide">Turning direction for facing the second circle.</param>
    /// <param name="radius">Orbit circle radius, used for both circles.</param>
    static void TurnFromTo(Vector3 fromCenter, float fromSide, Vector3 toCenter, float toSide, float radius)
    {
        // Rotates around fromCenter in 15 degree steps until the heading points tangent to the
        // second circle; it stops after at most NumDivs points, one full circle.
        GenPointGeom pg = Points.LastElement;
        float radiusN = fromSide * radius;
        float crossTargetProd = -radiusN * toSide; // Keep crossing the target at this product
        // The 1.01 factor keeps the very first step from already counting as a crossing.
        float cr = pg.CrossWithSidePoint(toCenter) * fromSide * 1.01f;
        // Add points in between
        int count = 0;
        do
        {
            pg = pg.GetRotatedPointGeom(RotAngle, radiusN, fromCenter);
            float cr2 = pg.CrossWithSidePoint(toCenter) * fromSide;
            // The loop stops when the side offset passes the tangent value while the circle is
            // ahead; the point that passes it is not added.
            if(cr2 >= crossTargetProd && cr <= crossTargetProd && pg.DotWithSidePoint(toCenter) >= 0) break;
            cr = cr2;
            Points.Add(pg);
            count++;
        } while(count < NumDivs);
    }

    /// <summary>
    /// Turns from a certain direction in an orbit circle with the specified center, until the specified
    /// destination position is passed sideways.
    /// </summary>
    /// <param name="fromCenter">Center of the orbit circle to turn along.</param>
    /// <param name="fromSide">Turning direction for the circle.</param>
    /// <param name="toPos">Position to reach.</param>
    /// <param name="radius">Orbit circle radius.</param>
    static void TurnFromTo(Vector3 fromCenter, float fromSide, Vector3 toPos, float radius)
    {
        GenPointGeom pg = Points.LastElement;
        float radiusN = fromSide * radius;
        float dot = pg.DotWithSidePoint(toPos);
        // Add points in between
        int count = 0;
        do
        {
            pg = pg.GetRotatedPointGeom(RotAngle, radiusN, fromCenter);
            float dot2 = pg.DotWithSidePoint(toPos);
            // The loop stops when toPos moves from ahead to behind the aircraft; the point that
            // passes it is not added.
            if(dot2 <= 0f && dot >= 0) break;
            dot = dot2;
            Points.Add(pg);
            count++;
        } while(count < NumDivs);
    }

    /// <summary>
    /// Turns from a certain direction in an orbit circle with the specified center, until the specified
    /// target position is ahead in the point's horizontal direction.
    /// </summary>
    /// <param name="fromCenter">Center of the orbit circle to turn along.</param>
    /// <param name="fromSide">Turning direction for the circle.</param>
    /// <param name="toPos">Position to face.</param>
    /// <param name="radius">Orbit circle radius.</param>
    static void TurnToward(Vector3 fromCenter, float fromSide, Vector3 toPos, float radius)
    {
        GenPointGeom pg = Points.LastElement;
        float radiusN = fromSide * radius;
        // Add points in between
        int count = 0;
        do
        {
            pg = pg.GetRotatedPointGeom(RotAngle, radiusN, fromCenter);
            // The loop stops once toPos is ahead and on the turning side or dead ahead; at most
            // NumDivs points are added.
            if(pg.DotWithSidePoint(toPos) > 0)
            {
                float cross = pg.CrossWithSidePoint(toPos) * fromSide;
                if(cross >= 0) break;
            }
            Points.Add(pg);
            count++;
        } while(count < NumDivs);
    }

    /// <summary>
    /// A point nearer than the minimum spacing replaces the last point. Returns false when that
    /// happens, and also when canAdd is false.
    /// </summary>
    static bool EnsureNotTooClose(GenPointGeom pgNew, float minDistPoints, bool canAdd = true)
    {
        if(Vector3.Distance(Points.LastElement.P, pgNew.P) < minDistPoints)
        {
            if(canAdd) Points.LastElement = pgNew;
            return false;
        }
        if(canAdd) Points.Add(pgNew);
        return true;
    }

    /// <summary>
    /// Straight fill points are added only while the path is shorter than minNumPointsSubdivide, so
    /// there are enough points for the slope to build up. Returns nothing; a point that is too
    /// close replaces the last one.
    /// </summary>
    static void EnsureNotTooCloseAndSubdivide(GenPointGeom pgNew, float minDistPoints, float stdDistPoints,
        int minNumPointsSubdivide, float dirLength = -1)
    {
        GenPointGeom pgLast = Points.LastElement;
        Vector3 dir = pgNew.P - pgLast.P;
        // A caller can pass in a length it has already worked out.
        if(dirLength < 0) dirLength = dir.magnitude;
        if(dirLength > minDistPoints)
        {
            if(Points.Count < minNumPointsSubdivide && dirLength > (stdDistPoints + minDistPoints))
            {
                dir /= dirLength;
                do
                {
                    pgLast = new GenPointGeom(pgLast.P + dir * stdDistPoints, dir, 0, true);
                    Points.Add(pgLast);
                    dirLength -= stdDistPoints;
                } while(Points.Count < minNumPointsSubdivide && dirLength > (stdDistPoints + minDistPoints));
            }
            Points.Add(pgNew);
        }
        else Points.LastElement = pgNew;
    }

    /// <summary>
    /// Skips the first and last points, and any index out of range.
    /// </summary>
    static void SmoothAt(int idx, float f = 0.45f)
    {
        if(idx <= 0 || idx >= Points.Count - 1) return;
        // Side-step smoothing to ensure no sudden direction updates
        GenPointGeom pg = Points[idx];
        GenPointGeom pgPrev = Points[idx - 1];
        GenPointGeom pgNext = Points[idx + 1];
        // Update direction just in case
        pg.V = (pgNext.P - pgPrev.P).normalized;
        // Side-step smoothing
        float dot = Vector3.Dot(pg.P - pgPrev.P, pg.V);
        // f is the weight kept on the old position; f = 1 leaves the point where it is, and
        // smaller values pull it onto the line through its neighbour.
        pg.P = pg.P * f + (pgPrev.P + pg.V * dot) * (1 - f);
    }

    /// <summary>
    /// Fills HDistNext for every point from startIdx up to the second-to-last point.
    /// </summary>
    static void ComputeDistances(int startIdx = 0)
    {
        // Compute distances between geometry
        for(int t = startIdx + 1; t < Points.Count; t++)
        {
            Points[t - 1].ComputeDistToNext(Points[t]);
        }
    }

    /// <summary>
    /// Compute the altitudes of the geometry, trying to straighten out as soon as the target altitude can be reached.
    /// Note, this also generated new points if necessary, so that a climb/descent/both can be made (otherwise this
    /// calculation would fail).
    /// </summary>
    /// <param name="startDir">Starting direction, where to start climbing/descending and where maximum slopes are allowed.</param>
    /// <param name="endAltitude">Ending targeted altitude.</param>
    /// <param name="turnParam">If not zero, the signed turning radius used for extra points while climbing.</param>
    /// <param name="slopeCoef">Altitude change speed.</param>
    /// <param name="numPrepPoints">Index from which the slope starts changing.</param>
    /// <param name="startIdx">Index to start calculating from (and generating new points towards).</param>
    /// <param name="canAddPoints">If false, there won't ever be more points added than are added when this method is called.</param>
    /// <param name="stopWhenAltitudeReached">If true, stop generating points after target altitude has been reached.</param>
    static void ComputeAltitudes(Vector3 startDir, float endAltitude, float turnParam, float slopeCoef,
        int numPrepPoints, int startIdx = 0, bool canAddPoints = true, bool stopWhenAltitudeReached = false)
    {
        int count = Points.Count - startIdx;
        // At least two points are needed to get one step to work out a slope from.
        if(count < 2) return;

        bool continueAlt = true;

        // Compute current slope
        float slope = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
        // The start point's height stays fixed; only later points are changed.
        float startAltitude = Points[startIdx].P.y;
        float currAltitude = startAltitude;
        // If the aircraft is already at the target height, the sign goes against the current slope
        // so that the slope is levelled out.
        float climbSign = Mathf.Approximately(endAltitude - currAltitude, 0) ? -Mathf.Sign(slope) : Mathf.Sign(endAltitude - currAltitude);
        float altDiff = climbSign * (endAltitude - currAltitude);

        bool reverse;
        // Both branches set reverse to false, so the fold-back block at the end never runs.
        if(slopeCoef < 0)
        {
            slopeCoef = -slopeCoef;
            reverse = false;
        }
        else reverse = false;

        // Compute max slope and slope change due to the flight direction
        float slopeM = slopeCoef * (climbSign >= 0 ? MaxSlopeUp : MaxSlopeDown);
        float slopeChange = climbSign * slopeCoef * (climbSign >= 0 ? SlopeChangeUp : SlopeChangeDown);

        int idx = startIdx + 1;
        // Update points
        for(;;)
        {
            if(continueAlt)
            {
                // Before numPrepPoints the slope is held at its starting value.
                if(idx >= numPrepPoints) slope = Mathf.Clamp(slope + slopeChange, -slopeM, slopeM);

                float distNext = Points[idx - 1].HDistNext;
                float slopeDist = distNext * slope;
                altDiff -= slopeDist * climbSign;
                currAltitude += slopeDist;
                // Once the target height is reached, all later points stay at exactly endAltitude.
                if(altDiff <= 0)
                {
                    if(stopWhenAltitudeReached)
                    {
                        // Remove all points after target altitude has been reached
                        Points.RemLast(Points.Count - idx - 1);
                        Points[idx].ModifyAltitude(endAltitude); // Wrap up exact altitude and exit loop
                        return;
                    }
                    if (!reverse)
                    {
                        currAltitude = endAltitude;
                        continueAlt = false;
                    }
                }
            }
            Points[idx].ModifyAltitude(currAltitude); // Change altitude
            idx++;
            if(idx >= Points.Count) // Reached end?
            {
                if(altDiff > 0 && canAddPoints != false)
                {
                    // We need more points to reach the desired altitude.
                    GenPointGeom last = Points.LastElement;
                    // For turning paths another full circle is added; otherwise a long straight
                    // leg is added, sized for the remaining height.
                    if(turnParam != 0) // Turning
                    {
                        Vector3 turnCenter = last.GetSidePos(turnParam);
                        for(int t = 0; t < NumDivs; t++)
                        {
                            last = last.GetRotatedPointGeom(RotAngle, turnParam, turnCenter);
                            Points.Add(last);
                        }
                        ComputeDistances(idx - 1); // Distances have changed
                    }
                    else
                    {
                        // The length is the height still needed divided by the current slope, less
                        // half a MinDist run at full slope, and never shorter than MinDist. This
                        // assumes the slope is not zero.
                        float sd = Mathf.Max((altDiff - MinDist * slopeM * 0.5f) / (slope * climbSign), MinDist);
                        last.HDistNext = sd;
                        Vector3 lastDir = last.V;
                        Vector3 newP = last.P + lastDir * sd;
                        last = new GenPointGeom(newP, lastDir, 0, true);
                        last.HDistNext = MinDist;
                        Points.Add(last);

                        // Also add new geometry just beyond it
                        last = new GenPointGeom(newP + lastDir * MinDist, lastDir, 0, true);
                        Points.Add(last);
                    }
                }
                else break;
            }
        }
        if(reverse && altDiff < 0) // We should turn back on ourselves?
        {
            // Compute max altitude
            altDiff = Points.LastElement.P.y - startAltitude;
            climbSign = Mathf.Sign(altDiff);
            // k rescales the height gained so that the peak lands on the target height.
            float k = !Mathf.Approximately(altDiff, 0) ? (endAltitude - startAltitude) / altDiff : 0;

            for(int t = Points.Count - 1; t > numPrepPoints; t--)
            {
                float alt = Points[t].P.y - startAltitude;
                if(Mathf.Sign(alt) == climbSign)
                {
                    Points[t].ModifyAltitude(startAltitude + alt * k);
                }
                else break;
            }
        }
    }

    /// <summary>
    /// Returns a signed distance of twice the run needed for the slope to change sign, counted in
    /// step lengths.
    /// </summary>
    public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef)
    {
        // Compute current slope
        float dist = 0;
        float dLen = GetStandardLength(0, radius);
        float slope = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
        float climbSign = -Mathf.Sign(slope);

        // Compute max slope and slope change due to the flight direction
        float slopeM = slopeCoef * (climbSign >= 0 ? MaxSlopeUp : MaxSlopeDown);
        float slopeChange = climbSign * slopeCoef * (climbSign >= 0 ? SlopeChangeUp : SlopeChangeDown);

        // The loop is capped at 100 steps; for example, a slopeCoef of zero would never change the
        // slope.
        int inftyLoopDetect = 100;
        // Update points
        while(Mathf.Sign(slope) != climbSign)
        {
            slope = Mathf.Clamp(slope + slopeChange, -slopeM, slopeM);
            dist += dLen;

            inftyLoopDetect--;
            if(inftyLoopDetect < 0)
            {
                Debug.LogError("Infinite loop when computing distance to flat");
                break;
            }
        }
        return (dist + dist) * climbSign;
    }

    /// <summary>
    /// Creates the orbit geometry between a geometry's orbit center point and its initial position.
    /// </summary>
    /// <returns>The generated path geometry.</returns>
    /// <param name="startPos">Start position.</param>
    /// <param name="startDir">Start direction.</param>
    /// <param name="center">Orbit center.</param>
    /// <param name="radiusIn">Inner radius.</param>
    /// <param name="radiusOut">Outer radius.</param>
    /// <param name="indexLoopBack">Index to return to after fitting the gap.</param>
    public static ArrayR<GenPointGeom> CreateOrbitEx(Vector3 startPos, Vector3 startDir, Vector3 center, float radiusIn, float radiusOut, out int indexLoopBack)
    {
        float dLen = GetStandardLength(0, radiusIn);
        // One shared cap of 500 steps covers all three loops below.
        int inftyLoopDetect = 500;
        int addOrbit1 = 0;
        int addOrbit2 = 0;
        int addOrbit3 = 0;

        Points.ClearCount(); // No points added previously

        GenPointGeom pg = new GenPointGeom(startPos, startDir, 0, true);
        // The orbit is built flat at the centre's height.
        pg.P.y = center.y;
        Points.Add(pg);

        // Start by outer orbit
        float dot = pg.DotWithSidePoint(center);
        float dotP = dot;
        float cross = pg.CrossWithSidePoint(center);
        // The outer arc runs only while the centre is ahead and to the left.
        if(dot > 0 && cross > 0)
        {
            Vector3 tcThis = pg.GetSidePos(radiusOut);
            do
            {
                pg = pg.GetRotatedPointGeom(RotAngle, radiusOut, tcThis);
                dot = pg.DotWithSidePoint(center);
                if(dot <= 0)
                {
                    // The point where the centre comes level with the aircraft is pulled back to
                    // the crossing; if that would leave it too close, it replaces the last point
                    // instead.
                    if(pg.ScaleBack(Points.LastElement, dotP, center) >= dLen) Points.Add(pg);
                    else Points.LastElement = pg;
                    dot = 0;
                }
                else Points.Add(pg);
                dotP = dot;
                addOrbit1++;
                inftyLoopDetect--;
                if(inftyLoopDetect < 0)
                {
                    Debug.LogError("Infinite loop when generating orbit path!");
                    break;
                }
            } while(dot > 0);
            cross = pg.CrossWithSidePoint(center);
        }

        Vector3 tcNear = pg.GetSidePos(-radiusIn); // Start orbit center
        // The inner turn goes the other way until the centre is at least radiusIn to the side.
        while(cross < radiusIn || (dot < 0 && dotP < 0))
        {
            dotP = dot;
            pg = pg.GetRotatedPointGeom(RotAngle, -radiusIn, tcNear);
            Points.Add(pg);
            dot = pg.DotWithSidePoint(center);
            cross = pg.CrossWithSidePoint(center);
            addOrbit2++;
            inftyLoopDetect--;
            if(inftyLoopDetect < 0)
            {
                Debug.LogError("Infinite loop when generating orbit path!");
                break;
            }
        }

        // Shrink towards the desired radius
        float radMult = 0.96f;
        Vector3 toOrigin = center - pg.P;
        cross = toOrigin.magnitude;
        toOrigin /= cross;
        while(cross > radiusIn)
        {
            toOrigin = Useful.RotateVectorInPlane(toOrigin, -RotAngle);
            // The distance shrinks by 4% per step at first, then 5%, 6%, 7% and 8%, and never goes
            // below radiusIn.
            cross *= radMult;
            if(cross < radiusIn) cross = radiusIn;
            Vector3 newPos = center - toOrigin * cross;
            Vector3 diff = newPos - pg.P;
            Vector3 normal = diff.normalized;

            Vector3 refl = Vector3.Reflect(-pg.V, normal);
            // The new heading mixes the chord direction with the reflected old heading, which
            // curves the path inward.
            Vector3 nextDir = normal * SlopeChangeUp + refl * 0.8f;
            nextDir = nextDir.normalized;
            pg = new GenPointGeom(newPos, nextDir, 0, true);
            Points.Add(pg);
            if(radMult > 0.92f) radMult -= 0.01f;
            addOrbit3++;
            inftyLoopDetect--;
            if(inftyLoopDetect < 0)
            {
                Debug.LogError("Infinite loop when generating orbit path!");
                break;
            }
        }

        // At the end, add loop-back
        indexLoopBack = Points.Count - 1;
        Vector3 loopDir = (center - pg.P).normalized;
        // Adds 23 points around the inner circle, so it stops one step short of the point it
        // started from.
        for(int loopPos = 1; loopPos < NumDivs; loopPos++)
        {
            loopDir = Useful.RotateVectorInPlane(loopDir, -RotAngle);
            pg = new GenPointGeom(center - loopDir * radiusIn, loopDir, 1);
            Points.Add(pg);
        }

        // Return the result
        return Points;
    }

    #endregion
}
