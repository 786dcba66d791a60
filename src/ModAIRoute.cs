using UnityEngine;

/// <summary>
/// Changes the slot state to ExternalInput and activates AI when triggering an object (checkpoint).
/// When aircraft come to stop, triggers next checkpoint.
/// </summary>

public class ModAIRoute : ModMission
{
    Mission             mission;
    AircraftUserInput   aircraftUserInput;
    AircraftAIInput     aircraftAIInput;

    int                 triggerStartRouteId;
    int                 triggerEndRouteId;

    bool                suppressDestroyOnAppQuit = false;

    /// <summary>
    /// Reads the aircraft, start and optional end checkpoint ids from the mission data. Without the
    /// data or with fewer than two ids the component disables itself, so Update never runs and no
    /// listener is registered.
    /// </summary>
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        int idxParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxParam < 0)
        {
            enabled = false;
            return;
        }

        Mission.MsParam param = mo.Params[idxParam];
        
        // index 0 refers to the id of the aircraft mission object, and index 1 to the id of the checkpoint trigger for starting AI movement 
        // optional index 2 refers to the id of the checkpoint trigger for ending the AI movement

        int[] parsedParams = param.ParseMultipleIntValues(null);
        if (parsedParams.Length < 2)
        {
            enabled = false;
            return;
        }

        this.mission = mission;
        aircraftUserInput = mission.GetComponentOfMissionObject<AircraftUserInput>(parsedParams[0]);
        aircraftAIInput = aircraftUserInput.GetComponent<AircraftAIInput>();
        triggerStartRouteId = parsedParams[1];
        // -1 means no end checkpoint, which keeps Update from ever firing the end trigger.
        triggerEndRouteId = parsedParams.Length > 2 ? parsedParams[2] : -1;

        mission.AddCheckpointListener(ChangedChekpointNotification);
    }

    /// <summary>
    /// Set on quit so OnDestroy skips touching the mission, which may already be torn down at that
    /// point.
    /// </summary>
    void OnApplicationQuit() // OnDestroy() isn't called for objects owned by editor, at least not at that time
    {
        suppressDestroyOnAppQuit = true;
    }

    void OnDestroy()
    {
        if(suppressDestroyOnAppQuit) return;

        mission.RemoveCheckpointListener(ChangedChekpointNotification);
    }
    void Update()
    {
        // Fires once only: the id is reset to -1 after the first full stop, so later stops do
        // nothing.
        if(triggerEndRouteId >= 0 && aircraftAIInput.ReachedFullStop)
        {
            CheckpointTrigger cp = mission.GetCheckpoint(triggerEndRouteId) as CheckpointTrigger;
            if(cp != null) cp.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            triggerEndRouteId = -1;
        }
    }

    void ChangedChekpointNotification(Checkpoint cp)
    {
        // Only the start checkpoint being collected hands the plane to the AI; other checkpoint
        // changes are ignored.
        if(cp.Id == triggerStartRouteId && cp.IsCollected == Checkpoint.Collected.Yes)
        {
            aircraftUserInput.State = ControlStatus.ExternalInput;
            aircraftUserInput.StateUI = ControlStatusUI.ExclusiveAI;
            // Makes the AI input exclusive, so player input doesn't mix in while the route is
            // flown.
            aircraftAIInput.ExclusiveWhenActive = true;
            Useful.UseGamePanel.EnableDisableAircraftUI(ControlStatusUI.ExclusiveAI);
        }
    }
}
