using System.Collections.Generic;
using System.Linq;
using e008_fromsmalltobig;
using StandIn;
using UnityEngine.UI;
using Xunit;

// e008: labels show numbers as digits, dots, Chinese numerals, formulas or discounts; the player taps them from the
// smallest to the largest.
public class e008_fromsmalltobigTests
{
    const string Game = "e008_fromsmalltobig";

    // Taps each question's labels from the smallest value up; in the questions listed as wrong, the largest first.
    static void Play(GamePlay play, params int[] wrong) => Play(() => play.records.Count > 0, wrong);

    static void Play(System.Func<bool> ended, params int[] wrong)
    {
        for (int q = 0; !ended(); q++)
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            List<LabelView> labels = GameGM.instance.labelViewPresenter.listOfLabels.OrderBy(l => l.attr.actualValue).ToList();
            if (wrong.Contains(q)) labels.Reverse();
            foreach (LabelView label in labels.Take(wrong.Contains(q) ? 1 : labels.Count)) GameScenes.Tap(label);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 10));
        }
    }

    [Fact]
    public void NormalGameScoresEachClearedQuestionAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 1, new[] { 1, 1, 1 });
        Play(app.Ended, 2);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // 7 cleared questions of 4 labels: 4 x 10 + the clear bonus 20 + the full time bonus (10 - 2) x 2.
        Assert.Equal(7 * 76, record.marks);
        Assert.Equal((3, 1, 2), (record.star.Value, record.start_level.Value, record.end_level.Value));
        Assert.True(record.active);
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Equal(8, questions.Count);
        Assert.Equal(new bool?[] { true, true, false, true }, questions.Take(4).Select(q => q.is_correct));
        Assert.Equal(questions[2].correct_ans.Last(), questions[2].player_ans.Single());
        Assert.Equal(new[] { "7", "28", "0.00" }, GameGM.instance.gameDataModel.stats.Select(s => s.value));
        Assert.Equal("等級 1", GamePlay.Result().currLevel.text);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Each tapping step makes only the label under the hint hand clickable.
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () =>
            GameScenes.Tap(GameGM.instance.labelViewPresenter.listOfLabels.Single(l => l.canClick)));
        Assert.Equal(new List<int> { 1, -1, -1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingClearingEveryQuestionThenContinued()
    {
        using var app = new AppGame(Game, 6, new[] { 1, 1, 1 }, trainingTarget: 1000);
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // 9 questions of 5 labels: 5 x 10 + 20 + (12 - 2) x 2, all cleared.
        Assert.Equal(9 * 90, record.marks);
        app.PlayAgain("繼續訓練");
        Play(app.Ended, 0);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with two wrong questions, at a level with discounts: each question's
    // labels in their places with their values, kinds and texts as recorded, the taps in order, the recorded score at
    // the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 24, new[] { 1, 1, 1 });
        Play(play, 1, 4);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        Assert.Contains(questions.SelectMany(q => q.questionDetailRecords), d => d.card_attr.type == 4);   // discounts: a price and a tag

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].questionDetailRecords.Select(d => (d.card_attr.pos_index, d.card_attr.value, d.card_attr.type, d.card_attr.display_value.Replace("dice", ""))),
                         GameGM.instance.labelViewPresenter.listOfLabels.Select(l => (l.attr.posIndex, l.attr.actualValue, l.attr.typeIndex, l.txt.text + l.attr.discountText)));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
