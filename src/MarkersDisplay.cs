using System;
using UnityEngine;

/// <summary>
/// Shows markers for various types of targets with automatic management (expects an empty/inactive prefab container).
/// </summary>
public class MarkersDisplay : MonoBehaviour
{
	#region Inner classes

	/// <summary>
	/// Ally is contextual (eg. basic: player's Team is based on faction's definition; mission: player's Team is based on Aircraft type, which may differ from faction's definition).
	/// </summary>
	public enum Relation : int
	{
		/// <summary>
		/// Values index ColorsRelation, which needs at least 4 entries.
		/// </summary>
		Neutral, Enemy, Ally, Own		// indexed for auto-setting colors
	};

	/// <summary>
	/// Values index ScaleFactors for markers flagged ScaleAtDistance.
	/// </summary>
	public enum TargetType : int		// used for target specific scaling of GameObjects
	{
		Checkpoint, Aircraft, Missile, Vehicle, Person, Runway = 7,
		AimPoint = 10,
		MapMarker = 20
	};

	[Flags]
	public enum VisualType : byte
	{
		ShowArrow = 1, ShowTarget = 2, ShowAllBasic = ShowArrow | ShowTarget, ShowLabel = 4, AdjustLabelPos = 8,
		ScaleAtDistance = 32, ScaleWhenTilted = 64,
		DrawWhenOutside = 128
	};

	[Serializable]
	public sealed class Marker
	{
		public int UniqueId;                                // for HUD update; assigned on add

		public MonoBehaviour Target;                        // if checkpoint then Checkpoint.FocalTrans (initial), else should be main transform
		public Transform FocalTrans;						// may change

		public TargetType TargetType;
		public Relation Relation;                           // default: Neutral

		public GameObject InstArrow;                        // not null if created
		public GameObject InstTarget;                       // not null if created
		public UILabel Label;                               // not null if label part of instance: prefab must have UILabel first and ensure there's always one on top-right from target then

		public VisualType Visual;

		public bool GetVisualFlag(VisualType visualFlag) {
			return ((Visual & visualFlag) != 0);
		}

		/// <summary>
		/// With alterUIItems, only the single flags ShowArrow, ShowTarget and ShowLabel change UI
		/// objects. Combined or other flags only change Visual.
		/// </summary>
		public void SetVisualFlag(VisualType visualFlag, bool on = true, bool alterUIItems = false) {
			if (on)
				Visual |= visualFlag;
			else
				Visual &= ~visualFlag;
			if (alterUIItems) {
				switch (visualFlag) {
					case VisualType.ShowArrow:
						if (InstArrow != null)
							InstArrow.SetActive(on);
						break;
					case VisualType.ShowTarget:
						if (InstTarget != null)
							InstTarget.SetActive(on);
						break;
					case VisualType.ShowLabel:
						if (Label != null)
							Label.enabled = on;
						break;

				}
			}
		}

		public void AlterUIItems() {
			if (InstArrow != null)
				InstArrow.SetActive(((Visual & VisualType.ShowArrow) != 0));
			if (InstTarget != null)
				InstTarget.SetActive(((Visual & VisualType.ShowTarget) != 0));
			if (Label != null)
				Label.enabled = ((Visual & VisualType.ShowLabel) != 0);
		}

		public void DestroyInstances() {
			if (InstArrow != null)
				Destroy(InstArrow);
			if (InstTarget != null)
				Destroy(InstTarget);
		}
	}

	#endregion

	// settings
	public Transform ParentMarkers;                         // inactive container to instantiate in

	[Space(5f)]
	public GameObject PrefabArrow;

	public GameObject[] PrefabsTargetTypes;                 // target/marker instances

	[Space(5f)]
	public Vector2 LabelOffset;                             // direction of this offset vector determines which direction the label is from the Marker-instance, relative to the HUD screen, when behind the HUD

	public Vector4[] ScaleFactors;							// scale weight distance/weight (distance relative to camera forward), indexed by TargetType

	[Space(5f)]
	public Color[] ColorsRelation;                          // see 'Relation' enum

	// state
	private ArrayR<Marker> markers;
	private int nextUniqueId;

	private float messageTimer;                  // management stuff

	// view
	private Camera cam;										// set after map layer is enabled
	private float aspect;									// UI aspet ratio
	private float hOver2, wOver2;

	#region Public methods

	/// <summary>
	/// Must run before any marker is added or the camera update runs.
	/// </summary>
	public void OneTimeInit() {
		markers = new ArrayR<Marker>(0, 4);
	}

