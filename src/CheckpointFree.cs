using UnityEngine;

// Manages a "free-flight checkpoint" (used before aircraft are meant to pass it)
public class CheckpointFree : CheckpointFlag {
    #region Live data
    // Minimum local height the checkpoint is kept at
    public float MinLocalSpaceY;
    #endregion Live data

    #region Properties
    public float MinWorldSpaceY {
        get {
            // Adding the parent's world height turns the local minimum into a world height. This
            // holds while the parent is neither rotated nor scaled.
            return MinLocalSpaceY + (transform.position.y - transform.localPosition.y);
        }
    }
    #endregion Properties
    #region Main Methods
    // Check if a PhysSystem has qualified for a certain state in this checkpoint.
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0) {
        // If already Collected, don't even move (nor while the game is paused)
        if (IsCollected == Collected.TBD && Time.deltaTime > 0) {
            for (int i = 0, size = physSystems.Length; i < size; i++) {
                // Looking for Aircraft for the Flag type checkpoint
                PhysSystem physSystem = physSystems[i];
                if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
                    Vector3 posAircraft = physSystem.Position;
                    // The vertical axis is dropped, so this is effectively a vertical cylinder
                    // test of any height.
                    Vector3 posDiff = Useful.GetPlanarVector(transform.position - posAircraft);
                    // The checkpoint radius counts twice here. For example, at scale 1 with a 10 m
                    // wingspan the radius is 3.5 + 3.5 + 5 = 12.
                    float radiusSys = maxExtent + maxExtent + physSystem.Dimensions.x * 0.5f;
                    
                    // Check sqr magnitude of position difference (ignoring vertical axis)
                    float sqrDist = posDiff.sqrMagnitude;
                    if (sqrDist <= radiusSys * radiusSys) { // Successfull!
                        IsCollected = Collected.Yes;    
                        SetCollectedData(physSystem);   // Set data
                    }
                    else {      // Passed it!
                        // Every system typed as Aircraft has to be an AircraftPhysics, or the cast
                        // gives null and the next line fails.
                        AircraftPhysics air = physSystem as AircraftPhysics;
                        Vector3 aircraftVelo = air.VeloNorm;
                        float planarVelo = Vector3.Dot(aircraftVelo, air.FlatForward);

                        // Slowly move checkpoint above path, at least MinLocalSpaceY above Aircraft when reset
                        float verticalVeloDest;
                        // Aircraft turning away or nearly vertical (0.01 or less) get no vertical
                        // prediction, which avoids dividing by tiny values.
                        if(planarVelo > 0.01f) {
                            // This divides planar distance by the forward share of the unit
                            // velocity. For example, 100 m at 0.5 gives 200, and multiplying by
                            // velocity y predicts the climb or descent on arrival.
                            float planarAircraftToCheckpoint = posDiff.magnitude / planarVelo;
                            verticalVeloDest = aircraftVelo.y * planarAircraftToCheckpoint;
                        }
                        else // Not going that way :/
                            verticalVeloDest = 0;
                        // Each check moves the checkpoint 10% of the way toward the predicted
                        // height. The target never goes below MinWorldSpaceY.
                        float newVerticalPos = Mathf.Lerp(transform.position.y, Mathf.Max(MinWorldSpaceY, posAircraft.y + verticalVeloDest), 0.1f);
                        Useful.ChangeTransformPos(transform, Useful.ElemName.Y, newVerticalPos);
                    }

                    break;  // 1 result is discrete...
                }
            }
        }
        return IsCollected;
    }
    // Set parts visible or invisible
    public override void ChangeVisibility(bool trySetVisible) {
        // Hiding always passes through, but showing is allowed only while the checkpoint is
        // Active.
        if (trySetVisible == false || CrtState == State.Active) {
            base.ChangeVisibility(trySetVisible);
        }
    }
    #endregion Main Methods

    #region Additional
    // CREATE A FREE CHECKPOINT when reading from file with a certain Scale.
    public static CheckpointFree Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint, Mission mission, float scale, MissionsManager manager = null) {
        // If no manager defined at startup, apply mission manager (used at design time)
        bool isDesignTime;
        if(manager == null) {
            manager = mission.MissionsMng;
            isDesignTime = true;
        }
        else {
            isDesignTime = false;
        }


        // Instantiate
        GameObject prefabCheckpoint = manager.PrefabCheckpointFree;
        GameObject cpObj = Instantiate(prefabCheckpoint, position, rotation);
        cpObj.name = "Cp" + CheckType.Free + id.ToString("00");
        cpObj.transform.parent = mission.transform;

        // Prepare checkpoint
        CheckpointFree nCheckpoint = cpObj.GetComponent<CheckpointFree>();
        nCheckpoint.Id = id;
        nCheckpoint.TypeCheckpoint = CheckType.Free;
        nCheckpoint.Previous = prevCheckpoint;
        nCheckpoint.SetScale(scale, isDesignTime);
        // The spawn height becomes the floor that later vertical tracking cannot go below.
        nCheckpoint.MinLocalSpaceY = cpObj.transform.localPosition.y;

        return nCheckpoint;
    }
    #endregion
}
