// Host API of the engine stand-in (tests and the example use it): the frame loop, registries of scenes, assets and
// resources, placeholders; and the object model's bookkeeping (activation, messages, destroys, scenes).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        // What Application.OpenURL was handed.
        public static readonly List<string> OpenedUrls = new List<string>();
        // Exceptions thrown by messages and coroutines (Unity logs them and goes on; so does the stand-in).
        public static readonly List<Exception> Exceptions = new List<Exception>();
        // Calls made through AndroidJavaClass/AndroidJavaObject, as "class.Method(args)".
        public static readonly List<string> AndroidCalls = new List<string>();
        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }
        // The device has no network while this is set (Application.internetReachability).
        public static bool Offline { get; set; }

        // HTTP requests (WWW) sent and not yet answered.
        public static int RequestsInFlight => s_RequestsInFlight;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static readonly List<KeyValuePair<string, Action>> s_SceneRegistry = new List<KeyValuePair<string, Action>>();
        internal static readonly List<(string bundle, string asset, Object obj)> s_Assets = new List<(string, string, Object)>();
        internal static readonly List<(string path, Object obj)> s_Resources = new List<(string, Object)>();
        internal static SceneData s_Active, s_Keep, s_Building;
        internal static int s_Deferring;
        internal static int s_RequestsInFlight;
        internal static int s_MouseDownFrame = -1;
        static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<AsyncOperation> s_PendingOps = new List<AsyncOperation>();
        static int s_NextHandle;

        static Engine() { InitScenes(); }

        // ---- host API ----

        // Destroys every object and scene (no messages), clears registries and records, time back to 0, physics cleared.
        public static void Reset()
        {
            foreach (GameObject go in s_Objects)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            Coroutine.Clear();
            s_PendingDestroy.Clear();
            s_PendingOps.Clear();
            s_SceneRegistry.Clear();
            s_Assets.Clear();
            s_Resources.Clear();
            OpenedUrls.Clear();
            Exceptions.Clear();
            AndroidCalls.Clear();
            QuitRequested = false;
            Offline = false;
            s_Deferring = 0;
            s_MouseDownFrame = -1;
            Time.Reset();
            Resources.Clear();
            AssetBundle.Clear();
            PlayerPrefs.Load();
            WebCamTexture.Clear();
            Physics2D.Reset();
            Application.ClearLogHandlers();
            InitScenes();
        }

        // One frame: queued loads and operations, Start of new behaviours, FixedUpdate and the 2D physics step over the
        // frame's time, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.
        public static void Step(float dt = 1f / 60f)
        {
            if (s_RequestsInFlight > 0) Thread.Sleep(1);
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Unlike Unity, deltaTime is not capped by a maximum, so a large dt goes straight into
            // Time.time and into the physics step.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            AsyncOperation[] ops = s_PendingOps.ToArray();
            s_PendingOps.Clear();
            // A queued load or operation finishes in full at the start of the next frame, where an
            // async load in Unity can span several frames.
            foreach (AsyncOperation op in ops) op.Complete();

            RunStarts();
            // FixedUpdate and the physics step run exactly once per frame over the whole scaled
            // dt, where Unity runs them zero or more times per frame on a fixed timestep; with
            // timeScale 0 both are skipped.
            if (Time.timeScale > 0f)
            {
                Tick("FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
            }
            Tick("Update");
            Animator.Tick(Time.deltaTime, Time.unscaledDeltaTime);
            Coroutine.RunFramePass();
            Tick("LateUpdate");
            Coroutine.RunEndOfFramePass();
            // Due destroys are carried out after the end-of-frame coroutines, while Unity carries
            // them out before rendering, so in Unity those coroutines would already find the
            // object gone.
            ProcessDestroys();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Objects.RemoveAll(o => o.m_Destroyed);
        }

        public static void RunFrames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++) Step(dt);
        }

        // Steps until cond() holds (checked before each frame); false when maxFrames ran out first.
        public static bool RunUntil(Func<bool> cond, int maxFrames = 100000, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Step(dt);
            }
            return cond();
        }

        // SceneManager.LoadScene(Async)(name) runs build; the objects it makes belong to that scene.
        public static void RegisterScene(string name, Action build)
        {
            s_SceneRegistry.RemoveAll(e => e.Key == name);
            s_SceneRegistry.Add(new KeyValuePair<string, Action>(name, build));
        }

        // Served by AssetBundle.LoadFromFile(path ending in bundle) / LoadAsset / LoadAllAssets(Async).
        // A GameObject (or a component's object) becomes a prefab asset: out of its scene, no more messages.
        public static void RegisterAsset(string bundle, string asset, Object obj)
        {
            MakeAsset(obj);
            s_Assets.Add((bundle, asset, obj));
        }

        // Served by Resources.Load(path), besides the text files under the output's Resources/ folder.
        public static void RegisterResource(string path, Object obj)
        {
            MakeAsset(obj);
            s_Resources.Add((path, obj));
        }

        // A blank prefab asset: the component on a blank GameObject, its serialized UnityEngine.Object fields
        // pointing at blank objects (see Serializer.Placeholder).
        public static GameObject Placeholder(Type component, string name = null) => Serializer.Placeholder(component, name);
        public static T Placeholder<T>() where T : Component => (T)Placeholder(typeof(T)).GetComponent(typeof(T));

        // The app going to the background (true) or coming back (false): OnApplicationPause, OnApplicationFocus.
        public static void SendPause(bool paused)
        {
            Messages.Broadcast("OnApplicationPause", paused, true);
            Messages.Broadcast("OnApplicationFocus", !paused, true);
        }

        // The player's tap: Input.GetMouseButtonDown(0) is true during the next frame.
        public static void PressMouse() { s_MouseDownFrame = Time.frameCount + 1; }

        // Gives the web camera a device that shows these pixels (null: no device again).
        public static void SetCameraFrame(Color32[] pixels, int width, int height) { WebCamTexture.SetFrame(pixels, width, height); }

        // ---- object model ----

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static void Register(GameObject go)
        {
            go.m_Scene = s_Building ?? s_Active;
            s_Objects.Add(go);
        }

        static void MakeAsset(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return;
            GameObject root = go.Root;
            if (root.m_Asset) return;
            if (root.activeInHierarchy) Deactivate(root);
            root.m_Asset = true;
            root.m_Scene = null;
        }

        static bool CanMessage(GameObject go) => s_Deferring == 0 && !go.m_Destroyed && go.activeInHierarchy && !go.IsAsset;

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) throw new InvalidOperationException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            Component c = Serializer.NewComponent(go, type);
            if (c == null) return null;
            Serializer.Fill(c);
            if (c is MonoBehaviour mb && CanMessage(go)) Wake(mb);
            return c;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_Live && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_Live = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy || go.m_Destroyed) return;
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Wake(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && go.activeInHierarchy) Activate(child.m_GameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (mb.m_Live)
                {
                    mb.m_Live = false;
                    Messages.Send(mb, "OnDisable");
                }
                Coroutine.Stop(mb, co => true);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            HierarchyChanged(go, was);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || s_Deferring > 0 || go.IsAsset || go.m_Destroyed) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_Enabled == value) return;
            b.m_Enabled = value;
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !CanMessage(mb.m_GameObject)) return;
            if (value && !mb.m_Live)
            {
                mb.m_Live = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!value && mb.m_Live)
            {
                mb.m_Live = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Live || mb.m_Destroyed) continue;
                    mb.m_Started = true;
                    any = true;
                    Messages.Send(mb, "Start");
                }
                if (!any) return;
            }
        }

        static void Tick(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.m_Live && !mb.m_Destroyed) Messages.Send(mb, message);
        }

        internal static List<Object> FindAll(Type type, bool includeInactiveAndAssets)
        {
            var list = new List<Object>();
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactiveAndAssets && (go.IsAsset || !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (Object.IsNull(go)) return;
            // For a child object the whole root moves to the kept scene, while Unity only warns
            // that DontDestroyOnLoad works on root objects and keeps nothing; a prefab asset stays
            // outside any scene.
            GameObject root = go.Root;
            if (!root.m_Asset) root.m_Scene = s_Keep;
        }

        // ---- destroying ----

        internal static void ScheduleDestroy(Object obj, float t) { s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, t))); }

        static void ProcessDestroys()
        {
            for (int round = 0; round < 10; round++)
            {
                var due = s_PendingDestroy.FindAll(p => p.at <= Time.time);
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.at <= Time.time);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                // A prefab asset is destroyed here silently, only without messages, whereas Unity
                // refuses to destroy assets through Destroy and logs an error.
                bool messages = !go.IsAsset;
                if (messages && go.activeInHierarchy) Deactivate(go);
                var tree = new List<GameObject>();
                Collect(go, tree);
                if (messages)
                    foreach (GameObject g in tree)
                        foreach (Component c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, "OnDestroy");
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_Components)
                    {
                        if (c is MonoBehaviour mb) Coroutine.Stop(mb, co => true);
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.m_Live)
                    {
                        mb.m_Live = false;
                        Messages.Send(mb, "OnDisable");
                    }
                    if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
                    Coroutine.Stop(mb, co => true);
                }
                comp.m_GameObject.m_Components.Remove(comp);
                comp.m_Destroyed = true;
                return;
            }
            obj.m_Destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform t in go.m_Transform.m_Children) Collect(t.m_GameObject, tree);
        }

        // ---- scenes and operations ----

        static void InitScenes()
        {
            s_Scenes.Clear();
            s_Active = NewScene("", -1);
            s_Scenes.Add(s_Active);
            s_Keep = NewScene("DontDestroyOnLoad", -1);
            s_Building = null;
        }

        static SceneData NewScene(string name, int buildIndex)
        {
            return new SceneData { name = name, buildIndex = buildIndex, handle = ++s_NextHandle, isLoaded = true };
        }

        internal static void QueueOperation(AsyncOperation op) { s_PendingOps.Add(op); }

        internal static AsyncOperation RequestLoad(string name, LoadSceneMode mode)
        {
            int index = s_SceneRegistry.FindIndex(e => e.Key == name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return new AsyncOperation(() => LoadNow(index, mode));
        }

        static void LoadNow(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Scenes.ToArray()) UnloadNow(old);
            KeyValuePair<string, Action> entry = s_SceneRegistry[index];
            SceneData scene = NewScene(entry.Key, index);
            s_Scenes.Add(scene);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = scene;
            SceneData before = s_Building;
            s_Building = scene;
            s_Deferring++;
            try { entry.Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Deferring--; s_Building = before; }
            if (s_Deferring == 0)
                foreach (GameObject go in LiveObjects())
                    if (go.m_Transform.m_Parent == null && go.m_Scene == scene && !go.m_Asset && go.m_ActiveSelf) Activate(go);
            Messages.Broadcast("OnLevelWasLoaded", index, true);
        }

        internal static AsyncOperation RequestUnload(SceneData scene)
        {
            if (scene == null || !scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            // Any loaded scene can be unloaded here, even the last one, after which no scene is
            // active; Unity refuses to unload the last loaded scene and logs an error instead.
            return new AsyncOperation(() => UnloadNow(scene));
        }

        static void UnloadNow(SceneData scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject go in LiveObjects())
                if (go.m_Transform.m_Parent == null && go.m_Scene == scene && !go.m_Asset) DestroyNow(go);
            scene.isLoaded = false;
            s_Scenes.Remove(scene);
            if (s_Active == scene) s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
        }
    }
}
