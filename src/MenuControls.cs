/*
 * Drives the controls options menu. It keeps the global control settings held in Useful, and their
 * PlayerPrefs copies, in step with the checkboxes and sliders, and redraws the roll and pitch
 * response graphs. Each setting has a widget callback (On...), a getter that reads Useful, and a
 * setter that writes Useful and stores the value under its own key; the roll and pitch setters
 * also rebuild the graph dots. Presets hold a full 15-value snapshot: SetPreset pushes one through
 * every setter and then moves the widgets, while OnSettingsChange ticks whichever presets match
 * the live settings. OneTimeInit must run first, since it stores the UIManager used for click
 * sounds, shows the desktop or mobile widgets and migrates values saved by earlier versions.
 */
using UnityEngine;
using System;
using System.Globalization;

public class MenuControls : MenuBase
{
	#region Inspector Variables

	/// <summary>
	/// Indices into Presets, so the inspector array order must match them. Index 1 has no constant
	/// and is passed as a literal by OnFullTiltPreset.
	/// </summary>
	public const int IdxBeginnerPreset = 0;
	public const int IdxFullJoystickPreset = 2;
	public const int IdxMixedPreset = 3;
	/// <summary>
	/// The two custom slots are the only presets saved to and loaded from PlayerPrefs, under
	/// CustomPresetAKey and CustomPresetBKey.
	/// </summary>
	private const int IdxCustomPresetA = 4;
	private const int IdxCustomPresetB = 5;

	/// <summary>
	/// One snapshot of every control setting, paired with the checkbox that shows whether it equals
	/// the live settings. Fields set in the inspector define the fixed presets; the custom ones are
	/// filled by LoadControlPreset or ChangeControlPreset.
	/// </summary>
	[Serializable]
	public sealed class MobileControlPreset
	{
		public UICheckbox Checkbox;

		[Space(5)]
		public Useful.MobileControlMethod RollInputType;
		public Useful.MobileControlMethod RollOutputType;
		public float RollSensitivity;
		public float RollSmoothness;

		[Space(5)]
		public Useful.MobileControlMethod PitchInputType;
		public Useful.MobileControlMethod PitchOutputType;
		public bool PitchInvert;
		public float PitchSensitivity;
		public float PitchSmoothness;

		[Space(5)]
		public Useful.MobileControlMethod SteerInputType;
		public bool SteerDependsOnSpeed;
		public bool SteerSmooth;
		public float SteerSensitivity;

		[Space(5)]
		public float MoveSensitivity;
		public float RotateSensitivity;

		#region Constants

		/// <summary>
		/// Length of the stored float array. Load and Save use the same index for each field, so
		/// adding a field means raising this and using the new index in both.
		/// </summary>
		public const int NumDataPoints = 15;
		/// <summary>
		/// Passed to PlayerPrefsX.GetFloatArray as the fallback value. At 100 it is above the limit
		/// of 99 in IsValid, so a slot read back with this fallback counts as empty.
		/// </summary>
		public const float DefaultValue = 100;

		#endregion

		public bool IsValid
		{
			// RollSmoothness doubles as the empty marker: a preset is usable only while it is
			// below 99, so 100 from the load fallback fails. Load and Save use this to enable or
			// disable the checkbox's button.
			get { return RollSmoothness < 99; }
		}

		public float AverageRollPitchSense
		{
			// Mean of the two sensitivities, e.g. 0.4 and 0.6 give 0.5; same formula as
			// GetCrtAverageSensitivity but on this preset's values.
			get { return (RollSensitivity + PitchSensitivity) * 0.5f; }
		}

		#region Methods

		public void LoadControlPreset(string presetKey)
		{
			// Reads all 15 values in the fixed order written by SaveControlPreset; enums come back
			// through an int cast and flags through a 0.5 threshold.
			var dataPoints = PlayerPrefsX.GetFloatArray(presetKey, DefaultValue, NumDataPoints);

			RollInputType = (Useful.MobileControlMethod)(int)dataPoints[0];
			RollOutputType = (Useful.MobileControlMethod)(int)dataPoints[1];
			RollSmoothness = dataPoints[2];
			RollSensitivity = dataPoints[3];

			PitchInputType = (Useful.MobileControlMethod)(int)dataPoints[4];
			PitchOutputType = (Useful.MobileControlMethod)(int)dataPoints[5];
			// Booleans are stored as 0 or 1, so any value above 0.5 reads as true.
			PitchInvert = dataPoints[6] > 0.5f;
			PitchSmoothness = dataPoints[7];
			PitchSensitivity = dataPoints[8];

			SteerInputType = (Useful.MobileControlMethod)(int)dataPoints[9];
			SteerDependsOnSpeed = dataPoints[10] > 0.5f;
			SteerSmooth = dataPoints[11] > 0.5f;
			SteerSensitivity = dataPoints[12];

			MoveSensitivity = dataPoints[13];
			RotateSensitivity = dataPoints[14];

			// The button is enabled only if the loaded data is usable, so an empty custom slot
			// cannot be picked.
			Checkbox.GetComponent<UIButton>().isEnabled = IsValid;
		}

		public void SaveControlPreset(string presetKey)
		{
			// Enums are written as their int value and booleans as 0 or 1, matching the casts and
			// 0.5 tests in LoadControlPreset.
			var dataPoints = new float[NumDataPoints];

			dataPoints[0] = (int)RollInputType;
			dataPoints[1] = (int)RollOutputType;
			dataPoints[2] = RollSmoothness;
			dataPoints[3] = RollSensitivity;

			dataPoints[4] = (int)PitchInputType;
			dataPoints[5] = (int)PitchOutputType;
			dataPoints[6] = !PitchInvert ? 0 : 1;
			dataPoints[7] = PitchSmoothness;
			dataPoints[8] = PitchSensitivity;

			dataPoints[9] = (int)SteerInputType;
			dataPoints[10] = !SteerDependsOnSpeed ? 0 : 1;
			dataPoints[11] = !SteerSmooth ? 0 : 1;
			dataPoints[12] = SteerSensitivity;

			dataPoints[13] = MoveSensitivity;
			dataPoints[14] = RotateSensitivity;

			PlayerPrefsX.SetFloatArray(presetKey, dataPoints);
			// Refresh the button state, since saving can turn an empty slot into a usable one.
			Checkbox.GetComponent<UIButton>().isEnabled = IsValid;
		}

