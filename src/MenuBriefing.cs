/*
 * Fills a mission briefing screen. Populate sets the title, brief and conditions, then rebuilds
 * the plan, requirements and rewards scroll lists through PopulateGeneric. PopulateGeneric stacks
 * items top to bottom and shows a panel's separator line only when its content is taller than the
 * panel.
 */
using System.Text;
using UnityEngine;

public class MenuBriefing : MenuBaseMain
{
	public UICheckbox[] MenuCheckboxes;

	[Space(5f)]
	public UILabel TitleLabel;

	public UILabel BriefText;

	public UILabel CondText;

	[Space(5f)]
	public UIDraggablePanel PlanPanel;

	public GameObject PrefabItemPlan;

	public GameObject LinePlanPanel;

	[Space(5f)]
	public UIDraggablePanel ReqPanel;

	public GameObject PrefabItemReq;

	public GameObject LineReqPanel;

	[Space(5f)]
	public UIDraggablePanel RewardsPanel;

	public GameObject PrefabItemRewards;

	public GameObject LineRewardsPanel;

	[Space(5f)]
	public float DistBetweenItems = 3f;

	private Mission mission;

	private StringBuilder strBuilder;

	/// <summary>
	/// Returns the first checkbox active in the hierarchy, or null if none is.
	/// </summary>
	public override UICheckbox GetMenuCheckbox()
	{
		foreach (UICheckbox menuCheckbox in MenuCheckboxes)
		{
			if (menuCheckbox.gameObject.activeInHierarchy)
			{
				return menuCheckbox;
			}
		}
		return null;
	}

	/// <summary>
	/// The title gets a word chosen by the code's first letter, M, C or T, and any other letter
	/// gets no word. The shared builder is cleared after each use, so the next text and the next
	/// call start empty. Enemy threat is always shown as None.
	/// </summary>
	public void Populate(Mission mission)
	{
		this.mission = mission;
		if (strBuilder == null)
		{
			strBuilder = new StringBuilder(256);
		}
		string missionCode = mission.MissionCode;
		if (missionCode[0] == 'M')
		{
			strBuilder.Append("MISSION ");
		}
		else if (missionCode[0] == 'C')
		{
			strBuilder.Append("CHALLENGE ");
		}
		else if (missionCode[0] == 'T')
		{
			strBuilder.Append("TUTORIAL ");
		}
		strBuilder.Append(missionCode);
		strBuilder.Append(" - ");
		strBuilder.Append(mission.MissionTitle);
		TitleLabel.text = strBuilder.ToString();
		BriefText.text = mission.MissionBriefing;
		TimeWeatherManager timeWeatherManager = Useful.UseTimeWeatherMng;
		TimeWeatherManager.TimeOfDayDescr timeOfDayDescription = timeWeatherManager.GetTimeOfDayDescription(mission.TimeOfDayPreset);
		TimeWeatherManager.VisibilityDescr visibilityDescription = timeWeatherManager.GetVisibilityDescription(mission.WeatherPreset);
		TimeWeatherManager.WeatherDescr weatherDescription = timeWeatherManager.GetWeatherDescription(mission.WeatherPreset);
		Mission.EnemyThreatDescr enemyThreatDescr = Mission.EnemyThreatDescr.None;
		strBuilder.Remove(0, strBuilder.Length);
		strBuilder.Append("Visibility: ");
		strBuilder.Append(visibilityDescription);
		strBuilder.Append(", ");
		strBuilder.AppendLine(timeOfDayDescription.ToString());
		strBuilder.Append("Weather: ");
		strBuilder.AppendLine(weatherDescription.ToString());
		strBuilder.Append("Enemy Threat: ");
		strBuilder.AppendLine(enemyThreatDescr.ToString());
		CondText.text = strBuilder.ToString();
		strBuilder.Remove(0, strBuilder.Length);
		PopulatePlanSteps();
		PopulateRequirements();
		PopulateRewards();
	}

