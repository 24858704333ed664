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
        // Arrays and lists the code indexes: entries (blank children, instances of [Serializable] classes or default
        // values; prefabs where the field holds prefabs: its name says so, unless it names a presenter, or it is listed in
        // prefabs).
        public (string field, int count)[] entries = { };
        public string[] prefabs = { };
        // Components a place needs on its object (child: on new child objects, in order; the project's views dressed).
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
                        ("ResultPopupView.statPrefab", typeof(Text), true), ("ResultPopupView.statPrefab", typeof(Text), true), ("ResultPopupView.btnLeft", typeof(Text), true),
                        ("LifeView.lifePrefab", typeof(GameCommonUI.Life), false) },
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

    // A background the background presenter plays (its Animator).
    static GameObject Animated(int i) => Nested("Background" + i, typeof(Animator));

    static readonly Dictionary<string, Scene> Games = new Dictionary<string, Scene>
    {
        ["a003_conveyorbelt"] = new Scene
        {
            entries = new[] { ("BoxViewPresenter.boxPrefab", 2), ("EndPointViewPresenter.baseImage", 2), ("EndPointViewPresenter.frontImage", 2), ("LevelSelectViewPresenter.listOfButtons", 30) },
            parts = new[] { ("BoxView", typeof(Rigidbody2D), false), ("LevelSelectButtonView", typeof(Button), false), ("LevelSelectButtonView", typeof(Image), false),
                            ("LevelSelectBackButtonView", typeof(Button), false) },
            clips = new[] { ("BoxView", "destroy>DestroyGameObjectTrigger"), ("LevelSelectButtonView", "") },
            setup = gm =>   // the level select's buttons, each level's prefab with its number of bridges; the boxes ride the belts (no gravity)
            {
                var game = gm.GetComponent<a003_conveyorbelt.GameGM>();
                game.boxPresenter.boxPrefab.ForEach(box => box.GetComponent<Rigidbody2D>().gravityScale = 0f);
                List<a003_conveyorbelt.LevelSelectButtonView> buttons = game.levelSelectPresenter.listOfButtons;
                for (int i = 0; i < buttons.Count; i++) buttons[i].level = i + 1;
                game.levelPrefabPresenter.allLevelPrefabs = buttons.ConvertAll(b => Conveyor(int.Parse(GameLocalData.levelSetting[b.level.ToString()]["BridgeNum"])));
            },
        },
        ["a009_insect"] = new Scene
        {
            backgrounds = 1,   // the leaves (the presenter puts the scene's own background before it)
            background = Animated,
            entries = new[] { ("InsectViewPresenter.insectsPrefab", 10) },
            parts = new[] { ("InsectViewPresenter.horiGroup", typeof(HorizontalLayoutGroup), false) },
            clips = new[] { ("InsectView", "") },
        },
        ["a013_dropcard"] = new Scene
        {
            entries = new[] { ("SharedGameViewPresenter._patternPool", 5), ("LineViewPresenter.lineViewTotalArray", 5) },
            parts = new[] { ("CardView", typeof(BoxCollider2D), false), ("CardView", typeof(Rigidbody2D), false) },
            clips = new[] { ("LineView", ""), ("CardView", "") },
            setup = gm =>   // five lanes side by side, the cards sliding down (or up) them across the detector's band
            {
                var cards = gm.GetComponentInChildren<a013_dropcard.CardViewPresenter>(true);
                a013_dropcard.LineView[] lines = gm.GetComponentInChildren<a013_dropcard.LineViewPresenter>(true).lineViewTotalArray;
                for (int i = 0; i < lines.Length; i++) lines[i].transform.position = new Vector3(2f * i - 4f, 5f, 0f);
                Box(Get<BoxCollider2D>(cards, "detector").gameObject, new Vector2(0f, -2.5f), new Vector2(10f, 2f), true);
                var card = Get<a013_dropcard.CardView>(cards, "cardPrefab");
                card.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                card.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] {
                    Slide("down", 5f, -5f, 2f, "DestroyThisObj"), Slide("up", -5f, 5f, 2f, "DestroyThisObj"), Slide("tutDown", 5f, 0f, 1f), Slide("tutDownEnd", 0f, -5f, 1f, "DestroyThisObj") } };
            },
        },
        ["a016_quickeye"] = new Scene
        {
            backgrounds = 1,
            parts = new[] { ("BirdViewPresenter.birdPrefab", typeof(a016_quickeye.BirdView), true) },   // the bird under the prefab's root
            clips = new[] { ("CellView.baseCell", ""), ("BirdView", "in>StartStealing; out>OutOfTheScreen") },
        },
        ["e002_ice"] = new Scene
        {
            entries = new[] { ("IceViewPresenter.iceFrontSprites", 10), ("IceViewPresenter.iceBGSprites", 10) },
            prefabs = new[] { "IceViewPresenter.smoke" },
            parts = new[] { ("IceView", typeof(Image), false), ("IceView", typeof(BoxCollider2D), false), ("IceView", typeof(Rigidbody2D), false),
                            ("BackgroundViewPresenter.deadline", typeof(BoxCollider2D), false), ("IceView.bgNum", typeof(Image), false), ("IceView.frontNum", typeof(Image), false),
                            ("SmokeView", typeof(Rigidbody2D), false), ("SmokeView", typeof(Image), false), ("QuestionTagView.reset", typeof(Button), false),
                            ("QuestionTagView.question", typeof(Text), false), ("QuestionTagView.answer", typeof(Text), false) },
            clips = new[] { ("IceView", "destroy>DestroyIce"), ("QuestionTagView", "") },
            setup = gm =>   // nine columns in a row; a block (1 x 1) drops in its column onto the ground or the stack, and the
            {               // fifth block of a column reaches the deadline
                var game = gm.GetComponent<e002_ice.GameGM>();
                game.iceViewPresenter.horiGroup.transform.position = new Vector3(-4.8f, -2.5f, 0f);
                game.iceViewPresenter.columnPrefab.AddComponent<InRow>().spacing = 1.2f;
                game.iceViewPresenter.iceCubePrefab.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
                Box(game.backgroundViewPresenter.deadline.gameObject, new Vector2(0f, 0.2f), new Vector2(20f, 0.5f), true);
                Box(Child(gm, "Ground"), new Vector2(0f, -5.5f), new Vector2(20f, 1f));
            },
        },
        ["e008_fromsmalltobig"] = new Scene
        {
            entries = new[] { ("LabelViewPresenter.dices", 9) },
            parts = new[] { ("LabelViewPresenter.rowsPrefab", typeof(HorizontalLayoutGroup), false), ("LabelViewPresenter.verticalGroup", typeof(VerticalLayoutGroup), false),
                            ("LabelView", typeof(Image), false), ("LabelView.texts", typeof(Text), false), ("LabelView.discount", typeof(Text), true) },
            clips = new[] { ("LabelView", "") },
        },
        ["e012_otherhalf"] = new Scene
        {
            entries = new[] { ("FishGroupView.fish", 4), ("FishGroupViewPresenter.fishGroupTypePic", 5), ("FishViewPresenter.fishType", 3) },
            empty = new[] { "GridView.fishGroupView" },
            parts = new[] { ("GridViewPresenter.gridViewPrefab", typeof(Image), true), ("FishGroupView.dropAnimPrefab", typeof(Animator), false),
                            ("FishGroupView", typeof(EventTrigger), false) },
            clips = new[] { ("FishGroupView", "rotate>AfterRotateAnim; disappear>OnAfterDisappear"), ("FishView", "rotate>OnAfterAnim; win>OnAfterDisappearAnim; lose>OnAfterDisappearAnim") },
        },
        ["f003_pietmondrianmansion"] = new Scene
        {
            backgrounds = 3,   // the building, the clouds, the ground
            background = Animated,
            entries = new[] { ("FloorView.windows", 4) },
            parts = Enumerable.Repeat(("FloorView.windows", typeof(Image), true), 4).ToArray(),   // two frames and two panes a window
            clips = new[] { ("BackgroundViewPresenter.gamePlayAreaTransform", ""), ("BackgroundViewPresenter.hintObject", ""), ("LiftView", ""), ("ButtonView", "") },
        },
        ["f008_colorshape"] = new Scene
        {
            entries = new[] { ("SharedGameViewPresenter._lines", 4), ("SharedGameViewPresenter._back", 4), ("SharedGameViewPresenter._img", 4), ("SignalViewPresenter.startPositionPrefab", 4),
                              ("TargetViewPresenter.listOfTargets", 2), ("LineViewPresenter.listOfLines", 4), ("LineViewPresenter.hints", 4) },
            parts = new[] { ("SignalView", typeof(BoxCollider2D), false), ("SignalView", typeof(Rigidbody2D), false), ("TargetView", typeof(BoxCollider2D), false),
                            ("LeakageView", typeof(BoxCollider2D), false) },
            clips = new[] { ("SignalView", "correct>SelfDisable; incorrect>SelfDisable; combo>SelfDisable"), ("TargetView", ""), ("LineView", ""),
                            ("LeakageView", "*appear>CanUse; disappear>DestroyObject") },
            setup = gm =>   // the wires: upper (0, 1) and lower (2, 3), from the left and the right, 25 long, to the pole's upper and
            {               // lower part; the signals (unit boxes) slide through the leakages and the poles, triggers on kinematic bodies
                var game = gm.GetComponent<f008_colorshape.GameGM>();
                game.signalPresenter.signalPrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                game.signalPresenter.signalPrefab.GetComponent<BoxCollider2D>().isTrigger = true;
                for (int i = 0; i < 4; i++)
                    game.signalPresenter.startPositionPrefab[i].transform.position = game.linePresenter.listOfLines[i].transform.position
                        = new Vector3(i % 2 == 0 ? -25f : 25f, i < 2 ? 1f : -1f, 0f);
                for (int i = 0; i < 2; i++) game.targetPresenter.listOfTargets[i].transform.position = new Vector3(0f, 1f - 2 * i, 0f);
            },
        },
        ["f009_darumaotoshi"] = new Scene
        {
            entries = new[] { ("PictureViewPresenter._pictureViewList", 2), ("PictureViewPresenter._objectPool", 3), ("BoardView.arrows", 2) },
            parts = new[] { ("BoardView", typeof(BoxCollider2D), false), ("BoardView", typeof(Rigidbody2D), false) },
            clips = new[] { ("PictureView", "change>ChangeQuestion"), ("BoardView.element", ""), ("DarumaView", "") },
            setup = gm =>   // the boards (600 x 150 on a canvas of scale 0.01) drop from 3000 onto the platform: its ground, and
            {               // its trigger over the bottom board's place
                var boards = gm.GetComponentInChildren<f009_darumaotoshi.BoardViewPresenter>(true);
                Get<Transform>(boards, "_boardParent").localScale = Vector3.one * 0.01f;
                Get<f009_darumaotoshi.BoardView>(boards, "boardPrefab").GetComponent<BoxCollider2D>().size = new Vector2(600f, 150f);
                GameObject platform = Get<f009_darumaotoshi.PlatformView>(gm.GetComponentInChildren<f009_darumaotoshi.PlatformViewPresenter>(true), "platform").gameObject;
                BoxCollider2D ground = Box(platform, Vector2.zero, new Vector2(8f, 1f)), place = platform.AddComponent<BoxCollider2D>();
                ground.offset = new Vector2(0f, -0.5f);
                place.size = new Vector2(8f, 1f);
                place.offset = new Vector2(0f, 0.5f);
                place.isTrigger = true;
            },
        },
        ["l002_antonym"] = new Scene
        {
            parts = new[] { ("BubbleView", typeof(Rigidbody2D), false), ("BubbleView", typeof(CircleCollider2D), false) },
            clips = new[] { ("BubbleView", "") },
            setup = gm =>   // a field 6 wide between walls, from the floor up to the ceiling 7 above it, the top bound over it; the
            {               // bubbles (radius 1, from scale 0.2) come in on the floor and pile up
                var game = gm.GetComponent<l002_antonym.GameGM>();
                l002_antonym.BoundaryViewPresenter bounds = game.boundaryPresenter;
                Box(bounds.leftBound, new Vector2(-3.5f, 0f), new Vector2(1f, 14f));
                Box(bounds.rightBound, new Vector2(3.5f, 0f), new Vector2(1f, 14f));
                Box(bounds.topBound, new Vector2(0f, 6.5f), new Vector2(8f, 1f));
                Box(bounds.dBound.gameObject, new Vector2(0f, 3.5f), new Vector2(6f, 1f), true);
                Box(Child(gm, "Floor"), new Vector2(0f, -4.5f), new Vector2(8f, 1f));
                game.bubblePresenter.leftBound.transform.position = new Vector3(-3f, -3.5f, 0f);
                game.bubblePresenter.rightBound.transform.position = new Vector3(3f, -3.5f, 0f);
                game.bubblePresenter.bubbleGroupTransform.position = new Vector3(0f, -3.5f, 0f);
                game.bubblePresenter.bubblePrefab.transform.localScale = Vector3.one * 0.2f;
                game.bubblePresenter.bubblePrefab.GetComponent<CircleCollider2D>().radius = 1f;
            },
        },
        ["l003_sailboat"] = new Scene
        {
            entries = new[] { ("ButtonViewPresenter.choicesButtons", 2), ("ShipViewPresenter.shipPrefabs", 2) },
            clips = new[] { ("ButtonView", ""), ("ContinueButtonView", ""), ("ShipView", "destroy>Destroy"), ("WaveElement", "") },
        },
        ["m006_memorycard"] = new Scene
        {
            entries = new[] { ("CardViewPresenter.cardsSprites", 10) },
            parts = new[] { ("CardViewPresenter.gridParent", typeof(GridLayoutGroup), false), ("CardView.containImage", typeof(Image), false),
                            ("CardView.highlightLine", typeof(Image), false) },
            clips = new[] { ("CardView", "flipopencorrect>CorrectAnimFinished") },
        },
        ["m010_hiking"] = new Scene
        {
            entries = new[] { ("GridViewPresenter.itemSprites", 34) },
            parts = new[] { ("GridView", typeof(Image), false), ("MapView.textGameobj", typeof(Text), false) },
            clips = new[] { ("GridView", ""), ("MapView", ""), ("MapView.textGameobj", "") },
        },
        ["m013_clickbyorder"] = new Scene
        {
            entries = new[] { ("StarViewPresenter.redStarsPrefab", 2), ("StarViewPresenter.blueStarsPrefab", 2) },
            clips = new[] { ("StarView", "*appear>AppearFinished; IncorrectShake>IncorrectShakeFinished; Disappear>SetFalse") },
        },
        ["m014_sushimi"] = new Scene
        {
            backgrounds = 1,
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
            setup = gm =>   // grid i holds bulb i; a bulb stays where it is flown to (no gravity)
            {
                var grids = gm.GetComponentInChildren<m015_correctcolor.GridViewPresenter>(true).gridTotalList;
                var bulbs = gm.GetComponentInChildren<m015_correctcolor.BulbViewPresenter>(true).bulbTotalList;
                for (int i = 0; i < grids.Count; i++)
                {
                    typeof(m015_correctcolor.GridView).GetField("_gridId", Declared).SetValue(grids[i], i);
                    grids[i].bulbView = bulbs[i];
                    bulbs[i].GetComponentInChildren<Rigidbody2D>(true).gravityScale = 0f;
                }
            },
        },
        ["m017_embroidery"] = new Scene
        {
            entries = new[] { ("EmbroideryViewPresenter.fgList", 5), ("EmbroideryViewPresenter.mgList", 5), ("EmbroideryViewPresenter.bgList", 5) },
            clips = new[] { ("EmbroideryView", ""), ("ButtonView", "") },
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
        ["v006_set"] = new Scene
        {
            entries = new[] { ("MushroomViewPresenter.littlePrefab", 3), ("MushroomViewPresenter.tallPrefab", 3), ("MushroomViewPresenter.treePrefab", 3),
                              ("MushroomViewPresenter.containerObjects", 12), ("MushroomViewPresenter.patterns", 3) },
            clips = new[] { ("MushroomView", "") },
        },
        ["v009_cantseeme"] = new Scene
        {
            backgrounds = 1,   // the building (the presenter adds the leaves after it)
            background = Animated,
            entries = new[] { ("topPool", 3), ("shapePool", 9), ("secondShapePool", 9), ("patternPool", 6), ("hintTopPool", 3), ("hintShapePool", 9), ("hintRotatePool", 3), ("hintPatternPool", 6) }
                      .Select(e => ("SharedGameViewPresenter." + e.Item1, e.Item2)).ToArray(),
            parts = new[] { ("UmbrellaView", typeof(CircleCollider2D), false), ("UmbrellaView", typeof(Rigidbody2D), false), ("HintViewPresenter.hintsParents", typeof(HorizontalLayoutGroup), false) },
            clips = new[] { ("UmbrellaView", ""), ("HintView", "correct>DestroyGameObject; incorrect>DestroyGameObject") },
            setup = gm =>   // the umbrellas' field (a canvas of scale 0.01): its top-left and bottom-right corners; the umbrellas
            {               // (radius 50) are kinematic bodies that drift by their velocity
                var umbrellas = gm.GetComponentInChildren<v009_cantseeme.UmbrellaViewPresenter>(true);
                umbrellas.transform.localScale = Vector3.one * 0.01f;
                umbrellas.umbrellaPrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                umbrellas.umbrellaPrefab.GetComponent<CircleCollider2D>().radius = 50f;
                umbrellas.leftTop.position = new Vector3(-5f, 5f, 0f);
                umbrellas.rightBottom.position = new Vector3(5f, -5f, 0f);
            },
        },
        ["v011_mostcolor"] = new Scene
        {
            parts = new[] { ("GridLayoutViewPresenter.squarePrefab", typeof(v011_mostcolor.GridView), false), ("GridLayoutViewPresenter.squarePrefab", typeof(Image), false) },
            clips = new[] { ("GridLayoutViewPresenter.squarePrefab", "") },
        },
    };

    // A level of the conveyor belt as the editor lays it out: the start point, then the bridges in a row; bridge i turns
    // to entrance i below it or on to the next bridge, the last bridge to the last two entrances. Each road runs from its
    // in to its out point; each entrance shows a bottom and a top.
    static a003_conveyorbelt.LevelPrefabView Conveyor(int bridges)
    {
        var level = Engine.Placeholder<a003_conveyorbelt.LevelPrefabView>();
        T Add<T>(string name, Transform parent) where T : Component
        {
            var part = Engine.Placeholder(typeof(T), name).GetComponent<T>();
            part.transform.SetParent(parent, false);
            return part;
        }
        T Road<T>(string name, float x, float y, float dx, float dy) where T : a003_conveyorbelt.RoadViewBase
        {
            T road = Add<T>(name, level.transform);
            road.transform.position = new Vector3(x, y);
            road.inRoad.position = new Vector3(x, y);
            road.outRoad.position = new Vector3(x + dx, y + dy);
            return road;
        }
        var start = Road<a003_conveyorbelt.StartPointView>("Start", 0, 0, 1, 0);
        var switches = new List<a003_conveyorbelt.SwitchView>();
        var exits = new List<a003_conveyorbelt.EndPointView>();
        for (int i = 0; i < bridges; i++)
        {
            switches.Add(Road<a003_conveyorbelt.SwitchView>("Bridge" + i, 2 + 2 * i, 0, 1, 0));
            exits.Add(Road<a003_conveyorbelt.EndPointView>("Entrance" + i, 3 + 2 * i, -1, 0, -1));
        }
        exits.Add(Road<a003_conveyorbelt.EndPointView>("Entrance" + bridges, 2 + 2 * bridges, 0, 1, 0));
        start.nextRoad = new a003_conveyorbelt.RoadViewBase[] { switches[0] };
        for (int i = 0; i < bridges; i++)
            switches[i].nextRoad = new a003_conveyorbelt.RoadViewBase[] { exits[i], i + 1 < bridges ? switches[i + 1] : exits[bridges] };
        foreach (a003_conveyorbelt.EndPointView exit in exits)
            exit.end = new[] { Add<Image>("bottom", exit.transform), Add<Image>("top", exit.transform) };
        return level;
    }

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
            UnityEngine.Random.InitState(0);   // entering the game: the same questions every run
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
    // progress as the server keeps them (a game with a level select: the level is also the highest one unlocked, as
    // DataProxy sets it), the training slot (training mode) and fresh copies of the backgrounds.
    public static EnterGameVO EnterGame(string game, int level, int[] tutorialProgress, bool tutorial = false, TrainingProgress training = null)
    {
        var server = new ServerGameInfo { t_name = game, top_score = new List<int> { 0 }, tutorial_progress = tutorialProgress };
        var info = new GameInfoGroupVO { serverGameInfo = server, localTrainingInfo = Array.Find(new GameData().training_infos, i => i.name == game) };
        server.CreateNonUploadGameLevel(level, info.localTrainingInfo.isLevelSelect ? level : (int?)null);
        return new EnterGameVO
        {
            gameSplashVO = new GameSplashVO { gameInfoGroupVO = info, trainingProgress = training },
            bg = PrefabTool.GetBackgrounds(game).ConvertAll(b => Object.Instantiate(b)),
            isTutorial = tutorial,
        };
    }

    // A player's tap on a view: the mouse button goes down for the next frame, and in that frame the pointer goes down
    // and up on the view (its EventTrigger or handlers, or OnMouseDown where it has a collider's click), as the event
    // system delivers it. Taps given before the same frame reach their views in that frame, in order.
    public static void Tap(Component view)
    {
        Engine.PressMouse();
        if (finger == null)
        {
            finger = new GameObject("Finger").AddComponent<Finger>();
            Object.DontDestroyOnLoad(finger.gameObject);
        }
        finger.views.Add(view);
    }

    static Finger finger;

    public sealed class Finger : MonoBehaviour
    {
        internal readonly List<Component> views = new List<Component>();

        void Update()
        {
            Destroy(gameObject);
            foreach (Component view in views.Where(v => v != null))
            {
                PointerEventData data = Pointer(view.transform.position);
                foreach (MonoBehaviour c in view.GetComponents<MonoBehaviour>())
                {
                    (c as IPointerDownHandler)?.OnPointerDown(data);
                    (c as IPointerUpHandler)?.OnPointerUp(data);
                    c.GetType().GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
                }
            }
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

    // The component's serialized fields: shared objects of other scenes dropped, prefab fields (a presenter's stays in
    // the scene) pointing at prefab assets, the indexed arrays and lists filled; then its own parts and clips.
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
                bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && !f.Name.EndsWith("Presenter") || scene.prefabs.Contains(t.Name + "." + f.Name);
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
                for (int i = 0; i < count && e.Assembly == App_ && e.IsClass && (e.Attributes & TypeAttributes.Serializable) != 0; i++)
                    items.SetValue(Activator.CreateInstance(e, true), i);   // [Serializable] classes: an instance each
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
            if (p.child) (on = p.part.Assembly == App_ ? Prefab(p.part, scene) : new GameObject(p.part.Name)).transform.SetParent(go.transform, false);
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

    // A box collider on the object (the one it has, or a new one), centred at a world point, of a size, solid or a trigger.
    static BoxCollider2D Box(GameObject go, Vector2 at, Vector2 size, bool trigger = false)
    {
        go.transform.position = at;
        BoxCollider2D box = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Declared).GetValue(owner);

    // A clip that moves its object's localPosition.y from one place to another over its length (and calls an event there).
    static AnimationClip Slide(string name, float from, float to, float length, string end = null)
    {
        var clip = new AnimationClip { name = name, length = length };
        clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, from, length, to));
        if (end != null) clip.AddEvent(new AnimationEvent { functionName = end, time = length });
        return clip;
    }

    // A layout group's child put in its row by its sibling index (the stand-in's layout groups place nothing).
    public sealed class InRow : MonoBehaviour
    {
        public float spacing;
        void Start() { transform.localPosition = new Vector3(transform.GetSiblingIndex() * spacing, 0f, 0f); }
    }

    // The clip an Animator plays by itself when its object is enabled (its controller's default state).
    public sealed class EntryClip : MonoBehaviour
    {
        public string clip;
        void OnEnable() { GetComponent<Animator>().Play(clip); }
    }
}
