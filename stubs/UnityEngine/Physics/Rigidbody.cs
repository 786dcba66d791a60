// Stands in for the Unity engine's Rigidbody: mass, forces and velocities that the physics step integrates
// into the transform.
namespace UnityEngine
{
    /// <summary>
    /// Holds forces and torques as pending accelerations and velocity changes until
    /// IntegrateVelocity applies and clears them; IntegratePosition then moves the transform, and
    /// the internal helpers give contact and wheel code the inverse masses and impulses. The centre
    /// of mass stays at the transform origin unless set, unlike Unity, which works it out from the
    /// attached colliders. Unity takes the inertia tensor and inertiaTensorRotation from the
    /// colliders' real shapes, while here it is a bounding box with the rotation left at identity,
    /// so a sphere collider gets a cube's inertia.
    /// </summary>
    public class Rigidbody : Component
    {
        // Unity's default cap on angular speed, in radians per second.
        internal const float MaxAngularVelocity = 7f;

        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints = RigidbodyConstraints.None;
        public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
        public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Quaternion inertiaTensorRotation = Quaternion.identity;

        Vector3 centerOfMassValue;
        Vector3 inertiaTensorValue;
        bool inertiaTensorSet;
        // Default inertia per unit mass, worked out again after each step.
        Vector3 unitInertia;
        bool unitInertiaValid;

        // Pending changes per step: accelerations (m/s², rad/s²) and velocity changes.
        Vector3 linearAcceleration;
        Vector3 linearVelocityChange;
        Vector3 angularAcceleration;
        Vector3 angularVelocityChange;
        bool hasMovePosition;
        Vector3 movePositionTarget;
        bool hasMoveRotation;
        Quaternion moveRotationTarget;

        // Local centre of mass (the transform origin unless set).
        public Vector3 centerOfMass
        {
            get { return centerOfMassValue; }
            set { centerOfMassValue = value; }
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.position + transform.rotation * centerOfMassValue; }
        }

        // Diagonal inertia; unless set, that of a box around the attached colliders with this mass.
        public Vector3 inertiaTensor
        {
            get
            {
                if (inertiaTensorSet)
                {
                    return inertiaTensorValue;
                }
                if (!unitInertiaValid)
                {
                    unitInertia = UnitInertia();
                    unitInertiaValid = true;
                }
                return unitInertia * mass;
            }
            set
            {
                inertiaTensorValue = value;
                inertiaTensorSet = true;
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position)
        {
            movePositionTarget = position;
            hasMovePosition = true;
        }

        public void MoveRotation(Quaternion rot)
        {
            moveRotationTarget = rot;
            hasMoveRotation = true;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    linearAcceleration += force / mass;
                    break;
                case ForceMode.Acceleration:
                    linearAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    linearVelocityChange += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    linearVelocityChange += force;
                    break;
            }
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeForce(new Vector3(x, y, z), mode);
        }

