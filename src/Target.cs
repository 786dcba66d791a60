/*
 * Wraps a game object as a target with its transform, optional rigidbody and damageable component,
 * solid colliders and a bounding radius. MarkTarget builds it from the object's components, and
 * GetLocusRadius then uses Radius and MaxSpeed to bound how far the target could reach in a given
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class Target
{
	public const float MaxStandardAcc = 10f;
	public const float MaxStandardAccInv = 1f / MaxStandardAcc;

	public Transform Trans;
	public Rigidbody Rigid;
	public Damageable Dmgable;
	public List<Collider> Colliders;
	public float Radius, MaxSpeed;  // radius of the whole body
	
	public Vector3 Position { get { return Trans.position; } }
	public Vector3 Velocity { get { return Rigid == null ? Vector3.zero : Rigid.velocity; } }
	/// <summary>
	/// Radius plus the distance covered while accelerating at MaxStandardAcc from veloStart, capped
	/// at MaxSpeed. For example, with veloStart 0, MaxSpeed 20 and time 3, it accelerates for 2 s
	/// covering 20, then cruises 1 s covering 20, giving Radius + 40.
	/// </summary>
	public float GetLocusRadius(float time, float veloStart)
	{
		float veloEnd = veloStart + MaxStandardAcc * time;
		if (veloEnd > MaxSpeed)
		{
			// The Max keeps this at zero when veloStart already exceeds MaxSpeed, so all the time
			// is spent at MaxSpeed.
			float standardAccTime = Mathf.Max(0f, (MaxSpeed - veloStart) * MaxStandardAccInv);
			float constVeloTime = time - standardAccTime;
			return Radius + 0.5f * (veloStart + MaxSpeed) * standardAccTime + MaxSpeed * constVeloTime;
		}
		
		return Radius + 0.5f * (veloStart + veloEnd) * time;
	}
	
	public static Target MarkTarget(GameObject objTarget, float maxSpeedKmh)
	{
		Rigidbody objRgd = objTarget.GetComponent<Rigidbody>();
		Damageable objDmgable = objTarget.GetComponent<Damageable>();
		// An object with neither component yields null.
		if (objDmgable == null && objRgd == null)
			return null;
		
		Target targetObj = new Target();
		targetObj.Trans = objTarget.transform;
		targetObj.Rigid = objRgd;
		targetObj.Dmgable = objDmgable;
		targetObj.Colliders = new List<Collider>();
		Bounds? targetBounds = null;
		Collider[] targetCldrs = objTarget.GetComponentsInChildren<Collider>(true);
		foreach (Collider targetCldr in targetCldrs)
		{
			// Trigger and wheel colliders are left out of both the bounds and the Colliders list.
			if (targetCldr.isTrigger || targetCldr is WheelCollider)
				continue;
			
			if (targetBounds != null)  // hold on doing this incrementally
			{
				// Bounds is a struct, so it is unwrapped, grown and stored back.
				Bounds encapsulations = (Bounds)targetBounds;
				encapsulations.Encapsulate(targetCldr.bounds);
				targetBounds = encapsulations;
			}
			else
				targetBounds = targetCldr.bounds;
			targetObj.Colliders.Add(targetCldr);
		}
		if (targetBounds != null)
			targetObj.Radius = ((Bounds)targetBounds).extents.magnitude;
		else
		{
			// Fallback radius when no solid collider is found.
			targetObj.Radius = 2f;
			Debug.LogWarningFormat("Target object {0} has no bounds", objTarget.name);
		}
		targetObj.MaxSpeed = maxSpeedKmh * Useful.KMHtoMS;
		
		return targetObj;
	}
}
