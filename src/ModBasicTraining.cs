/*
 * Runs a flight-training tutorial in which the aircraft starts with every control axis locked and
 * holding a fixed speed. The On-named handlers unlock the axes step by step through
 * userInput.Limited and keep a tutorial sensitivity slider in step with the controls menu. Button
 * events set units, control preset, pitch inversion, or close the mission, and animation events
 * recolour parts of the current tutorial message. Enabling a checkpoint series marks its two
 * silent triggers reached and moves its visible checkpoints ahead of the aircraft, keeping their
 * formation around the first one.
 */
using UnityEngine;
using System.Text;
using System;

public class ModBasicTraining : ModTraining {

    [Space(5)]
    public float DistToCheckpoint = 1000f;
    public float MinAltitude = 2500f;
    public float MaxAltitude = 6500f;
    public float AutoSpeed = 600f;
    [Space(5)]
    public float WarningMessagesYOffset = -80;

    AircraftUserInput       userInput;
    AircraftPhysics         aircraft;

    /// <summary>
    /// One entry per line of the ModMissionData parameter. Index 0 is used by OnEnableCheckpoints
    /// and index 1 by OnEnableFinalCheckpoints. It stays null when the mission object has no such
    /// parameter.
    /// </summary>
    SeriesOfCheckpoints[]   seriesCheckpoints;

    MenuControls            controlsMenu;
    UISlider                sensitivitySlider;
    /// <summary>
    /// Set around writes made by this code to the slider, so that OnSensitivity returns early if
    /// the write fires it, instead of pushing the value back into the controls menu.
    /// </summary>
    bool                    supressSenseSlider = false;
    /// <summary>
    /// Set on any frame where the game is paused. The first unpaused frame then reloads the slider
    /// from the controls menu.
    /// </summary>
    bool                    toResetSenseSlider = false;
    /// <summary>
    /// Selects the sensitivity slot: 0 for the tilt preset, 1 for preset 3 and any other non-zero
    /// preset.
    /// </summary>
    int                     idxSensitivity = 0;
    float[]                 sensitivity;

    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        base.PrepareBeforeMission(mission, mo);

        userInput       = mission.CrtControllable as AircraftUserInput;
        userInput.Limited = LimitedControl.All; // disables all controls 
        aircraft        = userInput.PhysSystem as AircraftPhysics;
        // From here on the aircraft holds AutoSpeed (600 by default) on its own while the player
        // has no control.
        aircraft.SetWantedSpeed(AutoSpeed, 0.02f, true);


        int idxParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if(idxParam >= 0)
        {
            Mission.MsParam param = mo.Params[idxParam];
            
            // each line contains the ids of the checkpoints of one series
            
            var lines = param.SplitMultilineValues();
            // Example: the lines "1 2 3 4" and "5 6 7" give two series. In each, the first two ids
            // are silent triggers and the rest are visible checkpoints.
            seriesCheckpoints = new SeriesOfCheckpoints[lines.Count];
            for(int i=0; i<lines.Count; i++)
            {
                var checkpointIdxes = param.ParseMultipleIntValues(lines[i]);
                seriesCheckpoints[i] = new SeriesOfCheckpoints(checkpointIdxes, mission);
            }              
        }

