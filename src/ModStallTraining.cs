using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// This script controls the use of the Stall Training Mission
/// Modded CheckpointNormal and CheckpointTrigger objects will be driven by this script
/// </summary>
public class ModStallTraining : ModMission
{
    #region Properties

    [HideInInspector]
    public float SpeedModifyPosStallCP;

    private Mission mission;
    private AircraftPhysics aircraft;
    private List<StallCheckpointSeries> series;
    private PanelGame gamePanel;
    private int messageRecover = 0;
    private float finishTimer = 3.0f;
    private bool suppressDestroyOnAppQuit;

    [Space(5f)]
    public float DistModifyPosStallCP = 300.0f;
    public float DistRaisePosStallCP = 500.0f;
    public float SlopeVIncStallCP = 0.2f;
    public float LerpModifyPosStallCP = 0.1f;

    #endregion Local variables

    #region Methods

    /// <summary>
    /// First mod data line: speed in km/h where the checkpoint starts closing in, then the wanted
    /// aircraft speed; each further line is a stall series.
    /// </summary>
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
        this.mission = mission;

        // Try to find the necessary parameters.
        int idxModParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxModParam < 0)
        {
            enabled = false;
            return;
        }

        // Initialize the aircraft settings to stall.
        aircraft = mission.GetControllableOfPhysType(PhysTypeSystem.Aircraft).PhysSystem as AircraftPhysics;
        Mission.MsParam param = mo.Params[idxModParam];
        List<string> lines = param.SplitMultilineValues();
        string[] entries = param.SplitValues(lines[0]);
        SpeedModifyPosStallCP = Useful.TryParseFloat(entries[0]) * Useful.KMHtoMS;
        // Presumably sets the starting speed the aircraft is driven toward.
        aircraft.SetWantedSpeed(Useful.TryParseFloat(entries[1]), 0.02f);

        // Parse stall series data.
        series = new List<StallCheckpointSeries>(lines.Count - 1);
        for (int i = 1; i < lines.Count; i++)
        {
            entries = param.SplitValues(lines[i]);
            series.Add(new StallCheckpointSeries(mission, entries));
        }
        gamePanel = Useful.UseGamePanel;
        mission.AddCheckpointListener(ChangedChekpointNotification);
    }

    private void OnApplicationQuit()
    {
        // During application quit the mission may already be destroyed, so OnDestroy skips
        // removing the listener.
        suppressDestroyOnAppQuit = true;
    }

    private void OnDestroy()
    {
        // Do nothing unless we are directly marked for removal.
        if (suppressDestroyOnAppQuit)
        {
            return;
        }
        mission.RemoveCheckpointListener(ChangedChekpointNotification);
    }

    private void Update()
    {
        // When all series are done, trigger the current checkpoint after a short delay.
        if (series.Count == 0)
        {
            finishTimer -= Time.deltaTime;
            if (finishTimer <= 0.0f)
            {
                CheckpointTrigger cpT = mission.FirstCrtCheckpoint as CheckpointTrigger;
                if (cpT != null)
                {
                    cpT.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
                }
            }
            return;
        }

        // Update the positions of the entire series until it reaches the final status.
        float dt = Time.deltaTime;
        // Only the first series is active; it is removed once it reports OutOfStall.
        StatusSeries status = series[0].UpdateCPPositions(this, dt);

        // Show messages on each status.
        if (status == StatusSeries.InitializedNow)
        {
            gamePanel.MsgDisplay.ShowMessage("INDUCE STALL", "Aim at the checkpoint and follow it until the aircraft stalls.");
        }
        else if (status == StatusSeries.ChasingRecover)
        {
            // Stage 1 while speed is above half the stall speed, stage 2 below; the message
            // changes only when the stage does.
            int idxStage = aircraft.ForwardSpeed > (aircraft.StallSpeed * 0.5f) ? 1 : 2;
            if (messageRecover != idxStage)
            {
                string description = idxStage == 1 ? "Point the aircraft downward toward the vector to recover from stall." : "Wait until the falling speed increases, then point the aircraft toward the vector to exit stall.";
                gamePanel.MsgDisplay.ShowMessage("RECOVER FROM STALL", description);
                messageRecover = idxStage;
            }
        }
        else if (status == StatusSeries.OutOfStall)
        {
            series.RemoveAt(0);
            gamePanel.MsgDisplay.HideMessage();
        }
    }

    private void ChangedChekpointNotification(Checkpoint cp)
    {
        if (series.Count > 0)
        {
            StallCheckpointSeries crtCPSeries = series[0];
            // Collecting the stall checkpoint clears StallCP, switching the series to its recovery
            // phase.
            if (crtCPSeries.StallCP == cp)
            {
                crtCPSeries.StallCP = null;
                messageRecover = 0;
            }
        }
    }

	#endregion Methods

    #region Nested types

    /// <summary>
    /// NotInitialized is returned while the aircraft's flat forward is straight up, so setup is
    /// retried next frame.
    /// </summary>
    private enum StatusSeries { NotInitialized, InitializedNow, ChasingStall, ChasingRecover, OutOfStall }

    /// <summary>
    /// This class contains the data of each series that recreate a stall and guide the user through it.
    /// </summary>
    private sealed class StallCheckpointSeries
    {
        #region Local variables

        private float distMin;

        /// <summary>
        /// Reference to the first checkpoint that has to be followed and that will flag the stall by itself.
        /// </summary>
        public CheckpointNormal StallCP;
        /// <summary>
        /// Reference to the trigger checkpoint that marks the end of the stall followup for this point in the series.
        /// </summary>
        public CheckpointTrigger RecoverCP;
        /// <summary>
        /// This value is updated only at initialization and defines the starting distance to position the stall checkpoint.
        /// </summary>
        public float InitialDist;
        /// <summary>
        /// Although this affects the up-down slope of the stall checkpoint initial position, it is not a speed-depending modifier.
        /// </summary>
        public float SlopeVComp;
        /// <summary>
        /// Defines how long the checkpoint has to wait before entering stall-chase status no matter what happens.
        /// </summary>
        public float TimerStart;

        private bool IsInitialized { get { return distMin > 0.0f; } }

        #endregion Local variables

        #region Methods

        /// <summary>
        /// Series line order: stall checkpoint id, recover checkpoint id, initial distance,
        /// vertical slope cap, start delay in seconds.
        /// </summary>
        public StallCheckpointSeries(Mission mission, string[] prms)
        {
            StallCP = mission.GetCheckpoint(Useful.TryParseInt(prms[0])) as CheckpointNormal;
            RecoverCP = mission.GetCheckpoint(Useful.TryParseInt(prms[1])) as CheckpointTrigger;
            InitialDist = Useful.TryParseFloat(prms[2]);
            SlopeVComp = Useful.TryParseFloat(prms[3]);
            TimerStart = Useful.TryParseFloat(prms[4]);

            // Change the first checkpoint prefab since it is a special CP.
            StallCP.SetMarkerObject(mission.MissionsMng.PrefabRouteStall);
        }

		public StatusSeries UpdateCPPositions(ModStallTraining mod, float dt)
        {
            AircraftPhysics phys = mod.aircraft;
            StatusSeries status = StatusSeries.ChasingStall;

            // Initialize CP position.
            if (!IsInitialized)
            {
                // Control percentage of slope perpendicular to aircraft not to generate an invalid state (angle NaN).
                Vector3 flatForward = phys.FlatForward;
                if (Mathf.Approximately(flatForward.y, 1.0f))
                {
                    return StatusSeries.NotInitialized;
                }
                // The sign flip marks InitialDist as not applied yet; the first placement flips it
                // back to positive.
                InitialDist = -InitialDist; // Negative until it is applied for the first time.
                // distMin is positive after setup, so it also serves as the initialized flag.
                distMin = StallCP.MaxExtent + (phys.Length * 0.5f);
                status = StatusSeries.InitializedNow;
            }

            // Update chasing checkpoint position.
            if (StallCP != null)
            {
                if (!phys.IsStalling)
                {
                    Transform trCP = StallCP.transform;
                    Vector3 crtPos = phys.Position;
                    Vector3 crtFwdDir = phys.Forward;

                    // Calculate the gap between the new and the last position.
                    float scaleHighSpeed = Mathf.InverseLerp(mod.SpeedModifyPosStallCP, phys.StallSpeed, phys.ForwardSpeed);
                    float scaleAOA = Mathf.InverseLerp(phys.AngleOfAttackTakeOff, phys.AngleOfAttackMax, phys.AngleOfAttack);
                    float scaleCheckMin = Mathf.Max(scaleHighSpeed, scaleAOA);
                    float dist;
                    if (scaleCheckMin > 0.0f && TimerStart <= 0.0f)
                    {
                        // E.g. with scale 0.5, DistModifyPosStallCP 300 and distMin 20, the
                        // checkpoint sits 160 m ahead.
                        dist = Mathf.Lerp(mod.DistModifyPosStallCP, distMin, scaleCheckMin);
                    }
                    else
                    {
                        TimerStart -= dt;
                        if (InitialDist < 0.0f)
                        {
                            InitialDist = dist = -InitialDist;
                        }
                        else
                        {
                            // Keep the current distance, but not closer than the minimum for this series.
                            dist = Mathf.Max((trCP.position - crtPos).magnitude, mod.DistModifyPosStallCP);
                        }
                    }

                    // Place the checkpoint above referring to the aircraft.
                    float scaleDistToHigh = Mathf.InverseLerp(mod.DistRaisePosStallCP, mod.DistModifyPosStallCP, dist);
                    // The checkpoint is raised more when near, up to SlopeVIncStallCP, but its
                    // slope never exceeds SlopeVComp nor goes below level.
                    crtFwdDir.y = Mathf.Clamp((scaleDistToHigh * mod.SlopeVIncStallCP) + crtFwdDir.y, 0.0f, SlopeVComp);
                    crtFwdDir.Normalize();

                    // Set the new position.
                    trCP.position = Vector3.Lerp(trCP.position, crtPos + (crtFwdDir * dist), mod.LerpModifyPosStallCP);
                    trCP.rotation = Quaternion.LookRotation(trCP.position - crtPos);
                }
                else
                {
                    // Validate the chasing checkpoint if player did it already.
                    StallCP.IsCollected = Checkpoint.Collected.Yes;
                }
            }

            // Update recovering checkpoint position.
            else
            {
                // The recover checkpoint stays 1600 m ahead along the velocity direction until the
                // stall ends.
                RecoverCP.transform.position = phys.Position + (phys.VeloNorm * 1.6e3f);

                // Validate the recovering checkpoint if player did it already.
                if (!phys.IsStalling)
                {
                    RecoverCP.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
                    return StatusSeries.OutOfStall;
                }
                else
                {
                    // Track towards the recover checkpoint position over other settings.
                    status = StatusSeries.ChasingRecover;
                }
            }
            return status;
        }

        #endregion Methods
    }

    #endregion Nested types
}
