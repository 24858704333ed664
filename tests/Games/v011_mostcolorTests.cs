using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.UI;
using v011_mostcolor;
using Xunit;

// v011: a TV grid of coloured cells; the player taps a cell of the colour that fills the most cells.
public class v011_mostcolorTests
{
    const string Game = "v011_mostcolor";

    // Taps a cell of the colour with the most cells (another colour where wrong(question)) until the record is handed over.
    static void Play(GamePlay play, Func<int, bool> wrong) => Play(() => play.records.Count > 0, wrong);

    static void Play(Func<bool> ended, Func<int, bool> wrong)
    {
        for (int q = 0; !ended(); q++)
        {
            object engine = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            Engine.Step();   // the cells come to life (their Start) before the player can tap them
            List<GridView> cells = GameGM.instance.gridViewPresenter.existGrids;
            int most = cells.GroupBy(c => c.colorId).OrderByDescending(g => g.Count()).First().Key;
            GameScenes.Tap(cells.First(c => (c.colorId == most) != wrong(q)));
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameGrowsTheGridWithRightAnswersAndScoresOnTheStars()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, q => q == 11);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // Level 1: 12 grids; every 2nd right answer in a row moves the stage up (4x3, 5x4, 6x4, 6x5 at most: max level 4).
        List<GameQuestionRecord> questions = record.stageRecords.Single().questionRecords;
        Assert.Equal(new int?[] { 1, 1, 2, 2, 3, 3, 4, 4, 4, 4, 4, 4 }, questions.Select(q => q.level));
        Assert.Equal(new[] { 12, 20, 24, 30 }, questions.Select(q => q.layout.Count).Distinct());
        Assert.All(questions, q => Assert.Equal(q.color_count.Max(), q.color_count[q.correct_color_index.Value]));
        Assert.All(questions, q => Assert.Single(q.color_count, q.color_count.Max()));
        Assert.Equal(new bool?[] { false }, questions.Where(q => q.is_correct != true).Select(q => q.is_correct));
        // Each right answer at once: 10 + 8 (reaction) + combo 0, 2, 4, 6, then 8; the wrong one 0.
        Assert.Equal(11 * 18 + 0 + 2 + 4 + 6 + 7 * 8, record.marks);
        Assert.Equal((3, 1, 2), (record.star, record.start_level, record.end_level));
        Assert.Equal(new[] { "11", "11" }, record.stats.Take(2).Select(s => s.value));
        Assert.Equal(12, record.inputRecords.Count);
        Assert.Equal("等級 1", GamePlay.Result().currLevel.text);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // The tutorial's grid: more orange (colour 2) cells than blue.
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () => GameScenes.Tap(GameGM.instance.gridViewPresenter.existGrids.First(c => c.colorId == 2)));
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithWrongAnswersThenContinued()
    {
        using var app = new AppGame(Game, 10, new[] { 1 }, trainingTarget: 100000);
        Play(app.Ended, q => q % 3 == 0);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal(9, GameGM.instance.gameDataModel.correctQuestion);
        app.PlayAgain("繼續訓練");
        Play(app.Ended, q => false);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with two wrong answers: each question's grid as recorded, the taps in order, the
    // recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        Play(play, q => q == 1 || q == 4);
        var record = (v011_mostcolor.GameRecord)Assert.Single(play.records);
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].layout, GameGM.instance.gridViewPresenter.existGrids.OrderBy(c => c.posId).Select(c => c.colorId));
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
