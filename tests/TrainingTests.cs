using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Backend;
using Xunit;

// Today's training on the training page: the questionnaires, the four games chosen for the day, each game's splash
// and the return to the page, the end and level-up animations and the report.
public class TrainingTests : AppSession
{
    static TrainingPageView Page { get { return Shown<TrainingPageView>(); } }

    // The games on the training page's progress points, in order.
    static TrainingProgressPoint[] Points { get { return Page.progressPointParent.GetComponentsInChildren<TrainingProgressPoint>(); } }

    // Today's questionnaire before training, answered on another device.
    static void AnsweredToday(MemberRecord m) { Answered(m, DateTime.Now, "happy", "8"); }

    // Answers the questionnaire on screen (each question's choice-th option) and confirms it.
    static void Answer(int choice)
    {
        QuestionaireView q = WaitFor<QuestionaireView>(300);
        Engine.RunFrames(60);
        foreach (QuestionGroup g in q.GetComponentsInChildren<QuestionGroup>())
            Tap(g.GetComponentsInChildren<QuestionnaireOption>()[choice].btnAns, 30);
        Tap(q.btnConfirm, 600);
    }

    // The splash of today's current game, from the training page's button.
    static GameSplashView NextGameSplash()
    {
        Tap(Page.btnSubmit, 300);
        Assert.True(Until(() => Shown<GameSplashView>() != null, 600));
        return Shown<GameSplashView>();
    }

