using System;
using System.Linq;
using f003_pietmondrianmansion;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// f003: a floor per question; the lift shows a colour word, and the player judges with ✓ (left) or X (right) whether
// its ink colour (lift lights on) or its meaning (lights off) is the wall's colour.
public class f003_pietmondrianmansionTests
{
    const string Game = "f003_pietmondrianmansion";

    // Answers every question as the player sees it (wrong where wrong(question), not at all where idle(question)).
    static void Play(GamePlay play, Func<int, bool> wrong, Func<int, bool> idle) => Play(() => play.records.Count > 0, wrong, idle);

    static void Play(Func<bool> ended, Func<int, bool> wrong, Func<int, bool> idle)
    {
        for (int q = 0; !ended(); q++)
        {
            MonoBehaviour engine = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            if (idle(q))
            {
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 60 * 10));
                continue;
            }
            GameGM gm = GameGM.instance;
            var colors = gm.sharePresenter.CC;
            string wall = colors[GamePlay.Get<FloorAttr>(engine, "floorAttr").floorColorId].name;
            Text lift = gm.liftPresenter.lift.text;
            string judged = gm.liftPresenter.LightsOn() ? colors.First(c => c.wall == lift.color).name : lift.text;
            GameScenes.Tap((judged == wall) != wrong(q) ? gm.buttonPresenter.leftButton : gm.buttonPresenter.rightButton);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameJudgesInkOrMeaningAndDropsFloorsOnMisses()
    {
        using var app = new AppGame(Game, 5, new[] { 2 });
        Play(app.Ended, q => q == 4, q => q == 9);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        var questions = record.stageRecords.Single().questionRecords;
        Assert.Equal(21, questions.Count);
        foreach (GameQuestionRecord q in questions)
        {
            LiftAttrRecord lift = q.questionDetailRecords.Single().lift_attr;
            string judged = lift.is_light_on == true ? lift.lift_color : lift.lift_char;
            Assert.Equal((judged == q.floor_attr.floor_color).ToString(), q.correct_ans);
        }
        // Level 5 has lift words both in their own colour and in another one.
        var lifts = questions.Select(q => q.questionDetailRecords[0].lift_attr).ToList();
        Assert.Contains(lifts, l => l.lift_char == l.lift_color);
        Assert.Contains(lifts, l => l.lift_char != l.lift_color);
        // One floor up for each right answer, one down (DropWhenWrong 1) for the wrong one and the missed one.
        Assert.Equal(new int?[] { 0, 1, 2, 3, 4, 3, 4, 5, 6, 7, 6 }, questions.Take(11).Select(q => q.floor_index));
        Assert.Equal(new bool?[] { false, false }, questions.Where(q => q.is_correct != true).Select(q => q.is_correct));
        Assert.Null(questions[9].player_ans);
        // Right answers at once: 10 + 8 (reaction) + combo 0, 2, 4, 6, 8, 8, ...
        Assert.Equal(84 + 84 + 84 + 7 * 26, record.marks);
        Assert.Equal((3, 5, 6), (record.star, record.start_level, record.end_level));
        Assert.Equal(new[] { "19", "11" }, new[] { record.stats[0].value, record.stats[1].value });
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingNeverShowsAWordInItsOwnColourThenContinues()
    {
        using var app = new AppGame(Game, 23, new[] { 2 }, trainingTarget: 100000);
        Play(app.Ended, q => false, q => false);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // From level 23 a lift word is never in its own colour.
        Assert.All(record.stageRecords[0].questionRecords, q => Assert.NotEqual(q.questionDetailRecords[0].lift_attr.lift_char, q.questionDetailRecords[0].lift_attr.lift_color));
        app.PlayAgain("繼續訓練");
        Play(app.Ended, q => q == 0, q => false);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Each goal asks for ✓ on a matching lift word, then X on one that does not match.
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () =>
        {
            bool match = GamePlay.Get<int>(engine, "tutStepNum") == 3 - GamePlay.Get<int>(engine, "tutGoalNum");
            GameScenes.Tap(match ? GameGM.instance.buttonPresenter.leftButton : GameGM.instance.buttonPresenter.rightButton);
        });
        Assert.Equal(new System.Collections.Generic.List<int> { 2 }, play.tutorialProgress);
        Play(play, q => false, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong answer and a missed question: each lift word, its ink and lights as
    // recorded, the answers in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 2 });
        Play(play, q => q == 4, q => q == 6);
        var record = (GameRecord)Assert.Single(play.records);
        var questions = record.stageRecords.Single().questionRecords;

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            LiftAttrRecord lift = questions[k].questionDetailRecords.Single().lift_attr;
            LiftView shown = GameGM.instance.liftPresenter.lift;
            Assert.Equal((lift.lift_char, GameGM.instance.sharePresenter.CC.First(c => c.name == lift.lift_color).wall, lift.is_light_on), (shown.text.text, shown.text.color, (bool?)shown.lightsOn));
            // The lift is on the recorded floor, built with its recorded window and colour.
            FloorAttr floor = GameGM.instance.floorPresenter.listOfFloor[GamePlay.Get<int>(replay.engine, "currentFloor")].attr;
            Assert.Equal((questions[k].floor_index, questions[k].floor_attr.window_index, questions[k].floor_attr.floor_color),
                         (floor.floorNum, floor.windowType, GameGM.instance.sharePresenter.CC[floor.floorColorId].name));
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
