using UnityEngine;

/// <summary>CargoHook.cs covering the retractable-hook generic behaviour for both aircraft using this system</summary>
public class CargoHook : ExplicitInitBehaviour
{
    #region Varibles

    // constants
    private const int NumSections = 3;                // each rope section has 3 sections: one procedural (CurvedCylinderMesh) and two rigid (Locators.RopesInHook) - (rigid hand-made for smaller cargos)
    private const int NumVertsPerSection = 8;         // each rope procedural section has 8 verts
    private const int NumSectionsRIH = 8;             // each rigid section has 8 sections in this version
    private const int NumSectionsRIHP2 = 4;           // each rigid section has 4 sections in this version
    private const int NumVertsPerSectionRIH = 5;      // each rigid section has 5 verts in this version

    // public variables for setting up the prefab
    public VTOLPhysics VTOLPhys;                                                                                      // vehicle physics script reference
    public CargoBay CargoBay;                                                                                         // cargo bay reference for getting door operations
    [Space(5)]
    public CamPivot CamPivotHook;                                                                                     // the script which moves the camera around
    public Transform HookDrum;                                                                                        // hook spinning drum where the rope is attached
    public Transform Hook;                                                                                            // hook that can be attached to cargos
    [Space(5)]
    public Transform SectionProcRope;                                                                                 // section for the procedural rope mesh        
    [Space(3)]
    public MeshFilter ProceduralRope;                                                                                 // procedural rope mesh
    public Vector2 UVProceduralRope;                                                                                  // uv setup for the procedural rope mesh
    public Vector3 ClampProceduralRope;                                                                               // clamp xzy on the procedural rope mesh
    [Space(3)]
    public MeshFilter ProcRopesInHook;                                                                                // rigid (not procedural) ropes mesh
    public Vector2 UVProcRopesInHook;                                                                                 // uv setup for rigid (not procedural) ropes mesh
    public GameObject RopesInHook;                                                                                    // rigid ropes gameobject
    public Transform[] LocatorsRopesInHook;                                                                           // rigid ropes locators - each should be at the end of each of the 4 rigid rope meshes
    [Space(5)]
    public GameObject RopePrefab;                                                                                     // rope prefab
    public Vector3 RopeAtachementPos;                                                                                 // where to attach inside aircraft
    public float ExtendedHookYLocalPos;                                                                               // how low the hook should go when extended
    public Vector3 InertiaTensorHooked;                                                                               // inertia tensor for the hook with attached cargo - suggested setting for standard cargos
    //
    private ProxyColliders proxyColl;                                                                                 // proxy colliders used for the aircraft        
    private float originalDrumZAngle, rotateDrumTimeInv;                                                              // original drum position and 1/time for (extending / retracting + putting away the hook)
    private float originalHookXLocalPos, originalHookYLocalPos, extendedHookTimeInv, stepExtendRetract;               // original hook position and 1/time for (extending / retracting + putting away the hook)
    private Interior.DoorOperation doorOpHook;                                                                        // door operation reference, if the hook is enclosed in cargo bay
    private ConfigurableJoint ropeTopJoint;                                                                           // configurable joint used on the top of the rope
    private CharacterJoint ropeHookJoint;                                                                             // character joint used on the bottom of the rope
    private Rigidbody ropeRigid;                                                                                      // rigid used to connect two rope top and bottom characters joints
    private CargoItem hookedItem;                                                                                     // hooked item (null in no item hooked)
    private Rigidbody hookedRigid;                                                                                    // hooked rigid
    private float originalDragHooked;                                                                                 // original hooked rigidbody drag
    private Vector3 originalInertiaTensorHooked;                                                                      // original hooked rigidbody intertia tensor
    private float maxDistTillRopeBreakSq;                                                                             // max distance till the rope diconnects from the cargo (in sq)
    private static Vector3[] VertsSectionProceduralRope, NormsSectionProceduralRope;                                  // template ring for the procedural rope mesh (verts and normals)
    private static Vector3[] VertsSectionProcRopesInHook, NormsSectionProcRopesInHook;                                // template section for the rigid ropes mesh (verts and normals)

    // public tuning variables
    public float CamAimTowardHookCoef = 0.57f;                                                                        // how far the camera aim moves toward the hook
    [Space(5)]
    public float MaxAttachDistSq = 256f;                                                                              // max distance to attach a cargo (in sq)
    public float RadProceduralRope = 0.04f;                                                                           // radius of the procedural rope
    public float RopeFixedHeight = 2f;                                                                                // fixed height of the rope
    public float StandardHookGndHeight = 3.5f;                                                                        // standard height of the hook above the ground
    public float DrumRotateSpeed = 60f;                                                                               // drum rotation speed
    public float RopeSpoolingSpeed = 15f;                                                                             // rope spooling speed
    public float AdjustAnchorSpeed = 10f;                                                                             // speed for adjusting the anchor toward the cargo hook locator
    public float CalmRadBringRopeUnder = 8f;                                                                          // radius in which the rope is calmly brought under the aircraft
    [Space(5)]
    public float JointHeight = 28f;                                                                                   // max height of the rope joint
    public float JointLinSpring = 500f;                                                                               // rope joint linear spring
    public float JointLinDamper = 50f;                                                                                // rope joint linear damper
    public float JointAngSpring = 100000f;                                                                            // rope joint angular spring
    public float JointAngDamper = 1f;                                                                                 // rope joint angular damper
    public float JointAngXZLimit = 30f;                                                                               // rope joint angular xz limit
    [Space(5)]
    public float DragHooked = 0.1f;                                                                                   // drag of the hooked rigidbody
    public float AccBringRopeUnder = 0.02f;                                                                           // acceleration used to bring the rope under the aircraft
    [Space(5)]
    public float AircraftAddedDragByHook = 0.5f;                                                                      // drag added to the aircraft by the extended rope
    public float AircraftAddedDragByLoad = 8f;                                                                        // drag added to the aircraft by the hooked load
    /// <summary>
    /// Encodes the hook state: while animating it is the sign of the step (1 extending, -1
    /// retracting); when idle it is 2 if the rope exists, otherwise 0. ExtendRetractHook only acts
    /// on 0 or 2.
    /// </summary>
    public int RopeExtendedState { get { return stepExtendRetract != 0f ? (int)Mathf.Sign(stepExtendRetract) : ropeRigid != null ? 2 : 0; } }
    public bool HasHookedItem { get { return hookedItem != null; } }
    #endregion

