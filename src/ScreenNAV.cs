using UnityEngine;

/// <summary>
/// This class represents a cockpit Navigation screen.
/// It derives from ScreenCockpit.
/// It allows displaying heading, and different important locations or points of interest,
/// in different aircrafts.
/// </summary>
public class ScreenNAV : ScreenCockpit {

	#region Map Parameters

	private const float AngleMultipleOf = 10.0f;		// heading labels are displayed in tens of degrees
	private const float AngleMultipleOfInv = 1.0f / AngleMultipleOf;  // just for efficiency


	[Space(5)]
	/// <summary>
	/// The transform of the heading scale can scroll between left and right +- maxIntervals * HeadingScaleValPerInterval
	/// Usually this Transform corresponds to the line dividers in a Heading Tape
	/// </summary>
	public Transform HeadingScale;

	/// <summary>
	/// The transform of the heading dashed lines. (They will be disabled below 100 km/h)
	/// </summary>
	public Transform HeadingDashedLines;

	/// <summary>
	/// The UILabels that will contain the heading values to a unit level;
	/// </summary>
	public UILabel[] HeadingValLabels;

	[Space(5)]
	/// <summary>
	/// The UILabel Component that will display the heading value to 0.1 level, placed in the left up corner of the panel.
	/// </summary>
	public UILabel CrtHeadingLabel;

	// ---------------------

	[Space(5)]
	/// <summary>
	/// The path items (waypoints, aircrafts, landmarks) are placed at this scale in the maximum zoom level.
	/// </summary>
	public float ItemsScale;
	/// <summary>
	/// The map items (waypoints, aircrafts, landmarks) are placed at this offset in the maximum zoom level.
	/// </summary>
	public float ItemsOffsetY;
	/// <summary>
	/// The prefab to be instantiated for an aircraft.
	/// </summary>
	public GameObject PrefabAircraft;
	/// <summary>
	/// The prefab to be instantiated for a vehicle.
	/// </summary>
	public GameObject PrefabVehicle;
	/// <summary>
	/// The prefab to be instantiated for a checkpoint.
	/// </summary>
	public GameObject PrefabCheckpoint;
	/// <summary>
	/// The prefab to be instantiated for a runway.
	/// </summary>
	public GameObject PrefabRunway;


	
	#endregion


	private AircraftPhysics aircraft;
	

    // ---------------------
	// HEADING TAPE VARIABLES
	
	/// <summary>
	/// The heading scale can scroll between left and right +- maxIntervals * HeadingScaleValPerInterval
	/// </summary>
	public float HeadingScaleMaxMoveIntervals = 1.0f;
	/// <summary>
	/// The number of degrees between two consecutive divider lines
	/// </summary>
	public int HeadingScaleValPerInterval = 1;
    /// <summary>
    /// Maximum number of degrees to scroll the heading tape Transform until it needs reset
    /// </summary>
	private float maxValHeadingTape;
    /// <summary>
    /// A factor used for scaling up the value as read from the listener to the corresponding tape point position.
    /// The position on the speed tape also depends on the transform scale of the tape, which
    /// is taken into account here too.
    /// </summary>
	private float factorHeadingTape;

	// ---------------------
	// ITEMS ON MAP VARIABLES


    private Mission mission;
    private ArrayR<MapItem> items;
    /// <summary>
    /// A variable frequently used to check for changes int the used IDs: if different, something new was added.
    /// </summary>
    private int prevLastUsedUniqueId;
    /// <summary>
    /// A variable frequently used to check for changes int the used IDs: if different, something new was added.
    /// </summary>
    private int prevOperationRefreshRemCP;
    /// <summary>
    /// A variable frequently used to check for changes int the used IDs: if different, something new was added.
    /// </summary>
    private int prevOperationRefreshSetCP;
    /// <summary>
    /// The current zoom level of the map, depending on the aircraft speed.
    /// </summary>
    private float crtZoom = 1.0f;

    // ---------------------



	/// <summary>
	/// Inherited from ScreenCockpit and called by the main physics SFPLight.
	/// Here we cache reference to the referenced physics
	/// and do any initialization particular to this class.
	/// </summary>
	public override void ExplicitInit(PhysSystem physSystem) {
		// call inherited method
		base.ExplicitInit(physSystem);

		aircraft = physSystem as AircraftPhysics;


		// heading / compass
		maxValHeadingTape = (float)HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals;
		// With the default settings the two products cancel, so this factor is 10 degrees of tape
		// rotation per unit of heading/10; it scales only with AngleMultipleOf.
		factorHeadingTape = AngleMultipleOf * HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals / maxValHeadingTape;


		// map
		mission = Useful.UseCrtMission;
		items = new ArrayR<MapItem>(0, 8);

	}

	/// <summary>
	/// Called when this component is enabled: creates the markers of all the items on the map.
	/// </summary>
	protected override void ExecuteOnEnable() {
		// aircrafts and vehicles
		PhysSystem[] physSystems = mission.GetComponentsOfMissionObjects<PhysSystem>();
		foreach (PhysSystem system in physSystems) {
			GameObject prefab;
			if (system.TypeSystem == PhysTypeSystem.Aircraft) {
				prefab = PrefabAircraft;
			} else if (system.TypeSystem == PhysTypeSystem.Vehicle) {
				prefab = PrefabVehicle;
			} else {
				continue;
			}
			items.Add(MapItem.Create(system, prefab, transform, 0.5f));
		}
		prevLastUsedUniqueId = mission.LastUsedUniqueId;

		// checkpoints
		MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, transform, 0.5f);
		prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
		prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;

