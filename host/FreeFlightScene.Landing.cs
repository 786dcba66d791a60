// The runways' approaches the autopilot lands by, and the runway paths it changes to from its own.
using UnityEngine;

public static partial class FreeFlightScene
{
    /// <summary>
    /// Each runway direction's path is listed with the paths manager (the landing path changes to
    /// it by its id) and has two approaches: the far leg's start, from anywhere, and the near leg's
    /// start, when the aircraft heads and looks at it within 30 degrees.
    /// </summary>
    private static void AddApproaches(WorldContainer world, PathsManager paths)
    {
        foreach (Airport airport in world.Airports)
        {
            foreach (Runway runway in airport.Runways)
            {
                runway.Approaches = new[]
                {
                    Approach(paths, runway.MainDir, "ApproachFar", Runway.ApproachType.Entry),
                    Approach(paths, runway.MainDir, "ApproachNear", Runway.ApproachType.EntryLim),
                    Approach(paths, runway.BackDir, "ApproachFar", Runway.ApproachType.Entry),
                    Approach(paths, runway.BackDir, "ApproachNear", Runway.ApproachType.EntryLim),
                };
            }
        }
    }

    // An approach at the start of the leg out of the named point; the path listed once.
    private static Runway.Approach Approach(PathsManager paths, Path dir, string point, Runway.ApproachType type)
    {
        if (!paths.Paths.Contains(dir))
        {
            dir.PathId = paths.NextPathId++;
            paths.RegisterUnregisterPrefabPath(dir, true);
        }
        PathSegment leg = dir.transform.Find(point).GetComponent<PathPoint>().SegmentsOut[0];
        return new Runway.Approach { TypeApproach = type, Segment = leg, RelativeLocation = 0f, Parameter = 30f };
    }
}
