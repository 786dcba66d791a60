/*
 * Cargo items are moved in three ways. A transfer moves the item kinematically toward a
 * destination stored in world-container coordinates. A drop-out slides the item out of its cargo
 * bay, tilts it over the edge and then hands it to physics. A bay-destruction release hands it to
 * physics straight away. The transferDir field carries the state for both moves. When needed, a
 * temporary rigidbody is added, and only that one is destroyed again when a transfer ends.
 */
using UnityEngine;

/// <summary>
/// Generic class. Implements cargo-item handling: air-drop from cargo bay, automatic physics management & transfer.
/// </summary>
public class CargoItem : MonoBehaviour
{
    public const float SpeedDropStartMin = 2.777778f;  // 10 Km/h
    public const float SpeedDropOut = 8.333334f;     // 30 Km/h

    public float HalfLength;
    public float HalfWidth;
    [Space(5)]
    public bool CanBeAirdropped;
    public bool CanBeJettisoned = true;
    /// <summary>Uniform inertia tensor used when the item gets its own rigidbody</summary>
    public float Inertia = 4.0f;
    /// <summary>Tilting angle (degree) around the lateral axis when jolted out the cargo bay</summary>
    public float TiltingAngDropOut = 40.0f;
    [Space(5)]
    public Transform HookLocator;
    public Transform[] RopeLocators;

    /// <summary>transfer destination, in world-container space</summary>
    protected Vector3? transferDest = null;
    /// <summary>
    /// During a transfer this is the final forward direction. During a drop-out, z holds the
    /// remaining slide distance (set to -1 once the item is past the edge, 0 when done), y holds
    /// the delay countdown, and x holds the distance travelled past the edge.
    /// </summary>
    protected Vector3 transferDir = Vector3.zero;
    protected bool droppedOut = false;

    /// <summary>
    /// Holds only a rigidbody this class added itself, so a rigidbody that was already on the
    /// object is never destroyed here.
    /// </summary>
    protected Rigidbody tempRigidBody = null;

    /// <summary>Z: longitudinal</summary>
    public float Length => (HalfLength + HalfLength);

    public bool InTransfer => transferDest != null;

    /// <summary>dropping-out from cargo bay with non-zero longitudinal velocity?</summary>
    public bool InDropOut => (transferDir.z != 0.0f && transferDest == null);
    /// <summary>converted to relative coord space of the holding object (Cargo Bay or other cargo item)</summary>
    public float CrtLongitude { get; set; }
    public float CrtLatitude { get; set; }
    /// <summary>Row where the center-of-gravity (CG) lies: -1 / 0 / +1</summary>
    public float CrtRow
    {
        get
        {
            float sign = Mathf.Sign(CrtLatitude);
            // Example with HalfWidth 1: latitude -1.5 gives 1.5 - 1 = 0.5 > 0, so row -1; latitude
            // 0.8 gives row 0.
            return (sign * CrtLatitude - HalfWidth <= 0.0f) ? 0.0f : sign;
        }
    }

    public CargoBay InsideCargoBay { get; set; }

    /// <summary>only airdroppable items inside an aircraft's cargo bay</summary>
    public bool DroppableFromCargoBay
    {
        get
        {
            CargoBay cargoBay = InsideCargoBay;
            if (cargoBay == null)
            {
                return false;
            }
            // Both conditions are required: the item must allow airdrops and the holding bay's
            // system must be of type Aircraft.
            return (CanBeAirdropped && cargoBay.PhysSystem.TypeSystem == PhysTypeSystem.Aircraft);
        }
    }

    protected virtual bool DroppedOut
    {
        set { droppedOut = value; }
    }
    protected float TiltingAngSpeedDropOut
    {
        get
        {
            // Example: 8.333 / HalfLength 2 ≈ 4.17 per second, times 40° gives ≈ 166.7°/s, or
            // about 2.91 rad/s of spin applied at release.
            float speedNorm = SpeedDropOut / HalfLength;
            return (TiltingAngDropOut * speedNorm) * Mathf.Deg2Rad;
        }
    }

    public virtual bool IsFullyDestroyed
    {
        get { return false; }
    }

    public void StartTransfer(Vector3 transferDest, Vector3 transferDir)
    {
        // The destination is stored in world-container space and converted back to world space on
        // every update.
        this.transferDest = Useful.UseWorldContainer.ConvertToWorldCont(transferDest);
        this.transferDir = transferDir;

        Rigidbody rigidBody = GetComponent<Rigidbody>();
        if (rigidBody == null)
        {
            rigidBody = gameObject.AddComponent<Rigidbody>();
            rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
            tempRigidBody = rigidBody;
        }
        // Kinematic with no gravity, so physics does not fight the position and rotation that
        // UpdateTransfer writes.
        rigidBody.isKinematic = true;
        rigidBody.useGravity = false;
    }

