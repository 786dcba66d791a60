/*
 * Runs a parachute as a state machine on the parent Rigidbody, advanced by whoever calls
 * UpdateState each physics step. Deploy only arms it. The next UpdateState captures the Rigidbody
 * and its drag values. It then waits for the canopy to be upright and falling fast enough, plays
 * the deploy animation while scaling drag forces by its progress, and glides with steering input.
 * Gliding ends when the object stops descending for a second or hits terrain, water, structures or
 * runway; a coroutine then restores the saved drag and deflates. The same file holds PhysSystem, a
 * base class that exposes a body's pose, speed, damage flags and proxy-collider checks, and
 * reports whether the object may be left where it stands.
 */
using System.Collections;
using UnityEngine;

public class Parachute : ExplicitInitBehaviour
{
	public float TerminalVelocity = 35f;

	public float VelocityMaxDecel = 100f;

	public float MaxDeceleration = 40f;

	public float MaxLinearDrag = 0.4f;

	public float AngularDrag = 2f;

	public float MinFallSpeedForDeploy = 10f;

	public string SfxParams = "Parachute";

	private const float TurnSpeedRad = 1.22173047f;

	public Transform ParaContainer;

	public float HeightApplyForce;

	public float MinUpYForDeploy;

	[Space(5.0f)]
	public Animation Anim;

	public string DeployClipName;

	public string DeflateClipName;

	[Space(5.0f)]
	public Vector3 DebugSpeed;

	private Rigidbody ownRigid;

	private RigidbodyConstraints rigidConstraints;

	private State crtState;

	private float timerSpeedZero;

	private float originalDrag;

	private float originalAngularDrag;

	private Vector3 defaultLocalPosParaContainer;

	public State CrtState
	{
		get
		{
			return this.crtState;
		}
	}

	private bool IsPerson
	{
		get
		{
			// The constraints are captured at deployment. Any constraint marks a person, whose
			// rotation is freed while gliding and restored afterwards.
			return this.rigidConstraints != RigidbodyConstraints.None;
		}
	}

	public override void ExplicitInit()
	{
		// The guard keeps the km/h-to-m/s conversion from being applied twice when both Awake and
		// another caller run this.
		if (this.initialized)
		{
			return;
		}
		this.TerminalVelocity *= Useful.KMHtoMS;
		this.VelocityMaxDecel *= Useful.KMHtoMS;
		this.MinFallSpeedForDeploy *= Useful.KMHtoMS;
		this.defaultLocalPosParaContainer = this.ParaContainer.localPosition;
		this.initialized = true;
	}

	private void Awake()
	{
		this.ExplicitInit();
	}

	public void Deploy()
	{
		if (this.crtState == State.Idle)
		{
			this.crtState = State.Active;
		}
	}

