// Stands in for the Unity engine's player loop (a stand-in-only control, not in the real engine): the
// start program and the tests step it frame by frame. It runs the script lifecycle in the engine's order:
// Awake/OnEnable when a script comes alive in an active hierarchy, Start before the first update, fixed
// steps (FixedUpdate, physics), Update, coroutines, animation/audio/particles,
// LateUpdate, OnPreCull, OnGUI, then deferred Destroy; OnDisable/OnDestroy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Component> s_Tickers = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        // Objects whose destruction is under way (their OnDestroy may destroy them again).
        static readonly HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        // Set by Application.Quit; the start program ends its loop on it and calls Quit().
        public static bool QuitRequested { get; internal set; }

        // ---------- stand-in controls ----------

        // One frame of deltaTime unscaled seconds.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            Prune();
            RunStarts();

            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    RunPhase("FixedUpdate", true);
                    Physics.RunSimulation(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            RunPhase("Update", true);
            Coroutines.Resume();
            foreach (Component c in s_Tickers.ToArray())
            {
                if (!c.m_Destroyed)
                {
                    c.Tick(Time.deltaTime, Time.unscaledDeltaTime);
                }
            }
            RunPhase("LateUpdate", false);
            RunPreCull();
            GUI.BeginPass();
            try
            {
                // OnGUI runs once per frame here, and GUI.Button answers only a left-button
                // release; Unity calls OnGUI several times a frame, once per GUI event such as
                // layout, repaint and each input event.
                RunPhase("OnGUI", false);
            }
            finally
            {
                GUI.EndPass();
            }
            // Pending Destroy calls take effect only here, after OnGUI, so a destroyed object
            // still gets this frame's OnPreCull and OnGUI; Unity carries out such destruction
            // after the Update loop and before rendering.
            ProcessDestroys();
        }

        public static void Frames(int n, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < n; i++)
            {
                Frame(deltaTime);
            }
        }

        // Destroys every object (scripts get OnDisable/OnDestroy) and resets Time, Input, Screen,
        // Resources and GUI.
        public static void Reset()
        {
            Coroutines.Clear();
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.parent == null)
                    {
                        any = true;
                        DestroyNow(go);
                    }
                }
                if (!any)
                {
                    break;
                }
            }
            Coroutines.Clear();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Tickers.Clear();
            s_PendingDestroy.Clear();
            Time.Reset();
            Input.ResetAll();
            Screen.Reset();
            Resources.Clear();
            GUI.Reset();
            QuitRequested = false;
        }

        // OnApplicationQuit on every live script, then PlayerPrefs.Save().
        public static void Quit()
        {
            // Nothing is disabled or destroyed here, so scripts get no OnDisable or OnDestroy
            // after OnApplicationQuit; Unity sends both when the player quits and unloads the
            // scene.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && !mb.gameObject.IsPrefabAsset)
                {
                    Messages.Call(mb, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        // Makes a GameObject hierarchy a prefab asset: out of the scene, inactive in hierarchy, no more
        // callbacks; Instantiate makes live scene copies of it. Resources.Add does this for GameObjects.
        public static GameObject MarkPrefab(GameObject go)
        {
            if (go.m_IsPrefab)
            {
                return go;
            }
            if (go.transform.parent != null)
            {
                go.transform.SetParent(null, true);
            }
            go.m_IsPrefab = true;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Coroutines.StopAll(mb);
                mb.m_EnableCalled = false;
            }
            return go;
        }

        // ---------- registration ----------

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        static void RegisterComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                s_Behaviours.Add(mb);
            }
        }

        internal static void AddTicker(Component c)
        {
            s_Tickers.Add(c);
        }

        internal static void OnComponentAdded(Component c)
        {
            RegisterComponent(c);
            c.OnComponentCreated();
            if (!c.m_Destroyed && c.gameObject.activeInHierarchy)
            {
                ComponentAlive(c);
            }
        }

        // A freshly built Instantiate copy joins the scene, then comes alive if active.
        internal static void RegisterClone(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                s_GameObjects.Add(t.gameObject);
                foreach (Component c in t.gameObject.m_Components)
                {
                    RegisterComponent(c);
                    c.OnComponentCreated();
                }
            }
            if (root.activeInHierarchy)
            {
                ActivateTree(root);
            }
        }

        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && !go.IsPrefabAsset)
                {
                    yield return go;
                }
            }
        }

        // Objects (GameObjects or components) of a type on objects active in the hierarchy.
        internal static IEnumerable<Object> EnumerateLiveObjects(System.Type type)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        static void Prune()
        {
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Tickers.RemoveAll(c => c.m_Destroyed);
        }

        // ---------- activity ----------

        // A component on an object active in the hierarchy: Awake then OnEnable for scripts.
        static void ComponentAlive(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                if (!c.m_EngineAwoken)
                {
                    c.m_EngineAwoken = true;
                    c.OnEngineAwake();
                }
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (!mb.m_Destroyed && mb.enabled && !mb.m_EnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (!c.m_Destroyed)
                {
                    ComponentAlive(c);
                }
            }
            Transform trans = go.transform;
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < trans.childCount; i++)
            {
                children.Add(trans.GetChild(i));
            }
            foreach (Transform child in children)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    ActivateTree(child.gameObject);
                }
            }
        }

        // go was active in the hierarchy and is not now: OnDisable, coroutines stop.
        static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null)
                {
                    continue;
                }
                Coroutines.StopAll(mb);
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
            }
            Transform trans = go.transform;
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < trans.childCount; i++)
            {
                children.Add(trans.GetChild(i));
            }
            foreach (Transform child in children)
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    DeactivateTree(child.gameObject);
                }
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_Destroyed || go.m_ActiveSelf == value)
            {
                return;
            }
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            HierarchyChanged(go, was);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (wasActive && !now)
            {
                DeactivateTree(go);
            }
            else if (!wasActive && now)
            {
                ActivateTree(go);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || mb.gameObject == null || !mb.m_Awoken ||
                !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        // ---------- phases ----------

        static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_Started)
            {
                return;
            }
            mb.m_Started = true;
            IEnumerator routine = Messages.Call(mb, "Start") as IEnumerator;
            if (routine != null && mb.m_EnableCalled)
            {
                mb.StartCoroutine(routine);
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_EnableCalled)
                {
                    EnsureStarted(mb);
                }
            }
        }

        // Calls a message on every live enabled script; Start first where startFirst, otherwise only
        // on started scripts.
        static void RunPhase(string message, bool startFirst)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_EnableCalled)
                {
                    continue;
                }
                System.Reflection.MethodInfo m = Messages.Find(mb.GetType(), message);
                if (m == null)
                {
                    continue;
                }
                if (!mb.m_Started)
                {
                    if (!startFirst)
                    {
                        continue;
                    }
                    EnsureStarted(mb);
                    if (mb.m_Destroyed || !mb.m_EnableCalled)
                    {
                        continue;
                    }
                }
                Messages.Invoke(mb, m, null);
            }
        }

        // OnPreCull on the scripts of each enabled camera's object, cameras by depth.
        static void RunPreCull()
        {
            List<Camera> cameras = Camera.LiveCameras();
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera cam in cameras)
            {
                foreach (Component c in cam.gameObject.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && mb.m_EnableCalled && mb.m_Started)
                    {
                        Messages.Call(mb, "OnPreCull");
                    }
                }
            }
        }

        // ---------- destroy ----------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.CurrentTime + delay));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                double now = Time.CurrentTime + 1e-6;
                int idx = s_PendingDestroy.FindIndex(p => p.Value <= now || p.Key.m_Destroyed);
                if (idx < 0)
                {
                    break;
                }
                Object obj = s_PendingDestroy[idx].Key;
                s_PendingDestroy.RemoveAt(idx);
                if (!obj.m_Destroyed)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (comp is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!s_Destroying.Add(obj))
            {
                return;
            }
            try
            {
                if (go != null)
                {
                    DestroyGameObject(go);
                }
                else if (comp != null)
                {
                    DestroyComponent(comp);
                }
                else
                {
                    obj.m_Destroyed = true;
                }
            }
            finally
            {
                s_Destroying.Remove(obj);
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            bool prefab = go.IsPrefabAsset;
            if (go.activeInHierarchy)
            {
                DeactivateTree(go);
            }
            if (go.m_Destroyed)
            {
                return;
            }
            Transform[] subtree = go.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in subtree)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Coroutines.StopAll(mb);
                        if (mb.m_Awoken && !prefab && !mb.m_Destroyed)
                        {
                            Messages.Call(mb, "OnDestroy");
                        }
                    }
                }
            }
            go.transform.UnlinkFromParent();
            foreach (Transform t in subtree)
            {
                GameObject g = t.gameObject;
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!c.m_Destroyed)
                    {
                        c.m_Destroyed = true;
                        c.OnComponentDestroyed();
                    }
                }
            }
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
                if (mb.m_Awoken && !mb.gameObject.IsPrefabAsset)
                {
                    Messages.Call(mb, "OnDestroy");
                }
            }
            if (c.m_Destroyed)
            {
                return;
            }
            c.gameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
            c.OnComponentDestroyed();
        }
    }
}
