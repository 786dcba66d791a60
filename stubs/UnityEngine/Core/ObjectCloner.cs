// Stands in for the Unity engine's Instantiate copying: a GameObject's whole hierarchy is cloned. Each
// component is made new (field initializers run) and gets a copy of every field holding data - values,
// strings, engine object references, arrays, List<>s and [Serializable] data objects, the last three
// copied as the engine's serializer copies them - with references into the source hierarchy pointed at
// the clone's counterparts. Other reference fields (dictionaries, linked lists, delegates, helper
// objects) keep their initializer values, so a clone never shares them with its source. Other objects
// (materials, meshes...) are copied memberwise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_Data = new Dictionary<Type, bool>();
        static readonly MethodInfo s_MemberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Component comp = original as Component;
            GameObject source = comp != null ? comp.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original.CloneMemberwise();
                copy.name = original.name + "(Clone)";
                CopyFields(copy, new Dictionary<object, object>(), visited);
                copy.OnAfterClone(original);
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneGameObject(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyComponentFields(pair.Key, pair.Value, map, visited);
            }
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                pair.Value.OnAfterClone(pair.Key);
            }

            Transform rootTrans = root.transform;
            if (hasPose)
            {
                rootTrans.localPosition = position;
                rootTrans.localRotation = rotation;
            }
            else
            {
                rootTrans.localPosition = source.transform.position;
                rootTrans.localRotation = source.transform.rotation;
            }
            EngineLoop.RegisterClone(root);
            return comp != null ? (Object)map[comp] : root;
        }

        static GameObject CloneGameObject(GameObject src, Transform parentClone, Dictionary<object, object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;

            Transform srcTrans = src.transform;
            Transform trans = go.transform;
            trans.CopyLocalFrom(srcTrans);
            map[srcTrans] = trans;
            if (parentClone != null)
            {
                trans.LinkToParent(parentClone);
            }

            foreach (Component c in src.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                Behaviour behaviour = c as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            for (int i = 0; i < srcTrans.childCount; i++)
            {
                CloneGameObject(srcTrans.GetChild(i).gameObject, trans, map, pairs);
            }
            return go;
        }

        // Every field declared below the engine's base classes; a serializable data object gets all of them.
        static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
                    t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject))
                {
                    break;
                }
                list.AddRange(t.GetFields(FieldFlags));
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        static void CopyFields(object obj, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            foreach (FieldInfo f in GetFields(obj.GetType()))
            {
                if (IsPlain(f.FieldType))
                {
                    continue;
                }
                object value = f.GetValue(obj);
                if (value == null)
                {
                    continue;
                }
                object copy = CopyValue(value, map, visited);
                if (!ReferenceEquals(copy, value) || value.GetType().IsValueType)
                {
                    f.SetValue(obj, copy);
                }
            }
        }

        static void CopyComponentFields(Component source, Component copy, Dictionary<object, object> map,
            Dictionary<object, object> visited)
        {
            foreach (FieldInfo f in GetFields(source.GetType()))
            {
                object value = f.GetValue(source);
                // Every instance field whose declared or runtime type counts as data is copied,
                // including private fields without SerializeField, readonly fields and
                // NonSerialized fields; Unity copies only serialized fields and leaves the others
                // at their initializer values.
                if (IsData(f.FieldType) || (value != null && IsData(value.GetType())))
                {
                    f.SetValue(copy, CopyValue(value, map, visited));
                }
            }
        }

        // What the engine's serializer copies.
        static bool IsData(Type t)
        {
            bool data;
            if (!s_Data.TryGetValue(t, out data))
            {
                data = ComputeIsData(t);
                s_Data[t] = data;
            }
            return data;
        }

        static bool ComputeIsData(Type t)
        {
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray ||
                (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || IsSerializableData(t);
        }

        static object CopyValue(object value, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            // A null field stays null in the copy; Unity's serializer instead gives a null field
            // of a [Serializable] class a new instance.
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (IsPlain(t))
            {
                return value;
            }
            if (!t.IsValueType && visited.TryGetValue(value, out mapped))
            {
                return mapped;
            }

            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                visited[value] = copy;
                // Arrays of rank above one are also cloned here, with their elements kept as they
                // are; Unity does not serialize such arrays, so its clone keeps the field's
                // initializer value.
                if (array.Rank == 1 && !IsPlain(t.GetElementType()))
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(CopyValue(copy.GetValue(i), map, visited), i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                visited[value] = copy;
                bool plain = IsPlain(t.GetGenericArguments()[0]);
                foreach (object item in source)
                {
                    copy.Add(plain ? item : CopyValue(item, map, visited));
                }
                return copy;
            }
            if (t.IsValueType)
            {
                // value is already a boxed copy of the struct
                CopyFields(value, map, visited);
                return value;
            }
            if (IsData(t))
            {
                // The object is cloned as its runtime type, and one instance reached from several
                // fields is copied once and stays shared through visited; Unity serializes such
                // fields inline by their declared type, so a derived object comes back as the base
                // type and each field gets its own copy.
                object copy = s_MemberwiseClone.Invoke(value, null);
                visited[value] = copy;
                CopyFields(copy, map, visited);
                return copy;
            }
            return value;
        }

        // [Serializable] classes of the game (not the framework's collections): the engine copies them by value.
        static bool IsSerializableData(Type t)
        {
            if (t.IsValueType || !t.IsDefined(typeof(SerializableAttribute), false) ||
                typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            string assembly = t.Assembly.GetName().Name;
            return assembly != "System.Private.CoreLib" && assembly != "mscorlib" && assembly != "netstandard" &&
                !assembly.StartsWith("System.") && !assembly.StartsWith("Microsoft.");
        }

        // Holds no references: copying the value copies everything.
        static bool IsPlain(Type t)
        {
            bool plain;
            if (s_Plain.TryGetValue(t, out plain))
            {
                return plain;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsPointer)
            {
                plain = true;
            }
            else if (t.IsValueType && !t.IsGenericTypeDefinition)
            {
                s_Plain[t] = true;   // guards against recursion while the fields are examined
                plain = true;
                for (Type k = t; k != null && k != typeof(ValueType); k = k.BaseType)
                {
                    foreach (FieldInfo f in k.GetFields(FieldFlags))
                    {
                        if (!IsPlain(f.FieldType))
                        {
                            plain = false;
                        }
                    }
                }
            }
            else
            {
                plain = false;
            }
            s_Plain[t] = plain;
            return plain;
        }
    }
}
