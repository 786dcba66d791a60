using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;


[RequireComponent(typeof(PhysSystem), typeof(Animation))]
public class Interior : ExplicitInitBehaviour, IDamageReceiver
{
    [Space(5)]
    public GameObject[] InnerObjects;
    /// <summary>
    /// -1 is the default.
    /// </summary>
    public int IdxLastInnerUseChildren = -1;

    [Space(5)]
    public Light[] InteriorLights;
    public float LightsDayIntens = 0.5f;
    public float LightsNightIntens = 1.5f;

    [Space(5)]
    public AudioClip DoorSoundAudioClip;
    public float DoorSoundVolume = 0.5f;
    public bool DoorSoundLooped = true;

    [Space(5)]
    public DoorOperation[] DoorsOperations;
    /// <summary>
    /// Doors at this index and above are inner doors. They do not affect visibility, buttons or
    /// open/closed checks.
    /// </summary>
    public int IdxFirstInnerDoorOp = 100;
    public static readonly string StandardFlatDoorName = "FLAT";
    public static readonly string StandardRampDoorName = "RAMP";
    public static readonly string StandardHookDoorName = "HOOK";
    private PhysSystem physSystem;
    private Animation ownAnimation;
    /// <summary>
    /// The interior shows while any of the three sources wants it. Inner objects and lights are
    /// only switched when the combined result changes.
    /// </summary>
    private bool interiorVisibleByCam, interiorVisibleByDoors, interiorVisibleByPerson;
    public bool IsInteriorVisible
    {
        get
        {
            return interiorVisibleByCam || interiorVisibleByDoors || interiorVisibleByPerson;
        } // end get
    } // end IsInteriorVisible prop

    [Space(5)]
    public List<Useful.EventReceivers> DoorsStatesChangedReceivers;

    [Serializable]
    public struct Reparenting
    {
        public Transform Child, Parent;

        public void ExecuteReparenting()
        {
            Child.parent = Parent;
        } // end ExecuteReparenting func
    } // end Reparenting struct
    [Space(5)]
    public Reparenting[] Reparentings;

    public override void ExplicitInit()
    {
        if (initialized) return;

        physSystem = GetComponent<PhysSystem>();

        ownAnimation = GetComponent<Animation>();
        // Each door gets its own animation layer starting at 1. This lets several door clips play
        // at once without one blending another out.
        int animLayer = 1;
        for (int i = 0; i < DoorsOperations.Length; i++)
        {
            DoorsOperations[i].Init(i, this, ownAnimation, animLayer++);
        } // end for DoorsOperations

        // set lights
        TimeWeatherManager twm = Useful.UseTimeWeatherMng;
        if (twm != null)
        {
            // PerceivedLightIntens 0 gives the night value and 1 gives the day value. With the
            // defaults, 0.5 gives an intensity of 1.0.
            float lightsIntens = Mathf.Lerp(LightsNightIntens, LightsDayIntens, twm.PerceivedLightIntens);
            foreach (Light light in InteriorLights)
            {
                light.intensity = lightsIntens;
            } // end foreach light
        } // end if room time/weather manager is present

        // The mask is static, so it is built once and shared by every Interior instance.
        if (MaskCheckDoorAnimLimit == 0)
        {
            MaskCheckDoorAnimLimit = LayerMask.GetMask(Useful.DefaultLayerName, Useful.TerrainsLayerName, Useful.StructuresLayerName,
                                                       Useful.ProxyCollidersLayerName, Useful.ProxyCollPersOnlyLayerName);
        } // end if mask hasn't been initted
        
        initialized = true;
    } // end ExplicitInit

    protected static int MaskCheckDoorAnimLimit;

    private void Awake()
    {
        ExplicitInit();
    } // end Awake method

    private void OnDestroy()
    {
        foreach (DoorOperation doorOp in DoorsOperations)
        {
            doorOp.Clear();
        }
    } // end OnDestroy method

