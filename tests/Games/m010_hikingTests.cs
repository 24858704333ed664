using System;
using System.Collections.Generic;
using System.Linq;
using m010_hiking;
using StandIn;
using Xunit;

// m010: a page of hiking items to remember; each next page keeps all but one and adds one, and the player taps the new
// item (that page is then the one to remember).
public class m010_hikingTests
{
    const string Game = "m010_hiking";

    static List<GridView> Items() => GameGM.instance.gridViewPresenter.listOfItems.Where(g => g.itemId >= 0).ToList();

    // Remembers each page and taps the item new on the next one (another item where wrong(question)), a little after
    // the page has dropped in, until the record is handed over.
    static void Play(GamePlay play, Func<int, bool> wrong) => Play(() => play.records.Count > 0, wrong);

    static void Play(Func<bool> ended, Func<int, bool> wrong)
    {
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && Items().Count > 0, 60 * 20));
        List<int> remembered = Items().Select(g => g.itemId).ToList();
        for (int q = 0; !ended(); q++)
        {
            object engine = null;
            Assert.True(Engine.RunUntil(() => ended() || GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            Engine.RunFrames(70);
            List<GridView> page = Items();
            GridView fresh = page.Single(g => !remembered.Contains(g.itemId));
            GameScenes.Tap(wrong(q) ? page.First(g => g != fresh) : fresh);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
            remembered = page.Select(g => g.itemId).ToList();
        }
    }

    [Fact]
    public void NormalGameAddsAnItemAfterThreeRightAnswersInARow()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, q => q % 4 == 3);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> pages = record.stageRecords.Single().questionRecords;
        Assert.True(pages[0].is_memorization);
        Assert.Equal(3, pages[0].questionDetailRecords.Count);
        // Level 1 starts with 3 items a page; 3 right answers in a row add one.
        Assert.Equal(new int?[] { 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 6 }, pages.Skip(1).Select(p => p.level));
        Assert.All(pages.Skip(1), p => Assert.Equal(p.level, p.questionDetailRecords.Count));
        Assert.Equal(new bool?[] { true, true, true, false }, pages.Skip(1).Take(4).Select(p => p.is_correct));
        // Right answers a little over a second after the page is in: 10 + 7 (reaction) + combo 0, 2, 4.
        Assert.Equal(9 * 17 + 3 * 6, record.marks);
        Assert.Equal((1, 1, 1), (record.star, record.start_level, record.end_level));
        Assert.Equal(new[] { "9", "3", "75" }, record.stats.Select(s => s.value));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // The tutorial's second page swaps the matches (item 5) for the knife (item 6).
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () => GameScenes.Tap(Items().Single(g => g.itemId == 6)));
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The player skips the tutorial at its first page: the game then plays through without an error.
    [Fact]
    public void SkippingTheTutorialLeavesNothingOfItInTheGame()
    {
        var play = new GamePlay(Game, 1, new[] { -1 });
        object engine = null;
        TutorialDialogView dialog = null;
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game), "commonUI")
            && GamePlay.Get<UnityEngine.UI.Button>(dialog = GamePlay.Get<TutorialDialogView>(GamePlay.UI, "tutorialDialogView"), "continueBtn").gameObject.activeInHierarchy, 60 * 20));
        GamePlay.Press(dialog, "continueBtn");   // the first page of the tutorial comes up
        Assert.True(Engine.RunUntil(() => Items().Count > 0 && GamePlay.Accepts(engine, "hud"), 60 * 5));
        GamePlay.Press(GamePlay.Get<HUDButtonView>(GamePlay.UI.hud.tutHudType0, "skipButtonView"), "buttonView");
        TutorialWindowView popup = GamePlay.UI.tutorWindowList[2];
        Assert.True(Engine.RunUntil(() => popup.windowView.activeSelf && GamePlay.Accepts(engine, "commonUI"), 60 * 5));
        GamePlay.Press(popup, "leftBtn");
        Assert.True(Engine.RunUntil(() => GameGM.instance.currentGameEngine == GameController.GameEngine.normal, 60 * 10));
        Play(play, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingTakesAnItemAwayAfterTwoWrongAnswersInARowThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 100000);
        Play(app.Ended, q => q < 10);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal(new int?[] { 4, 4, 3, 3, 2 }, record.stageRecords[0].questionRecords.Skip(1).Take(5).Select(p => p.level));
        Assert.Equal((5, 4), (record.start_level, record.end_level));
        app.PlayAgain("繼續訓練");
        Play(app.Ended, q => false);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with two wrong answers: each page's items in their places as recorded, the taps
    // in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        Play(play, q => q == 1 || q == 5);
        var record = (m010_hiking.GameRecord)Assert.Single(play.records);
        List<GameQuestionRecord> pages = record.stageRecords.Single().questionRecords;

        var replay = new Replay(Game);
        for (int k = 0; k < pages.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(pages[k].questionDetailRecords.Select(d => (d.item_attr.pos_index, d.item_attr.type)).OrderBy(i => i.pos_index),
                         Items().Select(g => ((int?)g.positionId, (int?)g.itemId)).OrderBy(i => i.Item1));
            Assert.Equal(Math.Max(k - 1, 0), replay.Inputs);
            Assert.Equal((record.inputRecords.Take(replay.Inputs).LastOrDefault()?.marks_cumulative ?? 0).ToString(), Replay.Score);   // the score the earlier taps left
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
