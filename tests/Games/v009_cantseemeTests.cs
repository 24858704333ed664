using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.UI;
using v009_cantseeme;
using Xunit;

// v009: umbrellas of different looks drift down; the hints show one look and the player taps that umbrella in time.
public class v009_cantseemeTests
{
    const string Game = "v009_cantseeme";

    // What the hints of a look show, in the hint bar's order: colours, shape, top, turn, pattern.
    static List<object> Hints(UmbrellaAttr a)
    {
        GameDataModel data = GameGM.instance.gameDataModel;
        HintViewPresenter hints = GameGM.instance.hintPresenter;
        var shown = new List<object>();
        if (data.firstColorActive) shown.Add(hints.listOfColors[(int)a.firstColor]);
        if (data.secondColorActive) shown.Add(hints.listOfColors[(int)a.secondColor]);
        if (data.shapeActive) shown.Add(hints.shapePool[(int)a.shape]);
        if (data.topActive) shown.Add(hints.topPool[(int)a.top]);
        if (data.rotationActive && a.rotate != RotationType.NoRotate) shown.Add(hints.rotatePool[(int)a.rotate]);
        if (data.patternActive) shown.Add(hints.patternPool[(int)a.pattern]);
        return shown;
    }

    // Reads the hints and taps the umbrella they show (another one where wrong(question), none where late(question))
    // until the record is handed over.
    static void Play(GamePlay play, Func<int, bool> wrong, Func<int, bool> late) => Play(() => play.records.Count > 0, wrong, late);

