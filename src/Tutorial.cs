using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Holds a list of steps determining a tutorial - each 'step' is drawn as a message, triggered as a whole,
/// and can contain conditions to trigger the message for each step, and conditions
/// to trigger the next message (each step has a list of conditions for appearing and for exiting)
/// (ex. appear on gear down, exit on throttle up; appear immediately, exit after some time; etc).
/// Plug a tutorial to a training mod (exs: Free Flight, Takeoff Roll).
/// </summary>
public class Tutorial : MonoBehaviour
{
    // Properties
    public static readonly string NameInfoTextLabel = "MessageLabel"; // child in mesage box holding the info text
    public bool IsOn { get; private set; }
    public int CurrentBoxIdx 
    { 
        get { return crtBoxIdx; }
    }
    public TutorialBox CurrentBox
    { 
        // This is null once the sequence has finished or if it was empty (index -1).
        get { return crtBoxIdx < 0 ? null : SequenceBoxes[crtBoxIdx]; }
    }

    // Public - Assigned in Inspector, must be configured for each tutorial
    public int TutorialIdx;
    public List<TutorialBox> SequenceBoxes = new List<TutorialBox>();
    public bool ForMobiles = true;

    // Ct
    public const int IdxBttnEventFinishTutorial = 1000;
    // Time scale
    private const float SlowedDownTimeScale = 0.2f;
    const float SlowedDownTimeScaleSpeed = 2.0f;
    const float SlowDownStartCountTime = 1.0f; // after how long since message activate to start time scale (allow some time for player to read)
    /// <summary>
    /// The slowdown counter starts at 1.0 on activation and slowdown is requested after 1.2, so
    /// this gap only adds a short delay.
    /// </summary>
    const float SlowDownEndCountTime = SlowDownStartCountTime + 0.2f; // after how long since message activate  to end time scale (must be > SlowDownStartCountTime) (allow some anim time)
    // Messages
    private const float InteractParamPlaySound = 1; // type: InteractionParam 
    // Units
    private const float MpsToKph = 3.6f;
    private const float RadToDeg = 57.29578f;
   
    // Private data
    private int crtBoxIdx;
    private bool crtBoxOn;
    private float timeWaitEnter;
    private float timeWaitExit;
    private ModTraining mod;
    private PanelGame gamePanel;
    private PhysSystem physSystem;
    private Animation ownAnimation;
    private AnimationState animState;
    private GameObject lastButtonPressed; // reset on a box's activate, and when reaching a 'final' button listener - either condition returns true or Exit 'button' is pressed


    // Init OnDestroy
    
    public void Init(ModTraining mod, PanelGame gamePanel, Controllable controllable)
    {
        this.mod = mod;
        this.gamePanel = gamePanel;
        physSystem = controllable.PhysSystem;

        ownAnimation = GetComponent<Animation>();

        Transform tra = transform.FindChild("Anchor-Left");
        if (tra != null)
        {
            // The side anchors are aligned with the game panel's anchors so message boxes follow
            // the same screen edges.
            Useful.ChangeTransformLocalPos(tra, Useful.ElemName.X, gamePanel.AnchorLeft.localPosition.x);
        }

        tra = transform.FindChild("Anchor-Right");
        if (tra != null)
        {
            Useful.ChangeTransformLocalPos(tra, Useful.ElemName.X, gamePanel.AnchorRight.localPosition.x);
        }

        // The tutorial takes over the controllable's UI state so it can show and hide panel blocks
        // itself.
        controllable.StateUI = ControlStatusUI.Managed;

        IsOn = true;
        if (SequenceBoxes.Count > 0)
        {
            crtBoxIdx = 0;
            crtBoxOn = false;
            timeWaitEnter = 0;
            timeWaitExit = 0;

            // Every box starts hidden. Event receivers that are set get the mod as target, and the
            // struct copy is written back because EventReceivers is a value that must be
            // reassigned.
            foreach (TutorialBox box in SequenceBoxes)
            {
                box.Deactivate(this);

                Useful.EventReceivers receivers = box.EventReceiver;
                if (!receivers.IsInactive)
                {
                    receivers.ReceiverObject = mod.gameObject;
                    box.EventReceiver = receivers;
                }
            }
        }
        else
        {
            crtBoxIdx = -1;
        }

        lastButtonPressed = null;
    }

