using System.Collections.Generic;
using System.Linq;
using f008_colorshape;
using StandIn;
using Xunit;

// f008: signals travel along the wires to the pole; the player taps the screen to swap the pole's patterns so that the
// pattern each signal meets has the colour or the shape its wire asks for. Leakages change a passing signal.
public class f008_colorshapeTests
{
    const string Game = "f008_colorshape";

    static GameGM GM => GameGM.instance;

    static TargetView TargetOf(SignalView signal) => GM.targetPresenter.listOfTargets[signal.attr.lineId / 2];

    // Plays until the game has ended: before the next signal reaches the pole, a tap puts up the pattern it needs (not
    // for the signal numbered miss).
    internal static void Play(GamePlay play, int miss = -1) => Play(() => play.records.Count > 0, miss);

    internal static void Play(System.Func<bool> ended, int miss = -1)
    {
        for (int frame = 0; !ended(); frame++)
        {
            Assert.True(frame < 60 * 60 * 5, "the game does not end");
            Engine.Step();
            if (GM == null || !GamePlay.Accepts(GamePlay.Engine_(Game))) continue;
            object engine = GamePlay.Engine_(Game);
            Dictionary<int, DiffCondition> flying = GamePlay.Get<Dictionary<int, DiffCondition>>(engine, "flyingSignals");
            SignalView next = GM.signalPresenter.listOfSignals.Where(s => flying.ContainsKey(s.attr.objectId)).OrderBy(s => System.Math.Abs(s.transform.position.x)).FirstOrDefault();
            if (next == null) continue;
            SignalAttr[] patterns = GamePlay.Get<SignalAttr[]>(engine, "patterns");
            DiffCondition rule = flying[next.attr.objectId];
            int needed = rule == DiffCondition.Color ? (patterns[0].colorId == next.attr.colorId ? 0 : 1) : (patterns[0].typeId == next.attr.typeId ? 0 : 1);
            if ((TargetOf(next).currentTypeNum == needed) == (next.attr.objectId == miss))
                GameScenes.Tap(GM.detectorView);
        }
    }

    [Fact]
    public void NormalGameWithOneSignalMissedGoesUp()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, miss: 2);
        GameRecord record = GM.gameRecordModel.record;
        // Twenty signals, the third one wrong: 19 * 10 + combo 2 + (2 + 4 + 6 + 8 * 13).
        Assert.Equal(308, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Equal(20, questions.Count);
        Assert.Equal(new bool?[] { true, true, false, true }, questions.Take(4).Select(q => q.questionDetailRecords.Single().is_correct));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithLeakagesAndSwappingRulesAllRightThenContinued()
    {
        using var app = new AppGame(Game, 10, new[] { 1, 1 }, trainingTarget: 1000);
        Play(app.Ended);
        TrainingGameRecord record = GM.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Twenty-six signals: 26 * 10 + combo 2 + 4 + 6 + 8 * 22.
        Assert.Equal(448, record.marks);
        List<GameQuestionDetailRecord> details = GM.gameRecordModel.record.stageRecords[0].questionRecords.SelectMany(q => q.questionDetailRecords).ToList();
        Assert.Contains(details, d => d.element_type == "leakage" && d.end_time != null);
        Assert.Contains(details, d => d.element_type == "signal" && d.is_changed == true);
        Assert.Equal(2, details.Where(d => d.element_type == "signal").Select(d => GM.gameRecordModel.record.stageRecords[0].questionRecords[d.question_index.Value].line_mode).Distinct().Count());
        app.PlayAgain("繼續訓練");
        Play(app.Ended, miss: 0);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine => GamePlay.Accepts(engine) ? () => GameScenes.Tap(GM.detectorView) : null);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with leakages, swapping rules and a missed signal: the recorded pole patterns, each
    // signal of its recorded look on its wire at its recorded time, the wire's recorded rule, the taps in order, the
    // recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 10, new[] { 1, 1 });
        Play(play, miss: 2);
        GameRecord record = GM.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Contains(questions.SelectMany(q => q.questionDetailRecords), d => d.is_changed == true);

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            Assert.True(replay.Question(k) >= questions[k].start_time);
            ItemAttrRecord item = questions[k].questionDetailRecords.Single(d => d.element_type == "signal").item_attr;
            SignalAttr shown = GM.signalPresenter.listOfSignals.Single(s => s.attr.objectId == k).attr;
            Assert.Equal((item.color_index, item.shape, item.line_index), (shown.colorId, shown.typeId.ToString(), shown.lineId));
            Assert.Equal(questions[k].line_mode, GM.linePresenter.Condition(shown.lineId).ToString());
            Assert.Equal(record.inputRecords.Count(i => i.question_index < k), replay.Inputs);
            Assert.Equal((questions.Where(q => q.end_time < questions[k].start_time).OrderBy(q => q.end_time).LastOrDefault()?.marks_cumulative ?? 0).ToString(), Replay.Score);   // the signals in by then
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