		/// <summary>
		/// Copies the live settings held in Useful into this preset without storing them;
		/// SaveToPreset follows it with SaveControlPreset to persist them.
		/// </summary>
		public void ChangeControlPreset()
		{
			RollInputType = Useful.RollInputType;
			RollOutputType = Useful.RollOutputType;
			RollSmoothness = Useful.RollSmoothness;
			RollSensitivity = Useful.RollSensitivity;

			PitchInputType = Useful.PitchInputType;
			PitchOutputType = Useful.PitchOutputType;
			PitchInvert = Useful.PitchInvert;
			PitchSmoothness = Useful.PitchSmoothness;
			PitchSensitivity = Useful.PitchSensitivity;

			SteerInputType = Useful.SteerInputType;
			SteerDependsOnSpeed = Useful.SteerDependsOnSpeed;
			SteerSmooth = Useful.SteerSmooth;
			SteerSensitivity = Useful.SteerSensitivity;

			MoveSensitivity = Useful.MoveSensitivity;
			RotateSensitivity = Useful.RotateSensitivity;
		}

		/// <summary>
		/// Compares field by field against the live settings with exact equality, floats included,
		/// so a slider value that differs by any amount means no match. OnSettingsChange uses the
		/// result to tick or untick the preset's checkbox.
		/// </summary>
		public bool IsSameAsSettings()
		{
			if (RollInputType != Useful.RollInputType)
				return false;

			if (RollOutputType != Useful.RollOutputType)
				return false;

			if (RollSmoothness != Useful.RollSmoothness)
				return false;

			if (RollSensitivity != Useful.RollSensitivity)
				return false;

			if (PitchInputType != Useful.PitchInputType)
				return false;

			if (PitchOutputType != Useful.PitchOutputType)
				return false;

			if (PitchInvert != Useful.PitchInvert)
				return false;

			if (PitchSmoothness != Useful.PitchSmoothness)
				return false;

			if (PitchSensitivity != Useful.PitchSensitivity)
				return false;

			if (SteerInputType != Useful.SteerInputType)
				return false;

			if (SteerDependsOnSpeed != Useful.SteerDependsOnSpeed)
				return false;

			if (SteerSmooth != Useful.SteerSmooth)
				return false;

			if (SteerSensitivity != Useful.SteerSensitivity)
				return false;

			if (MoveSensitivity != Useful.MoveSensitivity)
				return false;

			if (RotateSensitivity != Useful.RotateSensitivity)
				return false;

			return true;
		}

		#endregion
	}

	/// <summary>
	/// Order must follow the Idx constants; entries 4 and 5 are the custom slots.
	/// </summary>
	[Space(5)]
	public MobileControlPreset[] Presets;

	/// <summary>
	/// Only one of these groups is shown, chosen in OneTimeInit from Useful.UseTouchControls.
	/// </summary>
	[Space(5)]
	public GameObject GroupDesktop;
	public GameObject GroupMobile;

	[Space(5)]
	public UICheckbox RollTiltCheckbox;
	public UICheckbox RollJoystickCheckbox;
	public UICheckbox RollAngleCheckbox;
	public UICheckbox RollAngSpeedCheckbox;
	public UISlider RollSenseSlider;
	public UISlider RollSmoothSlider;
	/// <summary>
	/// RefreshRollCurves places the dots inside this area.
	/// </summary>
	public Transform RollGraphArea;
	public Transform[] RollGraphDots;

	[Space(5)]
	public UICheckbox PitchTiltCheckbox;
	public UICheckbox PitchJoystickInvertedCheckbox;
	public UICheckbox PitchJoystickDirectCheckbox;
	public UICheckbox PitchAngleCheckbox;
	public UICheckbox PitchAngSpeedCheckbox;
	public UICheckbox PitchElevationCheckbox;
	public UISlider PitchSenseSlider;
	public UISlider PitchSmoothSlider;
	public Transform PitchGraphArea;
	public Transform[] PitchGraphDots;

	/// <summary>
	/// Keyboard widgets: the invert checkbox and the key labels whose text SetPitchInvert swaps.
	/// </summary>
	[Space(3)]
	public UICheckbox KeyboardPitchInvertCheckbox;
	public UILabel[] KeyboardUpLabels;
	public UILabel[] KeyboardDownLabels;

	[Space(5)]
	public UICheckbox SteerTiltCheckbox;
	public UICheckbox SteerJoystickXAxisCheckbox;
	public UICheckbox SteerJoystickCircularCheckbox;
	public UICheckbox SteerDependCheckbox;
	public UICheckbox SteerSmoothCheckbox;
	public UISlider SteerSenseSlider;

	[Space(5)]
	public UISlider MoveSenseSlider;
	public UISlider RotateSenseSlider;

	[Space(5)]
	public float GraphsWidth = 108; // transform's width is not updated until after a frame, so hardcoded for now
	/// <summary>
	/// Inset applied on each side of a graph, so the drawable width is GraphsWidth minus twice
	/// this, which is 88 with the defaults.
	/// </summary>
	public float GraphsBorder = 10f;

	#endregion

	#region Private Variables

