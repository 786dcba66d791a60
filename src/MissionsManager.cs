/*
 * Runs the mission flow and the player's currency for the flight game: it stores balances, unlock
 * costs and prefab and vehicle setup data, and it unlocks, starts and ends missions. Balances and
 * costs are kept with the constant ValAditiva added, so the rest of the code goes through the W
 * methods or Encode/DecodeExternalW. Awake shifts the costs and registers this manager, then
 * OneTimeInit prepares every mission and selects the first one. StartNewMission switches
 * CrtMission step by step. While a mission runs, checkpoint, exclusion-zone and update calls feed
 * counters that OnMissionOver uses to pay rewards, unlock missions and save stats. OnGUI draws
 * buttons that apply damage to the controlled object.
 */
using UnityEngine;
using System;
using System.Collections;
using UsefulFunctions;
using UsefulFunctions.DataHolders;

public class MissionsManager : MonoBehaviour
{
  [Serializable]
  public enum PrefabType : byte { Misc = 0, Aircraft = 1, Person = 2, Vehicle = 3, Path = 4, CargoItem = 5, Mod = 100, Exisitng = 160 }
  [Serializable]
  public struct PrefabData
  {
    public string Name, AssetName;
    public PrefabType TypePrefab;
    public Color DescriptionColor;
    /// <summary>
    /// Left at its default value, so Name is null and IsEmpty is true.
    /// </summary>
    public static PrefabData Empty;

    /// <summary>
    /// True when Name is null or "", whatever AssetName holds.
    /// </summary>
    public bool IsEmpty { get { return (String.IsNullOrEmpty (Name)) ; } }
  }

  [Serializable]
  public sealed class VehiclePrepPrms
  {
    public string NamePrefabData;
    public float Length, PivotAboveGnd;
    public string SetInMotionParams;
    public Vector3 PivotPersonLocal, PivotCargoLocal;
    /// <summary>
    /// Length of the cargo area along the vehicle, for example Max 4 and Min -2 give 6.
    /// </summary>
    public float CargoSpace { get { return (CargoMaxLongitude - CargoMinLongitude) ; } }
    public float CargoMaxLongitude, CargoMinLongitude;
    public int OtherDoorOpenInitially;

    public string[] Liveries;
    public Cockpit.ScreensPreset[] ScreensPresets;

    /// <summary>
    /// Cycles through presets of one pivot type using their InUse flags. Without next, it returns
    /// the first in-use preset of that type, or null. With next, it clears that preset and marks
    /// the array entry right after it, but only if that entry has the same pivot type. Otherwise it
    /// returns null, and the following call starts again at the first match. Example with A(X),
    /// B(X), C(Y) and none in use: next gives A, then B, then null (C is type Y), then A again.
    /// Presets of one type must be adjacent in the array to be cycled through.
    /// </summary>
    public Cockpit.ScreensPreset GetCockpitScreenPreset(Cockpit.HUDPivot pivotType, bool next = false)
    {
      Cockpit.ScreensPreset firstScreenPreset = null;
      for (int idx = 0 ; idx < ScreensPresets.Length ; idx++) {
        Cockpit.ScreensPreset scrPres = ScreensPresets[idx];
        if (scrPres.PivotType == pivotType) {
          if (firstScreenPreset == null) { firstScreenPreset = scrPres ; }
          if (scrPres.InUse) {
            if (next) {
              idx++ ;
              scrPres.InUse = false ; scrPres = null ;
              if (idx < ScreensPresets.Length && ScreensPresets[idx].PivotType == pivotType) {
                scrPres = ScreensPresets[idx] ; scrPres.InUse = true ;
              }
            }
            return (scrPres) ;
          }
        }
      }
      // No preset of this type was in use, so a next request starts the cycle at the first match.
      if (next && firstScreenPreset != null) {
        firstScreenPreset.InUse = true ;
        return (firstScreenPreset) ;
      }
      return(null) ;
    }

    /// <summary>
    /// total counts the presets with this pivot type, and crt is the 1-based position among them of
    /// the preset in use, or 0 when none is. Example: with three matching presets and the second in
    /// use, crt is 2 and total is 3. If several are in use, the last one wins.
    /// </summary>
    public void GetUsedCockpitScreenPreset(Cockpit.HUDPivot pivotType, out int crt, out int total)
    {
      total = crt = 0 ;
      foreach (Cockpit.ScreensPreset scrPre in ScreensPresets) {
        if (scrPre.PivotType == pivotType) {
          total++ ;
          if (scrPre.InUse) { crt = total ; }
        }
      }
    }
  }

  /// <summary>
  /// Added to every stored balance, to SkipMissionFee and to each unlock Cost in Awake, and
  /// subtracted on every read. Any new write must add it and any new read must subtract it, or
  /// amounts come out off by this constant.
  /// </summary>
  private const int ValAditiva = 317692 ;

  [Space(6f)]
  public bool ResetFunds ;
  public bool ResetMissionsStats ;
  public bool AllMissionsUnlocked ;
  public bool ResetSavedUnlocks ;
  public bool EditorShowMissionObjects ;
  [Space(6f)]
  public bool EditorShowMissionParams = true ;
  public int DefaultStartFunds = 200 ;
  public int SkipMissionFee = 100 ;
  public string ResetMissionStats = string.Empty ;
  [Space(3f)]
  public string InPersonUnlockId = "FREE-FLIGHT-IN-PERSON" ;
  [Space(6f)]
  public Mission[] Missions ;
  [Space(6f)]
  public UnlockAcquisition[] Unlocks ;
  [Space(6f)]
  public PrefabData[] Prefabs ;
  [Space(6f)]
  public VehiclePrepPrms[] VehiclesPrep ;
  [Space(6f)]
  public GameObject PrefabCheckpointNormal ;
  public GameObject PrefabCheckpointLanding, PrefabCheckpointTrigger, 
                    PrefabCheckpointDamage, PrefabCheckpointFree, PrefabCheckpointFlag ;
  [Space(3f)]
  public GameObject PrefabRouteStop ;
  public GameObject PrefabRouteFinishNormal, PrefabRouteFinishLandingStop, PrefabRouteFinishLandingSlow, PrefabRouteStall ;
  [Space(3f)]
  public GameObject CpHighlight ;
  [Space(6f)]
  public int FreeFlightWeatherPresetId ;

