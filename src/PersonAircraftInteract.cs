/*
 * Adds aircraft-specific behaviour to the person interaction: seats and the flight panel, doors,
 * engines, flaps, tilt wings and the cargo hook. When an item is newly selected,
 * SpecificInteractionWithNewItem fills the game panel with labels and the names of callbacks in
 * this class. Each update, SpecificUpdateOfSelectedItem refreshes button sprites and the slider
 * from live aircraft state. Each callback first checks that the selected item still matches, then
 * acts on the AircraftPhysics cast made in Start.
 */
using UnityEngine;

public class PersonAircraftInteract : PersonMechanicalInteract
{
	/// <summary>
	/// Second cockpit volume. The camera counts as inside the cockpit if it is in either area.
	/// </summary>
	public Useful.Area CockpitArea2;

	#region PRIVATE FIELDS
	private AircraftPhysics aircraft;
	#endregion

	#region INIT
	protected override void Start()
	{
		base.Start();
		// Every later access assumes physSystem is an AircraftPhysics. The tilt-wing features cast
		// again because not every aircraft supports them.
		aircraft = physSystem as AircraftPhysics;
	}

	// Should get any events from panel
	protected override void SpecificUpdateOfSelectedItem()
	{
		// Runs for the selected item each update and changes only visuals and the slider, never
		// the aircraft.
		PersonInteraction.InteractiveItem itm = selectedItem;
		if (itm.ItemCateg == PersonInteraction.CategoryItem.Engine)
		{
			// Enables/Disables sprites (but not sound effect) for buttons
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[itm.Values[0]];
			bool hasFile = false;
			// The blade-pitch slider can be used only on a stopped engine. With interlinked props,
			// every engine must be stopped.
			if (engine.IsStopped)
			{
				hasFile = false;
				Slider.enabled = !aircraft.PropsInterlinked || aircraft.EnginesAllStopped;
			}
			else
			{
				// A running engine lights the button at or above idle RPM and flickers it below
				// idle. The slider is reset to zero and disabled once, while the engine runs.
				hasFile = !(engine.RPM < aircraft.EngineIdleRPM) || Useful.FlickerOn;
				if (Slider.enabled)
				{
					Slider.sliderValue = 0f;
					Slider.enabled = false;
				}
			}
			Buttons[0].EnableDisableFrontSprites(hasFile);
		}
		else if (itm.ItemType == PersonInteraction.TypeItem.CargoHookIn)
		{
			CargoHook cargoHook = aircraft.GetComponent<CargoHook>();
			if (cargoHook != null)
			{
				// Enables/Disables sprites (but not sound effect) for button
				bool hasFile = false;
				int extdState = cargoHook.RopeExtendedState;
				// Rope state 0 shows the button off, 2 shows it on, and any other value flickers
				// it.
				if (extdState == 0)
				{
					hasFile = false;
				}
				else if (extdState == 2)
				{
					hasFile = true;
				}
				else
				{
					hasFile = Useful.FlickerOn;
				}
				Buttons[0].EnableDisableFrontSprites(hasFile);
			}
		}
	}
	#endregion

