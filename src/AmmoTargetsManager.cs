/*
 * Simulates unguided rounds as plain objects rather than GameObjects, draws them all as one
 * combined mesh, and applies direct and splash damage to registered targets. FireProjectile caps a
 * round's range at the first stationary obstacle, collects the targets it might reach, and stores
 * their 1-based indices as a zero-terminated run in projTgtAssoc. Each LateUpdate first refreshes
 * the mesh and then advances every Projectile. A projectile's Update rechecks only its own run,
 * and raycasts back along its path once a target is close or its range is used up. On an impact
 * the manager damages the run's targets, spawns a particle prefab or a mesh blast, and frees the
 * projectile's slot and run. Targets, projectiles and runs share one storage pattern: removed
 * entries become null or zero, and a first-empty index marks where reuse starts.
 */
using System;
using UnityEngine;

public class AmmoTargetsManager : MonoBehaviour
{
	/// <summary>
	/// One round in flight: its position, its normalized travel direction Dir, a frame (Fwd, Up,
	/// Right) built from the muzzle forward that orients its mesh, and the distance left before it
	/// reaches its capped range.
	/// </summary>
	public sealed class Projectile
	{
		/// <summary>
		/// Distance in world units that the confirming raycast may reach ahead of the current
		/// position; it also caps how far back the ray starts.
		/// </summary>
		private const float RangeIntersections = 40f;

		//============================
		public int AmmoTypeIdx;
		public Vector3 Pos;
		public Vector3 Dir;
		public Vector3 Fwd;
		public Vector3 Up;
		public Vector3 Right;
		public float Speed;
		public float DistLeft;
		private float DamageRadius;
		/// <summary>
		/// Start index of this round's run in projTgtAssoc, or -1 when no target was in reach at
		/// launch.
		/// </summary>
		public int IdxTgtAssoc;
		//============================
		private float checkTimer;
		private float distTraveled;
		/// <summary>
		/// True when no stationary obstacle shortened the range; such a round ends with no impact
		/// if it runs out of distance and its raycast finds nothing.
		/// </summary>
		private bool atMaxRange;

		//============================
		public Projectile(int ammoTypeIdx, Vector3 pos, Vector3 dir, Vector3 fwd, float speed, float range, float maxRange, float dispersion, 
			float damageRadius)
		{
			this.AmmoTypeIdx = ammoTypeIdx;
			this.Pos = pos;
			this.Fwd = fwd;
			this.Speed = speed;
			this.DistLeft = range;
			this.DamageRadius = damageRadius;

			// Right comes from fwd and world up; when fwd is almost vertical the cross product is
			// near zero, so world right is used instead.
			this.Right = Vector3.Cross(fwd, Vector3.up);
			if(this.Right.sqrMagnitude > 0.001f)
			{
				this.Right.Normalize();
			}
			else
			{
				this.Right = Vector3.right;
			}
			this.Up = Vector3.Cross(this.Right, fwd);

			if(range >= maxRange)
			{
				this.atMaxRange = true;
			}
			else
			{
				// A round stopped early by a stationary obstacle gets proportionally less spread:
				// with maxRange 6000, range 1500 and dispersion 10, dispersion becomes 2.5.
				dispersion *= Mathf.InverseLerp(0f, maxRange, range);
			}

			// The spread is a random offset of up to ±dispersion along Up and Right, added at
			// distance range, so it is a lateral miss distance at the end point rather than an
			// angle; normalizing turns the sum back into a direction.
			this.Dir = dir * range + this.Up * UnityEngine.Random.Range(-dispersion, dispersion) + this.Right * UnityEngine.Random.Range(-dispersion, dispersion);
			this.Dir.Normalize();

			this.IdxTgtAssoc = -1;
			this.distTraveled = 0f;
		}

