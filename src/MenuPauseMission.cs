using UnityEngine;

public class MenuPauseMission : MenuBase
{
    public UILabel GeneralInfoLabel;

    public UILabel[] ProgressDescrLabels;

    public UILabel[] ProgressValLabels;

    /// <summary>
    /// Full-screen map shown with the menu; the end menu may have none.
    /// </summary>
    public MapDisplay Map;

    protected UIManager manager;

    public void OneTimeInit(UIManager manager)
    {
        this.manager = manager;
    }

    public override UICheckbox GetMenuCheckbox()
    {
        return null;
    }

    /// <summary>
    /// Each opening refills the rows from the current mission.
    /// </summary>
    public override void SetActive(bool value)
    {
        base.SetActive(value);

        if (Map != null)
            Map.ActivateDeactivate(value);

        if (value)
        {
            MissionsManager missionsMng = manager.MissionsMng;
            PopulateOnActivate(missionsMng, missionsMng.CrtMission);
        }
    }

    protected virtual void PopulateOnActivate(MissionsManager missionsMng, Mission mission)
    {
        FillGeneralInfo(missionsMng, mission);
        FillLevelProgress(missionsMng, mission);
    }

    protected virtual void FillGeneralInfo(MissionsManager missionsMng, Mission mission)
    {
        GeneralInfoLabel.text = string.Format("{0} - {1}", mission.MissionCode, mission.MissionTitle);
    }

    protected virtual void FillLevelProgress(MissionsManager missionsMng, Mission mission)
    {
        FillProgressItems(0, true, missionsMng);
    }

    /// <summary>
    /// Fills three rows from firstRow with the mission's progress captions and values. With
    /// hideEmpty, rows without a caption are hidden; otherwise they stay, showing empty text.
    /// </summary>
    protected void FillProgressItems(int firstRow, bool hideEmpty, MissionsManager missionsMng)
    {
        // The progress info array is shared and overwritten by each call, so captions are written
        // before the values are fetched.
        string[] descr = missionsMng.GetMissionProgressInfo(0);
        bool[] used = new bool[descr.Length];
        for (int i = 0; i < descr.Length; i++)
        {
            ProgressDescrLabels[firstRow + i].text = descr[i];
            used[i] = !string.IsNullOrEmpty(descr[i]);
        }

        string[] values = missionsMng.GetMissionProgressInfo(3);
        for (int i = 0; i < values.Length; i++)
        {
            UILabel valLabel = ProgressValLabels[firstRow + i];
            valLabel.text = values[i];

            if (hideEmpty)
            {
                ProgressDescrLabels[firstRow + i].gameObject.SetActive(used[i]);
                valLabel.gameObject.SetActive(used[i]);
            }
        }
    }
}
