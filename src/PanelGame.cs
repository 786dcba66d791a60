/*
 * Runs the in-game HUD shared by the game panels. It links to a Mission, picks that mission's
 * current Controllable, and hands the chosen mechanism to every ModuleGameUI in Modules.
 * OneTimeInit must run before anything else, because it fills cams and the cached module
 * references that later calls use without null checks. After that, LinkToMission and
 * LinkToControllable bind the data, and Update drives each module's UpdateUI and the FPS readout
 * while a mission is linked. The preferred camera flavour is kept in two slots, one for vehicles
 * and one for every other physics type. Changes to UIAlpha are only applied when
 * RefreshUIPanelsOpacity runs.
 */
using UnityEngine;
using System.Collections;

public abstract class PanelGame : MenuBase
{	
	public enum UIMode
	{
		Play,
		EndSuccess,
		EndFailure,
		CutScene
	}
	
	/// <summary>
	/// Each member's integer value is used directly as an index into UIBlocks, so reordering
	/// members changes which GameObject each block controls.
	/// </summary>
	public enum UIBlock
	{
		RollPitch,
		Yaw,
		Throttle,
		Brakes,
		AutoBrakes,
		Reverse,
		LandingGear,
		FlapsOrVTOL,
		Cams,
		Info,
		MiscItems,
		PaningArea,
		AuxBrakes,
		MultiDrawer,
		FuelBlock,
		Move,
		Rotate,
		InteractItems,
		Reserved5,
		Reserved6,
		Reserved7,
		Reserved8,
		VehicleThrottle,
		TransferCargo,
		_Switch_ = 255
	}
	
	public enum UIBlocksConfig
	{
		Full,
		AircraftExclusiveAI,
		AircraftCargo
	}
	
	/// <summary>
	/// The numeric order matters: SetCurrentUIMechanism only ever raises CrtUIMechanism, and
	/// LinkToControllable resets it to None.
	/// </summary>
	public enum UIMechanism
	{
		None = 0x00,
		AircraftPilot = 0x01,
		AircraftAutoPilot = 0x02,
		AircraftSearchCam = 0x03,
		AircraftAimWeapons = 0x04,
		VehicleDrive = 0x0B,
		PersonControl = 0x15,
	}

    public static float DisabledAlpha = 0.6f;
	
	public bool ShowMobileControls = false;
	public bool TestingWithKeysInput = false;
	
	[Space(5)]
	public UIPanel OwnUIPanel;
	public UIRoot Root;
	
	[Space(5)]
	public ModuleGameUI[] Modules;
	
	[Space(5)]
	public WarningsDisplay  WarnDisplay;
	public MarkersDisplay   MarkDisplay;
	public MessageDisplay   MsgDisplay;
	
	public AxSimpleDrag PaningArea;	
	
	[Space(5)]
	public GameObject SubPanel;
	public GameObject EndContainer;
	public UILabel FinishLabel;
	
	[Space(5)]
	public Transform AnchorLeft;
	public Transform AnchorRight;
	public Transform[] AnchoredBottomItems;
	
	[Space(5)]
	public Color ColorNormal = Color.blue;
	public Color ColorSelected = Color.white;
	public Color ColorWarning = Color.red;
	
	[Space(5)]
	public UILabel CamLabel;
	public UILabel FPSLabel;
	
	[Space(5)]
	public GameObject[] UIBlocks = new GameObject[21];
	
	[Space(5)]
	public UILabel DebugLabel;
	
	
	protected Mission mission = null;	
	public Mission Mission { get { return mission; } }
	
	/// <summary>
	/// Holds the controllable's state saved when gameplay is disabled. Paused means nothing was
	/// saved, and in that case enabling restores Active.
	/// </summary>
	protected ControlStatus inputPrevState = ControlStatus.Paused;
	
	public UIMechanism CrtUIMechanism { get; protected set; }
	protected FollowCams cams;	
	public FollowCams Cams { get { return cams; } }
	/// <summary>
	/// The aircraft slot is used for every physics type other than Vehicle, including None.
	/// </summary>
	protected CamPivot.Flavour storedCamFlavourAircraft = CamPivot.Flavour.Forward_Floating;
	protected CamPivot.Flavour storedCamFlavourVehicle = CamPivot.Flavour.Forward_Floating;
	
