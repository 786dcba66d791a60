using UnityEngine;

/// <summary>
/// Search-camera version of the autopilot module: LinkTo ties it to an AimController and its
/// AircraftAIInput. UpdateUI recomputes the autopilot path when a countdown ends, keeps the speed
/// light in sync, and disables the autopilot lights once when the aircraft stops being airborne.
/// Buttons set the autopilot heading to the aim direction and switch between aiming at a point and
/// holding a direction.
/// </summary>
public class ModuleAimUI : ModuleAutoPilotUI {

	[Space(5)]
	public AxJoystick ZoomCamJoystick;
	[Space(5)]
	public UILabel AimModeLabel;

	protected AimController aimCtrl;
	protected AimController.AimType aimMode = AimController.AimType.MaintainPoint;

	public override void LinkTo(MonoBehaviour mechanism, bool missionOver) {
		GameObject receiver = null;
		aimCtrl = (mechanism != null) ? (mechanism as AimController) : null;		// currently we assume that if a weapons module is attached to an aircraft, so is an aircraft module

		if(aimCtrl != null) {
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftSearchCam, true);
			receiver = aimCtrl.gameObject;
			aimCtrl.SetCurrentAimMode(CamPivot.Grouping.AirSearchCam, gamePanel.MarkDisplay);
			// Called with null to refresh the label only. aimMode is not reset between links, so a
			// new controller inherits the last chosen mode.
			OnChangeAimMode(null);		// set default aim mode
			gamePanel.ResetCamViewsAfterSpecialCameraSet(receiver);
			
			aircraftAI = aimCtrl.GetComponent<AircraftAIInput>();
			ZoomCamJoystick.CalculateAndSetThumbPos(0f, aimCtrl.NextZoomLevel, false);
			LinkOperations();
		} else {
			aircraftAI = null;
			// Without an AimController the AI link is cleared and autopilot operations are
			// unlinked; the joystick receiver also becomes null.
			UnlinkOperations();
		}
		
		ZoomCamJoystick.eventReceiver = receiver;
	}

	#region UI support
	public override void UpdateUI() {
		if(IsInactive) { return; }
		
		if(aircraftPhys.IsAirborne) {
			apUsable = true;
			// When the countdown reaches 0, an importance of 1 or less recomputes the whole path,
			// while a higher value only refreshes the path altitude. The importance is then reset.
			if(refreshParametricPathTimer > 0f) {
				refreshParametricPathTimer -= Time.deltaTime;
				if(refreshParametricPathTimer <= RefreshParametricPathTime && refreshParametricPathTimer <= 0f) {
					if(refreshImportance <= 1) { aircraftAI.SetParametricPath(); }
					else { aircraftAI.RefreshPathAltitude(); }
					refreshImportance = 0;
				}
			}
			
			if(aircraftAI.APSpeedActiveInUI != SpeedLightOn.enabled) { ShowSpeedActiveStatus(!SpeedLightOn.enabled); }	// keep the speed light in sync when AP speed is changed elsewhere
		} else {
			// apUsable makes this run only once per landing: the timer is cleared and every light
			// is turned off.
			if(apUsable) {
				apUsable = false;
				refreshParametricPathTimer = 0f;
				ShowActiveStatus(false, false, false);
			}
		}
		
		if(!Useful.UseTouchControls) {
			ZoomCamJoystick.CalculateAndSetThumbPos(0f, aimCtrl.NextZoomLevel, false);
		}
	}
	#endregion

	#region button callbacks
	/// <summary>
	/// Only speed, altitude, heading and loiter lights exist here; the hover, route and land flags
	/// are ignored.
	/// </summary>
	protected override void ShowActiveStatus(bool speed, bool alt, bool heading, bool loiter = false, bool hover = false, bool route = false, bool land = false) {
		ShowSpeedActiveStatus(speed);
		ShowAltitudeActiveStatus(alt);
		ShowHeadingActiveStatus(heading);
		ShowLoiterActiveStatus(loiter);
	}

	// since AP's don't have air search cams
	private void OnAPHeadingToAimDir() {
		if(apUsable) {
			// The new heading is taken from the aim point's forward vector. The path is rebuilt
			// immediately and the pending refresh is cancelled.
			RefreshHeading(Useful.GetVectorHeading(aimCtrl.AimPoint.transform.forward));
			aircraftAI.SetParametricPath();
			refreshParametricPathTimer = 0f;
			ShowActiveStatus(true, true, true);
			Useful.PlayClickButtonSound();
		} else {
			WarnNotUsable();
		}
	}

	private void OnChangeAimMode(GameObject sender) {
		// A button press toggles between the two modes and plays a click; a null sender keeps the
		// mode and only updates the label.
		if(sender != null) {		// null when called from code to only refresh the label
			if(aimMode == AimController.AimType.MaintainPoint) {
				aimMode = AimController.AimType.MaintainDirection;
				AimModeLabel.text = "AIM DIR.";
			} else {
				aimMode = AimController.AimType.MaintainPoint;
				AimModeLabel.text = "AIM POINT";
			}
			Useful.PlayClickButtonSound();
		} else {
			if(aimMode == AimController.AimType.MaintainPoint) {
				AimModeLabel.text = "AIM POINT";
			} else {
				AimModeLabel.text = "AIM DIR.";
			}
		}
		// Runs on every path, so the controller always receives the current mode.
		aimCtrl.AimMode = aimMode;
	}
	#endregion
}
