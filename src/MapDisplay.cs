/*
 * Draws the current mission on a 2D map. Every aircraft, vehicle and person, the user marker, the
 * checkpoints, a runway-direction arrow, the exclusion zones and a checkpoint highlight each
 * become a MapItem whose marker lives under ContainerMove, which ContainerZoom scales. World
 * positions map to map space as (world - world.Origin) * ScaleFactor, with world X going to map X
 * and world Z to map Y. Focus, Zoom and MoveWith pan and scale the containers, and the two
 * ConvertToWS overloads reverse that mapping for screen input. ActivateDeactivate builds the item
 * list when the map opens and destroys it when it closes, and Update moves the items every frame.
 * With an Interact component the user drives the map and can edit checkpoints; without one the map
 * follows the controlled system and copies checkpoint changes by comparing the shared
 * MapItemCheckpoint operation counters with its own last-seen values.
 */
using UnityEngine;

public class MapDisplay : MonoBehaviour
{
    /// <summary>
    /// Map units per world unit; at zoom 1, the 1852-unit nautical-mile scale bar in Update becomes
    /// 0.0205 * 1852 ≈ 37.97 map units.
    /// </summary>
    public float ScaleFactor = 0.0205f;
    public Transform ContainerZoom;
    public Transform ContainerMove;
    [Space(5)]
    public GameObject PrefabAircraft;
    public GameObject PrefabVehicle;
    public GameObject PrefabPerson;
    public GameObject PrefabCheckpoint;
    public GameObject PrefabRunwayDir;
    public GameObject PrefabHighlight;
    public GameObject PrefabExclZone;
    [Space(5)]
    public MapInteract Interact;
    public Transform Compass;
    public Transform Direction;
    public Transform DirToMarker;
    public Transform[] DistScales;
    [Space(5)]
    public int widgetsDepthOffset;

    /// <summary>
    /// Radius of the sphere cast that sets the height of a new or moved checkpoint; it is also the
    /// length drawn by the first pair of scale bars.
    /// </summary>
    private const float IntersectRadiusCheckpoint = 1000.0f;
    /// <summary>
    /// Height added above the hit ground when a checkpoint is placed or moved.
    /// </summary>
    private const float MinYAboveGndCheckpoint = 100f;
    /// <summary>
    /// Squared planar distance, so two uncollected checkpoints must be at least 250 units apart.
    /// </summary>
    private const float MinSqDistBetweenCheckpoints = 62500.0f;

    private WorldContainer world;
    private Mission mission;

    /// <summary>
    /// All live map items; Update removes any entry whose UpdatePos returns false.
    /// </summary>
    ArrayR<MapItem> items = new ArrayR<MapItem>(0, 8);
    /// <summary>
    /// Item for the person system; its marker is shown only while a person is the controlled
    /// system.
    /// </summary>
    MapItemPhysSystem personItem;
    MapItemCheckpoint markerItem;
    /// <summary>
    /// Map-space distance from Compass to the marker, cached by RefreshMarker so that Update can
    /// rescale the arrow when the zoom changes.
    /// </summary>
    float dirToMarkerLength;
    MarkersDisplay markDisplay;
    /// <summary>
    /// Id returned by markDisplay.AddMarker, or -1 when no marker is registered there.
    /// </summary>
    int markerUniqueId = -1;
    MapItemPathPoint runwayDirItem;
    MapItem cpHighlightItem;

    /// <summary>
    /// Last-seen values of mission.LastUsedUniqueId and of the two shared MapItemCheckpoint
    /// counters; Update compares against them to catch changes made since.
    /// </summary>
    int prevLastUsedUniqueId, prevOperationRefreshRemCP, prevOperationRefreshSetCP;
    /// <summary>
    /// Set when the mission differs from the one last shown, so that the interactive Update centres
    /// on the player once.
    /// </summary>
    bool firstFocusOnNewMission;

