using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class GunshipFireCtrl : AimController
{
	public enum GunTransitionState
	{
		Normal,
		Forward,
		PrepAnglesToForward,
		PrepAnimToForward,
		ToForward,
		PrepAnglesToNormal,
		PrepAnimToNormal,
		ToNormal
	}

	public sealed class WeaponData
	{
		public Gun Gun;

		public WeaponData(Gun gun)
		{
			Gun = gun;
		}
	}

	[Serializable]
	public sealed class GunForwardTransition
	{
		public Turret TurretNormal;
		public Turret TurretForward;

		[Space(5)]
		public float ToForwardTraverseAngle;
		public float ToForwardElevationAngle;

		[Space(5)]
		public float ToNormalTraverseAngle;
		public float ToNormalElevationAngle;

		[Space(5)]
		public string AnimClip;
		public int AnimLayer = 0;

		[Space(5)]
		public float SwapMeshCurvesAtTraverseAngle = 0f;

		public GunTransitionState State { get; private set; }

		private Animation ownAnimation;
		private AnimationState animState;

		public void Init(Animation ownAnimation)
		{
			if (!string.IsNullOrEmpty(AnimClip))
			{
				this.ownAnimation = ownAnimation;
				animState = ownAnimation[AnimClip];
				animState.layer = AnimLayer;
			}

			TurretForward.CrtTarget = TurretNormal.CrtTarget;
		}

		public void StartTransition(bool toForward)
		{
			if (toForward)
			{
				// The range checks rely on the enum order: Forward through ToForward are the
				// forward-bound states, PrepAnglesToNormal through ToNormal the normal-bound ones.
				if (State >= GunTransitionState.Forward && State <= GunTransitionState.ToForward)  // is already forward state or toFwd transition
					return;

				if (State == GunTransitionState.Normal)
					State = GunTransitionState.PrepAnglesToForward;
				else if (State == GunTransitionState.ToNormal)  // already mid-transition, just use the anim of the current state (which is both in reverse)
					State = GunTransitionState.PrepAnimToForward;
				else
				{
					ownAnimation.Stop(AnimClip);
					State = GunTransitionState.ToForward;
				}
			}
			else
			{
				if (State == GunTransitionState.Normal || State >= GunTransitionState.PrepAnglesToNormal)
					return;
				
				if (State == GunTransitionState.Forward)
					State = GunTransitionState.PrepAnglesToNormal;
				else if (State == GunTransitionState.ToForward)
					State = GunTransitionState.PrepAnimToNormal;
				else
				{
					ownAnimation.Stop(AnimClip);
					State = GunTransitionState.ToNormal;
				}
			}
		}

		public void UpdateTransition(float dt)
		{
			// Normal is the lowest enum value, so this only exits when the gun is at rest.
			if (State <= GunTransitionState.Normal)
				return;

			if (State <= GunTransitionState.ToForward)
			{
				if (State == GunTransitionState.PrepAnglesToForward)
				{
					if (TurretNormal.RotateTurretToward(ToForwardTraverseAngle, ToForwardElevationAngle, dt))
						State = GunTransitionState.PrepAnimToForward;
				}
				else if (State == GunTransitionState.PrepAnimToForward)  // ensure forward direction is set
				{
					// Reading and writing back time keeps the playhead where a reversed clip left
					// it, so flipping direction mid-way resumes from the same pose instead of
					// restarting.
					float time = animState.time;
					animState.speed = 1f;
					animState.time = time;
					ownAnimation.Play(AnimClip);
					State = GunTransitionState.ToForward;
				}
				else if (ownAnimation.IsPlaying(AnimClip))
				{
					// The ammo curve meshes move to the forward turret once, when the normal
					// turret's traverse passes SwapMeshCurvesAtTraverseAngle; the null check keeps
					// the swap from repeating each frame.
					if (TurretForward.MeshAmmoCurve == null && TurretNormal.CrtTraverseAngle >= SwapMeshCurvesAtTraverseAngle)  // if turret normal's meshes for conveyor curves goes around the muzzle, holding the magazine again...
					{
						TurretForward.MeshAmmoCurve = TurretNormal.MeshAmmoCurve;
						TurretNormal.MeshAmmoCurve = null;
					}
				}
				else
					State = GunTransitionState.Forward;
			}
			else
			{
				if (State == GunTransitionState.PrepAnglesToNormal)
				{
					if (TurretForward.RotateTurretToward(ToNormalTraverseAngle, ToNormalElevationAngle, dt))
						State = GunTransitionState.PrepAnimToNormal;
				}
				else if (State == GunTransitionState.PrepAnimToNormal)  // ensure reverse direction is set
				{
					float time = animState.time;
					animState.speed = -1f;
					// A time of 0 means the clip has not run forward in this cycle, so reverse
					// playback must start from the end; starting at 0 with speed -1 would finish
					// at once.
					animState.time = time != 0f ? time : animState.length;
					ownAnimation.Play(AnimClip);
					State = GunTransitionState.ToNormal;
				}
				else if (ownAnimation.IsPlaying(AnimClip))
				{
					// Mirror of the forward swap, with the comparison reversed because traverse
					// decreases on the way back.
					if (TurretNormal.MeshAmmoCurve == null && TurretForward.CrtTraverseAngle <= SwapMeshCurvesAtTraverseAngle)  // return the meshes to the turret normal
					{
						TurretNormal.MeshAmmoCurve = TurretForward.MeshAmmoCurve;
						TurretForward.MeshAmmoCurve = null;
					}
				}
				else
					State = GunTransitionState.Normal;
			}
		}
	}
	

	[Space(5)]
	public Turret[] Turrets;
	public AimPoint[] TurretsAimPoints;
	public GunForwardTransition GunFwdTransition;
	
	[Space(5)]
	public AimPoint OrbitMarker;
	public APOrbitParams OrbitParams;
	
	public GameObject[] IgnoreOwnColliders;

	[Space(5)]
	public float DistClearOwnColliders = 10f;

	[HideInInspector]
	public List<WeaponData> WeaponsData;
	private int crtWeaponIdx;

	private AircraftAIInput aiInput;
	private AmmoTargetsManager ammoTargetsMng;
	
	private Vector3? currentOrbitPivotWC, possibleOrbitPivotWC;
	public float RollAngleInOrbit = -24f;
	
	private float maxRaycastDistance;


	public bool IsInOrbit
	{
		get	{ return currentOrbitPivotWC != null;  }
	}

	public bool CanOrbit
	{
		get	{ return possibleOrbitPivotWC != null;  }
	}

	/// <summary>
	/// True for every state from PrepAnglesToForward up, which covers both directions of travel but
	/// not Normal or Forward.
	/// </summary>
	public bool IsGunFwdInTransition { get { return GunFwdTransition.State >= GunTransitionState.PrepAnglesToForward; } }
	
	public override void ExplicitInit()
	{
		if (initialized)
			return;
		
		base.ExplicitInit();
		
		WeaponsData = new List<WeaponData>();
		
		foreach (Turret turret in Turrets)
		{
			foreach (Gun gun in turret.Guns)
			{
				// A gun shared by several turrets is listed once, so weapon indices from the fire
				// buttons map to distinct guns.
				if (WeaponsData.Find(wd => wd.Gun == gun) != null)
					continue;
				
				WeaponsData.Add(new WeaponData(gun));

				if (maxRaycastDistance < gun.MaxRange)
					maxRaycastDistance = gun.MaxRange;
			}
			
			// Every turret aims at the shared AimPoint; Init of the forward transition then copies
			// the normal turret's target to the forward turret.
			turret.CrtTarget = AimPoint.transform;
		}
		
		GunFwdTransition.Init(GetComponent<Animation>());

		aiInput = GetComponent<AircraftAIInput>();

		ammoTargetsMng = Useful.UseAmmoTargetsMng;

		OrbitMarker.transform.parent = Useful.UseTempMissionTransform;
		OrbitMarker.transform.localEulerAngles = Vector3.zero;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}


	public override void SetCurrentAimMode(CamPivot.Grouping modeGroup, MarkersDisplay markersDisplay)
	{
		base.SetCurrentAimMode(modeGroup, markersDisplay);

		if (crtMode != null)
		{
			if (crtMode.Group == CamPivot.Grouping.AirGunship)
			{
				aiInput.ForceRollAngle = RollAngleInOrbit;
			}
			else if (crtMode.Group == CamPivot.Grouping.AirWeapon)
			{
				GunFwdTransition.StartTransition(true);
			}
		}
	}

	protected override void FinishCurrentAimMode()
	{
		if (crtMode != null)
		{
			if (crtMode.Group == CamPivot.Grouping.AirGunship)
			{
				WeaponsData[crtWeaponIdx].Gun.Shooting = false;
				aiInput.ForceRollAngle = 0f;
				CancelOrbit();
			}
			else if (crtMode.Group == CamPivot.Grouping.AirWeapon)
			{
				// Angles are saved as the next defaults only when the gun was aimable; during a
				// transition they do not reflect a settled aim.
				if (!IsGunFwdInTransition)  // if can rotate gun, keep current in case of changing sides at turret moving gun
				{
					crtMode.DefaultElevationAngle = crtElevationAngle;
					crtMode.DefaultTraverseAngle = crtTraverseAngle;
				}
				GunFwdTransition.StartTransition(false);
				GunFwdTransition.TurretForward.CrtGun.Shooting = false;
			}
		}
		
		base.FinishCurrentAimMode();
	}

	protected override void Update()
	{
		base.Update();
		
		if (crtMode == null)
		{
			// Gun transition state is updated outside of AimMode so as to handle any gun glitches when e.g. damaged or switching user craft
			if (GunFwdTransition.State != GunTransitionState.Normal)
				GunFwdTransition.UpdateTransition(Time.deltaTime);

			return;
		}
		
		float dt = Time.deltaTime;
		
		// Player input
		if (crtMode.Group == CamPivot.Grouping.AirGunship)
		{
			if (!Useful.UseTouchControls)
			{
				if (Input.GetButtonDown("NextWeapon"))
				{
					WeaponsData[crtWeaponIdx].Gun.Shooting = false;
					crtWeaponIdx = (crtWeaponIdx + 1) % WeaponsData.Count;
				}
				
				WeaponsData[crtWeaponIdx].Gun.Shooting = (Input.GetAxis("Fire") != 0f);  // dev keyboard, not an intuitive trigger
			}
			// touch gets input from OnPress callbacks
		
			Transform aimPoint = AimPoint.transform;
			
			// Layer 2 is Unity's built-in Ignore Raycast layer; the own colliders must be restored
			// right after the cast or the aircraft stays unhittable.
			foreach (GameObject ignoreObj in IgnoreOwnColliders)  // hack to disable own colliders so as not to register hitting our given plane since collider root is the model
			    ignoreObj.layer = 2;
			
			float useRayDistance = maxRaycastDistance;
			RaycastHit ry;
			// get aim point position and place AimPoint object there
			if (Physics.Raycast(aimPoint.position + aimPoint.forward * DistClearOwnColliders, aimPoint.forward, out ry, useRayDistance, ammoTargetsMng.HitLayersMask))
				useRayDistance = ry.distance + DistClearOwnColliders;
			
			foreach (GameObject ignoreObj in IgnoreOwnColliders)  // reenable
			    ignoreObj.layer = Useful.AircraftLayer;

			aimPoint.position += aimPoint.forward * useRayDistance;				// place aim point to intersection with something or at max range
			
			Vector3 aimPointPos = aimPoint.position;
			
			int turretStartIdx;  // if in transition, that will handle normal guns in between the two states as well, considering this update is also done all guns steps in prep/transition/after states
			if (GunFwdTransition.State != GunTransitionState.Normal)
			{
				// Turret 0 is taken to be the normal turret of the forward transition, which
				// UpdateTransition drives while it swings.
				turretStartIdx = 1;  // don't update normal gun here but inside the transition state depending on angles and direction of transition
				GunFwdTransition.UpdateTransition(dt);
			}
			else
				turretStartIdx = 0;
			
			for (; turretStartIdx < Turrets.Length; ++turretStartIdx)
			{
				Turret turretObj = Turrets[turretStartIdx];
				
				turretObj.ExplicitUpdate();  // update guns transforms

				// get vector distance between gun and aim point
				Vector3 gunPos = turretObj.Barrel.position + turretObj.OwnSpeedOffset;  // gun position + own speed to account for reaching point aimed at, which is calculated wrt. own craft's speed
				Vector3 gunFwd = turretObj.Barrel.forward;
				// Projects the aim point onto the barrel axis, so each gun's marker shows where
				// that barrel points at the aimed depth, not the aim point itself.
				float distance = Vector3.Dot(gunFwd, (aimPointPos - gunPos));
				
				// position guns aim point
				TurretsAimPoints[turretStartIdx].transform.position = gunPos + gunFwd * distance;
			}
			
			// An orbit pivot is offered only when the ray hit something before max range; stored
			// in world-container coordinates so it stays valid as the container shifts.
			possibleOrbitPivotWC = useRayDistance < maxRaycastDistance ? (Vector3?)Useful.UseWorldContainer.ConvertToWorldCont(aimPointPos) : null;
		}
		else if (crtMode.Group == CamPivot.Grouping.AirWeapon)
		{
			if (GunFwdTransition.State != GunTransitionState.Forward)
			{
				GunFwdTransition.UpdateTransition(dt);
			}
			else
			{
				Turret gunObj = GunFwdTransition.TurretForward;
				
				if (!Useful.UseTouchControls)
					gunObj.CrtGun.Shooting = (Input.GetAxis("Fire") != 0f);
				
				Transform aimPoint = AimPoint.transform;
				
				float useRayDistance = maxRaycastDistance;
				RaycastHit ry;
				// get aim point position and place AimPoint object there
				if (Physics.Raycast(aimPoint.position, aimPoint.forward, out ry, useRayDistance, ammoTargetsMng.HitLayersMask))
					useRayDistance = ry.distance;
				
				aimPoint.position += aimPoint.forward * useRayDistance;				// place aim point to intersection with something or at max range
				
				gunObj.ExplicitUpdate();  // update guns transforms
				
				// get vector distance between gun and aim point
				Vector3 gunPos = gunObj.Barrel.position + gunObj.OwnSpeedOffset;  // gun position + own speed to account for reaching point aimed at, which is calculated wrt. own craft's speed
				Vector3 gunFwd = gunObj.Barrel.forward;
				float distance = Vector3.Dot(gunFwd, (aimPoint.position - gunPos));
				
				// position guns aim point
				TurretsAimPoints[0].transform.position = gunPos + gunFwd * distance;
			}
		}
	}

	protected override void SetCrtPivotAimZoom(bool reset = false)
	{
		if (crtMode.Group == CamPivot.Grouping.AirWeapon)
		{
			// Frame-rate independent smoothing: at 60 fps each frame closes 10% of the gap, e.g.
			// at dt 1/30 it closes 1 - 0.81 = 19%.
			float lerp = 1f - Mathf.Pow(0.9f, Time.deltaTime * 60f);
			crtTraverseAngle = Mathf.Lerp(crtTraverseAngle, nextTraverseAngle, lerp);
			crtElevationAngle = Mathf.Lerp(crtElevationAngle, nextElevationAngle, lerp);
			
			Vector3 deviationEu = new Vector3(-crtElevationAngle, crtTraverseAngle, 0f);
			CamPivot pivot = cams.CrtCamPivot;
			if (pivot.Flavo == CamPivot.Flavour.Weapon_Near)
			{
				pivot.transform.localEulerAngles = deviationEu;
				AimPoint.transform.rotation = pivot.Rotation;
				AimPoint.transform.position = pivot.GetPositionWithDistHeight(false);
			}
			else
			{
				if (pivot.Flavo == CamPivot.Flavour.Weapon_Top)
					Useful.ChangeTransformLocalEulers(pivot.transform, Useful.ElemName.Y, crtTraverseAngle * 0.5f);
				AimPoint.transform.rotation = transform.rotation * Quaternion.Euler(deviationEu);
				AimPoint.transform.position = pivot.Position;
			}
		}
		else
			base.SetCrtPivotAimZoom(reset);
	}


	protected override void AddAimPointMarkers(MarkersDisplay markersDisplay)
	{
		if (crtMode.Group == CamPivot.Grouping.AirGunship)
		{
			base.AddAimPointMarkers(markersDisplay);
			
			foreach (AimPoint trurretObj in TurretsAimPoints)
				trurretObj.AddMarker(markersDisplay);
		}
		else if (crtMode.Group == CamPivot.Grouping.AirWeapon)
		{
			this.markersDisplay = markersDisplay;
			
			TurretsAimPoints[0].AddMarker(markersDisplay);
		}
	}

	protected override void RemoveAimPointMarkers()
	{
		base.RemoveAimPointMarkers();
		
		foreach (AimPoint trurretObj in TurretsAimPoints)
			trurretObj.RemMarker(markersDisplay);
		
		OrbitMarker.RemMarker(markersDisplay);
	}
	
	private void ReceiveFire01Input(GameObject buttonObject)
	{
		ReceiveFireInput(0, buttonObject);
	}

	private void ReceiveFire02Input(GameObject buttonObject)
	{
		ReceiveFireInput(1, buttonObject);
	}

	private void ReceiveFire03Input(GameObject buttonObject)
	{
		ReceiveFireInput(2, buttonObject);
	}

	private void ReceiveFireInput(int idxInput, GameObject buttonObject)
	{
		UIButtonMessage.Trigger trigger = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		if (trigger != UIButtonMessage.Trigger.Unknown)
			WeaponsData[idxInput].Gun.Shooting = (trigger == UIButtonMessage.Trigger.OnPress);
	}

	private void ReceiveFwdGunAimInput(Vector2 input)
	{
		if (crtMode != null && crtMode.Group == CamPivot.Grouping.AirWeapon && !IsGunFwdInTransition)
		{
			// Input in -1..1 is remapped to 0..1 so the full stick range spans Min to Max.
			nextTraverseAngle = Mathf.Lerp(crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle, (input.x + 1f) * 0.5f);
			nextElevationAngle = Mathf.Lerp(crtMode.MinElevationAngle, crtMode.MaxElevationAngle, (input.y + 1f) * 0.5f);
		}
	}
	
	private void ReceiveSetLinearInput()
	{
		if (IsInOrbit)
		{
			CancelOrbit();
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveSetOrbitInput()
	{
		if (CanOrbit)
		{
			// Pivot is kept in world-container coordinates and converted to world space only for
			// the path and marker.
			Vector3 orbitPivotPosWC = (Vector3)possibleOrbitPivotWC;
			currentOrbitPivotWC = orbitPivotPosWC;
			orbitPivotPosWC = Useful.UseWorldContainer.ConvertToWorldSpace(orbitPivotPosWC);
			aiInput.SetOrbitPath(orbitPivotPosWC, OrbitParams);
			
			OrbitMarker.transform.position = orbitPivotPosWC;
			OrbitMarker.AddMarker(markersDisplay);
			
			Useful.PlayClickButtonSound();
		}
	}
	
	private void CancelOrbit()
	{
		currentOrbitPivotWC = null;
		OrbitMarker.RemMarker(markersDisplay);
		aiInput.SetNewPath(null);
	}
}
