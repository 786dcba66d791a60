// The controls screen's touch group: roll, pitch and steer methods, their sensitivity sliders and the custom presets' save buttons.
using UnityEngine;

public static partial class MainScene
{
    /// <summary>
    /// The touch options in the mobile group, each sending to the controls menu: radio groups for
    /// the roll and pitch input and output and the steer joystick, toggles for steer tilt, speed
    /// dependence and smoothing, the sensitivity sliders, and "SaveToPresetAButton" /
    /// "SaveToPresetBButton".
    /// </summary>
    private static void BuildTouchControls(MenuControls menu)
    {
        GameObject go = menu.gameObject;
        Transform mobile = menu.GroupMobile.transform;
        Transform rollIn = Child(mobile, "RollInput").transform, rollOut = Child(mobile, "RollOutput").transform;
        menu.RollTiltCheckbox = Radio(rollIn, "RollTiltCheckbox", "TILT", go, "OnRollTilt");
        menu.RollJoystickCheckbox = Radio(rollIn, "RollJoystickCheckbox", "JOYSTICK", go, "OnRollJoystick");
        menu.RollAngleCheckbox = Radio(rollOut, "RollAngleCheckbox", "ANGLE", go, "OnRollAngle");
        menu.RollAngSpeedCheckbox = Radio(rollOut, "RollAngSpeedCheckbox", "ANGULAR SPEED", go, "OnRollAngSpeed");
        menu.RollSenseSlider = Slider(mobile, "RollSenseSlider", go, "OnRollSensitivity", 0);
        menu.RollSmoothSlider = Slider(mobile, "RollSmoothSlider", go, "OnRollSmoothness", 0);

        Transform pitchIn = Child(mobile, "PitchInput").transform, pitchOut = Child(mobile, "PitchOutput").transform;
        menu.PitchTiltCheckbox = Radio(pitchIn, "PitchTiltCheckbox", "TILT", go, "OnPitchTilt");
        menu.PitchJoystickInvertedCheckbox = Radio(pitchIn, "PitchJoystickInvertedCheckbox", "JOYSTICK INVERTED", go, "OnPitchJoystickInverted");
        menu.PitchJoystickDirectCheckbox = Radio(pitchIn, "PitchJoystickDirectCheckbox", "JOYSTICK DIRECT", go, "OnPitchJoystickDirect");
        menu.PitchAngleCheckbox = Radio(pitchOut, "PitchAngleCheckbox", "ANGLE", go, "OnPitchAngle");
        menu.PitchAngSpeedCheckbox = Radio(pitchOut, "PitchAngSpeedCheckbox", "ANGULAR SPEED", go, "OnPitchAngSpeed");
        menu.PitchElevationCheckbox = Radio(pitchOut, "PitchElevationCheckbox", "ELEVATION", go, "OnPitchElevation");
        menu.PitchSenseSlider = Slider(mobile, "PitchSenseSlider", go, "OnPitchSensitivity", 0);
        menu.PitchSmoothSlider = Slider(mobile, "PitchSmoothSlider", go, "OnPitchSmoothness", 0);

        Transform steerStick = Child(mobile, "SteerJoystick").transform;
        menu.SteerTiltCheckbox = Checkbox(mobile, "SteerTiltCheckbox", "STEER TILT", go, "OnSteerTilt");
        menu.SteerJoystickXAxisCheckbox = Radio(steerStick, "SteerJoystickXAxisCheckbox", "JOYSTICK X AXIS", go, "OnSteerJoystickXAxis");
        menu.SteerJoystickCircularCheckbox = Radio(steerStick, "SteerJoystickCircularCheckbox", "JOYSTICK CIRCULAR", go, "OnSteerJoystickCircular");
        menu.SteerDependCheckbox = Checkbox(mobile, "SteerDependCheckbox", "STEER BY SPEED", go, "OnSteerSpeedDepend");
        menu.SteerSmoothCheckbox = Checkbox(mobile, "SteerSmoothCheckbox", "SMOOTH STEER", go, "OnSteerSmooth");
        menu.SteerSenseSlider = Slider(mobile, "SteerSenseSlider", go, "OnSteerSensitivity", 0);
        menu.MoveSenseSlider = Slider(mobile, "MoveSenseSlider", go, "OnMoveSensitivity", 0);
        menu.RotateSenseSlider = Slider(mobile, "RotateSenseSlider", go, "OnRotateSensitivity", 0);

        Button(mobile, "SaveToPresetAButton", "SAVE TO A", go, "OnSaveToPresetA");
        Button(mobile, "SaveToPresetBButton", "SAVE TO B", go, "OnSaveToPresetB");
    }

    // One option of a radio group (the group's root holds its options).
    private static UICheckbox Radio(Transform group, string name, string text, GameObject receiver, string function)
    {
        UICheckbox box = Checkbox(group, name, text, receiver, function);
        box.radioButtonRoot = group;
        return box;
    }
}
