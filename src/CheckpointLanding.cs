using UnityEngine;
using System;

/// <summary>
/// This is a landing-area checkpoint built from four corner meshes. It is collected by touching
/// down inside the area, within height limits, below a speed limit.
/// </summary>
public sealed class CheckpointLanding : Checkpoint {
    #region Constants
    // If the base is on top of "HeightFromGroundScaleOne" at scale 1,
    // the preset position is about 0.3m above the ground (to
    //           accomodate all non-touchable runway types)
    public const float HeightFromGroundScaleOne = 0.35f;

    /*  ANIMATION (Height goes above "DissociateHeight", then disables the render) */
    /*  - Distance the checkpoint starts to move up  */
    private const float DissociateHeight = 200;     // Metres
    // Speed it starts to moving up
    private const float DissociateMinSpeed = 1;
    // Speed it ends up moving up
    private const float DissociateMaxSpeed = 1000;

    // Target must be at lower height than this, or the message won't show
    private const float CargoTriggerMinHeight = 20;

    // Time to show customized message
    private const float CustomMessageTime = 40;
    #endregion Constants

    #region Inspector Properties
    // 4 CORNERS
    // First index is positive in both X and Z, and the rest follow the counter-clockwise rotation.
    [Space(5)] public Transform[] Corners;
    public bool GroundOnly;

    // Focal transform is the General Transform (which can be invisible), and will move 1z during collision
    [Space(5)] public Transform FocalTransform;

    // Optional message if title isn't empty
    [Space(5)] [TextArea(1, 3)] public string MessageBefore;
    [TextArea(1, 3)] public string MessageAfter;

    /// <summary>
    /// The default of 1 m/s together with StopToCollect means a full stop is required.
    /// </summary>
    [Space(5)] public float MaxSpeedToCollect = DissociateMinSpeed; // Slow down to < 1m/s forward and backward
    #endregion Inspector Properties

    #region Live Data
    public PhysTypeSystem RestrictedTo = PhysTypeSystem.Aircraft;   // What can you put on it?
    #endregion

    #region Properties
    // Public readonly Get-only (easier access, still won't be marked as "incorrectly serialized field" on AssetDatabase processes)
    public override float Scale {
        get {
            return Corners[0].localScale.x; // They all have the same scale
        }
    }

    public override Transform FocalTrans {
        get {
            return FocalTransform;
        }
    }

    public bool StopToCollect {
        get {
            return MaxSpeedToCollect <= 1;
        }
    }
    #endregion Properties

    #region MonoBehaviour
    // Additional Start method to detect cargo drops as well
    protected override void Start() {
        // Avoid None options
        if (RestrictedTo == PhysTypeSystem.None) {
            // None would match nothing in the bitwise IsUsableBy test, so it falls back to
            // Aircraft.
            RestrictedTo = PhysTypeSystem.Aircraft;
        }

        // Main implementation
        base.Start();

        // If it's restricted to cargo items, add an extra collider for the long range triggers
        if (RestrictedTo == PhysTypeSystem.CargoItem) {
            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            // The trigger box is sized from extents computed in base.Start. For example, extents.x
            // 30 gives a height of max(20, 15) = 20.
            collider.size = new Vector3(extents.x * 2, Mathf.Max(CargoTriggerMinHeight, extents.x * 0.5f), extents.z * 2);
        }
    }
    #endregion MonoBehaviour

    #region Main Methods
    // Calculate extents (EXTENTS = half of the collider size)
    protected override void CalculateExtents() {
        // Getting the TRIANGLE mesh's measures from the corner:
        Bounds cornerMesh = Corners[0].GetComponent<MeshFilter>().sharedMesh.bounds;
        float cornerHeight = cornerMesh.size.y;
        float cornerWidth = cornerMesh.size.x;

        // Getting the center BOX measures from the corners placement:
        float centerLength = Mathf.Abs(Corners[1].localPosition.x - Corners[0].localPosition.x);
        float centerWidth = Mathf.Abs(Corners[0].localPosition.z - Corners[2].localPosition.z);

        // Now add everything up
        extents = new Vector3(centerLength + Scale * cornerHeight, 0,
                              centerWidth + Scale * cornerWidth);
        // Halving turns the full sizes into half extents. For example, 40 + 2 * 5 becomes 25 on
        // that axis.
        extents *= 0.5f;

        // Maximum extent (used to early discard before collision detection)
        maxExtent = extents.magnitude;
        maxExtentSq = maxExtent * maxExtent;
    }

