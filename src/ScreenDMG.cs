/*
 * Colors each listed cockpit widget by the health of its aircraft part, once at initialization and
 * again whenever SetViewOfDamage reports damage of a type other than None or OutRunway; each
 * refresh rechecks every listed part, not just the one that was damaged.
 */
using UnityEngine;

/// <summary>
/// Screen DMG on cockpit.
/// </summary>
public class ScreenDMG : ScreenCockpit
{
	// Inner class
	#region Serializable Structs

	[System.Serializable]
	public struct ViewDamagedPart
	{
		public Damageable.DamageType DmgType;
		public UIWidget PartWidget;
	}

	#endregion

	// Actual class
	#region Fields

	[Space(5f)]
	public ViewDamagedPart[] ViewParts;
	public Color HealthyColor;
	public Color DamagedColor;

	private AircraftPhysics aircraft;
	
	#endregion

	

	public override void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);

		aircraft = physSystem as AircraftPhysics;

		RefreshViewOfDamagedParts();
	}

	public void SetViewOfDamage(Damageable.DamageData dmgData)
	{
		switch (dmgData.DamageType)
		{
		case Damageable.DamageType.None:
		case Damageable.DamageType.OutRunway:
			break;

		default:
			RefreshViewOfDamagedParts();
			break;
		}
	}

	private void RefreshViewOfDamagedParts()
	{
		foreach (ViewDamagedPart viewPart in ViewParts)
		{
			float dmgHealth = aircraft.GetMalfunction(viewPart.DmgType);
			// A malfunction value of zero or above counts as healthy; only negative values show
			// DamagedColor.
			viewPart.PartWidget.color = dmgHealth >= 0? HealthyColor : DamagedColor;
		}
	}
}