    #region ExplicitInit

    // explicit init - makes it easier to call for setup
    public override void ExplicitInit()
    {
        // check if initialized already
        if (initialized) return;

        // store some values that we'll need later - the proxy colliders, the door operation for the cargo bay
        proxyColl = VTOLPhys.ProxyColl;
        if (CargoBay != null) doorOpHook = CargoBay.GetHookDoorStatus();

        // calculate original / time inverse values for the drum, the hook
        originalDrumZAngle = Useful.ClampAngle180(HookDrum.localEulerAngles.z);
        // Converts the drum speed into step units per second. With a drum angle of -30 and a speed
        // of 60, the step advances by 2 per second, so the drum's one-unit phase takes half a
        // second. A drum angle of zero would divide by zero.
        rotateDrumTimeInv = DrumRotateSpeed / Mathf.Abs(originalDrumZAngle);
        originalHookXLocalPos = Hook.localPosition.x;
        originalHookYLocalPos = Hook.localPosition.y;
        // Step units per second for the hook travel phase. With a spooling speed of 15 and a
        // travel of 3, this is 2.5 per second, so the hook moves at half the spooling speed.
        extendedHookTimeInv = RopeSpoolingSpeed * 0.5f / Mathf.Abs(ExtendedHookYLocalPos - originalHookYLocalPos);

        // calculate the rope break distance
        maxDistTillRopeBreakSq = Mathf.Pow((Mathf.Abs(ExtendedHookYLocalPos) + JointHeight) * 2.5f, 2f);

        // signal the script has been initialized
        initialized = true;
    }
    #endregion

    #region Destructor

    // destructor - a lot of dynamic variables that need to be destroyed
    private void OnDestroy()
    {
        // The rope and its follow-cam registration exist only between CreateRope and DestroyRope.
        // The hooked item is cleared but not restored here.
        if (ropeRigid != null)
        {
            Useful.UseFollowCams.RemReposObject(ropeRigid.transform);
            Destroy(ropeRigid.gameObject);
            ropeRigid = null;
            hookedItem = null;
        }
        // Both meshes are created at runtime by the fill methods, so the instances owned by this
        // component are destroyed here.
        if (ProceduralRope.sharedMesh != null) Destroy(ProceduralRope.sharedMesh);
        if (ProcRopesInHook.sharedMesh != null) Destroy(ProcRopesInHook.sharedMesh);
    }
    #endregion

    #region MonoBehaviour

    // late update - manually update the transform of the rope to prevent usefules jitter (using rigidbody causes jitter)
    private void LateUpdate()
    {
        // The hook transform is copied from the rope's first child every frame, so the hook
        // follows the physics rope while the rope exists.
        if (ropeRigid != null)
        {
            // hook update
            Transform ropeT = ropeRigid.transform.GetChild(0);
            Hook.position = ropeT.position; Hook.rotation = ropeT.rotation;
        }

        // fill the procedural mesh of the rope
        if (ropeRigid != null || stepExtendRetract != 0f)
        {
            // cam aim update, depending on the distance - longer hook more far-away-looking; shorter hook - will snap to the boundries of the aircraft
            Vector3 dirTowardHook = Vector3.Normalize(Vector3.down - VTOLPhys.transform.up);
            // The camera pivot moves further toward the hook as the hook's local Y becomes more
            // negative. The direction is based on world down combined with the aircraft's down
            // axis.
            CamPivotHook.transform.position = VTOLPhys.Position + dirTowardHook * (-Hook.localPosition.y * CamAimTowardHookCoef);

            // fill the procedural mesh
            FillProceduralRopeMesh();

            // check if there is a hooked item
            if (hookedItem != null)
            {
                // check the rigid still there, if not, it probably exploded
                if (!hookedItem.IsFullyDestroyed)
                {
                    // calculate offset angle between hook forward and project hook forward on the xz plane of hook local space (using the hook)
                    Vector3 projHookForward = hookedItem.transform.forward;
                    // Takes the cargo's forward direction into hook space and flattens it onto the
                    // hook's XZ plane. The signed angle is then applied so the hook yaws to match
                    // the cargo.
                    projHookForward = Useful.GetPlanarVector(Hook.InverseTransformDirection(projHookForward), true);
                    float angOffset = Vector3.Angle(Vector3.forward, projHookForward) * Mathf.Sign(projHookForward.x);

                    // rotate hook to suit the forward, so the hook uses the same angle in eulers
                    Hook.Rotate(Vector3.up, angOffset);

                    // fill the rigid rope mesh
                    FillProceduralRopesInHookMesh();
                }
                else DetachHookedItem();
            }
        }
    }

