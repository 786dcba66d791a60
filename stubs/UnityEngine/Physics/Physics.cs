// Stands in for the Unity engine's Physics: gravity, the queries (rays, sphere and capsule casts, overlaps) and
// each fixed step's simulation (wheels, rigidbodies, joints, contacts, trigger and collision messages).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Colliders closer than this count as touching (Unity's default contact offset).
        const float ContactOffset = 0.01f;
        // Unity's default physic material's friction (the stand-in has no materials).
        const float Friction = 0.6f;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Joint> joints = new List<Joint>();
        static readonly HashSet<ColliderPair> ignoredPairs = new HashSet<ColliderPair>();
        static Dictionary<ColliderPair, Contact> lastCollisions = new Dictionary<ColliderPair, Contact>();
        static HashSet<ColliderPair> lastTriggers = new HashSet<ColliderPair>();
        static readonly bool[,] ignoredLayers = new bool[32, 32];

        internal static void Register(Collider c) { colliders.Add(c); }
        internal static void Unregister(Collider c) { colliders.Remove(c); }
        internal static void Register(Rigidbody b) { bodies.Add(b); }
        internal static void Unregister(Rigidbody b) { bodies.Remove(b); }
        internal static void Register(Joint j) { joints.Add(j); }
        internal static void Unregister(Joint j) { joints.Remove(j); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            ColliderPair pair = new ColliderPair(collider1, collider2);
            if (ignore)
            {
                // The pair stays ignored when either collider is deactivated and reactivated,
                // where Unity drops the setting on deactivation and it must be set again.
                ignoredPairs.Add(pair);
            }
            else
            {
                ignoredPairs.Remove(pair);
            }
        }

        // The project's layer collision matrix: colliders on these two layers pass through each other.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        }

        // ---- Queries ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastNearest(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        // Colliders the sphere overlaps at the start are not hit, as in Unity.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastNearest(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastNearest(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        // Colliders overlapping at the start are returned with distance 0, point zero and normal against the sweep.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(position, position, radius, layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(start, end, radius, layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(position, position, radius, layerMask, queryTriggerInteraction, false).ToArray();
        }

        // The wheels' ray: every layer, no triggers, not the wheel's own body.
        internal static bool RaycastIgnoring(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, Rigidbody ignoreBody)
        {
            return CastNearest(origin, origin, 0f, direction, maxDistance, AllLayers, QueryTriggerInteraction.Ignore, ignoreBody, out hitInfo);
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction query)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0)
            {
                return false;
            }
            // UseGlobal follows Unity's default of queries hitting triggers.
            return !c.isTrigger || query != QueryTriggerInteraction.Ignore;
        }

        // Casts the segment a..b of the given radius (a ray when it is a point of radius 0) against one shape.
        static bool CastShape(PhysicsShape shape, Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance,
            out RaycastHit hit, out bool startOverlap)
        {
            hit = new RaycastHit();
            startOverlap = false;
            Vector3 mid = (a + b) * 0.5f;
            Bounds reach = shape.GetBounds();
            reach.Expand(2f * (radius + (b - a).magnitude * 0.5f) + 1E-3f);
            float enter;
            if (!reach.IntersectRay(new Ray(mid, dir), out enter) || enter > maxDistance)
            {
                return false;
            }
            if (radius <= 0f && (b - a).sqrMagnitude < 1E-12f)
            {
                float distance;
                Vector3 normal;
                if (!shape.Raycast(a, dir, maxDistance, out distance, out normal))
                {
                    return false;
                }
                hit.distance = distance;
                hit.point = a + dir * distance;
                hit.normal = normal;
                return true;
            }
            float sweepDistance;
            Vector3 point;
            Vector3 sweepNormal;
            if (!shape.Sweep(a, b, radius, dir, maxDistance, out sweepDistance, out point, out sweepNormal, out startOverlap))
            {
                return false;
            }
            if (startOverlap)
            {
                hit.distance = 0f;
                hit.point = Vector3.zero;
                hit.normal = -dir;
            }
            else
            {
                hit.distance = sweepDistance;
                hit.point = point;
                hit.normal = sweepNormal;
            }
            return true;
        }

        static bool CastNearest(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction query, Rigidbody ignoreBody, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f)
            {
                return false;
            }
            bool found = false;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                PhysicsShape shape;
                if (!c.IsLive || !Accepts(c, layerMask, query) || !c.TryGetShape(out shape))
                {
                    continue;
                }
                if (ignoreBody != null && c.attachedRigidbody == ignoreBody)
                {
                    continue;
                }
                RaycastHit hit;
                bool startOverlap;
                if (CastShape(shape, a, b, radius, dir, maxDistance, out hit, out startOverlap) && !startOverlap
                    && (!found || hit.distance < hitInfo.distance))
                {
                    hit.hitCollider = c;
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        static RaycastHit[] CastAll(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction query)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                PhysicsShape shape;
                if (!c.IsLive || !Accepts(c, layerMask, query) || !c.TryGetShape(out shape))
                {
                    continue;
                }
                RaycastHit hit;
                bool startOverlap;
                if (dir.sqrMagnitude < 0.5f)
                {
                    // No direction: only what overlaps where it stands.
                    Vector3 s;
                    Vector3 n;
                    if (radius > 0f && shape.DistanceToSegment(a, b, radius, out s, out n) <= 0f)
                    {
                        hit = new RaycastHit();
                        hit.hitCollider = c;
                        hits.Add(hit);
                    }
                    continue;
                }
                if (CastShape(shape, a, b, radius, dir, maxDistance, out hit, out startOverlap))
                {
                    hit.hitCollider = c;
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        static List<Collider> Overlap(Vector3 a, Vector3 b, float radius, int layerMask, QueryTriggerInteraction query, bool firstOnly)
        {
            List<Collider> found = new List<Collider>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                PhysicsShape shape;
                if (!c.IsLive || !Accepts(c, layerMask, query) || !c.TryGetShape(out shape))
                {
                    continue;
                }
                Vector3 s;
                Vector3 n;
                if (shape.DistanceToSegment(a, b, radius, out s, out n) <= 0f)
                {
                    found.Add(c);
                    if (firstOnly)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        // ---- Simulation ----

        struct Contact
        {
            public Collider A;
            public Collider B;
            public Vector3 Point;
            public Vector3 Normal;
        }

        // An unordered pair of colliders compared by reference.
        struct ColliderPair : System.IEquatable<ColliderPair>
        {
            public readonly Collider A;
            public readonly Collider B;

            public ColliderPair(Collider a, Collider b)
            {
                if (RuntimeHelpers.GetHashCode(a) <= RuntimeHelpers.GetHashCode(b))
                {
                    A = a;
                    B = b;
                }
                else
                {
                    A = b;
                    B = a;
                }
            }

            public bool Equals(ColliderPair other)
            {
                return ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B);
            }

            public override bool Equals(object obj)
            {
                return obj is ColliderPair p && Equals(p);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(A) * 31 + RuntimeHelpers.GetHashCode(B);
            }
        }

        static partial void Simulate(float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }
            List<Rigidbody> liveBodies = new List<Rigidbody>();
            foreach (Rigidbody body in bodies)
            {
                if (body.IsLive)
                {
                    liveBodies.Add(body);
                }
            }

            StepWheels(deltaTime);
            foreach (Rigidbody body in liveBodies)
            {
                body.IntegrateVelocity(deltaTime);
            }
            foreach (Rigidbody body in liveBodies)
            {
                body.IntegratePosition(deltaTime);
            }
            foreach (Joint joint in joints.ToArray())
            {
                if (joint.IsLive)
                {
                    joint.Solve();
                }
            }

            Dictionary<ColliderPair, Contact> collisions = new Dictionary<ColliderPair, Contact>();
            HashSet<ColliderPair> triggers = new HashSet<ColliderPair>();
            FindContacts(collisions, triggers);
            SendMessages(collisions, triggers);
            lastCollisions = collisions;
            lastTriggers = triggers;
        }

        // Suspension rays first, then each body's wheel forces with its grounded-wheel count and mass shares.
        static void StepWheels(float dt)
        {
            Dictionary<Rigidbody, List<WheelCollider>> byBody = new Dictionary<Rigidbody, List<WheelCollider>>();
            List<WheelCollider> loose = new List<WheelCollider>();
            foreach (Collider c in colliders.ToArray())
            {
                WheelCollider wheel = c as WheelCollider;
                if (wheel == null || !wheel.IsLive)
                {
                    continue;
                }
                Rigidbody body = wheel.attachedRigidbody;
                wheel.UpdateContact(body);
                if (body == null || !body.IsLive)
                {
                    loose.Add(wheel);
                    continue;
                }
                List<WheelCollider> list;
                if (!byBody.TryGetValue(body, out list))
                {
                    list = new List<WheelCollider>();
                    byBody.Add(body, list);
                }
                list.Add(wheel);
            }
            foreach (KeyValuePair<Rigidbody, List<WheelCollider>> entry in byBody)
            {
                float[] shares = WheelCollider.SprungMasses(entry.Key, entry.Value);
                // Taken before any wheel pushes, so each wheel's brake sees the same coming push.
                Vector3 pendingDv = entry.Key.PendingVelocityChange(dt);
                int grounded = 0;
                foreach (WheelCollider wheel in entry.Value)
                {
                    if (wheel.isGrounded)
                    {
                        grounded++;
                    }
                }
                for (int i = 0; i < entry.Value.Count; i++)
                {
                    entry.Value[i].ApplyForces(entry.Key, shares[i], grounded, pendingDv, dt);
                }
            }
            foreach (WheelCollider wheel in loose)
            {
                wheel.ApplyForces(null, 0f, 0, Vector3.zero, dt);
            }
        }

        // Pairs of a body's collider with any other collider: triggers recorded, solid contacts pushed apart.
        static void FindContacts(Dictionary<ColliderPair, Contact> collisions, HashSet<ColliderPair> triggers)
        {
            List<Collider> live = new List<Collider>();
            List<Rigidbody> owners = new List<Rigidbody>();
            List<PhysicsShape> shapes = new List<PhysicsShape>();
            List<Bounds> boxes = new List<Bounds>();
            foreach (Collider c in colliders)
            {
                PhysicsShape shape;
                if (c.IsLive && !(c is WheelCollider) && c.TryGetShape(out shape))
                {
                    Rigidbody body = c.attachedRigidbody;
                    if (body != null && !body.detectCollisions)
                    {
                        continue;
                    }
                    live.Add(c);
                    owners.Add(body);
                    shapes.Add(shape);
                    boxes.Add(shape.GetBounds());
                }
            }

            // Bodies joined by a joint that does not collide its bodies.
            HashSet<(Rigidbody, Rigidbody)> jointed = new HashSet<(Rigidbody, Rigidbody)>();
            foreach (Joint joint in joints)
            {
                if (joint.IsLive && !joint.enableCollision && joint.connectedBody != null)
                {
                    Rigidbody own = joint.GetComponent<Rigidbody>();
                    jointed.Add((own, joint.connectedBody));
                    jointed.Add((joint.connectedBody, own));
                }
            }

            // Contacts with what cannot move first: a body pushed back out of a wall no longer reaches what
            // stands behind it.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < live.Count; i++)
                {
                    if (owners[i] == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < live.Count; j++)
                    {
                        Rigidbody other = owners[j];
                        if (i == j || ReferenceEquals(other, owners[i]) || (other != null && j < i))
                        {
                            continue;
                        }
                        if ((owners[i].InverseMass > 0f && other != null && other.InverseMass > 0f) != (pass == 1))
                        {
                            continue;
                        }
                        Collider a = live[i];
                        Collider b = live[j];
                        ColliderPair pair = new ColliderPair(a, b);
                        if (ignoredPairs.Contains(pair) || ignoredLayers[a.gameObject.layer, b.gameObject.layer] || (other != null && jointed.Contains((owners[i], other))))
                        {
                            continue;
                        }
                        Bounds reach = boxes[i];
                        reach.Expand(2f * ContactOffset);
                        if (!reach.Intersects(boxes[j]))
                        {
                            continue;
                        }
                        Vector3 normal;
                        float depth;
                        Vector3 point;
                        if (!PhysicsShape.Contact(shapes[i], shapes[j], ContactOffset, out normal, out depth, out point))
                        {
                            continue;
                        }
                        if (a.isTrigger || b.isTrigger)
                        {
                            if (depth >= 0f)
                            {
                                triggers.Add(pair);
                            }
                            continue;
                        }
                        Rigidbody bodyA = owners[i];
                        float wA = bodyA.InverseMass;
                        float wB = other != null ? other.InverseMass : 0f;
                        if (wA + wB <= 0f)
                        {
                            continue;
                        }
                        Contact contact = new Contact { A = a, B = b, Point = point, Normal = normal };
                        if (!collisions.ContainsKey(pair))
                        {
                            collisions.Add(pair, contact);
                        }

                        // Push apart by inverse masses.
                        if (depth > 0f)
                        {
                            bodyA.Shift(normal * (depth * wA / (wA + wB)));
                            RefreshShapes(bodyA, live, owners, shapes, boxes);
                            if (other != null)
                            {
                                other.Shift(-normal * (depth * wB / (wA + wB)));
                                RefreshShapes(other, live, owners, shapes, boxes);
                            }
                        }
                        // At the contact point: the closing velocity along the normal removed, then (Coulomb friction)
                        // the sliding velocity cut by at most Friction times that impulse.
                        float closing = Vector3.Dot(PointVelocity(bodyA, other, point), normal);
                        if (depth > 0f && closing < 0f)
                        {
                            float impulse = -closing / InverseMassAt(bodyA, other, point, normal);
                            ApplyImpulse(bodyA, other, normal * impulse, point);
                            Vector3 v = PointVelocity(bodyA, other, point);
                            Vector3 slide = v - normal * Vector3.Dot(v, normal);
                            float slideSpeed = slide.magnitude;
                            if (slideSpeed > 0f)
                            {
                                Vector3 along = slide / slideSpeed;
                                ApplyImpulse(bodyA, other, -along * Mathf.Min(Friction * impulse, slideSpeed / InverseMassAt(bodyA, other, point, along)), point);
                            }
                        }
                    }
                }
            }
        }

        // Velocity of body a relative to b (or the world) at a point.
        static Vector3 PointVelocity(Rigidbody a, Rigidbody b, Vector3 point)
        {
            return a.GetPointVelocity(point) - (b != null ? b.GetPointVelocity(point) : Vector3.zero);
        }

        static float InverseMassAt(Rigidbody a, Rigidbody b, Vector3 point, Vector3 direction)
        {
            return a.InverseMassAt(point, direction) + (b != null ? b.InverseMassAt(point, direction) : 0f);
        }

        // An impulse on body a at a point, and its opposite on b.
        static void ApplyImpulse(Rigidbody a, Rigidbody b, Vector3 impulse, Vector3 point)
        {
            a.ApplyImpulseAtPoint(impulse, point);
            if (b != null)
            {
                b.ApplyImpulseAtPoint(-impulse, point);
            }
        }

        // After a body moved: its colliders' shapes again.
        static void RefreshShapes(Rigidbody body, List<Collider> live, List<Rigidbody> owners, List<PhysicsShape> shapes, List<Bounds> boxes)
        {
            for (int k = 0; k < live.Count; k++)
            {
                PhysicsShape shape;
                if (ReferenceEquals(owners[k], body) && live[k].TryGetShape(out shape))
                {
                    shapes[k] = shape;
                    boxes[k] = shape.GetBounds();
                }
            }
        }

        static void SendMessages(Dictionary<ColliderPair, Contact> collisions, HashSet<ColliderPair> triggers)
        {
            foreach (ColliderPair pair in triggers)
            {
                string message = lastTriggers.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                SendBoth(pair.A, pair.B, message, pair.B, pair.A);
            }
            foreach (ColliderPair pair in lastTriggers)
            {
                if (!triggers.Contains(pair) && StillThere(pair))
                {
                    SendBoth(pair.A, pair.B, "OnTriggerExit", pair.B, pair.A);
                }
            }
            foreach (KeyValuePair<ColliderPair, Contact> entry in collisions)
            {
                string message = lastCollisions.ContainsKey(entry.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Contact c = entry.Value;
                SendBoth(c.A, c.B, message, MakeCollision(c.A, c.B, c, false), MakeCollision(c.B, c.A, c, true));
            }
            foreach (KeyValuePair<ColliderPair, Contact> entry in lastCollisions)
            {
                if (!collisions.ContainsKey(entry.Key) && StillThere(entry.Key))
                {
                    Contact c = entry.Value;
                    Collision toA = new Collision { otherCollider = c.B, contactPoints = new ContactPoint[0] };
                    Collision toB = new Collision { otherCollider = c.A, contactPoints = new ContactPoint[0] };
                    SendBoth(c.A, c.B, "OnCollisionExit", toA, toB);
                }
            }
        }

        static bool StillThere(ColliderPair pair)
        {
            return pair.A != null && pair.B != null && pair.A.IsLive && pair.B.IsLive;
        }

        // The collision as the receiver (self) sees it.
        static Collision MakeCollision(Collider self, Collider other, Contact c, bool flipped)
        {
            // Each Collision carries exactly one contact point per pair, where Unity can report
            // several, such as one at each corner of a box resting flat on a floor.
            ContactPoint point = new ContactPoint
            {
                contactPoint = c.Point,
                contactNormal = flipped ? -c.Normal : c.Normal,
                contactThis = self,
                contactOther = other
            };
            return new Collision
            {
                otherCollider = other,
                contactPoints = new ContactPoint[] { point }
            };
        }

        // To each collider's object, and to its rigidbody's object when that is another one.
        static void SendBoth(Collider a, Collider b, string message, object toA, object toB)
        {
            SendTo(a, message, toA);
            SendTo(b, message, toB);
        }

        static void SendTo(Collider c, string message, object argument)
        {
            if (c == null)
            {
                return;
            }
            GameObject own = c.gameObject;
            own.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = c.attachedRigidbody;
            if (body != null && body.gameObject != own)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
