// Stands in for the Unity engine's Transform (and the Space enum): parent and ordered children, local
// position/rotation/scale as the source of truth, world values through the parent chain of TRS
// matrices (exact with non-uniform scale), and the engine's Rotate/RotateAround/Translate/LookAt.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();
        // The engine hands back the euler angles last set while the rotation is unchanged.
        Vector3 m_EulerHint;
        Quaternion m_EulerHintRotation;
        bool m_HasEulerHint;

        internal Transform()
        {
        }

        // ---------- local values ----------

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get
            {
                if (m_HasEulerHint && m_LocalRotation.Equals(m_EulerHintRotation))
                {
                    return m_EulerHint;
                }
                return m_LocalRotation.eulerAngles;
            }
            set
            {
                m_LocalRotation = Quaternion.Euler(value);
                m_EulerHint = value;
                m_EulerHintRotation = m_LocalRotation;
                m_HasEulerHint = true;
            }
        }

        internal void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
            m_EulerHint = src.m_EulerHint;
            m_EulerHintRotation = src.m_EulerHintRotation;
            m_HasEulerHint = src.m_HasEulerHint;
        }

        // ---------- hierarchy ----------

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        // With worldPositionStays the world position, rotation and scale are kept.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent))
            {
                return;
            }
            for (Transform t = p; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: '" + name + "' can not become a child of itself or of its children.");
                    return;
                }
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Matrix4x4 worldMatrix = localToWorldMatrix;

            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = null;
            if (p != null)
            {
                LinkToParent(p);
            }

            if (worldPositionStays)
            {
                Matrix4x4 local = worldMatrix;
                if (p != null)
                {
                    m_LocalPosition = p.worldToLocalMatrix.MultiplyPoint3x4(worldPos);
                    m_LocalRotation = Quaternion.Inverse(p.rotation) * worldRot;
                    local = p.worldToLocalMatrix * worldMatrix;
                }
                else
                {
                    m_LocalPosition = worldPos;
                    m_LocalRotation = worldRot;
                }
                Matrix4x4 scale = Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) * local;
                m_LocalScale = new Vector3(scale.m00, scale.m11, scale.m22);
            }
            EngineLoop.HierarchyChanged(gameObject, wasActive);
        }

        internal void LinkToParent(Transform p)
        {
            m_Parent = p;
            p.m_Children.Add(this);
        }

        internal void UnlinkFromParent()
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = null;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An out-of-range index throws the list's ArgumentOutOfRangeException here; the engine
            // throws its own exception for a child index out of bounds.
            return m_Children[index];
        }

        public void DetachChildren()
        {
            while (m_Children.Count > 0)
            {
                m_Children[m_Children.Count - 1].SetParent(null, true);
            }
        }

        // A child by name, or a descendant by path ("Child/Grandchild"); inactive ones too.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in t.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        // Walks the children by index, as the engine's enumerator does.
        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        sealed class Enumerator : IEnumerator
        {
            readonly Transform m_Outer;
            int m_Index = -1;

            internal Enumerator(Transform outer)
            {
                m_Outer = outer;
            }

            public object Current
            {
                get { return m_Outer.GetChild(m_Index); }
            }

            public bool MoveNext()
            {
                return ++m_Index < m_Outer.childCount;
            }

            public void Reset()
            {
                m_Index = -1;
            }
        }

        // ---------- world values ----------

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 inv = new Vector3(Reciprocal(m_LocalScale.x), Reciprocal(m_LocalScale.y),
                    Reciprocal(m_LocalScale.z));
                Matrix4x4 local = Matrix4x4.Scale(inv) * Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) *
                    Matrix4x4.Translate(-m_LocalPosition);
                return m_Parent == null ? local : local * m_Parent.worldToLocalMatrix;
            }
        }

        static float Reciprocal(float v)
        {
            return v != 0f ? 1f / v : 0f;
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return localToWorldMatrix.MultiplyPoint3x4(p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(p);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        // ---------- movement ----------

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion eulerRot = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = m_LocalRotation * eulerRot;
            }
            else
            {
                Quaternion rot = rotation;
                rotation = rot * (Quaternion.Inverse(rot) * eulerRot * rot);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        // The axis is in local space for Space.Self, in world space for Space.World.
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                position += TransformDirection(translation);
            }
            else
            {
                position += translation;
            }
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }
    }
}
