/*
 * Rotates a compass card by the heading. When the mission's first current checkpoint is a landing
 * one this system can use, it also shows a path display that turns by the signed angle between
 * heading and runway direction, with a deviation bar shifted sideways by how far the aircraft lies
 * off the runway line.
 */
using UnityEngine;

/// <summary>
/// Screen HSI on cockpit.
/// </summary>
public class ScreenHSI : ScreenCockpit
{
	#region Fields
	
	[Space(5f)]
	public Transform Compass;
	public Transform PathContainer;
	public Transform PathAlignment, PathDeviation;
	public float PathDevPointsPerDeg = 3f;
	public float MaxPathDevPoints = 60f; // which is 20 deg diff * 3 (coefficient)
	
	#endregion

	void Update()
	{
		// Standard - present heading

		Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, physSystem.Heading);


		// Optional - path

		Checkpoint landing             = Useful.UseCrtMission.FirstCrtCheckpoint;

		if ((landing != null) &&
			(landing.TypeCheckpoint == Checkpoint.CheckType.Landing) && (landing.IsUsableBy(physSystem.TypeSystem)))
		{
			PathContainer.gameObject.SetActive(true);
			
			Transform destRWPlaneTr = landing.transform;
			
			Vector3 dirDest = Useful.GetPlanarVector(destRWPlaneTr.forward);
			Vector3 dirHeading = Useful.GetPlanarVector(physSystem.Forward);
			
			float fDiffAngle = Vector3.Angle(dirHeading, dirDest);
			
			// avoid 0 and 180 angle problems
			float sign, turnAngle;
			
			// Near 0 or 180 degrees the cross product is close to zero and its sign is unreliable,
			// so the sign is fixed at 1.
			if (fDiffAngle < 179.9f && fDiffAngle > 0.1f)
			{
				Vector3 cross = Vector3.Cross(dirDest, dirHeading);
				sign = Mathf.Sign(cross.y);
			}
			else
			{
				sign = 1f;
			}
			
			turnAngle = sign * fDiffAngle;
			
			Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, turnAngle);

			
			// Standard Horizontal Situation Indicator - the path alignment and deviation
			
			dirHeading = Useful.GetPlanarVector(destRWPlaneTr.position - physSystem.Position);
			fDiffAngle = Vector3.Angle(dirHeading, dirDest);

			// Above 90 degrees the bearing to the runway opposes its direction; the angle is
			// folded below 90 and the alignment marker is turned 180.
			if (fDiffAngle > 90f)
			{
				fDiffAngle = 180f - fDiffAngle;
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180f);
			}
			else
			{
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0f);
			}
			
			sign = (fDiffAngle > 0.1f)? Mathf.Sign(Vector3.Cross(dirDest, dirHeading).y) : 1f;
			// Three points per degree, capped at 60 by default: 5 degrees gives 15 points, and 25
			// degrees gives 60.
			float pathDevDisp = Mathf.Min(fDiffAngle*PathDevPointsPerDeg, MaxPathDevPoints);
			Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, sign*pathDevDisp);
		}
		else
		{
			PathContainer.gameObject.SetActive(false);
		}
	}
}
