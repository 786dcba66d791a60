using UnityEngine;

/// <summary>
/// This type provides a specialized UI module present in objects with moving parts.
/// Unlike the base type, objects of this type are not Unity-serialized.
/// </summary>
public class ModuleMechanicalCommonUI: ModuleGameUI
{
	/*
	 * Fields
	 */

	/// <summary>
	/// Position of first button in Misc drawer, in panel local coordinates
	/// </summary>
	public float FirstMiscBttnXPos = -160f;

	/// <summary>
	/// X Distance between buttons in Misc drawer, which is a horizontal scrolling panel
	/// </summary>
	public float MiscBttnsXDist = 90f;

	/// <summary>
	/// Object to link buttons to
	/// </summary>
	public Transform HiddenMiscButtonsParent;

	/// <summary>
	/// Misc buttons to link
	/// </summary>
	public ButtonGeneric[] MiscButtons;

	/// <summary>
	/// Engine buttons, pretty obviously
	/// </summary>
	public UIButtonMessage[] EnginesButtons;

	/// <summary>
	/// Clickable panel which concentrates the buttons and is animated to extend/retract
	/// </summary>
	public UIDraggablePanel MiscItemsPanel;

	/// <summary>
	/// Animator component
	/// </summary>
	[Space(5f)]
	public TweenPosition MiscDrawer;

	/// <summary>
	/// Arrow which points up/down based on activation state
	/// </summary>
	public Transform[] MiscArrows;

	/// <summary>
	/// Toggle HUD button and its corresponding light
	/// </summary>
	[Space(5f)]
	public UIButtonMessage ToggleHUDButton;
	public UISprite ToggleHUDLight;

	/// <summary>
	/// Switch the screens visible on the current cockpit dashboard, provided the physical
	/// object has a Cockpit component attached to it. See Cockpit component documentation
	/// for more details on this.
	/// </summary>
	public UIButtonMessage CycleScreensButton;
	public UILabel CycleScreensLabel;

	/// <summary>
	/// Asks the linked object's fuel system for fuel from the nearest supplier
	/// </summary>
	public UIButtonMessage RefuelButton;

	/// <summary>
	/// Lights on for X Engines, Light off for X Engines, per added engine, buttons included
	/// </summary>
	public UISprite[] EnginesLightsON;
	public UISprite[] EnginesLightsOFF;

	protected PhysSystem mechanicalPhys;

	protected AircraftPhysics aircraftPhys;

	protected Cockpit cockpit;

	/*
	 * Methods - core
	 */

