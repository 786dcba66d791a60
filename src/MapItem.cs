using UnityEngine;

/// <summary>
/// A map item displays a map marker for a world object.
/// Preferred: add the map item to map items on Start/OnEnable, remove it on OnDisable; on-demand creation leads to errors
/// </summary>
public class MapItem
{
	public Transform TargetTrans;                   // the main transform of the displayed object
	public Transform MarkerTrans;                   // position, rotation, scale
	public UISprite Marker;                         // sprite

	public MapItem(MonoBehaviour target, GameObject prefab, Transform parent) {
		TargetTrans = target.transform;
		GameObject markerGO = GameObject.Instantiate(prefab);
		MarkerTrans = markerGO.transform;
		MarkerTrans.parent = parent;
		MarkerTrans.localPosition = Vector3.zero;
		MarkerTrans.localRotation = Quaternion.identity;
		MarkerTrans.localScale = prefab.transform.localScale;
		// The first UISprite, inactive ones included, is taken as the marker sprite. A prefab
		// without any UISprite throws here.
		Marker = markerGO.GetComponentsInChildren<UISprite>(true)[0];
		GameObject markerSpriteGO = Marker.gameObject;
		// Only the root and that sprite's object take the parent's layer. Other children keep the
		// prefab's layer.
		int layer = parent.gameObject.layer;
		markerGO.layer = layer;
		markerSpriteGO.layer = layer;
	}

	public bool IsDestroyed {

		// Unity's overloaded == makes a destroyed sprite compare equal to null, so this turns true
		// once the marker object is destroyed.
		get { return (Marker == null); }
	}

	/// <summary>
	/// 'param' is the alpha for checkpoints and the scale factor for runways; the other types
	/// ignore it. Returns null for silent checkpoints, so callers must check.
	/// </summary>
	public static MapItem Create(MonoBehaviour target, GameObject prefab, Transform parent, float param = 0.5f) {
		if (target is Checkpoint) {
			Checkpoint cp = target as Checkpoint;
			if (cp.IsSilent)
				return null;
			return new MapItemCheckpoint(cp, prefab, parent, param);
		}
		else if (target is PhysSystem) {
			return new MapItemPhysSystem(target as PhysSystem, prefab, parent);
		}
		else if (target is Runway) {
			return new MapItemRunway(target as Runway, prefab, parent, param);
		}
		else if (target is PathPoint) {
			return new MapItemPathPoint(target as PathPoint, prefab, parent);
		}
		else {
			return new MapItem(target, prefab, parent);
		}
	}

	/// <summary>
	/// Marker is not cleared here. IsDestroyed turns true only after Unity actually destroys the
	/// object, at the end of the frame.
	/// </summary>
	public void DestroyMarker() {
		if (MarkerTrans != null) {
			GameObject.Destroy(MarkerTrans.gameObject);
			MarkerTrans = null;
		}
	}

	public void SetPosOnly(Vector3 posWS, float scaleFactor, Vector3 worldOrigin) {
		// The map plane uses world X/Z as marker X/Y. Example: pos (110,_,250), origin
		// (100,_,200), scale 0.5 -> marker (5, 25).
		Vector3 localPosWS = posWS - worldOrigin;
		Useful.ChangeTransformLocalPos(MarkerTrans, Useful.ElemName.XY, localPosWS.x * scaleFactor, localPosWS.z * scaleFactor);
	}

	/// <summary>
	/// Map is facing north (marker pos relative to worldOrigin).
	/// </summary>
	public virtual bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin) {
		if (TargetTrans == null)
			return false;

		Vector3 localPosWS = TargetTrans.position - worldOrigin;
		Useful.ChangeTransformLocalPos(MarkerTrans, Useful.ElemName.XY, localPosWS.x * scaleFactor, localPosWS.z * scaleFactor);
		// The scale is set uniformly to zoomFactorInv, e.g. zoom factor 2 passed as 0.5.
		MarkerTrans.localScale = new Vector3(zoomFactorInv, zoomFactorInv, zoomFactorInv);
		return true;
	}

	public virtual bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, float scaleFactor, float offsetY) {
		if (TargetTrans == null)
			return false;

		// localPos = refAC to target
		// refFlatFwd/right: must be horizontal, so that relation is correct (ie percentages of each other), assumes target at AC height (or ignore Y)

		Vector3 localPos = TargetTrans.position - refPos;
		// Projects onto the flat axes. Example: target 30 right and 40 ahead, scale 0.1, offsetY 5
		// -> (3, 9).
		float localX = Vector3.Dot(localPos, refFlatRight);
		float localY = Vector3.Dot(localPos, refFlatFwd);

		MarkerTrans.localPosition = new Vector3(localX * scaleFactor, localY * scaleFactor + offsetY, 0f);

		// float.MinValue means "no heading", and the marker rotation is left unchanged.
		if (refHeading != float.MinValue) {
			// DeltaAngle returns [-180,180]. Example: target 350, ref 10 -> 20.
			float markerDiff = Mathf.DeltaAngle(TargetTrans.eulerAngles.y, refHeading);
			MarkerTrans.localEulerAngles = new Vector3(0f, 0f, markerDiff);
		}
		return true;
	}
}

