using System.Collections.Generic;
using System.Linq;
using f008_colorshape;
using StandIn;
using UnityEngine;
using Xunit;

// f008: signals travel along the wires to the pole; the player taps the screen to swap the pole's patterns so that the
// pattern each signal meets has the colour or the shape its wire asks for. Leakages change a passing signal.
public class f008_colorshapeTests
{
    const string Game = "f008_colorshape";

    static GameGM GM => GameGM.instance;

    static bool Near(float a, float b) => System.Math.Abs(a - b) < 0.001f;

    static TargetView TargetOf(SignalView signal) => GM.targetPresenter.listOfTargets[signal.attr.lineId / 2];

    // The physics the stand-in leaves out: a signal touches the leakage on its wire when it passes it, and the pole part
    // it reaches.
    static void TouchLeakages(HashSet<Component> touched)
    {
        foreach (SignalView signal in GM.signalPresenter.listOfSignals.Where(s => !touched.Contains(s)).ToList())
        {
            Vector3 wire = GM.signalPresenter.startPositionPrefab[signal.attr.lineId].transform.position;
            LeakageView leak = GM.leakagePresenter.listOfLeakage.FirstOrDefault(l => !touched.Contains(l) && Near(l.transform.position.y, wire.y)
                && System.Math.Sign(l.transform.position.x) == System.Math.Sign(wire.x) && Passing(signal.transform.position.x, l.transform.position.x));
            if (leak != null && touched.Add(leak)) signal.OnTriggerEnter2D(leak._collider);
        }
    }

    // The signal has just gone past x (within half a unit).
    static bool Passing(float signal, float x) => System.Math.Abs(signal) <= System.Math.Abs(x) && System.Math.Abs(x) - System.Math.Abs(signal) < 0.5f;

    static bool TouchPole(SignalView signal, HashSet<Component> touched)
    {
        if (!Near(signal.transform.position.x, TargetOf(signal).transform.position.x)) return false;
        touched.Add(signal);
        signal.OnTriggerEnter2D(TargetOf(signal).GetComponent<Collider2D>());
        return true;
    }

    // Plays until the game has ended: before the next signal reaches the pole, a tap puts up the pattern it needs (not
    // for the signal numbered miss).
    internal static void Play(GamePlay play, int miss = -1)
    {
        var touched = new HashSet<Component>();
        for (int frame = 0; play.records.Count == 0; frame++)
        {
            Assert.True(frame < 60 * 60 * 5, "the game does not end");
            Engine.Step();
            if (GM == null || !GamePlay.Accepts(GamePlay.Engine_(Game))) continue;
            object engine = GamePlay.Engine_(Game);
            TouchLeakages(touched);
            SignalView next = GM.signalPresenter.listOfSignals.Where(s => !touched.Contains(s)).OrderBy(s => System.Math.Abs(s.transform.position.x)).FirstOrDefault();
            if (next == null || TouchPole(next, touched)) continue;
            SignalAttr[] patterns = GamePlay.Get<SignalAttr[]>(engine, "patterns");
            DiffCondition rule = GamePlay.Get<Dictionary<int, DiffCondition>>(engine, "flyingSignals")[next.attr.objectId];
            int needed = rule == DiffCondition.Color ? (patterns[0].colorId == next.attr.colorId ? 0 : 1) : (patterns[0].typeId == next.attr.typeId ? 0 : 1);
            if ((TargetOf(next).currentTypeNum == needed) == (next.attr.objectId == miss))
                GameScenes.Tap(GM.detectorView);
        }
    }

    [Fact]
    public void NormalGameWithOneSignalMissedGoesUp()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        Play(play, miss: 2);
        TrainingGameRecord record = Assert.Single(play.records);
        // Twenty signals, the third one wrong: 19 * 10 + combo 2 + (2 + 4 + 6 + 8 * 13).
        Assert.Equal(308, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        List<GameQuestionRecord> questions = GM.gameRecordModel.record.stageRecords[0].questionRecords;
        Assert.Equal(20, questions.Count);
        Assert.Equal(new bool?[] { true, true, false, true }, questions.Take(4).Select(q => q.questionDetailRecords.Single().is_correct));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithLeakagesAndSwappingRulesAllRight()
    {
        var play = new GamePlay(Game, 10, new[] { 1, 1 }, trainingTarget: 100);
        Play(play);
        TrainingGameRecord record = Assert.Single(play.records);
        Assert.True(record.isTraining);
        // Twenty-six signals: 26 * 10 + combo 2 + 4 + 6 + 8 * 22.
        Assert.Equal(448, record.marks);
        List<GameQuestionDetailRecord> details = GM.gameRecordModel.record.stageRecords[0].questionRecords.SelectMany(q => q.questionDetailRecords).ToList();
        Assert.Contains(details, d => d.element_type == "leakage" && d.end_time != null);
        Assert.Contains(details, d => d.element_type == "signal" && d.is_changed == true);
        Assert.Equal(2, details.Where(d => d.element_type == "signal").Select(d => GM.gameRecordModel.record.stageRecords[0].questionRecords[d.question_index.Value].line_mode).Distinct().Count());
        Assert.Equal("下一個訓練", GamePlay.Result().btnLeft.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var touched = new HashSet<Component>();
        var play = GamePlay.FirstPlay(Game, 1, engine =>
        {
            if (GamePlay.Accepts(engine)) return () => GameScenes.Tap(GM.detectorView);
            SignalView arrived = GM.signalPresenter.listOfSignals.FirstOrDefault(s => !touched.Contains(s) && Near(s.transform.position.x, 0f));
            return arrived == null ? null : () => TouchPole(arrived, touched);
        });
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }
}
