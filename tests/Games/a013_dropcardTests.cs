using System.Collections.Generic;
using System.Linq;
using a013_dropcard;
using StandIn;
using UnityEngine.EventSystems;
using Xunit;

// a013: film strips drop cards; the player taps a card that matches the hint (a colour, a pattern, or both from
// level 11). A wrong tap costs one of three lives.
public class a013_dropcardTests
{
    const string Game = "a013_dropcard";

    static bool Matches(CardAttr card)
    {
        GameDataModel data = GameGM.instance.gameDataModel;
        return (data.colorAnsID == -1 || card.colorID == data.colorAnsID) && (data.patternAnsID == -1 || card.patternID == data.patternAnsID);
    }

    // Taps, for each hint, a card that matches it (before that, wrong times a card that does not) until the game ends.
    internal static void Play(GamePlay play, int wrong = 0) => Play(() => play.records.Count > 0, wrong);

    internal static void Play(System.Func<bool> ended, int wrong = 0)
    {
        var tapped = new HashSet<CardView>();
        while (!ended())
        {
            CardView card = null;
            Assert.True(Engine.RunUntil(() => ended() || GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game))
                && (card = GameGM.instance.cardViewPresenter.cardParent.GetComponentsInChildren<CardView>().FirstOrDefault(c => c.GetComponent<EventTrigger>() != null && !tapped.Contains(c) && Matches(c.attr) == (wrong == 0))) != null, 60 * 60));
            if (card == null) break;
            tapped.Add(card);
            GameScenes.Tap(card);
            wrong = System.Math.Max(0, wrong - 1);
            Engine.Step();
        }
    }

    [Fact]
    public void NormalGameWithAWrongTapLosesALifeAndGoesUp()
    {
        using var app = new AppGame(Game, 1, new[] { 1 });
        Play(app.Ended, wrong: 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        // Ten hints, each tapped before its card reached the detector (the fastest reaction bonus, 5), the wrong tap
        // before the first: 10 * (10 + 5) + combo 2 + 4 + 6 + 8 * 6.
        Assert.Equal(210, record.marks);
        Assert.Equal(3, record.star);
        Assert.Equal((1, 2), (record.start_level, record.end_level));
        Assert.Equal(2, GameGM.instance.gameDataModel.currentLife);
        Assert.Equal(11, record.inputRecords.Count);
        GameQuestionRecord first = record.stageRecords[0].questionRecords[0];
        Assert.Equal((1, 1, 0, true), (first.correct_count, first.incorrect_count, first.missed_count, first.is_correct));
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MatchingCardsLeftAloneAreMissedUntilTheLivesRunOut()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        // No taps: the cards slide through the detector; each matching one that leaves it costs a life.
        Assert.True(Engine.RunUntil(() => play.records.Count > 0, 60 * 120));
        TrainingGameRecord record = Assert.Single(play.records);
        Assert.Equal(0, record.marks);
        Assert.Equal(0, GameGM.instance.gameDataModel.currentLife);
        GameQuestionRecord first = GameGM.instance.gameRecordModel.record.stageRecords[0].questionRecords.Single();
        Assert.Equal((0, 0, 3, false), (first.correct_count, first.incorrect_count, first.missed_count, first.is_correct));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        // Each step that waits for a tap asks for the matching card of the hint (the cards already tapped take no more).
        var play = GamePlay.FirstPlay(Game, 1, engine =>
        {
            CardView card = GamePlay.Accepts(engine) ? GameGM.instance.cardViewPresenter.cardParent.GetComponentsInChildren<CardView>().FirstOrDefault(c => c.attr.isAnswer && c.GetComponent<EventTrigger>().enabled) : null;
            return card == null ? null : () => GameScenes.Tap(card);
        });
        Assert.Equal(new List<int> { 1, -1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingWithBothHintsAllRightScoresTheMaximumThenContinues()
    {
        using var app = new AppGame(Game, 12, new[] { 1, 1 }, trainingTarget: 1000);
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Fourteen hints at the fastest reaction: 14 * (10 + 5) + combo 2 + 4 + 6 + 8 * 10.
        Assert.Equal(302, record.marks);
        Assert.All(GameGM.instance.gameRecordModel.record.stageRecords[0].questionRecords, q => Assert.NotNull(q.correct_pattern_index));
        app.PlayAgain("繼續訓練");   // the last game's hints are gone: the new game's hint list starts empty
        Play(app.Ended, wrong: 1);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ReachingLevel11StartsTheSecondTutorialThenTheGame()
    {
        var play = new GamePlay(Game, 11, new[] { 1, -1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GameGM.instance.currentGameEngine != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GameGM.instance.currentGameEngine);
        play.Tutorial(Game, engine =>
        {
            CardView card = GamePlay.Accepts(engine) ? GameGM.instance.cardViewPresenter.cardParent.GetComponentsInChildren<CardView>().FirstOrDefault(c => c.attr.isAnswer) : null;
            return card == null ? null : () => GameScenes.Tap(card);
        });
        Assert.Equal(new List<int> { 1, 1 }, play.tutorialProgress);
        Assert.Equal(GameController.GameEngine.normal, GameGM.instance.currentGameEngine);
        Play(play);
        Assert.Equal(11, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong tap and a missed card: each hint as recorded at its recorded time, the
    // cards of their recorded looks on their recorded lines, the taps in order, the miss costing its life, the recorded
    // score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 1, new[] { 1 });
        CardView other = null;
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game))
            && (other = GameGM.instance.cardViewPresenter.cardParent.GetComponentsInChildren<CardView>().FirstOrDefault(c => !Matches(c.attr))) != null, 60 * 60));
        GameScenes.Tap(other);
        Assert.True(Engine.RunUntil(() => GameGM.instance.gameDataModel.currentLife == 1, 60 * 60));
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
        List<GameQuestionDetailRecord> cards = questions.SelectMany(q => q.questionDetailRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            Assert.True(replay.Question(k) >= questions[k].start_time);
            GameQuestionRecord hint = questions[k];
            UnityEngine.UI.Image shown = GamePlay.Get<UnityEngine.UI.Image>(GameGM.instance.hintViewPresenter.currentHints[0], "element");
            Assert.True(hint.correct_color_index == null ? shown.sprite == GameGM.instance.sharedViewPresenter.patternPool[hint.correct_pattern_index.Value]
                : shown.color == GameGM.instance.sharedViewPresenter.colorPool[hint.correct_color_index.Value]);
            foreach (CardView card in GameGM.instance.cardViewPresenter.cardParent.GetComponentsInChildren<CardView>())
            {
                CardAttrRecord drop = cards.Single(c => c.element_index == card.attr.cardID.ToString()).card_attr;
                Assert.Equal((drop.line_index, drop.color_index, drop.pattern_index ?? -1), (card.attr.belongingLineID, card.attr.colorID, card.attr.patternID));
            }
            replay.PlayedBefore(k, questions, record.inputRecords);
            Assert.Equal((record.inputRecords.Take(replay.Inputs).LastOrDefault()?.marks_cumulative ?? 0).ToString(), Replay.Score);   // the score the earlier taps left
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(1, GameGM.instance.gameDataModel.currentLife);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
