using UnityEngine;

/// <summary>
/// This class represents a cockpit PFD screen (usually a standard one).
/// It derives from ScreenCockpit.
/// It allows displaying speed, altitude and gyroscope
/// in different aircrafts.
/// </summary>
public class ScreenPFD : ScreenCockpit {

	[Space(5)]
	/// <summary>
	/// The UILabel Component that will display the speed numerical value.
	/// </summary>
	public UILabel SpeedLabel;
	/// <summary>
	/// The UILabel Component that will display the speed unit.
	/// </summary>
	public UILabel SpeedUnitLabel;
	/// <summary>
	/// The UILabel Component that will display the speed tape.
	/// </summary>
	public UILabel SpeedTape;
	/// <summary>
	/// The index of the middle text line in the speed tape.
	/// </summary>
	public int SpeedTapeTextMidLineIdx = 12;


	[Space(5)]
	/// <summary>
	/// The UILabel Component that will display the altitude numerical value.
	/// </summary>
	public UILabel AltLabel;
	/// <summary>
	/// The UILabel Component that will display the altitude unit.
	/// </summary>
	public UILabel AltUnitLabel;
	/// <summary>
	/// The UILabel Component that will display the altitude tape.
	/// </summary>
	public UILabel AltTape;
	/// <summary>
	/// The index of the middle text line in the altitude tape.
	/// </summary>
	public int AltTapeTextMidLineIdx = 12;

	[Space(5)]
	/// <summary>
	/// The UILabel Component that will display the distance to ground numerical value.
	/// </summary>
	public UILabel DistGndLabel;


	[Space(5)]
	/// <summary>
	/// The Transform of the gyro that will rotate on the scene.
	/// </summary>
	public Transform Gyro;
	/// <summary>
	/// The UILabel Component that will display the gyroscope tape.
	/// </summary>
	public UILabel GyroTape;
	/// <summary>
	/// The Transform of the ground that will displayed below the gyroscope.
	/// </summary>
	public Transform GyroGround;
	/// <summary>
	/// The index of the middle text line in the gyro tape.
	/// </summary>
	public int GyroTapeTextMidLineIdx = 5;
	/// <summary>
	/// The number of empty lines between a gyro value line and the horizon line.
	/// </summary>
	public int GyroSpaceEmptyLines = 1;


	[Space(5)]
	/// <summary>
	/// The widget behind the pitch angle value
	/// </summary>
	public UIWidget PitchAngIcon;
	/// <summary>
	/// The widget transform behind the flight path vector value
	/// </summary>
	public Transform VectorIcon;



	private AircraftPhysics aircraft;
    // ---------------------
	// SPEED TAPE VARIABLES
	
	private string specialCharTape;
	/// <summary>
	/// The speed tape value can scroll between bottom and top +- (maxIntervals * SpeedTapeValPerInterval)
	/// </summary>
	public float SpeedTapeMaxMoveIntervals = 6.0f;
    /// <summary>
    /// The number of units (km/h, lb/knots) between two consecutive divider lines
    /// </summary>
	public int SpeedTapeValPerInterval = 25;  // km/h per line dividers (after division if knots or km/h)
    /// <summary>
    /// Maximum km/h to scroll the speed tape Transform until it needs reset
    /// </summary>
	private float maxValSpeedTape;
    /// <summary>
    /// A factor used for scaling up the value as read from the listener to the corresponding tape point position.
    /// The position on the speed tape also depends on the transform scale of the tape, which
    /// is taken into account here too.
    /// </summary>
	private float factorSpeedTape;
    /// <summary>
    /// Holds the value of SpeedConversionFactor when last updated speed unit in scene.
    /// </summary>
    private float prevSpeedConversionFactor;


	// ---------------------
	// ALTITIUDE TAPE VARIABLES
	