    private bool colliderHasBeenRefreshed = false;
    private float dtPileRefreshDoorColliders = 0f;
    void Update()
    {
        // The countdown is reset only after the doors have updated. This way every door sees it at
        // or below zero in the same frame, which allows a collider sync about every 0.2 s.
        dtPileRefreshDoorColliders -= Time.deltaTime;

        foreach (DoorOperation doorOp in DoorsOperations)
        {
            doorOp.Update();
        } // end foreach DoorOperation in this interior

        // A collider moved during the previous frame is followed here by a rigidbody parameter
        // reset.
        if (colliderHasBeenRefreshed)
        {
            physSystem.ResetRigidbodyParams();
            colliderHasBeenRefreshed = false;
        } // end if a collider has been refreshed

        if (dtPileRefreshDoorColliders <= 0f)
        {
            dtPileRefreshDoorColliders = 0.2f;
        } // end if refreshing doors' colliders can be done now
    } // end Update method


    /// <summary>
    /// idxStart and x advance only for doors that actually get a button. This lets the caller
    /// continue laying out buttons after them.
    /// </summary>
    public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
    {
        for (int i = 0; i < DoorsOperations.Length; i++)
        {
            // Removable == 1 marks doors that are ejected when opened. These, inner doors and
            // doors marked not implemented get no button.
            if (DoorsOperations[i].Removable == 1 || DoorsOperations[i].IsInnner || DoorsOperations[i].IsNotImplemented)
            {
                continue;
            }

            ButtonGeneric crtButton = buttons[idxStart];
            crtButton.SetNewPosAndHeight(x, y);
            crtButton.BttnMessage.target = gameObject;
            crtButton.BttnMessage.functionName = "OnDoorOperation";

            DoorsOperations[i].AssignButton(crtButton);

            idxStart++;
            x += xDist;
        } // end foreach door operation
    } // end AssignButton method


    /// <summary>
    /// 1 means camera, 2 means doors, and any other value means person. Receivers are notified for
    /// camera and door calls even when nothing changes.
    /// </summary>
    public void ChangeInnerObjectsVisibility(bool visible, int cam1Doors2Person3 = 1)
    {
        if (cam1Doors2Person3 == 1)
        {
            // A mostly destroyed body keeps the interior visible through the doors flag as well.
            // Hiding by camera alone then no longer hides it.
            if (physSystem.IsMostlyDestroyed && interiorVisibleByCam)
            {
                interiorVisibleByDoors = true;
            } // end if body is mostly destroyed and visible by cams atm

            foreach (Useful.EventReceivers behAskingUpdate in DoorsStatesChangedReceivers)
            {
                behAskingUpdate.SendMessage((int)Useful.EventReceivers.EventType.CockpitCanopyChanged);
            }

            if (interiorVisibleByCam == visible)
            {
                return;
            }
            else
            {
                interiorVisibleByCam = visible;
                if (interiorVisibleByDoors || interiorVisibleByPerson) return;
            } // end if/else (visibility changed)
        }
        else if (cam1Doors2Person3 == 2)
        {
            foreach (Useful.EventReceivers behAskingUpdate in DoorsStatesChangedReceivers)
            {
                behAskingUpdate.SendMessage((int)Useful.EventReceivers.EventType.DoorsChanged);
            }

            // A door asking to hide is overridden while any exterior door is not closed. If the
            // flag is already set, the method returns without further work. Otherwise the request
            // turns into a show.
            if (!visible)
            {
                foreach (DoorOperation doorOp in DoorsOperations)
                {
                    if (!doorOp.IsInnner && doorOp.CrtDoorState != DoorState.Closed &&
                                           doorOp.CrtDoorState != DoorState.JammedClosed)
                    {
                        if (interiorVisibleByDoors) return;
                        else // just got visible
                        {
                            visible = true;
                            break;
                        } // end if/else interior is now visible
                    } // end if door's open or moving
                } // end foreach DoorOperation
            } // end if this has been triggered by doors operations

            if (interiorVisibleByDoors == visible)
            {
                return;
            }
            else
            {
                interiorVisibleByDoors = visible;
                if (interiorVisibleByCam || interiorVisibleByPerson) return;
            } // end if/else (visibility changed)
        }
        else
        {
            if (interiorVisibleByPerson == visible)
            {
                return;
            }
            else
            {
                interiorVisibleByPerson = visible;
                if (interiorVisibleByCam || interiorVisibleByDoors) return;
            } // end if/else (visibility changed)
        } // end if action done by camera


        foreach (GameObject inObj in InnerObjects)
        {
            inObj.SetActive(visible);
        } // end foreach inner object

        foreach (Light light in InteriorLights)
        {
            light.enabled = visible;
        } // end foreach light
    } // end ChangeInnerObjectsVisibility method

