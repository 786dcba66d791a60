/*
 * Turns collisions, projectile hits and sinking below the map into staged damage for a rigidbody,
 * using the WreckDetails entries configured on it. Each physics step records the body's velocity.
 * Collision callbacks turn that velocity into an impact velocity, score every entry and apply the
 * highest-scoring one. Applying an entry lowers the shared DamageCanTake pool, tears the
 * configured parts off as loose rigidbodies, may add a replacement box collider, and sends a
 * DamageData message to each receiver. Once TearApart marks an entry as applied, it scores zero
 * and the ApplyDamage overloads skip it, so each entry takes effect at most once.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Serialization;


[RequireComponent(typeof(Rigidbody))]
public class Damageable : MonoBehaviour
{
	/// <summary>
	/// Values are grouped in numeric ranges. ApplyDamageCategory finds a group's parts as the
	/// values from the group's first member up to its "All" value, so AllEngines (22) covers
	/// Engine1 to Engine4 (14 to 17).
	/// </summary>
	public enum DamageType
	{
		None = 0,
		Full = 1,
		Partial = 2,
		PartialButDead = 3,
		OutRunway = 5,
		LeftWing = 10,
		RightWing = 11,
		LeftWingTip = 12,
		RightWingTip = 13,
		Engine1 = 14,
		Engine2 = 15,
		Engine3 = 16,
		Engine4 = 17,
		AllEngines = 22,
		OutOfFuel = 23,
		Back = 30,
		Tail = 31,
		NoseGear = 32,
		LeftGear = 33,
		RightGear = 34,
		AllLandingGear = 39,
		Wheel01 = 40,
		Wheel02 = 41,
		Wheel03 = 42,
		Wheel04 = 43,
		Wheel05 = 44,
		Wheel06 = 45,
		AllWheels = 59,
		Door1 = 60,
		Door2 = 61,
		Door3 = 62,
		Door4 = 63,
		Door5 = 64,
		Door6 = 65,
		AllDoors = 79,
		Weapon1 = 80,
		Weapon2 = 81,
		Weapon3 = 82,
		Weapon4 = 83,
		AllWeapons = 95,
		Misc = 99,

		Num = 100,
	}
	/// <summary>
	/// The environment value also picks the warning type in DamageData: _silent_ gives none,
	/// _malfunction_ gives Malfunction, and any other value gives SystemsDamaged.
	/// </summary>
	public enum DamageMsgParam
	{
		the_landing_gear	= 10,
		a_wing				= 20,
		an_engine			= 25,
		the_back_fuselage	= 30,
		the_fuselage		= 40,
		the_tail			= 50,
		the_body			= 55,
		a_door				= 60,
		a_wheel				= 65,
		a_thing				= 95,
		_malfunction_		= 97,
		_silent_			= 98,
		______				= 99,
		the_runway			= 100,
		the_ground			= 110,
		the_water			= 120,
		an_object			= 130,
		projectiles			= 200,
	}
	/// <summary>
	/// The payload handed to each damage event receiver. HPRemaining is the health fraction from 0
	/// to 1 that SendDamageEventMessage computes.
	/// </summary>
	[Serializable] public sealed class DamageData
	{
		public DamageType DamageType;
		public float HPRemaining;
		public DamageMsgParam PartMsgParam;
		public DamageMsgParam EnvMsgParam;
		public int[] IdxDoorsRemoved;
		public Damageable Dmgable;

		public WarningsDisplay.WarnType WarnType;

		public DamageData(
				DamageType damageType, float hpRemaining,
				DamageMsgParam partMsgParam, DamageMsgParam envMsgParam,
				int[] idxDoorsRemoved, Damageable Dmgable)
		{
			this.DamageType = damageType;
			HPRemaining = hpRemaining;
			PartMsgParam = partMsgParam;
			EnvMsgParam = envMsgParam;
			IdxDoorsRemoved = idxDoorsRemoved;
			this.Dmgable = Dmgable;

			if (envMsgParam == DamageMsgParam._silent_) {
				WarnType = WarningsDisplay.WarnType.None;
			} else if (envMsgParam == DamageMsgParam._malfunction_) {
				WarnType = WarningsDisplay.WarnType.Malfunction;
			} else {
				WarnType = WarningsDisplay.WarnType.SystemsDamaged;
			}
		}

		public bool IsAffectingOther(DamageType otherType)
		{
			return IsAffectingSecondary(DamageType, otherType);
		}

		/// <summary>
		/// Full affects every type, and a type affects itself. The only other links are wing to
		/// same-side wing tip and Back to Tail, so LeftWing affects LeftWingTip but not
		/// RightWingTip.
		/// </summary>
		public static bool IsAffectingSecondary(DamageType primary, DamageType secondary)
		{
			if (primary == secondary || primary == DamageType.Full)
				return true;

			return primary == DamageType.LeftWing && secondary == DamageType.LeftWingTip
				|| primary == DamageType.RightWing && secondary == DamageType.RightWingTip
				|| primary == DamageType.Back && secondary == DamageType.Tail;
		}
	}
	/// <summary>
	/// Throttles OnCollisionStay evaluation. The same timer also holds off the below-map check in
	/// FixedUpdate.
	/// </summary>
	public const float TimeEvaluateCollisions = 0.2f;

	/// <summary>
	/// Interval between scrape volume decay steps in FixedUpdate.
	/// </summary>
	private const float TimeRefreshScrapeSound = 0.15f;
	
	/// <summary>
	/// A contact collider whose direct parent is this transform counts as belonging to this body
	/// when contacts are sorted.
	/// </summary>
	public Transform ParentColliders;

	[Space(4)]
	public Useful.EventReceivers[] DamageEventReceivers;

	[Space(8)]
	public WreckDetails[] WreckTypes;

	[Space(8)]
	public Transform WreckPartCamTrack;

	[Space(4)]
	public AudioClip ScrapeClip;
	[Range(0f, 1f)]
	public float VolumeScrape;
	public float PitchScrape;
	public float PitchScrapeMaxSpeed;

	private Rigidbody ownRigid;
	/// <summary>
	/// Sampled at the start of each FixedUpdate, this is the velocity used for impacts, projectile
	/// hits and damage applied by type, in place of the rigidbody's current velocity.
	/// </summary>
	private Vector3 prevVelo;
	private float timerEvaluateStayCollisions;
	private AudioSource scrapeSoundSource;
	private float timerRefreshScrapeSound;

	/// <summary>
	/// One damage outcome. It holds the impact test that triggers it, its share of damage, the
	/// parts it tears off, hides or shows, and the crash effects it plays.
	/// </summary>
	[Serializable] public class WreckDetails
	{
		/// <summary>
		/// Check returns 1 or 2 for a matching collider and adds this value when the impact is
		/// unsafe. A total above 10 therefore means apply damage, and 1 or 2 means the contact
		/// matched at a safe speed.
		/// </summary>
		public const int ScoreApplyDamage = 10;

		public DamageType DamageType;
		public float Damage;
		public float ProjectileDamageCanTake;
		public float ImpactMinSpeed;
		public Vector3 ImpactSafeVector;
		public float ImpactUnsafeSpeed;

		[Space(4)]
		public Collider[] ImpactColliders;
		public DamageMsgParam PartMsgParam;

		[Space(8)]
		public Transform PartParent;
		public Transform[] PartsChild;
		public Transform[] PartsTear;
		public Transform[] PartsHide;
		public Transform[] PartsShow;

		[Space(4)]
		public Collider[] CollidersDisable;
		public MonoBehaviour[] ScriptsDisable;

		[Space(8)]
		public Vector3 ExplosionPosLocal;
		public float ExplosionRadius;
		public float ExplosionForce = 300f;

		public float ImpartedVelocity = 1f;
		public float DragFactor = 5f;

		[Space(4)]
		public float MassTotal;
		public float MassBigParts;
		public int NumBigParts;

		[Space(4)]
		public string DoorsRemovedIndices;

		[Space(8)]
		public string CrashSFXParams;

		public bool IsAppliedAlready	{ get; private set; }

		/// <summary>
		/// Lets ApplyDamage compare this against sqrMagnitude without taking a square root.
		/// </summary>
		public float ImpactMinSpeedSq	{ get { return ImpactMinSpeed * ImpactMinSpeed; } }

		/// <summary>
		/// Returns 0 when the entry is already applied, has negative Damage, or lists colliders
		/// that don't include this one. Returns 2 when the collider is listed, and 1 when the list
		/// is empty, so the entry then matches any collider.
		/// </summary>
		public int Check(Collider ownCollider)
		{
			if (IsAppliedAlready || Damage < 0f)
				return 0;
			
			if (ImpactColliders.Length > 0) {
				if (Array.FindIndex(ImpactColliders, coll => coll == ownCollider) < 0)
					return 0;

				return 2;
			}

			return 1;
		}

		public int Check(float impactSpeed, Vector3 impactVelo, Collider ownCollider)
		{
			int ret = Check(ownCollider);
			if (ret == 0)
				return 0;

			// A negative ImpactUnsafeSpeed works as a threshold along ImpactSafeVector. With
			// ImpactMinSpeed 20, ImpactUnsafeSpeed -5 and a safe vector (0,-1,0), a local velocity
			// (0,-8,0) has speed 8 and dot 8 > 5, so it scores as unsafe even though it is below
			// 20.
			if (ImpactUnsafeSpeed < 0f) {

				if (impactSpeed > ImpactMinSpeed) {
					ret += ScoreApplyDamage;
				} else if (impactSpeed > -ImpactUnsafeSpeed && ImpactSafeVector != Vector3.zero) {
					float dotSafeSpeed = Vector3.Dot(impactVelo, ImpactSafeVector);
					if (dotSafeSpeed > -ImpactUnsafeSpeed) {
						ret += ScoreApplyDamage;
					}
				}

			} else if (impactSpeed > ImpactMinSpeed) {

				if (ImpactSafeVector != Vector3.zero && impactSpeed < ImpactUnsafeSpeed) {
					float dotSafeSpeed = Vector3.Dot(impactVelo, ImpactSafeVector);
					if (dotSafeSpeed <= 0f || impactSpeed*impactSpeed - dotSafeSpeed*dotSafeSpeed > ImpactMinSpeedSq) {
						ret += ScoreApplyDamage;
					}
				} else {
					ret += ScoreApplyDamage;
				}
			}

			return ret;
		}

		/// <summary>
		/// Applies the visual and physical break-up. First it toggles the listed objects, colliders
		/// and scripts. Then it detaches PartParent and each PartsTear entry onto the wrecks layer
		/// with their own rigidbody, mass, drag and explosion impulse. It stops the new colliders
		/// from hitting the body's remaining ones, then marks the entry as applied.
		/// </summary>
		public void TearApart(Transform ownTransform, Vector3 sumVelo, Vector3 impulseForce)
		{
			DamagedPartsManager mng = Useful.UseDamagedPartsMng;
			Collider[] ownColliders = ownTransform.GetComponentsInChildren<Collider>();

			foreach (Transform tr in PartsHide)
				tr.gameObject.SetActive(false);

			foreach (Transform tr in PartsShow) {
				GameObject oBPart = tr.gameObject;
				// Objects tagged TagStartsOff stay hidden even when listed to show.
				if (!oBPart.CompareTag(Useful.TagStartsOff))
					tr.gameObject.SetActive(true);
			}

			foreach (Collider col in CollidersDisable)
				col.enabled = false;

			foreach (MonoBehaviour beh in ScriptsDisable)
				beh.enabled = false;

			Vector3 partSumVelo = sumVelo * ImpartedVelocity;
			float sumDragForFactor = DragFactor;
			Vector3 posExplosion = ownTransform.TransformPoint(ExplosionPosLocal);
			int wreckslayer = Useful.WrecksLayer;
			int numPartsAddedWreckLayer = 0;
			// Example: MassBigParts 300 with NumBigParts 2 gives 150 per big part. MassTotal 500
			// with 6 tear parts gives (500 - 300) / 4 = 50 for each remaining part. The Max(1, …)
			// divisors avoid dividing by zero.
			float massPart = Mathf.Max(1f, MassBigParts / Mathf.Max(1, NumBigParts));
			float massPartChild = Mathf.Max(0.5f, (MassTotal - MassBigParts) / Mathf.Max(1, PartsTear.Length - NumBigParts));

			ArrayR<MeshCollider> partsColliders = new ArrayR<MeshCollider>(0, 1 + PartsTear.Length + PartsChild.Length);

			// Starting at -1 handles PartParent first, always with the big-part mass.
			for (int i = (PartParent == null ? 0 : -1); i < PartsTear.Length; i++) {

				Transform trPart;
				float massRigid;

				if (i < 0) {
					trPart = PartParent;
					massRigid = massPart;
				} else {
					trPart = PartsTear[i];
					massRigid = NumBigParts > 0 ? massPart : massPartChild;
				}

				// The decrement runs before the skip check, so PartParent and skipped parts each
				// use up one big-part slot. With PartParent and NumBigParts 2, only PartsTear[0]
				// gets the big mass. This changes the serialized field.
				NumBigParts--;
				
				GameObject oPart = trPart.gameObject;
				// A part already on the wrecks layer was torn off by an earlier entry. It is
				// skipped and not counted toward the crash sound.
				if (oPart.layer == wreckslayer || oPart.CompareTag(Useful.TagStartsOff))
					continue;

				if (!oPart.activeSelf)
					oPart.SetActive(true);

				oPart.layer = wreckslayer;
				numPartsAddedWreckLayer++;

				DamagedPart damPart = oPart.GetComponent<DamagedPart>();
				AddPartMeshCollider(oPart, damPart, partsColliders);
				bool hasToBecomeRigid = false;

				if (damPart != null) {
					// When Prepare returns true, no Rigidbody is added here and the explosion push
					// below is skipped for this part.
					hasToBecomeRigid = damPart.Prepare(massRigid, ExplosionPosLocal, ExplosionForce);
					mng.AddDamagedPart(damPart);
				} else {
					damPart = mng.AddDamagedPart(oPart);
				}

				Renderer geomRenderer = oPart.GetComponent<Renderer>();
				if (geomRenderer != null && geomRenderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)
					geomRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

				if (!hasToBecomeRigid) {
					Rigidbody rigidBody = oPart.AddComponent<Rigidbody>();
					rigidBody.isKinematic = false;
					rigidBody.useGravity = true;
					rigidBody.velocity = partSumVelo;
					rigidBody.mass = massRigid;
					rigidBody.drag = sumDragForFactor;
					rigidBody.interpolation = RigidbodyInterpolation.Interpolate;

					Vector3 posCenterOfMass = trPart.TransformPoint(rigidBody.centerOfMass);
					Vector3 pushDir = posCenterOfMass - posExplosion;
					float distMag = pushDir.magnitude;
					// If the centre of mass is within 1 mm of the explosion, the push falls back
					// to straight up.
					pushDir = (distMag > 1e-3f) ? (pushDir / distMag) : Vector3.up;
					// Linear falloff: with radius 10 and distance 4 the part gets 0.6 of
					// ExplosionForce. Beyond the radius it gets none, and a zero radius means full
					// force.
					float coefForceByDist = ExplosionRadius != 0f ? Mathf.Clamp01(1f - distMag / ExplosionRadius) : 1f;

					// The impulse is applied one unit above the centre of mass, so it also spins
					// the part.
					rigidBody.AddForceAtPosition(pushDir * coefForceByDist * ExplosionForce + impulseForce,
							posCenterOfMass + Vector3.up, ForceMode.Impulse);

					// PartsChild entries are moved under PartParent and given colliders, so they
					// fly off with it without getting their own rigidbody.
					if (trPart == PartParent) {
						foreach (Transform trPartChild in PartsChild) {
							GameObject oPartChild = trPartChild.gameObject;
							if (oPartChild.layer == wreckslayer || oPartChild.CompareTag(Useful.TagStartsOff))
								continue;

							if (!oPartChild.activeSelf)
								oPartChild.SetActive(true);

							oPartChild.layer = wreckslayer;
							DamagedPart damPartChild = oPartChild.GetComponent<DamagedPart>();
							AddPartMeshCollider(oPartChild, damPartChild, partsColliders);
							trPartChild.parent = PartParent;
						}
					}

					// Nested DamagedPart objects get the wrecks layer and colliders but ride on
					// this part's rigidbody.
					DamagedPart[] dmgParts = oPart.GetComponentsInChildren<DamagedPart>();

					foreach (DamagedPart dmgPart in dmgParts) {
						if (dmgPart != damPart) {
							dmgPart.gameObject.layer = wreckslayer;
							AddPartMeshCollider(dmgPart.gameObject, dmgPart, partsColliders);
						}
					}
				}

				// Direct children not already on the wrecks layer are moved to layer 0.
				foreach (Transform tr in trPart) {
					if (tr.gameObject.layer != wreckslayer)
						tr.gameObject.layer = 0;
				}
			}

			// The list was taken before CollidersDisable ran, so the enabled check drops those
			// colliders. Wheel colliders are excluded.
			foreach (Collider ownCollider in ownColliders) {
				if (ownCollider is WheelCollider)
					continue;

				GameObject oColl = ownCollider.gameObject;
				if (!oColl.activeInHierarchy || !ownCollider.enabled)
					continue;

				foreach (MeshCollider mc in partsColliders) {
					if (mc.gameObject.activeInHierarchy)
						Physics.IgnoreCollision(mc, ownCollider);
				}
			}

			if (numPartsAddedWreckLayer > 0)
				PlayCrashSfx(ownTransform);

			IsAppliedAlready = true;
		}

		/// <summary>
		/// Only parts with no collider get one. Convex is required for a MeshCollider on a
		/// non-kinematic rigidbody. Existing colliders are not recorded, so they are not exempted
		/// from hitting the body.
		/// </summary>
		private void AddPartMeshCollider(GameObject objPart, DamagedPart damagedPart, ArrayR<MeshCollider> partsColliders)
		{
			if (objPart.GetComponent<Collider>() == null) {
				MeshCollider mc = objPart.AddComponent<MeshCollider>();
				if (damagedPart != null && damagedPart.CustomColliderMesh != null)
					mc.sharedMesh = damagedPart.CustomColliderMesh;

				mc.convex = true;
				partsColliders.Add(mc);
			}
		}

		/// <summary>
		/// Returns null for an empty string. Otherwise it splits on Useful.SeparatorSemicolon,
		/// drops empty entries and parses each one.
		/// </summary>
		public int[] GetDoorsRemovedIndices()
		{
			if (DoorsRemovedIndices.Length == 0)
				return null;

			string[] split = DoorsRemovedIndices.Split(Useful.SeparatorSemicolon, StringSplitOptions.RemoveEmptyEntries);
			int[] ret = new int[split.Length];
			for (int i = ret.Length - 1; i >= 0; i--)
				ret[i] = Useful.TryParseInt(split[i]);

			return ret;
		}

		/// <summary>
		/// Plays the sound at the origin of PartParent when one is set, otherwise on the body at
		/// ExplosionPosLocal.
		/// </summary>
		public void PlayCrashSfx(Transform ownTransform)
		{
			if (!string.IsNullOrEmpty(CrashSFXParams)) {
				GameObject oTarget;
				Vector3 position;

				if (PartParent != null) {
					oTarget = PartParent.gameObject;
					position = Vector3.zero;
				} else {
					oTarget = ownTransform.gameObject;
					position = ExplosionPosLocal;
				}

				Useful.UseSFXManager.PlaySoundEffect(CrashSFXParams, oTarget, position);
			}
		}
	}
	/// <summary>
	/// InitialHealth only scales the reported health fraction. DamageCanTake is the pool that
	/// entries' Damage draws down.
	/// </summary>
	public float InitialHealth = 100f;
	public float DamageCanTake = 100f;
	/// <summary>
	/// Once the pool is empty, ImpactMinSpeed of every non-gear entry is lowered to this value, so
	/// later hits break more parts.
	/// </summary>
	public float ImpactSpeedAfterDestroyed = 10f;
	/// <summary>
	/// Size of the box collider added on Full destruction. It is zeroed after use so the box is
	/// added only once.
	/// </summary>
	public Vector3 ColliderDimAfterDestroyed = new Vector3(4f, 1f, 6f);

	public float MinDistVolumeScrape = 20f;
	public float MaxDistVolumeScrape = 200f;

	/// <summary>
	/// IsDestroyed means the pool is empty. IsFullyDestroyed means the Full entry has been applied.
	/// </summary>
	public bool IsDestroyed			{ get { return DamageCanTake <= 0f; } }
	public bool IsFullyDestroyed	{ get; private set; }

	private void Awake()
	{
		ownRigid = GetComponent<Rigidbody>();
		if (ScrapeClip != null) {
			// The scrape source loops and starts at volume 0. EvaluateCollision raises its volume
			// and FixedUpdate decays it.
			scrapeSoundSource = Useful.AddSoundEffect(gameObject, ScrapeClip, true,
					0f, PitchScrape, false, Useful.Not2DSound, 0f, MinDistVolumeScrape, MaxDistVolumeScrape);
		}
	}

	private void OnDestroy()
	{
		if (scrapeSoundSource != null)
			Useful.RemoveSoundSource(scrapeSoundSource, null);
	}

	private void FixedUpdate()
	{
		// Recorded first so collision callbacks in this step see it as the velocity before impact.
		prevVelo = ownRigid != null ? ownRigid.velocity : Vector3.zero;

		float dt = Time.fixedDeltaTime;

		if (timerEvaluateStayCollisions > 0f) {
			timerEvaluateStayCollisions -= dt;
		} else {
			// Sinking below the map applies Full damage. It can only run when no stay collision
			// was evaluated in the last 0.2 s.
			if (transform.position.y < Useful.UseDamagedPartsMng.YBelowTheMap && !IsFullyDestroyed)	// if in the ground
				ApplyDamage(DamageType.Full, DamageMsgParam.the_ground, false);
		}

		if (timerRefreshScrapeSound > 0f) {
			timerRefreshScrapeSound -= dt;
		} else {
			if (scrapeSoundSource != null && scrapeSoundSource.isPlaying) {
				float volume = Useful.GetSoundSourceVolumeSelf(scrapeSoundSource);
				if (volume < 0.05f) {
					scrapeSoundSource.Stop();
				} else {
					// Every 0.15 s the volume is multiplied by 0.7. From 1.0 it falls below 0.05
					// after nine steps (0.7^9 ≈ 0.04) and then stops, about 1.35 s after the hold
					// ends.
					Useful.ChangeSoundSourceVolumeSelf(scrapeSoundSource, volume * 0.7f);
				}
			}

			timerRefreshScrapeSound = TimeRefreshScrapeSound;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		EvaluateCollision(collision, 1);
	}

	private void OnCollisionStay(Collision collision)
	{
		// Stay contacts are ignored once the pool is empty, and otherwise are evaluated at most
		// once per 0.2 s.
		if (IsDestroyed || timerEvaluateStayCollisions > 0f)
			return;

		EvaluateCollision(collision, 0);
		timerEvaluateStayCollisions = TimeEvaluateCollisions;
	}

	private void EvaluateCollision(Collision collision, int stay0Enter1)
	{
		var contacts = collision.contacts;
		Rigidbody otherRigid = collision.rigidbody;
		Damageable otherDamageable = (otherRigid != null ? otherRigid.GetComponent<Damageable>() : null);
		Collider ownCollider, otherCollider;

		foreach (ContactPoint contact in contacts) {
			// Contacts may list either side first, so the collider under ParentColliders is
			// treated as this body's own.
			if (contact.thisCollider.transform.parent == ParentColliders) {
				ownCollider = contact.thisCollider;
				otherCollider = contact.otherCollider;
			} else {
				ownCollider = contact.otherCollider;
				otherCollider = contact.thisCollider;
			}

			EvaluateCollision(ownCollider, otherCollider, stay0Enter1, otherRigid, otherDamageable);
		}
	}

	public void EvaluateCollision(Collider ownCollider, Collider otherCollider, int stay0Enter1, Rigidbody otherRigid = null, Damageable otherDamageable = null)
	{
		if (!ownCollider.enabled)	// in case of call from OnCollisionEnter
			return;

		int otherLayer = otherCollider.gameObject.layer;
		// Wreck pieces with this tag never cause damage to damageables.
		if (otherLayer == Useful.WrecksLayer && otherCollider.CompareTag(Useful.TagWreckNoDamageableCollisions))
			return;

		Vector3 impactVelo;
		float ownMect, otherMect;
		Vector3 otherVelo;

		// Against a dynamic body, the relative velocity is scaled by the other body's mass share.
		// Own 1000 and other 3000 with 20 m/s closing speed gives 20 × 0.75 = 15. Positive masses
		// from collider tags override rigidbody mass.
		if (otherRigid != null && !otherRigid.isKinematic) {
			
			ownMect = Useful.ExtractMassFromCollidersTag(ownCollider);
			if (ownMect <= 0f)
				ownMect = ownRigid.mass;

			otherMect = Useful.ExtractMassFromCollidersTag(otherCollider);
			if (otherMect <= 0f)
				otherMect = otherRigid.mass;

			otherVelo = (otherDamageable != null) ? otherDamageable.prevVelo : otherRigid.velocity;
			impactVelo = (prevVelo - otherVelo) * (1f - ownMect / (ownMect + otherMect));

		} else {
			
			// Static or kinematic obstacles take the body's own full velocity.
			impactVelo = prevVelo;
		}

		float impactSpeed = impactVelo.magnitude;
		// Local space, because each entry's ImpactSafeVector is compared in the body's frame.
		Vector3 impactVeloRelative = base.transform.InverseTransformDirection(impactVelo);

		int maxScore = 0;
		WreckDetails wreckApply = null;

		foreach (WreckDetails wd in WreckTypes) {
			int score = wd.Check(impactSpeed, impactVeloRelative, ownCollider);
			// The highest score wins. On a tie the earlier entry keeps the win.
			if (maxScore < score) {
				maxScore = score;
				wreckApply = wd;
			}

			// A score of exactly 2 means a listed collider hit at a safe speed, which counts as
			// scraping.
			if (score == 2) {
				if (scrapeSoundSource != null) {
					int aSfxCond;

					// A fresh hit above 3 m/s on a part other than gear or wheels plays the scrape
					// at 40 % or more of VolumeScrape. Full and Back entries scale with speed, and
					// other entries make no scrape sound.
					if (stay0Enter1 == 1 && impactSpeed > 3f
							&& wd.PartMsgParam != DamageMsgParam.the_landing_gear
							&& wd.PartMsgParam != DamageMsgParam.a_wheel) {
						aSfxCond = 2;
					} else if (wd.DamageType == DamageType.Full || wd.DamageType == DamageType.Back) {
						aSfxCond = 1;
					} else {
						aSfxCond = 0;
					}

					if (aSfxCond > 0) {
						// Example: ImpactUnsafeSpeed 20 at 5 m/s gives 0.25, so pitch is a quarter
						// of the way from PitchScrape to PitchScrapeMaxSpeed.
						float relat = Mathf.InverseLerp(0f, wd.ImpactUnsafeSpeed, impactSpeed);

						scrapeSoundSource.pitch = Mathf.Lerp(PitchScrape, PitchScrapeMaxSpeed, relat);
						Useful.ChangeSoundSourceVolumeSelf(scrapeSoundSource, VolumeScrape * (aSfxCond == 1 ? relat : Mathf.Max(relat, 0.4f)));

						if (!scrapeSoundSource.isPlaying)
							scrapeSoundSource.Play();

						// Holds the scrape volume for one second before FixedUpdate starts
						// decaying it.
						timerRefreshScrapeSound = 1f;
					}
				}
			}
		}

		if (wreckApply != null) {
			DamageMsgParam otherMsgParam = GetMsgParamFromLayer(otherLayer);
			if (maxScore > WreckDetails.ScoreApplyDamage) {	// not safe speed
				ApplyDamage(wreckApply, otherMsgParam, impactVelo, Vector3.zero);
			} else {	// on runway?
				// A safe wheel contact on anything but the structures layer reports leaving the
				// runway.
				if (ownCollider is WheelCollider) {
					if (otherLayer != Useful.StructuresLayer)
						SendDamageEventMessage(DamageType.OutRunway, DamageMsgParam.the_landing_gear, otherMsgParam);
				} else {
					// send message "safe landing"
					SendDamageEventMessage(DamageType.None, wreckApply.PartMsgParam, otherMsgParam);
				}
			}
		}
	}

	/// <summary>
	/// Each entry with a positive projectile budget whose ImpactColliders list the hit collider
	/// loses this damage from its stored budget. The first entry to reach zero is applied. Example:
	/// budget 30 with hits of 12 applies on the third hit. Entries with empty collider lists never
	/// take projectile damage.
	/// </summary>
	public void EvaluateProjectileDamage(Collider ownCollider, float projectileDamage, [Optional] Vector3 projectileImpulse)
	{
		foreach (WreckDetails wd in WreckTypes) {
			float projectileDamageCanTake = wd.ProjectileDamageCanTake;
			if (projectileDamageCanTake > 0f && wd.Check(ownCollider) > 1) {
				projectileDamageCanTake -= projectileDamage;
				wd.ProjectileDamageCanTake = projectileDamageCanTake;
				if (projectileDamageCanTake <= 0f) {
					ApplyDamage(wd, DamageMsgParam.projectiles, prevVelo, projectileImpulse);
					break;
				}
			}
		}

		if (ownRigid != null) {
			if (projectileImpulse != default(Vector3))
				ownRigid.AddForce(projectileImpulse, ForceMode.Impulse);
		}
	}

	/// <summary>
	/// Applies the first entry of this type that is not yet applied. With dependOnVelo, the
	/// recorded speed must exceed its ImpactMinSpeed. Returns whether damage was applied.
	/// </summary>
	public bool ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam = DamageMsgParam.______, bool dependOnVelo = false)
	{
		WreckDetails wreckApply = Array.Find(WreckTypes, wd => wd.DamageType == damageType);

		if (wreckApply != null && !wreckApply.IsAppliedAlready) {
			if (!dependOnVelo || prevVelo.sqrMagnitude > wreckApply.ImpactMinSpeedSq) {
				ApplyDamage(wreckApply, envMsgParam, prevVelo, Vector3.zero);
				return true;
			}
		}

		return false;
	}

	public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 impulseForce)
	{
		ApplyDamage(damageType, envMsgParam, prevVelo, impulseForce);
	}

	public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
	{
		WreckDetails wreckApply = Array.Find(WreckTypes, wd => wd.DamageType == damageType);
		if (wreckApply != null && !wreckApply.IsAppliedAlready)
			ApplyDamage(wreckApply, envMsgParam, sumVelo, impulseForce);
	}

	public void ApplyDamageCategory(DamageType damageCategory, DamageMsgParam envMsgParam = DamageMsgParam.______)
	{
		DamageType dmgTypeFirst;

		if (damageCategory == DamageType.AllLandingGear) {
			dmgTypeFirst = DamageType.NoseGear;
		} else if (damageCategory == DamageType.AllEngines) {
			dmgTypeFirst = DamageType.Engine1;
		} else if (damageCategory == DamageType.AllDoors) {
			dmgTypeFirst = DamageType.Door1;
		} else {
			return;
		}

		// Only AllLandingGear, AllEngines and AllDoors reach here. Other values returned earlier
		// with no effect.
		WreckDetails[] wreckApplies = Array.FindAll(WreckTypes, wd => wd.DamageType >= dmgTypeFirst && wd.DamageType < damageCategory);
		foreach (WreckDetails wreckApply in wreckApplies) {
			if (wreckApply != null && !wreckApply.IsAppliedAlready)
				ApplyDamage(wreckApply, envMsgParam, prevVelo, Vector3.zero);
		}
	}

	/// <summary>
	/// Entries with negative Damage fail Check, so they can only come through the by-type
	/// overloads. They tear apart but send no message. Zero damage sends a message without lowering
	/// the pool.
	/// </summary>
	void ApplyDamage(WreckDetails wreckApply, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
	{
		DamageType damageType = wreckApply.DamageType;
		float damage = wreckApply.Damage;

		if (DamageCanTake > 0f && damage > 0f) {
			DamageCanTake -= damage;
			// Fires when this hit empties the pool, unless it came from Back.
			if (DamageCanTake <= 0f && ImpactSpeedAfterDestroyed > 0f && damageType != DamageType.Back) {
				foreach (WreckDetails wd in WreckTypes) {
					// The range 32 to 39 leaves the landing gear entries unchanged.
					if (wd.DamageType < DamageType.NoseGear || wd.DamageType > DamageType.AllLandingGear) {
						wd.ImpactMinSpeed = Mathf.Min(wd.ImpactMinSpeed, ImpactSpeedAfterDestroyed);
						wd.ImpactSafeVector = Vector3.zero;
					}
				}
			}
		}

		wreckApply.TearApart(transform, sumVelo, impulseForce);

		if (damageType == DamageType.Full) {
			IsFullyDestroyed = true;
			SetColliderReplacement();
		} else if (damageType == DamageType.PartialButDead) {
			SetRemainingCollidersOnWreck();
		}

		if (damage >= 0f) {
			SendDamageEventMessage(
					damageType, wreckApply.PartMsgParam, envMsgParam,
					wreckApply.GetDoorsRemovedIndices());
		}
	}

	private void SetColliderReplacement()
	{
		// Adds the replacement box one unit up and switches to continuous collision detection.
		// Zeroing the size afterwards prevents a second box.
		if (ColliderDimAfterDestroyed != Vector3.zero) {
			var oBoxCol = new GameObject("AfterDestroyedBox");
			oBoxCol.layer = Useful.IgnoreCtrlLayer;
			oBoxCol.transform.parent = transform;
			oBoxCol.transform.localPosition = new Vector3(0f, 1f, 0f);
			oBoxCol.transform.localRotation = Quaternion.identity;

			var boxCol = oBoxCol.AddComponent<BoxCollider>();
			boxCol.size = ColliderDimAfterDestroyed;

			ColliderDimAfterDestroyed = Vector3.zero;
			ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}
	}

	private void SetRemainingCollidersOnWreck()
	{
		// For PartialButDead, every collider left under ParentColliders moves to the wrecks layer.
		var aCol = ParentColliders.GetComponentsInChildren<Collider>();
		foreach (var colT in aCol)
			colT.gameObject.layer = Useful.WrecksLayer;
	}

	/// <summary>
	/// The largest ImpactUnsafeSpeed among Full entries, or 0 if there are none or all are
	/// negative.
	/// </summary>
	public float GetBellyLandingSpeed()
	{
		float ret = 0f;
		for (int i = WreckTypes.Length - 1; i >= 0; i--) {
			WreckDetails cWreck = WreckTypes[i];
			if (cWreck.DamageType == DamageType.Full)
				ret = Mathf.Max(ret, cWreck.ImpactUnsafeSpeed);
		}

		return ret;
	}

	/// <summary>
	/// Any layer other than terrain, water or structures is reported as an object.
	/// </summary>
	DamageMsgParam GetMsgParamFromLayer(int layer)
	{
		DamageMsgParam ret;

		if (layer == Useful.TerrainsLayer)
			ret = DamageMsgParam.the_ground;
		else if (layer == Useful.WaterLayer)
			ret = DamageMsgParam.the_water;
		else if (layer == Useful.StructuresLayer)
			ret = DamageMsgParam.the_runway;
		else
			ret = DamageMsgParam.an_object;

		return ret;
	}

	public void SendDamageEventMessage(DamageType dmgType, DamageMsgParam partMsgParam, DamageMsgParam envMsgParam, int[] idxDoorsRemoved = null)
	{
		// Example: 40 left of 100 gives 0.4. An overdrawn pool reports 0.
		float fHealthRemain = Mathf.Clamp01(DamageCanTake / InitialHealth);

		var data = new DamageData(dmgType,
				fHealthRemain, partMsgParam, envMsgParam,
				idxDoorsRemoved, this);

		foreach (Useful.EventReceivers evReceiver in DamageEventReceivers)
			evReceiver.SendMessage(data, gameObject);
	}
}
