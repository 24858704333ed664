using System.Collections.Generic;
using System.Linq;
using StandIn;
using v006_set;
using Xunit;

// v006: the player picks three mushrooms whose colour, shape, pattern and count are each all the same or all different.
public class v006_setTests
{
    const string Game = "v006_set";

    static int[] Features(MushroomView m) => new[] { (int)m.attr.mushroomColor, (int)m.attr.mushroomShape, (int)m.attr.mushroomPattern, m.attr.mushroomNum };

    static bool IsSet(IEnumerable<MushroomView> three) => Enumerable.Range(0, 4).All(f => three.Sum(m => Features(m)[f]) % 3 == 0);

    static IEnumerable<MushroomView[]> Triples(List<MushroomView> field) =>
        from i in Enumerable.Range(0, field.Count) from j in Enumerable.Range(i + 1, field.Count - i - 1) from k in Enumerable.Range(j + 1, field.Count - j - 1)
        select new[] { field[i], field[j], field[k] };

    // Picks a set in each question; in the "wrong" question a triple that is no set first; in the "miss" one nothing.
    static void Play(GamePlay play, int wrong = -1, int miss = -1) => Play(() => play.records.Count > 0, wrong, miss);

    static void Play(System.Func<bool> ended, int wrong = -1, int miss = -1)
    {
        for (int q = 0; !ended(); q++)
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            var field = GameGM.instance.mushroomPresenter.listOfMushroom;
            if (q == miss)
            {
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 31));
                continue;
            }
            if (q == wrong)
            {
                foreach (MushroomView m in Triples(field).First(t => !IsSet(t))) GameScenes.Tap(m);
                Assert.True(GamePlay.Accepts(GamePlay.Engine_(Game)));
            }
            GameScenes.Tap(field[0]);
            GameScenes.Tap(field[0]);   // select and deselect
            foreach (MushroomView m in Triples(field).First(IsSet)) GameScenes.Tap(m);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 10));
        }
    }

    [Fact]
    public void NormalGameScoresSetsWithComboAndTimeBonusAndAMissedSetEndsTheStreak()
    {
        using var app = new AppGame(Game, 10, new[] { 1, 1, 1, 1 });
        Play(app.Ended, miss: 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // 30 a set + the combo bonus (0, 2, 4, 6, then 8) + the full time bonus 12: 42, miss, 42, 44, 46, 48, 50 x 4.
        Assert.Equal(422, record.marks);
        Assert.Equal((3, 11), (record.star.Value, record.end_level.Value));
        Assert.Equal(new bool?[] { true, false, true }, record.stageRecords[0].questionRecords.Take(3).Select(q => q.is_correct));
        // Every mushroom grown is recorded, each picked one with the time it went.
        Assert.All(record.stageRecords[0].stageDetailRecords, d => Assert.NotNull(d.end_time));
        Assert.Equal(new[] { "9", "8", "100" }, GameGM.instance.gameDataModel.stats.Select(s => s.value));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Steps 6-8 ask for the first three yellow mushrooms (list 0, 1, 2), steps 12-14 for red, blue, yellow (list 3, 2, 1).
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () =>
        {
            int step = GamePlay.Get<int>(engine, "tutStepNum");
            GameScenes.Tap(GameGM.instance.mushroomPresenter.listOfMushroom[step < 9 ? step - 6 : 15 - step]);
        });
        Assert.Equal(new List<int> { 1, -1, -1, -1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWrongTripleKeepsTheQuestionButBreaksTheComboThenContinues()
    {
        using var app = new AppGame(Game, 1, new[] { 1, 1, 1, 1 }, trainingTarget: 1000);
        Play(app.Ended, wrong: 3);   // under the harness's seed, question 3 holds a triple that is no set
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // 42, 44, 46, then the wrong pick: 42, 44, 46, 48, 50.
        Assert.Equal(362, record.marks);
        Assert.Equal(new[] { "8", "5", "88" }, GameGM.instance.gameDataModel.stats.Select(s => s.value));
        app.PlayAgain("繼續訓練");
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong triple and a missed question: each question's field as it was when it
    // started (the mushrooms grown by then and not yet gone), the taps in order, the recorded score at the end, nothing
    // to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1, 1, 1, 1 });
        Play(play, wrong: 3, miss: 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        List<GameStageDetailRecord> grown = record.stageRecords.Single().stageDetailRecords;

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            float start = questions[k].start_time.Value;
            Assert.Equal(grown.Where(d => d.start_time <= start && !(d.end_time <= start)).Select(d => d.mushroom_attr)
                             .Select(m => (m.index, m.color_index.Value, m.shape, m.pattern, m.size.Value - 1, m.pos_index.Value)).OrderBy(m => m.index),
                         GameGM.instance.mushroomPresenter.listOfMushroom.Select(mv => mv.attr)
                             .Select(a => (a.mushroomIndex, (int)a.mushroomColor, a.mushroomShape.ToString(), a.mushroomPattern.ToString(), a.mushroomNum, a.positionId)).OrderBy(m => m.mushroomIndex));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
