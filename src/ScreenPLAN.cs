/*
 * A cockpit screen type that adds no members to ScreenCockpit's inherited behaviour.
 */
using UnityEngine;

public class ScreenPLAN : ScreenCockpit {
	
}