		//============================
		public int FindPossibleTargets(ArrayR<Target> targets, ArrayR<int> results)
		{
			// Writes i + 1 for each target the round might reach within DistLeft, which keeps 0
			// free as the run terminator, and returns how many it wrote. Targets are scanned from
			// the highest index down.
			results.ClearCount();
			// Seconds until the round covers DistLeft; this is how long a target has to move into
			// its path.
			float timeReached = this.DistLeft / this.Speed;

			for(int i = targets.Count - 1; i >= 0; --i)
			{
				if(targets[i] == null)
				{
					continue;
				}

				Target target = targets[i];
				// Targets with MaxSpeed of zero or less are never associated.
				if(target.MaxSpeed <= 0f)
				{
					continue;
				}

				Vector3 tgtPos = target.Position;
				Vector3 fromProjToTgt = tgtPos - this.Pos;
				float tgtRadius = target.Radius;

				float distBetweenAlongProjDir = Vector3.Dot(this.Dir, fromProjToTgt);
				// The target lies entirely behind the round along Dir.
				if(distBetweenAlongProjDir + tgtRadius < 0f)
				{
					continue;
				}

				float distSqr = fromProjToTgt.sqrMagnitude;
				float maxProjRange = this.DistLeft + tgtRadius + this.DamageRadius;

				// The target is farther away than the round can still fly plus both radii.
				// Example: DistLeft 500, target radius 10 and damage radius 5 reject anything
				// beyond 515.
				if(maxProjRange > 0f && distSqr > maxProjRange * maxProjRange)
				{
					continue;
				}

				float tgtRadiusSqr = tgtRadius * tgtRadius;
				// The round already sits inside the target's radius, so the target is kept without
				// the path test.
				if(distSqr > tgtRadiusSqr)
				{
					// Vector from the closest point on the flight line to the target centre; its
					// length is the miss distance if the target stood still.
					fromProjToTgt = tgtPos - (this.Pos + this.Dir * distBetweenAlongProjDir);
					distSqr = fromProjToTgt.sqrMagnitude;
					if(distSqr > tgtRadiusSqr)
					{
						fromProjToTgt.Normalize();
						// The target's velocity component toward the flight line; GetLocusRadius
						// combines it with timeReached to widen the reachable distance, and the
						// damage radius adds splash reach.
						float projectedSpeedOnFromVector = Vector3.Dot(-fromProjToTgt, target.Velocity);
						float locusRadius = target.GetLocusRadius(timeReached, projectedSpeedOnFromVector) + this.DamageRadius;
						if (distSqr > locusRadius * locusRadius)
						{
							continue;
						}
					}
				}

				results.Add(i + 1);
			}

			return results.Count;
		}

