/*
 * Defines a mission as a Unity component that builds its scene from serialized object
 * descriptions, runs its checkpoint sequence each frame, and judges its rewards.
 * PrepareBeforeMission must run before Update: it loads the checkpoint children, turns each MsObj
 * into an instance under a temporary parent, and fills the controllable and physics arrays that
 * UpdateCheckpoints and the damage handler read. CleanupAfterMission undoes that work and drops
 * spawned entries, so the mission can be prepared again. Free-flight methods rewrite
 * MissionObjects and the checkpoint chain at run time, and the MissionsManager passed to
 * OneTimeInit supplies prefabs, unlocks and status callbacks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Mission : MonoBehaviour, IDamageReceiver
{
    /// <summary>
    /// OneTimeInit sets the gameplay type when MissionCode contains one of these markers as a
    /// substring, not only when it equals one.
    /// </summary>
    public static readonly string UniqueIdMenuMission  = "MENU";
    public static readonly string UniqueIdViewer       = "VIEWER";
    public static readonly string UniqueIdFreeFlight   = "FREE-FLIGHT";

    /// <summary>
    /// NextUniqueId is one past the largest id registered so far, so this is the highest id handed
    /// out, or -1 right after PrepareBeforeMission resets the counter to 0.
    /// </summary>
    public int LastUsedUniqueId {
        get { return MsObj.NextUniqueId - 1; }
    }

    /// <summary>
    /// The numeric values leave gaps between groups. Empty is later narrowed to Flags or Route in
    /// PrepareBeforeMission, and a Mod object can switch it to EmergencyLanding or Follow.
    /// </summary>
    public enum TypeGameplay
    {
        Empty            = 0,
        Menu             = 1,
        Viewer           = 2,

        FreeFlight       = 10,

        Route            = 20,
        CargoDrop        = 30,
        EmergencyLanding = 35,
        Flags            = 40,
        Follow           = 50
    }

    public enum EnemyThreatDescr
    {
        None        = 0,
        Low         = 1,
        Moderate    = 2,
        Significant = 3,
        Severe      = 4
    }

    /// <summary>
    /// Set by OneTimeInit from MissionCode, then possibly changed in PrepareBeforeMission and
    /// PrepMissionObject. CheckRewardsWon, PrepMissionObject and OnApplyDamageEffect branch on it.
    /// </summary>
    public          TypeGameplay TypeOfMission
    {get; private set;}

    [Space(8)]
    public string MissionCode;
    [TextArea(1, 2)]
    public string MissionTitle;
    [TextArea(1, 5)]
    public string MissionBriefing;
    [Space(8)]
    public PlanSteps[] MissionPlan;
    public int         PlanUpdateFromIdx;
    public bool        MapHideInactiveCheckpoints = false;

    [Space(8)]
    public LockState LockStatus;
    /// <summary>
    /// Unlock ids read by UnlockCost and GetUnlock. The array must not be null, because UnlockCost
    /// reads its Length without a check.
    /// </summary>
    public string[]          UnlocksIds;

    public Reward[] Rewards;

    [Space(8)]
    public int TimeOfDayPreset;
    public int WeatherPreset;
    public TimeWeatherManager.Season Season;

    // The list of serialized mission objects.
    [SerializeField] [HideInInspector]
    public List<MsObj> MissionObjects;

    MissionsManager manager;
    FollowCams      cams;
    /// <summary>
    /// Every Checkpoint component found under this object after LoadCheckpoints, plus any added at
    /// run time. The Previous links between entries form the route graph.
    /// </summary>
    ArrayR<Checkpoint> checkpoints;
    /// <summary>
    /// Checkpoints that can be collected right now. GoToNextCheckpoint fills it, and
    /// GoToNextFlagCheckpoint removes entries one at a time. It stays null outside a loaded
    /// mission, and UpdateCheckpoints then does nothing.
    /// </summary>
    ArrayR<Checkpoint> crtCheckpoints;

    /// <summary>
    /// Set after a free-flight edit so that PrepCheckpoints rebuilds the current set from the first
    /// uncollected checkpoint. The rebuild is delayed until the game panel is active.
    /// </summary>
    bool              prepCheckpointsOnFirstUpdate;
    /// <summary>
    /// Union of the layers of every user-controlled object, passed to Checkpoint.CheckCollected.
    /// For example, controllables on layers 8 and 9 give (1&lt;&lt;8)|(1&lt;&lt;9) = 768.
    /// </summary>
    int               layerMaskControllable;
    Controllable      crtControllable;
    /// <summary>
    /// Physics systems of Controllables, taken once PrepareBeforeMission has created every object.
    /// The CrtControllable setter moves the current one to index 0.
    /// </summary>
    PhysSystem[]      physControllables;

    public MissionsManager MissionsMng {
        get { return manager; }
    }

    /// <summary>
    /// Stored on the manager rather than on the mission, so there is at most one temporary root for
    /// whichever mission is running.
    /// </summary>
    public GameObject TempMissionObj {
        get { return manager.TempMissionObject; }
        private set { manager.TempMissionObject = value; }
    }

    /// <summary>
    /// Adds the decoded cost of every listed unlock that is not yet Unlocked. For example, two
    /// listed unlocks, one already unlocked and one costing 40 after DecodeExternalW, give 40. Ids
    /// the manager cannot find are logged and add nothing.
    /// </summary>
    public int UnlockCost {
        get {
            if (UnlocksIds.Length > 0) {
                int res = 0;
                foreach(string UnlocksId in UnlocksIds){
                    if (manager.FindUnlock(UnlocksId) is UnlockAcquisition unlock) {
                        if (unlock.LockStatus != LockState.Unlocked) {
                            res += manager.DecodeExternalW(unlock.Cost);
                        }
                    }else{
                        Debug.Log(string.Format("Unlock not found: {0}", UnlocksId));
                    }
                }
                return res;
            } 
            return 0;
        }
    }

    public int SkipFee {
        get {
            return manager.GetSkipMissionFeeW();
        }
    }

    public Checkpoint FirstCrtCheckpoint {
        get { return crtCheckpoints == null || crtCheckpoints.Count <= 0 ? null : crtCheckpoints[0]; }
    }

    public ArrayR<Checkpoint> AllCheckpoints {
        get { return checkpoints; }
    }

    public int NumCheckpoints
    {get; private set;}

    /// <summary>
    /// Leaves out a trailing Landing checkpoint. Five checkpoints that end in a landing give 4.
    /// </summary>
    public int NumCheckpointsNoLanding {
        get {
            if (NumCheckpoints == 0)
                return 0;
            else if (checkpoints.LastElement.TypeCheckpoint == Checkpoint.CheckType.Landing)
                return NumCheckpoints - 1;
            else
                return NumCheckpoints;
        }
    }

    public ArrayR<Controllable> Controllables
    {get; private set;}

    /// <summary>
    /// The setter scans physControllables and swaps the new controllable's physics system into slot
    /// 0, so CheckCollected sees it first. physControllables is only filled by
    /// PrepareBeforeMission, so this must not be set before that.
    /// </summary>
    public Controllable CrtControllable {
        get {
            return crtControllable;
        }
        set {
            crtControllable = value;
            // Selecting C in [A,B,C] swaps index 2 with index 0, giving [C,B,A]. A match already
            // at index 0 swaps with itself.
            for (int i = 0, count = physControllables.Length; i < count; i++) {
                if (crtControllable.PhysSystem == physControllables[i]) {
                    var temp = physControllables[0];
                    physControllables[0] = physControllables[i];
                    physControllables[i] = temp;
                }
            }
        }
    }

    /// <summary>
    /// Returns whatever ArrayR.FindByValue gives when crtControllable is not in the list, for
    /// example after CleanupAfterMission has nulled it.
    /// </summary>
    public int IdxCrtControllable {
        get {
            return Controllables.FindByValue(crtControllable); 
        }
    }

    /// <summary>
    /// Runs once per mission to bind the manager and cameras and to set the gameplay type. Only the
    /// menu mission stays active; every other mission hides its GameObject until
    /// PrepareBeforeMission reactivates it.
    /// </summary>
    public void OneTimeInit(MissionsManager manager, FollowCams cams) {
        this.manager = manager;
        this.cams    = cams;
        checkpoints  = new ArrayR<Checkpoint>(0, 8);
        Controllables = new ArrayR<Controllable>(0, 1);

        if (MissionCode.Contains(UniqueIdMenuMission)) {
            TypeOfMission = TypeGameplay.Menu;
            // The menu mission does not use PrepMissionObject. It adopts the first Controllable
            // Unity finds in the loaded scenes and hands its transform and camera views to the
            // follow cameras.
            Controllables.Add(FindObjectOfType<Controllable>());
            crtControllable = Controllables[0];
            cams.AddReposObject(crtControllable.transform);
            cams.ResetCamViews(crtControllable.GetComponent<CamViews>());
        }
        else if (MissionCode.Contains(UniqueIdViewer)) {
            TypeOfMission = TypeGameplay.Viewer;
            gameObject.SetActive(false);
        }
        else if (MissionCode.Contains(UniqueIdFreeFlight)) {
            TypeOfMission = TypeGameplay.FreeFlight;
            gameObject.SetActive(false);
        }
        else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Looks only at the serialized data, so it works before any object is instantiated. It returns
    /// the prefab of the first object that has a UserControlled parameter and an Aircraft prefab,
    /// or PrefabData.Empty when there is none.
    /// </summary>
    public MissionsManager.PrefabData UserAircraftPrefab() {
        foreach (var mo in MissionObjects) {
            if (mo.FindParam(MsTypeParam.UserControlled) >= 0) {
                var pd = manager.Prefabs[mo.PrefabIdx];
                if (pd.TypePrefab == MissionsManager.PrefabType.Aircraft) {
                    return pd;
                }
            }
        }
        return MissionsManager.PrefabData.Empty;
    }

    public MsObj GetMissionObject(int uniqueId) {
        return MissionObjects.Find((mo) => {
            return mo.UniqueId == uniqueId;
        });
    }

    public MsObj GetMissionObject(GameObject gameObjReference) {
        return MissionObjects.Find((mo) => {
            return mo.GameObjReference == gameObjReference;
        });
    }

    /// <summary>
    /// The match uses the index FindParam returns, not the parameter's value. With the default 0 it
    /// finds the first object whose UserControlled entry comes first in its Params; objects without
    /// that parameter give -1 and match only a -1 argument.
    /// </summary>
    public MsObj GetControlledMissionObject(int userControlledParam = 0) {
        return MissionObjects.Find((mo) => {
            int idxUC = mo.FindParam(MsTypeParam.UserControlled);
            return idxUC == userControlledParam;
        });
    }

    /// <summary>
    /// A negative id returns null without logging. An id that is unknown, or whose object is not
    /// instantiated yet, logs a warning. Because of this, lookups by id during PrepMissionObject
    /// only see objects earlier in MissionObjects.
    /// </summary>
    public GameObject GetMissionGameObject(int uniqueId) {
        if (uniqueId < 0)
            return null;
        var mo = GetMissionObject(uniqueId);
        if (mo != null && mo.GameObjReference != null)
            return mo.GameObjReference;
        Debug.LogWarningFormat("Mission object with id {0} was not found", uniqueId);
        return null;
    }

    public T GetComponentOfMissionObject<T>(int uniqueId) where T:Component {
        var gameObj = GetMissionGameObject(uniqueId);
        return gameObj != null ? gameObj.GetComponent<T>() : null;
    }

    /// <summary>
    /// Skips objects that have no instance or lack the component. The result is built in an ArrayR
    /// with starting capacity 4.
    /// </summary>
    public T[] GetComponentsOfMissionObjects<T>() where T : Component {
        var   result  = new ArrayR<T>(0, 4);
        foreach (var mo in MissionObjects) {
            var gameObj = mo.GameObjReference;
            if (gameObj != null) {
                var comp = gameObj.GetComponent<T>();
                if (comp != null) {
                    result.Add(comp);
                }
            }
        }
        return result.GetData(true);
    }

    public Controllable GetControllableOfPhysType(PhysTypeSystem physType) {
        int index = Controllables.FindByPredicate((ctrl) => {
            return ctrl.PhysSystem.TypeSystem == physType;
        });
        return index < 0 ? null : Controllables[index];
    }

    public Checkpoint GetCheckpoint(int uniqueId) {
        int index = checkpoints.FindByPredicate((cp) => {
            return cp.Id == uniqueId;
        });
        return index < 0 ? null : checkpoints[index];
    }

    /// <summary>
    /// With onlyNotCollected set, a checkpoint is also skipped unless IsCollected is still TBD. The
    /// first match in checkpoint order wins.
    /// </summary>
    public Checkpoint GetCheckpointByType(Checkpoint.CheckType typeCheckpoint, bool onlyNotCollected=false) {
        int index = checkpoints.FindByPredicate((cp) => {
            return cp.TypeCheckpoint == typeCheckpoint && (!onlyNotCollected || cp.IsCollected == Checkpoint.Collected.TBD);
        });
        return index < 0 ? null : checkpoints[index];
    }

    public UnlockAcquisition GetUnlock(int idx) {
        return manager.FindUnlock(UnlocksIds[idx]);
    }

    /// <summary>
    /// Throws if idx is out of range for UnlocksIds. GetUnlock can also return null for an unknown
    /// id, which throws here on reading Cost.
    /// </summary>
    public int GetUnlockCost(int idx) {
        var unlock = GetUnlock(idx);
        return manager.DecodeExternalW(unlock.Cost);
    }

    public int GetUnlockCost(UnlockAcquisition unlock) {
        return manager.DecodeExternalW(unlock.Cost);
    }

    public Reward FindUnlockAmongRewards(string unlockId) {
        foreach (var reward in Rewards) {
            if (reward.HasUnlock(unlockId)) {
                return reward;
            }
        }
        return null;
    }

    /// <summary>
    /// Marks rewards whose conditions are met. A won reward is never reset here. Each condition bit
    /// that fails skips the reward; condition bits this method does not check never block it.
    /// </summary>
    public void CheckRewardsWon(float timerMission, int numCheckpointsReached) {
        foreach (var reward in Rewards) {
            if (reward.IsWon) // Cannot unwin.
                 continue;
            bool checkedTimer = false;
            // The time limit is the first condition parameter, compared in whole seconds. With
            // "90", a timer of 90.8 floors to 90 and passes, while 91.2 floors to 91 and fails. A
            // missing parameter gives int.MinValue, so every timer fails.
            if ((reward.Conditions & Reward.TypeCondition.Complete_In) != 0) {
                int maxTimeInSeconds = reward.ParseIntParam(false, 0);
                if (Mathf.FloorToInt(timerMission) > maxTimeInSeconds) 
                    continue;
                checkedTimer = true;
            }
            if ((reward.Conditions & Reward.TypeCondition.Reach_All_Checkpoints) != 0) {
                // When Complete_In already used parameter 0, the checkpoint count is not read from
                // it and falls back to NumCheckpoints. A missing or non-positive parameter also
                // means every checkpoint.
                int numCheckpoints = checkedTimer ? -1 : reward.ParseIntParam(false, 0);
                if (numCheckpoints <= 0) {
                    numCheckpoints = NumCheckpoints;
                }
                if (numCheckpointsReached < numCheckpoints) {
                    continue;
                }
            }
            // The meaning of Special1 depends on the gameplay type. For other types the bit passes
            // without a test.
            if ((reward.Conditions & Reward.TypeCondition.Special1) != 0) {
                if (TypeOfMission == TypeGameplay.Follow) {
                    int PercentageInPosition = reward.ParseIntParam(false, 0);
                    // For Follow, Param02Mission is a fraction compared as a rounded percentage.
                    // With 0.734 and a parameter of 75, 73 < 75 and the reward is not won.
                    if (Mathf.RoundToInt(manager.Param02Mission*100) < PercentageInPosition) {
                        continue;
                    }
                }
                else if (TypeOfMission == TypeGameplay.EmergencyLanding) {
                    float maxSpeedOnLanding = reward.ParseFloatParam(false, 0);
                    if (manager.Param01Mission > maxSpeedOnLanding) continue;
                }
            }
            reward.IsWon = true;    
        }
    }

    /// <summary>
    /// Reward parameters after index 0 are read as ids of following missions. Each mission found is
    /// appended once, in reward order. Ids FindMission cannot resolve are skipped.
    /// </summary>
    public void GetNextMissions(LinkedList<Mission> nextMissionsList, MissionsManager mng = null) {
        if (mng == null)
            mng = MissionsMng;
        foreach (var reward in Rewards) {
            var rewardParams = reward.SplitParamsStrings(true);
            for (int i = 1; i < rewardParams.Length; i++) {
                Mission next = mng.FindMission(rewardParams[i], true);
                if (next != null && !nextMissionsList.Contains(next)) {
                    nextMissionsList.AddLast(next);
                }
            }
        }
    }

    /// <summary>
    /// Packs the status into one byte. A lock state up to Unlocked is stored as its own value.
    /// Otherwise bit i is set for each won reward and 3 is added, so rewards 0 and 2 won give 0b101
    /// + 3 = 8.
    /// </summary>
    public byte EncodeMissionStatus() {
        if (LockStatus <= LockState.Unlocked)
            return (byte)LockStatus;
        else {
            // Only bits that fit a byte survive the final cast, so after the offset of 3 only
            // rewards 0 through 7 can round-trip.
            int val = 0;
            for (int i = 0; i < Rewards.Length; i++) {
                if (Rewards[i].IsWon)
                     val |= (1 << (i & 0x1F));
            }
            val += 3;
            return (byte)val;
        }
    }

    /// <summary>
    /// Reverses EncodeMissionStatus. Any value above Unlocked sets LockStatus to CanGoNext and
    /// subtracts the offset of 3 before reading the reward bits.
    /// </summary>
    public void DecodeMissionStatus(byte val) {
        if (val <= (byte)LockState.Unlocked) {
            LockStatus = (LockState)val;
        }
        else {
            LockStatus = LockState.CanGoNext;
            // Continuing the example, 8 - 3 = 5. For reward 0, (byte)(5 << 7) is 128 and 128 >> 7
            // is 1. For reward 1, (byte)(5 << 6) is 64 and 64 >> 7 is 0.
            val -= 3;
            for (int i = 0; i < Rewards.Length; i++) {
                // Put the bit that interests us to the MSB,
                // clearing the bits that don't interest us.
                int valRewards = (((byte)(val << (7-i))) >> 7);
                // A reward stored as won comes back as claimed (wonFlag 2), not as merely won. A
                // cleared bit resets the reward to not won.
                if (valRewards == 1) {
                    Rewards[i].IsClaimed = true;
                }
                else {
                    Rewards[i].IsWon = false;
                }
            }
        }
    }

    /// <summary>
    /// Undoes PrepareBeforeMission. Cameras are reset first and the checkpoint children removed,
    /// then the detached repositioned objects are destroyed before the temporary root, because
    /// those objects were unparented from it.
    /// </summary>
    public void CleanupAfterMission() {
        cams.ResetCamViews(null);
        cams.ReducedDistFactor = cams.ReducedHeightFactor = 1.0f;

        UnloadCheckpoints();
        Useful.UseFuelingManager.Clear();
        Useful.UseAmmoTargetsMng.ClearAll();
        gameObject.SetActive(false);
        cams.ClearAndDestroyReposObjects();

        if (TempMissionObj != null) {
            // Walks backward so that RemoveAt does not shift entries still to be visited. Every
            // entry loses its instance reference, and entries added by SpawnMissionObject are
            // dropped, so only the authored list remains.
            for (int i = MissionObjects.Count - 1; i >= 0; i--) {
                var mso = MissionObjects[i];
                var pd  = manager.Prefabs[mso.PrefabIdx];
                if (pd.TypePrefab == MissionsManager.PrefabType.Path) {
                    if (mso.GameObjReference != null) {
                        Path path = mso.GameObjReference.GetComponent<Path>();
                        if (path != null) {
                            Useful.UsePathsManager.RegisterUnregisterPrefabPath(path, false);
                        }
                    }
                }
                mso.GameObjReference = null;
                if (mso.IsSpawned)
                    MissionObjects.RemoveAt(i);
            }
            // DestroyImmediate removes the whole instantiated hierarchy at once, so the next
            // PrepareBeforeMission can create a fresh root with the same name.
            DestroyImmediate(TempMissionObj);
            TempMissionObj = null;
        }
        Useful.UseDamagedPartsMng.Clear();
        Useful.UseMatManager.Clear();
        changedCP    = null;
        Controllables.Clear(true, true);
        crtControllable = null;
        physControllables = null;
    }

    /// <summary>
    /// Builds the running mission: it applies time and weather presets, creates the temporary root
    /// under the world container, loads checkpoints, instantiates objects in list order, takes the
    /// physics snapshot, and makes the first checkpoints current. The order matters, because
    /// objects look up earlier objects and existing checkpoints by id.
    /// </summary>
    public void PrepareBeforeMission() {
        gameObject.SetActive(true);
        TimeWeatherManager weatherMng  = Useful.UseTimeWeatherMng;
        weatherMng.ApplyTimeOfDayPreset(TimeOfDayPreset);
        weatherMng.ApplyWeatherPreset(WeatherPreset, true);
        WorldContainer container = Useful.UseWorldContainer;
        // The setter stores the object on the manager. CleanupAfterMission destroys it only when
        // it is not null.
        TempMissionObj = new GameObject(manager.NameTempMissionObject);

        TempMissionObj.transform.parent = container.transform;
        TempMissionObj.transform.localPosition = Vector3.zero;

        LoadCheckpoints();
        // An untyped mission is classified from its middle checkpoint: with 5 checkpoints, index
        // 5/2 = 2 decides. A Flag there means Flags; anything else means Route.
        if (TypeOfMission == TypeGameplay.Empty && checkpoints.Count > 0) {
            if (checkpoints[checkpoints.Count / 2].TypeCheckpoint == Checkpoint.CheckType.Flag) {
                TypeOfMission = TypeGameplay.Flags;
            }
            else {
                TypeOfMission = TypeGameplay.Route;
            }
        }

        layerMaskControllable    = 0;
        // Ids restart at 0 for each run. PrepMissionObject raises the counter past each object's
        // id, so SpawnMissionObject later picks an unused id.
        MsObj.NextUniqueId  = 0;
        foreach (var mo in MissionObjects) {
            int prma = mo.FindParam(MsTypeParam.CreateIfUnlocked);
            if (prma >= 0) {
                var unlock = MissionsMng.FindUnlock(mo.Params[prma].Value);
                // An object gated by CreateIfUnlocked is skipped only if its unlock exists and is
                // below Unlocked. An unknown unlock id does not block creation.
                if (unlock != null && unlock.LockStatus < LockState.Unlocked) {
                    continue;
                }
            }
            PrepMissionObject(mo);
        }

        // Taken after every object exists, because PrepMissionObject adds to Controllables as it
        // meets UserControlled objects.
        int numControllables = Controllables.Count;
        physControllables = new PhysSystem[numControllables];
        for (int i = 0; i < numControllables; i++ ) {
            physControllables[i] = Controllables[i].PhysSystem;
        }
        PrepCheckpoints();
        container.InitItemsOnMissionStart(Season);
    }

    /// <summary>
    /// Turns one MsObj into a scene object. It resolves the position, instantiates the prefab while
    /// it is inactive, applies the object's parameters by prefab type and then the shared
    /// parameters, and activates the instance. Existing-type entries reposition a checkpoint
    /// instead of creating anything and get no GameObjReference.
    /// </summary>
    void PrepMissionObject(MsObj mo) {
        // Register the next object
        MsObj.IncrementNextUniqueId(mo);

        // Figure position, respecting the fixed position at the object, if any.
        Vector3 position;
        Vector3 eulers;
        // False when LocationString is empty. The position then comes from a transport offset or
        // from the prefab's own transform.
        bool    absolutePosition = mo.ParseLocation(out position, out eulers);

        Transform parent = TempMissionObj.transform;
        var       prefabData = manager.Prefabs[mo.PrefabIdx];

        // SetAsChild only applies to objects with an explicit position. The parent must already be
        // instantiated, otherwise the temporary root stays the parent.
        if (absolutePosition) {
            int prmParent = mo.FindParam(MsTypeParam.SetAsChild);
            if (prmParent >= 0) {
                int  idParent = mo.Params[prmParent].ParseIntValue();
                var parentObj = GetMissionGameObject(idParent);
                if (parentObj != null) {
                    parent = parentObj.transform;
                }
            }
            // An existing (such as checkpoint) is a special case that handles separately.
            if (prefabData.TypePrefab == MissionsManager.PrefabType.Exisitng) {
                Transform existing = null;
                int prmExisting = mo.FindParam(MsTypeParam.ExistingCheckpoint);
                if (prmExisting >= 0) {
                    var checkpoint = GetCheckpoint(mo.Params[prmExisting].ParseIntValue());
                    if (checkpoint != null) {
                        existing = checkpoint.transform;
                    }
                }
                // Set the existing object's transform and parent explicitly, rather than rely on the
                // defaults.
                if (existing != null) {
                    existing.parent   = parent;
                    existing.localPosition = position;
                    existing.localRotation = Quaternion.Euler(eulers);
                }
                return;
            }
        }

        // Loads the prefab asset named by the manager's prefab table for this object's PrefabIdx.
        var     go   = Resources.Load<GameObject>(prefabData.AssetName);

        // Deactivate the original when instancing because we don't want the object to start executing prior
        // to having the opportunity to initialize specific parameters.
        go.SetActive(false);
        // Because the asset was just deactivated, the clone also starts inactive, so its Awake and
        // OnEnable wait until after configuration. The asset is reactivated at the end.
        var goInstance = Instantiate(go);
        goInstance.name = mo.Description;

        // Figure local position, taking into account a possible relative (transported) position
        if (!absolutePosition && !TrySetRelativePosition(prefabData, mo, ref position, ref eulers)) {
            // No explicit position was specified. Revert to original's position.
            position = go.transform.position;
            eulers   = go.transform.eulerAngles;
        }

        // Re-parent and establish position/orientation first, as some components may use local position to
        // their advantage.
        var noParent   = goInstance.transform; 
        noParent.parent        = parent;
        noParent.localPosition = position;
        noParent.localRotation = Quaternion.Euler(eulers);
        bool preseed = true;
        bool isCrtUserControlled = false;
        float maxSpeedKmphEstimated = 0;

        // The first AIParams value is aggressivity; a second, optional value sets the centrifugal
        // G limit. Objects without AircraftAIInput ignore the parameter.
        int prm = mo.FindParam(MsTypeParam.AIParams);
        if (prm >= 0) {
            var ai = goInstance.GetComponent<AircraftAIInput>();
            if (ai != null) {
                var mp = mo.Params[prm];
                var vals = mp.ParseMultipleFloatValues();
                ai.Aggressivity          = vals[0];
                if (vals.Length > 1)
                    ai.FlightCentrifugalGLimit = vals[1];
            }
        }

        // Components that need explicit setup are initialised in the order set by
        // ExplicitInitBehaviour.ComparisonFunc, while the instance is still inactive.
        var aipi = goInstance.GetComponents<ExplicitInitBehaviour>();
        Array.Sort(aipi, ExplicitInitBehaviour.ComparisonFunc);
        foreach (var behavior in aipi) {
            behavior.ExplicitInit();
        }

        do {
            prm = mo.FindParam(MsTypeParam.UserControlled);
            // The UserControlled value ranks the controllable: 0 makes it current and puts it at
            // index 0, any other value appends it. Its Damageable is wired to OnApplyDamageEffect
            // so that its destruction can end the mission.
            if (prm >= 0) {
                var ctrl = goInstance.GetComponent<Controllable>();

                // This layermask will be used whenever an aircraft
                // is attempting to land (Touchdown event) on any ground - be it a runway, 
                // the terrain, a concrete slab, or whatever else is defined in this mask.
                layerMaskControllable |= (1 << (ctrl.gameObject.layer & 31));

                var damageInfo = goInstance.GetComponent<Damageable>();
                if (damageInfo != null) {
                    Useful.FindAndSetReceiver(damageInfo.DamageEventReceivers, "_Reserved_Mission_",
                                              gameObject, "OnApplyDamageEffect");
                }
                MsParam msPrmFlyPlayerControlled = mo.Params[prm];
                if (msPrmFlyPlayerControlled.ParseIntValue() == 0) {
                    isCrtUserControlled = true;
                    crtControllable = ctrl;
                    Controllables.Insert(ctrl, 0);
                }
                else {
                    Controllables.Add(ctrl);
                }
            }

            // Controllables and objects marked NotUnderTempObj are moved to the scene root and
            // handed to the cameras' repositioning list. CleanupAfterMission destroys them through
            // the cameras.
            if (prm >= 0 || mo.FindParam(MsTypeParam.NotUnderTempObj) >= 0) {
                // Make anything controllable or specifically excluded stand on its own. They will be moved with the cameras
                // container while parent remains temporary mission object.
                noParent.parent = null;
                cams.AddReposObject(noParent);
            }

            // Aircraft take the current wind and give their top speed to the ammo targets manager.
            // Auto-return is enabled only for a user-controlled aircraft in free flight when the
            // auto-return custom item is active.
            if (prefabData.TypePrefab == MissionsManager.PrefabType.Aircraft) {
                var phs = goInstance.GetComponent<AircraftPhysics>();
                phs.WindForce = Useful.UseTimeWeatherMng.WindForceVector;
                maxSpeedKmphEstimated = phs.MaxSpeedKmph;

                var aii = goInstance.GetComponent<AircraftAIInput>();
                if (aii != null) {
                    aii.MissionObjectUniqueId = mo.UniqueId;
                    if (prm >= 0 && TypeOfMission == TypeGameplay.FreeFlight && Useful.UseCustomItem(FFParamType.ItemAutoReturn, null)) {
                        aii.CanAutoReturn = true;
                    }
                }
                // Aircraft other than the current one have their light source disabled. Aircraft
                // with no UserControlled parameter also get the Doppler effect enabled.
                if (!isCrtUserControlled) {
                    var lightCtrl = goInstance.GetComponent<ObjectLights>();
                    if (lightCtrl != null )
                        lightCtrl.LightSource.enabled = false;
                    if (prm < 0) {
                        var soundCtrl = goInstance.GetComponent<AircraftSounds>();
                        soundCtrl.EnableDisableDoppler(true);
                    }
                }
                foreach (var param in mo.Params) {
                    if (param.TypeParam == MsTypeParam.SetInFlight) {
                        var vals = param.ParseMultipleFloatValues();
                        // SetInFlight holds the speed in km/h and an optional second value, passed
                        // as -1 when absent. The value SetInFlight returns becomes the throttle
                        // input of the current user aircraft, which must be an AircraftUserInput.
                        float speedKmph = vals[0];
                        float eastern   = vals.Length <= 1 ? -1 : vals[1];
                        eastern = phs.SetInFlight(speedKmph, eastern);
                        if (isCrtUserControlled) {
                            ((AircraftUserInput)crtControllable).ReceiveThrottleInput(new Vector2(0, eastern));
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.RoutePoints) {
                        // A route with a Postpone line is filled but not started. Otherwise a
                        // controllable aircraft gives its input to the AI exclusively, while an
                        // aircraft without Controllable just gets an active AI.
                        if (aii != null && PrepAIRoute(param, aii.Route)) {
                            Controllable ctrl = goInstance.GetComponent<Controllable>();
                            if (ctrl != null) {
                                aii.ExclusiveWhenActive = true;
                                ctrl.State = ControlStatus.ExternalInput;
                            }
                            else {
                                aii.Active = true;
                            }
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.FuelQuantity) {
                        var fueling = goInstance.GetComponent<FuelSystem>();
                        if (fueling != null) {
                            fueling.CrtQuantityNormalized = param.ParseFloatValue();
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.RefuelableInFlight) {
                        var fuelingAir = goInstance.GetComponent<AircraftFuelSystem>();
                        if (fuelingAir != null) {
                            fuelingAir.CanRefuelInMidAir = true;
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.EnginesInitialRPM) {
                        // An initial RPM of exactly 0 also turns the bulbs off before start.
                        var newRPM = param.ParseFloatValue();
                        phs.EnginesInitialRPM = newRPM;
                        if (newRPM == 0.0f) {
                            var lightCtrl = goInstance.GetComponent<ObjectLights>();
                            if (lightCtrl != null) {
                                lightCtrl.SetBulbsOffBeforeStart();
                            }
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.DoorsInitialStates) {
                        var dddManager = goInstance.GetComponent<Interior>();
                        if (dddManager != null) {
                            // Each integer is an index into Interior.DoorsOperations that is
                            // forced open, so "0; 2" opens doors 0 and 2.
                            var values = param.ParseMultipleIntValues();
                            foreach (int value in values) {
                                dddManager.DoorsOperations[value].ForceSetOpen();
                            }
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.VTOLInitialState) {
                        var vtolPhs = phs as VTOLPhysics;
                        if (vtolPhs != null) {
                            vtolPhs.SetInitialVTOLElements(param.ParseFloatValue());
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.Livery) {
                        var mio = goInstance.GetComponent<MatIllumOcc>();
                        if (mio != null) {
                            int idxLivery = param.ParseIntValue();
                            // The livery index selects from the vehicle data's Liveries for this
                            // prefab asset. An index past the end is ignored.
                            var vehicleData = MissionsMng.FindVehiclePrep(prefabData.AssetName);
                            var liveries    = vehicleData.Liveries;
                            if (idxLivery < liveries.Length) {
                                mio.SetNewLiveryMaterial(liveries[idxLivery]);
                            }
                        }
                    }
                }
            }
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Vehicle) {
                // Ground vehicles take the same route and fuel parameters. A transported vehicle
                // is immobilised and takes the carrier's occlusion.
                var phs = goInstance.GetComponent<VehiclePhysics>();
                maxSpeedKmphEstimated = phs.MaxSpeed;
                foreach (var param in mo.Params) {
                    if (param.TypeParam == MsTypeParam.RoutePoints) {
                        var vai = goInstance.GetComponent<VehicleAIInput>();
                        if (vai != null) {
                            PrepAIRoute(param, vai.Route);
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.SetInTransport) {
                        phs.Mobility = PhysSystem.MobilityState.ToImmobilize;
                        var vals = param.ParseMultipleFloatValues();
                        // The first SetInTransport value is the carrier's unique id, truncated
                        // from float.
                        int transportedInObjId = (int)vals[0];
                        TryOccludeTransportedItem(transportedInObjId, goInstance);
                    }
                    else if (param.TypeParam == MsTypeParam.EnableParachute) {
                        var custCrgItem = goInstance.GetComponent<CargoItem>();
                        if (custCrgItem != null) {
                            custCrgItem.CanBeAirdropped = true;
                        }
                    }
                    else if (param.TypeParam == MsTypeParam.FuelQuantity) {
                        var fueling = goInstance.GetComponent<FuelSystem>();
                        if (fueling != null) {
                            fueling.CrtQuantityNormalized = param.ParseFloatValue();
                        }
                    }
                }
            }
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.CargoItem) {
                // Only if using custom cargo mission item.
                var custCrgItem = goInstance.GetComponent<CargoItem>();
                // A cargo item is loaded into the carrier's CargoBay with optional Z and X
                // compensations, values 1 and 2 of SetInTransport. This only happens if the
                // carrier is already instantiated, which means it comes earlier in MissionObjects.
                if (custCrgItem != null) {
                    int prmTransportInObjId = mo.FindParam(MsTypeParam.SetInTransport);
                    if (prmTransportInObjId >= 0) {
                        var param = mo.Params[prmTransportInObjId];
                        var vals = param.ParseMultipleFloatValues();
                        int transportedInObjId = (int)vals[0];
                        CargoBay transportingObject = GetComponentOfMissionObject<CargoBay>(transportedInObjId);
                        if (transportingObject != null) {
                            float localZCompensation = 0;
                            float localXCompensation = 0;
                            if (vals.Length > 1) {
                                localZCompensation = vals[1];
                                if (vals.Length > 2) {
                                    localXCompensation = vals[2];
                                }
                            }
                            transportingObject.AddCargoItem(custCrgItem, localZCompensation, localXCompensation, -1f);
                            TryOccludeTransportedItem(transportedInObjId, goInstance);
                        }
                    }
                }
            }
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Path) {
                Path Path = goInstance.GetComponent<Path>();
                if (Path != null) {
                    // Only Params[0] is read, as the path id, and the path is then registered with
                    // the paths manager. CleanupAfterMission unregisters it.
                    if (mo.Params.Count > 0) { // Right now Path files just have id, hence 0
                        Path.PathId = mo.Params[0].ParseIntValue();
                    }
                    Useful.UsePathsManager.RegisterUnregisterPrefabPath(Path, true);
                }
            }
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Mod) {
                // The mod gets the mission and its own MsObj to prepare itself. Its type can
                // override the gameplay type chosen from the checkpoints.
                var mod = goInstance.GetComponent<ModMission>();
                mod.PrepareBeforeMission(this, mo);
                if (mod is ModEmergencyLanding)
                    TypeOfMission = TypeGameplay.EmergencyLanding;
                else if (mod is ModFollowTraining) 
                    TypeOfMission = TypeGameplay.Follow;
            }
            // Parameters handled here apply to every prefab type, after the type-specific ones.
            foreach (var param in mo.Params) {
                if (param.TypeParam == MsTypeParam.CustomColor) {
                    var mio = goInstance.GetComponent<MatIllumOcc>();
                    if (mio != null) {
                        var vals = param.ParseMultipleFloatValues();
                        mio.SetNewColoredMaterial(vals);
                    }
                }
                else if (param.TypeParam == MsTypeParam.SetOcclusion) {
                    var mio = goInstance.GetComponent<MatIllumOcc>();
                    if (mio != null) {
                        var vals = param.ParseMultipleIntValues();
                        mio.SetOccluded(vals[0], vals.Length <= 1 ? 0 : vals[1]);
                    }
                }
                else if (param.TypeParam == MsTypeParam.EnableChildItem) {
                    var modelTransform = goInstance.transform;
                    // Looks first for a direct path under the root. Failing that, it looks under
                    // each child from last to first and takes the first hit.
                    var item = modelTransform.Find(param.Value);
                    GameObject itemInstance = null;
                    if (item != null) {
                        itemInstance = item.gameObject;
                    }
                    else {
                        for (int i = modelTransform.childCount - 1; i >= 0; i--) {
                            var child = modelTransform.GetChild(i).Find(param.Value);
                            if (child != null) {
                                itemInstance = child.gameObject;
                                break;
                            }
                        }
                    }
                    if (itemInstance != null) {
                        itemInstance.SetActive(true);
                        itemInstance.tag = Useful.TagUntagged;
                        // The enabled item and its whole subtree, inactive parts included, are set
                        // to untagged.
                        var itemTransforms = itemInstance.transform.GetComponentsInChildren<Transform>(true);
                        foreach (var t in itemTransforms) {
                            t.gameObject.tag = Useful.TagUntagged;
                        }
                    }
                }
                else if (param.TypeParam == MsTypeParam.TestGunTarget) {
                    // Every Turret on the instance aims at the object with the given id, if that
                    // object already exists.
                    var target = GetMissionGameObject(param.ParseIntValue());
                    var turrets = goInstance.GetComponents<Turret>();
                    if (target != null) {
                        foreach (var turret in turrets) {
                            turret.CrtTarget = target.transform;
                        }
                    }
                }
            }
        } while (false);

        // Stored before activation, so later objects can find this one through
        // GetMissionGameObject.
        mo.GameObjReference = goInstance;

        if (preseed) {
            goInstance.SetActive(true);
            Useful.UseAmmoTargetsMng.AddTarget(goInstance, maxSpeedKmphEstimated);
        }

        // The prefab asset was deactivated before cloning. Reactivating it keeps later
        // Resources.Load calls from returning an inactive asset.
        go.SetActive(true); // reactivate the original so that it can be instantiated again
    }

    /// <summary>
    /// Appends one route point for each line of at least two tokens: path id, location kind, then
    /// the remaining tokens as values. A line holding only "Postpone" makes the result false, and
    /// other lines are ignored.
    /// </summary>
    bool PrepAIRoute(MsParam mp, List<ChasePoint.RoutePoint> route) {
        bool result  = true;
        var  lines   = mp.SplitMultilineValues();
        foreach (var line in lines) {
            // An empty parameter, as SpawnMissionObject adds, yields one empty line with no
            // tokens, so nothing is added and the result stays true.
            var      strs  = line.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length >= 2) {
                var  rpoint = new ChasePoint.RoutePoint();
                rpoint.PathId = Useful.TryParseInt(strs[0]);
                rpoint.Kind = ChasePoint.RoutePoint.IdentifyLocationKind(strs[1]);
                rpoint.SetValueStrings(strs, 2);
                route.Add(rpoint);
            }
            else if (strs.Length == 1 && strs[0] == "Postpone") {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Places an object relative to a carrier named in SetInTransport as "&lt;id&gt;; &lt;z&gt;;
    /// &lt;x&gt;; &lt;half-turn&gt;". The carrier must already be instantiated, because its world
    /// transform is read directly. Returns false when there is no parameter or no carrier with that
    /// id.
    /// </summary>
    bool TrySetRelativePosition(MissionsManager.PrefabData prefabData, MsObj msObj, ref Vector3 pos, ref Vector3 eulers) {
        var idxTransportedInObj = msObj.FindParam(MsTypeParam.SetInTransport);
        if (idxTransportedInObj < 0) {
            return false;
        }
        // Index 0 is always the carrier id. The later values are optional, and each missing one
        // leaves its compensation at 0.
        float[] xyzOffset = msObj.Params[idxTransportedInObj].ParseMultipleFloatValues();
        int     idTransportedInObj = (int)xyzOffset[0];
        
        var transportingObj = GetMissionObject(idTransportedInObj);
        if (transportingObj == null) {
            // Just leave the position untouched in this case.
            return false;
        } 
        // The position is computed at runtime as an offset to the transporting object's
        // cargo (or person) pivot. The solution does not rely on parenting.
        var  off = -Useful.UseWorldContainer.Origin;
        var  cargoContainerTransform = transportingObj.GameObjReference.transform;
        // The carrier's world position is shifted by the negated world-container origin, so the
        // result matches the parent-local positions used elsewhere.
        pos     = cargoContainerTransform.position + off;
        eulers  = cargoContainerTransform.eulerAngles;
        var rot         = Quaternion.Euler(eulers);
        string prefab   = manager.Prefabs[transportingObj.PrefabIdx].AssetName;
        var transportedInData = manager.FindVehiclePrep(prefab);
        Vector3 relPivotForward;
        float localZCompensation = 0;
        float localXCompensation = 0;
        float rotHalfTurn = 0;
        if (xyzOffset.Length > 1) {
            localZCompensation = xyzOffset[1];
            if (xyzOffset.Length > 2) {
               localXCompensation = xyzOffset[2];
               if (xyzOffset.Length > 3) {
                   rotHalfTurn = xyzOffset[3];
               }
            }
        }
        // Persons use the carrier's person pivot and everything else its cargo pivot, both local
        // offsets from the vehicle data.
        if (prefabData.TypePrefab == MissionsManager.PrefabType.Person) {
            relPivotForward = transportedInData.PivotPersonLocal;
        }
        else {
            relPivotForward = transportedInData.PivotCargoLocal;
        }
        relPivotForward.z += localZCompensation;
        relPivotForward.x += localXCompensation;
        // The adjusted local pivot, the carrier position and the carrier rotation go to
        // Useful.TransformOutOfQuaternionSystem, whose result becomes the final position.
        pos =  Useful.TransformOutOfQuaternionSystem(relPivotForward, pos, rot);
        // Any positive fourth value turns the object by 180 degrees about the world Y axis,
        // because the extra rotation is applied on the left.
        if (rotHalfTurn > 0.0f) {
            rot = Quaternion.Euler(0, 180, 0)*rot;
            eulers = rot.eulerAngles;
        }
        return true;
    }

    /// <summary>
    /// Only acts when the carrier has a positive child occlusion level. The item then gets that
    /// level and the carrier's ambient boost for children.
    /// </summary>
    void TryOccludeTransportedItem(int idCargoParent, GameObject itemObject) {
        // Transported item occlusion to follow occlusion of transporting object.
        var  occludingObj = GetComponentOfMissionObject<MatIllumOcc>(idCargoParent);
        if (occludingObj != null && occludingObj.LevelOcclusionOnChildren > 0) {
            var mio = itemObject.GetComponent<MatIllumOcc>();
            if(mio!=null){
                mio.SetOccluded(occludingObj.LevelOcclusionOnChildren, occludingObj.LevelBoostAmbientOnChildren);
            }
        }
    }

    //
    // .
    // Checkpoints Prep 
    //.......................................................

    public void SaveOrClearCheckpoints(bool save) {
        // Moves every child of this mission under a temporary object named after MissionCode and
        // destroys it. The save argument is not read, so children are always removed.
        var tmp = new GameObject(MissionCode);
        var tr  = tmp.transform;
        tr.position = transform.position;

        // Indirect movement to avoid enumerator syncing issues
        int iMax = transform.childCount;
        // The children are copied into an array first, because reparenting a child changes the
        // indices of those left.
        Transform[] children = new Transform[iMax];
        for (int i = 0; i < iMax; i++) {
            children[i] = transform.GetChild(i);
        }
        for (int i = 0; i < iMax; i++) {
            children[i].parent = tr;
        }
        DestroyImmediate(tmp);
    }
    
    /// <summary>
    /// If the mission has no children, it copies the children of the Missions/&lt;MissionCode&gt;
    /// resource under itself. In play mode it then gathers the checkpoints, counts the non-silent
    /// ones and attaches finish or stop markers.
    /// </summary>
    public void LoadCheckpoints() {
        if (transform.childCount == 0) {
            var source = Resources.Load<GameObject>("Missions/" + MissionCode);
            if (source != null) {
                var spawn = Instantiate(source);
                var tr = spawn.transform;
                tr.position = transform.position;

                // Indirect movement to avoid enumerator syncing issues
                int iMax = tr.childCount;
                Transform[] children = new Transform[iMax];
                for (int i = 0; i < iMax; i++) {
                    children[i] = tr.GetChild(i);
                }
                for (int i = 0; i < iMax; i++) {
                    children[i].parent = transform;
                }
                // Destroy is deferred and only valid in play mode, so the editor path uses
                // DestroyImmediate on the emptied instance.
                if (Application.isPlaying)
                    Destroy(spawn);
                else 
                    DestroyImmediate(spawn, false);
            }
        }
        if (Application.isPlaying) {
            var numCheckpoints = 0;
            // Checkpoints are gathered in hierarchy order. Silent checkpoints are kept in the list
            // but not counted in NumCheckpoints.
            checkpoints.SetData(GetComponentsInChildren<Checkpoint>(), false);
            for (int i = checkpoints.Count - 1; i >= 0; i--) {
                var  checkpoint = checkpoints[i];
                if (!checkpoint.IsSilent) {
                    numCheckpoints++;
                    // Flags and triggers never get a marker. A landing gets a finish marker unless
                    // GroundOnly; a ground-only landing gets a stop marker only when
                    // StopToCollect.
                    if (checkpoint.TypeCheckpoint != Checkpoint.CheckType.Flag &&
                        checkpoint.TypeCheckpoint != Checkpoint.CheckType.Trigger) {
                        GameObject markerPrefab = null;
                        if (checkpoint.TypeCheckpoint == Checkpoint.CheckType.Landing) {
                            var landingCheckpoint = checkpoint as CheckpointLanding;
                            if (!landingCheckpoint.GroundOnly) { 
                                markerPrefab = landingCheckpoint.StopToCollect ? manager.PrefabRouteFinishLandingStop :
                                                                                 manager.PrefabRouteFinishLandingSlow;
                            }
                            else if (landingCheckpoint.StopToCollect) {
                                markerPrefab = manager.PrefabRouteStop;
                            }
                        }
                        else if (checkpoints.FindByPredicate((cp) => {
                            return cp.Previous == checkpoint;
                        }) < 0) {
                            // A non-landing checkpoint that no other checkpoint points back to as
                            // Previous is a route end and gets the normal finish marker.
                            markerPrefab = manager.PrefabRouteFinishNormal;
                        }
                        if (markerPrefab != null) {
                            checkpoint.SetMarkerObject(markerPrefab);
                        }
                    }
                }
            }
            NumCheckpoints = numCheckpoints;
            // Capacity is at least 1, so a mission without checkpoints still gets an empty current
            // set.
            crtCheckpoints = new ArrayR<Checkpoint>(0, Mathf.Max(1, checkpoints.Count));
        }
    }

    /// <summary>
    /// Resetting the rebuild flag keeps a free-flight edit from leaking into the next run.
    /// </summary>
    void UnloadCheckpoints() {
        checkpoints.Clear(true, false);
        crtCheckpoints = null;
        prepCheckpointsOnFirstUpdate = false;
        SaveOrClearCheckpoints(false);
    }

    /// <summary>
    /// Normally every checkpoint is reset and the current set becomes the checkpoints whose
    /// Previous is null. After a free-flight edit, only uncollected checkpoints are reset, and the
    /// current set starts after the Previous of the first uncollected one.
    /// </summary>
    void PrepCheckpoints() {
        if (prepCheckpointsOnFirstUpdate) {
            bool  initCrt = false;
            Checkpoint prevCheckpoint = null;
            foreach (var checkpoint in checkpoints) {
                if (checkpoint.IsCollected == Checkpoint.Collected.TBD) {
                    checkpoint.SetNextState(true);
                    if (!initCrt) {
                        prevCheckpoint = checkpoint.Previous;
                        initCrt = true;
                    }
                }
            }
            // The flag is still true during this call, so GoToNextCheckpoint passes false as its
            // last argument to manager.OnCheckpoint.
            GoToNextCheckpoint(prevCheckpoint);
            prepCheckpointsOnFirstUpdate = false;
        }
        else {
            foreach (var checkpoint in checkpoints) {
                checkpoint.SetNextState(true);
            }
            GoToNextCheckpoint(null);
        }
    }

    //
    // .
    // Checkpoints Dynamics 
    //.......................................................
    //
    public void AddCheckpointListener(CheckpointEventHandler eventHandler) {
        changedCP += eventHandler;
    }

    public void RemoveCheckpointListener(CheckpointEventHandler eventHandler) {
        changedCP -= eventHandler;
    }

    public void NotifyCheckpointListeners(Checkpoint cp) {
        if (changedCP != null) {
            changedCP(cp);
        }
    }

    /// <summary>
    /// Listeners are invoked by NotifyCheckpointListeners with each checkpoint just collected.
    /// CleanupAfterMission drops all of them.
    /// </summary>
    event CheckpointEventHandler changedCP;

    //
    // .
    // Dynamic Missions
    //.......................................................
    //
    public void SetLandingInFreeFlightMission(Runway runway, bool main) {
        // Any trailing landing is removed first, so at most one free-flight landing exists. The
        // new id is one above the largest id present: ids 1, 4 and 2 give 5.
        RemoveCheckpointInFreeFlightMission(-1);
        int id = 0;
        foreach (var checkpoint in checkpoints) {
            if (id < checkpoint.Id)
                id = checkpoint.Id;
        }
        id++;

        var prev = checkpoints.LastElement;
        var path = main ? runway.MainDir : runway.BackDir;

        var baseFirstPoint = path.FirstPoint;
        // The landing centre lies along the runway from its first point. For a 1000 m runway it is
        // (1000 + 310) * 0.5 = 655 m along, and the length set below is 690 m.
        Vector3    pos = baseFirstPoint.Position + baseFirstPoint.Forward*(runway.Length + 310f)*0.5f;
        Quaternion rot = Quaternion.LookRotation(baseFirstPoint.Forward);

        var landing = CheckpointLanding.Create(id, pos, rot, prev, this, 4, null);
        landing.SetLength(runway.Length - 310f);
        landing.SetWidth(36f);
        landing.Visible = false;
        landing.MaxSpeedToCollect = 25;
        landing.SetMarkerObject(manager.PrefabRouteFinishLandingSlow);

        checkpoints.Add(landing);
        NumCheckpoints++;
        // Clearing the current set and setting the flag makes UpdateCheckpoints rebuild the
        // sequence once the game panel is active.
        crtCheckpoints.Clear(true, true);
        prepCheckpointsOnFirstUpdate = true;
    }

    /// <summary>
    /// Inserts a free checkpoint at position idxCP. It links back to the checkpoint before it (none
    /// at index 0), and the checkpoint that followed now points back to the new one.
    /// </summary>
    public void AddCheckpointInFreeFlightMission(int idxCP, Vector3 pos) {
        int id = 0;
        foreach (var checkpoint in checkpoints) {
            if (id < checkpoint.Id)
                id = checkpoint.Id;
        }
        id++;

        var prev = idxCP <= 0 ? null : checkpoints[idxCP-1];
        var freeCheckpoint = CheckpointFree.Create(id, pos, Quaternion.identity, prev, this, 16, null);

        checkpoints.Insert(freeCheckpoint, idxCP);
        if (idxCP < (checkpoints.Count-1)) {
            checkpoints[idxCP+1].Previous = freeCheckpoint;
        }
        NumCheckpoints++;
        crtCheckpoints.Clear(true, true);
        prepCheckpointsOnFirstUpdate = true;
    }

    /// <summary>
    /// A non-negative index removes that checkpoint and links its successor to its predecessor. -1
    /// removes the last checkpoint, but only if it is a Landing. The removed GameObject is
    /// destroyed immediately.
    /// </summary>
    public void RemoveCheckpointInFreeFlightMission(int idxCP) {
        Checkpoint checkpoint;
        if (idxCP >= 0) {
            checkpoint = checkpoints[idxCP];
            checkpoints.RemAt(idxCP);
            if (idxCP < checkpoints.Count) {
                checkpoints[idxCP].Previous = checkpoint.Previous;
            }
        }
        else {
            // LastElement is checked for null, so on an empty list the call returns without
            // changing anything.
            checkpoint = checkpoints.LastElement;
            if (checkpoint == null || checkpoint.TypeCheckpoint != Checkpoint.CheckType.Landing)
                return;
            checkpoints.RemLast(1);
        }

        NumCheckpoints--;
        crtCheckpoints.Clear(true, true);
        prepCheckpointsOnFirstUpdate = true;
        DestroyImmediate(checkpoint.gameObject);
    }

    public bool RemoveAllCollectedCheckpointInFreeFlightMission() {
        bool wasPresent = false;
        // Walks backward so RemAt does not skip entries. The current set is cleared and the
        // rebuild flagged once, on the first removal.
        for (int i = checkpoints.Count - 1; i >= 0; i--) {
            var checkpoint = checkpoints[i];
            if (checkpoint.IsCollected != Checkpoint.Collected.TBD) {
                checkpoints.RemAt(i);
                if (i < checkpoints.Count) {
                    checkpoints[i].Previous = checkpoint.Previous;
                }
                if (!wasPresent) {
                    wasPresent = true;
                    crtCheckpoints.Clear(true, true);
                    prepCheckpointsOnFirstUpdate = true;
                }
                NumCheckpoints--;
                DestroyImmediate(checkpoint.gameObject);
            }
        }
        return wasPresent;
    }

    /// <summary>
    /// Rewrites this mission's data for a free flight from menu choices: weather preset values,
    /// then MissionObjects rebuilt from the chosen aircraft and vehicles. The objects are only
    /// created at the next PrepareBeforeMission.
    /// </summary>
    public void CustomizeFreeFlightMission(MenuFreeFlight.TimeOfDayItem preset, ArrayR<MenuFreeFlight.AircraftItem> usedAircraft, MenuFreeFlight.VehicleItem[] vehicles) {
        TimeOfDayPreset = preset.TimeOfDayUniqueId;
        var weatherMng  = Useful.UseTimeWeatherMng;
        var wPresetSrc  = weatherMng.GetWeatherPreset(preset.WeatherUniqueId);
        var wPreset     = weatherMng.GetWeatherPreset(manager.FreeFlightWeatherPresetId);

        float windStrength = 0;
        float windDirection = 0;
        float lightning     = 0;
        foreach (var ffparam in preset.Params) {
            if (ffparam.PType == FFParamType.PresetSeason) {
                string strValue = ffparam.PValue;
                // The characters from index 6 on are parsed as the season's enum number.
                int    value    = Useful.TryParseInt(strValue.Substring(6));
                Season = (TimeWeatherManager.Season)value;
            }
            if (ffparam.PType == FFParamType.PresetWindStrength) {
                windStrength   = Useful.TryParseFloat(ffparam.PValue);
            }
            else if (ffparam.PType == FFParamType.PresetWindDirection) {
                windDirection  = Useful.TryParseFloat(ffparam.PValue);
            }
            else if (ffparam.PType == FFParamType.PresetLightningFrequency) {
                lightning      = Useful.TryParseFloat(ffparam.PValue);
            }
        }
        wPreset.FogDensity = wPresetSrc.FogDensity;
        wPreset.Lightning  = lightning;
        // The wind direction rotates forward in the plane, and the strength scales it linearly:
        // strength 0 gives magnitude 1, 0.5 gives 5.5, and 1 gives 10.
        wPreset.WindForce  = Useful.RotateVectorInPlane(Vector3.forward, windDirection) * 
                             (1f + (windStrength*9f));
        WeatherPreset      = wPreset.UniqueId;

        // The first kept object is reused for the first aircraft. New ids and controllable ranks
        // start at 2, after the two kept elements.
        var firstObj       = MissionObjects[0];
        // The base mission keeps its first 2 mission elements.
        const int elemCount = 2;
        if (MissionObjects.Count > elemCount) {
            MissionObjects.RemoveRange(elemCount, MissionObjects.Count - elemCount);
        }
        int     ctrlUniqueId = elemCount;
        int     uniqueId   = elemCount;
        var     off      = -Useful.UseWorldContainer.Origin;
        Vector3 position = Vector3.zero;
        Vector3 euler    = Vector3.zero;

        for (int i = 0; i < usedAircraft.Count; i++) {
            var vehicle     = usedAircraft[i];
            string assetName= vehicle.ReliablePrefabName;
            var vehiclePrep = manager.FindVehiclePrep(assetName);
            bool first      = i == 0;
            List<MsParam> msParams;
            // The first aircraft takes over object 0 and keeps only its first parameter, so its
            // UserControlled rank stays as authored.
            if (first) {
                firstObj.PrefabIdx   = manager.FindPrefabIdx(assetName);
                firstObj.Description = assetName;
                msParams = firstObj.Params;
                msParams.RemoveRange(1, msParams.Count-1);
            }
            else {
                // Later aircraft get the next id and the next controllable rank. Packages only
                // advance uniqueId, so the two counters can diverge.
                firstObj = new MsObj(uniqueId, assetName, manager.FindPrefabIdx(assetName));
                msParams = firstObj.Params;
                msParams.Add(new MsParam(MsTypeParam.UserControlled, ctrlUniqueId.ToString()));
                MissionObjects.Add(firstObj);
                uniqueId++;
                ctrlUniqueId++;
            }
            var firstParam = vehicle.Params[0];
            MsObj.ParseLocation(firstParam.PValue, out position, out euler);
            Vector3 aircraftPos = position + off;

            // The first vehicle parameter is its location. In-flight starts get speed parameters
            // and 0.4 fuel. Ground starts are raised by the pivot height and get fuel and engine
            // settings by location type.
            if (firstParam.PType == FFParamType.LocationInFlight) {
                msParams.Add(new MsParam(MsTypeParam.SetInFlight, vehiclePrep.SetInMotionParams));
                msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.4"));
            }
            else {
                aircraftPos += Vector3.up*vehiclePrep.PivotAboveGnd;

                if (firstParam.PType == FFParamType.LocationEngOFF) {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.1"));
                    msParams.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                    // Door 0 is always opened, plus a second door when the vehicle data names one,
                    // giving for example "0; 3".
                    string strVal = vehiclePrep.OtherDoorOpenInitially > 0 ? "0; " + vehiclePrep.OtherDoorOpenInitially : "0";
                    msParams.Add(new MsParam(MsTypeParam.DoorsInitialStates, strVal));
                }
                else if (firstParam.PType == FFParamType.LocationEngON) {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.25"));
                    msParams.Add(new MsParam(MsTypeParam.VTOLInitialState, "1"));
                }
                else {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.1"));
                    if (firstParam.PType == FFParamType.LocationAirport) {
                        // By default AI aircraft come with state Starting.
                        msParams.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                    }
                }
            }
            firstObj.EncodeLocation(aircraftPos, euler);

            // Index 0 was the location, so items start at 1. Deleted items, those with no value,
            // are skipped.
            for (int j = 1; j < vehicle.Params.Length; j++) {
                var param = vehicle.Params[j];
                if (!param.HasValue) // Deleted
                    continue;
                if (param.PType == FFParamType.ItemPlanePackages) {
                    AddTransportedPackages(firstObj.UniqueId, manager.FindPrefabIdx(param.PValue), ref uniqueId);
                }
                else if (param.PType == FFParamType.ItemLivery) {
                    string nameLivery = param.PValue;
                    // A livery name is stored as its index in the vehicle's livery list. Unknown
                    // names add nothing.
                    int valueLivery = Array.FindIndex(vehiclePrep.Liveries, (string livery) => {
                        return livery == nameLivery;
                    });
                    if (valueLivery >= 0) {
                        msParams.Add(new MsParam(MsTypeParam.Livery, valueLivery.ToString()));
                    }
                }
                else if (param.PType == FFParamType.ItemColor) {
                    msParams.Add(new MsParam(MsTypeParam.CustomColor, param.PValue));
                }
                else if (param.PType == FFParamType.ItemRefuelProbe  || 
                         param.PType == FFParamType.ItemRefuelE42    ||
                         param.PType == FFParamType.ItemRefuelXV40)
                {
                    msParams.Add(new MsParam(MsTypeParam.RefuelableInFlight, "1"));
                }
            }
        }
        // Only used vehicles are added, each as a controllable ranked after the aircraft.
        foreach (var vehicle in vehicles) {
            if (!vehicle.IsUsed)
                continue;
            string assetName = vehicle.ReliablePrefabName;
            firstObj = new MsObj(uniqueId, assetName, manager.FindPrefabIdx(assetName));
            firstObj.Params.Add(new MsParam(MsTypeParam.UserControlled, ctrlUniqueId.ToString()));
            MissionObjects.Add(firstObj);
            uniqueId++;
            ctrlUniqueId++;
            var vehParams  = vehicle.Params;
            var firstParam = vehParams[0];
            if (firstParam.PType == FFParamType.LocationAirport) {
                MsObj.ParseLocation(firstParam.PValue, out position, out euler);
                firstObj.EncodeLocation(position + off, euler);
            }
            else if (firstParam.PType == FFParamType.LocationTransported) {
                // For this one unlock id, the position is parsed and the vehicle is placed at
                // carrier id 0 with no offsets. Other transported vehicles pass the location text
                // as offset values after "0 ".
                if (vehicle.UnlockId == "Truck8x8") {
                    MsObj.ParseLocation(firstParam.PValue, out position, out euler);
                    firstObj.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0"));
                }
                else {
                    firstObj.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0 " + firstParam.PValue));
                }

            }
            // Vehicles whose unlock id contains "Fuel" keep their prefab's fuel level; all others
            // start half full.
            if (!vehicle.UnlockId.Contains("Fuel")) {
                firstObj.Params.Add(new MsParam(MsTypeParam.FuelQuantity, "0.5"));
            }
            for (int j = 1; j < vehParams.Length; j++) {
                var param = vehParams[j];
                if (!param.HasValue) // Deleted
                    continue;
                if (param.PType == FFParamType.ItemTruckPackages) {
                    AddTransportedPackages(firstObj.UniqueId, manager.FindPrefabIdx(param.PValue), ref uniqueId);
                }
                else if (param.PType == FFParamType.Item4x4Parachute ||
                         param.PType == FFParamType.ItemAPCParachute) 
                {
                    firstObj.Params.Add(new MsParam(MsTypeParam.EnableParachute, string.Empty));
                }
                else if (param.PType == FFParamType.ItemPlatformTrailer) {
                    var prefabIdx   = manager.FindPrefabIdx(param.PValue);
                    var platformObj = new MsObj(uniqueId++, manager.Prefabs[prefabIdx].Name, prefabIdx);
                    platformObj.Params.Add(new MsParam(MsTypeParam.NotUnderTempObj, string.Empty));
                    // The trailer is rear to the truck.
                    Vector3 rearVector = Useful.RotateVectorInPlane(Vector3.forward, euler.y);
                    // The trailer is placed 20 units back along the parsed heading, using the last
                    // parsed position and orientation.
                    platformObj.EncodeLocation(position - rearVector*20 + off, euler);
                    MissionObjects.Add(platformObj);
                }
                else if (param.PType <= FFParamType.ItemArmoringEnd)
                {
                    // Every item type at or below ItemArmoringEnd that is not handled above turns
                    // into an EnableChildItem with the item's value as the child name.
                    firstObj.Params.Add(new MsParam(MsTypeParam.EnableChildItem, param.PValue));
                }
            }
        }
    }

    /// <summary>
    /// Adds ten package objects transported by the given vehicle, each with its own id from
    /// nextUniqueId. A negative prefab index adds nothing.
    /// </summary>
    void AddTransportedPackages(int cargoVehicleObjUniqueId, int packagePrefabIdx, ref int nextUniqueId) {
        if (packagePrefabIdx >= 0) {
            string assetName = manager.Prefabs[packagePrefabIdx].Name;
            const int numPackages  = 10;
            float lateralDisplacement = 0.75f;
            float verticalDisplacementUnit = 1f;
            // The start is 0.5 + 2 * (8 / 4) = 4.5. Each package is then one unit lower, so the
            // ten values run from 4.5 down to -4.5.
            float verticalDisplacement     = (verticalDisplacementUnit/2f) +
                                             (2f*verticalDisplacementUnit*
                                              ((numPackages-2)/4f));
            // The second and third SetInTransport values land in the Z and X compensation slots
            // read by TrySetRelativePosition and PrepMissionObject. The X value alternates between
            // 0.75 and -0.75.
            for (int i = 0; i < numPackages; i++) {
                var package = new MsObj(nextUniqueId++, assetName, packagePrefabIdx);
                package.Params.Add(new MsParam(MsTypeParam.SetInTransport, 
                                               string.Format("{0}; {1}; {2}", cargoVehicleObjUniqueId, 
                                                             verticalDisplacement, lateralDisplacement)
                                    ));
                MissionObjects.Add(package);
                verticalDisplacement -= verticalDisplacementUnit;
                lateralDisplacement   = -lateralDisplacement;
            }
        }
    }

    //
    // .
    // Game Loop
    //.......................................................

    void Update() {
        // Checkpoint progress is evaluated before the manager updates the mission status in the
        // same frame.
        UpdateCheckpoints();
        manager.UpdateMissionStatus();
    }

    void UpdateCheckpoints() {
        if (crtControllable == null || crtCheckpoints == null) 
            return;
        // A pending rebuild waits until the game panel is active. Until then, no checkpoint is
        // checked.
        if (prepCheckpointsOnFirstUpdate) {
            if (Useful.UseGamePanel.ActiveSelf) {
                PrepCheckpoints();
            } else {
                return;
            }
        }
        // Only the first checkpoint found collected is handled this frame. The loop breaks because
        // advancing changes crtCheckpoints while it is being enumerated.
        foreach (var checkpoint in crtCheckpoints) {
            var status = checkpoint.CheckCollected(physControllables, layerMaskControllable);
            if (status != Checkpoint.Collected.TBD) {
               if (checkpoint.TypeCheckpoint != Checkpoint.CheckType.Flag) {
                    GoToNextCheckpoint(checkpoint);
                }
                else {
                    GoToNextFlagCheckpoint(checkpoint);
                }
                NotifyCheckpointListeners(checkpoint);
                break;
            }
        }
    }

    /// <summary>
    /// Resets the old current checkpoints, makes every checkpoint whose Previous is prevCheckpoint
    /// current, and reveals checkpoints one step further. Passing null starts from the route heads.
    /// </summary>
    void GoToNextCheckpoint(Checkpoint prevCheckpoint) {
        foreach (var cp in crtCheckpoints) {
            cp.SetNextState(false);
        }
        crtCheckpoints.Clear(true, true);
        foreach (var checkpoint in checkpoints) {
            if (checkpoint.Previous == prevCheckpoint) {
                crtCheckpoints.Add(checkpoint);
                checkpoint.SetNextState(false);
                checkpoint.ChangeVisibility(true);
            }
            else if (crtCheckpoints.FindByValue(checkpoint.Previous) >= 0){
                // A checkpoint is only revealed as one step ahead if its predecessor was added
                // earlier in this same loop, so list order decides which ones show.
                checkpoint.ChangeVisibility(true);
            }
        }
        manager.OnCheckpoint(prevCheckpoint, crtCheckpoints, true, !prepCheckpointsOnFirstUpdate);
    }

    /// <summary>
    /// Flags are collected independently. Only the collected flag leaves the current set, and the
    /// others stay active.
    /// </summary>
    void GoToNextFlagCheckpoint(Checkpoint checkpoint) {
        checkpoint.SetNextState(false);
        crtCheckpoints.RemByValue(checkpoint, ArrayR<Checkpoint>.Occurence.FirstOnly);
        manager.OnCheckpoint(checkpoint, crtCheckpoints, false, true);
    }

    // Only approximately intersects the current checkpoints.
    // Returns the last checkpoint found along the direction within minDist.
    public Checkpoint DirectionOverCheckpoint(Vector3 origin, Vector3 vectorNormal, ref float minDist) {
        // minDist is passed by reference into each test, so each hit can tighten it for the next.
        // The last checkpoint that passes wins.
        if (crtCheckpoints == null)
            return null;
        Checkpoint result = null;
        foreach (var checkpoint in crtCheckpoints) {
            if (checkpoint.DirectionIntersectApprox(origin, vectorNormal, ref minDist)) {
                result = checkpoint;
            }
        }
        return result;
    }

    //
    // .
    // Spawning
    //.......................................................
    //
    public MsObj SpawnMissionObject(string prefabName, Vector3 pos, Vector3 dir, float speedMS) {
        // Returns null for an unknown prefab name. Otherwise the new object is added to
        // MissionObjects and instantiated at once.
        int prefabIdx = manager.FindPrefabIdx(prefabName);
        if (prefabIdx < 0)
            return null;

        var off = -Useful.UseWorldContainer.Origin;
        // Marked as spawned so that DestroyMissionObject and CleanupAfterMission remove it from
        // the list.
        var mo  = new MsObj(MsObj.NextUniqueId, prefabName, prefabIdx, true);
        var ps  = mo.Params;
        // Converts m/s to km/h with two decimals: 50 m/s is stored as "180.00". The empty
        // RoutePoints entry starts the AI with no points.
        ps.Add(new MsParam(MsTypeParam.SetInFlight, (speedMS*3.6f).ToString("F2")));
        ps.Add(new MsParam(MsTypeParam.RoutePoints, string.Empty));
        // Only the heading from dir is kept. Pitch and roll are encoded as 0.
        mo.EncodeLocation(pos + off, new Vector3(0, Useful.GetVectorHeading(dir), 0));
        MissionObjects.Add(mo);
        PrepMissionObject(mo);
        return mo;
    }

    public void DestroyMissionObject(int uniqueId) {
        var mo = GetMissionObject(uniqueId);
        if (mo != null) {
            if (mo.GameObjReference != null) {
                Destroy(mo.GameObjReference);
                mo.GameObjReference = null;
            }
            // Destroy is deferred to the end of the frame, but the reference is cleared now.
            // Authored objects stay in the list without an instance.
            if (mo.IsSpawned)
                MissionObjects.Remove(mo);
        }
    }

    /// <summary>
    /// Receives damage events from user-controlled objects wired in PrepMissionObject. Only full
    /// destruction or fatal partial damage while the mission is still running ends the mission as
    /// failed.
    /// </summary>
    public void OnApplyDamageEffect(Damageable.DamageData dmgData) {
        if (manager.MissionOver != MissionsManager.MissionContinues)
            return;
        if (dmgData.DamageType == Damageable.DamageType.Full || 
            dmgData.DamageType == Damageable.DamageType.PartialButDead) 
        {
            var damageable = dmgData.Dmgable;
            // In free flight, only the destruction of the current controllable counts. Other
            // controllables can be lost without ending the flight.
            if (TypeOfMission == TypeGameplay.FreeFlight) {
                if (damageable == null || damageable.gameObject != crtControllable.gameObject)
                    return;
            }
            PhysSystem physType = null;
            if (damageable != null) {
                if (damageable.gameObject == crtControllable.gameObject) {
                    physType = crtControllable.PhysSystem;
                }
                else {
                    physType = damageable.GetComponent<PhysSystem>();
                }
            }
            // The cause text tells aircraft from other vehicles by the physics system type. An
            // unknown or missing system counts as a vehicle.
            bool  isAircraft = (physType != null && physType.TypeSystem == PhysTypeSystem.Aircraft);
            string cause = isAircraft ? "CAUSE: Aircraft destroyed" : "CAUSE: Vehicle destroyed";
            if (TypeOfMission == TypeGameplay.FreeFlight) {
                cause += " while being in it";
            }
            manager.OnMissionOver(false, cause, false);
            if (damageable != null && damageable.WreckPartCamTrack != null) {
                var crtCamGategory = cams.CrtCamGategory;
                // Unless a cinematic camera is active, the view switches to a floating forward
                // camera and tracks the wreck. For aircraft it also runs the distance and height
                // reduction coroutine.
                bool trackWreck = crtCamGategory != CamPivot.Category.Cinematic;
                if (crtCamGategory != CamPivot.Category.Floating &&
                    crtCamGategory != CamPivot.Category.Cinematic) {
                    cams.SelectCamPivot(CamPivot.Flavour.Forward_Floating, true, CamPivot.Grouping.Any);
                }
                if (trackWreck) {
                    cams.SetTrackOther(damageable.WreckPartCamTrack, 0f, true);
                    if (isAircraft) {
                        StartCoroutine(cams.SetReducedDistHeightFactor(0.01f, 0.9f, 2));
                    }
                }
            }
        }
    }

    /// <summary>
    /// A typed parameter stored as text. The parse helpers use Useful's separators and tolerant
    /// parsers, so several values can share one string.
    /// </summary>
    [Serializable] 
    public struct MsParam
    {
        public MsTypeParam TypeParam;
        public string      Value;

        public MsParam(MsTypeParam type, string val)
         { TypeParam = type; Value = val; }

        public float ParseFloatValue() {
            return Useful.TryParseFloat(Value);
        }

        public int ParseIntValue() {
            return Useful.TryParseInt(Value);
        }

        /// <summary>
        /// Passing strValue parses that text instead of Value. Tokens the tolerant parser rejects
        /// still take a slot, so indices stay aligned.
        /// </summary>
        public float[] ParseMultipleFloatValues(string strValue = null) {
            string[] strSplit = SplitValues(strValue);
            float[]  floatArray = new float[strSplit.Length];
            for (int i = 0; i < strSplit.Length; i++) {
                floatArray[i] = Useful.TryParseFloat(strSplit[i]);
            }
            return floatArray;
        }

        public int[] ParseMultipleIntValues(string strValue = null) {
            string[] strSplit = SplitValues(strValue);
            int[]    intArray = new int[strSplit.Length];
            for (int i = 0; i < strSplit.Length; i++) {
                intArray[i] = Useful.TryParseInt(strSplit[i]);
            }
            return intArray;
        }

        /// <summary>
        /// Empty tokens are dropped, so repeated separators do not create zero entries.
        /// </summary>
        public string[] SplitValues(string strValue = null) {
            if (strValue == null) {
                strValue = Value;
            }
            return strValue.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Splits Value at '\n'. Each piece before a newline leaves out both the newline and the
        /// one character before it, so "a\r\nb" gives "a" and "b". The last piece runs to the end,
        /// and an empty Value gives one empty string.
        /// </summary>
        public List<string> SplitMultilineValues() {
            List<string> list = new List<string>();
            int indexChar     = 0;
            for(;;) {
                int nextIndexChar = Value.IndexOf('\n', indexChar);
                if (nextIndexChar >= 0) {
                    if (nextIndexChar > indexChar) {
                        list.Add(Value.Substring(indexChar, nextIndexChar - indexChar - 1));
                    }
                    indexChar = nextIndexChar + 1;
                }
                else {
                    list.Add(Value.Substring(indexChar, Value.Length - indexChar));
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Equality uses the default struct Equals, comparing both the type and the value text.
        /// </summary>
        public static bool operator ==(MsParam mp1, MsParam mp2) {
            return mp1.Equals(mp2);
        }

        public static bool operator !=(MsParam mp1, MsParam mp2) {
            return !mp1.Equals(mp2);
        }
    }

    /// <summary>
    /// A serialized mission object: prefab index, text location and typed parameters. At run time
    /// GameObjReference points at its instance.
    /// </summary>
    [Serializable]
    public class MsObj
    {
        public int                    UniqueId;
        public string                 Description;
        public int                    PrefabIdx;
        public string                 LocationString;  // serialized Vector3 position, followed by a '|', followed by serialized Vector3 eulers. Vector elements are delimited by ';'.
        public List<MsParam> Params;

        [HideInInspector] public GameObject   GameObjReference;

        /// <summary>
        /// Static, so it is shared by every mission. PrepareBeforeMission resets it to 0 and each
        /// prepared object raises it.
        /// </summary>
        public static int NextUniqueId;

        public MsObj(){
            PrefabIdx = -1;
            Params = new List<MsParam>();
        }

        public MsObj(int uniqueId, string description){
            UniqueId    = uniqueId;
            Description = description;
            PrefabIdx   = -1;
            Params = new List<MsParam>();
        }

        /// <summary>
        /// Copies the parameters into a new list. MsParam is a struct, so later edits to either
        /// list do not affect the other.
        /// </summary>
        public MsObj(int uniqueId, MsObj src) {
            UniqueId    = uniqueId;
            Description = src.Description;
            PrefabIdx   = src.PrefabIdx;
            Params      = new List<MsParam>();
            foreach (var param in src.Params) {
                Params.Add(param);
            }
        }

        /// <summary>
        /// isSpawned is only set through this constructor. It marks objects that exist only for one
        /// run.
        /// </summary>
        public MsObj(int uniqueId, string description, int prefabIdx, bool isSpawned = false){
            IsSpawned   = isSpawned;
            UniqueId    = uniqueId;
            Description = description;
            PrefabIdx   = prefabIdx;
            Params      = new List<MsParam>();
        }

        public bool IsSpawned
        {get; private set;}

        /// <summary>
        /// Raises the counter to one past this id and never lowers it. Ids 0, 5 and 3 in that order
        /// leave it at 6.
        /// </summary>
        public static void IncrementNextUniqueId(MsObj mo) {
            NextUniqueId = Mathf.Max(NextUniqueId, mo.UniqueId + 1);
        }

        public void EncodeLocation(Vector3 position, Vector3 eulers) {
            EncodeLocation(out LocationString, position, eulers);
        }

        /// <summary>
        /// Writes two decimals per component, positions before " | " and angles after, for example
        /// "1.00; 2.50; 0.00 | 0.00; 90.00; 0.00".
        /// </summary>
        public static void EncodeLocation(out string locationString, Vector3 position, Vector3 eulers) {
            locationString = string.Format("{0:F2}; {1:F2}; {2:F2} | {3:F2}; {4:F2}; {5:F2}",
                                position.x, position.y, position.z,
                                eulers.x, eulers.y, eulers.z);
        }

        public bool ParseLocation(out Vector3 position, out Vector3 eulers) {
            return ParseLocation(LocationString, out position, out eulers);
        }

        /// <summary>
        /// Empty or null text returns false with zero vectors. Otherwise the text needs six tokens
        /// after splitting on Useful.SeparatorChars, or the indexing below throws.
        /// </summary>
        public static bool ParseLocation(string locationString, out Vector3 position, out Vector3 eulers) {
            if (string.IsNullOrEmpty(locationString)) {
                position = eulers = Vector3.zero;
                return false;
            }
            var  split = locationString.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            
            position.x = Useful.TryParseFloat(split[0]);
            position.y = Useful.TryParseFloat(split[1]);
            position.z = Useful.TryParseFloat(split[2]);

            eulers.x = Useful.TryParseFloat(split[3]);
            eulers.y = Useful.TryParseFloat(split[4]);
            eulers.z = Useful.TryParseFloat(split[5]);
            return true;
        }

        public int FindParam(MsTypeParam typeParam) {
            return Params.FindIndex((mp) => {
                return mp.TypeParam == typeParam;
            });
        }

        /// <summary>
        /// Returns the indices of every parameter of the given type, or null rather than an empty
        /// array when there are none.
        /// </summary>
        public ArrayR<int> FindParams(MsTypeParam typeParam) {
            ArrayR<int> params01 = null;
            for (int i = 0; i < Params.Count; i++) {
                if (Params[i].TypeParam == typeParam) {
                    if (params01 == null)
                        params01 = new ArrayR<int>(0);
                    params01.Add(i);
                }
            }
            return params01;
        }

    }

    /// <summary>
    /// A reward with a condition mask, a condition parameter string and a reward string. The first
    /// reward token is a wing count, and any later tokens are unlock or mission ids.
    /// </summary>
    [Serializable]
    public sealed class Reward
    {
        /// <summary>
        /// CheckRewardsWon and GetConditionsString test these bits in ascending order, and
        /// GetConditionsString reads one condition parameter for Complete_In and for each special
        /// bit.
        /// </summary>
        [Flags]
        public enum TypeCondition {
            // Bits 0 through 5 inclusive are reserved for these tests.
            Complete_Mission     =  1 << 0,
            Complete_In          =  1 << 1,
            Reach_All_Checkpoints=  1 << 2,
            No_Infractions       =  1 << 3,
            Only_Minor_Infractions= 1 << 4,
            No_Severe_Infractions= 1 << 5,

            // Bits 6 and above are ignored by the generic code and are used
            // explicitly by the Mission class.

            Special1=1 << 6,
            Special2=1 << 7,
        }

        public string Description;

        [EnumFlags]
        public TypeCondition Conditions;

        // String format is: <num>; Optional. Not available for Special1 and Special2.
        //   For Special1 and Special2: <Mission defined format>.
        public string CondParams;

        // String format is: <num>[; <Unlock ID>]; Multiple Unlock IDs supported.
        //   For Special1 and Special2: <Mission defined format>.
        public string RewardParams;

        /// <summary>
        /// 0 means not won, 1 means won but unclaimed, and 2 means claimed. IsWon is true for both
        /// 1 and 2.
        /// </summary>
        int wonFlag;

        public bool IsWon {
            get { return wonFlag > 0; }
            set { wonFlag = value ? 1 : 0; }
        }

        /// <summary>
        /// Setting it to false gives 1, not 0, so the reward stays won but unclaimed.
        /// </summary>
        public bool IsClaimed {
            get { return wonFlag == 2; }
            set { wonFlag = value ? 2 : 1; }
        }

        /// <summary>
        /// Picks the reward string or the condition string. Empty tokens are dropped, so
        /// "5;;UNLOCK_A" gives two tokens.
        /// </summary>
        public string[] SplitParamsStrings(bool parseReward) {
            string    paramString = parseReward ? RewardParams : CondParams;
            string [] strSplit = paramString.Split(Useful.SeparatorChars, 
                                                   StringSplitOptions.RemoveEmptyEntries);
            return strSplit;
        }

        /// <summary>
        /// An index past the end gives int.MinValue, which callers such as CheckRewardsWon treat as
        /// missing. A pre-split array avoids splitting again.
        /// </summary>
        public int ParseIntParam(bool parseReward, int idx, string [] strSplit = null) {
            if (strSplit == null) {
                strSplit = SplitParamsStrings(parseReward);
            }
            return idx < strSplit.Length ? Useful.TryParseInt(strSplit[idx]) : int.MinValue;
        }

        public float ParseFloatParam(bool parseReward, int idx, string [] strSplit = null) {
            if (strSplit == null) {
                strSplit = SplitParamsStrings(parseReward);
            }
            return idx < strSplit.Length ? Useful.TryParseFloat(strSplit[idx]) : float.MinValue;
        }

        public string ParseStringParam(bool parseReward, int idx, string [] strSplit = null) {
            if (strSplit == null) {
                strSplit = SplitParamsStrings(parseReward);
            }
            return idx < strSplit.Length ? strSplit[idx] : string.Empty;
        }

        //
        // Rewards-only utility methods
        //

        public int GetNumWings(string[] strSplit = null) {
            return ParseIntParam(true, 0, strSplit);
        }

        /// <summary>
        /// Replaces token 0 with the new wing count and keeps the following ids joined by "; ".
        /// </summary>
        public void EditorSetNumWings(int numWings) {
            var strSplit = SplitParamsStrings(true);
            string rewardParams = numWings.ToString();
            for (int i = 1; i < strSplit.Length; i++) {
                rewardParams += "; " + strSplit[i];
            }
            RewardParams = rewardParams;
        }

        /// <summary>
        /// Shows a positive wing count, or else the first id. Text changes from "+N" or "UNLOCK id"
        /// to "DONE" or "id UNLOCKED" once won.
        /// </summary>
        public string GetRewardText() {
            string[] strSplit  = SplitParamsStrings(true);
            int      numWings  = GetNumWings(strSplit);
            if (!IsWon) {
                if (numWings > 0) {
                    return string.Format("+{0}", numWings);
                }
                else if (strSplit.Length > 1) {
                    return string.Format("UNLOCK {0}", strSplit[1]);
                }
            }
            else {
                if (numWings > 0) {
                    return "DONE";
                }
                else if (strSplit.Length > 1) {
                    return string.Format("{0} UNLOCKED", strSplit[1]);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Without onSkip, it pays only when the reward is won and unclaimed, then marks it
        /// claimed. With onSkip, it grants no wings and leaves the flag alone. The returned ids are
        /// the tokens after the wing count.
        /// </summary>
        public string[] ClaimRewardAndUnlocks(out int numWings, bool onSkip = false) {
            if (!onSkip) {
                if (wonFlag != 1) {
                    numWings = 0;
                    return null;
                }
                wonFlag = 2;
            }
            var  strSplit = SplitParamsStrings(true);
            numWings = onSkip ? 0 : GetNumWings(strSplit);

            // A reward string with only a wing count returns an empty array, not null. Null only
            // means nothing was claimed.
            int numUnlocks = strSplit.Length - 1;
            if (numUnlocks > 0) {
                var unlocks = new string[numUnlocks];
                Array.Copy(strSplit, 1, unlocks, 0, numUnlocks);
                return unlocks;
            }
            else {
                return new string[0];
            }
        }

        /// <summary>
        /// Token 0 is the wing count and is never compared as an id.
        /// </summary>
        public bool HasUnlock(string unlockId) {
            var strSplit = SplitParamsStrings(true);
            for (int i = 1; i < strSplit.Length; i++) {
                if (strSplit[i] == unlockId) {
                    return true;
                }
            }
            return false;
        }

        //
        // Display methods.
        //

        public string GetConditionsString() {
            // Builds one line per set condition, from bit 0 up to Special2.
            string condString = string.Empty;
            int conditions = (int)Conditions;
            int idxCondParam = 0;
            // The loop walks single bits 1, 2, 4 and so on up to 128, and each set bit that yields
            // text adds one line.
            for (int check = 0x1; check <= (int)TypeCondition.Special2; check <<= 1) {
                if ((conditions & check) != 0) {
                    string thisCond = null;
                    var typeCond = (TypeCondition)check;
                    // Generic conditions show their enum name. Special bits show their condition
                    // parameter text, and an empty one is left out.
                    if ((int)typeCond < (int)(TypeCondition.Special1)) { 
                        thisCond = typeCond.ToString();
                        if (typeCond == TypeCondition.Complete_In) {
                            float time = ParseFloatParam(false, idxCondParam++);
                            if (time > 0) {
                                thisCond = string.Format("{0} {1} or Less", thisCond, Useful.TimeString(time));
                            }
                        }
                    }
                    else {
                        thisCond = ParseStringParam(false, idxCondParam++);
                    }
                    if (!string.IsNullOrEmpty(thisCond)) {
                        if (condString == string.Empty) {
                            condString = thisCond;
                        }
                        else  {
                            condString = condString + "\n" + thisCond;
                        }
                    }
                }
            }
            // Underscores in enum names become spaces, so "Reach_All_Checkpoints" reads "Reach All
            // Checkpoints".
            return condString.Replace('_', ' ');
        }
    }

    /// <summary>
    /// Byte-backed. Gaps in the numbering group related parameters. PrepMissionObject dispatches on
    /// these values, and CustomizeFreeFlightMission writes them.
    /// </summary>
    [Serializable]
    public enum MsTypeParam : byte
    {
        None=0,

        // For both flights and vehicles.
        UserControlled=1,

        // For both flights and vehicles.
        SetInFlight=2,

        // For both flights and vehicles.
        RoutePoints=3,

        FuelQuantity=45,
        RefuelableInFlight=48,
        EnginesInitialRPM=50,
        DoorsInitialStates=60,
        VTOLInitialState=70,
        Livery=80,
        CustomColor=84,

        AIParams=130,
        NotUnderTempObj=148,
        SetOcclusion=149,
        EnableChildItem=150,

        EnableParachute=154,

        ModMissionData=160,

        SetAsChild = 180,
        SetInTransport=181,

        CreateIfUnlocked=190,
        TestGunTarget=200,

        ExistingCheckpoint=220
    }

    [Serializable]
    public struct PlanSteps {
        public string Text;
    }
}