  [Space(6f)]
  public UIManager UIMng ;
  public FollowCams Cams ;
  [Space(6f)]
  public CheckpointTrigger MarkerCP ;
  [Space(6f)]
  public GameObject TempMissionObject ;
  [HideInInspector]
  public string NameTempMissionObject ;
  public Transform LocatorHelper ;
  [HideInInspector]
  public Mission CrtMission ;

  /////////////////////////////////////////////////////////////////////////////

  private float scaleCpHighlight ;
  /// <summary>
  /// Encoded balances; each holds the real amount plus ValAditiva. valCurenta goes down in RemW,
  /// valTotala only goes up through AddW, and valCumparata grows only with AddW(w, true) or a
  /// reset.
  /// </summary>
  private int valCurenta, valTotala;
  private int valCumparata;

  /////////////////////////////////////////////////////////////////////////////

  private void Awake() {
    // NumbersPerRow sets the row height and spacing of the OnGUI damage buttons.
    MenuOpen = true ;
    NumbersPerRow = 10 ;
    Useful.UseMissionsMng    = this ;
    // Stores the highlight's original x scale so SetCheckpointHighlight can scale it relative to
    // each checkpoint.
    scaleCpHighlight         = CpHighlight.transform.localScale.x ;
    foreach (UnlockAcquisition un in Unlocks) {
      // From here on, each unlock Cost holds its encoded value, which is why readers call
      // DecodeExternalW on it.
      un.Cost += MissionsManager.ValAditiva ;
    }
    SkipMissionFee += MissionsManager.ValAditiva ;
    // All three balances start at a real value of zero.
    valCurenta = valTotala = valCumparata = MissionsManager.ValAditiva ;
  }

  /// <summary>
  /// Must run after Awake and needs at least one mission, because Missions[0] becomes the current
  /// one.
  /// </summary>
  public void OneTimeInit()
  {
    NameTempMissionObject = TempMissionObject.name ;
    for (int idx = 0 ; idx < Missions.Length ; idx++) {
      Missions[idx].OneTimeInit (this, Cams) ;
    }
    CrtMission = Missions[0] ;
  }

  /// <summary>
  /// Takes real amounts (for example, loaded ones) and stores them encoded.
  /// </summary>
  public void ResetInitialW(int cW, int tW, int pW)
  {
    valCurenta  = cW + MissionsManager.ValAditiva ;
    valTotala   = tW + MissionsManager.ValAditiva ;
    valCumparata = pW + MissionsManager.ValAditiva ;
  }

  public int GetCrtNumW() { return (valCurenta - MissionsManager.ValAditiva) ; }
  public int GetTotNumW() { return (valTotala  - MissionsManager.ValAditiva) ; }
  public int GetPurNumW() { return (valCumparata - MissionsManager.ValAditiva) ; }

  /// <summary>
  /// The bought amount is never lowered: pW is raised to the current one. Both current and total
  /// become pW plus DefaultStartFunds. Example: stored 50, pW 30 and DefaultStartFunds 200 give
  /// 250, 250 and 50 on the UI.
  /// </summary>
  public void ResetToPurW(int pW)
  {
    pW = Mathf.Max (pW, valCumparata - MissionsManager.ValAditiva) ;
    valCurenta = valTotala = pW + DefaultStartFunds + MissionsManager.ValAditiva ;
    valCumparata = pW + MissionsManager.ValAditiva ;
    UIMng.SetNumWings (pW + DefaultStartFunds, pW + DefaultStartFunds, pW) ;
  }

  /// <summary>
  /// A zero amount leaves the balances and the UI untouched. With p true, the amount also counts
  /// toward the bought total. Returns the real current balance.
  /// </summary>
  public int AddW(int w, bool p = false)
  {
    if (w != 0) {
      valCurenta  += w ;
      valTotala   += w ;
      if (p) { valCumparata += w ; }
      UIMng.SetNumWings (valCurenta - MissionsManager.ValAditiva, 
                         valTotala  - MissionsManager.ValAditiva, 
                         valCumparata  - MissionsManager.ValAditiva) ;
    }
    return (valCurenta - MissionsManager.ValAditiva) ;
  }

  /// <summary>
  /// Lowers only the current balance and passes -1 for the other two values to the UI. The caller
  /// checks that the player can afford it.
  /// </summary>
  public int RemW(int w)
  {
    valCurenta -= w ;
    UIMng.SetNumWings (valCurenta - MissionsManager.ValAditiva, -1, -1) ;
    return (valCurenta - MissionsManager.ValAditiva) ;
  }
  public int GetSkipMissionFeeW() { return (SkipMissionFee - MissionsManager.ValAditiva) ; }

  /// <summary>
  /// Use these to convert values that come from outside this class (such as unlock Cost) between
  /// real and stored form.
  /// </summary>
  public int EncodeExternalW (int uncodedW) { return (uncodedW + MissionsManager.ValAditiva) ; }
  public int DecodeExternalW (int codedW)   { return (codedW - MissionsManager.ValAditiva) ; }

  /////////////////////////////////////////////////////////////////////////////

  public UnlockAcquisition FindUnlock (string uniqueId)
  {
    // Returns the first unlock with this id, or null when there is none.
    return (Array.Find (Unlocks, (UnlockAcquisition ua) => { return (ua.UniqueId == uniqueId) ; })) ;
  }

  public UnlockAcquisition FindUnlock (string uniqueId, out int cost)
  {
    UnlockAcquisition unlock = FindUnlock (uniqueId) ;
    // cost is the real price, and 0 when the id is unknown.
    cost = (unlock == null) ? 0 : DecodeExternalW(unlock.Cost) ;
    return (unlock) ;
  }