		//============================
		public RaycastHit? Update(float dt, ArrayR<Target> targets, ArrayR<int> tgtAssoc, int layerMask)
		{
			// Moves the round by Speed * dt and returns a RaycastHit when the round ends: a real
			// hit, a synthetic hit at its end point, or a hit with distance -1 for a round that
			// simply ran out at max range. Null means the round keeps flying. tgtAssoc is the
			// shared association array and is compacted in place.
			bool hit = false;
			float dist = this.Speed * dt;
			this.distTraveled += dist;
			this.Pos += this.Dir * dist;
			this.DistLeft -= dist;
			if(this.DistLeft > 0f)
			{
				if(this.IdxTgtAssoc >= 0)
				{
					this.checkTimer -= dt;

					if(this.checkTimer <= 0f)
					{
						float timeReached = this.DistLeft / this.Speed;
						// Rechecks happen at most every half second, and never later than the
						// round's remaining flight time.
						this.checkTimer = Mathf.Min(0.5f, timeReached);

						// Walks this round's run up to its zero terminator. numEmptyInBetween
						// counts the entries dropped so far, and each kept entry slides down by
						// that count, so the run stays contiguous with zeros at its tail.
						for(int i = this.IdxTgtAssoc, cnt = tgtAssoc.Count, numEmptyInBetween = 0; i < cnt; ++i)
						{
							int idxTgt = tgtAssoc[i] - 1;
							if(idxTgt < 0)
							{
								break;
							}

							Target target = targets[idxTgt];
							// Removed target: drop it from the run.
							if(target == null)
							{
								++numEmptyInBetween;
								tgtAssoc[i] = 0;
								continue;
							}

							Vector3 tgtPos = target.Position;
							Vector3 fromProjToTgt = tgtPos - Pos;
							float tgtRadius = target.Radius;

							float distBetweenAlongProjDir = Vector3.Dot(this.Dir, fromProjToTgt);
							// Adding dist tolerates a target that was passed during this frame's
							// step before dropping it as behind.
							if(distBetweenAlongProjDir + tgtRadius + dist < 0)
							{
								++numEmptyInBetween;
								tgtAssoc[i] = 0;
								continue;
							}

							float maxProjRange = this.DistLeft + tgtRadius + this.DamageRadius;
							if(maxProjRange > 0f && fromProjToTgt.sqrMagnitude > maxProjRange * maxProjRange)
							{
								++numEmptyInBetween;
								tgtAssoc[i] = 0;
								continue;
							}

							if(numEmptyInBetween > 0)
							{
								tgtAssoc[i - numEmptyInBetween] = tgtAssoc[i];
								tgtAssoc[i] = 0;
							}

							// The target centre is less than its radius ahead, so it may be hit
							// now. The raycast below confirms the hit, and the timer is zeroed so
							// the run is rechecked next frame.
							if(distBetweenAlongProjDir < tgtRadius)
							{
								this.checkTimer = 0f;
								hit = true;
							}
							else if(this.checkTimer > 0f)
							{
								// Same path test as FindPossibleTargets, now made from the current
								// position; a target that can no longer reach the line is dropped.
								fromProjToTgt = tgtPos - (this.Pos + this.Dir * distBetweenAlongProjDir);
								float distSqr = fromProjToTgt.sqrMagnitude;
								if(distSqr > tgtRadius * tgtRadius)
								{
									fromProjToTgt.Normalize();
									float projectedSpeedOnFromVector = Vector3.Dot(-fromProjToTgt, target.Velocity);
									float locusRadius = target.GetLocusRadius(timeReached, projectedSpeedOnFromVector) + this.DamageRadius;
									if(distSqr > locusRadius * locusRadius)
									{
										++numEmptyInBetween;
										tgtAssoc[i] = 0;
										continue;
									}

									// If the target could reach the line before the next recheck,
									// the interval is halved; if it could reach it even within the
									// halved interval, the run is rechecked every frame.
									locusRadius = target.GetLocusRadius(this.checkTimer, projectedSpeedOnFromVector);
									if(distSqr < locusRadius * locusRadius)
									{
										this.checkTimer *= 0.5f;
										locusRadius = target.GetLocusRadius(this.checkTimer, projectedSpeedOnFromVector);
										if(distSqr < locusRadius * locusRadius)
										{
											this.checkTimer = 0f;
										}
									}
								}
								else
								{
									// The flight line already passes through the target.
									this.checkTimer = 0f;
								}
							}
						}
					}
				}
			}
			else
			{
				// Range used up, so the final raycast always runs.
				hit = true;
			}

			if(hit)
			{
				RaycastHit rh;
				// The ray starts up to 40 units back, but never less than this frame's step back,
				// so a collider passed during the step is found. Example: distTraveled 500 and
				// dist 15 give min(350, 40) = 40, then max(40, 15) = 40, so the ray spans 40
				// behind to 40 ahead.
				float lenTest = Mathf.Max(Mathf.Min(this.distTraveled * 0.7f, RangeIntersections), dist);
				if(Physics.Raycast(this.Pos - this.Dir * lenTest, this.Dir, out rh, lenTest + RangeIntersections, layerMask))
				{
					return rh;
				}
				else if(this.DistLeft <= 0f)
				{
					// A round shortened by a stationary obstacle reports an impact at its end
					// point even if the ray missed. That hit has no collider, so only the blast
					// effect results. A max-range round reports distance -1, which the caller
					// treats as no impact.
					if(!this.atMaxRange)
					{
						rh.point = this.Pos;
						rh.distance = lenTest;
					}
					else
					{
						rh.distance = -1f;
					}
					return rh;
				}
			}

			// Also reached when a close target is not confirmed by the ray and range remains; the
			// round then keeps flying.
			return null;
		}
	} //public sealed class Projectile

	//============================
	public sealed class BlastEffect
	{
		/// <summary>
		/// Mesh-drawn impact effect, used when the ammo type has no particle prefab. It lives
		/// BlastEffectTime seconds, counted down by Update, which returns false once the time has
		/// expired.
		/// </summary>
		public AmmoData AmmoData;
		public Vector3 Pos;
		public float Timer;

		//============================
		public BlastEffect(AmmoData ammoData, Vector3 pos)
		{
			this.AmmoData = ammoData;
			this.Pos = pos;
			this.Timer = ammoData.BlastEffectTime;
		}

		//============================
		public bool Update(float dt)
		{
			this.Timer -= dt;
			return this.Timer > 0f;
		}
	} //public sealed class BlastEffect

	//============================
	[Space(5f)]
	public AmmoData[] AmmoTypes;
	public bool ActiveInGame = true;
	[Space(5f)]
	public LayerMask  StationaryLayers;
	public LayerMask  MovableLayers;
	[Space(5f)]
	public MeshFilter RoundsMeshFilter;

