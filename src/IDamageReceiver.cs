using UnityEngine;

// we've gone with a single interface since for now a separate one seemed too much
public interface IDamageReceiver
{
	/// <summary>
	/// Damage details arrive as a Damageable.DamageData value.
	/// </summary>
	void OnApplyDamageEffect(Damageable.DamageData dmgData);
}
