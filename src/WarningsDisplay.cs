/*
 * Shows stacked on-screen warning messages and plays the matching voice, alarm and denied sounds
 * for each warning code it receives. OneTimeInit builds a fixed pool of message slots from the
 * paired label and frame arrays and creates the audio sources, and it must run before Update or
 * OnDisplayWarning touch the pool. OnDisplayWarning, whose name LinkToWarningsSource passes to
 * Useful.FindAndSetReceiver, maps a code to text, timings and sounds, then refreshes a slot
 * showing the same code or claims a free one. Update counts each slot's timer down, fades and
 * slides messages into place, blinks the landing gear lights and fades the alarm sources out.
 * Active slots stay at the front of a linked list, newest first, with free slots after them.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarningsDisplay : MonoBehaviour {

	/// <summary>
	/// Codes are grouped by numeric range. Minimums10 through Minimums500 must stay contiguous from
	/// 240, because OnDisplayWarning finds the voice clip by subtracting Minimums10 from the code;
	/// Minimums100 (245) picks Minimums[5].
	/// </summary>
	public enum WarnType {
		None = 0,

		// ALARMS - 0X
		Warning = 1,
		Stall = 2,
		Terrain = 3,
		PullUp = 4,
		TerrainPullUp = 5,
		SpeedCritical = 6,
		SinkRate = 7,
		BankAngle = 8,
		SystemsDamaged = 10,
		Malfunction = 11,

		// LANDING GEAR, SPOILERS - 1X
		GearOnGround = 19,
		GearSpeedExceeded = 20,
		GearSlowDown = 21,
		GearDeploying = 22,
		GearRetracting = 23,
		GearInoperable = 24,
		NoReversers = 25,
		ReversersInoperable = 26,
		SpoilersInoperable = 27,
		WheelBrakesInoperable = 28,
		SpoilersBrakesInoperable = 29,

		// ENGINE - 3X
		EngineStarting = 30,
		EngineShuttingDown = 31,
		EngineDefective = 32,
		OutOfFuel = 38,

		// FLAPS - 4X
		FlapsSpeedExceeded = 40,
		FlapsSlowDown = 41,
		FlapsInoperable = 42,

		// AUTOBRAKES - 5X
		AutoBrakesOff = 50,
		AutoBrakesThrottleDown = 51,

		// AUTOPILOT - 6X
		AutoPilotNotOnGround = 60,

		// VTOL - 8X
		TiltEnginesNoReversers = 80,

		// DOOR, RAMP - 9X
		DoorOverSpeed = 90,
		RampOverSpeed = 91,

		// MISSILE - 10X
		IncomingMissile = 100,

		// FREE FLIGHT MODE - 10X
		ExclusionZone = 104,
		
		// SUPPLY VEHICLE - 17X
		CantCoupleNoTrailer = 170,		CantCoupleNotClose = 171,		CantDecoupleHere = 172,

		CantDrive = 180,		CantExitCargoBay = 181,		CantLeaveVehicleHere = 182,		CantLeaveVehicleSpeed = 183,
		CantTransferFlatClosed = 184,		CantTransferNotAligned = 185,		CantTransferNoSpace = 186,
		CantTransferNoOther = 187,		CantTransferNothing = 188,		CantTransferHookDeployed = 189,

		CantAirdropOnGround = 191,		CantAirdropNotFlat = 192,		CantAirdropObstruct = 193,

		NoFuelSupplierNear = 196,		NothingToRefuelNear = 197,		NoNeedToRefuel = 198,		NotEnoughFuel = 199,
		CantRefuelInMotion = 200,		CantRefuelInThisState = 201,		CantRefuelTooClose = 202,	CantRefuelInFlight = 203,

		CantDeployHookLanded = 205,		CantDeployHookCargoBay = 206,		NoItemToHookToNear = 207,

		// CHECKPOINTS - 22X
		CheckpointReached = 220,		CheckpointMissed = 221,

		// MISSION COMPLETE - 23X
		Success = 230,		Failure = 231,

		// MINIMUMS CALLS - 24X
		Minimums10 = 240,		Minimums20 = 241,		Minimums30 = 242,		Minimums40 = 243,
		Minimums50 = 244,		Minimums100 = 245,		Minimums200 = 246,		Minimums300 = 247,
		Minimums400 = 248,		Minimums500 = 249,
	};

	/// <summary>
	/// One on-screen message slot, shared by OnDisplayWarning and Update. Warning == None marks the
	/// slot as free. Timer is the seconds left on screen. TimerCanRepeatSound must reach 0 or below
	/// before a repeat of the same code may replay its sound. NumLines sets how much vertical room
	/// the slot takes in the stack.
	/// </summary>
	[System.Serializable]
	public class MsgInstance  {
		public UILabel MessageLabel;
		public UISprite FrameSprite;
		
		[HideInInspector]
		public WarnType Warning = WarnType.None;
		[HideInInspector]
		public float Timer;
		[HideInInspector]
		public float TimerCanRepeatSound;

		[HideInInspector]
		public int NumLines;

		/// <summary>
		/// Label alpha, positions and NumLines are left as they were; OnDisplayWarning overwrites
		/// them when the slot is claimed again.
		/// </summary>
		public void Reset() {
			MessageLabel.text = string.Empty;
			FrameSprite.enabled = false;
			Warning = WarnType.None;
			TimerCanRepeatSound = Timer = 0.0f;
		}
	};

	/// <summary>
	/// Paired by index with FrameSprites, so FrameSprites needs at least as many entries; this
	/// count is how many messages can be on screen at once.
	/// </summary>
	public UILabel[] MessageLabels;
	public UISprite[] FrameSprites;
	[Space(5.0f)]
	public UISprite LandingGearLights;

	[Space(5.0f)]
	public AudioClip[] AlarmsClips;
	[Range(0.0f, 1.0f)]
	public float[] AlarmsVolumes;
	public float[] AlarmsPitches;

	/// <summary>
	/// Base seconds a message stays up; many codes add 1 or 2 to it. The last TimeFadeOutMessage
	/// seconds of that time are the fade-out.
	/// </summary>
	public float TimeLingerMessage = 2.0f;
	public float TimeFadeOutMessage = 0.5f;

	/// <summary>
	/// Seconds an alarm slot keeps full volume after its latest trigger; Update then fades it while
	/// its timer runs from 0 down to -1.
	/// </summary>
	public float TimeLingerAlarm = 1.8f;
	/// <summary>
	/// Minimum gap before a repeated code may replay its voice; checkpoint and mission results use
	/// TimeCanRepeatCheckpointSound instead.
	/// </summary>
	public float TimeCanRepeatSound = 1.0f;

	public float TimeCanRepeatCheckpointSound = 0.5f;

	/// <summary>
	/// Active slots come first, newest at the head, then free ones. OnDisplayWarning moves a
	/// claimed slot to the head, and Update moves an expired slot behind any still-active ones.
	/// </summary>
	private LinkedList<MsgInstance> MsgInstances;
	/// <summary>
	/// Per alarm slot: seconds left at full volume, going negative during the fade; -1 or less
	/// means idle.
	/// </summary>
	private float[] alarmsSoundTimers;

	public float DefaultYPosition = 270.0f;

	public float InsideYPosOffset = -270.0f;
	public float CustomYOffset { get; set; }
	/// <summary>
	/// Vertical offset added to every message target. A nonzero CustomYOffset wins; otherwise it is
	/// InsideYPosOffset when Useful.UseFollowCams.IsCrtPivotInside is true, else 0.
	/// </summary>
	private float CrtYOffset {
		get {
			if (CustomYOffset != 0.0f) {
				return CustomYOffset;
			} else {
				return Useful.UseFollowCams.IsCrtPivotInside ? InsideYPosOffset : 0.0f;
			}
		}
	}

	/// <summary>
	/// Fraction of the remaining distance a message moves toward its target on each Update.
	/// </summary>
	public float LerpToPosition = 0.2f;
	/// <summary>
	/// A message takes NumLines * HeightOneLine + Spacing in the stack, so a two-line message takes
	/// 2 * 24 + 20 = 68 with the defaults.
	/// </summary>
	public float HeightOneLine = 24.0f;
	public float Spacing = 20.0f;

	/// <summary>
	/// Extra Y scale given to a frame beyond its text lines.
	/// </summary>
	public float FrameAddedHeight = 2.0f;
	
	/// <summary>
	/// Seconds the landing gear lights keep blinking; a negative value stops Update from driving
	/// them. warningAnim is the blink phase in [0, 1).
	/// </summary>
	private float landingGearTimer;
	private float warningAnim;

	[Space(5.0f)]
	[Range(0.0f, 1.0f)]
	public float VoicesVolume = 1.0f;

	public AudioClip WarningClip;
	public AudioClip StallClip;
	/// <summary>
	/// Pitch put on alarm slot 0 for a stall; the other slot-0 codes use AlarmsPitches[0].
	/// </summary>
	public float AlarmStallPitch = 1.0f;
	public AudioClip TerrainClip;
	public AudioClip PullUpClip;
	public AudioClip SpeedClip;
	public AudioClip SinkRateClip;
	public AudioClip BankAngleClip;
	public AudioClip DamageClip;
	public AudioClip MalfunctionClip;
	public AudioClip IncomingMissileClip;
	public AudioClip[] Minimums;

	[Space(5.0f)]
	public AudioClip DeniedClip;
	[Range(0.0f, 1.0f)]
	public float DeniedVolume = 1.0f;
	public float DeniedPitch = 1.0f;

	[Space(5.0f)]
	public AudioClip CheckpointCollectedClip;
	public AudioClip CheckpointMissedClip;
	[Range(0.0f, 1.0f)]
	public float VolumeCheckpointCollected = 0.5f;
	[Range(0.0f, 1.0f)]
	public float VolumeCheckpointMissed = 1.0f;

	/// <summary>
	/// Multiplies the alarm and voice source volumes and the minimums calls. The setter is private,
	/// so changes go through SetMasterWarningsVolume, which also pushes the value to the sources.
	/// </summary>
	public float MasterWarningsVolume { get; private set; }

	private AudioSource[] alarmsSoundSources;
	private AudioSource warningSoundSource;
	private AudioSource stallSoundSource;
	private AudioSource terrainSoundSource;
	private AudioSource pullUpSoundSource;
	private AudioSource speedSoundSource;
	private AudioSource sinkRateSoundSource;
	private AudioSource bankAngleSoundSource;
	private AudioSource damageSoundSource;
	private AudioSource malfunctionSoundSource;
	private AudioSource incomingMissileSoundSource;
	private AudioSource checkCollectedSoundSource;
	private AudioSource checkMissedSoundSource;

	/// <summary>
	/// Must be called once before Update runs or any warning arrives, since both use the slot list
	/// and the sources made here. Each slot pairs MessageLabels[i] with FrameSprites[i] and starts
	/// free.
	/// </summary>
	public void OneTimeInit() {
		MsgInstances = new LinkedList<MsgInstance>();
		for (int i = 0; i < MessageLabels.Length; i++) {
			MsgInstance newMsgInstance = new MsgInstance();
			newMsgInstance.MessageLabel = MessageLabels[i];
			newMsgInstance.FrameSprite = FrameSprites[i];
			newMsgInstance.Reset();
			MsgInstances.AddLast(newMsgInstance);
		}
		
		// One source per alarm clip, with that slot's configured volume and pitch.
		// alarmsSoundTimers starts at 0, so unless LinkToWarningsSource resets them to -1 first,
		// Update fades each slot from full volume down to silent and stops it.
		int numAlarmsSounds = AlarmsClips.Length;
		alarmsSoundTimers = new float[numAlarmsSounds];
		alarmsSoundSources = new AudioSource[numAlarmsSounds];
		for (int i = 0; i < numAlarmsSounds; i++) {
			alarmsSoundSources[i] = Useful.AddSoundEffect(gameObject, AlarmsClips[i], true, AlarmsVolumes[i], AlarmsPitches[i], false, -99.0f, 99.0f, 1.0f, 500.0f);
		}

		// Voice sources; the volumes given here are replaced by SetMasterWarningsVolume below. The
		// two checkpoint sources keep their configured volumes, because SetMasterWarningsVolume
		// does not touch them.
		warningSoundSource = Useful.AddSoundEffect(gameObject, WarningClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		stallSoundSource = Useful.AddSoundEffect(gameObject, StallClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		terrainSoundSource = Useful.AddSoundEffect(gameObject, TerrainClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		pullUpSoundSource = Useful.AddSoundEffect(gameObject, PullUpClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		speedSoundSource = Useful.AddSoundEffect(gameObject, SpeedClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		sinkRateSoundSource = Useful.AddSoundEffect(gameObject, SinkRateClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		bankAngleSoundSource = Useful.AddSoundEffect(gameObject, BankAngleClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		damageSoundSource = Useful.AddSoundEffect(gameObject, DamageClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		malfunctionSoundSource = Useful.AddSoundEffect(gameObject, MalfunctionClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		incomingMissileSoundSource = Useful.AddSoundEffect(gameObject, IncomingMissileClip, false, 1.0f, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		checkCollectedSoundSource = Useful.AddSoundEffect(gameObject, CheckpointCollectedClip, false, VolumeCheckpointCollected, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		checkMissedSoundSource = Useful.AddSoundEffect(gameObject, CheckpointMissedClip, false, VolumeCheckpointMissed, 1.0f, false, -99.0f, 99.0f, 1.0f, 500.0f);
		// Reapplies the current MasterWarningsVolume so the voice and alarm sources start scaled
		// by it.
		SetMasterWarningsVolume(MasterWarningsVolume);
	}

	/// <summary>
	/// Passes every source OneTimeInit created to Useful.RemoveSoundSource. Only the alarm array is
	/// null-checked; the single sources are passed as they are.
	/// </summary>
	void OnDestroy() {
		if (alarmsSoundSources != null) {
			foreach (AudioSource auxSource in alarmsSoundSources) {
				Useful.RemoveSoundSource(auxSource, null);	
			}
		}
		Useful.RemoveSoundSource(warningSoundSource, null);
		Useful.RemoveSoundSource(stallSoundSource, null);
		Useful.RemoveSoundSource(terrainSoundSource, null);
		Useful.RemoveSoundSource(pullUpSoundSource, null);
		Useful.RemoveSoundSource(speedSoundSource, null);
		Useful.RemoveSoundSource(sinkRateSoundSource, null);
		Useful.RemoveSoundSource(bankAngleSoundSource, null);
		Useful.RemoveSoundSource(damageSoundSource, null);
		Useful.RemoveSoundSource(malfunctionSoundSource, null);
		Useful.RemoveSoundSource(incomingMissileSoundSource, null);
		Useful.RemoveSoundSource(checkCollectedSoundSource, null);
		Useful.RemoveSoundSource(checkMissedSoundSource, null);
	}

	/// <summary>
	/// Each alarm slot becomes AlarmsVolumes[i] * newVolume and each voice source VoicesVolume *
	/// newVolume; with VoicesVolume 1 and newVolume 0.5, the voices play at 0.5. Needs OneTimeInit
	/// first, as it walks alarmsSoundSources.
	/// </summary>
	public void SetMasterWarningsVolume(float newVolume) {
		MasterWarningsVolume = newVolume;
		for (int i = 0; i < alarmsSoundSources.Length; i++) {
			Useful.ChangeSoundSourceVolumeSelf(alarmsSoundSources[i], AlarmsVolumes[i] * MasterWarningsVolume);
		}
		Useful.ChangeSoundSourceVolumeSelf(warningSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(stallSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(terrainSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(pullUpSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(speedSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(sinkRateSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(bankAngleSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(damageSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(malfunctionSoundSource, VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(incomingMissileSoundSource, VoicesVolume * MasterWarningsVolume);
	}

	/// <summary>
	/// When receivers are given, it passes this object and the method name OnDisplayWarning to
	/// Useful.FindAndSetReceiver. With reset, it frees every slot, marks every alarm slot idle at
	/// -1 and stops it, and sets landingGearTimer to -1 so Update stops driving the landing gear
	/// lights.
	/// </summary>
	public void LinkToWarningsSource(Useful.EventReceivers[] warningEventReceivers, bool reset = false) {
		if (warningEventReceivers != null) {
			Useful.FindAndSetReceiver(warningEventReceivers, "_Reserved_WarningsDisplay_", gameObject, "OnDisplayWarning");
		}
		if (reset) {
			foreach (MsgInstance auxMsgInstance in MsgInstances) {
				auxMsgInstance.Reset();
			}
			for (int i = 0; i < alarmsSoundSources.Length; i++) {
				alarmsSoundTimers[i] = -1.0f;
				if (alarmsSoundSources[i].isPlaying) {
					alarmsSoundSources[i].Stop();
				}
			}
			landingGearTimer = -1.0f;
		}
	}

	/// <summary>
	/// Codes with no case in the switch leave messageText empty and take the minimums path. Success
	/// and Failure use a single space, so they still take a slot and play their sound.
	/// </summary>
	public void OnDisplayWarning(WarnType warnType) {
		if (warnType == WarnType.None) {
			Debug.Log("Warn NONE!");
		}

		string messageText = string.Empty;
		int messageNumLines = 1;
		bool flashFrame = false;
		

		// Defaults a case may override: timer is the display time and alarmIndex -1 means no
		// alarm. The 0.05 s repeat delay applies unless a case sets it to 0, which also changes
		// how a matching slot is handled below.
		float timer = TimeLingerMessage;

		int alarmIndex = -1;
		float alarmPitch = AlarmsPitches[0];
		float alarmTimer = TimeLingerAlarm;

		float repeatSoundTimer = TimeCanRepeatSound;
		float delayRepeatSound = 0.05f;

		// soundSource2 plays delayPlaySource2 seconds after soundSource, so TerrainPullUp plays
		// the terrain call and then the pull-up call 1.05 s later.
		AudioSource soundSource = null;
		AudioSource soundSource2 = null;
		float delayPlaySource2 = 1.05f;

		// Adds the one-shot denied clip for refused actions.
		bool playDenied = false;

		// Cases that set no alarm and no sound source only show text, plus the denied clip where
		// playDenied is set.
		switch (warnType) {
			// MISC. WARNINGS
			case WarnType.Warning: {
				messageText = "WARNING!";
				flashFrame = true;
				soundSource = warningSoundSource;
				alarmIndex = 0;
			} break;

			case WarnType.Stall: {
				messageText = "STALL!";
				flashFrame = true;
				soundSource = stallSoundSource;
				// Shares alarm slot 0 but sets its own pitch.
				alarmPitch = AlarmStallPitch;
				alarmIndex = 0;
			} break;

			case WarnType.Terrain: {
				messageText = "TERRAIN!";
				flashFrame = true;
				soundSource = terrainSoundSource;
				alarmIndex = 0;
			} break;

			case WarnType.PullUp: {
				messageText = "PULL UP!";
				flashFrame = true;
				soundSource = pullUpSoundSource;
				alarmIndex = 0;
			} break;

			case WarnType.TerrainPullUp: {
				messageText = "TERRAIN! PULL UP!";
				flashFrame = true;
				soundSource = terrainSoundSource;
				soundSource2 = pullUpSoundSource;
				alarmIndex = 0;
			} break;

			case WarnType.SpeedCritical: {
				messageText = "SPEED WARNING!\n(apply brakes)";
				messageNumLines = 2;
				flashFrame = true;
				soundSource = speedSoundSource;
				soundSource2 = warningSoundSource;
				// The second voice follows after 0.5 s instead of the default 1.05 s.
				delayPlaySource2 = 0.5f;
				alarmIndex = 0;
			} break;

			case WarnType.SinkRate: {
				messageText = "SINK RATE!";
				flashFrame = true;
				soundSource = sinkRateSoundSource;
			} break;

			case WarnType.BankAngle: {
				messageText = "BANK ANGLE!";
				flashFrame = true;
				soundSource = bankAngleSoundSource;
			} break;

			case WarnType.SystemsDamaged: {
				messageText = "SYSTEMS DAMAGED!";
				flashFrame = true;
				soundSource = damageSoundSource;
				// Adds 2 s both on screen and on alarm slot 1, giving 4.0 s and 3.8 s with the
				// defaults.
				timer += 2.0f;
				alarmTimer += 2.0f;
				alarmIndex = 1;
			} break;

			case WarnType.Malfunction: {
				messageText = "MALFUNCTION!";
				flashFrame = true;
				soundSource = malfunctionSoundSource;
			} break;

			// LANDING GEAR, SPOILERS ERRORS
			case WarnType.GearOnGround: {
				messageText = "CAN'T RETRACT/DEPLOY THE\nLANDING GEAR ON GROUND";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.GearSpeedExceeded: {
				messageText = "LANDING GEAR SPEED WARNING!\n(retract gear or slow down)";
				messageNumLines = 2;
				timer += 1.0f;
				// Starts the landing gear lights blinking for TimeLingerMessage seconds; this case
				// plays no sound of its own.
				landingGearTimer = TimeLingerMessage;
			} break;

			case WarnType.GearSlowDown: {
				messageText = "LANDING GEAR SPEED WARNING!\n(slow down to deploy gear)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.GearDeploying: {
				messageText = "LANDING GEAR IS DEPLOYING";
				playDenied = true;
			} break;

			case WarnType.GearRetracting: {
				messageText = "LANDING GEAR IS RETRACTING";
				playDenied = true;
			} break;

			case WarnType.GearInoperable: {
				messageText = "LANDING GEAR IS DAMAGED!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			case WarnType.NoReversers: {
				messageText = "CAN'T USE THRUST REVERSERS!\n(only usable on ground)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.ReversersInoperable: {
				messageText = "THRUST REVERSERS INOPERABLE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			case WarnType.SpoilersInoperable: {
				messageText = "AIR SPOILERS ARE INOPERABLE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			case WarnType.WheelBrakesInoperable: {
				messageText = "BRAKES ARE INOPERABLE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			case WarnType.SpoilersBrakesInoperable: {
				messageText = "SPOILERS AND BRAKES ARE INOPERABLE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			// ENGINE ERRORS
			case WarnType.EngineStarting: {
				messageText = "ENGINE IS STARTING";
				playDenied = true;
				alarmIndex = -1;
			} break;

			case WarnType.EngineShuttingDown: {
				messageText = "ENGINE IS SHUTTING DOWN";
				playDenied = true;
			} break;

			case WarnType.EngineDefective: {
				messageText = "ENGINE IS DEFECTIVE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			// Flashes the frame but plays only the denied clip.
			case WarnType.OutOfFuel: {
				messageText = "OUT OF FUEL!";
				flashFrame = true;
				timer += 2.0f;
				playDenied = true;
			} break;

			// FLAPS ERRORS
			case WarnType.FlapsSpeedExceeded: {
				messageText = "FLAPS SPEED WARNING!\n(retract flaps or slow down)";
				messageNumLines = 2;
				timer += 1.0f;
			} break;

			case WarnType.FlapsSlowDown: {
				messageText = "FLAPS SPEED WARNING!\n(slow down to deploy flaps)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.FlapsInoperable: {
				messageText = "FLAPS ARE INOPERABLE!";
				flashFrame = true;
				playDenied = true;
				soundSource = malfunctionSoundSource;
			} break;

			// AUTOBRAKES ERRORS
			case WarnType.AutoBrakesOff: {
				messageText = "AUTO-BRAKES OFF\n(due to throttle above 90%)";
				messageNumLines = 2;
				timer += 1.0f;
			} break;

			case WarnType.AutoBrakesThrottleDown: {
				messageText = "CAN'T SET AUTO-BRAKES!\n(requires throttle below 90%)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			// AUTOPILOT ERROR
			case WarnType.AutoPilotNotOnGround: {
				messageText = "CAN'T USE WHILE ON THE GROUND!";
				messageNumLines = 1;
				timer += 1.0f;
			} break;

			// DOOR, RAMP ERRORS
			case WarnType.DoorOverSpeed: {
				messageText = "CAN'T OPEN DOOR\nAT THIS SPEED!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.RampOverSpeed: {
				messageText = "CAN'T DEPLOY RAMP\nAT THIS SPEED!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			// VTOL ERRORS
			case WarnType.TiltEnginesNoReversers: {
				messageText = "CAN'T USE THRUST REVERSERS!\n(due to angle above 45 deg.)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			// FREE FLIGHT WARNINGS
			case WarnType.ExclusionZone: {
				// Adds 1 s both to the message and to alarm slot 1.
				messageText = "TURN AWAY! RESTRICTED AREA!\n(UNLOCK IT IN FREE-FLIGHT MENU)";
				messageNumLines = 2;
				flashFrame = true;
				timer += 1.0f;
				alarmTimer += 1.0f;
				alarmIndex = 1;
			} break;

			// SUPPLY VEHICLE WARNINGS
			case WarnType.CantCoupleNoTrailer: {
				messageText = "NO TRAILER IN RANGE!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantCoupleNotClose: {
				messageText = "NOT PROPERLY ALIGNED\nWITH THE COUPLING PIN!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantDecoupleHere: {
				messageText = "CAN'T LEAVE TRAILER HERE!\n(too close to the cargo door)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantDrive: {
				messageText = "CAN'T DRIVE VEHICLE\nDURING TRANSPORT!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantExitCargoBay: {
				messageText = "CAN'T EXIT CARGO BAY!\n(open the cargo ramp first)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantLeaveVehicleHere: {
				messageText = "CAN'T LEAVE VEHICLE HERE!\n(too close to the cargo door)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantLeaveVehicleSpeed: {
				messageText = "CAN'T LEAVE VEHICLE NOW!\n(slow down or stop)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferFlatClosed: {
				messageText = "CAN'T TRANSFER CARGO!\n(must set cargo door to flat)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferNotAligned: {
				messageText = "NOT PROPERLY ALIGNED\nWITH THE CARGO BAY!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferNoSpace: {
				messageText = "NOT ENOUGH CARGO SPACE!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferNoOther: {
				messageText = "NO OTHER CARGO BAY\nIN RANGE!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferNothing: {
				messageText = "NO CARGO TO TRANSFER!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantTransferHookDeployed: {
				messageText = "CAN'T TRANSFER CARGO\nWHEN THE HOOK IS DEPLOYED!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantAirdropOnGround: {
				messageText = "CAN'T DROP CARGO!\n(must be higher above ground)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantAirdropNotFlat: {
				messageText = "CAN'T DROP CARGO!\n(must set cargo door to flat)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantAirdropObstruct: {
				messageText = "CAN'T DROP CARGO!\n(obstructed by non-droppable item)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.NoFuelSupplierNear: {
				messageText = "NO USABLE FUEL SUPPLIER NEARBY!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.NothingToRefuelNear: {
				messageText = "NOTHING TO REFUEL NEARBY!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.NoNeedToRefuel: {
				messageText = "NO NEED TO REFUEL!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.NotEnoughFuel: {
				messageText = "NOT ENOUGH FUEL AVAILABLE!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantRefuelInMotion: {
				messageText = "CAN'T REFUEL ON THE\nGROUND WHILE MOVING!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantRefuelInThisState: {
				messageText = "CAN'T REFUEL IN THIS\nCONDITION!";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantRefuelTooClose: {
				messageText = "CAN'T REFUEL, TOO CLOSE!\n(move the vehicle about 2 meters)";
				messageNumLines = 2;
				timer += 2.0f;
				playDenied = true;
			} break;

			case WarnType.CantRefuelInFlight: {
				messageText = "CAN'T REFUEL NOW!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantDeployHookLanded: {
				messageText = "CAN'T DEPLOY HOOK WHILE LANDED!";
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.CantDeployHookCargoBay: {
				messageText = "CAN'T DEPLOY HOOK!\n(cargo bay must be empty)";
				messageNumLines = 2;
				timer += 1.0f;
				playDenied = true;
			} break;

			case WarnType.NoItemToHookToNear: {
				messageText = "HOOK TOO FAR FROM ANY ITEM!";
				timer += 1.0f;
				playDenied = true;
			} break;

			// MISSION CHECKPOINT
			case WarnType.CheckpointReached: {
				// Checkpoint and mission cases set delayRepeatSound to 0, so a slot already
				// showing the same code is always refreshed and its sound restarts at once,
				// limited only by TimeCanRepeatCheckpointSound.
				messageText = "CHECKPOINT REACHED!";
				soundSource = checkCollectedSoundSource;
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				delayRepeatSound = 0.0f;
			} break;

			case WarnType.CheckpointMissed: {
				messageText = "CHECKPOINT MISSED!";
				soundSource = checkMissedSoundSource;
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				delayRepeatSound = 0.0f;
			} break;

			case WarnType.Success: {
				messageText = " ";
				soundSource = checkCollectedSoundSource;
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				delayRepeatSound = 0.0f;
			} break;

			case WarnType.Failure: {
				messageText = " ";
				soundSource = checkMissedSoundSource;
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				delayRepeatSound = 0.0f;
			} break;

		}

		if (messageText == string.Empty) {
			// Minimums codes are contiguous from 240, so Minimums40 (243) gives index 3. None and
			// any code outside that range give an index outside the array and play nothing. The
			// call is a one-shot, so no slot is used.
			int warnIndex = (int)warnType - (int)WarnType.Minimums10;
			if (warnIndex >= 0 && warnIndex < Minimums.Length) {
				Useful.PlayOneSoundEffect(Minimums[warnIndex], gameObject, Vector3.zero, VoicesVolume * MasterWarningsVolume, 1.0f, -99.0f, 99.0f, 1.0f, 500.0f);
			}
		} else {
			// duplicatesCount counts the active slots ahead of a match, so only a match among the
			// two newest messages can be refreshed in the normal way.
			int duplicatesCount = 0;
			MsgInstance duplicateInstance = null;

			LinkedListNode<MsgInstance> firstInactiveNode = null;

			bool canPlaySound = true;

			// iterate from first to last active message
			for (LinkedListNode<MsgInstance> curr = MsgInstances.First; curr != null; curr = curr.Next) {
				MsgInstance instance = curr.Value;
				if (instance.Warning == WarnType.None) {
					firstInactiveNode = curr;
					break;
				}

				if (instance.Warning == warnType) {
					// A match among the two newest that is not yet fading, or any match for a
					// zero-delay code, gets the new timer. A deeper or fading match is cut to at
					// most TimeFadeOutMessage so it fades out now. Because the loop stopped before
					// reaching a free slot, no new message is added and the sound is skipped, so
					// the code can appear again at the top once it has gone.
					if ((duplicatesCount < 2 && instance.Timer > TimeFadeOutMessage) || delayRepeatSound == 0.0f) {
						duplicateInstance = instance;
						instance.Timer = timer;
					} else {
						instance.Timer = Mathf.Min(instance.Timer, TimeFadeOutMessage);
					}
					// A repeat sounds only once the slot's TimerCanRepeatSound has run out.
					canPlaySound = instance.TimerCanRepeatSound <= 0.0f;
					break;
				}
				duplicatesCount++;
			}

			// With no match, the first free slot is claimed. If every slot is active with other
			// codes, the warning is dropped and makes no sound.
			if (duplicateInstance == null) {
				if (firstInactiveNode != null) {
					MsgInstance newInstance = firstInactiveNode.Value;
					duplicateInstance = newInstance;

					newInstance.Warning = warnType;
					newInstance.MessageLabel.text = messageText;
					newInstance.MessageLabel.alpha = 1.0f;
					newInstance.NumLines = messageNumLines;
					newInstance.Timer = timer;
					newInstance.TimerCanRepeatSound = repeatSoundTimer;

					// reposition
					MsgInstance prevInst = MsgInstances.First.Value;
					float newYPos = -200.0f;
					if (newInstance == prevInst) {
						newYPos += DefaultYPosition + CrtYOffset;
					} else {
						newYPos += prevInst.MessageLabel.transform.localPosition.y - ((float)prevInst.NumLines * HeightOneLine) - Spacing;
					}

					Useful.ChangeTransformLocalPos(newInstance.MessageLabel.transform, Useful.ElemName.Y, new float[]{newYPos});
					
					// Frames are enabled only for flashing codes. Frame Y scale is lines *
					// HeightOneLine + FrameAddedHeight, which is 50 for two lines with the
					// defaults.
					if (flashFrame) {
						newInstance.FrameSprite.enabled = true;
						newInstance.FrameSprite.alpha = 1.0f;
						Useful.ChangeTransformLocalPos(newInstance.FrameSprite.transform, Useful.ElemName.Y, new float[]{newYPos});
						Useful.ChangeTransformLocalScale(newInstance.FrameSprite.transform, Useful.ElemName.Y, new float[]{(float)(messageNumLines) * HeightOneLine + FrameAddedHeight});
					}

					// Moving the claimed slot to the head keeps active slots first, newest
					// leading.
					MsgInstances.Remove(firstInactiveNode);
					MsgInstances.AddFirst(newInstance);
				} else {		// can't find space, cancel
					canPlaySound = false;
				}
			}

			// Zero-delay sounds restart at once. The others start 0.05 s later and only if not
			// already playing, so a repeat does not cut off a voice in progress. The slot's repeat
			// gate is then set again.
			if (canPlaySound && soundSource != null) {
				if (delayRepeatSound == 0.0f) {
					soundSource.Play();
				} else if (!soundSource.isPlaying) {
					soundSource.PlayDelayed(delayRepeatSound);
				}
				if (soundSource2 != null && !soundSource2.isPlaying) {
					soundSource2.PlayDelayed(delayPlaySource2);
				}
				duplicateInstance.TimerCanRepeatSound = repeatSoundTimer;
			}

			if (playDenied) {
				Useful.PlayOneSoundEffect(DeniedClip, gameObject, Vector3.zero, DeniedVolume, DeniedPitch, -99.0f, 99.0f, 1.0f, 500.0f);
			}

			// Keeps the longer of the time left and the time requested, so a shorter trigger never
			// cuts a running alarm short.
			if (alarmIndex >= 0) {
				AudioSource alarmSource = alarmsSoundSources[alarmIndex];
				alarmsSoundTimers[alarmIndex] = Mathf.Max(alarmTimer, alarmsSoundTimers[alarmIndex]);
				// Slot 0's pitch changes only when it differs and either the alarm is silent or
				// the new pitch is the stall pitch. A stall retunes a playing alarm; other codes
				// wait until it stops.
				if (alarmIndex == 0 && alarmsSoundSources[0].pitch != alarmPitch) {
					if (!alarmSource.isPlaying || alarmPitch == AlarmStallPitch) {
						alarmsSoundSources[0].pitch = alarmPitch;
					}
				}
				// A silent alarm is set back to full volume before playing, since Update may have
				// faded it toward 0.
				if (!alarmSource.isPlaying) {
					Useful.ChangeSoundSourceVolumeSelf(alarmSource, AlarmsVolumes[alarmIndex] * MasterWarningsVolume);
					alarmSource.Play();
				}
			}
		}
	}

	/// <summary>
	/// Needs OneTimeInit to have filled MsgInstances and the alarm arrays.
	/// </summary>
	void Update() {
		float deltaT = Time.deltaTime;
		
		float newYPosition = DefaultYPosition;
		float crtYOffset = CrtYOffset;
		
		// Walks from tail to head, so the oldest active message takes DefaultYPosition + offset
		// and each newer one stacks below it. prev is read before curr may be moved to the tail,
		// so the walk continues from the right node.
		LinkedListNode<MsgInstance> curr = MsgInstances.Last;
		LinkedListNode<MsgInstance> prev = curr.Previous;
		for (; curr != null; curr = prev) {
			MsgInstance msgInstance = curr.Value;

			// curr = prev for next iteration's curr

			prev = curr.Previous;
			// Free slots are skipped without moving newYPosition.
			if (msgInstance.Warning == WarnType.None) {
				continue;
			}

			msgInstance.Timer -= deltaT;
			msgInstance.TimerCanRepeatSound -= deltaT;

			// An expired slot is freed. If an older slot behind it is still active, the freed slot
			// moves to the tail, keeping free slots after all active ones.
			if (msgInstance.Timer <= 0.0f) {
				msgInstance.Reset();
				// move this dead msg instance to the end.
				if (curr.Next != null && curr.Next.Value.Warning != WarnType.None) {
					MsgInstances.Remove(curr);
					MsgInstances.AddLast(msgInstance);
				}

			} else {
				// Alpha stays 1 until Timer drops below TimeFadeOutMessage, then falls linearly:
				// with a 0.5 s fade and 0.2 s left, alpha is 0.4.
				msgInstance.MessageLabel.alpha = Mathf.InverseLerp(0.0f, TimeFadeOutMessage, msgInstance.Timer);
				// The label moves LerpToPosition of the way toward its target each frame, so it
				// eases into place when slots above it expire. A frame with alpha above 0 copies
				// the label's alpha and Y.
				Transform msgTransform = msgInstance.MessageLabel.transform;
				// reposition
				Useful.ChangeTransformLocalPos(msgTransform, Useful.ElemName.Y, new float[]{Mathf.Lerp(msgTransform.localPosition.y, newYPosition + crtYOffset, LerpToPosition)});
				if (msgInstance.FrameSprite.alpha > 0.0f) {
					msgInstance.FrameSprite.alpha = msgInstance.MessageLabel.alpha;
					Useful.ChangeTransformLocalPos(msgInstance.FrameSprite.transform, Useful.ElemName.Y, new float[]{msgTransform.localPosition.y});
				}

				// Only live messages push the next target down by their height plus Spacing.
				newYPosition -= ((float)msgInstance.NumLines * HeightOneLine) + Spacing;
			}
		}

		// warningAnim advances 2 per second modulo 1, so the lights are off for 0.25 s and on for
		// 0.25 s, and they are left fully on when the timer runs out. landingGearTimer starts at
		// 0, so the first frame already sets them to alpha 1.
		if (landingGearTimer >= 0.0f) {
			warningAnim = (warningAnim + deltaT * 2.0f) % 1.0f;
			landingGearTimer -= deltaT;
			if (landingGearTimer < 0.0f) {
				LandingGearLights.alpha = 1.0f;
			} else {
				LandingGearLights.alpha = (warningAnim >= 0.5f) ? 1 : 0;
			}
		}

		// Alarm timers drop by Useful.RealDT. At 0 or more the factor is 1 and the slot plays at
		// its full configured volume. From 0 to -1 the volume follows 1 - (1 - f)^2, so a timer of
		// -0.5 gives f = 0.5 and 0.75 of full. At -1 the source is stopped and the slot stays idle
		// until triggered again.
		for (int i = alarmsSoundSources.Length - 1; i >= 0; i--) {
			if (alarmsSoundTimers[i] > -1.0f) {
				float newAlarmTimer = alarmsSoundTimers[i] - Useful.RealDT;

				alarmsSoundTimers[i] = newAlarmTimer;

				float alarmFactor = Mathf.Clamp01(newAlarmTimer + 1.0f);
				Useful.ChangeSoundSourceVolumeSelf(alarmsSoundSources[i], (1.0f - ((1.0f - alarmFactor) * (1.0f - alarmFactor))) * AlarmsVolumes[i] * MasterWarningsVolume);

				if (alarmsSoundTimers[i] <= -1.0f) {
					alarmsSoundSources[i].Stop();
				}
			}
		}
	}
}