	//============================
	private ArrayR<Target> targets;
	/// <summary>
	/// Lowest target slot that may be free; every slot below it is occupied.
	/// </summary>
	private int idxFirstEmptyTarget;
	private ArrayR<Projectile> projectiles;
	private int idxFirstEmptyProjectile;
	/// <summary>
	/// Number of rounds still flying after the last LateUpdate.
	/// </summary>
	private int numActiveProjectiles;
	private ArrayR<BlastEffect> blasts;
	private int layersMask;
	/// <summary>
	/// Runs of 1-based target indices, one run per projectile, each ended by a 0 or by the end of
	/// the array.
	/// </summary>
	private ArrayR<int> projTgtAssoc;
	/// <summary>
	/// Where FireProjectile starts searching for a free gap.
	/// </summary>
	private int idxFirstEmptyProjTgtAssoc;
	/// <summary>
	/// Scratch buffer for FindPossibleTargets results.
	/// </summary>
	private ArrayR<int> tempArray;
	private Mesh mesh;
	/// <summary>
	/// Set when the set of projectiles changes, a blast expires or the world is shifted; it makes
	/// UpdateMesh rebuild the mesh instead of shifting vertices.
	/// </summary>
	private bool dirtyMesh;
	private ArrayR<Vector3> tempVerts;
	private ArrayR<Vector2> tempUVs;
	private ArrayR<int> tempIndices;

	/// <summary>
	/// Fixed bounds, 20000 units per side and centred at the origin, applied after incremental
	/// vertex updates.
	/// </summary>
	private static readonly Bounds StandardBounds = new Bounds(Vector3.zero, Vector3.one * 20000);

	//==========================
	public int HitLayersMask
	{
		get
		{
			// Union of the stationary and movable layers, which is the mask projectiles raycast
			// against; FireProjectile caps range using only the stationary layers.
			return this.layersMask;
		}
	}

	//==========================
	private void Awake()
	{
		// Published globally. Gun.Start reads this reference, and in a loaded scene Unity runs
		// Awake before any Start, so it is set by then.
		Useful.UseAmmoTargetsMng = this;

		if(this.ActiveInGame)
		{
			foreach(AmmoData ad in this.AmmoTypes)
			{
				// Each ammo type is initialized here, before any round can use its mesh data.
				ad.Init();
			}

			this.targets = new ArrayR<Target>(16, 32);
			this.projectiles = new ArrayR<Projectile>(0, 128);
			this.blasts = new ArrayR<BlastEffect>(0, 32);
			this.projTgtAssoc = new ArrayR<int>(0, 512);
			this.tempArray = new ArrayR<int>(0, 16);

			this.tempVerts = new ArrayR<Vector3>(1024, 512);
			this.tempUVs = new ArrayR<Vector2>(1024, 512);
			this.tempIndices = new ArrayR<int>(2048, 1024);

			this.layersMask = this.StationaryLayers.value | this.MovableLayers.value;

			this.mesh = new Mesh();
			this.RoundsMeshFilter.mesh = this.mesh;
			this.dirtyMesh = true;
		}
		else
		{
			// With the component disabled, LateUpdate never runs and the guarded public methods
			// return early.
			this.enabled = false;
		}
	}

	//============================
	public void ClearAll()
	{
		// Drops every target, projectile, blast and association and resets the first-empty
		// indices, so any target or projectile index handed out earlier becomes invalid.
		if(this.ActiveInGame)
		{
			this.targets.Clear(true, true);
			this.projectiles.Clear(true, true);
			this.blasts.Clear();
			this.projTgtAssoc.Clear(true, true);

			this.idxFirstEmptyTarget = this.idxFirstEmptyProjectile = this.idxFirstEmptyProjTgtAssoc = 0;

			this.dirtyMesh = true;
			this.tempVerts.Clear(true, true);
			this.tempUVs.Clear(true, true);
			this.tempIndices.Clear(true, true);
		}
	}