	public void PopulatePlanSteps()
	{
		PopulateGeneric(1);
	}

	public void PopulateRequirements()
	{
		PopulateGeneric(2);
	}

	public void PopulateRewards()
	{
		PopulateGeneric(3);
	}

	/// <summary>
	/// Argument 1 picks the plan and 2 the requirements; any other value picks the rewards.
	/// </summary>
	private void PopulateGeneric(int plan1Req2Rew3)
	{
		UIDraggablePanel draggablePanel;
		GameObject separatorLine;
		if (plan1Req2Rew3 == 1)
		{
			draggablePanel = PlanPanel;
			separatorLine = LinePlanPanel;
		}
		else if (plan1Req2Rew3 == 2)
		{
			draggablePanel = ReqPanel;
			separatorLine = LineReqPanel;
		}
		else
		{
			draggablePanel = RewardsPanel;
			separatorLine = LineRewardsPanel;
		}
		Transform panelTransform = draggablePanel.transform;
		foreach (Transform item in panelTransform)
		{
			Object.Destroy(item.gameObject);
		}
		// Destroy takes effect only at the end of the frame, so detaching keeps the old items out
		// of the layout done below.
		panelTransform.DetachChildren();
		// Each item's Init returns its height. With a spacing of 3 and heights of 20 and 30, yPos
		// goes -3, -26, -59.
		float yPos = 0f - DistBetweenItems;
		if (plan1Req2Rew3 == 1)
		{
			Mission.PlanSteps[] missionPlan = mission.MissionPlan;
			int idxStep = 0;
			// A positive PlanUpdateFromIdx shows only the steps before that index.
			int numStepsShown = ((mission.PlanUpdateFromIdx > 0) ? mission.PlanUpdateFromIdx : missionPlan.Length);
			while (idxStep < numStepsShown)
			{
				GameObject itemObject = Object.Instantiate(PrefabItemPlan);
				ItemPlanStep itemPlanStep = itemObject.GetComponent<ItemPlanStep>();
				yPos -= itemPlanStep.Init(panelTransform, missionPlan[idxStep], yPos) + DistBetweenItems;
				idxStep++;
			}
		}
		else if (plan1Req2Rew3 == 2)
		{
			int i = 0;
			int numUnlocks = mission.UnlocksIds.Length;
			for (; i < numUnlocks; i++)
			{
				UnlockAcquisition unlock = mission.GetUnlock(i);
				// Unlock ids that yield no unlock add no row.
				if (unlock != null)
				{
					int unlockCost = mission.GetUnlockCost(unlock);
					GameObject itemObject = Object.Instantiate(PrefabItemReq);
					ItemReqUnlock itemReqUnlock = itemObject.GetComponent<ItemReqUnlock>();
					yPos -= itemReqUnlock.Init(panelTransform, unlock, unlockCost, yPos) + DistBetweenItems;
				}
			}
		}
		else
		{
			foreach (Mission.Reward reward in mission.Rewards)
			{
				GameObject itemObject = Object.Instantiate(PrefabItemRewards);
				ItemReward itemReward = itemObject.GetComponent<ItemReward>();
				yPos -= itemReward.Init(panelTransform, reward, yPos) + DistBetweenItems;
			}
		}
		// If the menu is inactive, the panel's Awake is called and the menu is activated just for
		// the scrollbar update and bounds clamp, then hidden again.
		bool activatedForLayout = false;
		if (!base.gameObject.activeSelf)
		{
			draggablePanel.Awake();
			base.gameObject.SetActive(value: true);
			activatedForLayout = true;
		}
		draggablePanel.UpdateScrollbars();
		draggablePanel.RestrictWithinBounds(instant: true);
		if (activatedForLayout)
		{
			base.gameObject.SetActive(value: false);
		}
		// -yPos is the content height, so with -59 and a clip height of 50 the line shows.
		separatorLine.SetActive(-yPos > draggablePanel.panel.clipRange.w);
	}
}
