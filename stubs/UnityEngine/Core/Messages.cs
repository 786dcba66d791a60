// Stands in for the Unity engine's script messages: SendMessageOptions and the lookup of a message
// method by name on a script's concrete type (any access level, inherited, virtual overrides),
// cached per type; an exception thrown by the method is logged and the caller goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    internal static class Messages
    {
        const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods =
            new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // Instance methods of that name, most derived first (an override hides what it overrides).
        static MethodInfo[] MethodsNamed(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_Methods[type] = byName;
            }
            MethodInfo[] methods;
            if (byName.TryGetValue(name, out methods))
            {
                return methods;
            }
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(MethodFlags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1)
                    {
                        continue;
                    }
                    MethodInfo baseDef = m.GetBaseDefinition();
                    bool hidden = false;
                    foreach (MethodInfo known in list)
                    {
                        if (known.GetBaseDefinition() == baseDef)
                        {
                            hidden = true;
                        }
                    }
                    if (!hidden)
                    {
                        list.Add(m);
                    }
                }
            }
            methods = list.ToArray();
            byName[name] = methods;
            return methods;
        }

        // The parameterless message method, or null.
        internal static MethodInfo Find(Type type, string name)
        {
            foreach (MethodInfo m in MethodsNamed(type, name))
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            return null;
        }

        // With an argument: a one-parameter method taking it, else a parameterless one.
        static MethodInfo FindForArgument(Type type, string name, bool hasArg, object arg, out bool passArg)
        {
            passArg = false;
            if (hasArg)
            {
                foreach (MethodInfo m in MethodsNamed(type, name))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1)
                    {
                        continue;
                    }
                    Type pt = ps[0].ParameterType;
                    if (arg == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(arg))
                    {
                        passArg = true;
                        return m;
                    }
                }
            }
            return Find(type, name);
        }

        // Calls a method on a script; an exception is logged, as the engine does.
        internal static object Invoke(MonoBehaviour target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // An animation event: each script's method of that name gets the event's parameter of the
        // method's parameter type (float, int, string, the event, else the object reference), or none.
        internal static void SendAnimationEvent(GameObject go, AnimationEvent e)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                MethodInfo[] methods = MethodsNamed(mb.GetType(), e.functionName);
                // Scripts without a method of this name are skipped, and nothing is logged even
                // when no script on the object has one, whereas Unity logs a no-receiver error for
                // such an animation event.
                if (methods.Length == 0)
                {
                    continue;
                }
                ParameterInfo[] ps = methods[0].GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    args = new object[] { pt == typeof(float) ? e.floatParameter : pt == typeof(int) ? e.intParameter :
                        pt == typeof(string) ? e.stringParameter : pt == typeof(AnimationEvent) ? (object)e : e.objectReferenceParameter };
                }
                Invoke(mb, methods[0], args);
            }
        }

        // Calls a parameterless message if the script has one.
        internal static object Call(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            return m != null ? Invoke(target, m, null) : null;
        }

        static bool SendTo(GameObject go, string name, bool hasArg, object arg)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                bool passArg;
                MethodInfo m = FindForArgument(mb.GetType(), name, hasArg, arg, out passArg);
                if (m != null)
                {
                    received = true;
                    Invoke(mb, m, passArg ? new object[] { arg } : null);
                }
            }
            return received;
        }

        static void NoReceiver(GameObject go, string name, bool received, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver! (object '" + go.name + "')");
            }
        }

        internal static void Send(GameObject go, string name, bool hasArg, object arg, SendMessageOptions options)
        {
            NoReceiver(go, name, SendTo(go, name, hasArg, arg), options);
        }

        // This object and its active children.
        internal static void Broadcast(GameObject go, string name, bool hasArg, object arg, SendMessageOptions options)
        {
            bool received = false;
            List<GameObject> targets = new List<GameObject>();
            foreach (Transform t in go.GetComponentsInChildren<Transform>(false))
            {
                targets.Add(t.gameObject);
            }
            foreach (GameObject target in targets)
            {
                received |= SendTo(target, name, hasArg, arg);
            }
            NoReceiver(go, name, received, options);
        }

        // This object and its parents.
        internal static void Upwards(GameObject go, string name, bool hasArg, object arg, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                received |= SendTo(t.gameObject, name, hasArg, arg);
            }
            NoReceiver(go, name, received, options);
        }
    }
}
