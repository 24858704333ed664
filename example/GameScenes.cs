// The host's part for the games (what the app's build gives a game): each game's scene — its GameGM with the engines,
// data models, presenters and views as blank placeholders, the entries the code indexes, the view prefabs the presenters
// instantiate and the animation clips whose events the code waits for — the "CommonUI" scene, the game's backgrounds,
// and the entry data the app hands GameController.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class GameScenes
{
    static readonly Assembly App_ = typeof(GameController).Assembly;
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    const float ClipLength = 0.5f;

    // What a scene holds besides the placeholders. Places are "Type.field" (the object the field points at) or "Type".
    sealed class Scene
    {
        public int backgrounds = 2;
        // Arrays and lists the code indexes: entries (blank children, or prefabs where the field holds prefabs).
        public (string field, int count)[] entries = { };
        // Components a place needs on its object (child: on new child objects, in order).
        public (string at, Type part, bool child)[] parts = { };
        // Animators and their clips: "trigger>Event,Event; ...", events at the clip's end; "*name" plays when enabled.
        public (string at, string clips)[] clips = { };
        // Objects the prefab holds hidden until the code shows them.
        public string[] hidden = { };
        public bool unscaled;
    }

    static readonly Scene Common = new Scene
    {
        unscaled = true,
        hidden = new[] { "TutorialWindowView._windowView", "TutorialDialogView.dialog" },
        entries = new[] { ("CommonUI.correctSounds", 2), ("CommonUI.tutorWindowList", 3), ("StarProgressView.star", 3), ("StarProgressView.starBase", 3),
                          ("PauseView.stars", 3), ("PauseView.starsGroupBase", 3), ("ResultPopupView.star", 3), ("ResultPopupView._lineGraphPoints", 10) },
        parts = new[] { ("ScoreBonusViewPrefab", typeof(Text), false), ("MiniTrainingProgressView.progressDotPrefab", typeof(Image), false),
                        ("ResultPopupView.statPrefab", typeof(Text), true), ("ResultPopupView.statPrefab", typeof(Text), true), ("ResultPopupView.btnLeft", typeof(Text), true) },
        clips = new[] { ("HUDType", ""), ("GameTargetView", "show>OnAfterTargetView"), ("RestartPopupView", "in>OnAfterRestartPopupView"),
                        ("PauseView", "in>PageInEnd"), ("QuickRecapView", "recap_in>RecapViewPageInEnd; recap_out>RecapViewPageOutToMenuEnd"),
                        ("ResultPopupView", "in>PageInEnd"), ("TutorialWindowView", "in>OnStartInAnim,OnAfterInAnim; out>OnAfterCloseAnim"),
                        ("ScoreBonusViewPrefab", "*bonus>OnAfterAnim") },
    };

    // Entries every game's scene has (the hint prefabs its tutorial places).
    static readonly (string, int)[] Shared = { ("TutorialDataModelBase`1.tutorialHintsPrefabArray", 5) };

    static readonly Dictionary<string, Scene> Games = new Dictionary<string, Scene>
    {
        ["m013_clickbyorder"] = new Scene
        {
            entries = new[] { ("StarViewPresenter.redStarsPrefab", 2), ("StarViewPresenter.blueStarsPrefab", 2) },
            clips = new[] { ("BackgroundViewPresenter.gameSceneTransform", ""),
                            ("StarView", "*appear>AppearFinished; IncorrectShake>IncorrectShakeFinished; Disappear>SetFalse") },
        },
    };

    // Registers the game's scene (named after the game, as GameController loads it), the "CommonUI" scene and the game's
    // backgrounds (Resources GameFolders/<game>/Background<i>, as the splash page loads them).
    public static void Register(string game)
    {
        Scene scene = Games.TryGetValue(game, out Scene s) ? s : new Scene();
        Type gm = App_.GetType(game + ".GameGM", true);
        Engine.RegisterScene(game, () => Object.Instantiate(Prefab(gm, scene)).name = game);
        Engine.RegisterScene("CommonUI", () =>
        {
            if (CommonCamera.instance == null)
            {
                var camera = new GameObject("CommonCamera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                camera.AddComponent<CommonCamera>();
            }
            Object.Instantiate(Prefab(typeof(GameCommonUI.CommonUI), Common)).name = "CommonUI";
        });
        typeof(PrefabTool).GetField("bg", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);   // a new process's cache
        for (int i = 0; i < scene.backgrounds; i++)
            Engine.RegisterResource("GameFolders/" + game + "/Background" + i, new GameObject("Background" + i));
    }

    // The developer launcher's scenes: "init" (its object makes the GameController and loads "main") and "main" (the Main
    // screen, its labels, dropdown and buttons as placeholders, and the download helper).
    public static void RegisterLauncher()
    {
        Engine.RegisterAsset("main", "placeholder", new GameObject("placeholder"));
        Engine.RegisterScene("init", () => new GameObject("init").AddComponent<init>());
        Engine.RegisterScene("main", () =>
        {
            Object.Instantiate(Engine.Placeholder(typeof(Main))).name = "Main";
            new GameObject("GameDebugModeServer").AddComponent<GameDebugModeServer>();
        });
    }

    // The controller the app keeps (made by the start scene or the launcher's init), and the app's "main" bundle it reloads
    // when a game ends.
    public static GameController Controller()
    {
        Engine.RegisterAsset("main", "placeholder", new GameObject("placeholder"));
        return GameController.instance != null ? GameController.instance : new GameObject("GameController").AddComponent<GameController>();
    }

    // What the splash page hands the game (GameSplashMediator.OnClickGoGame): the game's info, its level and tutorial
    // progress as the server keeps them, the training slot (training mode) and fresh copies of the backgrounds.
    public static EnterGameVO EnterGame(string game, int level, int[] tutorialProgress, bool tutorial = false, TrainingProgress training = null)
    {
        var server = new ServerGameInfo { t_name = game, top_score = new List<int> { 0 }, tutorial_progress = tutorialProgress };
        server.CreateNonUploadGameLevel(level);
        var info = new GameInfoGroupVO { serverGameInfo = server, localTrainingInfo = Array.Find(new GameData().training_infos, i => i.name == game) };
        return new EnterGameVO
        {
            gameSplashVO = new GameSplashVO { gameInfoGroupVO = info, trainingProgress = training },
            bg = PrefabTool.GetBackgrounds(game).ConvertAll(b => Object.Instantiate(b)),
            isTutorial = tutorial,
        };
    }

    // A player's tap on a view: the pointer goes down and up on it (its EventTrigger or handlers), and the mouse button
    // counts as pressed for the next frame.
    public static void Tap(Component view)
    {
        Engine.PressMouse();
        var data = new PointerEventData(EventSystem.current) { position = view.transform.position, pressPosition = view.transform.position };
        foreach (MonoBehaviour c in view.GetComponents<MonoBehaviour>())
        {
            (c as IPointerDownHandler)?.OnPointerDown(data);
            (c as IPointerUpHandler)?.OnPointerUp(data);
        }
    }

    // ---- placeholders ----

    static GameObject Prefab(Type type, Scene scene, string name = null)
    {
        GameObject go = Engine.Placeholder(type, name);
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
            if (c.GetType().Assembly == App_) Dress(c, scene);
        return go;
    }

    static T Find<T>(T[] table, Type type, string field, Func<T, string> at)
        => Array.Find(table, e => Array.Exists(Names(type), n => at(e) == (field == null ? n : n + "." + field)));

    static string[] Names(Type type)
    {
        var names = new List<string>();
        for (Type t = type; t != null && t.Assembly == App_; t = t.BaseType) names.Add(t.Name);
        return names.ToArray();
    }

    // The component's serialized fields: shared objects of other scenes dropped, prefab fields pointing at prefab
    // assets, the indexed arrays and lists filled; then its own parts and clips.
    static void Dress(MonoBehaviour view, Scene scene)
    {
        for (Type t = view.GetType(); t.Assembly == App_; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(Declared))
            {
                if (f.IsStatic || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(view);
                if (ft == typeof(GameCommonUI.CommonUI) || ft == typeof(CommonCamera))
                {
                    if (value is Component shared) Object.DestroyImmediate(shared.gameObject);
                    f.SetValue(view, null);
                    continue;
                }
                if (ft == typeof(GameTimer) && f.Name.Contains("Unscaled") && value != null)
                    typeof(GameTimer).GetField("isUnscaled", Declared).SetValue(value, true);
                bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                Type e = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (e == null)
                {
                    if (prefab && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) && !ft.IsAbstract)
                    {
                        if (value is Object blank) Object.DestroyImmediate(blank is Component bc ? bc.gameObject : blank);
                        f.SetValue(view, Item(ft, f.Name, null, scene));
                    }
                    if (f.GetValue(view) is Object target) AddParts(view.GetType(), f.Name, target, scene);
                    if (Array.Exists(scene.hidden, h => h == t.Name + "." + f.Name)) (f.GetValue(view) as GameObject)?.SetActive(false);
                    continue;
                }
                int count = Math.Max(Find(scene.entries, t, f.Name, x => x.field).count, Find(Shared, t, f.Name, x => x.Item1).Item2);
                if (count == 0 || !typeof(Object).IsAssignableFrom(e)) continue;
                Array items = Array.CreateInstance(e, count);
                for (int i = 0; i < count; i++) items.SetValue(Item(e, f.Name + i, prefab ? null : view.transform, scene), i);
                f.SetValue(view, ft.IsArray ? items : Activator.CreateInstance(ft, items));
            }
        AddParts(view.GetType(), null, view, scene);
    }

    // An entry or prefab: a blank object of the type (the project's views dressed), a child of owner, or a prefab asset.
    static Object Item(Type t, string name, Transform owner, Scene scene)
    {
        if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
        {
            var blank = (Object)Activator.CreateInstance(t, true);
            blank.name = name;
            return blank;
        }
        GameObject go = t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) ? Engine.Placeholder(typeof(Transform), name)
                      : t.Assembly == App_ ? Prefab(t, scene, name) : Engine.Placeholder(t, name);
        if (owner != null) go.transform.SetParent(owner, false);
        return t == typeof(GameObject) ? go : (Object)go.GetComponent(t);
    }

    static void AddParts(Type type, string field, Object target, Scene scene)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go == null) return;
        foreach (var p in scene.parts)
            if (Array.Exists(Names(type), n => p.at == (field == null ? n : n + "." + field)))
            {
                GameObject on = go;
                if (p.child) (on = new GameObject(p.part.Name)).transform.SetParent(go.transform, false);
                if (on.GetComponent(p.part) == null) on.AddComponent(p.part);
            }
        string clips = Find(scene.clips, type, field, c => c.at).clips;
        if (clips == null || go.GetComponent<Animator>() != null) return;
        Animator animator = go.AddComponent<Animator>();
        if (scene.unscaled) animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        var list = new List<AnimationClip>();
        foreach (string spec in clips.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string[] part = spec.Split('>');
            var clip = new AnimationClip { name = part[0].TrimStart('*'), length = ClipLength };
            if (part.Length > 1)
                foreach (string method in part[1].Split(','))
                    clip.AddEvent(new AnimationEvent { functionName = method, time = ClipLength });
            list.Add(clip);
            if (spec.StartsWith("*")) go.AddComponent<EntryClip>().clip = clip.name;
        }
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = list.ToArray() };
        if (field == null)
            foreach (FieldInfo f in type.GetFields(Declared | BindingFlags.FlattenHierarchy))
                if (f.FieldType == typeof(Animator) && f.GetValue(target) is Animator blank && blank.gameObject != go)
                {
                    Object.DestroyImmediate(blank.gameObject);
                    f.SetValue(target, animator);
                }
    }

    // The clip an Animator plays by itself when its object is enabled (its controller's default state).
    public sealed class EntryClip : MonoBehaviour
    {
        public string clip;
        void OnEnable() { GetComponent<Animator>().Play(clip); }
    }
}