  /// <summary>
  /// One byte per mission, in the order of the Missions array. Reordering or resizing Missions
  /// changes what saved bytes map to.
  /// </summary>
  public byte[] EncodeMissionsStats()
  {
    int numMissions = Missions.Length ;
    byte[] missionsStats = new byte[numMissions] ;
    for (int idx = 0 ; idx < numMissions ; idx++) {
      missionsStats[idx] = Missions[idx].EncodeMissionStatus() ;
    }
    return (missionsStats) ;
  }

  /// <summary>
  /// Rebuilds lock states from saved bytes. It first restores bought unlocks from PlayerPrefs, then
  /// decodes each mission's byte, then replays the rewards of passed missions to recompute the
  /// targets they unlock. missionsStats needs an entry for each mission. Saved funds are not added
  /// back, because additionalW is ignored.
  /// </summary>
  public void DecodeMissionsStats(byte[] missionsStats)
  {
    // Unlocks bought with a mission are kept as their PlayerPrefs keys.
    foreach (UnlockAcquisition un in Unlocks) {
      CheckSavedUnlockStatus (un.UniqueId, false) ;
    }
    if (null != missionsStats) {
      for (int idx = 0, numMissions = Missions.Length ; idx < numMissions ; idx++) {
        // The mission whose code matches ResetMissionStats keeps its current state instead of the
        // saved one.
        if (Missions[idx].MissionCode != ResetMissionStats) {
          Missions[idx].DecodeMissionStatus (missionsStats[idx]) ;
        }
      }
      foreach (Mission mis in Missions) {
        if (mis.LockStatus == LockState.CanGoNext) {
          for (int rIdx = 0, rNum = mis.Rewards.Length ; rIdx < rNum ; rIdx++) {
            Mission.Reward reward = mis.Rewards[rIdx] ;
            int additionalW;
            // we gather the array of values, just as they would be claimed normally
            string[] missionsWereUnclocked = reward.ClaimRewardAndUnlocks (out additionalW, true);
            if ((missionsWereUnclocked) != null) {
              // CRT decoded mission on CanGoNext needs to change the missions it unlocks
              // if not locked yet = set to locked by cost OR unlocked if no cost
              foreach (string unlockableMissionCode in missionsWereUnclocked) {
                Mission unlockableMission = FindMission (unlockableMissionCode, true) ;
                if (null != unlockableMission) {
                  // A free-flight target is unlocked only if its reward was won. Other missions
                  // change only from LockedAway (not set yet), so Locked/Unlocked states from the save win.
                  if (unlockableMission.TypeOfMission == Mission.TypeGameplay.FreeFlight) {
                    if (reward.IsWon) {
                      unlockableMission.LockStatus = LockState.Unlocked ;
                    }
                  }
                  else if (unlockableMission.LockStatus == LockState.LockedAway) {
                    unlockableMission.LockStatus = (unlockableMission.UnlockCost > 0) ? LockState.Locked : LockState.Unlocked ;
                  }
                }
                else if (reward.IsWon) {
                  // A code that is not a mission is treated as an unlock id and opened at no cost
                  // when its reward was won.
                  ChangeUnlockStatus(unlockableMissionCode, false) ;
                }
              }
            }
          }
        }
      }
    }
    else {
      for (int idx = 0, numMissions = Missions.Length ; idx < numMissions ; idx++) {
        // With no save data, every mission gets the same status value, 3.
        Missions[idx].DecodeMissionStatus (3) ;
      }
    }
  }

  /// <summary>
  /// Callers pass 0, 1 or 2. Any value moves a LockedAway mission to Locked or Unlocked. With 0 or
  /// 1, a Locked mission is bought if affordable, and this mission's UnlocksIds are opened and
  /// stored in PlayerPrefs. Otherwise 1 marks the mission passed and 0 pays its SkipFee to skip it.
  /// Both then set CanGoNext, pay rewards and update the missions they unlock. 2 changes nothing
  /// beyond LockedAway. Returns -1 when nothing happened. Example: Locked, cost 150, balance 200
  /// gives Unlocked, balance 50, return 2, and the stats are saved.
  /// </summary>
  public int ChangeMissionLockStatus(Mission mission, int user0Passed1Next2)
  {
    // 1 = locked, 2 = unlocked, 3 = already passed, 4 = skip and unlock
    int toReturn = -1 ;
    switch (mission.LockStatus) {
    case LockState.LockedAway :
      mission.LockStatus = (mission.UnlockCost > 0) ? LockState.Locked : LockState.Unlocked ;
      toReturn = (mission.UnlockCost > 0) ? 1 : 2 ;
      break ;

    case LockState.Locked :
      if (user0Passed1Next2 < 2) {
        int missionUnlockCost = mission.UnlockCost ;
        // GetCrtNumW is the real balance, so it is compared directly with the real UnlockCost.
        if (GetCrtNumW() >= missionUnlockCost) {
          mission.LockStatus = LockState.Unlocked ;
          foreach (string unlockableId in mission.UnlocksIds) {
            UnlockAcquisition unlockableMission = FindUnlock(unlockableId) ;
            if (unlockableMission != null &&
                unlockableMission.LockStatus != LockState.Unlocked) {
              unlockableMission.LockStatus = LockState.Unlocked ;
              // The key marks the unlock as bought, and CheckSavedUnlockStatus reads it back on
              // the next load.
              PlayerPrefs.SetInt (unlockableId, 1) ;
            }
          }
          RemW (missionUnlockCost) ;
          toReturn = 2 ;
        }
      }
      break ;

    default :
      // With 2, the result stays -1, so the mission is not rewarded or saved.
      if (user0Passed1Next2 < 2) {
        bool claimUnlockedOnly = false;
        if (user0Passed1Next2 == 1) { toReturn = 3 ; }
        else {
          int skipFee = mission.SkipFee ;
          if (GetCrtNumW() >= skipFee) {
            RemW (skipFee) ;
            claimUnlockedOnly = true;
            toReturn = 4 ;
          }
        }
        if (toReturn > 0) {
          mission.LockStatus = LockState.CanGoNext ;
          // we give out the rewards
          int earningsTotal = 0 ;
          for (int rIdx = 0, rNum = mission.Rewards.Length ; rIdx < rNum ; rIdx++) {
            int wCrtReward ;
            string[] missionsWereUnclocked = mission.Rewards[rIdx].ClaimRewardAndUnlocks (out wCrtReward, claimUnlockedOnly);
            if ((missionsWereUnclocked) != null) {
              // When skipping, only the first reward's amount and unlocks count. LatestEarnings
              // has three entries, so the rewards counted here must have index 0 to 2.
              if (!claimUnlockedOnly || rIdx == 0) {
                earningsTotal += wCrtReward ;
                LatestEarnings[rIdx] = wCrtReward ;

                foreach (string unlockableMissionCode in missionsWereUnclocked) {
                  Mission unlockableMission = FindMission(unlockableMissionCode, true) ;
                  if (unlockableMission != null) {
                    // The nested call passes 2, so only a LockedAway mission changes state here.
                    // Locked and already unlocked missions are left as they are, and this call
                    // does not save.
                    ChangeMissionLockStatus (unlockableMission, 2) ;
                  }
                  else {
                    ChangeUnlockStatus (unlockableMissionCode) ;
                  }
                }
              }
            }
          }

          // One AddW for the whole sum means one UI refresh.
          AddW (earningsTotal) ;
        }
      }
      break ;
    }

    if (toReturn > 0) {
      if (user0Passed1Next2 > 0) {
        if (mission.TypeOfMission != Mission.TypeGameplay.FreeFlight) {
          UIMng.MissionsMenu.RefreshMissionStatusInfo (mission, true) ;
        }
        else {
          UIMng.UnlockFreeFlight() ;
        }
      }
      // also when we complete a mission, we save the stats
      if (user0Passed1Next2 < 2) {
        UIMng.MissionsMenu.SaveMissionsStats (EncodeMissionsStats(), false) ;
      }
    }

    return toReturn ;
  }

