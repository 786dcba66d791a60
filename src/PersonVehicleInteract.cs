using UnityEngine;

public class PersonVehicleInteract : PersonMechanicalInteract
{
    /// <summary>
    /// Where a person leaving the vehicle may be put, tried in order. Each marks the person's base
    /// point (as PersonPhysics.ResetPos takes it), facing its forward.
    /// </summary>
    [Space(6f)]
    public Transform[] ExitLocations;

    private VehiclePhysics vehicle;

    protected override void Start()
    {
        base.Start();
        vehicle = physSystem as VehiclePhysics;
    }

    /// <summary>
    /// The first exit with room for a standing person, or null when all are blocked.
    /// </summary>
    public Transform GetValidPersonExitLocation(PersonPhysics person)
    {
        float radius = PersonPhysics.HumanRadius;
        // From just above the base point up to the top sphere of a standing person.
        Vector3 bottom = Vector3.up * 0.1f;
        Vector3 top = Vector3.up * (PersonPhysics.HumanDimens.y - 2f * radius);
        foreach (Transform exit in ExitLocations)
        {
            Vector3 pos = exit.position;
            if (!Physics.CheckCapsule(pos + bottom, pos + top, radius, person.CheckMask, QueryTriggerInteraction.Ignore))
            {
                return exit;
            }
        }
        return null;
    }

    protected override void SpecificUpdateOfSelectedItem()
    {
        // The drive button is lit while the engine runs.
        if (selectedItem.ItemType == PersonInteraction.TypeItem.VehicleControls)
        {
            int idBtn = person.InSeatedMode ? 1 : 0;
            Buttons[idBtn].EnableDisableFrontSprites(vehicle.CrtEngineState == VehiclePhysics.EngineState.ON);
        }
    }

    protected override bool SpecificInteractionWithNewItem()
    {
        PersonInteraction.InteractiveItem itm = selectedItem;
        int[] vals = itm.Values;
        int valsL = vals.Length;

        bool inSeated = person.InSeatedMode;
        if (itm.ItemCateg == PersonInteraction.CategoryItem.Seat)
        {
            crtSeatedLabel = (itm.ItemType == PersonInteraction.TypeItem.PassengerBed ? StrInBedLabel : StrOnSeatLabel);
            if (valsL > 0 && itm.IsPilotingSeat)
            {
                SetSeatInteraction(false, "DRIVE", "OnSeatResumeDriving");
                Buttons[1].EnableDisableFrontSprites(false);
            }
            else
            {
                SetSeatInteraction(false);
            }
        }
        else if (itm.ItemType == PersonInteraction.TypeItem.VehicleControls)
        {
            if (inSeated)
            {
                SetSeatInteraction(true, "DRIVE", "OnVehicleControlsDriving");
            }
            else
            {
                gamePanel.SetInteraction(this, -1f, "DRIVE", "OnVehicleControlsDriving");
            }
        }
        else if (itm.ItemCateg == PersonInteraction.CategoryItem.Door)
        {
            // A single value is a plain door; several map each button to one door operation (ramp
            // and flat).
            if (valsL == 1)
            {
                Interior.DoorOperation door = Interior.DoorsOperations[vals[0]];
                string label = (door.Removable == 1 ? "EJECTED" : "OPENED");
                int idBtn;
                if (inSeated)
                {
                    idBtn = 1;
                    SetSeatInteraction(true, label, "OnDoorOpen");
                }
                else
                {
                    idBtn = 0;
                    gamePanel.SetInteraction(this, -1f, label, "OnDoorOpen");
                }
                door.AssignButton(Buttons[idBtn], 1);
            }
            else
            {
                gamePanel.SetInteraction(this, -1f, "RAMP", "OnDoorOpen", "FLAT", "OnDoorOpenAlt");
                for (int i = 0; i < valsL; i++)
                {
                    Interior.DoorsOperations[vals[i]].AssignButton(Buttons[i], 1);
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    private void OnSeatResumeDriving()
    {
        if (ValidateSelectedItem(PersonInteraction.CategoryItem.Seat, 0))
        {
            StartCoroutine(gamePanel.ChangeModeByPhysSystem(vehicle));
            Useful.PlayClickButtonSound();
        }
    }

    private void OnVehicleControlsDriving()
    {
        if (ValidateSelectedItem(PersonInteraction.CategoryItem.Other, -1))
        {
            StartCoroutine(gamePanel.ChangeModeByPhysSystem(vehicle));
            Useful.PlayClickButtonSound();
        }
    }
}
