/*
 * Adds back-button settings, a function name and two texts, to menus.
 */
using UnityEngine;

public abstract class MenuBaseMain : MenuBase
{
	[Space(6f)]
	public string BackFunction;

	public string BackButtonTextLarge;

	public string BackButtonTextSmall;
}