    // fixed update - manage the altering of the rope, if deployed
    private void FixedUpdate()
    {
        // check if aircraft exploded
        if (VTOLPhys.IsMostlyDestroyed)
        {
            // DestroyRope returns true only once, when a rope existed. After that the early return
            // keeps every other state update from running.
            if (DestroyRope())
            {
                // gameobjets inactive, so they don't destroy the colliders - happens on damage so check first
                ProceduralRope.gameObject.SetActive(false);
                RopesInHook.SetActive(false);
                stepExtendRetract = 0f;
            }
            return;
        }

        // local reference for deltaTime
        float dt = Time.fixedDeltaTime;

        // check if hook is still animating
        if (stepExtendRetract == 0f)
        {
            // move rope accordingly
            if (ropeRigid != null)
            {
                // calculate the height target of the rope, which depends of: hooked rigid - should stay up at fixed height, even if aircraft altitude changes (hover)
                float gndDist = VTOLPhys.GroundDist;
                float crtRopeHeight = ropeTopJoint.linearLimit.limit;
                // The aircraft counts as close to the ground only when it is both low enough for
                // the full rope stack and slower than the stall speed. Otherwise the rope is held
                // straight under the aircraft instead of following the terrain.
                bool closeToGround = gndDist <= JointHeight + RopeFixedHeight + StandardHookGndHeight && VTOLPhys.Velo < VTOLPhys.StallSpeed;
                float targetRopeHeight;
                if (hookedItem != null)
                {
                    // hook is attached - should adapt to terrain
                    if (closeToGround)
                    {
                        // The rope length is the ground distance minus the fixed rope and hook
                        // heights, never below zero. The free-hook branch also caps it at the
                        // joint height.
                        targetRopeHeight = Mathf.Max(gndDist - RopeFixedHeight - StandardHookGndHeight, 0f);
                        // The length changes by at most the spooling speed per second toward the
                        // target, so the joint limit never jumps.
                        targetRopeHeight = Mathf.MoveTowards(crtRopeHeight, targetRopeHeight, RopeSpoolingSpeed * dt);
                    }
                    else targetRopeHeight = JointHeight;

                    // check the distance till breaking the rope, so we use the chance to attach cargos deeper within the aircraft without issues
                    if (Vector3.SqrMagnitude(hookedItem.transform.position - VTOLPhys.Position) < maxDistTillRopeBreakSq)
                    {
                        // The joint's connected anchor slides gradually toward the cargo's hook
                        // locator, so a cargo hooked at an offset point settles without a snap.
                        ropeHookJoint.connectedAnchor = Vector3.MoveTowards(ropeHookJoint.connectedAnchor, hookedItem.HookLocator.localPosition, AdjustAnchorSpeed * dt);
                    }
                    else DetachHookedItem();

                }
                else
                {
                    // hook is free-moving - adapt to terrain
                    targetRopeHeight = Mathf.Clamp(gndDist - RopeFixedHeight - StandardHookGndHeight, 0f, JointHeight);
                    // With a ground distance of 10 and default tuning, the target is 10 - 2 - 3.5
                    // = 4.5. It is reached at 15 units per second.
                    targetRopeHeight = Mathf.MoveTowards(crtRopeHeight, targetRopeHeight, RopeSpoolingSpeed * dt);
                }

                // check target different that current one to prevent unwanted behaviour
                if (crtRopeHeight != targetRopeHeight)
                {
                    // The limit is only rewritten when it changes. The contact distance is half
                    // the limit, and bounciness is fully elastic.
                    SoftJointLimit limit = new SoftJointLimit(); limit.limit = targetRopeHeight; limit.bounciness = 1f; limit.contactDistance = targetRopeHeight * 0.5f;
                    ropeTopJoint.linearLimit = limit;
                }

                // check if close to ground, so that ropes and the cargo hook appear to be off the ground, drag the in that case (artificially - using forces "straight down to the ground")
                if (closeToGround == false) BringRopeUnder(targetRopeHeight);

                // check if aircraft grounded - can only retract at airborne-state
                if (VTOLPhys.IsGrounded) ExtendRetractHook();
            }
        }
        else ExecuteExtensionRetraction(dt);
    }
    #endregion

    #region Rope bending

    // bring the ropes smoothly back under the aircraft on-ground-scenario (mostly for bystanders, so that everyone doesn't think everyone is doing weird flights)
    private void BringRopeUnder(float crtRopeHeight)
    {
        // calculate the ideal direction through tranform closest axis and accaleration and its dot
        Transform propT = proxyColl.transform;
        // Builds a direction that is mostly down, tilted against the aircraft's acceleration
        // without its forward part, so the rope trails the way it would under inertia.
        Vector3 dirPlaneTowardsAccel;
        Vector3 enemyAccel = -VTOLPhys.Acceleration;
        float dotCloseToAxisForward = Vector3.Dot(enemyAccel, propT.forward);
        float forceMag = enemyAccel.magnitude;
        // Below this acceleration the tilt is skipped and the rope is pulled straight down. This
        // also avoids dividing by a near-zero magnitude.
        if (forceMag > 0.001f)
        {
            // remove forward of the enemy accel - because the forward speed is already interolated(f.ex.)
            if (dotCloseToAxisForward > 0f) enemyAccel -= propT.forward * dotCloseToAxisForward;
            float dotCloseToAxisUp = Vector3.Dot(enemyAccel / forceMag, -propT.up);
            // The vertical alignment between the acceleration and the aircraft's down axis scales
            // the tilt. The +0.2 keeps a minimum tilt, and 0.833 is about 1/1.2, so a fully
            // aligned acceleration gets a weight of 1.
            dirPlaneTowardsAccel = Vector3.Normalize(Vector3.down * Useful.Gravity + enemyAccel * (dotCloseToAxisUp + 0.2f) * 0.833f);
        }
        else dirPlaneTowardsAccel = Vector3.down;

        // calculate the top position of the rope to remain the bottom - attachement 
        Vector3 attachToRopeTopTargetPos = propT.TransformPoint(RopeAtachementPos);

        // hook from the hooked rigid to the top of the rope - gives idea of the necessairy acceleration to snap the rope bottom tip down / up
        Vector3 endPosRope = ropeRigid.position;

        // project and clamp the distance between target and top rope end position - project on dirPlaneTowardsAccel (target unit direction for the rope top tip) and clamp it
        float ropePosBendLimit = crtRopeHeight * 0.5f;
        dotCloseToAxisForward = Vector3.Dot(endPosRope - attachToRopeTopTargetPos, dirPlaneTowardsAccel);
        // A force is applied only while the rope end lies less than half the rope length below the
        // attachment along the target direction. The force grows up to six times as the end
        // approaches the attachment.
        if (dotCloseToAxisForward > -ropePosBendLimit)
        {
            forceMag = AccBringRopeUnder * (1f + 5f * Mathf.InverseLerp(ropePosBendLimit, 0f, dotCloseToAxisForward));

            // define the rigid and decide the target position for the top of the rope 
            float ropeFHeight; Rigidbody ropeRig;
            // With no cargo, the rope body itself is pulled. With a cargo, the cargo body is
            // pulled and its target sits lower by the hook height.
            if (hookedRigid == null)
            {
                ropeRig = ropeRigid; ropeFHeight = RopeFixedHeight;
            }
            else
            {
                ropeRig = hookedRigid; ropeFHeight = RopeFixedHeight + StandardHookGndHeight;
            }

            // Arguments to Mathf.Clamp are in the order (value, min, max), so half the rope length
            // is clamped between crtRopeHeight and the projected distance.
            dotCloseToAxisForward = ropeFHeight + Mathf.Clamp(ropePosBendLimit, crtRopeHeight, dotCloseToAxisForward);
            Vector3 ropeTowardsAccel = attachToRopeTopTargetPos + dirPlaneTowardsAccel * dotCloseToAxisForward - endPosRope; ;
            float distRopeEnd = ropeTowardsAccel.magnitude;
            // Distances under 30% of the calm radius get no force, and the force reaches full
            // strength at the radius. This avoids jitter when the rope is already close to its
            // target.
            float epicnessStrength = Mathf.InverseLerp(CalmRadBringRopeUnder * 0.3f, CalmRadBringRopeUnder, distRopeEnd);
            // Uses acceleration mode, so the result does not depend on mass. Magnitude grows with
            // the square of the distance.
            ropeRig.AddForce(ropeTowardsAccel * distRopeEnd * epicnessStrength * forceMag, ForceMode.Acceleration);
        }
    }
    #endregion