	//============================
	private void LateUpdate()
	{
		float dt = Time.deltaTime;
		// The mesh is updated before the rounds move; its incremental path shifts vertices by the
		// same Dir * Speed * dt step that the rounds take below.
		this.UpdateMesh(dt);

		this.numActiveProjectiles = 0;
		for(int i = 0, cnt = this.projectiles.Count; i < cnt; ++i)
		{
			Projectile proj = this.projectiles[i];
			if(proj == null)
			{
				continue;
			}

			RaycastHit? rh = proj.Update(dt, this.targets, this.projTgtAssoc, this.layersMask);

			if(rh != null)
			{
				// Distance -1 marks a round that expired at max range; it is removed with no
				// damage and no effect.
				if(rh.Value.distance > 0f)
				{
					this.FindAndApplyDamageOnTarget(proj, rh.Value);

					// The effect is placed one unit back along Dir, because Dir is normalized.
					Vector3 pos = rh.Value.point - proj.Dir;
					AmmoData ammoData = this.AmmoTypes[proj.AmmoTypeIdx];

					if(ammoData.BlastParticlesPrefab != null)
					{
						GameObject go = (GameObject)Instantiate(ammoData.BlastParticlesPrefab);
						go.transform.position = pos;
						go.transform.parent = Useful.UseTempMissionTransform;
						ParticleSystem ps = go.GetComponent<ParticleSystem>();
						ps.Play(true);
						Destroy(go, ps.duration);
					}
					else
					{
						this.blasts.Add(new BlastEffect(ammoData, pos));
					}
				}

				// Nulling the slot keeps later indices stable, so this forward loop skips no
				// round.
				this.RemProjectile(i);
			}
			else
			{
				++this.numActiveProjectiles;
			}
		}

		// Iterates backward so that RemAt does not skip the next blast.
		for(int i = this.blasts.Count - 1; i >= 0; --i)
		{
			if(blasts[i].Update(dt) == false)
			{
				this.blasts.RemAt(i);
				this.dirtyMesh = true;
			}
		}
	}

	//============================
	public AmmoData GetAmmoData(RoundType roundType)
	{
		// Returns the first ammo type with that RoundType, or null if there is none.
		return Array.Find(this.AmmoTypes, (AmmoData ammo) => ammo.RoundType == roundType);
	}

	//============================
	public int FireProjectile(RoundType roundType, Vector3 pos, Vector3 fwd, Vector3 velo, float maxRange, float dispersion)
	{
		// Launches a round and returns its projectile slot index, or -1 if no ammo type matches
		// roundType.
		int idxAmmoType = Array.FindIndex(this.AmmoTypes, (AmmoData ammo) => ammo.RoundType == roundType);
		if(idxAmmoType < 0)
		{
			Debug.LogWarningFormat("Ammo {0} not found", roundType.ToString());
			return -1;
		}

		// Muzzle speed plus the carrier's velocity. Example: fwd (0,0,1), Speed 800 and velo
		// (0,0,50) give 850 along z.
		Vector3 spd = fwd * this.AmmoTypes[idxAmmoType].Speed + velo;
		// At least 1, so the division below is defined even for a zero velocity.
		float projVelo = Mathf.Max(1f, spd.magnitude);
		Vector3 dir = spd / projVelo;

		float range;
		RaycastHit rh;
		// Only stationary layers cap the range; movable colliders are found later by the round's
		// own raycasts.
		if(Physics.Raycast(pos, dir, out rh, maxRange, this.StationaryLayers.value))
		{
			range = rh.distance;
		}
		else
		{
			range = maxRange;
		}

		Projectile proj = new Projectile(idxAmmoType, pos, dir, fwd, projVelo, range, maxRange, dispersion,
			this.AmmoTypes[idxAmmoType].DamageRadius);

		// Candidates are chosen once, at launch; the round never gains targets later and can only
		// drop them.
		int numPossibleTargets = proj.FindPossibleTargets(this.targets, this.tempArray);
		if(numPossibleTargets > 0)
		{
			int idx, consecutiveEmpty = 0;
			idx = this.idxFirstEmptyProjTgtAssoc;
			// Looks for a gap of numPossibleTargets + 1 zeros so that a zero terminator follows
			// the run. A nonzero entry followed by a zero skips that zero too, because it is the
			// terminator of that entry's run.
			for(int i = idx; i < this.projTgtAssoc.Count; ++i)
			{
				if(this.projTgtAssoc[i] == 0)
				{
					++consecutiveEmpty;
					if(consecutiveEmpty > numPossibleTargets)
					{
						for(int j = 0; j < numPossibleTargets; ++j)
						{
							this.projTgtAssoc[idx + j] = this.tempArray[j];
						}
						proj.IdxTgtAssoc = idx;
						// When the gap started at the first-empty index, that index moves past the
						// new run to the second of the next two consecutive zeros, or to the end
						// of the array if there are none.
						if(idx == this.idxFirstEmptyProjTgtAssoc)
						{
							this.idxFirstEmptyProjTgtAssoc = this.projTgtAssoc.Count;
							idx += numPossibleTargets;
							for(; idx < this.projTgtAssoc.Count - 1; ++idx)
							{
								if(this.projTgtAssoc[idx] == 0 && this.projTgtAssoc[idx + 1] == 0)
								{
									this.idxFirstEmptyProjTgtAssoc = idx + 1;
									break;
								}
							}
						}
						break;
					}
				}
				else
				{
					if(i + 1 < this.projTgtAssoc.Count && this.projTgtAssoc[i + 1] == 0)
					{
						i++;
					}
					idx = i + 1;
					consecutiveEmpty = 0;
				}
			}

			// No gap was found. A 0 is appended to end the run currently at the tail, which may
			// lack a terminator of its own, and then the new run is appended. Example: [0,3,5]
			// plus a run for target slot 1 gives [0,3,5,0,2], with IdxTgtAssoc 4.
			if(consecutiveEmpty <= numPossibleTargets)
			{
				projTgtAssoc.Add(0);
				proj.IdxTgtAssoc = projTgtAssoc.Count;
				for(int j = 0; j < numPossibleTargets; ++j)
				{
					projTgtAssoc.Add(tempArray[j]);
				}
				this.idxFirstEmptyProjTgtAssoc = projTgtAssoc.Count;
			}
		}

		int idxRet, cnt = this.projectiles.Count;
		idxRet = this.idxFirstEmptyProjectile;
		// Reuses the lowest free slot, then scans forward for the next null slot.
		if(this.idxFirstEmptyProjectile < cnt)
		{
			this.projectiles[this.idxFirstEmptyProjectile] = proj;

			this.idxFirstEmptyProjectile++;
			while(this.idxFirstEmptyProjectile < cnt)
			{
				if(this.projectiles[this.idxFirstEmptyProjectile] == null)
				{
					break;
				}
				this.idxFirstEmptyProjectile++;
			}
		}
		else
		{
			this.projectiles.Add(proj);
			this.idxFirstEmptyProjectile = cnt + 1;
		}

		this.dirtyMesh = true;
		return idxRet;
	}

