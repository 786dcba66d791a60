using UnityEngine;
using System;

// Manages a "normal checkpoint"
public class CheckpointNormal : Checkpoint {
    #region Constants
    /*  RENDER CONSTANTS */
    // Sector indent (from collider size)
    protected const float Indent = 0.2f;

    /* RENDER ANIMATION */
    protected const float AnimRotateTimeInv = 1.25f;
    protected const float AnimRotateSpeed = 225f;

    /* COLLIDED ANIMATION (Reset state) */
    /* # Inverse value of seconds since reset happens until the sectors are
         * in their animation-end position.    (e.g. value 2 --> ~0.5 seconds) */
    protected const float AnimDissociateTimeInv = 0.5f;
    // # Speed to animate when dissociating sectors.
    protected const float AnimDissociateSpeed = 150f;
    // Additional speed based on most recent aircraft speed when checkpoints are re-created.
    protected const float AnimDissociateSpeedAux = 800f;
    // The maximum additional speed based on most recent aircraft speed when checkpoints are re-created.
    protected const float AnimDissociateSpeedAuxMax = 2000f;

    // Size for scale 1 checkpoints
    public const float SizeForScaleOne = 12;    // Width the the sector at scale 1 is 12
    /// <summary>
    /// This is half the height of a scale 1 normal checkpoint, for use when it sits on a ground
    /// runway.
    /// </summary>
    public const float HalfHeightScaleOne = 4f;  // Half height (* (scale?)) of the next checkpoint IF it's on a ground runway.
    #endregion Constants

    #region Inspector Properties
    // SECTORS
    [Space(5)]
    public Transform[] Pieces;
    #endregion Inspector Properties

    #region Live data
    // Render animation
    protected float anim; // effect time
    protected Vector3 speedEffect;
    #endregion Live data

    #region Properties
    // Public readonly Get-only (easier access, still won't be marked as "incorrectly serialized field" on AssetDatabase processes)
    public override float Scale {
        get {
            return Pieces[0].localScale.x;  // They all have the same scale
        }
    }
    #endregion Properties

    #region MonoBehaviour
    protected override void Start() {
        base.Start();
        ResetPiecesPos();  // So it rotates correctly
    }

    // Calculate the main extent using the RENDERER
    protected override void CalculateExtents() {
        // Calcualte using the MESH filter
        Bounds pieceMesh = Pieces[0].GetComponent<MeshFilter>().sharedMesh.bounds;
        // X and Y are padded by Indent, while Z uses the mesh half depth. All three are scaled
        // afterwards. For example, a 10 m piece at scale 2 gives X = 20.4.
        extents = new Vector3(pieceMesh.size.x + Indent, pieceMesh.size.y + Indent, pieceMesh.extents.z);
        extents *= Scale;
        maxExtent = extents.magnitude;
        maxExtentSq = maxExtent * maxExtent;
    }

    // Clear highlight if not over anymore
    private void OnDestroy() {
        // Destroying the checkpoint clears any highlight, so the missions manager is not left
        // pointing at it.
        Useful.UseMissionsMng.SetCheckpointHighlight(this, false);
    }
    #endregion MonoBehaviour

    #region Main Methods 
    // Update
    protected override void Update() {
        if (CrtState == State.Active) {
            // Animate checkpoint
            if (anim < 1) {
                // Animate rotation (timescale safe)
                float delta = Time.deltaTime;
                float sum = anim + (AnimRotateTimeInv * delta);
                if (sum < 1) {
                    anim = sum;
                }
                else { // last frame
                    // The final rotation step uses only the remaining time, so the pieces finish
                    // at exactly 180 degrees. That is 1 / 1.25 s times 225 degrees per second.
                    delta = (1 - anim) / AnimRotateTimeInv;
                    anim = 1;   // ANIMATION FINISHED!
                    // The highlight is only switched on if the checkpoint is actually shown at the
                    // end of the opening animation.
                    if (IsVisibleNow) {     // Only toggle highlight if it's supposed to see
                        Useful.UseMissionsMng.SetCheckpointHighlight(this, true);   // Switch on
                    }
                }
                RotatePieces(AnimRotateSpeed * delta);
            }
        }
        else if (CrtState == State.Disabled && anim < 1) {    // RESTART (when "SetNextState(true)")
            // Animate dissociation (timescale safe)
            float delta = Time.deltaTime;
            float sum = anim + (AnimDissociateTimeInv * delta);
            if (sum < 1) {
                anim = sum;
            }
            else { // last frame
                delta = (1 - anim) / AnimDissociateTimeInv;
                anim = 1;   // ANIMATION FINISHED!
                CrtState = State.Inactive;
                ChangeVisibility(false);    // disable
            }

            // Auxiliary speed if aircraft is on the air
            Vector3 aux;
            if (speedEffect != Vector3.zero)
                aux = speedEffect + speedEffect.normalized * Mathf.Lerp(AnimDissociateSpeedAux, AnimDissociateSpeedAuxMax, anim);
            else
                aux = Vector3.zero;

            // Apply main and auxiliary speed
            DissociatePieces(AnimDissociateSpeed * delta, aux * delta);
        }
    }

    // Checkpoint Type: Checdpoint with Plane: Cross it
    public override bool IsUsableBy(PhysTypeSystem physSystemType) {
        return physSystemType == PhysTypeSystem.Aircraft || physSystemType == PhysTypeSystem.Vehicle;
    }

    // Used before changes to set more data such as speed
    public override void SetCollectedData(PhysSystem physSystem) {
        // At the moment save it relatively
        speedEffect = transform.InverseTransformVector(physSystem.Velocity);
    }

