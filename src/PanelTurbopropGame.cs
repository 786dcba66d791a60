/*
 * Adds warnings from every controllable in the mission to the warnings display on link.
 */
using UnityEngine;

public class PanelTurbopropGame : PanelGame
{
	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();
		
		foreach (Controllable c in mission.Controllables)
			this.WarnDisplay.LinkToWarningsSource(c.WarningEventReceivers);
	}
}