	/// <summary>
	/// Called only once by the game core, right after Awake()
	/// </summary>
	/// <param name="gamePanel"></param>
	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);

		// Using the actual altitude as base
		float y = MiscDrawer.transform.localPosition.y;
		// The drawer tweens between the position it has at init and the same position 98 units
		// higher.
		MiscDrawer.from = new Vector3(0, y      , 0);
		MiscDrawer.to   = new Vector3(0, y + 98f, 0);   // Extension distance
	}

	/// <summary>
	/// Perform the link operations based on given object and its type
	/// </summary>
	/// <param name="mechanism"></param>
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver=false)
	{
		GameObject mechanicalElem = null;
		// Kept so that relinking the same mechanism skips the full button rebuild.
		PhysSystem oldMechanicalPhys = mechanicalPhys;

		if(mechanism != null)
		{
			PhysSystem phys = mechanism as PhysSystem;
			if(phys == null)
				phys = mechanism.GetComponent<PhysSystem>();

			// Non-mechanical objects are treated exactly like null.
			mechanicalPhys = (phys != null) && phys.IsMechanical ? phys : null;
		}
		else
		{
			mechanicalPhys = null;
		}

		if(mechanicalPhys != null)
		{
			mechanicalElem = mechanism.gameObject;
			aircraftPhys = mechanicalPhys as AircraftPhysics;

			if(mechanicalPhys != oldMechanicalPhys)
			{
				foreach(GameObject c in UIContainers)
					c.SetActive(true);

				cockpit = mechanicalElem.GetComponent<Cockpit>();
				int numMiscButtons = 0;
				float xPos = FirstMiscBttnXPos;

				Controllable controllable = mechanicalElem.GetComponent<Controllable>();
				if(controllable != null)
				{
					for(int i = 0; i < EnginesButtons.Length; i++)
					{
						Transform part = EnginesButtons[i].transform;
						string engineName = "Engine" + (i+1).ToString();
						// Engine buttons are named Engine1, Engine2, ...; only those the
						// Controllable accepts are shown, packed left to right from
						// FirstMiscBttnXPos.
						if(controllable.LinkAuxCommandToButton(engineName, part.gameObject, "OnClick"))
						{
							part.parent = MiscItemsPanel.transform;
							Useful.ChangeTransformLocalPos(part, Useful.ElemName.XY, new float[]{ xPos, 0 });
							xPos += MiscBttnsXDist;
						}
						else
						{
							part.parent = HiddenMiscButtonsParent;
						}
					}
				}
				else
				{
					for(int i = 0; i < EnginesButtons.Length; i++)
					{
						EnginesButtons[i].transform.parent = HiddenMiscButtonsParent;
					}
				}

				ObjectLights olights = mechanicalElem.GetComponent<ObjectLights>();
				if(olights != null)
				{
					// Lights, then interior buttons continue from the running xPos and count, so
					// their order on screen follows these calls.
					olights.AssignButtons(MiscButtons, ref numMiscButtons, ref xPos, 0, MiscBttnsXDist);
				}

				Interior intr = mechanicalElem.GetComponent<Interior>();
				if(intr != null)
				{
					intr.AssignButtons(MiscButtons, ref numMiscButtons, ref xPos, 0, MiscBttnsXDist);
				}

				// The first numMiscButtons entries are the ones assigned above; the rest are
				// parked hidden.
				for(int j = 0; j < MiscButtons.Length; j++)
				{
					Transform part = MiscButtons[j].transform;
					if(j < numMiscButtons)
					{
						// Preserve Y local coordinate
						Vector3 localPos = part.localPosition;
						part.parent = MiscItemsPanel.transform;
						part.localPosition = localPos;
					}
					else
					{
						part.parent = HiddenMiscButtonsParent;
					}
				}

				bool needToResetActGameObject = false;
				// The draggable panel cannot recompute its bounds while inactive, so the panel is
				// briefly enabled and its previous state restored.
				if(MiscItemsPanel.transform.parent.gameObject.activeSelf == false)
				{
					MiscItemsPanel.Awake();	// Forcing initialization of draggable panel
					MiscItemsPanel.transform.parent.gameObject.SetActive(true);	// ! Needed for draggable panel update
					needToResetActGameObject = true;
				}

				MiscItemsPanel.UpdateScrollbars(true);
				MiscItemsPanel.RestrictWithinBounds(true);

				if(needToResetActGameObject)
					MiscItemsPanel.transform.parent.gameObject.SetActive(false);

				// A fully extended drawer is retracted when switching to a new mechanism.
				if(MiscDrawer.tweenFactor == 1)
					OnExtendRetractMisc();
			}
		}
		else
		{
			aircraftPhys = null;

			foreach(GameObject c in UIContainers)
				c.SetActive(false);

			foreach(ButtonGeneric bttng in MiscButtons)
			{
				bttng.BttnMessage.target = null;
			}
		}

		// Runs on every link, including relinks and unlinks; a null mechanicalElem clears the
		// targets.
		foreach(UIButtonMessage EnginesButton in EnginesButtons)
		{
			EnginesButton.target = mechanicalElem;
		}

		ToggleHUDButton.target = mechanicalElem;
		RefuelButton.target = mechanicalElem;

		GameObject cargoBlock = gamePanel.UIBlocks[(int)PanelGame.UIBlock.TransferCargo];
		cargoBlock.SetActive(mechanicalElem != null && (mechanicalElem.GetComponent<CargoBay>() != null || mechanicalElem.GetComponent<CargoHook>() != null));
		foreach(UIButtonMessage cargoButton in cargoBlock.GetComponentsInChildren<UIButtonMessage>(true))
			cargoButton.target = mechanicalElem;
	}

	/// <summary>
	/// Called by the Fixedupdate function of the game panel
	/// </summary>
	public override void UpdateUI()
	{
		if(mechanicalPhys == null)
			return;

		if(aircraftPhys != null)
		{
			for(int i = aircraftPhys.Engines.Length-1; i >= 0 ; --i)
			{
				AircraftPhysics.EnginePropFan engine = aircraftPhys.Engines[i];
				// A negative malfunction value means the engine is disabled, and its OFF light is
				// forced on.
				if(aircraftPhys.GetMalfunction(Damageable.DamageType.Engine1, i) < 0)	// Engine starts being disabled upon the second hit
				{
					EnginesLightsOFF[i].alpha = 1f;
					EnginesLightsON[i].alpha  = 0f;
				}
				else if(engine.RPM > 0f)
				{
					EnginesLightsOFF[i].alpha = 0f;
					// The ON light flickers while the engine spools up to idle, and the OFF light
					// flickers while it shuts down.
					EnginesLightsON[i].alpha  = !engine.IsStarting(aircraftPhys.EngineIdleRPM) ? 1f : Useful.FlickerAnim;
				}
				else
				{
					EnginesLightsOFF[i].alpha = engine.IsShuttingDown ? Useful.FlickerAnim : 0f;
					EnginesLightsON[i].alpha  = 0f;
				}
			}
		}

		if(ToggleHUDButton.gameObject.activeSelf)
		{
			// cockpit is only dereferenced when the button is active, which happens only in
			// cockpit camera views.
			int state = cockpit.HUDCrtState;
			if(state == 1)	// On
				ToggleHUDLight.enabled = true;
			else if(state == 0)	// Off
				ToggleHUDLight.enabled = false;
			else	// Transient
				ToggleHUDLight.enabled = Useful.FlickerOn;
		}
	} // UpdateUI()

	public override void ResetOnLinkOrCamChanged()
	{
		if(mechanicalPhys != null)
		{
			CamPivot camPivot = gamePanel.Cams.CrtCamPivot;
			switch(camPivot.Flavo)
			{
			case CamPivot.Flavour.Cockpit_Captain:
			case CamPivot.Flavour.Cockpit_Close_Captain:
			case CamPivot.Flavour.Cockpit_Close_Copilot:
			case CamPivot.Flavour.Cockpit_Copilot:
				// The HUD toggle appears only in pilot or copilot views, and only if the cockpit
				// has a HUD.
				ToggleHUDButton.gameObject.SetActive(cockpit.HasHUD);
				CycleScreensButton.gameObject.SetActive(true);
				RefreshCycleScreensLabel();
				break;
			default:	// Exoflight, center and instruments
				ToggleHUDButton.gameObject.SetActive(false);
				// Center and instruments views get screen cycling but no HUD toggle.
				if(camPivot.Flavo == CamPivot.Flavour.Cockpit_Center ||
				   camPivot.Flavo == CamPivot.Flavour.Cockpit_Instruments)
				{
					CycleScreensButton.gameObject.SetActive(true);
					RefreshCycleScreensLabel();
				}
				else
				{
					CycleScreensButton.gameObject.SetActive(false);
				}
				break;
			}
		}
		else
		{
			ToggleHUDButton.gameObject.SetActive(false);
			CycleScreensButton.gameObject.SetActive(false);
		}
	}

	/*
	 * Methods - buttons, all starting with On
	 */

	private void OnCycleCockpitScreens()
	{
		cockpit.UseScreensPreset(true);
		RefreshCycleScreensLabel();
		Useful.PlayClickButtonSound();
	}

	private void RefreshCycleScreensLabel()
	{
		int crtPreset, numPresets;
		cockpit.GetUsedScreensPreset(out crtPreset, out numPresets);

		CycleScreensLabel.text = string.Format("{0} / {1}", crtPreset, numPresets);
	}

	private void OnExtendRetractMisc()
	{
		gamePanel.ToggleDrawer(MiscDrawer);

		// The arrows are rotated 180 degrees while the drawer plays forward, which is extending.
		float dir = (MiscDrawer.direction == AnimationOrTween.Direction.Forward) ? 180 : 0;
		foreach(Transform go in MiscArrows)
		{
			Useful.ChangeTransformLocalEulers(go, Useful.ElemName.Z, new float[]{ dir });
		}

		Useful.PlayClickButtonSound();
	}
} // ModuleMechanicalCommonUI
