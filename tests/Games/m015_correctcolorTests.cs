/*
 * Plays the colour-bulb game through the harness. Play waits until the engine accepts input, then
 * taps either every bulb in the presenter's answer list or one lit bulb outside it, and waits for
 * the question to close. The normal game must count every question correct. The training game
 * played wrong must score nothing and drop a level before it continues. The tutorial taps fixed
 * bulbs by step, and the replay compares each question's bulbs and answer bulbs with the record.
 */
using System.Collections.Generic;
using System.Linq;
using m015_correctcolor;
using StandIn;
using Xunit;

// m015: bulbs light up in colours, go dark and all take one colour; the player taps the bulbs that had it.
public class m015_correctcolorTests
{
    const string Game = "m015_correctcolor";

    // Taps each question's answer bulbs (or, wrong, a bulb that was not the colour) until the record is handed over.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true)
    {
        while (!ended())
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            object engine = GamePlay.Engine_(Game);
            BulbViewPresenter bulbs = GameGM.instance.bulbViewPresenter;
            // ToList gives the loop its own copy to walk while taps go in. In wrong play Except
            // and Take(1) pick one lit bulb that is not an answer; if every lit bulb is an answer,
            // nothing is tapped.
            foreach (BulbView bulb in right ? bulbs.bulbAnsList.ToList() : bulbs.bulbActiveList.Except(bulbs.bulbAnsList).Take(1).ToList())
            {
                GameScenes.Tap(bulb);
                // One engine step between taps, so each tap is taken before the next.
                Engine.Step();
            }
            // The question must close within the limit, or the next pass would tap the same bulbs
            // again.
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameAllRightScoresThreeStarsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        GameDataModel data = GameGM.instance.gameDataModel;
        Assert.Equal(data.totalQuestion, data.correctQuestion);
        Assert.Equal(record.marks, data.currentScore);
        Assert.Equal(3, record.star);
        Assert.Equal((5, 6), (record.start_level, record.end_level));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingAllWrongScoresNothingAndGoesDownALevelThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 200);
        Play(app.Ended, right: false);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // With every question wrong, marks and stars are zero and the level falls from 5 to 4.
        Assert.Equal((0, 0, 4), (record.marks, record.star, record.end_level));
        Assert.Equal(0, GameGM.instance.gameDataModel.correctQuestion);
        app.PlayAgain("繼續訓練");
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 5, engine => !GamePlay.Accepts(engine) ? null : () =>
            GameScenes.Tap(GameGM.instance.bulbViewPresenter.bulbActiveList[GamePlay.Get<int>(engine, "tutStepNum") == 4 ? 0 : 3]));
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(5, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong first question: each question's bulbs in their places and colours
    // and its answer bulbs as recorded, the taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        // A non-answer bulb is tapped first, so the first question is recorded as wrong.
        GameScenes.Tap(GameGM.instance.bulbViewPresenter.bulbActiveList.Except(GameGM.instance.bulbViewPresenter.bulbAnsList).First());
        // Play's first wait returns at once while the engine still accepts, so without this wait
        // Play would tap the first question's answers too.
        Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 10));
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            BulbViewPresenter bulbs = GameGM.instance.bulbViewPresenter;
            // The comparison keeps order, so each bulb's position and colour must match the detail
            // record at the same place.
            Assert.Equal(questions[k].questionDetailRecords.Select(d => (d.bulb_attr.pos_index.Value, d.bulb_attr.color_index.Value)), bulbs.bulbActiveList.Select(b => (b.attr.posID, b.attr.colorID)));
            // Answer bulbs must match the recorded correct answer positions in order.
            Assert.Equal(questions[k].correct_ans, bulbs.bulbAnsList.Select(b => b.attr.posID));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