	#region MAIN INTERACTIONS
	/// <summary>
	/// Returns false when this class offers nothing for the item, which covers seated use of
	/// non-seat items and wings on an aircraft without tilt support. In each call pair, the second
	/// string is the name of one of the event callbacks below.
	/// </summary>
	protected override bool SpecificInteractionWithNewItem()
	{
		PersonInteraction.InteractiveItem itm = selectedItem;
		int[] vals = itm.Values;
		int valsL = vals.Length;

		// Assign onscreen label and functionality to newly selected item
		bool inSeated = person.InSeatedMode;
		if (itm.ItemCateg == PersonInteraction.CategoryItem.Seat) // Seated action
		{
			crtSeatedLabel = (itm.ItemType == PersonInteraction.TypeItem.PassengerBed? StrInBedLabel: StrOnSeatLabel);
			// Only a piloting seat with at least one value gets the PILOT action.
			if (valsL > 0 && itm.IsPilotingSeat)
			{
				SetSeatInteraction(false, "PILOT", "OnSeatResumePiloting");
				Buttons[1].EnableDisableFrontSprites(false);
			}
			else
			{
				SetSeatInteraction(false);
			}
		}
		else if (itm.ItemType == PersonInteraction.TypeItem.FlightPanel) // Seated action
		{
			string msg1 = "PILOT", msg2 = "OnFlightPanelPiloting";
			int idBtn;
			// While seated, this action uses the second button, so idBtn is 1. Standing, it uses
			// the first.
			if (inSeated)
			{
				idBtn = 1;
				SetSeatInteraction(true, msg1, msg2);
			}
			else
			{
				idBtn = 0;
				gamePanel.SetInteraction(this, -1f, msg1, msg2);
			}
			Buttons[idBtn].EnableDisableFrontSprites(false);
		}
		else if (itm.ItemCateg == PersonInteraction.CategoryItem.Door)
		{
			if (valsL == 1)
			{
				Interior.DoorOperation del = Interior.DoorsOperations[vals[0]];
				// Removable picks the layout. 1 labels the main button EJECTED, 2 adds a second
				// eject button, and other values give a plain OPENED button.
				int cmnd = del.Removable;
				
				string msg1 = (cmnd == 1? "EJECTED": "OPENED"), msg2 = "OnDoorOpen";
				int idBtn;
				if (inSeated) 
				{
					idBtn = 1;
					if (cmnd < 2)
					{
						SetSeatInteraction(true, msg1, msg2);
					}
					else
					{
						SetSeatInteraction(true, msg1, msg2, "EJECTED", "OnDoorEject");
					}
				}
				else
				{
					idBtn = 0;
					if (cmnd < 2)
					{
						gamePanel.SetInteraction(this, -1f, msg1, msg2);
					}
					else
					{
						gamePanel.SetInteraction(this, -1f, msg1, msg2, "EJECTED", "OnDoorEject");
					}
				}
				del.AssignButton(Buttons[idBtn], 1);
				if (cmnd == 2) 
				{
					// The extra eject button is lit only once the door is already removed.
					Buttons[idBtn + 1].EnableDisableFrontSprites(del.CrtDoorState == Interior.DoorState.Removed);
				}
			}
			else
			{
				// Several door values give RAMP and FLAT buttons, and door i is bound to button i.
				gamePanel.SetInteraction(this, -1f, "RAMP", "OnDoorOpen", "FLAT", "OnDoorOpenAlt");
				for (int i = 0; i < valsL; i++)
				{
					Interior.DoorsOperations[vals[i]].AssignButton(Buttons[i], 1);
				}
			}
		}
		else if (!inSeated) // No seated actions
		{
			if (itm.ItemCateg == PersonInteraction.CategoryItem.Engine)
			{
				float bladesAng = aircraft.Engines[vals[0]].BladesAngle;
				// The slider starts at the blade angle divided by BladeAngleReverse. OnBladesAngle
				// multiplies back by the same value.
				gamePanel.SetInteraction(this, bladesAng / aircraft.BladeAngleReverse, "STARTED", "OnStartEngine", "BLADES PITCH", "OnBladesAngle");
			}
			else if (itm.ItemCateg == PersonInteraction.CategoryItem.Flaps)
			{
				// The slider position is the flaps index as a fraction of the full-flaps index.
				gamePanel.SetInteraction(this, (float)aircraft.FlapsIndex / (float)aircraft.IdxFlapsFull, "FLAPS POSITION", "OnFlapsPosition");
			}
			else if (itm.ItemType == PersonInteraction.TypeItem.Wings)
			{
				TiltWingPhysics tilt = aircraft as TiltWingPhysics;
				if (tilt != null)
				{
					gamePanel.SetInteraction(this, tilt.NormalizedTgtThrustAng, "WINGS ANGLE", "OnWingsTilt");
				}
				else
				{
					return false;
				}
			}
			else if (itm.ItemType == PersonInteraction.TypeItem.CargoHookIn)
			{
				gamePanel.SetInteraction(this, -1f, "ACTIVE", "OnCargoHook");
			}
		}
		else
		{
			return false;
		}
		return true;
	}
	#endregion

	#region SPECIFIC CHECK INSIDE AREA
	protected override bool CheckInsideCockpitArea(Vector3 camPos)
	{
		return CockpitArea.CheckInside(camPos) || CockpitArea2.CheckInside(camPos);
	}
	#endregion

