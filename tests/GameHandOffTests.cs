/*
 * Drives a game scene the way the app does, without the app. GamePlay hands GameController its
 * entry data, registers callbacks that log each back, next, continue and tutorial-progress call,
 * and starts the game. It answers every record with end-of-game data built from all the records so
 * far. Static helpers read private fields by reflection, pick the running engine from the GameGM's
 * current mode, and press only buttons that are shown and interactable. The tests play m013 to its
 * result screen, press result, pause and tutorial buttons, then check calls, records, scenes and
 * time scale, each ending with no engine exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The app's side of a game, as GoGameCommand plays it (GameController.SetData, RegistEvent, StartGame), answering each
// record with end-of-game data as DataProxy does; and the player's taps.
sealed class GamePlay
{
    /// <summary>
    /// Field lookups cover instance fields of every visibility, because fields such as
    /// currentGameEngine, resultPopupView and inputEnableList are read whether public or not.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Every record the game handed over, in order; OnRecord appends, and the tests count them (one
    /// after a play, none while idle).
    /// </summary>
    public readonly List<TrainingGameRecord> records = new List<TrainingGameRecord>();
    /// <summary>
    /// Callback names in firing order: loading and loaded from StartGame, then back, next and
    /// continue from RegistEvent; tests compare prefixes of this list exactly.
    /// </summary>
    public readonly List<string> calls = new List<string>();
    public readonly GameController controller;
    /// <summary>
    /// Set by the tutorial-progress callback, which also copies the same values into the splash
    /// info's nonUploadTutorialProgress.
    /// </summary>
    public List<int> tutorialProgress;
    /// <summary>
    /// Kept so OnRecord can read the training progress given at start.
    /// </summary>
    readonly EnterGameVO vo;

    public GamePlay(string game, int level, int[] progress, bool tutorial = false, int? trainingTarget = null)
    {
        // Each GamePlay resets the engine, so a second one in the same test (as in the training
        // test) starts without the first game's scenes.
        Engine.Reset();
        GameScenes.Register(game);
        controller = GameScenes.Controller();
        // A training target gives a training progress starting at 0; without one
        // currentTrainingProgress stays null and OnRecord sends no progress.
        vo = GameScenes.EnterGame(game, level, progress, tutorial, trainingTarget == null ? null : new TrainingProgress { t_name = game, progress = 0, target = trainingTarget });
        controller.SetData(vo);
        // Callbacks by position: record, back, next, tutorial progress, continue; apart from the
        // record one they only log or store, so nothing here leaves or reloads the game.
        controller.RegistEvent(OnRecord, bg => calls.Add("back"), bg => calls.Add("next"), (name, p) => vo.gameSplashVO.gameInfoGroupVO.serverGameInfo.nonUploadTutorialProgress = (tutorialProgress = p).ToArray(), () => calls.Add("continue"));
        controller.StartGame(() => calls.Add("loading"), () => calls.Add("loaded"));
    }

    void OnRecord(TrainingGameRecord record)
    {
        records.Add(record);
        // highestSelfScore is the best marks over every record so far, with missing marks counted
        // as 0; lastTrainings is a new list, so later records are not added to what was already
        // sent.
        var data = new TrainingGameEndData { lastTrainings = new List<TrainingGameRecord>(records), highestSelfScore = records.Max(r => r.marks ?? 0) };
        if (vo.currentTrainingProgress != null)
        {
            data.startProgress = vo.currentTrainingProgress.progress ?? 0;
            // Progress grows by marks over target, clamped to 0..1: from 0, 60 marks against
            // target 100 end at 0.6, and 250 marks end at 1. The target must be set, since its
            // Value is read.
            data.endProgress = Mathf.Clamp01(data.startProgress + (float)record.marks / vo.currentTrainingProgress.target.Value);
        }
        controller.SetAfterGameData(data);
    }

    public static T Get<T>(object owner, string field)
    {
        // Walks from the runtime type up through its base types, asking each only for fields it
        // declares itself, so a private field of a base class is still found; the most derived
        // match wins. A field of another type throws InvalidCastException.
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
            if (t.GetField(field, Any | BindingFlags.DeclaredOnly) is FieldInfo f) return (T)f.GetValue(owner);
        throw new MissingFieldException(owner.GetType().Name, field);
    }

    // The GameGM of the game's scene, and its engine for the mode it runs.
    public static MonoBehaviour GM(string game) => (MonoBehaviour)Type.GetType(game + ".GameGM, Assembly-CSharp").BaseType.GetProperty("instance").GetValue(null);
    /// <summary>
    /// Maps the GameGM's mode to the field holding that mode's engine; a mode outside the four
    /// gives null. The GameGM must exist, since Get calls GetType on it.
    /// </summary>
    public static MonoBehaviour Engine_(string game)
    {
        MonoBehaviour gm = GM(game);
        string field = Get<GameController.GameEngine>(gm, "currentGameEngine") switch
        {
            GameController.GameEngine.normal => "GENormal", GameController.GameEngine.training => "GETraining",
            GameController.GameEngine.interactiveTutorial => "GETutorial", GameController.GameEngine.replay => "GEReplay", _ => null,
        };
        return field == null ? null : Get<MonoBehaviour>(gm, field);
    }

    /// <summary>
    /// True only when the engine's inputEnableList holds an entry whose text equals the group; a
    /// null engine or a null list gives false.
    /// </summary>
    public static bool Accepts(object engine, string group = "game") => engine != null && Get<IList>(engine, "inputEnableList")?.Cast<object>().Any(x => x.ToString() == group) == true;

    public static GameCommonUI.CommonUI UI => GameCommonUI.CommonUI.instance;

    // A player's tap on a button: only a shown, interactable one reacts.
    public static void Press(object owner, string button)
    {
        Button b = Get<Button>(owner, button);
        // A hidden or non-interactable button fails the test instead of being clicked, since a
        // player could not press it.
        Assert.True(b.gameObject.activeInHierarchy && b.interactable, button + " is not there to press");
        // The mouse press is given to the engine before the click, as a real tap would come with
        // one.
        Engine.PressMouse();
        b.onClick.Invoke();
    }

    // The result screen, once the engine lets the player use it.
    public static ResultPopupView Result()
    {
        // Waits at most 60 × 20 frames for the blocker to take raycasts; if CommonUI never appears
        // the assert fails before the field read.
        Assert.True(Engine.RunUntil(() => UI != null && UI.uiBlocker.blocksRaycasts, 60 * 20));
        return Get<ResultPopupView>(UI, "resultPopupView");
    }

    // Plays the interactive tutorial until it hands over to the game: the dialog's continue button, the windows' right
    // buttons ("next", "start game"), and the game's own taps where the step asks for one (tap: the tap the engine waits
    // for now, or null).
    public void Tutorial(string game, Func<MonoBehaviour, Action> tap)
    {
        // guard caps the loop at 200 steps; the loop also stops as soon as the GameGM leaves
        // interactiveTutorial.
        for (int guard = 0; guard < 200 && Get<GameController.GameEngine>(GM(game), "currentGameEngine") == GameController.GameEngine.interactiveTutorial; guard++)
        {
            MonoBehaviour engine = Engine_(game);
            TutorialDialogView dialog = Get<TutorialDialogView>(UI, "tutorialDialogView");
            TutorialWindowView window = null;
            Action act = null;
            // One wait for whichever comes first: the dialog with its continue button, an open
            // tutor window, a tap the caller offers, or a new engine. window and act are filled
            // inside the check, and because of the || order a dialog is tried before a window, and
            // a window before a tap.
            Assert.True(Engine.RunUntil(() =>
                Get<GameObject>(dialog, "dialog").activeSelf && Get<Button>(dialog, "continueBtn").gameObject.activeInHierarchy && Accepts(engine, "commonUI")
                || (window = UI.tutorWindowList.FirstOrDefault(w => w.windowView.activeSelf)) != null && Accepts(engine, "commonUI")
                || (act = tap(engine)) != null || Engine_(game) != engine, 60 * 30), "the tutorial waits for nothing the player can do");
            // The engine changed, so nothing waited for belongs to it; the loop condition decides
            // whether the tutorial goes on.
            if (Engine_(game) != engine) continue;
            Engine.RunFrames(60);   // the player reads the step first
            if (window != null)
            {
                Press(window, "rightBtn");
                // Up to 60 frames for the window to close, so the next round does not find it
                // still open.
                Engine.RunUntil(() => !window.windowView.activeSelf, 60);
            }
            else if (act != null) act();
            else Press(dialog, "continueBtn");
            // One more frame so the press takes effect before the next wait.
            Engine.Step();
        }
    }

    // A first play (no tutorial done): the game starts in its interactive tutorial, played through to the normal game.
    public static GamePlay FirstPlay(string game, int level, Func<MonoBehaviour, Action> tap)
    {
        var play = new GamePlay(game, level, new[] { -1 });
        GameController.GameEngine Mode() => Get<GameController.GameEngine>(GM(game), "currentGameEngine");
        // Waits past the enum's default value 0 to the first mode the GameGM sets, at most 120
        // frames.
        Assert.True(Engine.RunUntil(() => GM(game) != null && Mode() != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, Mode());
        play.Tutorial(game, tap);
        Assert.Equal(GameController.GameEngine.normal, Mode());
        return play;
    }
}

// The hand-off between the app and a game, through GameController and the stand-in's scene loading (m013's scene).
public class GameHandOffTests
{
    const string Game = "m013_clickbyorder";
    static m013_clickbyorder.GameGM GM => m013_clickbyorder.GameGM.instance;

    [Fact]
    public void NormalGameRecordReachesTheAppThenPlayAgainFromTheResultAndThePauseMenuThenLeave()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        // StartGame's loading and loaded come first and in that order.
        Assert.True(Engine.RunUntil(() => play.calls.Contains("loaded"), 120));
        Assert.Equal(new[] { "loading", "loaded" }, play.calls);
        // The game scene and the shared CommonUI scene are both loaded, under these names.
        Assert.Equal(new[] { Game, "CommonUI" }, new[] { GM.gameObject.scene.name, GamePlay.UI.gameObject.scene.name });
        m013_clickbyorderTests.Play(play);
        TrainingGameRecord record = Assert.Single(play.records);
        Assert.Equal(Game, record.t_name);
        // The app got the very object the game's record model holds.
        Assert.Same(GM.gameRecordModel.record, record);
        // The app's end-of-game data reached the engine: the result screen's chart is scaled by the best score it sent.
        Assert.Equal(record.marks, GM.gameDataModel.highestSelfScore);

        GamePlay.Press(GamePlay.Result(), "btnLeft");   // play again
        // Playing again fires continue, not another loading and loaded, and the score starts from
        // 0.
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 20));
        Assert.Equal(new[] { "loading", "loaded", "continue" }, play.calls);
        Assert.Equal(0, GM.gameDataModel.currentScore);

        PauseView pause = GamePlay.Get<PauseView>(GamePlay.UI, "pauseView");
        foreach (string button in new[] { "restartBtn", "homeBtn" })   // play again from the pause menu, then leave
        {
            // Each round waits until the HUD takes input, presses pause, checks time is stopped,
            // then waits for commonUI input before pressing the menu button.
            Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game), "hud"), 60 * 20));
            GamePlay.Press(GamePlay.Get<HUDButtonView>(GamePlay.UI.hud, "pauseButtonView"), "buttonView");
            Assert.Equal(0f, UnityEngine.Time.timeScale);
            Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game), "commonUI"), 60));
            GamePlay.Press(pause, button);
            Engine.RunFrames(120);
        }
        // Take(4) covers the calls up to the home press; back comes after.
        Assert.Equal(new[] { "loading", "loaded", "continue", "continue" }, play.calls.Take(4));
        Assert.True(Engine.RunUntil(() => play.calls.Contains("back"), 120));
        // Two frames after back let the scenes unload before GM and CommonUI are checked gone;
        // leaving a paused game must also set timeScale back to 1.
        Engine.RunFrames(2);
        Assert.True(GM == null);
        Assert.True(GameCommonUI.CommonUI.instance == null);
        Assert.Equal(1f, UnityEngine.Time.timeScale);
        // Neither play-again path nor leaving added a record.
        Assert.Single(play.records);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingGoesOnToTheNextTrainingOrContinuesThisOne()
    {
        // Target 100 is expected to give 下一個訓練 and fire next; target 100000 gives 繼續訓練 and stays
        // in training mode.
        var play = new GamePlay(Game, 5, new[] { 1 }, trainingTarget: 100);
        m013_clickbyorderTests.Play(play);
        Assert.True(play.records[0].isTraining);
        ResultPopupView result = GamePlay.Result();
        Assert.Equal("下一個訓練", result.btnLeft.GetComponentInChildren<UnityEngine.UI.Text>().text);
        GamePlay.Press(result, "btnLeft");
        Assert.True(Engine.RunUntil(() => play.calls.Contains("next"), 120));
        Engine.RunFrames(2);
        Assert.True(GM == null);

        // The new GamePlay resets the engine, so this play starts from nothing.
        play = new GamePlay(Game, 5, new[] { 1 }, trainingTarget: 100000);
        m013_clickbyorderTests.Play(play);
        result = GamePlay.Result();
        Assert.Equal("繼續訓練", result.btnLeft.GetComponentInChildren<UnityEngine.UI.Text>().text);
        GamePlay.Press(result, "btnLeft");
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 20));
        Assert.Contains("continue", play.calls);
        Assert.Equal(GameController.GameEngine.training, GM.currentGameEngine);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TutorialFromTheSplashEndsInTheGame()
    {
        // tutorial: true starts the interactive tutorial even though progress already holds a
        // finished step.
        var play = new GamePlay(Game, 5, new[] { 1 }, tutorial: true);
        Assert.True(Engine.RunUntil(() => GM != null && GM.currentGameEngine != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GM.currentGameEngine);
        // A game tap is offered only when the engine accepts game input, and that tap fails the
        // test, so only dialog and window buttons may move this tutorial on.
        play.Tutorial(Game, engine => GamePlay.Accepts(engine) ? () => Assert.Fail("the finished tutorial asks for no game taps") : null);
        Assert.Equal(GameController.GameEngine.normal, GM.currentGameEngine);
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 20));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnIdlePlayerIsAskedThenTheGameEndsAsInactiveButTapsCountAsActivity()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GM != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 20));
        GameObject idlePopup = GamePlay.Get<GameObject>(GamePlay.UI, "idlePopup");
        // 3000 idle frames, a tap, then 3000 more: the popup is still closed, so the tap restarted
        // the idle count.
        Engine.RunFrames(50 * 60);
        GameScenes.Tap(GM.gameCanvasInput);   // a tap on the board's background
        Engine.RunFrames(50 * 60);
        Assert.False(idlePopup.activeSelf);
        Assert.Empty(play.records);
        // The popup then comes within 900 more frames, so it opens between 3000 and 3900 frames
        // after the last tap; the record follows within 1200 frames.
        Assert.True(Engine.RunUntil(() => idlePopup.activeSelf, 15 * 60));
        Assert.True(Engine.RunUntil(() => play.records.Count > 0, 20 * 60));
        // A game ended for inactivity reports active false and 0 marks.
        Assert.False(play.records[0].active);
        Assert.Equal(0, play.records[0].marks);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LauncherStartsTheChosenGameAtItsLevelAndTakesItBack()
    {
        Engine.Reset();
        GameScenes.Register(Game);
        GameScenes.RegisterLauncher();
        // The launcher's init scene is loaded directly, without the app, and its Main lists the
        // registered games.
        UnityEngine.SceneManagement.SceneManager.LoadScene("init");
        Main main = null;
        // At most 10 frames for Main to exist and fill its title.
        Assert.True(Engine.RunUntil(() => (main = UnityEngine.Object.FindObjectOfType<Main>()) != null && main.title.text != "", 10));
        Assert.Equal(new[] { Game }, main.dropdownGameScene.options.Select(o => o.text));
        Assert.StartsWith(Game + " 點點星光", main.title.text);
        // "download data": the level settings saved under the data folder take over (here the same as those shipped).
        System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources/GameFolders", Game, "level_data.json"),
                            System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, Game + ".json"), true);
        main.btnDownloadData.onClick.Invoke();
        // Waits for the button to be active again and the game's downloaded level settings to be
        // cached.
        Assert.True(Engine.RunUntil(() => main.btnDownloadData.gameObject.activeSelf && GameLocalData.downloadCacheLevelSetting.ContainsKey(Game), 600));
        // The assert below expects the game to start at level 2 after UpLevel and end at level 3.
        main.UpLevel();
        main.StartGame();
        // Starting the game hides the launcher's root.
        Assert.False(main.root.activeSelf);
        // Plays until the app's end data has reached the engine, the same check as AppGame.Ended.
        m013_clickbyorderTests.Play(() => GM != null && GamePlay.Engine_(Game) is MonoBehaviour e && GamePlay.Get<bool>(e, "receivedGameEndDataFromApp"));
        Assert.Equal((2, 3), (GM.gameRecordModel.record.start_level, GM.gameRecordModel.record.end_level));

        GamePlay.Press(GamePlay.Result(), "btnRight");
        // The result's right button ends the game and the launcher shows its root again.
        Assert.True(Engine.RunUntil(() => main.root.activeSelf, 120));
        Assert.Empty(Engine.Exceptions);
    }
}
