// Stands in for the Unity engine's Resources: Load answers from a table that the start program or a test
// fills with Resources.Add (a stand-in control), null where there is no entry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (path != null && s_Assets.TryGetValue(path, out asset) && asset != null &&
                systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }

        // Nothing is loaded on demand here, so nothing is left to unload.
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        // ---------- stand-in controls ----------

        // A GameObject added here becomes a prefab asset (see EngineLoop.MarkPrefab).
        public static void Add(string path, Object asset)
        {
            GameObject go = asset as GameObject;
            if (go != null)
            {
                EngineLoop.MarkPrefab(go);
            }
            s_Assets[path] = asset;
        }

        public static void Clear()
        {
            s_Assets.Clear();
        }
    }
}
