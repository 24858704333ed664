using System;
using System.Linq;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static PublicEnum;

// The main page after sign-in (its pages, menu bar, user bar, page jumps and drag), the record and performance pages,
// the leaderboard and the background sync.
public class MainPageTests : AppSession
{
    // The member trained yesterday: four games and the day's target done.
    MemberRecord TrainedYesterday(int endLevel = 6)
    {
        MemberRecord m = Member();
        DateTime yesterday = DateTime.Now.AddDays(-1);
        string[] games = { "a009_insect", "e002_ice", "f003_pietmondrianmansion", Game };
        foreach (string g in games) m.GameRecords.Add(Record(m, g, yesterday, endLevel));
        m.TrainingTargets.Add(Target(m, yesterday, 1, games.Select(g => (g, 1f)).ToArray()));
        return m;
    }

    static string Digits(UserInfomationView bar, System.Collections.Generic.List<GameObject> digits)
    {
        return string.Concat(digits.Where(d => d.activeSelf).Select(d => Array.IndexOf(bar.numberSprite, d.GetComponent<Image>().sprite)));
    }

    // A finger drags the pages sideways (dx < 0: towards the next page).
    static void Drag(float dx)
    {
        GameObject pages = ((PageGroupMediator)Facade.RetrieveMediator(PageGroupMediator.NAME)).PageGroupView.gameObject;
        var data = new PointerEventData(EventSystem.current) { delta = new Vector2(dx, 0) };
        foreach (IBeginDragHandler h in pages.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        foreach (IDragHandler h in pages.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (IEndDragHandler h in pages.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        Engine.RunFrames(300);
    }

    [Fact]
    public void MemberLandsOnTheTrainingPageWithTheUserBarAndMovesBetweenPages()
    {
        TrainedYesterday();
        SignIn();

        Assert.Equal(new[] { "遊戲", "紀錄", "訓練", "表現", "設定" }, Object.FindObjectsOfType<MenuBarButton>().OrderBy(b => b.i).Select(b => b.title.text));
        foreach (string page in new[] { GamePageMediator.NAME, RecordPageMediator.NAME, TrainingPageMediator.NAME, StatPageMediator.NAME, AcountMediator.NAME })
            Assert.True(Facade.HasMediator(page), page);
        Assert.Equal(2, CurrentPage);
        Assert.Equal("Ann", Shown<WelcomePageView>().txtName.text);

        // The bar: the MVI and level the server computed from yesterday's games (end level 6: BPI 1600; 4 x 50 exp: level 2),
        // and yesterday done among the last seven days.
        UserInfomationView bar = Shown<UserInfomationView>();
        Assert.Equal("1600", Digits(bar, bar.mviImage));
        Assert.Equal("2", Digits(bar, bar.levelImage));
        Assert.EndsWith("/242", bar.expText.text);
        Assert.Equal(new[] { false, false, false, false, false, true, false }, bar.sevenDayProgressIcons.Select(i => i.done.activeSelf));
        Assert.Equal(PublicString.ChineseDay[(int)DateTime.Now.DayOfWeek], bar.sevenDayProgressIcons[6].txtDay.text);

        // The welcome page holds the pages still; closed, the menu and a drag move them.
        ScrollRect pages = Shown<PageGroupView>().scrollStepManager.scrollRect;
        Assert.False(pages.enabled);
        Tap(Shown<WelcomePageView>().btnClose, 300);
        Assert.True(pages.enabled);
        Assert.False(Facade.HasMediator(WelcomePageMediator.NAME));
        Assert.Equal("開始訓練", Shown<TrainingPageView>().txtSubmit.text);

        OpenPage(MenuBarButtonType.game);
        Assert.Equal(0, CurrentPage);
        Assert.Equal(6, Shown<GamePageView>().gameButtonGruop.GetComponentsInChildren<GameButton>().Length);
        Assert.True(Object.FindObjectsOfType<MenuBarButton>().First(b => b.i == 0).title.gameObject.activeSelf);
        Drag(-400f);
        Assert.Equal(1, CurrentPage);
        Assert.Equal(DateTime.Now.Day > 1 ? "1" : "0", Shown<RecordPageView>().txtTrainingDay.text);   // yesterday, if in this month
        Assert.True(Object.FindObjectsOfType<MenuBarButton>().First(b => b.i == 1).title.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OtClientGetsFourPagesStartingOnTheGames()
    {
        SignInOtClient();

        Assert.Equal(new[] { "遊戲", "紀錄", "訓練", "設定" }, Object.FindObjectsOfType<MenuBarButton>().OrderBy(b => b.i).Select(b => b.title.text));
        Assert.False(Facade.HasMediator(StatPageMediator.NAME));
        Assert.False(Facade.HasMediator(WelcomePageMediator.NAME));
        Assert.Equal(0, CurrentPage);
        UserInfomationView bar = Shown<UserInfomationView>();
        Assert.True(bar.otGroup.activeSelf);
        Assert.False(bar.presonalGroup.activeSelf);
        Assert.Equal("Chan", bar.txtOTMembeUserName.text);
        Assert.All(Shown<GamePageView>().gameButtonGruop.GetComponentsInChildren<GameButton>(), b => Assert.False(b.goLock.activeSelf));
        OpenPage(MenuBarButtonType.training);
        Assert.Equal(2, CurrentPage);
        Tap(Shown<WelcomePageView>().btnClose, 300);
        OpenPage(MenuBarButtonType.setting);
        Assert.Equal(3, CurrentPage);
        Assert.Empty(Engine.Exceptions);
    }

    // A pro member's record page: the month's training days, sleep and mood from the questionnaires; the previous month.
    [Fact]
    public void RecordPageShowsTheMonthsTrainingAndTheQuestionnairesForPro()
    {
        MemberRecord m = TrainedYesterday();
        m.premium_expiry = DateTime.Now.AddDays(30);
        DateTime lastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 10).AddMonths(-1);
        m.TrainingTargets.Add(Target(m, lastMonth, 2, ("a009_insect", 1f), ("e002_ice", 1f), ("f003_pietmondrianmansion", 1f), (Game, 1f)));
        foreach (DateTime day in new[] { lastMonth, DateTime.Now.AddDays(-1) }) Answered(m, day, "normal", "7");
        SignIn(closeWelcome: true);
        OpenPage(MenuBarButtonType.record);

        RecordPageView page = Shown<RecordPageView>();
        bool yesterdayThisMonth = DateTime.Now.Day > 1;
        Assert.Equal(yesterdayThisMonth ? "1" : "0", page.txtTrainingDay.text);
        Assert.Equal("未開始", page.txtTrainingStatus.text);
        Assert.Equal(DateTime.Now.Day.ToString(), page.txtTodayTrainingDay.text);
        Assert.Equal("7", page.txtAverageSleepTime.text);
        Assert.True(page.imgMostMood.gameObject.activeSelf);
        Assert.Equal(PublicColor.EmojiColors[2], page.imgMostMood.color);   // "normal"
        Assert.False(page.btnSleepTimeProBlock.gameObject.activeSelf);
        Assert.False(page.btnMoodProBlock.gameObject.activeSelf);

        Assert.True(page.btnPreviousMonth.gameObject.activeSelf);
        Assert.False(page.btnNextMonth.gameObject.activeSelf);
        Tap(page.btnPreviousMonth);
        Assert.Equal(yesterdayThisMonth ? "1" : "2", page.txtTrainingDay.text);
        Assert.False(page.remainTrainingDayGroup.gameObject.activeSelf);
        Assert.True(page.btnNextMonth.gameObject.activeSelf);
        Tap(page.btnNextMonth);
        Assert.Equal(yesterdayThisMonth ? "1" : "0", page.txtTrainingDay.text);
        Assert.Empty(Engine.Exceptions);
    }

    // Without pro time the record page's sleep, mood and time graphs and the performance page's progress and comparison
    // are locked; a tap on a lock offers pro.
    [Fact]
    public void RecordAndPerformanceDetailsAreLockedWithoutProTime()
    {
        TrainedYesterday();
        SignIn(closeWelcome: true);

        OpenPage(MenuBarButtonType.record);
        RecordPageView record = Shown<RecordPageView>();
        Assert.True(record.btnSleepTimeProBlock.gameObject.activeSelf);
        Assert.True(record.btnMoodProBlock.gameObject.activeSelf);
        Assert.True(record.btnTrainingTimeProBlock.gameObject.activeSelf);
        Tap(record.btnMoodProBlock);
        Assert.NotNull(Shown<ProIntroBoxView>());

        OpenPage(MenuBarButtonType.preformance);
        StatPageView stat = Shown<StatPageView>();
        Assert.Equal("1600", stat.statOverallView.mviText[0].text);
        Assert.True(stat.statProgressView.prolock.gameObject.activeSelf);
        Assert.True(stat.statCompareView.prolock.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // A pro member's performance page: each scope's BPI with its grade, the conclusion and the comparison.
    [Fact]
    public void PerformancePageShowsEachScopesBpiForPro()
    {
        MemberRecord m = Member();
        m.premium_expiry = DateTime.Now.AddDays(30);
        DateTime yesterday = DateTime.Now.AddDays(-1);
        foreach (var (game, level) in new[] { (Game, 27), ("a009_insect", 9), ("e002_ice", 6), ("f003_pietmondrianmansion", 3) })
            m.GameRecords.Add(Record(m, game, yesterday, level));
        SignIn(closeWelcome: true);
        OpenPage(MenuBarButtonType.preformance);

        StatPageView page = Shown<StatPageView>();
        // mvi (the mean of the scopes), m, a, e, f, v, l: BPI = 8000 x end level / 30.
        Assert.Equal(new[] { "3000", "7200", "2400", "1600", "800", "0", "0" }, page.statOverallView.mviText.Select(t => t.text));
        Assert.Equal(new[] { "初級", "大師", "初級", "初級", "初級", "初級", "初級" }, page.statOverallView.mviGrade.Select(t => t.text));
        Assert.False(page.statProgressView.prolock.gameObject.activeSelf);
        Assert.False(page.statCompareView.prolock.gameObject.activeSelf);
        Assert.Equal(PublicString.ScopeName[0], page.statConclusionView.bestScope.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A pro member's performance page shown again after a sync brought a new BPI: the progress and the comparison show
    // the new data.
    [Fact]
    public void PerformancePageShownAgainAfterASyncShowsTheNewData()
    {
        MemberRecord m = TrainedYesterday(6);
        m.premium_expiry = DateTime.Now.AddDays(30);
        MemberRecord bob = Member("bob@example.com", name: "Bob");
        bob.GameRecords.Add(Record(bob, "a009_insect", DateTime.Now.AddDays(-1), 9));
        SignIn(closeWelcome: true);
        OpenPage(MenuBarButtonType.preformance);
        StatPageView page = Shown<StatPageView>();
        Assert.Equal("1600", page.statProgressView.subview.mvi.text);
        Assert.Equal("1%", page.statCompareView.percentage.text);

        m.GameRecords.Add(Record(m, "v001_pairing", DateTime.Now.AddDays(-1), 30));
        m.Versions["statistics"]++;
        Engine.RunFrames(310, 1f);
        Assert.True(Until(() => Data.GetScopeBPIsRecordByName("v") != null, 600));
        OpenPage(MenuBarButtonType.training);
        OpenPage(MenuBarButtonType.preformance);
        // MVI: the mean of the five scopes; Ann now ranks first of two.
        Assert.Equal("2880", page.statProgressView.subview.mvi.text);
        Assert.Equal("99%", page.statCompareView.percentage.text);
        Assert.Empty(Engine.Exceptions);
    }

    // The leaderboard from the user bar: the members by MVI with their photos, and the member's own row.
    [Fact]
    public void LeaderboardListsTheMembersByMviWithTheirPhotos()
    {
        MemberRecord ann = TrainedYesterday(6);
        MemberRecord bob = Member("bob@example.com", name: "Bob");
        bob.GameRecords.Add(Record(bob, "a009_insect", DateTime.Now.AddDays(-1), 15));
        byte[] photo = new Texture2D(2, 2).EncodeToPNG();
        bob.Photo = photo; bob.PhotoHash = "bob1";
        SignIn(closeWelcome: true);

        Tap(Shown<UserInfomationView>().rankingBtn, 300);
        LeaderBoardView board = Shown<LeaderBoardView>();
        Assert.NotNull(board);
        LeaderBoardElement[] rows = board.elementParent.GetComponentsInChildren<LeaderBoardElement>();
        Assert.Equal(new[] { ("1", "Bob", "4000"), ("2", "Ann", "1600") }, rows.Select(r => (r.txtRank.text, r.txtName.text, r.txtScore.text)));
        Assert.Equal("2", board.bannerRank.text);
        Assert.Equal("1600", board.bannerMVI.text);
        Assert.NotNull(rows[0].imgIcon.sprite);
        Assert.Equal(2, rows[0].imgIcon.sprite.texture.width);
        Assert.Empty(Engine.Exceptions);
    }

    // Five idle minutes on the main page sync with the server: what the app holds goes up (today's schedule), what
    // another device did comes down.
    [Fact]
    public void IdleMainPageSyncsWithTheServer()
    {
        MemberRecord m = TrainedYesterday(6);
        SignIn(closeWelcome: true);
        Assert.DoesNotContain(m.TrainingTargets, t => (string)t["start_date"] == DateTime.Now.ToString("yyyy-MM-dd"));
        m.GameRecords.Add(Record(m, "v001_pairing", DateTime.Now.AddDays(-1), 30));
        m.Versions["statistics"]++;

        Engine.RunFrames(310, 1f);
        Assert.True(Until(() => m.TrainingTargets.Any(t => (string)t["start_date"] == DateTime.Now.ToString("yyyy-MM-dd")), 600));
        Engine.RunFrames(60);
        OpenPage(MenuBarButtonType.preformance);
        Assert.Equal("8000", Shown<StatPageView>().statOverallView.mviText[5].text);
        Assert.Empty(Engine.Exceptions);
    }

    // At the server's midnight the main page starts the new day: the loading page, then the main page rebuilt for it.
    [Fact]
    public void MidnightStartsANewDay()
    {
        TrainedYesterday();
        Backend.State.SetClock(DateTime.Now.Date.AddDays(1).AddSeconds(-3));
        SignIn(closeWelcome: true);
        DayOfWeek today = DateTime.Now.DayOfWeek;
        Assert.Equal(PublicString.ChineseDay[(int)today], Shown<UserInfomationView>().sevenDayProgressIcons[6].txtDay.text);

        System.Threading.Thread.Sleep(3000);
        Assert.True(Until(() => Shown<LoadingPageView>() != null, 60 * 40));
        Assert.True(Until(() => Shown<WelcomePageView>() != null));
        Engine.RunFrames(300);
        Assert.Equal(PublicString.ChineseDay[((int)today + 1) % 7], Shown<UserInfomationView>().sevenDayProgressIcons[6].txtDay.text);
        Assert.Equal(2, CurrentPage);
        Assert.Empty(Engine.Exceptions);
    }
}
