/*
 * Manages visibility and level of detail for objects laid out on a square grid in this transform's
 * local space, driven each frame by where the camera is. The first Update runs OneTimeInit, which
 * builds NumDivGrid × NumDivGrid GridCell entries and files each GridObject into the cell holding
 * its local center. Each frame, Update picks an altitude band (0, 1 or 2), the camera's cell and a
 * small rectangle around it. When any of these change, it gives LOD 0 to that rectangle, LOD 1 to
 * the surrounding 3×3 block and LOD 2 to every other cell; crtUpdateMarker makes sure each cell is
 * updated only once per pass. In between, accumulated camera travel triggers a lighter refresh of
 * the 3×3 block, and a camera far from the island hides all objects.
 */
using System;
using UnityEngine;

public class IslandGrid : MonoBehaviour
{
	public string UnlockId;
	public string DefaultAirportUnlockId;

	[HideInInspector]
	public double SizeGridCellInv;
	[HideInInspector]
	public int NumDivGridOver2;

	[Space(5f)]
	public float SizeGridCell = 5000f;
	public int NumDivGrid = 6;
	[Range(0.1f, 0.45f)]
	public float AreaFactor = 0.3f;
	/// <summary>
	/// Camera travel since the last pass that forces a 3×3 refresh; the high-altitude limit always
	/// applies, the low one only in altitude bands 0 and 1.
	/// </summary>
	public float DistForceUpdateLowAlt = 500f;
	public float DistForceUpdateHighAlt = 1000f;
	[Space(5f)]
	public float LOD0BelowAltitude = 3000f;
	public float LOD1BelowAltitude = 5000f;
	[Space(5f)]
	public Vector3 CentroidOffset;
	public float ApproxTotalRadius;

	[Space(5f)]
	public Camera MainCamera;

	[Space(5f)]
	public GridObject[] GridObjects;

	#region Terrain

	[Space(5f)]
	public string NameBaseTerrainMaterial;
	public GameObject[] TerrainObjects;

	#endregion

	#region Editor

	[Space(8f)]
	[Range(0, 3)]
	public int EditorShowDistSpheres;

	#endregion


	public Vector3 Centroid {get {return transform.position + CentroidOffset;}}
	/// <summary>
	/// sqRadiusExclStop is 0 before InitOnMissionStart, positive while locked and -1 once unlocked;
	/// only the positive case counts.
	/// </summary>
	public bool HasExclusionZone {get {return sqRadiusExclStop > 0;}}

	public bool IsInitialized {get {return gridCells != null;}}
	public Vector3 LocalCamPos {get; private set;}
	/// <summary>
	/// True when the latest refresh came from travel distance rather than a cell or band change;
	/// GridObject.UseLOD reads it to leave objects without distance params untouched.
	/// </summary>
	public bool IsDistForceUpdated {get; private set;}

	private static readonly string ObjectDetailStrMarker = "OD";
	private static readonly string BumpSuffix = "Bump";
	private static readonly string DiffuseSuffix = "Diffuse";
	private static readonly Color[] GizmoDistColors = {new Color(1, 0.1f, 0.1f, 0.2f), new Color(1, 1, 0.1f, 0.2f), new Color(0.1f, 1, 0.3f, 0.2f)};

	private GridCell[] gridCells;
	private int numGridCells;
	/// <summary>
	/// Coordinates of the last full pass; Awake seeds int.MinValue so the first shown frame always
	/// differs and triggers a pass.
	/// </summary>
	private CoordsCell crtCoordsCell;
	/// <summary>
	/// Band of the last full pass; set to -1 on re-show so a full pass follows.
	/// </summary>
	private int crtLODAltitude;
	private float crtDistPile; // distance from the last big update
	/// <summary>
	/// Pass counter stamped onto cells; starting at 1 keeps cells, whose marker starts at 0, from
	/// being skipped on the first pass.
	/// </summary>
	private int crtUpdateMarker;
	private bool isShown; // for avoiding expensive LOD management when far away
	/// <summary>
	/// Hide radius is 1000 units beyond the show radius, so a camera near the boundary does not
	/// toggle every frame.
	/// </summary>
	private float sqRadiusForHide;
	private float sqRadiusForShow;
	/// <summary>
	/// Squared exclusion radii: 0 means not set up yet, -1 means unlocked.
	/// </summary>
	private float sqRadiusExclStop;
	private float sqRadiusExclWarn;
	/// <summary>
	/// Quality settings requested before initialization, applied at the end of OneTimeInit.
	/// </summary>
	private int toSetNumSplats;
	private bool toSetBump;
	private int toSetSeason;