	/// <summary>
	/// PlayerPrefs keys: first the two custom preset arrays, then one key per live setting, each
	/// written by its setter.
	/// </summary>
	private const string CustomPresetAKey = "CustomPresetA";
	private const string CustomPresetBKey = "CustomPresetB";

	private const string RollInputKey = "RollInput";
	private const string RollOutputKey = "RollOutput";
	private const string RollSenseKey = "RollSense";
	private const string RollSmoothKey = "RollSmooth";

	private const string PitchInputKey = "PitchInput";
	private const string PitchOutputKey = "PitchOutput";
	private const string PitchInvertKey = "PitchInvert";
	private const string PitchSenseKey = "PitchSense";
	private const string PitchSmoothKey = "PitchSmooth";

	private const string SteerInputKey = "SteerInput";
	private const string SteerDependKey = "SteerDepend";
	private const string SteerSenseKey = "SteerSense";
	private const string SteerSmoothKey = "SteerSmooth";

	private const string MoveSenseKey = "MoveSense";
	private const string RotateSenseKey = "RotateSense";

	/// <summary>
	/// Set in OneTimeInit; the click-sound calls in the handlers depend on it.
	/// </summary>
	private UIManager manager;

	/// <summary>
	/// One flag per slider callback: 0 roll sensitivity, 1 roll smoothness, 2 pitch sensitivity, 3
	/// pitch smoothness, 4 steer sensitivity, 5 move, 6 rotate. A set flag makes the next call of
	/// that callback return without acting, so code can assign sliderValue without the value being
	/// applied a second time. Because every flag starts as true, the first callback of each slider
	/// is skipped.
	/// </summary>
	private bool[] dontExecOptionsFirstTime = new bool[] { true, true, true, true, true, true, true };

	#endregion

	#region One Time Init

	/// <summary>
	/// Called once before the menu is used. prevVersion is the version string stored by the
	/// previous run and decides which one-off value migrations below run.
	/// </summary>
	public void OneTimeInit(UIManager manager, string prevVersion)
	{
		this.manager = manager;

		bool mobile = Useful.UseTouchControls;
		GroupDesktop.SetActive(!mobile);
		GroupMobile.SetActive(mobile);

		// Keeps the first four characters, e.g. "1.07d" becomes "1.07"; null or shorter strings
		// are left unchanged.
		if (!String.IsNullOrEmpty(prevVersion) && prevVersion.Length > 4)
			prevVersion = prevVersion.Substring(0, 4); // remove the letter at the end if it's there (debug)

		float prevVerNum;
		// Parses with the app's own number format. A null or unparseable version leaves
		// isValidPrevVer false and prevVerNum at 0.
		bool isValidPrevVer = Single.TryParse(prevVersion, NumberStyles.Float, Useful.CInfo.NumberFormat, out prevVerNum);

		// Non-desktop builds apply the beginner preset with atStart true, so values already saved
		// under each key win over the preset's own values.
		if (!Useful.IsDesktopApp)
		{
			// force tilt+tilt for roll/pitch at the start
			SetPreset(IdxBeginnerPreset, true); // changes value presets

			// load custom presets
			Presets[IdxCustomPresetA].LoadControlPreset(CustomPresetAKey);
			Presets[IdxCustomPresetB].LoadControlPreset(CustomPresetBKey);

			// replace steer tilt method
			if (!isValidPrevVer || prevVerNum < 1.06f)
			{
				// Runs when the previous version is missing, unparseable or below 1.06. Steering
				// becomes tilt with sensitivity 0, both in the live settings and in every usable
				// custom slot.
				const Useful.MobileControlMethod steerInput = Useful.MobileControlMethod.Tilt;
				const float steerSensitivity = 0;

				SetSteerInput(steerInput); // value
				SteerTiltCheckbox.isChecked = true; // ui

				SetSteerSensitivity(steerSensitivity); // value
				// Index 4 is the steer sensitivity slider, so its next callback, triggered by the
				// assignment below, is swallowed.
				dontExecOptionsFirstTime[4] = true; // ignore ui change ...
				SteerSenseSlider.sliderValue = GetSteerSensitivitySliderVal(); // ui

				// update custom presets
				MobileControlPreset c = Presets[IdxCustomPresetA];

				// Empty slots are skipped so they stay empty rather than being written with
				// fallback-filled values.
				if (c.IsValid)
				{
					c.SteerInputType = steerInput;
					c.SteerSensitivity = steerSensitivity;
					c.SaveControlPreset(CustomPresetAKey);
				}

				c = Presets[IdxCustomPresetB];

				if (c.IsValid)
				{
					c.SteerInputType = steerInput;
					c.SteerSensitivity = steerSensitivity;
					c.SaveControlPreset(CustomPresetBKey);
				}
			}

			// remap pitch and rotate sensitivities from older versions
			if (isValidPrevVer && prevVerNum < 1.08f)
			{
				// Runs only when a previous version was parsed and is below 1.08. Mathf.Lerp maps
				// old pitch values, e.g. 0 becomes 0.625 and 0.5 becomes 0.8125. Rotate
				// sensitivity is scaled by 5/6, e.g. 60 becomes 50.
				const float pitchSensMapSlope = 1.25f / 2f; // now [0.625f .. 1], before [0 ..1]
				const float rotateSenseMult = 50f / 60f;

				SetPitchSensitivity(Mathf.Lerp(pitchSensMapSlope, 1, Useful.PitchSensitivity)); // value
				dontExecOptionsFirstTime[2] = true; // ignore ui change ...
				PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal(); // ui

				SetRotateSensitivity(Useful.RotateSensitivity * rotateSenseMult); // value
				dontExecOptionsFirstTime[6] = true; // ignore ui change ...
				RotateSenseSlider.sliderValue = GetRotateSensitivitySliderVal(); // ui

				// update custom presets
				MobileControlPreset c = Presets[IdxCustomPresetA];

				if (c.IsValid)
				{
					// Custom slots get the same mapping as the live values, so the two can still
					// compare equal in IsSameAsSettings.
					c.PitchSensitivity = Mathf.Lerp(pitchSensMapSlope, 1, c.PitchSensitivity);
					c.RotateSensitivity *= rotateSenseMult;
					c.SaveControlPreset(CustomPresetAKey);
				}

				c = Presets[IdxCustomPresetB];

				if (c.IsValid)
				{
					c.PitchSensitivity = Mathf.Lerp(pitchSensMapSlope, 1, c.PitchSensitivity);
					c.RotateSensitivity *= rotateSenseMult;
					c.SaveControlPreset(CustomPresetBKey);
				}
			}
		}
		else
		{
			// Desktop with keyboard: pitch is inverted unless a saved choice says otherwise, roll
			// and pitch output are free, and steering depends on speed.
			if (!mobile)
			{
				SetPitchInvert(true, true, true); // inverted by default

				// This only ticks the checkbox; when the saved value is false the checkbox is left
				// as it is.
				if (GetPitchInvertCheck())
					KeyboardPitchInvertCheckbox.isChecked = true;

				// These output types are written straight to Useful rather than through the
				// setters, so nothing is stored in PlayerPrefs and no graph is rebuilt.
				Useful.RollOutputType = Useful.MobileControlMethod.TiltAndCircular; // free roll
				Useful.PitchOutputType = Useful.MobileControlMethod.TiltAndCircular; // free pitch

				// With atStart false this value is applied and saved on every start instead of
				// being read back.
				SetSteerSpeedDepend(true, false); // speed dependent
			}
			else
			{
				// Touch input on a desktop build applies the full joystick preset with atStart
				// false, so its values replace any saved ones at each start.
				SetPreset(IdxFullJoystickPreset, false);
			}
		}
	}

