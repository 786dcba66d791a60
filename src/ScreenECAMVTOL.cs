using UnityEngine;

/// <summary>
/// Screen ECAM VTOL variance. STUB.
/// </summary>
public class ScreenECAMVTOL : MonoBehaviour
{
	/// <summary>
	/// Empty placeholder.
	/// </summary>
	void Start() {}

	void Update() {}
}