    public bool UpdateTransfer(float maxDistDelta)
    {
        if (transferDest == null)
        {
            return true;
        }
        Vector3 transferDestWorld = Useful.UseWorldContainer.ConvertToWorldSpace(transferDest.Value);
        // Moves at most maxDistDelta per call toward the destination.
        Vector3 destWorld = Vector3.MoveTowards(transform.position, transferDestWorld, maxDistDelta);
        float distDelta = (transferDestWorld - destWorld).magnitude;
        if (distDelta > 0.001f)
        {
            transform.position = destWorld;
            Vector3 forward = transform.forward;
            // The turn follows the remaining distance: a step of 0.5 with 2 left moves the forward
            // vector a quarter of the way to transferDir.
            Vector3 newForward = Vector3.Lerp(forward, transferDir, maxDistDelta / distDelta);
            transform.rotation = Quaternion.LookRotation(newForward);
        }
        else
        {
            // Within 0.001 the item snaps to the destination and final heading, and the transfer
            // state is cleared.
            transform.position = transferDestWorld;
            transform.rotation = Quaternion.LookRotation(transferDir);

            transferDest = null;
            transferDir = Vector3.zero;

            if (tempRigidBody != null)
            {
                Destroy(tempRigidBody);
                tempRigidBody = null;
            }
            return true;
        }
        return false;
    }

    /// <summary>called only when dispatched from cargo bay</summary>
    public virtual void StartDropOut(float delay)
    {
        CargoBay cargoBay = InsideCargoBay;
        if (cargoBay == null)
        {
            return;
        }
        // A drop-out needs a holding bay; z gets the slide distance the bay reports for this item,
        // and y gets the start delay.
        transferDir.z = cargoBay.GetDropOutDistance(this);
        transferDir.y = delay;
        transferDir.x = 0.0f;
    }

    public virtual bool UpdateDropOut(float dt, Vector3 dirNormal)
    {
        // While the delay is still positive, nothing moves.
        transferDir.y -= dt;
        if (transferDir.y > 0.0f)
        {
            return false;
        }
        float distDelta = dt * CargoItem.SpeedDropOut;

        transform.position += dirNormal * distDelta;
        CrtLongitude -= distDelta;
        float fullDist = transferDir.z;
        // Example: with 0.10 left and a step of 0.139 (dt 1/60), z becomes -1 and the 0.039
        // overshoot starts x; later steps add the full step to x.
        if (fullDist > distDelta)
        {
            transferDir.z = fullDist - distDelta;
        }
        else
        {
            float addDist;
            if (fullDist > 0.0f)
            {
                transferDir.z = -1.0f;
                addDist = distDelta - fullDist;
                transferDir.x = addDist;
            }
            else
            {
                addDist = distDelta;
                transferDir.x += addDist;
            }
            CargoBay cargoBay = InsideCargoBay;

            // Tilts about the bay's negative right axis in proportion to distance past the edge,
            // reaching TiltingAngDropOut after HalfLength.
            transform.Rotate(-cargoBay.Pivot.right, TiltingAngDropOut * addDist / HalfLength, Space.World);

            // Once more than half the item is past the edge, it leaves the bay, gets dynamic
            // physics and notifies any proxy receiver, and DroppedOut is raised.
            if (transferDir.x > HalfLength)
            {
                transferDir.z = 0f;
                cargoBay.RemoveCargoItem(this);
                SetRigidOutOfCargoBay(cargoBay, true);

                SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);

                DroppedOut = true;
                return true;
            }
        }
        return false;
    }

    protected float GetDropOutDistDelta(float dt)
    {
        // Example: dt 0.02 gives 0.02 × 8.333 ≈ 0.167 per step.
        return dt * CargoItem.SpeedDropOut;
    }

    /// <summary>
    /// When dropping out, the item gets continuous collision, the bay's full drop-out velocity and
    /// a tumbling spin; otherwise it gets discrete collision and inherits the bay system's
    /// velocity.
    /// </summary>
    private void SetRigidOutOfCargoBay(CargoBay cargoBay, bool whenDroppingOut)
    {
        Rigidbody rigidBody = GetComponent<Rigidbody>();
        if (rigidBody == null)
        {
            rigidBody = gameObject.AddComponent<Rigidbody>();
            tempRigidBody = rigidBody;

            rigidBody.inertiaTensor = Vector3.one * Inertia;
            rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
        }
        rigidBody.isKinematic = false;
        rigidBody.useGravity = true;
        if (whenDroppingOut)
        {
            rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;

            rigidBody.velocity = cargoBay.DropOutFullVelocity;
            rigidBody.AddTorque(-cargoBay.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);
        }
        else
        {
            rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;

            rigidBody.velocity = cargoBay.PhysSystem.Velocity;
        }
    }

    public virtual void NotifiedCargoBayMostlyDestroyed(CargoBay cargoBay)
    {
        // Acts only when this bay holds the item; any transfer or drop-out in progress is
        // cancelled before the item is released.
        if (InsideCargoBay == cargoBay)
        {
            transferDest = null;
            transferDir = Vector3.zero;

            cargoBay.RemoveCargoItem(this);
            SetRigidOutOfCargoBay(cargoBay, false);
        }
    }
}
