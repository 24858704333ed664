using System.Linq;
using System.Reflection;
using l002_antonym;
using StandIn;
using Xunit;

// l002: word bubbles float up; the player pairs a blue and an orange bubble of opposite meaning.
public class l002_antonymTests
{
    const string Game = "l002_antonym";

    // A tap on a bubble reaches it as the mouse-down message Unity sends to the collider under the finger.
    static void Tap(BubbleView bubble) => typeof(BubbleView).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bubble, null);

    static BubbleView[] Pair() => GameGM.instance.bubblePresenter.bubbleList
        .SelectMany(a => GameGM.instance.bubblePresenter.bubbleList.Where(b => b.attr.wordIndex == a.attr.wordIndex && b.attr.colorIndex != a.attr.colorIndex).Select(b => new[] { a, b }))
        .FirstOrDefault();

    // Pairs the bubbles as they come, up to count pairs (or the end of the game).
    static void Play(GamePlay play, int count) => Play(() => play.records.Count > 0, count);

    static void Play(System.Func<bool> ended, int count)
    {
        for (int n = 0; n < count && !ended(); n++)
        {
            BubbleView[] pair = null;
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) && (pair = Pair()) != null, 60 * 60));
            Tap(pair[0]);
            Tap(pair[1]);
        }
    }

    [Fact]
    public void NormalGameEndsWhenAllPairsAreFoundAndAWrongPairGrowsTheBubbles()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        Assert.Equal(4, GameGM.instance.bubblePresenter.bubbleList.Count);
        BubbleView first = GameGM.instance.bubblePresenter.bubbleList[0];
        BubbleView other = GameGM.instance.bubblePresenter.bubbleList.First(b => b.attr.wordIndex != first.attr.wordIndex);
        float scale = other.transform.localScale.x;
        Tap(first);
        Tap(other);
        Engine.RunFrames(30);
        Assert.True(other.transform.localScale.x >= scale * GameGM.instance.gameDataModel.enlargeScale);
        Assert.Equal(4, GameGM.instance.bubblePresenter.bubbleList.Count);

        Play(app.Ended, 10);
        Assert.True(Engine.RunUntil(app.Ended, 60 * 5));
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // 10 pairs of 10 points with the combo bonus 0, 2, 4, 6, then 8.
        Assert.Equal(160, record.marks);
        Assert.Equal((3, 2), (record.star.Value, record.end_level.Value));
        Assert.Equal(10, record.stageRecords[0].questionRecords.Count);
        Assert.Equal(1, record.stageRecords[0].questionRecords[0].incorrect_count);
        Assert.Equal(new[] { "10", "10", "90" }, GameGM.instance.gameDataModel.stats.Select(s => s.value));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingEndsWhenTheBubblesReachTheTopThenContinues()
    {
        using var app = new AppGame(Game, 1, new[] { 1 }, trainingTarget: 100);
        Play(app.Ended, 2);
        // No more pairs: the bubbles pile up from the floor until one enters the ceiling's trigger.
        Assert.True(Engine.RunUntil(app.Ended, 60 * 180));
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal((22, 0, 1), (record.marks.Value, record.star.Value, record.end_level.Value));
        Assert.Empty(GameGM.instance.bubblePresenter.bubbleList);
        app.PlayAgain("繼續訓練");
        Play(app.Ended, 2);
        Assert.True(Engine.RunUntil(app.Ended, 60 * 180));
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Step 3 waits for a tap on the "大" bubble, step 4 on its opposite "小" (the other bubble, "天", is ignored).
        var play = GamePlay.FirstPlay(Game, 1, engine => !GamePlay.Accepts(engine) ? null : () =>
            GameScenes.Tap(GameGM.instance.bubblePresenter.bubbleList.Single(b => b.attr.word == (GamePlay.Get<int>(engine, "tutStepNum") == 3 ? "大" : "小"))));
        Assert.Equal(new System.Collections.Generic.List<int> { 1 }, play.tutorialProgress);
        Play(play, 2);
        Assert.Empty(play.records);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong pair that ends at the ceiling: the bubbles come up at their times with
    // their words and colours, each question opens with the bubbles of its time on the field, the taps play in order,
    // the bubbles burst at the recorded ceiling, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        BubbleView first = GameGM.instance.bubblePresenter.bubbleList[0];
        Tap(first);
        Tap(GameGM.instance.bubblePresenter.bubbleList.First(b => b.attr.wordIndex != first.attr.wordIndex));
        Engine.RunFrames(30);   // the wrong pair grows
        Play(play, 3);
        Assert.True(Engine.RunUntil(() => play.records.Count > 0, 60 * 180));
        var record = (GameRecord)play.records[0];
        var questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        var bubbles = questions.SelectMany(q => q.questionDetailRecords).ToList();
        Assert.Equal((4, 0), (questions.Count, questions[3].correct_count.Value));   // three pairs, then the ceiling

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            float time = replay.Question(k);
            Assert.Equal(bubbles.Where(d => d.start_time <= time && !(d.is_correct == true && d.end_time <= questions[k].start_time)).Select(d => (d.bubble_attr.index.Value, d.bubble_attr.word, d.bubble_attr.color_index.Value)).OrderBy(b => b),
                         GameGM.instance.bubblePresenter.bubbleList.Select(b => (b.attr.index, b.attr.word, b.attr.colorIndex)).OrderBy(b => b));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Empty(GameGM.instance.bubblePresenter.bubbleList);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
