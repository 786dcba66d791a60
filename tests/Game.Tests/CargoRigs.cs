// Test rigs: objects made of the game's own classes, with the fields a saved prefab carries.
using System;
using System.Reflection;
using UnityEngine;

public static class CargoRigs
{
    /// <summary>
    /// An object that stays inactive until Activate, so its scripts wake with their fields set.
    /// </summary>
    public static GameObject Inactive(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
            go.SetActive(true);
        }
        return go;
    }

    public static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        Serialized(c, 0);
        return c;
    }

    /// <summary>
    /// The engine's serializer never leaves a saved array, list, string or serializable class null.
    /// </summary>
    public static void Serialized(object obj, int depth)
    {
        for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.IsInitOnly)
                {
                    continue;
                }
                Type ft = f.FieldType;
                object value = f.GetValue(obj);
                if (value != null)
                {
                    continue;
                }
                if (ft == typeof(string))
                {
                    f.SetValue(obj, "");
                }
                else if (ft.IsArray)
                {
                    f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                {
                    f.SetValue(obj, Activator.CreateInstance(ft));
                }
                else if (ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsSerializable && depth < 3 &&
                    ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    object inner = Activator.CreateInstance(ft);
                    Serialized(inner, depth + 1);
                    f.SetValue(obj, inner);
                }
            }
        }
    }
}
