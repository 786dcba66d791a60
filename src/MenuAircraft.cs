/*
 * Shows one aircraft of a mission at a time in a viewer, with its specs, and lets the player work
 * its gear, doors, interior view and livery. OnEnable binds each Data entry to the mission object
 * of the same index and then selects the first entry. After that, every handler and Update act on
 * idxSelectedAircraft. OneTimeInit must run before the first enable, because OnEnable reads the
 * manager that it stores.
 */
using System;
using UnityEngine;

public class MenuAircraft : MenuBaseMain
{
	[Serializable]
	public sealed class AircraftData
	{
		public string Name;

		public string Description;

		public ButtonGeneric Button;

		[HideInInspector]
		public AircraftPhysics Aircraft;

		[HideInInspector]
		public CamViews AircraftCamViews;

		[HideInInspector]
		public Interior AircraftInterior;

		[HideInInspector]
		public MatIllumOcc AircraftMat;

		/// <summary>
		/// Binds the mission object with index id, caches its components, shows its interior
		/// objects and flags it as showcased. Returns whether the object was active, which OnEnable
		/// uses to decide whether atStart stays set.
		/// </summary>
		public bool Fill(Mission crtMission, int id)
		{
			Aircraft = crtMission.GetComponentOfMissionObject<AircraftPhysics>(id);
			AircraftCamViews = Aircraft.GetComponent<CamViews>();
			AircraftInterior = AircraftCamViews.Interior;
			AircraftInterior.ChangeInnerObjectsVisibility(visible: true, 3);
			AircraftMat = Aircraft.GetComponent<MatIllumOcc>();
			Aircraft.ShowcasedInViewer = true;
			return Aircraft.gameObject.activeSelf;
		}

		public void Release()
		{
			Aircraft = null;
			AircraftCamViews = null;
			AircraftInterior = null;
			AircraftMat = null;
		}
	}

	/// <summary>
	/// Indices into Buttons that OneTimeInit and the handlers rely on.
	/// </summary>
	private const int IdxLndGearBttn = 0;

	private const int IdxDoorsBttn = 1;

	private const int IdxInteriorBttn = 2;

	private const int IdxLiveryBttn = 3;

	public UICheckbox MenuCheckbox;

	[Space(5f)]
	public AircraftData[] Data;

	[Space(5f)]
	public UILabel Name;

	public UILabel Description;

	public UILabel Length;

	public UILabel Width;

	public UILabel Height;

	public UILabel MaxSpeed;

	public UILabel CriticalSpeed;

	public UILabel StallSpeed;

	public UILabel TakeoffSpeed;

	public UILabel LandingSpeed;

	public UILabel TakeoffDist;

	public UILabel LandingDist;

	public UILabel GLimits;

	public UILabel TWRatio;

	public ButtonGeneric[] Buttons;

	public UILabel LandingGearTitle;

	[Space(5f)]
	public float DefaultCamDist = 61f;

	public float DefaultCamXDeg = 135f;

	public float DefaultCamYDeg = 13f;

	public float DefaultCamFOV = 40f;

	private UIManager manager;

	private MissionsManager missionsMng;

	/// <summary>
	/// A value of -1 means no aircraft is bound, and Update then does nothing.
	/// </summary>
	private int idxSelectedAircraft = -1;

	/// <summary>
	/// True after enable only if every aircraft was active when bound. While it holds, unselected
	/// aircraft stay active and the default orbit is used, until Update hides them once the deep
	/// fade-out is over.
	/// </summary>
	private bool atStart;

