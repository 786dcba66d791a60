using UnityEngine;

/// <summary>
/// This Class manage Aircraft Cockpit Settings
/// </summary>
public class AircraftCockpit : Cockpit {
	// when you select another HUD in runtime, this is the max HUDs angle rotation speed 
	public float HUDsAngSpeed = 90; // init HUD angular speed

	/// <summary>
	/// Slots are matched by reference against the HUD container's parent, so the container must be
	/// parented to one slot's Pivot for HUDCrtState and OnToggleHUD to act.
	/// </summary>
	[Space(8)] public HeadsUpDisplay HUD;
	public SlotHUD[] SlotsHUDs;
	// HUD rules for outside cockpit limits
	public float OutsideHUDMaxMoveIntervals = 3;
	public int OutsideHUDValPerInterval = 10;
	public int OutsideHUDTextMidLineIdx = 5;

  [Space(8)]
	public RollPitchHandle RollPitchHandleType;
	public Transform[] Sticks; // could be a stick or a yoke RollPitchHandle.Stick & Yoke
	public float StickMaxAngleX = 12; // this apply for Stick or Yoke
	public float StickMaxAngleZ = 12; // this apply only for stick
	public float StickAngSpeedX = 80; // this apply for Stick or Yoke
	public float StickAngSpeedZ = 80; // this apply only for stick
  [Space(5)] public Transform[] Pedals;
	public float PedalsMaxDistZ = 0.07f;
	public float PedalsSpeed = 0.05f; // speed of pedals incrementation
  [Space(5)] public Transform[] ThrustLevers;
	public LeverMotion ThrustLeversMotion;
	public float ThrustIdleAngleX;
	public float ThrustFullAngleX;
	public float ThrustReverseAngleX;
  [Space(5)] public Transform[] EngineButtonLevers;
	public float EngineOffAngleX;
	public float EngineOnAngleX;
	public bool EngineConditionLever = false;
  [Space(5)] public Transform GearLever;
	public float GearDownAngleX;
	public float GearUpAngleX;
	public UISprite GearDownLight;
	public UISprite GearUnlockLight;
  [Space(5)] public Transform BrakesLever;
	public float BrakesOffAngle = 0;
	public float BrakesOnAngle;
	public Useful.ElemName BrakesAngleType = Useful.ElemName.Y;
	public float BrakesAngSpeed; // speed to reach to braking angle
  [Space(5)] public Transform FlapsLever;
	public float FlapsNoneAngleX = 0;
	public float FlapsFullAngleX;
	public bool UseFlapsLeverThurstVectoring = false;
  [Space(5)] public float LeversAngSpeed;
	public float LeversLinearSpeed;

	// Aircraft Objects References
	AircraftPhysics aircraft;
	VTOLPhysics vtol;

	Transform hudContainer;
	/// <summary>
	/// Copies of the HUD's own gyro tape settings, taken at init so they can be restored after the
	/// outside view swaps in the outside values.
	/// </summary>
	float insideHUDMaxMoveIntervals;
	int insideHUDValPerInterval;
	int insideHUDTextMidLineIdx;
	float defaultPedalsZPos;
	bool singleThrustLever = false;

	public override bool HasHUD { get { return (HUD != null); } }
	/// <summary>
	/// Returns the state of the slot currently holding the HUD, or 0 when the HUD is parked under
	/// the cockpit transform or there is no HUD.
	/// </summary>
	public override int HUDCrtState{get{
		if(hudContainer!=null) foreach(SlotHUD slot in SlotsHUDs) if(hudContainer.parent==slot.Pivot) return slot.CrtState;
		return 0;
	}}

	public enum RollPitchHandle { Stick = 0, Yoke = 1 }

	// explicit virtual cockpit impl
	public override void ExplicitInit () {
		// Runs before the aircraft reference is taken, since physSystem is read right after it.
		base.ExplicitInit ();
		// init aircraft reference
		aircraft = physSystem as AircraftPhysics;
		// init vtol aircraft reference, flaps lever can become thrustvectoring lever
		if(UseFlapsLeverThurstVectoring) vtol = physSystem as VTOLPhysics;
		// HUD setup
		if(HUD!=null){
			// init hud
			hudContainer = HUD.HUDContainer.transform;
			// init slot huds
			foreach(SlotHUD slot in SlotsHUDs) slot.Init();
			// init gyro tape particular vars
			insideHUDMaxMoveIntervals = HUD.GyroTapeMaxMoveIntervals;
			insideHUDValPerInterval = HUD.GyroTapeValPerInterval;
			insideHUDTextMidLineIdx = HUD.GyroTapeTextMidLineIdx;
		}
		// mark if is a dual engine with just one thrust lever
		singleThrustLever = ThrustLevers.Length==1 && aircraft.Engines.Length>1;
		// init pedals right z position
		defaultPedalsZPos = Pedals [0].localPosition.z;
	}