	/// <summary>
	/// Add a marker to the HUD display for the target. Returns unique ID which may be used to remove/refresh the marker.
	/// </summary>
	/// <param name="variant">depending on variant of marker (init is based on the object, such as whether a Checkpoint is flag, trigger or radio object)</param>
	public int AddMarker(MonoBehaviour target, int variant = 0) {
		int prefabIndex = -1;
		bool hasArrow = false;

		Marker marker = new Marker();
		// Ids only increase and are never reused, even after removal.
		marker.UniqueId = nextUniqueId++;
		marker.Target = target;
		marker.FocalTrans = target.transform;
		marker.Visual |= VisualType.ShowAllBasic;
		marker.Relation = Relation.Own;

		// marker parameters depend on target
		if (target is Checkpoint) {
			Checkpoint cp = (target as Checkpoint);
			marker.TargetType = TargetType.Checkpoint;
			marker.FocalTrans = cp.FocalTrans;

			// Flag checkpoints get only a target instance; other checkpoints get only an arrow,
			// since prefabIndex stays -1.
			marker.SetVisualFlag(VisualType.DrawWhenOutside);
			if (cp.TypeCheckpoint == Checkpoint.CheckType.Flag) {
				prefabIndex = 0;
				marker.SetVisualFlag(VisualType.ScaleAtDistance);
			}
			else {
				hasArrow = true;
				// The cast assumes every Trigger-type checkpoint is a CheckpointTrigger.
				if (cp.TypeCheckpoint == Checkpoint.CheckType.Trigger && (cp as CheckpointTrigger).Trigger == CheckpointTrigger.TriggerType.MapMarker) {
					marker.TargetType = TargetType.MapMarker;
					marker.Relation = Relation.Neutral;
				}
			}
		}
		else if (target is AimPoint) {
			marker.TargetType = TargetType.AimPoint;
			AimPoint.TypeAim tat = (target as AimPoint).TypeAimPoint;
			marker.SetVisualFlag(VisualType.DrawWhenOutside, (tat != AimPoint.TypeAim.Orbit));
			if (tat == AimPoint.TypeAim.Orbit)
				marker.SetVisualFlag(VisualType.ScaleWhenTilted);
			// The prefab index equals the aim type's enum value.
			prefabIndex = (int) tat;
		}
		else if (target is AircraftPhysics) {
			marker.TargetType = TargetType.Aircraft;
			marker.SetVisualFlag(VisualType.ShowLabel | VisualType.AdjustLabelPos | VisualType.DrawWhenOutside);
			// Variant 0 uses a plain marker; any other variant adds an arrow and uses prefab 8.
			if (variant == 0)
				prefabIndex = 7;
			else {
				prefabIndex = 8;
				hasArrow = true;
			}
		}
		else if (target is AircraftTanker) {
			marker.TargetType = TargetType.Aircraft;
			marker.SetVisualFlag(VisualType.ShowLabel | VisualType.DrawWhenOutside);
			prefabIndex = 7;
		}

		// Other target types get no instances but are still stored and get an id.
		Color color = ColorsRelation[(int)marker.Relation];

		// Pass 0 creates the arrow, pass 1 the target instance.
		for (int j = 0; j < 2; j++) {
			GameObject refPrefab = null;
			if (j == 0) {
				if (hasArrow)
					refPrefab = PrefabArrow;
			}
			else {
				if (prefabIndex >= 0)
					refPrefab = PrefabsTargetTypes[prefabIndex];
			}

			if (refPrefab != null) {
				GameObject inst = Instantiate<GameObject>(refPrefab);
				if (j == 0)
					marker.InstArrow = inst;
				else
					marker.InstTarget = inst;

				Transform trans = inst.transform;
				trans.parent = ParentMarkers;
				trans.localPosition = refPrefab.transform.localPosition;
				trans.localRotation = refPrefab.transform.localRotation;
				trans.localScale = refPrefab.transform.localScale;

				// set color and delete continuous rendering flag (while inactive, so can't throw error)
				UISprite[] sprites = inst.GetComponentsInChildren<UISprite>(true);
				foreach (UISprite sprite in sprites) {
					// Setting color also overwrites alpha, so the prefab's alpha is restored
					// afterwards.
					float alpha = sprite.alpha;
					sprite.color = color;
					sprite.alpha = alpha;
				}

				// set text color
				UILabel[] texts = inst.GetComponentsInChildren<UILabel>(true);
				// Every label takes the color, but only the first becomes marker.Label, which
				// AdjustLabelPos moves.
				if (texts.Length > 0) {             // set only the first label (others are for FPS widget), top-right from target
					marker.Label = texts[0];
					foreach (UILabel text in texts)
						text.color = color;
				}
			}
		}

		// Syncs active states with the flags before the first camera update.
		marker.AlterUIItems();
		markers.Add(marker);
		return marker.UniqueId;
	}

	public bool RemoveMarker(MonoBehaviour target) {
		// Removes only the first marker matching the target.
		int index = markers.FindByPredicate(m => (m.Target == target));
		if (index >= 0) {
			markers[index].DestroyInstances();
			markers.RemAt(index);
			return true;
		}
		return false;
	}

