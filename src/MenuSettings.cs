/*
 * Drives the settings menu: each option has a slider or checkbox callback, a getter that reads the
 * live value back as a slider position, and a setter that applies the value and writes it to
 * PlayerPrefs. OneTimeInit must run first, since it links the manager and warnings display that
 * the getters and setters use. For each option it calls the setter with a built-in default, which
 * is replaced by the stored value unless ResetSettings is set, and then moves the widget to match.
 * The camera-view list is also reordered here, and the order is saved as an int array.
 */
using UnityEngine;
using System;

public class MenuSettings : MenuBase {

	/// <summary>
	/// When true, OneTimeInit applies the built-in defaults instead of the stored values and
	/// overwrites them in PlayerPrefs.
	/// </summary>
	public bool ResetSettings = false;			// CONFIG

	[Space(5)]
	public UISlider MasterVolumeSlider;
	public UISlider AlarmsVolumeSlider;

	[Space(5)]
	public UISlider UITransparencySlider;
	public UISlider UIHUDTransparencySlider;
	public UISprite[] UIHUDGlasses;
	public UISlider HUDTransparencySlider;
	public Material HUDMaterial;
	public float HUDMaxAlpha = 0.7f;
	public UISlider HUDsColorSlider;
	public Color[] HUDColors;
	
	[Space(5)]
	public UISlider CollisionWarnTimeSlider;
	public float MaxColWarnTime = 8f;		// CONFIG
	
	[Space(5)]
	public UISlider UnitsMeasureSlider;
	public UILabel UnitsStandardLabel;
	public UILabel SpeedUnitLabel;
	public UILabel AltitudeUnitLabel;
	public UILabel DistanceUnitLabel;

	[Space(5)]
	public UICheckbox AutoLevelCheckbox;

	[Space(5)]
	public UICheckbox FPSLimit30Checkbox;
	public UICheckbox FPSLimit40Checkbox;
	public UICheckbox TerrainBumpCheckbox;
	public UICheckbox BlobShadowCheckbox;
	
	[Space(6)]
	public UIPanel CamFlavoursPanel;

	private UIManager manager;
	private WarningsDisplay warnings;

	private CamFlavourItem[] camFlavours;

	private float hudsColorSliderVal;

	private readonly string MasterVolKey = "MasterVolume";
	private readonly string AlarmsVolKey = "AlarmsVolume";
	private readonly string ColWarnTimeKey = "ColWarnTime";
	private readonly string UnitsMeasureKey = "UnitsMeasure";
	private readonly string UITranspKey = "UITransp";
	private readonly string UIHUDTranspKey = "UIHUDTransp";
	private readonly string HUDTranspKey = "HUDTransp";
	private readonly string HUDsColorKey = "HUDsColor";
	private readonly string FPSLimitKey = "FPSLimit";
	private readonly string TerrainBumpKey = "TerrainBump";
	private readonly string ShadowsQualKey = "ShadowsQual";
	private readonly string CamFlavoursKey = "CamFlavours";
	private readonly string CamUsedLastKey = "CamUsedLast";
	