	//============================
	public void RemProjectile(int idxProjectile)
	{
		// Zeroes the round's run up to its terminator and lowers the first-empty index so that gap
		// can be reused. The slot is nulled rather than removed, so other rounds keep their
		// indices.
		int idx = this.projectiles[idxProjectile].IdxTgtAssoc;
		if(idx >= 0)
		{
			if(this.idxFirstEmptyProjTgtAssoc > idx)
			{
				this.idxFirstEmptyProjTgtAssoc = idx;
			}
			for(; idx < this.projTgtAssoc.Count; ++idx)
			{
				if(this.projTgtAssoc[idx] != 0)
				{
					this.projTgtAssoc[idx] = 0;
				}
				else
				{
					break;
				}
			}
		}

		this.projectiles[idxProjectile] = null;
		if(this.idxFirstEmptyProjectile > idxProjectile)
		{
			this.idxFirstEmptyProjectile = idxProjectile;
		}

		this.dirtyMesh = true;
	}

	//============================
	private void FindAndApplyDamageOnTarget(Projectile projectile, RaycastHit hitInfo)
	{
		// Every target in the round's run is passed on for splash damage, but only the target
		// owning the hit collider also takes the direct hit. For a rigidbody hit, ownership means
		// the target's Rigid is that rigidbody; otherwise the hit collider must be in the target's
		// Colliders. A hit with neither a collider nor a rigidbody damages nothing.
		int idx = projectile.IdxTgtAssoc;
		if(idx >= 0)
		{
			Collider col = hitInfo.collider;
			Rigidbody rig = hitInfo.rigidbody;

			if(rig != null)
			{
				for(int i = idx; i < this.projTgtAssoc.Count; ++i)
				{
					int tgtIdx = this.projTgtAssoc[i] - 1;
					if(tgtIdx < 0)
					{
						break;
					}

					Target tgt = this.targets[tgtIdx];
					if(tgt != null)
					{
						this.ApplyDamageOnTarget(projectile, tgt, hitInfo.point, tgt.Rigid == rig ? col : null);
					}
				}
			}
			else if(col != null)
			{
				for(int i = idx; i < this.projTgtAssoc.Count; ++i)
				{
					int tgtIdx = this.projTgtAssoc[i] - 1;
					if(tgtIdx < 0)
					{
						break;
					}

					Target tgt = this.targets[tgtIdx];
					if(tgt != null)
					{
						bool isCollider = tgt.Colliders.FindIndex(coll => coll == col) >= 0;

						this.ApplyDamageOnTarget(projectile, tgt, hitInfo.point, isCollider ? col : null);
					}
				}
			}
		}
	}

