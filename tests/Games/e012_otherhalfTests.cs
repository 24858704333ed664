/*
 * Drives the fish-group puzzle through a normal game, training, the first-play tutorial and the
 * launcher replay, and checks the records they leave. Play waits for each question to take input,
 * hands it to Solve, then waits for the question to close, solved or timed out. Solve tries every
 * ordering of the movable groups' cells with every quarter-turn count of the turnable groups
 * against the engine's connection points, then performs the first match with drags and taps. Over
 * supplies the screen points that drags need, laying the grid out itself first.
 */
using System.Collections.Generic;
using System.Linq;
using e012_otherhalf;
using StandIn;
using UnityEngine;
using Xunit;

// e012: round fish groups on a grid; where two groups touch, the two fish must share a colour and differ in pattern.
// Rotate groups turn on a tap, shift groups swap places by a drag, free groups do both.
public class e012_otherhalfTests
{
    const string Game = "e012_otherhalf";

    /// <summary>
    /// A free group passes both tests, so it can be in both the movers and the turners at once.
    /// </summary>
    static bool Turns(FishGroupView g) => g.GetFishGroupType() == FishGroupType.rotate || g.GetFishGroupType() == FishGroupType.free;
    static bool Moves(FishGroupView g) => g.GetFishGroupType() == FishGroupType.shift || g.GetFishGroupType() == FishGroupType.free;

    // Where the grid layout would put the cells (the stand-in lays out nothing), and the screen point over a cell.
    static Vector2 Over(GridView cell)
    {
        // Every cell is placed on each call, 200 units right per column and 200 down per row: row
        // 1, column 2 lands at (400, -200).
        foreach (GridView g in GameGM.instance.gridViewPresenter.totalGridList)
            g.transform.localPosition = new Vector3(g.attr.gridColumnPosIndex * 200f, -g.attr.gridRowPosIndex * 200f, 0f);
        return Camera.main.WorldToScreenPoint(cell.transform.position);
    }