  /// <summary>
  /// An id with no matching unlock reports Unlocked. With useCost false, a LockedAway or Locked unlock
  /// opens for free, because cost is 0.
  /// </summary>
  public ActionUnlock ChangeUnlockStatus(string unlockId, bool useCost = true)
  {
    UnlockAcquisition unlock = FindUnlock (unlockId) ;
    // Unknown ids count as already unlocked, so callers go ahead.
    if (unlock == null) { return ActionUnlock.Unlocked ; }

    LockState status = unlock.LockStatus ;
    int cost = useCost ? DecodeExternalW(unlock.Cost) : 0;

    if (status == LockState.LockedAway) {
      if (cost > 0) {
        unlock.LockStatus = LockState.Locked ;
        return ActionUnlock.LockedFromAway ;
      }
      else {
        unlock.LockStatus = LockState.Unlocked ;
        return ActionUnlock.Unlocked ;
      }
    }
    else if (status == LockState.Locked) {
      // A cost of 0 (useCost false) always passes. This path changes no PlayerPrefs key.
      if (GetCrtNumW() >= cost) {
        unlock.LockStatus = LockState.Unlocked ;
        RemW (cost) ;
        return ActionUnlock.UnlockedForCost ;
      }
      else {
        return ActionUnlock.LockedCantAfford ;
      }
    }
    
    // Unlocked, and any other state, is reported as Unlocked without a change.
    return ActionUnlock.Unlocked ;
  }

  /// <summary>
  /// Opens an unlock if PlayerPrefs has its key. Otherwise it reports Locked, or, with unlockNow,
  /// buys it, writes the key and charges the real cost. The early return covers Unlocked and every
  /// LockState value ordered after it.
  /// </summary>
  public ActionUnlock CheckSavedUnlockStatus(string unlockId, bool unlockNow)
  {
    UnlockAcquisition unlock = FindUnlock (unlockId) ;
    if (unlock == null || unlock.LockStatus >= LockState.Unlocked) { return ActionUnlock.Unlocked ; }

    // for debug purposes we might reset
    if (ResetSavedUnlocks) {
      // Deleting first makes the key check below fail, so the unlock stays locked unless bought
      // again now.
      PlayerPrefs.DeleteKey (unlock.UniqueId) ;
    }

    if (PlayerPrefs.HasKey (unlock.UniqueId)) {
      unlock.LockStatus = LockState.Unlocked ;
      return ActionUnlock.Unlocked ;
    }
    else if (!unlockNow) {
      return ActionUnlock.Locked ;
    }
    else {
      int cost = DecodeExternalW (unlock.Cost) ;
      if (GetCrtNumW() >= cost) {
        PlayerPrefs.SetInt (unlock.UniqueId, 1) ;
        unlock.LockStatus = LockState.Unlocked ;
        RemW (cost) ;
        return ActionUnlock.UnlockedForCost ;
      }
      else {
        return ActionUnlock.LockedCantAfford ;
      }
    }
  }

  /////////////////////////////////////////////////////////////////////////////

  public int FindPrefabIdx (string namePrefabData)
  {
    // Matches either name field and returns -1 when none matches, with the first match winning.
    return (Array.FindIndex (Prefabs, (PrefabData pd) => { 
      return (pd.Name == namePrefabData || pd.AssetName == namePrefabData) ;
    })) ;
  }

  public VehiclePrepPrms FindVehiclePrep (string nameVehicle)
  {
    return (Array.Find (VehiclesPrep, (VehiclePrepPrms vpp) => {
      return (vpp.NamePrefabData == nameVehicle) ;
    })) ;
  }

  /// <summary>
  /// With fullCode false, the first mission whose code contains the text matches. Returns null when
  /// nothing matches.
  /// </summary>
  public Mission FindMission (string missionCode, bool fullCode = true)
  {
    return (fullCode) ?
      (Array.Find (Missions, (Mission m) => { return (m.MissionCode == missionCode) ; })) :
      (Array.Find (Missions, (Mission m) => { return (m.MissionCode.Contains (missionCode)) ; })) ;
  }

