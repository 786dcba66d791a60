/*
 * Specializes interaction for a vehicle with an interior and a cockpit. Each frame Update checks
 * that the camera follows a person, then refreshes the area flags, interior visibility and cockpit
 * view. It then forwards selection changes to the game panel through the subclass hooks.
 * DetectArea and OnInteriorChanged turn the camera position and the door states into an inside
 * sound attenuation. OnSeatDown is handed to the panel by name through StrSeatedFunc, and the door
 * handlers act on the selected item's Values.
 */
using UnityEngine;


public abstract class PersonMechanicalInteract : PersonInteraction
{
    [Space(6f)]
    public Interior Interior;
    public Useful.Area InteriorArea;

    [Space(6f)]
    public bool CockpitHasOuterDoors;
    public Cockpit Cockpit;
    public Useful.Area CockpitArea;

    [Space(8f)]
    [Range(0.7f, 1f)]
    public float DoorsOpenAtten = 0.9f;
    /// <summary>
    /// These are multipliers passed to the SFX manager, and the 0.7 to 1 range is enforced only in
    /// the Inspector.
    /// </summary>
    [Range(0.7f, 1f)]
    public float InteriorAtten = 0.97f, CockpitAtten = 1f;

    protected PhysSystem physSystem;

    protected PersonMechanicalInteract ()
    {

    }

    protected override void Start()
    {
        base.Start();

        physSystem = GetComponent<PhysSystem>();

        Useful.EventReceivers evReceiver = new Useful.EventReceivers();
        // Door state changes reach OnInteriorChanged by method name.
        evReceiver.SetObjectAndFunc(gameObject, "OnInteriorChanged");
        Interior.DoorsStatesChangedReceivers.Add(evReceiver);
    }

    protected override void Update ()
    {
        // When the camera switches away from a person, the interaction and the area state are torn
        // down.
        if (!cams.IsCrtPivotPerson)
        {
            EndInteraction();
            return;
        }

        if (physSystem.IsBodyDestroyed)
        {
            // A destroyed body also forces the cockpit view off and disables the proxy colliders.
            EndInteraction(true);
            physSystem.DisableProxyColliders();
            return;
        }
        
        // Undefined marks the first frame or a frame after EndInteraction; a reset detection
        // passes zero hysteresis, and person is fetched here before OnMainCamMoved, which returns
        // early while the area is Undefined, can use it.
        if (areaType == TypeArea.Undefined)
        {
            DetectArea(cams.transform.position, true);
            if (person == null)
                person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
        }

        Interior.ChangeInnerObjectsVisibility(
            (areaType & TypeArea.Inside) != 0, (int)DoorSide.Normal);

        ShowCockpit((areaType & TypeArea.Cockpit) != 0);

        bool seated = person.InSeatedMode;
        SetInteraction(seated);

        if (selectedItem != null)
        {
            // Seat items get no per-frame update; only other categories reach the subclass hook.
            if (selectedItem.ItemCateg != CategoryItem.Seat)
            {
                SpecificUpdateOfSelectedItem();
            }
        }
    }

    /// <summary>
    /// Does nothing unless CanTrySetNewInteraction reports a change, so the panel is not rebuilt
    /// every frame.
    /// </summary>
    void SetInteraction(bool isSeated = false)
    {
        if (!CanTrySetNewInteraction())
            return;

        // Leaving a door item unbinds each of its door operations, indexed by Values[i], from
        // Buttons[i], so Buttons needs at least as many entries as Values.
        if (prevSelectedItem != null)
        {
            var indices = prevSelectedItem.Values;
            int nValues = indices.Length;
            if (prevSelectedItem.ItemCateg == CategoryItem.Door)
            {
                for (int i = 0; i < nValues; ++i)
                    Interior.DoorsOperations[indices[i]].AssignButton(Buttons[i], -1);
            }
        }
        prevSelectedItem = selectedItem;

        if (selectedItem != null)
        {
            // If the subclass rejects the new item, the item is cleared and the panel falls back
            // to the seat entry while seated, or to an empty panel otherwise.
            if (!SpecificInteractionWithNewItem())
            {
                selectedItem = null;
                if (isSeated)
                {
                    SetSeatInteraction(true);
                }
                else
                {
                    gamePanel.SetInteraction(null, -1f);
                }
            }
        }
        else
        {
            if (isSeated)
            {
                SetSeatInteraction(true);
            }
            else
            {
                gamePanel.SetInteraction(null, -1f);
            }
        }
    }

    protected abstract void SpecificUpdateOfSelectedItem();
    protected abstract bool SpecificInteractionWithNewItem();

    protected void SetSeatInteraction(bool isSeatedNow,
        params string[] otherLabelsAndFunctions)
    {
        // Four extra strings give two label-function pairs, two or three give one pair from the
        // first two, and fewer give the seat entry alone.
        if (otherLabelsAndFunctions.Length >= 2)
        {
            if (otherLabelsAndFunctions.Length == 4)
            {
                gamePanel.SetInteraction(this, -1f, crtSeatedLabel, StrSeatedFunc,
                    otherLabelsAndFunctions[0], otherLabelsAndFunctions[1],
                    otherLabelsAndFunctions[2], otherLabelsAndFunctions[3]);
            }
            else
            {
                gamePanel.SetInteraction(this, -1f, crtSeatedLabel, StrSeatedFunc,
                    otherLabelsAndFunctions[0], otherLabelsAndFunctions[1]);
            }
        }
        else
        {
            gamePanel.SetInteraction(this, -1f, crtSeatedLabel, StrSeatedFunc);
            if (isSeatedNow)
            {
                Lines.SetActive(false); // in parallel to SetInteraction, which may also change full window buttons
            }
        }

        Buttons[0].EnableDisableFrontSprites(isSeatedNow); // label 0 is always the seat's one
    }

