/*
 * Lets a person airdrop a cargo item from the cargo bay it is in. Update follows the active camera
 * pivot. When it is not a person, the area and selection are cleared once and the panel reset.
 * When it is a person, the area is marked Outside the first time, the person is looked up once,
 * and SetInteraction runs every frame. SetInteractionSelectedItem is the virtual step that offers
 * AIRDROP, and OnDrop asks the bay to drop the item.
 */
using UnityEngine;

public class PersonCargoInteract : PersonInteraction
{
	#region PRIVATE FIELDS
	protected CargoItem cargoItem;
	#endregion

	#region INIT
	protected override void Start()
	{
		base.Start();
		cargoItem = GetComponent<CargoItem>();
	}

	protected override void Update()
	{
		// Ensures actions only when the current pivot is a person
		if (!cams.IsCrtPivotPerson)
		{
			if (areaType != TypeArea.Undefined)
			{
				areaType = TypeArea.Undefined;
				selectedItem = null;
				SetInteraction();
			}
		}
		else
		{
			if (areaType == TypeArea.Undefined)
			{
				areaType = TypeArea.Outside;
				if (person == null)
				{
					person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
				}
			}
			SetInteraction();
		}
	}

	protected void SetInteraction()
	{
		if (!CanTrySetNewInteraction())
		{
			return;
		}
		
		// Assign onscreen label and functionality to newly selected item (public and seated)
		prevSelectedItem = selectedItem;
		if (!SetInteractionSelectedItem())
		{
			gamePanel.SetInteraction(null, -1f);
		}
	}

	protected virtual bool SetInteractionSelectedItem()
	{
		// AIRDROP is offered only for a selected cargo item that is droppable from a cargo bay.
		if (selectedItem != null && selectedItem.ItemType == PersonInteraction.TypeItem.Cargo && cargoItem.DroppableFromCargoBay)
		{
			gamePanel.SetInteraction(this, -1f, "AIRDROP", "OnDrop");
			Buttons[0].EnableDisableFrontSprites(false);
			return true;
		}
		return false;
	}
	#endregion

	#region EVENT CB
	protected void OnDrop()
	{
		if (ValidateSelectedItem(PersonInteraction.CategoryItem.Other, -1))
		{
			CargoBay bay = cargoItem.InsideCargoBay;
			if (bay != null && bay.BeginCargoDrop(cargoItem))
			{
				Useful.PlayClickButtonSound();
			}
		}
	}

	#endregion

}
