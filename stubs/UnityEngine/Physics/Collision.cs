// Stands in for the Unity engine's Collision and ContactPoint: what OnCollisionEnter/Stay/Exit receive.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 contactPoint;
        internal Vector3 contactNormal;
        internal Collider contactThis;
        internal Collider contactOther;

        public Vector3 point { get { return contactPoint; } }
        // Points from the other collider toward this one.
        public Vector3 normal { get { return contactNormal; } }
        public Collider thisCollider { get { return contactThis; } }
        public Collider otherCollider { get { return contactOther; } }
    }

    // Seen from the receiver: collider, rigidbody and gameObject are the other side's.
    public class Collision
    {
        internal Collider otherCollider;
        internal ContactPoint[] contactPoints;

        public Collider collider { get { return otherCollider; } }
        public Rigidbody rigidbody { get { return otherCollider != null ? otherCollider.attachedRigidbody : null; } }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : (otherCollider != null ? otherCollider.transform : null);
            }
        }

        public GameObject gameObject
        {
            get
            {
                Transform t = transform;
                return t != null ? t.gameObject : null;
            }
        }
        public ContactPoint[] contacts { get { return contactPoints; } }
    }
}