	#endregion

	public override UICheckbox GetMenuCheckbox()
	{
		return null; // events manage their own "isChecked" states
	}

	#region Set Active

	public override void SetActive(bool value)
	{
		// Showing the menu re-ticks the presets that match the current settings, without a sound
		// since no button was clicked.
		base.SetActive(value);

		if (value)
			OnSettingsChange(false);
	}

	#endregion

	#region Don't First Time Helpers

	/// <summary>
	/// Skip first invocation of widget functions when loading preset
	/// </summary>
	private bool DontExecOptions(int idx)
	{
		// Consumes the flag: a set flag returns true once and is cleared, so only the next
		// callback is skipped. The null test lets callers run normally when the array is absent.
		if (dontExecOptionsFirstTime != null && dontExecOptionsFirstTime[idx])
		{
			dontExecOptionsFirstTime[idx] = false;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checkbox handlers return early for val of -1, 0 or 1 and act only when its magnitude is 2 or
	/// more; handlers that need the new state then read its sign, with val &gt; 0 meaning ticked.
	/// </summary>
	private bool DontExecOptionCheck(int val)
	{
		// always notifies once per widget (start check on list was resetted)

		return Mathf.Abs(val) < 2;
	}

	#endregion

	#region OnSelectPreset

	/// <summary>
	/// Checkbox callbacks for the fixed and custom presets; each one passes its index to
	/// OnSelectPreset.
	/// </summary>
	private void OnBeginnerTiltPreset(int val)
	{
		OnSelectPreset(val, IdxBeginnerPreset);
	}

	private void OnFullTiltPreset(int val)
	{
		// The full tilt preset is index 1, passed as a literal.
		OnSelectPreset(val, 1);
	}

	private void OnFullJoystickPreset(int val)
	{
		OnSelectPreset(val, IdxFullJoystickPreset);
	}

	private void OnMixedPreset(int val)
	{
		OnSelectPreset(val, IdxMixedPreset);
	}

	private void OnCustomPresetA(int val)
	{
		OnSelectPreset(val, IdxCustomPresetA);
	}

	private void OnCustomPresetB(int val)
	{
		OnSelectPreset(val, IdxCustomPresetB);
	}

	/// <summary>
	/// After the filter, plays the click and applies the preset with atStart false, so its values
	/// overwrite the saved ones.
	/// </summary>
	private void OnSelectPreset(int val, int idx)
	{
		if (DontExecOptionCheck(val))
			return;

		manager.PlayClickButtonSound();

		SetPreset(idx, false);
	}

	/// <summary>
	/// Pushes every field of Presets[idx] through its setter, then moves each widget to what the
	/// getter reports. With atStart true each setter prefers the value already saved under its key,
	/// so the widgets show the saved values, not necessarily the preset's.
	/// </summary>
	public void SetPreset(int idx, bool atStart)
	{
		var m = Presets[idx];

		// Ticks the preset's own checkbox if needed, clearing isClicked before setting isChecked,
		// the same order OnSettingsChange uses.
		if (!m.Checkbox.isChecked)
		{
			m.Checkbox.isClicked = false;
			m.Checkbox.isChecked = true;
		}

		// Arms all seven slider flags so the sliderValue assignments below do not feed back into
		// the setters and OnSettingsChange.
		for (int i = dontExecOptionsFirstTime.Length - 1; i >= 0; i--)
			dontExecOptionsFirstTime[i] = true; // dumb hack ...

		SetRollInput(m.RollInputType, atStart);
		// The checkbox is chosen from the live value after the setter runs, which can differ from
		// the preset when atStart is true.
		if (GetRollJoystickCheck())
			RollJoystickCheckbox.isChecked = true;
		else
			RollTiltCheckbox.isChecked = true;

		SetRollOutput(m.RollOutputType, atStart);
		if (GetRollAngleCheck())
			RollAngleCheckbox.isChecked = true;
		else
			RollAngSpeedCheckbox.isChecked = true;

		SetRollSensitivity(m.RollSensitivity, atStart);
		RollSenseSlider.sliderValue = GetRollSensitivitySliderVal();

		SetRollSmoothness(m.RollSmoothness, atStart);
		RollSmoothSlider.sliderValue = GetRollSmoothnessSliderVal();

		SetPitchInput(m.PitchInputType, atStart);
		// Input and invert are set together because the pitch joystick checkboxes encode both:
		// joystick inverted, joystick direct, or tilt.
		SetPitchInvert(m.PitchInvert, atStart);
		if (GetPitchJoystickCheck())
		{
			if (GetPitchInvertCheck())
				PitchJoystickInvertedCheckbox.isChecked = true;
			else
				PitchJoystickDirectCheckbox.isChecked = true;
		}
		else
		{
			PitchTiltCheckbox.isChecked = true;
		}

		SetPitchOutput(m.PitchOutputType, atStart);
		// 1 selects the angle checkbox, 2 angular speed, and any other value the elevation
		// checkbox.
		int pitchMode = GetPitchModeCheck();
		if (pitchMode == 1)
			PitchAngleCheckbox.isChecked = true;
		else if (pitchMode == 2)
			PitchAngSpeedCheckbox.isChecked = true;
		else
			PitchElevationCheckbox.isChecked = true;

		SetPitchSensitivity(m.PitchSensitivity, atStart);
		PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal();

		SetPitchSmoothness(m.PitchSmoothness, atStart);
		PitchSmoothSlider.sliderValue = GetPitchSmoothnessSliderVal();

		SetSteerInput(m.SteerInputType, atStart);
		var steerMethod = GetSteerInput();
		// Steer input is read as bits: the tilt checkbox follows the Tilt bit, and the joystick
		// mode follows the Circular bit, falling back to X axis when that bit is clear.
		SteerTiltCheckbox.isChecked = (steerMethod & Useful.MobileControlMethod.Tilt) != 0;
		if ((steerMethod & Useful.MobileControlMethod.Circular) != 0)
			SteerJoystickCircularCheckbox.isChecked = true;
		else
			SteerJoystickXAxisCheckbox.isChecked = true;

		SetSteerSpeedDepend(m.SteerDependsOnSpeed, atStart);
		SteerDependCheckbox.isChecked = GetSteerSpeedDependCheck();

		SetSteerSmooth(m.SteerSmooth, atStart);
		SteerSmoothCheckbox.isChecked = GetSteerSmoothCheck();

		SetSteerSensitivity(m.SteerSensitivity, atStart);
		SteerSenseSlider.sliderValue = GetSteerSensitivitySliderVal();

		SetMoveSensitivity(m.MoveSensitivity, atStart);
		MoveSenseSlider.sliderValue = GetMoveSensitivitySliderVal();

		SetRotateSensitivity(m.RotateSensitivity, atStart);
		RotateSenseSlider.sliderValue = GetRotateSensitivitySliderVal();
	}

	#region Rollpitch Sensitivity

	/// <summary>
	/// Moves roll and pitch sensitivity together toward one target while keeping their relation. At
	/// or below the current average, both are scaled down toward 0; above it, both move toward 1 by
	/// the same fraction. With roll 0.4 and pitch 0.6 (average 0.5), a target of 0.25 gives factor
	/// 0.5, so roll 0.2 and pitch 0.3; a target of 0.75 also gives factor 0.5, so roll 0.7 and
	/// pitch 0.8.
	/// </summary>
	public void ChangeRollPitchSensitivityExternal(float sensitivity)
	{
		var avgStdSense = GetCrtAverageSensitivity();
		var rollSense = Useful.RollSensitivity;
		var pitchSense = Useful.PitchSensitivity;

		if (sensitivity <= avgStdSense)
		{
			// InverseLerp clamps the factor to 0..1 and returns 0 when the average is 0.
			var lerpFactor = Mathf.InverseLerp(0, avgStdSense, sensitivity);
			rollSense = Mathf.Lerp(0, rollSense, lerpFactor);
			pitchSense = Mathf.Lerp(0, pitchSense, lerpFactor);
		}
		else
		{
			var lerpFactor = Mathf.InverseLerp(avgStdSense, 1, sensitivity);
			rollSense = Mathf.Lerp(rollSense, 1, lerpFactor);
			pitchSense = Mathf.Lerp(pitchSense, 1, lerpFactor);
		}

		// Arms the flags for indices 0 and 2 so the slider callbacks fired by these assignments do
		// not apply the values a second time.
		dontExecOptionsFirstTime[0] = true;
		SetRollSensitivity(rollSense);
		RollSenseSlider.sliderValue = GetRollSensitivitySliderVal();

		dontExecOptionsFirstTime[2] = true;
		SetPitchSensitivity(pitchSense);
		PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal();
	}

	/// <summary>
	/// Mean of the live roll and pitch sensitivities; ChangeRollPitchSensitivityExternal uses it as
	/// the pivot.
	/// </summary>
	public float GetCrtAverageSensitivity()
	{
		return (Useful.RollSensitivity + Useful.PitchSensitivity) * 0.5f;
	}

	#endregion

	#region Custom Presets

	private void OnSaveToPresetA()
	{
		SaveToPreset(IdxCustomPresetA, CustomPresetAKey);
	}

	private void OnSaveToPresetB()
	{
		SaveToPreset(IdxCustomPresetB, CustomPresetBKey);
	}

	/// <summary>
	/// Copies the live settings into the slot and writes them to PlayerPrefs; the save also
	/// refreshes the slot's button from IsValid.
	/// </summary>
	private void SaveToPreset(int idx, string presetKey, bool playSound = true)
	{
		if (playSound)
			manager.PlayClickButtonSound();

		Presets[idx].ChangeControlPreset();
		Presets[idx].SaveControlPreset(presetKey);
	}

	/// <summary>
	/// Stores the live settings in the first empty custom slot, A before B, without a click sound.
	/// When both slots hold valid data, nothing is saved.
	/// </summary>
	public void TrySaveCurrentSettingsToPreset()
	{
		if (!Presets[IdxCustomPresetA].IsValid)
			SaveToPreset(IdxCustomPresetA, CustomPresetAKey, false);
		else if (!Presets[IdxCustomPresetB].IsValid)
			SaveToPreset(IdxCustomPresetB, CustomPresetBKey, false);
	}

	#endregion

	/// <summary>
	/// Ticks every preset that equals the live settings and unticks the rest. Several presets can
	/// be ticked at once if they hold equal values, and none are ticked when the settings match no
	/// preset.
	/// </summary>
	private void OnSettingsChange(bool playSound = true)
	{
		if (playSound)
			manager.PlayClickButtonSound();

		foreach (var preset in Presets)
		{
			if (preset.IsSameAsSettings())
			{
				preset.Checkbox.isClicked = false;
				preset.Checkbox.isChecked = true;
			}
			else if (preset.Checkbox.isChecked)
			{
				preset.Checkbox.isChecked = false;
			}
		}
	}

	#endregion

	#region Roll Input

	/// <summary>
	/// The checkbox handlers below share one pattern: filter with DontExecOptionCheck, apply the
	/// new value through its setter, then refresh the preset checks with a click sound.
	/// </summary>
	private void OnRollTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetRollInput(Useful.MobileControlMethod.Tilt);
		OnSettingsChange();
	}

	private void OnRollJoystick(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetRollInput(Useful.MobileControlMethod.Joystick);
		OnSettingsChange();
	}

	private bool GetRollJoystickCheck()
	{
		return Useful.RollInputType == Useful.MobileControlMethod.Joystick;
	}

	/// <summary>
	/// If this is first start of game, "inputType" is used for default preset
	/// </summary>
	private void SetRollInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		// With atStart the saved int wins and inputType is only the fallback. The result is then
		// written back, so the key exists after the first call.
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(RollInputKey, (int)inputType);

		Useful.RollInputType = inputType;
		// RefreshRollCurves reads the input type from Useful, so it must come after the
		// assignment.
		RefreshRollCurves();
		PlayerPrefs.SetInt(RollInputKey, (int)inputType);
	}