  public int FindMissionIdx(Mission mission = null)
  {
    // Null means CrtMission. The result is -1 when the mission is not in the array.
    if (mission == null) { mission = CrtMission ; }
    return (Array.FindIndex (Missions, (Mission m) => { return (m == mission) ; })) ;
  }

  /////////////////////////////////////////////////////////////////////////////

  public IEnumerator StartNewMission (string newMissionCode)
  {
    // black screen
    UIMng.Step0BlackScreen() ;

    yield return (0) ;
    // deactivate UI and disable current stuff
    UIMng.Step1CleanupForNewMission() ;
    CrtMission.CleanupAfterMission() ;

    // fixed update
    float waitForFixedUpdate = (Time.fixedTime + Time.fixedDeltaTime) ;
    // Waits until Time.fixedTime goes past its start value plus one fixedDeltaTime, so physics
    // steps run before the next stage.
    do { yield return (0) ; } while (waitForFixedUpdate >= Time.fixedTime) ;

    // update the mission variables and find new mission based on code
    MissionOver      = 0 ;
    TimerMission     = 0.00f ;
    NumCheckpointsReached = NumCheckpointsMissed = 0 ;
    DistanceFlown    = 0.00f ;
    Param01Mission   = Param02Mission   = 0.00f ;
    LatestEarnings[0] = LatestEarnings[1] = LatestEarnings[2] = 0 ;

    CpHighlight.SetActive (false) ;
    CrtMission = FindMission (newMissionCode) ;
    CrtMission.PrepareBeforeMission() ;
    // fixed update - after creations
    waitForFixedUpdate = (Time.fixedTime + Time.fixedDeltaTime) ;
    do { yield return (0) ; } while (waitForFixedUpdate >= Time.fixedTime) ;

    // re-attach UI based on new mission params
    UIMng.Step2AttachUIToMission (CrtMission) ;

    // fixed update - after creations
    waitForFixedUpdate = (Time.fixedTime + Time.fixedDeltaTime) ;
    do { yield return (0) ; } while (waitForFixedUpdate >= Time.fixedTime) ;

    // restart everything
    Mission.TypeGameplay type = CrtMission.TypeOfMission ;
    // Only missions that are neither Menu nor Viewer count as gameplay for the start call.
    bool gpNotViewer = (type != Mission.TypeGameplay.Menu && type != Mission.TypeGameplay.Viewer) ;
    UIMng.Step3StartNewMission (gpNotViewer) ;

    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Does nothing once the mission has ended. Distance counts only in free flight, while the
  /// aircraft has a ground distance over 2.0 and is not stalling. Example: ForwardSpeed 50 over a
  /// 0.02 s frame adds 1.0.
  /// </summary>
  public void UpdateMissionStatus()
  {
    if (MissionOver != 0) { return ; }
    float deltaTime       = Time.deltaTime ;
    TimerMission         += deltaTime ;

    Mission mission = CrtMission ;
    if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight) {
      AircraftPhysics ac = mission.GetControllableOfPhysType (PhysTypeSystem.Aircraft).PhysSystem as AircraftPhysics ;
      if (ac != null && ac.GroundDist > 2.0f && !ac.IsStalling) { DistanceFlown += ac.ForwardSpeed * deltaTime ; }
    }
  }

  /// <summary>
  /// Shared, reused buffer: each GetMissionProgressInfo call overwrites it, so callers must read it
  /// before the next call.
  /// </summary>
  private static string[] ProgressInfoStrings = new string[3] ;
  // MissionOver while the mission runs (1 success, -1 failure once over)
  public const int MissionContinues = 0 ;
  public int MissionOver { get; private set; }
  public float TimerMission { get; private set; }
  public int NumCheckpointsReached { get; private set; }
  public int NumCheckpointsMissed { get; private set; }
  public float DistanceFlown { get; private set; }
  public float Param01Mission { get; set; }
  public float Param02Mission { get; set; }

  /// <summary>
  /// Sum of the three per-reward amounts from the last ChangeMissionLockStatus payout, cleared by
  /// StartNewMission.
  /// </summary>
  public int LatestEarningsTotal { get { return (LatestEarnings[0] + LatestEarnings[1] + LatestEarnings[2]) ; } }
  [HideInInspector]
  public int[] LatestEarnings = new int[3] ;

