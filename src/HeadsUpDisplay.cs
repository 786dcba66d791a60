/*
 * Refreshes a head-up display every frame from an AircraftPhysics source. That source is taken
 * from the same object when IsAircraftComponent is set, or passed to LinkToAircraft. Start runs
 * once, whether Unity or SetGyroParams calls it first, and caches tape scaling factors and builds
 * the gyro text pieces in the shared StringBuilder. Update then redraws, in order, the speed and
 * altitude tapes with their bars and labels, the pitch ladder and bank indicators, the compass
 * with landing path and wind, and the G readout. Each tape is rebuilt as text around the multiple
 * of its range just below the value and shifted by the remainder.
 */
using System.Text;
using UnityEngine;


public class HeadsUpDisplay : MonoBehaviour
{
	public		bool		IsAircraftComponent = true;

	[Space(5)]
	public		GameObject	HUDContainer;

	[Space(5)]
	public		UILabel		SpeedLabel;
	public		UILabel		SpeedUnitLabel;
	public		UILabel		SpeedTape;
	public		float		SpeedTapeMaxMoveIntervals = 6; //+1 for edges only
	public		int			SpeedTapeValPerInterval = 25;
	public		int			SpeedTapeTextMidLineIdx = 12;

	[Space(5)]
	public		UILabel		AltLabel;
	public		UILabel		AltUnitLabel;
	public		UILabel		AltTape;
	public		float		AltTapeMaxMoveIntervals = 6; //+1 for edges only
	public		int			AltTapeValPerInterval = 50;
	public		int			AltTapeTextMidLineIdx = 12;

	public		UISprite	AltTrendVector;
	public		float		AltTrendRegularHeightInv = 0.01f;
	public		float		AltTrendLimitHeight = 75;

	[Space(5)]
	public		GameObject	DistGndItem;
	public		UILabel		DistGndLabel;

	[Space(5)]
	public		UILabel		GyroTape;
	public		UILabel		GyroFivePlus;
	public		UILabel		GyroFiveMinus;
	public		float		GyroTapeMaxMoveIntervals = 3; //+1 for edges only
	public		int			GyroTapeValPerInterval = 5;
	public		int			GyroTapeTextMidLineIdx = 5;
	public		int			GyroSpaceEmptyLines = 1;

	[Space(5)]
	public		Transform	PitchAngIcon;
	public		Transform	VectorIcon;

	[Space(5)]
	public		Transform	BankAngleIcon;
	public		Transform	BankAngleRuler;
	public		Transform	StallSpeedBar;
	public		Transform	TakeOffSpeedBar;
	public		Transform	CriticalSpeedBar;
	public		Transform	WantedSpeedBox;

	public		UILabel		GFactor;

	[Space(5)]
	public		UIPanel		CompassPanel;
	public		Transform	Compass;
	public		Transform	PathContainer;
	public		Transform	PathAlignment;
	public		Transform	PathDeviation;

	public		float		PathDevPointsPerDeg = 1;
	public		float		MaxPathDevPoints = 20;

	public		Transform	WindContainer;
	public		UISprite	WindVectors;

	public		float		WindVectorsBaseY = -38;
	public		float		WindVectorsRegularLenInv = 1.0f/30.0f;
	public		float		WindVectorsMaxLen = 24;

	private AircraftPhysics aircraft;

	private string			specialCharTape;
	private StringBuilder	sb;

	private float			maxValSpeedTape;
	private	float			factorSpeedTape;
	private float			prevSpeedConversionFactor;

	private float			maxValAltTape;
	private	float			factorAltTape;
	private float			prevAltConversionFactor;
	private float			defaultAltTextScaleX;
	private float			smallerAltTextScaleX;

	private float			maxValGyroTape;
	private	float			factorGyroTape;
	private string			charSequenceGyroTapePlus;
	private string			charSequenceGyroTapeMinus;
	private string			charSequenceGyroHorizon;

	private float			defaultClippingHeight;

	private	bool			isStarted;


