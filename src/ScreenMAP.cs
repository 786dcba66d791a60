using UnityEngine;

/// <summary>
/// Screen MAP on UI.
/// </summary>
public class ScreenMAP : ScreenCockpit
{
	#region Fields
	
	public MapDisplay Map;
	
	#endregion
	
	/// <summary>
	/// The map runs only while this screen is enabled and initialized.
	/// </summary>
	protected override void ExecuteOnEnable() { Map.ActivateDeactivate(true); }
	protected override void ExecuteOnDisable() { Map.ActivateDeactivate(false); }
}
