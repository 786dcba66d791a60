/*
 * Moves a piece of debris through its life after it breaks off, and reports when it should be
 * removed: when it falls below the given height or its lifetime runs out. The part may wait on a
 * wreck and then detach with an impulse, or detach on the next physics step, pushed away from an
 * explosion. TimeLateDetach is reused in turn as the detach countdown, the encoded explosion force
 * and the collision-tag timer.
 */
using UnityEngine;

public class DamagedPart : MonoBehaviour
{
    /// <summary>
    /// A TimeLateDetach at or below this value asks for a detach on the next physics step, and the
    /// amount below it is the impulse: -1249 carries a force of 250.
    /// </summary>
    private const float TimeFlagSpecialDetach = -999f;

    private const float TimeAliveMax = 100000f;

    private const float TimeReenableDamageableCollisions = 4f;

    public Mesh CustomColliderMesh;

    public float TimeAlive = 20f;

    public Transform ParentWreckLateDetach;

    public float TimeLateDetach;

    public Vector3 ImpulseLateDetach;

    [Space(6f)]
    public int IdxTarget;

    private float partMass;

    /// <summary>
    /// Returns true when the part is set up to leave a wreck later, either reparented under an
    /// active wreck-layer object or flagged for special detach; any other ParentWreckLateDetach is
    /// cleared and the call returns false.
    /// </summary>
    public bool Prepare(float partMass, Vector3 explosionPosLocalParent, float explosionForce)
    {
        if (this.TimeAlive == 0f)
        {
            this.TimeAlive = TimeAliveMax;
        }
        if (this.ParentWreckLateDetach != null)
        {
            if (this.ParentWreckLateDetach.gameObject.layer == Useful.WrecksLayer && this.ParentWreckLateDetach.gameObject.activeInHierarchy)
            {
                base.transform.parent = this.ParentWreckLateDetach;
                this.partMass = partMass;
                return true;
            }
            this.ParentWreckLateDetach = null;
        }
        else if (this.TimeLateDetach <= TimeFlagSpecialDetach)
        {
            this.partMass = partMass;
            this.ImpulseLateDetach = explosionPosLocalParent;
            TimeLateDetach -= explosionForce;
            return true;
        }
        return false;
    }

    public void Register(Transform parent, float timeOffset, float timeAliveRandomOffset)
    {
        if (this.ParentWreckLateDetach == null)
        {
            // The special-detach case keeps its current parent until RefreshOnFixedUpdate and only
            // remembers the wrecks parent. Its time offset goes into the lifetime, so the force
            // encoded in TimeLateDetach stays untouched.
            if (this.TimeLateDetach <= TimeFlagSpecialDetach)
            {
                this.ParentWreckLateDetach = parent;
                timeAliveRandomOffset += timeOffset;
                timeOffset = 0f;
            }
            else
            {
                base.transform.parent = parent;
            }
        }
        base.gameObject.tag = Useful.TagWreckNoDamageableCollisions;
        this.TimeAlive += timeOffset + timeAliveRandomOffset;
        this.TimeLateDetach += timeOffset;
        // -10 makes RefreshStatus return 1, so the manager adds the part as an ammo target.
        this.IdxTarget = -10;
    }

    public int RefreshStatus(float dt, float minY)
    {
        if (base.transform.position.y < minY)
        {
            return -1;
        }
        // While the countdown runs, the method returns 0 early, so TimeAlive does not decrease
        // until the part has left the wreck.
        if (ParentWreckLateDetach != null && TimeLateDetach > 0f)
        {
            TimeLateDetach -= dt;
            if (TimeLateDetach > 0f)
            {
                return 0;
            }
            Rigidbody wreckRigidbody = ParentWreckLateDetach.GetComponent<Rigidbody>();
            if (wreckRigidbody != null)
            {
                base.transform.parent = ParentWreckLateDetach.parent;
                // The part takes the wreck's velocity and drag. ImpulseLateDetach, stored in the
                // wreck's local space, is turned into a world direction before it is applied.
                Rigidbody partRigidbody = base.gameObject.AddComponent<Rigidbody>();
                partRigidbody.isKinematic = false;
                partRigidbody.useGravity = true;
                partRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                partRigidbody.velocity = wreckRigidbody.velocity;
                partRigidbody.mass = partMass;
                partRigidbody.drag = wreckRigidbody.drag;
                ImpulseLateDetach = ParentWreckLateDetach.TransformDirection(ImpulseLateDetach);
                partRigidbody.AddForce(ImpulseLateDetach, ForceMode.Impulse);
            }
            TimeLateDetach = 0f;
            ParentWreckLateDetach = null;
        }
        else if (TimeLateDetach < TimeReenableDamageableCollisions)
        {
            TimeLateDetach += dt;
            if (TimeLateDetach >= TimeReenableDamageableCollisions)
            {
                base.gameObject.tag = Useful.TagUntagged;
            }
        }
        TimeAlive -= dt;     
        if (TimeAlive <= 0f)
        {
            return -1;
        }
        return (IdxTarget != -10) ? 0 : 1;
    }

    public void RefreshOnFixedUpdate()
    {
        if (ParentWreckLateDetach != null && TimeLateDetach <= TimeFlagSpecialDetach)
        {
            // The vehicle's Rigidbody must be found before this part is reparented and given its
            // own, or GetComponentInParent would return the new one.
            Rigidbody parentRigidbody = GetComponentInParent<Rigidbody>();
            base.transform.parent = ParentWreckLateDetach;
            var newRigid = base.gameObject.AddComponent<Rigidbody>();
            newRigid.isKinematic = false;
            newRigid.useGravity = true;
            newRigid.interpolation = RigidbodyInterpolation.Interpolate;
            newRigid.velocity = parentRigidbody.velocity;
            newRigid.mass = partMass;
            newRigid.drag = parentRigidbody.drag;

            // Recovers the encoded force. The impulse points from the explosion point, stored in
            // the vehicle body's local space, to the part's centre of mass, and it is applied one
            // unit above that centre, so the part also spins.
            float force = TimeFlagSpecialDetach - TimeLateDetach;
            Vector3 p1 = parentRigidbody.transform.TransformPoint(ImpulseLateDetach);
            Vector3 p2 = base.transform.TransformPoint(newRigid.centerOfMass);
            Vector3 dir = (p2 - p1).normalized;
            newRigid.AddForceAtPosition(dir * force, p2 + Vector3.up, ForceMode.Impulse);

            TimeLateDetach = 0f;
            ParentWreckLateDetach = null;
        }
    }
}
