/*
 * Runs the missions menu. The first setup picks a selected mission and refreshes all mission and
 * level buttons and the progress label. Clicks on either kind of button go through the manager's
 * unlock check to the briefing. Later status changes refresh only the buttons of the changed
 * mission. SelectNextMission walks the missions after the selected one to choose what to play
 * next.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuMissions : MenuBaseMissions
{
    public ButtonMission[] MissionButtons;

    public ButtonLevel[] LevelButtons;

    /// <summary>
    /// Passed missions out of all playable ones, e.g. "3 / 20".
    /// </summary>
    public UILabel ProgressLabel;

    public override bool OneTimeInit(UIManager manager)
    {
        // When the base setup fails, false is returned before any button or label is touched.
        if (!base.OneTimeInit(manager))
        {
            return false;
        }
        // The last played mission is selected, or the first one on a first start or after a reset.
        SelectedMissionCode = string.IsNullOrEmpty(StartMissionCode) ? CodeFirstMission : StartMissionCode;
        foreach (ButtonMission bttn in MissionButtons)
        {
            bttn.RefreshStatus();
        }
        foreach (ButtonLevel bttn in LevelButtons)
        {
            // Only this first refresh passes resetArrows: true, while later refreshes through
            // RefreshMissionStatusInfo leave the parameter at its default.
            bttn.RefreshStatus(this, resetArrows: true);
        }
        RefreshProgress();
        return true;
    }

    protected override void OnMissionSelect(GameObject bttnSender)
    {
        // A sender with neither button component gives null, and the click is ignored without a
        // sound.
        Mission mission = FindButtonMission(bttnSender);
        if (mission == null)
        {
            return;
        }
        manager.PlayClickButtonSound();
        // The selection moves and the briefing opens only when this returns true; otherwise
        // SelectedMissionCode keeps its old value.
        if (manager.PayUnlockIfLocked(mission))
        {
            SelectedMissionCode = mission.MissionCode;
            manager.OpenBriefing(mission);
        }
    }

    public override void RefreshMissionStatusInfo(Mission mission, bool includingButton = true)
    {
        // With includingButton false the buttons are left as they are, but the progress count is
        // still recomputed.
        if (includingButton)
        {
            foreach (ButtonMission bttn in MissionButtons)
            {
                // Every matching button is refreshed, so a mission shown on several mission or
                // level buttons updates on all of them.
                if (bttn.Mission == mission)
                {
                    bttn.RefreshStatus();
                }
            }
            foreach (ButtonLevel bttn in LevelButtons)
            {
                if (bttn.Mission == mission)
                {
                    bttn.RefreshStatus(this);
                }
            }
        }
        RefreshProgress();
    }

    /// <summary>
    /// Moves the selection to the first open, not yet passed mission that the selected one leads
    /// to; null when there is none.
    /// </summary>
    public Mission SelectNextMission()
    {
        MissionsManager missionsMng = manager.MissionsMng;
        Mission selected = missionsMng.FindMission(SelectedMissionCode);
        if (selected == null)
        {
            // An unknown selected code returns null and leaves the selection unchanged.
            return null;
        }
        LinkedList<Mission> nextMissions = new LinkedList<Mission>();
        selected.GetNextMissions(nextMissions, missionsMng);
        foreach (Mission next in nextMissions)
        {
            // The first match in the order GetNextMissions produced wins, and a status other than
            // exactly Unlocked is skipped, so with next missions B (CanGoNext) then C (Unlocked),
            // C is selected.
            if (next.LockStatus == LockState.Unlocked && next.TypeOfMission != Mission.TypeGameplay.FreeFlight)
            {
                SelectedMissionCode = next.MissionCode;
                return next;
            }
        }
        return null;
    }

    private static Mission FindButtonMission(GameObject bttnSender)
    {
        ButtonMission bttnMission = bttnSender.GetComponent<ButtonMission>();
        if (bttnMission != null)
        {
            return bttnMission.Mission;
        }
        ButtonLevel bttnLevel = bttnSender.GetComponent<ButtonLevel>();
        return (bttnLevel != null) ? bttnLevel.Mission : null;
    }

    private void RefreshProgress()
    {
        int passed = 0;
        int total = 0;
        foreach (Mission mission in manager.MissionsMng.Missions)
        {
            Mission.TypeGameplay type = mission.TypeOfMission;
            // The menu, viewer and free-flight entries are not missions to pass.
            if (type != Mission.TypeGameplay.Menu && type != Mission.TypeGameplay.Viewer && type != Mission.TypeGameplay.FreeFlight)
            {
                total++;
                // Only CanGoNext counts as passed, so with 12 counted missions of which 5 are
                // CanGoNext, the label reads 5 / 12.
                if (mission.LockStatus == LockState.CanGoNext)
                {
                    passed++;
                }
            }
        }
        ProgressLabel.text = string.Format("{0} / {1}", passed, total);
    }
}
