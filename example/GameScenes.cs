// The host's part for the games (what the app's build gives a game): each game's scene — its GameGM with the engines,
// data models, presenters and views as blank placeholders, the entries the code indexes, the view prefabs the presenters
// instantiate and the animation clips whose events the code waits for — the "CommonUI" scene, the game's backgrounds,
// and the entry data the app hands GameController.
using System;
using System.Collections.Generic;
using System.Linq;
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
        public Func<int, GameObject> background = i => new GameObject("Background" + i);
        // Arrays and lists the code indexes: entries (blank children or default values, prefabs where the field holds
        // prefabs: its name says so or it is listed in prefabs).
        public (string field, int count)[] entries = { };
        public string[] prefabs = { };
        // Components a place needs on its object (child: on new child objects, in order).
        public (string at, Type part, bool child)[] parts = { };
        // Animators and their clips: "trigger>Event,Event; ...", events at the clip's end; "*name" plays when enabled.
        public (string at, string clips)[] clips = { };
        // Objects the prefab holds hidden until the code shows them; references the code sets itself (left empty).
        public string[] hidden = { };
        public string[] empty = { };
        public bool unscaled;
        // What the scene's own objects hold beyond that (ids given in the editor and the like), done on the prefab.
        public Action<GameObject> setup;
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

    // What every game's scene has: the hint prefabs its tutorial places, the scene Animator its background presenter plays.
    static readonly Scene Shared = new Scene
    {
        entries = new[] { ("TutorialDataModelBase`1.tutorialHintsPrefabArray", 5) },
        clips = new[] { ("BackgroundViewPresenter.gameSceneTransform", "") },
    };

    static readonly Dictionary<string, Scene> Games = new Dictionary<string, Scene>
    {
        ["e012_otherhalf"] = new Scene
        {
            entries = new[] { ("FishGroupView.fish", 4), ("FishGroupViewPresenter.fishGroupTypePic", 5), ("FishViewPresenter.fishType", 3) },
            empty = new[] { "GridView.fishGroupView" },
            parts = new[] { ("GridViewPresenter.gridViewPrefab", typeof(Image), true), ("FishGroupView.dropAnimPrefab", typeof(Animator), false),
                            ("FishGroupView", typeof(EventTrigger), false) },
            clips = new[] { ("FishGroupView", "rotate>AfterRotateAnim; disappear>OnAfterDisappear"), ("FishView", "rotate>OnAfterAnim; win>OnAfterDisappearAnim; lose>OnAfterDisappearAnim") },
        },
        ["m006_memorycard"] = new Scene
        {
            entries = new[] { ("CardViewPresenter.cardsSprites", 10) },
            parts = new[] { ("CardViewPresenter.gridParent", typeof(GridLayoutGroup), false), ("CardView.containImage", typeof(Image), false),
                            ("CardView.highlightLine", typeof(Image), false) },
            clips = new[] { ("CardView", "flipopencorrect>CorrectAnimFinished") },
        },
        ["m013_clickbyorder"] = new Scene
        {
            entries = new[] { ("StarViewPresenter.redStarsPrefab", 2), ("StarViewPresenter.blueStarsPrefab", 2) },
            clips = new[] { ("StarView", "*appear>AppearFinished; IncorrectShake>IncorrectShakeFinished; Disappear>SetFalse") },
        },
        ["m014_sushimi"] = new Scene
        {
            background = i => Nested("Background" + i, typeof(Image), typeof(Image), typeof(Image)),
            entries = "ABCDEFGHIJ".Select(c => ("SushiViewPresenter.group" + c, 5)).Concat(new[] { ("BeltViewPresenter.listOfBelts", 3) })
                      .Concat(new[] { "chopstickRack", "beltBorder", "belt", "table", "background", "backgroundStraights" }.Select(c => ("BackgroundViewPresenter." + c + "Color", 3))).ToArray(),
            prefabs = "ABCDEFGHIJ".Select(c => "SushiViewPresenter.group" + c).ToArray(),
            parts = new[] { ("BackgroundViewPresenter.dish", typeof(Image), false), ("ResultViewPresenter.WrongDish", typeof(Image), false) },
            clips = new[] { ("SushiView", ""), ("ResultView", "resultAppear>ResultAppeared") },
        },
        ["m015_correctcolor"] = new Scene
        {
            entries = new[] { ("GridViewPresenter.gridTotalList", 12), ("BulbViewPresenter.bulbTotalList", 12) },
            parts = new[] { ("BulbView.animator", typeof(m015_correctcolor.Fly), false), ("BulbView.animator", typeof(Rigidbody2D), false) },
            clips = new[] { ("BulbView.animator", "") },
            setup = gm =>   // grid i holds bulb i
            {
                var grids = gm.GetComponentInChildren<m015_correctcolor.GridViewPresenter>(true).gridTotalList;
                var bulbs = gm.GetComponentInChildren<m015_correctcolor.BulbViewPresenter>(true).bulbTotalList;
                for (int i = 0; i < grids.Count; i++)
                {
                    typeof(m015_correctcolor.GridView).GetField("_gridId", Declared).SetValue(grids[i], i);
                    grids[i].bulbView = bulbs[i];
                }
            },
        },
        ["v001_pairing"] = new Scene
        {
            entries = new[] { "Bird", "Body", "Faces", "Hat", "Wings" }.Select(p => ("BlockGroupViewPresenter.block" + p + "Prefab", 2)).ToArray(),
            parts = new[] { "Beak", "Bird", "Body", "Faces", "Hat", "Wings" }.Select(p => ("BlockGroupViewPresenter.block" + p + "Prefab", typeof(v001_pairing.BlockView), false))
                    .Concat(new[] { ("BlockGroupViewPresenter.dragPrefab", typeof(v001_pairing.BlockDragView), false), ("BlockGroupViewPresenter.dragPrefab", typeof(GraphicRaycaster), false),
                                    ("BlockGroupViewPresenter.blockGroupPrefab", typeof(v001_pairing.BlockGroupView), false),
                                    ("BlockGroupViewPresenter.unfilledBlocksPanelPrefab", typeof(v001_pairing.UnfilledBlocksPanelView), false),
                                    ("TipsViewPresenter.tipsViewPrefab", typeof(v001_pairing.TipsView), false), ("MapViewPresenter.blockPrefab", typeof(v001_pairing.BlockMapView), false),
                                    ("MapViewPresenter.blockPrefab", typeof(Image), false), ("MapViewPresenter.emptyPrefab", typeof(Image), false),
                                    ("MapViewPresenter.goMapGrid", typeof(Image), false) }).ToArray(),
            clips = new[] { ("BlockView", "") },
            setup = gm =>   // the map grid: one object, a corner pivot, a size; the scene's raycaster above it
            {
                var map = gm.GetComponentInChildren<v001_pairing.MapViewPresenter>(true);
                map.rtMapGrid = map.goMapGrid.GetComponent<RectTransform>();
                map.rtMapGrid.pivot = Vector2.zero;
                map.rtMapGrid.sizeDelta = new Vector2(600f, 600f);
                gm.GetComponent<v001_pairing.GameGM>().graphicRaycaster = gm.AddComponent<GraphicRaycaster>();
            },
        },
    };

    static Scene Of(string game)
    {
        Scene g = Games.TryGetValue(game, out Scene s) ? s : new Scene();
        return new Scene
        {
            backgrounds = g.backgrounds, background = g.background, hidden = g.hidden, empty = g.empty, prefabs = g.prefabs, entries = Shared.entries.Concat(g.entries).ToArray(),
            parts = g.parts, clips = Shared.clips.Concat(g.clips).ToArray(), setup = g.setup,
        };
    }

    // Registers the game's scene (named after the game, as GameController loads it), the "CommonUI" scene and the game's
    // backgrounds (Resources GameFolders/<game>/Background<i>, as the splash page loads them).
    public static void Register(string game)
    {
        Scene scene = Of(game);
        Type gm = App_.GetType(game + ".GameGM", true);
        Engine.RegisterScene(game, () =>
        {
            GameObject prefab = Prefab(gm, scene);
            scene.setup?.Invoke(prefab);
            Object.Instantiate(prefab).name = game;
        });
        Engine.RegisterScene("CommonUI", () =>
        {
            if (CommonCamera.instance == null)
            {
                var camera = new GameObject("CommonCamera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                camera.AddComponent<CommonCamera>();
            }
            if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
            Object.Instantiate(Prefab(typeof(GameCommonUI.CommonUI), Common)).name = "CommonUI";
        });
        typeof(PrefabTool).GetField("bg", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);   // a new process's cache
        for (int i = 0; i < scene.backgrounds; i++)
            Engine.RegisterResource("GameFolders/" + game + "/Background" + i, scene.background(i));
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

    // A player's tap on a view: the pointer goes down and up on it (its EventTrigger or handlers, or OnMouseDown where it
    // has a collider's click), and the mouse button counts as pressed for the next frame.
    public static void Tap(Component view)
    {
        Engine.PressMouse();
        PointerEventData data = Pointer(view.transform.position);
        foreach (MonoBehaviour c in view.GetComponents<MonoBehaviour>())
        {
            (c as IPointerDownHandler)?.OnPointerDown(data);
            (c as IPointerUpHandler)?.OnPointerUp(data);
            c.GetType().GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        }
    }

    // A player's drag of a view to a screen point: down on it, the drag to the point, and the release there.
    public static void Drag(Component view, Vector2 to)
    {
        Engine.PressMouse();
        PointerEventData down = Pointer(view.transform.position), at = Pointer(to);
        MonoBehaviour[] handlers = view.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour c in handlers) (c as IPointerDownHandler)?.OnPointerDown(down);
        foreach (MonoBehaviour c in handlers) (c as IBeginDragHandler)?.OnBeginDrag(at);
        foreach (MonoBehaviour c in handlers) (c as IDragHandler)?.OnDrag(at);
        foreach (MonoBehaviour c in handlers) (c as IPointerUpHandler)?.OnPointerUp(at);
        foreach (MonoBehaviour c in handlers) (c as IEndDragHandler)?.OnEndDrag(at);
    }

    static PointerEventData Pointer(Vector2 at) => new PointerEventData(EventSystem.current) { position = at, pressPosition = at };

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
                if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(view);
                if (ft == typeof(GameCommonUI.CommonUI) || ft == typeof(CommonCamera) || scene.empty.Contains(t.Name + "." + f.Name))
                {
                    if (value is Component shared) Object.DestroyImmediate(shared.gameObject);
                    f.SetValue(view, null);
                    continue;
                }
                if (ft == typeof(GameTimer) && f.Name.Contains("Unscaled") && value != null)
                    typeof(GameTimer).GetField("isUnscaled", Declared).SetValue(value, true);
                bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || scene.prefabs.Contains(t.Name + "." + f.Name);
                Type e = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (e == null)
                {
                    if (prefab && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) && !ft.IsAbstract)
                    {
                        if (value is Object blank) Object.DestroyImmediate(blank is Component bc ? bc.gameObject : blank);
                        f.SetValue(view, Item(ft, f.Name, null, scene, view.GetType(), f.Name));
                    }
                    if (f.GetValue(view) is Object target) AddParts(view.GetType(), f.Name, target, scene);
                    if (Array.Exists(scene.hidden, h => h == t.Name + "." + f.Name)) (f.GetValue(view) as GameObject)?.SetActive(false);
                    continue;
                }
                int count = Find(scene.entries, t, f.Name, x => x.field).count;
                if (count == 0) continue;
                Array items = Array.CreateInstance(e, count);
                for (int i = 0; i < count && typeof(Object).IsAssignableFrom(e); i++)
                {
                    Object item = Item(e, f.Name + i, prefab ? null : view.transform, scene, view.GetType(), f.Name);
                    AddParts(view.GetType(), f.Name, item, scene);
                    items.SetValue(item, i);
                }
                f.SetValue(view, ft.IsArray ? items : Activator.CreateInstance(ft, items));
            }
        AddParts(view.GetType(), null, view, scene);
    }

    // An entry or prefab: a blank object of the type (the project's views dressed; a GameObject carrying the project's
    // component its place names), a child of owner, or a prefab asset.
    static Object Item(Type t, string name, Transform owner, Scene scene, Type type, string field)
    {
        if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
        {
            var blank = (Object)Activator.CreateInstance(t, true);
            blank.name = name;
            return blank;
        }
        Type view = t == typeof(GameObject) ? PartsOf(type, field, scene).FirstOrDefault(p => !p.child && p.part.Assembly == App_).part : t;
        GameObject go = view != null && view.Assembly == App_ ? Prefab(view, scene, name)
                      : t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) ? Engine.Placeholder(typeof(Transform), name) : Engine.Placeholder(t, name);
        if (owner != null) go.transform.SetParent(owner, false);
        return t == typeof(GameObject) ? go : (Object)go.GetComponent(t);
    }

    static void AddParts(Type type, string field, Object target, Scene scene)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go == null) return;
        foreach (var p in PartsOf(type, field, scene))
        {
            GameObject on = go;
            if (p.child) (on = new GameObject(p.part.Name)).transform.SetParent(go.transform, false);
            if (on.GetComponent(p.part) == null) on.AddComponent(p.part);
        }
        string clips = Find(scene.clips, type, field, c => c.at).clips;
        if (clips == null || go.GetComponent<Animator>()?.runtimeAnimatorController != null) return;
        Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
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
        for (Type t = type; field == null && t.Assembly == App_; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(Declared))
                if (f.FieldType == typeof(Animator) && f.GetValue(target) is Animator blank && blank.gameObject != go)
                {
                    Object.DestroyImmediate(blank.gameObject);
                    f.SetValue(target, animator);
                }
    }

    static IEnumerable<(string at, Type part, bool child)> PartsOf(Type type, string field, Scene scene)
        => scene.parts.Where(p => Array.Exists(Names(type), n => p.at == (field == null ? n : n + "." + field)));

    // An object with a chain of children, the components given one a level (the first on the object itself).
    static GameObject Nested(string name, params Type[] levels)
    {
        GameObject root = null;
        Transform parent = null;
        foreach (Type part in levels)
        {
            var go = new GameObject(root == null ? name : part.Name);
            go.AddComponent(part);
            if (parent != null) go.transform.SetParent(parent, false);
            root ??= go;
            parent = go.transform;
        }
        return root;
    }

    // The clip an Animator plays by itself when its object is enabled (its controller's default state).
    public sealed class EntryClip : MonoBehaviour
    {
        public string clip;
        void OnEnable() { GetComponent<Animator>().Play(clip); }
    }
}
