/*
 * Plays the sushi game through the harness. Each wait ends in one of two ways: the HUD accepts
 * input, so one untapped dish is tapped; or the round's result button shows, and it is pressed to
 * close the round. Right play always takes a kind missing from the engine's selectedPool. Wrong
 * play takes a kind already in the pool when the belts show one, which ends the round. The tests
 * check the normal game's count of correct taps, the training game's stars and level against the
 * data model's thresholds, the tutorial, and a replay of the recorded dishes and inputs.
 */
using System.Collections.Generic;
using System.Linq;
using m014_sushimi;
using StandIn;
using Xunit;

// m014: sushi ride the belts; the player takes each kind once, and a kind taken again ends the round.
public class m014_sushimiTests
{
    const string Game = "m014_sushimi";

    // Takes a kind not taken yet (or, wrong, one already taken where the belt shows one) until the round ends, closes
    // each round's result page with a tap, until the record is handed over.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true)
    {
        while (!ended())
        {
            // Declared outside the wait because its condition assigns engine and result while it
            // checks them, and the code after the wait reads those values.
            object engine = null;
            List<SushiAttr> taken = null;
            ResultView result = null;
            // && binds tighter than ||, so the wait ends when the game has ended, or when the
            // engine accepts and either the HUD accepts or the result button is active. result is
            // only assigned when the HUD check fails.
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(engine = GamePlay.Engine_(Game))
                && (GamePlay.Accepts(engine, "hud") || (result = GameGM.instance.resultPresenter.resultView).button.gameObject.activeSelf), 60 * 60));
            if (ended()) break;
            // No HUD input means the wait stopped on the result button. After the press, the wait
            // for the engine to stop accepting keeps the next pass from pressing the same button
            // again.
            if (!GamePlay.Accepts(engine, "hud"))
            {
                GamePlay.Press(result, "button");
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
                continue;
            }
            taken = GamePlay.Get<List<SushiAttr>>(engine, "selectedPool");
            // Flattens every belt and drops dishes already clicked, so no dish is tapped twice.
            List<SushiView> belt = GameGM.instance.sushiPresenter.allSushisInBelt.SelectMany(b => b).Where(s => !s.clicked).ToList();
            // In right play the left side is null and ?? falls through to the first untaken kind.
            // In wrong play FirstOrDefault is null when no visible dish is of a taken kind, as on
            // a round's first tap with an empty pool, and the untaken pick is used instead.
            SushiView sushi = (right ? null : belt.FirstOrDefault(s => taken.Contains(s.attr))) ?? belt.First(s => !taken.Contains(s.attr));
            GameScenes.Tap(sushi);
            // Advances the engine one step before the loop waits and reads selectedPool again.
            Engine.Step();
        }
    }

    [Fact]
    public void NormalGameAllRightScoresThreeStarsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Play(app.Ended);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        GameDataModel data = GameGM.instance.gameDataModel;
        // All right means one correct dish for every question of every stage.
        Assert.Equal(data.totalStage * data.totalQuestion, data.totalCorrectSushiClicked);
        Assert.Equal(record.marks, data.currentScore);
        Assert.Equal(3, record.star);
        Assert.Equal((5, 6), (record.start_level, record.end_level));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingRoundsEndedByARepeatScoreOnTheLevelRule()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 240);
        Play(app.Ended, right: false);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        GameDataModel data = GameGM.instance.gameDataModel;
        int marks = record.marks.Value;
        Assert.True(record.isTraining);
        Assert.True(data.totalCorrectSushiClicked < data.totalStage * data.totalQuestion);
        // Stars follow the thresholds; for example, marks at or above twoStarScore but below
        // threeStarScore must give 2.
        Assert.Equal(marks >= data.threeStarScore ? 3 : marks >= data.twoStarScore ? 2 : marks >= data.oneStarScore ? 1 : 0, record.star);
        // From level 5 the game goes to 6 at two stars' score or more, to 4 below one star's
        // score, and otherwise stays at 5.
        Assert.Equal(marks >= data.twoStarScore ? 6 : marks < data.oneStarScore ? 4 : 5, record.end_level);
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
        {
            int step = GamePlay.Get<int>(engine, "tutStepNum");
            // Tutorial steps 2 and 3 tap dishes 0 and 1 of belt 0; every other step taps dish 3.
            GameScenes.Tap(GameGM.instance.sushiPresenter.allSushisInBelt[0][step == 2 ? 0 : step == 3 ? 1 : 3]);
        });
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(5, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game whose rounds each end on a kind taken again: each round's first dishes on their
    // belts as recorded, the taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        Play(new GamePlay(Game, 5, new[] { 1 }), right: false);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            // Only detail records started by the question's start time are compared, which are the
            // dishes on the belts when the round begins. Each dish is matched by its index as
            // text, its belt number and the type name from TypeReturn.
            Assert.Equal(questions[k].questionDetailRecords.Where(d => d.start_time <= questions[k].start_time).Select(d => (d.element_index, d.belt_index.Value, d.sushi_attr.type)),
                         GameGM.instance.sushiPresenter.allSushisInBelt.SelectMany(b => b).Select(s => (s.sushiIndex.ToString(), s.beltNum, GameGM.instance.sushiPresenter.TypeReturn(s.attr.typeId, s.attr.numberId))));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        // The record must hold both correct and wrong inputs, since every round ended on a
        // repeated kind.
        Assert.Contains(record.inputRecords, i => i.is_correct == true);
        Assert.Contains(record.inputRecords, i => i.is_correct == false);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
