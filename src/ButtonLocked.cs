/*
 * Data holder pairing an unlock identifier with its lock object.
 */
using UnityEngine;

public class ButtonLocked : MonoBehaviour
{
	public string UnlockId;
	public GameObject Lock;
}
