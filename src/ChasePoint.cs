/*
 * Moves a target point ahead of an agent along a network of path segments, so the agent can steer
 * toward it. Update projects the agent's pivot onto a linked list of segments, with the chase
 * point's segment at the head and the agent's segment at the tail. It then derives wanted speeds
 * from a turn-radius, speed and distance table and pushes the chase point forward, consuming route
 * points in order to stop, wait, switch paths, choose crossroad branches or send messages.
 * CheckPermissionToMove holds the point during waits and forward/reverse changes, and helper
 * queries sample positions ahead or sphere-cast the route for obstacles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChasePoint
{
	/// <summary>
	/// Num is the count of real kinds and sizes the name table; Any is returned when no kind name
	/// matches.
	/// </summary>
	public enum LocationKind { StartPoint, StopPoint, SpeedPoint, PathChangePoint, TriggerPoint, CrossRoad, Num, Any = 100 }
	
	/// <summary>
	/// One route entry. ValueStrings holds, by index, the segment id, the relative location, an
	/// optional parameter (a "-" means none) and an optional callback name.
	/// </summary>
	[Serializable]
	public sealed class RoutePoint
	{
		public LocationKind Kind;
		public int PathId;
		public string[] ValueStrings;
		
		/// <summary>
		/// Filled once by the static constructor, so each index equals the enum value whose name it
		/// holds.
		/// </summary>
		public static string[] NamesLocationKinds;
		
		
		static RoutePoint()
		{
			NamesLocationKinds = new string[(int)LocationKind.Num];
			for(int k = NamesLocationKinds.Length -1; k >= 0; k--)
				NamesLocationKinds[k] = ((LocationKind)k).ToString();
		}
		
		/// <summary>
		/// Scans from the last kind down and returns the first name that contains str. A partial
		/// string such as "Point" therefore yields TriggerPoint, because CrossRoad is checked first
		/// and does not match. No match gives Any.
		/// </summary>
		public static LocationKind IdentifyLocationKind(string str)
		{
			for(int k = NamesLocationKinds.Length -1; k >= 0; k--)
				if(NamesLocationKinds[k].Contains(str))
					return (LocationKind)k;
			
			return LocationKind.Any;
		}
		
		/// <summary>
		/// Copies the entries from firstIdx onward, so 5 strings with firstIdx 2 give a 3-entry
		/// array. When nothing remains, ValueStrings is left as it was.
		/// </summary>
		public void SetValueStrings(string[] valueStrings, int firstIdx)
		{
			int length = valueStrings.Length - firstIdx;
			if(length > 0)
			{
				ValueStrings = new string[length];
				Array.Copy(valueStrings, firstIdx, ValueStrings, 0, length);
			}
		}
		
		/// <summary>
		/// Each getter returns a sentinel when its entry is missing: -1 for the segment id and
		/// location, MaxValue for the parameter and null for the callback.
		/// </summary>
		public int GetSegmentId()
		{
			return ValueStrings.Length > 0 ? Useful.TryParseInt(ValueStrings[0]) : -1;
		}
		
		public float GetRelLocation()
		{
			return ValueStrings.Length > 1 ? Useful.TryParseFloat(ValueStrings[1]) : -1f;
		}
		
		public int GetParameterInt()
		{
			return ValueStrings.Length > 2 && ValueStrings[2] != "-" ? Useful.TryParseInt(ValueStrings[2]) : Int32.MaxValue;
		}
		
		/// <summary>
		/// A StopPoint reads its wait time here. A missing value or "-" gives Single.MaxValue,
		/// which Update treats as a full stop with no timeout.
		/// </summary>
		public float GetParameterFloat()
		{
			return ValueStrings.Length > 2 && ValueStrings[2] != "-" ? Useful.TryParseFloat(ValueStrings[2]) : Single.MaxValue;
		}
		
		public string GetCallbackFunctionName()
		{
			return ValueStrings.Length > 3 ? ValueStrings[3] : null;
		}
	}
	
	
	/// <summary>
	/// CurrentDistance is the gap between the agent and the chase point. The wanted speeds are
	/// recomputed on every Update.
	/// </summary>
	public float CurrentDistance, CurrentWantedSpeed, FutureWantedSpeed, CurrentSpeedLimitOnSegment;
	GameObject agent, receiver;
	Transform pathPivotAgent;
	Vector3[] turnRadSpeedDist;
	float minDistThreshold;
	Path path;
	List<RoutePoint> route;
	/// <summary>
	/// Runs from the chase point's segment (First) back to the agent's segment (Last). Update trims
	/// the tail as the agent passes segments, and AdvanceToNextSegment prepends at the head.
	/// </summary>
	LinkedList<PathSegment> segmentsSpan;
	/// <summary>
	/// The chase point's position as a 0..1 fraction along Segment.
	/// </summary>
	float relLocSegment;
	SegProj projSegmentAgent;
	float timeWait;
	/// <summary>
	/// Nonzero while the chase point is held at a segment end whose parameters ask for a direction
	/// change; CheckPermissionToMove clears it.
	/// </summary>
	int forwardReverse;
	/// <summary>
	/// Taken from the start point's first value string. ChooseNextSegment prefers outgoing segments
	/// that carry this flavour.
	/// </summary>
	string crossRoadFlavour;
	
	
	/// <summary>
	/// segmentsSpan must exist before ResetRouteAndPath projects the pivot onto the path. The route
	/// list is kept by reference and consumed as points are reached.
	/// </summary>
	public ChasePoint(Path.AgentType agentType, GameObject agent, Transform pathPivotAgent, Vector3[] turnRadSpeedDist, float minDistThreshold, List<RoutePoint> route)
	{
		AgentType = agentType;
		this.agent = agent;
		this.turnRadSpeedDist = turnRadSpeedDist;
		this.minDistThreshold = minDistThreshold;
		
		segmentsSpan = new LinkedList<PathSegment>();
		
		ResetPathPivot(pathPivotAgent);
		ResetRouteAndPath(route);
		
		VelAlignmentFactor = 1f;
	}
	
	/// <summary>
	/// ResetSegmentsSpan sets the limit to 100000f, and this property reads exactly that value as
	/// no limit.
	/// </summary>
	public bool HasSpeedLimitOnSegment { get { return CurrentSpeedLimitOnSegment != 100000f; } }
	
	public float VelAlignmentFactor { get; set; }
	
	public Path.AgentType AgentType { get; private set; }
	
	public int PathById
	{
		get { return path != null ? path.PathId : -1; }
		// Setting the path, by id or directly through Path, rebuilds the span from the agent's
		// current position.
		set
		{
			path = Useful.UsePathsManager.GetPathById(value);
			ResetSegmentsSpan(true);
		}
	}
	
	public Path Path
	{
		get { return path; }
		set
		{
			path = value;
			ResetSegmentsSpan(true);
		}
	}
	
	public List<RoutePoint> Route
	{
		get { return route; }
		set { route = value; }
	}
	
	public GameObject Receiver
	{
		// Falls back to the agent when no receiver is set. Route callbacks go to Receiver, while
		// path events such as OnExtendPath go to the agent.
		get { return receiver != null ? receiver : agent; }
		set { receiver = value; }
	}
	
	public float WaitingTime
	{
		get { return timeWait; }
		set { timeWait = value; }
	}
	
	public bool ReachingFullStop { get; private set; }
	
	public LinkedList<PathSegment> SegmentsSpan { get { return segmentsSpan; } }
	
	/// <summary>
	/// Both throw when the span is empty, so they are valid only after a path has been set.
	/// </summary>
	public PathSegment Segment { get { return segmentsSpan.First.Value; } }
	
	public float RelLocSegment { get { return relLocSegment; } }
	
	PathSegment SegmentAgent { get { return segmentsSpan.Last.Value; } }
	
	public SegProj ProjSegmentAgent { get { return projSegmentAgent; } }
	
	
	public void ResetPathPivot(Transform pathPivotAgent)
	{
		this.pathPivotAgent = pathPivotAgent;
	}
	
	/// <summary>
	/// Removes the StartPoint from the route and takes its flavour and path. Without a start point,
	/// the current path and span are kept.
	/// </summary>
	public void ResetRouteAndPath(List<RoutePoint> route)
	{
		this.route = route;
		
		RoutePoint p = GetStartPoint();
		if(p != null)
		{
			if(p.ValueStrings != null)
				crossRoadFlavour = p.ValueStrings[0];
			
			path = Useful.UsePathsManager.GetPathById(p.PathId);
			ResetSegmentsSpan(true);
		}
	}
	
	/// <summary>
	/// An unforced call rebuilds only an empty span. A rebuild seeds the span with the single
	/// closest segment, puts the chase point at the agent's projection and clears the full-stop
	/// flag. With no path, the projection becomes null.
	/// </summary>
	public void ResetSegmentsSpan(bool forced)
	{
		if(segmentsSpan.Count > 0 && !forced) return;
		
		segmentsSpan.Clear();
		
		if(path != null)
		{
			SegProj proj = path.FindClosestSegmentProjection(pathPivotAgent.position, AgentType, true);
			
			segmentsSpan.AddFirst(proj.Segment);
			relLocSegment = proj.RelativeLoc;
			
			projSegmentAgent = proj;
			
			ReachingFullStop = false;
		}
		else
			projSegmentAgent = null;
		
		CurrentSpeedLimitOnSegment = 100000f;
	}
	
	
	/// <summary>
	/// Returns this frame's chase point position, or the pivot itself when there is no path.
	/// </summary>
	public Vector3 Update(float dt, float speed, float deceleration, float centrifugalFactor = 1f)
	{
		if(path == null) return pathPivotAgent.position;
		
		ResetSegmentsSpan(false);
		
		// The search is limited to segments already in the span, and the loop below drops tail
		// segments the agent has already passed.
		projSegmentAgent = Path.FindClosestSegmentProjection(pathPivotAgent.position, segmentsSpan, AgentType, false);
		
		while(SegmentAgent != projSegmentAgent.Segment)
			segmentsSpan.RemoveLast();
		
		// When the agent and the chase point share a segment, the chase point is never left behind
		// the agent's projection.
		if(Segment == SegmentAgent && relLocSegment < projSegmentAgent.RelativeLoc)
			relLocSegment = projSegmentAgent.RelativeLoc;
		
		// check distance behind of chase point
		
		Vector3 chasePointPos = Segment.GetPosition(relLocSegment);
		
		ComputeCurrentDistance(chasePointPos);
		
		// Speed at the agent's position also records the segment speed limit. The future speed at
		// the chase point is computed only when movement is allowed.
		CurrentWantedSpeed = GetSpeedForSegment(SegmentAgent, projSegmentAgent.RelativeLoc, true, centrifugalFactor);
		
		if(CheckPermissionToMove(dt, speed))
		{
			FutureWantedSpeed = GetSpeedForSegment(Segment, relLocSegment, false, centrifugalFactor);
			float minWantedSpeed = Mathf.Min(CurrentWantedSpeed, FutureWantedSpeed);
			
			float agentVel = speed * VelAlignmentFactor;
			// The lead distance comes from the table for the larger of the aligned speed and the
			// wanted minimum. It is capped by -v²/(2·deceleration), which is positive only for a
			// negative deceleration; for example, a wanted speed of 10 and a deceleration of -5
			// give a cap of 10.
			float distToChase = Mathf.Min(GetDistanceFromSpeed(agentVel < minWantedSpeed ? minWantedSpeed : agentVel), -minWantedSpeed * minWantedSpeed / (deceleration * 2f));
			
			if(CurrentDistance < distToChase)
			{
				float distMisssing = distToChase - CurrentDistance;
				// Each pass advances along Segment, with MovePosition reducing distMisssing.
				// Reaching the end (relLocSegment 1) may step onto the next segment and continue;
				// stopping short of the end ends the loop.
				while(distMisssing != 0f)
				{
					chasePointPos = Segment.MovePosition(ref relLocSegment, ref distMisssing, true);
					
					PathSegment nextSegment = null;
					
					// Only the head of the route can be reached, so route points must be listed in
					// travel order.
					RoutePoint rp = GetReachedRoutePoint();
					if(rp != null)
					{
						if(rp.Kind == LocationKind.CrossRoad)
						{
							// A missing parameter gives Int32.MaxValue as the id. When no outgoing
							// segment has that id, AdvanceToNextSegment falls back to choosing by
							// flavour. Forcing relLocSegment to 1 makes the segment-end branch
							// below run.
							nextSegment = ChooseNextSegment(Segment.PointEnd, rp.GetParameterInt());
							relLocSegment = 1f;
						}
						else if(rp.Kind == LocationKind.StopPoint)
						{
							// Snaps the chase point to the stop location and starts the wait.
							// Breaking out keeps the point there until CheckPermissionToMove lets
							// it go.
							relLocSegment = rp.GetRelLocation();
							timeWait = rp.GetParameterFloat();
							
							ReachingFullStop = timeWait == Single.MaxValue;
							
							chasePointPos = Segment.GetPosition(relLocSegment);
							
							FutureWantedSpeed = 0f;
							
							string callback = rp.GetCallbackFunctionName();
							if(callback != null) Receiver.SendMessage(callback, SendMessageOptions.DontRequireReceiver);
							
							break;
						}
						else if(rp.Kind == LocationKind.PathChangePoint)
						{
							// A path change rebuilds the span, so this pass cannot continue on the
							// old segment.
							TryChangePath(rp.GetParameterInt());
							break;
						}
						else if(rp.Kind == LocationKind.TriggerPoint)
						{
							// Trigger points do not stop the chase point, and the callback
							// receives the float parameter.
							Receiver.SendMessage(rp.GetCallbackFunctionName(), rp.GetParameterFloat(), SendMessageOptions.DontRequireReceiver);
						}
					}
					
					if(relLocSegment == 1f)
					{
						// At a segment end, a nonzero forward/reverse parameter holds the chase
						// point with zero future speed until the agent comes to rest.
						forwardReverse = Segment.PrmsForwardReverse();
						if(forwardReverse == 0) { if(!AdvanceToNextSegment(nextSegment)) break; }
						else { FutureWantedSpeed = 0f; break; }
					}
					else break;
				}
				
				ComputeCurrentDistance(chasePointPos);
			}
		}
		
		return chasePointPos;
	}
	
	/// <summary>
	/// While a wait runs, it counts down by dt and blocks movement. When the wait expires at the
	/// very start of a segment, the segment's path change is also tried. During a forward/reverse
	/// hold, the span moves on once the agent is nearly stopped (speed under 0.5) on the chase
	/// segment within minDistThreshold of its end; the old tail is dropped and the agent gets
	/// OnForwardReverse.
	/// </summary>
	bool CheckPermissionToMove(float dt, float speed)
	{
		if(timeWait > 0f)
		{
			timeWait -= dt;
			if(timeWait <= 0f)
			{
				if(relLocSegment == 0f)
					TryChangePath();
				
				return true;
			}
			else return false;
		}
		
		if(forwardReverse != 0)
		{
			if(speed < 0.5f && Segment == SegmentAgent && Segment.ConvertRelLocationToDist(1f - projSegmentAgent.RelativeLoc) < minDistThreshold)
			{
				AdvanceToNextSegment();
				segmentsSpan.RemoveLast();
				
				agent.SendMessage("OnForwardReverse", forwardReverse, SendMessageOptions.DontRequireReceiver);
				
				forwardReverse = 0;
			}
			
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Removes and returns the first StartPoint in the route, or returns null if there is none.
	/// </summary>
	RoutePoint GetStartPoint()
	{
		RoutePoint rp = null;
		for(int k = 0; k < route.Count; k++) if(route[k].Kind == LocationKind.StartPoint) { rp = route[k]; route.RemoveAt(k); break; }
		
		return rp;
	}
	
	/// <summary>
	/// A match needs the same path id, the same segment id and the chase point at or past the
	/// stored location. A matched point is removed from the route.
	/// </summary>
	RoutePoint GetReachedRoutePoint()
	{
		if(route.Count == 0) return null;
		
		RoutePoint routePoint = route[0];
		
		if(routePoint.PathId == PathById && routePoint.GetSegmentId() == Segment.SegmentId && relLocSegment >= routePoint.GetRelLocation())
		{
			route.RemoveAt(0);
			return routePoint;
		}
		
		return null;
	}
	
	/// <summary>
	/// Without an id, uses the current segment's change-path parameter. On success it replaces the
	/// path and rebuilds the span at the agent's position.
	/// </summary>
	bool TryChangePath(int changePathId = -1)
	{
		if(changePathId < 0)
			changePathId = Segment.PrmsChangePathId();
		
		if(changePathId >= 0)
		{
			Path nextPath = Useful.UsePathsManager.GetPathById(changePathId);
			if(nextPath != null)
			{
				path = nextPath;
				ResetSegmentsSpan(true);
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// With no id, returns the first choosable outgoing segment that carries the flavour, otherwise
	/// the first choosable one, otherwise null. With an id, returns the outgoing segment with that
	/// id, or null.
	/// </summary>
	PathSegment ChooseNextSegment(PathPoint point, int segmentId = -1)
	{
		PathSegment[] segmentsOut = point.SegmentsOut;
		
		if(segmentId < 0)
		{
			PathSegment defaultSegment = null;
			PathSegment s;
			
			for(int k = 0; k < segmentsOut.Length; k++)
			{
				s = segmentsOut[k];
				if(s.PrmsCanChoose(AgentType))
				{
					if(s.PrmsHasCrossRoadFlavour(crossRoadFlavour))
						return s;
					else if(defaultSegment == null)
						defaultSegment = s;
				}
			}
			
			return defaultSegment;
		}
		
		foreach(PathSegment s in segmentsOut)
			if(s.SegmentId == segmentId)
				return s;
		
		return null;
	}
	
	/// <summary>
	/// Returns true only when a new segment is prepended, and choosing the agent's own segment
	/// returns false. With no choice it tries, in order, extending the path, changing path, and
	/// signalling remove, resume or checkpoint by the segment's kind; if none applies it sets a
	/// full stop.
	/// </summary>
	bool AdvanceToNextSegment(PathSegment nextSegment = null)
	{
		if(nextSegment == null) nextSegment = ChooseNextSegment(Segment.PointEnd);
		
		if(nextSegment != null)
		{
			if(nextSegment != SegmentAgent)
			{
				segmentsSpan.AddFirst(nextSegment);
				relLocSegment = 0f;
				
				// The new head's own path-change parameter, if any, is applied at once.
				TryChangePath();
			}
			else return false;
		}
		else
		{
			// try extend path
			if(path.TryExtendPath(Segment))
				agent.SendMessage("OnExtendPath", SendMessageOptions.DontRequireReceiver);
			
			// else, try changing path
			else if(!TryChangePath())
			{
				// else, decide if path must be removed, paused/resumed or just full stop
				if(Segment.PrmsIsOfKind(PathSegment.ParamKind.RemovePath))
					agent.SendMessage("OnRemovePath", SendMessageOptions.DontRequireReceiver);
				else if(Segment.PrmsIsOfKind(PathSegment.ParamKind.ResumePath))
					agent.SendMessage("OnResumePath", SendMessageOptions.DontRequireReceiver);
				else if(Segment.PrmsIsOfKind(PathSegment.ParamKind.ReachedCheckpoint))
					agent.SendMessage("OnReachedCheckpoint", SendMessageOptions.DontRequireReceiver);
				else
				{
					FutureWantedSpeed = 0f;
					ReachingFullStop = true;
				}
			}
			
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// turnRadSpeedDist rows must rise in x (turn radius), with y as speed and z as lead distance.
	/// A radius past either end takes that end's speed, and a radius in between is interpolated;
	/// rows (10,5) and (30,15) with radius 20 give prop 0.5 and speed 10. The result is then capped
	/// by the segment speed limit.
	/// </summary>
	float GetSpeedForSegment(PathSegment segment, float relLocSegment, bool isCurrent, float centrifugalFactor)
	{
		float speed = Single.MinValue;
		
		float turnRadius = segment.GetTurnRadius(relLocSegment) * centrifugalFactor;
		int k = turnRadSpeedDist.Length - 1;
		if(turnRadius >= turnRadSpeedDist[k].x)
		{
			speed = turnRadSpeedDist[k].y;
		}
		else
		{
			for(; k > 0; k--)
			{
				if(turnRadius >= turnRadSpeedDist[k - 1].x)
				{
					Vector3 pe = turnRadSpeedDist[k - 1], pl = turnRadSpeedDist[k];
					float prop = (turnRadius - pe.x) / (pl.x - pe.x);
					speed = pe.y + prop * (pl.y - pe.y);
					break;
				}
			}
			if(speed == Single.MinValue) speed = turnRadSpeedDist[0].y;
		}
		
		float speedLimitOnSegment = segment.PrmsSpeedLimitMS(relLocSegment);
		if(isCurrent) CurrentSpeedLimitOnSegment = speedLimitOnSegment;
		
		return Mathf.Min(speed, speedLimitOnSegment);
	}
	
	/// <summary>
	/// Looks up the same table by speed (y) and returns the distance (z), clamped at both ends, so
	/// the rows must also rise in speed.
	/// </summary>
	float GetDistanceFromSpeed(float speed)
	{
		int k = turnRadSpeedDist.Length - 1;
		if(speed >= turnRadSpeedDist[k].y)
		{
			return turnRadSpeedDist[k].z;
		}
		else
		{
			for(; k > 0; k--)
			{
				if(speed >= turnRadSpeedDist[k - 1].y)
				{
					Vector3 tsd1 = turnRadSpeedDist[k - 1], tsd2 = turnRadSpeedDist[k];
					float prop = (speed - tsd1.y) / (tsd2.y - tsd1.y);
					return tsd1.z + prop * (tsd2.z - tsd1.z);
				}
			}
			return turnRadSpeedDist[0].z;
		}
	}
	
	
	/// <summary>
	/// Projects the pivot-to-chase vector onto the direction from the agent's path projection to
	/// the chase point, so the agent's sideways offset from the path is ignored.
	/// </summary>
	void ComputeCurrentDistance(Vector3 chasePos)
	{
		Vector3 normSegAgent = (chasePos - projSegmentAgent.Location).normalized;
		CurrentDistance = Mathf.Abs(Vector3.Dot(chasePos - pathPivotAgent.position, normSegAgent));
	}
	
	/// <summary>
	/// Walks from the agent's projection toward the head of the span by distAhead, starting each
	/// earlier node at 0. It never goes past the chase point and stops at the head when the
	/// distance runs out.
	/// </summary>
	public SegProj GetPositionAhead(float distAhead)
	{
		LinkedListNode<PathSegment> node = segmentsSpan.Last;
		float relLoc = projSegmentAgent.RelativeLoc;
		Vector3 pos = Vector3.zero;
		while(true)
		{
			pos = node.Value.MovePosition(ref relLoc, ref distAhead);
			
			if(node.Value == Segment && relLoc > relLocSegment)
			{
				relLoc = relLocSegment;
				pos = Segment.GetPosition(relLoc);
				break;
			}
			else if(distAhead == 0f || node.Previous == null) break;
			
			node = node.Previous;
			relLoc = 0f;
		}
		
		return new SegProj(node.Value, pos, pos, relLoc, true);
	}
	
	/// <summary>
	/// From the agent, alternately counts each segment's Position at half its length and its end
	/// point. It returns the first of these farther than distAheadMin and writes that distance
	/// back; if none is farther, distAheadMin becomes Single.MaxValue.
	/// </summary>
	public Vector3 GetNodesPositionAhead(ref float distAheadMin)
	{
		Vector3 nodePos = Vector3.zero;
		LinkedListNode<PathSegment> node = segmentsSpan.Last;
		
		float relLocSeg = projSegmentAgent.RelativeLoc;
		float distForward = projSegmentAgent.Segment.ConvertRelLocationToDist(relLocSeg);
		
		float dist = 0f;
		while(node != null)
		{
			PathSegment seg = node.Value;
			
			// end node of segment
			if(relLocSeg < 0.5f)
			{
				relLocSeg = 0.5f;
				
				float distSegEnd = seg.TotalLength * relLocSeg;
				dist += distSegEnd - distForward;
				nodePos = seg.Position;
				distForward = distSegEnd;
			}
			// start node of segment (at next iteration)
			else
			{
				float distSegStart = seg.TotalLength;
				dist += distSegStart - distForward;
				nodePos = seg.PointEnd.Position;
				relLocSeg = 0f;
				distForward = 0f;
				node = node.Previous;
			}
			
			if(dist > distAheadMin)
			{
				distAheadMin = dist;
				return nodePos;
			}
		}
		
		distAheadMin = Single.MaxValue;
		return nodePos;
	}
	
	public Vector3 GetNormalDirOnAgentSegment(bool planar)
	{
		Vector3 normDir = SegmentAgent.GetNormalDirection(projSegmentAgent.RelativeLoc);
		return planar ? Useful.GetPlanarVector(normDir) : normDir;
	}
	
	/// <summary>
	/// Checks the chase point's location first, then the agent's location when the two are on
	/// different segments.
	/// </summary>
	public bool VerifyOnFinalApproach()
	{
		if(Segment.PrmsFinalApproachLanding(relLocSegment))
			return true;
		else if(segmentsSpan.Count > 1)
		{
			if(SegmentAgent.PrmsFinalApproachLanding(projSegmentAgent.RelativeLoc))
				return true;
		}
		
		return false;
	}
	
	public bool VerifyAgentOnFinalApproachSegment()
	{
		if(segmentsSpan.Count > 0 && SegmentAgent.PrmsIsOfKind(PathSegment.ParamKind.FinalApproach))
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Sphere-casts from the agent along each leg of the span (segment ends, then the chase point)
	/// and sums the leg lengths into DistFromAgent. On a hit it reports a point 1.5 radii back from
	/// the hit's projection, together with the leg direction, and stops. With no hit, DirSegment
	/// stays zero.
	/// </summary>
	public ChasePointCollision VerifyCollisions(float colliderRadius, float upOffset)
	{
		ChasePointCollision cpc;
		cpc.PosOnSegment = Vector3.zero;
		cpc.DirSegment = Vector3.zero;
		cpc.DistFromAgent = 0f;
		
		Vector3 upAhead = new Vector3(0f, upOffset, 0f);
		
		// test obstacles from agent to chase segment
		Vector3 pos1 = agent.transform.position, pos2;
		for(LinkedListNode<PathSegment> node = segmentsSpan.Last; node != null; node = node.Previous)
		{
			PathSegment segment = node.Value;
			pos2 = segment != Segment ? segment.PointEnd.Position : Segment.GetPosition(relLocSegment);
			
			Vector3 vel = pos2 - pos1;
			float dist = vel.magnitude;
			if(dist > 0.01f)
			{
				vel /= dist;
				
				RaycastHit hit;
				if(Physics.SphereCast(pos1 + upAhead, colliderRadius, vel, out hit, dist, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
				{
					SegProj proj = segment.FindPointProjection(hit.point);
					
					dist = colliderRadius * 1.5f;
					cpc.PosOnSegment = proj.Location - vel * dist;
					cpc.DirSegment = vel;
					// A hit leg adds only the hit distance less the back-off, never the full leg.
					cpc.DistFromAgent += Mathf.Max(0f, hit.distance - dist);
					
					break;
				}
			}
			
			pos1 = pos2;
			cpc.DistFromAgent += dist;
		}
		
		return cpc;
	}
	
	/// <summary>
	/// Probes only the stretch between fromDistAhead and toDistAhead, following each first outgoing
	/// segment rather than the span. A negative start probes from the agent over toDistAhead;
	/// otherwise the length is the difference, so 5 and 20 give 15. The window then grows by two
	/// radii, and NoCollisionCheck segments are skipped.
	/// </summary>
	public ChasePointCollision VerifyCollisions(float colliderRadius, float upOffset, float fromDistAhead, float toDistAhead)
	{
		ChasePointCollision cpc;
		cpc.PosOnSegment = Vector3.zero;
		cpc.DirSegment = Vector3.zero;
		cpc.DistFromAgent = fromDistAhead;
		
		if(fromDistAhead < 0f)
			fromDistAhead = 0f;
		else
			toDistAhead -= fromDistAhead;
		
		if(toDistAhead <= 0f) return cpc;
		
		float relLoc = ProjSegmentAgent.RelativeLoc;
		PathSegment segment = SegmentAgent;
		Vector3 pos1;
		// Walks fromDistAhead to reach the probe start. A dead end returns no collision.
		do
		{
			if(relLoc == 1f)
			{					
				if(segment.PointEnd.SegmentsOut.Length > 0) { segment = segment.PointEnd.SegmentsOut[0]; relLoc = 0f; }
				else return cpc;
			}
			pos1 = segment.MovePosition(ref relLoc, ref fromDistAhead);
		}
		while(fromDistAhead > 0f);
		
		Vector3 upAhead = new Vector3(0f, upOffset, 0f);
		
		toDistAhead += colliderRadius + colliderRadius;
		
		// test obstacles from agent to chase segment
		Vector3 pos2;
		while(toDistAhead > 0f)
		{
			float dist = toDistAhead;
			pos2 = segment.MovePosition(ref relLoc, ref toDistAhead);
			
			dist -= toDistAhead;
			if(dist > 0.01f && !segment.PrmsIsOfKind(PathSegment.ParamKind.NoCollisionCheck))
			{
				Vector3 vel = (pos2 - pos1) / dist;
				
				RaycastHit hit;
				if(Physics.SphereCast(pos1 + upAhead, colliderRadius, vel, out hit, dist, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
				{
					SegProj proj = segment.FindPointProjection(hit.point);
					
					dist = colliderRadius * 1.5f;
					cpc.PosOnSegment = proj.Location - vel * dist;
					cpc.DirSegment = vel;
					cpc.DistFromAgent += Mathf.Max(0f, hit.distance - dist);
					
					break;
				}
			}
			
			if(relLoc == 1f)
			{					
				if(segment.PointEnd.SegmentsOut.Length > 0) { segment = segment.PointEnd.SegmentsOut[0]; relLoc = 0f; }
				else break;
			}
			
			pos1 = pos2;
			cpc.DistFromAgent += dist;
		}
		
		return cpc;
	}
}

/// <summary>
/// A zero DirSegment means no hit, which HasCollided reports.
/// </summary>
public struct ChasePointCollision
{
	public Vector3 PosOnSegment, DirSegment;
	public float DistFromAgent;
	
	
	public bool HasCollided { get { return DirSegment != Vector3.zero; } }
}