	protected override void Update() {
		if(!isInside) return; // don't update cockpit when not inside

		// get actual time and angular speed
		float dT = Time.deltaTime;
		// Per-frame step limits shared by all levers; e.g. 120 deg/s at 60 fps gives 2 degrees per
		// frame.
		float angSpeed = LeversAngSpeed*dT;
		float linearSpeed = LeversLinearSpeed*dT;

		// calculate inputs
		float newAngleX = (aircraft.PitchInputRaw*StickMaxAngleX);
		// Roll is negated so positive roll input tilts the handle to the negative Z side.
		float newAngleY = -(aircraft.RollInputRaw*StickMaxAngleZ);


		// if not is a Yoke then is a stick, YAW included stick, update all component in just one step
		newAngleX = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.x, newAngleX, StickAngSpeedX*dT);
		// Pitch always reads from Sticks[0], so for a yoke Sticks[0] must be the X-rotating part
		// and Sticks[1] the Z-rotating part.
		if (RollPitchHandleType==RollPitchHandle.Stick) {
			// smooth angle Y on stick
			newAngleY = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.z, newAngleY, StickAngSpeedZ*dT);
			// update all stick component
			foreach(Transform stick in Sticks) Useful.ChangeTransformLocalEulers(stick, Useful.ElemName.XZ, newAngleX, newAngleY);
		// if we have a Yoke, process a stick listed pair at each step
		} else {
			// smooth angle Y on yoke
			newAngleY = Mathf.MoveTowardsAngle(Sticks[1].localEulerAngles.z, newAngleY, StickAngSpeedZ*dT);
			// each stick pair: n rotates on X, n+1 rotates on Z
			for (int i = 0; i < Sticks.Length; i += 2) {
				// apply this stick pair configuration 
				Useful.ChangeTransformLocalEulers(Sticks[i], Useful.ElemName.X, newAngleX);
				// Sticks must hold an even number of entries for a yoke, or this index runs past
				// the end.
				Useful.ChangeTransformLocalEulers(Sticks[i+1], Useful.ElemName.Z, newAngleY);
			}
		}
		// process pedals, get pedal input speed normalized
		float yaw = -(aircraft.YawInput*PedalsMaxDistZ);
		// process pedals
		for (int i = 0; i < 2; i++) {
			// Only Pedals[0] and Pedals[1] move, in opposite directions around the resting Z read
			// at init; e.g. full yaw with 0.07 puts one at -0.07 and the other at +0.07.
			Useful.ChangeTransformLocalPos(Pedals[i],Useful.ElemName.Z,
				Mathf.MoveTowards(Pedals[i].localPosition.z,
					defaultPedalsZPos+yaw, PedalsSpeed*dT));
			// invert yaw setup for the other wheel
			yaw = -yaw;
		}


		// process EPR stuff
		int nEngines = aircraft.Engines.Length;
		float engIdleRPM = aircraft.EngineIdleRPM;
		float engFullRPM = aircraft.EngineFullRPM;
		// Without reversers the reverse RPM falls back to full RPM so the inverse lerp below still
		// spans idle to full.
		float engReverseRPM = aircraft.Reversers ? aircraft.EngineReverserRPM : engFullRPM;
		// apply info for each engine, it works for twin and single engine planes
		for(int i = nEngines-1; i>=0 ; --i){
			AircraftPhysics.EnginePropFan engine = aircraft.Engines [i];
			float engineRPM = engine.RPM;
			float ang;

			// process each thrust lever
			if(!singleThrustLever){
				// calculate target lever angle
				if(!engine.IsShutDown){
					// get inverse lerp value from any throttle, then animate lever
					float inverseAng = Mathf.InverseLerp(engIdleRPM,engReverseRPM,engineRPM);
					// The lever follows the smaller of the RPM fraction and the throttle, so a
					// spooling engine holds the lever back until RPM catches up.
					if(!aircraft.Reversers)
						ang = Mathf.LerpAngle(ThrustIdleAngleX,ThrustFullAngleX,Mathf.Min(inverseAng, aircraft.Throttle));
					else ang = Mathf.LerpAngle(ThrustIdleAngleX,ThrustReverseAngleX,Mathf.Min(inverseAng, 1-aircraft.Throttle));
				}else{
					// if is turned off do not move
					ang = ThrustIdleAngleX;
				}
				// animate that lever
				if(ThrustLeversMotion == LeverMotion.Rotation)
					Useful.ChangeTransformLocalEulers(ThrustLevers[i],Useful.ElemName.X,Mathf.MoveTowardsAngle(ThrustLevers[i].localEulerAngles.x,ang,angSpeed));
				else
					Useful.ChangeTransformLocalPos(ThrustLevers[i],Useful.ElemName.Z,Mathf.MoveTowards(ThrustLevers[i].localPosition.z, ang, linearSpeed));
			}
			// animate engine button angle
			float engAng = 0;
			if(EngineConditionLever) {
				// Four-step condition lever: off below 0.01 RPM, on at idle, then one and two
				// further steps of the on-off difference; e.g. off 0 and on 20 gives 0, 20, 40 and
				// 60 degrees.
				if(engineRPM <= 0.01f){
					engAng = EngineOffAngleX;
				}else if(engineRPM <= engIdleRPM) {
					engAng = EngineOnAngleX;
				}else if(engineRPM < engFullRPM) {
					engAng = EngineOnAngleX + (EngineOnAngleX - EngineOffAngleX);
				}else {
					engAng = EngineOnAngleX + 2*(EngineOnAngleX - EngineOffAngleX);
				}
			} else {
				// Without a condition lever any RPM above zero counts as on.
				engAng = engineRPM > 0f ? EngineOnAngleX : EngineOffAngleX;
			}
			Useful.ChangeTransformLocalEulers(EngineButtonLevers[i],Useful.ElemName.X,Mathf.MoveTowardsAngle(EngineButtonLevers[i].localEulerAngles.x,engAng,angSpeed));
		}

		// process single thrust lever
		if(singleThrustLever){
			// With one lever for several engines the angle comes from throttle alone and is set
			// directly, without smoothing.
			float ang;
			// get max throttle for dual+ engine starting with rpm state variation, put engine RPM 
			if(!aircraft.Reversers)
				ang = Mathf.LerpAngle(ThrustIdleAngleX,ThrustFullAngleX,aircraft.Throttle);
			else ang = Mathf.LerpAngle(ThrustIdleAngleX,ThrustReverseAngleX,1-aircraft.Throttle);
			// animate thrust lever
			if(ThrustLeversMotion == LeverMotion.Rotation)
				Useful.ChangeTransformLocalEulers(ThrustLevers[0],Useful.ElemName.X,ang);
			else
				Useful.ChangeTransformLocalPos(ThrustLevers[0],Useful.ElemName.Z,ang);
		}


		// process gear animation, first turning on check test lights
		int gearState = aircraft.GearStateByAnimation;
		// GearStateByAnimation: 1 lights the down light, any negative value lights the unlock
		// light.
		GearDownLight.enabled = gearState == 1;
		GearUnlockLight.enabled = gearState < 0;
		// animate lever
		Useful.ChangeTransformLocalEulers(GearLever,Useful.ElemName.X,
			Mathf.MoveTowardsAngle(GearLever.localEulerAngles.x,
				IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX,angSpeed));

		// process brakes lever
		float ang1 = BrakesAngleType==Useful.ElemName.Y? BrakesLever.localEulerAngles.y : BrakesLever.localEulerAngles.x;
		// apply input fixes, parking brakes assumes full range, auto brakes at least 50% of range
		float percent = aircraft.ParkingBrakes>1 ? 1f : (!aircraft.AutoBrakes ? 0.75f*aircraft.BrakesInput : Mathf.Max(0.5f,0.75f*aircraft.BrakesInput));
		// Brakes and Flaps Lever Angle
		Useful.ChangeTransformLocalEulers(BrakesLever,BrakesAngleType,
			Mathf.MoveTowardsAngle(ang1,
				Mathf.LerpAngle(BrakesOffAngle,BrakesOnAngle,percent),BrakesAngSpeed*dT));

		// The flaps lever is optional; when it drives thrust vectoring, vtol must have been
		// resolved at init.
		if(FlapsLever!=null){
			ang1 = FlapsLever.localEulerAngles.x;
			if (!UseFlapsLeverThurstVectoring)
				Useful.ChangeTransformLocalEulers(FlapsLever,Useful.ElemName.X,
					Mathf.MoveTowardsAngle(ang1,
						Mathf.LerpAngle(FlapsNoneAngleX,FlapsFullAngleX,aircraft.FlapsPosition),angSpeed));
			else
				Useful.ChangeTransformLocalEulers(FlapsLever,Useful.ElemName.X,
					Mathf.MoveTowardsAngle(ang1,Mathf.LerpAngle(FlapsNoneAngleX,FlapsFullAngleX,vtol.NormalizedTgtThrustAng),angSpeed));
		}

		//  process deploy retract HUD for each defined slot, if the first deployed changes, assign a valid hud to the container once
		float angSpeedById =  HUDsAngSpeed*dT;
		// The container is shown only when the slot that finished deploying is the one currently
		// holding the HUD.
		foreach(SlotHUD slot in SlotsHUDs){
			if(slot.UpdateDeployRetract(angSpeedById) && hudContainer.parent==slot.Pivot) HUD.HUDContainer.SetActive(true);
		}
	}

	public override void SwitchHUDAndScreens(HUDPivot pivotType){
		if(HUD!=null){
			// if is a non HUD pivot type turn off hud lines, and put it in the original parent
			if(pivotType == HUDPivot.None || pivotType == HUDPivot.OtherInterior){
				// Hidden for views where no HUD slot applies.
				HUD.HUDContainer.SetActive(false);
				// put HUD in the canopy transform to avoid destroy when respawn
				if(hudContainer!=null) hudContainer.parent = CockpitTransform;
			}else {
				// if it is outside, fix special HUD rules 
				if (pivotType == HUDPivot.Outside) {
					// apply the Gyro tape values to avoid mess with inclination outside cockpit
					HUD.SetGyroParams (OutsideHUDMaxMoveIntervals, OutsideHUDValPerInterval, OutsideHUDTextMidLineIdx, 2);
				} else { // restore default values
					// The last argument differs between outside (2) and inside (1) gyro setups.
					HUD.SetGyroParams (insideHUDMaxMoveIntervals, insideHUDValPerInterval, insideHUDTextMidLineIdx, 1);		
				}
				foreach(SlotHUD slot in SlotsHUDs){
					// set new pivot if correspond and exit
					if(slot.TypePivot == pivotType){
						// Position and rotation are zeroed so the HUD sits exactly on the slot
						// pivot; it is shown only if that slot is already deployed.
						hudContainer.parent = slot.Pivot;
						hudContainer.localPosition = Vector3.zero;
						hudContainer.localEulerAngles = Vector3.zero;
						HUD.HUDContainer.SetActive(slot.IsDeployed);
						break;
					}
				}
			}
		}
		// force lines and screens switch to outside cockpit forcing draw switch for pivot types allowed
		base.SwitchHUDAndScreens (pivotType);
	}

	/// <summary>
	/// Prepares the cockpit controls when entering or leaving the inside view
	/// </summary>
	public override void PrepareForInsideView(bool inside) {
		// show/hide cockpit screens
		base.PrepareForInsideView (inside);

		// update thrust levers when go inside, this data is not constant but allows update with slideshow if no engine is started
		if(inside){
			// Runs only on entering the view, since Update skips work while outside and levers may
			// be stale.
			for (int i = aircraft.Engines.Length-1; i>=0;--i) {
				AircraftPhysics.EnginePropFan engine = aircraft.Engines [i];
				// put back to off state (idle thrust angle) if dead stick and while single thrust lever do not move
				if(engine.IsShutDown && !singleThrustLever) {
					if (ThrustLeversMotion == LeverMotion.Rotation){
						Useful.ChangeTransformLocalEulers(ThrustLevers [i], Useful.ElemName.X, ThrustIdleAngleX);
					}else{
						Useful.ChangeTransformLocalPos(ThrustLevers [i], Useful.ElemName.Z, ThrustIdleAngleX);
					}
				}
				// put on or off angle for engine button
				Useful.ChangeTransformLocalEulers (EngineButtonLevers[i], Useful.ElemName.X, engine.RPM>0 ? EngineOnAngleX : EngineOffAngleX);
			}
			// init gear angle
			int gearState = aircraft.GearStateByAnimation;
			// Snaps the gear lever instantly instead of animating it from an outdated angle.
			Useful.ChangeTransformLocalEulers(GearLever,Useful.ElemName.X,IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX);

		}
		// turn or off gear display lights
		GearDownLight.gameObject.SetActive(inside);
		GearUnlockLight.gameObject.SetActive(inside);
		// turn on or off cockpit buttons screen
		if (VariousButtons != null) VariousButtons.SetActive (inside);
	}
		
	/// <summary>
	/// States 1 and -2 both put the lever in the down position.
	/// </summary>
	bool IsGearLeverDown(int gearState){return gearState == 1 || gearState == -2;}

	/// <summary>
	/// Only the slot holding the HUD toggles; the HUD is hidden here and Update turns it back on
	/// once that slot finishes deploying.
	/// </summary>
	protected override void OnToggleHUD() {
		foreach(SlotHUD slot in SlotsHUDs){
			if(hudContainer.parent == slot.Pivot){
				slot.Toggle();
				// in any case turn off actual HUD, then controller should decide to turn on or not
				HUD.HUDContainer.SetActive(false);
				break;
			}
		}
		// play toggle hud sound
		Useful.PlayClickButtonSound ();
	}
}
