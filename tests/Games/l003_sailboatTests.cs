using System;
using System.Globalization;
using System.Linq;
using l003_sailboat;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// l003: two words, one of them miswritten; the player taps the right one before the wave reaches the ship.
public class l003_sailboatTests
{
    const string Game = "l003_sailboat";

    // Taps the correctly written word (the other one where wrong(question), none where idle(question), then Continue),
    // after delay(question) frames.
    static void Play(GamePlay play, Func<int, bool> wrong, Func<int, bool> idle, Func<int, int> delay) => Play(() => play.records.Count > 0, wrong, idle, delay);

    static void Play(Func<bool> ended, Func<int, bool> wrong, Func<int, bool> idle, Func<int, int> delay)
    {
        for (int q = 0; !ended(); q++)
        {
            MonoBehaviour engine = null;
            // The engine is captured inside the predicate, so the later waits watch the same
            // instance that accepted input; the wait also stops once the game has ended.
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game)), 60 * 60));
            if (ended()) break;
            ButtonViewPresenter buttons = GameGM.instance.buttonPresenter;
            if (idle(q))
            {
                // An idle question lets the wave run until the engine raises waitingContinue;
                // Continue is tapped only while the game is still running.
                Assert.True(Engine.RunUntil(() => GamePlay.Get<bool>(engine, "waitingContinue") || ended(), 60 * 15));
                if (!ended()) GameScenes.Tap(buttons.continueButton);
                continue;
            }
            // Waiting here delays the answer, which lowers the time bonus.
            Engine.RunFrames(delay(q));
            string[] words = buttons.choicesButtons.Select(b => b.word).ToArray();
            // The right word is the first entry of the one level pair whose two words are both on
            // screen; Single throws if no pair or more than one pair matches.
            string correct = GameGM.instance.gameDataModel.currentLevelWords.Single(p => words.Contains(p[0]) && words.Contains(p[1]))[0];
            // With != acting as exclusive or, wrong(q) flips the choice to the other button.
            GameScenes.Tap(buttons.choicesButtons.Single(b => (b.word == correct) != wrong(q)));
            // The engine must stop accepting within 10 frames, which shows the tap was taken.
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
        }
    }

    [Fact]
    public void NormalGameScoresTheRightWordsAndANewShipFollowsASunkOne()
    {
        using var app = new AppGame(Game, 3, new[] { 1 });
        ShipView first = null;
        // first is set on the first delay call, so it holds question 0's ship; only question 0
        // waits 75 frames.
        Play(app.Ended, q => q == 3, q => q == 7, q => { first ??= GameGM.instance.shipPresenter.currentShip; return q == 0 ? 75 : 0; });
        GameRecord record = GameGM.instance.gameRecordModel.record;
        var questions = record.stageRecords.Single().questionRecords;
        Assert.Equal(16, questions.Count);
        Assert.Equal(16, questions.Select(q => q.player_ans_index).Distinct().Count());
        Assert.All(questions, q => Assert.Contains(q.correct_ans, q.questionDetailRecords.Select(d => d.value)));
        Assert.Equal(new bool?[] { false, false }, questions.Where(q => q.is_correct != true).Select(q => q.is_correct));
        Assert.Null(questions[7].player_ans);
        // The wave sank the first ship at question 7; Continue brought the second one.
        Assert.Equal(1, record.inputRecords.Count(i => i.action == "continue"));
        // Unity's bool conversion is false for a destroyed object, so this checks that the first
        // ship is gone.
        Assert.False(first);
        Assert.True(GameGM.instance.shipPresenter.currentShip);
        // Right answers: 10 + time bonus (8 at once, 7 after 1.25 s) + combo 0, 2, 4, 6, 8, 8, ...
        Assert.Equal(new int?[] { 17, 20, 22, 0 }, questions.Take(4).Select(q => q.marks));
        // Questions 0 to 2 give 17 + 20 + 22 = 59; after the wrong question 3, questions 4 to 6
        // give 18 + 20 + 22 = 60; after the idle question 7, questions 8 to 11 give 18 + 20 + 22 +
        // 24 = 84; questions 12 to 15 give 26 each.
        Assert.Equal(59 + 60 + 84 + 4 * 26, record.marks);
        Assert.Equal((2, 3, 4), (record.star, record.start_level, record.end_level));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingBelowItsTargetContinuesTheSameTraining()
    {
        using var app = new AppGame(Game, 20, new[] { 1 }, trainingTarget: 100000);
        // Every third question, starting with the first, is answered wrongly.
        Play(app.Ended, q => q % 3 == 0, q => false, q => 0);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal(22, record.stageRecords[0].questionRecords.Count);
        app.PlayAgain("繼續訓練");
        // Continuing the training starts again from a score of zero.
        Assert.Equal(0, GameGM.instance.gameDataModel.currentScore);
        Play(app.Ended, q => false, q => false, q => 0);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () =>
            GameScenes.Tap(GameGM.instance.buttonPresenter.choicesButtons.Single(b => b.word == "豪氣")));
        Assert.Equal(new System.Collections.Generic.List<int> { 1 }, play.tutorialProgress);
        Play(play, q => false, q => false, q => 0);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // On a device whose locale writes decimals with a comma, the level table's dot decimals still give the star scores.
    [Fact]
    public void ACommaDecimalLocaleKeepsTheStarScoresAndTheLevel()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The culture is restored in finally, so later tests do not run under a comma decimal.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var play = new GamePlay(Game, 3, new[] { 1 });
            Play(play, q => false, q => false, q => 0);
            TrainingGameRecord record = Assert.Single(play.records);
            Assert.Equal((3, 3, 4), (record.star, record.start_level, record.end_level));
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong word and a ship sunk by the wave: each question's two words where they
    // were, the taps and Continue in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 3, new[] { 1 });
        Play(play, q => q == 3, q => q == 7, q => 0);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        var questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        ShipView first = null;
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            // This keeps the ship that the replay shows at its first question.
            first ??= GameGM.instance.shipPresenter.currentShip;
            // The choice buttons must show the recorded words in their recorded order.
            Assert.Equal(questions[k].questionDetailRecords.Select(d => d.value), GameGM.instance.buttonPresenter.choicesButtons.Select(b => b.word));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        // As in the live game, the replay's first ship is gone by the end and a new one has taken
        // its place.
        Assert.False(first);
        Assert.True(GameGM.instance.shipPresenter.currentShip);
        Assert.Empty(Engine.Exceptions);
    }
}
