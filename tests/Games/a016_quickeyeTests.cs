using System.Collections.Generic;
using System.Linq;
using a016_quickeye;
using StandIn;
using UnityEngine.UI;
using Xunit;

// a016: the honey drains; the player taps the cell with the number the beehive asks for, which refills it.
public class a016_quickeyeTests
{
    const string Game = "a016_quickeye";

    static string Asked => GamePlay.Get<Text>(GameGM.instance.beeHouseViewPresenter.beeHouseView, "questionText").text;

    // Answers each question with a tap on the asked cell (the first wrong times on another numbered cell) until the end.
    internal static void Play(GamePlay play, int wrong = 0) => Play(() => play.records.Count > 0, wrong);

    internal static void Play(System.Func<bool> ended, int wrong = 0)
    {
        while (!ended())
        {
            CellView cell = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) && Asked != ""
                && (cell = GameGM.instance.cellViewPresenter.listOfExistCells.FirstOrDefault(c => c.GetComponent<UnityEngine.EventSystems.EventTrigger>() != null && (c.GetAns().ToString() == Asked) == (wrong == 0))) != null, 60 * 60));
            if (cell == null) break;
            GameScenes.Tap(cell);
            wrong = System.Math.Max(0, wrong - 1);
            Engine.Step();
        }
    }

    [Fact]
    public void NormalGameWithOneWrongCellScoresTheRestAndGoesUp()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, wrong: 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // Fifteen questions, the first answered wrong, the others at once (the fastest reaction bonus, 6):
        // 14 * (10 + 6) + combo 2 + 4 + 6 + 8 * 10.
        Assert.Equal(316, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Equal(15, questions.Count);
        Assert.False(questions[0].is_correct);
        Assert.NotEqual(questions[0].question, questions[0].player_ans.ToString());
        Assert.True(questions[1].is_correct);
        // Only the right cell refills the honey.
        Assert.Equal((0f, true), (questions[0].honey_added.Value, questions[1].honey_added > 0));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingEndsWhenTheHoneyRunsOutAndContinues()
    {
        using var app = new AppGame(Game, 1, new[] { 1 }, trainingTarget: 200);
        Assert.True(Engine.RunUntil(app.Ended, 60 * 60));
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal((0, 0, 1), (record.marks, record.star, record.end_level));
        Assert.Equal(0f, GamePlay.Get<float>(GamePlay.Engine_(Game), "honey"));
        app.PlayAgain("繼續訓練");
        Assert.Equal(1f, GamePlay.Get<float>(GamePlay.Engine_(Game), "honey"), 1);
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine =>
        {
            CellView cell = GamePlay.Accepts(engine) ? GameGM.instance.cellViewPresenter.listOfEmptyCells.FirstOrDefault(c => c.attr.ans == 2) : null;
            return cell == null ? null : () => GameScenes.Tap(cell);
        });
        Assert.Equal(new List<int> { 1, -1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game at a level with hummingbirds, a bird tapped away and a wrong tap: the bird from its
    // recorded side, in the air until its recorded tap sends it away; each question asks at its recorded time its recorded
    // number, which shows on its recorded cell, the taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 13, new[] { 1, 1 });
        BirdView bird = null;
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && (bird = GameGM.instance.birdViewPresenter.listOfBird.FirstOrDefault(b => b.canClick)) != null, 60 * 60));
        GameScenes.Tap(bird);
        Play(play, wrong: 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        GameStageDetailRecord flown = record.stageRecords[0].stageDetailRecords.Single(d => d.bird_attr != null);
        Assert.Contains(record.inputRecords, i => i.action == InputActions.click_bird.ToString());

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            float time = replay.Question(k);
            Assert.True(time >= questions[k].start_time);
            Assert.Equal(flown.start_time <= time && !(flown.end_time <= time), GameGM.instance.birdViewPresenter.listOfBird.Any(b => b.canClick));   // in the air
            Assert.Equal(questions[k].question, Asked);
            Assert.Equal(questions[k].correct_ans, GameGM.instance.cellViewPresenter.AnswerCell(int.Parse(Asked)).attr.posIndex);
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        bird = GameGM.instance.birdViewPresenter.listOfBird.Single();
        Assert.Equal((flown.bird_attr.bird_index, flown.bird_attr.direction), (bird.index, bird.GetDirection()));
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
