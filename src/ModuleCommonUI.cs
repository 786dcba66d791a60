using UnityEngine;

/// <summary>
/// This type provides a basic UI module present in all resources which have an interface.
/// Unlike the base type, objects of this type are not Unity-serialized.
/// </summary>
public class ModuleCommonUI: ModuleGameUI
{
	/*
	 * Fields
	 */

	/// <summary>
	/// Cockpit Screens Display to control
	/// </summary>
	[Space(5f)]
	public HUDScreensDisplay ScreensDisplay;

	/*
	 * Methods - overrides
	 */

	public override void LinkTo(MonoBehaviour mechanism, bool missionOver=false)
	{
		PhysSystem obj = null;
		if(mechanism != null)
		{
			// Accepts the PhysSystem itself or any component on the same object that carries one.
			obj = mechanism as PhysSystem;

			if(obj == null)
				obj = mechanism.GetComponent<PhysSystem>();
		}

		if(obj != null)
		{
			foreach(GameObject go in UIContainers)
				go.SetActive(true);

			// Damage view is only wired for mechanical systems that have a Damageable component.
			if(obj.IsMechanical)
			{
				Damageable dmg = obj.GetComponent<Damageable>();
				if(dmg != null)
					Useful.FindAndSetReceiver(dmg.DamageEventReceivers, "_Reserved_PanelGame_", gameObject, "OnViewDamageEffect");
			}
		}
		else
		{
			foreach(GameObject go in UIContainers)
				go.SetActive(false);
		}

		// Called even with null so the screens display can unlink.
		ScreensDisplay.LinkToPhysSystem(obj, gamePanel);
	}

	/*
	 * Methods - others
	 */

	private void OnViewDamageEffect(Damageable.DamageData dmgData)
	{
		// No-damage and runway-exit damage never change the damage screen.
		if((dmgData.DamageType != Damageable.DamageType.None) &&
		   (dmgData.DamageType != Damageable.DamageType.OutRunway))
		{
			ScreenDMG dmgScreen = ScreensDisplay.FindScreen<ScreenDMG>();

			if(dmgScreen != null)
			{
				dmgScreen.SetViewOfDamage(dmgData);

				if(dmgData.WarnType != WarningsDisplay.WarnType.None)
					ScreensDisplay.SwitchToScreen<ScreenDMG>(3f);
			}
		}
	}
} // ModuleCommonUI
