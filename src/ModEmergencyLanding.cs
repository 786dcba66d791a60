/*
 * Reads an aircraft and a destination checkpoint from the mission's mod data, then every frame
 * publishes the horizontal distance between them as the mission's first progress parameter. If the
 * mod data parameter is missing, the component disables itself, so Update never runs with unset
 * references.
 */
using UnityEngine;

/// <summary>
/// Mod for emergency landing mission (05_EmergencyLanding).
/// </summary>
public class ModEmergencyLanding : ModMission
{
    #region Properties

    private Mission mission;
    private AircraftPhysics aircraft;
    private Checkpoint destCheckpoint;

    #endregion Properties

	#region Methods

    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        int idxModParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxModParam >= 0)
        {
            this.mission = mission;
            Mission.MsParam param = mo.Params[idxModParam];
            int[] ids = param.ParseMultipleIntValues();
            // The mod data must hold at least two integers: ids[0] picks the aircraft and ids[1]
            // the destination checkpoint.
            aircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(ids[0]);
            destCheckpoint = mission.GetCheckpoint(ids[1]);
        }
        else
        {
            enabled = false;
        }
    }

    private void Update()
    {
        // Example: checkpoint at (100, 50, 0) and aircraft at (40, 300, 80) give (60, -250, -80);
        // once y is zeroed, the magnitude is 100.
        Vector3 planarDist = destCheckpoint.transform.position - aircraft.Position;
        planarDist.y = 0.0f; // Consider vertical position unimportant for this mission.
        mission.MissionsMng.Param01Mission = planarDist.magnitude;
    }

	#endregion Methods
}