	public bool RemoveMarker(int uniqueId) {
		int index = markers.FindByPredicate(m => (m.UniqueId == uniqueId));
		if (index >= 0) {
			markers[index].DestroyInstances();
			markers.RemAt(index);
			return true;
		}
		return false;
	}

	public void RemoveAllMarkersOfType(TargetType targetType) {
		for (int i = markers.Count - 1; i >= 0; i--) {
			if (markers[i].TargetType == targetType) {
				markers[i].DestroyInstances();
				markers.RemAt(i);
			}
		}
	}

	public void RemoveAllMarkers() {
		// MapMarker markers keep their instances and survive. The last one met while walking
		// backwards, the lowest index, is re-added.
		Marker mm = null;		// should never be more than one
		for (int i = markers.Count - 1; i >= 0; i--) {
			if (markers[i].TargetType == TargetType.MapMarker)
				mm = markers[i];
			else
				markers[i].DestroyInstances();
		}
		markers.Clear(true, true);
		if (mm != null)
			markers.Add(mm);
	}

	public Marker GetMarker(int uniqueId) {
		int index = markers.FindByPredicate(m => m.UniqueId == uniqueId);
		if (index >= 0)
			return markers[index];
		return null;
	}

	public void RefreshMarkerVisual(MonoBehaviour target, VisualType visualFlag, bool flagOn) {		// not much effecient
		int index = markers.FindByPredicate(m => (m.Target == target));
		if (index >= 0) {
			Marker marker = markers[index];
			marker.SetVisualFlag(visualFlag, flagOn, alterUIItems: true);
		}
	}