	//============================
	private void ApplyDamageOnTarget(Projectile projectile, Target target, Vector3 hitPoint, Collider directHitCollider)
	{
		// Targets with neither a Damageable nor a non-kinematic Rigidbody cannot react and are
		// skipped. Below, rig is therefore used only when dmgable is null, where it is known to be
		// non-null and dynamic.
		if(target.Dmgable == null)
		{
			if(target.Rigid == null || target.Rigid.isKinematic)
			{
				return;
			}
		}

		Damageable dmgable = target.Dmgable;
		Rigidbody rig = target.Rigid;

		AmmoData ammoData = this.AmmoTypes[projectile.AmmoTypeIdx];
		float damage = ammoData.Damage;

		Vector3 impulse;

		if(directHitCollider != null)
		{
			// Direct hit: full damage plus an impulse along the flight direction.
			impulse = projectile.Dir * ammoData.ImpartedBlastImpulse;
			if(dmgable != null)
			{
				dmgable.EvaluateProjectileDamage(directHitCollider, damage, impulse);
			}
			else
			{
				rig.AddForce(impulse, ForceMode.VelocityChange);
			}
		}

		float dmgRadius = ammoData.DamageRadius;
		if(dmgRadius > 0f)
		{
			// Splash applies only when the hit point lies within damage radius plus target radius
			// of the target centre.
			float fullRadiusSqr = (dmgRadius + target.Radius) * (dmgRadius + target.Radius);
			float actualDistSqr = (target.Position - hitPoint).sqrMagnitude;
			if(actualDistSqr < fullRadiusSqr)
			{
				float radiusSqr = dmgRadius * dmgRadius;

				float mult = 0f;
				foreach(var col in target.Colliders)
				{
					// The directly hit collider has already taken full damage.
					if(col == directHitCollider)
					{
						continue;
					}

					mult = 0f;
					Vector3 df = col.ClosestPointOnBounds(hitPoint) - hitPoint;
					// Falloff is linear in the squared distance to the collider's bounds. Example:
					// DamageRadius 10 and distance 5 give 1 - 25/100 = 0.75; at a distance of 10
					// or more the result is 0 and the collider is skipped.
					mult = 1f - Mathf.InverseLerp(0f, radiusSqr, df.sqrMagnitude);
					if(mult > 0f)
					{
						// A value near 1 means the hit point touches or lies inside the bounds and
						// df is about zero, so the flight direction is used instead of normalizing
						// df.
						df = mult < 0.99f ? df.normalized : projectile.Dir;
						impulse = df * ammoData.ImpartedBlastImpulse * mult;
						if(dmgable != null)
						{
							dmgable.EvaluateProjectileDamage(col, damage * mult, impulse);
						}
						else
						{
							rig.AddForce(impulse, ForceMode.VelocityChange);
						}
					}
				}
			}
		}
	}

	//==========================
	// Returns IdxTarget
	public int AddTarget(GameObject objTarget, float maxSpeedKmh)
	{
		// Stores the target in the lowest free slot and returns that 0-based slot, or -1 if the
		// manager is inactive or MarkTarget returned null. Projectile runs store this slot plus 1.
		if(!this.ActiveInGame)
		{
			return -1;
		}

		Target t = Target.MarkTarget(objTarget, maxSpeedKmh);
		if(t != null)
		{
			int cnt = this.targets.Count;
			if(this.idxFirstEmptyTarget < cnt)
			{
				int idx = this.idxFirstEmptyTarget;
				this.targets[idx] = t;

				this.idxFirstEmptyTarget++;
				while(this.idxFirstEmptyTarget < cnt)
				{
					if(this.targets[this.idxFirstEmptyTarget] == null)
					{
						break;
					}
					this.idxFirstEmptyTarget++;
				}
				return idx;
			}
			else
			{
				this.targets.Add(t);
				this.idxFirstEmptyTarget = cnt + 1;
				return cnt;
			}
		}

		return -1;
	}

	//==========================
	public void RemTarget(GameObject objTarget)
	{
		if(!this.ActiveInGame)
		{
			return;
		}

		Transform trTarget = objTarget.transform;
		// The slot is nulled rather than removed, so other targets keep their indices. Projectile
		// runs that still name it drop it on their next recheck, and skip it when damage is
		// applied.
		int idx = this.targets.FindByPredicate((Target tgt) => tgt.Trans == trTarget);

		if(idx >= 0)
		{
			this.targets[idx] = null;

			if(this.idxFirstEmptyTarget > idx)
			{
				this.idxFirstEmptyTarget = idx;
			}
		}
	}

	//==========================
	public void RemTarget(int idxTarget)
	{
		// Out-of-range indices are ignored.
		if(this.ActiveInGame && idxTarget >= 0 && idxTarget < this.targets.Count)
		{
			this.targets[idxTarget] = null;

			if(this.idxFirstEmptyTarget > idxTarget)
			{
				this.idxFirstEmptyTarget = idxTarget;
			}
		}
	}