	public void DeflateCleanup(bool forced = false)
	{
		if (this.crtState == State.Idle)
		{
			return;
		}
		this.ownRigid.drag = this.originalDrag;
		this.ownRigid.angularDrag = this.originalAngularDrag;
		if (this.IsPerson)
		{
			this.ownRigid.constraints = this.rigidConstraints;
			this.ownRigid.angularVelocity = Vector3.zero;
			base.transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(base.transform.forward, true));
		}
		// Detaching the canopy lets it finish its deflate animation independently of the body.
		this.ParaContainer.parent = Useful.UseTempMissionTransform;
		if (forced)
		{
			this.ParaContainer.gameObject.SetActive(false);
			this.crtState = State.Idle;
		}
	}

	private IEnumerator Deflate()
	{
		// Outside gliding, there is no deflate animation. Cleanup is forced, which sets Idle, but
		// the state is then set to Finished, so the next UpdateState returns true once and resets
		// it to Idle.
		if (this.crtState != State.Gliding)
		{
			this.DeflateCleanup(true);
			this.crtState = State.Finished;
			yield break;
		}
		this.DeflateCleanup(false);
		this.Anim.Play(this.DeflateClipName);
		this.crtState = State.Deflating;
		do
		{
			yield return 0;
		}
		while (this.Anim.IsPlaying(this.DeflateClipName));
		this.ParaContainer.gameObject.SetActive(false);
		this.crtState = State.Idle;
	}

	public bool UpdateState(float dt, float pitchInput = 0f, float rollInput = 0f, float turnInput = 0f)
	{
		// Returns true once deflation has begun, and on every call while Deflating or Finished;
		// otherwise it returns false.
		if (this.crtState == State.Idle)
		{
			return false;
		}
		if (this.crtState == State.Active)
		{
			this.ownRigid = base.GetComponentInParent<Rigidbody>();
			this.originalDrag = this.ownRigid.drag;
			this.originalAngularDrag = this.ownRigid.angularDrag;
			this.ParaContainer.parent = base.transform;
			this.ParaContainer.localPosition = this.defaultLocalPosParaContainer;
			this.ParaContainer.localEulerAngles = Vector3.zero;
			this.crtState = State.PrepDeploy;
		}
		else if (this.crtState == State.PrepDeploy)
		{
			// Waits until the canopy's up vector has enough vertical component and the downward
			// speed reaches MinFallSpeedForDeploy.
			if (this.ParaContainer.up.y >= this.MinUpYForDeploy && -this.ownRigid.velocity.y >= this.MinFallSpeedForDeploy)
			{
				this.rigidConstraints = this.ownRigid.constraints;
				if (this.IsPerson)
				{
					this.ownRigid.constraints = RigidbodyConstraints.None;
				}
				this.ParaContainer.gameObject.SetActive(true);
				Useful.UseSFXManager.PlaySoundEffect(this.SfxParams, this.ParaContainer.gameObject, Vector3.up * this.HeightApplyForce);
				this.Anim.Play(this.DeployClipName);
				this.crtState = State.Deploying;
			}
		}
		else if (this.crtState == State.Deploying)
		{
			if (!this.Anim.IsPlaying(this.DeployClipName))
			{
				this.ownRigid.angularDrag = this.AngularDrag;
				this.Glide(dt, 1f, 0f, 0f, 0f);
				this.crtState = State.Gliding;
			}
			else
			{
				// The animation's normalized time ramps the deceleration and the force's lever
				// height up from 0 as the canopy opens.
				this.Glide(dt, this.Anim[this.DeployClipName].normalizedTime, 0f, 0f, 0f);
			}
		}
		else if (this.crtState == State.Gliding)
		{
			if (!this.Glide(dt, 1f, pitchInput, rollInput, turnInput))
			{
				base.StartCoroutine(this.Deflate());
				return true;
			}
		}
		else
		{
			if (this.crtState == State.Finished)
			{
				this.crtState = State.Idle;
			}
			return true;
		}
		return false;
	}

	private bool Glide(float dt, float deploymentFactor = 1f, float pitchInput = 0f, float rollInput = 0f, float turnInput = 0f)
	{
		Vector3 dragDir = -this.ownRigid.velocity;
		// dragDir.y below 0.5 means the object is descending slower than 0.5 units per second, or
		// rising. One second of that ends the glide. Near-zero speed returns early, before the
		// division below.
		if (dragDir.y < 0.5f)
		{
			this.timerSpeedZero += dt;
			if (this.timerSpeedZero >= 1f)
			{
				return false;
			}
			if (dragDir.sqrMagnitude < 0.1f)
			{
				return true;
			}
		}
		else
		{
			this.timerSpeedZero = 0f;
		}
		float speed = dragDir.magnitude;
		dragDir /= speed;
		Vector3 paraUp = this.ParaContainer.up;
		Vector3 forcePos = this.ParaContainer.position + paraUp * this.HeightApplyForce * deploymentFactor;
		// Drag and deceleration scale from 0 at TerminalVelocity to full at VelocityMaxDecel. With
		// the defaults, a speed halfway between gives a factor of 0.5, drag 0.4·0.25 = 0.1 and
		// deceleration 20.
		float speedFactor = Mathf.InverseLerp(this.TerminalVelocity, this.VelocityMaxDecel, speed);
		this.ownRigid.drag = this.MaxLinearDrag * speedFactor * speedFactor;
		// The alignment factor is clamped to at least 0.5, so a tilted canopy still brakes at half
		// strength or more.
		float alignment = Mathf.Max(0.5f, Vector3.Dot(dragDir, paraUp));
		float decel = Mathf.Lerp(0f, this.MaxDeceleration, speedFactor * deploymentFactor);
		this.ownRigid.AddForceAtPosition(dragDir * alignment * decel, forcePos, ForceMode.Acceleration);
		if (this.IsPerson && deploymentFactor == 1f)
		{
			this.ownRigid.AddForceAtPosition(Useful.GetPlanarVector(base.transform.forward) * 2f * Useful.Gravity * pitchInput, forcePos, ForceMode.Acceleration);
			// At full turn input, the target yaw rate is TurnSpeedRad, about 70 degrees per
			// second. The VelocityChange torque pushes the current angular velocity toward that
			// target, and zero input damps the spin.
			Vector3 desiredAngVel = (Mathf.Abs(turnInput) < 0.01f) ? Vector3.zero : new Vector3(0f, turnInput * TurnSpeedRad, 0f);
			this.ownRigid.AddTorque(desiredAngVel - this.ownRigid.angularVelocity, ForceMode.VelocityChange);
			this.ownRigid.AddRelativeTorque(0f, 0f, -rollInput * 200f, ForceMode.Acceleration);
		}
		this.DebugSpeed = this.ownRigid.velocity * Useful.MStoKMH;
		return true;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Collisions during Deploying are ignored; only an armed or gliding parachute deflates on
		// landing.
		if (this.crtState == State.Gliding || this.crtState == State.PrepDeploy)
		{
			int layer = collision.gameObject.layer;
			if (layer == Useful.TerrainsLayer || layer == Useful.WaterLayer || layer == Useful.StructuresLayer || layer == Useful.RunwayLayer)
			{
				base.StartCoroutine(this.Deflate());
			}
		}
	}

	public enum State
	{
		Idle,
		Active,
		PrepDeploy,
		Deploying,
		Gliding,
		Deflating,
		Finished
	}
}

public abstract class PhysSystem : ExplicitInitBehaviour
{
	protected Rigidbody ownRigid;