    // Move checkpoints vertically when they are cleared (and inactive)
    protected override void Update() {
        if (CrtState == State.Disabled) {
            // Animation lifts checkpoint up
            // First check the Height of the Focal Transform when reaching the extreme
            // We take the height of the Left-Top Corner (Height = 0 is the initial Height)
            float height = Corners[0].localPosition.y;
            // Corner 0's local height is the lift progress. ResetCorners puts it back to 0.
            if (height >= DissociateHeight) {
                // Animation Finished
                CrtState = State.Inactive;
                ChangeVisibility(false);
            }
            else {
                // Calculate what speed when lifting the checkpoint
                float progress = height / DissociateHeight;

                // Interpolate speed with linear function
                float speedLifting = Mathf.Lerp(DissociateMinSpeed, DissociateMaxSpeed, progress);

                // Apply speed with timescale safe command
                float heightTarget = height + (speedLifting * Time.deltaTime);

                // Apply lifiting
                foreach (Transform corner in Corners) {
                    Useful.ChangeTransformLocalPos(corner, Useful.ElemName.Y, heightTarget);
                }
                Useful.ChangeTransformLocalPos(FocalTransform, Useful.ElemName.Y, heightTarget);
            }
        }
    }

    // Checkpoint Type: usable by the restricted system types
    public override bool IsUsableBy(PhysTypeSystem physSystemType) {
        // The system types are bit flags, so any overlap with RestrictedTo qualifies.
        return (physSystemType & RestrictedTo) != 0;    // Bitwise, must match at least one aircraft type
    }