	#endregion

	#region Roll Output

	private void OnRollAngle(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		// Angle is stored as Circular output and angular speed as TiltAndCircular;
		// GetRollAngleCheck tests only for Circular.
		SetRollOutput(Useful.MobileControlMethod.Circular);
		OnSettingsChange();
	}

	private void OnRollAngSpeed(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetRollOutput(Useful.MobileControlMethod.TiltAndCircular);
		OnSettingsChange();
	}

	private bool GetRollAngleCheck()
	{
		return Useful.RollOutputType == Useful.MobileControlMethod.Circular;
	}

	/// <summary>
	/// If this is first start of game, "outputType" is used for default preset
	/// </summary>
	private void SetRollOutput(Useful.MobileControlMethod outputType, bool atStart = false)
	{
		if (atStart)
			outputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(RollOutputKey, (int)outputType);

		Useful.RollOutputType = outputType;
		RefreshRollCurves();
		PlayerPrefs.SetInt(RollOutputKey, (int)outputType);
	}

	#endregion

	#region Roll Sensitivity

	/// <summary>
	/// Slider handlers skip one call per armed flag, then refresh the preset checks without a
	/// sound.
	/// </summary>
	private void OnRollSensitivity(float sliderVal)
	{
		if (DontExecOptions(0))
			return;

		SetRollSensitivity(sliderVal);
		OnSettingsChange(false);
	}

