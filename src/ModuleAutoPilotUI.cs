/*
 * Drives the auto-pilot panel for an aircraft. Linking to an AircraftAIInput shows the UI
 * containers, moves the speed, altitude, stabilize and loiter widgets under their pivots, and
 * turns auto-pilot on. Drag handlers turn pointer movement into whole increments through Drag,
 * then RefreshSpeed, RefreshAltitude and RefreshHeading write the new targets to the AI and to the
 * labels. Altitude and heading edits arm a 0.8 s timer that UpdateUI counts down, so a burst of
 * drags ends in one path rebuild. Every control is gated on apUsable, which UpdateUI keeps in step
 * with whether the aircraft is airborne.
 */
using UnityEngine;

/// <summary>
/// This type provides a specialized UI module linked to Auto-Pilot hook-up.
/// Unlike the base type, objects of this type are not Unity-serialized.
/// </summary>
public class ModuleAutoPilotUI: ModuleGameUI
{
	/*
	 * Fields
	 */

	/// <summary>
	/// Speed increments for adjustment buttons, in KM/H (and MPH, see Speed Module Scale)
	/// </summary>
	public float SpeedIncrementKMH = 10f;

	/// <summary>
	/// Speed increments for adjustment buttons, in m/s (and knots, see Speed Module Scale)
	/// </summary>
	public float SpeedIncrementOther = 5f;

	/// <summary>
	/// Speed update distance threshold
	/// </summary>
	public float SpeedDragDelta = 0.01f;

	/// <summary>
	/// Altitude increments for adjustment buttons, in meters (and feet, see Altitude Module Scale)
	/// </summary>
	public float AltIncrementM = 100;

	/// <summary>
	/// Speed increments for adjustment buttons, in feet (and meters, see Altitude Module Scale)
	/// </summary>
	public float AltIncrementFT = 300;

	/// <summary>
	/// Altitude update distance threshold
	/// </summary>
	public float AltDragDelta = 0.01f;

	/// <summary>
	/// Minimum Altitude
	/// </summary>
	public float MinAltitudeAllowed = 100f;

	/// <summary>
	/// Heading angle increments for adjustment buttons, in degrees
	/// </summary>
	public float HeadingIncrement = 5f;

	/// <summary>
	/// Heading update distance threshold
	/// </summary>
	public float HeadingDragDelta = 0.005f;

	/// <summary>
	/// Interface text color for active modules
	/// </summary>
	[Space(5f)]
	public Color ActiveColor;

	/// <summary>
	/// Interface text color for inactive modules
	/// </summary>
	public Color InactiveColor;

	[Space(5f)]
	public Transform SpeedModule;

	public Transform SpeedModulePivot;

	public UILabel SpeedValLabel;

	public UILabel SpeedUnitLabel;

	public UISprite SpeedLightOn;

	[Space(5f)]
	public Transform AltModule;

	public Transform AltModulePivot;

	public UILabel AltValLabel;

	public UILabel AltUnitLabel;

	public UISprite AltLightOn;

	[Space(5f)]
	public UILabel HeadingNumericLabel;

	public UILabel HeadingCardinalLabel;

	public UISprite HeadingLightOn;

	[Space(5f)]
	public Transform StabilizeButton;

	public Transform StabilizeButtonPivot;

	[Space(5f)]
	public Transform LoiterButton;

	public Transform LoiterButtonPivot;

	public UISprite LoiterLightOn;

	[Space(5f)]
	public Transform HoverButton;

	public UISprite HoverLightOn;

	[Space(5f)]
	public UISprite FollowRouteLightOn;

	public UISprite LandNearLightOn;

	protected AircraftAIInput aircraftAI;

	protected AircraftPhysics aircraftPhys;

	protected VTOLAIInput vtolAI;

	protected bool apUsable;

	/// <summary>
	/// Drag distance that has not yet become a whole increment; the remainder carries over between
	/// drag events.
	/// </summary>
	private float speedCrtDragDelta;

	private float altCrtDragDelta;

	private float headingCrtDragDelta;

	/// <summary>
	/// Unrounded speed target in base units, so truncating the displayed value does not lose the
	/// fractional part across repeated drags.
	/// </summary>
	private float speedFloating;

	private float altFloating;

	protected const float RefreshParametricPathTime = 0.8f;

	protected float refreshParametricPathTimer;

	/// <summary>
	/// 0 means no rebuild is pending, 1 means a heading change (full SetParametricPath) and 2 means
	/// altitude only (RefreshPathAltitude); altitude sets 2 only from 0, so a pending heading
	/// rebuild is never downgraded.
	/// </summary>
	protected int refreshImportance;

