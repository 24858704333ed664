using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Backend;
using Xunit;
using static PublicEnum;

// The games page: the skill tabs, favourites and the pro lock; a game's splash, started in normal mode or as its
// tutorial, the record it hands back; an OT client's level change.
public class GamesListTests : AppSession
{
    static GamePageView Page { get { return Shown<GamePageView>(); } }

    static GameButton[] Buttons { get { return Page.gameButtonGruop.GetComponentsInChildren<GameButton>(); } }

    static GameButton Button(string game) { return Buttons.First(b => b.gameInfoGroupVO.localTrainingInfo.name == game); }

    static void OpenTab(int tab) { Tap(Page.tabButtonGroup.GetComponentsInChildren<FilterButton>()[tab].button, 60); }

    // Ann signs in and opens the games page: Ann.
    MemberRecord OnGamesPage()
    {
        MemberRecord m = Member();
        SignIn(closeWelcome: true);
        OpenPage(MenuBarButtonType.game);
        return m;
    }

    [Fact]
    public void EachSkillTabListsItsGamesAndFavouritesAreUploaded()
    {
        MemberRecord m = OnGamesPage();

        for (int tab = 0; tab < 6; tab++)
        {
            OpenTab(tab);
            string scope = ((ScopeKeyShort)tab).ToString();
            Assert.Equal(new GameData().training_infos.Count(i => i.scope == scope), Buttons.Length);
            Assert.All(Buttons, b => Assert.Equal(PublicString.ScopeName[tab], b.txtScopeType.text));
            // Free games first (with their level), then pro games, locked for a member without pro time.
            Assert.All(Buttons, b => Assert.Equal(b.gameInfoGroupVO.localTrainingInfo.isPro, b.goLock.activeSelf));
            Assert.All(Buttons, b => Assert.Equal(b.gameInfoGroupVO.localTrainingInfo.isPro ? "" : "等級1", b.txtLevel.text));
        }

        OpenTab(0);
        Tap(Button(Game).btnFavourite, 120);
        Assert.True(Until(() => m.Favourites.TryGetValue(Game, out bool on) && on, 600));
        OpenTab(6);
        Assert.Equal(new[] { Game }, Buttons.Select(b => b.gameInfoGroupVO.localTrainingInfo.name));
        Assert.False(Page.txtNoFavouriteGame.gameObject.activeSelf);
        Tap(Button(Game).btnFavourite, 120);
        Assert.True(Until(() => !m.Favourites[Game], 600));
        OpenTab(0);
        OpenTab(6);
        Assert.Empty(Buttons);
        Assert.True(Page.txtNoFavouriteGame.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // A pro game offers pro to a member without pro time; with pro time it is open and its splash shows.
    [Fact]
    public void ProGamesOpenOnlyWithProTime()
    {
        MemberRecord m = OnGamesPage();
        Tap(Button("m014_sushimi").btnGameButton);
        Assert.NotNull(Shown<ProIntroBoxView>());
        Assert.False(Facade.HasMediator(GameSplashMediator.NAME));

        // Pro time bought on another device reaches the app with the next sync (five idle minutes).
        m.premium_expiry = DateTime.Now.AddDays(30);
        m.Versions["member_infos"]++;
        Engine.RunFrames(310, 1f);
        Assert.True(Until(() => Data.IsInPremiumExpiry, 600));
        OpenPage(MenuBarButtonType.record);
        OpenPage(MenuBarButtonType.game);
        Assert.False(Button("m014_sushimi").goLock.activeSelf);
        Tap(Button("m014_sushimi").btnGameButton);
        Assert.Equal("迴轉壽司", Shown<GameSplashView>().txtName.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A free game from the list: its splash, the game in normal mode (the app's pages gone meanwhile), its record stored
    // and uploaded, the app's end-of-game data in the game, and back on the games page with the new level.
    [Fact]
    public void GamePlaysFromItsSplashAndItsRecordComesBack()
    {
        MemberRecord m = OnGamesPage();
        Tap(Button(Game).btnGameButton);
        GameSplashView splash = Shown<GameSplashView>();
        Assert.Equal("點點星光", splash.txtName.text);
        Assert.Equal(PublicString.ScopeName[0], splash.txtScope.text);
        Assert.Equal("1", splash.txtLevel.text);
        Assert.False(splash.btnAddLevel.gameObject.activeSelf);
        Assert.False(Shown<MenuBarView>() != null);

        Tap(splash.btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.normal));
        Assert.False(Facade.HasMediator(PageGroupMediator.NAME));
        Assert.Null(Shown<GamePageView>());
        ResultPopupView result = PlayGame();

        JObject uploaded = Assert.Single(m.GameRecords);
        Assert.Equal(Game, (string)uploaded["t_name"]);
        Assert.False((bool)uploaded["isTraining"]);
        Assert.Equal(GM.gameRecordModel.record.marks, (int)uploaded["marks"]);
        Assert.Equal(GM.gameRecordModel.record.marks, GM.gameDataModel.highestSelfScore);

        GamePlay.Press(result, "btnRight");
        Assert.True(Until(() => Facade.HasMediator(PageGroupMediator.NAME) && Shown<GamePageView>() != null));
        Engine.RunFrames(300);
        Assert.Equal(0, CurrentPage);
        Assert.True(GM == null);
        Assert.Equal("等級" + (int)uploaded["end_level"], Button(Game).txtLevel.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A record the server does not take (down for maintenance as the game ends) is kept on the device and goes up with
    // the next sync.
    [Fact]
    public void RecordTheServerMissedGoesUpWithTheNextSync()
    {
        MemberRecord m = OnGamesPage();
        Tap(Button(Game).btnGameButton);
        Tap(Shown<GameSplashView>().btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.normal));
        Backend.State.SetMaintenance(true);
        ResultPopupView result = PlayGame();
        int marks = GM.gameRecordModel.record.marks.Value;
        Assert.Equal(marks, GM.gameDataModel.highestSelfScore);
        GamePlay.Press(result, "btnRight");
        Assert.True(Until(() => Shown<GamePageView>() != null));
        Assert.Empty(m.GameRecords);
        Assert.Equal(marks, Data.GetNonUploadTrainingGameRecord(Game).Single().marks);

        Backend.State.SetMaintenance(false);
        Engine.RunFrames(310, 1f);
        Assert.True(Until(() => m.GameRecords.Count == 1, 600));
        Assert.Equal(marks, (int)m.GameRecords[0]["marks"]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TutorialButtonStartsTheGamesTutorial()
    {
        OnGamesPage();
        Tap(Button(Game).btnGameButton);
        Tap(Shown<GameSplashView>().btnTutorial, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine != 0));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GM.currentGameEngine);
        Assert.False(Facade.HasMediator(PageGroupMediator.NAME));

        Assert.Empty(Engine.Exceptions);
    }

    // An OT client's game level, stepped on the splash, shows on the splash and the list, and the game starts at it.
    [Fact]
    public void OtClientStepsAGamesLevelOnItsSplash()
    {
        MemberRecord client = SignInOtClient();

        Tap(Button(Game).btnGameButton);
        GameSplashView splash = Shown<GameSplashView>();
        Assert.True(splash.btnAddLevel.gameObject.activeSelf);
        Tap(splash.btnAddLevel, 60);
        Tap(splash.btnAddLevel, 60);
        Tap(splash.btnDropLevel, 60);
        Assert.Equal("2", splash.txtLevel.text);
        Assert.Equal("等級2", Button(Game).txtLevel.text);
        Tap(splash.btnDropLevel, 60);
        Tap(splash.btnDropLevel, 60);
        Assert.Equal("1", splash.txtLevel.text);
        Tap(splash.btnAddLevel, 60);
        Tap(splash.btnAddLevel, 60);

        Tap(splash.btnStart, 300);
        Assert.True(Until(() => GM != null && GM.currentGameEngine == GameController.GameEngine.normal));
        Assert.Equal(3, GM.gameDataModel.currentLevel);
        PlayGame();
        Assert.True(Until(() => client.GameRecords.Count == 1, 600));
        Assert.Equal(3, (int)client.GameRecords[0]["start_level"]);
        Assert.Empty(Engine.Exceptions);
    }
}
