// Stands in for the Unity engine's physics colliders: Collider, BoxCollider, SphereCollider, CapsuleCollider
// and MeshCollider (a box around its mesh's bounds), each a simple shape in its transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World-space bounding box of the shape.
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape;
                // Unlike Unity, which gives an empty box when the collider is disabled or its
                // object is inactive, this stub returns the shape's box whether or not the
                // collider is enabled or its object active.
                if (TryGetShape(out shape))
                {
                    return shape.GetBounds();
                }
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        // A bare collider has no shape; the shaped colliders below give theirs.
        internal virtual bool TryGetShape(out PhysicsShape shape)
        {
            shape = new PhysicsShape();
            return false;
        }

        // Live, enabled and on an active object: the only colliders physics sees.
        internal bool IsLive
        {
            get { return this != null && enabled && gameObject.activeInHierarchy; }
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

        // World box of a local centre and size under this transform (scale included).
        internal PhysicsShape WorldBox(Vector3 localCenter, Vector3 localSize)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 ax = m.MultiplyVector(Vector3.right);
            Vector3 ay = m.MultiplyVector(Vector3.up);
            Vector3 az = m.MultiplyVector(Vector3.forward);
            Vector3 half = new Vector3(Mathf.Abs(localSize.x) * ax.magnitude, Mathf.Abs(localSize.y) * ay.magnitude,
                Mathf.Abs(localSize.z) * az.magnitude) * 0.5f;
            Quaternion rot = transform.rotation;
            return PhysicsShape.Box(m.MultiplyPoint3x4(localCenter), rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward, half);
        }

        // Length of this transform's local axis (0 x, 1 y, 2 z) in world units.
        internal float AxisScale(int axis)
        {
            Vector3 local = axis == 0 ? Vector3.right : (axis == 1 ? Vector3.up : Vector3.forward);
            return transform.localToWorldMatrix.MultiplyVector(local).magnitude;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            shape = WorldBox(center, size);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(center);
            float scale = Mathf.Max(AxisScale(0), AxisScale(1), AxisScale(2));
            shape = PhysicsShape.Segment(c, c, Mathf.Abs(radius) * scale);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        // 0 = x, 1 = y, 2 = z.
        public int direction = 1;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(center);
            Vector3 localAxis = direction == 0 ? Vector3.right : (direction == 2 ? Vector3.forward : Vector3.up);
            Vector3 axis = transform.rotation * localAxis;
            float r = Mathf.Abs(radius) * Mathf.Max(AxisScale((direction + 1) % 3), AxisScale((direction + 2) % 3));
            float half = Mathf.Max(0f, Mathf.Abs(height) * AxisScale(direction) * 0.5f - r);
            shape = PhysicsShape.Segment(c - axis * half, c + axis * half, r);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            if (sharedMesh == null)
            {
                shape = new PhysicsShape();
                return false;
            }
            // The convex flag is not read, and the box stands for the mesh in every case, where
            // Unity collides against the mesh's triangles, or their convex hull when convex is
            // set.
            Bounds b = sharedMesh.bounds;
            shape = WorldBox(b.center, b.size);
            return true;
        }
    }
}