        // Force and impulse torques go through the inertia; acceleration and velocity change ignore it.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    angularAcceleration += ApplyInverseInertia(torque);
                    break;
                case ForceMode.Acceleration:
                    angularAcceleration += torque;
                    break;
                case ForceMode.Impulse:
                    angularVelocityChange += ApplyInverseInertia(torque);
                    break;
                case ForceMode.VelocityChange:
                    angularVelocityChange += torque;
                    break;
            }
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddTorque(new Vector3(x, y, z), mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeTorque(new Vector3(x, y, z), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // Velocity of a world point moving with the body.
        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }

        internal bool IsLive
        {
            get { return this != null && gameObject.activeInHierarchy; }
        }

        internal bool IsDynamic
        {
            get { return !isKinematic && mass > 0f; }
        }

        internal float InverseMass
        {
            get { return IsDynamic ? 1f / mass : 0f; }
        }

        // World inverse inertia applied to a vector (zero for kinematic bodies).
        internal Vector3 ApplyInverseInertia(Vector3 v)
        {
            if (!IsDynamic)
            {
                return Vector3.zero;
            }
            Quaternion r = transform.rotation * inertiaTensorRotation;
            Vector3 local = Quaternion.Inverse(r) * v;
            Vector3 inertia = inertiaTensor;
            local = new Vector3(inertia.x > 0f ? local.x / inertia.x : 0f, inertia.y > 0f ? local.y / inertia.y : 0f,
                inertia.z > 0f ? local.z / inertia.z : 0f);
            return r * local;
        }

        // Velocity change at a world point from an impulse there.
        internal void ApplyImpulseAtPoint(Vector3 impulse, Vector3 point)
        {
            if (!IsDynamic)
            {
                return;
            }
            velocity += impulse / mass;
            angularVelocity += ApplyInverseInertia(Vector3.Cross(point - worldCenterOfMass, impulse));
            ApplyConstraints();
        }

        // Velocity change this step's pending forces and gravity will bring (zero for kinematic bodies).
        internal Vector3 PendingVelocityChange(float dt)
        {
            if (!IsDynamic)
            {
                return Vector3.zero;
            }
            return (linearAcceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt + linearVelocityChange;
        }

        // Inverse of the effective mass at a world point along a unit direction.
        internal float InverseMassAt(Vector3 point, Vector3 direction)
        {
            if (!IsDynamic)
            {
                return 0f;
            }
            Vector3 rn = Vector3.Cross(point - worldCenterOfMass, direction);
            return 1f / mass + Vector3.Dot(rn, ApplyInverseInertia(rn));
        }

        // Inertia per unit mass of a box around the attached colliders (a 1 m cube without any).
        Vector3 UnitInertia()
        {
            Bounds local = new Bounds(Vector3.zero, Vector3.one);
            bool first = true;
            Quaternion invRot = Quaternion.Inverse(transform.rotation);
            Vector3 origin = transform.position;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                PhysicsShape shape;
                if (c.enabled && !c.isTrigger && !(c is WheelCollider) && c.attachedRigidbody == this && c.TryGetShape(out shape))
                {
                    shape.EncapsulateLocal(ref local, ref first, origin, invRot);
                }
            }
            Vector3 s = local.size;
            return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) / 12f;
        }

        // One fixed step of velocities: gravity, accumulated forces, drag and constraints.
        internal void IntegrateVelocity(float dt)
        {
            // Bodies here never fall asleep, unlike Unity, where a slow body sleeps and stops
            // being integrated until something wakes it.
            if (IsDynamic)
            {
                Vector3 accel = linearAcceleration + (useGravity ? Physics.gravity : Vector3.zero);
                velocity += accel * dt + linearVelocityChange;
                angularVelocity += angularAcceleration * dt + angularVelocityChange;
                // Unity's damping: each step takes drag * dt of the velocity away (all of it at drag * dt >= 1).
                velocity *= Mathf.Max(0f, 1f - drag * dt);
                angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
                if (angularVelocity.sqrMagnitude > MaxAngularVelocity * MaxAngularVelocity)
                {
                    angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
                }
                ApplyConstraints();
            }
            unitInertiaValid = false;
            linearAcceleration = Vector3.zero;
            linearVelocityChange = Vector3.zero;
            angularAcceleration = Vector3.zero;
            angularVelocityChange = Vector3.zero;
        }

        // One fixed step of position and rotation (about the centre of mass), or the kinematic moves.
        internal void IntegratePosition(float dt)
        {
            if (!IsDynamic)
            {
                if (hasMovePosition)
                {
                    velocity = dt > 0f ? (movePositionTarget - transform.position) / dt : Vector3.zero;
                    transform.position = movePositionTarget;
                }
                if (hasMoveRotation)
                {
                    transform.rotation = moveRotationTarget;
                }
                hasMovePosition = false;
                hasMoveRotation = false;
                return;
            }
            if (hasMovePosition)
            {
                transform.position = movePositionTarget;
                hasMovePosition = false;
            }
            if (hasMoveRotation)
            {
                transform.rotation = moveRotationTarget;
                hasMoveRotation = false;
            }
            Vector3 com = worldCenterOfMass + velocity * dt;
            Quaternion rot = transform.rotation;
            float angle = angularVelocity.magnitude * dt;
            if (angle > 0f)
            {
                rot = Quaternion.Normalize(Quaternion.AngleAxis(angle * Mathf.Rad2Deg, angularVelocity) * rot);
            }
            transform.rotation = rot;
            transform.position = com - rot * centerOfMassValue;
        }

        internal void ApplyConstraints()
        {
            if (constraints == RigidbodyConstraints.None)
            {
                return;
            }
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
        }

        // Moves the body by a position correction, honouring the frozen axes.
        internal void Shift(Vector3 delta)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) delta.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) delta.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) delta.z = 0f;
            transform.position += delta;
        }

        internal override void OnComponentCreated()
        {
            base.OnComponentCreated();
            Physics.Register(this);
        }

        internal override void OnComponentDestroyed()
        {
            Physics.Unregister(this);
            base.OnComponentDestroyed();
        }
    }
}
