/*
 * Drives a free-flight setup menu where the player picks aircraft, vehicles, a start location, a
 * time-of-day/weather preset, system settings and custom items, and writes each choice into
 * FFParam values on serializable item records. OneTimeInit must run before the first OnEnable. The
 * first OnEnable fills item data once: it removes locks that saved progress has already unlocked,
 * applies default selections and writes default custom params. Every enable then resets the
 * parameter panel. Button callbacks update selection, usage and highlight state and call
 * ShowConfigurableParams to open the matching container; a locked item instead opens an unlock
 * offer and waits in crtItemForUnlock for UnlockCurrentItem. PrepareFreeFlightMission turns the
 * current choices into spawn positions and cargo placement and hands them to the Mission.
 */
using UnityEngine;
using System;

/// <summary>
/// Each handler matches the pressed button against its own item array by UIButtonMessage and takes
/// the first item whose Button matches.
/// </summary>
public class MenuFreeFlight : MenuBaseMain
{
    #region Aircraft & Airport & Island
    [Serializable]
    public class BaseItem
    {
        public string Name;         // an user readable item name; no need to match the prefab's name
        public string UnlockId;     // id used to unlock the item; no need to match the prefab's name; opt. use when we want for example several Items (buttons) to point to the same prefab
        public UIButtonMessage Button;
        public GameObject Lock;
        /// <summary>
        /// Example: Name "Jet" with an empty UnlockId gives "Jet"; with UnlockId "JetB" it gives
        /// "JetB". This key is used for vehicle prep lookups, for tracking the bay vehicle and for
        /// IsCustomItemInUse.
        /// </summary>
        public string ReliablePrefabName { get { return string.IsNullOrEmpty(UnlockId) ? Name : UnlockId; } }

        // classes may have to inherit this
        public virtual void RemoveLock() { if (Lock != null) { UnityEngine.Object.Destroy(Lock); Lock = null; } }
    }

    [Serializable]
    public class ConfigurableItem : BaseItem
    {
        /// <summary>
        /// For aircraft, vehicles and start locations, Params[0] holds the location or usage. Code
        /// throughout reads and writes Params[0].PType and PValue directly, so these arrays must
        /// not be empty.
        /// </summary>
        public FFParam[] Params;
    }

    [Serializable]
    public class ControllableItem : ConfigurableItem
    {
        /// <summary>
        /// Usage is stored only as the Highlight object's active flag, so Highlight must be
        /// assigned. Reading or writing IsUsed shows or hides that marker.
        /// </summary>
        public bool IsUsed { get { return Highlight.activeSelf; } set { Highlight.SetActive(value); } }

        [Space(5)]
        public GameObject Highlight;
        [TextArea(2, 7)] public string Stats;
        [Space(5)]
        public int ParkedLocationIndex = -1;
    }

    [Serializable]
    public sealed class AircraftItem : ControllableItem
    { }

    [Serializable]
    public sealed class VehicleItem : ControllableItem
    { }

    public enum StartLocType { Airport, Island }

    [Serializable]
    public sealed class StartLocItem : ConfigurableItem
    {
        public StartLocType LocType;
        /// <summary>
        /// Filled in OnEnable. An airport item gets the airport with the same UnlockId. An island
        /// item gets the airport named by its island's DefaultAirportUnlockId, so every start
        /// location has an airport for parking.
        /// </summary>
        [HideInInspector]
        public Airport Airport;
    }
    #endregion // Aircraft & Airport & Island

    #region TimeOfDay
    [Serializable]
    public sealed class TimeOfDayItem : ConfigurableItem
    {
        public int TimeOfDayUniqueId;
        /// <summary>
        /// Picks the weather preset whose wind strength and heading seed this item's wind params in
        /// OnEnable.
        /// </summary>
        public int WeatherUniqueId;
    }
    #endregion // TimeOfDay

    #region Custom
    [Serializable]
    public sealed class CustomItem : BaseItem
    {
        /// <summary>
        /// Three-state value: 0 unchecked, 1 checked, and 2 for slider items, which are never
        /// toggled. The getter reports 1 only while Highlight is active and parented directly under
        /// this item's button, so a highlight moved under another button reads as 0 here.
        /// </summary>
        public int IsUsed
        {
            get
            {
                if (!ValueSlider)
                    return Highlight.activeSelf && Highlight.transform.parent == Button.transform ? 1 : 0;
                else
                    return 2;
            }
            // Slider items ignore writes. Writing 1 moves the highlight to the origin under this
            // button, saving and restoring its local scale because setting Transform.parent keeps
            // the world scale. Writing 0 only hides the highlight and leaves its parent unchanged.
            set
            {
                if (!ValueSlider)
                {
                    Highlight.SetActive(value == 1);
                    if (value == 1)
                    {
                        Transform t = Highlight.transform;
                        Vector3 s = t.localScale;
                        t.parent = Button.transform;
                        t.localPosition = Vector3.zero;
                        t.localScale = s;
                    }
                }
            }
        }
        /// <summary>
        /// Switches a slider item from click to drag input. The button message is disabled and the
        /// AxSimpleDrag component, when present, is enabled, so drag callbacks such as
        /// OnWindStrength receive the input.
        /// </summary>
        public override void RemoveLock()
        {
            base.RemoveLock();
            if (ValueSlider)
            {
                var drag = Button.GetComponent<AxSimpleDrag>();
                Button.enabled = false;
                if (drag != null)
                    drag.enabled = true;
            }
        }
        public void Show(bool show)
        {
            Button.gameObject.SetActive(show);
        }
        /// <summary>
        /// For a non-slider item, an empty param clears the check. With checkId, only an item whose
        /// UnlockId equals PValue gets checked, and non-matching items are left as they were; this
        /// is how one of several options sharing a param type is marked. A slider parses PValue as
        /// a float: wind direction rotates the highlight by minus that many degrees about Z (90
        /// becomes -90), and other sliders set the sprite fill to the value (0.25 fills a quarter).
        /// </summary>
        public void DisplayParametricValue(FFParam param, bool checkId = false)
        {
            if (!ValueSlider)
            {
                if (!param.HasValue)
                    IsUsed = 0;
                else if (!checkId || UnlockId == param.PValue)
                    IsUsed = 1;
            }
            else
            {
                float v = Useful.TryParseFloat(param.PValue);
                if (ItemType == FFParamType.PresetWindDirection)
                    Highlight.transform.localEulerAngles = new Vector3(0f, 0f, -v);
                else
                {
                    var uiSprite = Highlight.GetComponent<UISprite>();
                    uiSprite.fillAmount = v;
                }
            }
        }
        public FFParamType ItemType;
        public bool PreventUncheck;     // for example once a plane is equipped with fast food you can't uneqip it
        public GameObject Highlight;

        // support for slider
        public bool ValueSlider;
        /// <summary>
        /// Applied once in OnEnable. An unlocked item with this flag starts checked, and its
        /// UnlockId is written into every param of its type on all collected items.
        /// </summary>
        public bool ToUseByDefault;
    }

    [Serializable]
    public sealed class CustomColorItem : ConfigurableItem
    {
        [HideInInspector]
        public ControllableItem ControllableParentItem;
    }
    #endregion // Custom

    /// <summary>
    /// Show sets the stats label only when showing and when stats is non-null, so hiding, or
    /// passing null, keeps the previous text.
    /// </summary>
    [Serializable]
    public sealed class ParamsContainer
    {
        public GameObject Container;
        public UILabel StatsValues;

        public void Show(bool show, string stats)
        {
            Container.SetActive(show);
            if (show && StatsValues != null && stats != null)
                StatsValues.text = stats;
        }
    }

    public UICheckbox MenuCheckbox;

    #region Parameters
    [Space(5)]
    public UILabel ParamsCrtName;
    /// <summary>
    /// Indexed by the container numbers chosen in ShowConfigurableParams. All containers except the
    /// chosen one are hidden on each call.
    /// </summary>
    public ParamsContainer[] ParamsContainers;
    #endregion // Parameters

    #region Aircraft & Airport & Island
    [Space(5)]
    public AircraftItem[] AircraftItems;