	public string InfoPrefabName = string.Empty;

	public Rigidbody OwnRigid
	{
		get
		{
			return this.ownRigid;
		}
	}

	public abstract PhysTypeSystem TypeSystem { get; }

	public abstract Vector3 Dimensions { get; }

	public bool IsMechanical
	{
		get
		{
			// Tests the type flags against the mechanical mask, so any one mechanical flag is
			// enough.
			return (this.TypeSystem & PhysTypeSystem.AllMechanical) != 0;
		}
	}

	public Vector3 Position
	{
		get
		{
			return base.transform.position;
		}
	}

	public Vector3 Forward
	{
		get
		{
			return base.transform.forward;
		}
	}

	public virtual float Heading
	{
		get
		{
			Vector3 planarVector = Useful.GetPlanarVector(base.transform.forward, true);
			float angle = Vector3.Angle(Vector3.forward, planarVector);
			// Measures clockwise from world +Z, from 0 to 360. Facing +X gives 90; facing −X gives
			// 360 − 90 = 270.
			return (planarVector.x < 0f) ? (360f - angle) : angle;
		}
		protected set
		{
		}
	}

	public virtual float GroundDist
	{
		get
		{
			return 0f;
		}
		protected set
		{
		}
	}

	public bool InWater { get; set; }

	public virtual Vector4 ContactNormalAndY
	{
		get
		{
			return Vector4.zero;
		}
	}

	public virtual ProxyColliders ProxyColl
	{
		get
		{
			return null;
		}
	}

	public virtual ProxyColliders IsOnProxyCollider
	{
		get
		{
			return null;
		}
	}

	public virtual float ForwardSpeed { get; protected set; }

	public float FwdAndBackSpeed { get; protected set; }

	public virtual float Velo { get; protected set; }

	public Vector3 Velocity
	{
		get
		{
			return this.ownRigid.velocity;
		}
	}

	public virtual Vector3 Acceleration { get; protected set; }

	public PhysSystem.MobilityState Mobility { get; set; }

	public float AdditionalDragFactor { get; set; }

	public bool IsBodyDestroyed { get; protected set; }

	public bool IsMostlyDestroyed { get; protected set; }

	public virtual bool IsFullyDestroyed
	{
		get
		{
			return this.IsMostlyDestroyed;
		}
		set
		{
			// Any assignment marks the body as both body-destroyed and mostly destroyed.
			this.IsBodyDestroyed = this.IsMostlyDestroyed = true;
		}
	}

	public virtual float GetConsumptionRate(FuelSystem fuelSystem)
	{
		return 0f;
	}

	public virtual void ResetRigidbodyParams()
	{
	}

	public virtual void DisableProxyColliders()
	{
	}

	public virtual void SendWarningEventMessage(WarningsDisplay.WarnType warnType)
	{
	}

	public ProxyColliders CheckOnProxy()
	{
		RaycastHit raycastHit;
		// Casts 10 units down from 1 unit above the pivot, hitting trigger colliders on the proxy
		// layer. The ProxyColliders component is taken from the hit collider's Rigidbody.
		if (Physics.Raycast(base.transform.position + Vector3.up, -Vector3.up, out raycastHit, 10f, 1 << Useful.ProxyCollidersLayer, QueryTriggerInteraction.Collide))
		{
			Rigidbody hitRigidbody = raycastHit.rigidbody;
			if (hitRigidbody != null)
			{
				return hitRigidbody.GetComponent<ProxyColliders>();
			}
		}
		return null;
	}

	public virtual void MoveTransformToPosOnProxy(Transform transToMove, bool useLinkedInsteadOfProxy = false)
	{
	}

	public bool CanBeLeftHere
	{
		get
		{
			// A destroyed object may always be left.
			if (this.IsMostlyDestroyed || this.IsBodyDestroyed)
			{
				return true;
			}
			ProxyColliders prevProxy = null;
			Collider[] nearbyColliders = Physics.OverlapSphere(base.transform.position, 20f, 1 << Useful.ProxyCollidersLayer);
			for (int i = nearbyColliders.Length - 1; i >= 0; i--)
			{
				ProxyColliders proxy = nearbyColliders[i].GetComponentInParent<ProxyColliders>();
				// Skips a collider only when it belongs to the same proxy as the one checked just
				// before it.
				if (proxy != null && proxy != prevProxy)
				{
					CargoBay linkedCargoBay = proxy.LinkedCargoBay;
					if (linkedCargoBay != null && linkedCargoBay.CheckObstructingEntrance(this))
					{
						// The object may not be left if it obstructs a cargo bay entrance while
						// standing on that bay's proxy, or while the bay's ramp or flat door is
						// not open.
						if (this.CheckOnProxy() == proxy)
						{
							return false;
						}
						if (!linkedCargoBay.IsRampOrFlatDoorOpen(true, false, true))
						{
							return false;
						}
					}
					prevProxy = proxy;
				}
			}
			return true;
		}
	}

	public enum MobilityState
	{
		Mobile,
		Immobile,
		Immobilized = 2,
		ToImmobilize = 10
	}
}