    private void ChangePartParent(int idxReparenting)
    {
        if (idxReparenting >= 0)
        {
            Reparentings[idxReparenting].ExecuteReparenting();
        } // end if this part returns a different part
    } // end ChangePartParents method

    /// <summary>
    /// The sign of the drag value records whether it is currently applied. A positive value means
    /// not yet added, and a negative value means already added. Because of this, repeated add or
    /// remove calls have no further effect. For example, with 0.3 an add raises
    /// AdditionalDragFactor by 0.3 and leaves -0.3 stored. A later remove subtracts 0.3 and
    /// restores 0.3.
    /// </summary>
    private void AddSubtractDrag(bool add, ref float drag)
    {
        if (add)
        {
            if (drag > 0f)
            {
                physSystem.AdditionalDragFactor += drag;
                drag = -drag;
            }
        }
        else if (drag < 0f)
        {
            drag = -drag;
            physSystem.AdditionalDragFactor -= drag;
        } // end if adding drag are negative and im removing them
    } // end of AddRemoveDrag method


    private void PlayDoorSound(DoorOperation doorOp)
    {
        if (DoorSoundAudioClip == null || doorOp.SoundPitch <= 0f) return;

        StopDoorSound(doorOp);

        AudioSource doorAudSource = Useful.AddSoundEffect(doorOp.Door.gameObject, DoorSoundAudioClip, DoorSoundLooped, DoorSoundVolume, doorOp.SoundPitch,
                                                          false, -99f, 0f, 5f, 20f);
        doorAudSource.Play();
        doorOp.CrtAudioSource = doorAudSource;
    } // end PlayDoorSound method


    private void StopDoorSound(DoorOperation doorOp)
    {
        AudioSource crtAudioSource = doorOp.CrtAudioSource;
        if (crtAudioSource != null)
        {
            crtAudioSource.Stop();
            Useful.RemoveSoundSource(crtAudioSource); // destroys it
            doorOp.CrtAudioSource = null;
        } // end if door's audio source exists
    } // end StopDoorSound method


    public bool CheckAnyDoorOpen(bool ignoreEjected = false)
    {
        foreach (DoorOperation doorOp in DoorsOperations)
        {
            if (doorOp.IsOpenOrOpening && !doorOp.IsInnner)
            {
                if (!ignoreEjected || (doorOp.Removable != 1 && doorOp.CrtDoorState != DoorState.Removed))
                {
                    return true;
                } // end if ejected doors are not ignored or this one isn't ejected
            } // end if exterior door is open
        } // end foreach DoorOperation

        return false;
    } // end CheckAnyDoorOpen method


    public bool CheckAllDoorsClosed(bool ignoreEjected = false)
    {
        foreach (DoorOperation doorOp in DoorsOperations)
        {
            if (!doorOp.IsInnner && doorOp.CrtDoorState != DoorState.Closed && doorOp.CrtDoorState != DoorState.Closing &&
                                    doorOp.CrtDoorState != DoorState.JammedClosed)
            {
                if (!ignoreEjected || doorOp.CrtDoorState != DoorState.Removed)
                {
                    return false;
                } // end if ejected doors are not ignored or this one isn't removed
            } // end if exterior door is not closed
        } // end foreach DoorOperation

        return true;
    } // end CheckAllDoorsClosed method


    public DoorOperation FindDoor(string identifier)
    {
        // Returns the first door whose label contains the text, or null when none does.
        DoorOperation doorOp = Array.Find(DoorsOperations, dOp => dOp.TextLabel.Contains(identifier));
        return doorOp;
    } // end FindDoor method


    public void DoorOperationToggle(int idxDoorOp, bool playSound = true)
    {
        if (DoorsOperations[idxDoorOp].Toggle())
        {
            if (playSound)
            {
                Useful.PlayClickButtonSound();
            }
        } // end if door has been toggled
    } // end DoorOperationToggle method


    private void OnDoorOperation(GameObject buttonSender)
    {
        DoorOperation doorOp = Array.Find(DoorsOperations, dOp => dOp.BttnGameObject == buttonSender);
        if (doorOp != null && doorOp.Toggle())
        {
            Useful.PlayClickButtonSound();
        } // end if door has been found and toggled
    } // end OnDoorOperation method


    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        Damageable.DamageType dmgType = dmgData.DamageType;

