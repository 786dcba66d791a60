/*
 * Draws an attitude indicator: a dial rolled by the roll angle, a pitch tape whose text is rebuilt
 * each frame, and a ground element shifted by pitch within half its own height. ExplicitInit
 * derives the tape scaling and builds the tape strings from the first character of the label's
 * text, so that text must not be empty; Update and AppendGyroTextLine share the static
 * StringBuilder to write the rows.
 */
using UnityEngine;

/// <summary>
/// Screen GYRO on UI.
/// </summary>
public class ScreenGYRO : ScreenCockpit
{
	#region Fields

	[Space(5f)]
	public Transform Gyro;
	public int GyroTapeValPerInterval = 10;
	public float GyroTapeMaxMoveIntervals = 3f;
	public UILabel GyroTape;
	public int GyroTapeTextMidLineIdx = 5;
	public Transform GyroGround;

	/// From aircraft.
	private AircraftPhysics aircraft;

	private string specialCharTape;
	/// = <see cref="GyroTapeMaxMoveIntervals"/> * <see cref="GyroTapeValPerInterval"/>.
	private float maxValGyroTape, factorGyroTape;
	private float maxDispGyroGround;

	private string charSequenceLines, charSequenceInterLines, charSequenceGyroHorizon;
	
	#endregion



	public override void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);

		aircraft = physSystem as AircraftPhysics;

		specialCharTape = GyroTape.text[0].ToString();
		maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		factorGyroTape = (GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals * 2f - 1f) / maxValGyroTape;
		maxDispGyroGround = GyroGround.localScale.y * 0.5f;

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		charSequenceLines = sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		charSequenceInterLines = sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);sb.Append(specialCharTape);sb.Append(specialCharTape);
		sb.Append(specialCharTape);sb.Append(specialCharTape);sb.Append(specialCharTape);
		sb.Append(specialCharTape);sb.Append(specialCharTape);sb.Append(specialCharTape);
		sb.Append(specialCharTape);sb.Append(specialCharTape);sb.Append(specialCharTape);
		charSequenceGyroHorizon = sb.ToString();
	}

	private void Update()
	{
		float rotX = -aircraft.PitchAngle * Mathf.Rad2Deg;
		float rotZ = aircraft.RollAngle * Mathf.Rad2Deg;

		float signTilt = Mathf.Sign(rotX);
		// Signed remainder of the pitch within one tape span; with defaults (30) a pitch of 47
		// gives 17, so the tape shifts by 17 degrees' worth while the labels start from 30.
		float rotXTape = signTilt*((signTilt * rotX) % maxValGyroTape);
		float rTape = rotXTape * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -rTape);
		
		sb.Remove(0, sb.Length);
		int iRotDispStart = (int)(rotX - rotXTape);
		// Writes ten rows, stepping down one interval at a time from GyroTapeTextMidLineIdx
		// intervals above the start value, then a last row with no newline; for start 30 with
		// defaults, the rows are 80 down to -10, then -20.
		for (int i = 0, numLinesLeft = GyroTapeTextMidLineIdx*2; i < numLinesLeft; ++i)
		{
			AppendGyroTextLine(iRotDispStart + (GyroTapeTextMidLineIdx - i) * GyroTapeValPerInterval);
		}
		AppendGyroTextLine(iRotDispStart - GyroTapeTextMidLineIdx*GyroTapeValPerInterval, true);
		GyroTape.text = sb.ToString();
		
		Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, rotZ);
		
		rTape = -rotX * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroGround, Useful.ElemName.Y,
			Mathf.Clamp(rTape, -maxDispGyroGround, maxDispGyroGround));
	}

	private void AppendGyroTextLine(int iVal, bool lastOne = false)
	{
		string dispStr;
		
		if (iVal != 0)
		{
			int sign = Useful.Sign(iVal);
			
			int absiVal = iVal * sign;
			
			// Values past 90 are folded back, so 100 shows as 80; the number is written on both
			// sides of the three tape characters.
			if (absiVal > 90)
			{
				absiVal = 180 - absiVal;
				iVal = sign * absiVal;
			}
			
			dispStr = absiVal.ToString();
			
			sb.Append(dispStr);
			sb.Append(charSequenceLines);
		}
		else
		{
			// Zero is drawn as the twelve-character horizon line with no number.
			dispStr = charSequenceGyroHorizon;
		}
		
		if (!lastOne)
		{
			sb.AppendLine(dispStr);
			sb.AppendLine(charSequenceInterLines);
		}
		else
		{
			sb.Append(dispStr);
		}
	}
}