    //--------------------------------------------------------------------------
    public float CrtZoom { get { return ContainerZoom.localScale.x; } }
    //--------------------------------------------------------------------------
    public void ActivateDeactivate(bool activate)
    {
        // Opening rebuilds every item from the mission, and closing destroys all markers so the
        // next open starts from an empty list. world and markDisplay are fetched only on the first
        // open.
        if (activate)
        {
            gameObject.SetActive(true);

            if (world == null)
            {
                world = Useful.UseWorldContainer;
                markDisplay = Useful.UseMarkDisplay;
            }

            if (mission != Useful.UseCrtMission)
            {
                mission = Useful.UseCrtMission;
                firstFocusOnNewMission = true;
            }
            else
            {
                firstFocusOnNewMission = false;
            }

            // Counts every aircraft, vehicle and person item; Interact.Reset subtracts the
            // controlled aircraft or vehicle before it enables the focus-other button.
            int numOtherThanPlayer = 0;
            var arrayPhysicSystems = mission.GetComponentsOfMissionObjects<PhysSystem>();
            foreach (PhysSystem ph in arrayPhysicSystems)
            {
                GameObject pref;
                // Systems of any other type get no map item and are not counted.
                if (ph.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    pref = PrefabAircraft;
                }
                else if (ph.TypeSystem == PhysTypeSystem.Vehicle)
                {
                    pref = PrefabVehicle;
                }
                else if (ph.TypeSystem == PhysTypeSystem.Person)
                {
                    pref = PrefabPerson;
                }
                else
                {
                    pref = null;
                    continue;
                }

                MapItemPhysSystem mi = new MapItemPhysSystem(ph, pref, ContainerMove);
                items.Add(mi);
                numOtherThanPlayer++;
                if (pref == PrefabPerson)
                {
                    personItem = mi;
                }
            }

            // Systems created after this id are picked up later by Update through
            // MapItemPhysSystem.Refresh.
            prevLastUsedUniqueId = mission.LastUsedUniqueId;

            Checkpoint marker = mission.MissionsMng.MarkerCP;
            // The user marker item is always in the list; it starts visible only if its checkpoint
            // already is.
            markerItem = new MapItemCheckpoint(marker, PrefabCheckpoint, ContainerMove, marker.IsVisibleNow ? 1 : 0);
            markerItem.Marker.color = Useful.UseUIManager.WarningColor;
            markerItem.SetVisible = 10;
            items.Add(markerItem);

            if (Interact != null)
            {
                // In free flight, when collected checkpoints were removed, the refresh runs first
                // without prefab or container and then with them, and it bumps both shared
                // counters so that a map comparing them repeats the same passes.
                if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight &&
                    mission.RemoveAllCollectedCheckpointInFreeFlightMission())
                {
                    // To set the landing runway:
                    MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
                    MapItemCheckpoint.OperationRefreshRemCP++;
                    MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                    MapItemCheckpoint.OperationRefreshSetCP++;
                }
                else
                {
                    MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                }
                // Storing the counters after this map's own refresh keeps Update from running the
                // same passes again.
                prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
                prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;

                var controllable = mission.CrtControllable;
                // Compass sits at the controlled system's map position, and Direction turns by
                // minus its heading.
                var posDif = controllable.transform.position - world.Origin;
                Useful.ChangeTransformLocalPos(Compass, Useful.ElemName.XY, posDif.x * ScaleFactor, posDif.z * ScaleFactor);
                Useful.ChangeTransformLocalEulers(Direction, Useful.ElemName.Z, -controllable.PhysSystem.Heading);

                if (marker.IsVisibleNow)
                {
                    RefreshMarker(true);
                }

                // runwayDirItem keeps its reference after closing even though its marker was
                // destroyed. Reopening rebuilds the marker from the stored PathPoint, but only
                // while the landing checkpoint is still uncollected.
                if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight && runwayDirItem != null)
                {
                    var landing = mission.GetCheckpointByType(Checkpoint.CheckType.Landing);
                    if (landing != null && landing.IsCollected == Checkpoint.Collected.TBD)
                    {
                        runwayDirItem = new MapItemPathPoint(runwayDirItem.PathPoint, PrefabRunwayDir, ContainerMove);
                        items.Add(runwayDirItem);
                    }
                }
                Interact.Reset(mission, numOtherThanPlayer);
            }
            else
            {
                // A non-interactive map needs only the checkpoint items and the current counter
                // values.
                MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
                prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
            }

