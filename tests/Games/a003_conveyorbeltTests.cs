using System.Collections.Generic;
using System.Linq;
using a003_conveyorbelt;
using StandIn;
using Xunit;

// a003: boxes leave the start point on the conveyor; the player taps the bridges so that each box reaches an entrance of
// its colour and shape (still open, from level 21 some take only a few). Normal mode starts on the level select page.
public class a003_conveyorbeltTests
{
    const string Game = "a003_conveyorbelt";

    static GameGM GM => GameGM.instance;

    static bool Fits(BoxView box, EndPointView exit)
        => exit.isActive && exit.attr.boxAttr.type == box.attr.type && exit.attr.boxAttr.topColor == box.attr.topColor && exit.attr.boxAttr.bottomColor == box.attr.bottomColor;

    // Plays until the game has ended: whenever a box is on a bridge, the bridge is tapped if it does not point the way to
    // an open entrance of the box's kind, one without a limit if there is one (for the box numbered astray, to another
    // entrance).
    internal static void Play(GamePlay play, int astray = -1) => Play(() => play.records.Count > 0, astray);

    internal static void Play(System.Func<bool> ended, int astray = -1)
    {
        var goal = new Dictionary<BoxView, int>();
        for (int frame = 0; !ended(); frame++)
        {
            Assert.True(frame < 60 * 60 * 5, "the game does not end");
            Engine.Step();
            if (GM == null || !GamePlay.Accepts(GamePlay.Engine_(Game))) continue;
            List<EndPointView> exits = GM.endPointPresenter.listOfCurrentEndPoint.ToList();
            List<SwitchView> bridges = GM.switchPresenter.listOfCurrentSwitch;
            foreach (BoxView box in GM.boxPresenter.listOfBoxes.Where(b => b != null && !b.reachEnd && b.current is SwitchView))
            {
                if (!goal.ContainsKey(box))
                    goal[box] = box.boxId == astray ? exits.FindIndex(e => !Fits(box, e))
                        : exits.FindIndex(e => Fits(box, e) && e.attr.boxCount == null) is int open && open >= 0 ? open : exits.FindIndex(e => Fits(box, e));
                SwitchView bridge = (SwitchView)box.current;
                int at = bridges.IndexOf(bridge);
                RoadViewBase way = goal[box] == at ? exits[at] : at + 1 < bridges.Count ? bridges[at + 1] : exits[bridges.Count];
                if (bridge.nextRoad[0] != way && bridge.GetComponent<UnityEngine.EventSystems.EventTrigger>() != null)
                    GameScenes.Tap(bridge);
            }
        }
    }

    static void ChooseLevel(GamePlay play, int level)
    {
        LevelSelectButtonView button = null;
        Assert.True(Engine.RunUntil(() => GM != null && GM.currentGameEngine == GameController.GameEngine.normal
            && GamePlay.Get<UnityEngine.UI.Button>(button = GM.levelSelectPresenter.listOfButtons[level - 1], "button") != null, 120));
        Assert.True(GM.levelSelectPresenter.levelParent.activeSelf);
        GamePlay.Press(button, "button");
        Assert.True(Engine.RunUntil(() => !GM.levelSelectPresenter.levelParent.activeSelf, 10));
    }

    [Fact]
    public void NormalGameFromTheLevelSelectWithOneBoxAstrayGoesUp()
    {
        using var app = new AppGame(Game, 3, new[] { 1 });
        ChooseLevel(null, 1);
        Play(app.Ended, astray: 2);
        GameRecord record = GM.gameRecordModel.record;
        // Fifteen boxes, the third astray: 14 * 10 + combo 2 + (2 + 4 + 6 + 8 * 8).
        Assert.Equal(218, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        List<GameQuestionRecord> boxes = GM.gameRecordModel.record.stageRecords[0].questionRecords;
        Assert.Equal(new bool?[] { true, true, false, true }, boxes.Take(4).Select(b => b.questionDetailRecords.Single().is_correct));
        Assert.DoesNotContain(boxes[2].questionDetailRecords[0].player_ans.Value, boxes[2].questionDetailRecords[0].possible_correct_ans);
        app.Leave();
        Assert.Equal(3, (int)app.Uploaded.Single()["unlock_level"]);   // the levels unlocked stay
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithExpressGoodsAndALimitedEntranceAllRightThenContinued()
    {
        using var app = new AppGame(Game, 22, new[] { 1, 1, 1 }, trainingTarget: 1000);
        Play(app.Ended);
        GameRecord record = GM.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Twenty-six boxes: 26 * 10 + combo 2 + 4 + 6 + 8 * 22.
        Assert.Equal(448, record.marks);
        Assert.Equal(4, record.stageRecords[0].questionRecords.Count(q => q.questionDetailRecords[0].box_attr.is_express == true));
        Assert.Single(record.stageRecords[0].stageDetailRecords, d => d.endpoint_attr.box_count == 2);
        app.PlayAgain("繼續訓練");
        Play(app.Ended, astray: 0);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheLevelSelect()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null
            : () => GameScenes.Tap(GM.switchPresenter.listOfCurrentSwitch[GamePlay.Get<int>(engine, "tutStepNum") - 4]));
        ChooseLevel(play, 1);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a box astray: the recorded entrances, each box of its recorded kind at its
    // recorded time, the bridge taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 3, new[] { 1 });
        ChooseLevel(play, 1);
        Play(play, astray: 2);
        GameRecord record = GM.gameRecordModel.record;
        List<GameQuestionRecord> boxes = record.stageRecords[0].questionRecords;

        var replay = new Replay(Game);
        for (int k = 0; k < boxes.Count; k++)
        {
            Assert.True(replay.Question(k) >= boxes[k].start_time);
            BoxAttrRecord kind = boxes[k].questionDetailRecords[0].box_attr;
            BoxView box = GM.boxPresenter.listOfBoxes.Single(b => b.boxId == k);
            Assert.Equal((kind.type, GM.sharePresenter.boxColors[kind.color_index1.Value]), (box.attr.type.ToString(), box.attr.topColor));
            Assert.Equal(record.inputRecords.Count(i => i.question_index < k), replay.Inputs);
        }
        Assert.Equal(record.stageRecords[0].stageDetailRecords.Select(d => d.endpoint_attr.type), GM.endPointPresenter.listOfCurrentEndPoint.Select(e => e.attr.boxAttr.type.ToString()));
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
