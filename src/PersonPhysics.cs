/*
 * Drives an on-foot person's rigidbody, either riding a moving proxy collider or moving free in
 * the world. ExplicitInit must run before Move, because Move relies on the drag, jump speed and
 * air-time values it derives. Each physics step, Move builds a target velocity from the inputs and
 * applies the difference as a velocity change, then handles jump timing and turning. It then calls
 * IntersectProxyColliders, which raycasts down and re-links the person to any proxy below, storing
 * position and axes in that proxy's local space. PrepMove and MaintainPos switch between a dynamic
 * body and a kinematic one held to the proxy point, which the camera-moved event keeps re-placing.
 */
using UnityEngine;
using System;

public class PersonPhysics : PhysSystem
{	
	public const float MaxTurnAngle = 170f;
	public const float HumanRadius = 0.2f;
	public const float HumanMinHeight = 1.3f;
	[Space(5)]
	public LayerMask CheckMask;

	
	float turnSpeedRad;
	float prevTurnInput;
	
	float originalDrag;
	/// <summary>
	/// Take-off speed from v² = 2·g·h; for a gravity of 10 and JumpHeight 1.6 this is about 5.66,
	/// giving an air time of about 1.13 s.
	/// </summary>
	float jumpSpeedForce;
	float jumpAirTime;
	float jumpedInAirTimer;

	static public Vector3 HumanDimens = new Vector3(0.4f, 1.8f, 0.4f);

	/// <summary>
	/// Non-null while the person stands on a proxy; the three local vectors below are meaningful
	/// only then.
	/// </summary>
	ProxyColliders proxyParent;
	Vector3 posOnProxyLocal;
	Vector3 forwardProxyLocal;
	Vector3 rightProxyLocal;
	
	/// <summary>
	/// Velocity the person carries along: the proxy's point velocity while riding, and what is kept
	/// of it after leaving.
	/// </summary>
	Vector3 addedVelocity;
	Useful.EventReceivers evReceiverCamMove;



	public float MoveFwdSpeed = 20f;
	public float MoveBackSpeed = 10f;
	public float StrafeSpeed = 15f;
	public float TurnSpeed = 120f;
	public float TerminalVelocity = 290f;
	public bool TurnByAngle = true;
	[Space(5)]
	public float BringDownMaxAcc = 40f;
	public float BringDownMaxHeight = 0.5f;
	public float JumpHeight = 1.6f;
	
	public override PhysTypeSystem TypeSystem
	{
		get {
			return PhysTypeSystem.Person;
		}
	}

    public override ProxyColliders IsOnProxyCollider
    {
        get {
			return proxyParent;
		}
    }
    public override float ForwardSpeed
    {
        get {
			return Mathf.Max(0f, Vector3.Dot(transform.forward, ownRigid.velocity));
		}
    }
    public override float Velo
    {
        get {
			return ownRigid.velocity.magnitude;
		}	
    }
    public override Vector3 Acceleration
    {
        get {
			return Vector3.zero;
		}
    }
    public override Vector3 Dimensions
    {
        get {
			return HumanDimens;
		}
    }