    void OnDestroy()
    {
        foreach (TutorialBox box in SequenceBoxes)
        {
            box.Deactivate(this, true);
        }
    }

    // Update
    private void Update()
    {
        if (!IsOn || crtBoxIdx < 0)
        {
            return;
        }
        
        // Time scale is read here both as a pause check and as the base value for the transition
        // below.
        float secs = Time.timeScale;

        // A zero time scale means the game is paused: no condition is evaluated and no timer
        // advances.
        if (secs <= 0)
        {
            return;
        }

        // Real (unscaled) delta is used so the wait timers and the time-scale ramp are not
        // stretched by the slowdown this class applies itself.
        float dt = Useful.RealDT;
        // Default +1 means "restore normal time", so any frame without an explicit slowdown
        // request pulls the time scale back up toward 1.
        float slowDownSecs = 1.0f;
        TutorialBox crtBox = SequenceBoxes[crtBoxIdx];

        // message not showing yet
        if (!crtBoxOn)
        {
            // Enter time keeps accumulating until the enter conditions pass, so TimeWait_ms on
            // enter counts from the moment the previous step ended.
            timeWaitEnter += dt; // counts since past message ended (used for TimeWait_ms condition)

            // activate?
            if (EvaluateConditions(crtBox, true/*enter*/))
            {
                crtBox.Activate(this);
                lastButtonPressed = null;
                crtBoxOn = true;
                timeWaitExit = 0;

                if (ownAnimation != null && crtBox.MessageBox != null)
                {
                    // The animation clip is looked up by the message box's GameObject name, so
                    // each clip must be named after its box.
                    animState = ownAnimation[crtBox.MessageBox.name];
                }
            }
            // should ignore it, and skip to the next one?
            else if (EvaluateConditions(crtBox, false/*exit*/))
            {
                crtBox.ShowHideUIBlocks(this, false);
                crtBox.EventReceiver.SendMessage();
                // Skipping a step without showing it still fires its event receiver (with no box
                // argument), hides its listed UI blocks and moves on; after the last step the
                // index becomes -1 and Update stops doing anything.
                crtBoxIdx = crtBoxIdx >= SequenceBoxes.Count - 1 ? -1 : crtBoxIdx + 1;
                timeWaitEnter = 0;
            }
        }
        // message is showing, but maybe should hide
        else
        {
            timeWaitExit += dt;

            // event is done, sequence finished or timed out?
            if (EvaluateConditions(crtBox, false/*exit*/))
            {
                // The exiting step is passed along with the message; this differs from the skip
                // path, which passes none.
                crtBox.EventReceiver.SendMessage(crtBox);
                crtBox.Deactivate(this);
                // The success warning plays only when InteractionParam equals the play-sound
                // constant 1.
                if (crtBox.InteractionParam == InteractParamPlaySound)
                {
                    gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);
                }
                crtBoxOn = false;
                crtBoxIdx = crtBoxIdx >= SequenceBoxes.Count - 1 ? -1 : crtBoxIdx + 1;
                timeWaitExit = 0;
                timeWaitEnter = 0;

                // The message animation is stopped when the step exits, so the next step starts
                // with no state left over.
                if (animState != null)
                {
                    ownAnimation.Stop(animState.name);
                    animState = null;
                }
            }
            else
            {
                // slow down update loop?
                if (crtBox.SlowDown > 0)
                {
                    if (crtBox.SlowDown < SlowDownEndCountTime)
                    {
                        crtBox.SlowDown += dt;
                    }
                    else
                    {
                        // Once the counter passes the end time, -1 asks for slowing down. SlowDown
                        // starts at 1 on activation, so slowdown begins right away and the counter
                        // only runs from 1.0 to 1.2 before the request.
                        slowDownSecs = -1;
                    }
                }

                // anim
                if (animState != null)
                {
                    // start?
                    if (!animState.enabled)
                    {
                        ownAnimation.Play(animState.name);
                    }

                    // counteract time scale
                    animState.speed = 1.0f / secs;
                }
            }
        }

        //----------------------------
        // Set timeScale according to the tutorial message box state
        bool doChangeTimeScale = false;

