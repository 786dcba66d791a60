/*
 * Recomputes every frame, in the editor as well, the spring, damper, force point and travel of
 * each child WheelCollider from its sprung mass and the tuning fields.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class EasySuspension : MonoBehaviour
{
    [Range(0f, 20f)]
    public float naturalFrequency = 10f;

    [Range(0f, 3f)]
    public float dampingRatio = 0.8f;

    [Range(-1f, 1f)]
    public float forceShift = 0.03f;

    public bool setSuspensionDistance = true;

    private void Update()
    {
        WheelCollider[] wheelColliders = base.GetComponentsInChildren<WheelCollider>();
        for (int i = 0; i < wheelColliders.Length; i++)
        {
            WheelCollider wheelCollider = wheelColliders[i];
            JointSpring suspensionSpring = wheelCollider.suspensionSpring;
            // Spring k = m * f^2 and damper c = 2 * ratio * sqrt(k * m): sprungMass 400 with
            // naturalFrequency 10 gives 40000, and dampingRatio 0.8 gives 6400.
            suspensionSpring.spring = Mathf.Pow(Mathf.Sqrt(wheelCollider.sprungMass) * this.naturalFrequency, 2f);
            suspensionSpring.damper = 2f * this.dampingRatio * Mathf.Sqrt(suspensionSpring.spring * wheelCollider.sprungMass);
            wheelCollider.suspensionSpring = suspensionSpring;
            Vector3 wheelLocalPos = base.transform.InverseTransformPoint(wheelCollider.transform.position);
            float comHeightAboveWheelBottom = base.GetComponent<Rigidbody>().centerOfMass.y - wheelLocalPos.y + wheelCollider.radius;
            wheelCollider.forceAppPointDistance = comHeightAboveWheelBottom - this.forceShift;
            if (suspensionSpring.targetPosition > 0f && this.setSuspensionDistance)
            {
                // Static sag is m * g / k, and dividing by targetPosition sizes the travel so the
                // sag lands at that fraction: 400 * 9.81 / 40000 = 0.098, so a target of 0.5 gives
                // 0.196.
                wheelCollider.suspensionDistance = wheelCollider.sprungMass * Physics.gravity.magnitude / (suspensionSpring.targetPosition * suspensionSpring.spring);
            }
        }
    }
}