		// marker checkpoint
		Checkpoint markerCP = mission.MissionsMng.MarkerCP;
		// The marker checkpoint starts at scale 1 when visible and 0 otherwise.
		MapItemCheckpoint markerItem = new MapItemCheckpoint(markerCP, PrefabCheckpoint, transform, markerCP.IsVisibleNow ? 1 : 0);
		markerItem.Marker.color = Useful.UseUIManager.WarningColor;
		markerItem.SetVisible = 10;
		items.Add(markerItem);

		// runways of all airports
		WorldContainer world = Useful.UseWorldContainer;
		foreach (Airport airport in world.Airports) {
			foreach (Runway runway in airport.Runways) {
				items.Add(new MapItemRunway(runway, PrefabRunway, transform, ItemsScale));
			}
		}

		UpdateHeading();
		UpdateItems();
	}

	/// <summary>
	/// Called when this component is disabled: destroys all the markers on the map.
	/// </summary>
	protected override void ExecuteOnDisable() {
		// Markers are destroyed before the list is cleared so no scene objects are left behind.
		foreach (MapItem item in items) {
			item.DestroyMarker();
		}
		items.Clear(true, true);
	}


    /// <summary>
    /// Called once per frame.
    /// </summary>
    void Update() {
        UpdateHeading();
        UpdateItems();
    }


    /// <summary>
    /// Updates and displays the correct heading values
    /// </summary>
    void UpdateHeading() {
        // e.g. heading displayed is: 179.9 , actually between 179.85 and 180.15
        float heading = aircraft.Heading;

        //  ---------------  HEADING IN NUMBERS DISPLAY -----------------------
        CrtHeadingLabel.text = heading.ToString("F1");

        //  ---------------  HEADING TAPE -----------------------

        heading *= AngleMultipleOfInv;   // 17.99;   
        // Heading is now in tens of degrees, so with maxValHeadingTape 1 the remainder is the
        // fractional part, e.g. 179.9 -> 17.99 -> 0.99.
        float restVal = heading % maxValHeadingTape;   // = 17.99 % 2 = 1.99;

        //  tape transform value: to smooth-move the heading tape (mark of the tape will fade into new value)
        float interpHeading = restVal * factorHeadingTape;   // = 1.99 * 12 = 23.88  local offset value on tape
        Useful.ChangeTransformLocalEulers(HeadingScale, Useful.ElemName.Z, interpHeading);

        // whole number 
        int grossHeading = (int)(heading - restVal);     // = 17;

        // Labels are centred on the middle index: with 5 labels and heading 179.9 they read 15,
        // 16, 17, 18, 19.
        for (int i = 0, num = HeadingValLabels.Length, middleIdx = num / 2; i < num; i++) {
            int headingVal = grossHeading + (i - middleIdx) * HeadingScaleValPerInterval;
            // Wraps the label into 0..35 so the tape reads continuously across north; one
            // correction is enough only while the offset stays within one turn.
            if (headingVal < 00) headingVal += 36;
            if (headingVal >= 36) headingVal -= 36;
            HeadingValLabels[i].text = headingVal.ToString("00");
        }


    }

    /// <summary>
    /// Updates and displays the items on the map, relative to the aircraft
    /// </summary>
    void UpdateItems() {
        // New mission objects get a higher unique id, so only ids above the last one seen need
        // markers; the id is stored after the refresh so each object is added once.
        if (prevLastUsedUniqueId < mission.LastUsedUniqueId) {
            MapItemPhysSystem.Refresh(items, mission, prevLastUsedUniqueId, PrefabAircraft, PrefabVehicle, transform);
            prevLastUsedUniqueId = mission.LastUsedUniqueId; 
        }
        if (prevOperationRefreshRemCP < MapItemCheckpoint.OperationRefreshRemCP) {
            // Removal pass: null prefab and parent, so this only drops markers of removed
            // checkpoints.
            MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
            prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
        }
        if (prevOperationRefreshSetCP < MapItemCheckpoint.OperationRefreshSetCP) {
            MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, transform, 1.0f);
            prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
        }

		// exclude inverted viewing
        Vector3 v = aircraft.FlatForward;
        // A flat forward vector pointing mostly up means the aircraft is inverted or
        // near-vertical; the map then keeps its last layout for that frame.
        if (v.y > 0.5f) return;

        Vector3 right = aircraft.FlatRight;
        Vector3 pos = aircraft.Position;
        float heading = aircraft.Heading;

		// modify zoom and display based on the aircraft speed
		float crtSpeedKmh = aircraft.ForwardSpeed * Useful.MStoKMH;
		float newZoom;
		// Zoom steps with speed: below 100 km/h 4x, below 200 km/h 2x, below 300 km/h 1.33x,
		// otherwise 1x.
		if (crtSpeedKmh < 100.0f)
			newZoom = 4.0f;
		else if (crtSpeedKmh < 200.0f)
			newZoom = 2.0f;
		else if (crtSpeedKmh < 300)
			newZoom = 1.333333f;
		else 
            newZoom = 1.0f;

		if (crtZoom != newZoom) {
			crtZoom = newZoom;
			HeadingDashedLines.localScale = new Vector3(newZoom, newZoom, newZoom);
			// The dashed lines are shown at every zoom level except the 4x low-speed one.
			HeadingDashedLines.gameObject.SetActive(newZoom != 4.0f);
		}

        float myScale = crtZoom * ItemsScale;

        // Iterates backwards because ReplaceWithLast moves the last item into slot i; a forward
        // loop would skip the moved item.
        for (int i = items.Count - 1; i >= 0; i--) {
            // Items reporting false are dropped and their markers destroyed in the same pass.
            if (!items[i].UpdatePosRelative(pos, v, right, heading, myScale, ItemsOffsetY)) {
                items[i].DestroyMarker();
                items.ReplaceWithLast(i);
            }
        }
    }

}
