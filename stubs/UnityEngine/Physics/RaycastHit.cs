// Stands in for the Unity engine's RaycastHit: what a physics query hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        internal Collider hitCollider;

        public Collider collider
        {
            get { return hitCollider; }
        }

        public Rigidbody rigidbody
        {
            get { return hitCollider != null ? hitCollider.attachedRigidbody : null; }
        }

        // The hit body's transform, or the collider's when it has no body.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                {
                    return body.transform;
                }
                return hitCollider != null ? hitCollider.transform : null;
            }
        }
    }
}