  /// <summary>
  /// textType 2 or lower fills the buffer with labels, and higher values fill it with the current
  /// values for the same slots. Example, Route with 3 of 8 checkpoints reached and 1 missed: "3 /
  /// 8" and "1". In Follow, Param01Mission 0.456 shows as "46%".
  /// </summary>
  public string[] GetMissionProgressInfo (int textType)
  {
    Mission mission = CrtMission ;
    Mission.TypeGameplay type = mission.TypeOfMission ;

    if (textType <= 2) {
      if (type == Mission.TypeGameplay.FreeFlight) {
        ProgressInfoStrings[0] = "TIME";
        ProgressInfoStrings[1] = "DISTANCE FLOWN";
        ProgressInfoStrings[2] = string.Empty;
      }
      else {
        ProgressInfoStrings[0] = "LEVEL TIME";
        if (type == Mission.TypeGameplay.Route) {
          ProgressInfoStrings[1] = "CHECKPOINTS REACHED";
          ProgressInfoStrings[2] = "CHECKPOINTS MISSED";
        }
        else if (type == Mission.TypeGameplay.EmergencyLanding) {
          ProgressInfoStrings[1] = "DISTANCE TO LOCATION" ; 
          ProgressInfoStrings[2] = string.Empty;
        }
        else if (type == Mission.TypeGameplay.Flags) {
          ProgressInfoStrings[1] = "FLAGS COLLECTED";
          ProgressInfoStrings[2] = "FLAGS REMAINING";
        }
        else if (type == Mission.TypeGameplay.Follow) {
          ProgressInfoStrings[1] = "ROUTE PROGRESS";
          ProgressInfoStrings[2] = "NEAR FLYING PERCENT";
        }
        else {
          ProgressInfoStrings[1] = ProgressInfoStrings[2] = string.Empty;
        }
      }
    }
    else {
      if (type == Mission.TypeGameplay.FreeFlight) {
        ProgressInfoStrings[0] = Useful.TimeStringSec(TimerMission) ;
        float flownDistance       = DistanceFlown * Useful.GetDistanceConversion() ;
        ProgressInfoStrings[1] = String.Format("{0:F1} {1}", flownDistance, Useful.GetDistanceUnitString()) ;
        ProgressInfoStrings[2] = string.Empty ;
      }
      else {
        ProgressInfoStrings[0] = Useful.TimeStringSec(TimerMission) ;
        if (type == Mission.TypeGameplay.Route) {
          ProgressInfoStrings[1] = string.Format ("{0} / {1}", NumCheckpointsReached, mission.NumCheckpoints);
          ProgressInfoStrings[2] = string.Format ("{0}", NumCheckpointsMissed);
        }
        else if (type == Mission.TypeGameplay.EmergencyLanding) {
          float distToLocation     = Param01Mission * Useful.GetDistanceConversion (true) ;
          ProgressInfoStrings[1] = String.Format("{0:F0} {1}", distToLocation, Useful.GetDistanceUnitString (true)) ;
          ProgressInfoStrings[2] = string.Empty;
        }
        else if (type == Mission.TypeGameplay.Flags) {
          ProgressInfoStrings[1] = String.Format("{0} / {1}", NumCheckpointsReached, mission.NumCheckpoints);
          // Remaining flags are derived from the reached count, not counted separately.
          ProgressInfoStrings[2] = string.Format("{0}", mission.NumCheckpoints - NumCheckpointsReached);
        }
        else if (type == Mission.TypeGameplay.Follow) {
          ProgressInfoStrings[1] = String.Format("{0:F0}%", Param01Mission * 100.00f);
          ProgressInfoStrings[2] = String.Format("{0:F0}%", Param02Mission * 100.00f);
        }
        else {
          ProgressInfoStrings[1] = ProgressInfoStrings[2] = string.Empty;
        }
      }
    }
    return (ProgressInfoStrings) ;
  }

  /// <summary>
  /// Moves the single highlight object under cp with a zero local pose and a scale of the original
  /// x scale times cp.Scale. For example, 2 and 1.5 give 3. Disabling hides it only if it is still
  /// under this cp, so turning off an old checkpoint cannot hide the highlight on a newer one. It
  /// then goes back under this manager.
  /// </summary>
  public void SetCheckpointHighlight (Checkpoint cp, bool enable = true)
  {
    if (enable) {
      Transform cpHT = CpHighlight.transform ;
      cpHT.parent = cp.transform ;
      cpHT.localPosition = Vector3.zero ;
      cpHT.localEulerAngles = Vector3.zero ;
      cpHT.localScale = Vector3.one * scaleCpHighlight * cp.Scale ;
      CpHighlight.SetActive (true) ;
    }
    else if (CpHighlight.transform.parent == cp.transform) {
      CpHighlight.SetActive (false) ;
      CpHighlight.transform.parent = transform ;
    }
  }

  public delegate void DelegateOnCheckpoints (Checkpoint cp, ArrayR<Checkpoint> nextCps) ;
  [HideInInspector]
  public event DelegateOnCheckpoints OnCheckpointsEvent ;

  /// <summary>
  /// Handles a checkpoint event. With react, a non-silent cp counts as reached or missed and
  /// supplies its message. Outside free flight, an empty nextCps ends the mission with success.
  /// Otherwise the message is hidden when there is no text and no delay, or shown, taken from the
  /// next checkpoint when react was false. A null cp only updates the markers and raises the event.
  /// </summary>
  public void OnCheckpoint(Checkpoint cp, ArrayR<Checkpoint> nextCps, bool addMarkers = true, bool react = true)
  {
    if (MissionOver != 0) { return ; }
    PanelGame panelGame = UIMng.GamePanel ;

    if (cp != null) {
      string cpMsg = null, cpTitle = null ;
      float msgHideDelay ;
      if (react) {
        WarningsDisplay warnDsp = panelGame.WarnDisplay ;
        if (!cp.IsSilent) {
          if (cp.IsCollected == Checkpoint.Collected.Yes) {
            NumCheckpointsReached++ ;
            warnDsp.OnDisplayWarning (WarningsDisplay.WarnType.CheckpointReached) ;
          }
          else {
            NumCheckpointsMissed++ ;
            warnDsp.OnDisplayWarning (WarningsDisplay.WarnType.CheckpointMissed) ;
          }
        }
        msgHideDelay = cp.GetMessageText (true, out cpMsg, out cpTitle) ;
      }
      else { msgHideDelay = -1 ; cpMsg = cpTitle = null ; }

      if (CrtMission.TypeOfMission != Mission.TypeGameplay.FreeFlight) {
        if (nextCps.Count > 0) {
          // Zero delay and no text means the checkpoint wants the current message cleared.
          if (msgHideDelay == 0.00f && cpMsg == null && cpTitle == null) {
            panelGame.MsgDisplay.HideMessage (true) ;
          }
          else {
            if (msgHideDelay < 0.00f) { msgHideDelay = nextCps[0].GetMessageText (false, out cpMsg, out cpTitle) ; }
            panelGame.MsgDisplay.ShowMessage (cpMsg, cpTitle, msgHideDelay) ;
          }
        }
        // if there are no more checkpoints... the mission is over
        else {
          OnMissionOver (true, cpTitle, false) ;
        }
      }
    }
    MarkersDisplay markDsp = panelGame.MarkDisplay ;
    if (addMarkers) {
      // All checkpoint markers are rebuilt, so only the new non-silent targets stay marked.
      markDsp.RemoveAllMarkersOfType (MarkersDisplay.TargetType.Checkpoint) ;
      foreach (Checkpoint cpn in nextCps) {
        if (!cpn.IsSilent) { markDsp.AddMarker (cpn, (byte)MarkersDisplay.TargetType.Checkpoint) ; }
      }
    }
    else { markDsp.RemoveMarker (cp) ; }
    // Raised after the counters and UI are updated, including when cp is null.
    if (OnCheckpointsEvent != null) { OnCheckpointsEvent.Invoke(cp, nextCps) ; }
  }