    [Fact]
    public void FirstTrainingOfTheDayAsksTheQuestionnaireThenChoosesAGameOfEachWeakScope()
    {
        MemberRecord m = Member();
        SignIn(closeWelcome: true);
        Assert.Equal("開始訓練", Page.txtSubmit.text);

        Tap(Page.btnSubmit, 300);
        QuestionaireView questionnaire = Shown<QuestionaireView>();
        Assert.Equal(new[] { "你現在的心情如何？", "你每晚睡多久？(小時)" }, questionnaire.GetComponentsInChildren<QuestionGroup>().Select(g => g.txtQuestion.text));
        // Confirm waits for every answer.
        Tap(questionnaire.GetComponentsInChildren<QuestionGroup>()[0].GetComponentsInChildren<QuestionnaireOption>()[3].btnAns, 30);
        Tap(questionnaire.btnConfirm, 120);
        Assert.NotNull(Shown<QuestionaireView>());
        Answer(3);
        Assert.Null(Shown<QuestionaireView>());
        Assert.True(Until(() => m.Questionnaires.Count == 1, 600));
        Assert.Equal(new[] { "sad", "8" }, m.Questionnaires[0]["questions"].Select(q => (string)q["response"]));

        // No BPI yet: the first four scopes, one game of each.
        Assert.True(Until(() => Page.btnPressScreenNext.gameObject.activeInHierarchy, 600));
        LocalGameInfo[] games = Points.Select(p => p.trainingProgressButtonVO.localTrainingInfo).ToArray();
        Assert.Equal(new[] { "m", "a", "e", "f" }, games.Select(g => g.scope));
        Assert.Equal(games.Select(g => g.nameChinese), Points.Select(p => p.txtGameName.text));
        Assert.Equal(new[] { "m", "a", "e", "f" }, Data.GetTodayTrainingTarget().progresses.Select(p => p.scope));

        // The first game's splash, in training mode; back to the page.
        Tap(Page.btnPressScreenNext, 300);
        GameSplashView splash = Shown<GameSplashView>();
        Assert.Equal(games[0].nameChinese, splash.txtName.text);
        Assert.False(splash.btnAddLevel.gameObject.activeSelf);
        Tap(splash.btnBack, 300);
        Assert.False(splash.block.activeSelf);
        Assert.NotNull(Shown<MenuBarView>());
        Assert.Equal("繼續", Page.txtSubmit.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A member with a BPI in every scope gets one game of each of the four weakest, by last BPI (the overall MVI is no
    // scope).
    [Fact]
    public void TodaysGamesComeFromTheFourWeakestScopes()
    {
        MemberRecord m = Member();
        foreach (var (game, level) in new[] { ("v001_pairing", 3), ("f003_pietmondrianmansion", 6), ("a009_insect", 9), ("e002_ice", 12), (Game, 15), ("l003_sailboat", 20) })
            m.GameRecords.Add(Record(m, game, DateTime.Now.AddDays(-1), level));
        AnsweredToday(m);
        SignIn();
        Tap(Page.btnSubmit, 600);

        Assert.True(Until(() => Page.btnPressScreenNext.gameObject.activeInHierarchy, 600));
        Assert.Equal(new[] { "v", "f", "a", "e" }, Points.Select(p => p.trainingProgressButtonVO.localTrainingInfo.scope));
        Assert.Equal(new[] { "v", "f", "a", "e" }, Data.GetTodayTrainingTarget().progresses.Select(p => p.scope));
        Assert.Empty(Engine.Exceptions);
    }

    // A training game that reaches its target goes on to the next: the page marks it done, the next game is chosen
    // and its splash opens.
    [Fact]
    public void TrainingGameReachingItsTargetGoesOnToTheNextGame()
    {
        MemberRecord m = Member();
        AnsweredToday(m);
        m.TrainingTargets.Add(Target(m, DateTime.Now, 5, (Game, 0f), ("a009_insect", 0f), ("e002_ice", 0f), ("f003_pietmondrianmansion", 0f)));
        SignIn();
        Assert.Null(Shown<WelcomePageView>());
        Assert.True(Until(() => Page.btnSubmit.gameObject.activeInHierarchy && Page.txtSubmit.text == "繼續", 600));

        GameSplashView splash = NextGameSplash();
        Assert.Equal("點點星光", splash.txtName.text);
        Tap(splash.btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.training));
        ResultPopupView result = PlayGame();
        Assert.Equal("下一個訓練", result.btnLeft.GetComponentInChildren<UnityEngine.UI.Text>().text);
        JObject target = m.TrainingTargets.Single();
        Assert.Equal(5, (long)target["mtt_id"]);
        Assert.Equal(1f, (float)target["progresses"][0]["progress"]);

        GamePlay.Press(result, "btnLeft");
        Assert.True(Until(() => Shown<TrainingPageView>() != null && Page.btnPressScreenNext.gameObject.activeInHierarchy, 60 * 20));
        Assert.Equal(1, Data.GetTodayCompletedProgress());
        Assert.True(Points[0].isTurnedOver);
        Tap(Page.btnPressScreenNext, 300);
        Assert.Equal("點蟲蟲", Shown<GameSplashView>().txtName.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A training game that scores nothing, then left: back on the page, today's progress as it was and the page takes
    // taps again.
    [Fact]
    public void TrainingGameScoringNothingLeavesThePageUsable()
    {
        MemberRecord m = Member();
        AnsweredToday(m);
        m.TrainingTargets.Add(Target(m, DateTime.Now, 5, (Game, 0f), ("a009_insect", 0f), ("e002_ice", 0f), ("f003_pietmondrianmansion", 0f)));
        SignIn();
        Assert.True(Until(() => Page.btnSubmit.gameObject.activeInHierarchy && Page.txtSubmit.text == "繼續", 600));

        Tap(NextGameSplash().btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.training));
        m013_clickbyorderTests.Play(() => GamePlay.UI != null && GamePlay.UI.uiBlocker.blocksRaycasts, right: false);
        GamePlay.Press(GamePlay.Result(), "btnRight");
        Assert.True(Until(() => Shown<TrainingPageView>() != null && Page.btnSubmit.gameObject.activeInHierarchy, 60 * 20));
        Engine.RunFrames(300);
        Assert.Equal(0, Data.GetTodayCompletedProgress());
        Assert.True(Page.rootCanvasGroup.interactable);
        Assert.Empty(Engine.Exceptions);
    }

    // The day's last game: the end animation, the level-up, the questionnaire after training, then the report.
    [Fact]
    public void LastGameOfTheDayEndsWithTheLevelUpTheQuestionnaireAndTheReport()
    {
        MemberRecord m = Member();
        AnsweredToday(m);
        string[] done = { "a009_insect", "e002_ice", "f003_pietmondrianmansion" };
        foreach (string g in done) m.GameRecords.Add(Record(m, g, DateTime.Now.AddMinutes(-30), 2));
        m.TrainingTargets.Add(Target(m, DateTime.Now, 5, (done[0], 1f), (done[1], 1f), (done[2], 1f), (Game, 0f)));
        SignIn();

        Tap(NextGameSplash().btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.training));
        ResultPopupView result = PlayGame();
        Assert.Equal("完成訓練", result.btnLeft.GetComponentInChildren<UnityEngine.UI.Text>().text);
        GamePlay.Press(result, "btnLeft");

        Assert.True(Until(() => Shown<EndTrainingAnimationView>() != null, 60 * 20));
        Engine.RunFrames(180);
        Assert.Matches("^你的熟練度已上升<color=#EFA35B>[0-9]+%</color>$", Shown<EndTrainingAnimationView>().txtTrainingAddExp.text);
        Tap(Shown<EndTrainingAnimationView>().btnScreen, 300);
        LevelUpAnimationView levelUp = Shown<LevelUpAnimationView>();
        Assert.Equal("你的熟練度等級上升至<color=#EEA35B> 2</color>!", levelUp.txtLevelUp.text);
        Engine.RunFrames(180);
        Assert.Equal("2", levelUp.txtLevel.text);
        Tap(levelUp.btnScreen, 300);

        Assert.Equal(new[] { "你進行訓練後的感覺如何？" }, Shown<QuestionaireView>().GetComponentsInChildren<QuestionGroup>().Select(g => g.txtQuestion.text));
        Answer(0);
        Assert.True(Until(() => m.Questionnaires.Count == 2, 600));
        TrainingReportView report = Shown<TrainingReportView>();
        Assert.NotNull(report);
        Assert.Equal(new[] { "總體", "專注力", "執行力", "靈活性", "記憶力" }, report.filterButtonParent.GetComponentsInChildren<FilterButton>().Select(b => b.scopeText.text));
        Assert.True(report.overallView.activeSelf);

        Tap(report.backButton, 300);
        Assert.True(Until(() => Page.txtSubmit.text == "查看訓練結果", 300));
        Tap(Page.btnSubmit, 300);
        Assert.NotNull(Shown<TrainingReportView>());
        Assert.Empty(Engine.Exceptions);
    }

    // The day's last game played offline: the app works out the level itself. Level 1 with 150 exp (yesterday's three games)
    // and the day's 257 (three games started at level 20) pass level 1's limit (200), and the 207 left stay under level 2's
    // (242): one level up, not two.
    [Fact]
    public void LevelUpTakesEachLevelsOwnLimit()
    {
        MemberRecord m = Member();
        AnsweredToday(m);
        foreach (string g in new[] { "v001_pairing", "e008_fromsmalltobig", "a013_dropcard" }) m.GameRecords.Add(Record(m, g, DateTime.Now.AddDays(-1), 2));
        string[] done = { "a009_insect", "e002_ice", "f003_pietmondrianmansion" };
        JObject target = Target(m, DateTime.Now, 5, (done[0], 1f), (done[1], 1f), (done[2], 1f), (Game, 0f));
        for (int i = 0; i < done.Length; i++) target["progresses"][i]["progress_start_level"] = 20;
        m.TrainingTargets.Add(target);
        SignIn();

        Tap(NextGameSplash().btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.training));
        Engine.Offline = true;
        GamePlay.Press(PlayGame(), "btnLeft");
        Assert.True(Until(() => Shown<EndTrainingAnimationView>() != null, 60 * 20));
        Engine.RunFrames(180);
        Tap(Shown<EndTrainingAnimationView>().btnScreen, 300);
        Assert.Equal("你的熟練度等級上升至<color=#EEA35B> 2</color>!", Shown<LevelUpAnimationView>().txtLevelUp.text);
        Assert.Empty(Engine.Exceptions);
    }
}
