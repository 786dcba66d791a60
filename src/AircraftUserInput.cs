using UnityEngine;

/// <summary>
/// Aircraft User Input.
/// 
/// This component receives input data from UI controls regarding what the aircraft should
/// do (roll, yaw, pitch, throttle, surface elements deployment).
/// Additionally it can receive input from an AI system.
/// </summary>
[RequireComponent(typeof(AircraftPhysics))]
public class AircraftUserInput : Controllable
{
	#region Fields

	private AircraftPhysics aircraftPhys;

	private AircraftAIInput aiInput;
	
	private float rollReceived, pitchReceived, yawReceived, throttleReceived, brakesReceived;
	
	[Space(5f)]
	public float LerpElevationInput = 0.4f;
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Setting ExternalInput without an AI component falls back to NoUserInput. Leaving
	/// ExternalInput for Active is refused while the AI reports it cannot be overridden now.
	/// </summary>
	public override ControlStatus State
	{
		get { return state;	}
		set
		{
			if (value == ControlStatus.ExternalInput)
			{
				if (aiInput != null)
				{
					aiInput.Active = true; // only one who determines ai active status
					state = value;
				}
				else
				{
					state = ControlStatus.NoUserInput;
				}
			}
			else if (value == ControlStatus.Active)
			{
				if (aiInput != null)
				{
					if (state == ControlStatus.ExternalInput && !aiInput.CanOverrideNow)
					{
						// the only way to switch from ai input is by itself (if possible right now)
						return;
					}

					aircraftPhys.LimitSteerAngleWithSpeed = true;
					aiInput.Active = false;
					state = value;
				}
				else
				{
					aircraftPhys.LimitSteerAngleWithSpeed = true; // only one who modifies this except during destroying process
					state = value;
				}
			}
			else
			{
				if (value != ControlStatus.Paused && aiInput != null)
				{
					aiInput.Active = false; // just in case...
				}
				state = value;
			}

			// try to keep throttle consistent, but only during instant-needed moments
			if (state == ControlStatus.Active || state == ControlStatus.NoUserInput)
			{
				// Copy the physics throttle back into the received value so the next FixedUpdate
				// does not jump to a stale touch throttle.
				throttleReceived = aircraftPhys.Throttle;
			}
		}
	}
	
	public override LimitedControl Limited
	{
		get { return base.Limited; }
		// Brakes held by ForceStop are cleared only on the transition from set to cleared, so a
		// button-held brake survives other limit changes.
		set
		{
			// when it is lifted off, brakes must be released
			if ((Limited & LimitedControl.ForceStop) != LimitedControl.Unlimited &&
				(value & LimitedControl.ForceStop) == LimitedControl.Unlimited)
			{
				brakesReceived = 0f;
			}
			
			base.Limited = value;
		}
	}
	
	/// <summary>
	/// True whilst we believe the throttle control is being used right now.
	/// </summary>
	public bool ThrottleInUseNow { get; set; }
	