	private void Awake()
	{
		// numDiv has to be even and the size is half, because x is between -dim & +dim
		if (Useful.IsOdd(NumDivGrid)) {
			++NumDivGrid;
		}

		SizeGridCellInv = 1.0 / SizeGridCell;
		// With NumDivGrid = 6, NumDivGridOver2 = 3 and cells cover -3..2 per axis, i.e. -15000 to
		// 15000 with the default cell size.
		NumDivGridOver2 = NumDivGrid / 2;
		numGridCells = NumDivGrid * NumDivGrid;

		crtCoordsCell = new CoordsCell(int.MinValue, int.MinValue, 0, 0, 0, 0);
		crtUpdateMarker = 1;
		isShown = true;
	}

	/// <summary>
	/// Runs lazily from Update each frame; the IsInitialized guard turns every call after the first
	/// into a no-op.
	/// </summary>
	private void OneTimeInit()
	{
		if (IsInitialized) {
			return;
		}

		sqRadiusForHide = Mathf.Pow(Useful.UseMaxViewingDistance + ApproxTotalRadius + 1000f, 2);
		sqRadiusForShow = Mathf.Pow(Useful.UseMaxViewingDistance + ApproxTotalRadius, 2);

		gridCells = new GridCell[numGridCells];
		int index = 0;
		// Cells are stored row by row, z outer and x inner, matching GetGridCellIndex's ix + iz *
		// NumDivGrid after the shift.
		for (int iz = -NumDivGridOver2; iz < NumDivGridOver2; ++iz) {
			for (int ix = -NumDivGridOver2; ix < NumDivGridOver2; ++ix) {
				gridCells[index++] = new GridCell(ix, iz, SizeGridCell);
			}
		}

		foreach (GridObject gridObj in GridObjects) {
			// Init returns the object's center in this transform's local space, which decides the
			// owning cell.
			Vector3 localPos = gridObj.Init(transform);
			int cell = GetGridCellIndex(localPos);
			gridCells[cell].GridObjects.Add(gridObj);
		}

		// gridCells now exists, so this call takes the real path instead of storing the values
		// again.
		SetMaterialsQuality(toSetBump, toSetNumSplats, toSetSeason);
	}

	/// <summary>
	/// Locked status sets the stop radius to ApproxTotalRadius and the warn radius 2000 beyond it,
	/// e.g. 3000 gives 9e6 and 2.5e7; values are set only while still 0, and unlocked status makes
	/// every later call return at once.
	/// </summary>
	public void InitOnMissionStart()
	{
		if (sqRadiusExclStop < 0) {
			// already unlocked
			return;
		}

		ActionUnlock unlock = Useful.UseMissionsMng.CheckSavedUnlockStatus(UnlockId, false);
		if (unlock == ActionUnlock.Unlocked) {
			sqRadiusExclStop = -1;
			sqRadiusExclWarn = -1;
		} else if (sqRadiusExclStop == 0) {
			float stopRadius = ApproxTotalRadius;
			sqRadiusExclStop = stopRadius * stopRadius;
			float warnRadius = ApproxTotalRadius + 2000;
			sqRadiusExclWarn = warnRadius * warnRadius;
		}
	}

