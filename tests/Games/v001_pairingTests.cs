/*
 * Plays the totem-wall game through the harness by dragging pieces onto points computed from wall
 * cells. For each question, Play reads the data model's hint list, which gives a piece kind and a
 * model cell. It drags the panel's top piece of that kind there and waits for the question to
 * close. Play can stop after a set number of questions, and it can tap the hint view first. Cell
 * and Piece serve Play, the tutorial driver and the replay test, which also drops a piece off the
 * wall.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using v001_pairing;
using Xunit;

// v001: totem pieces are dragged from the panel into the wall's empty cells until the wall is full.
public class v001_pairingTests
{
    const string Game = "v001_pairing";

    // The screen point over a cell of the wall.
    static Vector2 Cell(Vector2 cell, int mapLength)
    {
        RectTransform grid = GameGM.instance.mapViewPresenter.rtMapGrid;
        // Takes the cell's centre (cell + 0.5) times the cell size, the grid width over mapLength,
        // then TransformPoint maps it out of the grid's local space. Width 600 with mapLength 6
        // puts cell (1, 2) at local (150, 250).
        return grid.TransformPoint((cell + new Vector2(0.5f, 0.5f)) * grid.sizeDelta.x / mapLength);
    }

    // The piece of a kind the panel shows on top.
    static BlockDragView Piece(int type)
        => GamePlay.Get<List<BlockGroupView>>(GameGM.instance.blockGroupViewPresenter, "blockGroupViews").First(g => g.type == type).blockDragViews.Last();

    // Drags the pieces of every question to the model answer's cells until the record is handed over (or, with
    // questions, plays only that many and then leaves the game alone).
    internal static void Play(GamePlay play, int questions = int.MaxValue, bool tips = false) => Play(() => play.records.Count > 0, questions, tips);

    internal static void Play(System.Func<bool> ended, int questions = int.MaxValue, bool tips = false)
    {
        // Stops after the given number of questions or when the game ends, whichever comes first;
        // the default int.MaxValue leaves only the end.
        for (int q = 0; q < questions && !ended(); q++)
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            object engine = GamePlay.Engine_(Game);
            GameDataModel data = GameGM.instance.gameDataModel;
            // Taps the hint view once per hint entry before any piece is moved.
            for (int i = 0; tips && i < data.hint.Count; i++) GameScenes.Tap(GamePlay.Get<TipsView>(GameGM.instance.tipsViewPresenter, "tipsView"));
            // Iterates a copy of the hint list, taking one drag per entry.
            foreach (BlockGroupHint hint in data.hint.ToList())
            {
                GameScenes.Drag(Piece(hint.type), Cell(hint.mapPos, data.mapLength));
                // The 30 frames between drops are the half second between moves that the pause
                // test relies on.
                Engine.RunFrames(30);
            }
            // The question must close within the limit once every piece is in.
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
        // A game finished by play is marked active, unlike the training game that is forced to
        // end.
        Assert.True(record.active);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    // A pause at the first question is left out of the reaction times of the moves after each question's first (the
    // moves come half a second apart).
    [Fact]
    public void NormalGamePauseIsLeftOutOfReactionTimes()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game), "hud"), 60 * 60));
        // Pauses from the HUD, waits until the common UI takes input, lets 600 frames pass, then
        // resumes before playing.
        GamePlay.Press(GamePlay.Get<HUDButtonView>(GamePlay.UI.hud, "pauseButtonView"), "buttonView");
        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(GamePlay.Engine_(Game), "commonUI"), 60));
        Engine.RunFrames(60 * 10);
        GamePlay.Press(GamePlay.Get<PauseView>(GamePlay.UI, "pauseView"), "resumeBtn");
        Play(app.Ended);
        // Groups inputs by question and drops each question's first, since only the moves after it
        // are checked.
        var later = GameGM.instance.gameRecordModel.record.inputRecords.GroupBy(i => i.question_index).SelectMany(q => q.Skip(1)).ToList();
        Assert.NotEmpty(later);
        // Moves after each question's first come 30 frames apart, so any reaction time over a
        // second would mean paused time was counted.
        Assert.All(later, i => Assert.InRange(i.reaction_time.Value, 0f, 1f));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingLeftIdleAfterOneQuestionIsForcedToEndAndGoesDownALevelThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 400);
        // Plays one question with the hints taken, then leaves the game idle until it ends by
        // itself.
        Play(app.Ended, questions: 1, tips: true);
        Assert.True(Engine.RunUntil(app.Ended, 60 * 90));
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // A game ended by time, not by play, is recorded as not active.
        Assert.False(record.active);
        Assert.Equal(1, GameGM.instance.gameDataModel.correctQuestion);
        // One correct question gives some marks but fewer than oneStarScore, hence zero stars and
        // the drop to level 4.
        Assert.InRange(record.marks.Value, 1, GameGM.instance.gameDataModel.oneStarScore - 1);
        Assert.Equal((0, 4), (record.star, record.end_level));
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
            TutorialDataModel tut = GameGM.instance.tutorialDataModel;
            // Step 4 of the tutorial uses piece kind 5; the other steps use kind 2.
            int type = GamePlay.Get<int>(engine, "tutStepNum") == 4 ? 5 : 2;
            BlockDragView piece = Piece(type);
            // Walks every cell, with index i as (i / mapLength, i % mapLength); with mapLength 4,
            // i = 6 is (1, 2). It takes the first offset at which every block of the piece lands
            // inside the wall on a cell whose target layout holds this kind.
            Vector2 at = Enumerable.Range(0, tut.mapLength * tut.mapLength).Select(i => new Vector2(i / tut.mapLength, i % tut.mapLength))
                .First(c => piece.blockQuestion.blockDatas.All(b => b.position + c is Vector2 p && p.x >= 0 && p.y >= 0 && p.x < tut.mapLength && p.y < tut.mapLength
                                                                 && tut.layoutTagetPlayerAns[(int)p.x, (int)p.y] == type));
            GameScenes.Drag(piece, Cell(at, tut.mapLength));
        });
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(5, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a piece first dropped off the wall and a hint taken: each question's wall,
    // hints and pieces as recorded, the inputs in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        GameDataModel data = GameGM.instance.gameDataModel;
        // Drops a piece at cell (-5, -5), off the wall, so the record holds a drag_out input for
        // the replay.
        GameScenes.Drag(Piece(data.hint[0].type), Cell(new Vector2(-5, -5), data.mapLength));
        // Takes a hint once, so the replay must also reproduce a hint tap.
        GameScenes.Tap(GamePlay.Get<TipsView>(GameGM.instance.tipsViewPresenter, "tipsView"));
        Engine.RunFrames(30);
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].layout, GameGM.instance.gameDataModel.layout);
            Assert.Equal(questions[k].questionDetailRecords.Where(d => d.hint_attr != null).Select(d => (d.hint_attr.type.Value, d.hint_attr.grid_pos.x, d.hint_attr.grid_pos.y)),
                         GameGM.instance.gameDataModel.hint.Select(h => (h.type, h.mapPos.x, h.mapPos.y)));
            // Pieces are gathered with inactive children included and sorted by group index, so
            // the pieces already placed still count and the order matches the record's.
            Assert.Equal(questions[k].questionDetailRecords.Where(d => d.block_attr != null).Select(d => (d.block_attr.block_index.Value, d.block_attr.type.Value, d.block_attr.color_index.Value)),
                         GameGM.instance.blockGroupViewPresenter.blockGroupGrid.GetComponentsInChildren<BlockDragView>(true).Select(p => p.blockQuestion)
                             .Select(b => (b.blockGroupIndex, b.type, b.colorIndex)).OrderBy(b => b.blockGroupIndex));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        // Confirms that the drop off the wall was recorded as drag_out.
        Assert.Contains(record.inputRecords, i => i.action == "drag_out");
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