        // Damage types from Door1 up to, but not including, AllDoors each stand for one door
        // index (Door1 is index 0).
        if ((int)dmgType >= (int)Damageable.DamageType.Door1 && (int)dmgType < (int)Damageable.DamageType.AllDoors)
        {
            int idxDoorOp = (int)dmgType - (int)Damageable.DamageType.Door1;
            // Called with applyDamage false so the door removal does not send damage back again.
            DoorsOperations[idxDoorOp].RemoveEject(false, true);
        }
        else
        {
            int[] idxDoorsToRemove = dmgData.IdxDoorsRemoved;
            if (idxDoorsToRemove != null)
            {
                foreach (int idxDoor in idxDoorsToRemove)
                {
                    DoorsOperations[idxDoor].RemoveEject(false, true);
                } // end foreach indexed door
            } // end if indexed-based doors have been declared

            if (dmgType == Damageable.DamageType.Full || dmgType == Damageable.DamageType.PartialButDead)
            {
                ChangeInnerObjectsVisibility(true, 2);
            } // end if body is destroyed either way
        } // end if we're dealing with a remove door type of damage
    } // end OnApplyDamageEffect method


    /// <summary>
    /// The numeric order of these values is relied on throughout. Values at or below Closing count
    /// as closed, Open and above count as open, and JammedClosed and above cannot be toggled. Any
    /// new state has to keep these ranges intact.
    /// </summary>
    public enum DoorState { Closed = 0, Closing = 1, Open = 10, Opening = 11, ToOpen = 12, JammedClosed = 20, JammedOpen = 21, Removed = 30 };

    [Serializable]
    public sealed class DoorOperation
    {
        public int IdxOperation { get; private set; }

        public string TextLabel;
        public int NumWordsSecondLine;
        public Transform Door;
        public Collider DoorCollider;
        public string AnimClipName;
        public bool AnimStartsOpen;
        public Transform[] AnimLimitCapsules;
        public int IdxTwinOperation;
        public int IdxReparenting; // when this operation happens, which Reparenting needs to be executed, if at all
        public int Removable;
        public float AddedDrag;
        public float SpeedLimit;
        public float SoundPitch;

        [HideInInspector]
        public AudioSource CrtAudioSource;

        private Interior interior;

        private AnimationState animState;
        private ButtonGeneric bttnAttached;

        private DoorState crtDoorState;
        public DoorState CrtDoorState
        {
            get { return crtDoorState; }
            set { crtDoorState = value; }
        } // end CrtDoorState prop

        public bool IsOpenOrOpening
        {
            get
            {
                // ToOpen is not counted here. JammedOpen and Removed are counted as open.
                return crtDoorState == DoorState.Open || crtDoorState == DoorState.Opening || crtDoorState >= DoorState.JammedOpen;
            } // end get
        } // end IsOpenOrOpening prop

        public bool IsClosedOrClosing
        {
            get
            {
                return crtDoorState == DoorState.Closed || crtDoorState == DoorState.Closing || crtDoorState == DoorState.JammedClosed;
            } // end get
        } // end IsClosedOrClosing prop

        public bool IsUsableNow
        {
            get
            {
                return crtDoorState < DoorState.JammedClosed;
            } // end get
        } // end IsUsableNow prop


        public bool IsInnner { get; private set; }
        
        private bool IsRamp
        {
            get { return AnimClipName.Contains("Ramp"); }
        }

        public bool IsNotImplemented
        {
            get { return NumWordsSecondLine == 999; }
        }
        public GameObject BttnGameObject
        {
            get { return (bttnAttached == null) ? null : bttnAttached.gameObject; }
        }

        /// <summary>
        /// These are animation times in seconds. 55 works as "no limit" and must exceed any clip
        /// length. 99 is the pending-computation flag.
        /// </summary>
        const float AnimTimeSlightlyOpen = 0.15f, AnimTimeFullyOpen = 55f, AnimTimeFlagToComputeOnFixedCallback = 99f;
        private float crtAnimTimeLimit;

        public void Init(int idxOp, Interior interior, Animation animation, int animLayer)
        {
            this.interior = interior;

            IdxOperation = idxOp;
            IsInnner = idxOp >= interior.IdxFirstInnerDoorOp;

            animState = animation[AnimClipName];
            animState.layer = animLayer;
            if (AnimStartsOpen)
            {
                crtDoorState = DoorState.Open;
                animState.time = animState.length;
            }
            else
            {
                crtDoorState = DoorState.Closed;
            } // end if door starts open
            crtAnimTimeLimit = AnimTimeFullyOpen;

            // Converts km/h to m/s, for example 36 km/h becomes 10 m/s. The initialized guard in
            // ExplicitInit keeps this from running twice on the same value.
            SpeedLimit *= Useful.KMHtoMS; // km/h to m/s
        } // end Init method

        public void Clear()
        {
            interior.StopDoorSound(this);
            ClearTheCallbackForAnimTimeLimit();
        } // end Clear method

        public void AssignButton(ButtonGeneric button, int temporary = 0)
        {
            if (temporary == 0)
            {
                // The last NumWordsSecondLine words go on a second line. For example, "Rear Cargo
                // Ramp" with 1 becomes "Rear Cargo\nRamp".
                string[] labelWords = TextLabel.Split(Useful.SeparatorSpace, StringSplitOptions.RemoveEmptyEntries);

                StringBuilder strBuilderLabel = new StringBuilder(labelWords[0]);
                int idxLabelWord = 1;
                for (int last = labelWords.Length - NumWordsSecondLine; idxLabelWord < last; idxLabelWord++)
                {
                    strBuilderLabel.AppendFormat(" {0}", labelWords[idxLabelWord]);
                } // end for first word(s)
                if (NumWordsSecondLine > 0)
                {
                    strBuilderLabel.AppendFormat("\n{0}", labelWords[idxLabelWord++]);
                    for (; idxLabelWord < labelWords.Length; idxLabelWord++)
                    {
                        strBuilderLabel.AppendFormat(" {0}", labelWords[idxLabelWord]);
                    } // end for words on second line
                } // end if this label has two lines

                button.gameObject.SetActive(true);
                bttnAttached = button;
                bttnAttached.Label.text = strBuilderLabel.ToString();
            }
            else if (temporary == -1)
            {
                if (bttnAttached == button)
                {
                    bttnAttached = null;
                } // end if this is attached
            }
            else
            {
                bttnAttached = button;
            } // end if assigning first time

            // The button's front sprites are lit for open, jammed-open and removed doors.
            EnableDisableButtonSprites(crtDoorState == DoorState.Open || crtDoorState >= DoorState.JammedOpen);
        } // end AssignButton method

        private DoorOperation GetTwinOperation()
        {
            return IdxTwinOperation >= 0 ? interior.DoorsOperations[IdxTwinOperation] : null;
        } // end GetTwinOperation method

        private bool IsOverSpeeding()
        {
            return SpeedLimit > 0f && interior.physSystem.Velo > SpeedLimit;
        } // end IsOverSpeeding method

        private void SendOverSpeedWarning()
        {
            interior.physSystem.SendWarningEventMessage(IsRamp ? WarningsDisplay.WarnType.RampOverSpeed :
                                                                 WarningsDisplay.WarnType.DoorOverSpeed);
        } // end SendOverSpeedWarning method

        private void EnableDisableButtonSprites(bool enable)
        {
            if (bttnAttached != null && bttnAttached.BttnMessage.target == interior.gameObject)
            {
                bttnAttached.EnableDisableFrontSprites(enable);
            } // end if button is not null
        } // end EnableDisableButtonSprites method

        /// <summary>
        /// Starts at 80% of the clip, so only the last part of the opening plays. The usual speed
        /// and twin checks are skipped.
        /// </summary>
        public void ForceSetOpen()
        {
            crtDoorState = DoorState.Opening;
            animState.speed = 1f;
            animState.time = animState.length * 0.8f;
            if (!IsInnner)
            {
                interior.ChangeInnerObjectsVisibility(true, 2);
            } // end if this is not an inner door
            interior.ChangePartParent(IdxReparenting);
            interior.ownAnimation.Play(AnimClipName);
        } // end ForceSetOpen method

        public bool Toggle()
        {
            if (crtDoorState >= DoorState.JammedClosed) return false; // door is broken

            DoorOperation twinOp = GetTwinOperation();
            if (twinOp != null && twinOp.crtDoorState >= DoorState.JammedClosed) return false; // its twin is broken

            // A door still waiting for its twin to close is cancelled back to Closed without any
            // animation.
            if (crtDoorState == DoorState.ToOpen)
            {
                crtDoorState = DoorState.Closed;
                EnableDisableButtonSprites(false);
                return true;
            }
            else if (crtDoorState == DoorState.Closing && twinOp != null && twinOp.crtDoorState == DoorState.ToOpen)
            {
                return false;
            } // end if can be opened
            
            return OpenClose(crtDoorState <= DoorState.Closing);
        } // end Toggle method

        public bool OpenClose(bool open, bool forced = false)
        {
            // 0 -> no change; 1 -> forward anim (-> open); -1 -> backwards anim (-> close)
            float play = 0f;

            if (!forced)
            {
            if (open)
            {
                    if (crtDoorState <= DoorState.Closing)
                {
                    // if this door is an exterior one and you're overspeeding, you shouldn't open it
                    if (IsOverSpeeding())
                    {
                        SendOverSpeedWarning();
                        return false;
                    }
                    else
                    {
                        DoorOperation twinOp = GetTwinOperation();
                            // With a twin that is not fully closed, this door waits in ToOpen and
                            // closes the twin. Update then opens this door once the twin reports
                            // Closed.
                            if (twinOp == null || twinOp.crtDoorState == DoorState.Closed)
                            {
                        play = 1f;
                            }
                            else
                            {
                                crtDoorState = DoorState.ToOpen;
                                twinOp.OpenClose(false);
                            } // end if/else twin operation is open
                    } // end if/else door can actually be opened - not overspeeding
                } // end if door is closed
            }
                else if (crtDoorState >= DoorState.Open)
            {
                play = -1f;
                } // end if/else opening or closing
            }
            else
            {
                play = open ? 1 : -1;
            } // end if door operation is not forced

            if (play != 0f)
            {
                float crtTime = animState.time;
                animState.speed = play;

                if (play > 0f) // open
                {
                    animState.time = crtTime;
                    crtDoorState = DoorState.Opening;
                    if (!IsInnner)
                    {
                        interior.ChangeInnerObjectsVisibility(true, 2);
                    } // end if this is not an inner door
                    interior.ChangePartParent(IdxReparenting);

                    PrepComputeAnimTimeLimit();
                }
                else
                {
                    // A time of 0 means the clip is at its start, for example after a finished
                    // opening. Closing then starts from the open limit.
                    animState.time = crtTime == 0f ? ShouldStartClosingAnimAt(animState.length) : crtTime;
                    crtDoorState = DoorState.Closing;
                } // end if/else ("open" bool param)

                interior.ownAnimation.Play(AnimClipName);

                // Doors that are ejected when opened play no motion sound.
                if (Removable != 1) interior.PlayDoorSound(this);
            } // end if/else play is not zero - operation can be done

            return true;
        } // end OpenClose

        public bool RemoveEject(bool applyDamage = true, bool runEndOfOpenAnim = false)
        {
            // Removable 0 never comes off, and 2 comes off only while closed. The state is set to
            // Removed before damage is applied. Any re-entry through the damage handler therefore
            // returns false here.
            if (Removable == 0 || crtDoorState == DoorState.Removed) return false;
            if (Removable == 2 && crtDoorState != DoorState.Closed) return false;

            crtDoorState = DoorState.Removed;

            // right so, the whole interior gets visible through the gaping void,
            // but then all the doors are gonna check and no one's opened, so interior is turned off again :-j
            interior.ChangeInnerObjectsVisibility(true, 2);

            // Drag added while the door was open is removed with the door.
            interior.AddSubtractDrag(false, ref AddedDrag);

            EnableDisableButtonSprites(true);

            RefreshDoorCollider(true, true);
            ProxyColliders pc = interior.physSystem.ProxyColl;
            if (pc != null)
            {
                pc.FindProxyLink(Door, true);
            } // end if door has a proxy door too -> remove it

            if (applyDamage)
            {
                Damageable damageable = interior.GetComponent<Damageable>();
                if (damageable != null)
                {
                    // Door indices map onto consecutive Door damage types from Door1. This must
                    // match the offset used in OnApplyDamageEffect.
                    damageable.ApplyDamage(Damageable.DamageType.Door1 + IdxOperation);
                }
                else
                {
                    Door.gameObject.SetActive(false);
                }
            } // end if damage can be applied

            if (runEndOfOpenAnim)
            {
                animState.speed = 1f;
                // Jumps near the end of the opening clip so the removed door is shown in its open
                // pose.
                animState.normalizedTime = 0.95f;
                interior.ownAnimation.Play(AnimClipName);
            }
            return true;
        } // end RemoveEject method

        const int ShouldNotMove = 0, ShouldBeOpen = 1, ShouldBeClosed = 2;
        public void Update()
        {
            int shouldReturn = -1;

            if (crtDoorState == DoorState.ToOpen)
            {
                shouldReturn = ShouldBeClosed;
                // ToOpen is only entered when a twin exists, so the twin lookup here is expected
                // to return a door.
                DoorOperation twinOp = GetTwinOperation();
                if (twinOp.crtDoorState == DoorState.Closed) // still haven't started
                {
                    if (IsOverSpeeding())
                    {
                        // Overspeeding while waiting drops the pending open. The user has to
                        // toggle again.
                        crtDoorState = DoorState.Closed; // to open again
                        SendOverSpeedWarning();
                        shouldReturn = ShouldNotMove;
                    }
                    else
                    {
                        OpenClose(true, true);
                    }
                }
            }
            else if (crtDoorState == DoorState.Closing)
            {
                // A reverse clip reaching time 0 marks the end of closing.
                if (animState.time == 0f)
                {
                    crtDoorState = DoorState.Closed;

                    if (!IsInnner)
                    {
                        interior.ChangeInnerObjectsVisibility(false, 2);
                    } // end if this is not an inner door

                    // Removes the drag that was added when the door finished opening. It has no
                    // effect if none is applied.
                    interior.AddSubtractDrag(false, ref AddedDrag);

                    // glitch fix
                    RefreshDoorCollider(true);
                    interior.StopDoorSound(this);

                    shouldReturn = ShouldNotMove;
                }
                else
                {
                    RefreshDoorCollider();
                    shouldReturn = ShouldBeClosed;
                }
            }
            else if (crtDoorState == DoorState.Opening)
            {
                if (!interior.ownAnimation.IsPlaying(AnimClipName))
                {
                    // Removable == 1 doors are ejected at the end of their opening instead of
                    // staying open.
                    if (Removable != 1)
                    {
                        crtDoorState = DoorState.Open;
                        interior.AddSubtractDrag(true, ref AddedDrag);
                        RefreshDoorCollider(true);
                    }
                    else
                    {
                        RemoveEject();
                    }
                    interior.StopDoorSound(this);

                    shouldReturn = ShouldBeOpen;
                }
                else
                {
                    // Opening is cut short at the computed clearance limit. The state stays
                    // Opening until the animation reports it has stopped.
                    if (ShouldStopOpenAnim(animState.time))
                    {
                    interior.ownAnimation.Stop(AnimClipName);
                    }
                    RefreshDoorCollider();
                    shouldReturn = ShouldBeClosed;
                }
            }
            else if (crtDoorState == DoorState.Open)
            {
                // An open door closes by itself above the speed limit.
                if (IsOverSpeeding())
                {
                    OpenClose(false);
                }
            } // end if/elseif crt door state

            if (shouldReturn >= ShouldNotMove)
            {
                if (shouldReturn == ShouldBeClosed)
                {
                    // A door that is moving or waiting makes its button flicker.
                    EnableDisableButtonSprites(Useful.FlickerOn);
                }
                else
                {
                    EnableDisableButtonSprites(shouldReturn == ShouldBeOpen);
                }
            } // end if shouldnt change
        } // end Update method

        private bool ShouldStopOpenAnim(float crtAnimTime)
        {
            // The stop applies only when a real limit below AnimTimeFullyOpen was computed.
            return crtAnimTimeLimit < AnimTimeFullyOpen && crtAnimTime >= crtAnimTimeLimit;
        } // end ShouldStopOpen method

        /// <summary>
        /// Used when closing starts from time 0. In that case the clip starts at the computed
        /// limit, or otherwise at its full length, and plays backwards to 0.
        /// </summary>
        private float ShouldStartClosingAnimAt(float animLength)
        {
            return crtAnimTimeLimit < AnimTimeFullyOpen ? crtAnimTimeLimit : animLength;
        } // end ShouldStartClose method

        private void PrepComputeAnimTimeLimit()
        {
            if (AnimLimitCapsules.Length == 0) return;

            // This value must stay at or above AnimTimeFullyOpen. That way ShouldStopOpenAnim does
            // not stop the door before the fixed-update check has produced a real limit.
            crtAnimTimeLimit = AnimTimeFlagToComputeOnFixedCallback;
            Useful.UseFollowCams.AddFixedUpdateCallback(ComputeAnimTimeLimitCallback);
        } // end PrepComputeAnimTimeLimit method

        /// <summary>
        /// The 99 sentinel marks a callback that is still registered. Returns true only when a
        /// registration was actually removed. This means a second call, or a call after the
        /// callback ran, does nothing.
        /// </summary>
        private bool ClearTheCallbackForAnimTimeLimit()
        {
            if (crtAnimTimeLimit == AnimTimeFlagToComputeOnFixedCallback)
            {
                Useful.UseFollowCams.RemFixedUpdateCallback(ComputeAnimTimeLimitCallback);
                return true;
            } // end if called the fixed callback but haven't ever been called

            return false;
        } // end ClearTheCallbackForAnimTimeLimit method

        /// <summary>
        /// Each limit capsule encodes its own parameters. localScale.x is the diameter,
        /// localScale.y is the half height, and localEulerAngles.y is the animation time at which
        /// opening must stop. Capsules are checked in order. While each is free, the limit advances
        /// to that capsule's value. The first overlap stops the loop, and the limit stays at the
        /// last free value, never below AnimTimeSlightlyOpen.
        /// </summary>
        private void ComputeAnimTimeLimitCallback()
        {
            if (!ClearTheCallbackForAnimTimeLimit()) Debug.Log("Door anim time limit not called on fixed callback!");

            Vector3 startCapsule, endCapsule;
            float radius, halfHeight, limitToCheck, prevAnimTimeLimit;
            prevAnimTimeLimit = AnimTimeSlightlyOpen;
            crtAnimTimeLimit = prevAnimTimeLimit;
            for (int i = 0; i < AnimLimitCapsules.Length; i++)
            {
                Transform crtCapsule = AnimLimitCapsules[i];
                startCapsule = crtCapsule.position;
                radius = 0.5f * crtCapsule.localScale.x;
                halfHeight = crtCapsule.localScale.y;
                endCapsule = crtCapsule.up * (halfHeight - radius);
                limitToCheck = crtCapsule.localEulerAngles.y;
                if (Physics.CheckCapsule(startCapsule - endCapsule, startCapsule + endCapsule, radius, MaskCheckDoorAnimLimit,
                                         QueryTriggerInteraction.Ignore))
                {
                    // This happens when the overlapping capsule has the same limit as the one
                    // already reached, so the limit falls back to the previous one. For example,
                    // with limits 0.5 and 0.5, a hit on the second capsule gives 0.15.
                    if (crtAnimTimeLimit == limitToCheck) crtAnimTimeLimit = prevAnimTimeLimit;
                    break;
                } // end if capsule overlaps with smth
                else if (crtAnimTimeLimit != limitToCheck)
                {
                    prevAnimTimeLimit = crtAnimTimeLimit;
                    crtAnimTimeLimit = limitToCheck;
                } // end if there's more than one limit to check
            } // end for limit capsules
        } // end ComputeAnimTimeLimitCallback method

        private void RefreshDoorCollider(bool refreshNow = false, bool remove = false)
        {
            // Unless refreshNow is set, the sync is throttled by the shared countdown. A disabled
            // collider, such as after removal, is never touched again.
            if (Door != null && DoorCollider != null && (refreshNow || interior.dtPileRefreshDoorColliders <= 0f) && DoorCollider.enabled)
            {
                if (!remove)
                {
                    DoorCollider.transform.position = Door.position;
                    DoorCollider.transform.rotation = Door.rotation;
                }
                else
                {
                    DoorCollider.enabled = false;
                } // end if setting door's collider pos/rot or just removing it

                interior.colliderHasBeenRefreshed = true;
            } // end if door collider and door itself are not null
        } // end RefreshDoorCollider method

        public void CloseIfStartsOpenInViewerMenu()
        {
            if (AnimStartsOpen)
            {
                // Plays the clip backwards from 0.1 s so the door snaps shut almost at once.
                // Clearing AnimStartsOpen keeps this from happening a second time.
                animState.speed = -1f;
                animState.time = 0.1f;
                interior.ownAnimation.Play(AnimClipName);
                crtDoorState = DoorState.Closed;
                AnimStartsOpen = false;
            } // end if door is initially open
        } // end CloseIfStartsOpenInViewerMenu method
    } // end DoorOperation class
} // end Interior class
