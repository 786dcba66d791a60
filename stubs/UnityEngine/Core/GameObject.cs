// Stands in for the Unity engine's GameObject: components (with a Transform always first), activity,
// layer and tag, component queries, SendMessage/BroadcastMessage/SendMessageUpwards, Find and
// CreatePrimitive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        // Set on the root of a prefab asset: not in the scene, never active, gets no callbacks.
        internal bool m_IsPrefab;
        readonly Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            m_Components.Add(m_Transform);
            if (register)
            {
                EngineLoop.RegisterGameObject(this);
                m_Transform.OnComponentCreated();
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// Any int is kept as the layer here; Unity accepts only 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken as a tag here; Unity throws for a tag that is not defined in the
            // project's tag list.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            // An undefined tag simply compares false here, where Unity logs an error for it.
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                {
                    GameObject go = t.gameObject;
                    if (!go.m_ActiveSelf || go.m_IsPrefab || go.m_Destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsPrefabAsset
        {
            get { return m_Transform.root.gameObject.m_IsPrefab; }
        }

        public void SetActive(bool value)
        {
            EngineLoop.SetActive(this, value);
        }

        // ---------- components ----------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) ||
                componentType.IsAbstract || componentType == typeof(Transform))
            {
                Debug.LogError("AddComponent: '" + componentType + "' can not be added to '" + name + "'.");
                return null;
            }
            // [RequireComponent] types are added first, as the engine does.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (required == null || GetComponent(required) != null)
                    {
                        continue;
                    }
                    if (required.IsAbstract)
                    {
                        Debug.LogError("Adding component failed. Add required component of type '" + required.Name +
                            "' or any of its derived classes first.");
                        return null;
                    }
                    AddComponent(required);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            m_Components.Add(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T && !c.m_Destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            CollectComponents(found);
            return found.ToArray();
        }

        void CollectComponents<T>(List<T> found)
        {
            foreach (Component c in m_Components)
            {
                if (c is T && !c.m_Destroyed)
                {
                    found.Add((T)(object)c);
                }
            }
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        // Depth first, this object first; inactive objects only with includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(m_Transform, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            t.gameObject.CollectComponents(found);
            for (int i = 0; i < t.childCount; i++)
            {
                CollectInChildren(t.GetChild(i), includeInactive, found);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        // This object or the nearest parent with one, on active objects only (as in the engine).
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        // ---------- messages ----------

        public void SendMessage(string methodName)
        {
            Messages.Send(this, methodName, false, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(this, methodName, false, null, options);
        }

        public void SendMessage(string methodName, object value)
        {
            Messages.Send(this, methodName, true, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.Send(this, methodName, true, value, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Messages.Broadcast(this, methodName, false, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null,
            SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Messages.Broadcast(this, methodName, true, parameter, options);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            Messages.Upwards(this, methodName, false, null, options);
        }

        public void SendMessageUpwards(string methodName, object value = null,
            SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Messages.Upwards(this, methodName, true, value, options);
        }

        // ---------- static ----------

        // An active object by name, or by path from a root object ("Root/Child").
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool isPath = parts.Length > 1;
            int first = name.StartsWith("/") ? 1 : 0;
            foreach (GameObject go in EngineLoop.SceneGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (!isPath)
                {
                    if (go.name == name)
                    {
                        return go;
                    }
                    continue;
                }
                if (go.transform.parent != null || go.name != parts[first])
                {
                    continue;
                }
                Transform found = go.transform.Find(string.Join("/", parts, first + 1, parts.Length - first - 1));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        // A named object with a MeshFilter (a mesh of the primitive's size), a MeshRenderer and the
        // collider the engine gives that primitive.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Each call makes a fresh mesh with only a name and bounds, and no vertices or
            // triangles; Unity gives every primitive of a kind its shared built-in mesh with real
            // geometry.
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    size = new Vector3(1f, 2f, 1f);
                    break;
                case PrimitiveType.Plane:
                    size = new Vector3(10f, 0f, 10f);
                    break;
                case PrimitiveType.Quad:
                    size = new Vector3(1f, 1f, 0f);
                    break;
                default:
                    size = Vector3.one;
                    break;
            }
            mesh.bounds = new Bounds(Vector3.zero, size);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }
    }
}