	public void OneTimeInit(UIManager manager) {
	 	this.manager = manager;
	 	warnings = manager.GamePanel.WarnDisplay;

		// Passed to every setter below, so one flag decides whether stored values or defaults win.
		bool atStart = !ResetSettings;

		// Volume - Master
		SetMasterVolume(!Useful.IsDesktopApp ? 0.8f : 0.2f, atStart);
		MasterVolumeSlider.sliderValue = GetMasterVolumeSliderVal();
		
		// Volume - Alarms
		SetAlarmsVolume(0.5f, atStart);
		AlarmsVolumeSlider.sliderValue = GetAlarmsVolumeSliderVal();

		// Warning - Collision warning time
		SetCollisionWarnTime(3.5f / MaxColWarnTime, atStart);
		CollisionWarnTimeSlider.sliderValue = GetCollisionWarnTimeSliderVal();

		// Units of measure
		SetUnitsMeasure(0f, atStart);
		UnitsMeasureSlider.sliderValue = GetUnitsMeasureSliderVal();

		// UI
		SetUITransp(1f, atStart);
		UITransparencySlider.sliderValue = GetUITranspSliderVal();

		SetUIHUDTransp(0.5f, atStart);
		UIHUDTransparencySlider.sliderValue = GetUIHUDTranspSliderVal();

		SetHUDTransp(0.5f, atStart);
		HUDTransparencySlider.sliderValue = GetHUDTranspSliderVal();

		SetHUDsColor(0f, atStart);
		HUDsColorSlider.sliderValue = GetHUDsColorSliderVal();

		// Perfomance
		SetFPSLimit(!Useful.IsDesktopApp ? 30 : -1, atStart);
		// Only the 30 and 40 limits have checkboxes; an unlimited value of -1 leaves both
		// unchecked.
		if(GetFPSLimit() == 30) {
			FPSLimit30Checkbox.isChecked = true;
		} else if(GetFPSLimit() == 40) {
			FPSLimit40Checkbox.isChecked = true;
		}

		SetTerrainBump(true, atStart);
		if(GetTerrainBump()) {
			TerrainBumpCheckbox.isChecked = true;
		}
		
		SetBlobShadow(true, atStart);
		if(GetBlobShadow()) {
			BlobShadowCheckbox.isChecked = true;
		}

		// CAMERA ANGLES
		camFlavours = CamFlavoursPanel.GetComponentsInChildren<CamFlavourItem>(true);
		SetCamFlavours(manager.Cams.GetFlavours(), atStart);		// fetch default cam flavours before loading settings from PlayerPrefs
		PopulateCamFlavours();
		
		// CAM SETTINGS
		manager.GamePanel.SetStoredCamFlavour((CamPivot.Flavour)PlayerPrefs.GetInt(CamUsedLastKey, (int)CamPivot.Flavour.Exterior), PhysTypeSystem.Aircraft);

	}

	/// <summary>
	/// Saves the current aircraft camera view under CamUsedLastKey, which OneTimeInit reads back on
	/// the next start.
	/// </summary>
	public void StoreOtherSettings() {
		PlayerPrefs.SetInt(CamUsedLastKey, (int)manager.GamePanel.GetStoredCamFlavour(PhysTypeSystem.Aircraft));
	}

	#region ButtonFunctions
	public override UICheckbox GetMenuCheckbox() {
		return null;		// need to return something since this function will be called
	}
	#endregion
	
	//--------------------------------------
	//	SETTINGS
	
	// This is to prevent settings from being applied immediately on start (those with UIEventListener) - set to false after first call
	private bool[] dontExecOptionsFirstTime = { true, true, true, true, true, true, true, true, true };
	/// <summary>
	/// Each index belongs to one slider callback and returns true only on its first call, so the
	/// value set during OneTimeInit is not applied a second time. Later calls always return false.
	/// </summary>
	private bool DontExecOptions(int idx) {
		if(dontExecOptionsFirstTime != null && dontExecOptionsFirstTime[idx]) {
			dontExecOptionsFirstTime[idx] = false;
			return true;
		}
		return false;
	}
	
	// called by checkboxes
	private bool DontExecOptionCheck(int val) {
		return (Mathf.Abs(val) < 2);
	}

	#region Master Volume	
	private void OnMasterVolumeChanged(float sliderVal) {
		if(DontExecOptions(0)) { return; }
		SetMasterVolume(sliderVal, false);
	}
	
	private float GetMasterVolumeSliderVal() {
		return Useful.SoundMasterVolume;
	}
	
