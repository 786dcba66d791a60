using UnityEngine;
using System.Collections;

/// <summary>
/// Mod for taxi and takeoff mission training.
/// </summary>
public class ModTaxiTakeoffTraining : ModTraining
{
    #region Properties

    private CheckpointTrigger[] triggerCheckpoints;

    public float CamTrackAngle = -1.0f;
    public float WarningMessagesYOffset = -80.0f;

    #endregion Properties

	#region Methods

    /// <summary>
    /// Each mod data value is a trigger checkpoint id; the first one is the runway target for the
    /// camera.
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
        // Save the camera flavour, which will be forcibly changed to Forward Attach.
        gamePanel.SetStoredCamFlavour(CamPivot.Flavour.Forward_Floating, PhysTypeSystem.Aircraft);
        // Displace the external warnings higher to not overlap with the tutorial controls displayed nearby.
        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;
        // Always display the communication bar in this training mode.
        gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1);

        // Switch camera track from aircraft to CP up at the runway instead of always tracking the aircraft.
        mission.MissionsMng.OnCheckpointsEvent += OnCheckpoints;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Reset the external warnings position.
        gamePanel.WarnDisplay.CustomYOffset = 0.0f;
        // Stop switching the camera track when checkpoints are updated.
        mission.MissionsMng.OnCheckpointsEvent -= OnCheckpoints;
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        if (idxBttnEvent == 1) // Align to runway and proceed.
        {
            // Button event 1 points the camera at the first trigger checkpoint and keeps the
            // tutorial box moving with the misc items bar.
            gamePanel.Cams.SetTrackOther(triggerCheckpoints[0].transform, CamTrackAngle);
            StartCoroutine(MoveWithMiscItemsBar());
        }

        else if (idxBttnEvent == 1000) // Finish the training successfully.
        {
            mission.MissionsMng.OnMissionOver(true, string.Empty, false, true);
        }
    }

    private IEnumerator MoveWithMiscItemsBar()
    {
        // Index 10 of UIBlocks is assumed to be the misc items bar.
        GameObject goMiscItems = gamePanel.UIBlocks[10];
        while (!goMiscItems.activeSelf)
        {
            yield return null;
        }
        Transform trTutBox = tutorial.CurrentBox.MessageBox.transform;
        Transform trMiscItems = goMiscItems.transform;
        float localYLastFrame = trMiscItems.localPosition.y;
        // Each frame the box is shifted by the bar's vertical movement until the bar is hidden.
        while (goMiscItems.activeSelf)
        {
            float localYCrtFrame = trMiscItems.localPosition.y;
            if (localYCrtFrame != localYLastFrame)
            {
                float deltaY = localYCrtFrame - localYLastFrame;
                Useful.ChangeTransformLocalPos(trTutBox, Useful.ElemName.Y, trTutBox.localPosition.y + deltaY);
                localYLastFrame = localYCrtFrame;
            }
            yield return null;
        }
    }

    private void OnCheckpoints(Checkpoint cp, ArrayR<Checkpoint> nextCps)
    {
        if (nextCps.Count > 0)
        {
            // Trigger checkpoints are skipped so the camera stays on the last visible route point;
            // with no next checkpoints tracking stops.
            if (nextCps[0].TypeCheckpoint != Checkpoint.CheckType.Trigger)
            {
                gamePanel.Cams.SetTrackOther(nextCps[0].transform, CamTrackAngle);
            }
        }
        else
        {
            gamePanel.Cams.SetTrackOther(null, 0.0f);
        }
    }

    private void OnGoToRouteCheckpoints()
    {
        foreach (CheckpointTrigger trigger in triggerCheckpoints)
        {
            trigger.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
    }

    private void OnAlignedWithRunway()
    {
        gamePanel.ChangeCamera(CamPivot.Flavour.Forward_Attached);
        ((AircraftUserInput)mission.CrtControllable).Limited = LimitedControl.NoPitch | LimitedControl.NoRoll | LimitedControl.NoYaw;
    }

    private void OnStartTakeoff()
    {
        Useful.CalibrateTiltControl();
        ((AircraftUserInput)mission.CrtControllable).Limited = LimitedControl.Unlimited;
    }

    private void OnLiftOff()
    {
        gamePanel.ChangeCamera(CamPivot.Flavour.Left_Attached);
    }

    private void OnGearUp()
    {
        gamePanel.ChangeCamera(CamPivot.Flavour.Forward_Attached);
    }

	#endregion Methods
}