	private void Update()
	{
		OneTimeInit();

		// All cell, band and distance decisions use the camera position in grid-local space.
		Vector3 localCamPos = transform.InverseTransformPoint(MainCamera.transform.position);
		float sqDist = Vector3.SqrMagnitude(localCamPos - CentroidOffset);
		if (isShown) {
			if (sqDist > sqRadiusForHide) {
				isShown = false;
				foreach (GridObject gridObj in GridObjects) {
					gridObj.Hide();
				}

				// LocalCamPos is kept current even while hidden, so crtDistPile does not take one
				// large jump when the island is shown again.
				LocalCamPos = localCamPos;
				return;
			}
		} else {
			if (sqDist < sqRadiusForShow) {
				isShown = true;
				crtLODAltitude = -1; // force update
			} else {
				LocalCamPos = localCamPos;
				return;
			}
		}
		
		CoordsCell newCoords = GetRelativeCoords(localCamPos);
		// E.g. y = 4000 with the defaults gives band 1.
		int newLODAltitude = localCamPos.y < LOD0BelowAltitude ? 0 : localCamPos.y < LOD1BelowAltitude ? 1 : 2;

		crtDistPile += Vector3.Distance(LocalCamPos, localCamPos);
		LocalCamPos = localCamPos;
		// Passes run from detailed to coarse: a cell takes only the first UseLOD call per marker,
		// so cells covered by several regions keep the most detailed level.
		if (newCoords != crtCoordsCell || newLODAltitude != crtLODAltitude) {
			IsDistForceUpdated = false;

			if (newLODAltitude == 0) {
				for (int iz = newCoords.Iz1; iz <= newCoords.Iz2; ++iz) {
					for (int ix = newCoords.Ix1; ix <= newCoords.Ix2; ++ix) {
						if (AreRelativeCoordsValid(ix, iz)) {
							int idx = GetGridCellIndex(ix, iz);
							gridCells[idx].UseLOD(0, crtUpdateMarker, this);
						}
					}
				}
			}

			if (newLODAltitude <= 1) {
				for (int iz = -1; iz <= 1; ++iz) {
					for (int ix = -1; ix <= 1; ++ix) {
						int ax = newCoords.Ix0 + ix;
						int az = newCoords.Iz0 + iz;
						if (AreRelativeCoordsValid(ax, az)) {
							int idx = GetGridCellIndex(ax, az);
							gridCells[idx].UseLOD(1, crtUpdateMarker, this);
						}
					}
				}
			}

			// Cells already stamped in this pass ignore this, so only the remaining cells drop to
			// LOD 2.
			foreach (GridCell gc in gridCells) {
				gc.UseLOD(2, crtUpdateMarker, this);
			}

			crtCoordsCell = newCoords;
			crtLODAltitude = newLODAltitude;
			crtDistPile = 0;
			++crtUpdateMarker;
		} else if (crtDistPile > DistForceUpdateHighAlt || crtDistPile > DistForceUpdateLowAlt && newLODAltitude < 2) {
			IsDistForceUpdated = true;
			for (int iz = -1; iz <= 1; ++iz) {
				for (int ix = -1; ix <= 1; ++ix) {
					int ax = newCoords.Ix0 + ix;
					int az = newCoords.Iz0 + iz;
					if (AreRelativeCoordsValid(ax, az)) {
						int idx = GetGridCellIndex(ax, az);
						// Level -1 keeps each cell's current level and only re-runs the
						// distance-based choice of its objects.
						gridCells[idx].UseLOD(-1, crtUpdateMarker, this);
					}
				}
			}
			crtDistPile = 0;
			++crtUpdateMarker;
		}

		// Reached only while shown; hidden frames return before this check.
		CheckInsideExclusionZone(sqDist);
	}

	private void CheckInsideExclusionZone(float sqDist)
	{
		// No squared distance is below 0 or -1, so nothing is reported before setup or after
		// unlocking.
		if (sqDist < sqRadiusExclWarn) {
			Useful.UseMissionsMng.OnEnteringExclusionZone(Centroid, sqRadiusExclWarn, sqRadiusExclStop);
		}
	}

	private int GetGridCellIndex(Vector3 localPos)
	{
		int ix, iz;
		GetRelativeCoords(localPos, out ix, out iz);
		return GetGridCellIndex(ix, iz);
	}

	/// <summary>
	/// E.g. NumDivGrid 6: (-3, -3) maps to 0 and (2, 2) to 5 + 5 * 6 = 35.
	/// </summary>
	private int GetGridCellIndex(int ix, int iz)
	{
		ix += NumDivGridOver2;
		iz += NumDivGridOver2;
		return ix + iz * NumDivGrid;
	}

	private void GetRelativeCoords(Vector3 localPos, out int ix, out int iz)
	{
		// Floor rather than truncation keeps negative positions in the right cell: x = -100 with
		// cell 5000 gives -0.02, so cell -1.
		ix = (int) Mathf.Floor((float) (localPos.x * SizeGridCellInv));
		iz = (int) Mathf.Floor((float) (localPos.z * SizeGridCellInv));
	}

