/*
 * Shows or hides a button group; showing it re-checks StartCheckbox when one is assigned.
 */
using UnityEngine;

public class ButtonsGroup : MonoBehaviour
{
	public UICheckbox StartCheckbox;
	public MenuBase RelatedMenu;

	public bool ActiveSelf { get { return gameObject.activeSelf; } }

	public void SetActive(bool value)
	{
		gameObject.SetActive(value);
		if(value && StartCheckbox != null)
			StartCheckbox.isChecked = true;
	}
}