    #region Retract / extend / attach rigids

    // use to extend/retract the rope manually
    public bool ExtendRetractHook()
    {
        // check status of the animation
        if (VTOLPhys.IsMostlyDestroyed) return false;
        // States 1 and -1 (animating) fall through and return false, so repeated calls during an
        // animation are ignored.
        int extendRetractStatus = RopeExtendedState;
        if (extendRetractStatus == 0)
        {
            // can't extend the rope if the aircraft is grounded
            if (VTOLPhys.IsGrounded)
            {
                // plane lands
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDeployHookLanded);
                return false;
            }

            // can't extend the rope if there are items in the cargo bay - only extend the hook if the cargo bay is empty
            if (CargoBay != null && CargoBay.Items.Count > 0)
            {
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDeployHookCargoBay);
                return false;
            }

            // begin the extension and open the door
            stepExtendRetract = 1f;
            // Opening the door is only requested here. Extension waits at step 2 until the door
            // reports it is open.
            if (doorOpHook != null) doorOpHook.OpenClose(true, false);
            return true;
        }
        else if (extendRetractStatus == 2)
        {
            stepExtendRetract = -1f;
            // Retraction always drops the cargo first, so nothing is reeled into the bay.
            DetachHookedItem();   // just in case
            return true;
        }
        return false;
    }

    // execute the extension/retraction - to avoid spagetti code
    private void ExecuteExtensionRetraction(float dt)
    {
        // check for extension
        if (stepExtendRetract > 0f)
        {
            // execute spinning down
            if (stepExtendRetract < 2f)
            {
                stepExtendRetract += dt * rotateDrumTimeInv;
                if (stepExtendRetract >= 2f) stepExtendRetract = 2f;
                // Because the step starts at 1, step minus 1 runs from 0 to 1 across the drum
                // phase, turning the drum from its rest angle to 0.
                HookDrum.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(originalDrumZAngle, 0f, stepExtendRetract - 1f));
            }

            // check for that it has correctly rotated
            else if (stepExtendRetract == 2f)
            {
                // if has rotated enough, enable the rigids, if in cargo bay, make sure it's main door is open first
                if (doorOpHook == null || doorOpHook.CrtDoorState == Interior.DoorState.Open)
                {
                    // enable procedural rope object
                    ProceduralRope.gameObject.SetActive(true);

                    // can go further
                    stepExtendRetract = 3f;

                    // if in cargo...draw the hook down, door must stay open
                    if (doorOpHook != null) doorOpHook.CrtDoorState = Interior.DoorState.JammedOpen;
                }
            }

            // execute setting the hook into the desired extended position
            else if (stepExtendRetract < 4f)
            {
                stepExtendRetract += dt * extendedHookTimeInv;
                if (stepExtendRetract >= 4f) stepExtendRetract = 4f;
                // The step ranges from 3 to 4, so step minus 3 runs from 0 to 1 as the hook moves
                // from its rest height down to the extended height.
                Hook.localPosition = new Vector3(originalHookXLocalPos, Mathf.Lerp(originalHookYLocalPos, ExtendedHookYLocalPos, stepExtendRetract - 3f), 0f);
            }

            // create the rope
            else
            {
                // The step is reset before the rope is created, so the idle state reads as 2
                // afterward.
                stepExtendRetract = 0f;
                CreateRope();
            }
        }

        // check for retraction - firstly, spool the rope back
        else if (stepExtendRetract == -1f)
        {
            // retract the ropes
            float nextLinearLimit = Mathf.MoveTowards(ropeTopJoint.linearLimit.limit, 0f, RopeSpoolingSpeed * dt);
            SoftJointLimit limit = new SoftJointLimit(); limit.limit = nextLinearLimit; limit.bounciness = 1f; limit.contactDistance = nextLinearLimit * 0.5f;
            ropeTopJoint.linearLimit = limit;

            // check did it pass the zero line
            if (Mathf.Approximately(nextLinearLimit, 0f))
            {
                stepExtendRetract = -2f;

                // destroy the rope
                DestroyRope();

                // set hook back to the original position
                Hook.localPosition = new Vector3(originalHookXLocalPos, ExtendedHookYLocalPos, 0f);
                Hook.localRotation = Quaternion.identity;
            }
        }

        // retract rigids first
        else if (stepExtendRetract > -3f)
        {
            stepExtendRetract -= dt * extendedHookTimeInv;
            if (stepExtendRetract <= -3f)
            {
                // deactivate the procedural rope
                ProceduralRope.gameObject.SetActive(false);
                stepExtendRetract = -3f;
            }
            // The step goes from -2 to -3, so 3 plus the step runs from 1 to 0, moving the hook
            // from extended back to its rest height.
            Hook.localPosition = new Vector3(originalHookXLocalPos, Mathf.Lerp(originalHookYLocalPos, ExtendedHookYLocalPos, 3f + stepExtendRetract), 0f);
        }

        // close the door if in cargo bay
        else if (stepExtendRetract == -3f)
        {
            // release the door and close it
            if (doorOpHook != null)
            {
                // The jam is cleared first, since a jammed door would likely refuse to close.
                doorOpHook.CrtDoorState = Interior.DoorState.Open;
                doorOpHook.OpenClose(false, false);
            }
            stepExtendRetract = -4f;
        }

        // spin hook retraction
        else if (stepExtendRetract > -5f)
        {
            // spin hook drum back into position
            stepExtendRetract -= dt * rotateDrumTimeInv;
            if (stepExtendRetract <= -5f) stepExtendRetract = -5f;
            // The step goes from -4 to -5, so 5 plus the step runs from 1 to 0, turning the drum
            // back to its rest angle.
            HookDrum.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(originalDrumZAngle, 0f, 5f + stepExtendRetract));
        }
        else stepExtendRetract = 0f;
    }

    // create the rope
    private void CreateRope()
    {
        // create rope object and top connections
        GameObject ropeObject = Instantiate(RopePrefab, proxyColl.transform.TransformPoint(RopeAtachementPos), proxyColl.transform.rotation);
        ropeRigid = ropeObject.GetComponent<Rigidbody>();
        // The rope inherits the aircraft's velocity, so it does not lag behind on the first
        // physics step.
        ropeRigid.velocity = VTOLPhys.Velocity;
        ropeTopJoint = ropeObject.AddComponent<ConfigurableJoint>();
        ropeTopJoint.autoConfigureConnectedAnchor = false;
        ropeTopJoint.connectedBody = proxyColl.OwnRigid;
        // The anchor is in the proxy body's local space, so the rope top follows the aircraft.
        ropeTopJoint.connectedAnchor = RopeAtachementPos;
        ropeTopJoint.anchor = Vector3.zero;
        ropeTopJoint.axis = Vector3.forward;
        ropeTopJoint.secondaryAxis = Vector3.up;
        // The rope can slide only along local Y, up to the linear limit. Yaw is locked and pitch
        // and roll swing within the angular limit.
        ropeTopJoint.xMotion = ropeTopJoint.zMotion = ConfigurableJointMotion.Locked;
        ropeTopJoint.yMotion = ConfigurableJointMotion.Limited;
        ropeTopJoint.angularXMotion = ropeTopJoint.angularZMotion = ConfigurableJointMotion.Limited;
        ropeTopJoint.angularYMotion = ConfigurableJointMotion.Locked;

        // setup limits and springs for rope top joint
        SoftJointLimit jointLim = new SoftJointLimit(); SoftJointLimitSpring springLim = new SoftJointLimitSpring();
        springLim.spring = JointLinSpring; springLim.damper = JointLinDamper; ropeTopJoint.linearLimitSpring = springLim;
        // The rope starts at length zero and is let out by the height logic in FixedUpdate.
        jointLim.limit = 0f; jointLim.bounciness = 1f; jointLim.contactDistance = 0f; ropeTopJoint.linearLimit = jointLim;
        springLim.spring = JointAngSpring; springLim.damper = JointAngDamper; ropeTopJoint.angularXLimitSpring = ropeTopJoint.angularYZLimitSpring = springLim;
        jointLim.limit = -JointAngXZLimit; jointLim.bounciness = 0f; jointLim.contactDistance = 0f; ropeTopJoint.lowAngularXLimit = jointLim;
        jointLim.limit = JointAngXZLimit; ropeTopJoint.highAngularXLimit = ropeTopJoint.angularZLimit = jointLim;
        ropeTopJoint.enableCollision = ropeTopJoint.enablePreprocessing = false;
        Useful.UseFollowCams.AddReposObject(ropeObject.transform);

        // Drag is added here and removed only in DestroyRope, so the two calls must stay paired.
        VTOLPhys.AdditionalDragFactor += AircraftAddedDragByHook;
    }

    // destroy the current rope - to call...whenever
    private bool DestroyRope()
    {
        if (ropeRigid != null)
        {
            DetachHookedItem();
            Useful.UseFollowCams.RemReposObject(ropeRigid.transform);
            Destroy(ropeRigid.gameObject);
            ropeRigid = null;
            ropeTopJoint = null;
            // Matches the drag added in CreateRope. The hooked item is detached first, so its own
            // drag term is removed as well.
            VTOLPhys.AdditionalDragFactor -= AircraftAddedDragByHook;
            return true;
        }
        return false;
    }

    // attach or detach depending on whether an item is currently hooked
    public void AttachDetachHook()
    {
        // check if there is a rigid in place to attach
        if (ropeRigid == null) return;

        // check if there is a current item hooked up
        if (hookedItem == null)
        {
            // get the rope tip for detection of nearby cargos
            Transform ropeT = ropeRigid.transform.GetChild(0);
            Vector3 ropeAnchor = ropeT.position;

            // enumerate all nearby items, the closest reacheable one gets attached
            float sqDistToHooked = MaxAttachDistSq;
            CargoItem[] allCargos = Useful.UseCrtMission.GetComponentsOfMissionObjects<CargoItem>();
            for (int i = allCargos.Length - 1; i >= 0; i--)
            {
                // get cargo and make sure it's valid, no locator - no cargo :)
                CargoItem other = allCargos[i];

                // skip invalid cargos
                if (other.HookLocator == null || other.InsideCargoBay != null || other.InTransfer || other.InDropOut || other.IsFullyDestroyed) continue;

                // check distance
                float distOtherSq = Vector3.SqrMagnitude(ropeAnchor - other.transform.position);

                if (distOtherSq < sqDistToHooked)
                {
                    // if the item has a parachute, it must be inactive
                    Parachute chutes = other.GetComponent<Parachute>();
                    if (chutes == null || chutes.CrtState == Parachute.State.Idle)
                    {
                        // check controllable, so we don't capture limited controllables
                        Controllable link = other.GetComponent<Controllable>();
                        // Controllables carrying the HeliDroneRP limitation cannot be hooked.
                        if (link == null || (link.Limited & Controllable.ControlLimitations.HeliDroneRP) == 0)
                        {
                            // valid cargo - distance can be shorter
                            sqDistToHooked = distOtherSq;
                            // Kept as the best candidate so far. The final value is the one that
                            // gets attached.
                            hookedItem = other;
                        }
                    }
                }
            }

            // check that there is an item/controllable to be attached or not
            if (hookedItem != null)
            {
                // cache hooked item rigid
                hookedRigid = hookedItem.GetComponent<Rigidbody>();
                SetResetHookedRigidParams();

                // add joint on the bottom part of the rope
                ropeHookJoint = ropeRigid.gameObject.AddComponent<CharacterJoint>();
                ropeHookJoint.autoConfigureConnectedAnchor = false;
                ropeHookJoint.connectedBody = hookedRigid;
                // The joint is attached at the rope tip's current spot on the cargo. FixedUpdate
                // then slides it toward the cargo's hook locator.
                ropeHookJoint.connectedAnchor = hookedItem.transform.InverseTransformPoint(ropeT.position);
                ropeHookJoint.anchor = ropeT.localPosition;
                ropeHookJoint.axis = Vector3.forward;
                ropeHookJoint.swingAxis = Vector3.right;
                SoftJointLimit jointLim = new SoftJointLimit(); jointLim.limit = -120f; jointLim.bounciness = 0f; jointLim.contactDistance = 0f; ropeHookJoint.lowTwistLimit = jointLim;
                // Twist and swing are allowed up to 120 degrees, so the cargo can swing widely
                // below the hook.
                jointLim.limit = 120f; ropeHookJoint.highTwistLimit = ropeHookJoint.swing1Limit = ropeHookJoint.swing2Limit = jointLim;
                ropeHookJoint.enableCollision = ropeHookJoint.enablePreprocessing = false;

                // activate the rigid rope
                RopesInHook.SetActive(true);
                // The first fill builds the mesh and requires hookedItem to be set, since it reads
                // the item's rope locators.
                FillProceduralRopesInHookMesh();

                // Load drag is added only on a successful attach and removed in DetachHookedItem.
                VTOLPhys.AdditionalDragFactor += AircraftAddedDragByLoad;
            }
            else Useful.UseWarningMessage(WarningsDisplay.WarnType.NoItemToHookToNear);
        }
        else DetachHookedItem();
    }

    // unhook the hooked item
    private void DetachHookedItem()
    {
        if (hookedItem != null)
        {
            // drop off the hook
            Destroy(ropeHookJoint); ropeHookJoint = null;
            // The original parameters are restored while hookedRigid is still set. Clearing it
            // first would cause a null access.
            SetResetHookedRigidParams(true);
            hookedRigid = null;
            hookedItem = null;

            // deactivate the rigid rope
            RopesInHook.SetActive(false);

            VTOLPhys.AdditionalDragFactor -= AircraftAddedDragByLoad;
        }
    }

    // set hooked item params / or reset them
    private void SetResetHookedRigidParams(bool reset = false)
    {
        // A cargo must not be re-hooked before it is reset, because the cached originals would be
        // overwritten.
        Rigidbody rigidHooked = hookedRigid;
        if (!reset)
        {
            // cache original and set new drag, so the cargo falls and bounces around
            originalDragHooked = rigidHooked.drag; rigidHooked.drag = DragHooked;

            // cache original and set new inertiaTensor, so the rope floats up/down and the cargo lags behind more
            originalInertiaTensorHooked = rigidHooked.inertiaTensor; rigidHooked.inertiaTensor = InertiaTensorHooked;
        }
        else
        {
            // restore original drag, so the cargo belives the rope falls and reacts accordingly
            rigidHooked.drag = originalDragHooked;

            // restore original inertiaTensor, so the rope folows a pendulum motion
            rigidHooked.inertiaTensor = originalInertiaTensorHooked;

            // reset the pys system rigid params
            PhysSystem physS = rigidHooked.GetComponent<PhysSystem>();
            // Lets the cargo's own physics component reapply whatever parameters it manages after
            // the hook's overrides are removed.
            if (physS != null) physS.ResetRigidbodyParams();
        }
    }
    #endregion

    #region Rope filling

    // fill the procedural mesh of the rope
    private void FillProceduralRopeMesh()
    {
        // fast-path check for current mesh
        Vector3[] verts, normals;
        Mesh mesh;
        // The mesh is built once, and later frames only move the vertices. The ring template is
        // static and shared across instances, so its radius comes from the first instance that
        // built it.
        if (ProceduralRope.sharedMesh == null)
        {
            // fill the generic 8 verts section of the procedural rope mesh - all the ring sections are static (same verts)
            // fill simple template arrays for a ring on Oxy-plane
            if (VertsSectionProceduralRope == null)
            {
                VertsSectionProceduralRope = new Vector3[NumVertsPerSection];
                NormsSectionProceduralRope = new Vector3[NumVertsPerSection];
                // first ring vector
                float angOffset = 22.5f;
                Vector2 firstHookPosV = Vector2.up;
                for (int i = 0; i < NumVertsPerSection; i++)
                {
                    Vector2 rotatedV = Useful.RotateVector2D(firstHookPosV, angOffset);
                    Vector3 hookedV = new Vector3(rotatedV.x, rotatedV.y, 0f);
                    VertsSectionProceduralRope[i] = hookedV * RadProceduralRope;
                    NormsSectionProceduralRope[i] = hookedV;
                    angOffset += 45f;
                }
            }

            // instance each mesh
            mesh = new Mesh();
            ProceduralRope.mesh = mesh;
            verts = new Vector3[NumSections * NumVertsPerSection];
            normals = new Vector3[NumSections * NumVertsPerSection];

            // fill each's mesh vertice array and normals array
            for (int i = NumVertsPerSection - 1; i >= 0; i--)
            {
                // Ring 0 keeps the template shape in rope space and is never rewritten. Only rings
                // 1 and 2 move.
                verts[i] = VertsSectionProceduralRope[i]; normals[i] = NormsSectionProceduralRope[i];
            }

            // fill the rope sections
            FillRopeSections(verts, normals);

            // fill each's mesh uv array
            Vector2[] uv = new Vector2[verts.Length];
            for (int i = uv.Length - 1; i >= 0; i--) uv[i] = UVProceduralRope;

            // generate the triangles array for the rope
            int[] tris = new int[(NumSections - 1) * NumVertsPerSection * 6];
            // Each pair of rings is joined by 8 quads, two triangles each. The final quad wraps
            // from the last vertex back to the first to close the tube.
            for (int i = 0, idx = 0, idxEnd = 0; i < NumSections - 1; i++)
            {
                // fist one has special indices to close the gap - circular
                int first = idxEnd;
                for (int j = 0; j < NumVertsPerSection - 1; j++)
                {
                    tris[idx] = idxEnd; tris[idx + 1] = idxEnd + NumVertsPerSection; tris[idx + 2] = idxEnd + NumVertsPerSection + 1;
                    tris[idx + 3] = idxEnd; tris[idx + 4] = idxEnd + NumVertsPerSection + 1; tris[idx + 5] = idxEnd + 1;
                    idxEnd++;
                    idx += 6;
                }
                tris[idx] = idxEnd; tris[idx + 1] = idxEnd + NumVertsPerSection; tris[idx + 2] = first + NumVertsPerSection;
                tris[idx + 3] = idxEnd; tris[idx + 4] = first + NumVertsPerSection; tris[idx + 5] = first;
                idx += 6;
                idxEnd++;
            }

            // mesh assignation
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = tris;
            // The bounds are fixed and large, since moving the vertices does not update them. This
            // keeps a long rope from being culled.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * JointHeight * 3f);
        }
        else
        {
            // get the shared mesh
            mesh = ProceduralRope.sharedMesh;
            // Reading vertices returns copies, so the arrays are assigned back once they are
            // filled.
            verts = mesh.vertices;
            normals = mesh.normals;

            // only fill the positions and rotations of the rings which are variable, the last one is static, the first one is where the hook is
            FillRopeSections(verts, normals);
            mesh.vertices = verts;
            mesh.normals = normals;
        }
    }

    // helper version for FillProceduralRopeMesh
    private void FillRopeSections(Vector3[] vertices, Vector3[] normals)
    {
        // get the helpers' transforms - rope and aircraft
        Transform ropeT = ProceduralRope.transform;
        Matrix4x4 toRopeSpace = ropeT.worldToLocalMatrix;
        Transform propT = proxyColl.transform;

        // get the local position of the hook in the proportion of the aircraft in the propeller's local space
        Vector3 hookPosInAircraftLocalSpace = propT.InverseTransformPoint(ropeT.position);
        Vector3 propToHooked = RopeAtachementPos; propToHooked.y = ClampProceduralRope.y;
        Vector3 hookLocalSpace = propT.InverseTransformPoint(Hook.position);
        Vector3 normToHooked = Vector3.Normalize(hookLocalSpace - hookPosInAircraftLocalSpace);

        // check if hook is below the rope attachement position
        if (hookLocalSpace.y < propToHooked.y - 1f)
        {
            // choose the mid middle point between the sections
            float clampY = hookPosInAircraftLocalSpace.y - propToHooked.y;
            propToHooked.x = Mathf.Clamp(hookPosInAircraftLocalSpace.x + clampY * normToHooked.x, -ClampProceduralRope.x, ClampProceduralRope.x);
            propToHooked.z = Mathf.Clamp(hookPosInAircraftLocalSpace.z + clampY * normToHooked.z, -ClampProceduralRope.z, ClampProceduralRope.z);
        }
        else if (ropeRigid != null)
        {
            // it's above the point - stick with the hook/clamp position
            propToHooked.x = Mathf.Clamp(hookLocalSpace.x, -ClampProceduralRope.x, ClampProceduralRope.x);
            propToHooked.z = Mathf.Clamp(hookLocalSpace.z, -ClampProceduralRope.z, ClampProceduralRope.z);
        }
        else propToHooked = (hookPosInAircraftLocalSpace + hookLocalSpace) * 0.5f;    // use mid point to make it look like retracting

        // orient the ropes
        SectionProcRope.position = propT.TransformPoint(propToHooked);
        SectionProcRope.rotation = Quaternion.LookRotation(-HookDrum.up + normToHooked, HookDrum.forward);

        // create the matrix to easely transform to rope local space the rotations / positions / vectors from aircraft space
        Matrix4x4 propToRopeSpace = toRopeSpace * SectionProcRope.localToWorldMatrix;

        // orient a few rings - 8 by 8 - equally spaced
        int idxVert = NumVertsPerSection;
        for (int i = 1; i < NumSections; i++)
        {
            // fill the rings with correct rotation and position
            for (int j = 0; j < NumVertsPerSection; j++)
            {
                vertices[idxVert + j] = (propToRopeSpace.MultiplyPoint3x4(VertsSectionProceduralRope[j]));
                normals[idxVert + j] = (propToRopeSpace.MultiplyVector(NormsSectionProceduralRope[j]));
            }

            // reset orientations
            SectionProcRope.position = Hook.position;
            SectionProcRope.rotation = Quaternion.LookRotation(-Hook.up, SectionProcRope.up);
            propToRopeSpace = toRopeSpace * SectionProcRope.localToWorldMatrix;
            idxVert += NumVertsPerSection;
        }
    }

    // fill the procedural mesh of the rigid ropes
    private void FillProceduralRopesInHookMesh()
    {
        // fast-path check for current mesh
        Vector3[] verts, normals;
        Mesh mesh;
        if (ProcRopesInHook.sharedMesh == null)
        {
            // fill the generic 5 verts section of the procedural rope mesh - all the ring sections are static (same verts)
            // fill simple template arrays for a ring on Oxy-plane
            if (VertsSectionProcRopesInHook == null)
            {
                Vector3[] v = new Vector3[NumVertsPerSectionRIH];
                Vector3[] n = new Vector3[NumVertsPerSectionRIH];
                // A flat strip with a pointed middle. The first and last vertices repeat positions
                // but have different normals, which gives hard edges.
                float width = 0.04f;
                v[0] = new Vector3(0f, 0f, width);
                v[1] = v[0];
                v[2] = new Vector3(width * 0.5f, 0f, 0f);
                v[3] = new Vector3(0f, 0f, -width);
                v[4] = v[3];
                Vector3 huk = Vector3.Normalize(Useful.RotateVectorInPlane90(v[1] - v[2], 1f));
                n[0] = Vector3.left;
                n[1] = huk;
                n[2] = Vector3.right;
                n[3] = new Vector3(huk.x, 0f, -huk.z);
                n[4] = Vector3.left;
                VertsSectionProcRopesInHook = v;
                NormsSectionProcRopesInHook = n;
            }

            // instance each mesh
            mesh = new Mesh();
            ProcRopesInHook.mesh = mesh;
            verts = new Vector3[NumSectionsRIH * NumVertsPerSectionRIH];
            normals = new Vector3[NumSectionsRIH * NumVertsPerSectionRIH];

            // fill the rope sections - for both cargo and launcher
            FillRopesInHookSections(verts, normals, LocatorsRopesInHook, 0);
            // The default index starts after the four hook-side sections, so vertices 20 to 39
            // come from the cargo's locators.
            FillRopesInHookSections(verts, normals, hookedItem.RopeLocators);

            // fill each's mesh uv array
            Vector2[] uv = new Vector2[verts.Length];
            for (int i = uv.Length - 1; i >= 0; i--) uv[i] = UVProcRopesInHook;

            // generate the triangles array for the rope - each rope connects a hook locator section with the matching cargo locator section
            int ropeEndOffset = NumVertsPerSectionRIH * NumSectionsRIHP2;
            // Each rope gets 3 quads of 6 indices, for 72 indices across 4 ropes. The duplicated
            // end vertices are skipped by the idxEnd jumps.
            int[] tris = new int[NumSectionsRIHP2 * (NumVertsPerSectionRIH - 2) * 6];
            for (int i = 0, idx = 0, idxEnd = 0; i < NumSectionsRIHP2; i++)
            {
                // fist one has special indices to close the gap - circular
                int first = idxEnd; idxEnd++;
                for (int j = 0; j < NumVertsPerSectionRIH - 3; j++)
                {
                    tris[idx] = idxEnd; tris[idx + 1] = idxEnd + ropeEndOffset; tris[idx + 2] = idxEnd + ropeEndOffset + 1;
                    tris[idx + 3] = idxEnd; tris[idx + 4] = idxEnd + ropeEndOffset + 1; tris[idx + 5] = idxEnd + 1;
                    idxEnd++;
                    idx += 6;
                }
                idxEnd++;
                // last one has special indices too
                tris[idx] = idxEnd; tris[idx + 1] = idxEnd + ropeEndOffset; tris[idx + 2] = first + ropeEndOffset;
                tris[idx + 3] = idxEnd; tris[idx + 4] = first + ropeEndOffset; tris[idx + 5] = first;
                idx += 6;
                idxEnd++;
            }

            // mesh assignation
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = tris;
            // The bounds are fixed, as on the main rope, because the vertices move every frame.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * StandardHookGndHeight * 8f);
        }
        else
        {
            // get the shared mesh
            mesh = ProcRopesInHook.sharedMesh;
            verts = mesh.vertices;
            normals = mesh.normals;

            // only fill the positions and rotations of the rings which are variable, the last one is static, the first one is where the hook is
            FillRopesInHookSections(verts, normals, hookedItem.RopeLocators);
            mesh.vertices = verts;
            mesh.normals = normals;
        }
    }

    // helper version for FillProceduralRopesInHookMesh
    private void FillRopesInHookSections(Vector3[] vertices, Vector3[] normals, Transform[] locators, int idxVert = NumVertsPerSectionRIH * NumSectionsRIHP2)
    {
        // get the helpers' transforms - rope and aircraft
        Transform ropeT = ProcRopesInHook.transform;
        Matrix4x4 toRopeSpace = ropeT.worldToLocalMatrix, ropeLocalToWorld;

        // orient a few rings - one per locator
        for (int s = 0; s < NumSectionsRIHP2; s++)
        {
            // orient section acording to the locator, then fill the vertices and normals
            SectionProcRope.position = locators[s].position; SectionProcRope.rotation = locators[s].rotation;
            ropeLocalToWorld = toRopeSpace * SectionProcRope.localToWorldMatrix;
            for (int j = 0; j < NumVertsPerSectionRIH; j++)
            {
                // Both locator arrays must hold at least 4 entries, one per rope.
                vertices[idxVert + j] = ropeLocalToWorld.MultiplyPoint3x4(VertsSectionProcRopesInHook[j]);
                normals[idxVert + j] = ropeLocalToWorld.MultiplyVector(NormsSectionProcRopesInHook[j]);
            }
            idxVert += NumVertsPerSectionRIH;
        }
    }
    #endregion
}
