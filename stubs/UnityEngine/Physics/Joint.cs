// Stands in for the Unity engine's joints (Joint, ConfigurableJoint, CharacterJoint, SoftJointLimit,
// SoftJointLimitSpring): each physics step keeps the connected anchor within the linear limit of the anchor.
namespace UnityEngine
{
    public struct SoftJointLimit
    {
        public float limit;
        public float bounciness;
        public float contactDistance;
    }

    public struct SoftJointLimitSpring
    {
        public float spring;
        public float damper;
    }

    public class Joint : Component
    {
        // In this body's local space.
        public Vector3 anchor;
        public Vector3 axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true;
        public bool enableCollision;
        /// <summary>
        /// Kept as set but never read by Solve, whereas Unity uses it in its joint solver.
        /// </summary>
        public bool enablePreprocessing = true;

        Rigidbody connected;
        Vector3 connectedAnchorValue;
        bool anchorConfigured;

        public Rigidbody connectedBody
        {
            get { return connected; }
            set
            {
                connected = value;
                anchorConfigured = false;
            }
        }

        // In the connected body's local space, or world space without a connected body.
        public Vector3 connectedAnchor
        {
            get { return connectedAnchorValue; }
            set { connectedAnchorValue = value; }
        }

        internal bool IsLive
        {
            get { return this != null && gameObject.activeInHierarchy; }
        }

        // Per joint-frame axis (x = axis, y = secondary axis, z across): locked, limited or free.
        internal virtual ConfigurableJointMotion LinearMotion(int index)
        {
            return ConfigurableJointMotion.Locked;
        }

        internal virtual float LinearLimit
        {
            get { return 0f; }
        }

        internal virtual Vector3 SecondaryAxis
        {
            get { return Vector3.up; }
        }

        // Pulls the anchors back within the limit: positions by the bodies' inverse masses, and the relative
        // velocity that would pull them further apart removed.
        internal void Solve()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            // Unity's joints require a Rigidbody and add one to their object, so a Unity joint
            // always has a body to act on; in this stub a joint on an object without a Rigidbody
            // does nothing.
            if (body == null)
            {
                return;
            }
            Vector3 anchorWorld = body.transform.TransformPoint(anchor);
            if (autoConfigureConnectedAnchor && !anchorConfigured)
            {
                connectedAnchorValue = connected != null ? connected.transform.InverseTransformPoint(anchorWorld) : anchorWorld;
            }
            anchorConfigured = true;
            Vector3 connectedWorld = connected != null ? connected.transform.TransformPoint(connectedAnchorValue) : connectedAnchorValue;

            // Joint frame on this body.
            Quaternion rot = body.transform.rotation;
            Vector3 x = (rot * axis).normalized;
            if (x.sqrMagnitude < 0.5f)
            {
                x = rot * Vector3.right;
            }
            Vector3 y = rot * SecondaryAxis;
            y = (y - x * Vector3.Dot(y, x)).normalized;
            if (y.sqrMagnitude < 0.5f)
            {
                y = Vector3.Cross(x, rot * Vector3.forward).normalized;
            }
            Vector3 z = Vector3.Cross(x, y);
            Vector3[] frame = { x, y, z };

            Vector3 offset = connectedWorld - anchorWorld;
            Vector3 allowed = Vector3.zero;
            Vector3 limited = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float along = Vector3.Dot(offset, frame[i]);
                ConfigurableJointMotion motion = LinearMotion(i);
                if (motion == ConfigurableJointMotion.Free)
                {
                    allowed += frame[i] * along;
                }
                else if (motion == ConfigurableJointMotion.Limited)
                {
                    limited += frame[i] * along;
                }
            }
            // The limit is always hard and corrected in full each step: Unity softens it when
            // linearLimitSpring.spring is above zero and bounces by bounciness, but this stub
            // reads neither linearLimitSpring, bounciness nor contactDistance.
            float limit = Mathf.Max(0f, LinearLimit);
            if (limited.magnitude > limit)
            {
                limited = limited.normalized * limit;
            }
            allowed += limited;
            Vector3 error = offset - allowed;
            float dist = error.magnitude;
            if (dist < 1E-6f)
            {
                return;
            }
            Vector3 dir = error / dist;
            float wA = body.InverseMass;
            float wB = connected != null ? connected.InverseMass : 0f;
            if (wA + wB <= 0f)
            {
                return;
            }
            body.Shift(error * (wA / (wA + wB)));
            if (connected != null)
            {
                connected.Shift(-error * (wB / (wA + wB)));
            }

            // Relative velocity of the connected anchor moving further off along the error.
            Vector3 vA = body.GetPointVelocity(anchorWorld);
            Vector3 vB = connected != null ? connected.GetPointVelocity(connectedWorld) : Vector3.zero;
            float apart = Vector3.Dot(vB - vA, dir);
            if (apart > 0f)
            {
                float k = body.InverseMassAt(anchorWorld, dir) + (connected != null ? connected.InverseMassAt(connectedWorld, dir) : 0f);
                if (k > 0f)
                {
                    float impulse = apart / k;
                    body.ApplyImpulseAtPoint(dir * impulse, anchorWorld);
                    if (connected != null)
                    {
                        connected.ApplyImpulseAtPoint(-dir * impulse, connectedWorld);
                    }
                }
            }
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

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        // Angular motions and limits are kept as set; this stand-in does not enforce them.
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit;
        public SoftJointLimitSpring linearLimitSpring;
        public SoftJointLimitSpring angularXLimitSpring;
        public SoftJointLimitSpring angularYZLimitSpring;
        public SoftJointLimit lowAngularXLimit;
        public SoftJointLimit highAngularXLimit;
        public SoftJointLimit angularZLimit;

        internal override ConfigurableJointMotion LinearMotion(int index)
        {
            return index == 0 ? xMotion : (index == 1 ? yMotion : zMotion);
        }

        internal override float LinearLimit
        {
            get { return linearLimit.limit; }
        }

        internal override Vector3 SecondaryAxis
        {
            get { return secondaryAxis; }
        }
    }

    // A ball joint: the anchors stay together; the twist and swing limits are kept as set.
    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis = Vector3.up;
        public SoftJointLimit lowTwistLimit;
        public SoftJointLimit highTwistLimit;
        public SoftJointLimit swing1Limit;
        public SoftJointLimit swing2Limit;

        internal override Vector3 SecondaryAxis
        {
            get { return swingAxis; }
        }
    }
}