            // Index 0 of world.Islands is skipped; every other island with an exclusion zone gets
            // a fixed item placed at its centroid.
            for (int i=1; i<world.Islands.Length; ++i)
            {
                IslandGrid ig = world.Islands[i];
                if (ig.HasExclusionZone)
                {
                    MapItemFixed mi = new MapItemFixed(ig, PrefabExclZone, ContainerMove);
                    mi.SetPosOnly(ig.Centroid, ScaleFactor, world.Origin);
                    items.Add(mi);
                }
            }
            
            // The depth offset reaches only the items created here, not those added later by
            // Update or by the editing methods.
            if (widgetsDepthOffset != 0)
            {
                foreach (MapItem mi in items)
                    mi.Marker.depth += widgetsDepthOffset;
            }
        }
        else
        {
            // Markers are destroyed, but markerItem, runwayDirItem and cpHighlightItem keep their
            // references; later code checks them through IsDestroyed.
            foreach (MapItem mi in items)
                mi.DestroyMarker();

            items.Clear();
            personItem = null;

            gameObject.SetActive(false);
        }
    }

    //--------------------------------------------------------------------------
    void Update()
    {
        // New systems raise LastUsedUniqueId, and only ids above the last-seen one are added.
        if (prevLastUsedUniqueId < mission.LastUsedUniqueId)
        {
            // Need to update any new phys systems that appeared.
            MapItemPhysSystem.Refresh(items, mission, prevLastUsedUniqueId,
                PrefabAircraft, PrefabVehicle, ContainerMove);
            prevLastUsedUniqueId = mission.LastUsedUniqueId;
        }

        // inverseZoom goes to each item's UpdatePos and, on an interactive map, to the Compass
        // scale, countering ContainerZoom's scale.
        float inverseZoom = 1f / CrtZoom;
        Vector3 worldOrigin = world.Origin;

        // The loop runs backwards because ReplaceWithLast moves the last item into slot i, and
        // that item has then already been updated.
        for (int i = items.Count - 1; i >= 0; --i)
        {
            if (!items[i].UpdatePos(ScaleFactor, inverseZoom, worldOrigin))
            {
                // Needs to be deactivated
                items[i].DestroyMarker();
                items.ReplaceWithLast(i);
            }
        }

        Controllable c = mission.CrtControllable;
        PhysSystem ps = c == null ? null : c.PhysSystem;

        // IsDestroyed guards against the person item having been removed in the loop above.
        if (personItem != null && !personItem.IsDestroyed)
        {
            personItem.Marker.enabled = ps != null && ps.TypeSystem == PhysTypeSystem.Person;
        }

        if (Interact != null)
        {
            // Map is interactive, can move and zoom.

            Compass.localScale = new Vector3(inverseZoom, inverseZoom, inverseZoom);

            // Keeps the marker arrow reaching the marker while the zoom changes; RefreshMarker
            // stored its unscaled length.
            if (dirToMarkerLength > 1.0f)
            {
                Useful.ChangeTransformLocalScale(DirToMarker, Useful.ElemName.Y, dirToMarkerLength * CrtZoom);
            }

            // Pair i of the scale bars covers IntersectRadiusCheckpoint, 1852 units or 1609.3
            // units. DistScales[2i] gets that length in map units times the zoom, and
            // DistScales[2i+1] gets double it; at zoom 2 the nautical-mile bar is 0.0205 * 2 *
            // 1852 ≈ 75.9.
            float worldToCrtZoom = ScaleFactor * CrtZoom;

            for (int i = 0; i < 3; ++i)
            {
                // Checkpoints, 1NM & 1 mile.
                float mult = i == 0 ? worldToCrtZoom * IntersectRadiusCheckpoint :
                    i == 1 ? worldToCrtZoom * 1852.0f :
                    worldToCrtZoom * 1609.3f;

                // Double the mult for the larger size..
                int ii = i + i;
                Useful.ChangeTransformLocalScale(DistScales[ii], Useful.ElemName.X, mult);
                Useful.ChangeTransformLocalScale(DistScales[ii + 1], Useful.ElemName.X, mult + mult);
            }

            // Runs once per new mission, so reopening the same mission keeps the last view.
            if (firstFocusOnNewMission)
            {
                // Focus on player.
                if (ps != null)
                    Focus(ps.Position, 1f);
                firstFocusOnNewMission = false;
            }

            Interact.UpdateMouseZoom();
        }
        else
        {
            // The non-interactive map recentres on the controlled system every frame.
            if (ps != null)
            {
                // On change of aircraft/vehicle, auto-zoom.
                float autoZoom;
                if (ps.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    // Faster aircraft => less zoom.
                    float kmh = ps.ForwardSpeed * Useful.MStoKMH;
                    // Lerp clamps its factor: 0 km/h gives zoom 4, 200 km/h gives 2.5, and 400
                    // km/h or more gives 1.
                    autoZoom = Mathf.Lerp(4f, 1f, kmh / 400f);
                }
                else
                {
                    // Default zoom for any other target.
                    autoZoom = 6f;
                }
                // Passing -1 when the zoom already matches leaves the scale untouched and only
                // recentres.
                Focus(ps.Position, CrtZoom == autoZoom ? -1f : autoZoom);
            }

            // These branches repeat the remove and set refreshes that the editing methods counted
            // on the shared counters, so checkpoint edits show up on this map too.
            if (prevOperationRefreshRemCP < MapItemCheckpoint.OperationRefreshRemCP)
            {
                // Collected by player, just remove the item.
                MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
                prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
            }
            if (prevOperationRefreshSetCP < MapItemCheckpoint.OperationRefreshSetCP)
            {
                // Must now check checkpoints order (landing may have been modified).
                MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 1f);
                prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
            }

        } // not interactive
    }

    // Zoom and move using ox,oy instead of the center
    //--------------------------------------------------------------------------
    public void Zoom(float ox, float oy, float crtZoom, float nextZoom)
    {
        // Compute coordinates of zoom point, in pixels from center.
        Vector3 crtLocalPos = ContainerMove.localPosition;
        // ox and oy are normalized offsets from the screen centre, in units of half the screen
        // height; here they become map pixels at the current zoom. ContainerMove is then shifted
        // so that, with ContainerMove inside ContainerZoom, the map point under ox, oy keeps its
        // screen spot. For example, going from zoom 1 to 2 with ox worth 100 pixels and
        // ContainerMove at 0 gives 100 * 0.5 - 100 = -50, and that point lands at 2 * (-50 + 100)
        // = 100 again.
        float invZoom = 0.5f * Useful.UseUIScreenHeight / crtZoom;
        ox *= invZoom;
        oy *= invZoom;

        // Zoom value.
        invZoom = crtZoom / nextZoom;
        float ofsx = crtLocalPos.x - ox;
        float ofsy = crtLocalPos.y - oy;
        Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, ox * invZoom + ofsx, oy * invZoom + ofsy);

        Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, nextZoom, nextZoom);
    }

    //--------------------------------------------------------------------------
    public void ZoomBy(float ox, float oy, float ratio, float minZoom, float maxZoom)
    {
        float crtZoom = CrtZoom;
        // The pinch ratio multiplies the zoom and the clamp keeps it within the caller's limits;
        // for example, 4 * 3 clamped to a maximum of 8 gives 8.
        float nextZoom = Mathf.Clamp(crtZoom * ratio, minZoom, maxZoom);
        Zoom(ox, oy, crtZoom, nextZoom);
    }

    //--------------------------------------------------------------------------
    public void MoveWith(float dx, float dy)
    {
        // Drag deltas use the full screen height, unlike Zoom's half height, and are divided by
        // the zoom so that a drag moves the map less when zoomed in.
        float invCrtZoom = Useful.UseUIScreenHeight / CrtZoom;
        dx *= invCrtZoom;
        dy *= invCrtZoom;
        Vector3 crtPos = ContainerMove.localPosition;
        Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, crtPos.x + dx, crtPos.y + dy);
    }

    //--------------------------------------------------------------------------
    public void ResetScalePos()
    {
        // Zoom 1 with world.Origin at the centre, which is the same result as Focus(world.Origin,
        // 1).
        Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, 1f, 1f);
        Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, 0f, 0f);
    }

    //--------------------------------------------------------------------------
    public void Focus(Vector3 posWS, float newZoom = -1f)
    {
        // Centres posWS by moving ContainerMove to the negative of its map position; a newZoom of
        // zero or below keeps the current zoom. The world height plays no part.
        Vector3 localMapPos = (posWS - world.Origin) * ScaleFactor;
        Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, -localMapPos.x, -localMapPos.z);
        if (newZoom > 0f)
            Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, newZoom, newZoom);
    }

    //--------------------------------------------------------------------------
    public void FocusIsland(ref int idxIsland)
    {
        IslandGrid ig = world.Islands[idxIsland];
        Focus(ig.Centroid, 1f);
        // Steps idxIsland to the next island and wraps to 0 after the last, so repeated calls
        // cycle through every island.
        idxIsland = (idxIsland + 1) % (world.Islands.Length);
    }

    //--------------------------------------------------------------------------
    public void FocusMarker(float zoom)
    {
        // Centres on the transform that markerItem follows.
        Focus(markerItem.TargetTrans.position, zoom);
    }

    //--------------------------------------------------------------------------
    public void FocusOther(ref int idxOther, float zoom)
    {
        // idxOther counts only mechanical systems that are not the controlled one. On an exact
        // match the map focuses that system and advances the index. Otherwise it falls back to the
        // first such system and sets the index to 1, so the next call takes the second one. With
        // no eligible system nothing changes.
        int crtIdx = -1;
        for (int i = 0, j = 0; i < items.Count; ++i)
        {
            if (items[i] is MapItemPhysSystem)
            {
                var phs = ((MapItemPhysSystem)items[i]).PhysSystem;
                if (!phs.IsMechanical)
                    continue;

                if (mission.CrtControllable != null && mission.CrtControllable.PhysSystem == phs)
                    continue;

                if (idxOther == j)
                {
                    // Exact match.
                    Focus(phs.Position, zoom);
                    idxOther++;
                    // Clearing the fallback index stops the code below from refocusing.
                    crtIdx = -1;
                    break;
                }
                else if (crtIdx < 0)
                {
                    crtIdx = i;
                }

                j++;
            }
        }
        if (crtIdx >= 0)
        {
            // No exact match, start from beginning.
            Focus(items[crtIdx].TargetTrans.position, zoom);
            idxOther = 1;
        }
    }

    //--------------------------------------------------------------------------
    Vector3 ConvertToWS(float scrX, float scrY, float raycastRad = -1f)
    {
        // Compute coordinates of point, in pixels from center.
        float lengthInPixels = 0.5f * Useful.UseUIScreenHeight / CrtZoom;
        // Reverses Focus's mapping: the screen offset becomes map pixels, the container offset is
        // subtracted, and the result is divided by ScaleFactor. With the container set by
        // Focus(p), the screen centre (0,0) maps back to p's X and Z.
        scrX *= lengthInPixels;
        scrY *= lengthInPixels;

        // Computed back to original AoR coordinates.
        Vector3 localPos = ContainerMove.localPosition;
        float invmsf = 1 / ScaleFactor;
        Vector3 posWS = world.Origin + new Vector3(
            (scrX - localPos.x) * invmsf, 
            0f,
            (scrY - localPos.y) * invmsf);

        // A negative radius returns height 0; zero or more takes the ground height from
        // IntersectEnviro.
        return raycastRad < 0f ? posWS : IntersectEnviro(posWS, raycastRad);
    }

    //--------------------------------------------------------------------------
    Vector3 ConvertToWS(Vector3 posWS, float scrDeltaX, float scrDeltaY, float raycastRad = -1f)
    {
        // Converts a screen delta straight into world units. With screen height 1080, zoom 1 and
        // ScaleFactor 0.0205, a delta of 0.1 moves about 0.1 * 540 / 0.0205 ≈ 2634 units.
        float lengthInPixels = 0.5f * Useful.UseUIScreenHeight / (CrtZoom * ScaleFactor);

        // Computed back to original AoR coordinates.
        posWS.x += scrDeltaX * lengthInPixels;
        posWS.z += scrDeltaY * lengthInPixels;

        return raycastRad < 0f ? posWS : IntersectEnviro(posWS, raycastRad);
    }

    //--------------------------------------------------------------------------
    Vector3 IntersectEnviro(Vector3 posWS, float raycastRad)
    {
        // The cast starts 5000 above posWS and runs 10000 down, covering heights from +5000 to
        // -5000; with no hit, posWS keeps its height.
        float testHeight = 5000.0f;
        Vector3 testPos = posWS + Vector3.up * testHeight;
        Vector3 downDir = Vector3.down;
        RaycastHit raycastInfo;
        // Get terrain or sea level.
        if (raycastRad == 0f)
        {
            if (Physics.Raycast(testPos, downDir, out raycastInfo, testHeight + testHeight, Useful.MaskEnviro))
            {
                posWS.y = raycastInfo.point.y;
            }
        }
        else
        {
            // A sphere cast reports the first environment surface the sphere touches, so a large
            // radius finds ground near the point and not only directly under it.
            if (Physics.SphereCast(testPos, raycastRad, downDir, out raycastInfo, testHeight + testHeight, Useful.MaskEnviro))
                posWS.y = raycastInfo.point.y;
        }
        return posWS;
    }

    //--------------------------------------------------------------------------
    public void RefreshMarker(bool visible, float scrX = float.MinValue, float scrY = float.MinValue)
    {
        // Shows or hides the user marker, keeps its markDisplay registration in step, and aims the
        // DirToMarker arrow from Compass to the marker.
        Checkpoint cp = markerItem.Checkpoint;
        cp.ChangeVisibility(visible);

        // Check if marker has been collected.
        if (markerUniqueId != -1)
        {
            // The id is cleared when markDisplay no longer returns the marker, so that a new
            // registration is made below.
            if (markDisplay.GetMarker(markerUniqueId) == null)
            {
                // Collected, mark as no longer present.
                markerUniqueId = -1;
            }
        }

        if (visible)
        {
            // A marker without position takes the position of the player.
            if (scrX > float.MinValue)
            {
                // Turns the screen coordinates into a world position on the ground, using a plain
                // ray because the radius is 0.
                cp.transform.position = ConvertToWS(scrX, scrY, 0f);
            }

            // Updates at zoom 1 so that MarkerTrans holds the fresh map position before the arrow
            // is measured.
            markerItem.UpdatePos(ScaleFactor, 1f, world.Origin);

            Vector3 localPos = markerItem.MarkerTrans.localPosition;
            Vector3 dif = localPos - Compass.localPosition;
            dirToMarkerLength = dif.magnitude;

            if (dirToMarkerLength > 1.0f)
            {
                // Vector3.Angle is unsigned, from 0 to 180, measured from map up. A marker to the
                // right gets a negative Z rotation; for example, dif (10, 0) gives -90.
                float angle = Vector3.Angle(Vector3.up, dif / dirToMarkerLength);
                if (dif.x > 0)
                    angle = -angle;
                DirToMarker.gameObject.SetActive(true);
                DirToMarker.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
                Useful.ChangeTransformLocalScale(DirToMarker, Useful.ElemName.Y, dirToMarkerLength * CrtZoom);
            }
            else
            {
                DirToMarker.gameObject.SetActive(false);
            }

            // Registers only when no registration is current, which avoids duplicates in
            // markDisplay.
            if (markerUniqueId == -1)
            {
                markerUniqueId = markDisplay.AddMarker(cp, 0);
            }
        }
        else
        {
            DirToMarker.gameObject.SetActive(false);
            if (markerUniqueId != -1)
            {
                markDisplay.RemoveMarker(markerUniqueId);
                markerUniqueId = -1;
            }
        }
    }

    //--------------------------------------------------------------------------
    public bool RefreshLanding(bool set, float scrX = float.MinValue, float scrY = float.MinValue)
    {
        // Before the landing changes, this clears the checkpoint items, bumps the remove counter
        // and drops the checkpoint markers from markDisplay.
        MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
        MapItemCheckpoint.OperationRefreshRemCP++;
        markDisplay.RemoveAllMarkersOfType(MarkersDisplay.TargetType.Checkpoint);

        if (set)
        {
            Vector3 posWS = ConvertToWS(scrX, scrY);
            posWS.y = 0f; // The landing position should be on the ground.

            // Finds the nearest runway end by planar squared distance over both ends of every
            // runway. The start value 9E06 means ends more than 3000 units away are ignored; if
            // none is nearer, the landing is removed and false is returned. On a tie the main
            // direction wins, because the back end must be strictly closer.
            Runway minRwy = null;
            bool mainDirMinRw = false;
            float minDif = 9E06f;
            foreach (var arp in world.Airports)
            {
                foreach (var rwy in arp.Runways)
                {
                    Vector3 rwPos = rwy.MainDir.FirstPoint.Position;
                    rwPos.y = 0f;
                    float dif = (posWS - rwPos).sqrMagnitude;
                    if (dif < minDif)
                    {
                        minRwy = rwy;
                        mainDirMinRw = true;
                        minDif = dif;
                    }
                    rwPos = rwy.BackDir.FirstPoint.Position;
                    rwPos.y = 0f;
                    dif = (posWS - rwPos).sqrMagnitude;
                    if (dif < minDif)
                    {
                        minRwy = rwy;
                        mainDirMinRw = false;
                        minDif = dif;
                    }
                }
            }

            if (minRwy != null)
            {
                mission.SetLandingInFreeFlightMission(minRwy, mainDirMinRw);
                var pp = mainDirMinRw ? minRwy.MainDir.FirstPoint : minRwy.BackDir.FirstPoint;
                // Reuses the arrow item while its marker is alive and just retargets it; otherwise
                // a new item is built.
                if (runwayDirItem == null || runwayDirItem.IsDestroyed)
                {
                    runwayDirItem = new MapItemPathPoint(pp, PrefabRunwayDir, ContainerMove);
                    items.Add(runwayDirItem);
                }
                else
                {
                    runwayDirItem.TargetTrans = pp.transform;
                    runwayDirItem.PathPoint = pp;
                }

                // Rebuilds the checkpoint items in the new order and bumps the set counter.
                MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 1f);
                MapItemCheckpoint.OperationRefreshSetCP++;

                return true;
            }
        }

        // Remove landing.
        mission.RemoveCheckpointInFreeFlightMission(-1);
        // Also reached when no runway end was near enough; the arrow item is taken out of the list
        // and its marker destroyed.
        if (runwayDirItem != null)
        {
            items.RemByValue(runwayDirItem);
            runwayDirItem.DestroyMarker();
        }
        return false;
    }

    //--------------------------------------------------------------------------
    public bool RefreshCP(int idxCP, int rem0Set1Mov2, float scrX = float.MinValue, float scrY = float.MinValue)
    {
        // rem0Set1Mov2 selects the action: 0 removes checkpoint idxCP, 1 adds one at idxCP from
        // screen coordinates, and 2 moves it by screen deltas. Removing and adding rebuild all
        // checkpoint items and bump both counters, while moving changes only the checkpoint
        // transform.
        bool success = true;
        if (rem0Set1Mov2 < 2)
        {
            MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
            MapItemCheckpoint.OperationRefreshRemCP++;

            if (rem0Set1Mov2 == 0)
            {
                markDisplay.RemoveAllMarkersOfType(MarkersDisplay.TargetType.Checkpoint);
                mission.RemoveCheckpointInFreeFlightMission(idxCP);
            }
            else
            {
                Vector3 posWS = ConvertToWS(scrX, scrY);
                // A point within 250 units of any uncollected checkpoint is rejected; the items
                // are still rebuilt and false is returned.
                if (ValidCPLocation(posWS))
                {
                    // The sphere cast finds ground within IntersectRadiusCheckpoint of the point,
                    // and the checkpoint is then lifted MinYAboveGndCheckpoint above it.
                    posWS = IntersectEnviro(posWS, IntersectRadiusCheckpoint);
                    posWS.y += MinYAboveGndCheckpoint;
                    mission.AddCheckpointInFreeFlightMission(idxCP, posWS);
                }
                else
                {
                    success = false;
                }
            }

            MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 1f);
            MapItemCheckpoint.OperationRefreshSetCP++;
        }
        else
        {
            var trCP = mission.AllCheckpoints[idxCP].transform;
            Vector3 posWS = ConvertToWS(trCP.position, scrX, scrY);
            // Passing the moved checkpoint's own transform keeps it from clashing with itself.
            if (ValidCPLocation(posWS, trCP))
            {
                posWS = IntersectEnviro(posWS, IntersectRadiusCheckpoint);
                posWS.y += MinYAboveGndCheckpoint;
                trCP.position = posWS;
                var cpf = mission.AllCheckpoints[idxCP] as CheckpointFree;
                // MinLocalSpaceY takes the new local height, read from the transform after the
                // world position has been set.
                cpf.MinLocalSpaceY = trCP.localPosition.y;

            }
            else
            {
                success = false;
            }
        }
        return success;
    }

    //--------------------------------------------------------------------------
    bool ValidCPLocation(Vector3 loc, Transform transCP = null)
    {
        // The check is planar only, and collected checkpoints and transCP are skipped; for
        // example, a point 200 units away gives 40000 < 62500 and is rejected.
        foreach (var cp in mission.AllCheckpoints)
        {
            if (cp.transform == transCP)
                continue;
            if (cp.IsCollected != Checkpoint.Collected.TBD)
                continue;
            if (Useful.GetPlanarVector2D(cp.transform.position - loc).sqrMagnitude < MinSqDistBetweenCheckpoints)
                return false;
        }
        return true;
    }

    //--------------------------------------------------------------------------
    public void RefreshCrtCPHighlight(int idxCP)
    {
        // A negative index hides the highlight by destroying its marker. Otherwise the existing
        // item is retargeted, or a new one is made if its marker is gone.
        if (idxCP >= 0)
        {
            Checkpoint cp = mission.AllCheckpoints[idxCP];
            if (cpHighlightItem == null || cpHighlightItem.IsDestroyed)
            {
                cpHighlightItem = new MapItem(cp, PrefabHighlight, ContainerMove);
                items.Add(cpHighlightItem);
            }
            else
            {
                cpHighlightItem.TargetTrans = cp.transform;
            }
        }
        else
        {
            if (cpHighlightItem != null && !cpHighlightItem.IsDestroyed)
                cpHighlightItem.DestroyMarker();
        }
    }
}
