/*
 * Each airport finds its grid object in the parent IslandGrid at Start and initialises every
 * runway. It also records maxExtent, the largest of half a runway's length and the distances from
 * the airport to each runway direction's first point. That extent pads the lights range and the
 * range test, which both compare against the grid object's last squared distance. RefreshLights
 * adds one tower light plus each runway's lights, and GetTotalNumLights counts the same set. Stand
 * queries turn local stand data into world poses on the tarmac.
 */
using UnityEngine;

/// <summary>
/// Basic class for implementing airports.
/// </summary>
public class Airport : MonoBehaviour
{
    public enum SpecialLoc
    {
        AircraftStands   = 0,
        AircraftTerminal,
        AircraftHangar,

        VehiclesStands   = 100,
        VehiclesFireStation,
        VehiclesFuelDepot,
    }

    private const float SizeTowerLights = 4.0f;

    [Space(5)]
    public string NameAsIslandGrid;
    public string UnlockId;
    [Space(5)]
    public float LightsRange = 4000.0f;
    public Runway[] Runways;
    [Space(5)]
    public Vector3 PosLightTower;
    [Space(5)]
    public Vector3[] LocAircraftStandsXZRotY;
    [Space(5)]
    public Vector3 LocVehiclesStandsXZRotY;

    private float maxExtent = 0f;
    private float lightsRangeSq;
    private IslandGrid island = null;
    private IslandGrid.GridObject gridObj;

    private int useIdxLocAircraftStands;



    private static readonly Color ColorTowerLights = Color.red;

    /// <summary>
    /// Negative while the grid object's last squared distance is inside the extent-padded lights
    /// range, and positive once it is beyond it.
    /// </summary>
    public float LightsCloseFactor => gridObj.LastSqDist - lightsRangeSq;

    public float TarmacHeight
    {
        get
        {
            Vector3 posRW = Runways[0].transform.position;
            // Reads only Runways[0], so at least one runway is required; the tarmac is taken to
            // sit 0.80 below that runway's origin.
            return (posRW + Vector3.down * 0.80f).y;
        }
    }

    /// <summary>
    /// Must run before LightsCloseFactor or CheckInRange are used, because both rely on gridObj and
    /// on values computed here.
    /// </summary>
    void Start()
    {
        island = GetComponentInParent<IslandGrid>();
        gridObj = island.FindGridObject(NameAsIslandGrid);
        Vector3 pos = transform.position;
        foreach (Runway rw in Runways)
        {
            rw.OneTimeInit();
            float len = rw.Length * 0.5f;   // from middle
            float dist0 = (rw.MainDir.FirstPoint.Position - pos).magnitude;
            float dist1 = (rw.BackDir == null) ? 0.0f : (rw.BackDir.FirstPoint.Position - pos).magnitude;
            // Example: a runway of length 3000 gives len 1500; if its main first point is 1600
            // away, maxExtent becomes 1600.
            maxExtent = Mathf.Max(maxExtent, len, dist0, dist1);
        }
        // With the default LightsRange 4000 and an extent of 1600, this stores 5600² = 31,360,000,
        // so no square root is needed per query.
        lightsRangeSq = (LightsRange + maxExtent) * (LightsRange + maxExtent);
    }

    public void RefreshLights(WorldContainer world)
    {
        // The tower point is made relative to the world container by subtracting world.Origin.
        world.AddSignalLight(transform.TransformPoint(PosLightTower) - world.Origin, SizeTowerLights, ColorTowerLights, ColorTowerLights);
        foreach (Runway rw in Runways)
        {
            rw.TurnLightsOn(world);
        }
    }

    public bool CheckInRange(float range)
    {
        // Example: range 2000 with extent 1600 compares LastSqDist against 3600² = 12,960,000.
        float rangePlusExtent = range + maxExtent;
        float rangePlusExtSq = rangePlusExtent * rangePlusExtent;
        return (gridObj.LastSqDist <= rangePlusExtSq);
    }

    public int GetTotalNumLights()
    {
        // Starts at 1 for the single tower light that RefreshLights adds.
        int numLights = 1;  // its tower
        foreach (Runway rw in Runways)
        {
            numLights += rw.NumTotalLights;
        }
        return numLights;
    }

    public void ResetSpecialLocationsIndices()
    {
        useIdxLocAircraftStands = 0;
    }

    /// <summary>
    /// World position on the tarmac and heading of a stand; the XZRotY data is local to the
    /// airport. Aircraft locations hand out the aircraft stands in turn (wrapping), until
    /// ResetSpecialLocationsIndices; vehicle locations (100 up) use the single vehicles stand.
    /// </summary>
    public void GetSpecialLocation(SpecialLoc loc, out Vector3 pos, out Vector3 euler)
    {
        Vector3 xzRotY;
        // Every value numbered 100 or above selects the one vehicles stand.
        if (loc >= SpecialLoc.VehiclesStands)
        {
            xzRotY = LocVehiclesStandsXZRotY;
        }
        else
        {
            xzRotY = LocAircraftStandsXZRotY[useIdxLocAircraftStands];
            // With three stands, successive calls return 0, 1, 2, 0, and so on.
            useIdxLocAircraftStands = (useIdxLocAircraftStands + 1) % LocAircraftStandsXZRotY.Length;
        }

        // The stand packs local x in .x, local z in .y and a yaw offset in degrees in .z; the
        // height is then replaced by TarmacHeight.
        pos = transform.TransformPoint(new Vector3(xzRotY.x, 0f, xzRotY.y));
        pos.y = TarmacHeight;
        euler = new Vector3(0f, transform.eulerAngles.y + xzRotY.z, 0f);
    }

    /// <summary>ret runway index (runway on landing path or runway on take-off path)</summary>
    public int IsOwnRunway(Path runwayPath)
    {
        // Returns the first runway whose main or back direction is the given path.
        for (int cc = 0; cc < Runways.Length; cc++)
        {
            if (Runways[cc].MainDir == runwayPath || Runways[cc].BackDir == runwayPath)
            {
                return cc;
            }
        }
        return -1;
    }
}