	#region EVENT CB
	private void OnSeatResumePiloting()
	{
		// A first value of 1 selects the captain pivot. Any other value selects the copilot pivot.
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Seat, 0)) // To Pivot: Cockpit_Captain/Copilot
		{
			CamPivot.Flavour newFlavour = (selectedItem.Values[0] != 1? CamPivot.Flavour.Cockpit_Copilot: CamPivot.Flavour.Cockpit_Captain);
			StartCoroutine(gamePanel.ChangeModeByPhysSystem(aircraft, newFlavour));
			Useful.PlayClickButtonSound();
		}
	}
	
	private void OnFlightPanelPiloting()
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Other, -1)) // To Pivot: Cockpit_Captain, Cockpit_Copilot, Cockpit_Center
		{
			// Stays Invalid when not seated, or when the seat holding the camera pivot's parent is
			// not a captain, copilot or jump seat.
			CamPivot.Flavour newFlavour = CamPivot.Flavour.Invalid;
			if (person.InSeatedMode)
			{
				Transform seatTrans = person.CamPivotTransform.parent;
				PersonInteraction.InteractiveItem seatItm = System.Array.Find(Items, (PersonInteraction.InteractiveItem itm) => itm.Container == seatTrans);
				if (seatItm != null)
				{
					if (seatItm.ItemType == PersonInteraction.TypeItem.CaptainSeat)
					{
						newFlavour = CamPivot.Flavour.Cockpit_Captain;
					}
					else if (seatItm.ItemType == PersonInteraction.TypeItem.CopilotSeat)
					{
						newFlavour = CamPivot.Flavour.Cockpit_Copilot;
					}
					else if (seatItm.ItemType == PersonInteraction.TypeItem.JumpSeat)
					{
						newFlavour = CamPivot.Flavour.Cockpit_Center;
					}
				}
			}
			StartCoroutine(gamePanel.ChangeModeByPhysSystem(aircraft, newFlavour));
			Useful.PlayClickButtonSound();
		}
	}

	private void OnDoorEject()
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Door, 0))
		{
			Interior.DoorOperation del = Interior.DoorsOperations[selectedItem.Values[0]];
			if (del.RemoveEject(true, false))
			{
				Buttons[1].EnableDisableFrontSprites(true);
				Useful.PlayClickButtonSound();
			}
		}
	}

	private void OnStartEngine()
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Engine, 0) && aircraft.ToggleEngineState(selectedItem.Values[0], true))
		{
			Useful.PlayClickButtonSound();
		}
	}

	private void OnBladesAngle(float sliderVal)
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Engine, 0))
		{
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[selectedItem.Values[0]];
			if (!aircraft.PropsInterlinked)
			{
				if (engine.IsStopped)
				{
					engine.ChangeBladesAngle(sliderVal * aircraft.BladeAngleReverse, 1f);
				}
			}
			else if (aircraft.EnginesAllStopped)
			{
				engine.ChangeBladesAngle(sliderVal * aircraft.BladeAngleReverse, 1f);
			}
		}
	}

	private void OnFlapsPosition(float sliderVal)
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Flaps, -1))
		{
			aircraft.ChangeFlapsState(sliderVal, true);
			// A zero slider value also sends the boolean flaps-off command after the positional
			// one.
			if (sliderVal == 0f)
			{
				aircraft.ChangeFlapsState(false, true);
			}
		}
	}

	private void OnWingsTilt(float sliderVal)
	{
		if (ValidateSelectedItemByType(PersonInteraction.TypeItem.Wings))
		{
			TiltWingPhysics tilt = aircraft as TiltWingPhysics;
			if (tilt != null)
			{
				// The slider value is negated and passed as the vertical thrust-angle input.
				tilt.ReceiveThrustAngleInput(new Vector2(0f, -sliderVal));
			}
		}
	}

	private void OnCargoHook()
	{
		if (ValidateSelectedItemByType(PersonInteraction.TypeItem.CargoHookIn))
		{
			CargoHook hook = aircraft.GetComponent<CargoHook>();
			if (hook != null && hook.ExtendRetractHook())
			{
				Useful.PlayClickButtonSound();
			}
		}
	}
	#endregion
}