  /// <summary>
  /// Compares the planar (2D) squared distance with squared radii. The stop radius is checked only
  /// inside the warning radius. Example with radii 100 and 50: at 70 units, 4900 is under 10000 but
  /// not under 2500, so a warning shows.
  /// </summary>
  public void OnEnteringExclusionZone(Vector3 center, float sqRadiusWarn, float sqRadiusStop)
  {
    if (MissionOver != 0) { return ; }
    Vector3 thisPosition = CrtMission.CrtControllable.transform.position ;
    float sqDist = Vector2.SqrMagnitude (Useful.GetPlanarVector2D (center - thisPosition)) ;
    if (sqDist < sqRadiusWarn) {
      if (sqDist < sqRadiusStop) {
        OnMissionOver (false, "ENTERED THE EXCLUSION ZONE", false, true) ;
      }
      else {
        UIMng.GamePanel.WarnDisplay.OnDisplayWarning (WarningsDisplay.WarnType.ExclusionZone) ;
      }
    }
  }

  /// <summary>
  /// Only the first call counts, because MissionOver stays non-zero until StartNewMission. On
  /// success, rewards are checked with the final time and checkpoint count before
  /// ChangeMissionLockStatus(mission, 1) pays them and saves. directToMenu skips the end screen and
  /// pauses instead.
  /// </summary>
  public void OnMissionOver (bool success, string msg, bool playSound = false, bool directToMenu = false)
  {
    if (MissionOver != 0) { return ; }
    PanelGame panelGame = UIMng.GamePanel ;
    string title ; PanelGame.UIMode uiMode ;

    Mission mission = CrtMission ;
    if (success) {
      MissionOver = 1 ;
      title = "LEVEL COMPLETED" ;
      uiMode = PanelGame.UIMode.EndSuccess ;
      // deal with the rewards first
      mission.CheckRewardsWon (TimerMission, NumCheckpointsReached) ;
      ChangeMissionLockStatus (mission, 1) ;
    }
    else {
      MissionOver = -1 ;
      title = (mission.TypeOfMission != Mission.TypeGameplay.FreeFlight) ? "LEVEL FAILED" : "FREE-FLIGHT ENDED" ;
      uiMode = PanelGame.UIMode.EndFailure ;
    }

    if (!directToMenu) {
      mission.CrtControllable.DisableOnMissionEnded() ;
      panelGame.EnableDisableGameUI (uiMode) ;
      panelGame.MsgDisplay.ShowMessage (title, msg) ;
      if (playSound) { panelGame.WarnDisplay.OnDisplayWarning ((success) ? WarningsDisplay.WarnType.Success : WarningsDisplay.WarnType.Failure) ; }
    }
    else { UIMng.OnPause() ; }
  }

  /////////////////////////////////////////////////////////////////////////////

  private void Comment(string comment) {}


  /// <summary>
  /// Set true in Awake and checked by OnGUI before the damage panel is drawn.
  /// </summary>
  private bool MenuOpen;

  /// <summary>
  /// Y position of a damage button. Positions cycle through 1 to NumbersPerRow, with a multiple of
  /// NumbersPerRow taking the last slot. Example, screen height 1000: rows are 50 apart below y
  /// 500, so position 3 gives 650 and position 13 gives 650 too.
  /// </summary>
  private float GetOffsetForDamageBttn(int position) {

    float sizeOfOneBox = (Screen.height * 0.5f);
    float marginInPercent = 0.0f;
    float verticalCenteredScreen = Screen.height * 0.5f;

    int positiontemp = position % NumbersPerRow;
    if (positiontemp == 0) { positiontemp = NumbersPerRow; }

    float marginyRect = sizeOfOneBox * marginInPercent;
    float widthRect = sizeOfOneBox * (1.0f / NumbersPerRow);

    return verticalCenteredScreen + marginyRect + (widthRect * positiontemp);
  }

  /// <summary>
  /// Row height less 5 pixels as a gap, for example 45 for a screen height of 1000.
  /// </summary>
  private float GetYSizeForDamageBttn() {

    float sizeOfOneBox = (Screen.height * 0.5f);
    float widthRect = sizeOfOneBox * (1.0f / NumbersPerRow);
    return widthRect - 5;
  }




  /// <summary>
  /// Divides both the button offset and the button height. GetRectForDamageBttn groups columns by a
  /// literal 10, so both must change together.
  /// </summary>
  int NumbersPerRow ;
  // neded to be fitted on the screen
  private Rect GetRectForDamageBttn(int position) {

    // main window sizes
    Comment("main window sizes");
    // Panel width is 0.375 of the screen height, and each column is half of that, starting near
    // 30% of the screen width.
    float scalingdown = (Screen.height * 0.5f) * 0.75f;
    float marginx = Screen.width * 0.3f - scalingdown / 2;

    int row;

    if (position == 0) {
      row = 0;
    }
    else if (position == 1) {
      row = 1;
    }
    else {
      // Positions 1 to 10 give row 1 and 11 to 20 give row 2. After the decrement below, these are
      // columns 0 and 1. Example, width 1920 and height 1000: marginx is 388.5, so column 1 starts
      // at 576.
      row = (position -1) / 10 + 1;
    }



    row -= 1;
    float widthRect;

    widthRect = scalingdown / 2;
    return new Rect(marginx + (widthRect * row), GetOffsetForDamageBttn(position), (scalingdown - 20) / 2, GetYSizeForDamageBttn());
  }







