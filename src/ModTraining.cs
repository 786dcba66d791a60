/*
 * Training mission module: before the mission starts it stores the mission, creates the tutorial
 * UI from a prefab on the game panel and initialises it with the controllable. It destroys that UI
 * when the module itself is destroyed. The button and animation event hooks are empty so
 * subclasses can override them. UnlockAcquisition is a serializable unlock record with a cost and
 * a dependency id.
 */
using UnityEngine;

public class ModTraining : ModMission
{
	public GameObject PrefabTutorial;
	
	protected Mission mission;
	protected Tutorial tutorial;
	protected PanelGame gamePanel;
	
	public Checkpoint CrtCheckpoint { get { return mission.FirstCrtCheckpoint; } }
	
	public int NumCheckpointsReached { get { return mission.MissionsMng.NumCheckpointsReached; } }
	
	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
		this.mission = mission;
		gamePanel = Useful.UseGamePanel;
		
		tutorial = CreateCustomMissionUI(PrefabTutorial, gamePanel).GetComponent<Tutorial>();
		tutorial.Init(this, gamePanel, mission.CrtControllable);
	}
	
	protected virtual void OnDestroy()
	{
		if(tutorial != null)
		{
			Destroy(tutorial.gameObject);
			tutorial = null;
		}
	}
	
	public virtual void ExecuteButtonEvent(int idxBttnEvent) {}
	
	public virtual void ExecuteAnimationEvent(int idxAnimEvent) {}
}

[System.Serializable]
public sealed class UnlockAcquisition
{
	public string Description;
	public string UniqueId;
	public int Cost;
	public string DependOnId;
	
	[HideInInspector]
	public LockState LockStatus;
}