	/// <summary>
	/// The altitude tape value can scroll between bottom and top +- (maxIntervals * AltTapeValPerInterval)
	/// </summary>
	public float AltTapeMaxMoveIntervals = 6.0f;
	/// <summary>
	/// The number of units (meters, feet) between two consecutive divider lines
	/// </summary>
	public int AltTapeValPerInterval = 50;  // meters per line dividers (after division if knots or km/h) 
	/// <summary>
	/// Maximum km/h to scroll the altitude tape Transform until it needs reset
	/// </summary>
	private float maxValAltTape;
	/// <summary>
	/// A factor used for scaling up the value as read from the listener to the 
	/// corresponding tape point position.
	/// The position on the altitude tape also depends on the transform scale of the tape, which
	/// is taken into account here too.
	/// </summary>
	private float factorAltTape;
    /// <summary>
    /// Holds the value of AltitudeConversionFactor when last updated speed unit in scene.
    /// </summary>
    private float prevAltConversionFactor;


	// ---------------------
	// GYRO TAPE VARIABLES
	

	/// <summary>
	/// The gyro tape value can scroll between left and right +- (maxIntervals * GyroTapeValPerInterval)
	/// </summary>
	public float GyroTapeMaxMoveIntervals = 3.0f;
    /// <summary>
    /// The number of degrees between two consecutive divider lines
    /// </summary>
	public int GyroTapeValPerInterval = 5;  // degrees per line dividers
	/// <summary>
	/// Maximum degrees to scroll the heading tape Transform until it needs reset
	/// </summary>
	private float maxValGyroTape;
	/// <summary>
	/// A factor used for scaling up the value as read from the listener to the corresponding 
	/// tape point position.
	/// The position on the gyro tape also depends on the transform scale of the tape, which
	/// is taken into account here too.
	/// </summary>
	private float factorGyroTape;

    /// <summary>
    /// A variable used to control the maximum height of the ground plane (below the horizon)
    /// to be displayed on the horizon display
    /// </summary>
	private float maxDispGyroGround;

	// ---------------

    // char sequences for the gyro tape
	private string charSequenceGyroTapePlus;
	private string charSequenceGyroTapeMinus;
	private string charSequenceGyroHorizon;



	/// <summary>
	/// Inherited from ScreenCockpit and called by the main physics SFPLight.
	/// Here we cache reference to the referenced physics
	/// and do any initialization particular to this class.
	/// </summary>
	public override void ExplicitInit(PhysSystem physSystem) {
		// call inherited method
		base.ExplicitInit(physSystem);

		aircraft = physSystem as AircraftPhysics;


		// The first character of the altitude tape text in the scene is reused as the fill glyph
		// for all gyro tape lines, so that label must not start empty.
		specialCharTape = AltTape.text[0].ToString();

		// speed
		maxValSpeedTape = (float)SpeedTapeValPerInterval * SpeedTapeMaxMoveIntervals;
		// Maps the remainder within one cycle to a tape offset; depends on the tape's local Y
		// scale at init, so later rescaling is not picked up.
		factorSpeedTape = (SpeedTape.transform.localScale.y * SpeedTapeMaxMoveIntervals - 1.0f) / maxValSpeedTape;

		// altitude
		maxValAltTape = (float)AltTapeValPerInterval * AltTapeMaxMoveIntervals;
		factorAltTape = (AltTape.transform.localScale.y * AltTapeMaxMoveIntervals - 1.0f) / maxValAltTape;


		// gyro
		maxValGyroTape = (float)GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		// The gyro tape has GyroSpaceEmptyLines blank lines after each value, so each interval
		// spans (GyroSpaceEmptyLines + 1) text lines.
		factorGyroTape = (GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals * (GyroSpaceEmptyLines + 1) - 1.0f) / maxValGyroTape;
		// The ground plane may move at most half its height, keeping its edge inside the horizon
		// display.
		maxDispGyroGround = GyroGround.localScale.y * 0.5f;

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append("      ");
		sb.Append(specialCharTape);
		charSequenceGyroTapePlus = sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append("--");
		sb.Append("      ");
		sb.Append("--");
		charSequenceGyroTapeMinus = sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);