        // going down
        if (slowDownSecs < 0 && secs > SlowedDownTimeScale)
        {
            doChangeTimeScale = true;
        }
        // going up
        else if (slowDownSecs > 0 && secs < 1.0f)
        {
            doChangeTimeScale = true;
            // Going back up snaps the scale straight to 1 instead of ramping, since adding +2*dt
            // and clamping would land on 1 anyway within a few frames.
            secs = 1.0f;
        }

        // make timescale transition
        if (doChangeTimeScale)
        {
            // Time scale moves linearly toward its target and is clamped to [0.2, 1]. Example: at
            // speed 2 and a real dt of 0.05 s, the scale drops by 0.1 per frame, so going from 1.0
            // to 0.2 takes about 0.4 s of real time.
            Time.timeScale = Mathf.Clamp(secs + (slowDownSecs * SlowedDownTimeScaleSpeed * dt), SlowedDownTimeScale, 1.0f);
        }
    }
    
    // Evaluate conditions of a step - both enter and exit use the same condition system, can have different properties (e.g.; distance, time)
    private bool EvaluateConditions(TutorialBox box, bool enter)
    {
        // set data
        float secsWaited;
        List<Condition> conds;

        if (enter)
        {
            secsWaited = timeWaitEnter;
            conds = box.EnterConditions;
        }
        else
        {
            secsWaited = timeWaitExit;
            conds = box.ExitConditions;
        }

        // evaluate conditions
        bool evaluation = true;
        var nextOper = OperatorType.And;
        foreach (Condition crtCondition in conds)
        {
            bool evalCrt = false;
            switch (crtCondition.Type)
            {
                // misc
                case ConditionType.Button:        if (box.IsButtonPressed(lastButtonPressed, ForMobiles))
                                                  {
                                                      if (box.Interaction == InteractionType.ContinueAndLinger)
                                                      {
                                                          // on first press, hide the pressed button and replay the message box tween
                                                          if (lastButtonPressed != null && lastButtonPressed.activeSelf)
                                                          {
                                                              lastButtonPressed.SetActive(false);
                                                              box.TryMove();
                                                          }

                                                          // In linger mode the button never sets its own
                                                          // result to true. It only switches the next join to
                                                          // Or, so the step waits for a later condition (such
                                                          // as a finish button) to succeed.
                                                          nextOper = OperatorType.Or; // 'Exit' button or something else
                                                      }
                                                      else
                                                      {
                                                        evalCrt = true;
                                                      }
                                                  }
                                                  break;
                case ConditionType.TimeWait_ms:   evalCrt = crtCondition.Evaluate((int)(secsWaited * 1000.0f));
                                                  break;


                // game misc: gather and send data to condition (condition returns if evaluation is met)
                case ConditionType.Checkpoint_id:       evalCrt = crtCondition.Evaluate(mod.CrtCheckpoint.Id);
                                                        break;
                case ConditionType.Checkpoints_reached: evalCrt = crtCondition.Evaluate(mod.NumCheckpointsReached);
                                                        break;

                // proper: gather and send data to condition (condition returns if evaluation is met)
                case ConditionType.SpeedFwd_kmh: evalCrt = crtCondition.Evaluate((int)(physSystem.ForwardSpeed * MpsToKph));
                                                 break;
                case ConditionType.Speed_kmh: evalCrt = crtCondition.Evaluate((int)(physSystem.Velo * MpsToKph));
                                              break;
                // Altitude and the aircraft-only values below need the physics system to be
                // AircraftPhysics; any other physics system makes this cast throw.
                case ConditionType.Altitude_m: evalCrt = crtCondition.Evaluate((int)((AircraftPhysics)physSystem).Altitude);
                                               break;
                case ConditionType.GndDist_m: evalCrt = crtCondition.Evaluate((int)physSystem.GroundDist);
                                              break;
                case ConditionType.Heading_deg: evalCrt = crtCondition.Evaluate((int)physSystem.Heading);
                                                break;
                // This is distance covered in this frame only, using scaled delta. It suits a
                // Countdown comparison, which subtracts each frame's millimetres from Value.
                case ConditionType.DistTraveled_mm: evalCrt = crtCondition.Evaluate((int)(physSystem.Velo * Time.deltaTime * 1000.0f)); // save as mm between frames
                                                    break;
                // proper 2: gather and send data to condition (condition returns if evaluation is met) - 2nd part
                case ConditionType.Throttle_percent: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).Throttle * 100.0f));
                                                     break;
                case ConditionType.Gear_0_1: evalCrt = crtCondition.Evaluate(((AircraftPhysics)physSystem).GearStateByAnimation);
                                             break;
                // Analog brake input counts as "on" only above half travel.
                case ConditionType.Brakes_0_1: evalCrt = crtCondition.Evaluate(((AircraftPhysics)physSystem).BrakesInput > 0.5f ? 1 : 0);
                                               break;
                case ConditionType.AutoBrakes_0_1: evalCrt = crtCondition.Evaluate(((AircraftPhysics)physSystem).AutoBrakes ? 1 : 0);
                                                   break;
                case ConditionType.Reversers_0_1: evalCrt = crtCondition.Evaluate(((AircraftPhysics)physSystem).Reversers ? 1 : 0);
                                                  break;
                // proper 3: gather and send data to condition (condition returns if evaluation is met) - 3rd part
                case ConditionType.AllEnginesActive_0_1: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).EnginesActiveRatio));
                                             // The ratio is truncated to int, so the result is 1
                                             // only when the ratio is at least 1; any partial
                                             // ratio gives 0.
                                             break;
                case ConditionType.Pitch_angle: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).PitchAngle * RadToDeg));
                                                break;
                case ConditionType.Roll_angle: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).RollAngle * RadToDeg));
                                               break;
                case ConditionType.YawInput_percent: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).YawInput * 100.0f));
                                                     break;
                case ConditionType.PitchInput_percent: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).PitchInputRaw * 100.0f));
                                                       break;
                case ConditionType.RollInput_percent: evalCrt = crtCondition.Evaluate((int)(((AircraftPhysics)physSystem).RollInputRaw * 100.0f));
                                                      break;
                default: break;
            }

            // evaluate it with everything up to this one point (using operator from previous condition and up to this one)
            evaluation = (nextOper == OperatorType.And || nextOper == OperatorType.AndToAlways) ? evaluation && evalCrt : evaluation || evalCrt; 
            nextOper = crtCondition.ToNext;
        }

        // done
        return evaluation;
    }

    // Event Listener

    // Button events
    void OnButtonPress(GameObject buttonPressed)
    {
        // This stays set until another press replaces it; it is cleared in Init and when a box activates.
        lastButtonPressed = buttonPressed;
        Useful.PlayClickButtonSound();
    }
    void OnButtonPress01(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 1); }
    void OnButtonPress02(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 2); }
    void OnButtonPress03(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 3); }
    void OnButtonPress04(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 4); }
    void OnButtonPress05(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 5); }
    void OnButtonPress06(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 6); }
    void OnButtonPress07(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 7); }
    void OnButtonPress08(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 8); }
    void OnButtonPress09(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 9); }
    void OnButtonPressFinish(GameObject buttonPressed) 
    { 
        // Finish records the press without the click sound and sends the fixed finish index to the
        // mod.
        lastButtonPressed = buttonPressed;
        mod.ExecuteButtonEvent(IdxBttnEventFinishTutorial); 
    }
    /// <summary>
    /// Checklist button that triggers a mod event with the given index
    /// </summary>
    private void ExecuteButtonPress(GameObject buttonPressed, int idxBttnEvent)
    {
        OnButtonPress(buttonPressed);
        mod.ExecuteButtonEvent(idxBttnEvent);
    }

    // Animation events
    void OnAnimationEvent(int idxAnimEvent)
    {
        if (mod != null)
        {
            mod.ExecuteAnimationEvent(idxAnimEvent);
        }
    }
        
    
    // Nested classes
    // Declare condition
    [Serializable]
    public sealed class Condition
    {
        public ConditionType Type;
        public ComparisonType Comp;
        public int Value;
        public OperatorType ToNext;

        // Evaluate the condition (value in comparison, and comparator). If met, advance condition (only eval to true - 'always' comparator - after reaching it for the first time).
        public bool Evaluate(int valCompare)
        {
            // Always returns true without looking at valCompare, which is why ForceExitConditions
            // can use it to end a step on the next frame.
            if (Comp == ComparisonType.Always) // evaluate to true always
            {
                return true;
            }

            bool evaluation = false;

            if (Comp == ComparisonType.Smaller) 
            {
                evaluation = valCompare < Value;
            } 
            else if (Comp == ComparisonType.SmallerEqual)
            {
                evaluation = valCompare <= Value;
            }
            else if (Comp == ComparisonType.Equal)
            {
                evaluation = valCompare == Value;
            }
            else if (Comp == ComparisonType.BiggerEqual)
            {
                evaluation = valCompare >= Value;
            }
            else if (Comp == ComparisonType.Bigger)
            {
                evaluation = valCompare > Value;
            }
            else if (Comp == ComparisonType.Countdown)
            {
                // Countdown changes the serialized Value itself, so a condition counts down only
                // once. Running the same step again needs a fresh Value.
                Value -= valCompare;
                evaluation = Value <= 0;
            }

            // advance to next condition?
            if (evaluation)
            {
                if (ToNext == OperatorType.AndToAlways || ToNext == OperatorType.OrToAlways)
                {
                    // Reaching the condition once turns it permanently into Always, so later
                    // frames count it as met even if the value drifts away again.
                    Comp = ComparisonType.Always; // first reach this - afterwards, always is 'true'
                }
            }

            return evaluation;
        }
    } // Condition


    // setup TutorialBoxes
    public enum InteractionType
    {
        NoSlowdown,
        ContinueAndExit,
        ContinueAndLinger
    }
    public enum ConditionType
    {
        // misc
        Button = 0,
        TimeWait_ms = 20,

        // game
        Checkpoint_id = 50,
        Checkpoints_reached = 51,

        // speed
        SpeedFwd_kmh = 79,
        Speed_kmh = 80,
        Altitude_m = 81,
        GndDist_m = 82,
        Heading_deg = 83,
        DistTraveled_mm = 84,

        // input
        Throttle_percent = 120,
        Gear_0_1 = 121,
        Brakes_0_1 = 122,
        AutoBrakes_0_1 = 123,
        Reversers_0_1 = 124,
        AllEnginesActive_0_1 = 140,

        // orientation
        Pitch_angle = 160,
        Roll_angle = 161,
        YawInput_percent = 162,
        PitchInput_percent = 163,
        RollInput_percent = 164
    }
    public enum ComparisonType
    {
        Smaller = -2,
        SmallerEqual,
        Equal,
        BiggerEqual,
        Bigger,
        Countdown,
        Always = 10
    }
    public enum OperatorType
    {
        And = 0,
        AndToAlways = 1,
        Or = 10,
        OrToAlways = 11
    }
    [Serializable]
    public class TutorialBox
    {
        public GameObject MessageBox;
        public InteractionType Interaction;
        public float InteractionParam;
        public Useful.EventReceivers EventReceiver;
        public List<PanelGame.UIBlock> ShowHideCtrls;
        public List<Condition> EnterConditions;
        public List<Condition> ExitConditions;

        public float SlowDown; // time counter for slowing down the time scale while the message shows (0 = no slowdown)

        // set once a press linked to this message box is detected; stays set until the box is deactivated
        private bool buttonPressed;

        // Ct
        // Init
        public TutorialBox()
        {
            ShowHideCtrls = new List<PanelGame.UIBlock>();
            EnterConditions = new List<Condition>();
            ExitConditions = new List<Condition>();
        }
        
        // methods
        public void Activate(Tutorial tutorial)
        {
            // A value of 0 disables the slowdown counter in Update. A value of 1 starts it at
            // SlowDownStartCountTime, leaving about 0.2 s before the time scale starts dropping.
            SlowDown = Interaction == InteractionType.NoSlowdown ? 0.0f : 1.0f; // if NoSlowdown set to 0, else set to add on update

            // activate message box and set it's interactable buttons to tutorial
            if (MessageBox != null)  
            {
                MessageBox.SetActive(true);
                UIButtonMessage[] butInfos = MessageBox.GetComponentsInChildren<UIButtonMessage>();
                foreach (UIButtonMessage bInfo in butInfos)
                {
                    // Button messages inside the box are sent to the tutorial, which records the
                    // pressed object in its OnButtonPress handlers.
                    bInfo.target = tutorial.gameObject;
                }

                // replace speed and distance placeholders in message
                UILabel msgLabel = GetMessageLabel();
                if (msgLabel != null)
                {
                    msgLabel.text = Useful.ReplaceSpeedAndFarDist(msgLabel.text);
                }
            }

            ShowHideUIBlocks(tutorial);
        }
        public void Deactivate(Tutorial tutorial, bool resetCtrls = false)
        {
            if (MessageBox != null)
            {
                MessageBox.SetActive(false);
            }

            if (resetCtrls)
            {
                ShowHideUIBlocks(tutorial, true);
            }

            // Clearing the latched press lets the box wait for a new press if it is shown again.
            buttonPressed = false;
        }

        public void ForceExitConditions()
        {
            // Exit conditions are replaced by a single Always condition, so the step exits on the
            // next frame it is evaluated.
            ExitConditions.Clear();
            Condition cond = new Condition();
            cond.Type = ConditionType.TimeWait_ms;
            cond.Comp = ComparisonType.Always;
            ExitConditions.Add(cond);
        }
        
        public void ShowHideUIBlocks(Tutorial tutorial, bool reset = false)
        {
            // activate/deactivate the listed panel controls
            if (!reset)
            {
                // The _Switch_ entry divides the list: entries before it are shown and entries
                // after it are hidden.
                bool show = true; // blocks listed before the _Switch_ marker are shown, the ones after it are hidden
                foreach (PanelGame.UIBlock uiItem in ShowHideCtrls)
                {
                    if (uiItem == PanelGame.UIBlock._Switch_)
                    {
                        show = false;
                        continue;
                    }

                    // The UIBlock enum value is used directly as an index into the panel's block
                    // array.
                    tutorial.gamePanel.UIBlocks[(int)uiItem].SetActive(show);
                }
            }
            // back to the format the panel requires to build the UI again
            else
            {
                // Reset turns every listed block back on, skipping the marker, so the panel is
                // left fully visible.
                foreach (PanelGame.UIBlock uiItem in ShowHideCtrls)
                {
                    if (uiItem == PanelGame.UIBlock._Switch_)
                    {
                        continue;
                    }
                    
                    tutorial.gamePanel.UIBlocks[(int)uiItem].SetActive(true);
                }
            }
        }

        public bool IsButtonPressed(GameObject lastButtonPressed, bool forMobiles)
        {
            if (buttonPressed) 
            {
                return true;
            }

            bool pressed = false;

            // For PC - hit Enter to exit
            if (!forMobiles)
            {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    pressed = true;
                }
            }

            // check whether button linked to this message is pressed
            if (!pressed)
            {
                if (lastButtonPressed == null || MessageBox == null)
                {
                    return false;
                }
                else
                {
                    // The press counts if it is on the message box itself or on one of its direct
                    // children; deeper descendants do not count.
                    pressed = (lastButtonPressed.transform == MessageBox.transform) || (lastButtonPressed.transform.parent == MessageBox.transform);
                }
            }

            // react
            if (pressed)
            {
                // Any press stops the slowdown counter, so Update keeps requesting normal time for
                // the rest of the step.
                SlowDown = 0; // stop time scale timer
                // The press is latched because the button event arrives only once, while the
                // conditions are checked every frame.
                buttonPressed = true; // toggle on (is it's own, thus 'stays' longer than a frame, while button's event is only sent once).
            }

            return pressed;
        }
        // replay the message box's position tween forward
        public void TryMove()
        {
            // This needs MessageBox to be set; callers only reach it after a press matched this
            // box.
            TweenPosition twPos = MessageBox.GetComponent<TweenPosition>();
            if (twPos != null)
            {
                twPos.Play(true);
            }
        }

        public UILabel GetMessageLabel()
        {
            if (MessageBox == null)
            {
                return null;
            }
            Transform labelTra = MessageBox.transform.FindChild(NameInfoTextLabel);
            if (labelTra == null)
            {
                return null;
            }
            return labelTra.GetComponent<UILabel>();
        }
    } // TutorialBox
} // Tutorial