	private void Start()
	{
		if (isStarted)
			return;
		isStarted = true;

		// The tape glyph is the first character of the altitude tape's scene text and is reused by
		// every tape.
		specialCharTape = AltTape.text[0].ToString();
		sb = new StringBuilder(256);

		maxValSpeedTape = SpeedTapeValPerInterval * SpeedTapeMaxMoveIntervals;
		// Converts a tape value to local units: 25 per interval over 6 intervals is a range of
		// 150, and a vertical scale of 20 would give (20*6-1)/150, about 0.79 per unit.
		factorSpeedTape = (SpeedTape.transform.localScale.y * SpeedTapeMaxMoveIntervals - 1) / maxValSpeedTape;

		maxValAltTape = AltTapeValPerInterval * AltTapeMaxMoveIntervals;
		factorAltTape = (AltTape.transform.localScale.y * AltTapeMaxMoveIntervals - 1) / maxValAltTape;
		defaultAltTextScaleX = AltLabel.transform.localScale.x;
		// Readouts of five or more characters use this narrower horizontal scale; see
		// UpdateAltDisplay.
		smallerAltTextScaleX = defaultAltTextScaleX - 1;

		// Plus piece is space, glyph, five spaces, glyph, space; the minus piece below uses "- -"
		// for the glyph, and the horizon is ten glyphs.
		sb.Append(" ");
		sb.Append(specialCharTape);
		sb.Append("     ");
		sb.Append(specialCharTape);
		sb.Append(" ");
		charSequenceGyroTapePlus = sb.ToString();
		sb.Remove(0, sb.Length);

		sb.Append(" ");
		sb.Append("- -");
		sb.Append("     ");
		sb.Append("- -");
		sb.Append(" ");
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
		sb.Remove(0, sb.Length);

		sb.Append(5);
		sb.Append(charSequenceGyroTapePlus);
		sb.Append(5);
		GyroFivePlus.text = sb.ToString();
		sb.Remove(0, sb.Length);

		sb.Append(5);
		sb.Append(charSequenceGyroTapeMinus);
		sb.Append(5);
		GyroFiveMinus.text = sb.ToString();

		// Must be captured before SetGyroParams, which scales the clip height from it.
		defaultClippingHeight = CompassPanel.clipRange.w;

		SetGyroParams(GyroTapeMaxMoveIntervals, GyroTapeValPerInterval, GyroTapeTextMidLineIdx);

		if (IsAircraftComponent)
			aircraft = GetComponent<AircraftPhysics>();
	}

	public void LinkToAircraft(AircraftPhysics aircraft)
	{
		this.aircraft = aircraft;

		// Any nonzero conversion factor differs from 0, so the next frame rescales the speed bars
		// and refreshes both unit labels.
		prevSpeedConversionFactor = 0; //force odjustment
		prevAltConversionFactor = 0; //force odjustment
	}

	public void SetGyroParams(
		float gyroTapeMaxMoveIntervals, int gyroTapeValPerInterval, int gyroTapeTextMidLineIdx,
		float compassClipFactor = 1)
	{
		Start();

		GyroTapeMaxMoveIntervals = gyroTapeMaxMoveIntervals;
		GyroTapeValPerInterval = gyroTapeValPerInterval;
		GyroTapeTextMidLineIdx = gyroTapeTextMidLineIdx;

		maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		// Each ladder value row is followed by GyroSpaceEmptyLines blank rows, so one interval
		// spans that many plus one text lines; 5 per interval over 3 intervals is a 15-degree
		// range.
		factorGyroTape = (GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals * (GyroSpaceEmptyLines + 1) - 1) / maxValGyroTape;

		// At an interval of 5 the ladder already has rungs at plus and minus 5, so the separate
		// labels are hidden.
		var fivePlusMinusEnabled = (GyroTapeValPerInterval != 5);
		GyroFiveMinus.enabled = fivePlusMinusEnabled;
		GyroFivePlus.enabled = fivePlusMinusEnabled;

		var clipRange = CompassPanel.clipRange;
		// Scales from the stored default, so a factor of 1 restores the original height instead of
		// compounding.
		clipRange.w = defaultClippingHeight * compassClipFactor;
		CompassPanel.clipRange = clipRange;
	}
	
