using UnityEngine;

// Manages a "flag checkpoint" (used before aircraft are meant to reach them).
public class CheckpointFlag : Checkpoint {
    #region Constants
    // Rotation: ~a quarter turn each second.
    private const float RingsRotateSpeed = 90f;

    // RESET ANIMATION: how long it takes to dissociate sectors when checkpoints are re-created
    /* # Inverse value of seconds since reset happens until the sectors are
         * in their animation-end position.    (e.g. value 2 --> ~0.5 seconds) */
    private const float AnimDissociateTimeInv = 0.5f;
    // # Speed to animate when dissociating sectors.
    private const float AnimDissociateSpeed = 250f;
    // Additional speed based on most recent aircraft speed when checkpoints are re-created.
    private const float AnimDissociateSpeedAux = 800f;
    // The maximum additional speed based on most recent aircraft speed when checkpoints are re-created.
    private const float AnimDissociateSpeedAuxMax = 2000f;
    
    // Collider radius at scale 1 (for checkpoints in this mission type)
    public const float RadiusForScaleOne = 3.5f;
    #endregion Constants
    
    #region Inspector Properties
    // FLAG
    [Space(5)]  public Transform Flag;
    public Transform Ring1, Ring2;

    // SECTORS
    public Transform[] Sectors;
    #endregion Inspector Properties
    
    #region Live data
    // Render anim
    private float anim;        // effect time
    private Vector3 speedEffect;

    // Shared rotation (only recalculated when the angle changes)
    private static float AngleRotation = 0f;
    /// <summary>
    /// This angle and rotation are static and shared by every flag checkpoint. The quaternion is
    /// rebuilt only when a call passes a different angle from the previous one.
    /// </summary>
    private static Quaternion Rotation = Quaternion.identity;
    #endregion Live data
    
    #region Properties
    // Current Scale of the checkpoint
    public override float Scale {
        get {
            // The scale is read from the flag's local X only. SetScale writes the same uniform
            // scale to the flag and every sector.
            return Flag.localScale.x;
        }
    }
    #endregion Properties

    #region MonoBehaviour
    protected override void Start() {
        base.Start();
        // Pieces are reset only after base.Start has run, so the first rotation starts from the
        // rest layout.
        ResetSectorsPos(); // So it rotates correctly (and for precalculation)
    }
    #endregion MonoBehaviour
    
    #region Main Methods
    // Calculate extents (EXTENTS = half of the collider size)
    protected override void CalculateExtents() {
        // The collection sphere grows linearly with scale. For example, at scale 2 the radius is
        // 3.5 * 2 = 7 and the squared radius is 49.
        maxExtent = RadiusForScaleOne * Scale;
        maxExtentSq = maxExtent*maxExtent;
        extents = new Vector3(maxExtent, maxExtent, maxExtent);
    }
    // Update to play animations
    protected override void Update () {
        if(CrtState == State.Active) {
            // Rotation:
            RotateElements(Time.deltaTime * RingsRotateSpeed);
        }
        else if(CrtState == State.Disabled && anim < 1) {    // RESTART (when "SetNextState(true)")
            // Animate dissociation (timescale safe)
            float delta = Time.deltaTime;
            // anim runs from 0 to 1 at AnimDissociateTimeInv per second, so at 0.5 the
            // dissociation takes about 2 seconds.
            float sum = anim + (AnimDissociateTimeInv * delta);
            if(sum < 1) {
                anim = sum;
            }
            else { // last frame
                // On the last frame delta is cut to the time actually left. For example, anim 0.9
                // with a 0.5 s frame would reach 1.15, so delta becomes 0.1 / 0.5 = 0.2 s. This
                // stops the sectors overshooting their end position.
                delta = (1f - anim) / AnimDissociateTimeInv;
                anim = 1;   // ANIMATION FINISHED!
                // Once the animation finishes the checkpoint drops to Inactive and hides, so this
                // branch does not run again until a reset sets anim back to 0.
                CrtState = State.Inactive;
                ChangeVisibility(false);    // disable
            }

            // Auxiliary speed if Aircraft is on the air
            Vector3 aux;
            // With no stored velocity there is no drift, and normalizing a zero vector is never
            // attempted.
            if(speedEffect != Vector3.zero)
                aux = speedEffect + speedEffect.normalized * Mathf.Lerp(AnimDissociateSpeedAux, AnimDissociateSpeedAuxMax, anim);
            else
                aux = Vector3.zero;

            // Apply main and auxiliary speed
            DissociateSectors(AnimDissociateSpeed * delta, aux * delta);
        }
    }

