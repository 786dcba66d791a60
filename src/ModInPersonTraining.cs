using UnityEngine;
using System.Collections;

/// <summary>
/// Mod for communication method training.
/// </summary>
public class ModInPersonTraining : ModTraining
{
    #region Properties

    private AircraftPhysics aircraftPhys;
    private PersonInteraction personInteract;
    private int modeInPerson;

    #endregion Properties

	#region Methods

    /// <summary>
    /// Mod data order: aircraft id, mode (1 walk-in, otherwise walk-around), then tutorial box
    /// indexes to skip.
    /// </summary>
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        int idxModParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxModParam >= 0)
        {
            // General preparations.
            base.PrepareBeforeMission(mission, mo);

            // Mission preparations.
            Mission.MsParam param = mo.Params[idxModParam];
            int[] ids = param.ParseMultipleIntValues();
            int idxAircraft = ids[0];
            aircraftPhys = mission.GetComponentOfMissionObject<AircraftPhysics>(idxAircraft);
            personInteract = aircraftPhys.GetComponent<PersonInteraction>();
            // Interaction stays frozen until OnEnableInteraction runs.
            personInteract.FreezeInteraction = true;
            modeInPerson = ids[1];
            if (modeInPerson == 2)
            {
                MissionsManager missionsMng = mission.MissionsMng;
                // In mode 2, a player who already unlocked this step has the listed tutorial boxes
                // forced past.
                if (missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, false) == ActionUnlock.Unlocked)
                {
                    for (int i = 2; i < ids.Length; i++)
                    {
                        tutorial.SequenceBoxes[ids[i]].ForceExitConditions();
                    }
                }
            }
        }
        else
        {
            enabled = false;
        }
    }

    private void OnEnableInteraction()
    {
        personInteract.FreezeInteraction = false;

        // Make sure that the unlock status of the mission is saved for subsequent reads.
        MissionsManager missionsMng = mission.MissionsMng;
        // Passing true stores the unlock status so the check in PrepareBeforeMission sees it next
        // time.
        missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, true);

        // Wait for the aircraft engines and doors to be in the required state for take-off.
        StartCoroutine(VerifyAircraftPreparations());
    }

    private IEnumerator VerifyAircraftPreparations()
    {
        Interior aircraftInt = aircraftPhys.GetComponent<Interior>();

        if (modeInPerson == 1)
        {
            // WALK-IN: wait until a door of the aircraft is opened.
            while (!aircraftInt.CheckAnyDoorOpen())
            {
                yield return null;
            }
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            yield return null;
            yield return null;
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
        else
        {
            // WALK-AROUND: wait until all doors of the aircraft are closed.
            while (!aircraftInt.CheckAllDoorsClosed())
            {
                yield return null;
            }
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            yield return null;
            yield return null;

            // Wait until the aircraft engines are on, and the control to be given to the player.
            while (aircraftPhys.EnginesActiveRatio < 0.8f)
            {
                yield return null;
            }
            while (mission.CrtControllable.PhysSystem != aircraftPhys)
            {
                yield return null;
            }
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }

        // FINALLY, retract and deploy the flaps to update them visually.
        aircraftPhys.ChangeFlapsState(0.0f);
        aircraftPhys.ChangeFlapsState(false);
    }

    #endregion Methods
}