	private void Update()
	{
		// Nothing is redrawn while the HUD is hidden or before an aircraft is linked.
		if (!HUDContainer.activeInHierarchy || aircraft == null)
			return;

		UpdateSpeedDisplay();

		UpdateAltDisplay();

		UpdateGyroDisplay();

		UpdateCompassDisplay();

		UpdateMiscDisplay();
	}

	private void UpdateSpeedDisplay()
	{
		float speedConversion = Useful.GetSpeedConversion();
		
		float actualSpeed = aircraft.FwdAndBackSpeed * speedConversion;
		// The readout keeps its sign; only the tape below is clamped at zero.
		SpeedLabel.text = actualSpeed.ToString("F0");

		actualSpeed = Mathf.Max(0, actualSpeed);
		
		// With range 150, speed 187 gives remainder 37 and base 150; the tape shifts down by 37
		// times the factor and its text is rebuilt around 150.
		float reducedSpeed = actualSpeed % maxValSpeedTape;
		float displacement = reducedSpeed * factorSpeedTape;
		Useful.ChangeTransformLocalPos(SpeedTape.transform, Useful.ElemName.Y, -displacement);

		sb.Remove(0, sb.Length);

		bool eachOther = true;
		int tapeVal = (int)(actualSpeed - reducedSpeed);
		// Rows run from base + mid*interval down to base - (mid-1)*interval, 450 to -125 with the
		// defaults and base 150. Negative rows stay blank and only every other row carries a
		// number.
		for (int i = 0, count = SpeedTapeTextMidLineIdx * 2; i < count; i++)
		{
			var lineVal = tapeVal + (SpeedTapeTextMidLineIdx - i) * SpeedTapeValPerInterval;
			if (lineVal >= 0)
			{
				if (eachOther)
				{
					sb.Append(lineVal);
					sb.Append(" ");
				}
				sb.AppendLine(specialCharTape);
			}
			else
			{
				sb.AppendLine();
			}

			eachOther = !eachOther;
		}

		SpeedTape.text = sb.ToString();

		float stallBarPos = aircraft.StallSpeed * speedConversion;
		float takeOffBarPos = aircraft.TakeOffSpeed * speedConversion;
		float criticalBarPos = aircraft.CriticalSpeed * speedConversion;

		// Bar lengths and the unit text depend only on the conversion factor, so they are redone
		// only when it changes, while the positions below update every frame.
		if (prevSpeedConversionFactor != speedConversion)
		{
			Useful.ChangeTransformLocalScale(StallSpeedBar, Useful.ElemName.Y, stallBarPos * factorSpeedTape);
			// The take-off bar spans from stall to take-off speed, one unit longer.
			Useful.ChangeTransformLocalScale(TakeOffSpeedBar, Useful.ElemName.Y, (takeOffBarPos - stallBarPos) * factorSpeedTape + 1);
			Useful.ChangeTransformLocalScale(CriticalSpeedBar, Useful.ElemName.Y, maxValSpeedTape * 4 * factorSpeedTape);

			prevSpeedConversionFactor = speedConversion;

			SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None); //adapted to the unit system
		}

		// Each bar sits at its speed minus the current speed, so it scrolls with the tape.
		Useful.ChangeTransformLocalPos(StallSpeedBar, Useful.ElemName.Y, (stallBarPos - actualSpeed) * factorSpeedTape);
		Useful.ChangeTransformLocalPos(TakeOffSpeedBar, Useful.ElemName.Y, (takeOffBarPos - actualSpeed) * factorSpeedTape);
		Useful.ChangeTransformLocalPos(CriticalSpeedBar, Useful.ElemName.Y, (criticalBarPos - actualSpeed) * factorSpeedTape);

