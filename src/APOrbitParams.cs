/*
 * Serializable orbit limits: two radii, a ground-distance range and a speed limit.
 */
using UnityEngine;

[System.Serializable]
public struct APOrbitParams {
    public float InnerRadius;
    public float OuterRadius;
    public float GndDistMin;
    public float GndDistMax;
    public float SpeedLimit;
}
