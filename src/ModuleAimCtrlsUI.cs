using UnityEngine;

/// <summary>
/// Links the aircraft weapons UI to an AimController: it sets the aim camera mode and points the
/// fire, line and orbit buttons and the zoom joystick at the controller. Each frame it updates ammo
/// counts and orbit lights for a gunship, and moves the zoom thumb to the controller's zoom level
/// when touch controls are off. A toggle switches between the aim panel and the autopilot panel.
/// </summary>
public class ModuleAimCtrlsUI : ModuleGameUI {

	[Space(8)]
	public UISprite AimCtrlsLight;
	public UISprite APCtrlsLight;
	public GameObject AimCtrlsContainer;
	public GameObject APCtrlsContainer;
	public AxJoystick ZoomCamJoystick;
	public UIButtonMessage[] FireButtons;
	public UILabel[] AmmoLabels;
	public UIButtonMessage SetLinearButton;
	public UIButtonMessage SetOrbitButton;
	public UISprite InLineLight;
	public UISprite InOrbitLight;

	protected AimController aimCtrl;
	public AimController AimCtrl { get { return aimCtrl; } }

	#region 1-time init
	public override void OneTimeInit(PanelGame gamePanel) {
		base.OneTimeInit(gamePanel);
		
		// panning
		ZoomCamJoystick.SetAlpha(PanelGame.DisabledAlpha);
	}
	#endregion

	public override void AfterLinkToMission() {
		SwitchAimCtrls(false);		// default
	}

	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false) {
		GameObject receiver = null;
		// Any other mechanism type, or null, unlinks the module: containers are hidden and every
		// button target is set to null.
		aimCtrl = (mechanism != null) ? (mechanism as AimController) : null;

		if(aimCtrl != null) {
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAimWeapons, true);
			receiver = aimCtrl.gameObject;
			foreach(GameObject go in UIContainers) { go.SetActive(true); }
			// Gunships get their own aim grouping; every other AimController uses the aircraft
			// one.
			aimCtrl.SetCurrentAimMode((aimCtrl is GunshipFireCtrl)? CamPivot.Grouping.GunshipAim : CamPivot.Grouping.AircraftAim, gamePanel.MarkDisplay);
			ZoomCamJoystick.CalculateAndSetThumbPos(0f, aimCtrl.NextZoomLevel, false);
			gamePanel.ResetCamViewsAfterSpecialCameraSet(receiver);
		} else {
			foreach(GameObject go in UIContainers) { go.SetActive(false); }
		}

		if(Useful.UseTouchControls) {
			// The joystick sends events only when touch controls are on; otherwise UpdateUI
			// positions it from the zoom level.
			ZoomCamJoystick.eventReceiver = receiver;
		}

		foreach(UIButtonMessage b in FireButtons) { b.target = receiver; }
		SetLinearButton.target = receiver;
		SetOrbitButton.target = receiver;
	}

	#region UI support
	public override void UpdateUI() {
		if(aimCtrl == null) { return; }

		GunshipFireCtrl gunshipCtrl = aimCtrl as GunshipFireCtrl;
		if(gunshipCtrl != null) {
			// AmmoLabels must hold at least as many labels as the gunship has weapon entries.
			for(int i = 0, count = gunshipCtrl.WeaponsData.Count; i < count; i++) {
				AmmoLabels[i].text = gunshipCtrl.WeaponsData[i].Gun.AmmoCount.ToString();
			}
			if(gunshipCtrl.IsInOrbit) {
				// The orbit light blinks with the shared flicker state while in orbit; in line
				// flight the line light is shown steadily.
				InOrbitLight.enabled = Useful.FlickerOn;
				InLineLight.enabled = false;
			} else {
				InOrbitLight.enabled = false;
				InLineLight.enabled = true;
			}
		}
		
		if(!Useful.UseTouchControls) {
			ZoomCamJoystick.CalculateAndSetThumbPos(0f, aimCtrl.NextZoomLevel, false);
		}
	}
	#endregion

	#region button callbacks
	// common
	private void OnSwitchAimCtrls() {
		// Passing the current visibility as switchToAP makes each press flip between the two
		// panels.
		SwitchAimCtrls(AimCtrlsContainer.activeSelf);		// activeSelf since UIContainers are active only if an aimCtrl is found
		Useful.PlayClickButtonSound();
	}
	#endregion

	#region private methods
	protected void SwitchAimCtrls(bool switchToAP) {
		// If AimCtrlsContainer is not assigned, switching does nothing.
		if(AimCtrlsContainer != null) {
			AimCtrlsContainer.SetActive(!switchToAP);
			APCtrlsContainer.SetActive(switchToAP);
			AimCtrlsLight.enabled = !switchToAP;
			APCtrlsLight.enabled = switchToAP;
		}
	}
	#endregion
}
