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
    // first) until the record is handed over.
    internal static void Play(GamePlay play, bool right = true) => Play(() => play.records.Count > 0, right);

    internal static void Play(System.Func<bool> ended, bool right = true)
    {
        while (!ended())
        {
            Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)) || ended(), 60 * 60));
            if (ended()) break;
            if (GameGM.instance.flipButtonView.flipInstantly.activeSelf) GameScenes.Tap(GameGM.instance.flipButtonView);
            List<CardView> cards = GameGM.instance.cardViewPresenter.listOfCards;
            CardView card = cards.Where(c => !c.opened && (c.attr.type != 0) == right).OrderBy(c => c.attr.type).First();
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

    // The launcher's replay of a game with a fire card turned over in its first question: each question's cards as
    // recorded, the taps in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 5, new[] { 1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GamePlay.Accepts(GamePlay.Engine_(Game)), 60 * 60));
        GameScenes.Tap(GameGM.instance.flipButtonView);
        CardView fire = GameGM.instance.cardViewPresenter.listOfCards.First(c => c.attr.type == 0);
        GameScenes.Tap(fire);
        Assert.True(Engine.RunUntil(() => fire.opened, 10));
        Play(play);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();

        var replay = new Replay(Game);
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            Assert.Equal(questions[k].questionDetailRecords.Select(d => (d.card_attr.type, d.card_attr.pos_index)), GameGM.instance.cardViewPresenter.listOfCards.Select(c => (c.attr.type, c.attr.pos_index)));
            replay.PlayedBefore(k, questions, record.inputRecords);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
