// Stands in for the Unity engine's WheelCollider (with WheelHit, WheelFrictionCurve and JointSpring): a suspension
// ray down from the wheel's centre whose spring, motor, brake and sideways grip push the attached rigidbody.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct JointSpring
    {
        public float spring;
        public float damper;
        // 0 = the spring rests fully extended, 1 = fully compressed.
        public float targetPosition;
    }

    public struct WheelFrictionCurve
    {
        // Scales the grip (0 = none).
        public float stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        // Suspension force along the wheel's up, in newtons.
        public float force;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float mass = 20f;
        public float wheelDampingRate = 0.25f;
        public float forceAppPointDistance;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1f };

        bool grounded;
        WheelHit groundHit;
        float extension = -1f;
        float angularSpeed;
        float spinAngle;

        public bool isGrounded
        {
            get { return grounded; }
        }

        // Revolutions per minute of the wheel.
        public float rpm
        {
            get { return angularSpeed * 60f / (2f * Mathf.PI); }
        }

        // This wheel's share of the body's mass, so that the shares balance the body about its centre of mass.
        public float sprungMass
        {
            get
            {
                Rigidbody body = attachedRigidbody;
                if (body == null)
                {
                    return 0f;
                }
                List<WheelCollider> wheels = new List<WheelCollider>();
                foreach (WheelCollider w in body.GetComponentsInChildren<WheelCollider>())
                {
                    if (w.enabled && w.attachedRigidbody == body)
                    {
                        wheels.Add(w);
                    }
                }
                float[] shares = SprungMasses(body, wheels);
                int index = wheels.IndexOf(this);
                return index >= 0 ? shares[index] : 0f;
            }
        }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = groundHit;
            return grounded;
        }

        // Wheel centre at its current suspension travel, turned by steering and spin.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            float ext = extension < 0f ? suspensionDistance : extension;
            pos = transform.position - transform.up * ext;
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f) * Quaternion.Euler(spinAngle, 0f, 0f);
        }

        // Splits the body's mass over its wheels: as even as possible while the weighted wheel positions stay at
        // the centre of mass (least-squares, in the body's horizontal plane).
        internal static float[] SprungMasses(Rigidbody body, List<WheelCollider> wheels)
        {
            int n = wheels.Count;
            float[] w = new float[n];
            if (n == 0)
            {
                return w;
            }
            float m = body.mass;
            Vector3 com = body.centerOfMass;
            double sx = 0, sz = 0, sxx = 0, szz = 0, sxz = 0;
            double[] xs = new double[n];
            double[] zs = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 local = body.transform.InverseTransformPoint(wheels[i].transform.position) - com;
                xs[i] = local.x;
                zs[i] = local.z;
                sx += xs[i];
                sz += zs[i];
                sxx += xs[i] * xs[i];
                szz += zs[i] * zs[i];
                sxz += xs[i] * zs[i];
            }
            double eps = 1e-6 * (sxx + szz + 1.0);
            double[,] g = { { n, sx, sz }, { sx, sxx + eps, sxz }, { sz, sxz, szz + eps } };
            double[] rhs = { 0.0, -m / n * sx, -m / n * sz };
            double[] lambda = Solve3(g, rhs);
            double total = 0;
            for (int i = 0; i < n; i++)
            {
                double share = m / n + lambda[0] + lambda[1] * xs[i] + lambda[2] * zs[i];
                w[i] = (float)System.Math.Max(0.0, share);
                total += w[i];
            }
            for (int i = 0; i < n; i++)
            {
                w[i] = total > 0 ? (float)(w[i] * m / total) : m / n;
            }
            return w;
        }

        static double[] Solve3(double[,] a, double[] b)
        {
            double det = a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1]) - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
                + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
            double[] x = new double[3];
            if (System.Math.Abs(det) < 1e-12)
            {
                return x;
            }
            for (int col = 0; col < 3; col++)
            {
                double[,] c = (double[,])a.Clone();
                for (int row = 0; row < 3; row++)
                {
                    c[row, col] = b[row];
                }
                x[col] = (c[0, 0] * (c[1, 1] * c[2, 2] - c[1, 2] * c[2, 1]) - c[0, 1] * (c[1, 0] * c[2, 2] - c[1, 2] * c[2, 0])
                    + c[0, 2] * (c[1, 0] * c[2, 1] - c[1, 1] * c[2, 0])) / det;
            }
            return x;
        }

        // The suspension ray: along -up from the centre over suspensionDistance + radius, not hitting its own body.
        internal void UpdateContact(Rigidbody body)
        {
            Vector3 up = transform.up;
            RaycastHit hit;
            grounded = Physics.RaycastIgnoring(transform.position, -up, out hit, suspensionDistance + radius, body);
            if (grounded)
            {
                extension = Mathf.Clamp(hit.distance - radius, 0f, suspensionDistance);
                groundHit.point = hit.point;
                groundHit.normal = hit.normal;
                groundHit.collider = hit.collider;
                groundHit.force = 0f;
            }
            else
            {
                extension = suspensionDistance;
                groundHit = new WheelHit();
            }
        }

        // Spring, damper, motor, brake and grip at the contact, applied to the body (and opposite to a ground body).
        // pendingDv: the velocity change the body's other forces and gravity bring this step.
        internal void ApplyForces(Rigidbody body, float sprung, int groundedWheels, Vector3 pendingDv, float dt)
        {
            float inertia = 0.5f * mass * radius * radius;
            if (!grounded || body == null || !body.IsDynamic)
            {
                // A free wheel: motor, damping and brake change its spin.
                if (inertia > 0f)
                {
                    angularSpeed += (motorTorque - wheelDampingRate * angularSpeed) / inertia * dt;
                    float brakeDelta = brakeTorque / inertia * dt;
                    angularSpeed = Mathf.Abs(angularSpeed) <= brakeDelta ? 0f : angularSpeed - Mathf.Sign(angularSpeed) * brakeDelta;
                }
                spinAngle = Mathf.Repeat(spinAngle + angularSpeed * Mathf.Rad2Deg * dt, 360f);
                return;
            }
            Vector3 up = transform.up;
            Vector3 n = groundHit.normal;
            Vector3 contact = groundHit.point;
            Rigidbody ground = groundHit.collider != null ? groundHit.collider.attachedRigidbody : null;
            Vector3 v = body.GetPointVelocity(contact) - (ground != null ? ground.GetPointVelocity(contact) : Vector3.zero);

            // Suspension: compression from full extension (beyond it when bottomed out); the sprung weight plus the
            // spring about its target travel, plus the damper.
            float dist = Vector3.Dot(contact - transform.position, -up);
            float compression = suspensionDistance + radius - dist;
            float share = groundedWheels > 0 ? 1f / groundedWheels : 1f;
            float weight = body.useGravity ? sprung * Physics.gravity.magnitude : 0f;
            float compressionSpeed = -Vector3.Dot(v, up);
            float damping = suspensionSpring.damper * compressionSpeed;
            // The damper at most stops this wheel's share of the compression speed within the step (stays stable).
            float invMassUp = body.InverseMassAt(contact, up);
            if (invMassUp > 0f)
            {
                float maxDamping = Mathf.Abs(compressionSpeed) / invMassUp * share / dt;
                damping = Mathf.Clamp(damping, -maxDamping, maxDamping);
            }
            float springForce = weight + suspensionSpring.spring * (compression - suspensionSpring.targetPosition * suspensionDistance) + damping;
            springForce = Mathf.Max(0f, springForce);
            groundHit.force = springForce;

            // Wheel directions on the ground: forward turned by the steering, sideways across it.
            Vector3 fwd = Quaternion.AngleAxis(steerAngle, up) * transform.forward;
            fwd = (fwd - n * Vector3.Dot(fwd, n)).normalized;
            Vector3 side = Vector3.Cross(n, fwd);
            float vFwd = Vector3.Dot(v, fwd);
            float vSide = Vector3.Dot(v, side);

            // Motor and brake: torque over radius. Like static friction, the brake holds (up to its torque)
            // against this wheel's share of the rolling and of the coming push along the wheel (the body's
            // other forces, gravity on a slope), and against its own motor and its spring's push along the
            // ground (the spring leans with the body); it cannot reverse the roll.
            float longForce = radius > 0f ? motorTorque / radius : 0f;
            float invMassFwd = body.InverseMassAt(contact, fwd);
            if (brakeTorque > 0f && radius > 0f && invMassFwd > 0f)
            {
                float toStop = (vFwd / invMassFwd + Vector3.Dot(pendingDv, fwd) * body.mass) * share / dt + longForce
                    + springForce * Vector3.Dot(up, fwd);
                longForce -= Mathf.Sign(toStop) * Mathf.Min(brakeTorque / radius, Mathf.Abs(toStop));
            }
            float longLimit = forwardFriction.stiffness * springForce;
            longForce = Mathf.Clamp(longForce, -longLimit, longLimit);

            // Sideways grip: cancels this wheel's share of the lateral slip, limited by the load.
            float invMassSide = body.InverseMassAt(contact, side);
            float sideForce = 0f;
            if (invMassSide > 0f)
            {
                float stiffness = sidewaysFriction.stiffness;
                sideForce = -vSide / invMassSide * share / dt * Mathf.Min(stiffness, 1f);
                float sideLimit = stiffness * springForce;
                sideForce = Mathf.Clamp(sideForce, -sideLimit, sideLimit);
            }

            Vector3 force = up * springForce + fwd * longForce + side * sideForce;
            body.AddForceAtPosition(force, contact + up * forceAppPointDistance);
            if (ground != null && ground.IsDynamic)
            {
                ground.AddForceAtPosition(-force, contact);
            }

            // A grounded wheel rolls with the ground.
            angularSpeed = radius > 0f ? vFwd / radius : 0f;
            spinAngle = Mathf.Repeat(spinAngle + angularSpeed * Mathf.Rad2Deg * dt, 360f);
        }
    }
}