/// <summary>
/// MapItem for a 'Checkpoint' instance (supports: refresh (create/destroy objects) and aggregated visibility changes).
/// Visibility alpha value for checkpoint markers in fullscreen map is set by the owner of the MarkersManager. Refresh appropriately.
/// </summary>
public sealed class MapItemCheckpoint : MapItem
{
	public Checkpoint Checkpoint;
	public int SetVisible;                           // runtime state of visibility/alpha (by default 0 at init in MapItem constructor): 0 -> undefined (start), 1 -> set as visible, 4 -> set as invisible, 8 -> gradual: get visible, greater (than 4 and 8) -> gradual: get invisible

	public MapItemCheckpoint(Checkpoint checkpoint, GameObject prefab, Transform parent, float alpha = 0.5f) : base(checkpoint, prefab, parent) {
		Checkpoint = checkpoint;
		// Replaces the transform the base constructor took, so positions follow the checkpoint's
		// focal point.
		TargetTrans = Checkpoint.FocalTrans;
		// Overrides the identity rotation set by the base constructor.
		MarkerTrans.localEulerAngles = prefab.transform.localEulerAngles;
		Marker.alpha = alpha;
		SetVisible = 0;
	}

	public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin) {
		if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin))
			return false;

		return UpdateVisibility();
	}

	public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, float scaleFactor, float offsetY) {
		// Passes float.MinValue so the compass marker is never rotated.
		if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, float.MinValue, scaleFactor, offsetY))
			return false;		// AC heading undefined (as the marker is for the Compass)

		return UpdateVisibility();
	}

	private bool UpdateVisibility() {
		// A collected checkpoint returns false, even though its position was already updated.
		if (Checkpoint.IsCollected != Checkpoint.Collected.TBD)
			return false;

		// maintain the 'IsVisibleNow' states of several objects in the map item (checkpoint, marker, other)
		if (SetVisible == 0) {
			if (Checkpoint.IsVisibleNow) {          // visible to start?
				Marker.alpha = 1f;
				SetVisible = 1;
			}
			//else no change, for now
		}
		else if (SetVisible > 1) {
			// Values above 1 toggle between 8 (alpha 1) and 4 (alpha 0), writing alpha only when
			// the state changes.
			if (Checkpoint.IsVisibleNow) {
				if (SetVisible != 8) {
					Marker.alpha = 1f;
					SetVisible = 8;
				}
				//else no change
			}
			else if (SetVisible != 4) {
				Marker.alpha = 0f;
				SetVisible = 4;
			}
			//else no change
		}
		//else no change
		return true;
	}

	/// <summary>
	/// A null prefab means remove; otherwise markers are added for all checkpoints without checking
	/// for existing ones.
	/// </summary>
	public static void Refresh(ArrayR<MapItem> items, Mission mission, GameObject prefab = null, Transform parent = null, float alpha = 0.5f) {
		if (prefab == null) {           // remove existing MapItemCheckpoint's
			// Iterates backwards because ReplaceWithLast moves the last item into slot i.
			for (int i = items.Count - 1; i >= 0; i--) {
				if (items[i] is MapItemCheckpoint) {
					Checkpoint cp = (items[i] as MapItemCheckpoint).Checkpoint;
					// The mission's MarkerCP keeps its marker across removals.
					if (cp != mission.MissionsMng.MarkerCP) {
						items[i].DestroyMarker();
						items.ReplaceWithLast(i);
					}
				}
			}
		}
		else {                          // create new marker for active Checkpoints
			ArrayR<Checkpoint> checkpoints = mission.AllCheckpoints;
			// An alpha of 1 or more is kept even when inactive checkpoints are hidden.
			if (alpha < 1f && mission.MapHideInactiveCheckpoints)
				alpha = 0f;

			foreach (Checkpoint cp in checkpoints) {
				MapItem mi = MapItem.Create(cp, prefab, parent, alpha);
				if (mi != null)
					items.Add(mi);
			}
		}
	}

	public static int OperationRefreshRemCP;		// for statistics
	public static int OperationRefreshSetCP;
}

