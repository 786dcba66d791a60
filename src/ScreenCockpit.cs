using System.Text;
using UnityEngine;

/// <summary>
/// Screens cockpit.
///NOTE: For optimisation reasons, update only when it is active (overridable).
/// </summary>
public class ScreenCockpit : MonoBehaviour
{
	#region Fields
	
	protected PhysSystem physSystem;

	///0=not initialized, 1=fully initialized, -1=enabled before init, 2=initialized with enabling postponed
	protected int initialized = 0;
	
	/// <summary>
	/// One builder shared by every screen, so it holds text only within a single call.
	/// </summary>
	protected static StringBuilder sb;
	
	#endregion



	/// <summary>
	/// Explicitly initializes.
	/// NOTE1: Is called after setting PhysSystem.
	/// </summary>
	public virtual void ExplicitInit(PhysSystem physSystem)
	{
		this.physSystem = physSystem;

		if (sb == null)
		{
			sb = new StringBuilder(256);
		}
		
		if (initialized == 0)
		{
			initialized = 1;
		}
		else if (initialized == -1)
		{
			initialized = 2;
		}
	}

	protected virtual void ExecuteOnEnable() { }
	/// <summary>
	/// If enabled before ExplicitInit, the enable is remembered (-1) and run after init by
	/// PostponedEnableAfterInit.
	/// </summary>
	private void OnEnable() { if (initialized == 1) ExecuteOnEnable(); else if (initialized == 0) initialized = -1; }

	void PostponedEnableAfterInit() { if (initialized == 2) { initialized = 1; ExecuteOnEnable(); } }
	
	protected virtual void ExecuteOnDisable() { }
	/// <summary>
	/// A disable before init cancels the pending enable.
	/// </summary>
	private void OnDisable() { if (initialized == 1) ExecuteOnDisable(); else if (initialized == -1) initialized = 0; }



	/// <summary>
	/// Returns null and creates nothing when physSystem is null. The screen is parented with an
	/// identity local transform.
	/// </summary>
	public static ScreenCockpit CreateScreen(string screenPrefabName, Transform pivot, PhysSystem physSystem)
	{
		if (physSystem != null)
		{
			Object prefabScreen = Resources.Load(screenPrefabName);
			GameObject cockpitScreenObj = (GameObject)GameObject.Instantiate(prefabScreen);
			Transform cockpitScreenTr = cockpitScreenObj.transform;
			
			cockpitScreenTr.parent = pivot;
			cockpitScreenTr.localPosition = Vector3.zero;
			cockpitScreenTr.localRotation = Quaternion.identity;
			cockpitScreenTr.localScale = Vector3.one;

			ScreenCockpit screen = cockpitScreenObj.GetComponent<ScreenCockpit>();
			screen.ExplicitInit(physSystem);
			
			// Must follow ExplicitInit so a pending enable runs with the screen initialized.
			screen.PostponedEnableAfterInit();

			return screen;
		}

		return null;
	}
}