		var targetSpeed = aircraft.TargetSpeed;
		// A negative target speed means none and hides the box.
		if (targetSpeed >= 0)
		{
			targetSpeed *= speedConversion;
			Useful.ChangeTransformLocalPos(WantedSpeedBox, Useful.ElemName.Y, (targetSpeed - actualSpeed) * factorSpeedTape);
			WantedSpeedBox.gameObject.SetActive(true);
		}
		else
		{
			WantedSpeedBox.gameObject.SetActive(false);
		}
	}

	private void UpdateAltDisplay()
	{
		float altConversion = Useful.GetAltitudeConversion();

		float actualAlt = aircraft.Altitude * altConversion;
		string s = actualAlt.ToString("F0");
		// Readouts such as 12000 or -1500 get the narrower scale; the scale is compared first so
		// it is only written on a change.
		if (s.Length < 5)
		{
			var v = AltLabel.transform.localScale;
			if (v.x < defaultAltTextScaleX)
				Useful.ChangeTransformLocalScale(AltLabel.transform, Useful.ElemName.X, defaultAltTextScaleX);
		}
		else
		{
			var v = AltLabel.transform.localScale;
			if (v.x > smallerAltTextScaleX)
				Useful.ChangeTransformLocalScale(AltLabel.transform, Useful.ElemName.X, smallerAltTextScaleX);
		}
		AltLabel.text = s;

		actualAlt = Mathf.Max(0, actualAlt);
		
		float reducedAlt = actualAlt % maxValAltTape;
		float displacement = reducedAlt * factorAltTape;
		Useful.ChangeTransformLocalPos(AltTape.transform, Useful.ElemName.Y, -displacement);
		
		sb.Remove(0, sb.Length);

		bool eachOther = true;
		int tapeVal = (int)(actualAlt - reducedAlt);
		// Same row layout as the speed tape, but numbers follow the glyph and unnumbered rows show
		// "--".
		for (int i = 0, count = AltTapeTextMidLineIdx * 2; i < count; i++)
		{
			var lineVal = tapeVal + (AltTapeTextMidLineIdx - i) * AltTapeValPerInterval;
			if (lineVal >= 0)
			{
				if (eachOther)
				{
					sb.Append(specialCharTape);
					sb.AppendLine(lineVal.ToString());
				}
				else
				{
					sb.AppendLine("--");
				}
			}
			else
			{
				sb.AppendLine();
			}

			eachOther = !eachOther;
		}

		AltTape.text = sb.ToString();

		if (prevAltConversionFactor != altConversion)
		{
			prevAltConversionFactor = altConversion;

			AltUnitLabel.text = Useful.GetAltitudeUnitString(); //adapted to the unit system
		}
		
		// The threshold is compared before unit conversion; negative distances display as 0.
		if (aircraft.GroundDist < 1500.5f)
		{
			if (!DistGndItem.activeSelf)
				DistGndItem.SetActive(true);
			DistGndLabel.text = (Mathf.Max(0, aircraft.GroundDist) * altConversion).ToString("F0");
		}
		else if (DistGndItem.activeSelf)
		{
			DistGndItem.SetActive(false);
		}

		var vertSpeed = aircraft.Velocity.y;
		var vertSpeedSign = Mathf.Sign(vertSpeed);
		// Uses the raw vertical velocity: its magnitude times six altitude-tape units, capped at
		// AltTrendLimitHeight. The sprite moves up or down by that and turns 180 degrees when
		// descending; Mathf.Sign(0) is 1, so level flight counts as climbing.
		float trendHeight = Mathf.Min(vertSpeed * vertSpeedSign * factorAltTape * 6, AltTrendLimitHeight);
		Useful.ChangeTransformLocalPos(AltTrendVector.transform, Useful.ElemName.Y, vertSpeedSign * trendHeight);
		Useful.ChangeTransformLocalEulers(AltTrendVector.transform, Useful.ElemName.Z, vertSpeedSign >= 0 ? 0 : 180);
		// With the defaults the fill reaches 0.75 at the 75-unit cap.
		AltTrendVector.fillAmount = trendHeight * AltTrendRegularHeightInv;
	}
	
	private void UpdateGyroDisplay()
	{
		const float Rad2Deg = 180.0f / Mathf.PI;

		// Pitch is negated and converted from radians to degrees for the ladder.
		float actualPitchAngle = -aircraft.PitchAngle * Rad2Deg;
		float bankAngle = aircraft.RollAngle * Rad2Deg;

		float signPitch = Mathf.Sign(actualPitchAngle);
		// The remainder keeps the pitch's sign: -22 degrees with range 15 gives -7, a base of -15
		// and a shift of -7 times the factor.
		float reducedPitch = signPitch * (signPitch * actualPitchAngle % maxValGyroTape);
		float displacement = reducedPitch * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -displacement);

		sb.Remove(0, sb.Length);

		int tapeVal = (int)(actualPitchAngle - reducedPitch);
		// Writes 2*mid+1 rows from base + mid*interval down to base - mid*interval, the last
		// without a trailing newline; the defaults with base -15 give 10 down to -40.
		for (int i = 0, count = GyroTapeTextMidLineIdx * 2; i < count; i++)
			AppendGyroTextLine(tapeVal + (GyroTapeTextMidLineIdx - i) * GyroTapeValPerInterval);
		AppendGyroTextLine(tapeVal + -GyroTapeTextMidLineIdx * GyroTapeValPerInterval, true);

		GyroTape.text = sb.ToString();
		
		if (aircraft.IsVectorVisible)
		{
			VectorIcon.gameObject.SetActive(true);
			// Scaled by the ladder factor so the vector lines up with the pitch rungs.
			Useful.ChangeTransformLocalPos(VectorIcon, Useful.ElemName.XY, aircraft.AngleDeflection * factorGyroTape, -aircraft.AngleOfAttack * factorGyroTape);
		}
		else
		{
			VectorIcon.gameObject.SetActive(false);
		}

		// The tape and bank icon roll with the aircraft while the ruler and pitch icon stay level.
		// When a non-aircraft HUD's follow camera pivot is horizontal, the tape stays level and
		// the ruler and pitch icon counter-roll.
		if (IsAircraftComponent || !Useful.UseFollowCams.IsCrtPivotHorizontal)
		{
			Useful.ChangeTransformLocalEulers(GyroTape.transform.parent, Useful.ElemName.Z, bankAngle);
			Useful.ChangeTransformLocalEulers(BankAngleIcon, Useful.ElemName.Z, bankAngle);
			Useful.ChangeTransformLocalEulers(BankAngleRuler, Useful.ElemName.Z, 0);
			Useful.ChangeTransformLocalEulers(PitchAngIcon.parent, Useful.ElemName.Z, 0);
		}
		else
		{
			Useful.ChangeTransformLocalEulers(GyroTape.transform.parent, Useful.ElemName.Z, 0);
			Useful.ChangeTransformLocalEulers(BankAngleIcon, Useful.ElemName.Z, 0);
			Useful.ChangeTransformLocalEulers(BankAngleRuler, Useful.ElemName.Z, -bankAngle);
			Useful.ChangeTransformLocalEulers(PitchAngIcon.parent, Useful.ElemName.Z, -bankAngle);
		}

		if (GyroTapeValPerInterval != 5)
		{
			// Placed at pitch 5 and -5 relative to the current pitch, in ladder units.
			Useful.ChangeTransformLocalPos(GyroFivePlus.transform, Useful.ElemName.Y, -(actualPitchAngle - 5) * factorGyroTape);
			Useful.ChangeTransformLocalPos(GyroFiveMinus.transform, Useful.ElemName.Y, -(actualPitchAngle + 5) * factorGyroTape);
		}
	}

	/// <summary>
	/// Writes one ladder row: 0 becomes the horizon glyphs. Any other value becomes its absolute
	/// value, the piece for its sign, then the value again, so -10 gives "10", minus piece, "10".
	/// </summary>
	private void AppendGyroTextLine(int iVal, bool lastOne = false)
	{
		string sVal;
		if (iVal != 0)
		{
			var sign = Useful.Sign(iVal);
			var absVal = iVal * sign;
			// Values beyond 90 fold back, so 100 reads 80 with the plus piece.
			if (absVal > 90)
			{
				absVal = 180 - absVal;
				iVal = (int)(sign * absVal);
			}
			sVal = absVal.ToString();

			sb.Append(sVal);
			sb.Append(sign <= 0 ? charSequenceGyroTapeMinus : charSequenceGyroTapePlus);
		}
		else
		{
			sVal = charSequenceGyroHorizon;
		}

		// Blank spacer rows follow every row but the last, matching the factor set in
		// SetGyroParams.
		if (!lastOne)
		{
			sb.AppendLine(sVal);
			if (GyroSpaceEmptyLines > 0)
			{
				for (int i = GyroSpaceEmptyLines; i > 0; i--)
					sb.AppendLine();
			}
		}
		else
		{
			sb.Append(sVal);
		}
	}
	
	private void UpdateCompassDisplay()
	{
		Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, aircraft.Heading);

		// display direction to the next checkpoint
		Checkpoint cp = Useful.UseCrtMission.FirstCrtCheckpoint;
		// Path and deviation are shown only for a current landing checkpoint usable by aircraft.
		if (cp != null && cp.TypeCheckpoint == Checkpoint.CheckType.Landing && cp.IsUsableBy(PhysTypeSystem.Aircraft))
		{
			PathContainer.gameObject.SetActive(true);
			
			var compassVector = Useful.GetPlanarVector(cp.transform.forward);
			var acftVector = Useful.GetPlanarVector(aircraft.Forward);
			var angle = Vector3.Angle(acftVector, compassVector);

			var exclusionAngle = 0.1f;
			// Vector3.Angle gives 0 to 180 degrees; the sign comes from the cross product's y and
			// is forced positive within 0.1 degree of 0 or 180.
			float sign = angle > exclusionAngle && angle < 180 - exclusionAngle ? 
				Mathf.Sign(Vector3.Cross(compassVector, acftVector).y) : //cross product for sign positive or negative
				1; //keep positive for exception angles as the axis is ill-defined

			Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angle * sign);

			// display deviation from path
			acftVector = Useful.GetPlanarVector(cp.transform.position - aircraft.Position);
			angle = Vector3.Angle(acftVector, compassVector);
			// Past 90 degrees the direction to the checkpoint points against its forward, so 170
			// is folded to 10 and the alignment marker flipped.
			if (angle > 90)
			{
				//it's under the opposite semi-plane, so for simplicity let's switch sides
				angle = 180 - angle;
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180);
			}
			else
			{
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0);
			}
			
			sign = angle > exclusionAngle ? //cross product for sign positive or negative
				Mathf.Sign(Vector3.Cross(compassVector, acftVector).y) :
				1; //keep positive for very low angle as the axis is ill-defined
			// The offset is capped: at 1 point per degree with a 20-point cap, 35 degrees gives
			// 20.
			var devAngle = sign * Mathf.Min(angle * PathDevPointsPerDeg, MaxPathDevPoints);
			Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, devAngle);
		}
		else
		{
			PathContainer.gameObject.SetActive(false);
		}

		if (WindContainer != null)
		{
			if (aircraft.TotalWind > 0)
			{
				WindContainer.gameObject.SetActive(true);

				// Heading minus the wind vector's heading, so the wind is drawn relative to the
				// aircraft's nose.
				WindContainer.localEulerAngles = new Vector3(0, 0, aircraft.Heading - Useful.GetVectorHeading(aircraft.WindForce));

				// Wind strength from 0 to 9 maps, clamped, onto 0 to WindVectorsMaxLen: 4.5 gives
				// 12 and a fill of 12/30 = 0.4 with the defaults.
				var vectorSize = Mathf.InverseLerp(0, 9, aircraft.TotalWind) * WindVectorsMaxLen;
				Useful.ChangeTransformLocalPos(WindVectors.transform, Useful.ElemName.Y, WindVectorsBaseY + vectorSize);
				WindVectors.fillAmount = vectorSize * WindVectorsRegularLenInv;
			}
			else
			{
				WindContainer.gameObject.SetActive(false);
			}
		}
	}

	private void UpdateMiscDisplay()
	{
		float gFactor = aircraft.GFactor;

		char sign;
		if (gFactor < 0)
		{
			sign = '-';
			gFactor = -gFactor;
		}
		else
		{
			sign = '+';
		}

		// Zero and positive values get an explicit '+'; -1.234 shows "G -1.23".
		GFactor.text = string.Format("G {0}{1:F2}", sign, gFactor);
	}
}