	public override Useful.EventReceivers[] WarningEventReceivers
	{
		get { return aircraftPhys.WarningEventReceivers; }
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Explicitly initializes unconventionally.
	/// Call before the first Start().
    /// Such initializing has the effect of also being a first time Awake().
	/// </summary>
	public override void ExplicitInit()
	{
		if (!initialized)
		{
			aircraftPhys = GetComponent<AircraftPhysics>();
			PhysSystem = aircraftPhys;
			
			aiInput = GetComponent<AircraftAIInput>();
			
			initialized = true;
		}
	}
	
	void Awake()
	{
		ExplicitInit();

		if (state != ControlStatus.ExternalInput)
		{
			state = ControlStatus.NoUserInput;
		}
	}
	
	void FixedUpdate()
	{
		// Under ExternalInput the AI drives Move itself, so this component must not also call it.
		if (state == ControlStatus.NoPhysicsUpdate || state == ControlStatus.Paused || state == ControlStatus.ExternalInput)
		{
			return;
		}

		float dt = Time.fixedDeltaTime;
		float roll = 0f, pitch = 0f, yaw = 0f, throttle = 0f, brakes = 0f;
		
		// On the ground no in-flight pitch offset is added; in the air it is in degrees and
		// converted to radians where used.
		float stdInputPitch = aircraftPhys.IsGrounded? 0f : aircraftPhys.PitchAngleInFlightOffset;

		bool hasElev = true,
			resetElev = true,
			usedFireButton = false;
		
		int throttleDirection = 1;
		int elevationMode = 1;
		
		bool preventNoUserInput = false;
		
		#region Player independent input
		
		if (state == ControlStatus.Active)
		{
			if (Useful.UseTouchControls)
			{
				bool useTilt = Useful.RollInputType == Useful.MobileControlMethod.Tilt;
				bool useTiltPitch = Useful.PitchInputType == Useful.MobileControlMethod.Tilt;
				
				if (useTilt || useTiltPitch)
				{
					if (Useful.IsTiltCalibrated)
					{
						bool hasCalibratedAngle = false;
						Vector3 calibratedTilt = Useful.GetCalibratedTilt(ref hasCalibratedAngle);
						
						if (useTilt)
						{
							// Without a calibrated angle, roll is taken from the tilt vector's x
							// component; clamping keeps Asin defined when x drifts slightly
							// outside -1..1.
							float rollAngle =
								hasCalibratedAngle? calibratedTilt.z : Mathf.Asin(Mathf.Clamp(calibratedTilt.x, -1f, 1f)) * Mathf.Rad2Deg;
							roll = Useful.GetRollOutput(rollAngle);
						}
						else
						{
							roll = Useful.GetRollOutput(rollReceived);
						}
						
						if (useTiltPitch)
						{
							float pitchAngle;
							
							if (!hasCalibratedAngle)
							{
								// Pitch is the angle between forward and the tilt's forward plane,
								// minus 90. The y flip keeps that plane pointing up so the sign
								// does not swap.
								calibratedTilt.z = -calibratedTilt.z;
								calibratedTilt.Normalize();
								
								Vector3 fwdPlane = Vector3.Cross(Vector3.right, calibratedTilt);
								
								if (fwdPlane.y < 0f)
								{
									fwdPlane = -fwdPlane;
								}
								
								fwdPlane.Normalize();
								
								pitchAngle = Vector3.Angle(Vector3.forward, fwdPlane) - 90f;
							}
							else
							{
								pitchAngle = calibratedTilt.x;
							}
							
							pitch = Useful.GetPitchOutput(-pitchAngle);
						}
						else
						{
							pitch = Useful.GetPitchOutput(-pitchReceived);
						}
					}
					else
					{
						// wait adapting
						preventNoUserInput = true;
					}
				}
				else
				{
					roll = Useful.GetRollOutput(rollReceived);
					pitch = Useful.GetPitchOutput(-pitchReceived);
				}
				
				if (Useful.RollOutputType == Useful.MobileControlMethod.Circular)
				{
					// Circular roll output is in degrees and Move expects radians here; other roll
					// modes keep their elevation instead of resetting it.
					roll *= Mathf.Deg2Rad;
				}
				else
				{
					resetElev = false;
				}
				
				if (Useful.PitchOutputType == Useful.MobileControlMethod.Elevation)
				{
					elevationMode = 2;
					// Elevation mode smooths pitch over frames; usedFireButton stops the averaging
					// from being reset below.
					pitch = Useful.GetAverageElevationInput(Mathf.Deg2Rad * (pitch + stdInputPitch), LerpElevationInput);
					usedFireButton = true;
				}
				else if (Useful.PitchOutputType == Useful.MobileControlMethod.Circular)
				{
					pitch = Mathf.Deg2Rad * (pitch + stdInputPitch); // {Added standard input pitch} in deg, to rad
				}
				else
				{
					elevationMode = 0;
				}
				
				yaw = yawReceived;
				throttle = throttleReceived;
				brakes = brakesReceived;
				
				// With touch, throttle moves down (-1) unless the control is in use right now.
				throttleDirection = !ThrottleInUseNow? -1 : 1;
			}
			else
			{
				// get from Unity mapping...
				roll = Input.GetAxis("Roll");
				// Axis pitch is negated unless the player chose inverted pitch.
				pitch = Input.GetAxis("Pitch") * (!Useful.PitchInvert? -1 : 1);
				yaw = Input.GetAxis("Yaw");
				throttle = Input.GetAxis("Throttle");
				brakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived);
				
				// ...but some controls have modes
				resetElev = false;
				elevationMode = 0;
				hasElev = false;
				// With keys, a released throttle axis (exactly 0) counts as throttle down.
				throttleDirection = (throttle == 0f)? -1 : 1;
			}
		}
		
		#endregion
		
		#region Player independent
		
		// do something independent from player mode
		if (state == ControlStatus.NoUserInput || preventNoUserInput)
		{
			yaw = 0f;
			// With no input the aircraft brakes only while rolling backwards.
			brakes = (aircraftPhys.FwdAndBackSpeed < -0.01f)? 1 : 0;
			resetElev = true;
			elevationMode = 1;
			pitch = stdInputPitch * Mathf.Deg2Rad;
			
			if (Useful.UseTouchControls)
			{
				throttle = throttleReceived;
			}
			else
			{
				throttle = 0f;
				hasElev = false;
			}
			// Throttle direction is down with no user input, whatever was set above.
			throttleDirection = -1;
		}
		
		#endregion

		if (!usedFireButton)
		{
			// Reset every frame the elevation mode is unused, so a later switch back starts a
			// fresh average.
			Useful.ResetAverageElevationInput();
		}
		
		#region Player dependent
		
		// Limits are applied last so they override both player and no-input values.
		if (Limited != LimitedControl.Unlimited)
		{
			// take effect on the control
			if (Limited == LimitedControl.RollOnly)
			{
				yaw = 0f;
				pitch = stdInputPitch * Mathf.Deg2Rad;
				
				elevationMode = 2;
			}
			else
			{
				if ((Limited & LimitedControl.NoRoll) != LimitedControl.Unlimited)
				{
					roll = 0f;
					resetElev = true;
				}
				
				if ((Limited & LimitedControl.NoPitch) != LimitedControl.Unlimited)
				{
					pitch = stdInputPitch * Mathf.Deg2Rad;
					elevationMode = 1;
				}
				else if ((Limited & LimitedControl.ForcePitchUp) != LimitedControl.Unlimited)
				{
					// Pitch in radians: 20 deg up to full lift speed, 40 deg above it.
					pitch = (aircraftPhys.Velo <= aircraftPhys.FullLiftSpeed)? -0.34906585f : -0.69813170f;
					elevationMode = 1;
				}
				else if ((Limited & LimitedControl.ForcePitchDown) != LimitedControl.Unlimited)
				{
					pitch = 0.7853982f; // 45 deg
					elevationMode = 1;
				}
				
				if ((Limited & LimitedControl.NoYaw) != LimitedControl.Unlimited)
				{
					yaw = 0f;
				}
				
				if ((Limited & LimitedControl.ForceStop) != LimitedControl.Unlimited)
				{
					brakes = 1f; // move() will automatically use wheel brakes
				}
			}
		}
		
		#endregion

		// Example: throttle down with elevation gives -2; throttle up without elevation gives 1.
		int iThrottle = throttleDirection * ((!hasElev)? 1 : 2);
		
		aircraftPhys.Move(dt, roll, pitch, yaw, throttle, brakes, resetElev, elevationMode, iThrottle);
	}
	