  /// <summary>
  /// Draws the damage buttons each GUI event while the panel is enabled and the current mission is
  /// not a Menu. Each button sends one damage type to the controlled object. The engine,
  /// partial-fuselage and runway buttons build DamageData with 100 and pass it to AircraftPhysics.
  /// The others call Damageable directly.
  /// </summary>
  void OnGUI() {

    Damageable damageable = CrtMission.CrtControllable.gameObject.GetComponent<Damageable>();

    AircraftPhysics AP = CrtMission.CrtControllable.gameObject.GetComponent<AircraftPhysics>();

    Comment("get the damageable");
    GameObject currentcontrolledobject = CrtMission.CrtControllable.gameObject;

    if (currentcontrolledobject == null) { Debug.Log("game object of current ctrl doesnt exist"); }
    else {
      damageable = currentcontrolledobject.GetComponent<Damageable>();

      if (damageable == null) { Debug.Log("damageable of current ctrl doesnt exist"); }
    }



    Comment("measure center of screen and other variables");

    float sizeOfOneBox = (Screen.height * 0.5f); // not a square! this is the height
    float spaceUpDown = sizeOfOneBox * 0.75f;
    float marginx = (Screen.width * 0.3f) - spaceUpDown / 2; //center the button to the 30% of screen
    float verticalCenteredScreen = Screen.height * 0.5f;


    // Background box of the panel, half the screen height tall, starting at the vertical middle.
    Rect B1 = new Rect(marginx, verticalCenteredScreen, spaceUpDown, sizeOfOneBox);



    if (MenuOpen && damageable != null && CrtMission != null && CrtMission.TypeOfMission != Mission.TypeGameplay.Menu) {
      // With the game UI nearly faded out, the buttons are drawn fully transparent but are still
      // laid out and take clicks.
      if (Useful.UseGamePanel.UIAlpha < 0.1f) {
        GUI.color = new Color(0, 0, 0, 0);
      }
      else {
        GUI.color = new Color(1, 1, 1, 1);
      }
      GUI.Box(B1, "");
      if (GUI.Button(GetRectForDamageBttn(1), "Back"))
      {
        damageable.ApplyDamage(Damageable.DamageType.Back, Damageable.DamageMsgParam.the_back_fuselage, false);
      }
      if (GUI.Button(GetRectForDamageBttn(2), "Left Wing"))
      {
        damageable.ApplyDamage(Damageable.DamageType.LeftWing, Damageable.DamageMsgParam.a_wing, false);
      }
      if (GUI.Button(GetRectForDamageBttn(3), "Left Wingtip"))
      {
        damageable.ApplyDamage(Damageable.DamageType.LeftWingTip, Damageable.DamageMsgParam.a_wing, false);
      }
      if (GUI.Button(GetRectForDamageBttn(4), "Right Wing"))
      {
        damageable.ApplyDamage(Damageable.DamageType.RightWing, Damageable.DamageMsgParam.a_wing, false);
      }
      if (GUI.Button(GetRectForDamageBttn(5), "Right Wingtip"))
      {
        damageable.ApplyDamage(Damageable.DamageType.RightWingTip, Damageable.DamageMsgParam.a_wing, false);
      }
      if (GUI.Button(GetRectForDamageBttn(6), "All Gear"))
      {
        // Gear and doors use ApplyDamageCategory, which takes a group type rather than a single
        // part.
        damageable.ApplyDamageCategory(Damageable.DamageType.AllLandingGear, Damageable.DamageMsgParam.______);
      }
      if (GUI.Button(GetRectForDamageBttn(7), "Nose Gear"))
      {
        damageable.ApplyDamage(Damageable.DamageType.NoseGear, Damageable.DamageMsgParam.a_wheel, false);
      }
      if (GUI.Button(GetRectForDamageBttn(8), "Left Gear"))
      {
        damageable.ApplyDamage(Damageable.DamageType.LeftGear, Damageable.DamageMsgParam.a_wheel, false);
      }
      if (GUI.Button(GetRectForDamageBttn(9), "Right Gear"))
      {
        damageable.ApplyDamage(Damageable.DamageType.RightGear, Damageable.DamageMsgParam.a_wheel, false);
      }

      if (GUI.Button(GetRectForDamageBttn(10), "Partial Fuselage"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.PartialButDead, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }
      if (GUI.Button(GetRectForDamageBttn(11), "Tail"))
      {
        damageable.ApplyDamage(Damageable.DamageType.Tail, Damageable.DamageMsgParam.the_tail, false);
      }
      if (GUI.Button(GetRectForDamageBttn(12), "Engine 1"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.Engine1, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }
      if (GUI.Button(GetRectForDamageBttn(13), "Engine 2"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.Engine2, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }
      if (GUI.Button(GetRectForDamageBttn(14), "Engine 3"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.Engine3, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }
      if (GUI.Button(GetRectForDamageBttn(15), "Engine 4"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.Engine4, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }

      if (GUI.Button(GetRectForDamageBttn(16), "Full Fuselage"))
      {
        damageable.ApplyDamage(Damageable.DamageType.Full, Damageable.DamageMsgParam.______, false);
      }

      if (GUI.Button(GetRectForDamageBttn(17), "All Doors"))
      {
        damageable.ApplyDamageCategory(Damageable.DamageType.AllDoors, Damageable.DamageMsgParam.______);
      }
      if (GUI.Button(GetRectForDamageBttn(18), "OutRunway"))
      {
        AP.ApplyDamage(new Damageable.DamageData(Damageable.DamageType.OutRunway, 100f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam._malfunction_, new int[0], damageable), WarningsDisplay.WarnType.SystemsDamaged);
      }
      if (GUI.Button(GetRectForDamageBttn(19), "Misc"))
      {
        damageable.ApplyDamage(Damageable.DamageType.Misc, Damageable.DamageMsgParam._malfunction_, false);
      }
      if (GUI.Button(GetRectForDamageBttn(20), "Num"))
      {
        // Num is passed as a damage type with a silent message parameter.
        damageable.ApplyDamage(Damageable.DamageType.Num, Damageable.DamageMsgParam._silent_, false);
      }
    }
  }
}
