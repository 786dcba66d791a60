/*
 * Turns touch, tilt or axis input into steer, throttle and brake values for the attached vehicle
 * physics each physics step, and coasts the vehicle to a stop when no player controls it. Setting
 * State turns vehicle movement on or off. Update moves a camera target ahead of the vehicle along
 * the steer angle and hands it to the follow cameras. camRabbitSet carries the camera mode: 0
 * means tracking still has to be set, 1 tracking, -1 free look requested, -2 free look applied.
 */
using UnityEngine;

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleUserInput : Controllable
{
	[Space(5.0f)]
	public Transform CamRabbit;

	VehiclePhysics vehiclePhys;

	Vector2 steerReceived;
	float throttleReceived;
	float brakesReceived;

	Vector3 camRabbitLocalPos;
	int camRabbitSet;

	public override ControlStatus State {
		get {
			return state;
		}
		set {
			state = value;

			if (value == ControlStatus.Active) {
				vehiclePhys.LimitSteerAngleWithSpeed = Useful.SteerDependsOnSpeed;
				vehiclePhys.EnableDisableMovement(true, 0.0f);
			} else if (value == ControlStatus.NoUserInput && vehiclePhys.CheckOnProxy() != null)
				vehiclePhys.EnableDisableMovement(false, 0.0f);
		}
	}

	public override Useful.EventReceivers [] WarningEventReceivers {
		get {
			return vehiclePhys.WarningEventReceivers;
		}
	}

	public bool FreeLook {
		get {
			return camRabbitSet < 0;
		}
	}

	public override void ExplicitInit()
	{
	}

	void Awake ()
	{
		vehiclePhys = GetComponent<VehiclePhysics>();
		PhysSystem = vehiclePhys;
		// An ExternalInput state set beforehand is kept; any other starts as NoUserInput.
		if (state != ControlStatus.ExternalInput)
			state = ControlStatus.NoUserInput;

		camRabbitLocalPos = CamRabbit.localPosition;
	}


	#region Monobehaviour methods
	
	protected override void Update ()
	{
		if (state != ControlStatus.Active) {
			// Resetting to 0 makes tracking be set again when the vehicle becomes active.
			if (camRabbitSet > 0)
				camRabbitSet = 0;
			return;
		}

		base.Update();

		if (camRabbitSet >= 0) {
			if (camRabbitSet == 0) {
				Useful.UseFollowCams.SetTrackOther(CamRabbit, 5.0f, true);
				camRabbitSet = 1;
			}
			float reverse = vehiclePhys.Reverse ? -1 : 1;
			// The target leads along 75% of the current steer angle, and reverse flips both the
			// turn and the direction.
			var fakeWheelTurn = Quaternion.AngleAxis(reverse * vehiclePhys.CrtSteerAngle * 0.75f, transform.up) * transform.forward * reverse;
			// Only 0.5% of the gap is closed per frame, so the target trails smoothly.
			CamRabbit.position = Vector3.Lerp(CamRabbit.position, transform.position + fakeWheelTurn * camRabbitLocalPos.z + transform.up * camRabbitLocalPos.y, 0.005f);
		}
		else if (camRabbitSet == -1) {
			Useful.UseFollowCams.SetTrackOther(null, 0.0f, true);
			camRabbitSet = -2;
		}
	}
	
	void FixedUpdate ()
	{
		if (state == ControlStatus.Paused || state == ControlStatus.NoPhysicsUpdate || state == ControlStatus.ExternalInput)
			return;

		float deltaTime = Time.fixedDeltaTime; 

		if (state == ControlStatus.Active) {
			float steer = 0.0f, throttle = 0.0f, brakes = 0.0f;

			if (Useful.UseTouchControls) {
				// Steer input
				if ((Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0) {
					var steerOffs = steerReceived.magnitude;
					if (steerOffs > 0.000001f) {
						// Offsets from 0 to 0.5 map to intensity 0..1; for input (0.25, 0.25),
						// length ≈ 0.354 gives intensity ≈ 0.71, and the 45° angle becomes ≈ 31.8°
						// before scaling by the maximum wheel angle.
						var intensity = Mathf.InverseLerp(0.0f, 0.5f, steerOffs);
						if (Useful.SteerSmooth)
							intensity *= intensity;
						var receivedAngle = Vector2.Angle(Vector2.up, steerReceived) * intensity;
						steer = Mathf.Sign(steerReceived.x) * Mathf.InverseLerp(0.0f, Useful.GetMaxSteeringWheelAngle(), receivedAngle);
					}
				} else
					steer = Useful.GetSteerOutput(steerReceived.x, false);

				if ((Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0 && Useful.IsTiltCalibrated) {
					bool outside = false;
					var eulerTiltPitchRoll = Useful.GetCalibratedTilt(ref outside);
					var val = Useful.GetSteerOutput(eulerTiltPitchRoll.x, true);
					// Tilt steering wins only when it asks for more than the touch wheel.
					if (Mathf.Abs(val) > Mathf.Abs(steer))
						steer = val;
				}

				// Throttle / Brake input
				throttle = throttleReceived;
				brakes = brakesReceived;
			} else {
				steer = Useful.GetSteerOutput(steerReceived.x, false);
				// Each axis is a fallback used only while the previous source reads zero.
				if (steer == 0.0f)
					steer = Input.GetAxis("Roll");
				if (steer == 0.0f)
					steer = Input.GetAxis("Yaw");

				throttle = Input.GetAxis("Pitch");
				if (throttle == 0.0f)
					throttle = Input.GetAxis("Throttle");
				// Pulling the throttle axis back becomes braking of the same size.
				if (throttle < 0.0f) {
					brakes = -throttle;
					throttle = 0.0f;
				}
				
				brakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived, brakes);
			}

			// Any throttle limit forces full brakes.
			if ((Limited & (Limits.ThottleOnMax | Limits.ThottleOnMin | Limits.ThottleSteadyGear)) != 0)
				brakes = 1.0f;

			vehiclePhys.Move(deltaTime, steer, throttle, brakes);
		} else {
			var absSpeed = vehiclePhys.CrtAbsSpeedFromWheels;
			if (absSpeed > 2.0f && vehiclePhys.Mobility == PhysSystem.MobilityState.Mobile)
				vehiclePhys.Move(deltaTime, 0.0f, 0.0f, Mathf.InverseLerp(10.0f, 2.0f, absSpeed));
			else {
				vehiclePhys.EnableDisableMovement(false, deltaTime);
				// Below that speed, or when not mobile, movement is stopped and the vehicle's own
				// proxy colliders are refreshed.
				vehiclePhys.RefreshOwnProxyColliders(deltaTime);
			}
		}
	}

	#endregion

	void ReceiveSteerInput (Vector2 input)
	{
		steerReceived = input;
	}

	public void ReceiveThrottleInput (Vector2 input)
	{
		throttleReceived = input.y;
	}

	void ReceiveBrakesInput (GameObject buttonObject)
	{
		var op = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		if (op != UIButtonMessage.Trigger.Unknown) {
			// Press gives full brakes, any other known operation releases them, and unknown ones
			// are ignored.
			brakesReceived = op == UIButtonMessage.Trigger.OnPress ? 1.0f : 0.0f;
			Useful.PlayClickButtonSound();
		}
	}

	void ReceiveAutoBrakesInput ()
	{
		if (vehiclePhys.ToggleAutoBrakes())
			Useful.PlayClickButtonSound();
	}

	void ReceiveReverseInput ()
	{
		if (vehiclePhys.ToggleReverse())
			Useful.PlayClickButtonSound();
	}

	public void SetFreeLook(bool val)
	{
		if (val) {
			// A request is only made when not already in free look, so -2 is not turned back into
			// -1.
			if (camRabbitSet >= 0)
				camRabbitSet = -1;
		}
		else if (camRabbitSet < 0)
			camRabbitSet = 0;
	}

}
