/*
 * Runs a signal search: the player flies toward a target, and a custom detector UI reports at
 * timed checks whether the flat distance is shrinking or growing, with a beep and a pulsing
 * sprite. Preparation reads the aircraft and target, instantiates the detector prefab and looks up
 * its label and sprite children by name. Update works as a timer-driven state machine. checkTimer
 * counts down to the next range check and beepTimer hides the sprite after each pulse. checkTimer
 * set to float.MaxValue marks the found state, in which beepTimer instead delays the success call.
 * OnDestroy removes the UI and the sound source.
 */
using UnityEngine;

/// <summary>
/// This script controls the use of the Signal Detector Mission
/// </summary>
public class ModSignalDetector : ModMission
{
    #region Properties

    private Mission mission;
    private AircraftPhysics aircraft;
    private Transform targetSignal;
    private PanelGame gamePanel;
    private GameObject detectorUI;
    private UILabel rangeLabel;
    private UISprite beepSprite;
    private AudioSource beepSource;
    /// <summary>
    /// Counts down to the next range check, and float.MaxValue marks that the target was found.
    /// </summary>
    private float checkTimer = 0.0f;
    /// <summary>
    /// Holds the sprite pulse length while searching and the delay before mission success once
    /// found.
    /// </summary>
    private float beepTimer = 0.0f;
    /// <summary>
    /// Starts at float.MaxValue, so the first check always reports getting closer.
    /// </summary>
    private float lastDist = float.MaxValue;

    [Space(5f)]
    public GameObject PrefabDetectorUI = null;
    /// <summary>
    /// Seconds between checks at or beyond CloseRange, while TimeCheckRangeClose applies at zero
    /// distance.
    /// </summary>
    public float TimeCheckRange = 2.0f;
    public float TimeCheckRangeClose = 0.4f;
    public float CloseRange = 4.0e3f;
    /// <summary>
    /// A find needs a flat distance below FoundRange and the aircraft above the target by less than
    /// FoundAltitude.
    /// </summary>
    public float FoundRange = 8.0e2f;
    public float FoundAltitude = 1.6e3f;
    public string NameRangeLabel = "RangeLabel";
    public string NameBeepSprite = "BeepSprite";

    [Space(5f)]
    public AudioClip BeepClip = null;
    [Range(0.0f, 1.0f)]
    public float BeepVolume = 0.5f;
    [Range(0.0f, 0.7f)]
    public float BeepPitchVariation = 0.2f;

    #endregion Properties

	#region Methods

	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
        this.mission = mission;
        int idxModParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxModParam >= 0)
        {
            // Mission preparations.
            Mission.MsParam param = mo.Params[idxModParam];
            int[] ids = param.ParseMultipleIntValues();
            aircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(ids[0]);
            targetSignal = mission.GetMissionGameObject(ids[1]).transform;

            // Preparations to display the detector UI.
            gamePanel = Useful.UseGamePanel;
            Transform trDetectorUI = CreateCustomMissionUI(PrefabDetectorUI, gamePanel);
            detectorUI = trDetectorUI.gameObject;
            // The prefab must contain children with these exact names for the label and sprite
            // lookups.
            rangeLabel = trDetectorUI.FindChild(NameRangeLabel).GetComponent<UILabel>();
            beepSprite = trDetectorUI.FindChild(NameBeepSprite).GetComponent<UISprite>();
            beepSource = Useful.AddSoundEffect(gameObject, BeepClip, false, BeepVolume, 1.0f);
        }
        else
        {
            enabled = false;
        }
    }

    private void OnDestroy()
    {
        if (detectorUI != null)
        {
            Destroy(detectorUI);
            detectorUI = null;
        }
        Useful.RemoveSoundSource(beepSource);
    }

    private void Update()
    {
        // Check if mission is completed.
        if (checkTimer == float.MaxValue)
        {
            beepTimer -= Time.deltaTime;
            if (beepTimer <= 0.0f)
            {
                // Called once, because the component disables itself right afterwards.
                mission.MissionsMng.OnMissionOver(true, "S.O.S. signal source found!");

                // Keep the player power up (so the start eng button is not needed if the aircraft was off).
                AircraftUserInput inputCrt = aircraft.GetComponent<AircraftUserInput>();
                inputCrt.ReceiveThrottleInput(new Vector2(0.0f, 1.0f));
                inputCrt.Limited = LimitedControl.FlyByWire;

                // Stop executing this script
                enabled = false;
            }
            return;
        }

        // Look for signal through checkpoint-like logic.
        if (aircraft.IsAboveGndOrFast)
        {
            checkTimer -= Time.deltaTime;
            if (checkTimer <= 0.0f)
            {
                // Aircraft minus target, so y is positive when the aircraft is above the target.
                Vector3 planarDist = aircraft.Position - targetSignal.position;
                float distSearched = Useful.GetPlanarVector2D(planarDist).magnitude; // Flat distance.
                // Example: a flat distance of 500 with the aircraft 1000 above counts as found
                // with the defaults, while any height at or below the target does not.
                if (distSearched < FoundRange && planarDist.y < FoundAltitude && planarDist.y > 0.0f)
                {
                    Color color = Useful.UseUIManager.ImportantColor;
                    rangeLabel.text = "FOUND!";
                    rangeLabel.color = color;
                    beepSprite.color = color;
                    beepSprite.enabled = true;
                    // The float.MaxValue sentinel switches the next frames into the found branch,
                    // and the aircraft gets 3 s before the mission ends.
                    checkTimer = float.MaxValue;
                    beepTimer = 3.0f;
                    gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);
                    FollowCams cam = Useful.UseFollowCams;
                    cam.SelectCamPivot(CamPivot.Flavour.Forward_Floating);
                    cam.SetTrackOther(targetSignal, -20.0f);
                }
                else
                {
                    // An equal distance counts as getting closer.
                    if (distSearched <= lastDist)
                    {
                        Color color = Useful.UseUIManager.ImportantColor;
                        rangeLabel.text = "GETTING CLOSER";
                        rangeLabel.color = color;
                        beepSprite.color = color;
                        beepSource.pitch = 1.0f + BeepPitchVariation;
                    }
                    else
                    {
                        rangeLabel.text = "MOVING FARTHER";
                        rangeLabel.color = Color.red;
                        beepSprite.color = Color.red;
                        beepSource.pitch = 1.0f - BeepPitchVariation;
                    }
                    beepSource.Play();
                    beepSprite.enabled = true;
                    lastDist = distSearched;
                    float normalizedDist = Mathf.InverseLerp(0.0f, CloseRange, distSearched);
                    // Example: CloseRange 4000 and a distance of 1000 give 0.25, so checkTimer is
                    // 0.4 + 0.25 × 1.6 = 0.8 s. Any distance of 4000 or more gives 2 s.
                    checkTimer = Mathf.Lerp(TimeCheckRangeClose, TimeCheckRange, normalizedDist);
                    beepTimer = 0.2f;
                }
            }

            // Hide beep if time passed (to create pulsation).
            else if (beepTimer > 0.0f)
            {
                // This runs only in frames where no check fired, and it hides the sprite after its
                // 0.2 s pulse.
                beepTimer -= Time.deltaTime;
                if (beepTimer <= 0.0f)
                {
                    beepSprite.enabled = false;
                }
            }
        }
        else if (mission.CrtControllable.PhysSystem == aircraft && aircraft.ForwardSpeed < 0.1f)
        {
            // Shown only when on the ground, while the player controls this aircraft and it is
            // nearly stationary.
            rangeLabel.text = "TAKEOFF";
        }
    }

	#endregion Methods
}