    private void EndInteraction(bool forceHideCockpit = false)
    {
        // The body runs once per teardown because it sets the area to Undefined; the cockpit stays
        // shown while the camera still follows this vehicle's system, unless hiding is forced.
        if (areaType != TypeArea.Undefined)
        {
            Interior.ChangeInnerObjectsVisibility(false, (int)DoorSide.Normal);
            if (forceHideCockpit || cams.CrtCamPhysSystem != physSystem)
            {
                ShowCockpit(false);
            }

            areaType = TypeArea.Undefined;
            selectedItem = null;
            // With selectedItem null, this clears the panel only when a previous item existed.
            SetInteraction(false);
        }
    }

    protected void ShowCockpit(bool show)
    {
        if (Cockpit.IsInside == show)
            return;

        Cockpit.PrepareForInsideView(show);

        Cockpit.SwitchHUDAndScreens(show ? Cockpit.HUDPivot.Inside : Cockpit.HUDPivot.None);
    }

    protected virtual bool CheckInsideCockpitArea(Vector3 camPos)
    {
        return CockpitArea.CheckInside(camPos);
    }

    protected override void DetectArea(Vector3 camPos, bool reset = false)
    {
        float attenuation;
        // The hysteresis passed on is 1.5 for ongoing updates and 0 when reset is set.
        float hysteresis = reset ? 0f : MaxDistOutsidePadding;

        // Border is set outside and in the cabin, but in the cockpit only when it has outer doors,
        // so Border items such as doors are selectable exactly there.
        if (InteriorArea.CheckInside(camPos))
        {
            areaType = TypeArea.Inside;
            if (CheckInsideCockpitArea(camPos))
            {
                areaType |= TypeArea.Cockpit;
                if (CockpitHasOuterDoors)
                {
                    areaType |= TypeArea.Border;
                    attenuation = Interior.CheckAllDoorsClosed(false) ? CockpitAtten : DoorsOpenAtten;
                }
                else
                {
                    attenuation = CockpitAtten;
                }
            }
            else
            {
                areaType |= TypeArea.Border;
                // For example, a cabin with all doors closed gives 0.97, and any open door gives
                // 0.9.
                attenuation = Interior.CheckAllDoorsClosed(false) ? InteriorAtten : DoorsOpenAtten;
            }
        }
        else
        {
            areaType = TypeArea.Outside | TypeArea.Border;
            attenuation = 0f;
        }

        Useful.UseSFXManager.TrySetInsideAttenuation(attenuation, hysteresis);
    }

    protected virtual void LeaveSeat(bool resetPersonPosNearSeat)
    {
        // Passes no system, container or fold values, unlike the seating call in OnSeatDown.
        person.ToggleSeated(cams, null, null, 0, 0);
        physSystem.GetComponent<CamViews>().ChangeNearObjects(false);
        gamePanel.SetInteraction(null, -1f);
    }

    protected void OnSeatDown()
    {
        if (ValidateSelectedItem(CategoryItem.Seat))
        {
            var seat = selectedItem;
            // Piloting seats skip their first value, so fold values start at index 1: Values {5,
            // 7, 8} on a captain seat give foldAnim 7 and foldAnimD 8, while {7} on a passenger
            // seat gives 7 and 0.
            int foldAnim = 0, foldAnimD = 0, idx = seat.IsPilotingSeat ? 1 : 0;
            if (seat.Values.Length > idx)
            {
                foldAnim = seat.Values[idx];
                if (seat.Values.Length > idx + 1)
                {
                    foldAnimD = seat.Values[idx + 1];
                }
            }

            // The returned flag drives the near-object switching in CamViews.
            bool sitters = person.ToggleSeated(cams, physSystem,
                seat.Container, foldAnim, foldAnimD);

            physSystem.GetComponent<CamViews>().ChangeNearObjects(sitters);
            Useful.PlayClickButtonSound();
        }
        else if (person.InSeatedMode) // no code in parent, have to specify myself
        {
            LeaveSeat(true);
            Useful.PlayClickButtonSound();
        }
    }

    protected void OnDoorOpen()
    {
        if (ValidateSelectedItem(CategoryItem.Door, 0))
        {
            // Values[0] is the index of the door operation to toggle, and ValidateSelectedItem
            // ensures it exists.
            Interior.DoorOperationToggle(selectedItem.Values[0], true);
        }
    }

    protected void OnDoorOpenAlt()
    {
        if (ValidateSelectedItem(CategoryItem.Door, 1))
        {
            // Values[1] names a second door operation on the same item, checked by
            // ValidateSelectedItem with index 1.
            Interior.DoorOperationToggle(selectedItem.Values[1], true);
        }
    }

    void OnInteriorChanged(int cam1Doors2)
    {
        // Reacts only when the camera is inside and follows this vehicle's system.
        if (cams.IsCrtPivotInside && cams.CrtCamPhysSystem == physSystem)
        {
            float attenuation;

            // A value of 1 forces the cockpit attenuation rules regardless of the camera's
            // position.
            if (cam1Doors2 == 1 || CheckInsideCockpitArea(cams.transform.position))
            {
                attenuation = CockpitHasOuterDoors ? (Interior.CheckAllDoorsClosed(false) ?
                    CockpitAtten : DoorsOpenAtten) : CockpitAtten;
            }
            else
            {
                attenuation = Interior.CheckAllDoorsClosed(false) ? InteriorAtten : DoorsOpenAtten;
            }
            if (Useful.UseCrtControllable.PhysSystem == physSystem) // if not, it'll be corrected anyway by its corresponding FollowTarget
            {
                Useful.UseSFXManager.TrySetInsideAttenuation(attenuation);
            }
        }
    }
}