    // Checkpoint Type: Flag usable by aircraft
    public override bool IsUsableBy(PhysTypeSystem physSystemType) {
        return physSystemType == PhysTypeSystem.Aircraft;
    }

    // Check if a PhysSystem has qualified for a certain state in this checkpoint.
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0) {
        // If already Collected, don't do anything
        if (IsCollected == Collected.TBD) {
            // Only the first aircraft in the array is tested. The break below stops the loop on it
            // whether or not it hit.
            for (int i = 0, size = physSystems.Length; i < size; i++) {
                // Looking for Aircraft for the Flag type checkpoint
                PhysSystem physSystem = physSystems[i];
                if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
                    // The hit radius is the checkpoint radius plus half the aircraft width. For
                    // example, 3.5 + 10 * 0.5 = 8.5.
                    float radiusSys = maxExtent + physSystem.Dimensions.x * 0.5f;
                    Vector3 posDiff = transform.position - physSystem.Position;

                    // Check sqr magnitude of position difference
                    if (posDiff.sqrMagnitude <= radiusSys * radiusSys) {    // Vector MAGNITUDE IS OK (not very resource hungry)
                        IsCollected = Collected.Yes;    // Successfull!
                        SetCollectedData(physSystem);   // Set data
                    }

                    break;  // 1 result is discrete...
                }
            }
        }
        return IsCollected;
    }

    // Used before changes to set more data such as speed
    public override void SetCollectedData(PhysSystem physSystem) {
        // The world-space velocity is stored at the moment of collection and used as drift while
        // the sectors dissociate.
        speedEffect = physSystem.Velocity;
    }

    // Method to reset position of Sectors before resetting them
    public void ResetSectorsPos() {
        // Be careful when resetting playing animation
        Flag.localPosition = Vector3.zero;
        // Only the first six sector entries are reset, so the Sectors array needs at least six
        // elements.
        for (int i = 0; i < 6; i++) {
            Sectors[i].localPosition = Vector3.zero;
        }
    }

    // Method to manually modify the rotation of rings
    private void RotateElements(float ang) {
        // Rotate Flag and Rings
        if (ang != AngleRotation) {
            // Only calculate when angle varies
            AngleRotation = ang;
            Rotation = Quaternion.AngleAxis(ang, Vector3.up);
        }
        // Right-multiplying applies the turn about each object's own up axis, not about the world
        // up axis.
        Flag.rotation *= Rotation;
        Ring1.rotation *= Rotation;
        Ring2.rotation *= Rotation;
    }

    // Method to dissociate sectors + flag
    private void DissociateSectors(float dist, Vector3 vec) {
        // Flag
        Flag.position += vec;

        // Sectors
        foreach(Transform Sector in Sectors) {
            // Each sector moves outward along its own up direction in local space, and then the
            // shared world drift is added.
            Sector.localPosition += dist * (Sector.localRotation * Vector3.up);
            Sector.position += vec;
        }
    }

    // Reset state, or move to next step.
    public override void SetNextState(bool reset) {
        // A reset returns to Inactive with no animation, no drift and pieces back in place. The
        // checkpoint stays hidden until it is shown again.
        if (reset) {
            // Disable until proper time
            CrtState = State.Inactive;
            IsCollected = Collected.TBD;
            anim = 0;
            speedEffect = Vector3.zero;
            ResetSectorsPos();
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled) {
            // The state moves to the next enum value in order. Disabled is the last step that can
            // be reached this way.
            CrtState = (State)((int)CrtState + 1);
            anim = 0;
        }
    }

    // Set parts visible or invisible
    public override void ChangeVisibility(bool trySetVisible) {
        // The Visible flag can veto showing, but it can never block hiding.
        trySetVisible &= Visible;  // Fail if it's forbidden
        Flag.gameObject.SetActive(trySetVisible);
        foreach(Transform T in Sectors)
            T.gameObject.SetActive(trySetVisible);
        IsVisibleNow = trySetVisible;
    }

    public virtual void SetScale(float scale, bool atRuntime = false) {
        // Change scale for all relevant objects
        Vector3 aux = scale * Vector3.one;
        Flag.localScale = aux;
        foreach (Transform sector in Sectors) {
            sector.localScale = aux;
        }

        // When atRuntime is true the stored extents are left unchanged, so collision keeps the
        // radius from the earlier scale.
        if (!atRuntime) {
            // Also re-calculate extents (maximum distance to checkpoint forces completition)
            CalculateExtents();
        }
    }
    #endregion Main Methods
}
