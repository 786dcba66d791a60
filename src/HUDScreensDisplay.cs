/*
 * Builds the HUD's cockpit screens for the current physics system and shows one at a time.
 * LinkToPhysSystem destroys the previous screens and creates one screen per prefab name from the
 * aircraft, vehicle or person list under Pivot. Aircraft also get a damage screen. It then
 * redisplays the remembered screen. SwitchToScreen<T> may switch temporarily, and Update switches
 * back when timerSwitch runs out.
 */
using UnityEngine;

public class HUDScreensDisplay : MonoBehaviour
{
	[Space(5)]
	public string[]				AircraftScreensPrefabsNames;
	[Space(4)]
	public string[]				VehicleScreensPrefabsNames;
	[Space(4)]
	public string[]				PersonScreensPrefabsNames;

	[Space(5)]
	public Transform			Pivot;

	[Space(5)]
	public UILabel				ScreensLabel;


	private ScreenCockpit[]		screens;
	private int					numScreens;
	private int					prevScreenIdx;
	private float				timerSwitch;

	private int					crtPhysSystemIdx;
	/// <summary>
	/// Remembered screen index per system kind (0 aircraft, 1 vehicle, 2 person), chosen through
	/// crtPhysSystemIdx, so relinking a kind restores its last screen.
	/// </summary>
	private int[]				crtScreenIdx = new int[3];
	private int CrtScreenIdx
	{
		get { return crtScreenIdx[crtPhysSystemIdx]; }
		set		 { crtScreenIdx[crtPhysSystemIdx] = value; }
	}


	public void LinkToPhysSystem(PhysSystem physSystem, PanelGame gamePanel)
	{
		if (screens != null)
		{
			for (int i = 0; i < numScreens; i++)
			{
				if (screens[i] != null)
				{
					Destroy(screens[i].gameObject);
					screens[i] = null;
				}
			}			
			// This runs before crtPhysSystemIdx is reassigned, so the outgoing kind gets back its
			// pre-switch index.
			if (timerSwitch > 0) //emergency!
			{
				timerSwitch = 0;
				CrtScreenIdx = prevScreenIdx;
			}
		}

		if (physSystem != null)
		{
			string[] prefabsNames;
			
			if (physSystem.TypeSystem == PhysTypeSystem.Aircraft)
			{
				crtPhysSystemIdx = 0;
				prefabsNames = AircraftScreensPrefabsNames;
				numScreens = prefabsNames.Length + 1; //one is the DMG one
			}
			else if (physSystem.TypeSystem == PhysTypeSystem.Vehicle)
			{
				crtPhysSystemIdx = 1;
				prefabsNames = VehicleScreensPrefabsNames;
				numScreens = prefabsNames.Length;
			}
			else
			{
				crtPhysSystemIdx = 2;
				prefabsNames = PersonScreensPrefabsNames;
				numScreens = prefabsNames.Length;
			}

			if (screens == null || screens.Length != numScreens)
				screens = new ScreenCockpit[numScreens];

			int i;
			for (i = 0; i < prefabsNames.Length; i++)
				screens[i] = ScreenCockpit.CreateScreen(prefabsNames[i], Pivot, physSystem);

			// Only aircraft set numScreens one above the name count: 3 names give 4 slots and i
			// ends at 3. For other kinds i equals numScreens and this is skipped.
			if (i == numScreens - 1) //add DMG screen
			{
				var cockpit = physSystem.GetComponent<Cockpit>();
				screens[i] = ScreenCockpit.CreateScreen(cockpit.UIScreenDMGPrefabName, Pivot, physSystem);
			}

			gamePanel.RefreshUIPanelsOpacity(Pivot);
			
			// -1 keeps the remembered index and only refreshes visibility and the label.
			SwitchToScreen(-1);
		}
	}

	public void PrepSwitchToScreen(int idx)
	{
		crtScreenIdx[0] = idx; //value doesn't matter
		timerSwitch = 0;
	}

	private void SwitchToScreen(int idx)
	{
		if (idx >= 0)
		{
			// Out-of-range indices advance cyclically: with 4 screens, 3 becomes 0.
			if (idx < numScreens)
				CrtScreenIdx = idx;
			else 
				CrtScreenIdx = (CrtScreenIdx + 1) % numScreens;
		}

		for (int i = 0; i < numScreens; i++) 
			screens[i].gameObject.SetActive(i == CrtScreenIdx);

		ScreensLabel.text = string.Format("{0} / {1}", CrtScreenIdx + 1, numScreens);
	}

	/// <summary>
	/// When time is positive and the screen actually changes, the current index is saved for Update
	/// to restore after time seconds.
	/// </summary>
	public void SwitchToScreen<T>(float time = 0.0f) where T : ScreenCockpit
	{
		for (int i = 0; i < numScreens; i++)
		{
			if (screens[i] is T)
			{
				if (i != CrtScreenIdx)
				{
					if (time > 0)
					{
						timerSwitch = time;
						prevScreenIdx = CrtScreenIdx;
					}

					SwitchToScreen(i);
				}
				break;
			}
		}
	}

	public T FindScreen<T>() where T : ScreenCockpit
	{
		for (int i = 0; i < numScreens; i++)
		{
			if (screens[i] is T)
				return screens[i] as T;
		}
		return null;
	}

	private void Update()
	{
		if (timerSwitch > 0)
		{
			timerSwitch -= Time.deltaTime; 
			if (timerSwitch <= 0)
			{
				SwitchToScreen(prevScreenIdx);
			}
		}
	}

	private void OnSwitchToNextScreen()
	{
		SwitchToScreen(255); //the next or the 1st
		timerSwitch = 0;

		Useful.PlayClickButtonSound();
	}
}
