using System.Collections.Generic;
using System.Linq;
using m006_memorycard;
using StandIn;
using Xunit;

// m006: the cards show, then turn over; the player turns over every pair (or set) of a kind, leaving the fire cards.
public class m006_memorycardTests
{
    const string Game = "m006_memorycard";

    // Closes the shown cards with a tap on the screen, then turns the cards over kind by kind (or, wrong, a fire card
    // first, or where fire(question, cards turned in it) says so) until the record is handed over.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true) => Play(ended, (question, turned) => !right);

    internal static void Play(System.Func<bool> ended, System.Func<int, int, bool> fire)
    {
        while (!ended())
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            if (GameGM.instance.flipButtonView.flipInstantly.activeSelf) GameScenes.Tap(GameGM.instance.flipButtonView);
            List<CardView> cards = GameGM.instance.cardViewPresenter.listOfCards;
            bool wrong = fire(GameGM.instance.gameDataModel.currentQuestion, cards.Count(c => c.opened));
            CardView card = cards.Where(c => !c.opened && (c.attr.type == 0) == wrong).OrderBy(c => c.attr.type).First();
            GameScenes.Tap(card);
            Assert.True(Engine.RunUntil(() => card.opened, 10));
        }
    }

    [Fact]
    public void NormalGameAllRightScoresThreeStarsAndGoesUpALevel()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Play(app.Ended);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.Equal(record.marks, GameGM.instance.gameDataModel.currentScore);
        Assert.Equal(3, record.star);
        Assert.Equal((5, 6), (record.start_level, record.end_level));
        Assert.Equal("9", record.stats[0].value);
        app.Leave();
        // Every statistic sent with the record is a count, where more is better.
        Assert.All(app.Uploaded.Last()["stats"], s => Assert.True((bool)s["isLargerBetter"]));
        Assert.Empty(Engine.Exceptions);
    }

    // A first question lost on a fire card leaves the card layout's level where it was; it rises after every second
    // question won.
    [Fact]
    public void NormalGameLevelRisesOnlyAfterQuestionsWon()
    {
        using var app = new AppGame(Game, 5, new[] { 1 });
        Play(app.Ended, (question, turned) => question == 0);
        List<int> levels = GameGM.instance.gameRecordModel.record.stageRecords.SelectMany(s => s.questionRecords).Select(q => q.level).ToList();
        Assert.Equal(new[] { 2, 2, 2, 3, 3, 4, 4, 5, 5 }, levels);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingLostOnFireCardsGoesDownALevelThenContinues()
    {
        using var app = new AppGame(Game, 5, new[] { 1 }, trainingTarget: 800);
        Play(app.Ended, right: false);
        TrainingGameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        Assert.Equal((0, 0, 4), (record.marks, record.star, record.end_level));
        Assert.Equal(3, GameGM.instance.gameDataModel.wrongQuestion);
        app.PlayAgain("繼續訓練");
        Play(app.Ended);
        app.Leave();
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = GamePlay.FirstPlay(Game, 5, engine =>
        {
            int step = GamePlay.Get<int>(engine, "tutStepNum");
            if (step == 3 && GameGM.instance.flipButtonView.flipInstantly.activeSelf) return () => GameScenes.Tap(GameGM.instance.flipButtonView);
            if (!GamePlay.Accepts(engine)) return null;
            return () => GameScenes.Tap(GameGM.instance.cardViewPresenter.listOfCards[new[] { 0, 3, 1, 4 }[step - 4]]);
        });
        Assert.Equal(new List<int> { 1 }, play.tutorialProgress);
        Play(play);
        Assert.Equal(5, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of Ann's third game in a row from the games list, whose second question ends on a fire card
    // turned first and whose fourth on one turned after a right card (late in the app's run its waits took other frame
    // counts than the launcher's): each question's cards as recorded once the one before has closed, the taps in order,
    // the score each question left, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        using var app = new AppGame(Game, 2, new[] { 1 });
        Play(app.Ended);
        app.PlayAgain("");
        Play(app.Ended);
        app.PlayAgain("");
        Play(app.Ended, (question, turned) => question == 1 && turned == 0 || question == 3 && turned == 1);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].questionDetailRecords.Select(d => (d.card_attr.type, d.card_attr.pos_index)), GameGM.instance.cardViewPresenter.listOfCards.Select(c => (c.attr.type, c.attr.pos_index)));
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