	/*
	 * Inactive property
	 */

	protected bool IsInactive
	{
		get
		{
			// With no linked AI, every handler returns at once.
			return aircraftAI == null;
		}
	}

	/*
	 * Methods - overrides and implementations
	 */

	public override void EnableDisableInput(bool enable, bool inMainMenu)
	{
		if(enable && (inMainMenu==false))
			if(aircraftAI != null)
			{
				// Resyncs the displays from the AI's current targets; the altitude offset is
				// subtracted because RefreshAltitude adds it back when it writes to the AI.
				RefreshSpeed(0, aircraftAI.APSpeed);
				RefreshAltitude(0, aircraftAI.APAltitude - aircraftAI.APOffsetAltitude, true);
			}
	}

	public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
	{
		// The `as` cast yields null for non-aircraft mechanisms, which leads to UnlinkOperations.
		aircraftAI = (mechanism == null) ? null : (mechanism as AircraftAIInput);

		if(aircraftAI != null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot);
			LinkOperations();
		}
		else
			UnlinkOperations();
	}

	/// <summary>
	/// Requires aircraftAI to be non-null; LinkTo calls it only in that case.
	/// </summary>
	protected void LinkOperations()
	{
		foreach(GameObject c in UIContainers)
			c.SetActive(true);

		SpeedModule.parent = SpeedModulePivot;
		SpeedModule.localPosition = Vector3.zero;
		AltModule.parent = AltModulePivot;
		AltModule.localPosition = Vector3.zero;
		StabilizeButton.parent = StabilizeButtonPivot;
		StabilizeButton.localPosition = Vector3.zero;
		LoiterButton.parent = LoiterButtonPivot;
		LoiterButton.localPosition = Vector3.zero;

		aircraftPhys = aircraftAI.Aircraft;
		// Seeds apUsable from the current airborne state; UpdateUI then reacts to later changes.
		apUsable = aircraftPhys.IsAirborne;
		vtolAI = aircraftAI as VTOLAIInput;
		HoverButton.gameObject.SetActive(vtolAI != null);

		// Ensure that AP is active on link
		if(aircraftAI.AutoPilotMode == false)
		{
			// Switching auto-pilot on and stabilizing with a null sender seeds the altitude, speed
			// and heading targets from the actual flight state.
			aircraftAI.AutoPilotMode = true;
			OnAPStabilize(null);
		}
		else if(FollowRouteLightOn != null)
		{
			// Just refresh relevant light states
			ShowFollowRouteActiveStatus(false);
			// Both path lights are cleared first, then at most one is lit again according to the
			// AI's current path type.
			ShowLandNearActiveStatus(false);

			if(aircraftAI.IsCheckpointPath)
				ShowFollowRouteActiveStatus(true);
			else if(aircraftAI.IsLandingPath)
				ShowLandNearActiveStatus(true);
		}
	}

	protected void UnlinkOperations()
	{
		aircraftPhys = null;

		foreach(GameObject c in UIContainers)
			c.SetActive(false);
	}

	public override void UpdateUI()
	{
		if(IsInactive)
			return;

		if(aircraftPhys.IsAirborne)
		{
			// On becoming airborne, the aircraft is stabilized around its current state.
			if(!apUsable)
			{
				apUsable = true;
				OnAPStabilize(null);
			}

			// Refresh curve for AP params
			if(refreshParametricPathTimer > 0)
			{
				refreshParametricPathTimer -= Time.deltaTime;
				// Fires once, when the countdown crosses zero. Each drag resets the timer to 0.8
				// s, so the rebuild runs 0.8 s after the last drag.
				if(refreshParametricPathTimer <= ModuleAutoPilotUI.RefreshParametricPathTime &&
				   refreshParametricPathTimer <= 0)
				{
					if(refreshImportance <= 1)
						aircraftAI.SetParametricPath();
					else
						aircraftAI.RefreshPathAltitude();

					refreshImportance = 0;
				}
			}
			else if(aircraftAI.IsLandingPath && AltLightOn.enabled)
				ShowAltitudeActiveStatus(false);

			// Keeps the speed light in step with the AI's flag, which can change outside this
			// panel.
			if(aircraftAI.APSpeedActiveInUI != SpeedLightOn.enabled)
				ShowSpeedActiveStatus(!SpeedLightOn.enabled);

			// While the heading light is off, the heading target follows the actual heading, so it
			// is current when heading hold is switched on again.
			if(!HeadingLightOn.enabled) // Else refresh values
				RefreshHeading(aircraftPhys.Heading);
		}
		else if(apUsable)
		{
			// Landing drops any pending rebuild and dims all lights.
			apUsable = false;
			refreshParametricPathTimer = 0;

			ShowActiveStatus(false, false, false);
		}
	} // UpdateUI()

	/*
	 * Methods - light on
	 */

	protected virtual void ShowActiveStatus(bool speed, bool alt, bool heading, bool loiter=false, bool hover=false,
											bool route=false, bool land=false)
	{
		ShowSpeedActiveStatus(speed);
		ShowAltitudeActiveStatus(alt);
		ShowHeadingActiveStatus(heading);
		ShowLoiterActiveStatus(loiter);
		ShowHoverActiveStatus(hover);
		ShowFollowRouteActiveStatus(route);
		ShowLandNearActiveStatus(land);
	}

	protected void ShowSpeedActiveStatus(bool active)
	{
		Color color = active ? ActiveColor : InactiveColor;
		SpeedValLabel.color = color;
		SpeedUnitLabel.color = color;
		SpeedLightOn.enabled = active;
	}

	protected void ShowAltitudeActiveStatus(bool active)
	{
		Color color = active ? ActiveColor : InactiveColor;
		AltValLabel.color = color;
		AltUnitLabel.color = color;
		AltLightOn.enabled = active;
	}

	protected void ShowHeadingActiveStatus(bool active)
	{
		Color color = active ? ActiveColor : InactiveColor;
		HeadingNumericLabel.color = color;
		HeadingCardinalLabel.color = color;
		HeadingLightOn.enabled = active;
	}

	protected void ShowLoiterActiveStatus(bool active)
	{
		LoiterLightOn.enabled = active;
	}

	protected void ShowHoverActiveStatus(bool active)
	{
		HoverLightOn.enabled = active;
	}

	private void ShowFollowRouteActiveStatus(bool active)
	{
		FollowRouteLightOn.enabled = active;
	}

	private void ShowLandNearActiveStatus(bool active)
	{
		LandNearLightOn.enabled = active;
	}

	/*
	 * Methods - buttons, all starting with OnAP
	 */

	private void RefreshSpeed(int numIncrements, float resetToSpeed=-1f)
	{
		float speedVal;
		float velocityScale = Useful.GetSpeedConversion();
		// Unit standard 0 uses the km/h increments; any other value uses SpeedIncrementOther.
		float increment = (int)Useful.UnitsMeasureStandard==0 ? SpeedIncrementKMH : SpeedIncrementOther;

		if(resetToSpeed < 0f)
		{
			// With a scale of 3.6, speedFloating 50 and two increments of 10, the result is 180 +
			// 20 = 200, clamped between the full-lift and max speeds. speedFloating stores
			// 200/3.6, and the display and AI get the value truncated to a multiple of 10.
			speedVal = Mathf.Clamp(speedFloating*velocityScale + numIncrements*increment,
								   aircraftPhys.FullLiftSpeed*velocityScale,
								   aircraftPhys.MaxSpeed*velocityScale);
			speedFloating = speedVal / velocityScale;
			speedVal = (int)(speedVal/increment) * increment;
		}
		else
		{
			// The reset value is in base units: it is clamped first, then converted and truncated,
			// and speedFloating takes the truncated value.
			speedVal = Mathf.Clamp(resetToSpeed, aircraftPhys.FullLiftSpeed, aircraftPhys.MaxSpeed);
			speedVal = (int)(speedVal*velocityScale/increment) * increment;
			speedFloating = speedVal / velocityScale;
		}

		// Refresh AP component
		aircraftAI.APSpeed = speedVal / velocityScale;

		// Refresh UI
		SpeedValLabel.text = speedVal.ToString("F0");
		SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
	}

	private void RefreshAltitude(int numIncrements, float resetToAlt=-1f, bool changeAIParam=true)
	{
		float altVal;
		float altitudeScale = Useful.GetAltitudeConversion();
		float increment = (int)Useful.UnitsMeasureStandard==0 ? AltIncrementM : AltIncrementFT;

		// The AI's altitude includes this offset, while altFloating and the label do not.
		float aiAltOffset = aircraftAI.APOffsetAltitude;

		if(resetToAlt < 0f)
		{
			altVal = Mathf.Clamp(altFloating*altitudeScale + numIncrements*increment,
								 MinAltitudeAllowed*altitudeScale,
								 aircraftPhys.MaxAltitude*altitudeScale);
			// altFloating holds the value without the offset, so the offset does not accumulate
			// into later drag results.
			altFloating = altVal / altitudeScale;
			altVal = (int)(altVal/increment) * increment;
		}
		else
		{
			// resetToAlt excludes the offset and is clamped between MinAltitudeAllowed and the
			// aircraft's max altitude.
			altVal = Mathf.Clamp(resetToAlt, MinAltitudeAllowed, aircraftPhys.MaxAltitude);
			altVal = (int)(altVal*altitudeScale/increment) * increment;
			altFloating = altVal / altitudeScale;
		}

		// Refresh AP component
		if(changeAIParam)
			aircraftAI.APAltitude = altVal / altitudeScale + aiAltOffset;

		// Refresh UI
		AltValLabel.text = altVal.ToString("F0");
		AltUnitLabel.text = Useful.GetAltitudeUnitString();
	}

	/// <summary>
	/// The AI receives the unrounded heading, but the label shows it truncated to a multiple of
	/// HeadingIncrement: 97.3 with an increment of 5 shows "95".
	/// </summary>
	protected void RefreshHeading(float newHeading)
	{
		// Refresh AP component
		aircraftAI.APHeading = newHeading;

		// Refresh UI
		HeadingNumericLabel.text = ( (int)(newHeading / HeadingIncrement) * HeadingIncrement ).ToString("F0");
		HeadingCardinalLabel.text = Useful.HeadingString(newHeading);
	}

	private void OnAPSpeed(AxSimpleDrag.DragData dragData)
	{
		if(IsInactive)
			return;

		if(apUsable)
		{
			// Speed changes update the path immediately, with no timer. On a VTOL, any speed drag
			// also clears the hover light.
			RefreshSpeed(Drag(dragData, SpeedDragDelta, ref speedCrtDragDelta), -1f);
			aircraftAI.RefreshPathSpeed();

			if(vtolAI != null)
				ShowHoverActiveStatus(false);
		}
		else
			WarnNotUsable();
	}

	private void OnAPAltitude(AxSimpleDrag.DragData dragData)
	{
		if(IsInactive)
			return;

		if(apUsable)
		{
			RefreshAltitude(Drag(dragData, AltDragDelta, ref altCrtDragDelta), -1f);

			// Altitude edits defer the path rebuild through the timer that UpdateUI counts down.
			refreshParametricPathTimer = ModuleAutoPilotUI.RefreshParametricPathTime;
			if(refreshImportance == 0)
				refreshImportance = 2;

			bool loiter = aircraftAI.IsLoiterPath;
			bool hover = (vtolAI == null) ? false : vtolAI.IsInHoverFlightMode;
			bool route = aircraftAI.IsCheckpointPath;
			// The heading light stays off while loitering or following a route, since those paths
			// own the heading.
			ShowActiveStatus(true, true, !loiter && !route, loiter, hover, route);
		}
		else
			WarnNotUsable();
	}

	private void OnAPHeading(AxSimpleDrag.DragData dragData)
	{
		if(IsInactive)
			return;

		if(apUsable)
		{
			// Heading uses horizontal drag, and ClampAngle wraps the sum.
			int numIncrements = Drag(dragData, HeadingDragDelta, ref headingCrtDragDelta, false);
			RefreshHeading( Useful.ClampAngle(aircraftAI.APHeading + numIncrements*HeadingIncrement) );

			refreshParametricPathTimer = ModuleAutoPilotUI.RefreshParametricPathTime;
			refreshImportance = 1;

			bool hover = (vtolAI == null) ? false : vtolAI.IsInHoverFlightMode;
			ShowActiveStatus(true, true, true, hover:hover);
		}
		else
			WarnNotUsable();
	}

	/// <summary>
	/// With dragDelta 0.01, crtDelta 0.004 and DeltaY 0.023, the sum 0.027 gives 2 increments and
	/// keeps a remainder of 0.007. Negative deltas truncate toward zero and keep a negative
	/// remainder. EndedBrief clears the accumulator; other flags return 0 and leave it unchanged.
	/// </summary>
	private int Drag(AxSimpleDrag.DragData dragData, float dragDelta, ref float crtDelta, bool vertical=true)
	{
		int numIncrements = 0;

		if(dragData.Flag == AxSimpleDrag.DragFlag.Normal)
		{
			crtDelta += vertical ? dragData.DeltaY : dragData.DeltaX;
			numIncrements = (int)(crtDelta / dragDelta);
			if(numIncrements != 0)
			{
				crtDelta -= (numIncrements * dragDelta);
			}
		}
		else if(dragData.Flag == AxSimpleDrag.DragFlag.EndedBrief)
			crtDelta = 0;

		return numIncrements;
	}

	private void OnAPStabilize(GameObject sender)
	{
		if(IsInactive)
			return;

		if(apUsable)
		{
			// Projects 2.5 s of vertical velocity, never below the minimum: at altitude 1000 with
			// vy -20, the target is 950.
			float newAlt = Mathf.Max(MinAltitudeAllowed,
									 aircraftPhys.Altitude + aircraftPhys.Velocity.y * 2.5f);
			if(sender != null)	// Someone pressed the button
			{
				// RefreshAltitude writes the target to the AI with the offset added, while speed
				// keeps the current AP target.
				RefreshAltitude(0, newAlt);
				RefreshSpeed(0, aircraftAI.APSpeed);
				Useful.PlayClickButtonSound();
			}
			else
			{
				// The automatic path writes the raw altitude without the offset and refreshes only
				// the display, and it takes speed from the actual forward speed.
				aircraftAI.APAltitude = newAlt;
				RefreshAltitude(0, newAlt, false);
				RefreshSpeed(0, aircraftPhys.ForwardSpeed);
			}

			RefreshHeading(aircraftPhys.Heading);
			// The path is rebuilt now, and clearing the timer cancels any deferred rebuild.
			aircraftAI.SetParametricPath();
			refreshParametricPathTimer = 0;

			bool hover = (vtolAI == null) ? false : vtolAI.IsInHoverFlightMode;
			ShowActiveStatus(true, true, true, hover:hover);
		}
		else
		{
			ShowActiveStatus(false, false, false);
			WarnNotUsable();
		}
	}

	private void OnAPToggleLoiter()
	{
		if(IsInactive)	// Missile
			return;

		if(apUsable)
		{
			if(!aircraftAI.IsLoiterPath)
			{
				aircraftAI.SetLoiterPath(true);
				// Clearing the timer stops a pending rebuild from replacing the loiter path.
				refreshParametricPathTimer = 0;
				ShowActiveStatus(true, true, false, true);
				Useful.PlayClickButtonSound();
			}
			else
			{
				// Turning loiter off falls back to stabilize.
				OnAPStabilize(null);
				Useful.PlayClickButtonSound();
			}
		}
		else
			WarnNotUsable();
	}

	private void OnAPToggleHover()
	{
		if(IsInactive)	// VTOL
			return;

		if(apUsable)
		{
			if(!vtolAI.IsInHoverFlightMode)
			{
				vtolAI.IsInHoverFlightMode = true;
				// In hover the speed light goes off, while altitude and heading stay lit.
				ShowActiveStatus(false, true, true, hover:true);
				Useful.PlayClickButtonSound();
			}
			else
			{
				vtolAI.IsInHoverFlightMode = false;
				ShowHoverActiveStatus(false);
				Useful.PlayClickButtonSound();
			}
		}
		else
			WarnNotUsable();
	}

	private void OnAPSetRoute()
	{
		if(IsInactive)
			return;

		// Pausing for route setup is not gated on apUsable.
		Useful.UseUIManager.OnPause();
		Useful.PlayClickButtonSound();
	}

	private void OnAPFollowRoute()
	{
		if(IsInactive)
			return;

		if(apUsable)
		{
			if(!aircraftAI.IsCheckpointPath)
			{
				Checkpoint firstCheckpoint = gamePanel.Mission.FirstCrtCheckpoint;
				// With no current checkpoint, the press does nothing, not even a click sound.
				if(firstCheckpoint != null)
				{
					aircraftAI.SetCheckpointPath(firstCheckpoint);
					refreshParametricPathTimer = 0;
					ShowActiveStatus(true, true, false, route:true);
					Useful.PlayClickButtonSound();
				}
			}
			else
			{
				OnAPStabilize(null);
				Useful.PlayClickButtonSound();
			}
		}
		else
			WarnNotUsable();
	}

	private void OnAPLandNear()
	{
		if(IsInactive)	// Missile
			return;

		if(apUsable)
		{
			aircraftAI.SetNearestLandingPath();
			refreshParametricPathTimer = 0;
			// Altitude and heading lights go off during landing; UpdateUI also turns the altitude
			// light off while a landing path runs with no rebuild pending.
			ShowActiveStatus(true, false, false, land: true);
			Useful.PlayClickButtonSound();
		}
		else
			WarnNotUsable();
	}

	protected void WarnNotUsable()
	{
		// The same warning type is used for every press while not airborne.
		gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.AutoPilotNotOnGround);
	}
} // ModuleAutoPilotUI
