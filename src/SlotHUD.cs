using System;
using UnityEngine;

[Serializable]
public class SlotHUD
{
    // States reported by CrtState; any value other than 0 and 1 is a transient one.
    public const int StateRetracted = 0;
    public const int StateDeployed = 1;
    public const int StateDeploying = 2;
    public const int StateRetracting = -1;

    public Cockpit.HUDPivot TypePivot;
    /// <summary>
    /// Turns about its local X axis to deploy or retract.
    /// </summary>
    public Transform Pivot;
    public float DeployedAngleX;
    public float RetractedAngleX = 90f;
    public bool DeployedAtStart = true;

    public int CrtState { get; private set; }
    public bool IsDeployed { get { return CrtState == StateDeployed; } }

    /// <summary>
    /// Snaps the mount to its starting state.
    /// </summary>
    public void Init()
    {
        CrtState = DeployedAtStart ? StateDeployed : StateRetracted;
        Useful.ChangeTransformLocalEulers(Pivot, Useful.ElemName.X, DeployedAtStart ? DeployedAngleX : RetractedAngleX);
    }

    /// <summary>
    /// Deployed or deploying mounts start retracting, the others start deploying.
    /// </summary>
    public void Toggle()
    {
        CrtState = (CrtState == StateDeployed || CrtState == StateDeploying) ? StateRetracting : StateDeploying;
    }

    /// <summary>
    /// Turns the mount by at most angStep degrees toward its target; true on the step it finishes deploying.
    /// </summary>
    public bool UpdateDeployRetract(float angStep)
    {
        if (CrtState != StateDeploying && CrtState != StateRetracting)
            return false;

        float target = CrtState == StateDeploying ? DeployedAngleX : RetractedAngleX;
        float ang = Mathf.MoveTowardsAngle(Pivot.localEulerAngles.x, target, angStep);
        Useful.ChangeTransformLocalEulers(Pivot, Useful.ElemName.X, ang);

        if (Mathf.Abs(Mathf.DeltaAngle(ang, target)) > 0.01f)
            return false;

        bool deployed = CrtState == StateDeploying;
        CrtState = deployed ? StateDeployed : StateRetracted;
        return deployed;
    }
}