        gamePanel.SetStoredCamFlavour(CamPivot.Flavour.Forward_Floating, PhysTypeSystem.Aircraft);  // init camera configuration 

        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;
        gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1);

        // Takes the first UISlider under the tutorial, inactive ones included, and routes its
        // messages to this GameObject.
        UISlider[] childSliders = tutorial.GetComponentsInChildren<UISlider>(true);
        if(childSliders.Length > 0)
        {
            sensitivitySlider = childSliders[0];
            sensitivitySlider.eventReceiver = gameObject;
        }
        // Both slots stay 0 until OnEnablePitchControl or OnSetMixedControlMethod fills them.
        sensitivity = new float[2];
        controlsMenu = Useful.UseUIManager.ControlsMenu;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The warning display belongs to the shared game panel, so its offset is put back to 0
        // when this object is destroyed.
        gamePanel.WarnDisplay.CustomYOffset = 0f;
    }

    void Update()
    {
        // A time scale at or below 1e-6 counts as paused.
        if(Time.timeScale > 1e-6f) 
        {
            if(toResetSenseSlider && sensitivitySlider != null)
            {
                sensitivity[idxSensitivity] = controlsMenu.GetCrtAverageSensitivity();
                supressSenseSlider = true;
                    sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
                supressSenseSlider = false;
                toResetSenseSlider = false;
            }
        }else toResetSenseSlider = true;
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        switch(idxBttnEvent) 
        {
        // Cases 1 to 3 pass 0, 0.5 or 1 to SetUnitsMeasure.
        case  1: SetMeasurementSystem(0f); break;
        case  2: SetMeasurementSystem(0.5f); break;
        case  3: SetMeasurementSystem(1f); break;
        case  4: 
            SetControlMethod(0, trySave: true); // tilt control is implicit first option in the ControlsMenu
            break;
        case  5: SetPitchInverted(true); break;         // pitch inverted
        case  6: SetPitchInverted(false); break;        // pitch is NOT inverted
        case  7: PreferredControlMethod(0); break;
        case  8: PreferredControlMethod(3); break;
        case 1000: 
            mission.MissionsMng.OnMissionOver(true, string.Empty, false, true); 
            break;                                      // close mission 
        }
    }

    void SetMeasurementSystem(float val)
    {
        Useful.UseUIManager.SetUnitsMeasure(val); 
    }

    void SetControlMethod(int idxPreset, bool trySave = false)
    {
        // Without touch controls, preset and gameplay are left unchanged.
        if(Useful.UseTouchControls)
        {
            // When trySave is true, the current settings are saved to their preset before the
            // switch.
            if(trySave) controlsMenu.TrySaveCurrentSettingsToPreset();
            controlsMenu.SetPreset(idxPreset, false);
            // in case AI received commands, this method also grants the player to actually fly
            Useful.UseGamePanel.EnableDisableGameplay(true, false, false); 
        }
    }

    void PreferredControlMethod(int idxPreset)
    {
        SetControlMethod(idxPreset);

        if(sensitivitySlider != null)
        {
            // Preset 0 maps to slot 0 and any other preset to slot 1. The slider then shows the
            // value stored in that slot.
            idxSensitivity = idxPreset == 0 ? 0 : 1;
            sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
        }
    }

    void OnSetMixedControlMethod()
    {
        // Preset 3 goes with full control, so all axes are unlocked and its average sensitivity is
        // loaded into slot 1.
        SetControlMethod(3);

        OnEnableFullControl();

        if(sensitivitySlider != null)
        {
            idxSensitivity = 1;
            sensitivity[1] = controlsMenu.Presets[3].AverageRollPitchSense;
            supressSenseSlider = true;
                sensitivitySlider.sliderValue = sensitivity[1];
            supressSenseSlider = false;
        }
    }

    void OnEnablePitchControl()
    {
        // Tilt is calibrated before pitch is handed to the player. The slider's parent is then
        // shown.
        Useful.CalibrateTiltControl();
        userInput.Limited = LimitedControl.NoYaw;
        
        if(sensitivitySlider != null)
        {
            sensitivitySlider.transform.parent.gameObject.SetActive(true);
            idxSensitivity = 0;
            sensitivity[0] = controlsMenu.Presets[0].AverageRollPitchSense;
            supressSenseSlider = true;
                sensitivitySlider.sliderValue = sensitivity[0];
            supressSenseSlider = false;
        }
    }

    void OnEnableRollControl()
    {
        userInput.Limited = LimitedControl.NoPitch;
    }

    void OnEnableYawControl()
    {
        userInput.Limited = LimitedControl.RollPitch;
    }

    void OnEnableFullControl()
    {
        userInput.Limited = LimitedControl.Unlimited; // enables Roll Pitch and Yaw
    }

    void OnDisableAllControls()
    {
        userInput.Limited = LimitedControl.All;
    }

    void OnSensitivity(float slider)
    {
        if(supressSenseSlider) return;
        
        controlsMenu.ChangeRollPitchSensitivityExternal(slider);
        // The value is applied to the controls menu and kept in the current slot, so that
        // switching presets can restore it.
        sensitivity[idxSensitivity] = slider;
    }

    void SetPitchInverted(bool val)
    {
        controlsMenu.SetPitchInvert(val, false, false);
    }

    public override void ExecuteAnimationEvent(int idxAnimEvent)
    {
        if(tutorial.CurrentBox == null) return;

        UILabel label = tutorial.CurrentBox.GetMessageLabel();
        if(label == null) return;

        string content = label.text;
        // Each index points six characters before its marker. Example: if "]1" starts at position
        // 10, idx1 is 4, and the characters at 4, 5, 8 and 9 are overwritten.
        int idx1 = content.IndexOf("]1") - 6;
        int idx2 = content.IndexOf("]2") - 6;
        int idx3 = content.IndexOf("]3") - 6;

        // The shared builder is cleared before the label text is copied in.
        StringBuilder sb = Useful.StrBuilder;
        sb.Remove(0, sb.Length);
        sb.Append(content);

        char red;
        char green;
        char blue;
        // Event n writes '0' into block n and 'F' into the other two blocks. Any other event
        // writes 'F' into all three blocks.
        if(idxAnimEvent == 1) { red = '0'; green = 'F'; blue = 'F'; }
        else if(idxAnimEvent == 2) { green = '0'; red = 'F'; blue = 'F'; }
        else if(idxAnimEvent == 3) { blue = '0'; red = 'F'; green = 'F'; }
        else { red = 'F'; green = 'F'; blue = 'F'; }

        sb[idx1] = sb[idx1 + 1] = sb[idx1 + 4] = sb[idx1 + 5] = red;
        sb[idx2] = sb[idx2 + 1] = sb[idx2 + 4] = sb[idx2 + 5] = green;
        sb[idx3] = sb[idx3 + 1] = sb[idx3 + 4] = sb[idx3 + 5] = blue;

        label.text = sb.ToString();
    }

    void OnEnableCheckpoints()
    {
        EnableCheckpointsSeries(0);
    }

    void OnEnableFinalCheckpoints()
    {
        EnableCheckpointsSeries(1);
    }

    void EnableCheckpointsSeries(int idxSeries)
    {
        seriesCheckpoints[idxSeries].PrepareCheckpoints(aircraft.transform, DistToCheckpoint, MinAltitude, MaxAltitude);
    }

    /// <summary>
    /// Holds two silent triggers and the visible checkpoints. Visibles[0] leads, and the others
    /// keep their pose relative to it.
    /// </summary>
    private sealed class SeriesOfCheckpoints
    {
        public CheckpointTrigger    Silent1;
        public CheckpointTrigger    Silent2;
        public Checkpoint[]         Visibles;

        public SeriesOfCheckpoints(int[] checkpointsIds, Mission mission)
        {
            Silent1 = mission.GetCheckpoint(checkpointsIds[0]) as CheckpointTrigger;
            Silent2 = mission.GetCheckpoint(checkpointsIds[1]) as CheckpointTrigger;

            // Ids after the first two become visible checkpoints. PrepareCheckpoints reads
            // Visibles[0], so a line needs at least three ids.
            int count = checkpointsIds.Length - 2;
            Visibles = new Checkpoint[count];
            for(int i=0; i<count; i++) Visibles[i] = mission.GetCheckpoint(checkpointsIds[i+2]);
        }

        public void PrepareCheckpoints(Transform transform, float dist, float minAlt, float maxAlt)
        {
            Silent1.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            Silent2.Trigger = CheckpointTrigger.TriggerType.ExternalReached;

            Transform cp = Visibles[0].transform;           // squad leader
            // Stores three vectors per follower in the leader's local space: position, forward and
            // up. They are saved before the leader moves so the formation can be rebuilt
            // afterwards.
            Vector3[] localBackup = new Vector3[(Visibles.Length - 1) * 3];
            int localsStartIdx, followersStartIdx;
            Transform followerCheckpointTransform;
            for(int idx = 1; idx < Visibles.Length; idx++)
            {
                followersStartIdx = (idx - 1) * 3;
                followerCheckpointTransform = Visibles[idx].transform;
                localBackup[localsStartIdx = followersStartIdx + 0] = cp.InverseTransformPoint(followerCheckpointTransform.position);
                localBackup[localsStartIdx + 1] = cp.InverseTransformDirection(followerCheckpointTransform.forward);
                localBackup[localsStartIdx + 2] = cp.InverseTransformDirection(followerCheckpointTransform.up);
            }

            Vector3 nPos = transform.position;
            
            Vector3 nDir = transform.forward;
            // When forward is near zero length, up is used as the heading.
            if(nDir.sqrMagnitude < 1e-6f) nDir = transform.up;

            Vector3 nDirPlanar = Useful.GetPlanarVector(nDir);

            // Adds the planar part to the heading before normalising, which weighs horizontal
            // travel more than the raw forward vector does. The planar vector is normalised on its
            // own for the move and the facing.
            nDir = (nDir + nDirPlanar).normalized;
            nDirPlanar.Normalize();

            // give ample altitude clearance
            float originY = Useful.UseOriginY;
            // Example with defaults: aircraft at origin+1000, nDir.y 0.5 and dist 1000 give 1500,
            // which is clamped up to origin+2500. The next line then moves the point 1000 + 1500 =
            // 2500 horizontally, so the climb is spread over more distance.
            float newY = Mathf.Clamp(nPos.y + nDir.y * dist, minAlt + originY, maxAlt + originY);
            nPos += nDirPlanar * (dist + Mathf.Abs(nPos.y - newY));
            nPos.y = newY;

            cp.position = nPos;
            // The leader faces along the horizontal heading only.
            cp.rotation = Quaternion.LookRotation(nDirPlanar);

            for (int idx = 1; idx < Visibles.Length; idx++)
            {
                followersStartIdx = (idx - 1) * 3;
                followerCheckpointTransform = Visibles[idx].transform;
                // Rebuilds each follower from the saved local vectors using the leader's new pose.
                followerCheckpointTransform.position = cp.TransformPoint(localBackup[localsStartIdx = followersStartIdx + 0]);
                followerCheckpointTransform.rotation = Quaternion.LookRotation(cp.TransformDirection(localBackup[localsStartIdx + 1]), 
                                                                               cp.TransformDirection(localBackup[localsStartIdx + 2]));
            }
        }
    }
}
