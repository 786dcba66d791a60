using UnityEngine;

/// <summary>
/// Implements physics that handle thrust vectoring and wing tilting, potentially at full VTOL at more or less 90 degrees
/// Derived from VTOLPhysics.
/// </summary>
public sealed class TiltWingPhysics : VTOLPhysics {


    [Space(5)]
	/// <summary>
	/// Wing axles transforms that tilt when entering VTOL mode.
	/// </summary>
    public Transform[] WingAxles;

    // ---------------------
	public Transform[] BladesPositiveExt;
	public Transform[] BladesNegativeExt;

    /// <summary>
    /// Maximum thrust acceleration for the tilt wing configuration, achieved for wings fully extended.
    /// Default: 11.2f
    /// </summary>
    [Space(15)]
    public float MaxThrustAccFull = 11.2f;
    /// <summary>
    /// Influences extra drag induced by tilting the wings during flight.
    /// The purpose is to simulate the limited aerodynamic (dynamic) loading that occurs during flight with wings tilted.  
    /// Default: 120.0f
    /// </summary>
	public float WingsTiltedDragFactor = 120.0f;

    // ---------------------

    /// <summary>
    /// Local X position of the rotor blades at the maximum extension (they increase more when tilting forward)
    /// Default: 1.68f
    /// </summary>
    [Space(5)]
	public float BladesMaxExtension = 1.68f;

	/// <summary>
    /// The multiplication factor for the maximum blades extension when tilting forward
    /// Default: 1.0f
	/// </summary>
	public float BladesMaxExtTiltForward = 1.0f;

	/// <summary>
    /// How fast the rotor blades extend (to their maximum) or retract (to their minimum), in meters per second.
    /// Default: 0.9f
	/// </summary>
	public float BladesExtSpeed = 0.9f;

	/// <summary>
    /// Tilt angle at which the rotor blades will extend to the maximum value.
    /// Default: -30.0f
	/// </summary>
	public float BladesMaxExtFromTiltAng = -30.0f;

	/// <summary>
    /// The forward speed (km/h) until which the blades are maximum extended.
    /// Default: 400.0f
	/// </summary>
	public float BladesMaxExtUntilSpeed = 400.0f;

	/// <summary>
    /// The forward speed (km/h) at which the blades are fully retracted
    /// Default: 580.0f
	/// </summary>
	public float BladesFullyRetractAtSpeed = 580.0f;

	// ---------------------

	[Space(5)]
	/// <summary>
    /// The blade angle to be assumed at maximum extension. (0 is perpendicular with the axis)
    /// Default: 80.0f
	/// </summary>
	public float BladesAngleAtMaxExt = 80.0f;

	/// <summary>
    /// The factor with which to multiply the blades RPM when blades are at maximum length extended.
    /// Default: 0.61f
	/// </summary>
	public float RPMCoefAtMaxBladesExt = 0.61f;
	

	// ---------------------

	private float ratioThrustAcc;
	private float ratioFwdToMaxExt;
	private float crtBladesExt;
	private float targetBladesExt;
	private float bladesMaxExtInv;
	private float wingsActualAoA;


    /// <summary>
    /// The normalized amount in range 0..1 the rotor blades are extended at the moment.
    /// Read-only.
    /// </summary>
	public float NormalizedCrtBladesExt { get; private set; }


	/// <summary>
	/// Other one-time initializations (speed conversions and thrust and blade extension ratios).
	/// </summary>
	public override void ExplicitInit() {
		
		// Guards against a second call repeating the km/h to m/s conversion on the public fields.
		if (initialized) return;

		// call inherited method
		base.ExplicitInit();

		// convert km/h to m/s
		BladesMaxExtUntilSpeed *= Useful.KMHtoMS;
		// Both speeds are stored in m/s from here on, so the inspector values are in km/h only
		// before init.
		BladesFullyRetractAtSpeed *= Useful.KMHtoMS;

		// ---
		ratioThrustAcc = MaxThrustAccFull / MaxThrustAcc;
		ratioFwdToMaxExt = BladesMaxExtTiltForward / BladesMaxExtension;
		// Falls back to 1 when the extension is zero, avoiding a division by zero in the
		// normalized extension.
		bladesMaxExtInv = BladesMaxExtension > 0.0f ? 1.0f / BladesMaxExtension : 1.0f;
	}

