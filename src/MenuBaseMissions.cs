/*
 * Base for mission menus whose first OneTimeInit syncs the missions manager's stats with
 * PlayerPrefs and picks the mission to start on. StartMissionCode is static, so all mission menus
 * share one value.
 */
using UnityEngine;

public abstract class MenuBaseMissions : MenuBaseMain
{
	protected static string StartMissionCode = string.Empty;

	protected static readonly string MissionsStatsKey = "MissionsStats";

	protected static readonly string LastPlayedMissionKey = "LastPlayedMission";

	public UICheckbox MenuCheckbox;

	[Space(5f)]
	public string CodeFirstMission = "T-01";

	protected UIManager manager;

	public string SelectedMissionCode { get; protected set; }

	public bool TowardNextMission { get; set; }

	public bool IsFirstStartEver { get; private set; }

	public Color RewardPendingColor => manager.WarningColor;

	public Color RewardWonColor => manager.ImportantColor;

	/// <summary>
	/// Returns false if already initialised. Without all missions unlocked, it either restores the
	/// last mission and the saved stats or, on a reset, clears the start code and overwrites the
	/// save. With all missions unlocked, it decodes null and saves the result.
	/// </summary>
	public virtual bool OneTimeInit(UIManager manager)
	{
		if (this.manager != null)
		{
			return false;
		}
		this.manager = manager;
		MissionsManager missionsMng = manager.MissionsMng;
		if (!missionsMng.AllMissionsUnlocked)
		{
			byte[] missionsStats = missionsMng.EncodeMissionsStats();
			if (!missionsMng.ResetMissionsStats)
			{
				SaveLoadLastPlayedMission(atStart: true);
				missionsStats = SaveMissionsStats(missionsStats, atStart: true);
				missionsMng.DecodeMissionsStats(missionsStats);
			}
			else
			{
				StartMissionCode = string.Empty;
				SaveMissionsStats(missionsStats);
			}
		}
		else
		{
			missionsMng.DecodeMissionsStats(null);
			byte[] missionsStats = missionsMng.EncodeMissionsStats();
			SaveMissionsStats(missionsStats);
		}
		return true;
	}

	protected abstract void OnMissionSelect(GameObject bttnSender);

	public abstract void RefreshMissionStatusInfo(Mission mission, bool includingButton = true);

	/// <summary>
	/// With atStart, saved bytes overwrite the front of missionsStats up to the shorter length, so
	/// 10 saved bytes over 12 fresh ones keep the last 2 fresh. The array is always written back
	/// and returned.
	/// </summary>
	public byte[] SaveMissionsStats(byte[] missionsStats, bool atStart = false)
	{
		if (atStart)
		{
			byte[] savedStats = PlayerPrefsX.GetByteArray(MissionsStatsKey);
			int numBytesToCopy = Mathf.Min(missionsStats.Length, savedStats.Length);
			for (int i = 0; i < numBytesToCopy; i++)
			{
				missionsStats[i] = savedStats[i];
			}
		}
		PlayerPrefsX.SetByteArray(MissionsStatsKey, missionsStats);
		return missionsStats;
	}

	/// <summary>
	/// At start, falls back to CodeFirstMission and flags the first start when no code was saved.
	/// Otherwise it saves the selected code only if it is non-empty.
	/// </summary>
	public void SaveLoadLastPlayedMission(bool atStart = false)
	{
		if (atStart)
		{
			if (PlayerPrefs.HasKey(LastPlayedMissionKey))
			{
				StartMissionCode = PlayerPrefs.GetString(LastPlayedMissionKey);
				return;
			}
			StartMissionCode = CodeFirstMission;
			IsFirstStartEver = true;
		}
		else if (!string.IsNullOrEmpty(SelectedMissionCode))
		{
			PlayerPrefs.SetString(LastPlayedMissionKey, SelectedMissionCode);
		}
	}

	public override UICheckbox GetMenuCheckbox()
	{
		if (!MenuCheckbox.gameObject.activeInHierarchy)
		{
			return null;
		}
		return MenuCheckbox;
	}
}
