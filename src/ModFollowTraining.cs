/*
 * Runs a follow training in which the player's aircraft must stay within a maximum distance of
 * another aircraft while that aircraft flies a route. Preparation reads the aircraft, distance,
 * route and minimum percentage from mod data and attaches a screen marker to the other aircraft.
 * Each frame, Update refreshes the marker label and advances route progress by the other
 * aircraft's speed. It credits close-following progress only while in range. Param01Mission holds
 * overall route progress and Param02Mission the fraction flown close. When the route is covered,
 * the mission succeeds only if that fraction reaches the minimum.
 */
using UnityEngine;

/// <summary>
/// Mod for general training flights.
/// </summary>
public class ModFollowTraining : ModTraining
{
    #region Properties

    private AircraftPhysics ownAircraft;
    private AircraftPhysics otherAircraft;
    private float maxDistance;
    private Path route;
    private float routeLength;
    private float routeTraveled;
    private float minPercentageNormalized;
    private MarkersDisplay markersDisplay;
    private MarkersDisplay.Marker marker;

    #endregion Properties

	#region Methods

    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        // General preparations.
        base.PrepareBeforeMission(mission, mo);

        // Mission preparations.
        int idxModParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxModParam >= 0)
        {
            Mission.MsParam param = mo.Params[idxModParam];
            int[] ids = param.ParseMultipleIntValues();
            ownAircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(ids[0]);
            otherAircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(ids[1]);
            // ids[2] is the allowed distance in world units, and ids[4] is a whole percentage, so
            // 75 becomes 0.75.
            maxDistance = ids[2];
            route = mission.GetComponentOfMissionObject<Path>(ids[3]);
            minPercentageNormalized = ids[4] * 0.01f;
            markersDisplay = gamePanel.MarkDisplay;
            marker = markersDisplay.GetMarker(markersDisplay.AddMarker(otherAircraft, 1));
        }
        else
        {
            enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The marker may already be null, because Update clears it when the other aircraft is
        // destroyed, and it is never created when mod data is absent.
        if (marker != null)
        {
            markersDisplay.RemoveMarker(marker.UniqueId);
            marker = null;
        }
    }

    private void Update()
    {
        // Check if other aircraft is destroyed.
        if (otherAircraft.IsMostlyDestroyed)
        {
            if (marker != null)
            {
                markersDisplay.RemoveMarker(marker.UniqueId);
                marker = null;
            }
            // Disabling and returning stops all later frames, so the mission-over call happens
            // only once.
            mission.MissionsMng.OnMissionOver(false, "CAUSE: Aircraft destroyed", false, false);
            enabled = false;
            return;
        }

        // Initializations.
        if (routeLength == 0.0f)
        {
            // The length is computed on the first Update, and zero means not yet computed.
            routeLength = route.CalculateTotalLength();
        }

        // Update distance to other aircraft.
        float dist = Vector3.Distance(ownAircraft.Position, otherAircraft.Position);
        // The comparison is inclusive, so a distance exactly equal to maxDistance still counts as
        // close.
        bool isCloseEnough = (dist <= maxDistance);
        UILabel label = marker.Label;
        label.color = (isCloseEnough ? Useful.UseUIManager.ImportantColor : Useful.UseUIManager.WarningColor);
        string distStr = string.Format("{0:F0} {1}", dist * Useful.GetDistanceConversion(), Useful.GetDistanceUnitString());
        // The label has two lines: the distance, then the other aircraft's forward speed, both
        // converted to display units and rounded to whole numbers.
        label.text = string.Format("{0}\n[00FF00]{1:F0} {2}", distStr, otherAircraft.ForwardSpeed * Useful.GetSpeedConversion(), Useful.GetSpeedUnitString());

        // Update route progress.
        MissionsManager missMng = mission.MissionsMng;
        // Route progress uses the other aircraft's speed, not the player's, so it measures how far
        // the followed aircraft has flown along the route.
        float traveledThisFrame = otherAircraft.ForwardSpeed * Time.deltaTime;
        routeTraveled += traveledThisFrame;
        if (isCloseEnough)
        {
            // Example: routeLength 2000 and a leader speed of 50 over a 0.02 s frame give 1 unit,
            // which adds 0.0005. The sum is capped at 1.
            missMng.Param02Mission = Mathf.Min(1.0f, missMng.Param02Mission + (traveledThisFrame / routeLength));
        }

        // If route completed, update main progress and finish the mission.
        if (routeTraveled >= routeLength)
        {
            missMng.Param01Mission = 1.0f;
            // Example: with a minimum of 0.75, a close fraction of 0.8 succeeds and 0.7 fails.
            if (missMng.Param02Mission >= minPercentageNormalized)
            {
                mission.MissionsMng.OnMissionOver(true, "You managed to follow the other aircraft", true, false);
            }
            else
            {
                mission.MissionsMng.OnMissionOver(false, "CAUSE: Not flown close to the other aircraft for the minimum required length of the route", false, false);
            }
            // Disabling keeps OnMissionOver from firing again on later frames.
            enabled = false;
        }
        else
        {
            // Update main progress.
            missMng.Param01Mission = routeTraveled / routeLength;
        }
    }

    #endregion Methods
}