	/// <summary>
	/// Full brakes whilst stopped - to assure is not going to move.
	/// </summary>
	public void FullStop(bool stop)
	{
		if (stop)
		{
			// Zero the touch throttle first so releasing the stop does not resume the old
			// throttle.
			Limited |= LimitedControl.ForceStop;
			
			throttleReceived = 0f; // to avoid "jump"
			
			aircraftPhys.SetZeroThrottleInput(!Useful.UseTouchControls);
			
			if (aircraftPhys.Reversers)
			{
				// if this is not restored, this aircraft will become unusable
				aircraftPhys.ToggleReverserState(false);
			}
		}
		else
		{
			Limited = LimitedControl.Unlimited;
		}
	}
	
	private void ReceiveRollPitchInput(Vector2 input) { rollReceived = input.x; pitchReceived = input.y; }
	private void ReceiveYawInput(Vector2 input) { yawReceived = input.x; }
	/// <summary>
	/// <param name='input'>Axes for throttle are Y and X for brakes, both -1 to 1</param>
	/// </summary>
	public void ReceiveThrottleInput(Vector2 input) { throttleReceived = input.y; }
	
	private void ReceiveGearInput()
	{
		if (aircraftPhys.ToggleLandingGear())
		{
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveBrakesInput(GameObject buttonObject)
	{
		UIButtonMessage.Trigger opType = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		
		if (opType != UIButtonMessage.Trigger.Unknown)
		{
			// Press holds full brakes; any other recorded operation releases them. Unknown
			// operations are ignored.
			brakesReceived = (opType == UIButtonMessage.Trigger.OnPress)? 1 : 0;
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveAutoBrakesInput()
	{
		if (aircraftPhys.ToggleAutoBrakes())
		{
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveReverserInput()
	{
		if (aircraftPhys.ToggleReverserState())
		{
			if (aircraftPhys.Reversers)
			{
				// When reversers turn on, the received throttle restarts at zero.
				throttleReceived = 0f; // to reset input throttle limits
			}
			
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveEngine1Input() { ReceiveEngineInput(0); }
	private void ReceiveEngine2Input() { ReceiveEngineInput(1); }
	private void ReceiveEngine3Input() { ReceiveEngineInput(2); }
	private void ReceiveEngine4Input() { ReceiveEngineInput(3); }
	
	private void ReceiveEngineInput(int engineIdx)
	{
		if (aircraftPhys.ToggleEngineState(engineIdx))
		{
			Useful.PlayClickButtonSound();
		}
	}
	
	private void ReceiveFlapsDecreaseInput() { ReceiveFlapsInput(false); }
	private void ReceiveFlapsIncreaseInput() { ReceiveFlapsInput(true); }
	
	private void ReceiveFlapsInput(bool increase)
	{
		if (aircraftPhys.ChangeFlapsState(increase))
		{
			Useful.PlayClickButtonSound();
		}
	}
	
	#endregion
}
