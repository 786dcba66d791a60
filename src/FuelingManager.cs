using System.Collections.Generic;
using UnityEngine;

public class FuelingManager : MonoBehaviour
{
    /// <summary>An air tanker given to one receiving aircraft.</summary>
    public sealed class TankerAssignment
    {
        public AircraftTanker AirTanker;
        public AircraftPhysics Receiver;

        public TankerAssignment(AircraftTanker airTanker, AircraftPhysics receiver)
        {
            AirTanker = airTanker;
            Receiver = receiver;
        }
    }

    /// <summary>A hose laid from a fuel station to its receiver's intake.</summary>
    private sealed class Hose
    {
        public FuelStation Station;
        public GameObject[] Segments;
        public Vector3 NozzleLocalPos;
        public Quaternion NozzleLocalRot;
    }

    /// <summary>Mission prefab name of the tanker aircraft spawned when none is available.</summary>
    public string TankerPrefabName;
    /// <summary>Where a spawned tanker appears, relative to the receiver: ahead and above (m).</summary>
    public float SpawnDistAhead = 300f;
    public float SpawnHeightAbove = 30f;
    /// <summary>Tankers of the mission farther than this (m) are not assigned.</summary>
    public float MaxAssignDist = 10000f;
    /// <summary>One hose piece, 1 m long along its +Z from its pivot; scaled along Z to each segment.</summary>
    [Space(5)]
    public GameObject HoseSegmentPrefab;

    private readonly List<TankerAssignment> assignments = new List<TankerAssignment>();
    private readonly List<Hose> hoses = new List<Hose>();

    private void Awake()
    {
        Useful.UseFuelingManager = this;
    }

    /// <summary>
    /// The aircraft's tanker: the one already assigned to it, else the nearest free airborne
    /// tanker of the mission in range, else a tanker spawned ahead of it.
    /// </summary>
    public TankerAssignment AssignOrSpawnAirTanker(AircraftPhysics aircraft)
    {
        TankerAssignment assignment = assignments.Find(a => a.Receiver == aircraft);
        if (assignment != null && assignment.AirTanker != null)
        {
            return assignment;
        }
        assignments.RemoveAll(a => a.Receiver == aircraft || a.AirTanker == null);

        Vector3 pos = aircraft.Position;
        AircraftTanker best = null;
        float bestDistSq = MaxAssignDist * MaxAssignDist;
        foreach (AircraftTanker tanker in Useful.UseCrtMission.GetComponentsOfMissionObjects<AircraftTanker>())
        {
            AircraftPhysics tankerPhys = tanker.AircraftPhys;
            if (tankerPhys == null || tankerPhys == aircraft || !tankerPhys.IsAirborne || tankerPhys.IsMostlyDestroyed ||
                !tanker.IsAbleToTransferFuel || assignments.Exists(a => a.AirTanker == tanker))
            {
                continue;
            }
            float distSq = (tankerPhys.Position - pos).sqrMagnitude;
            if (distSq < bestDistSq)
            {
                best = tanker;
                bestDistSq = distSq;
            }
        }

        if (best == null)
        {
            best = SpawnTanker(aircraft);
        }
        assignment = new TankerAssignment(best, aircraft);
        assignments.Add(assignment);
        return assignment;
    }

    public void UnAssignAirTanker(FuelSupplier airTanker)
    {
        assignments.RemoveAll(a => a.AirTanker == airTanker);
    }

    /// <summary>
    /// Lays the hose along the station's chosen directions: out of the drum along NormalHoseFrom,
    /// down to the lower end's height, and into the intake along NormalHoseTo, where the nozzle
    /// is placed.
    /// </summary>
    public void ConstructHose(FuelStation station, FuelSystem receiver)
    {
        DestroyHose(station, true);

        Vector3 p0 = station.HoseFromDrum.transform.GetChild(0).position;
        Vector3 p3 = receiver.Intake.position;
        float lowY = Mathf.Min(p0.y, p3.y);
        Vector3 p1 = p0 + station.NormalHoseFrom * (station.LengthHoseFrom + FuelStation.CurvedHoseLength);
        p1.y = lowY;
        Vector3 p2 = p3 - station.NormalHoseTo * (station.LengthHoseTo + FuelStation.CurvedHoseLength);
        p2.y = lowY;

        var hose = new Hose();
        hose.Station = station;
        hose.Segments = new GameObject[]
        {
            CreateSegment(station.transform, p0, p1),
            CreateSegment(station.transform, p1, p2),
            CreateSegment(station.transform, p2, p3)
        };

        Transform nozzle = station.FuelNozzle;
        if (nozzle != null)
        {
            // The nozzle keeps its parent on the station; both ends stay frozen during the transfer.
            hose.NozzleLocalPos = nozzle.localPosition;
            hose.NozzleLocalRot = nozzle.localRotation;
            nozzle.position = p3;
            if (station.NormalHoseTo != Vector3.zero)
            {
                nozzle.rotation = Quaternion.LookRotation(station.NormalHoseTo);
            }
        }
        hoses.Add(hose);
    }

    /// <summary>Removes the station's hose; with restoreNozzle the nozzle goes back onto the station.</summary>
    public void DestroyHose(FuelStation station, bool restoreNozzle)
    {
        int idx = hoses.FindIndex(h => h.Station == station);
        if (idx < 0)
        {
            return;
        }
        RemoveHose(hoses[idx], restoreNozzle);
        hoses.RemoveAt(idx);
    }

    /// <summary>Forgets all tanker assignments and removes all hoses at the end of a mission.</summary>
    public void Clear()
    {
        assignments.Clear();
        foreach (Hose hose in hoses)
        {
            RemoveHose(hose, hose.Station != null);
        }
        hoses.Clear();
    }

    private AircraftTanker SpawnTanker(AircraftPhysics aircraft)
    {
        Vector3 forward = Useful.GetPlanarVector(aircraft.Forward, true);
        Vector3 pos = aircraft.Position + forward * SpawnDistAhead + Vector3.up * SpawnHeightAbove;
        Mission.MsObj mo = Useful.UseCrtMission.SpawnMissionObject(TankerPrefabName, pos, forward, aircraft.ForwardSpeed);
        if (mo == null || mo.GameObjReference == null)
        {
            Debug.LogError("FuelingManager: can't spawn tanker prefab " + TankerPrefabName);
            return null;
        }
        return mo.GameObjReference.GetComponent<AircraftTanker>();
    }

    private GameObject CreateSegment(Transform parent, Vector3 from, Vector3 to)
    {
        Vector3 dir = to - from;
        float len = dir.magnitude;
        GameObject seg = Instantiate(HoseSegmentPrefab);
        Transform t = seg.transform;
        t.position = from;
        if (len > Useful.SmallNumber)
        {
            t.rotation = Quaternion.LookRotation(dir / len);
        }
        t.localScale = new Vector3(1f, 1f, len);
        t.parent = parent;
        seg.SetActive(true);
        return seg;
    }

    private static void RemoveHose(Hose hose, bool restoreNozzle)
    {
        foreach (GameObject seg in hose.Segments)
        {
            if (seg != null)
            {
                Destroy(seg);
            }
        }
        if (restoreNozzle && hose.Station.FuelNozzle != null)
        {
            Transform nozzle = hose.Station.FuelNozzle;
            nozzle.localPosition = hose.NozzleLocalPos;
            nozzle.localRotation = hose.NozzleLocalRot;
        }
    }
}
