/*
 * Shows the end-of-mission screen on top of the pause-mission menu. Toggling it also repositions
 * rewarded ads, and showing it refreshes their mode. The header, buttons and progress rows report
 * success whenever MissionOver is above zero.
 */
using UnityEngine;

public class MenuEndMission : MenuPauseMission
{
	public GameObject NextLabel;
	public GameObject CancelLabels;

    public override void SetActive(bool value)
    {
        base.SetActive(value);

        // Runs when the menu is both shown and hidden, so the ads follow the menu either way.
        manager.RewardedAds.Reposition(this, value, manager.AdsSystem);

        if (value)
            manager.RefreshRewardedAdsMode();
    }

    protected override void PopulateOnActivate(MissionsManager missionsMng, Mission mission)
    {
        base.PopulateOnActivate(missionsMng, mission);
    }

    protected override void FillGeneralInfo(MissionsManager missionsMng, Mission mission)
    {
        // A MissionOver of 1 counts as completed, while 0 or -1 shows the failed text and the
        // cancel labels.
        bool missionOver = missionsMng.MissionOver > 0;

		GeneralInfoLabel.text = missionOver ? "LEVEL COMPLETED" : "LEVEL FAILED";
        NextLabel.SetActive(missionOver);
        CancelLabels.SetActive(!missionOver);
    }

    protected override void FillLevelProgress(MissionsManager missionsMng, Mission mission)
    {
        FillProgressOutcome(0, missionsMng);

        FillProgressItems(1, false, missionsMng);

        FillProgressEarnings(4, missionsMng);
    }

    void FillProgressOutcome(int idx, MissionsManager missionsMng)
    {
        ProgressDescrLabels[idx].text = "OUTCOME";
        ProgressValLabels[idx].text = missionsMng.MissionOver <= 0 ? "FAILURE" : "SUCCESS";
    }

    void FillProgressEarnings(int idx, MissionsManager missionsMng)
    {
        ProgressDescrLabels[idx].text = "EARNINGS";
        // A total of 25 displays as "+25", and zero or negative totals display as "0".
        ProgressValLabels[idx].text = missionsMng.LatestEarningsTotal > 0 ? string.Format("+{0}", missionsMng.LatestEarningsTotal) : "0";
    }
}