	/// <summary>
	/// Updates position & rotation of the indicator based on whether the world point is behind the screen. Returns false if behind the screen.
	/// </summary>
	public bool RefreshExternalIndicator(Transform indicator, Vector3 worldPoint, Vector3 worldRightDir, float lerp = 0.3f) {
		// Returns false until the first camera update has set the camera.
		if (cam == null)
			return false;

		Vector3 prevPos = indicator.position;
		Vector3 viewportPoint = cam.WorldToViewportPoint(worldPoint);
		if (ClipIndicatorInsideScreen(indicator, viewportPoint, drawWhenOutside: false, rotate: false)) {
			Vector3 viewportPointAt1m = cam.WorldToViewportPoint(worldPoint + worldRightDir);
			// The offset of one world unit is enlarged so the direction survives the 0.01
			// threshold below.
			Vector3 vectorTo = (viewportPointAt1m - viewportPoint) * 1000;		// chosen !=1000 but big, as model uses flat plane, while viewport space is spherical
			vectorTo.z = 0f;		// flat plane
			const float dotThreshold = 0.01f;
			// Rotation is skipped when the projected direction is too short to be reliable.
			if (vectorTo.sqrMagnitude > dotThreshold) {
				vectorTo.Normalize();
				float angle = Vector3.Angle(Vector3.right, vectorTo);
				if (vectorTo.y < 0f)
					angle = -angle;
				Useful.ChangeTransformLocalEulers(indicator, Useful.ElemName.Z, angle);
			}
			// Smooths movement: with lerp 0.3, the indicator moves 30% of the way to the new
			// position per call.
			indicator.position = Vector3.Lerp(prevPos, indicator.position, lerp);
			return true;
		}
		return false;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Called by cam move/on enable.
	/// </summary>
	private void UpdateOnCameraMoved(Camera mainCamera) {
		// set for current camera (cross check: ensure it's ok if at runtime the two cameras are alternated, although not useful)
		if (cam == null) {
			cam = mainCamera;
			aspect = Useful.UseScreenAspect;
			hOver2 = Useful.UseUIScreenHeight * 0.5f;
			wOver2 = hOver2 * aspect;
		}

		foreach (Marker marker in markers) {
			if (marker.Target == null)
				continue;								// never expected except lazy programmer

			// A negative z means the focal point is behind the camera.
			Vector3 viewportPoint = cam.WorldToViewportPoint(marker.FocalTrans.position);
			if (marker.InstArrow != null && marker.GetVisualFlag(VisualType.ShowArrow))
				ClipIndicatorInsideScreen(marker.InstArrow.transform, viewportPoint, drawWhenOutside: true, rotate: true);

			if (marker.InstTarget != null && marker.GetVisualFlag(VisualType.ShowTarget)) {
				Transform markerTformTarget = marker.InstTarget.transform;
				ClipIndicatorInsideScreen(markerTformTarget, viewportPoint, marker.GetVisualFlag(VisualType.DrawWhenOutside), rotate: false);
				if (marker.GetVisualFlag(VisualType.ScaleAtDistance)) {
					const int indexDist0 = 0, indexDist1 = 1, indexScaleMin = 2, indexScaleMax = 3;
					Vector4 dsFactor = ScaleFactors[ (int) marker.TargetType];
					// Example: distances 10..100, scales 1..0.5, z 55 -> 0.75. Behind the camera,
					// the max scale is used.
					float scaleFactor = (viewportPoint.z > 0f) ? Mathf.Lerp(dsFactor[indexScaleMin], dsFactor[indexScaleMax], Mathf.InverseLerp(dsFactor[indexDist0], dsFactor[indexDist1], viewportPoint.z)) : dsFactor[indexScaleMax];
					Useful.ChangeTransformLocalScale(markerTformTarget, Useful.ElemName.XY, scaleFactor, scaleFactor);
				}
				else {
					if (marker.GetVisualFlag(VisualType.ScaleWhenTilted)) {						// target behaviour (display mode/alterations)
						Vector3 localScale = markerTformTarget.localScale;
						float origScaleY = localScale.x;            // the prefab scale is uniform
						// Shrinks Y by how far the target's up axis faces the camera: 1 face-on, 0
						// edge-on.
						float newScaleY = Vector3.Dot(-cam.transform.forward, marker.FocalTrans.up) * origScaleY;
						Useful.ChangeTransformLocalScale(markerTformTarget,Useful.ElemName.Y, newScaleY);
					}
					else if (marker.GetVisualFlag(VisualType.AdjustLabelPos)) {
						Vector3 localPos = markerTformTarget.localPosition;
						// Puts the label on the side of the marker facing the screen centre.
						float posX = -Mathf.Sign(localPos.x) * LabelOffset.x;
						float posY = -Mathf.Sign(markerTformTarget.localPosition.y) * LabelOffset.y;
						Useful.ChangeTransformLocalPos(marker.Label.transform, Useful.ElemName.XY, posX, posY);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clip Inside the screen (returns true if inside screen or draws HUD indicator at the edges of the screen).
	/// </summary>
	/// <param name="viewportPoint"> normalized [0,1] viewport point of game object to display a HUD indicator for</param>
	/// <param name="drawWhenOutside">whether to draw an indicator when outside screen bounds</param>
	private bool ClipIndicatorInsideScreen(Transform indicator, Vector3 viewportPoint, bool drawWhenOutside, bool rotate) {
		// Maps [0,1] to [-1,1], so (0,0) is the screen centre.
		viewportPoint.x = viewportPoint.x * 2f - 1f;		// set point to [-1,1] labiel (not done for the lineToPoint coords, and not necessary)
		viewportPoint.y = viewportPoint.y * 2f - 1f;
		float zSign = Mathf.Sign(viewportPoint.z);
		float lineToPointX = viewportPoint.x * wOver2;
		float lineToPointY = viewportPoint.y * hOver2;
		// Avoids dividing by near-zero Y. A flat line counts as infinitely wide and clips at the
		// side edges.
		float dXdY = ((lineToPointY >= 0.1f) || (lineToPointY <= -0.1f)) ? Mathf.Abs(lineToPointX / lineToPointY) : float.MaxValue;
		bool clipX = false;
		// A slope steeper in X than the aspect ratio hits a side edge first. Example: aspect 1.78,
		// dXdY 2 -> side edge.
		if (dXdY > aspect) {
			float xSign = Mathf.Sign(lineToPointX);
			// Points behind the camera are always clipped. zSign mirrors them, because the
			// projection inverts behind the camera.
			if (zSign < 0f || xSign * lineToPointX >= wOver2) {
				clipX = true;
				if (drawWhenOutside)
					Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, +xSign * zSign * wOver2, Mathf.Sign(lineToPointY) * zSign * wOver2 / dXdY);
			}
		}
		else {
			float ySign = Mathf.Sign(lineToPointY);
			if (zSign < 0f || ySign * lineToPointY >= hOver2) {
				clipX = true;
				if (drawWhenOutside)
					Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, +Mathf.Sign(lineToPointX) * zSign * hOver2 * dXdY, ySign * zSign * hOver2);
			}
		}

		if (rotate) {
			Vector3 localRot = indicator.localEulerAngles;
			// Points the indicator from the centre toward the (mirrored) target; 0 degrees is
			// straight up.
			localRot.z = -Vector2.Angle(Vector2.up, new Vector2(zSign * lineToPointX,zSign * lineToPointY)) * Mathf.Sign(zSign * lineToPointX);
			indicator.localEulerAngles = localRot;
		}

		if (!clipX)
			Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, lineToPointX, lineToPointY);
		else if (!drawWhenOutside)
			Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, wOver2 + wOver2, 0f);

		// True only when the point is in front of the camera and within the screen.
		return !clipX;
	}

	#endregion
}
