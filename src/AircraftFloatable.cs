using UnityEngine;

/// <summary>
/// Aircraft floatable water floatable script
/// This script manage aircraft floating water behaviours overriding default mechanics and adding extra rules
/// </summary>
public class AircraftFloatable : MechanicalFloatable {
	/// <summary>
	/// Entered in knots and converted once in Awake, so the field holds m/s at runtime.
	/// </summary>
	[Space(5)] public float MinSpeedBreakLandingGear = 90f; // kts

	AircraftPhysics aircraft;

	protected override void Awake () {
		base.Awake ();
		// init aircraft reference
		aircraft = GetComponent<AircraftPhysics> ();
		// convert damage limit values from kt speed to ms
		MinSpeedBreakLandingGear *= 0.5144444f;
	}
		
	/// <summary>
	/// Engine and flooding checks run only every TimeCheck seconds while in water, not each physics
	/// step.
	/// </summary>
	protected override void FixedUpdate () {
		base.FixedUpdate ();
		// manage this in any case during check timer
		if(InWater){
			// mark airctaft in water to disable some aircraft animations
			aircraft.InWater = true;
			// if that time lapse was passed, check for engine trag when floating
			if (timerChecks <= 0) {
				// manage engine ingestion when a someone engine touch the water surface, same result for any type of engine
				for(int i = 0; i < aircraft.Engines.Length; i++){
					// if that engine is excluded, discard it
					if(aircraft.GetMalfunction (Damageable.DamageType.Engine1, i) < 0)
						continue;

					AircraftPhysics.EnginePropFan engine = aircraft.Engines [i];
					// An engine at or below the current water height takes damage; its damage type
					// is Engine1 offset by the engine index, so engine damage types must be
					// consecutive.
					if (engine.Trans.position.y <= crtWaterY){
						damageable.SendDamageEventMessage ((Damageable.DamageType)((int)Damageable.DamageType.Engine1+i), 
							Damageable.DamageMsgParam.an_engine, Damageable.DamageMsgParam.the_water);
					}
				}
				// if doors are opened, start make the aircraft to sink sooner 
				SinkWhenFloodDoorsOpen();
				// reset checking floaters are submerged water
				timerChecks = TimeCheck;
			}else{
				timerChecks -= Time.fixedDeltaTime;
			}
		}else{
			// unmark aircrfat in water to enable animations again
			aircraft.InWater = false;
		}
	}
		
	protected override bool TryApplyDamage (Floatable.Floater floater, bool damaged, float vSpeed, float hSpeed) {
		// apply base damage hints check
		bool result = base.TryApplyDamage (floater, damaged, vSpeed, hSpeed);
		// aircraft rules
		if(floater.DamageType == Damageable.DamageType.Full){
			// extra rule break landing gears when falling with certain speed
			if(vSpeed >= MinSpeedBreakLandingGear || hSpeed >= MinSpeedBreakLandingGear){
				// Gear breaks only when fully down (state 1) and either vertical or horizontal
				// speed reaches the limit.
				if(aircraft.GearStateByAnimation == 1) damageable.ApplyDamageCategory (Damageable.DamageType.AllLandingGear, Damageable.DamageMsgParam.the_water);
			}
		}else if(result && floater.DamageType == Damageable.DamageType.Back){
			// rule remove floaters if some of the back ones was dettached
			RuptureFloaters (0.3f);
		}
		// Returns the base result; the gear rule never changes it.
		return result;
	}
}