    // Method to reset the position and rotation of pieces
    public void ResetPiecesPos(bool activePos = false) {
        // Reset Position of Sectors
        int index = 0;
        // Index order is (-X,-Y), (-X,+Y), (+X,-Y), (+X,+Y). RotatePieces and DissociatePieces
        // rely on the same order.
        for (int sideX = -1; sideX <= 1; sideX += 2) {
            for (int sideZ = -1; sideZ <= 1; sideZ += 2) {
                Pieces[index].localPosition = Vector3.right * sideX * (extents.x * 0.5f) + Vector3.up * sideZ * (extents.y * 0.5f);
                // These angles make each piece face its own quadrant.
                Pieces[index].localEulerAngles = new Vector3((sideZ + 1) * 90, (sideX + 1) * 90, 0);     // Always perpendicular to diagonal path of sector
                ++index;
            }
        }

        // For remixes
        if (activePos) {
            // Adds the full 180-degree opening turn so the pieces sit in their open layout
            // immediately.
            RotatePieces(180);
        }
    }

    // Method to manually modify the rotation of pieces
    private void RotatePieces(float ang) {
        // Rotate around local axis ("left" when Aircraft)
        Vector3 vUp = transform.up;
        int aux = 0;
        for (int sideX=-1; sideX <= 1; sideX += 2) {
            for (int sideZ = -1; sideZ <= 1; sideZ += 2) {
                Transform Piece = Pieces[aux];
                // The position is captured before both rotations, so each piece turns in place and
                // does not orbit.
                Vector3 posPiece = Piece.position;      // CAREFUL! Skipping Position Update leads to a terrible opening flower effect instead of rotation around checkpoint!
                Piece.RotateAround(posPiece, vUp, ang * sideX);
                Piece.RotateAround(posPiece, Piece.right, ang * sideZ * sideX);
                ++aux;
            }
        }
    }

    // Method to dissociate sectors + flag (Multiple speeds)
    private void DissociatePieces(float dist, Vector3 vec) {
        // Move sectors
        int aux = 0;
        for (int sideX = -1; sideX <= 1; sideX += 2) {
            for (int sideZ = -1; sideZ <= 1; sideZ += 2) {
                Transform Piece = Pieces[aux];
                Vector3 posPiece = Piece.localPosition;
                // Each piece moves diagonally out of its quadrant, plus the shared local drift.
                posPiece += dist * (Vector3.up * sideZ + Vector3.right * sideX) + vec;
                Piece.localPosition = posPiece;
                ++aux;
            }
        }
    }

    // Reset state, or move to next step.
    public override void SetNextState(bool reset) {
        if (reset) {
            // Disable until proper time
            CrtState = State.Inactive;
            IsCollected = Collected.TBD;
            anim = 0;
            speedEffect = Vector3.zero;
            ResetPiecesPos();

            // Hide for now
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled) {
            // On FINISH the highlight is erased
            CrtState = (State)((int)CrtState + 1);
            // The highlight is switched off when the checkpoint reaches Disabled, its final stage.
            if (CrtState == State.Disabled) {
                Useful.UseMissionsMng.SetCheckpointHighlight(this, false);  // Switch off
            }
            anim = 0;   // prepare for next animation
        }
    }

    /// <summary>
    /// Set parts visible or invisible (including the minimap marker, if any).
    /// </summary>
    public override void ChangeVisibility(bool trySetVisible) {
        // Hide/Show objects
        if (transform.childCount > 4) {     // Look for minimap marker
            Transform found = transform.FindChild(MarkerObjName);
            if (found != null) {
                found.gameObject.SetActive(trySetVisible);
            }
        }

        // Objects
        trySetVisible &= Visible;  // Fail if it's forbidden
        foreach (Transform piece in Pieces) {
            piece.GetComponent<Renderer>().enabled = trySetVisible;
        }
        IsVisibleNow = trySetVisible;
    }
    #endregion Main Methods

    #region Additional methods
    // CREATE A NORMAL CHECKPOINT when reading from file with a certain Scale.
    public static CheckpointNormal Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint,
                                          Mission mission, float scale, MissionsManager manager = null) {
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
        GameObject prefabCheckpoint = manager.PrefabCheckpointNormal;
        GameObject cpObj = Instantiate(prefabCheckpoint, position, rotation);
        cpObj.name = "Cp" + CheckType.Normal + id.ToString("00");
        cpObj.transform.parent = mission.transform;

        // Prepare checkpoint
        CheckpointNormal nCheckpoint = cpObj.GetComponent<CheckpointNormal>();
        nCheckpoint.Id = id;
        nCheckpoint.TypeCheckpoint = CheckType.Normal;
        nCheckpoint.Previous = prevCheckpoint;
        nCheckpoint.SetScale(scale, isDesignTime);

        return nCheckpoint;
    }

    // Method to set scale of the checkpoint (optional to increase "designtime checkpoints"...)
    public virtual void SetScale(float scale, bool atRuntime = false) {
        // Change scale for all relevant objects
        foreach (Transform sector in Pieces) {
            sector.localScale = new Vector3(scale, scale, scale);
        }

        // When atRuntime is true, extents and piece positions keep the values from the previous
        // scale.
        if (!atRuntime) {
            // Calculate extents (maximum distance to checkpoint forces completition)
            CalculateExtents();

            // Reposition pieces on scale changes (since the extent is used)
            ResetPiecesPos(true);
        }
    }
    #endregion // Additional
}