	/// <summary>
	/// Returns the camera cell (Ix0, Iz0) and the LOD 0 rectangle Ix1..Ix2 × Iz1..Iz2, which spans
	/// one or two cells per axis because AreaFactor is below 0.5.
	/// </summary>
	private CoordsCell GetRelativeCoords(Vector3 localPos)
	{
		float fx = (float) (localPos.x * SizeGridCellInv);
		float fz = (float) (localPos.z * SizeGridCellInv);
		var coords = new CoordsCell(
			(int) Mathf.Floor(fx),
			(int) Mathf.Floor(fz),
			(int) Mathf.Floor(fx - AreaFactor),
			(int) Mathf.Floor(fz - AreaFactor),
			(int) Mathf.Floor(fx + AreaFactor),
			(int) Mathf.Floor(fz + AreaFactor)
		);
		return coords;
	}

	/// <summary>
	/// The LOD 0 rectangle and 3×3 block can reach past the grid edge; this filters such cells out.
	/// </summary>
	private bool AreRelativeCoordsValid(int ix, int iz)
	{
		return ix >= -NumDivGridOver2 && ix < NumDivGridOver2 && iz >= -NumDivGridOver2 && iz < NumDivGridOver2;
	}

	private bool IsCellIndexValid(int cellIdx)
	{
		return cellIdx >= 0 && cellIdx < numGridCells;
	}

	public void SetMaterialsQuality(bool bump, int numSplats, int season)
	{
		if (!IsInitialized) {
			// Super early call, wait for OneTimeInit() to apply it
			toSetBump = bump;
			toSetNumSplats = numSplats;
			toSetSeason = season;
			return;
		}

		// Name is "<base>_<season>_<numSplats>_<Bump|Diffuse>", loaded from Resources under
		// Materials; no load happens when the first terrain object already uses it, and a missing
		// resource changes nothing.
		string materialName = string.Format("{0}_{1}_{2}_{3}", NameBaseTerrainMaterial, season, numSplats, !bump ? DiffuseSuffix : BumpSuffix);
		if (TerrainObjects[0].GetComponent<Renderer>().sharedMaterial.name != materialName) {
			Material commonMaterial = Resources.Load<Material>("Materials/" + materialName);
			if (commonMaterial != null) {
				foreach (GameObject terrainObj in TerrainObjects) {
					// A terrain object that is the first LOD version of a GridObject gets the
					// material on all that object's versions; others get it directly.
					GridObject commonObj = System.Array.Find(GridObjects, go => go.LODVersions[0] == terrainObj);
					if (commonObj != null) {
						foreach (GameObject subObj in commonObj.LODVersions) {
							subObj.GetComponent<Renderer>().sharedMaterial = commonMaterial;
						}
					} else {
						terrainObj.GetComponent<Renderer>().sharedMaterial = commonMaterial;
					}
				}
			}
		}
	}

	public GridObject FindGridObject(string nameGridObj)
	{
		// Matches the first token of Params; returns null when nothing matches.
		return System.Array.Find(GridObjects, gridObj => gridObj.ExtractName() == nameGridObj);
	}

	#region Editor
	public void OnDrawGizmos()
	{
		if (EditorShowDistSpheres == 0) {
			return;
		}

		int levelLOD = EditorShowDistSpheres - 1;
		Gizmos.color = GizmoDistColors[levelLOD];
		Vector3 pos = Vector3.zero;
		foreach (GridObject gridObj in GridObjects) {
			// pos is reused by ref for each object, and only objects reporting a positive radius
			// for this level are drawn.
			float radius = gridObj.EditorGetGizmoPrms(transform, levelLOD, ref pos);
			if (radius > 0) {
				Gizmos.DrawSphere(pos, radius);
			}
		}
	}
	#endregion


	// All uses of this structure are read-only, saves a few cycles than using functions in "=="," !="
	private struct CoordsCell
	{
		public int Ix0; // central cell
		public int Iz0;
		public int Ix1; // area in cell's vicinity
		public int Iz1;
		public int Ix2;
		public int Iz2;