	protected ModuleAircraftCtrlsUI  moduleAircraftCtrls = null;
	protected ModuleAimCtrlsUI		 moduleAimCtrls = null;
	protected ModuleVehicleUI		 moduleVehicle = null;
	protected ModulePersonUI		 modulePerson = null;
	public ModuleVehicleUI ModuleVehicle { get { return moduleVehicle; } }
	public AimController InAimMode { get { return (moduleAimCtrls != null) ? moduleAimCtrls.AimCtrl : null; } }
	
	protected int  frameCount = 0;
	protected float timePile = 0f;
	/// <summary>
	/// Length in seconds of the window over which the FPS average is taken.
	/// </summary>
	protected float updateRateInv = 0.25f;
	protected float fps = 0f;
	
	private float uiAlpha = 1.0f;
	public float UIAlpha
	{
		get { return uiAlpha; }
		set
		{
			uiAlpha = value;
			uiAlphaDirty = true;
		}
	}
		
	/// <summary>
	/// Set by the UIAlpha setter and cleared only by the parameterless RefreshUIPanelsOpacity, so
	/// the whole-panel alpha is reapplied only after it changes.
	/// </summary>
	private bool uiAlphaDirty = false;
	
	protected PanelGame() : base() { }
	
	/// <summary>
	/// Registers this panel and caches the follow cams before adjusting anchors. It then
	/// initializes each module and keeps typed references through an else-if chain, so a module is
	/// cached under the first type it matches, and a later module of the same type replaces an
	/// earlier one. The displays are initialized last.
	/// </summary>
	public virtual void OneTimeInit()
	{
		Useful.UseGamePanel = this;
		cams = Useful.UseFollowCams;
		
		storedCamFlavourVehicle = CamPivot.Flavour.Forward_Floating;
		
		OneTimeAdjustAnchors();
		
		foreach (ModuleGameUI mod in Modules)
		{
			mod.OneTimeInit(this);
			
			if (mod is ModuleAircraftCtrlsUI)			moduleAircraftCtrls = mod as ModuleAircraftCtrlsUI;
			else if (mod is ModuleAimCtrlsUI)			moduleAimCtrls = mod as ModuleAimCtrlsUI;
			else if (mod is ModuleVehicleUI)			moduleVehicle = mod as ModuleVehicleUI;
			else if (mod is ModulePersonUI)				modulePerson = mod as ModulePersonUI;
		}
		
		WarnDisplay.OneTimeInit();
		MarkDisplay.OneTimeInit();
		MsgDisplay.OneTimeInit();
	}
	
	/// <summary>
	/// toAdd is half the UI width in virtual units. For example, with activeHeight 720 and aspect
	/// 16:9 (1.778), toAdd is 640, so the anchors sit at -640 and +640. At aspect 2.2, toAdd is 792
	/// × 0.93 = 736.56, and the bottom items are raised by 28.
	/// </summary>
	private void OneTimeAdjustAnchors()
	{
		float aspect = Useful.UseScreenAspect;
		float toAdd  = this.Root.activeHeight * aspect * 0.5f;
		
		if (aspect > 2.1f)
		{
			toAdd *= 0.93f;
			
			foreach (Transform item in AnchoredBottomItems)
			{
				Useful.ChangeTransformLocalPos(item, Useful.ElemName.Y,
								               item.localPosition.y + 28.0f);
			}
		}
		
		// Position the menu anchors.
		Useful.ChangeTransformLocalPos(AnchorLeft,  Useful.ElemName.X, -toAdd);
		Useful.ChangeTransformLocalPos(AnchorRight, Useful.ElemName.X,  toAdd);
	}
	
	public override UICheckbox GetMenuCheckbox() { return null; }
	