		charSequenceGyroHorizon = sb.ToString();
	}


    /// <summary>
    /// Called once per frame
    /// </summary>
    void Update() {
		UpdateSpeedDisplay();
		UpdateAltDisplay();
		UpdateGyroDisplay();
        UpdateHeadingDisplay();
        // Raises the depth by one per frame until it reaches 1, so the icon ends in front of the
        // horizon.
        if (PitchAngIcon.depth < 1) PitchAngIcon.depth++;   // render the pitch icon in front of the horizon
    }

	/// <summary>
	/// Updates and displays the correct speed values
	/// </summary>
	private void UpdateSpeedDisplay() {
		// get current speed conversion factor;   i.e. 3.6
		float speedConversionFactor = Useful.GetSpeedConversion();

		// e.g. speed in meters: 320.7  -> display 1155.2    320.7 * 3.6
		float speedVal = aircraft.FwdAndBackSpeed * speedConversionFactor;
				
		// The label shows the signed value, including negative speed when moving backwards; only
		// the tape is clamped to zero.
		SpeedLabel.text = speedVal.ToString("F0");
		speedVal = Mathf.Max(0.0f, speedVal);   // at least 0

		// e.g. speed displayed is: 1155.2 , actually between 1133.333 and 1166.666 for SpeedTapeValPerInterval = 25
		float restVal = speedVal % maxValSpeedTape;  // = 1155.2 % 50 = 5.2;

		//  tape transform value: to smooth-move the speed tape (mark of the tape will fade into new value)
		float interpSpeed = restVal * factorSpeedTape;   // = 5.2 * 11 = 57.2  local offset value on tape
		Useful.ChangeTransformLocalPos(SpeedTape.transform, Useful.ElemName.Y, -interpSpeed);
		

		sb.Remove(0, sb.Length);
		
		bool displayValue = true;    // parity for displaying
		// With maxValSpeedTape 150 (25 x 6) and speed 1155.2, restVal is 105.2 and grossSpeed
		// 1050.
		int grossSpeed = (int)(speedVal - restVal);     // gross = 1155.2 - 5.2 = 1150

		// The tape has twice the middle index in lines, the middle index lines above the current
		// value and the rest below.
		int txtLineTimes = (SpeedTapeTextMidLineIdx << 1); // *2

		for (int i = 0; i < txtLineTimes; i++) {
			int speedValInTape = grossSpeed + (SpeedTapeTextMidLineIdx - i) * SpeedTapeValPerInterval;
			// Blank lines still flip the parity so value and divider lines stay aligned with
			// positions above zero.
			if (speedValInTape < 0) {   // no negative speed displayed
				sb.AppendLine();
				displayValue = !displayValue;
				continue;
			}
			// Only every second line carries a number; the others hold just a divider.
			if (displayValue) sb.Append(speedValInTape);
			sb.AppendLine("-");
			displayValue = !displayValue;
		}
		SpeedTape.text = sb.ToString();

		// Unit text is rewritten only when the conversion factor changes, avoiding a label update
		// each frame.
		if (prevSpeedConversionFactor != speedConversionFactor) {
			prevSpeedConversionFactor = speedConversionFactor;
			SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
		}

	}

	/// <summary>
	/// Updates and displays the correct altitude values
	/// </summary>
	private void UpdateAltDisplay() {
		// get current altitude conversion factor
		float altitudeConversionFactor = Useful.GetAltitudeConversion();

		// e.g. altitude in meters converted to the displayed unit
        float altVal = aircraft.Altitude * altitudeConversionFactor;
				
		AltLabel.text = altVal.ToString("F0");
		altVal = Mathf.Max(0.0f, altVal);   // at least 0

		float restVal = altVal % maxValAltTape;

		//  tape transform value: to smooth-move the altitude tape (mark of the tape will fade into new value)
		float interpAlt = restVal * factorAltTape;   // local offset value on tape
		Useful.ChangeTransformLocalPos(AltTape.transform, Useful.ElemName.Y, -interpAlt);
		

		sb.Remove(0, sb.Length);
		
		bool displayValue = true;    // parity for displaying
		int grossSpeed = (int)(altVal - restVal);

		int txtLineTimes = (AltTapeTextMidLineIdx << 1); // *2

		for (int i = 0; i < txtLineTimes; i++) {
			int altValInTape = grossSpeed + (AltTapeTextMidLineIdx - i) * AltTapeValPerInterval;
			if (altValInTape < 0) {   // no negative alt displayed
				sb.AppendLine();
				displayValue = !displayValue;
				continue;
			}
            if (displayValue) {
                sb.Append("-");
                sb.AppendLine(altValInTape.ToString());
            } else {
                sb.AppendLine("--");
            }
			displayValue = !displayValue;
		}
		AltTape.text = sb.ToString();

		if (prevAltConversionFactor != altitudeConversionFactor) {
			prevAltConversionFactor = altitudeConversionFactor;
			AltUnitLabel.text = Useful.GetAltitudeUnitString();
		}


        // update distance to ground
		if (aircraft.GroundDist < 1500.5f) {
			DistGndLabel.text = (Mathf.Max(0.0f, aircraft.GroundDist) * altitudeConversionFactor).ToString("F0");
		} else if (DistGndLabel.text.Length > 0) {
			DistGndLabel.text = string.Empty;
		}

	}

    /// <summary>
    /// Updates and displays the correct gyroscope values and movememnt.
    /// </summary>
    private void UpdateGyroDisplay() {
        // convert to degrees
        float crtPitchAng = -aircraft.PitchAngle * Mathf.Rad2Deg;
        float crtRollAng = aircraft.RollAngle * Mathf.Rad2Deg;

		float sign = Mathf.Sign(crtPitchAng);                     // e.g. -1
		// Remainder taken on the absolute value and signed back, so negative pitch wraps
		// symmetrically, e.g. -17 % 15 gives -2.
		float pitch = sign * (sign * crtPitchAng % maxValGyroTape);    // e.g. -2
        float pitchIntrpFactor = pitch * factorGyroTape;

        // up and down the gyro tape
		Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -pitchIntrpFactor);

		//  gradually display the values of the tape
		sb.Remove(0, sb.Length);

		int grossPitch = (int)(crtPitchAng - pitch);
		int txtLineTimes = (GyroTapeTextMidLineIdx << 1); // *2

		for (int i = 0; i < txtLineTimes; i++) {
			AppendGyroTextLine(grossPitch + (GyroTapeTextMidLineIdx - i) * GyroTapeValPerInterval);
		}
		// the last value in the visible gyro tape
		AppendGyroTextLine(grossPitch + -GyroTapeTextMidLineIdx * GyroTapeValPerInterval, true);

		GyroTape.text = sb.ToString();

        // path vector icon movement
        pitch = aircraft.AngleDeflection * factorGyroTape;
        pitchIntrpFactor = -aircraft.AngleOfAttack * factorGyroTape;
        Useful.ChangeTransformLocalPos(VectorIcon, Useful.ElemName.XY, pitch, pitchIntrpFactor);

        // roll the gyro
        Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, crtRollAng);

        
        // Ground plane follows pitch but is clamped so it never leaves the display.
        pitchIntrpFactor = -crtPitchAng * factorGyroTape;
        Useful.ChangeTransformLocalPos(GyroGround, Useful.ElemName.Y, 
            Mathf.Clamp(pitchIntrpFactor, -maxDispGyroGround, maxDispGyroGround));

        // pitch angle value, horizontal position
        Useful.ChangeTransformLocalEulers(PitchAngIcon.transform.parent, Useful.ElemName.Z, -crtRollAng);

    }

	private void AppendGyroTextLine(int iVal, bool lastOne = false) {
		string s;
		if (iVal != 0) {
			int iValSign = Useful.Sign(iVal);
			int iValAbs = iVal * iValSign;
			// Values beyond 90 fold back, e.g. 100 is shown as 80, as pitch past vertical reads
			// decreasing.
			if (iValAbs > 90) {
				iValAbs = 180 - iValAbs;
				iVal = iValSign * iValAbs;
			}
			s = iValAbs.ToString();
			sb.Append(s);
			// Negative and zero-sign values use the dashed sequence, positive ones the fill glyph
			// sequence.
			sb.Append(iValSign <= 0 ? charSequenceGyroTapeMinus : charSequenceGyroTapePlus);
		} else {
			// Zero pitch is drawn as the full horizon line instead of a number.
			s = charSequenceGyroHorizon;
		}
		
		
		if (!lastOne) {
			sb.AppendLine(s);
			if (GyroSpaceEmptyLines > 0) {
				for (int j = GyroSpaceEmptyLines; j > 0; j--) {
					sb.AppendLine();
				}
			}
		} else {
			sb.Append(s);
		}
	}


    /// <summary>
    /// Updates and displays the correct heading values on the Heading tape.
    /// Overridden in derived classes.
    /// </summary>
    protected virtual void UpdateHeadingDisplay() { }

}
