/*
 * Shows a slider for the selected VTOL part whenever the camera pivot is on a person, and clears
 * it when the camera leaves. The slider is bound to one VTOLDemo value. Each array passed with the
 * slider holds a label and a callback name, and each callback writes its value only if the
 * selected item still matches its type.
 */
using UnityEngine;

public class PersonVTOLInteract : PersonInteraction
{
	protected VTOLDemo vtolDemo;
	
	protected override void Start()
	{
		base.Start();
		vtolDemo = GetComponent<VTOLDemo>();
	}

	protected override void Update()
	{
		if (! cams.IsCrtPivotPerson)
		{
			// Clears the area and panel once per switch away from the person.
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
				// On the first frame back on a person, sets the area to Outside and looks up the
				// person once.
				areaType = TypeArea.Outside;
				if (person == null) person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
			}
			SetInteraction();
		}
	}

	protected void SetInteraction()
	{
		if (! CanTrySetNewInteraction()) return;
		prevSelectedItem = selectedItem;
		// With nothing selected, the panel is cleared with a -1 value.
		if (! SetInteractionSelectedItem()) gamePanel.SetInteraction(null, -1f);
	}
	protected virtual bool SetInteractionSelectedItem()
	{
		if (selectedItem != null)
		{
			if (selectedItem.ItemType == TypeItem.Wings)
			{
				gamePanel.SetInteraction(this, vtolDemo.CrtWingsAngRelative, 
											new string[] {"WINGS ANGLE", "OnWingsAngle"});
			}
			else if (selectedItem.ItemType == TypeItem.BladesLen)
			{
				gamePanel.SetInteraction(this, vtolDemo.CrtBladesExtRelative, 
											new string[] {"BLADES LENGTH", "OnBladesLength"});
			}
			else if (selectedItem.ItemType == TypeItem.BladesAng)
			{
				gamePanel.SetInteraction(this, vtolDemo.CrtBladesAngRelative, 
											new string[] {"BLADES PITCH", "OnBladesAngle"});
			}
			// True for any selected item, even a type with no slider, which leaves the panel as it
			// was.
			return true;
		}
		return false;
	}
	
	void OnWingsAngle(float sliderVal) 
	{
		// Ignores late slider events after the selection has changed.
		if (ValidateSelectedItemByType(TypeItem.Wings)) 
			vtolDemo.CrtWingsAngRelative = sliderVal;
	}
	void OnBladesLength(float sliderVal) 
	{
		if (ValidateSelectedItemByType(TypeItem.BladesLen)) 
			vtolDemo.CrtBladesExtRelative = sliderVal;
	}
	void OnBladesAngle(float sliderVal) 
	{
		if (ValidateSelectedItemByType(TypeItem.BladesAng)) 
			vtolDemo.CrtBladesAngRelative = sliderVal;
	}
}
