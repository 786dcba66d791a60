using UnityEngine;

/// <summary>
/// Each aircraft has this script, This script process te fuel tank and refuel systems
/// </summary>
public class AircraftFuelSystem: FuelSystem {
    [Space(5)]
	public Transform ProbeTip = null;
    [Space(5)]
	public Animation Animation = null;
	/// <summary>
	/// When empty, the probe is not animated and CanRefuelInMidAir simply enables the probe tip
	/// object.
	/// </summary>
	public string ProbeAnimClipName = null;
	public int ProbeAnimLayer = 0;
	[Space(5)] public float RefuelRateMidAir = 80f;

	bool refuelableInMidAir = false;
	AircraftPhysics aircraftPhys;
	AnimationState probeAnimState;
	float finishTimer;

	// public access to some mid air states to control remote fuelers
	public bool CanRefuelInMidAir{ get{return refuelableInMidAir;}
		set{ refuelableInMidAir = value;
			// if probe tips is not enabled and not game animated, enable it while is refuelable in mid air
			if(value && !ProbeTip.gameObject.activeSelf && string.IsNullOrEmpty(ProbeAnimClipName)) ProbeTip.gameObject.SetActive(true);
		}
	}
	// used in some aircraft to set fueling transport to a non generic world layer
	public int AircraftBodyLayer { get {return aircraftPhys.MainFuselageMeshes[0].gameObject.layer;}}

	// explicit virtual fuel system impl, here aircraft specific aject impl
	public override void ExplicitInit () {
		// basic OnStart Call
		base.ExplicitInit ();
		// get aircraft physis reference, we are sure that is aircraft target script
		aircraftPhys = PhysSystem as AircraftPhysics;
		// fill animation state referece
		if(!string.IsNullOrEmpty(ProbeAnimClipName)){
			// The clip must exist on Animation, otherwise the layer assignment below fails.
			probeAnimState = Animation [ProbeAnimClipName];
			probeAnimState.layer = ProbeAnimLayer;
		}
	}

	/// <summary>
	/// Regular Updates method
	/// </summary>
	protected override void Update () {
		// basic refueling behaviour
		base.Update ();
		// aircraft complete refuel midair states
		if((int)refuelStatus >= (int)RefuelState.AirPreparing){
			// if we are finishing, delay time to finish process disabling refuelable
			if(refuelStatus == RefuelState.AirFinishing){
				finishTimer += Time.deltaTime;
				// The finishing state lasts 1.5 seconds so the probe can retract before the status
				// returns to None.
				if(finishTimer > 1.5f){
					refuelStatus = RefuelState.None;
					finishTimer = 0;
				}
			}else if(fuelSupplier!=null){
				// if aircraft is destroyed while refueling, force stop refuel process
				if(fuelSupplier.RefuelStatus == RefuelState.AirDestroyed){
					// A supplier in the destroyed state ends refuelling immediately, and a missing
					// supplier does the same.
					StopRefuel (true);
				}else if(fuelSupplier.RefuelStatus == RefuelState.AirDisconnected){
					// if aircraft supplier is disconnected from probe by user, force the probe to wait for another probe/drogue connection
					fuelSupplier.PrepTransferFuelTo(this);
					// On disconnect the tanker is re-prepared each frame for this aircraft while
					// this side waits in the disconnected state.
					if(refuelStatus != RefuelState.AirDisconnected)
						refuelStatus = RefuelState.AirDisconnected;
				}
			}else StopRefuel (true);
		}
	}

	// override this to implement midair request refueler but keep air to ground no one
	public override void RequestRefuelFromNearest(){
		// Mid-air refuelling is requested only while airborne; on the ground the base behaviour is
		// used.
		if(aircraftPhys.IsAirborne)
			RequestMidAirRefueler ();
		else base.RequestRefuelFromNearest ();
	}

	// called to try assign mid air refueler and connect
	void RequestMidAirRefueler(){
		// only refuelable in mid air if it was enabled
		if (!refuelableInMidAir) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInFlight);
			return;
		}
		// avoid process in this contexts
		if(CrtQuantityNormalized > .99f){
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
			return;
		}
		// if is mostly destroyed, turn off refuel process
		if(aircraftPhys.IsMostlyDestroyed){
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
			return;
		}

		// assign tanker aircraft available in the tanker manager class, wich scan for close tanker or spawn one if needed
		AircraftTanker tanker = Useful.UseFuelingManager.AssignOrSpawnAirTanker(aircraftPhys).AirTanker;
		// set tanker aircraft as supplier of this aircraft
		fuelSupplier = tanker;

		// force Tanker to prepare the connection with me, automatically probe flies to the tanker hose
		fuelSupplier.PrepTransferFuelToNearest();

		// activate formation controller tanker follower and set me as tanker
		aircraftPhys.SetFormationAutoBrakes(tanker.AircraftPhys, AircraftPhysics.ModeFormation.Follow, 1);
		// put probe out to wait for the tanker
		DeployRetractProbe (true);
		// change state to preparing
		refuelStatus = RefuelState.AirPreparing;
	}

	// override original behaviour
	public override void StopRefuel(bool immediate = false){
		// if refuelable mid air and Some status besides going, then retract probe and continue
		// Also in the last step WarningDisplay should not be notified
		if((int)refuelStatus >= (int)RefuelState.AirPreparing){
			// release assigned mid air tanker
			if(fuelSupplier!=null){
				// The tanker is stopped and released back to the manager before the reference is
				// cleared, so it can be reassigned.
				fuelSupplier.StopFuelTransfer(false);
				Useful.UseFuelingManager.UnAssignAirTanker (fuelSupplier);
			}
			fuelSupplier = null;
			// force to exit from formation follower if I request that to finish refuel process
			aircraftPhys.SetFormationToCancel();
			// retract probe
			DeployRetractProbe (false);
			// if immediate go to none, if not finish refuel midair finishing state
			refuelStatus = immediate ? RefuelState.None : RefuelState.AirFinishing;
		}else{
			// basic operation on ground refuel disconnected
			base.StopRefuel(immediate);
		}
	}
		
	void DeployRetractProbe(bool deploy){
		if (probeAnimState == null)
			return;
		// Playback resumes from the current time so a reversal mid-animation continues from where
		// the probe is.
		float saveT = probeAnimState.time;
		if (deploy) {
			probeAnimState.speed = 1;
			probeAnimState.time = saveT;
		} else {
			probeAnimState.speed = -1;
			// A time of 0 on retract means the clip has finished or not started, so reverse
			// playback starts from the clip end.
			probeAnimState.time = saveT == 0 ? probeAnimState.length : saveT;
		}
		Animation.Play (ProbeAnimClipName);
	}
}
