using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using e002_ice;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// e002: numbered ice blocks fall; the player taps the blocks whose digits spell the answer of the formula shown.
public class e002_iceTests
{
    const string Game = "e002_ice";
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // A tap on a block reaches it as the mouse-down message Unity sends to the collider under the finger.
    static void Tap(IceView ice) => typeof(IceView).GetMethod("OnMouseDown", Any).Invoke(ice, null);

    // The answer the player works out from the formula on the tag.
    static string Answer()
    {
        Match m = Regex.Match(GameGM.instance.questionViewPresenter.tagView.question.GetComponent<Text>().text, @"(\d+)(\D)(\d+)");
        int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[3].Value);
        return (m.Groups[2].Value switch { "+" => a + b, "-" => a - b, "×" => a * b, _ => a / b }).ToString();
    }

    static void Spell(string number, List<IceView> used)
    {
        foreach (char digit in number)
        {
            IceView ice = GameGM.instance.iceViewPresenter.listOfIce.SelectMany(c => c).First(i => i.value == digit - '0' && !used.Contains(i));
            used.Add(ice);
            Tap(ice);
        }
    }

    // Answers each question (count of them, or up to the end); the "wrong" one with its first digit typed and cleared
    // with the cross, then another first digit; the "late" one not at all.
    static void Play(GamePlay play, int count = 100, int wrong = -1, int late = -1) => Play(() => play.records.Count > 0, count, wrong, late);

    static void Play(System.Func<bool> ended, int count = 100, int wrong = -1, int late = -1)
    {
        for (int q = 0; q < count && !ended(); q++)
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            if (q == late)
            {
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 16));
                continue;
            }
            string answer = Answer();
            var used = new List<IceView>();
            if (q == wrong)
            {
                if (answer.Length > 1)
                {
                    Spell(answer.Substring(0, 1), new List<IceView>());
                    GamePlay.Press(GameGM.instance.questionViewPresenter.tagView, "resetButton");
                    Assert.Equal("", GameGM.instance.questionViewPresenter.tagView.answer.GetComponent<Text>().text);
                }
                // A wrong first digit, from a block the rest of the answer can spare.
                List<IceView> field = GameGM.instance.iceViewPresenter.listOfIce.SelectMany(c => c).ToList();
                string rest = answer.Substring(1);
                used.Add(field.First(i => i.value != answer[0] - '0' && field.Count(f => f.value == i.value) > rest.Count(d => d - '0' == i.value)));
                Tap(used[0]);
                answer = rest;
            }
            Spell(answer, used);
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 10));
        }
    }

    [Fact]
    public void NormalGameScoresRightAnswersAndBreaksTheirBlocks()
    {
        using var app = new AppGame(Game, 1, new[] { 2 });
        Play(app.Ended, wrong: 2);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // 10 a right answer + the combo bonus + the full time bonus (10 - 2) x 2: 26, 28, wrong, 26, 28, 30, 32, 34 x 8.
        Assert.Equal(442, record.marks);
        Assert.Equal((3, 2), (record.star.Value, record.end_level.Value));
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Equal(15, questions.Count);
        Assert.False(questions[2].is_correct);
        if (questions[2].correct_ans.Length > 1) Assert.Contains(record.inputRecords, input => input.action == "reset");
        // The blocks broken by right answers (and their bombs) are recorded as gone; the others still stand.
        Assert.Equal(GameGM.instance.iceViewPresenter.listOfIce.Sum(c => c.Count), record.stageRecords[0].stageDetailRecords.Count(d => d.end_time == null));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    // A block that falls onto the ground or the stack is passed on by the presenter as a landing.
    [Fact]
    public void AFallingBlockLandsThroughThePresenter()
    {
        using var app = new AppGame(Game, 1, new[] { 2 });
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        int landed = 0;
        GameGM.instance.iceViewPresenter.onCollidedListener.AddListener(() => landed++);
        Assert.True(Engine.RunUntil(() => landed > 0, 60 * 20));
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Both goals (4+6, then 7+5) ask for the answer's blocks one digit a step: its first digit at step 3, the second at step 4.
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () => GameScenes.Tap(
            GameGM.instance.iceViewPresenter.listOfIce.SelectMany(c => c).Single(i => i.value == Answer()[GamePlay.Get<int>(engine, "tutStepNum") - 3] - '0')));
        Assert.Equal(new List<int> { 2 }, play.tutorialProgress);
        Play(play);
        var record = (GameRecord)Assert.Single(play.records);
        Assert.Equal(1, record.start_level);
        // The opening row lays a block in each column, so a game played right runs through its 15 questions.
        int columns = GameGM.instance.gameDataModel.columnAmt;
        Assert.Equal(Enumerable.Range(0, columns), record.stageRecords[0].stageDetailRecords.Take(columns).Select(d => d.column_index.Value));
        Assert.Equal((15, 3), (record.stageRecords[0].questionRecords.Count, record.star.Value));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingEndsWhenTheIceReachesTheLineThenContinues()
    {
        using var app = new AppGame(Game, 4, new[] { 2 }, trainingTarget: 100);
        Play(app.Ended, count: 3, late: 2);
        int ice = GameGM.instance.iceViewPresenter.listOfIce.Sum(c => c.Count);
        // The late answer drops OvertimeIce (2) blocks at once.
        Assert.True(ice >= 2 + GameGM.instance.gameDataModel.columnAmt);
        // No more answers: the blocks keep falling (a question runs out meanwhile) until a column's stack touches the
        // deadline, before every column is full.
        Assert.True(Engine.RunUntil(app.Ended, 60 * 60));
        Assert.True(GameGM.instance.iceViewPresenter.listOfIce.Sum(c => c.Count) < GameGM.instance.gameDataModel.maxIce);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Two right answers (26 + 28); below one star, so the level goes down.
        Assert.Equal((54, 0, 3), (record.marks.Value, record.star.Value, record.end_level.Value));
        Assert.Equal(new bool?[] { true, true, false, false, null }, record.stageRecords[0].questionRecords.Select(q => q.is_correct));
        app.PlayAgain("繼續訓練");
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong answer and a late one, ended by the ice at the deadline: the blocks
    // drop at their times into their columns with their digits and bombs and break with the answers that broke them,
    // each question shows its formula over the field of its time, the taps play in order, the recorded score at the end,
    // nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 8, new[] { 2 });
        Play(play, count: 3, wrong: 0, late: 2);
        Assert.True(Engine.RunUntil(() => play.records.Count > 0, 60 * 60));
        var record = (GameRecord)play.records[0];
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        List<GameStageDetailRecord> ice = record.stageRecords[0].stageDetailRecords;
        // Wrong (typed, cleared with the cross, mistyped), right, late; then no answers until the ice reaches the deadline.
        Assert.Equal(new bool?[] { false, true, false }, questions.Take(3).Select(q => q.is_correct));
        Assert.Contains(record.inputRecords, input => input.action == "reset");

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            float time = replay.Question(k);
            Assert.Equal(questions[k].questionDetailRecords[0].question, GameGM.instance.questionViewPresenter.tagView.question.GetComponent<Text>().text);
            Assert.Equal(ice.Where(d => d.start_time <= time && !(d.end_time <= questions[k].start_time)).Select(d => (d.ice_attr.ice_index.Value, d.ice_attr.value, d.ice_attr.is_bomb.Value, d.column_index.Value)),
                         GameGM.instance.iceViewPresenter.listOfIce.SelectMany((c, column) => c.Select(i => (i.index, i.value.ToString(), i.bomb, column))).OrderBy(i => i.index));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(ice.Count(d => d.end_time == null), GameGM.instance.iceViewPresenter.listOfIce.Sum(c => c.Count));
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay with no record file: the launcher comes back.
    [Fact]
    public void ReplayWithNoRecordFileGoesBackToTheLauncher()
    {
        System.IO.File.Delete(System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json"));
        Engine.Reset();
        GameScenes.Register(Game);
        GameScenes.RegisterLauncher();
        UnityEngine.SceneManagement.SceneManager.LoadScene("init");
        Main main = null;
        Assert.True(Engine.RunUntil(() => (main = Object.FindObjectOfType<Main>()) != null && main.title.text != "", 10));
        main.CallReplay();
        Assert.False(main.root.activeSelf);
        Assert.True(Engine.RunUntil(() => main.root.activeSelf, 120));
        Assert.Empty(Engine.Exceptions);
    }
}
