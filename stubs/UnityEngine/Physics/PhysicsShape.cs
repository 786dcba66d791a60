// Stands in for the Unity engine's physics geometry: a collider's world shape (a point or segment core
// with a radius, or an oriented box) and the distance, contact and cast tests between shapes.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool IsBox;
        // Sphere and capsule: the core segment P0..P1 (a point for a sphere) and the radius.
        public Vector3 P0;
        public Vector3 P1;
        public float Radius;
        // Box: the centre, unit axes and half sizes along them.
        public Vector3 Center;
        public Vector3 AxisX;
        public Vector3 AxisY;
        public Vector3 AxisZ;
        public Vector3 Half;

        public static PhysicsShape Segment(Vector3 p0, Vector3 p1, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.P0 = p0;
            s.P1 = p1;
            s.Radius = radius;
            s.Center = (p0 + p1) * 0.5f;
            return s;
        }

        public static PhysicsShape Box(Vector3 center, Vector3 axisX, Vector3 axisY, Vector3 axisZ, Vector3 half)
        {
            PhysicsShape s = new PhysicsShape();
            s.IsBox = true;
            s.Center = center;
            s.AxisX = axisX;
            s.AxisY = axisY;
            s.AxisZ = axisZ;
            s.Half = half;
            return s;
        }

        Vector3 Axis(int i)
        {
            return i == 0 ? AxisX : (i == 1 ? AxisY : AxisZ);
        }

        public Bounds GetBounds()
        {
            if (IsBox)
            {
                Vector3 e = new Vector3(
                    Mathf.Abs(AxisX.x) * Half.x + Mathf.Abs(AxisY.x) * Half.y + Mathf.Abs(AxisZ.x) * Half.z,
                    Mathf.Abs(AxisX.y) * Half.x + Mathf.Abs(AxisY.y) * Half.y + Mathf.Abs(AxisZ.y) * Half.z,
                    Mathf.Abs(AxisX.z) * Half.x + Mathf.Abs(AxisY.z) * Half.y + Mathf.Abs(AxisZ.z) * Half.z);
                return new Bounds(Center, e * 2f);
            }
            Bounds b = new Bounds(P0, Vector3.one * (Radius * 2f));
            b.Encapsulate(new Bounds(P1, Vector3.one * (Radius * 2f)));
            return b;
        }

        // Grows b (in the frame given by origin and inverse rotation) to hold this shape.
        public void EncapsulateLocal(ref Bounds b, ref bool first, Vector3 origin, Quaternion invRot)
        {
            if (IsBox)
            {
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = Center + AxisX * ((i & 1) == 0 ? -Half.x : Half.x)
                        + AxisY * ((i & 2) == 0 ? -Half.y : Half.y) + AxisZ * ((i & 4) == 0 ? -Half.z : Half.z);
                    Grow(ref b, ref first, invRot * (corner - origin));
                }
                return;
            }
            Vector3 r = Vector3.one * Radius;
            Vector3 a = invRot * (P0 - origin);
            Vector3 c = invRot * (P1 - origin);
            Grow(ref b, ref first, a - r);
            Grow(ref b, ref first, a + r);
            Grow(ref b, ref first, c - r);
            Grow(ref b, ref first, c + r);
        }

        static void Grow(ref Bounds b, ref bool first, Vector3 p)
        {
            if (first)
            {
                b = new Bounds(p, Vector3.zero);
                first = false;
            }
            else
            {
                b.Encapsulate(p);
            }
        }

        // Signed distance from a point to the box surface, with the nearest surface point and the outward normal there.
        public float BoxDistance(Vector3 p, out Vector3 surface, out Vector3 normal)
        {
            Vector3 d = p - Center;
            Vector3 l = new Vector3(Vector3.Dot(d, AxisX), Vector3.Dot(d, AxisY), Vector3.Dot(d, AxisZ));
            Vector3 q = new Vector3(Mathf.Clamp(l.x, -Half.x, Half.x), Mathf.Clamp(l.y, -Half.y, Half.y), Mathf.Clamp(l.z, -Half.z, Half.z));
            Vector3 diff = l - q;
            float outside = diff.magnitude;
            if (outside > 1E-7f)
            {
                surface = Center + AxisX * q.x + AxisY * q.y + AxisZ * q.z;
                normal = (AxisX * diff.x + AxisY * diff.y + AxisZ * diff.z) / outside;
                return outside;
            }
            // Inside: the nearest face.
            int best = 0;
            float bestGap = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = Half[i] - Mathf.Abs(l[i]);
                if (gap < bestGap)
                {
                    bestGap = gap;
                    best = i;
                }
            }
            float sign = l[best] >= 0f ? 1f : -1f;
            normal = Axis(best) * sign;
            surface = p + normal * bestGap;
            return -bestGap;
        }

        // Signed distance from a segment to the box (a convex function along the segment, so a ternary search finds it).
        public float BoxSegmentDistance(Vector3 a, Vector3 b, out Vector3 segPoint, out Vector3 surface, out Vector3 normal)
        {
            float lo = 0f;
            float hi = 1f;
            if ((b - a).sqrMagnitude > 1E-12f)
            {
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f;
                    float m2 = hi - (hi - lo) / 3f;
                    Vector3 s;
                    Vector3 n;
                    float d1 = BoxDistance(Vector3.LerpUnclamped(a, b, m1), out s, out n);
                    float d2 = BoxDistance(Vector3.LerpUnclamped(a, b, m2), out s, out n);
                    if (d1 <= d2)
                    {
                        hi = m2;
                    }
                    else
                    {
                        lo = m1;
                    }
                }
            }
            segPoint = Vector3.LerpUnclamped(a, b, (lo + hi) * 0.5f);
            return BoxDistance(segPoint, out surface, out normal);
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1E-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // Closest points between segments p1..q1 and p2..q2.
        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = d1.sqrMagnitude;
            float e = d2.sqrMagnitude;
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a < 1E-12f && e < 1E-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a < 1E-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1E-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1E-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Signed distance between this shape and a segment a..b of the given radius: the nearest point on this
        // shape and the normal pointing from this shape toward the segment.
        public float DistanceToSegment(Vector3 a, Vector3 b, float radius, out Vector3 surface, out Vector3 normal)
        {
            if (IsBox)
            {
                Vector3 segPoint;
                float d = BoxSegmentDistance(a, b, out segPoint, out surface, out normal);
                return d - radius;
            }
            Vector3 c1;
            Vector3 c2;
            ClosestSegmentSegment(P0, P1, a, b, out c1, out c2);
            Vector3 diff = c2 - c1;
            float dist = diff.magnitude;
            if (dist > 1E-7f)
            {
                normal = diff / dist;
            }
            else
            {
                normal = (a + b) * 0.5f - Center;
                normal = normal.sqrMagnitude > 1E-12f ? normal.normalized : Vector3.up;
            }
            surface = c1 + normal * Radius;
            return dist - Radius - radius;
        }

        // Contact of shape a against shape b: normal pushes a out of b, depth > 0 when they overlap; true when
        // they are closer than margin.
        public static bool Contact(PhysicsShape a, PhysicsShape b, float margin, out Vector3 normal, out float depth, out Vector3 point)
        {
            if (!a.IsBox)
            {
                Vector3 surface;
                float d = b.DistanceToSegment(a.P0, a.P1, a.Radius, out surface, out normal);
                depth = -d;
                point = surface - normal * (depth * 0.5f);
                return depth >= -margin;
            }
            if (!b.IsBox)
            {
                Vector3 surface;
                float d = a.DistanceToSegment(b.P0, b.P1, b.Radius, out surface, out normal);
                normal = -normal;
                depth = -d;
                point = surface + normal * (depth * 0.5f);
                return depth >= -margin;
            }
            return BoxBox(a, b, margin, out normal, out depth, out point);
        }

        // Separating-axis test of two boxes; the contact point is the mean of the corners inside the other box.
        static bool BoxBox(PhysicsShape a, PhysicsShape b, float margin, out Vector3 normal, out float depth, out Vector3 point)
        {
            Vector3 t = a.Center - b.Center;
            normal = Vector3.up;
            depth = float.MaxValue;
            point = (a.Center + b.Center) * 0.5f;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis;
                bool edge = i >= 6;
                if (i < 3)
                {
                    axis = a.Axis(i);
                }
                else if (i < 6)
                {
                    axis = b.Axis(i - 3);
                }
                else
                {
                    axis = Vector3.Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));
                    if (axis.sqrMagnitude < 1E-6f)
                    {
                        continue;
                    }
                    axis = axis.normalized;
                }
                float overlap = a.Project(axis) + b.Project(axis) - Mathf.Abs(Vector3.Dot(t, axis));
                if (overlap < -margin)
                {
                    return false;
                }
                // Edge axes win only when clearly shallower than the face axes.
                float compare = edge ? overlap * 1.05f + 1E-3f : overlap;
                if (compare < depth)
                {
                    depth = overlap;
                    normal = Vector3.Dot(t, axis) >= 0f ? axis : -axis;
                }
            }
            // This stub produces a single averaged contact point for two boxes, whereas Unity
            // reports several contact points when boxes touch.
            Vector3 sum = Vector3.zero;
            int count = 0;
            for (int i = 0; i < 8; i++)
            {
                Vector3 ca = a.Corner(i);
                Vector3 s;
                Vector3 n;
                if (b.BoxDistance(ca, out s, out n) <= margin)
                {
                    sum += ca;
                    count++;
                }
                Vector3 cb = b.Corner(i);
                if (a.BoxDistance(cb, out s, out n) <= margin)
                {
                    sum += cb;
                    count++;
                }
            }
            if (count > 0)
            {
                point = sum / count;
            }
            else
            {
                point = (a.Support(-normal) + b.Support(normal)) * 0.5f;
            }
            return true;
        }

        float Project(Vector3 axis)
        {
            return Half.x * Mathf.Abs(Vector3.Dot(AxisX, axis)) + Half.y * Mathf.Abs(Vector3.Dot(AxisY, axis)) + Half.z * Mathf.Abs(Vector3.Dot(AxisZ, axis));
        }

        Vector3 Corner(int i)
        {
            return Center + AxisX * ((i & 1) == 0 ? -Half.x : Half.x) + AxisY * ((i & 2) == 0 ? -Half.y : Half.y)
                + AxisZ * ((i & 4) == 0 ? -Half.z : Half.z);
        }

        Vector3 Support(Vector3 dir)
        {
            return Center + AxisX * (Vector3.Dot(AxisX, dir) >= 0f ? Half.x : -Half.x)
                + AxisY * (Vector3.Dot(AxisY, dir) >= 0f ? Half.y : -Half.y)
                + AxisZ * (Vector3.Dot(AxisZ, dir) >= 0f ? Half.z : -Half.z);
        }

        // Ray (unit direction) against the shape from outside; false when the origin is inside or it misses.
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (IsBox)
            {
                Vector3 d = origin - Center;
                float tMin = float.NegativeInfinity;
                float tMax = float.PositiveInfinity;
                int hitAxis = 0;
                float hitSign = 1f;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 axis = Axis(i);
                    float o = Vector3.Dot(d, axis);
                    float v = Vector3.Dot(dir, axis);
                    if (Mathf.Abs(v) < 1E-9f)
                    {
                        if (o < -Half[i] || o > Half[i])
                        {
                            return false;
                        }
                        continue;
                    }
                    float t1 = (-Half[i] - o) / v;
                    float t2 = (Half[i] - o) / v;
                    float enterSign = -1f;
                    if (t1 > t2)
                    {
                        float tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                        enterSign = 1f;
                    }
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        hitAxis = i;
                        hitSign = enterSign;
                    }
                    tMax = Mathf.Min(tMax, t2);
                    if (tMin > tMax)
                    {
                        return false;
                    }
                }
                if (tMin < 0f || tMin > maxDistance)
                {
                    return false;
                }
                distance = tMin;
                normal = Axis(hitAxis) * hitSign;
                return true;
            }
            // Capsule or sphere: the nearest of the end spheres and the side cylinder.
            if ((origin - ClosestOnSegment(P0, P1, origin)).sqrMagnitude <= Radius * Radius)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            RaySphere(origin, dir, P0, ref best);
            RaySphere(origin, dir, P1, ref best);
            Vector3 axisSeg = P1 - P0;
            float len = axisSeg.magnitude;
            if (len > 1E-6f)
            {
                Vector3 ax = axisSeg / len;
                Vector3 m = origin - P0;
                Vector3 dPerp = dir - ax * Vector3.Dot(dir, ax);
                Vector3 mPerp = m - ax * Vector3.Dot(m, ax);
                float qa = dPerp.sqrMagnitude;
                float qb = 2f * Vector3.Dot(dPerp, mPerp);
                float qc = mPerp.sqrMagnitude - Radius * Radius;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1E-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    if (t >= 0f && t < best)
                    {
                        float along = Vector3.Dot(m + dir * t, ax);
                        if (along >= 0f && along <= len)
                        {
                            best = t;
                        }
                    }
                }
            }
            if (best > maxDistance)
            {
                return false;
            }
            distance = best;
            Vector3 hit = origin + dir * best;
            normal = (hit - ClosestOnSegment(P0, P1, hit)).normalized;
            return true;
        }

        void RaySphere(Vector3 origin, Vector3 dir, Vector3 center, ref float best)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, dir);
            float c = m.sqrMagnitude - Radius * Radius;
            float disc = b * b - c;
            if (disc < 0f)
            {
                return;
            }
            float t = -b - Mathf.Sqrt(disc);
            if (t >= 0f && t < best)
            {
                best = t;
            }
        }

        // Sweeps a segment a..b of the given radius along dir (unit) by conservative advancement.
        // Returns false on a miss; startOverlap is true when they overlap before moving.
        public bool Sweep(Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance,
            out float distance, out Vector3 point, out Vector3 normal, out bool startOverlap)
        {
            distance = 0f;
            startOverlap = false;
            float t = 0f;
            for (int i = 0; i < 200; i++)
            {
                Vector3 move = dir * t;
                float d = DistanceToSegment(a + move, b + move, radius, out point, out normal);
                if (i == 0 && d <= 0f)
                {
                    startOverlap = true;
                    return true;
                }
                if (d < 1E-4f)
                {
                    distance = t;
                    return true;
                }
                t += d;
                if (t > maxDistance)
                {
                    return false;
                }
            }
            point = Vector3.zero;
            normal = Vector3.zero;
            return false;
        }
    }
}
