/*
 * Simulates a wheeled vehicle on Unity WheelColliders and drives its engine sound, fuel use,
 * damage response and attachment to moving proxy colliders. A controller calls Move each physics
 * step. Move smooths the inputs, then reads speed, steers, applies automatic speed braking, sets
 * per-wheel torques and wheel model poses, and adjusts drag; each step feeds the next. Awake must
 * run ExplicitInit before deriving torques and wheelbase from the wheel layout. The Mobility state
 * decides whether the rigidbody drives freely, stands still, or is made kinematic and pinned to a
 * proxy parent, in which case the stored proxy-local pose is reapplied whenever the main camera
 * moves.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

public class VehiclePhysics : PhysSystem, IDamageReceiver {
	[Serializable]
	public sealed class WheelParams {

		public Transform Model;

		public WheelCollider WCollider;

		public bool Steerable;

		public bool Motor;

		[HideInInspector]
		public float RotAngle;

		[HideInInspector]
		public float LerpBetween;

	}

	/// <summary>
	/// Order matters only for display; the CrtEngineState setter makes DEFECTIVE permanent once
	/// reached.
	/// </summary>
	public enum EngineState {
		OFF = 0,
		ON = 1,
		NOFUEL = 10,
		DEFECTIVE = 100
	}

	[Space(8)]
	public WheelParams[] Wheels;

	public float FixedAxleLocalZ;

	public bool LimitSteerAngleWithSpeed;

	[Space(4)]
	public float MaxSpeed = 120.0f;

	public float MaxAcceleration = 7.0f;

	public float MaxDeceleration = 10.0f;

	/// <summary>
	/// How fast does the throttle move closing in on wanted value.
	/// </summary>
	public float ThrottleChangeRate = 0.7f;

	/// <summary>
	/// Dampens the rotation value of wheels.
	/// </summary>
	[Range (0.01f, 0.25f)]
	public float WheelsDampRotation = 0.1f;

	[Range (30.0f, 50.0f)]
	public float MaxSteerAngle = 45.0f;

	/// <summary>
	/// How fast does the steer angle move closing in on wanted value.
	/// </summary>
	public float ChangeSteerAngleRate = 120.0f;

	public float LimitCentrifugalAcceleration = 6.0f;

	[Space(8)]
	public float AutoSpeedMin = 5.0f;

	public float AutoSpeedMax = 200.0f;

	public float InfoSpeed80PercentKMH = 110.0f;

	/// <summary>
	/// The speed at which air resistance (terminal velocity) is calculated to plateau.
	/// </summary>
	public float TerminalVelocity = 700.0f;

	[Range (0.0f, 1.0f)]
	public float EngineMinVolume = 0.1f;

	[Range (0.0f, 1.0f)]
	public float EngineMaxVolume = 0.5f;

	/// <summary>
	/// If this is too low, it might click when RPM starts going up!
	/// </summary>
	[Range (0.1f, 1.0f)]
	public float EngineMinPitch = 0.4f;

	[Range (0.5f, 1.5f)]
	public float EngineMaxPitch = 0.9f;

	[Space(5)]
	public float EngineRPMIdle = 650.0f;

	public float EngineRPMMax = 3800.0f;

	[Space(8)]
	public Vector3 SizeVehicle;

	public float SizeOffsetZ;

	public float GroundClearance;

	public Transform CenterOfMass;

	public Vector3 InertiaTensor;

	[Space(8)]
	public AudioClip EngineClip;

	[Space(8)]
	public Useful.EventReceivers [] WarningEventReceivers;

	[Space(5)]
	public string ProxyCollidersName;

	[Space(8)]
	public float DebugSpeed;

	public float DebugAcceleration;

	public float DebugOther;

	/// <summary>
	/// Derived in Awake so that the summed wheel force equals mass times MaxAcceleration (or
	/// MaxDeceleration when braking).
	/// </summary>
	float motorTorquePerWheel, brakingTorquePerWheel;

	float crtSteerAngle;

	EngineState crtEngineState;

	/// <summary>
	/// wheelBase is the distance from FixedAxleLocalZ to the frontmost collider wheel;
	/// highSpeedSqMS is the squared speed in m/s at 85% of MaxSpeed, where motor torque starts
	/// fading.
	/// </summary>
	float wheelBase, wheelBaseInv, highSpeedSqMS;

	/// <summary>
	/// Squared m/s at 115% of MaxSpeed: motor torque reaches zero here, and above it
	/// terminal-velocity drag starts. With MaxSpeed 120 this is 38.33² ≈ 1469, against about 803
	/// for highSpeedSqMS.
	/// </summary>
	float maxSpeedSqMS;

	int halfNumWheels;

	float radWheels;

	/// <summary>
	/// Auto speed state: 0 is off, 1 is under the wanted speed, -1 is just over it, -2 is braking,
	/// and the value is doubled while coasting with no throttle.
	/// </summary>
	int wantedSpeedRateSign;

	// Immobilized related vars.

	ProxyColliders ownProxyColliders, proxyParent;

	/// <summary>
	/// Pose of the vehicle in the proxy parent's local space, captured in SetImmobilized and
	/// reapplied by MoveTransformToPosOnProxy.
	/// </summary>
	Vector3 posOnProxyLocal, forwardProxyLocal, upProxyLocal;

	/// <summary>
	/// Gravity divided by the cube of TerminalVelocity (m/s). Multiplying it by v² makes the drag
	/// Gravity / TerminalVelocity when v equals TerminalVelocity.
	/// </summary>
	float dragTerminalVelo;

	Useful.EventReceivers evReceiverCamPos;

	AudioSource engineSoundSource;



	public override PhysTypeSystem TypeSystem {
		get { return PhysTypeSystem.Vehicle; }
	}

	public override ProxyColliders ProxyColl {
		get { return ownProxyColliders; }
	}

	public override ProxyColliders IsOnProxyCollider {
		get { return proxyParent; }
	}

	public float MaxSpeedMS {
		// Converts km/h to m/s: the default 120 gives 33.33 m/s.
		get { return MaxSpeed * (1000.0f / 3600.0f); }
	}

	public override Vector3 Dimensions {
		get { return SizeVehicle; }
	}

	public override bool IsFullyDestroyed {
		get { return (IsMostlyDestroyed && IsBodyDestroyed); }
		set { base.IsFullyDestroyed = value; }
	}

	public bool Reverse {
		get; set;
	}

	public int AutoBrakes {
		// Yields 0 when auto braking is off, otherwise 1, 2 or 4, depending on the state in
		// wantedSpeedRateSign.
		get { return Mathf.Abs(wantedSpeedRateSign); }
	}

	public float SteerInput {
		get; private set;
	}

	public float ThrottleInput {
		get; private set;
	}

	public float BrakesInput {
		get; private set;
	}

	public float CrtAbsWheelsAngSpeed {
		get; private set;
	}

	public float CrtAbsSpeedFromWheels {
		get; private set;
	}

	public float CrtSteerAngle {
		get { return crtSteerAngle; }
	}

	public EngineState CrtEngineState {
		get { return crtEngineState; }
		set {
			// Once DEFECTIVE, every later assignment is ignored, so repairs cannot restart the
			// engine through this setter.
			if (crtEngineState != value && crtEngineState != EngineState.DEFECTIVE) {
				crtEngineState = value;

				// If turned off, make the engine sound very low.
				if ( value != EngineState.ON )
					Useful.ChangeSoundSourceVolumeSelf(engineSoundSource, 0.0f);
			}
		}
	}

	public float CrtEngineRPMNormalized {
		get; private set;
	}

	public float CrtEngineRPM {
		// Normalized 0.5 with the defaults gives 650 + 0.5 × 3150 = 2225 RPM.
		get { return (crtEngineState != EngineState.ON ? 0.0f : Mathf.Lerp(EngineRPMIdle,
			EngineRPMMax, CrtEngineRPMNormalized)); }
	}

	/// <summary>
	/// Returns true if the vehicle can be driven.
	/// </summary>
	public bool CanBeDrivenOnProxy {
		get {
			// 100 is 10 m/s squared, so the vehicle counts as drivable only while its carrier
			// moves slower than 10 m/s.
			return (proxyParent == null || proxyParent.LinkedRigid.velocity.sqrMagnitude < 100.0f);
		}
	}

	public bool CanExitCargoBay {
		get {
			CargoBay cb = InsideCargoBay;

			// When the vehicle is not on a cargo bay, it may always exit.
			return (cb == null || cb.IsRampOrFlatDoorOpen(true, true, true));
		}
	}

	public CargoBay InsideCargoBay {
		get { return (proxyParent == null ? null : proxyParent.LinkedCargoBay); }
	}



	public override void ExplicitInit () {  // Called on first enable / disable and awake (with no args).
		// The initialized flag matters because the conversions below scale the public fields in
		// place. A second pass would convert them twice.
		if ( initialized )
			return;

		ownRigid = GetComponent<Rigidbody>();

		highSpeedSqMS = Mathf.Pow(0.85f * MaxSpeed * (1000.0f / 3600.0f), 2.0f);

		maxSpeedSqMS = Mathf.Pow(1.15f * MaxSpeed * (1000.0f / 3600.0f), 2.0f);

		halfNumWheels = (Wheels.Length / 2);

		AutoSpeedMin *= 1000.0f / 3600.0f;

		AutoSpeedMax *= 1000.0f / 3600.0f;

		TerminalVelocity *= 1000.0f / 3600.0f;

		// From here on, AutoSpeedMin, AutoSpeedMax and TerminalVelocity hold m/s rather than km/h.
		dragTerminalVelo = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3.0f);

		if ( !string.IsNullOrEmpty(ProxyCollidersName) ) {
			// The prefab named by ProxyCollidersName is instantiated once per vehicle and
			// destroyed in OnDestroy.
			GameObject go = (GameObject) Instantiate(Resources.Load(ProxyCollidersName));

			ownProxyColliders = go.GetComponent<ProxyColliders>();
		}
		
		initialized = true;
	}

	void Awake () {
		// ExplicitInit is called first, because the torque math below needs ownRigid.
		ExplicitInit();

		radWheels = 0.0f;

		int tmpNumWheels = Wheels.Length;
		int tmpNumMotor = 0, tmpNumWheels2 = 0;
		float maxWheelZLocalPos = float.MinValue;

		// back is the last collider wheel seen at a lower index, and front is the next collider
		// wheel at a higher index. Together they bracket any model-only wheel.
		WheelParams back = null, front = null;

		for (int i = 0; i < tmpNumWheels; i++) {
			WheelParams whParamsTmp = Wheels [i];

			// Only wheels with their own collider count toward the radius average, the motor count
			// and the wheelbase.
			if ( whParamsTmp.WCollider != null ) {   // Not null => don't use the interpolated rotation.
				if ( whParamsTmp.Motor )
					tmpNumMotor++;
				tmpNumWheels2++;

				radWheels += whParamsTmp.WCollider.radius;

				float localPosZ = whParamsTmp.WCollider.transform.localPosition.z;
				if ( maxWheelZLocalPos < localPosZ )
					maxWheelZLocalPos = localPosZ;

				for (int j = (i + 1); j < tmpNumWheels; j++) {
					if ( Wheels[j].WCollider != null ) {
						front = Wheels[j];
						break;
					}
				}

				back = whParamsTmp;
			}
			else {
				// A model-only wheel borrows the next collider. LerpBetween records where its
				// model z lies between the two colliders, from 0 to 1. UpdateWheels later blends
				// angle and height with it.
				whParamsTmp.WCollider = front.WCollider;

				whParamsTmp.LerpBetween = Mathf.InverseLerp(back.WCollider.transform.localPosition.z,
															front.WCollider.transform.localPosition.z,
															whParamsTmp.Model.localPosition.z);
			}
		}
		radWheels /= tmpNumWheels2;

		// Torque is force times radius. For example, mass 1500, accel 7, radius 0.4 and 2 motor
		// wheels give 1500·7·0.4/2 = 2100 per wheel.
		motorTorquePerWheel = ownRigid.mass * MaxAcceleration * radWheels / tmpNumMotor;
		brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * radWheels / tmpNumWheels2;

		wheelBase = maxWheelZLocalPos - FixedAxleLocalZ;
		wheelBaseInv = 1.0f / wheelBase;

		// wantedSpeedRateSign starts at 0, so this call switches auto braking on at spawn.
		ToggleAutoBrakes();
	}

	void Start () {
		// The handler is looked up by its name string, so renaming MaintainPosOnMainCamMoved
		// breaks the link.
		evReceiverCamPos = Useful.UseFollowCams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved, gameObject,
														   "MaintainPosOnMainCamMoved");

		engineSoundSource = Useful.AddSoundEffect(gameObject, EngineClip, true, 0.0f, 1.0f, false, -99.0f, 0.0f,
										   10.0f, 100.0f);
		engineSoundSource.Play();

		ResetRigidbodyParams();

		if ( ownProxyColliders )
			ownProxyColliders.Init(transform, ProxyCollidersName);

		// A vehicle spawned with ToImmobilize is pinned to its proxy at Start, before any Move.
		if ( Mobility == MobilityState.ToImmobilize )
			EnableDisableMovement(false);
	}

	void OnDestroy () {
		Useful.UseFollowCams.RemoveEventReceiver(FollowCams.FollowCamEventType.MainMoved, evReceiverCamPos);

		// Releases the camera receiver, the sound source and the instantiated proxy collider
		// object acquired in Start and ExplicitInit.
		Useful.RemoveSoundSource(engineSoundSource, null);

		if ( ownProxyColliders != null ) {
			Destroy(ownProxyColliders.gameObject);
			ownProxyColliders = null;
		}
	}

	void Update () {
		if ( crtEngineState == EngineState.ON ) {
			float tmpAbsForwardSpeed = CrtAbsSpeedFromWheels * Useful.MStoKMH;  // m/s to km/h.
			float coeffSpeed = Mathf.InverseLerp(0.0f, MaxSpeed, tmpAbsForwardSpeed);
			float absThrottle = Mathf.Abs(ThrottleInput);
			// Full throttle at standstill gives 0.5, and at MaxSpeed gives 1. For example,
			// throttle 1 at 60 of 120 km/h gives 0.75, and a pitch of 0.4 + 0.5·0.75 = 0.775.
			float lerpVolumePitch = absThrottle * (1.0f + coeffSpeed) * 0.5f;

			engineSoundSource.pitch = Mathf.Lerp(EngineMinPitch, EngineMaxPitch, lerpVolumePitch);
			Useful.ChangeSoundSourceVolumeSelf(engineSoundSource, Mathf.Lerp(EngineMinVolume, EngineMaxVolume, lerpVolumePitch));

			CrtEngineRPMNormalized = lerpVolumePitch;

			DebugSpeed = tmpAbsForwardSpeed;
			DebugAcceleration = Acceleration.z;
		}
	}

	public void Move (float dt, float steerInput, float throttleInput, float brakesInput) {
		SteerInput = Mathf.Clamp(steerInput, -1.0f, 1.0f);

		// The throttle steps toward its target by ThrottleChangeRate per call, not per second.
		// Steering is clamped here and smoothed later in CalculateSteering.
		ThrottleInput = Mathf.MoveTowards(ThrottleInput, Mathf.Clamp(throttleInput, -1.0f, 1.0f), ThrottleChangeRate);

		BrakesInput = Mathf.Clamp01(brakesInput);

		// Speed must be refreshed first, because steering limits, auto braking, wheel torque and
		// drag all read FwdAndBackSpeed.
		CalculateForwardSpeed(dt);

		CalculateSteering(dt);

		// This runs before UpdateWheels, so any brake value it raises is applied to the colliders
		// in the same step.
		AutoSpeedBrakes();

		UpdateWheels(dt);

		UpdateForTerminalVelo();

		RefreshOwnProxyColliders(dt);
	}

	public void RefreshOwnProxyColliders (float dt) {
		if ( ownProxyColliders )
			ownProxyColliders.Refresh(dt);
	}

	void CalculateForwardSpeed(float dt) {
		float prevSpeedZ = FwdAndBackSpeed;
		// Forward speed is signed along the vehicle's local z: negative when rolling backward.
		FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;

		if ( dt > 0.0f )
			Acceleration = new Vector3(0.0f, 0.0f, (FwdAndBackSpeed - prevSpeedZ) / dt);

		ForwardSpeed = Mathf.Max(0.0f, FwdAndBackSpeed);

		Velo = Mathf.Abs(FwdAndBackSpeed);

		// This uses the wheel angular speed from the previous UpdateWheels call. 90 degrees per
		// second equals 15 RPM, and below that the vehicle counts as stopped.
		CrtAbsSpeedFromWheels = (CrtAbsWheelsAngSpeed <= 90.0f ? 0.0f : Velo);
	}

	void CalculateSteering(float dt) {
		float targetSteerAngle;

		// Limit the maximum steer angle acording to speed, because an object with velocity curves in local forward dir.
		if ( LimitSteerAngleWithSpeed ) {
			// The angle is capped so that the turn's centripetal acceleration stays near
			// LimitCentrifugalAcceleration. At 20 m/s with a=6 and wheelBase 2.5, atan2(66.7, 2.5)
			// ≈ 87.85°, leaving about 2.15°. At 0 m/s the cap is 90, so MaxSteerAngle governs.
			targetSteerAngle = SteerInput * Mathf.Min(MaxSteerAngle,
													  90.0f - Mathf.Rad2Deg *
													  Mathf.Atan2(FwdAndBackSpeed * FwdAndBackSpeed /
																  LimitCentrifugalAcceleration,
																  wheelBase));
		}
		else
			targetSteerAngle = SteerInput * MaxSteerAngle;

		// The angle moves toward the target at ChangeSteerAngleRate degrees per second without
		// overshooting. At 120 and dt 0.02, it moves 2.4° per step.
		if ( targetSteerAngle > crtSteerAngle )
			crtSteerAngle = Mathf.Min(crtSteerAngle + ChangeSteerAngleRate * dt, targetSteerAngle);
		else if ( targetSteerAngle < crtSteerAngle )
			crtSteerAngle = Mathf.Max(targetSteerAngle, crtSteerAngle - ChangeSteerAngleRate * dt);
	}

	void AutoSpeedBrakes() {
		// Brake automatically to get wanted speed.
		if ( wantedSpeedRateSign == 0 )
			return;

		float absSpeedZ = Mathf.Abs(FwdAndBackSpeed);
		// Wanted speed falls with the square of the steering input. With the defaults (55.56 and
		// 1.39 m/s), a steer of 0.5 gives 55.56 − 0.25·54.17 ≈ 42.0 m/s.
		float wantedSpeedMS = Mathf.Lerp(AutoSpeedMax, AutoSpeedMin, SteerInput * SteerInput);

		if ( wantedSpeedRateSign > 0 ) {
			// The thresholds form a band: the state switches to braking above min(w+0.5, 1.2w) and
			// back below max(w−0.5, 0.8w). For w=42 that is 42.5 and 41.5, which avoids flicker.
			wantedSpeedMS = Mathf.Min(wantedSpeedMS + 0.5f, wantedSpeedMS * 1.2f);

			if ( absSpeedZ >= wantedSpeedMS )
				wantedSpeedRateSign = -1;
			else
				wantedSpeedRateSign = 1;
		}
		else {
			wantedSpeedMS = Mathf.Max(wantedSpeedMS - 0.5f, wantedSpeedMS * 0.8f);

			if ( absSpeedZ > wantedSpeedMS ) {
				// Brakes reach full strength once the speed is 0.5 m/s over the lower threshold.
				// They never drop below what the driver already asked for.
				BrakesInput = Mathf.Max(BrakesInput, Mathf.InverseLerp(0.0f, 0.5f, absSpeedZ - wantedSpeedMS));

				wantedSpeedRateSign = -2;
			}
			else
				wantedSpeedRateSign = 1;
		}

		// With no throttle, the brakes hold at least half strength. Doubling keeps the sign, so
		// the state stays nonzero and auto mode persists until ToggleAutoBrakes.
		if ( ThrottleInput == 0.0f ) {
			BrakesInput = Mathf.Max(BrakesInput, 0.5f);

			if ( absSpeedZ > 0.1f )
				wantedSpeedRateSign *= 2;
		}
	}

	void UpdateWheels (float dt) {
		CrtAbsWheelsAngSpeed = 0.0f;

		// Torques set by ApplyDamage stay in place because this early return skips every collider
		// write.
		if ( IsMostlyDestroyed )
			return;

		// Mathf.Sign returns 1 for 0, so at standstill the wheels count as rolling forward.
		float forwOrBackDir = Mathf.Sign(FwdAndBackSpeed);
		float absForwardSpeed = FwdAndBackSpeed * forwOrBackDir;

		// This is a floor for the visual spin: 0.2 times the true rolling rate. At 10 m/s with
		// radius 0.4 it is 0.2·10·57.3/0.4 ≈ 286 degrees per second.
		float absForwardWheelAngRot = 0.2f * absForwardSpeed * Mathf.Rad2Deg;

		float brakesForWhTorque = BrakesInput * brakingTorquePerWheel;

		// If no throttle, don't use motor torque. Braking a lot can produce undesired burnout.

		float motorForWhTorque = ((ThrottleInput != 0.0f && crtEngineState == EngineState.ON) ? 
				( (! Reverse ? 1 : -1) * ThrottleInput * motorTorquePerWheel *
				 Mathf.InverseLerp(maxSpeedSqMS, highSpeedSqMS, absForwardSpeed * absForwardSpeed) ) : 0.0f);

		int sumWheelsForAvgSpeed = 0;

		DebugOther = brakesForWhTorque;

		// Optimization!
		Vector3 centerCircle;
		float sideDirSteer = Mathf.Sign(crtSteerAngle);
		float tanWheelSteerAngle = Mathf.Tan(crtSteerAngle * Mathf.Deg2Rad);
		if ( (tanWheelSteerAngle * sideDirSteer) < 0.000001f ) {     // Magic number. Wheel is pointed straight ahead.
			tanWheelSteerAngle = 0.0f;
			centerCircle = Vector3.zero;
		}
		else
			centerCircle = new Vector3(wheelBase / tanWheelSteerAngle, 0.0f, FixedAxleLocalZ);

		// Wheels are processed in two halves of halfNumWheels each, and prevAngle/prevHeight
		// restart per half, so the array must list one side's wheels front to back (the half's
		// steering is its first wheel's angle), then the other side's. An odd wheel count leaves
		// the last entry unprocessed.
		for (int j = 0; j < 2 * halfNumWheels; ) {
			float wheelSteerAngle;
			if ( tanWheelSteerAngle != 0.0f ) {
				Vector3 wheelPosLocal = Wheels[j].WCollider.transform.localPosition;
				wheelPosLocal.y = 0.0f;

				// This gives an angle per metre of distance from the fixed axle for this half's
				// first wheel, so wheels farther from FixedAxleLocalZ steer more. With 30° and
				// wheelBase 2.5, wheels at x=∓0.8 on the front axle get about 26° and 35°.
				wheelSteerAngle = sideDirSteer * (Vector3.Angle(Vector3.forward, centerCircle - wheelPosLocal) - 90.0f) *
								  wheelBaseInv;
			}
			else
				wheelSteerAngle = 0.0f;

			WheelCollider prevCollider = null;
			float prevAngle = 0.0f, crtAngle = 0.0f;
			float prevHeight = 0.0f, crtHeight = 0.0f;

			int maxIndex = (j + halfNumWheels);
			for (; j < maxIndex; j++) {
				// Optimization for wheels that use the same wheelcollider.

				WheelParams tmpWheel = Wheels[j];
				WheelCollider wCollider = tmpWheel.WCollider;
				Transform wColliderTrans = wCollider.transform;

				// Consecutive wheels sharing a collider reuse the pose and angle computed here. A
				// model-only wheel computes from the next collider and blends with the previous
				// one's prevAngle.
				if ( wCollider != prevCollider ) {
					Vector3 wheelPos;
					Quaternion wheelRot;
					wCollider.GetWorldPose(out wheelPos, out wheelRot);

					Vector3 wheelLocalPos = wColliderTrans.localPosition;

					// The height is the local rest y minus the suspension travel along the
					// collider's up axis. It is applied to the model so the model follows
					// compression.
					crtHeight = wheelLocalPos.y - Vector3.Dot(wColliderTrans.position - wheelPos, wColliderTrans.up);

					// Multiplying RPM by 6 converts it to degrees per second (360/60).
					float avgRPM = Mathf.Abs(wCollider.rpm) * 6.0f;  // Unity wheels use RPM.
					float wheelSpeedAbsAng = absForwardWheelAngRot / wCollider.radius;
					crtAngle = dt * forwOrBackDir *
							   (avgRPM > wheelSpeedAbsAng ? avgRPM : wheelSpeedAbsAng);

					prevCollider = wCollider;

					CrtAbsWheelsAngSpeed += avgRPM;
					sumWheelsForAvgSpeed++;
				}

				float wheelAngle, wheelHeight;

				if ( tmpWheel.LerpBetween == 0.0f ) {
					// Only real collider wheels receive torque. Model-only wheels just copy
					// blended visuals, so a shared collider gets its torque from its own entry
					// only.
					wCollider.brakeTorque = brakesForWhTorque;

					wCollider.motorTorque = (tmpWheel.Motor ? motorForWhTorque : 0.0f);

					if ( tmpWheel.Steerable )
						wCollider.steerAngle = wheelSteerAngle *
											   (wCollider.transform.localPosition.z - FixedAxleLocalZ);

					// These are stored so a following model-only wheel can blend from this wheel's
					// values.
					wheelAngle = prevAngle = crtAngle;
					wheelHeight = prevHeight = crtHeight;
				}
				else {
					wheelAngle = Mathf.LerpAngle(prevAngle, crtAngle, tmpWheel.LerpBetween);
					wheelHeight = Mathf.Lerp(prevHeight, crtHeight, tmpWheel.LerpBetween);
				}

				float modelSteerAngle = (tmpWheel.Steerable ?
						wheelSteerAngle *(Wheels[j].Model.localPosition.z - FixedAxleLocalZ) : 0.0f);

				// Wheels continuously rotate along their xAxis (local space) both forward and back.
				tmpWheel.RotAngle = Useful.ClampAngle(tmpWheel.RotAngle + wheelAngle, -360.0f);

				tmpWheel.Model.rotation = wColliderTrans.rotation * Quaternion.Euler(tmpWheel.RotAngle,
																					 modelSteerAngle, 0.0f);
				// The wheel models should also dive when braking and accelerate (applied after rotation).
				Useful.ChangeTransformLocalPos(tmpWheel.Model, Useful.ElemName.Y, wheelHeight);
			}
		}

		// This becomes the average degrees per second over distinct colliders, which
		// CalculateForwardSpeed reads on the next step.
		CrtAbsWheelsAngSpeed /= sumWheelsForAvgSpeed;
	}

	void UpdateForTerminalVelo() {
		if ( Mobility == MobilityState.Mobile ) {
			// Speed is usually so high for these wheeled vehicles that rigidbody.velocity is not accurate enough
			// in most cases, hence the wheel speed calculation + this.
			CollisionDetectionMode tmpColDetMode = ownRigid.collisionDetectionMode;

			float tmpSqMs = ownRigid.velocity.sqrMagnitude;

			// Below 115% of MaxSpeed there is no drag. Above it, drag grows with v² and continuous
			// collision detection is used to avoid tunnelling at high speed.
			if ( tmpSqMs < maxSpeedSqMS ) {
				ownRigid.drag = 0.0f;

				if ( tmpColDetMode != CollisionDetectionMode.Discrete )
					ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
			}
			else {
				ownRigid.drag = tmpSqMs * dragTerminalVelo;

				if ( tmpColDetMode != CollisionDetectionMode.Continuous )
					ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
			}
		}
	}

	/// <summary>
	/// Returns the fastest speed in m/s at which the turn's centripetal acceleration stays at
	/// LimitCentrifugalAcceleration. The formula is v = sqrt(a·R), with R = wheelBase·tan(90° −
	/// angle). For 0.2 rad, a=6 and wheelBase 2.5: R ≈ 12.3, so v ≈ 8.6 m/s.
	/// </summary>
	public float GetSpeedLimitForSteer (float steerAngleRadians) {
		if ( (steerAngleRadians <= 0.000001f) ) {
			// The sign is ignored: left and right turns share the same limit, and near-zero angles
			// mean straight ahead.
			if (steerAngleRadians <= -0.000001f)
				steerAngleRadians = -steerAngleRadians;
			else
				return MaxSpeedMS;
		}

		float absWheelAngleRad = (Mathf.PI / 2.0f) - Mathf.Min(steerAngleRadians, MaxSteerAngle * Mathf.Deg2Rad);

		// 1.5707954 is just below π/2, so a vanishing angle returns MaxSpeedMS instead of the huge
		// tangent.
		if ( absWheelAngleRad > 1.5707954f )
			return MaxSpeedMS;

		return (Mathf.Sqrt(LimitCentrifugalAcceleration * wheelBase * Mathf.Tan(absWheelAngleRad)));
	}

	public bool ToggleAutoBrakes () {   
		// Any nonzero state switches auto braking off. From off, it restarts at 1.
		wantedSpeedRateSign = (wantedSpeedRateSign == 0 ? 1 : 0);

		return true;
	}

	public bool ToggleReverse () {
		Reverse = !Reverse;

		return true;
	}

	/// <summary>
	/// When enabling, a Mobile vehicle is left as is and any other state becomes Mobile. When
	/// disabling, Mobile or ToImmobilize vehicles are pinned, Immobile ones brake down, and an
	/// Immobilized one is released if its proxy was disabled by damage.
	/// </summary>
	public void EnableDisableMovement (bool enable, float dt = 0.0f) {
		if ( enable ) {
			if ( Mobility == MobilityState.Mobile )
				return;

			EndImmobilized(true);
		}
		else {
			if ( Mobility == MobilityState.Immobile ) {
				if ( dt > 0.0f ) {
					float tmpSqMag = ownRigid.velocity.sqrMagnitude;
					CollisionDetectionMode collisDetMode = ownRigid.collisionDetectionMode;

					// Accellerate brakes to complete standstill.
					if ( tmpSqMag > 0.01f ) {
						BrakesInput = 1.0f;

						UpdateWheels(dt);

						if ( (tmpSqMag > 1.0f) && (collisDetMode != CollisionDetectionMode.Continuous) )
							ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
					}
					else if ( collisDetMode != CollisionDetectionMode.Discrete )
						ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}
			}
			else if ( Mobility == MobilityState.Mobile || Mobility == MobilityState.ToImmobilize )
				SetImmobilized();
			else if ( proxyParent != null && proxyParent.IsDisabledByDamage ) {
				// Stop being immobilized on proxy parent which was disabled because of damage.
				EndImmobilized(false);

				// The message notifies other components on this object that the vehicle has left
				// its proxy parent.
				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void SetImmobilized () {
		// Motion is zeroed before the proxy check, so the captured local pose is taken at rest.
		ForwardSpeed = FwdAndBackSpeed = 0.0f;

		ownRigid.velocity = ownRigid.angularVelocity = Vector3.zero;
		ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
		
		ProxyColliders proxy = CheckOnProxy();

		if ( proxy != null ) {
			proxyParent = proxy;
			Transform proxyTrans = proxyParent.transform;

			posOnProxyLocal = proxyTrans.InverseTransformPoint(transform.position);
			forwardProxyLocal = proxyTrans.InverseTransformDirection(transform.forward);
			upProxyLocal = proxyTrans.InverseTransformDirection(transform.up);

			ownRigid.useGravity = false;
			ownRigid.detectCollisions = false;
			// The body becomes kinematic and its wheel colliders are switched off, so only
			// MoveTransformToPosOnProxy positions it while attached.
			ownRigid.isKinematic = true;

			for (int i = 0; i < Wheels.Length; i++)
				Wheels[i].WCollider.enabled = false;

			AddImmobilizedCollider();

			Mobility = MobilityState.Immobilized;
		}
		else
			Mobility = MobilityState.Immobile;

		// A DEFECTIVE engine stays DEFECTIVE here, because the setter ignores changes from that
		// state.
		CrtEngineState = EngineState.OFF;
	}

	public void EndImmobilized (bool becomeMobile) {
		if ( Mobility == MobilityState.Immobilized ) {
			// This undoes SetImmobilized: proxy link, kinematic flags and wheel colliders.
			// ResetRigidbodyParams then restores mass distribution and wheel damping.
			RemoveImmobilizedCollider();
			proxyParent = null;

			ownRigid.isKinematic = false;
			ownRigid.detectCollisions = true;
			ownRigid.useGravity = true;

			for (int i = 0; i < Wheels.Length; i++)
				Wheels[i].WCollider.enabled = true;

			ResetRigidbodyParams();
		}

		if ( becomeMobile ) {
			Mobility = MobilityState.Mobile;
			// A DEFECTIVE engine is not turned back on, because the setter blocks the change.
			CrtEngineState = EngineState.ON;
			ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
		else {
			Mobility = MobilityState.Immobile;
			CrtEngineState = EngineState.OFF;
			ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}
	}

	void AddImmobilizedCollider () {
		if ( ownProxyColliders != null )
			ownProxyColliders.ParentUnparentToAnotherProxy(proxyParent);
	}

	public void RemoveImmobilizedCollider () {
		if ( ownProxyColliders != null )
			ownProxyColliders.ParentUnparentToAnotherProxy(null);
	}

	public Vector3 GetPosOnProxy (bool worldSpace = true) {
		if ( worldSpace )
			return (proxyParent == null ? transform.position : proxyParent.transform.TransformPoint(posOnProxyLocal));
		else
			return posOnProxyLocal;
	}

	public void ChangePosOnProxy (float longitudeDelta, float heightDelta = 0.0f, float angleDelta = 0.0f) {
		posOnProxyLocal.z += longitudeDelta;

		posOnProxyLocal.y += heightDelta;

		// Only positive deltas rotate the stored pose. The rotation is about the proxy's local x
		// axis, by the negated angle.
		if ( angleDelta > 0.0f ) {
			Quaternion rot = Quaternion.AngleAxis(-angleDelta, Vector3.right);

			forwardProxyLocal = (rot * forwardProxyLocal);
			upProxyLocal = (rot * upProxyLocal);
		}
	}

	public override void MoveTransformToPosOnProxy (Transform transToMove, bool useLinkedInsteadOfProxy = false) {
		if ( proxyParent != null ) {
			Transform proxyTrans = (! useLinkedInsteadOfProxy ? proxyParent.transform : proxyParent.MainLinkedTrans);

			transToMove.position = proxyTrans.TransformPoint(posOnProxyLocal);

			Vector3 forward = proxyTrans.TransformDirection(forwardProxyLocal);
			Vector3 up = proxyTrans.TransformDirection(upProxyLocal);
			// Rebuilds the world rotation from the stored forward and up, so it tracks the proxy's
			// current orientation.
			transToMove.rotation = Quaternion.LookRotation(forward, up);
		}
	}

	void MaintainPosOnMainCamMoved (Camera mainCamera) {
		// Reapplies the pinned pose after the main camera moves, so the vehicle stays on its
		// moving carrier.
		if ( Mobility == MobilityState.Immobilized )
			MoveTransformToPosOnProxy(transform, false);
	}

	public override float GetConsumptionRate (FuelSystem fuelSystem) {
		if ( crtEngineState == EngineState.ON ) {
			// An empty tank switches the engine to NOFUEL, but this call still reports consumption
			// for the current throttle.
			if ( fuelSystem.CrtQuantityNormalized <= 0.0f )
				CrtEngineState = EngineState.NOFUEL;

			// Multiply by throttle, because maybe the engine is stopped, the wheels rolling along without throttle.
			return fuelSystem.LerpConsumptionRate(Mathf.Abs(ThrottleInput));
		}
		else if ( (crtEngineState == EngineState.NOFUEL) && (fuelSystem.CrtQuantityNormalized > 0.000001f) )
			CrtEngineState = (Mobility == MobilityState.Mobile ? EngineState.ON : EngineState.OFF);

		return 0.0f;
	}

	public override void ResetRigidbodyParams () {
		ownRigid.centerOfMass = CenterOfMass.localPosition;

		// An identity rotation keeps the tensor axes aligned with the body. The tensor is scaled
		// by mass, so InertiaTensor holds per-unit-mass values.
		ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
		ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

		for (int i = 0; i < Wheels.Length; i++)
			Wheels[i].WCollider.wheelDampingRate = WheelsDampRotation;
	}

	public void ApplyDamage (Damageable.DamageData dmgData) {
		Damageable.DamageType dmgTypeTmp = dmgData.DamageType;

		// -----------
		// INDESTRUCTIBLE BODY
		// -----------
		if ( (dmgTypeTmp == Damageable.DamageType.Full) || (dmgTypeTmp == Damageable.DamageType.PartialButDead) ) {
			IsFullyDestroyed = true;
			CrtEngineState = EngineState.DEFECTIVE;

			DisableProxyColliders();
		}


		// -----------
		// DESTRUCTIBLE BODY
		// -----------
		else if ( dmgTypeTmp != Damageable.DamageType.None ) {
			// ---- Restrict wheels from affecting the rigidbody, because the wheel's wreck models separate.
			if ( (dmgData.HPRemaining <= 0.0f) || ((dmgTypeTmp >= Damageable.DamageType.Wheel01) &&
												  dmgTypeTmp <= Damageable.DamageType.AllWheels) ) {
				IsMostlyDestroyed = true;
				CrtEngineState = EngineState.DEFECTIVE;

				for (int i = 0; i < Wheels.Length; i++) {
					WheelCollider wheelCollider = Wheels[i].WCollider;

					// Disabled or inactive colliders are skipped, since their torque has no
					// effect.
					if ( wheelCollider.enabled && wheelCollider.gameObject.activeInHierarchy ) {
						wheelCollider.motorTorque = 0.0f;
						wheelCollider.brakeTorque = brakingTorquePerWheel;
					}
				}
			}

			if ( dmgTypeTmp == Damageable.DamageType.Partial || dmgTypeTmp == Damageable.DamageType.Back ) {
				IsMostlyDestroyed = true;
				CrtEngineState = EngineState.DEFECTIVE;
			}

			if ( ownProxyColliders != null )
				ownProxyColliders.DisableWreckedComponents();
		}
	}

	public void OnApplyDamageEffect (Damageable.DamageData dmgData) {
		ApplyDamage(dmgData);
	}

	public override void DisableProxyColliders () {
		if ( ownProxyColliders != null )
			ownProxyColliders.DisableWhenDamaged();
	}

	public override void SendWarningEventMessage (WarningsDisplay.WarnType warnType) {
		// Each configured receiver gets the warning, with this vehicle's GameObject as the sender.
		for (int i = 0; i < WarningEventReceivers.Length; i++)
			WarningEventReceivers[i].SendMessage(warnType, gameObject);
	}
}
