/*
 * Holds one path point's position, flight direction and horizontal distance to the next point,
 * with planar side tests and a step that rotates the point around an orbit center.
 */
using UnityEngine;

/// <summary>
/// This class implements all mathematical operations on path geometry during geometry
/// generation for flying towards a destination.
/// </summary>
public sealed class GenPointGeom
{
    #region Members

    // Position and flight direction
    public Vector3 P, V;

    // Horizontal distance to next point
    public float HDistNext;

    #endregion

    #region Core functions

    public GenPointGeom(Vector3 pos, Vector3 dir, float dirTurn = 0, bool dirNorm = true)
    {
        P = pos;
        if(!dirNorm) dir = Useful.GetPlanarVector(dir, true);
        V = Useful.RotateVectorInPlane90(dir, dirTurn);
    }

    public GenPointGeom GetRotatedPointGeom(float angle, float radius, Vector3 center)
    {
        float sign = Mathf.Sign(radius);
        // The radius sign sets the rotation direction, so a negative radius turns the other way.
        Vector3 rot = Useful.RotateVectorInPlane(V, sign * (90f + angle));
        Vector3 posr = center - rot * sign * radius;
        return new GenPointGeom(posr, rot, -sign);
    }

    #endregion

    #region More specific stuff

    public float ComputeDistToNext(GenPointGeom nextPG)
    {
        Vector3 nextDir = nextPG.P - P;
        // y is zeroed, so HDistNext measures horizontal distance only.
        nextDir.y = 0;
        HDistNext = nextDir.magnitude;
        return HDistNext;
    }

    public void ModifyAltitude(float altitude, float slope = 0)
    {
        P.y = altitude;
        // A zero slope keeps V as it is.
        if(slope != 0)
        {
            V.y = slope;
            V.Normalize();
        }
    }

    public float ScaleBack(GenPointGeom prevPG, float prevDot, Vector3 center)
    {
        float dist = Vector3.Distance(prevPG.P, P);
        // With dist 100 and prevDot 40, t is 0.4, so P moves to 40 units from the previous point
        // and 40 is returned.
        float t = Mathf.Clamp01(prevDot / dist);
        P = Vector3.Lerp(prevPG.P, P, t);
        V = Useful.RotateVectorInPlane90(center - P, 1).normalized;
        return dist * t;
    }

    public Vector3 GetSidePos(float deviation)
    {
        return P + Useful.RotateVectorInPlane90(V, 1) * deviation;
    }

    /// <summary>
    /// This and CrossWithSidePoint use only x and z, so height is ignored.
    /// </summary>
    public float DotWithSidePoint(Vector3 sidePoint)
    {
        Vector3 toSide = sidePoint - P;
        return toSide.x * V.x + toSide.z * V.z;
    }

    public float CrossWithSidePoint(Vector3 sidePoint)
    {
        Vector3 toSide = sidePoint - P;
        return toSide.z * V.x - toSide.x * V.z;
    }
    #endregion
}
