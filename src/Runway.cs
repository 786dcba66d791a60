/*
 * Describes a runway through its two direction paths and a set of approach points. OneTimeInit
 * derives Length from path segments when it is not set. GetFartherApproachSegment walks backward
 * from the runway along the approach path. TurnLightsOn places edge, center and end-bar lights
 * through the world container.
 */
using UnityEngine;

public class Runway : MonoBehaviour
{
	[Space(5f)]
	public float Length;
	public float HalfWidth;
	public float LightYOffset = -0.6f;

	[Space(5f)]
	public Approach[] Approaches;

	private static readonly Color ColorLights = Color.white;
	private static readonly Color BackColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.3f);
	private static readonly Color BackCenterColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.1f);
	private static readonly Color ColorLightsEnds = Color.green;
	private static readonly Color BackColorLightsEnds = Useful.ChangeColorElements(ColorLightsEnds, Useful.ColorElemName.A, 0.3f);

	private const float SizeLightsEdge = 1.5f;
	private const float SizeLightsCenter = 1.4f;
	private const float SizeLightsEnds = 1f;

	private const float SpacingLightsEdge = 60f;
	private const float SpacingLightsCenter = 30f;
	private const float SpacingLightsEnds = 3f;
	private const int NumLightsEnds = 4;

	public const float DistToTouchDownLoc = 310f;

	public string MainName;
	public string BackName;
	public Path MainDir;
	public Path BackDir;

	/// <summary>
	/// E.g. Length 2000: edge divisions ceil(33.3) = 34 give 70 lights, center ceil(66.7) = 67
	/// gives 68, and the end bars add 16, for 154.
	/// </summary>
	public int NumTotalLights {get {return 2 * (NumDivEdgeLights + 1) + (NumDivCenterLights + 1) + 4 * NumLightsEnds;}}

	public int NumDivEdgeLights {get {return Mathf.CeilToInt(Length / SpacingLightsEdge);}}
	public int NumDivCenterLights {get {return Mathf.CeilToInt(Length / SpacingLightsCenter);}}


	public void OneTimeInit()
	{
		// Unset Length becomes the first segment out of MainDir's first point plus the segment
		// that follows it.
		if (Length <= 0) {
			PathSegment objSeg = MainDir.FirstPoint.SegmentsOut[0];
			Length = objSeg.TotalLength;
			Length += objSeg.PointEnd.SegmentsOut[0].TotalLength;
		}
	}

	/// <summary>
	/// Returns null without a path; otherwise dist on return is the offset from the returned
	/// segment's start. E.g. dist 1000 back through segments of 600 then 800 returns the 800 one
	/// with dist 400; a chain that runs out returns its last segment with 0.
	/// </summary>
	public PathSegment GetFartherApproachSegment(bool mainDir, ref float dist)
	{
		Path objPath = mainDir ? MainDir : BackDir;
		if (objPath == null) {
			return null;
		}

		PathSegment objFarther = objPath.FirstPoint.SegmentsOut[0];
		// The first incoming segment at the runway segment's end that is not the runway itself
		// begins the walk.
		foreach (PathSegment objSeg in objFarther.PointEnd.SegmentsIn) {
			if (objSeg != objFarther) {
				objFarther = objSeg;
				while (true) {
					dist -= objFarther.TotalLength;
					if (dist <= 0) {
						break;
					}
					if (objFarther.PointStart.SegmentsIn.Length > 0) {
						objFarther = objFarther.PointStart.SegmentsIn[0];
					} else {
						break;
					}
				}
				break;
			}
		}
		dist = Mathf.Max(0, -dist);

		return objFarther;
	}

	public void TurnLightsOn(WorldContainer world)
	{
		PathPoint objStart = MainDir.FirstPoint;
		// Positions are taken relative to world.Origin and shifted vertically by LightYOffset.
		Vector3 startPos = objStart.Position + Vector3.up * LightYOffset - world.Origin;
		Vector3 forward = objStart.SegmentsOut[0].Forward;
		Vector3 right = objStart.SegmentsOut[0].GetComponent<Transform>().right;

		int numDiv = NumDivEdgeLights;
		// Lights sit at numDiv + 1 evenly spaced points from 0 to Length, never farther apart than
		// the spacing constant.
		float len = Length / numDiv;
		for (int i = 0; i <= numDiv; ++i) {
			Vector3 pos = startPos + forward * (i * len);
			world.AddSignalLight(pos + right * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
			world.AddSignalLight(pos - right * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
		}

		numDiv = NumDivCenterLights;
		len = Length / numDiv;
		for (int i = 0; i <= numDiv; ++i) {
			world.AddSignalLight(startPos + forward * (i * len), SizeLightsCenter, ColorLights, BackCenterColorLights);
		}

		// Each step moves 3 units inward, e.g. HalfWidth 22 gives 22, 19, 16, 13 on each side,
		// mirrored 3 units before the start and 3 past the end.
		for (int i = 0; i < NumLightsEnds; ++i) {
			len = HalfWidth - i * SpacingLightsEnds;

			Vector3 pos = startPos - forward * SpacingLightsEnds;
			world.AddSignalLight(pos + right * len, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
			world.AddSignalLight(pos - right * len, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);

			pos = startPos + forward * (Length + SpacingLightsEnds);
			world.AddSignalLight(pos + right * len, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
			world.AddSignalLight(pos - right * len, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
		}
	}


	public enum ApproachType
	{
		EntryLim,
		Entry,
		StartFF
	}

	[System.Serializable]
	public sealed class Approach
	{
		public ApproachType TypeApproach;
		public PathSegment Segment;
		public float RelativeLocation;
		public float Parameter;

		public Vector3 Location {get {return Segment.GetPosition(RelativeLocation);}}
		public Vector3 Direction {get {return Segment.GetApproxNormalDirection(RelativeLocation);}}

		/// <summary>
		/// Entry always accepts; EntryLim needs both the aircraft heading and the bearing to the
		/// point within Parameter degrees of the approach direction; StartFF never accepts.
		/// </summary>
		public bool IsValidApproachFor(Vector3 posAircraft, Vector3 dirAircraft)
		{
			if (TypeApproach == ApproachType.Entry) {
				return true;
			} else if (TypeApproach == ApproachType.EntryLim) {
				Vector3 dirApproach = Direction;
				return Vector3.Angle(dirApproach, dirAircraft) <= Parameter && Vector3.Angle(dirApproach, Location - posAircraft) <= Parameter;
			} else {
				return false;
			}
		}
	}
}