    public override void ExplicitInit()
	{
		// Runs once; a second call would scale the speeds by KMHtoMS again.
		if (initialized) return;
		ownRigid = GetComponent<Rigidbody>();
		
        MoveFwdSpeed *= Useful.KMHtoMS;
		MoveBackSpeed *= Useful.KMHtoMS;
        StrafeSpeed *= Useful.KMHtoMS;
        TerminalVelocity *= Useful.KMHtoMS;

		// Move sets drag to speed² times this value, and Unity's linear drag slows by about
		// drag·speed, so the slowing reaches Gravity at exactly TerminalVelocity.
		originalDrag = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3f);
		jumpSpeedForce = Mathf.Sqrt(2f*Useful.Gravity*JumpHeight);
		jumpAirTime = 2f * jumpSpeedForce / Useful.Gravity;
		turnSpeedRad = TurnSpeed*Mathf.Deg2Rad;
		initialized = true;
	}
    void Start()
    {
        if (ownRigid == null) ownRigid = GetComponent<Rigidbody>();
        evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved,
																	gameObject, "MaintainPosOnMainCamMoved");
		IntersectProxyColliders(transform.up);
    }
    void OnDestroy()
    {
        Useful.UseFollowCams.RemoveEventReceiver(FollowCams.FollowCamEventType.MainMoved, evReceiverCamMove);
    }
	public void PrepMove()
	{
		gameObject.layer = Useful.PersonsLayer;
		ownRigid.isKinematic = false;
		if (proxyParent != null)
		{
			// Snaps the person to the stored proxy point and gives them that point's velocity, so
			// leaving the kinematic state causes no jump in motion.
			MoveTransformToPosOnProxy(transform);
			ownRigid.velocity = proxyParent.LinkedRigid.GetPointVelocity(transform.position);
			ownRigid.angularVelocity = Vector3.zero;
		}
		else addedVelocity = Vector3.zero;
	}


	public void Move(float dt, float moveInput, float strafeInput, float turnInput, bool jumpInput)
	{
		Vector3 startingVelocity = ownRigid.velocity;
		Vector3 posProxyOrPlane;
		Vector3 forwardProxyOrPlane, rightProxyOrPlane, upProxyOrPlane;
		if (proxyParent != null)
		{
			ownRigid.drag = 0f;
			Transform ownerProxyTrans = proxyParent.transform;
			posProxyOrPlane = ownerProxyTrans.TransformPoint(posOnProxyLocal);
			forwardProxyOrPlane = ownerProxyTrans.TransformDirection(forwardProxyLocal);
			rightProxyOrPlane = ownerProxyTrans.TransformDirection(rightProxyLocal);
			addedVelocity = proxyParent.LinkedRigid.GetPointVelocity(posProxyOrPlane);
			upProxyOrPlane = Vector3.up;
		}
		else
		{
			float sqrVelo = startingVelocity.sqrMagnitude;
			// Quadratic drag applies only off a proxy; while riding, drag is zeroed so it does not
			// fight the proxy's motion.
			ownRigid.drag = sqrVelo * originalDrag;
			forwardProxyOrPlane = transform.forward;
			rightProxyOrPlane = transform.right;
			upProxyOrPlane = transform.up;
			posProxyOrPlane = Vector3.zero;
			
            // After stepping off a fast proxy, the carried velocity is kept only while it exceeds
            // walking speed. Each horizontal component is capped by the body's current speed on
            // that axis, and the vertical part is dropped. Example: added.x = -12 and velocity.x =
            // -5 gives sign -1, min(12, 5) = 5, so -5.
            if (addedVelocity.sqrMagnitude > MoveFwdSpeed * MoveFwdSpeed)
            {
                float sign = Mathf.Sign(addedVelocity.x);
                addedVelocity.x = sign * Mathf.Min(sign * addedVelocity.x, Mathf.Abs(startingVelocity.x));
                addedVelocity.y = 0f;
                sign = Mathf.Sign(addedVelocity.z);
                addedVelocity.z = sign * Mathf.Min(sign * addedVelocity.z, Mathf.Abs(startingVelocity.z));
            }
            else addedVelocity = Vector3.zero;
		}

		Vector3 finalVelocity;
		// The 0.01 dead zone keeps tiny analog noise from stopping the person.
		if (Mathf.Abs(moveInput) >= 0.01f || Mathf.Abs(strafeInput) >= 0.01f)
			finalVelocity = forwardProxyOrPlane * moveInput * (moveInput > 0f ? MoveFwdSpeed : MoveBackSpeed) +
						rightProxyOrPlane * strafeInput * StrafeSpeed;
		else finalVelocity = Vector3.zero;
		
		bool modChangeY;
		if (proxyParent != null)
		{
            // Turns the velocity into one relative to the proxy. The final velocity then becomes
            // the desired velocity plus the proxy's point velocity plus the vertical part that is
            // kept.
            startingVelocity -= addedVelocity;
			modChangeY = true;
			// Height above the stored proxy point along world up; a jump is accepted only within
			// HumanRadius of it.
			float h = Vector3.Dot(transform.position - posProxyOrPlane, upProxyOrPlane);
			if (jumpInput && h < HumanRadius)
			{
				finalVelocity += upProxyOrPlane * jumpSpeedForce;
				jumpedInAirTimer = jumpAirTime * 0.5f;
				modChangeY = false;
			}
			else if (jumpedInAirTimer > 0f)
			{
				jumpedInAirTimer -= dt;
				if (jumpedInAirTimer <= 0f)
				{
					if (h > 0.1f)
					{
						// Landing has not happened yet, so a tiny positive timer keeps the person
						// airborne. The timer expires again on the next step, and this repeats
						// until h falls to 0.1 or below.
						jumpedInAirTimer = 0.0001f;
						modChangeY = false;	
					}
				}
				else modChangeY = false;
			}
			float CrtVertAdjustedVelo = Vector3.Dot(startingVelocity, upProxyOrPlane);
			// Upward velocity is cut to 20% when not jumping, so bumps do not launch the person,
			// while downward velocity is kept in full. Example: 3 m/s up becomes 0.6.
			if (modChangeY && CrtVertAdjustedVelo > 0f)
				CrtVertAdjustedVelo *= HumanRadius;
			
			finalVelocity -= (startingVelocity - upProxyOrPlane*CrtVertAdjustedVelo);
			if (modChangeY)
			{
				// Pull-down grows with the square of height. With BringDownMaxHeight 0.5 and h
				// 0.25, h01 is 0.5, giving 0.25 · 40 = 10 m/s².
				float h01 = Mathf.InverseLerp(0f, BringDownMaxHeight, h);
				ownRigid.AddForce(-upProxyOrPlane * Mathf.Lerp(0f, BringDownMaxAcc, h01*h01), ForceMode.Acceleration);
			}
		}
		else
		{
			// Off a proxy, a new jump is accepted only after the full air time has run out.
			if (jumpedInAirTimer <= 0f)
			{
				if (jumpInput)
				{
					finalVelocity += upProxyOrPlane*jumpSpeedForce;
					jumpedInAirTimer = jumpAirTime;
				}
			}
			else jumpedInAirTimer -= dt;
			
			float CrtVertAdjustedVelo = Vector3.Dot(startingVelocity, upProxyOrPlane);
			if (jumpedInAirTimer <= 0f && CrtVertAdjustedVelo > 0f)
				CrtVertAdjustedVelo *= HumanRadius;
			// Adds back the kept carried velocity, so momentum from a proxy fades only as the body
			// itself slows.
			finalVelocity += addedVelocity - (startingVelocity - upProxyOrPlane*CrtVertAdjustedVelo);
		}

		ownRigid.AddForce(finalVelocity, ForceMode.VelocityChange);
		if (TurnByAngle)
		{
			ownRigid.angularVelocity = Vector3.zero;
			if (turnInput != 0f)
			{
				// The turn input acts as an absolute heading offset: only its change since the
				// last step rotates the body. Moving it from 0 to 0.5 turns 85°. A zero input
				// resets the reference without rotating.
				float delta = (turnInput - prevTurnInput) * MaxTurnAngle;
				ownRigid.MoveRotation(Quaternion.Euler(0f, Useful.ClampAngle(transform.eulerAngles.y + delta, -360f), 0f));
			}
			prevTurnInput = turnInput;
		}
		else
		{
			// In torque mode the input sets a yaw rate of turnInput · TurnSpeed in degrees per
			// second, applied as the difference from the current angular velocity.
			Vector3 finalAVelocity = Math.Abs(turnInput) >= 0.01f ? new Vector3(0f, turnInput*turnSpeedRad, 0f) : Vector3.zero;
			ownRigid.AddTorque(finalAVelocity - ownRigid.angularVelocity, ForceMode.VelocityChange);
		}
		IntersectProxyColliders(upProxyOrPlane);
	}

    public override void MoveTransformToPosOnProxy(Transform transToMove, bool useLinkedInsteadOfProxy = false)
	{
		if (proxyParent != null)
		{
			Transform usedTransform = useLinkedInsteadOfProxy ? proxyParent.MainLinkedTrans : proxyParent.transform;
			transToMove.position = usedTransform.TransformPoint(posOnProxyLocal);
			// Rotation keeps only the planar forward, so the person stays upright even on a tilted
			// proxy.
			transToMove.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(usedTransform.TransformDirection(forwardProxyLocal)));
		}
	}

	public void MaintainPos()
	{
		if (!ownRigid.isKinematic)
		{
			ownRigid.isKinematic = true;
			// Layer 2 is Unity's built-in Ignore Raycast layer, so the held person stays out of
			// raycasts until PrepMove restores the persons layer.
			gameObject.layer = 2;
		}
	}

	void MaintainPosOnMainCamMoved(Camera mainCamera)
	{
		// Only a kinematic person is re-placed here; a dynamic one is left to the physics step.
		if (ownRigid.isKinematic && proxyParent != null) transform.position = proxyParent.transform.TransformPoint(posOnProxyLocal);
	}

	public void ResetPos(Transform location)
	{
		
		// Clears the proxy link so the next step treats the person as free; the next
		// IntersectProxyColliders may link them again.
		proxyParent = null;
		transform.position = location.position;
		transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(location.forward));
	}
	
	public void ResetPosInside(PhysSystem otherPhysSystem, bool useDefaultPersonPivot = true)
	{
		if (otherPhysSystem.ProxyColl != null)
		{
			proxyParent = otherPhysSystem.ProxyColl;
			MissionsManager.VehiclePrepPrms vehicleMatch = null;
			if (useDefaultPersonPivot)
				vehicleMatch = Useful.UseMissionsMng.FindVehiclePrep(otherPhysSystem.InfoPrefabName);
			if (vehicleMatch != null)
			{
				posOnProxyLocal = vehicleMatch.PivotPersonLocal;
			}
			else
			{
				// Without a vehicle pivot, places the person 0.6 below the follow camera, in the
				// proxy's local space.
				posOnProxyLocal = proxyParent.transform.InverseTransformPoint(Useful.UseFollowCams.transform.position);
				posOnProxyLocal.y -= 0.6f;
			}
			transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(proxyParent.transform.forward));
			// Axes are stored after the rotation above, so they match the proxy's planar forward.
			forwardProxyLocal = proxyParent.transform.InverseTransformDirection(transform.forward);
			rightProxyLocal = proxyParent.transform.InverseTransformDirection(transform.right);
		}
	}

	void IntersectProxyColliders(Vector3 up)
	{
		RaycastHit rh;
		// Starts 0.5 above along up and casts 10 down, including triggers, so trigger proxies are
		// found.
		if (Physics.Raycast(transform.position + up*0.5f, -up, out rh, 10f, Useful.MaskProxyFullPerson, QueryTriggerInteraction.Collide))
		{
			Rigidbody ownRigidb = rh.rigidbody;
			if (ownRigidb != null)
			{
				proxyParent = ownRigidb.GetComponent<ProxyColliders>();
				if (proxyParent != null)
				{
					// The stored point is lifted by HumanRadius along world up above the hit.
					posOnProxyLocal = proxyParent.transform.InverseTransformPoint(rh.point + Vector3.up*PersonPhysics.HumanRadius);
					forwardProxyLocal = proxyParent.transform.InverseTransformDirection(transform.forward);
					rightProxyLocal = proxyParent.transform.InverseTransformDirection(transform.right);
					return;
				}
			}
		}
		// Any miss, a body with no rigidbody, or one without ProxyColliders clears the link,
		// leaving the person free.
		if (proxyParent != null)
		{
			proxyParent = null;
		}
	}
	
}