    static void Play(Func<bool> ended, Func<int, bool> wrong, Func<int, bool> late)
    {
        for (int q = 0; !ended(); q++)
        {
            object engine = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            Engine.RunFrames(10);
            List<object> shown = GameGM.instance.hintPresenter.listOfHints.Select(h => h.hintImage.sprite != null ? (object)h.hintImage.sprite : h.hintImage.color).ToList();
            List<UmbrellaView> umbrellas = GameGM.instance.umbrellaPresenter.listOfUmbrellas;
            UmbrellaView target = umbrellas.Single(u => Hints(u.attr).SequenceEqual(shown));
            List<int> ids = umbrellas.Select(u => u.umbrellaId).ToList();
            if (!late(q)) GameScenes.Tap(wrong(q) ? umbrellas.First(u => u != target) : target);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 60 * 12));
            // While the question runs out, umbrellas drift off the field and come back in at the top, as other ones (new ids).
            if (late(q)) Assert.Contains(umbrellas, u => !ids.Contains(u.umbrellaId));
        }
    }

    [Fact]
    public void NormalGameOverThreeStagesScoresRightTapsOnly()
    {
        using var app = new AppGame(Game, 1, new[] { 1, 1, 1, 1, 1 });
        Play(app.Ended, q => q == 5, q => q == 2);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // Level 1: 12 questions over 3 stages, 3 umbrellas each (one more for each one found or drifted off and come back).
        Assert.Equal(new[] { 4, 4, 4 }, record.stageRecords.Select(s => s.questionRecords.Count));
        Assert.Equal(new[] { 13, 8, 9 }, record.stageRecords.Select(s => s.stageDetailRecords.Count));
        Assert.All(record.stageRecords.SelectMany(s => s.stageDetailRecords), d => Assert.NotNull(d.end_time));
        Assert.Equal(new bool?[] { true, true, false, true, true, false, true, true, true, true, true, true },
            record.stageRecords.SelectMany(s => s.questionRecords).Select(q => q.is_correct));
        Assert.Equal(11, record.inputRecords.Count);   // no tap on the question that ran out of time
        // Right answers at once: 10 + 7 (reaction) + combo 0, 2 / 0, 2 / 0, 2, 4, 6, 8, 8.
        Assert.Equal(10 * 17 + 2 + 2 + 28, record.marks);
        Assert.Equal((2, 1, 2), (record.star, record.start_level, record.end_level));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine =>
        {
            List<UmbrellaView> umbrellas = GameGM.instance.umbrellaPresenter.listOfUmbrellas;
            if (!GamePlay.Accepts(engine)) return null;
            // The one hint shows a colour (green) or a shape (hexagon): tap the umbrella that has it.
            HintViewPresenter hints = GameGM.instance.hintPresenter;
            Image hint = hints.listOfHints.Single().hintImage;
            return () => GameScenes.Tap(umbrellas.Single(u =>
                hint.sprite == null ? hint.color == hints.listOfColors[(int)u.attr.firstColor] : hint.sprite == hints.shapePool[(int)u.attr.shape]));
        });
        Assert.Equal(new List<int> { 1, -1, -1, -1, -1 }, play.tutorialProgress);
        Play(play, q => false, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithEveryFeatureThenContinuedForAsManyQuestions()
    {
        using var app = new AppGame(Game, 26, new[] { 1, 1, 1, 1, 1 }, trainingTarget: 100000);
        Play(app.Ended, q => false, q => false);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        GameQuestionDetailRecord answer = record.stageRecords[0].questionRecords[0].questionDetailRecords.Single();
        Assert.NotNull(answer.ans_color_index2);
        Assert.NotNull(answer.ans_pattern_index);
        Assert.NotNull(answer.ans_top_index);
        Assert.NotNull(answer.ans_rotate_index);
        int questions = record.stageRecords.Sum(s => s.questionRecords.Count);
        app.PlayAgain("繼續訓練");
        Play(app.Ended, q => false, q => false);
        Assert.Equal(questions, GameGM.instance.gameRecordModel.record.stageRecords.Sum(s => s.questionRecords.Count));
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong tap and a missed question: the umbrellas come and go as recorded,
    // each question's hints show the look of the recorded answer, the taps in order, the recorded score at the end,
    // nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1, 1, 1, 1, 1 });
        Play(play, q => q == 5, q => q == 2);
        var record = (v009_cantseeme.GameRecord)Assert.Single(play.records);
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        List<GameStageDetailRecord> umbrellas = record.stageRecords.SelectMany(s => s.stageDetailRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            float time = replay.Question(k);
            List<UmbrellaView> shown = GameGM.instance.umbrellaPresenter.listOfUmbrellas;
            List<GameStageDetailRecord> on = umbrellas.Where(u => u.start_time <= time && time < u.end_time).ToList();
            Assert.Equal(on.Select(u => u.element_index).OrderBy(id => id), shown.Select(u => u.umbrellaId.ToString()).OrderBy(id => id));
            // Each moves from its recorded start with its recorded velocity (give or take a frame or two).
            Assert.All(shown, uv =>
            {
                GameStageDetailRecord u = on.Single(d => d.element_index == uv.umbrellaId.ToString());
                var start = new UnityEngine.Vector2(u.start_position.x, u.start_position.y);
                var velocity = new UnityEngine.Vector2(u.start_velocity.x, u.start_velocity.y);
                Assert.InRange(((UnityEngine.Vector2)uv.transform.position - (start + velocity * (time - u.start_time.Value))).magnitude, 0, 0.1f);
            });
            GameQuestionDetailRecord answer = questions[k].questionDetailRecords.Single();
            GameStageDetailRecord found = on.Single(u => (u.umbrella_attr.color_index1, u.umbrella_attr.color_index2, u.umbrella_attr.pattern_index, u.umbrella_attr.shape_index, u.umbrella_attr.top_index, u.umbrella_attr.rotate)
                == (answer.ans_color_index1, answer.ans_color_index2, answer.ans_pattern_index, answer.ans_shape_index, answer.ans_top_index, answer.ans_rotate_index));
            Assert.Equal(Hints(shown.Single(u => u.umbrellaId.ToString() == found.element_index).attr),
                         GameGM.instance.hintPresenter.listOfHints.Select(h => h.hintImage.sprite != null ? (object)h.hintImage.sprite : h.hintImage.color));
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
