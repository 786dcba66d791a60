// Stands in for the Unity engine's Object: base of every engine object, with name, instance id,
// the "destroyed objects compare equal to null" rule, Instantiate, Destroy and FindObject(s)OfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId = 1;

        int m_InstanceId;
        string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceId = s_NextInstanceId++;
        }

        // A component's name is its GameObject's name, as in the engine.
        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }

        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        // Alive: not destroyed (Destroy takes effect at the end of the frame).
        internal bool IsAlive
        {
            get { return !m_Destroyed; }
        }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return !a.IsAlive;
            }
            if (aNull)
            {
                return !b.IsAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareBaseObjects(exists, null);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // A fresh id and a live state for a memberwise copy.
        internal Object CloneMemberwise()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceId = s_NextInstanceId++;
            copy.m_Destroyed = false;
            return copy;
        }

        // Called on each copy made by Instantiate, after its fields were copied and remapped.
        internal virtual void OnAfterClone(Object original) { }

        // ---------- Instantiate ----------

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, true, position, rotation);
        }

        // ---------- Destroy ----------

        // Deferred to the end of the frame (or later with a delay), as in the engine.
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        // ---------- Find ----------

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in EngineLoop.EnumerateLiveObjects(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.EnumerateLiveObjects(typeof(T)))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }
    }
}