	// returns true if the value was changed
	private bool SetMasterVolume(float sliderVal, bool atStart = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(MasterVolKey, sliderVal); }
		PlayerPrefs.SetFloat(MasterVolKey, sliderVal);
		if(GetMasterVolumeSliderVal() != sliderVal) { Useful.ChangeSoundMasterVolume(sliderVal); return true; }
		return false;
	}
	#endregion

	#region Alarms Volume
	private void OnAlarmsVolumeChanged(float sliderVal) {
		if(DontExecOptions(1)) { return; }
		SetAlarmsVolume(sliderVal, false);
	}
	
	private float GetAlarmsVolumeSliderVal() {
		return warnings.MasterWarningsVolume;
	}

	private bool SetAlarmsVolume(float sliderVal, bool atStart = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(AlarmsVolKey, sliderVal); }
		PlayerPrefs.SetFloat(AlarmsVolKey, sliderVal);
		if(GetAlarmsVolumeSliderVal() != sliderVal) { warnings.SetMasterWarningsVolume(sliderVal); return true; }
		return false;
	}
	#endregion
	
	#region Collision Warning Time
	private void OnCollisionWarnTimeChanged(float sliderVal) {
		if(DontExecOptions(2)) { return; }
		SetCollisionWarnTime(sliderVal, false);
	}

	private float GetCollisionWarnTimeSliderVal() {
		// Converts the stored time back to a 0..1 slider position, for example 3.5 / 8 = 0.4375.
		return Useful.CollisionWarnTime / MaxColWarnTime;
	}
	
	private void SetCollisionWarnTime(float sliderVal, bool atStart = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(ColWarnTimeKey, sliderVal); }
		PlayerPrefs.SetFloat(ColWarnTimeKey, sliderVal);
		Useful.CollisionWarnTime = sliderVal * MaxColWarnTime;
	}
	#endregion
	
	#region Units of Measure (mph/kph)
	private void OnUnitsMeasureChanged(float sliderVal) {
		// Index 4 is this slider's first-call guard and is separate from the other sliders'
		// indices.
		if(DontExecOptions(4)) { return; }
		SetUnitsMeasure(sliderVal, false);
		manager.PlayClickButtonSound();
	}
	
	private float GetUnitsMeasureSliderVal() {
		// The enum's integer value is halved, so values 0, 1 and 2 map to slider positions 0, 0.5
		// and 1.
		return (int)Useful.UnitsMeasureStandard * 0.5f;
	}

	/// <summary>
	/// Public so other code can change the units; moveSlider then moves the slider as well. The
	/// stored slider value is mapped back to the enum, and the labels are rebuilt from Useful's
	/// unit strings.
	/// </summary>
	public void SetUnitsMeasure(float sliderVal, bool atStart = false, bool moveSlider = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(UnitsMeasureKey, sliderVal); }
		if(moveSlider) { UnitsMeasureSlider.sliderValue = sliderVal; }	// if the call comes from code and not from interaction with the slider
		PlayerPrefs.SetFloat(UnitsMeasureKey, sliderVal);
		// Reverses the getter's mapping: 0.5 * 2 = 1 and 1 * 2 = 2. A position between steps is
		// truncated, so 0.7 gives 1.
		Useful.UnitsMeasureStandard = (Useful.UnitsStandard)((int)(sliderVal * 2f));

		string speed = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);		// using Useful.UnitsStandard.None, we get the spaceless version
		string altitude = Useful.GetAltitudeUnitString();
		string distance = Useful.GetDistanceUnitString(false, Useful.UnitsStandard.None);
		switch(Useful.UnitsMeasureStandard) {
		case Useful.UnitsStandard.Metric:
			UnitsStandardLabel.text = "METRIC";
			SpeedUnitLabel.text = string.Format("kilometers per hour  [{0}]", speed);
			AltitudeUnitLabel.text = string.Format("meters  [{0}]", altitude);
			DistanceUnitLabel.text = string.Format("kilometers  [{0}]", distance);
			break;
		case Useful.UnitsStandard.Aviation:
			UnitsStandardLabel.text = "AVIATION STANDARD";
			SpeedUnitLabel.text = string.Format("knots  [{0}]", speed);
			AltitudeUnitLabel.text = string.Format("feet  [{0}]", altitude);
			DistanceUnitLabel.text = string.Format("nautical miles  [{0}]", distance);
			break;
		case Useful.UnitsStandard.Imperial:
			UnitsStandardLabel.text = "IMPERIAL";
			SpeedUnitLabel.text = string.Format("miles per hour  [{0}]", speed);
			AltitudeUnitLabel.text = string.Format("feet  [{0}]", altitude);
			DistanceUnitLabel.text = string.Format("miles  [{0}]", distance);
			break;
		}
	}
	#endregion

	#region UI Transparency
	private void OnUITransparencyChange(float sliderVal) {
		if(DontExecOptions(6)) { return; }
		SetUITransp(sliderVal, false);
	}
	
	private float GetUITranspSliderVal() {
		return Useful.UseGamePanel.UIAlpha;
	}

	private void SetUITransp(float sliderVal, bool atStart = false) {
		// The 0.5 floor applies only to loaded values; values set later from the slider are stored
		// as they are.
		if(atStart) { sliderVal = Mathf.Max(0.5f, PlayerPrefs.GetFloat(UITranspKey, sliderVal)); }		// never load a value below 0.5
		PlayerPrefs.SetFloat(UITranspKey, sliderVal);
		Useful.UseGamePanel.UIAlpha = sliderVal;
	}
	#endregion

	#region UI HUD Transparency
	private void OnUIHUDTransparencyChange(float sliderVal) {
		if(DontExecOptions(7)) { return; }
		SetUIHUDTransp(sliderVal, false);
	}
	
	private float GetUIHUDTranspSliderVal() {
		// Uses the first sprite as representative, so UIHUDGlasses must hold at least one sprite.
		return UIHUDGlasses[0].color.a;
	}

	private void SetUIHUDTransp(float sliderVal, bool atStart = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(UIHUDTranspKey, sliderVal); }
		PlayerPrefs.SetFloat(UIHUDTranspKey, sliderVal);
		foreach(UISprite sprite in UIHUDGlasses) {
			// Only the alpha channel changes, so the colour set by SetHUDsColor is kept.
			sprite.color = Useful.ChangeColorElements(sprite.color, Useful.ColorElemName.A, sliderVal);
		}
	}
	#endregion
	
	#region HUD Transparency
	private void OnHUDTransparencyChange(float sliderVal) {
		if(DontExecOptions(3)) { return; }
		SetHUDTransp(sliderVal, false);
	}
	
	private float GetHUDTranspSliderVal() {
		// Maps the material alpha back to a slider position, for example 0.35 / 0.7 = 0.5. The
		// clamp keeps the position within 0..1 if the alpha exceeds HUDMaxAlpha.
		return Mathf.Clamp01(HUDMaterial.color.a / HUDMaxAlpha);
	}
	
	private void SetHUDTransp(float sliderVal, bool atStart = false) {
		// Without a stored key the passed default is kept. The halving runs only while
		// HUDsColorKey is absent; OneTimeInit calls SetHUDsColor right after this, which writes
		// that key, so the halving happens on one start at most.
		if(atStart && PlayerPrefs.HasKey(HUDTranspKey)) {
			sliderVal = PlayerPrefs.GetFloat(HUDTranspKey);
			if(!PlayerPrefs.HasKey(HUDsColorKey)) { sliderVal *= 0.5f; }
		}
		PlayerPrefs.SetFloat(HUDTranspKey, sliderVal);
		// The slider is scaled so full opacity is never reached: 1 gives 0.7, and a loaded 0.8
		// halved to 0.4 gives 0.28.
		HUDMaterial.color = Useful.ChangeColorElements(HUDMaterial.color, Useful.ColorElemName.A, sliderVal * HUDMaxAlpha);
	}
	#endregion
	
	#region HUD Mood
	private void OnHUDsColorChange(float sliderVal) {
		if(DontExecOptions(8)) { return; }
		SetHUDsColor(sliderVal, false);
		manager.PlayClickButtonSound();
	}
	
	private float GetHUDsColorSliderVal() {
		return hudsColorSliderVal;
	}

	private void SetHUDsColor(float sliderVal, bool atStart = false) {
		if(atStart) { sliderVal = PlayerPrefs.GetFloat(HUDsColorKey, sliderVal); }
		PlayerPrefs.SetFloat(HUDsColorKey, sliderVal);
		hudsColorSliderVal = sliderVal;

		// For example 0.5 * 4 gives index 2 and 0.75 gives 3. A value of 1 gives index 4, so
		// HUDColors must be long enough for the largest slider value.
		int idx = (int) (sliderVal * 4f);	// since 0.25f corresponds to the precise end of the current slider step, easier to get the next index directly

		Color col = HUDColors[idx];
		// Only RGB is replaced, so the alpha from SetHUDTransp is kept on both the material and
		// the sprites.
		HUDMaterial.color = Useful.ChangeColorElements(HUDMaterial.color, Useful.ColorElemName.RGB, col.r, col.g, col.b);
		foreach(UISprite sprite in UIHUDGlasses) {
			sprite.color = Useful.ChangeColorElements(sprite.color, Useful.ColorElemName.RGB, col.r, col.g, col.b);
		}
	}
	#endregion
	
	#region FPS Limit
	private void OnFPSLimit30Checked(int val) {		// "val" is actually a bool, but using int because we have a flexible "checkbox group" that supports both: 0 for toggling off, "X" for positivle enabling and toggling on all others
		if(DontExecOptionCheck(val)) { return; }
		// A value of 0 or below clears the limit (-1); a positive value sets it, so checking one
		// box does not change the other setting.
		SetFPSLimit((val <= 0) ? -1 : 30);
		manager.PlayClickButtonSound();
	}

	private void OnFPSLimit40Checked(int val) {
		if(DontExecOptionCheck(val)) { return; }
		SetFPSLimit((val <= 0) ? -1 : 40);
		manager.PlayClickButtonSound();
	}

	private int GetFPSLimit() {
		return Application.targetFrameRate;
	}

	private void SetFPSLimit(int val, bool atStart = false) {
		// Application.targetFrameRate uses -1 for the platform default, so a stored 0 or negative
		// value is normalised to it.
		if(atStart) { val = PlayerPrefs.GetInt(FPSLimitKey, val); if(val <= 0) { val = -1; } }		// make sure we know if FPS is unlimited -> i.e. never save it as "0"
		Application.targetFrameRate = val;
		PlayerPrefs.SetInt(FPSLimitKey, val);
	}
	#endregion
	
	#region Terrain Bump
	private void OnTerrainBumpChecked(int val) {
		if(DontExecOptionCheck(val)) { return; }
		SetTerrainBump(val > 0);	// >0: only 1, since 0 and -1 mean that the checkbox is set to 'off'
		manager.PlayClickButtonSound();
	}

	private bool GetTerrainBump() {
		return Useful.TerrainBump;
	}

	private void SetTerrainBump(bool val, bool atStart = false) {
		// Stored as int 0/1. The default passed in is used only when no value has been stored.
		if(atStart) { val = (PlayerPrefs.GetInt(TerrainBumpKey, (!val)?0:1) > 0); }
		Useful.TerrainBump = val;
		Useful.UseWorldContainer.SetIslandsMaterialsQuality(val, 3);
		PlayerPrefs.SetInt(TerrainBumpKey, (!val)?0:1);
	}
	#endregion
	
	#region Shadow settings
	private void OnBlobShadowChecked(int val) {
		if(DontExecOptionCheck(val)) { return; }
		SetBlobShadow(val > 0);
		manager.PlayClickButtonSound();
	}

	private bool GetBlobShadow() {
		return Useful.BlobSahdows;
	}
	
	private void SetBlobShadow(bool val, bool atStart = false) {
		// Stored as a float under ShadowsQualKey and read back as true above 0.5.
		if(atStart) { val = (PlayerPrefs.GetFloat(ShadowsQualKey, (!val)?0f:1f) > 0.5f); }
		Useful.BlobSahdows = val;
		PlayerPrefs.SetFloat(ShadowsQualKey, (!val)?0f:1f);
	}
	#endregion

	//--------------------------------------
	//	CAMERA VIEWS		

	#region callbacks
	private void OnCamFlavourMoveUp(GameObject buttonSender) {
		MoveCamFlavour(buttonSender, true);
	}

	private void OnCamFlavourMoveDown(GameObject buttonSender) {
		MoveCamFlavour(buttonSender, false);
	}
	#endregion

	#region private setters
	/// <summary>
	/// The pressed button is a child of a list item; that item's position in camFlavours is the
	/// index in the flavour order. The entry is swapped with its neighbour, saved, and the list is
	/// redrawn with the moved entry highlighted. For example, moving index 2 up swaps indices 2 and
	/// 1 and highlights 1.
	/// </summary>
	private void MoveCamFlavour(GameObject buttonSender, bool up) {
		Transform camFlavourTrans = buttonSender.transform.parent;

		int flavourItemIdx = Array.FindIndex<CamFlavourItem>(camFlavours, (CamFlavourItem cfi) => { return cfi.transform == camFlavourTrans; });

		int[] flavours = manager.Cams.GetFlavours();
		int limitToCheck, add;
		if(up) {
			limitToCheck = 0;
			add = -1;
		} else {
			// With a single active flavour, the first item is not moved down.
			if(flavourItemIdx == 0 && manager.Cams.NumActiveFlavours == 1) { return; }		// if there's only one flavour and we are moving the first item - stop
			limitToCheck = flavours.Length-1;
			add = 1;
		}

		// Index 0 cannot move up and the last index cannot move down.
		if(flavourItemIdx == limitToCheck) { return; }		// if the limit (upper/lower boundary) is reached - stop

		// swap cam flavours
		int temp = flavours[flavourItemIdx];
		flavours[flavourItemIdx] = flavours[flavourItemIdx+add];
		flavours[flavourItemIdx+add] = temp;

		// Not atStart, so the swapped order is applied and saved without being merged with
		// PlayerPrefs.
		SetCamFlavours(flavours);
		PopulateCamFlavours(flavourItemIdx+add);
		manager.PlayClickButtonSound();
	}

	/// <summary>
	/// idxMovedTo marks the item to highlight; the default -1 marks none. camFlavours must hold at
	/// least as many items as there are active flavours.
	/// </summary>
	private void PopulateCamFlavours(int idxMovedTo = -1) {
		CamPivot.Flavour[] flavours = manager.Cams.CamFlavours;	// active flavours

		bool hasDummyFlavour = false;
		for(int i = 0; i < flavours.Length; i++) {
			// Once an Invalid slot is reached the flag stays set, so that item and every later
			// item are told a dummy comes before or at them.
			if(flavours[i] == CamPivot.Flavour.Invalid) { hasDummyFlavour = true; }
			camFlavours[i].SetFlavour(manager, flavours[i], hasDummyFlavour, i == idxMovedTo);
		}
	}

	// both 0 and 255 are considered 'empty' cam slots:
	// 0: readable in the menu
	// 255: not readable in the menu	== "dummy" (Flavour.Invalid)
	private void SetCamFlavours(int[] vals, bool atStart = false) {
		// Merges the saved order with the flavours the current aircraft offers in vals. Saved
		// entries keep their order, entries not in vals are dropped, and missing ones are added at
		// the end. For example, vals {1,2,3} with saved {3,255,7,1} gives {3,255,1,2}.
		if(atStart) {
			ArrayR<int> arr = new ArrayR<int>(PlayerPrefsX.GetIntArray(CamFlavoursKey), 2);
			bool dummyFound = false;
			for(int i = 0; i < arr.Count; i++) {
				if(arr[i] == 255) {
					// i is stepped back after removal so the element that shifted into slot i is
					// checked too.
					if(dummyFound) { arr.RemAt(i); i--; }	// remove all "dummies" except the first found one (shouldn't be any)
					else { dummyFound = true; }
				} else if(Array.FindIndex<int>(vals, (int val) => { return val == arr[i]; }) < 0) { // if an existing flavour is not found in the flavours that the current aircraft has, remove it
					arr.RemAt(i);
					i--;
				}
			}
			// after checking what we have in the registry, check for what we'll miss if we skip currently "active" (vals) cam flavours
			foreach(int flavour in vals) {
				if(arr.FindByValue(flavour) < 0) {		// givenFlavour is not found in the array obtained from the registry
					arr.Add(flavour);
				}
			}
			vals = arr.GetData(true);
		}
		// The final order goes to the camera manager and is saved, both at start and after each
		// move.
		manager.Cams.SetFlavours(vals, atStart);
		PlayerPrefsX.SetIntArray(CamFlavoursKey, vals);
	}
	#endregion
}