	/// <summary>
	/// CutScene falls into the final branch and hides both the play sub-panel and the end
	/// container.
	/// </summary>
	public void EnableDisableGameUI(UIMode mode)
	{
		if (mode == UIMode.Play)
		{
			this.SubPanel.SetActive(true);
			this.EndContainer.SetActive(false);
		}
		else
        if (mode == UIMode.EndSuccess || mode == UIMode.EndFailure)
        {
			this.SubPanel.SetActive(false);
			this.EndContainer.SetActive(true);
			this.FinishLabel.color = (mode == UIMode.EndSuccess) ? this.ColorSelected : this.ColorWarning;				
		}
		else
		{
			this.SubPanel.SetActive(false);
			this.EndContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// The throttle's active state is read before it is toggled, so the thumb is reset only when
	/// the throttle goes from hidden to shown; this needs moduleAircraftCtrls to be set. Fuel and
	/// Info blocks are shown in every mode, and Cams and MiscItems depend on the mode.
	/// </summary>
	public void EnableDisableAircraftUI(ControlStatusUI stateUI)
	{
		bool fullUI = (stateUI == ControlStatusUI.Full);
		
		GameObject[] ui = this.UIBlocks;
		
		bool neededCheckState = ui[(int)UIBlock.Throttle].activeSelf;
		if (fullUI && (!neededCheckState))
			this.moduleAircraftCtrls.ResetThrottleThumbPos();
		
		ui[(int)UIBlock.Throttle].SetActive(fullUI);
		ui[(int)UIBlock.RollPitch].SetActive(fullUI);
		ui[(int)UIBlock.Yaw].SetActive(fullUI);
        ui[(int)UIBlock.Reverse].SetActive(fullUI);
        ui[(int)UIBlock.Brakes].SetActive(fullUI);
        ui[(int)UIBlock.LandingGear].SetActive(fullUI);
        ui[(int)UIBlock.FlapsOrVTOL].SetActive(fullUI);
		ui[(int)UIBlock.AutoBrakes].SetActive(fullUI);
		
        ui[(int)UIBlock.AuxBrakes].SetActive(fullUI);
        ui[(int)UIBlock.MultiDrawer].SetActive(fullUI);
		ui[(int)UIBlock.FuelBlock].SetActive(true);
		
		ui[(int)UIBlock.Info].SetActive(true);
		
		if (stateUI == ControlStatusUI.ExclusiveAI)
		{
			ui[(int)UIBlock.Cams].SetActive(true);
			ui[(int)UIBlock.MiscItems].SetActive(false);
		}		
		else
		if (stateUI == ControlStatusUI.CargoCinematic)
		{
			ui[(int)UIBlock.Cams].SetActive(false);
			ui[(int)UIBlock.MiscItems].SetActive(true);
		}
		else		
		{
			ui[(int)UIBlock.Cams].SetActive(true);
			ui[(int)UIBlock.MiscItems].SetActive(true);
		}
	}
	
	/// <summary>
	/// Disabling saves the controllable's state and then sets it to Paused, or to NoUserInput in
	/// the main menu. Enabling restores the saved state unless it is Paused. For example, if the
	/// state was ExternalInput, a disable followed by an enable gives ExternalInput back. The
	/// camera pivot is only swapped in the main menu or when the current pivot is neither special
	/// nor inside.
	/// </summary>
	public void EnableDisableGameplay(bool enable, bool inMainMenu = false, bool adjustCamera = true)
	{
		if (this.mission != null)
		{
			if (enable)
				this.RefreshUIPanelsOpacity();
			
			Controllable crtCtrl = this.mission.CrtControllable;
			
			if (crtCtrl != null)
			{
				if (enable)
					crtCtrl.State = (this.inputPrevState != ControlStatus.Paused) ? this.inputPrevState : ControlStatus.Active;
				else
				{
					inputPrevState = crtCtrl.State;
					crtCtrl.State = (!inMainMenu) ? ControlStatus.Paused : ControlStatus.NoUserInput;
				}
			}
			
			foreach (ModuleGameUI mod in Modules)
				mod.EnableDisableInput(enable, inMainMenu);
		}
		
		if (adjustCamera)
		{
			if(inMainMenu || (!this.cams.IsCrtPivotSpecial && !this.cams.IsCrtPivotInside))
			{
				if (inMainMenu)
					this.cams.ResetOutsideFOVParam();
				
				// When enabling, passing None makes GetStoredCamFlavour resolve the type from the
				// current controllable, if there is one.
				this.cams.SelectCamPivot((enable) ? this.GetStoredCamFlavour(PhysTypeSystem.None)
                                                  : CamPivot.Flavour.Forward_Floating,
                                         inMainMenu, CamPivot.Grouping.Any);
				
				if (!enable)
					this.cams.AutoRotateAroundTarget = true;
			}
			
			// This runs even when the pivot was left unchanged above, so enabling always stops the
			// orbit and refreshes the label.
			if (enable)
			{
				this.cams.AutoRotateAroundTarget = false;					
				this.CamLabel.text = this.cams.CrtCamString;
			}
		}
	}
	
	/// <summary>
	/// Without a parent, the alpha is applied to the whole own panel tree, and only if it is dirty.
	/// With a parent, it is applied every time to every UIPanel under it, including inactive ones,
	/// and the dirty flag is left set. Alpha is clamped to at least 0.002, so a UIAlpha of 0 yields
	/// 0.002.
	/// </summary>
	public void RefreshUIPanelsOpacity(Transform parent = null)
	{
		if (parent == null)
		{
			if (uiAlphaDirty)
			{
				OwnUIPanel.SetAlphaRecursive(Mathf.Max(0.002f, uiAlpha), true);
				uiAlphaDirty = false;
			}
		}
		else
		{
			float alpha = Mathf.Max(0.002f, uiAlpha);
			UIPanel[] panels = parent.GetComponentsInChildren<UIPanel>(true);
			
			foreach (UIPanel panel in panels)
				panel.alpha = alpha;
		}
	}
	
	public void LinkToMission(Mission mission)
	{
		if(mission != null)
		{
			this.mission = mission;
			
			// An index of -1 keeps the mission's current controllable. A false result, which comes
			// from Menu or Viewer missions, skips mode initiation.
			if (LinkToControllable(-1))
				InitiateModesOnLinkToMission();
		}
		else
		{
			this.mission = null;
			this.inputPrevState = ControlStatus.Paused;
			
			WarnDisplay.LinkToWarningsSource(null, true);
			MarkDisplay.RemoveAllMarkers();
			MsgDisplay.Clear();
			
			foreach (ModuleGameUI mod in Modules)
				mod.LinkTo(null, true);
		}
	}
	
	protected virtual void InitiateModesOnLinkToMission()
	{
		foreach (ModuleGameUI mod in Modules)
			mod.AfterLinkToMission();
	}
	
	/// <summary>
	/// Requires mission to be set, since it is dereferenced at once. For an index of 0 or more, the
	/// previous controllable is demoted to NoUserInput unless it is under external input. The new
	/// one becomes Active, or becomes ExternalInput when a mechanism type is given. Every module is
	/// then linked to either the PhysSystem or the requested component, which is null when there is
	/// no controllable.
	/// </summary>
	public bool LinkToControllable(int idxControllable, System.Type mechanismType = null)
	{
		CrtUIMechanism = UIMechanism.None;
		MonoBehaviour mechanism = null;
		
		Controllable crtControllable = mission.CrtControllable;
		
		if (idxControllable >= 0)
		{
			if (crtControllable != null && crtControllable.State != ControlStatus.ExternalInput)
				crtControllable.State = ControlStatus.NoUserInput;
			
			crtControllable = this.mission.Controllables[idxControllable];
			
			if (mechanismType == null)
			{
				crtControllable.State = ControlStatus.Active;
			
				// The state is read back after the assignment. If it reads ExternalInput, the UI
				// switches to the exclusive-AI layout.
				if (crtControllable.State == ControlStatus.ExternalInput)
					crtControllable.StateUI = ControlStatusUI.ExclusiveAI;
			}
			else
				crtControllable.State = ControlStatus.ExternalInput;
    
			mission.CrtControllable = crtControllable;
		}
		
		// The panning area drives the camera rig by default. ResetCamViewsAfterSpecialCameraSet
		// can redirect it.
		PaningArea.Receiver.ReceiverObject = cams.gameObject;
		
		if (crtControllable != null)
		{
			// Menu and Viewer missions only set up camera views and then drop the mission, which
			// stops Update and leaves the modules unlinked.
			if (mission.TypeOfMission == Mission.TypeGameplay.Menu ||
                mission.TypeOfMission == Mission.TypeGameplay.Viewer)
			{
				ResetCamViews(crtControllable);
				this.mission = null;
				return false;
			}
			
			if (mechanismType == null)
				mechanism = crtControllable.PhysSystem;
			else
				mechanism = (MonoBehaviour)crtControllable.GetComponent(mechanismType);
		}
		
		foreach (ModuleGameUI mod in Modules)
			mod.LinkTo(mechanism);
		
		ResetOnLinkOrCamChanged();
		
		return true;
	}
	
	public void SetCurrentUIMechanism(UIMechanism uiMechanism, bool useSpecialCamViews)
	{		
		// For example, if the current mechanism is AircraftAimWeapons (0x04), a request for
		// AircraftPilot (0x01) leaves it unchanged.
		if (uiMechanism > CrtUIMechanism)
			CrtUIMechanism = uiMechanism;
		
        if (!useSpecialCamViews)
            ResetCamViews(mission.CrtControllable);
	}
	
	/// <summary>
	/// Returns the first module in Modules order that is a T, or null if there is none.
	/// </summary>
	public T GetModule<T>() where T : ModuleGameUI
	{		
		foreach (ModuleGameUI mod in Modules)
			if (mod is T)
				return mod as T;
		
		return null;
	}
	
	public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
	{
		if (modulePerson != null)
			modulePerson.SetInteraction(interaction, sliderVal, labelsAndFunctions);
	}
	
    /// <summary>
    /// Without a person module, both the id and dist are -1.
    /// </summary>
    public int GetCrtInteractionItemId(out float dist)
    {
        if (modulePerson != null)
        {
			dist = modulePerson.CrtInteractItemDist;
			return modulePerson.CrtInteractItemUniqueId;
        }

		dist = -1.0f;
		return -1;
    }

	/// <summary>
	/// FindByPredicate gives the index of a controllable whose PhysSystem is a T, or a negative
	/// value when there is no match, in which case null is returned.
	/// </summary>
	public T FindControllablePhysSystem<T>() where T : MonoBehaviour
	{
		int controllable = mission.Controllables.FindByPredicate(
								                (Controllable c)
								                => {																
								                    return (c.PhysSystem is T);
								                }
		                                    );
		           
		if (controllable >= 0) return this.mission.Controllables[controllable].PhysSystem as T;
		
		return null;
	}
	
	/// <summary>
	/// Starts a fade-out and waits one frame before switching. An aircraft whose autopilot mode is
	/// in use is linked through AircraftAIInput, so it gets ExternalInput. If physSystem is not
	/// among the controllables, only the fade-out happens.
	/// </summary>
	public IEnumerator ChangeModeByPhysSystem(PhysSystem physSystem, 
                                              CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		Useful.UseUIManager.FadeOut(false);
		yield return 0;
		
		// A flavour is only stored for mechanical systems, and it goes into the slot for
		// physSystem's own type.
		if (camFlavour != CamPivot.Flavour.Invalid && physSystem.IsMechanical)
			SetStoredCamFlavour(camFlavour, physSystem.TypeSystem);

		// Find controllable to display on screen
		for (int i = mission.Controllables.Count - 1; i >= 0; i--)
		{
			if (mission.Controllables[i].PhysSystem == physSystem)
			{
				System.Type mechanismType = null;
				
				if (physSystem.TypeSystem == PhysTypeSystem.Aircraft)
				{
					AircraftAIInput autoPilot = physSystem.GetComponent<AircraftAIInput>();
					
					if (autoPilot != null && autoPilot.AutoPilotModeInUse)
						mechanismType = typeof(AircraftAIInput);
				}
				
				ExecuteChangeModeByPhysSystem(i, mechanismType);
				break;
			}
		}
	}

	/// <summary>
	/// This is the hook that performs the actual switch. Subclasses may route it through their own
	/// UI instead.
	/// </summary>
	protected virtual void ExecuteChangeModeByPhysSystem(int controllableIdx, System.Type mechanismType)
	{
		LinkToControllable(controllableIdx, mechanismType);
	}
	
	/// <summary>
	/// With no argument, it uses the first controllable that has PersonPhysics. If there is none,
	/// nothing happens.
	/// </summary>
	public void SwitchToInPerson(PersonPhysics personPhys = null)
	{
		if (personPhys == null)
			personPhys = FindControllablePhysSystem<PersonPhysics>();
	
		if (personPhys != null)
			StartCoroutine(ChangeModeByPhysSystem(personPhys, CamPivot.Flavour.Invalid));
	}
	
	/// <summary>
	/// Does nothing while no mission is linked, including after a Menu or Viewer mission was
	/// dropped.
	/// </summary>
	protected virtual void Update()
	{
		if (mission == null) return;
			
		if (!Useful.UseTouchControls && Input.GetButtonDown("Camera"))
			OnNextCamera();
		
		foreach (ModuleGameUI mod in this.Modules)
			mod.UpdateUI();
		
		UpdateFPS();
	}
	
	/// <summary>
	/// Frames and unscaled time accumulate until the window is exceeded. For example, 16 frames
	/// over 0.26 s gives about 61.5 FPS and carries 0.01 s into the next window. The label shows
	/// the last computed value on every frame.
	/// </summary>
	protected void UpdateFPS()
	{
		float dt = Useful.RealDT;
		
		//Measure average framerate
		this.frameCount++;
		this.timePile += dt;
		
		if (timePile > updateRateInv)
		{		
			this.fps = (frameCount) / timePile;
			timePile -= updateRateInv;
			frameCount = 0;
		}
		
		this.FPSLabel.text = string.Format("{0:F0} FPS", fps);
	}
	
	/// <summary>
	/// Defaults to the current controllable, which must not be null. With Flavour.Invalid, the
	/// stored flavour for that controllable's type is used, together with the default grouping.
	/// </summary>
	public void ResetCamViews(Controllable crtControllable = null, 
                              CamPivot.Flavour flavour = CamPivot.Flavour.Invalid,
                              CamPivot.Grouping group = CamPivot.Grouping.Any)
	{
		if (crtControllable == null)
			crtControllable = this.mission.CrtControllable;
		
		CamViews crtCamViews = crtControllable.GetComponent<CamViews>();
		
		if (crtCamViews != null)
		{
			if (flavour == CamPivot.Flavour.Invalid)
				cams.ResetCamViews(crtCamViews, GetStoredCamFlavour(crtControllable.PhysSystem.TypeSystem));
			else
				cams.ResetCamViews(crtCamViews, flavour, group);
		}
		
		this.CamLabel.text = this.cams.CrtCamString;
	}
	
	public void ResetCamViewsAfterSpecialCameraSet(GameObject paningAreaReceiver = null)
	{
		CamLabel.text = cams.CrtCamString;
		
		if (paningAreaReceiver != null)
			PaningArea.Receiver.ReceiverObject = paningAreaReceiver;
	}
	
	/// <summary>
	/// Flavour.Invalid means cycle to the next pivot. Special pivots are not stored, so they never
	/// become the flavour restored on re-enable.
	/// </summary>
	public void ChangeCamera(CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		if (camFlavour == CamPivot.Flavour.Invalid)
			camFlavour = this.cams.SelectNextCamPivot();
		else
			this.cams.SelectCamPivot(camFlavour);
		
		if (!this.cams.IsCrtPivotSpecial)
			SetStoredCamFlavour(camFlavour);
		
		this.CamLabel.text = this.cams.CrtCamString;
		
		ResetOnLinkOrCamChanged();
	}

	public void OnNextCamera()
	{
		ChangeCamera(CamPivot.Flavour.Invalid);
		Useful.PlayClickButtonSound();
	}
	
	protected void ResetOnLinkOrCamChanged()
	{
		foreach (ModuleGameUI mod in Modules)
			mod.ResetOnLinkOrCamChanged();
	}
	
	/// <summary>
	/// A type of None is resolved from the current controllable when there is one. Otherwise it
	/// stays None and the aircraft slot is written.
	/// </summary>
	public void SetStoredCamFlavour(CamPivot.Flavour camFlavour, PhysTypeSystem physType = PhysTypeSystem.None)
	{
		if (physType == PhysTypeSystem.None)
        if (mission != null)
        if (mission.CrtControllable != null)
			physType = mission.CrtControllable.PhysSystem.TypeSystem;
		
		if (physType == PhysTypeSystem.Vehicle)
			storedCamFlavourVehicle = camFlavour;
		else
			storedCamFlavourAircraft = camFlavour;

	}
	
	public CamPivot.Flavour GetStoredCamFlavour(PhysTypeSystem physType = PhysTypeSystem.None)
	{
		if (physType == PhysTypeSystem.None)
        if (mission != null)
        if (mission.CrtControllable != null)
            physType = mission.CrtControllable.PhysSystem.TypeSystem;
		
		if (physType == PhysTypeSystem.Vehicle)
			return storedCamFlavourVehicle;
		else
			return storedCamFlavourAircraft;
	}
	
	/// <summary>
	/// Makes every child visible before the tween starts, so the drawer's contents show while it
	/// slides.
	/// </summary>
	public void ToggleDrawer(UITweener drawer)
	{
		// Activate all elements of the drawer. They shoud deactivate when tweening has ended.
		foreach (Transform item in drawer.transform)
			item.gameObject.SetActive(true);
		
		drawer.Toggle();
	}
	
	private void OnDrawerTweenComplete(UITweener drawer)
	{
		// When the drawer is fully hidden (tweenFactor 0), every child except UIButtons is
		// deactivated.
		if (drawer.tweenFactor <= 0.0f) // If the drawer gets hidden, deactivate all elements, except UI Buttons.
		{				
			foreach (Transform item in drawer.transform)
			{
				if (!item.GetComponent<UIButton>())
					item.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Toggles the first mission object's AircraftUserInput between ExternalInput and Active.
	/// </summary>
	private void OnTestAI()
	{
		AircraftUserInput input = mission.GetComponentOfMissionObject<AircraftUserInput>(0);
		
		if ( input != null)
		{
			if (input.State != ControlStatus.ExternalInput)
				input.State = ControlStatus.ExternalInput;
			else
				input.State = ControlStatus.Active;
		}
	}
}
