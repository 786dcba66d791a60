// Builders for InstrumentsRefuelTests: the air tanker and the VTOL rigs, wired as their prefabs would be.
using UnityEngine;
using static Prefabs;

public static class InstrumentsRigs
{
    /// <summary>
    /// An air tanker: the small aircraft with a 3000 l tank, a centre refuelling pod at its tail whose
    /// drogue trails 20 m back and 3 m down on a hose of two sections, and its sound controller (the
    /// missions switch Doppler on for other aircraft). Inactive, like a prefab.
    /// </summary>
    public static GameObject BuildTanker(string name)
    {
        GameObject go = Prefabs.BuildAircraft(name);
        Transform t = go.transform;
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        fuel.Capacity = 3000f;

        AircraftTanker tanker = go.AddComponent<AircraftTanker>();
        tanker.InitializationOrder = 40;
        tanker.FuelSystem = fuel;
        tanker.TransferRate = 100f;
        tanker.PodsParent = Child(t, "Pods", new Vector3(0f, 0f, -4f)).transform;
        tanker.StowedDroguesPos = Vector3.zero;
        tanker.DeployedDroguesPos = new Vector3(0f, -3f, -20f);
        Transform drogue = Child(tanker.PodsParent, "Drogue", Vector3.zero).transform;
        GameObject hose = Child(t, "ProceduralHose", Vector3.zero);
        hose.AddComponent<MeshRenderer>();
        tanker.Pods = new System.Collections.Generic.List<AircraftTanker.RefuelingPod>
        {
            new AircraftTanker.RefuelingPod { Drogue = drogue, ProceduralHose = hose.AddComponent<MeshFilter>() }
        };
        tanker.SectionProcHose = Child(t, "SectionProcHose", Vector3.zero).transform;
        tanker.LocatorsSectionsProcHose = new[]
        {
            Child(tanker.PodsParent, "HoseLocator1", new Vector3(0f, -1f, -8f)).transform,
            Child(tanker.PodsParent, "HoseLocator2", new Vector3(0f, -3f, -20f)).transform,
        };
        go.AddComponent<AircraftSounds>();
        return go;
    }

    /// <summary>
    /// The tilt-wing with its VTOL autopilot (path pivot under the fuselage, speed decelerations
    /// and turn radii for its speeds). Inactive, like a prefab.
    /// </summary>
    public static GameObject BuildVTOL(string name)
    {
        GameObject go = Prefabs.BuildTiltWing(name);
        VTOLAIInput ai = go.AddComponent<VTOLAIInput>();
        ai.InitializationOrder = 25;
        ai.PathPivot = Child(go.transform, "PathPivot", new Vector3(0f, -1.5f, 0f)).transform;
        ai.SpeedDecel = new[] { new Vector2(0f, -5f), new Vector2(500f, -5f) };
        ai.TurnRadSpeedDist = new[] { new Vector3(100f, 150f, 20f), new Vector3(500f, 600f, 60f) };
        ai.Route = new System.Collections.Generic.List<ChasePoint.RoutePoint>();
        return go;
    }
}
