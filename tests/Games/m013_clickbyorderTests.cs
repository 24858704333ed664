/*
 * Drives the click-by-order game through the test harness. Play waits until the engine accepts
 * input, reads the order the engine expects from its answerOrder field and taps the matching
 * stars. It then waits for the engine to stop accepting before it starts the next question. The
 * tests cover a normal game, a training game played wrong and then resumed, the first-play
 * tutorial and a replay. The replay test first plays a game through GamePlay, then steps Replay
 * through the recorded questions in order.
 */
using System.Collections.Generic;
using System.Linq;
using m013_clickbyorder;
using StandIn;
using Xunit;

// m013: stars appear one by one; the player taps them in the order shown (blue) or in reverse (orange).
public class m013_clickbyorderTests
{
    const string Game = "m013_clickbyorder";

    // Taps every question's stars in the asked order (or, wrong, the last one first) until the game has ended.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true)
    {
        // The wait can also end because the game is over, so the check right after it keeps the
        // loop from reading the engine of a finished game.
        while (!ended())
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            object engine = GamePlay.Engine_(Game);
            // ToList makes a new list, so reversing it for a wrong play leaves the engine's own
            // answerOrder untouched.
            List<int> order = GamePlay.Get<List<int>>(engine, "answerOrder").ToList();
            if (!right) order.Reverse();
            foreach (int id in order)
                GameScenes.Tap(GameGM.instance.starViewPresenter.listOfExistStars.First(s => s.id == id));
            // Once its taps are in, each question must close within the limit, or the assert
            // fails.
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameAllRightScoresThreeStarsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.Equal(510, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((5, 6), (record.start_level, record.end_level));
        Assert.False(record.isTraining);
        Assert.True(record.active);
        // The result page shows the level the game was played at (5), not the end level of 6.
        Assert.Equal("等級 5", GamePlay.Result().currLevel.text);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingAllWrongScoresNothingAndGoesDownALevelThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 400);
        Play(app.Ended, right: false);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // With every order reversed, no question counts as correct, so marks and stars are zero
        // and the level drops from 5 to 4.
        Assert.Equal((0, 0, 4), (record.marks, record.star, record.end_level));
        Assert.Equal(0, GameGM.instance.gameDataModel.correctQuestion);
        Assert.Equal(1, GameGM.instance.gameDataModel.stageLevel);
        // The second, all-right Play makes a second record, which is why two uploads are expected.
        app.PlayAgain("繼續訓練");
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 3, engine => !GamePlay.Accepts(engine) ? null : () =>
        {
            int step = GamePlay.Get<int>(engine, "tutStepNum");
            // Steps 2 to 4 read ansIndexList at 0, 1 and 2, and later steps count back: step 5
            // reads 3, step 6 reads 2. Last picks the last star with that id.
            int id = GamePlay.Get<List<int>>(engine, "ansIndexList")[step <= 4 ? step - 2 : 8 - step];
            GameScenes.Tap(GameGM.instance.starViewPresenter.listOfExistStars.Last(s => s.id == id));
        });
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(3, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong first question: each question's stars as recorded, the taps in
    // order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        // Taps the star that is second in the order first, so the first question is recorded as
        // wrong and the replay must reproduce it.
        GameScenes.Tap(GameGM.instance.starViewPresenter.listOfExistStars.First(s => s.id == GamePlay.Get<List<int>>(GamePlay.Engine_(Game), "answerOrder")[1]));
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            // Both id lists are sorted, so only which stars are shown is compared, not their order
            // on screen.
            Assert.Equal(questions[k].correct_ans.OrderBy(a => a), GameGM.instance.starViewPresenter.listOfExistStars.Select(s => s.id).OrderBy(a => a));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        // Every recorded input must have been fed back by the replay.
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
