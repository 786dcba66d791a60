/*
 * Keeps one scene-wide registry of Path objects and builds new paths from geometry. Awake
 * registers the first instance in Useful.UsePathsManager and destroys any later copy. Each
 * generator creates an empty Path through CreateAndAddPath, gets point positions and directions
 * from GenPathGeom (GenerateOrbitPath steps them itself in 2D), and chains them with Path.AddPoint
 * so each new point links to the one before. The orbit generators then close a loop with
 * LinkToPoint and put speed-limit parameters on the segments. SegProj holds a segment, a location
 * on it, and the horizontal and vertical offset of a point from that location.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathsManager : MonoBehaviour
{
#region CONSTANTS
	public const int MissionPathsBaseId = 4000;
	public const int CargoPathsBaseId = 6000;
	public const int TransitPathsBaseId = 8000;
#endregion

#region PUBLIC / EDITOR FIELDS
	public GameObject PathPrefab;
	public GameObject PathPointPrefab;
	public GameObject PathSegmentPrefab;
	public List<Path> Paths;

	/// <summary>
	/// Test transforms, the InGame flag and the gizmo size index are set from code and hidden from
	/// the inspector. GizmosScale is read by RefreshGizmosScale.
	/// </summary>
	[HideInInspector] public Transform TestPathStart, TestPathCenter;
	[HideInInspector] public bool InGame = false;
	[HideInInspector] public int GizmosScale = 1;
	[Space(6f)]
	public int NextPathId;
#endregion

#region CLASS INIT: SINGLETON
	/// <summary>
	/// Singleton setup. Only the first instance registers itself and deactivates the three prefabs.
	/// Unity's Instantiate copies the active state, so every clone made from them starts inactive,
	/// which is why the generators call SetActive(true) on each new path.
	/// </summary>
	void Awake()
	{
		if (Useful.UsePathsManager == null)
		{
			Useful.UsePathsManager = this;
			InGame = true;
			PathPrefab.SetActive(false);
			PathPointPrefab.SetActive(false);
			PathSegmentPrefab.SetActive(false);
		}
		else
		{
			// A second manager removes its whole GameObject, and the registered instance is left
			// unchanged.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Only the registered instance restores the prefabs' active state. The early return stops a
	/// discarded duplicate from reactivating prefabs that the live manager still keeps inactive.
	/// </summary>
	void OnDestroy()
	{
		if (Useful.UsePathsManager != this)
		{
			return;
		}
		PathPrefab.SetActive(true);
		PathPointPrefab.SetActive(true);
		PathSegmentPrefab.SetActive(true);
	}
#endregion

#region PATHS RELATED UTILITIES
	public static float SafeMaxSlopeUp { get { return 0.40499997f; } }
	public static float SafeMaxSlopeDown { get { return 0.495f; } }

	public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef)
	{
		return GenPathGeom.ComputeDistToFlat(startDir, radius, slopeCoef);
	}

	/// <summary>
	/// List.Find returns the first path with a matching id, or null when none matches.
	/// </summary>
	public Path GetPathById(int pathId)
	{
		return Paths.Find(path => path.PathId == pathId);
	}

	/// <summary>
	/// Clones the inactive path prefab at position and names it with a zero-padded id (id 42 gives
	/// "Path_0042"). It parents the clone under parent, or under this manager when parent is null,
	/// then sets its id and back-reference and adds it to Paths.
	/// </summary>
	public Path CreateAndAddPath(int pathId, Vector3 position, Transform parent = null)
	{
		GameObject go = Instantiate(PathPrefab, position, Quaternion.identity) as GameObject;
		go.name = "Path_" + pathId.ToString("0000");
		go.transform.parent = (parent != null? parent: transform);

		Path path = go.GetComponent<Path>();
		path.PathId = pathId;
		path.Manager = this;

		Paths.Add(path);
		return path;
	}

	/// <summary>
	/// The path reference wins. pathId is looked up only when path is null, and the call does
	/// nothing when neither finds a path.
	/// </summary>
	public void DestroyAndRemovePath(Path path = null, int pathId = -1)
	{
		if (path == null)
		{
			path = GetPathById(pathId);
		}
		if (path != null)
		{
			Paths.Remove(path);
			Destroy(path.gameObject);
		}
	}

	/// <summary>
	/// Lets an existing path join or leave the registry without being created or destroyed here.
	/// Registering also points the path's Manager at this instance.
	/// </summary>
	public void RegisterUnregisterPrefabPath(Path prefabPath, bool register)
	{
		if (register)
		{
			prefabPath.Manager = this;
			Paths.Add(prefabPath);
		}
		else
		{
			Paths.Remove(prefabPath);
		}
	}

	/// <summary>
	/// GeneratePath reads its arguments differently by case. A real endAltitude and a non-zero
	/// endDir select the turn case, and param carries distTotal. endPos is unused here.
	/// </summary>
	public Path GenerateTurnPath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir, 
	                             float radius, float distPrep, float slopeCoef, float distTotal = float.MaxValue)
	{
		return GeneratePath(pathId, startPos, startDir, 
		                    endAltitude, Vector3.zero, endDir, distTotal, 
		                    radius, distPrep, slopeCoef);
	}

	/// <summary>
	/// float.MinValue as endAltitude is the sentinel that selects the go-to case. param becomes 1
	/// or 0, so canTransition decides between case 1 (with a straight run-out) and case 3.
	/// </summary>
	public Path GenerateGoToPath(int pathId, Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, 
	                             float radius, float distPrep, float slopeCoef, bool canTransition = true)
	{
		return GeneratePath(pathId, startPos, startDir, 
		                    float.MinValue, endPos, endDir, (canTransition? 1f: 0f), 
		                    radius, distPrep, slopeCoef);
	}

	/// <summary>
	/// A zero endDir together with a real endAltitude selects the spiral case, and param carries
	/// the side value.
	/// </summary>
	public Path GenerateSpiralPath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, float side, 
	                               float radius, float distPrep, float slopeCoef)
	{
		return GeneratePath(pathId, startPos, startDir, 
		                    endAltitude, Vector3.zero, Vector3.zero, side, 
		                    radius, distPrep, slopeCoef);
	}

	/// <summary>
	/// Shared builder behind the three public generators. param is overloaded: total distance for
	/// the turn, side for the spiral, and transition flag for go-to. The chosen case decides both
	/// the GenPathGeom call and whether straight points are added after the end.
	/// </summary>
	private Path GeneratePath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, 
	                          Vector3 endPos, Vector3 endDir, float param, 
	                          float radius, float distPrep, float slopeCoef, 
	                          bool append = false)
	{
		float standardLen = GenPathGeom.GetStandardLength(2, radius);
		Path path = CreateAndAddPath(pathId, startPos);
		path.gameObject.SetActive(true);

		// Calculate path geometry
		int pathCase;
		ArrayR<GenPointGeom> genPath;
		if (endAltitude != float.MinValue)
		{
			if (endDir != Vector3.zero)
			{
				pathCase = 0;
				float distTotal = param;
				genPath = GenPathGeom.CreateTurnPath(startPos, startDir, endAltitude, endDir, radius, distPrep, distTotal, slopeCoef);
			}
			else
			{
				pathCase = 2;
				float side = param;
				genPath = GenPathGeom.CreateSpiralPath(startPos, startDir, endAltitude, side, radius, distPrep, slopeCoef);
			}
		}
		else
		{
			// With param 1 (canTransition true) pathCase is 1 and the run-out is added below. With
			// 0 it is 3 and the path stops at the generated end.
			pathCase = (param > 0f? 1: 3);
			genPath = GenPathGeom.CreateGoToPath(startPos, startDir, endPos, endDir, radius, distPrep, slopeCoef, append);
		}

		// Set base point and mid points
		PathPoint prevPoint = path.AddPoint(startPos, startDir, null, false);
		// The first and last generated points are skipped. The start is already added from
		// startPos, and the end is added after the loop with its own direction. Each mid point's
		// direction is the chord from its previous to its next generated point.
		for (int i = 1, geC = genPath.Count - 1; i < geC; i++)
		{
			GenPointGeom gpg = genPath[i];
			Vector3 pos = gpg.P;

			// Attempt to adjust altitude of waypoints to make it monotonous, so that it is smooth and safer
			Vector3 prevPos = genPath[i - 1].P;
			Vector3 nextPos = genPath[i + 1].P;
			// The first mid point keeps its altitude. Later ones blend their own height with a
			// distance-weighted mix of both neighbours' original heights. With equal horizontal
			// gaps k is 0.5, so heights 10, 20, 20 give 0.5 × (20 + 5 + 10) = 17.5. Neighbours are
			// read from genPath, so earlier smoothing does not feed forward.
			if (i > 1)
			{
				float k = gpg.HDistNext / (gpg.HDistNext + genPath[i - 1].HDistNext);
				pos.y = 0.5f * (pos.y + prevPos.y * k + nextPos.y * (1f - k));
			}

			prevPoint = path.AddPoint(pos, nextPos - prevPos, prevPoint, standardLen);
		}

		// Set end point
		prevPoint = path.AddPoint(genPath.LastElement.P, genPath.LastElement.V, prevPoint, standardLen);

		// Extend a transition with straight points beyond the end position, without collision check
		if (pathCase == 1)
		{
			// When no end direction was given, the run-out follows the last point's forward.
			if (endDir == Vector3.zero)
			{
				endDir = prevPoint.Forward;
			}
			PathSegment.Param flightParam = new PathSegment.Param(PathSegment.ParamKind.NoCollisionCheck);
			float convertStdLen = GenPathGeom.GetStandardLength(0, radius);

			// Adds three straight points at 4, 6 and 8 standard lengths past endPos. Only the
			// segments into the second and third points get NoCollisionCheck. The segment from the
			// path end to the first run-out point keeps its normal parameters.
			for (int i = 0; i < 3; i++)
			{
				prevPoint = path.AddPoint(endPos + endDir * convertStdLen * (i * 2 + 4), endDir, prevPoint, standardLen);
				if (i > 0)
				{
					prevPoint.SegmentsIn[0].AppendModifyParams(flightParam, true);
				}
			}
		}

		genPath.Clear(false, true);
		return path;
	}

	/// <summary>
	/// Builds an orbit from GenPathGeom.CreateOrbitEx. The altitude target of each point depends on
	/// its distance from center. At radiusIn the target is center.y, and each further radiusIn adds
	/// heightIncreaseWithRad (radiusIn 100, distance 200 and increase 50 give center.y + 50).
	/// Points move toward that target with a vertical slope that changes by 0.1 per point and is
	/// capped at ±0.3. loopback indexes the generated point where the closing link returns.
	/// </summary>
	public Path GenerateOrbitPathEx(int pathId, Vector3 startPos, Vector3 startDir, Vector3 center, float radiusIn, float radiusOut, 
	                                float heightIncreaseWithRad, float speedLimitKmh)
	{
		Path path = CreateAndAddPath(pathId, startPos);
		path.gameObject.SetActive(true);

		// Set path theory
		int loopback;
		ArrayR<GenPointGeom> genPath = GenPathGeom.CreateOrbitEx(startPos, startDir, center, radiusIn, radiusOut, out loopback);
		PathSegment.Param flightParam = new PathSegment.Param(PathSegment.ParamKind.Flight);
		// Holds 1 / radiusIn. Setting it to zero later turns off the height computation, and from
		// then on every point sits at center.y.
		float planarRadius = 1f / radiusIn;

		// Compute constants for height increase of each point, distance to flat terrain and new Forward vector
		float heightIncr = 0f, distFlat = 0f, planarThrustAng = 
			startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z), newPlanarThrustAng = planarThrustAng;

		// Set base point and mid points
		PathPoint prevPoint = path.AddPoint(startPos, startDir, null, false), loopPoint = null;
		for (int i = 1; i < genPath.Count; i++)
		{
			GenPointGeom gpg = genPath[i];
			Vector3 pos = gpg.P;

			// Compute height increase of each point
			if (planarRadius > 0f)
			{
				Vector3 diff = (pos - center);
				float planarDist = diff.magnitude;
				float newShiftY = center.y + heightIncreaseWithRad * (planarDist * planarRadius - 1f);

				Vector3 prevPos = prevPoint.Position;
				float height = prevPos.y;
				// heightIncr gives the sign of the remaining climb or descent, and distFlat gives
				// its size.
				heightIncr = Mathf.Sign(newShiftY - height);
				distFlat = heightIncr * (newShiftY - height);

				if (distFlat > 0f)
				{
					newPlanarThrustAng = Mathf.Clamp(planarThrustAng + (float)heightIncr * 0.1f, -0.3f, 0.3f);
					float hdist = (pos - genPath[i - 1].P).magnitude;
					float vdist = hdist * newPlanarThrustAng * heightIncr;

					// The remaining height fits within this step. If the orbit point has already
					// been passed, the generated points from loopback up to this one are appended
					// again so the loop runs on round to here. This point becomes the new loop
					// start, and height changes stop.
					if (distFlat <= vdist)
					{
						// Run for orbit
						if (i > loopback)
						{
							for (int j = loopback; j < i; j++)
							{
								genPath.Add(genPath[j]);
							}
							loopback = i;
							newPlanarThrustAng = 0f;
							planarRadius = 0f;
						}
						else
						{
							// Before the orbit point, the slope is reduced so this step lands
							// exactly on the target height.
							newPlanarThrustAng = distFlat / (hdist * heightIncr);
						}
						distFlat = 0f;
					}
					else
					{
						distFlat -= vdist;
					}
				}
				else
				{
					newPlanarThrustAng = 0f;
				}

				// Places the point the remaining distFlat short of the target, on the side it is
				// coming from.
				pos.y = newShiftY - heightIncr * distFlat;
			}
			else
			{
				pos.y = center.y;
			}

			Vector3 v = gpg.V;
			v.y = newPlanarThrustAng;
			PathPoint newPoint = path.AddPoint(pos, v, prevPoint, true);
			prevPoint = newPoint;
			planarThrustAng = newPlanarThrustAng;

			// Set speed limit for segments
			PathSegment pathSeg = newPoint.SegmentsIn[0];
			// Segments up to the loop start are limited in proportion to their tightest turn
			// radius relative to radiusIn. The loop start sets the full limit, and later segments
			// reuse that value because flightParam is not changed again.
			if (i == loopback)
			{
				loopPoint = newPoint;
				flightParam.Value = speedLimitKmh.ToString();
			}
			else if (i < loopback)
			{
				float radiusFac = Mathf.Min(pathSeg.TurnRadStart, pathSeg.TurnRadEnd) / radiusIn;
				flightParam.Value = (radiusFac * speedLimitKmh).ToString();
			}
			pathSeg.SetParams(flightParam);
		}

		// Create orbit
		if (loopPoint != null)
		{
			// Closes the orbit by linking the last point back to the loop start with the same
			// flight parameter.
			prevPoint.LinkToPoint(loopPoint, true, this).SetParams(flightParam);
		}
		else
		{
			Debug.LogError("No loopback point when generating orbit path!");
		}

		genPath.Clear(false, true);
		return path;
	}

	// Automatically computes required height according to alt-center with constance radius
	// Automatically computes required heading according to HeliPhysic-center line at enter and exit points
	public Path GenerateOrbitPath(int pathId, Vector3 startPos, Vector3 startDir, Vector3 center, float radiusIn, 
	                              float radiusOut, float speedLimitKmh)
	{
		Path path = CreateAndAddPath(pathId, startPos);
		path.gameObject.SetActive(true);

		// Set path theory
		Vector2 planarPos = new Vector2(startPos.x, startPos.z);
		Vector2 planarForward = Useful.GetPlanarVector2D(startDir, true);
		Vector2 planarCtr = new Vector2(center.x, center.z);
		ArrayR<Vector2> planarPath = new ArrayR<Vector2>(0, 64);
		planarPath.Add(planarPos);
		planarPath.Add(planarForward);

		// To find curve endpoint #1
		float dot = Vector2.Dot(planarCtr - planarPos, planarForward);
		float cross = Useful.Cross2D(planarCtr - planarPos, planarForward);
		// One shared budget of 100 steps covers both turning loops, so steps used in the first
		// leave fewer for the second.
		int safetyCounter = 100;
		// The outward turn runs only if the centre is ahead (dot > 0) and the Cross2D value is
		// below radiusIn. Otherwise the path starts turning inward at once.
		if (dot > 0f && cross < radiusIn)
		{
			// Find curve endpoint #1
			Vector2 rightDir = planarPos + new Vector2(planarForward.y, -planarForward.x) * radiusOut;
			Vector2 localForward, localForwardRotated;
			float prevDot;
			do
			{
				localForward = new Vector2(planarForward.y, -planarForward.x);
				localForwardRotated = Useful.RotateVector2D(localForward, 22.5f);
				planarPos = rightDir - localForwardRotated * radiusOut;
				planarForward = new Vector2(-localForwardRotated.y, localForwardRotated.x);
				prevDot = dot;
				dot = Vector2.Dot(planarCtr - planarPos, planarForward);
				cross = Useful.Cross2D(planarCtr - planarPos, planarForward);
				
				// Once the centre falls behind, the turn stops at a point interpolated between the
				// last two positions. fac is the previous dot over the step length, clamped to
				// 0..1, and the forward is blended and renormalised by the same fraction.
				if (dot <= 0f)
				{
					// Add end point to path and break
					Vector2 prevPlanarPoint = planarPath[planarPath.Count - 2];
					Vector2 prevForward = planarPath[planarPath.Count - 1];
					float fac = Mathf.Clamp01(prevDot / Vector2.Distance(prevPlanarPoint, planarPos));
					planarPath.Add(Vector2.Lerp(prevPlanarPoint, planarPos, fac));
					planarPath.Add(Vector2.Lerp(prevForward, planarForward, fac).normalized);
					break;
				}
				else
				{
					// Add point to path (potential END)
					planarPath.Add(planarPos);
					planarPath.Add(planarForward);
					if (--safetyCounter < 0)
					{
						Debug.LogError("Infinite loop when generating orbit path!");
						break;
					}
				}
			}
			while (cross < radiusIn);
		}

		// Find curve endpoint #2
		planarPos = planarPath[planarPath.Count - 2];
		planarForward = planarPath[planarPath.Count - 1];
		// Pivot for the inward turn, radiusIn along the opposite perpendicular (−y, x) from the
		// end of the outward turn. The steps here rotate −22.5 degrees.
		Vector2 leftDir = planarPos + new Vector2(-planarForward.y, planarForward.x) * radiusIn;
		int loopback = -1;
		Vector2 localForwardLeft, localForwardRotatedLeft;
		float prevDot2;
		while (true)
		{
			localForwardLeft = new Vector2(-planarForward.y, planarForward.x);
			localForwardRotatedLeft = Useful.RotateVector2D(localForwardLeft, -22.5f);
			planarPos = leftDir - localForwardRotatedLeft * radiusIn;
			planarForward = new Vector2(localForwardRotatedLeft.y, -localForwardRotatedLeft.x);
			prevDot2 = dot;
			dot = Vector2.Dot(planarCtr - planarPos, planarForward);
			cross = Useful.Cross2D(planarCtr - planarPos, planarForward);
			
			// The inward turn ends when the Cross2D value is within radiusIn and the centre is
			// ahead now or was at the previous step. That point is then moved onto the orbit
			// circle around center, and its pair index is stored as loopback.
			if (cross <= radiusIn && (dot >= 0f || prevDot2 >= 0f))
			{
				// Add loop back point
				loopback = planarPath.Count;
				planarPos = planarCtr - localForwardRotatedLeft * radiusIn;
				planarPath.Add(planarPos);
				planarPath.Add(planarForward);
				break;
			}
			else
			{
				// Add point to path
				planarPath.Add(planarPos);
				planarPath.Add(planarForward);
				if (--safetyCounter < 0)
				{
					Debug.LogError("Infinite loop when generating orbit path!");
					break;
				}
			}
		}

		// Add the orbit loop
		for (int i = 1; i < 16; i++)
		{
			localForwardLeft = new Vector2(-planarForward.y, planarForward.x);
			localForwardRotatedLeft = Useful.RotateVector2D(localForwardLeft, -22.5f);
			planarPos = planarCtr - localForwardRotatedLeft * radiusIn;
			planarForward = new Vector2(localForwardRotatedLeft.y, -localForwardRotatedLeft.x);
			
			// Add second point to path
			planarPath.Add(planarPos);
			planarPath.Add(planarForward);
		}

		// Set path theory
		PathSegment.Param flightParam = new PathSegment.Param(PathSegment.ParamKind.Flight);
		
		// Compute constants for height increase of each point, distance to flat terrain and new Forward vector
		float planarThrustAng = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		// distFlat starts as the full height gap. Each point is placed at center.y − altdir ×
		// distFlat, so the first point sits at the start height and later points approach
		// center.y. Example: from y 100 to 150 with a first horizontal step of 40, the slope
		// becomes 0.1, distFlat goes from 50 to 46, and the point is at 104.
		float altdir = Mathf.Sign(center.y - startPos.y);
		float distFlat = altdir * (center.y - startPos.y);
		
		// Set base point and mid points
		PathPoint prevPoint = path.AddPoint(startPos, startDir, null, false), loopPoint = null;
		// Steps over pairs. Pair 0 is the start, which is added separately with the original 3D
		// direction.
		for (int i = 2; i < planarPath.Count; i += 2)
		{
			planarPos = planarPath[i];
			planarForward = planarPath[i + 1];

			// Compute height increase of each point
			float newPlanarThrustAng;

			if (distFlat > 0f)
			{
				newPlanarThrustAng = Mathf.Clamp(planarThrustAng + (float)altdir * 0.1f, -0.3f, 0.3f);
				float hdist = (planarPos - planarPath[i - 2]).magnitude;
				float vdist = hdist * newPlanarThrustAng * altdir;
				
				if (distFlat <= vdist)
				{
					newPlanarThrustAng = 0f;
					distFlat = 0f;
					
					// Run for orbit
					if (i > loopback)
					{
						for (int j = loopback; j < i; j += 2)
						{
							planarPath.Add(planarPath[j]);
							planarPath.Add(planarPath[j + 1]);
						}
						loopback = i;
					}
				}
				else
				{
					distFlat -= vdist;
				}
			}
			else
			{
				newPlanarThrustAng = 0f;
			}
			
			PathPoint newPoint = path.AddPoint(new Vector3(planarPos.x, center.y - altdir * distFlat, planarPos.y), 
			                                   new Vector3(planarForward.x, newPlanarThrustAng, planarForward.y), prevPoint, true);
			prevPoint = newPoint;
			planarThrustAng = newPlanarThrustAng;
			
			// Set speed limit for segments
			PathSegment pathSeg = newPoint.SegmentsIn[0];
			if (i == loopback)
			{
				loopPoint = newPoint;
				flightParam.Value = speedLimitKmh.ToString("F1");
			}
			else if (i < loopback)
			{
				float radiusFac = Mathf.Min(pathSeg.TurnRadStart, pathSeg.TurnRadEnd) / radiusIn;
				flightParam.Value = (radiusFac * speedLimitKmh).ToString("F1");
			}
			pathSeg.SetParams(flightParam);
		}
		
		// Create orbit
		if (loopPoint != null)
		{
			prevPoint.LinkToPoint(loopPoint, true, this).SetParams(flightParam);
		}
		else
		{
			Debug.LogError("No loopback point when generating orbit path!");
		}
		
		return path;
	}

	/// <summary>
	/// Maps the size index to a tempo factor and a maximum scale and pushes both to the point and
	/// segment gizmos. Index 0 gives 0.25 and 1, index 1 gives 1 and 1, and 2 and 3 give 4 and 10
	/// for both values. Any other value, negative ones included, gives 30.
	/// </summary>
	public void RefreshGizmosScale()
	{
		float gizmosTempoFactor;
		float gizmosMaxScale = 1f;
		if (GizmosScale == 0) // Small
		{
			gizmosTempoFactor = 0.25f;
		}
		else if (GizmosScale == 1) // Medium
		{
			gizmosTempoFactor = 1f;
		}
		else if (GizmosScale == 2) // Big
		{
			gizmosTempoFactor = gizmosMaxScale = 4f;
		}
		else if (GizmosScale == 3) // Huge
		{
			gizmosTempoFactor = gizmosMaxScale = 10f;
		}
		else // Insanely huge
		{
			gizmosTempoFactor = gizmosMaxScale = 30f;
		}
		PathPoint.RefreshGizmosScale(gizmosTempoFactor, gizmosMaxScale);
		PathSegment.RefreshGizmosScale(gizmosTempoFactor, gizmosMaxScale);
	}

#endregion
}

public sealed class SegProj
{
	/// <summary>
	/// The values are single bits, so options can be combined with bitwise OR.
	/// </summary>
	public enum SearchDir: int
	{
		BackOnly = 0x1,
		ForwardOnly = 0x2,
		BackFirst = 0x4,
		ForwardFirst = 0x8,
		Siblings = 0x10
	};
	public PathSegment Segment;
	public Vector3 Location;
	public float RelativeLoc;
	public float HDist;
	public float VDist;
	public bool IsInside;

	/// <summary>
	/// Keeps the segment location and splits point − location into a horizontal distance over x and
	/// z and a signed vertical difference, which is positive when the point is above.
	/// </summary>
	public SegProj(PathSegment segment, Vector3 point, Vector3 location, float relativeLoc, bool isInside)
	{
		Segment = segment;
		Location = location;
		RelativeLoc = relativeLoc;
		Vector3 diff = point - location;
		HDist = new Vector2(diff.x, diff.z).magnitude;
		VDist = diff.y;
		IsInside = isInside;
	}

	/// <summary>
	/// Generic holder form. The values are written through the Data aliases into the same fields,
	/// so Data1, Data2 and Data3 are just RelativeLoc, HDist and VDist.
	/// </summary>
	public SegProj(PathSegment segment, Vector3 location, bool dataBool = false, 
	               float data1 = -1, float data2 = -1, float data3 = -1)
	{
		Segment = segment;
		Location = location;
		DataBool = dataBool;
		Data1 = data1;
		Data2 = data2;
		Data3 = data3;
	}

	// Comparatives
	public float ApproxDeviation { get { return Mathf.Max(HDist, Mathf.Abs(VDist)); } }
	/// <summary>
	/// Ordering looks at the horizontal distance only. Vertical offset is ignored, and
	/// ApproxDeviation takes both into account.
	/// </summary>
	public static bool operator <(SegProj sp1, SegProj sp2) { return sp1.HDist < sp2.HDist; }
	public static bool operator >(SegProj sp1, SegProj sp2) { return sp1.HDist > sp2.HDist; }
	public static bool operator <=(SegProj sp1, SegProj sp2) { return sp1.HDist <= sp2.HDist; }
	public static bool operator >=(SegProj sp1, SegProj sp2) { return sp1.HDist >= sp2.HDist; }

	// Shortcuts
	public bool DataBool { get { return IsInside; } set { IsInside = value; } }
	public float Data1 { get { return RelativeLoc; } set { RelativeLoc = value; } }
	public float Data2 { get { return HDist; } set { HDist = value; } }
	public float Data3 { get { return VDist; } set { VDist = value; } }
};