    [Space(3)]
    public UIButton AircraftStartWith;
    public UIButton AircraftParked;
    public UILabel AircraftParkedLabel;
    public UIButton AircraftNotUsed;
    /// <summary>
    /// SetHighlight moves the highlight transforms between buttons. OneTimeInit caches their prefab
    /// scales so they can be reapplied after reparenting.
    /// </summary>
    public Transform HighlightAircraftUsage;
    public Transform MarkerStartAircraft;
    #endregion // Aircraft & Airport & Island

    #region Vehicles
    [Space(5)]
    public VehicleItem[] VehicleItems;

    [Space(3)]
    public UIButton VehicleInsideAircraft;
    public UIButton VehicleParked;
    public UILabel VehicleParkedLabel;
    public UIButton VehicleNotUsed;
    public Transform HighlightVehicleUsage;

    /// <summary>
    /// ReliablePrefabName of the last vehicle put into the bay. PrepareFreeFlightMission uses it to
    /// decide whether the flatbed, the 8x8 or the fuel truck rides in the flying aircraft.
    /// </summary>
    private string vehicleInCargo;
    #endregion // Vehicles

    #region Start Location
    [Space(5)]
    public StartLocItem[] StartLocItems;

    [Space(3)]
    public Transform HighlightStartLoc;
    public Transform FirstRunwayBttnsContainer;
    #endregion // Start Location

    #region TimeOfDay
    [Space(5)]
    public TimeOfDayItem[] TimeOfDayItems;

    [Space(3)]
    public Transform HighlightTimeOfDay;
    public UISprite WindVectors;
    public float WindVectorsBaseY;
    public float WindVectorsRegularLenInv;
    public float WindVectorsMaxLen;
    #endregion // TimeOfDay

    #region System
    [Space(5)]
    public ConfigurableItem[] SystemItems;
    #endregion // System

    #region Custom
    [Space(5)]
    public CustomItem[] CustomItems;
    #endregion // Custom

    #region Color
    [Space(5)]
    public CustomColorItem ColorItem;
    public UISlider ColorHueSlider;
    public UISlider ColorSatSlider;
    public UISlider ColorBrightSlider;
    public UISlider ColorGlossSlider;
    public UILabel ColorHueNumeric;
    public UILabel ColorSatNumeric;
    public UILabel ColorBrightNumeric;
    public UILabel ColorGlossNumeric;
    public UISprite ColorPreview;
    public UISprite ColorGlossPreview;
    public UISprite ColorSprite;
    public UISprite ColorGlossSprite;
    /// <summary>
    /// Shared hue, saturation, brightness and gloss, each in 0..1. It serves both as the default
    /// color written by default custom items and as the color editor's state. Hue is displayed ×359
    /// and the others ×100, so brightness 184/400 = 0.46 shows as 46.
    /// </summary>
    Vector4 colorHSBG = new Vector4(188f / 359f, 0.16f, 184f / 400f, 0.5f);
    #endregion // Color

    [Space(5)]
    public GameObject InPersonNote;
    public GameObject EpilepsyNote;
    /// <summary>
    /// Height in world units added above the approach start point.
    /// </summary>
    public float ApproachAddedAltitude = 400f;
    /// <summary>
    /// Height above the tarmac or island centroid used by the high-above and island starts.
    /// </summary>
    public float HighAboveDistGnd = 2900f;

    /// <summary>
    /// Guards the one-time data fill in OnEnable, so later enables keep the player's choices.
    /// </summary>
    bool dataFilled = false;
    MissionsManager missionsMng = null;
    UIManager uiManager = null;

    AircraftItem selectedAircraft = null;
    /// <summary>
    /// After each UseAircraft call it holds at most two aircraft.
    /// </summary>
    ArrayR<AircraftItem> usedAircraft; // index 0 - in fligt; index > 0 : parked

    VehicleItem selectedVehicle = null;

    StartLocItem selectedStartLocation = null;

    TimeOfDayItem selectedTimeOfDay = null;

    ConfigurableItem selectedConfigurable = null;   // to modify configurable params
    /// <summary>
    /// Item waiting for the player to confirm an unlock. Select handlers set it for locked items;
    /// UnlockCurrentItem consumes and clears it, and each OnEnable clears it again.
    /// </summary>
    object crtItemForUnlock = null;

    /// <summary>
    /// Last Params[0] values of an island start and an airport start. Switching between the two
    /// types restores the island heading or runway option last chosen for that type.
    /// </summary>
    string prevPrmIslandStartLoc;
    string prevPrmAirportStartLoc;

    Vector3 highlightAircraftUsageLocalScale;
    Vector3 highlightVehicleUsageLocalScale;
    Vector3 highlightStartLocLocalScale;
    Vector3 highlightTimeOfDayLocalScale;
    Vector3 markerStartAircraftLocalPos;
    Vector3 markerStartAircraftLocalScale;
    /// <summary>
    /// Set just before a handler invokes a usage callback itself. The callback then skips the click
    /// sound and location cycling, and clears the flag.
    /// </summary>
    bool programmaticUsageCallback = false;

    /// <summary>
    /// Non-numeric airport start-location values. ExtractRunwayIndex returns -1 for them, and
    /// PrepareFreeFlightMission tests them by equality, treating any other non-runway value as
    /// stands with engines off.
    /// </summary>
    static readonly string StartLocStandsEngON = "StandsEngON";
    static readonly string StartLocHighAbove = "HighAbove";

    /// <summary>
    /// Indexes into VehicleItems; the cargo logic assumes this order and at least TotalNumVehicles
    /// entries. Spawn modes are built from these constants, e.g. Idx8x8 + 2 = 5.
    /// </summary>
    const int Idx4x4 = 0;
    const int IdxFlatbed = 1;
    const int IdxAPC = 2;
    const int Idx8x8 = 3;
    const int IdxFuelTruck = 4;
    const int TotalNumVehicles = 5;

    float firstRnwBttnsContXOffset;

    /// <summary>
    /// Must run before the first OnEnable: it sets the managers and creates usedAircraft, which
    /// OnEnable's UseAircraft call needs. It caches prefab scales and positions so later
    /// reparenting in SetHighlight and UseAircraft can restore them.
    /// </summary>
    public void OneTimeInit(UIManager manager)
    {
        missionsMng = manager.MissionsMng;
        uiManager = manager;

        usedAircraft = new ArrayR<AircraftItem>(0, 3);

        highlightAircraftUsageLocalScale = HighlightAircraftUsage.localScale;
        highlightVehicleUsageLocalScale = HighlightVehicleUsage.localScale;
        highlightStartLocLocalScale = HighlightStartLoc.localScale;
        highlightTimeOfDayLocalScale = HighlightTimeOfDay.localScale;
        markerStartAircraftLocalPos = MarkerStartAircraft.localPosition;
        markerStartAircraftLocalScale = MarkerStartAircraft.localScale;

        // this way we can modify the value from code, and it won't interfere with the one from the prefab (we need the original value to compute the -original variation of- horizontal offset)
        firstRnwBttnsContXOffset = FirstRunwayBttnsContainer.localPosition.x;

        // no need to cache other prefab original values
    }

    void OnEnable()
    {
        if (!dataFilled)
        {
            // A. Parameters
            var allParams = new ArrayR<ConfigurableItem>(0, 64);

            // B. Aircraft
            foreach (var item in AircraftItems)
            {
                // Removes the lock only when saved progress already reports the item as unlocked;
                // items without a Lock are skipped.
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked)
                    item.RemoveLock();
                allParams.Add(item);
            }
            // 'backward-compatibility' with prev code
            selectedAircraft = AircraftItems[0];
            // Starts with the first aircraft in flight. UseAircraft inserts it as usedAircraft[0]
            // and places the start marker on its button.
            UseAircraft(FFParamType.LocationInFlight);

            // C. Vehicles
            foreach (var item in VehicleItems)
            {
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked)
                    item.RemoveLock();
                allParams.Add(item);
            }

