using System;
using System.Collections.Generic;
using System.Linq;
using a009_insect;
using StandIn;
using UnityEngine.UI;
using Xunit;

// a009: insects in columns, all but one in groups of look-alikes; the player taps the only one without a twin.
public class a009_insectTests
{
    const string Game = "a009_insect";

    static string Look(InsectAttr a) => $"{a.colorId} {a.patternId} {a.shapeId} {a.directionId} {a.rotationId}";

    // Taps the insect without a twin (another one where wrong(question)) until the record is handed over.
    static void Play(GamePlay play, Func<int, bool> wrong) => Play(() => play.records.Count > 0, wrong);

    static void Play(Func<bool> ended, Func<int, bool> wrong)
    {
        for (int q = 0; !ended(); q++)
        {
            object engine = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            List<InsectView> insects = GameGM.instance.insectPresenter.listOfInsects;
            InsectView unique = insects.GroupBy(i => Look(i.attr)).Single(g => g.Count() == 1).Single();
            GameScenes.Tap(wrong(q) ? insects.First(i => i != unique) : unique);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameScoresTheUniqueInsectsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 1, new[] { 1, 1, 1 });
        Play(app.Ended, q => q == 4);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.Single().questionRecords;
        Assert.Equal(10, questions.Count);
        foreach (GameQuestionRecord q in questions)
        {
            // Level 1: three insects, two alike; the answer recorded is the one unlike the others.
            Assert.Equal(3, q.questionDetailRecords.Count);
            var looks = q.questionDetailRecords.Select(d => d.insect_attr).ToList();
            string Key(InsectAttrRecord a) => $"{a.color_index} {a.pattern_index} {a.shape} {a.direction} {a.rotation}";
            Assert.Single(looks, a => looks.Count(b => Key(b) == Key(a)) == 1);
            Assert.Equal(q.correct_ans, looks.Single(a => looks.Count(b => Key(b) == Key(a)) == 1).insect_index.ToString());
            Assert.Equal(q.is_correct, q.player_ans == q.correct_ans);
        }
        Assert.Equal(new bool?[] { false }, questions.Where(q => q.is_correct != true).Select(q => q.is_correct));
        // Each right answer at once: 10 + 8 (reaction) + combo 0, 2, 4, 6 / 0, 2, 4, 6, 8.
        Assert.Equal(9 * 18 + 12 + 20, record.marks);
        Assert.Equal((3, 1, 2), (record.star, record.start_level, record.end_level));
        Assert.Equal(new[] { "9", "90" }, new[] { record.stats[0].value, record.stats[2].value });
        Assert.Equal(6, record.stageRecords[0].column_pos.Count);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = new GamePlay(Game, 1, new[] { -1, -1, -1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GameGM.instance.currentGameEngine != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GameGM.instance.currentGameEngine);
        play.Tutorial(Game, engine => !GamePlay.Accepts(engine) ? null : () =>
            GameScenes.Tap(GameGM.instance.insectPresenter.listOfInsects.GroupBy(i => Look(i.attr)).Single(g => g.Count() == 1).Single()));
        Assert.Equal(1, play.tutorialProgress[0]);
        Assert.Equal(GameController.GameEngine.normal, GameGM.instance.currentGameEngine);
        Play(play, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingBelowItsTargetContinuesTheSameTraining()
    {
        using var app = new AppGame(Game, 24, new[] { 1, 1, 1 }, trainingTarget: 100000);
        Play(app.Ended, q => q % 2 == 0);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Level 24: insects turn (rotation) and face different ways (direction).
        var insects = record.stageRecords[0].questionRecords.SelectMany(q => q.questionDetailRecords).Select(d => d.insect_attr).ToList();
        Assert.Contains(insects, a => a.rotation != 0);
        Assert.Contains(insects, a => a.direction != 0);
        app.PlayAgain("繼續訓練");
        Assert.Equal(0, GameGM.instance.gameDataModel.currentScore);
        // Training's pause menu has no restart (the GameGM wires none for training).
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game), "hud"), 60 * 20));
        GamePlay.Press(GamePlay.Get<HUDButtonView>(GamePlay.UI.hud, "pauseButtonView"), "buttonView");
        PauseView pause = GamePlay.Get<PauseView>(GamePlay.UI, "pauseView");
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game), "commonUI"), 60));
        Assert.False(GamePlay.Get<Button>(pause, "restartBtn").gameObject.activeSelf);
        GamePlay.Press(pause, "resumeBtn");
        Play(app.Ended, q => false);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // Level 24's first question has insects facing east: they point to the right of the screen (+x).
    [Fact]
    public void AnEastInsectFacesRight()
    {
        using var app = new AppGame(Game, 24, new[] { 1, 1, 1 });
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        InsectView east = GameGM.instance.insectPresenter.listOfInsects.First(i => i.attr.directionId == Direction.east && i.attr.rotationId == Rotation.stationary);
        Assert.Equal(1f, east.transform.up.x, 3);
    }

    // The launcher's replay of a game (level 24: insects that face other ways and turn) with two wrong answers: each
    // question's insects as recorded, the taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 24, new[] { 1, 1, 1 });
        Play(play, q => q == 1 || q == 4);
        var record = (a009_insect.GameRecord)Assert.Single(play.records);
        List<GameQuestionRecord> questions = record.stageRecords.Single().questionRecords;
        string Key(InsectAttrRecord a) => $"{a.insect_index} {a.pos_index.x} {a.pos_index.y} {a.color_index} {a.pattern_index} {a.shape} {a.direction} {a.rotation}";

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].questionDetailRecords.Select(d => Key(d.insect_attr)),
                         GameGM.instance.insectPresenter.listOfInsects.Select(i => Key(new InsectAttrRecord(i.attr))));
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