		public CoordsCell(int ix0, int iz0, int ix1, int iz1, int ix2, int iz2)
		{
			Ix0 = ix0;
			Iz0 = iz0;
			Ix1 = ix1;
			Iz1 = iz1;
			Ix2 = ix2;
			Iz2 = iz2;
		}

		public static bool operator ==(CoordsCell c1, CoordsCell c2)
		{
			return c1.Ix0 == c2.Ix0 && c1.Iz0 == c2.Iz0 && c1.Ix1 == c2.Ix1 && c1.Iz1 == c2.Iz1 && c1.Ix2 == c2.Ix2 && c1.Iz2 == c2.Iz2;
		}
		public static bool operator !=(CoordsCell c1, CoordsCell c2)
		{
			return c1.Ix0 != c2.Ix0 || c1.Iz0 != c2.Iz0 || c1.Ix1 != c2.Ix1 || c1.Iz1 != c2.Iz1 || c1.Ix2 != c2.Ix2 || c1.Iz2 != c2.Iz2;
		}
	}

	/// <summary>
	/// One managed object: Params holds a name token, then either the "OD" marker, which hands LOD
	/// control to an ObjectDetail, or distances for switching among LODVersions.
	/// </summary>
	[Serializable]
	public sealed class GridObject
	{
		public string Params; // number of params must be either 1 (unlimited distance, one version), or 2/3 (distances for 1/2 alternative versions)
		public GameObject[] LODVersions;
		public Vector3 CenterLocalPos; // if x and z are zero then it's read from LOD versions; use this when it isn't a regular mesh (allow partial use)

		/// <summary>
		/// Horizontal (x, z) squared camera distance from the last distance-based UseLOD;
		/// float.MaxValue after Hide.
		/// </summary>
		public float LastSqDist {get; private set;}

		private float[] sqDistances; // same number as LODVersions
		private ObjectDetail objDetail;

		public Vector3 Init(Transform gridTransform)
		{
			// Zero x and z mean the center is derived: the first MeshRenderer's bounds center,
			// else the first version's position, keeping a nonzero configured y, then converted to
			// grid-local space.
			if (CenterLocalPos.x == 0 && CenterLocalPos.z == 0) {
				// take it from properly set GameObject
				Vector3 center = default(Vector3);
				foreach (GameObject go in LODVersions) {
					MeshRenderer meshRend = go.GetComponent<MeshRenderer>();
					if (meshRend != null) {
						center = meshRend.bounds.center;
						break;
					}
				}
				if (center == default(Vector3)) {
					center = LODVersions[0].transform.position;
				}
				if (CenterLocalPos.y != 0) {
					center.y = CenterLocalPos.y;
				}
				CenterLocalPos = gridTransform.InverseTransformPoint(center);
			}

			// Token 0 is the name; with only that token both sqDistances and objDetail stay null.
			string[] straParams = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			int numDist = straParams.Length - 1;
			if (numDist > 0) {
				if (straParams[1] == IslandGrid.ObjectDetailStrMarker) {
					objDetail = LODVersions[0].GetComponent<ObjectDetail>();
				} else {
					// Versions without a given distance get float.MaxValue, e.g. "Tower 800" with
					// three versions gives 640000, Max, Max.
					sqDistances = new float[Mathf.Max(numDist, LODVersions.Length)];
					int iPrm = 0;
					for (; iPrm < numDist; ++iPrm) {
						float dist = Useful.TryParseFloat(straParams[iPrm + 1]);
						sqDistances[iPrm] = dist * dist;
					}
					for (; iPrm < LODVersions.Length; ++iPrm) {
						sqDistances[iPrm] = float.MaxValue;
					}
				}
			}

			return CenterLocalPos;
		}

		public string ExtractName()
		{
			string[] straParams = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			return straParams[0];
		}