    // Check if a PhysSystem has qualified for a certain state in this checkpoint.
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask) {
        // Check the case it's collectible by this type of PhysSystem
        PhysSystem first = physSystems[0];
        if (IsCollected == Collected.TBD && IsUsableBy(first.TypeSystem)) {
            // Vector difference from Aircraft to CENTER of the checkpoint
            Vector3 posAircraft = first.Position;
            Vector3 posCheckpoint = transform.position;
            Vector3 dirForward = transform.forward;
            // This measures from the nose (position plus forward times Dimensions.z) along the
            // runway axis.
            float offsetAircraftReal = Vector3.Dot(posAircraft + first.Forward * first.Dimensions.z - posCheckpoint, dirForward);     // Distance positive, front negative
            float sign = Mathf.Sign(offsetAircraftReal);

            // Do not continue to accelerate afterwards
            bool checkCollision;
            // Past the end the offset is clamped to the edge. Collision then continues only if the
            // aircraft center is still within the length.
            if (offsetAircraftReal * sign > extents.z) {
                offsetAircraftReal = extents.z * sign;
                checkCollision = Mathf.Abs(Vector3.Dot(posAircraft - posCheckpoint, dirForward)) <= extents.z;
            }
            else {
                checkCollision = true;
            }
            if (checkCollision) {
                // Clear from collision (if it's not too far from aircraft on the forward axis)

                // Get distance from the ground (different per system)
                float distSurface;
                float maxDistSurface;
                if (first.TypeSystem == PhysTypeSystem.Aircraft) {
                    distSurface = first.GroundDist;
                    // For aircraft the ground distance must be within ±1.5 m.
                    maxDistSurface = 1.5f;   // middle height of tires 1.25 + marging
                }
                else {  // basic world position: Person or CargoItem
                    distSurface = posAircraft.y - posCheckpoint.y;
                    // Persons and cargo use half the radius, kept between 1.5 and 10. For example,
                    // maxExtent 50 gives 10.
                    maxDistSurface = Mathf.Clamp(maxExtent * 0.5f, 1.5f, 10);
                }

                // Condition Met => Passed the checkpoint
                if (distSurface < maxDistSurface && distSurface > -maxDistSurface) {
                    // Slow enough to land
                    if (Mathf.Abs(first.FwdAndBackSpeed) < MaxSpeedToCollect) {
                        // In line with the checkpoint => it's OK
                        float offsetLateral = Mathf.Abs(Vector3.Dot(posAircraft - posCheckpoint, transform.right));
                        if (offsetLateral <= extents.x)
                            IsCollected = Collected.Yes;
                    }

                    // Move the configured background mesh onto the text
                    if (FocalTransform.childCount > 0) {
                        // The background mesh is moved onto the "Text" child once and then
                        // cleared. Later calls find no mesh and skip this.
                        Transform found = FocalTransform.GetChild(0);
                        if (found != null) {
                            MeshFilter msh = found.GetComponent<MeshFilter>();
                            if (msh != null && msh.sharedMesh != null) {
                                // Found: Set on Text too
                                MeshFilter mshText = found.FindChild("Text").GetComponent<MeshFilter>();
                                if (mshText != null) {
                                    mshText.sharedMesh = msh.sharedMesh;
                                    // Disable Background
                                    msh.sharedMesh = null;
                                }
                            }
                        }
                    }
                }
            }

            // The focal marker follows the aircraft along the runway axis. Person-only checkpoints
            // leave it in place.
            if (RestrictedTo != PhysTypeSystem.Person)      // Skip postioning if it's runway independent (for safety), which is only Person now.
                FocalTransform.position = posCheckpoint + dirForward * offsetAircraftReal;
        }
        return IsCollected;
    }

    // Reset state, or move to next step.
    public override void SetNextState(bool reset) {
        if (reset) {
            // Disable until proper time
            CrtState = State.Inactive;
            IsCollected = Collected.TBD;
            ResetCorners();
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled) {
            CrtState = (State)((int)CrtState + 1);
        }
    }

    // Set parts visible or invisible
    public override void ChangeVisibility(bool trySetVisible) {
        // Inform instantly
        IsVisibleNow = trySetVisible;

        // Hide/Show configured background texture (Always replace the current texture)
        if (FocalTransform.childCount > 0) {
            Transform found = FocalTransform.GetChild(0);
            if (found != null) {
                found.gameObject.SetActive(trySetVisible);
            }
        }

        // Ignore basic properties if it's forbidden to disable the checkpoint
        trySetVisible &= Visible;  // Fail if it's forbidden

        // Default rendering handle (disable the actual runway visual)
        foreach (Transform cor in Corners) {
            cor.GetComponent<Renderer>().enabled = trySetVisible;
        }
    }

    /// <summary>
    /// Writes a message on the "after" or "before" context (true/false), returning the time in seconds to
    /// display it (0: Instant, x>0: Display X secs, -1: Display until tapping).
    /// </summary>
    public override float GetMessageText(bool after, out string title, out string msg) {
        // First check for custom message
        string custom = after ? MessageAfter : MessageBefore;
        // The format is "Title;Content;Duration". Empty fields are dropped, so a missing title
        // shifts the content into the title slot.
        if (!string.IsNullOrEmpty(custom)) {
            // Custom format: Title;Content;0 (or x)
            string[] split = custom.Split(Useful.SeparatorSemicolon, StringSplitOptions.RemoveEmptyEntries);
            // Set message
            if (split.Length > 0) {
                title = split[0];
                // Without a duration the message shows for CustomMessageTime, 40 seconds.
                msg = split.Length > 1 ? split[1] : null;
                // Duration
                return split.Length > 2 ? Useful.TryParseFloat(split[2]) : CustomMessageTime;   // Numeric value
            }
        }

        // Default message (for navigation runways)
        if (!GroundOnly) {
            if (!after) {
                // Preparing?
                title = "PREPARE FOR LANDING";
                msg = StopToCollect ? "Land and stop on the runway." : "Land and slow down on the runway.";
                // The animation speed constant, 1000, is reused as the display time in seconds.
                return DissociateMaxSpeed;
            }
            // No messages in "after" mode
            title = msg = null;
            return 0;
        }
        return base.GetMessageText(after, out title, out msg);
    }
    #endregion Main Methods

    #region Main Methods (extra: Factory, Modification, etc.)
    // Method to reset position of corners before resetting checkpoint
    private void ResetCorners() {
        // Reset Corners transforms
        foreach (Transform corner in Corners) {
            Useful.ChangeTransformLocalPos(corner, Useful.ElemName.Y, 0);
        }
        // This centers the focal marker back on the checkpoint after the per-frame tracking moved
        // it.
        FocalTransform.position = transform.position;   // Centered!
    }
    // Cargo: Enter trigger
    private void OnTriggerEnter(Collider collider) {
        // Only cargo items are restricted here (Forced condition)
        if (collider.gameObject.layer == Useful.CargoItemsLayer) {
            // Any collider on the cargo layer that enters the trigger collects the checkpoint,
            // whatever the state or stage.
            IsCollected = Collected.Yes;
        }
    }
    #endregion Main Methods (extra: Factory, Modification, etc.)

    #region Additional methods
    // CREATE A LANDING CHECKPOINT when reading from file with a certain Scale.
    public static CheckpointLanding Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint,
                                           Mission mission, float scale, MissionsManager manager = null) {
        // If no manager defined at startup, apply mission manager (used at design time)
        if (manager == null) {
            manager = mission.MissionsMng;
        }

        // Instantiate
        GameObject prefabCheckpoint = manager.PrefabCheckpointLanding;
        GameObject cpObj = Instantiate(prefabCheckpoint, position, rotation);
        cpObj.name = "Cp" + CheckType.Landing + id.ToString("00");
        cpObj.transform.parent = mission.transform;

        // Prepare checkpoint
        CheckpointLanding nCheckpoint = cpObj.GetComponent<CheckpointLanding>();
        nCheckpoint.Id = id;
        nCheckpoint.TypeCheckpoint = CheckType.Landing;
        nCheckpoint.Previous = prevCheckpoint;
        // Passing true makes SetScale treat the previous scale as 0, so the base is raised by the
        // full scale * 0.35.
        nCheckpoint.SetScale(scale, true);  // Ignore pre-calculating since it's the first time

        return nCheckpoint;
    }


    // Properties for "Factory mode" creation
    public float GetWidth() {
        // Width is the X spacing from corner 0 to corner 1, and length is the Z spacing from
        // corner 0 to corner 2.
        return Corners[1].localPosition.x - Corners[0].localPosition.x;
    }
    // PASS A VALUE MULTIPLIED BY SCALE ALREADY
    public void SetWidth(float width) {
        // The corners are placed symmetrically about the center. For example, width 40 puts them
        // at X -20 and +20.
        float heightScaled = width * 0.5f;
        Useful.ChangeTransformLocalPos(Corners[0], Useful.ElemName.X, -heightScaled);
        Useful.ChangeTransformLocalPos(Corners[1], Useful.ElemName.X, heightScaled);
        Useful.ChangeTransformLocalPos(Corners[2], Useful.ElemName.X, -heightScaled);
        Useful.ChangeTransformLocalPos(Corners[3], Useful.ElemName.X, heightScaled);
    }
    public float GetLength() {
        return Corners[0].localPosition.z - Corners[2].localPosition.z;
    }
    // PASS A VALUE MULTIPLIED BY SCALE ALREADY
    public void SetLength(float length) {
        float heightScaled = length * 0.5f;
        Useful.ChangeTransformLocalPos(Corners[0], Useful.ElemName.Z, heightScaled);
        Useful.ChangeTransformLocalPos(Corners[1], Useful.ElemName.Z, heightScaled);
        Useful.ChangeTransformLocalPos(Corners[2], Useful.ElemName.Z, -heightScaled);
        Useful.ChangeTransformLocalPos(Corners[3], Useful.ElemName.Z, -heightScaled);
    }

    public void SetScale(float scale, bool newOne = false) {
        // Apply new scale
        float deltaScale = scale - (newOne ? 0 : Scale);
        // Each unit of scale change raises the base 0.35 m. For example, going from 1 to 3 raises
        // it by 0.7 m.
        float deltaHeightIf50 = deltaScale * HeightFromGroundScaleOne;
        foreach (Transform corner in Corners) {
            corner.localScale = Vector3.one * scale;    // Uniform scale
        }
        // This moves the world height of the whole checkpoint, not just the corners.
        Useful.ChangeTransformPos(transform, Useful.ElemName.Y, transform.position.y + deltaHeightIf50);  // Up the base position
    }
    #endregion  // Additional
}
