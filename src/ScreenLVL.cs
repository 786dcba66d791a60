/*
 * Fills three description labels from the missions manager once at initialization and refreshes
 * three value labels every frame; both label arrays need at least three entries.
 */
using UnityEngine;

/// <summary>
/// Screen LVL on UI.
/// </summary>
public class ScreenLVL : ScreenCockpit
{
	#region Fields
	
	public UILabel[] ProgressDescrLabels;
	public UILabel[] ProgressValLabels;
	
	private MissionsManager missionsMng;
	
	#endregion
	
	

	public override void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);

		missionsMng = Useful.UseMissionsMng;
		
		string[] progressDescrTexts = missionsMng.GetMissionProgressInfo(1);

		for (int i = 0; i < 3; ++i)
		{
			ProgressDescrLabels[i].text = progressDescrTexts[i];
		}
	}

	/// <seealso cref="ScreenHUD"/>.UpdateDispCrtMissionProgress.
	void Update()
	{
		// Queried every frame, so the values follow mission progress without relying on any event.
		string[] progressValTexts = missionsMng.GetMissionProgressInfo(3);

		for (int i = 0; i < 3; ++i)
		{
			ProgressValLabels[i].text = progressValTexts[i];
		}
	}
}