/// <summary>
/// MapItem for a 'PhysSystem' instance (supports: refresh (create/destroy objects)).
/// </summary>
public sealed class MapItemPhysSystem : MapItem
{
	public PhysSystem PhysSystem;

	public MapItemPhysSystem(PhysSystem physSystem, GameObject prefab, Transform parent) : base(physSystem, prefab, parent) {
		PhysSystem = physSystem;
	}

	public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin) {
		if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin))
			return false;
		if (PhysSystem.IsMostlyDestroyed)
			return false;

		// The heading is negated for the UI Z rotation, as runway and path point markers do with
		// eulerAngles.y.
		MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -PhysSystem.Heading);
		return true;
	}

	public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, float scaleFactor, float offsetY) {
		if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, refHeading, scaleFactor, offsetY))
			return false;
		if (PhysSystem.IsMostlyDestroyed)
			return false;

		// The marker of the currently controlled system is hidden on the compass.
		Marker.alpha = (Useful.UseCrtControllable.PhysSystem == PhysSystem) ? 0f : 1f;
		return true;
	}

	public static void Refresh(ArrayR<MapItem> items, Mission mission, int prevLastUsedUniqueId, GameObject prefabAircraft, GameObject prefabVehicle, Transform parent) {
		// add map markers only for mission objects newer than prevLastUsedUniqueId
		System.Collections.Generic.List<Mission.MsObj> objs = mission.MissionObjects;

		// Walks from the newest object and stops at the first id not above prevLastUsedUniqueId.
		// This relies on MissionObjects being ordered by ascending UniqueId.
		for (int i = objs.Count - 1; i >= 0; i--) {
			Mission.MsObj msObj = objs[i];
			if (msObj.UniqueId > prevLastUsedUniqueId) {					// new MsObj
				if (msObj.GameObjReference != null) {
					PhysSystem phsSystem = msObj.GameObjReference.GetComponent<PhysSystem>();
					if (phsSystem != null) {
						GameObject prefabAddObj;
						// Only aircraft and vehicles get markers; other system types are skipped.
						if (phsSystem.TypeSystem == PhysTypeSystem.Aircraft)
							prefabAddObj = prefabAircraft;
						else if (phsSystem.TypeSystem == PhysTypeSystem.Vehicle)
							prefabAddObj = prefabVehicle;
						else
							continue;

						MapItemPhysSystem mi = new MapItemPhysSystem(phsSystem, prefabAddObj, parent);		// no static creator
						items.Add(mi);
					}
				}
			}
			else
				break;
		}
	}
}

public sealed class MapItemRunway : MapItem
{
	public Runway Runway;

	public MapItemRunway(Runway runway, GameObject prefab, Transform parent, float scaleFactor) : base(runway, prefab, parent) {
		Runway = runway;
		SetRunwayMarkerLength(scaleFactor);
		MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -TargetTrans.eulerAngles.y);
	}

	public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, float scaleFactor, float offsetY) {
		if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, refHeading, scaleFactor, offsetY))
			return false;

		SetRunwayMarkerLength(scaleFactor);
		return true;
	}

	private void SetRunwayMarkerLength(float scaleFactor) {
		// Example: a 2000 m runway at scale 0.01 -> sprite Y scale 20.
		float runwayMarkerLength = Runway.Length * scaleFactor;
		// Skips the transform write when the length is unchanged.
		if (Marker.transform.localScale.y != runwayMarkerLength)
			Useful.ChangeTransformLocalScale(Marker.transform, Useful.ElemName.Y, runwayMarkerLength);
	}
}

public sealed class MapItemPathPoint : MapItem
{
	public PathPoint PathPoint;

	public MapItemPathPoint(PathPoint pathPoint, GameObject prefab, Transform parent) : base(pathPoint, prefab, parent) {
		PathPoint = pathPoint;
	}

	public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin) {
		if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin))
			return false;

		MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -TargetTrans.eulerAngles.y);
		return true;
	}
}

public sealed class MapItemFixed : MapItem
{
	public MapItemFixed(MonoBehaviour target, GameObject prefab, Transform parent) : base(target, prefab, parent) {
	}

	/// <summary>
	/// Never moves and always reports success.
	/// </summary>
	public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin) {
		return true;	// fixed on map
	}
}