	public override void SetInitialVTOLElements(float normalizedState) {
		base.SetInitialVTOLElements(normalizedState);

		// Wings share the thrust axis, so wing lift direction follows the tilt.
		axisWings = axisThrust;
		float rotateWithAngle = NormalizedCrtThrustAng * ThrustHoverItemsAngle;
		for (int i = WingAxles.Length - 1; i >= 0 ; i--) {
			WingAxles[i].localEulerAngles = new Vector3(rotateWithAngle, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// Calculate general values like roll and pitch angles, velocity, and other.
	/// </summary>
	/// <param name="dt">The time (delta) passed since last update, as per MonoBehaviour.Update(), scaled.</param>
	override protected void CalculateGeneralValues(float dt) {
		// call inherited method
		base.CalculateGeneralValues(dt);

		CalculateBladesExt(dt);
	}


    /// <summary>
    /// Changes thrust angle for tilting wings configurations.
    /// </summary>
    /// <param name="dt"></param>
    /// <returns>False if there is no change to normalized crt thrust angle, true otherwise.</returns>
    override protected bool ChangeThrustAngle(float dt) {
		bool changedAngle = base.ChangeThrustAngle(dt);

		axisWings = axisThrust;

		// Wing transforms and the wings message are updated only when the base reports a change.
		if (changedAngle) {
			float rotateWithAngle = NormalizedCrtThrustAng * ThrustHoverItemsAngle;
			for (int i = WingAxles.Length - 1; i >= 0 ; i--) {
				WingAxles[i].localEulerAngles = new Vector3(rotateWithAngle, 0.0f, 0.0f);
			}
            base.SendMessage("OnWingsPositionChanged", SendMessageOptions.DontRequireReceiver);

            // Reversers are switched off once tilt passes -45 degrees, matching
            // ToggleReverserState.
            if (reverserState == 1 && crtThrustAngle < -45.0f) {
                reverserState = 0;
            }
		}

		return changedAngle;
	}


    /// <summary>
    /// Compute the lerp factors (normalized to 0..1) for both thrust direction,
    /// and force position lerping. Also interpolate the maximum engine powers.
	/// Usually it is avery simple lerping formula between 0 and a designed angle (for vector thrust).
	/// It is overriden in the case of a tilt wing physics to allow blades extension depending
	/// also on longitudinal input or speed.
    /// </summary>
	override protected void ComputeThrustLerpFactors() {

		// 0 at no tilt and 1 at BladesMaxExtFromTiltAng (-30 by default); InverseLerp clamps
		// beyond it.
		lerpThrustDir = Mathf.InverseLerp(0.0f, BladesMaxExtFromTiltAng, crtThrustAngle);

		// On the ground or in the viewer, nearly stopped and untilted, blades stay fully
		// retracted.
		if ((IsGrounded || ShowcasedInViewer) && ForwardSpeed < 2.0f && NormalizedCrtThrustAng < 0.01f) {
			lerpThrustFull = 0.0f;
			return;
		}

		// Speed factor is 1 below 400 km/h and 0 from 580 km/h; tilt or a wing axis Y above
		// 0.65..0.8 raises extension from the forward ratio toward full.
		lerpThrustFull = Mathf.InverseLerp(BladesFullyRetractAtSpeed, BladesMaxExtUntilSpeed, Velo) * 
							Mathf.Lerp(ratioFwdToMaxExt, 1.0f, Mathf.Max(lerpThrustDir, Mathf.InverseLerp(0.65f, 0.8f, axisWings.y)));
	}

	void CalculateBladesExt(float dt) {

		targetBladesExt = lerpThrustFull * BladesMaxExtension;
		if (crtBladesExt != targetBladesExt) {
			// Moves at most BladesExtSpeed x dt per frame, e.g. 0.9 m/s at 0.02 s gives 0.018 m,
			// then snaps when closer.
			if (Mathf.Abs(crtBladesExt - targetBladesExt) > BladesExtSpeed * dt) {
				crtBladesExt = Mathf.MoveTowards(crtBladesExt, targetBladesExt, BladesExtSpeed * dt);
			} else {
				crtBladesExt = targetBladesExt;
			}
			NormalizedCrtBladesExt = crtBladesExt * bladesMaxExtInv;
			base.SendMessage("OnBladesLengthChanged", NormalizedCrtBladesExt, SendMessageOptions.DontRequireReceiver);

			// BladesNegativeExt is indexed with the positive array's indices, so it needs at least
			// as many entries.
			for (int i = BladesPositiveExt.Length - 1; i >= 0 ; i--) {
				Useful.ChangeTransformLocalPos(BladesPositiveExt[i], Useful.ElemName.X, crtBladesExt);
				Useful.ChangeTransformLocalPos(BladesNegativeExt[i], Useful.ElemName.X, -crtBladesExt);
			}
		}
	}


	/// <summary>
	/// Compute effective AoA depending on thrust angle in addition to aircraft angle of attack
	/// to determine how much lift is available, based on the airfoil.
	/// </summary>
	override protected void CalculateAngleOfAttackAndDeflection() {

		// call inherited method
		base.CalculateAngleOfAttackAndDeflection();

		// add actual thrust effect on wings if AC has forward speed
		if (ForwardSpeed > 0.1f) {
			wingsActualAoA = AngleOfAttack - crtThrustAngle;
		} else { 
			// With no forward speed the wing AoA is set to 180, treated as fully stalled in drag
			// and lift.
			wingsActualAoA = 180.0f;
		}
	}


    /// <summary>
    /// Compute drag force for a TiltWing physics, with the factor for flight with wings tilted.
    /// </summary>
	override protected void CalculateDrag(float suplimentaryDragFactor = 0.0f) {

		// adjust drag depending on degree wings are tilted forward
		// positive - going from <0, 90>,      negative - going from <0, -90>
		suplimentaryDragFactor = WingsTiltedDragFactor * (wingsActualAoA >= 0.0f ? 
            Mathf.InverseLerp(AngleOfAttackOptimal, 90.0f, wingsActualAoA) 
            : Mathf.InverseLerp(-AngleOfAttackTakeOff, -60.0f, wingsActualAoA));

		base.CalculateDrag(suplimentaryDragFactor);
	}


	/// <summary>
    /// Compute the lift factor, as a function of angle of attack, flaps index and speed,
	/// potentially adjusted by forces acting on the aircraft at the moment.
	/// This method is delegated to provide additional adjustments when wings are tilted forward
	/// (to simulate more realistic lift loss during VTOL flight).
	/// </summary>
	/// <returns>
	/// The lift factor, a value usually between 0 and > 1 (in extreme angles of attack)
	/// </returns>
	override protected float CalculateLiftFactor() {

		// lerping value, used for the account of thrust vectoring 
		// thrustAcc is > 0, so lerper is > 0
		float lerper = Mathf.InverseLerp(ResponsiveAboveThrustAcc, MaxThrustAccFull, GetAdjustedThrustAcc());

		// speed used in the precomputed lift curve;  final value between ForwardSpeed and 2 * ForwardSpeed (thrust vectoring, not tilt wing physics)
		float liftForwSpeed = ForwardSpeed * (1.0f + lerper);
				
		// optimal flaps index for the current speed equivalent (augmented with thrust vectoring)
		FlapsIndex = ComputeOptimalFlaps(liftForwSpeed);

		// if no wing surfaces available
		if (wingsHealth == 0.0f) return 0.0f;

		// from maximum factor to return, ensure no loss of lift if AoA > AngleOfAttackStall
		float liftFactorMax = 1.0f;
		
		// angle of attack is influenced by both thrust angle and thrust vectoring, this is
		// the reason it is greater than what the real AoA is calculated as in CalculateAngleOfAttackAndDeflection()
		float angleOfAttackSigned = (wingsActualAoA + 1.5f * lerper * AngleOfAttackOptimal) / (1.0f + 1.5f * lerper);

		// max absolute angle of attack and add artificial lift loss
        if (angleOfAttackSigned > AngleOfAttackMax) {
            // Each degree past the maximum removes 20% lift, so 5 degrees over leaves none.
            liftFactorMax = Mathf.Clamp01(1.0f - (angleOfAttackSigned - AngleOfAttackMax) * 0.2f);
            angleOfAttackSigned = AngleOfAttackMax;
        } 

        return ComputeLiftFactorTotal(1.0f, angleOfAttackSigned, liftForwSpeed) * liftFactorMax * wingsHealth;
	}


	/// <summary>
    /// Gets the thrust acceleration increased with lerping factor due to tilting the wings, expressed in m/s^2.
    /// This method is also used by the thrust vectoring physics so it takes into account better the extreme situations
    /// to construct a more continuous line of thrust (in thrust vetoring physics case no dip in acceleration in the VTOL mode).
    /// </summary>
    /// <returns>
    /// The adjusted thrust acceleration set in the physics component, taking into comparison.
    /// </returns>
	override protected float GetAdjustedThrustAcc() {

		float dryAccCoef;
		if (lerpThrustFull > 0.01f) {
			// Near the ceiling thrust fades, from full 1000 m below MaxAltitude to zero 1000 m
			// above, weighted by blade extension.
			dryAccCoef = Mathf.InverseLerp(MaxAltitude + 1000.0f, MaxAltitude - 1000.0f, Altitude);
			dryAccCoef = 1.0f + lerpThrustFull * (dryAccCoef - 1.0f);
		} else {
			dryAccCoef = 1.0f;
		}

		// At full extension thrust scales by MaxThrustAccFull / MaxThrustAcc.
		return ThrustAcc * Mathf.Lerp(1.0f, ratioThrustAcc, lerpThrustFull) * dryAccCoef;
	}


    /// <summary>
    /// Updates control surfaces rotation angles to periodically approach neutral position,
    /// depending on input or situation (speed).
    /// Delegated. All inputs are saturated now.
    /// </summary>
    /// <param name="dt">The time (delta) passed since last update, as per MonoBehaviour.Update(), scaled.</param>
	override protected void UpdateControlSurfaces(float dt) {

		float crtThrustLerpNorm = NormalizedCrtThrustAng;

		// Below 10% tilt the conventional control surface handling applies unchanged.
		if (crtThrustLerpNorm < 0.1f) {
			base.UpdateControlSurfaces(dt);
			return;
		}

		float brakeRated = BrakeIntensity * SpoilerFactor;
		// Yaw authority doubles as speed drops from MaxSpeed toward take-off speed.
		float abYawRated = YawInput * 0.5f * (1.0f + Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed));

		float normalizedCtrlAngle = NormalizedThrustDeflAng;

		foreach (ControlSurface control in ControlSurfaces) {
			
			switch (control.Surface) {
                // NOT saturated values!!! You have to saturate inside, for more precise yaw
				
				case ControlSurface.TypeSurf.Aileron:
					// As tilt grows, ailerons blend from roll input to differential yaw.
					control.Rotate(dt, Mathf.Lerp(RollInput, -abYawRated, crtThrustLerpNorm));
					break;

				case ControlSurface.TypeSurf.Flaps:
					if (crtThrustLerpNorm < 0.25f) {
						// Flaps retract linearly as tilt grows from 10% to 25%.
						control.Rotate(dt, FlapsPosition * Mathf.InverseLerp(0.25f, 0.1f, crtThrustLerpNorm));
					} else if (crtThrustLerpNorm < VTOLModeNormalizedThrustAng) {
						control.Rotate(dt, 0.0f);
					} else {
                        control.Rotate(dt, Mathf.Clamp01(-normalizedCtrlAngle) * 0.9f);
					}
					break;

				case ControlSurface.TypeSurf.Rudder:
					control.Rotate(dt, abYawRated);
					break;

				case ControlSurface.TypeSurf.Elevator:
					control.Rotate(dt, PitchInput);   // already saturated
					break;

				case ControlSurface.TypeSurf.Spoiler:
					if (crtThrustLerpNorm < VTOLModeNormalizedThrustAng) {
						if (FwdAndBackSpeed > -0.1f) {
							control.Rotate(dt, brakeRated 
							               * Mathf.InverseLerp(VTOLModeNormalizedThrustAng, 0.25f, crtThrustLerpNorm));
						} else {
							control.Rotate(dt, 0.0f);
						}
					} else {
                        control.Rotate(dt, Mathf.Clamp01(normalizedCtrlAngle) * 0.9f);
					}
					break;

				case ControlSurface.TypeSurf.Reverser:
					// Reversers move at half rate.
					control.Rotate(dt * 0.5f, reverserState);
					break;

				case ControlSurface.TypeSurf.Ruddervator:
					control.Rotate(dt, Mathf.Clamp(PitchInput + abYawRated * Mathf.Sin(control.Angle), -1.0f, 1.0f));
					break;

				default:
					break;
			}
		}
	}


    /// <summary>
    /// Gets the blade angle that this wing physics wants the rotor blades to assume, taking also blade extension into account.
    /// </summary>
    /// <returns>The blade angle, in degrees.</returns>
	override protected float GetBladeAngle() {

		return Mathf.Lerp(BladeAngleForward, BladesAngleAtMaxExt, lerpThrustFull);
	}


    /// <summary>
    /// In tilt wing physics, the blades can extend maximum, so rpm will slow down.
    /// </summary>
	override protected float GetInterlinkedRPMCoef() {

		// RPM scales down to RPMCoefAtMaxBladesExt at full extension, e.g. 0.61.
		return Mathf.Lerp(1.0f, RPMCoefAtMaxBladesExt, NormalizedCrtBladesExt);
	}


	/// <summary>
	/// Try toggle the reverser state. Reversers can't be engaged while the engines are tilted beyond 45 degrees.
	/// </summary>
	/// <param name="canIssueWarning">If true, this method can display messages through WarningsDisplay, otherwise it doens't.</param>
	/// <returns>True if reverser state can be toggled, false otherwise.</returns>
	override public bool ToggleReverserState(bool canIssueWarning) {
        bool result = base.ToggleReverserState(canIssueWarning);

        if (!result) return false;

        // The base toggle is undone when engaging while tilted past -45 degrees.
        if (reverserState == 1 && crtThrustAngle < -45.0f) {
            reverserState = 0;
            if (canIssueWarning) SendWarningEventMessage(WarningsDisplay.WarnType.TiltEnginesNoReversers);
            return false;
        } else return true;
	}

}