		/// <summary>
		/// Without distances, distance refreshes are ignored and a multi-version object activates
		/// only version levelLOD; with distances, the nearest version whose threshold the camera is
		/// inside is shown.
		/// </summary>
		public void UseLOD(int levelLOD, IslandGrid island)
		{
			int numLODs = LODVersions.Length;
			if (sqDistances == null) {
				// params don't contain Dist
				if (!island.IsDistForceUpdated) {
					if (objDetail == null) {
						// the asset hasn't been edited for the new object detail yet
						if (numLODs > 1) {
							for (int i = 0; i < numLODs; ++i) {
								LODVersions[i].SetActive(i == levelLOD);
							}
						} else {
							LODVersions[0].SetActive(true);
						}
					} else {
						objDetail.UseLOD(levelLOD);
					}
				}
				return;
			}

			GameObject use = null;
			Vector3 posCam = CenterLocalPos - island.LocalCamPos;
			float dist = Vector3.SqrMagnitude(posCam);

			// At level 2 only version 2 may appear, inside its distance; at levels 0 and 1, e.g.
			// thresholds 500, 1500, 4000 and camera 1000 away, version 1 is shown and the rest
			// hidden.
			if (levelLOD == 2) {
				if (numLODs > 2) {
					if (dist < sqDistances[2]) {
						use = LODVersions[2];
						use.SetActive(true);
					} else {
						LODVersions[2].SetActive(false);
					}
				}
				if (numLODs > 1 && LODVersions[1] != use) {
					LODVersions[1].SetActive(false);
				}
				LODVersions[0].SetActive(false);
			} else {
				if (dist < sqDistances[0]) {
					use = LODVersions[0];
					use.SetActive(true);
				} else if (numLODs > 1) {
					if (dist < sqDistances[1]) {
						use = LODVersions[1];
						use.SetActive(true);
					} else if (numLODs > 2 && dist < sqDistances[2]) {
						use = LODVersions[2];
						use.SetActive(true);
					}
				}

				foreach (GameObject go in LODVersions) {
					if (go != use) {
						go.SetActive(false);
					}
				}
			}

			LastSqDist = new Vector2(posCam.x, posCam.z).sqrMagnitude;
		}

		public void Hide()
		{
			if (objDetail == null) {
				foreach (GameObject go in LODVersions) {
					go.SetActive(false);
				}
			} else {
				objDetail.Hide();
			}
			LastSqDist = float.MaxValue;
		}

		/// <summary>
		/// Returns the unsquared distance for levelLOD, or 0 if none is given, and sets center in
		/// world space from the stored local center or, when x and z are zero, from renderer
		/// bounds.
		/// </summary>
		public float EditorGetGizmoPrms(Transform gridTransform, int levelLOD, ref Vector3 center)
		{
			string[] straParams = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			int numDist = straParams.Length - 1;
			if (levelLOD >= numDist) {
				return 0;
			}
			float radius = Useful.TryParseFloat(straParams[levelLOD + 1]);
			center = CenterLocalPos;
			if (center.x == 0 && center.z == 0) {
				// take it from properly set GameObject
				foreach (GameObject go in LODVersions) {
					MeshRenderer meshRend = go.GetComponent<MeshRenderer>();
					if (meshRend != null) {
						center = meshRend.bounds.center;
						break;
					}
				}
				if (CenterLocalPos.y != 0) {
					center.y = CenterLocalPos.y;
				}
			} else {
				center = gridTransform.TransformPoint(CenterLocalPos);
			}
			return radius;
		}
	}

	/// <summary>
	/// One grid square and its objects; LocalCenter is its midpoint, e.g. (-3, -3) with size 5000
	/// gives (-12500, 0, -12500).
	/// </summary>
	[Serializable]
	public sealed class GridCell
	{
		public int Ix, Iz;
		public Vector3 LocalCenter;

		public System.Collections.Generic.List<GridObject> GridObjects;

		private int updateMarker;
		private int crtLevelLOD;

		public GridCell(int ix, int iz, float size)
		{
			Ix = ix;
			Iz = iz;
			LocalCenter = new Vector3(size * 0.5f + ix * size, 0, size * 0.5f + iz * size);
			GridObjects = new System.Collections.Generic.List<GridObject>();
		}

		public void UseLOD(int levelLOD, int updateMarker, IslandGrid island)
		{
			if (this.updateMarker == updateMarker) {
				// more than one region contains this cell
				return;
			}
			// Negative levels from distance refreshes keep crtLevelLOD, so objects are
			// re-evaluated at their current level.
			if (levelLOD >= 0) {
				crtLevelLOD = levelLOD;
			}
			foreach (GridObject gridObj in GridObjects) {
				gridObj.UseLOD(crtLevelLOD, island);
			}
			this.updateMarker = updateMarker;
		}
	}
}