	private float GetRollSensitivitySliderVal()
	{
		return Useful.RollSensitivity;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetRollSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RollSenseKey, sliderVal);

		Useful.RollSensitivity = sliderVal;
		RefreshRollCurves();
		PlayerPrefs.SetFloat(RollSenseKey, sliderVal);
	}

	#endregion

	#region Roll Smoothness

	private void OnRollSmoothness(float sliderVal)
	{
		if (DontExecOptions(1))
			return;

		SetRollSmoothness(sliderVal);
		OnSettingsChange(false);
	}

	private float GetRollSmoothnessSliderVal()
	{
		return Useful.RollSmoothness;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetRollSmoothness(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RollSmoothKey, sliderVal);

		Useful.RollSmoothness = sliderVal;
		RefreshRollCurves();
		PlayerPrefs.SetFloat(RollSmoothKey, sliderVal);
	}

	#endregion

	#region Pitch Input

	private void OnPitchTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchInput(Useful.MobileControlMethod.Tilt);
		SetPitchInvert(true); // this is the default for pitch tilt
		OnSettingsChange();
	}

	private void OnPitchJoystickInverted(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchInput(Useful.MobileControlMethod.Joystick);
		SetPitchInvert(true);
		OnSettingsChange();
	}

	private void OnPitchJoystickDirect(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchInput(Useful.MobileControlMethod.Joystick);
		SetPitchInvert(false);
		OnSettingsChange();
	}

	private bool GetPitchJoystickCheck()
	{
		return Useful.PitchInputType == Useful.MobileControlMethod.Joystick;
	}

	/// <summary>
	/// If this is first start of game, "inputType" is used for default preset
	/// </summary>
	private void SetPitchInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(PitchInputKey, (int)inputType);

		Useful.PitchInputType = inputType;
		RefreshPitchCurves();
		PlayerPrefs.SetInt(PitchInputKey, (int)inputType);
	}

	#endregion

	#region Pitch Output

	private void OnPitchAngle(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchOutput(Useful.MobileControlMethod.Circular);
		OnSettingsChange();
	}

	private void OnPitchAngSpeed(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchOutput(Useful.MobileControlMethod.TiltAndCircular);
		OnSettingsChange();
	}

	private void OnPitchElevation(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetPitchOutput(Useful.MobileControlMethod.Elevation);
		OnSettingsChange();
	}

	/// <summary>
	/// Returns 1 for Circular, 2 for TiltAndCircular and 3 for any other output; SetPreset uses it
	/// to pick the pitch mode checkbox.
	/// </summary>
	private int GetPitchModeCheck()
	{
		if (Useful.PitchOutputType == Useful.MobileControlMethod.Circular)
			return 1;
		if (Useful.PitchOutputType == Useful.MobileControlMethod.TiltAndCircular)
			return 2;
		return 3;
	}

	/// <summary>
	/// If this is first start of game, "outputType" is used for default preset
	/// </summary>
	private void SetPitchOutput(Useful.MobileControlMethod outputType, bool atStart = false)
	{
		if (atStart)
			outputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(PitchOutputKey, (int)outputType);

		Useful.PitchOutputType = outputType;
		RefreshPitchCurves();
		PlayerPrefs.SetInt(PitchOutputKey, (int)outputType);
	}

	#endregion

	#region Pitch Inverted + Keyboard

	private void OnPitchInvertedKeyboard(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		// Sets invert from the sign of val and also relabels the keys. The click sound is played
		// here because OnSettingsChange is not called.
		SetPitchInvert(val > 0, false, true);

		manager.PlayClickButtonSound();
	}

	private bool GetPitchInvertCheck()
	{
		return Useful.PitchInvert;
	}

	/// <summary>
	/// Stores the flag as 0 or 1, and with atStart a saved value wins. Only keyboard calls touch
	/// the labels, which swap text: with invert on, the up keys read Pitch Down and the down keys
	/// Pitch Up.
	/// </summary>
	public void SetPitchInvert(bool val, bool atStart = false, bool keyboard = false)
	{
		if (atStart)
			val = PlayerPrefs.GetInt(PitchInvertKey, !val ? 0 : 1) > 0;

		Useful.PitchInvert = val;
		PlayerPrefs.SetInt(PitchInvertKey, !val ? 0 : 1);

		if (keyboard)
		{
			// keyboard labels

			var valLabelUp = !val ? "Pitch\nUp" : "Pitch\nDown";
			foreach (var label in KeyboardUpLabels)
				label.text = valLabelUp;

			var valLabelDown = !val ? "Pitch\nDown" : "Pitch\nUp";
			foreach (var label in KeyboardDownLabels)
				label.text = valLabelDown;
		}
	}

	#endregion

	#region Pitch Sensitivity

	private void OnPitchSensitivity(float sliderVal)
	{
		if (DontExecOptions(2))
			return;

		SetPitchSensitivity(sliderVal);
		OnSettingsChange(false);
	}

	private float GetPitchSensitivitySliderVal()
	{
		return Useful.PitchSensitivity;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetPitchSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(PitchSenseKey, sliderVal);

		Useful.PitchSensitivity = sliderVal;
		RefreshPitchCurves();
		PlayerPrefs.SetFloat(PitchSenseKey, sliderVal);
	}

	#endregion

	#region Pitch Smoothness

	private void OnPitchSmoothness(float sliderVal)
	{
		if (DontExecOptions(3))
			return;

		SetPitchSmoothness(sliderVal);
		OnSettingsChange(false);
	}

	private float GetPitchSmoothnessSliderVal()
	{
		return Useful.PitchSmoothness;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetPitchSmoothness(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(PitchSmoothKey, sliderVal);

		Useful.PitchSmoothness = sliderVal;
		RefreshPitchCurves();
		PlayerPrefs.SetFloat(PitchSmoothKey, sliderVal);
	}

	#endregion

	#region Steer Input

	private void OnSteerTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		var m = GetSteerInput();

		// Ticking or unticking tilt keeps the current joystick mode. With no circular bit,
		// unticking gives the Joystick.
		if ((m & Useful.MobileControlMethod.Circular) != 0)
			m = val <= 0 ? Useful.MobileControlMethod.Circular : Useful.MobileControlMethod.TiltAndCircular;
		else
			m = val <= 0 ? Useful.MobileControlMethod.Joystick : Useful.MobileControlMethod.Tilt;

		SetSteerInput(m);
		OnSettingsChange();
	}

	private void OnSteerJoystickXAxis(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		var m = GetSteerInput();

		// If the Tilt bit is set the result is Tilt, otherwise Joystick, so the circular mode is
		// dropped either way.
		if ((m & Useful.MobileControlMethod.Tilt) != 0)
			m = Useful.MobileControlMethod.Tilt;
		else
			m = Useful.MobileControlMethod.Joystick;

		SetSteerInput(m);
		OnSettingsChange();
	}

	private void OnSteerJoystickCircular(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		var m = GetSteerInput();

		// Adds the circular mode while keeping tilt: TiltAndCircular if the Tilt bit is set,
		// otherwise Circular.
		if ((m & Useful.MobileControlMethod.Tilt) != 0)
			m = Useful.MobileControlMethod.TiltAndCircular;
		else
			m = Useful.MobileControlMethod.Circular;

		SetSteerInput(m);
		OnSettingsChange();
	}

	private Useful.MobileControlMethod GetSteerInput()
	{
		return Useful.SteerInputType;
	}

	/// <summary>
	/// If this is first start of game, "inputType" is used for default preset
	/// </summary>
	private void SetSteerInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(SteerInputKey, (int)inputType);

		// Steering has no graph, so unlike the roll and pitch setters nothing is rebuilt.
		Useful.SteerInputType = inputType;
		PlayerPrefs.SetInt(SteerInputKey, (int)inputType);
	}

	#endregion

	#region Steer Speed Depend

	private void OnSteerSpeedDepend(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetSteerSpeedDepend(val > 0);
		OnSettingsChange();
	}

	private bool GetSteerSpeedDependCheck()
	{
		return Useful.SteerDependsOnSpeed;
	}

	public void SetSteerSpeedDepend(bool val, bool atStart = false)
	{
		// Boolean settings are saved as 0 or 1 ints; with atStart the saved one wins over val.
		if (atStart)
			val = PlayerPrefs.GetInt(SteerDependKey, !val ? 0 : 1) > 0;

		Useful.SteerDependsOnSpeed = val;
		PlayerPrefs.SetInt(SteerDependKey, !val ? 0 : 1);
	}

	#endregion

	#region Steer Smooth

	private void OnSteerSmooth(int val)
	{
		if (DontExecOptionCheck(val))
			return;

		SetSteerSmooth(val > 0);
		OnSettingsChange();
	}

	private bool GetSteerSmoothCheck()
	{
		return Useful.SteerSmooth;
	}

	public void SetSteerSmooth(bool val, bool atStart = false)
	{
		if (atStart)
			val = PlayerPrefs.GetInt(SteerSmoothKey, !val ? 0 : 1) > 0;

		Useful.SteerSmooth = val;
		PlayerPrefs.SetInt(SteerSmoothKey, !val ? 0 : 1);
	}

	#endregion

	#region Steer Sensitivity

	private void OnSteerSensitivity(float sliderVal)
	{
		if (DontExecOptions(4))
			return;

		SetSteerSensitivity(sliderVal);
		OnSettingsChange(false);
	}

	private float GetSteerSensitivitySliderVal()
	{
		return Useful.SteerSensitivity;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetSteerSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(SteerSenseKey, sliderVal);

		Useful.SteerSensitivity = sliderVal;
		PlayerPrefs.SetFloat(SteerSenseKey, sliderVal);
	}

	#endregion

	#region Move Sensitivity

	private void OnMoveSensitivity(float sliderVal)
	{
		if (DontExecOptions(5))
			return;

		SetMoveSensitivity(sliderVal);
		OnSettingsChange(false);
	}

	private float GetMoveSensitivitySliderVal()
	{
		return Useful.MoveSensitivity;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetMoveSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(MoveSenseKey, sliderVal);

		Useful.MoveSensitivity = sliderVal;
		PlayerPrefs.SetFloat(MoveSenseKey, sliderVal);
	}

	#endregion

	#region Rotate Sensitivity

	private void OnRotateSensitivity(float sliderVal)
	{
		if (DontExecOptions(6))
			return;

		SetRotateSensitivity(sliderVal);
		OnSettingsChange(false);
	}

	private float GetRotateSensitivitySliderVal()
	{
		return Useful.RotateSensitivity;
	}

	/// <summary>
	/// If this is first start of game, "sliderVal" is used for default settings
	/// </summary>
	private void SetRotateSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RotateSenseKey, sliderVal);

		Useful.RotateSensitivity = sliderVal;
		PlayerPrefs.SetFloat(RotateSenseKey, sliderVal);
	}

	#endregion

	#region Preset Curves

	/// <summary>
	/// Regenerates the roll response points in Useful and moves one dot per point inside
	/// RollGraphArea. With width 108 and border 10 the plot is 88 units wide. A tilt axis is scaled
	/// by 88/90, so 90 lands on the far edge; any other axis is scaled by 88, so 1 does. X scaling
	/// follows the input type and Y scaling the output type.
	/// </summary>
	private void RefreshRollCurves()
	{
		Useful.GenerateRollCurves();

		float grWidth = GraphsWidth - GraphsBorder * 2f; // included left and right borders
		float grWRatio = grWidth / (Useful.RollInputType != Useful.MobileControlMethod.Tilt ? 1f : 90f); // X axis
		float grHRatio = grWidth / (Useful.RollOutputType != Useful.MobileControlMethod.Circular ? 1f : 90f); // Y axis
		float grX = RollGraphArea.localPosition.x + GraphsBorder;
		float grY = RollGraphArea.localPosition.y + GraphsBorder;

		// Only as many dots as both arrays share are moved, so a short array on either side cannot
		// index past the other.
		int arrayLength = Mathf.Min(RollGraphDots.Length, Useful.RollInputOutput.Length);
		for (int i = 0; i < arrayLength; ++i)
		{
			var p = Useful.RollInputOutput[i];
			Useful.ChangeTransformLocalPos(RollGraphDots[i], Useful.ElemName.XY, new float[] { grX + grWRatio * p.x, grY + grHRatio * p.y });
		}
	}

	private void RefreshPitchCurves()
	{
		Useful.GeneratePitchCurves();

		float grWidth = GraphsWidth - GraphsBorder * 2f; // included left and right borders
		float grWRatio = grWidth / (Useful.PitchInputType != Useful.MobileControlMethod.Tilt ? 1f : 90f); // X axis
		// Unlike roll, pitch Y uses the 0..1 scale only for TiltAndCircular; Circular and
		// Elevation outputs are both scaled as 0..90.
		float grHRatio = grWidth / (Useful.PitchOutputType == Useful.MobileControlMethod.TiltAndCircular ? 1f : 90f); // Y axis
		float grX = PitchGraphArea.localPosition.x + GraphsBorder;
		float grY = PitchGraphArea.localPosition.y + GraphsBorder;

		int arrayLength = Mathf.Min(PitchGraphDots.Length, Useful.PitchInputOutput.Length);
		for (int i = 0; i < arrayLength; ++i)
		{
			var p = Useful.PitchInputOutput[i];
			Useful.ChangeTransformLocalPos(PitchGraphDots[i], Useful.ElemName.XY, new float[] { grX + grWRatio * p.x, grY + grHRatio * p.y });
		}
	}

	#endregion
}