	/// <summary>
	/// Points each button's message at the handler of that name below.
	/// </summary>
	public void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		missionsMng = manager.MissionsMng;
		Buttons[IdxLndGearBttn].BttnMessage.functionName = "OnLandingGear";
		Buttons[IdxDoorsBttn].BttnMessage.functionName = "OnDoors";
		Buttons[IdxInteriorBttn].BttnMessage.functionName = "OnInterior";
		Buttons[IdxLiveryBttn].BttnMessage.functionName = "OnLivery";
	}

	/// <summary>
	/// Data[i] is bound to mission object i, counting up from 0 in Data order.
	/// </summary>
	private void OnEnable()
	{
		atStart = true;
		int aircraftId = 0;
		foreach (AircraftData aircraftData in Data)
		{
			if (!aircraftData.Fill(manager.MissionsMng.CrtMission, aircraftId++))
			{
				atStart = false;
			}
		}
		idxSelectedAircraft = -1;
		SelectAircraft(0);
	}

	private void OnDisable()
	{
		foreach (AircraftData aircraftData in Data)
		{
			aircraftData.Release();
		}
		idxSelectedAircraft = -1;
	}

	private void Update()
	{
		if (idxSelectedAircraft >= 0)
		{
			int gearStateByAnimation = Data[idxSelectedAircraft].Aircraft.GearStateByAnimation;
			// A negative gear state makes the button flicker; otherwise it is lit only for state
			// 1.
			if (gearStateByAnimation < 0)
			{
				Buttons[IdxLndGearBttn].EnableDisableFrontSprites(Useful.FlickerOn);
			}
			else
			{
				Buttons[IdxLndGearBttn].EnableDisableFrontSprites(gearStateByAnimation == 1);
			}
			Interior.DoorState doorsStates = GetDoorsStates();
			// Any result other than Open or Closed, including ToOpen, makes the doors button
			// flicker.
			if (doorsStates == Interior.DoorState.Open)
			{
				Buttons[IdxDoorsBttn].EnableDisableFrontSprites(enable: true);
			}
			else if (doorsStates == Interior.DoorState.Closed)
			{
				Buttons[IdxDoorsBttn].EnableDisableFrontSprites(enable: false);
			}
			else
			{
				Buttons[IdxDoorsBttn].EnableDisableFrontSprites(Useful.FlickerOn);
			}
			// Runs once, after the deep fade-out. It hides every aircraft but the selected one and
			// clears atStart, so later selections hide aircraft themselves.
			if (!atStart || manager.IsDeepFadeOut)
			{
				return;
			}
			for (int i = 0; i < Data.Length; i++)
			{
				if (i != idxSelectedAircraft)
				{
					Data[i].Aircraft.gameObject.SetActive(value: false);
				}
			}
			atStart = false;
		}
	}

	/// <summary>
	/// The first operation sets the reference state. Each later one counts only if its
	/// IdxTwinOperation is below its own index and its Removable isn't 1. Any counted state that
	/// differs yields ToOpen, so Open, Closed, Open gives ToOpen; otherwise the reference is
	/// returned. Expects at least one operation.
	/// </summary>
	private Interior.DoorState GetDoorsStates()
	{
		Interior.DoorOperation[] doorsOperations = Data[idxSelectedAircraft].AircraftInterior.DoorsOperations;
		Interior.DoorState crtDoorState = doorsOperations[0].CrtDoorState;
		for (int i = 1; i < doorsOperations.Length; i++)
		{
			Interior.DoorOperation doorOperation = doorsOperations[i];
			if (doorOperation.IdxTwinOperation < i && doorsOperations[i].Removable != 1 && doorOperation.CrtDoorState != crtDoorState)
			{
				return Interior.DoorState.ToOpen;
			}
		}
		return crtDoorState;
	}

	/// <summary>
	/// Clicks on buttons not in Data, or on the aircraft already shown, are ignored and play no
	/// sound.
	/// </summary>
	private void OnSelectAircraft(GameObject buttonSender)
	{
		int idxClicked = Array.FindIndex(Data, (AircraftData data) => data.Button.gameObject == buttonSender);
		if (idxClicked >= 0 && idxClicked != idxSelectedAircraft)
		{
			SelectAircraft(idxClicked);
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Shows entry idx with its specs, livery and camera. Every other entry gets a dimmed button
	/// and is hidden unless atStart holds. The interior button and near camera are then turned off,
	/// so each selection starts on the exterior view.
	/// </summary>
	private void SelectAircraft(int idx)
	{
		idxSelectedAircraft = idx;
		for (int i = 0; i < Data.Length; i++)
		{
			AircraftData aircraftData = Data[i];
			if (i == idx)
			{
				aircraftData.Aircraft.gameObject.SetActive(value: true);
				aircraftData.Button.EnableDisableFrontSprites(enable: true);
				Name.text = aircraftData.Name;
				Description.text = aircraftData.Description;
				Length.text = GetDistString(aircraftData.Aircraft.InfoLength);
				Width.text = GetDistString(aircraftData.Aircraft.InfoWidth);
				Height.text = GetDistString(aircraftData.Aircraft.InfoHeight);
				MaxSpeed.text = GetSpeedString(aircraftData.Aircraft.MaxSpeed);
				CriticalSpeed.text = GetSpeedString(aircraftData.Aircraft.CriticalSpeed);
				// The negative limit keeps its own sign, so 9 and -3 give "+9.0  / -3.0".
				GLimits.text = $"+{aircraftData.Aircraft.GLimitPositive:F1}  / {aircraftData.Aircraft.GLimitNegative:F1}";
				SetVariableInfo(aircraftData.Aircraft);
				ButtonGeneric liveryButton = Buttons[IdxLiveryBttn];
				string[] liveries = missionsMng.FindVehiclePrep(aircraftData.Name).Liveries;
				if (liveries.Length > 0)
				{
					liveryButton.EnableDisableButton(enable: true);
					string crtLivery = aircraftData.AircraftMat.GetLiveryMaterial().name;
					int idxLivery = Array.FindIndex(liveries, (string s) => s == crtLivery);
					liveryButton.SetFrontTextValue(CommonMatManager.GetLiveryName(idxLivery, liveries.Length));
				}
				else
				{
					liveryButton.EnableDisableButton(enable: false);
					liveryButton.SetFrontTextValue(string.Empty);
				}
				FollowCams cams = manager.Cams;
				cams.ResetCamViews(aircraftData.AircraftCamViews, CamPivot.Flavour.Free_Orbit);
				if (atStart)
				{
					cams.SetOrbit(DefaultCamDist, DefaultCamXDeg, DefaultCamYDeg);
				}
				cams.SetCamerasFOV(DefaultCamFOV);
				{
					// The continue skips the hide-and-dim step below, which is meant for
					// unselected entries.
					foreach (Interior.DoorOperation doorOperation in aircraftData.AircraftInterior.DoorsOperations)
					{
						doorOperation.CloseIfStartsOpenInViewerMenu();
					}
					continue;
				}
			}
			if (!atStart)
			{
				aircraftData.Aircraft.gameObject.SetActive(value: false);
			}
			aircraftData.Button.EnableDisableFrontSprites(enable: false);
		}
		Buttons[IdxInteriorBttn].EnableDisableFrontSprites(enable: false);
		manager.Cams.EnableDisableNearCamera(enable: false);
	}

	/// <summary>
	/// A VTOL with its gear down or lowering shows zeros tagged VTOL. The thrust figure is the
	/// acceleration times 0.1, so 12.5 gives "1.25". A tilt-wing uses MaxThrustAccFull for that
	/// figure.
	/// </summary>
	private void SetVariableInfo(AircraftPhysics aircraft, bool refreshLndGearLabel = true)
	{
		VTOLPhysics vtolPhysics = aircraft as VTOLPhysics;
		if (vtolPhysics == null || !vtolPhysics.GearDownOrLowering)
		{
			StallSpeed.text = GetSpeedString(aircraft.StallSpeed);
			TakeoffSpeed.text = GetSpeedString(aircraft.TakeOffSpeed);
			LandingSpeed.text = GetSpeedString(aircraft.LandingSpeed);
			TakeoffDist.text = GetDistString(aircraft.InfoTakeoffDist, shortDist: false);
			LandingDist.text = GetDistString(aircraft.InfoLandingDist, shortDist: false);
			TWRatio.text = (aircraft.MaxThrustAcc * 0.1f).ToString("F2");
		}
		else
		{
			StallSpeed.text = "0  (VTOL)";
			TakeoffSpeed.text = "0  (VTOL)";
			LandingSpeed.text = "0  (VTOL)";
			TakeoffDist.text = "0  (VTOL)";
			LandingDist.text = "0  (VTOL)";
			TiltWingPhysics tiltWingPhysics = aircraft as TiltWingPhysics;
			float maxThrustAcc = ((!(tiltWingPhysics != null)) ? vtolPhysics.MaxThrustAcc : tiltWingPhysics.MaxThrustAccFull);
			TWRatio.text = $"{maxThrustAcc * 0.1f:F2}  (VTOL)";
		}
		LandingGearTitle.text = ((vtolPhysics == null) ? "LND.GEAR\n& FLAPS" : "LND.GEAR\n& WINGS");
	}

	/// <summary>
	/// The short form is one line with one decimal, so 12.34 m shows as 12.3. The long form puts
	/// metres and feet on separate lines with no decimals.
	/// </summary>
	private string GetDistString(float distM, bool shortDist = true)
	{
		float distFt = distM * Useful.MtoFT;
		if (shortDist)
		{
			return $"{distM:F1} {Useful.GetDistanceUnitString(close: true, Useful.UnitsStandard.Metric)}   {distFt:F1} {Useful.GetDistanceUnitString(close: true, Useful.UnitsStandard.Aviation)}";
		}
		return $"{distM:F0} {Useful.GetDistanceUnitString(close: true, Useful.UnitsStandard.Metric)}\n{distFt:F0} {Useful.GetDistanceUnitString(close: true, Useful.UnitsStandard.Aviation)}";
	}

	private string GetSpeedString(float speedMS)
	{
		float speedKmh = speedMS * Useful.MStoKMH;
		float speedKn = speedMS * Useful.MStoKN;
		float speedMph = speedMS * Useful.MStoMPH;
		return $"{speedKmh:F0} {Useful.GetSpeedUnitString(Useful.UnitsStandard.Metric)}\n{speedKn:F0} {Useful.GetSpeedUnitString(Useful.UnitsStandard.Aviation)}   {speedMph:F0} {Useful.GetSpeedUnitString(Useful.UnitsStandard.Imperial)}";
	}

	/// <summary>
	/// Does nothing without a selection or if the aircraft refuses the toggle. A VTOL gets thrust
	/// input (0, -1) when its gear goes down and (0, 0) otherwise, and its labels are refreshed
	/// because they depend on the gear. Other aircraft get flaps 1 with the gear down, else 0.
	/// </summary>
	private void OnLandingGear()
	{
		if (idxSelectedAircraft < 0)
		{
			return;
		}
		AircraftPhysics aircraft = Data[idxSelectedAircraft].Aircraft;
		if (!aircraft.ToggleLandingGear())
		{
			return;
		}
		bool gearDownOrLowering = aircraft.GearDownOrLowering;
		VTOLPhysics vtolPhysics = aircraft as VTOLPhysics;
		if (vtolPhysics != null)
		{
			vtolPhysics.ReceiveThrustAngleInput(new Vector2(0f, gearDownOrLowering ? (-1) : 0));
			SetVariableInfo(vtolPhysics, refreshLndGearLabel: false);
		}
		else
		{
			aircraft.ChangeFlapsState(gearDownOrLowering ? 1 : 0);
		}
		Useful.PlayClickButtonSound();
	}

	/// <summary>
	/// Ignored unless all counted doors agree. It then toggles each operation whose
	/// IdxTwinOperation is below its own index and whose Removable isn't 1.
	/// </summary>
	private void OnDoors()
	{
		Interior.DoorState doorsStates = GetDoorsStates();
		if (doorsStates == Interior.DoorState.Open || doorsStates == Interior.DoorState.Closed)
		{
			Interior aircraftInterior = Data[idxSelectedAircraft].AircraftInterior;
			Interior.DoorOperation[] doorsOperations = aircraftInterior.DoorsOperations;
			for (int i = 0; i < doorsOperations.Length; i++)
			{
				if (doorsOperations[i].IdxTwinOperation < i && doorsOperations[i].Removable != 1)
				{
					aircraftInterior.DoorOperationToggle(i);
				}
			}
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Toggles based on the button's current lit state; SelectAircraft turns it off again.
	/// </summary>
	private void OnInterior()
	{
		ButtonGeneric interiorButton = Buttons[IdxInteriorBttn];
		bool showInterior = !interiorButton.AreFrontSpritesEnabled();
		interiorButton.EnableDisableFrontSprites(showInterior);
		Data[idxSelectedAircraft].AircraftCamViews.ChangeNearObjects(showInterior);
		manager.Cams.EnableDisableNearCamera(showInterior);
		Useful.PlayClickButtonSound();
	}

	/// <summary>
	/// Steps to the next livery and wraps, so with 3 liveries and the current one at index 2,
	/// (2+1)%3 gives 0. A current material not in the list gives -1, so index 0 follows.
	/// </summary>
	private void OnLivery()
	{
		AircraftData aircraftData = Data[idxSelectedAircraft];
		MatIllumOcc aircraftMat = aircraftData.AircraftMat;
		string[] liveries = missionsMng.FindVehiclePrep(aircraftData.Name).Liveries;
		string crtLivery = aircraftMat.GetLiveryMaterial().name;
		int idxLivery = Array.FindIndex(liveries, (string s) => s == crtLivery);
		idxLivery = ++idxLivery % liveries.Length;
		aircraftMat.SetNewLiveryMaterial(liveries[idxLivery]);
		Buttons[IdxLiveryBttn].SetFrontTextValue(CommonMatManager.GetLiveryName(idxLivery, liveries.Length));
		Useful.PlayClickButtonSound();
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
