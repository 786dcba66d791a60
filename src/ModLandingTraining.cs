using UnityEngine;

/// <summary>
/// Mod for landing mission training.
/// </summary>
public class ModLandingTraining : ModTraining
{
    #region Properties

    private CheckpointTrigger[] triggerCheckpoints;

    public float WarningMessagesYOffset = -80.0f;

    #endregion Properties

	#region Methods

    /// <summary>
    /// Each mod data value is a checkpoint id that must belong to a CheckpointTrigger, or the cast
    /// throws.
    /// </summary>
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
            triggerCheckpoints = new CheckpointTrigger[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                triggerCheckpoints[i] = (CheckpointTrigger)mission.GetCheckpoint(ids[i]);
            }
        }

        // Displace the external warnings higher to not overlap with the tutorial controls displayed nearby.
        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;

        // Always display the communication bar in this training mode.
        gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Reset the external warnings position.
        gamePanel.WarnDisplay.CustomYOffset = 0.0f;
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        // Button event 1000 is the finish signal shared with the taxi and takeoff training.
        if (idxBttnEvent == 1000) // Finish the training successfully.
        {
            mission.MissionsMng.OnMissionOver(true, string.Empty, false, true);
        }
    }

    /// <summary>
    /// Reaches every listed trigger checkpoint at once to move on to the route.
    /// </summary>
    private void OnGoToRouteCheckpoints()
    {
        foreach (CheckpointTrigger trigger in triggerCheckpoints)
        {
            trigger.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
    }

	#endregion Methods
}
