using System.Collections.Generic;
using System.Linq;
using f009_darumaotoshi;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// f009: boards stack up; the player drags the bottom one to the side whose picture it matches, or taps it when it
// matches neither. Bombs switch the pictures between colours and arrows.
public class f009_darumaotoshiTests
{
    const string Game = "f009_darumaotoshi";

    static GameGM GM => GameGM.instance;

    // What the pictures shown ask of a board: the side whose picture it matches, else a tap.
    static CorrectAction Needed(BoardAttr board)
    {
        List<PictureView> pictures = GM.pictureViewPresenter.pictureViewList;
        for (int side = 0; side < 2; side++)
        {
            PictureAttr pic = pictures[side].attr;
            int part = pic.shapeType == ShapeType.board ? board.boardColorId : board.rhombusColorId;
            if (pic.shapeType == ShapeType.arrow ? board.direction == pic.direction : part == pic.colorId)
                return side == 0 ? CorrectAction.left : CorrectAction.right;
        }
        return CorrectAction.click;
    }

    // A player's finger on the board stack: down, a sideways drag for left or right, up.
    internal static void Act(CorrectAction action)
    {
        EventTrigger detector = GM.detectorView.GetComponent<EventTrigger>();
        Vector2 at = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var data = new PointerEventData(EventSystem.current) { pressPosition = at, position = at };
        detector.OnPointerDown(data);
        if (action != CorrectAction.click)
        {
            data.position = at + new Vector2(action == CorrectAction.left ? -Screen.width / 4f : Screen.width / 4f, 0);
            detector.OnDrag(data);
        }
        detector.OnPointerUp(data);
    }

    static BoardView Bottom(object engine) => GM.boardViewPresenter.totalBoardList[GamePlay.Get<int>(engine, "boardIndex")];

    // Answers each bottom board as its pictures ask (the first wrong ones the other way round, the one at timeOut not at
    // all) until the game has ended.
    internal static void Play(GamePlay play, int wrong = 0, int timeOut = -1) => Play(() => play.records.Count > 0, wrong, timeOut);

    internal static void Play(System.Func<bool> ended, int wrong = 0, int timeOut = -1)
    {
        for (int board = 0; !ended(); board++)
        {
            Assert.True(Engine.RunUntil(() => ended() || GM != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60), string.Join("\n", Engine.Exceptions));
            if (ended()) break;
            object engine = GamePlay.Engine_(Game);
            BoardView bottom = Bottom(engine);
            if (board == timeOut)
            {
                Assert.True(Engine.RunUntil(() => Bottom(engine) != bottom, 60 * 10));
                continue;
            }
            CorrectAction action = Needed(bottom.attr);
            Assert.Equal(bottom.attr.correctAction, action);
            Act(board < wrong ? (action == CorrectAction.left ? CorrectAction.right : CorrectAction.left) : action);
            Assert.True(Engine.RunUntil(() => ended() || !GamePlay.Accepts(engine) || Bottom(engine) != bottom, 10));
        }
    }

    [Fact]
    public void NormalGameWithAWrongAndALateBoardStillGoesUp()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, wrong: 1, timeOut: 1);
        TrainingGameRecord record = GM.gameRecordModel.record;
        // Twenty boards, two of them lost, the others answered at once (the fastest reaction bonus, 8):
        // 18 * (10 + 8) + combo 2 + 4 + 6 + 8 * 14.
        Assert.Equal(448, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        List<GameQuestionRecord> questions = GM.gameRecordModel.record.stageRecords[0].questionRecords;
        Assert.Equal((false, false, true), (questions[0].is_correct, questions[1].is_correct, questions[2].is_correct));
        Assert.Equal("none", questions[1].player_ans);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithBombsSwitchesToArrowsAndBackThenContinues()
    {
        using var app = new AppGame(Game, 10, new[] { 1, 1 }, trainingTarget: 1000);
        Play(app.Ended);
        TrainingGameRecord record = GM.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Twenty-six boards at once: 26 * (10 + 8) + combo 2 + 4 + 6 + 8 * 22.
        Assert.Equal(656, record.marks);
        List<GameQuestionDetailRecord> boards = GM.gameRecordModel.record.stageRecords[0].questionRecords.Select(q => q.questionDetailRecords[0]).ToList();
        Assert.Contains(boards, b => b.is_bomb == true);
        Assert.Contains(boards, b => b.left_choice_attr.color_index == null);
        Assert.Equal(26, boards.Count(b => b.is_bomb == false));
        app.PlayAgain("繼續訓練");
        Play(app.Ended, wrong: 1);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 1, engine => GamePlay.Accepts(engine)
            ? () => Act(GM.boardViewPresenter.totalBoardList[GamePlay.Get<int>(engine, "boardIndex")].attr.correctAction) : null);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with bombs, a wrong and a late board: each board of its recorded look under its
    // recorded pictures at its recorded time, the touches in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 3, new[] { 1, 1 });
        Play(play, wrong: 1, timeOut: 1);
        GameRecord record = GM.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords[0].questionRecords;
        Assert.Contains(questions, q => q.questionDetailRecords[0].is_bomb == true);

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            Assert.True(replay.Question(k) >= questions[k].start_time);
            GameQuestionDetailRecord detail = questions[k].questionDetailRecords[0];
            BoardAttrRecord board = detail.board_attr;
            BoardAttr shown = GM.boardViewPresenter.totalBoardList[k].attr;
            Assert.Equal((board.is_bomb, board.board_color_index ?? -1, board.rhombus_color_index ?? -1, board.arrow_direction),
                         (shown.isBomb, shown.boardColorId, shown.rhombusColorId, shown.direction.ToString()));
            Assert.Equal(new int?[] { detail.left_choice_attr.color_index, detail.right_choice_attr.color_index },
                         GM.pictureViewPresenter.pictureViewList.Select(p => p.attr.shapeType == ShapeType.arrow ? null : (int?)p.attr.colorId));
            Assert.Equal(record.inputRecords.Count(i => i.question_index < k), replay.Inputs);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
