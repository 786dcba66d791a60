using UnityEngine;

/// <summary>
/// This type provides a base UI module linked to a specific mechanism.
/// Unlike the base type, objects of this type are not Unity-serialized.
/// </summary>
public abstract class ModuleGameUI: MonoBehaviour
{
	/*
	 * Fields
	 */

	/// <summary>
	/// UI containers used by the module. If mechanism module state changes, the bound
	/// mechanism serialization component may ask for their activation or deactivation.
	/// </summary>
	public GameObject[] UIContainers;

	/// <summary>
	/// Reference to Game Panel object
	/// </summary>
	protected PanelGame gamePanel;

	/*
	 * Methods - main
	 */

	/// <summary>
	/// Link to any mechanism (a Mechanism component or an PhysicalObject)
	/// </summary>
	/// <param name="mechanism"></param>
	public abstract void LinkTo(MonoBehaviour mechanism, bool missionOver=false);

	/// <summary>
	/// Called by the PanelGame core only once, right after the Awake() is called,
	/// which, if defined, may call this beforehand. To be overriden in special cases.
	/// </summary>
	/// <param name="gamePanel"></param>
	public virtual void OneTimeInit(PanelGame gamePanel)
	{
		// Every module relies on gamePanel being set here before any LinkTo or UpdateUI call.
		this.gamePanel = gamePanel;
	}

	/// <summary>
	/// To be overriden if needed
	/// </summary>
	/// <param name="enable"></param>
	/// <param name="inMainMenu"></param>
	public virtual void EnableDisableInput(bool enable, bool inMainMenu)
	{
	
	}

	/// <summary>
	/// To be overriden if needed
	/// </summary>
	public virtual void AfterLinkToMission()
	{

	}

	/// <summary>
	/// Performs transition to the slected mechanism. This also enforces some camera policies.
	/// </summary>
	/// <param name="uiMechanism"></param>
	public void SetCurrentUIMechanism(PanelGame.UIMechanism uiMechanism, bool useSpecialCamViews=false, bool refreshIfSame=true)
	{
		// With refreshIfSame false, a mechanism that is already current keeps its cam views.
		if (!refreshIfSame && IsCurrentUIMechanism(uiMechanism))
			return;

		gamePanel.SetCurrentUIMechanism(uiMechanism, useSpecialCamViews);
	}

	/// <summary>
	/// Returns true if the given id represents the current UI mechanism in the current frame.
	/// It determines how different modules behave with respect to Set..Flightmode() calls,
	/// Update() or OnAction(...), enforcing exclusivity.
	/// </summary>
	/// <param name="uiMechanism"></param>
	/// <returns></returns>
	public bool IsCurrentUIMechanism(PanelGame.UIMechanism uiMechanism)
	{
		return gamePanel.CrtUIMechanism == uiMechanism;
	}

	/// <summary>
	/// To be overriden if needed
	/// </summary>
	public virtual void UpdateUI()
	{
	
	}

	public void ResetCamViews(CamPivot.Flavour flavour=CamPivot.Flavour.Invalid,
							  CamPivot.Grouping group=CamPivot.Grouping.Any)
	{
		// Derived modules re-run their camera-dependent layout right after the reset.
		gamePanel.ResetCamViews(null, flavour, group);
		ResetOnLinkOrCamChanged();
	}

	/// <summary>
	/// To be overriden if needed
	/// </summary>
	public virtual void ResetOnLinkOrCamChanged()
	{

	}
} // ModuleGameUI