    // The moves that match every connection, found by trying the movable groups' places and the turnable groups' turns;
    // then made as a player would: a drag onto the group in the way, a tap a quarter turn.
    static void Solve(object engine)
    {
        Engine.RunFrames(30);   // the player looks at the board first
        List<FishGroupView> groups = GameGM.instance.fishGroupViewPresenter.totalFishGroupList;
        List<GridView> cells = GameGM.instance.gridViewPresenter.totalGridList;
        ConnectionPoint[] points = GamePlay.Get<ConnectionPoint[]>(engine, "connectPoints");
        List<FishGroupView> movers = groups.Where(Moves).ToList(), turners = groups.Where(Turns).ToList();
        // These are the movers' current cells; each ordering of them sends mover i to cell
        // order[i].
        List<int> places = movers.Select(g => g.GetBelongingGridIndex()).ToList();
        foreach (List<int> order in Orders(places))
            for (int code = 0; code < 1 << (2 * turners.Count); code++)
            {
                // Two bits per turner give 0 to 3 quarter turns. With two turners, code 6 (binary
                // 0110) turns the first twice and the second once, and 1 << (2 * n) covers all 4^n
                // mixes.
                int Turn(FishGroupView g) => turners.Contains(g) ? (code >> (2 * turners.IndexOf(g))) & 3 : 0;
                // A cell now holding a mover gets the mover this ordering sends there; a fixed
                // group keeps its cell.
                FishGroupView At(int cell) => movers.Contains(cells[cell].fishGroupView) ? movers[order.IndexOf(cell)] : cells[cell].fishGroupView;
                // After t quarter turns, side s shows the fish that started at side s - t, wrapped
                // into 0..3. So one turn puts fish 3 at side 0.
                FishAttr Fish(int cell, int side) { FishGroupView g = At(cell); return g.fish[((side - Turn(g)) % 4 + 4) % 4].attr; }
                // Every connection must join two fish of one colour and different patterns, or the
                // next combination is tried.
                if (!points.All(p => Fish(p.gridIndex[0], p.fishIndex[0]).colorId == Fish(p.gridIndex[1], p.fishIndex[1]).colorId
                                  && Fish(p.gridIndex[0], p.fishIndex[0]).patternId != Fish(p.gridIndex[1], p.fishIndex[1]).patternId)) continue;
                var turns = turners.ToDictionary(g => g, Turn);
                // A drag onto an occupied cell swaps the two groups. A mover that an earlier swap
                // already brought to its cell is therefore skipped.
                for (int i = 0; i < movers.Count; i++)
                    if (cells[order[i]].fishGroupView != movers[i])
                    {
                        GameScenes.Drag(movers[i], Over(cells[order[i]]));
                        Engine.RunFrames(30);
                        // After each move, waits up to 120 frames until the engine takes input
                        // again or the hud stops taking it.
                        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(engine) || !GamePlay.Accepts(engine, "hud"), 120));
                    }
                foreach (var t in turns)
                    for (int n = 0; n < t.Value; n++)
                    {
                        // Each tap is one quarter turn, so a turn count of 3 means three taps.
                        GameScenes.Tap(t.Key);
                        Engine.RunFrames(30);
                        Assert.True(Engine.RunUntil(() => GamePlay.Accepts(engine) || !GamePlay.Accepts(engine, "hud"), 120));
                    }
                // Only the first matching combination is played.
                return;
            }
        Assert.Fail("no moves match every connection");
    }

    /// <summary>
    /// Yields every ordering of items, removing the chosen item by value; three items give six
    /// lists, and an empty or one-item list gives one copy of itself.
    /// </summary>
    static IEnumerable<List<int>> Orders(List<int> items)
    {
        if (items.Count <= 1) { yield return new List<int>(items); yield break; }
        foreach (int first in items)
            foreach (List<int> rest in Orders(items.Where(x => x != first).ToList()))
                yield return new[] { first }.Concat(rest).ToList();
    }

    // Solves every question (or, not right, leaves each to run out of time) until the record is handed over.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true)
    {
        while (!ended())
        {
            // Waits up to 3600 frames for a question to take input, or for the game to end
            // meanwhile.
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            object engine = GamePlay.Engine_(Game);
            if (right) Solve(engine);
            // The question closes either through the moves Solve made or, when right is false, by
            // running out of time.
            Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine) || ended(), 60 * 60));
        }
    }

    [Fact]
    public void NormalGameAllSolvedScoresThreeStarsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 5, new[] { 1, -1, -1 });
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        GameDataModel data = GameGM.instance.gameDataModel;
        // Every question solved means the correct count equals the total, and the recorded marks
        // match the running score.
        Assert.Equal(data.totalQuestion, data.correctQuestion);
        Assert.Equal(record.marks, data.currentScore);
        Assert.Equal(3, record.star);
        Assert.Equal((5, 6), (record.start_level, record.end_level));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingLeftToRunOutOfTimeScoresOnlyTheMatchedPairsThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1, -1, -1 }, trainingTarget: 240);
        Play(app.Ended, right: false);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        GameDataModel data = GameGM.instance.gameDataModel;
        int marks = record.marks.Value;
        Assert.True(record.isTraining);
        Assert.Equal(0, data.correctQuestion);
        // With nothing solved, the score is only the matched pairs at the base score each.
        Assert.Equal(data.totalCorrectPairs * data.baseScore, marks);
        // Level 5 goes up at the two-star score, down below the one-star score, and otherwise
        // stays.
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
        var play = new GamePlay(Game, 5, new[] { -1, -1, -1 });
        // Waits until an engine is chosen (non-zero); for a first play it must be the interactive
        // tutorial.
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GameGM.instance.currentGameEngine != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GameGM.instance.currentGameEngine);
        play.Tutorial(Game, engine => !GamePlay.Accepts(engine) ? null : () =>
        {
            List<FishGroupView> groups = GameGM.instance.fishGroupViewPresenter.totalFishGroupList;
            // Every tutorial step but 5 taps group 2; step 5 drags group 0 onto the cell of the
            // first movable group after it.
            if (GamePlay.Get<int>(engine, "tutStepNum") != 5) GameScenes.Tap(groups[2]);
            else GameScenes.Drag(groups[0], Over(GameGM.instance.gridViewPresenter.totalGridList[groups.Skip(1).First(Moves).GetBelongingGridIndex()]));
        });
        Assert.Equal(new List<int> { 1, -1, -1 }, play.tutorialProgress);
        Assert.Equal(GameController.GameEngine.normal, GameGM.instance.currentGameEngine);
        Play(play);
        Assert.Equal(5, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game whose first question gets a wrong move and runs out of time: each question's
    // fish groups in their cells with their fish as recorded, the moves in order, the recorded score at the end,
    // nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 1, -1, -1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        List<FishGroupView> groups = GameGM.instance.fishGroupViewPresenter.totalFishGroupList;
        // Tapping a group that cannot turn, or dragging one that cannot move, is a wrong move; the
        // question is then left to time out, which later shows as an input ending in "error".
        if (groups.Any(g => !Turns(g))) GameScenes.Tap(groups.First(g => !Turns(g)));
        else GameScenes.Drag(groups.First(g => !Moves(g)), Over(GameGM.instance.gridViewPresenter.totalGridList[groups.First(Moves).GetBelongingGridIndex()]));
        Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            // Each question's groups must come back in the presenter's order with the recorded
            // type, cell, and fish colours and patterns.
            Assert.Equal(questions[k].questionDetailRecords.Select(d => (d.fishgroup_attr.type, d.fishgroup_attr.grid_index, string.Join(",", d.fishgroup_attr.fishes.Select(f => (f.color_index, f.pattern_index))))),
                         GameGM.instance.fishGroupViewPresenter.totalFishGroupList.Select(g => (g.attr.fishGroupTypeIndex, g.GetBelongingGridIndex(), string.Join(",", g.fish.Select(f => (f.attr.colorId, f.attr.patternId))))));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Contains(record.inputRecords, i => i.action.EndsWith("error"));
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