	//==========================
	private void OnWorldRepositioned(Vector3 deltaVector)
	{
		// Shifts rounds and blasts by -deltaVector to follow a moved world origin, then marks the
		// mesh for rebuild; targets are not touched here.
		for(int i = 0, cnt = this.projectiles.Count; i < cnt; ++i)
		{
			Projectile proj = this.projectiles[i];
			if(proj == null)
			{
				continue;
			}

			proj.Pos -= deltaVector;
		}

		foreach(var blast in this.blasts)
		{
			blast.Pos -= deltaVector;
		}

		this.dirtyMesh = true;
	}

	//==========================
	#region Ammo/Hit Effects
	private void UpdateMesh(float dt)
	{
		// The dirty path rebuilds all vertices, UVs and indices from current positions. Otherwise
		// only the projectile vertices are moved, which relies on them still lying first and in
		// projectile order from the last rebuild.
		if(this.dirtyMesh)
		{
			this.tempVerts.ClearCount();
			this.tempUVs.ClearCount();
			this.tempIndices.ClearCount();

			int numVertLoad = 0;
			for(int i = 0, cnt = this.projectiles.Count; i < cnt; ++i)
			{
				Projectile proj = this.projectiles[i];
				if(proj == null)
				{
					continue;
				}

				Vector3 pos = proj.Pos;
				Vector3 fwd = proj.Fwd;
				Vector3 up = proj.Up;
				Vector3 rt = proj.Right;
				AmmoData ammoData = this.AmmoTypes[proj.AmmoTypeIdx];
				int numVerts = ammoData.NumVertices;
				for(int v = 0; v < numVerts; ++v)
				{
					Vector3 vrt = ammoData.Vertices[v];
					// Local vertex x, y and z map to Right, Up and Fwd, so the mesh faces along
					// the muzzle direction rather than the dispersed Dir.
					this.tempVerts.Add(pos + fwd * vrt.z + up * vrt.y + rt * vrt.x);
					this.tempUVs.Add(ammoData.UVs[v]);
				}

				for(int ind = ammoData.NumIndices, j = 0; j < ind; ++j)
				{
					// Indices are offset by the number of vertices already written.
					this.tempIndices.Add(numVertLoad + ammoData.Indices[j]);
				}

				numVertLoad += numVerts;
			}

			//hit effects
			foreach(var blast in this.blasts)
			{
				Vector3 pos = blast.Pos;
				AmmoData ammoData = blast.AmmoData;
				int numBlastVerts = ammoData.NumBlastVertices;
				// Each ammo type's arrays hold the round's vertices and indices first and its
				// blast data after them. Blast indices refer to that combined array, so offVert is
				// subtracted: with 4 round vertices, index 5 becomes vertex 1 of this blast.
				int offVert = ammoData.NumVertices;
				for(int v = 0; v < numBlastVerts; ++v)
				{
					// Blast vertices are only translated, not oriented.
					this.tempVerts.Add(pos + ammoData.Vertices[v + offVert]);
					this.tempUVs.Add(ammoData.UVs[v + offVert]);
				}
				int numBlastInds = ammoData.NumBlastIndices;
				int offInd = ammoData.NumIndices;
				for(int ind = 0; ind < numBlastInds; ++ind)
				{
					this.tempIndices.Add(numVertLoad + ammoData.Indices[ind + offInd] - offVert);
				}

				numVertLoad += numBlastVerts;
			}

			this.mesh.Clear();

			this.mesh.vertices = this.tempVerts.GetData();
			this.mesh.uv = this.tempUVs.GetData();
			this.mesh.triangles = this.tempIndices.GetData();
		}
		else
		{
			Vector3[] verts = this.mesh.vertices;

			for(int i = 0, cnt = this.projectiles.Count, numVertLoad = 0; i < cnt; ++i)
			{
				Projectile proj = this.projectiles[i];
				if(proj == null)
				{
					continue;
				}

				Vector3 deltaPos = proj.Dir * proj.Speed * dt;
				AmmoData ammoData = this.AmmoTypes[proj.AmmoTypeIdx];
				int numVerts = ammoData.NumVertices;
				for(int v = numVerts - 1; v >= 0; --v)
				{
					verts[numVertLoad + v] += deltaPos;
				}

				numVertLoad += numVerts;
			}
			this.mesh.vertices = verts;
			this.mesh.bounds = AmmoTargetsManager.StandardBounds;
		}

		this.dirtyMesh = false;
	}
	#endregion
}