            // D. StartLoc
            var wc = Useful.UseWorldContainer;
            var islands = wc.Islands;
            var airports = wc.Airports;
            foreach (var item in StartLocItems)
            {
                if (item.LocType == StartLocType.Island)
                {
                    // An island start uses its island's default airport, so parked aircraft and
                    // vehicles with index -1 still have stands.
                    var island = Array.Find(islands, (IslandGrid ig) => ig.UnlockId == item.UnlockId);
                    item.Airport = Array.Find(airports, (Airport a) => a.UnlockId == island.DefaultAirportUnlockId);
                }
                else
                {
                    item.Airport = Array.Find(airports, (Airport a) => a.UnlockId == item.UnlockId);
                }
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked)
                    item.RemoveLock();
                allParams.Add(item);
            }

            // Seeds the remembered values from the first two start locations, taking index 0 as
            // the island seed and index 1 as the airport seed. Index 1 is also the default
            // selection.
            prevPrmIslandStartLoc = StartLocItems[0].Params[0].PValue;
            prevPrmAirportStartLoc = StartLocItems[1].Params[0].PValue;

            selectedStartLocation = StartLocItems[1];
            SetHighlight(selectedStartLocation.Button.transform, HighlightStartLoc, highlightStartLocLocalScale);

            // E. TimeOfDay
            var twMng = Useful.UseTimeWeatherMng;
            TimeWeatherManager.WeatherPreset wp;
            foreach (var item in TimeOfDayItems)
            {
                wp = twMng.GetWeatherPreset(item.WeatherUniqueId);
                foreach (var param in item.Params)
                {
                    // Wind params are overwritten from the weather preset and stored with four
                    // decimals, e.g. 0.5 becomes "0.5000".
                    if (param.PType == FFParamType.PresetWindStrength)
                        param.PValue = wp.GetWindStrengthNormalized().ToString("F4");
                    else if (param.PType == FFParamType.PresetWindDirection)
                        param.PValue = wp.GetWindHeading().ToString("F4");
                }

                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked)
                    item.RemoveLock();
                allParams.Add(item);
            }
            selectedTimeOfDay = TimeOfDayItems[0];
            SetHighlight(selectedTimeOfDay.Button.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);

            // F. System
            foreach (var item in SystemItems)
                allParams.Add(item);

            // G. Custom
            foreach (var item in CustomItems)
            {
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked)
                    item.RemoveLock();

                // init custom params where necessary
                if (item.Lock == null && item.ToUseByDefault)
                {
                    item.IsUsed = 1;

                    foreach (var controllable in allParams)
                    {
                        var itemByDefault = Array.Find(controllable.Params, (FFParam p) => p.PType == item.ItemType);

                        if (itemByDefault != null)
                        {
                            if (itemByDefault.PType != FFParamType.ItemColor)
                                itemByDefault.PValue = item.UnlockId;
                            else
                                itemByDefault.StoreColor(colorHSBG);
                        }
                    }
                }
                else
                    item.IsUsed = 0;
            }

            dataFilled = true;
        }

        // IN-PERSON stuff
        if (InPersonNote != null && missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, false) >= ActionUnlock.Unlocked)
        {
            Destroy(InPersonNote);
            InPersonNote = null;
        }

        // Reasserts on each enable that the first used aircraft flies and the rest park, then
        // closes the parameter panel.
        usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
        for (int i = 1; i < usedAircraft.Count; ++i)
            usedAircraft[i].Params[0].PType = FFParamType.LocationAirport;

        ShowConfigurableParams(null);
        crtItemForUnlock = null;        // we've always the default aircraft and airport
    }

    #region Free Flight Configuration
    /// <summary>
    /// Computes a location type, position and heading from the selected start location and stores
    /// them on the flying aircraft. It parks the other aircraft and the vehicles on airport stands,
    /// decides which vehicles ride in the flying aircraft's bay, then passes the time of day,
    /// aircraft and vehicles to the mission.
    /// </summary>
    public void PrepareFreeFlightMission(Mission freeFlight)
    {
        var airport = selectedStartLocation.Airport;

        Vector3 pos, euler;
        FFParamType locType;
        var prmVal = selectedStartLocation.Params[0].PValue;
        if (selectedStartLocation.LocType == StartLocType.Airport)
        {
            bool isBackDir, isApproach;
            // A runway value decodes to index, direction and approach; e.g. "-12" means back
            // direction, approach, runway index 0.
            int indexRunway = ExtractRunwayIndex(prmVal, out isBackDir, out isApproach);
            if (indexRunway >= 0)
            {
                // The heading comes from the runway's first segment. The code then takes another
                // segment entering that segment's end and follows it backwards through
                // SegmentsIn[0] until it reaches a point with no incoming segments. That segment's
                // start point, raised by ApproachAddedAltitude, is the spawn position. If no other
                // incoming segment exists, the first segment's own start point is used.
                if (isApproach)
                {
                    locType = FFParamType.LocationInFlight;

                    var rnw = airport.Runways[indexRunway];
                    var dirPath = !isBackDir ? rnw.MainDir : rnw.BackDir;
                    var firstPoint = dirPath.FirstPoint;
                    var firstSegment = firstPoint.SegmentsOut[0];

                    euler = firstSegment.transform.eulerAngles;
                    
                    // find the last segment
                    foreach (var s in firstSegment.PointEnd.SegmentsIn)
                        if (s != firstSegment)
                        {
                            firstSegment = s;
                            while (firstSegment.PointStart.SegmentsIn.Length > 0)
                                firstSegment = firstSegment.PointStart.SegmentsIn[0];

                            break;
                        }

                    // for position use the end of the last segment
                    pos = firstSegment.PointStart.Position + Vector3.up * ApproachAddedAltitude;
                }
                else
                {
                    locType = FFParamType.LocationRunway;

                    var rnw = airport.Runways[indexRunway];
                    var dirPath = !isBackDir ? rnw.MainDir : rnw.BackDir;
                    var firstPoint = dirPath.FirstPoint;
                    var firstSegment = firstPoint.SegmentsOut[0];

                    euler = firstSegment.transform.eulerAngles;
                    // Spawns 10% along the first segment and 0.8 units lower, with that segment's
                    // heading.
                    pos = firstSegment.GetPosition(0.1f) + Vector3.down * 0.8f;
                }
            }
            else
            {
                // Spawns HighAboveDistGnd above the tarmac over the airport. The heading starts
                // from the angle between north and the direction from the airport toward its
                // container origin. Vector3.Angle gives 0..180, which is mirrored to 360 minus the
                // angle when x is negative and then brought into -180..180. A random integer
                // offset from -90 to 89 is added.
                if (prmVal == StartLocHighAbove)
                {
                    locType = FFParamType.LocationInFlight;
                    pos = airport.transform.position;
                    pos.y = airport.TarmacHeight + HighAboveDistGnd;
                    var dirToAirport = -Useful.GetPlanarVector(airport.transform.localPosition, true);
                    var angleToNorth = Vector3.Angle(Vector3.forward, dirToAirport);
                    angleToNorth = Useful.ClampAngle180(dirToAirport.x >= 0f ? angleToNorth : 360f - angleToNorth);
                    euler = new Vector3(0f, angleToNorth + UnityEngine.Random.Range(-90, 90), 0f);
                }
                else
                {
                    // Any other non-runway value means stands. StandsEngON turns the stand heading
                    // by 180 degrees and starts with engines on.
                    locType = FFParamType.LocationEngOFF;
                    airport.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out pos, out euler);

                    if (prmVal == StartLocStandsEngON)
                    {
                        locType = FFParamType.LocationEngON;
                        euler = new Vector3(euler.x, euler.y + 180, euler.z);
                    }
                }
            }
        }
        else
        {
            // Island start, above the island centroid. A yaw up to 360 gives heading yaw - 180 (90
            // gives -90) and moves the spawn 20000 units back along that rotated forward vector. A
            // larger value picks a random integer heading from -180 to 179.
            locType = FFParamType.LocationInFlight;
            var island = Array.Find(Useful.UseWorldContainer.Islands, (IslandGrid ig) => ig.UnlockId == selectedStartLocation.UnlockId);
            pos = island.Centroid;
            pos.y += HighAboveDistGnd;
            float yaw = Useful.TryParseFloat(prmVal);
            if (yaw <= 360f)
            {
                euler = new Vector3(0f, yaw - 180f, 0f);
                Vector3 oppositeDirection = Useful.RotateVectorInPlane(Vector3.forward, euler.y);
                pos -= oppositeDirection * 20000f;
            }
            else
            {
                euler = new Vector3(0f, UnityEngine.Random.Range(-180, 180), 0f);
            }
        }

        // aircraft
        for (int i = 0; i < usedAircraft.Count; ++i)
        {
            var a = usedAircraft[i];

            if (i > 0)      // the first aircraft is always in flight
            {
                // Other aircraft park on the aircraft stands of their chosen airport, or of the
                // start airport when the index is -1. Because index 0 runs first, overwriting
                // locType here no longer affects the flying aircraft.
                locType = FFParamType.LocationAirport;

                int indexArpt = a.ParkedLocationIndex;
                Airport parkedArpt = indexArpt >= 0 ? StartLocItems[indexArpt].Airport : airport;

                parkedArpt.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out pos, out euler);
            }

            a.Params[0].StoreLocation(locType, pos, euler);
        }

        // vehicles
        // CargoMode.None is mapped to 0 -- let us call it spawn mode

        int spawnMode = 0;
        // First pass over transported vehicles chooses spawnMode. 0 means nothing carried and 1
        // means only a 4x4 or only an APC. -3 and -4 are temporary states after the 4x4 (without
        // or with parachute). 3 and 4 mean the 4x4 and APC ride together at opposite bay ends. 2
        // is the flatbed, 5 the 8x8 and 6 the fuel truck.
        var aircraftBayPrms = missionsMng.FindVehiclePrep(usedAircraft[0].ReliablePrefabName);

        for (int idxVeh = 0; idxVeh < TotalNumVehicles; ++idxVeh)
        {
            var vi = VehicleItems[idxVeh];
            var prm = vi.Params[0];
            if (vi.IsUsed && prm.PType == FFParamType.LocationTransported)
            {
                var vehiclePrepName = vi.ReliablePrefabName;
                var vehicleBayPrms = missionsMng.FindVehiclePrep(vehiclePrepName);

                // Half the vehicle length plus a 0.8 margin, e.g. length 4.2 gives 2.5. It keeps
                // the vehicle's centre that far inside a bay end.
                var halfVehicleLength = (vehicleBayPrms.Length + 0.8f) * 0.5f;

                ////////// can we transport the vehicle ?

                if (aircraftBayPrms.CargoSpace < vehicleBayPrms.Length)
                    prm.PType = FFParamType.LocationAirport;
                else if (idxVeh == Idx4x4)
                {
                    // negative: the 4x4 is in the bay, the APC may share it
                    var parachute = Array.Find(vi.Params, (FFParam p) => p.PType == FFParamType.Item4x4Parachute);
                    // With a parachute param set, the 4x4 is centred near the CargoMinLongitude
                    // end; otherwise near CargoMaxLongitude. The value is stored with one decimal.
                    if (parachute != null && parachute.HasValue)
                    {
                        spawnMode = -4;
                        prm.PValue = (aircraftBayPrms.CargoMinLongitude + halfVehicleLength).ToString("F1");
                    }
                    else
                    {
                        spawnMode = -3;
                        prm.PValue = (aircraftBayPrms.CargoMaxLongitude - halfVehicleLength).ToString("F1");
                    }
                }
                else if (idxVeh == IdxFlatbed)
                {
                    // The flatbed rides only if it was the last vehicle put in the bay. It then
                    // claims the bay and stops the scan, so later transported vehicles are parked
                    // by the second pass.
                    if (vehicleInCargo == vehiclePrepName)
                    {
                        spawnMode = Idx4x4 + 2;
                        break;
                    }
                }
                else if (idxVeh == IdxAPC)
                {
                    // After a 4x4, the APC takes the opposite end. Mode -3 (4x4 at the max end)
                    // becomes 3 and puts the APC at the min end; -4 becomes 4 and puts it at the
                    // max end. Without a 4x4, the APC rides alone in mode 1.
                    if (spawnMode < 0)
                    {
                        spawnMode = -spawnMode;
                        if (spawnMode == Idx4x4 + 3)
                            prm.PValue = (aircraftBayPrms.CargoMinLongitude + halfVehicleLength).ToString("F1");
                        else
                            prm.PValue = (aircraftBayPrms.CargoMaxLongitude - halfVehicleLength).ToString("F1");
                    }
                    else
                        spawnMode = Idx4x4 + 1;
                }
                else if (idxVeh == Idx8x8)
                {
                    if (vehicleInCargo == vehiclePrepName)
                    {
                        spawnMode = Idx8x8 + 2;
                        break;
                    }
                }
                else if (idxVeh == IdxFuelTruck)
                {
                    if (vehicleInCargo == vehiclePrepName)
                    {
                        spawnMode = Idx8x8 + 3; // as much as aircraft/vehicle can hold
                        break;
                    }
                }
            }
        }

        // A 4x4 with no APC after it leaves a negative mode, which is folded to 1.
        if (spawnMode < 0)
            spawnMode = 1;

        // Second pass applies the mode. In mode 0 every transported vehicle is parked. Transported
        // vehicles that don't fit the chosen mode are parked, and the single rider of modes 1, 2,
        // 5 and 6 gets an empty PValue. In modes 3 and 4, the 4x4 and APC keep their longitudes.
        float x_offset = 0f;
        for (int idxVeh = 0; idxVeh < TotalNumVehicles; ++idxVeh)
        {
            var vi = VehicleItems[idxVeh];

            if (!vi.IsUsed)
                continue;

            var prm = vi.Params[0];

            if (prm.PType == FFParamType.LocationTransported)
            {
                if (spawnMode == 0)
                    prm.PType = FFParamType.LocationAirport;
                else if (idxVeh == Idx4x4 || idxVeh == IdxAPC)
                {
                    if (spawnMode == 1)
                        prm.PValue = string.Empty;// so ignore this vehicle
                    else if (spawnMode == Idx4x4 + 2 || spawnMode == Idx8x8 + 2 || spawnMode == Idx8x8 + 3)
                        prm.PType = FFParamType.LocationAirport;
                }
                else if (idxVeh == IdxFlatbed)
                {
                    if (spawnMode == Idx4x4 + 2)
                        prm.PValue = string.Empty;
                    else
                        prm.PType = FFParamType.LocationAirport;
                }
                else if (idxVeh == Idx8x8)
                {
                    if (spawnMode == Idx8x8 + 2)
                        prm.PValue = string.Empty;
                    else
                        prm.PType = FFParamType.LocationAirport;
                }
                else if (idxVeh == IdxFuelTruck)
                {
                    if (spawnMode == Idx8x8 + 3)
                        prm.PValue = string.Empty;
                    else
                        prm.PType = FFParamType.LocationAirport;
                }
            }

            // Parked vehicles, and the 8x8 in every case, get a vehicle stand. Each placed vehicle
            // is shifted 5 units further along the stand heading plus 90 degrees: the first by 0,
            // the second by 5, the third by 10, with the offset shared across airports.
            if (prm.PType == FFParamType.LocationAirport || idxVeh == Idx8x8)
            {
                int indexArpt = vi.ParkedLocationIndex;
                Airport parkedArpt = indexArpt >= 0 ? StartLocItems[indexArpt].Airport : airport;

                parkedArpt.GetSpecialLocation(Airport.SpecialLoc.VehiclesStands, out pos, out euler);

                Vector2 dir = Useful.RotateVector2D(Vector2.up, euler.y + 90);
                pos.x += dir.x * x_offset;
                pos.z += dir.y * x_offset;
                x_offset += 5f;
                prm.StoreLocation(pos, euler);
            }
        }

        foreach (var l in StartLocItems)
            l.Airport.ResetSpecialLocationsIndices();

        freeFlight.CustomizeFreeFlightMission(selectedTimeOfDay, usedAircraft, VehicleItems);
    }
    #endregion

    /// <summary>
    /// With a controllable name, reports whether that aircraft or vehicle has the first custom item
    /// of this type selected. The controllable is found by ReliablePrefabName, aircraft first, and
    /// its param value is compared with the item's UnlockId; an unknown type or name gives false.
    /// Without a name it reports the custom item's checkbox, where sliders (IsUsed 2) also count as
    /// in use.
    /// </summary>
    public bool IsCustomItemInUse(FFParamType itemType, string controllableName)
    {
        // custom item
        var customItem = Array.Find(CustomItems, (CustomItem c) => c.ItemType == itemType);
        if (customItem == null)
            return false;

        // && controllableName
        if (!string.IsNullOrEmpty(controllableName))
        {
            ControllableItem controllable = Array.Find<ControllableItem>(AircraftItems, (ControllableItem c) => c.ReliablePrefabName == controllableName);
            if (controllable == null)
            {
                controllable = Array.Find<ControllableItem>(VehicleItems, (ControllableItem c) => c.ReliablePrefabName == controllableName);
                if (controllable == null)
                    return false;
            }

            var param = Array.Find(controllable.Params, (FFParam p) => p.PType == itemType);

            return param != null && param.PValue == customItem.UnlockId;
        }

        // && !controllableName
        return customItem.IsUsed > 0;
    }

    /// <summary>
    /// Returns true when there is nothing valid to unlock or the saved status reaches Unlocked, and
    /// false otherwise. On success the lock is removed and the item's own select handler runs with
    /// its button, so the item becomes selected as if clicked again. The pending item is cleared in
    /// every case.
    /// </summary>
    public bool UnlockCurrentItem()
    {
        if (crtItemForUnlock == null)
        {
            Debug.LogWarning("No item to unlock!?");
            return true;
        }

        bool res = false;

        var unlockItem = crtItemForUnlock as BaseItem;
        if (unlockItem != null)
        {
            if (missionsMng.CheckSavedUnlockStatus(unlockItem.UnlockId, true) >= ActionUnlock.Unlocked)
            {
                unlockItem.RemoveLock();
                var callingMenuItem = unlockItem.Button.gameObject;
                if (unlockItem is AircraftItem)
                    OnSelectAircraft(callingMenuItem);
                else if (unlockItem is VehicleItem)
                    OnSelectVehicle(callingMenuItem);
                else if (unlockItem is StartLocItem)
                    OnSelectStartLoc(callingMenuItem);
                else if (unlockItem is TimeOfDayItem)
                    OnSelectTimeOfDay(callingMenuItem);
                else if(unlockItem is CustomItem)
                    OnSelectCustomItem(callingMenuItem);

                res = true;
            }
        }
        else
        {
            Debug.LogWarning("Unlock item not valid!");
            res = true;
        }

        crtItemForUnlock = null;

        return res;
    }

    #region Callback Handlres: Aircraft & Airport & Island
    /// <summary>
    /// A locked aircraft opens the unlock offer with the reward from FindUnlock and hides the
    /// params. An unlocked, unused aircraft is selected and routed through OnAircraftUsage as if
    /// "start with" was pressed, which makes it the flying aircraft. An aircraft already in use
    /// only moves the usage highlight to the button for its PType and refreshes the parked label
    /// without cycling.
    /// </summary>
    void OnSelectAircraft(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var item = Array.Find(AircraftItems, (AircraftItem a) => a.Button == button);
        if (item != null)
        {
            // check if the item is locked
            if (item.Lock != null)
            {
                int reward;
                missionsMng.FindUnlock(item.UnlockId, out reward);
                uiManager.ShowMessageUnlock("AIRCRAFT", item.Name, reward);
                crtItemForUnlock = item;
                ShowConfigurableParams(null);
            }
            else
            {
                selectedAircraft = item;

                // if we change from one aircraft to another, no need to update usage preference/buttons
                if (!item.IsUsed)
                {
                    programmaticUsageCallback = true;
                    OnAircraftUsage(AircraftStartWith.gameObject);
                }
                else
                {
                    var prm = selectedAircraft.Params[0];
                    UIButton btn;
                    if (prm.PType == FFParamType.LocationInFlight)
                        btn = AircraftStartWith;
                    else if (prm.PType == FFParamType.LocationAirport)
                        btn = AircraftParked;
                    else
                        btn = AircraftNotUsed;

                    SetHighlight(btn.transform, HighlightAircraftUsage, highlightAircraftUsageLocalScale);
                    ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel);
                }

                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Pressing "parked" again on an aircraft that is already parked cycles its parking airport. A
    /// press that changes usage, or a programmatic call, only refreshes the label. "Not used"
    /// closes the panel when the usage actually changed.
    /// </summary>
    void OnAircraftUsage(GameObject sender)
    {
        if (sender == AircraftStartWith.gameObject)
        {
            UseAircraft(FFParamType.LocationInFlight);
            ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel);
        }
        else if (sender == AircraftParked.gameObject)
        {
            var usageChanged = UseAircraft(FFParamType.LocationAirport);
            ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, !usageChanged && !programmaticUsageCallback);
        }
        else
        {
            if (UseAircraft(FFParamType.LocationDefault))
                ShowConfigurableParams(null);
        }

        SetHighlight(sender.transform, HighlightAircraftUsage, highlightAircraftUsageLocalScale);

        if (programmaticUsageCallback)
            programmaticUsageCallback = false;
        else
            Useful.PlayClickButtonSound();
    }

    /// <summary>
    /// Returns false without changes when the aircraft already has this usage. usedAircraft keeps
    /// the flying aircraft at index 0 and a parked one at index 1. Example: A flies and B is sent
    /// to flight, so A becomes LocationAirport and the list is B, A. Sending C to flight gives C,
    /// B, A, and A is trimmed, losing its highlight and usage. Removing the flying aircraft
    /// promotes the next one to flight.
    /// </summary>
    bool UseAircraft(FFParamType usage)
    {
        var aircraft = selectedAircraft;
        var prm = aircraft.Params[0];
        
        if (prm.PType == usage)
            return false;

        if (usage == FFParamType.LocationDefault)
        {
            prm.PType = FFParamType.LocationDefault;

            if (aircraft.IsUsed)
            {
                aircraft.IsUsed = false;
                usedAircraft.RemByValue(aircraft, ArrayR<AircraftItem>.Occurence.FirstOnly);
                usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
            }
        }
        else
        {
            if (usage == FFParamType.LocationInFlight)
            {
                if (usedAircraft.Count > 0)
                    usedAircraft[0].Params[0].PType = FFParamType.LocationAirport;
                usedAircraft.Insert(aircraft, 0);

                // If a newly flying aircraft already carries packages, every transported vehicle
                // goes back to airport parking, because the bay holds either packages or vehicles.
                if (HasCargoInItsBay(aircraft))
                    RemoveAllVehiclesFromBay();
            }
            else
            {
                // Parking moves the aircraft to index 1, and whichever aircraft is now first
                // becomes the flying one.
                usedAircraft.RemByValue(aircraft, ArrayR<AircraftItem>.Occurence.FirstOnly);
                usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
                usedAircraft.Insert(aircraft, 1);
            }

            // only allow two aircraft: one in flight and one parked
            while (usedAircraft.Count > 2)
            {
                usedAircraft[2].IsUsed = false;
                usedAircraft[2].Params[0].PType = FFParamType.LocationDefault;
                usedAircraft.RemAt(2);
            }

            prm.PType = usage;
            aircraft.IsUsed = true;
        }

        MarkerStartAircraft.parent = usedAircraft[0].Button.transform;
        MarkerStartAircraft.localPosition = markerStartAircraftLocalPos;
        MarkerStartAircraft.localScale = markerStartAircraftLocalScale;

        // With a single used aircraft, the parked and not-used buttons are disabled, so the last
        // aircraft can't be parked or removed.
        if (usedAircraft.Count > 1)
        {
            AircraftParked.isEnabled = true;
            AircraftNotUsed.isEnabled = true;
        }
        else
        {
            AircraftParked.isEnabled = false;
            AircraftNotUsed.isEnabled = false;
        }

        return true;        // use changed
    }
    #endregion

    #region Callback Handlers: Vehicles
    /// <summary>
    /// Vehicle unlock offers appear only once InPersonNote is gone; until then a cannot-unlock
    /// message is shown. A newly used vehicle defaults to airport parking through OnVehicleUsage.
    /// </summary>
    void OnSelectVehicle(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var item = Array.Find(VehicleItems, (VehicleItem v) => v.Button == button);
        if (item != null)
        {
            if (item.Lock != null)
            {
                if (InPersonNote == null)
                {
                    int reward;
                    missionsMng.FindUnlock(item.UnlockId, out reward);
                    uiManager.ShowMessageUnlock("VEHICLE", item.Name, reward);
                    crtItemForUnlock = item;
                    ShowConfigurableParams(null);
                }
                else
                {
                    uiManager.ShowMessageCantUnlock("To be able to unlock vehicles you must first play the 4-th mission called 'IN-PERSON'");
                }
            }
            else
            {
                selectedVehicle = item;

                // if we change from one vehicle to another, no need to update usage preference/buttons
                if (!item.IsUsed)
                {
                    item.IsUsed = true;

                    programmaticUsageCallback = true;
                    OnVehicleUsage(VehicleParked.gameObject);
                }
                else
                {
                    var prm = selectedVehicle.Params[0];
                    UIButton b;
                    if (prm.PType == FFParamType.LocationTransported)
                        b = VehicleInsideAircraft;
                    else if (prm.PType == FFParamType.LocationAirport)
                        b = VehicleParked;
                    else
                        b = VehicleNotUsed;

                    SetHighlight(b.transform, HighlightVehicleUsage, highlightVehicleUsageLocalScale);
                    ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel);
                }

                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// "Inside aircraft" marks the vehicle transported, clears packages from the flying aircraft
    /// and records it as the latest bay vehicle. "Parked" shows the label on the first switch, and
    /// a repeated user press cycles the parking airport. "Not used" clears the usage and closes the
    /// panel.
    /// </summary>
    void OnVehicleUsage(GameObject sender)
    {
        var prm = selectedVehicle.Params[0];

        if (sender == VehicleInsideAircraft.gameObject)
        {
            prm.PType = FFParamType.LocationTransported;
            ClearCargoForItem(selectedVehicle);
        }
        else if (sender == VehicleParked.gameObject)
        {
            if (prm.PType != FFParamType.LocationAirport)
            {
                prm.PType = FFParamType.LocationAirport;
                ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel);
            }
            else
                ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, !programmaticUsageCallback);
        }
        else
        {
            prm.PType = FFParamType.LocationDefault;
            selectedVehicle.IsUsed = false;
            ShowConfigurableParams(null);
        }

        SetHighlight(sender.transform, HighlightVehicleUsage, highlightVehicleUsageLocalScale);

        if (programmaticUsageCallback)
            programmaticUsageCallback = false;
        else
            Useful.PlayClickButtonSound();
    }

    /// <summary>
    /// With cycleThrough, steps to the next StartLocItems entry that is an unlocked airport and
    /// falls back to -1 past the end. Example: for island, airport, locked airport, airport,
    /// presses from -1 give 1, 3, then -1. The label shows that airport's name, or the default text
    /// for -1.
    /// </summary>
    void ProcessLocationIndex(ref int locIdx, UILabel label, bool cycleThrough = false)
    {
        if (cycleThrough)
        {
            do
            {
                if (++locIdx >= StartLocItems.Length)
                {
                    locIdx = -1;
                    break;
                }
            }
            while (StartLocItems[locIdx].LocType != StartLocType.Airport || StartLocItems[locIdx].Lock != null);
        }

        if (locIdx >= 0)
            label.text = StartLocItems[locIdx].Name;
        else
            label.text = "START LOC. AIRPORT";
    }
    #endregion

    #region Callback Handlers: Start Location
    /// <summary>
    /// Before switching, the previous location's Params[0] value is remembered for its type. The
    /// new item receives the remembered value of its own type, so the runway choice and the island
    /// heading survive switching between airports and islands.
    /// </summary>
    void OnSelectStartLoc(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var locItem = Array.Find(StartLocItems, (StartLocItem s) => s.Button == button);
        if (locItem != null)
        {
            if (locItem.Lock != null)
            {
                int reward;
                var depN = missionsMng.FindUnlock(locItem.UnlockId, out reward).DependOnId;

                // A location that depends on another unlock is offered only when it has no
                // dependency or the dependency is already unlocked.
                if (string.IsNullOrEmpty(depN) || missionsMng.FindUnlock(depN).LockStatus >= LockState.Unlocked)
                {
                    uiManager.ShowMessageUnlock("START LOCATION", locItem.Name, reward);
                    crtItemForUnlock = locItem;
                    ShowConfigurableParams(null);
                }
                else
                {
                    var dependency = missionsMng.FindUnlock(depN);
                    uiManager.ShowMessageCantUnlock(String.Format("You must first unlock the '{0}' start location", dependency.Description));
                }
            }
            else
            {
                var prev = selectedStartLocation;
                if (prev.LocType == StartLocType.Airport)
                    prevPrmAirportStartLoc = prev.Params[0].PValue;
                else if (prev.LocType == StartLocType.Island)
                    prevPrmIslandStartLoc = prev.Params[0].PValue;

                selectedStartLocation = locItem;
                if (locItem.LocType == StartLocType.Airport)
                {
                    bool dummyBackDir, dummyApproach;
                    int prevIndexRunway = ExtractRunwayIndex(prevPrmAirportStartLoc, out dummyBackDir, out dummyApproach);

                    // if num runways == 1, select the same direction
                    var a = locItem.Airport;
                    // For a one-runway airport, a remembered runway choice is remapped to index 0,
                    // keeping direction and approach; e.g. "-30" becomes "-10". The runway button
                    // container moves to X 0, or otherwise back to the prefab X cached in
                    // OneTimeInit.
                    if (a.Runways.Length == 1)
                    {
                        if (prevIndexRunway >= 0)
                            prevPrmAirportStartLoc = EncodeRunway(0, dummyBackDir, dummyApproach);
                        Useful.ChangeTransformLocalPos(FirstRunwayBttnsContainer, Useful.ElemName.X, 0f);
                    }
                    else
                        Useful.ChangeTransformLocalPos(FirstRunwayBttnsContainer, Useful.ElemName.X, firstRnwBttnsContXOffset);

                    selectedStartLocation.Params[0].PValue = prevPrmAirportStartLoc;
                }
                else if (locItem.LocType == StartLocType.Island)
                    selectedStartLocation.Params[0].PValue = prevPrmIslandStartLoc;

                SetHighlight(sender.transform, HighlightStartLoc, highlightStartLocLocalScale);
                ShowConfigurableParams(locItem);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Decodes a 1-based runway number that is multiplied by 10 for an approach and negated for the
    /// back direction. Examples: "2" gives index 1, main direction, on the runway; "-20" gives
    /// index 1, back direction, approach. Non-integers such as the stands or high-above values give
    /// -1 with both flags false.
    /// </summary>
    int ExtractRunwayIndex(string prmValue, out bool isBackDir, out bool isApproach)
    {
        int iVal, indexRunway;
        if (Int32.TryParse(prmValue, out iVal))
        {
            if (iVal < 0)
            {
                isBackDir = true;
                iVal = -iVal;
            }
            else
                isBackDir = false;

            if (iVal >= 10)
            {
                isApproach = true;
                iVal /= 10;
            }
            else
                isApproach = false;

            indexRunway = iVal - 1;
        }
        else
        {
            isBackDir = isApproach = false;
            indexRunway = -1;
        }

        return indexRunway;
    }

    /// <summary>
    /// Inverse of ExtractRunwayIndex: index 1 with approach and back direction goes 2, then 20,
    /// then "-20".
    /// </summary>
    string EncodeRunway(int indexRunway, bool isBackDir, bool isApproach)
    {
        ++indexRunway;
        if (isApproach)
            indexRunway *= 10;
        if (isBackDir)
            indexRunway = -indexRunway;
        return indexRunway.ToString();
    }
    #endregion

    #region Callback Handlers: TimeOfDay
    /// <summary>
    /// A locked preset opens the unlock offer. An unlocked preset becomes the one used by
    /// PrepareFreeFlightMission and by the wind and lightning sliders.
    /// </summary>
    void OnSelectTimeOfDay(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var item = Array.Find(TimeOfDayItems, (TimeOfDayItem t) => t.Button == button);
        if (item != null)
        {
            // check if the sender is locked
            if (item.Lock != null)
            {
                int reward;
                missionsMng.FindUnlock(item.UnlockId, out reward);
                uiManager.ShowMessageUnlock("PRESET", item.Name, reward);
                crtItemForUnlock = item;
                ShowConfigurableParams(null);
            }
            else
            {
                selectedTimeOfDay = item;
                SetHighlight(sender.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);
                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }
    #endregion Time of day

    #region Callback Handlers: Custom
    /// <summary>
    /// Writes to the matching param of selectedConfigurable, so a panel must be open for an item
    /// that has a param of this ItemType. Sliders (IsUsed 2) and checked PreventUncheck items
    /// ignore clicks. Checking writes the UnlockId and runs ClearCargoForItem, which empties the
    /// bay of vehicles when the flying aircraft then carries packages. Unchecking writes an empty
    /// string.
    /// </summary>
    void OnSelectCustomItem(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var item = Array.Find(CustomItems, (CustomItem c) => c.Button == button);
        if (item != null)
        {
            // check if the item is locked
            if (item.Lock != null)
            {
                int reward;
                missionsMng.FindUnlock(item.UnlockId, out reward);
                string itemType = (int)item.ItemType <= 129 ? "ITEM" : string.Empty;
                uiManager.ShowMessageUnlock(itemType, item.Name, reward);
                crtItemForUnlock = item;
                Useful.PlayClickButtonSound();
            }
            else
            {
                // sliders are not toggled, and some items can't be unchecked
                var oldValue = item.IsUsed;
                if (oldValue >= 2 || (item.PreventUncheck && oldValue == 1))
                    return;
                var newValue = oldValue == 0 ? 1 : 0;
                item.IsUsed = newValue;

                var itemPrm = Array.Find(selectedConfigurable.Params, (FFParam p) => p.PType == item.ItemType);

                if (newValue == 1)
                {
                    itemPrm.PValue = item.UnlockId;
                    ClearCargoForItem(item);
                }
                else
                    itemPrm.PValue = string.Empty;

                Useful.PlayClickButtonSound();
            }
        }
    }
    #endregion

    #region Call Back Handlers: System
    /// <summary>
    /// System items have no usage state; selecting one only opens its container, at index 5 plus
    /// its position in SystemItems.
    /// </summary>
    void OnSelectAutoSys(GameObject sender)
    {
        var button = sender.GetComponent<UIButtonMessage>();

        var item = Array.Find(SystemItems, (ConfigurableItem c) => c.Button == button);
        if (item != null)
        {
            ShowConfigurableParams(item);
            Useful.PlayClickButtonSound();
        }
    }
    #endregion

    #region Callback Handlers: Custom Color
    /// <summary>
    /// Opens the color editor for the item currently shown, which must be a ControllableItem or the
    /// explicit cast throws. The sliders and numeric labels load from the shared colorHSBG, not
    /// from the item's stored color.
    /// </summary>
    void OnModifyColor()
    {
        ColorItem.ControllableParentItem = (ControllableItem)selectedConfigurable;
        ColorItem.Name = string.Format("'{0}' COLOR", selectedConfigurable.Name);

        ShowConfigurableParams(ColorItem);

        ColorHueSlider.sliderValue = colorHSBG.x;
        ColorSatSlider.sliderValue = colorHSBG.y;
        ColorBrightSlider.sliderValue = colorHSBG.z;
        ColorGlossSlider.sliderValue = colorHSBG.w;

        ColorHueNumeric.text = Mathf.FloorToInt(colorHSBG.x * 359f).ToString();
        ColorSatNumeric.text = Mathf.FloorToInt(colorHSBG.y * 100f).ToString();
        ColorBrightNumeric.text = Mathf.FloorToInt(colorHSBG.z * 100f).ToString();
        ColorGlossNumeric.text = Mathf.FloorToInt(colorHSBG.w * 100f).ToString();

        RefreshColor();

        Useful.PlayClickButtonSound();
    }

    /// <summary>
    /// Returns to the controllable whose color was being edited.
    /// </summary>
    void OnBackFromModifyColor()
    {
        ShowConfigurableParams(ColorItem.ControllableParentItem);
        Useful.PlayClickButtonSound();
    }

    /// <summary>
    /// Each slider change updates one colorHSBG component and its numeric label (hue ×359, the
    /// others ×100; hue 0.5 shows 179), then calls RefreshColor, which stores the color on the
    /// item.
    /// </summary>
    void OnColorHueChange(float sliderVal)
    {
        colorHSBG.x = sliderVal;
        ColorHueNumeric.text = Mathf.FloorToInt(sliderVal * 359f).ToString();
        RefreshColor();
    }

    void OnColorSatChange(float sliderVal)
    {
        colorHSBG.y = sliderVal;
        ColorSatNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }

    void OnColorBrightChange(float sliderVal)
    {
        colorHSBG.z = sliderVal;
        ColorBrightNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }

    void OnColorGlossChange(float sliderVal)
    {
        colorHSBG.w = sliderVal;
        ColorGlossNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }

    /// <summary>
    /// The gloss color uses the same hue and saturation with brightness squared (0.5 gives 0.25).
    /// Its alpha is gloss × 0.66 × min(1, 1.5 − brightness); e.g. gloss 0.5 and brightness 0.8 give
    /// 0.5 × 0.66 × 0.7 = 0.231. Preview-only mode tints the item sprites without storing anything.
    /// Full mode tints the editor previews and writes colorHSBG into the parent item's ItemColor
    /// param.
    /// </summary>
    void RefreshColor(bool spritesPreviewOnly = false)
    {
        Color c = Useful.HSLToRGB(colorHSBG.x, colorHSBG.y, colorHSBG.z);
        Color g = Useful.HSLToRGB(colorHSBG.x, colorHSBG.y, colorHSBG.z * colorHSBG.z);
        g.a = colorHSBG.w * 0.66f * Mathf.Min(1f, 1.5f - colorHSBG.z);

        if (spritesPreviewOnly)
        {
            ColorSprite.color = c;
            ColorGlossSprite.color = g;
        }
        else
        {
            ColorPreview.color = c;
            ColorGlossPreview.color = g;

            var prm = Array.Find(ColorItem.ControllableParentItem.Params, (FFParam p) => p.PType == FFParamType.ItemColor);
            if (prm != null)
                prm.StoreColor(colorHSBG);
        }
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Reparents the highlight under the item and reapplies its previous local position, so it
    /// keeps the same offset on the new button. Setting Transform.parent keeps the world scale, so
    /// the cached prefab scale is reapplied unless the default zero vector is passed.
    /// </summary>
    void SetHighlight(Transform itemTransform, Transform highlight, Vector3 highlightLocalScale = default(Vector3))
    {
        var itemHighlightLocPos = highlight.localPosition;
        highlight.parent = itemTransform;
        highlight.localPosition = itemHighlightLocPos;
        if (highlightLocalScale != default(Vector3))
            highlight.localScale = highlightLocalScale;
    }

    /// <summary>
    /// Passing null hides the panel and shows InPersonNote. An item selects a container index: 0
    /// aircraft, 1 vehicle, 2 start location, 3 preset, 4 color, 5 and up for system items. It
    /// hides every custom item, then shows those whose ItemType matches one of the item's params.
    /// The title reads "'name' CATEGORY", or just the name for color and system items.
    /// </summary>
    void ShowConfigurableParams(ConfigurableItem item)
    {
        if (InPersonNote != null)
            InPersonNote.SetActive(item == null);

        var containerTr = ParamsCrtName.transform.parent;

        var go = containerTr.gameObject;

        // don't use UIPanel.alpha because it triggers a recomputation
        // of the drawcalls for the child objects

        selectedConfigurable = item;
        if (item != null)
        {
            go.SetActive(true);

            // An. Params Title
            int idxContainer = -1;
            string titleCat = null;
            string stats = null;
            if (item is AircraftItem)
            {
                idxContainer = 0;
                titleCat = "AIRCRAFT";
                stats = Useful.ReplaceSpeedAndFarDist(((AircraftItem)item).Stats);
            }
            else if (item is VehicleItem)
            {
                idxContainer = 1;
                titleCat = "VEHICLE";
                stats = Useful.ReplaceSpeedAndFarDist(((VehicleItem)item).Stats);
            }
            else if (item is StartLocItem)
            {
                idxContainer = 2;
                titleCat = "START LOCATION";
            }
            else if (item is TimeOfDayItem)
            {
                idxContainer = 3;
                titleCat = "CONDITIONS PRESET";
                RefreshWindVectors();
                RefreshEpilepsyNote();
            }
            else if (item is CustomColorItem)
            {
                idxContainer = 4;
            }
            else if (item is ConfigurableItem)
            {
                idxContainer = 5 + Array.FindIndex(SystemItems, (ConfigurableItem c) => c == item);
            }

            foreach (var i in CustomItems)
                i.Show(false);

            foreach (var param in item.Params)
            {
                var props = Array.FindAll(CustomItems, (CustomItem c) => c.ItemType == param.PType);
                if (props.Length > 0)
                {
                    // A single match is shown with its value unfiltered. Several matches are
                    // filtered: for aircraft and vehicles by Name containing the item's name, for
                    // airports by the runway existing there, for islands by a numeric UnlockId of
                    // at least 45, otherwise not at all. These use checkId, so only the option
                    // equal to the param value is checked.
                    if (props.Length == 1)
                    {
                        props[0].Show(true);
                        props[0].DisplayParametricValue(param);

                        if (param.PType == FFParamType.ItemColor)
                            RefreshColor(true);
                    }
                    else if (idxContainer <= 1)
                    {
                        foreach (var p in props)
                        {
                            if (p.Name.Contains(item.Name))
                            {
                                p.Show(true);
                                p.DisplayParametricValue(param, true);
                            }
                        }
                    }
                    else if (idxContainer == 2)
                    {
                        var locItem = item as StartLocItem;
                        if (locItem.LocType == StartLocType.Airport)
                        {
                            var a = locItem.Airport;
                            int totalRunways = a.Runways.Length;
                            foreach (var p in props)
                            {
                                bool isBackDir, isApproach;
                                int indexRunway = ExtractRunwayIndex(p.UnlockId, out isBackDir, out isApproach);
                                // Non-runway options decode to -1 and are always shown. Runway
                                // options get their label rewritten from the runway's main or back
                                // name, prefixed by APPROACH or ON on its own line.
                                if (indexRunway < totalRunways)
                                {
                                    p.Show(true);
                                    p.DisplayParametricValue(param, true);

                                    if (indexRunway >= 0)
                                    {
                                        var b = p.Button.GetComponentsInChildren<UILabel>(true);
                                        string path = isApproach ? "APPROACH\n" : "ON\n";
                                        string name = isBackDir ? a.Runways[indexRunway].BackName : a.Runways[indexRunway].MainName;
                                        b[0].text = path + name;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // islands
                            foreach (var p in props)
                            {
                                int iVal;
                                if (Int32.TryParse(p.UnlockId, out iVal) && iVal >= 45)
                                {
                                    p.Show(true);
                                    p.DisplayParametricValue(param, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var p in props)
                        {
                            p.Show(true);
                            p.DisplayParametricValue(param, true);
                        }
                    }
                }
            }

            if (titleCat != null)
                ParamsCrtName.text = String.Format("'{0}' {1}", item.Name, titleCat);
            else
                ParamsCrtName.text = item.Name;

            for (int i = 0; i < ParamsContainers.Length; ++i)
                ParamsContainers[i].Show(i == idxContainer, stats);
        }
        else
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the flying aircraft's bay to one kind of load. Putting a vehicle in clears the
    /// packages param, unchecks the packages item and records the vehicle as vehicleInCargo for
    /// PrepareFreeFlightMission. Checking packages sends transported vehicles to airport parking
    /// when the flying aircraft has a plane or truck packages param set.
    /// </summary>
    void ClearCargoForItem(BaseItem item)
    {
        if (item is VehicleItem)
        {
            var cargoPrm = Array.Find(usedAircraft[0].Params, (FFParam p) => p.PType == FFParamType.ItemPlanePackages);
            if (cargoPrm != null)
            {
                cargoPrm.PValue = string.Empty;
                var cargoItem = Array.Find(CustomItems, (CustomItem c) => c.ItemType == FFParamType.ItemPlanePackages);
                cargoItem.IsUsed = 0;
            }

            vehicleInCargo = item.ReliablePrefabName;
        }
        else if (item is CustomItem && ((CustomItem)item).ItemType == FFParamType.ItemPlanePackages)
        {
            if (HasCargoInItsBay(usedAircraft[0]))
                RemoveAllVehiclesFromBay();
        }
    }

    void RemoveAllVehiclesFromBay()
    {
        foreach (var c in VehicleItems)
        {
            var prm = c.Params[0];
            if (prm.PType == FFParamType.LocationTransported)
                prm.PType = FFParamType.LocationAirport;
        }
    }

    /// <summary>
    /// True when the first param of either package type has a value.
    /// </summary>
    bool HasCargoInItsBay(ControllableItem controllable)
    {
        var cargoPrm = Array.Find(controllable.Params, (FFParam p) => p.PType == FFParamType.ItemPlanePackages || p.PType == FFParamType.ItemTruckPackages);
        return cargoPrm != null && cargoPrm.HasValue;
    }

    /// <summary>
    /// A horizontal drag changes wind strength and resizes the wind arrow immediately.
    /// </summary>
    void OnWindStrength(AxSimpleDrag.DragData dragData)
    {
        var prm = OnWeatherSlider(FFParamType.PresetWindStrength, dragData.DeltaX);
        RefreshWindVectors(prm.PValue);
    }

    /// <summary>
    /// Without an argument, reads the selected preset's wind strength. Arrow length is strength ×
    /// WindVectorsMaxLen; the sprite moves up by that length from WindVectorsBaseY and is filled by
    /// length × WindVectorsRegularLenInv. Example: strength 0.5, max 80 and inverse 0.025 give Y
    /// base + 40 and fill 1.
    /// </summary>
    void RefreshWindVectors(string windStrengthParam = null)
    {
        FFParam prmWindStrength;
        if (windStrengthParam == null)
        {
            prmWindStrength = Array.Find(selectedTimeOfDay.Params, (FFParam p) => p.PType == FFParamType.PresetWindStrength);
            windStrengthParam = prmWindStrength.PValue;
        }
        var len = Useful.TryParseFloat(windStrengthParam) * WindVectorsMaxLen;
        Useful.ChangeTransformLocalPos(WindVectors.transform, Useful.ElemName.Y, WindVectorsBaseY + len);
        WindVectors.fillAmount = len * WindVectorsRegularLenInv;
    }

    void OnWindDirection(AxSimpleDrag.DragData dragData)
    {
        OnWeatherSlider(FFParamType.PresetWindDirection, dragData.DeltaY, true);
    }

    /// <summary>
    /// A lightning drag shows the epilepsy note for any frequency above zero.
    /// </summary>
    void OnLightningFreq(AxSimpleDrag.DragData dragData)
    {
        var lightningFrec = OnWeatherSlider(FFParamType.PresetLightningFrequency, dragData.DeltaX);
        RefreshEpilepsyNote(lightningFrec);
    }

    /// <summary>
    /// A preset without a lightning param leaves the note as it is.
    /// </summary>
    void RefreshEpilepsyNote(FFParam lightningParam = null)
    {
        if (lightningParam == null)
        {
            lightningParam = Array.Find(selectedTimeOfDay.Params, (FFParam p) => p.PType == FFParamType.PresetLightningFrequency);
            if (lightningParam == null)
                return;
        }

        var v = Useful.TryParseFloat(lightningParam.PValue);
        EpilepsyNote.SetActive(v > 0f);
    }

    /// <summary>
    /// A linear param moves by three times the drag delta, clamped to 0..1 (0.4 plus delta 0.1
    /// gives 0.7). A circular param moves by delta × 360 degrees, wrapped by ClampAngle. The value
    /// is stored with four decimals and shown on the first custom item of that type.
    /// </summary>
    FFParam OnWeatherSlider(FFParamType prmType, float delta, bool circular = false)
    {
        // update param associated with param
        var prm = Array.Find(selectedTimeOfDay.Params, (FFParam p) => p.PType == prmType);

        var newV = Useful.TryParseFloat(prm.PValue);
        if (!circular)
            newV = Mathf.Clamp01(newV + delta * 3f);
        else
            newV = Useful.ClampAngle(newV + delta * 360f, 0f);
        prm.PValue = newV.ToString("F4");

        // update UI
        var preset = Array.Find(CustomItems, (CustomItem c) => c.ItemType == prmType);
        preset.DisplayParametricValue(prm);

        return prm;
    }

    void OnCloseConfigurableParams()
    {
        ShowConfigurableParams(null);
        Useful.PlayClickButtonSound();
    }
    #endregion
    /// <summary>
    /// Support for menu-inheritance
    /// </summary>
    public override UICheckbox GetMenuCheckbox() { return MenuCheckbox; }
}
