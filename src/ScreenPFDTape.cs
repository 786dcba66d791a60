using UnityEngine;

/// <summary>
/// This class represents a PFD that uses an horizontal scrolling tape to display heading.
/// It derives from ScreenPFD.
/// </summary>
public class ScreenPFDTape : ScreenPFD {

	/// <summary>
	/// The UILabel Component where the heading values (to unit level) are displayed.
	/// </summary>
	[Space(5)]
	public UILabel HeadingTape;

	/// <summary>
	/// The UILabels that will contain the heading values to a unit level;
	/// </summary>
	public UILabel[] HeadingValLabels;


	// ---------------------
	// HEADING TAPE VARIABLES
	
	/// <summary>
	/// The heading tape value can scroll between left and right +- (maxIntervals * HeadingTapeValPerInterval)
	/// </summary>
	public float HeadingTapeMaxMoveIntervals = 1.0f;
	/// <summary>
	/// The number of degrees between two consecutive divider lines
	/// </summary>
	public int HeadingTapeValPerInterval = 1;
	/// <summary>
	/// Maximum number of degrees to scroll the heading tape Transform until it needs reset
	/// </summary>
	private float maxValHeadingTape;
	/// <summary>
	/// A factor used for scaling up the value as read from the listener to the corresponding 
	/// tape point position.
	/// The position on the speed tape also depends on the transform scale of the tape, which 
	/// is taken into account here too.
	/// </summary>
	private float factorHeadingTape;

	// ---------------------

	/// <summary>
	/// Inherited from ScreenCockpit and called by the main physics SFPLight.
	/// Here we cache reference to the referenced physics
	/// and do any initialization particular to this class.
	/// </summary>
	public override void ExplicitInit(PhysSystem physSystem) {
		// call inherited method
		base.ExplicitInit(physSystem);

		// heading
		maxValHeadingTape = (float)HeadingTapeValPerInterval * HeadingTapeMaxMoveIntervals;
		// The factor 2 reflects that the horizontal tape uses two units per interval; it also
		// depends on the tape's Y scale at init.
		factorHeadingTape = (HeadingTape.transform.localScale.y * 2.0f * HeadingTapeMaxMoveIntervals - 1.0f) / maxValHeadingTape;
	}



	/// <summary>
	/// Updates and displays the correct heading values on the Heading tape
	/// </summary>
	override protected void UpdateHeadingDisplay() {
		// e.g. heading displayed is: 179.9 , actually between 179.85 and 180.15
		float heading = physSystem.Heading / 10.0f;

		//  tape transform value: to smooth-move the heading tape (mark of the tape will fade into new value)
		// transform heading into ticks in the display
		float restVal = heading % maxValHeadingTape;   // = 17.99 % 2 = 1.99;
		float interpHeading = restVal * factorHeadingTape;   // = 1.99 * 12 = 23.88  local offset value on tape
		Transform lowestItem = HeadingTape.transform.parent;
		// The parent of the tape label is moved so the whole tape group scrolls together.
		Useful.ChangeTransformLocalPos(lowestItem, Useful.ElemName.X, -interpHeading);

		// whole number 
		int grossHeading = (int)(heading - restVal);     // = 17;

		for (int i = 0, num = HeadingValLabels.Length, middleIdx = num / 2; i < num; i++) {
			int headingVal = grossHeading + (i - middleIdx) * HeadingTapeValPerInterval;
			// Wraps into 0..35 so labels continue past north.
			if (headingVal < 00) headingVal += 36;
			if (headingVal >= 36) headingVal -= 36;
			HeadingValLabels[i].text = headingVal.ToString("00");
		}
	
	}

}
