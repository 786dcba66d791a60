using UnityEngine;

/// <summary>
/// This class represents a PFD that uses a traditional compass to display heading.
/// It derives from ScreenPFD.
/// </summary>
public class ScreenPFDCompass : ScreenPFD {
	

	// ---------------------
	// COMPASS VARIABLES
	
	/// <summary>
	/// The Transform of the compass that will rotate on the PFD.
	/// </summary>
	[Space(5)]
	public Transform Compass;

	/// <summary>
	/// The Transform which holds the path to the destination point that will rotate on the PFD.
	/// </summary>
	public Transform PathContainer;

	/// <summary>
	/// The Transform that holds the path alignment
	/// </summary>
	public Transform PathAlignment;

	/// <summary>
	/// The Transform that holds the path deviation gradient representation
	/// </summary>
	public Transform PathDeviation;

	/// <summary>
	/// How many deviation points (displayed) are in one degree deviation
	/// </summary>
	public float PathDevPointsPerDeg = 1.0f;

	/// <summary>
	/// Maximum displayed deviation points (for visuals)
	/// </summary>
	public float MaxPathDevPoints = 20.0f;


	// ---------------------

	/// <summary>
	/// Updates and displays the correct heading values on the Heading tape
	/// </summary>
	override protected void UpdateHeadingDisplay() {
		
		Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, physSystem.Heading);

		// update heading destination path and deviation from it
		Checkpoint next = Useful.UseCrtMission.FirstCrtCheckpoint;
		// The path is shown only for a landing checkpoint the current system type can use.
		if (next != null && next.TypeCheckpoint == Checkpoint.CheckType.Landing && next.IsUsableBy(physSystem.TypeSystem)) {

			PathContainer.gameObject.SetActive(true);

			float angle;
			Vector3 v1, v2;

			// heading difference
			v1 = Useful.GetPlanarVector(next.transform.forward);
			v2 = Useful.GetPlanarVector(physSystem.Forward);
			angle = Vector3.Angle(v2, v1);

			// The cross product sign is taken only away from 0 and 180 degrees, where the cross
			// product nearly vanishes and its sign would flicker.
			if (angle > 0.1f && angle < 179.9f) {
				Vector3 vRes = Vector3.Cross(v1, v2);
				float sign = Mathf.Sign(vRes.y);
				angle *= sign;
			}
			Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angle);

			// deviation from path
			v2 = Useful.GetPlanarVector(next.transform.position - physSystem.Position);
			angle = Vector3.Angle(v2, v1);
			// If the checkpoint lies behind relative to its forward direction, the angle is folded
			// into 0..90 and the alignment marker is flipped by 180.
			if (angle > 90.0f) {
				angle = 180.0f - angle;
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180.0f);
			} else {
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0.0f);
			}

			float devSign = 1.0f;
			if (angle > 0.1f) {
				Vector3 vRes = Vector3.Cross(v1, v2);
				devSign = Mathf.Sign(vRes.y);
			}

			// Deviation is scaled to display points and capped at MaxPathDevPoints, keeping its
			// side sign.
			angle = devSign * Mathf.Min(angle * PathDevPointsPerDeg, MaxPathDevPoints);
			Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, angle);

		} else {
			PathContainer.gameObject.SetActive(false);
		}
	}

}
