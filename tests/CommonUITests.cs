/*
 * Builds the shared CommonUI from a blank placeholder, fills the arrays and child objects its
 * views index through reflection on their private fields, then sets it up the way an engine does
 * and checks what reaches the engine's callbacks. NewCommonUI resets the engine world first, so
 * each test that uses it starts from an empty scene. The tests press buttons by invoking their
 * onClick directly, and stand in for animation clips by calling the views' event methods by name.
 * They record callbacks in a list, whose order matters. Most tests end by checking that the engine
 * logged no exceptions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameCommonUI;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The shared in-game UI as a game's engines drive it: the "CommonUI" scene object with its views as blank
// placeholders, the lists and arrays the views index filled, and the views' animation events (which Unity's clips
// call by name on the view) called where a clip would end.
public class CommonUITests
{
    /// <summary>
    /// Instance-only flags that also reach private serialized fields; static members are not found
    /// with these.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Reads a field by name, private or public. A wrong name gives a null FieldInfo and so a
    /// NullReferenceException, and a wrong T gives an InvalidCastException.
    /// </summary>
    static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, Any).GetValue(o); }

    /// <summary>
    /// Calls a parameterless method by name, as an animation clip's event would at that point of
    /// the clip; it passes no arguments, so the method must take none.
    /// </summary>
    static void AnimationEvent(Component view, string method) { view.GetType().GetMethod(method, Any).Invoke(view, null); }

    /// <summary>
    /// Makes a named child with the given components, parented with worldPositionStays false so its
    /// local transform values stay as created.
    /// </summary>
    static GameObject Child(Component parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        foreach (System.Type c in components) go.AddComponent(c);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Replaces the owner's array field with count new children named after the field plus their
    /// index (for example star0 to star2), each carrying a T. The owner must be a Component,
    /// because the children are parented under it.
    /// </summary>
    static void FillArray<T>(object owner, string field, int count) where T : Component
    {
        var array = new T[count];
        for (int i = 0; i < count; i++) array[i] = Child((Component)owner, field + i, typeof(T)).GetComponent<T>();
        owner.GetType().GetField(field, Any).SetValue(owner, array);
    }

    /// <summary>
    /// Gives a star progress view three star images and three star bases, one of each per star.
    /// </summary>
    static void FillStars(StarProgressView view)
    {
        FillArray<Image>(view, "star", 3);
        FillArray<Transform>(view, "starBase", 3);
    }

    static CommonUI NewCommonUI()
    {
        // The reset comes first, so objects from an earlier test cannot be found by the views or
        // by the tests' lookups.
        Engine.Reset();
        CommonUI ui = Object.Instantiate(Engine.Placeholder<CommonUI>());
        // All five HUD layouts, the tutorial one included, get an animator and their stars, so any
        // layout SetHUDType picks has what it indexes.
        foreach (HUDType layout in new[] { ui.hud.hudType0, ui.hud.hudType1, ui.hud.hudType2, ui.hud.hudType3, ui.hud.tutHudType0 })
        {
            layout.gameObject.AddComponent<Animator>();
            FillStars(layout.starProgressView);
        }
        // These pop-up views animate in and out, so each needs an Animator on its object.
        foreach (string view in new[] { "targetView", "restartPopupView", "pauseView", "quickRecapView", "resultPopupView" })
            Get<Component>(ui, view).gameObject.AddComponent<Animator>();
        PauseView pause = Get<PauseView>(ui, "pauseView");
        FillArray<Transform>(pause, "starsGroupBase", 3);
        // The pause menu's stars are plain GameObjects rather than components, so the array is
        // built and set directly; the first test reads their active state.
        pause.GetType().GetField("stars", Any).SetValue(pause, new[] { Child(pause, "s0"), Child(pause, "s1"), Child(pause, "s2") });
        ResultPopupView result = Get<ResultPopupView>(ui, "resultPopupView");
        FillArray<Animator>(result, "star", 3);
        // Ten points for the result screen's line graph.
        FillArray<RectTransform>(result, "_lineGraphPoints", 10);
        // The label child lets GetComponentInChildren<Text> find the left button's text in the
        // result screen tests and in PlayAgain.
        Child(result.btnLeft, "label", typeof(Text));
        // Each stat row is made from this prefab, so title and content must be its children at
        // index 0 and 1; the result test reads the title of a row as child 0.
        GameObject statPrefab = Get<GameObject>(result, "statPrefab");
        Child(statPrefab.transform, "title", typeof(Text));
        Child(statPrefab.transform, "content", typeof(Text));
        // Two clips for the correct-answer sounds.
        ui.GetType().GetField("correctSounds", Any).SetValue(ui, new[] { new AudioClip(), new AudioClip() });
        // Three tutorial windows: the tests use index 0 for the progress window and index 2 for
        // the skip pop-up.
        for (int i = 0; i < 3; i++)
            ui.tutorWindowList.Add(Object.Instantiate(Engine.Placeholder<TutorialWindowView>(), ui.transform));
        // One engine step runs over the new objects before Init is called.
        Engine.Step();
        ui.Init();
        return ui;
    }

    static HUDDataClass GameHUD()
    {
        // Layout Type1 with 10 questions and star scores of 100, 200 and 300 out of 400; with
        // nothing answered, the counter reads "0/10".
        return new HUDDataClass { hudType = HUDTypeName.Type1, totalQuestion = 10, firstStarScore = 100, secondStarScore = 200, thirdStarScore = 300, maxScore = 400 };
    }

    static PauseMenuDataClass RecapData(List<string> calls)
    {
        // Two quick recap pages with the texts the recap test pages through; leaving the recap to
        // the menu or to the game records into calls.
        return new PauseMenuDataClass
        {
            chineseName = "順序記憶",
            quickRecapPrefab = new[] { new GameObject("page0"), new GameObject("page1") },
            quickRecapString = new[] { "first page", "second page" },
            recapToMenuAction = () => calls.Add("recap to menu"),
            recapToGameAction = () => calls.Add("recap to game"),
        };
    }

    [Fact]
    public void HudPauseButtonAndPauseMenuReachTheEngineCallbacks()
    {
        CommonUI ui = NewCommonUI();
        var calls = new List<string>();
        ui.onPauseBtnClick.AddListener(() => calls.Add("pause"));
        ui.SetupCommonUI(GameHUD(), RecapData(calls));

        Assert.True(ui.hud.hudType1.gameObject.activeSelf);
        Assert.False(ui.hud.hudType0.gameObject.activeSelf);
        Assert.Equal("0/10", Get<Text>(ui.hud.hudType1.questionCounterView, "questionProgressText").text);
        // The HUD's pause button reaches the engine only through onPauseBtnClick, recorded as
        // "pause".
        Get<Button>(ui.hud.hudType1.pauseButtonView, "buttonView").onClick.Invoke();
        Assert.Equal(new[] { "pause" }, calls);

        var menu = new PauseMenuDataClass
        {
            chineseName = "順序記憶", scope = "記憶力", currentLevel = 7,
            pageInEndAction = () => calls.Add("menu in"),
            resumeAction = () => calls.Add("resume"),
            restartAction = () => calls.Add("restart"),
            exitAction = () => calls.Add("exit"),
            quickRecapAction = () => calls.Add("recap"),
        };
        // A score of 250 is past the second star score (200) but short of the third (300), so star
        // 1 shows and star 2 stays hidden.
        ui.ShowPauseMenu(GameController.GameEngine.normal, new HUDDataClass { currentScore = 250, firstStarScore = 100, secondStarScore = 200, thirdStarScore = 300 }, menu);
        PauseView pause = Get<PauseView>(ui, "pauseView");
        // "menu in" is recorded only here, when the pause clip would end, so it follows "pause"
        // and comes before the buttons' actions.
        AnimationEvent(pause, "PageInEnd");
        foreach (string button in new[] { "resumeBtn", "restartBtn", "homeBtn", "quickRecapBtn" })
            Get<Button>(pause, button).onClick.Invoke();

        Assert.Equal(new[] { "pause", "menu in", "resume", "restart", "exit", "recap" }, calls);
        Assert.Equal("7", Get<Text>(pause, "gameLevel").text);
        GameObject[] stars = Get<GameObject[]>(pause, "stars");
        Assert.True(stars[1].activeSelf);
        Assert.False(stars[2].activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void HintsLayoutInTheGameSceneShowsHintCounts()
    {
        // m013 at level 5 with tutorial progress {1}, waited on until the game scene reports it
        // has loaded.
        var play = new GamePlay("m013_clickbyorder", 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => play.calls.Contains("loaded"), 120));
        HUD hud = GamePlay.UI.hud;
        // Layout Type4 is the one that shows the hints view, with its used and total counts set
        // separately.
        hud.SetHUDType(new HUDDataClass { hudType = HUDTypeName.Type4, totalQuestion = 10, firstStarScore = 100, secondStarScore = 200, thirdStarScore = 300, maxScore = 400 });
        hud.UpdateTotalHints(3);
        hud.UpdateUsedHints(1);
        HintsView hints = Get<HintsView>(hud, "hintsView");
        Assert.Equal(("1", "3"), (Get<Text>(hints, "usedHintsText").text, Get<Text>(hints, "totalHintsText").text));
        Assert.True(hints.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TrainingPauseMenuHasNoRestart()
    {
        CommonUI ui = NewCommonUI();
        ui.SetupCommonUI(GameHUD(), RecapData(new List<string>()));
        var menu = new PauseMenuDataClass { resumeAction = () => { }, exitAction = () => { }, quickRecapAction = () => { } };
        // The training engine hides the restart button.
        ui.ShowPauseMenu(GameController.GameEngine.training, new HUDDataClass { thirdStarScore = 300 }, menu);
        Assert.False(Get<Button>(Get<PauseView>(ui, "pauseView"), "restartBtn").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CountdownEndsAfterThreeSecondsEvenWhilePaused()
    {
        CommonUI ui = NewCommonUI();
        ui.SetupCommonUI(GameHUD(), RecapData(new List<string>()));
        // Time is frozen, so the countdown must run on unscaled time. At 60 frames a second, 170
        // frames fall short of three seconds, and 20 more frames pass them.
        Time.timeScale = 0f;
        int ends = 0;
        ui.GameResumeEvent();
        // The engines subscribe right after the call, as they do in GameStart and _ResumeGame.
        ui.on321CountEnd.AddListener(() => ends++);
        Engine.RunFrames(170);
        Assert.Equal(0, ends);
        Assert.True(Engine.RunUntil(() => ends > 0, 20));
        // Sixty more frames check that the end fires once only.
        Engine.RunFrames(60);
        Assert.Equal(1, ends);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TargetPopupEndsWhenItsAnimationEnds()
    {
        CommonUI ui = NewCommonUI();
        bool ended = false;
        ui.onTargetPopupEnd.AddListener(() => ended = true);
        // The popup's text is built from the score; difficultUp adds a second line, as checked
        // below.
        ui.ShowTargetScorePopup(250, TargetPopUpType.scoreTarget);
        GameTargetView target = Get<GameTargetView>(ui, "targetView");
        Assert.Equal("達到 250 分", Get<Text>(target, "targetScoreText").text);
        // Frames alone do not end the popup: only the clip's OnAfterTargetView event raises
        // onTargetPopupEnd.
        Engine.RunFrames(10);
        Assert.False(ended);
        AnimationEvent(target, "OnAfterTargetView");
        Assert.True(ended);

        ui.ShowTargetScorePopup(300, TargetPopUpType.difficultUp);
        Assert.Equal("達到 300 分\n以升級!", Get<Text>(target, "targetScoreText").text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RestartPopupEndsWhenItsAnimationEnds()
    {
        CommonUI ui = NewCommonUI();
        bool ended = false;
        ui.onRestartPopupEnd.AddListener(() => ended = true);
        ui.ShowRestartPopup();
        // As with the target popup, the end comes from the clip's event alone.
        AnimationEvent(Get<RestartPopupView>(ui, "restartPopupView"), "OnAfterRestartPopupView");
        Assert.True(ended);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void QuickRecapPagesFollowTheDragsTheEngineAllows()
    {
        CommonUI ui = NewCommonUI();
        var calls = new List<string>();
        ui.SetupCommonUI(GameHUD(), RecapData(calls));
        var drags = new List<PointerEventData>();
        ui.onQuickRecapDrag.AddListener(drags.Add);
        // The callback passed here runs when the page-in clip ends, recorded as "recap in".
        ui.ShowQuickRecap(() => calls.Add("recap in"));
        QuickRecapView recap = Get<QuickRecapView>(ui, "quickRecapView");
        AnimationEvent(recap, "RecapViewPageInEnd");
        Text content = Get<Text>(recap, "contentTxt");
        Assert.Equal("first page", content.text);

        // A leftward drag of 60 units, reused for both attempts below.
        var drag = new PointerEventData(null) { delta = new Vector2(-60f, 0f) };
        // Without the engine's approval the drag is only forwarded to onQuickRecapDrag, and the
        // page stays on the first text.
        recap.scrollSnapRect.OnDrag(drag);
        recap.scrollSnapRect.OnEndDrag(drag);
        Assert.Same(drag, Assert.Single(drags));
        Assert.Equal("first page", content.text);

        recap.scrollSnapRect.OnDrag(drag);
        // The engine answers the forwarded drag with QuickRecapCanDrag; then the end of the drag
        // moves on to the second page.
        ui.QuickRecapCanDrag(drag);
        recap.scrollSnapRect.OnEndDrag(drag);
        Assert.Equal("second page", content.text);

        // The back button runs the recap's own recapToMenuAction; the callback given to
        // QuickRecapBackToMenu runs when the page-out clip ends.
        Get<Button>(recap, "backToMenuBtn").onClick.Invoke();
        ui.QuickRecapBackToMenu(() => calls.Add("menu again"));
        AnimationEvent(recap, "RecapViewPageOutToMenuEnd");
        Assert.Equal(new[] { "recap in", "recap to menu", "menu again" }, calls);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ResultScreenIsSetUpFromTheResultData()
    {
        CommonUI ui = NewCommonUI();
        var calls = new List<string>();
        var data = new ResultMenuDataClass
        {
            engineType = GameController.GameEngine.training,
            chineseName = "順序記憶", score = "150", targetScore = "200", startLevel = 3, endLevel = 4,
            startProgress = 0.25f, endProgress = 1f,
            infoStatTitle = new[] { "答對", "最高順序" }, infoStatContent = new[] { "8/10", "5" },
            btnLeftTextType = ResultMenuBtnTextType.NextTraining,
            btnLeftAction = () => calls.Add("next"),
            btnRightAction = () => calls.Add("exit"),
        };
        // Start level 3 gives "等級 3", and 200 minus 150 leaves "50 / 200". Each stat title becomes
        // a row with a colon added, two rows here.
        ui.ResultViewSetup(data);
        ResultPopupView result = Get<ResultPopupView>(ui, "resultPopupView");

        Assert.Equal("等級 3", result.currLevel.text);
        Assert.Equal("50 / 200", Get<Text>(result, "remainScore").text);
        Assert.Equal("下一個訓練", result.btnLeft.GetComponentInChildren<Text>().text);
        Assert.Equal(2, result.recordsCg.transform.childCount);
        Assert.Equal("答對:", result.recordsCg.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
        result.btnLeft.onClick.Invoke();
        result.btnRight.onClick.Invoke();
        Assert.Equal(new[] { "next", "exit" }, calls);

        var drags = new List<PointerEventData>();
        ui.onResultDrag.AddListener(drags.Add);
        // Drags on the result screen are forwarded to onResultDrag whatever their delta.
        result.scrollSnapRect.OnDrag(new PointerEventData(null));
        Assert.Single(drags);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FinishedTrainingResultShowsOnlyTheFinishButton()
    {
        CommonUI ui = NewCommonUI();
        // With btnRightEnable false the right button's parent is hidden, and FinishTraining labels
        // the left one.
        ui.ResultViewSetup(new ResultMenuDataClass
        {
            engineType = GameController.GameEngine.training, score = "200", targetScore = "200",
            infoStatTitle = new string[0], infoStatContent = new string[0],
            btnLeftTextType = ResultMenuBtnTextType.FinishTraining, btnLeftAction = () => { }, btnRightEnable = false,
        });
        ResultPopupView result = Get<ResultPopupView>(ui, "resultPopupView");
        Assert.True(result.btnLeftParent.activeSelf);
        Assert.False(result.btnRightParent.activeSelf);
        Assert.Equal("完成訓練", result.btnLeft.GetComponentInChildren<Text>().text);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Runs the inner coroutine to its end by yielding it, then calls after, so a test can see when
    /// a setup coroutine has finished.
    /// </summary>
    static IEnumerator Then(IEnumerator inner, System.Action after)
    {
        yield return inner;
        after();
    }

    [Fact]
    public void TutorialWindowOpensListsGoalsAndItsButtonsReachTheirActions()
    {
        CommonUI ui = NewCommonUI();
        var calls = new List<string>();
        TutorialWindowView window = ui.tutorWindowList[0];
        var data = new TutorialWindowDataClass
        {
            subtitleTxt = "順序記憶", progressTxt = "教學進度 1 / 3",
            scrollStringArray = new[] { "教學1", "教學2", "教學3" },
            goalStates = new[] { TutorialGoalStateType.finished, TutorialGoalStateType.notFinished, TutorialGoalStateType.notOpened },
            place = window.layoutGroupParent, currentGoal = 1,
            leftString = "離開", leftAction = () => calls.Add("leave"),
            rightString = "繼續教學", rightAction = () => calls.Add("resume"),
        };
        ui.onPlayTutorGoalBtnClick.AddListener(goal => calls.Add("goal " + goal));
        ui.onActiveTutorWindowOut.AddListener(() => calls.Add("out"));

        bool opened = false;
        // SetupProgressWindow waits on the window's clip events: five frames are not enough, but
        // the two events and one step are.
        ui.StartCoroutine(Then(ui.SetupProgressWindow(data), () => opened = true));
        Engine.RunFrames(5);
        Assert.False(opened);
        AnimationEvent(window, "OnStartInAnim");
        AnimationEvent(window, "OnAfterInAnim");
        Engine.Step();
        Assert.True(opened);

        // One goal row for each string, with the states set per goal.
        Assert.Equal(3, window.layoutGroupParent.childCount);
        TutorialGoalView second = window.layoutGroupParent.GetChild(1).GetComponent<TutorialGoalView>();
        // A goal's play button reports its index on onPlayTutorGoalBtnClick; the left and right
        // buttons run their own actions.
        Get<Button>(second, "playBtn").onClick.Invoke();
        Get<Button>(window, "leftBtn").onClick.Invoke();
        Get<Button>(window, "rightBtn").onClick.Invoke();
        Assert.Equal(new[] { "goal 1", "leave", "resume" }, calls);

        // "out" comes only after the close clip's event, and the window view is hidden by then.
        ui.ResumeTutorial();
        ui.TutorialGoalStartFromWindow();
        AnimationEvent(window, "OnAfterCloseAnim");
        Assert.Equal(new[] { "goal 1", "leave", "resume", "out" }, calls);
        Assert.False(window.windowView.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SkipPopupShowsOnlyItsTwoButtons()
    {
        CommonUI ui = NewCommonUI();
        var calls = new List<string>();
        ui.onSkipTutBtnClick.AddListener(() => calls.Add("skip"));
        // The tutorial layout TutType0 has the skip button; the dialog's continue button runs the
        // next-step action passed here.
        ui.SetupTutorialCommonUI(new HUDDataClass { hudType = HUDTypeName.TutType0 }, () => calls.Add("next step"));
        Get<Button>(ui.hud.tutHudType0.skipButtonView, "buttonView").onClick.Invoke();
        Get<Button>(Get<TutorialDialogView>(ui, "tutorialDialogView"), "continueBtn").onClick.Invoke();

        TutorialWindowView popup = ui.tutorWindowList[2];
        var data = new TutorialWindowDataClass { subtitleTxt = "sub", progressTxt = "skip?", leftString = "開始遊戲", leftAction = () => calls.Add("to game"), rightString = "繼續教學", rightAction = () => calls.Add("resume") };
        // The skip pop-up uses the third window and lists no goals, though it shares the window's
        // buttons and text.
        ui.StartCoroutine(ui.SetupSkipTutWindow(data));
        AnimationEvent(popup, "OnAfterInAnim");
        Assert.Equal(0, popup.layoutGroupParent.childCount);
        Get<Button>(popup, "leftBtn").onClick.Invoke();
        Assert.Equal("skip?", Get<Text>(popup, "progressTxt").text);
        Assert.Equal(new[] { "skip", "next step", "to game" }, calls);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TutorialHintsArePlacedInTheHintsLayer()
    {
        CommonUI ui = NewCommonUI();
        var camera = new GameObject("camera").AddComponent<Camera>();
        // Each hint is created under the given parent, so all three end up as its children. The
        // hand and border keep the sizes asked for, and the mask records one cut rectangle per
        // position and size.
        RectTransform hand = ui.CreateClickHand(camera, Vector2.zero, new Vector2(80f, 90f), ui.tutorHintsParent);
        RectTransform border = ui.CreateBlinkingBorder(camera, Vector2.zero, new Vector2(200f, 100f), ui.tutorHintsParent);
        RectTransform mask = ui.CreateTextureMask(camera, new[] { Vector2.zero }, new[] { new Vector2(50f, 60f) }, ui.tutorHintsParent);
        Assert.Same(ui.tutorHintsParent, hand.parent);
        Assert.Equal(new Vector2(80f, 90f), hand.sizeDelta);
        Assert.Equal(new Vector2(200f, 100f), border.sizeDelta);
        Assert.Equal(Vector3.one, border.localScale);
        Rect cut = mask.GetComponent<TextureMask>().aryRect[0];
        Assert.Equal(new Vector2(50f, 60f), cut.size);
        Assert.Equal(3, ui.tutorHintsParent.childCount);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void GameEndStatePopupShowsThenCloses()
    {
        CommonUI ui = NewCommonUI();
        ui.SetupCommonUI(GameHUD(), RecapData(new List<string>()));
        // The idle pop-up is shown first, so the test can check that the end-state pop-up hides
        // it.
        ui.IdlePopIn();
        bool shown = false, closed = false;
        ui.onGameEndStatePopUpFinishShow.AddListener(() => shown = true);
        ui.onGameEndStatePopUpFinishClose.AddListener(() => closed = true);
        ui.CallGameEndStatePopup(GameEndState.idleOvertime);
        Assert.False(Get<GameObject>(ui, "idlePopup").activeSelf);
        // Showing and closing each finish some frames after the call, raising their own events.
        Assert.True(Engine.RunUntil(() => shown, 120));
        Assert.False(closed);
        ui.CloseGameEndStatePopup();
        Assert.True(Engine.RunUntil(() => closed, 60));
        Assert.False(Get<GameObject>(ui, "gameEndStatePopup").activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MiniProgressBarClickRunsTheLatestEngineActionOnce()
    {
        CommonUI ui = NewCommonUI();
        // The progress dots need an Image on their prefab.
        Get<MiniTrainingProgressView>(ui, "miniTrainingProgressView").progressDotPrefab.AddComponent<Image>();
        int first = 0, second = 0;
        ui.MiniTrainingProgressInit();
        // Each Init followed by AddProgressBarEvent replaces the earlier action, so one click runs
        // only the latest, once.
        ui.AddProgressBarEvent(() => first++);
        ui.MiniTrainingProgressInit();
        ui.AddProgressBarEvent(() => second++);
        Get<MiniTrainingProgressView>(ui, "miniTrainingProgressView").btnMiniProgressBar.onClick.Invoke();
        Assert.Equal(0, first);
        Assert.Equal(1, second);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void IdleCheckerPopsUpThenForcesTheFinish()
    {
        Engine.Reset();
        // The checker runs alongside its game timer on one object, as it would under the game's
        // GM.
        var go = new GameObject("GameGM");
        GameTimer timer = go.AddComponent<GameTimer>();
        IdleChecker checker = go.AddComponent<IdleChecker>();
        int popups = 0, finishes = 0;
        checker.InitTimer(timer);
        checker.RegisterEvent(() => finishes++, () => popups++);
        timer.StartTimer();
        checker.StartChecker();

        // No pop-up after 59 seconds of no input; one by 61 seconds.
        Engine.RunFrames(59 * 60);
        Assert.Equal(0, popups);
        Engine.RunFrames(2 * 60);
        Assert.Equal(1, popups);

        // Cancelling starts the wait again: nothing at 30 seconds, a second pop-up by 61 seconds
        // after the cancel, and a forced finish within 16 seconds of it.
        checker.PopUpCancel();
        Engine.RunFrames(30 * 60);
        Assert.Equal(1, popups);
        Assert.Equal(0, finishes);
        Engine.RunFrames(31 * 60);
        Assert.Equal(2, popups);
        Engine.RunFrames(16 * 60);
        Assert.Equal(1, finishes);
        // After the finish, two more minutes bring no further pop-up or finish.
        Engine.RunFrames(120 * 60);
        Assert.Equal(2, popups);
        Assert.Equal(1, finishes);
        Assert.Empty(Engine.Exceptions);
    }
}
