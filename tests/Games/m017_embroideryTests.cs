/*
 * Drives the 1-back embroidery game through the test harness and checks what it records. The Play
 * loop waits for each question, compares the embroidery on screen with the one seen before it, and
 * taps Same or Different; each test decides which questions get a wrong tap or no tap. The tests
 * then check the game record and score, tutorial progress and views, the continued training round,
 * and the launcher's replay question by question. Look reduces the presenter to a string, so two
 * embroideries are equal only when all four parts match. Every test ends by asserting that the
 * engine raised no exceptions.
 */
using System;
using System.Linq;
using m017_embroidery;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// m017 (1-back): each new embroidery is the same as the one before it or not; the player answers Same (left) or
// Different (right).
public class m017_embroideryTests
{
    const string Game = "m017_embroidery";

    // What the player sees of the embroidery: the cloth's colour and the three layers.
    static string Look(EmbroideryViewPresenter p)
        => $"{p.embroItem.bg.color} {p.bgList.IndexOf(p.embroItem.bg.sprite)} {p.mgList.IndexOf(p.embroItem.mg.sprite)} {p.fgList.IndexOf(p.embroItem.fg.sprite)}";

    // Remembers each embroidery and answers whether the next is the same (wrong where wrong(question), not at all where
    // idle(question)).
    static void Play(GamePlay play, Func<int, bool> wrong, Func<int, bool> idle) => Play(() => play.records.Count > 0, wrong, idle);

    /// <summary>
    /// Each pass waits up to 60 * 60 frames for the engine to accept input, then answers and waits
    /// for it to stop accepting, so each pass of q covers one question.
    /// </summary>
    static void Play(Func<bool> ended, Func<int, bool> wrong, Func<int, bool> idle)
    {
        // There is no earlier look before the first question, so shown starts as null and is
        // filled only while waiting.
        string previous = null;
        for (int q = 0; !ended(); q++)
        {
            MonoBehaviour engine = null;
            // Starts from the look answered last time; while input is closed, the embroidery on
            // screen overwrites it, so shown is the last one seen before the question opened.
            string shown = previous;
            Assert.True(Engine.RunUntil(() =>
            {
                if (ended()) return true;
                if (GameGM.instance == null || !GamePlay.Accepts(engine = GamePlay.Engine_(Game)))
                {
                    if (GameGM.instance?.embroideryViewPresenter.embroInTheScreen == true) shown = Look(GameGM.instance.embroideryViewPresenter);
                    return false;
                }
                return true;
            }, 60 * 60));
            if (ended()) break;
            EmbroideryViewPresenter embro = GameGM.instance.embroideryViewPresenter;
            string now = Look(embro);
            // With no tap, the question must close by itself within 60 * 10 frames.
            if (idle(q))
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 60 * 10));
            else
            {
                // The comparison picks Same (left) when the looks match and Different (right) when
                // they differ; wrong(q) being true flips that choice.
                GameScenes.Tap((now == shown) != wrong(q) ? embro.leftButton : embro.rightButton);
                Assert.True(Engine.RunUntil(() => !GamePlay.Accepts(engine), 10));
            }
            // The answered look becomes the starting point for the next question's shown.
            previous = now;
        }
    }

    [Fact]
    public void NormalGameComparesEachEmbroideryWithThePreviousOne()
    {
        using var app = new AppGame(Game, 12, new[] { 1, 1 });
        Play(app.Ended, q => q == 3, q => q == 7);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        var questions = record.stageRecords.Single().questionRecords;
        Assert.Equal(19, questions.Count);
        // Level 12: a centre motif from two; a different embroidery changes one to three of its four parts.
        var looks = questions.Select(q => q.questionDetailRecords.Single().embroidery_attr).ToList();
        Assert.All(looks, a => Assert.InRange(a.top_index.Value, 0, 1));
        for (int i = 1; i < looks.Count; i++)
        {
            // Counts how many of the four parts (colour, bottom, middle, top) differ from the
            // previous embroidery.
            int changed = new[] { looks[i].color_index != looks[i - 1].color_index, looks[i].btm_index != looks[i - 1].btm_index,
                                   looks[i].mid_index != looks[i - 1].mid_index, looks[i].top_index != looks[i - 1].top_index }.Count(c => c);
            // correct_ans 0 is the Same answer, so nothing may change; any other answer must
            // change one to three parts.
            if (questions[i].correct_ans == 0) Assert.Equal(0, changed); else Assert.InRange(changed, 1, 3);
        }
        Assert.Contains(questions, q => q.correct_ans == 0);
        Assert.Contains(questions, q => q.correct_ans == 1);
        // The only two answers not right are question 3 (wrong tap) and question 7 (no tap), and
        // both are recorded as false, not null.
        Assert.Equal(new bool?[] { false, false }, questions.Where(q => q.is_correct != true).Select(q => q.is_correct));
        Assert.Null(questions[7].player_ans);
        Assert.False(questions[7].questionDetailRecords[0].is_touched);
        // Right answers at once: 10 + 8 (reaction) + combo 0, 2, 4, 6, 8, 8, ...
        Assert.Equal(60 + 60 + 84 + 7 * 26, record.marks);
        Assert.Equal((3, 12, 13), (record.star, record.start_level, record.end_level));
        // Nineteen questions, one of them untapped, leave 18 taps. The two misses split the right
        // answers into runs of 3, 3 and 11: 18+20+22 twice, then 18+20+22+24 and seven times 26.
        Assert.Equal(18, record.inputRecords.Count);
        app.Leave();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrainingBelowItsTargetContinuesTheSameTraining()
    {
        using var app = new AppGame(Game, 1, new[] { 1, 1 }, trainingTarget: 100000);
        Play(app.Ended, q => q % 2 == 1, q => false);
        GameRecord record = GameGM.instance.gameRecordModel.record;
        Assert.True(record.isTraining);
        // Level 1: no centre motif.
        Assert.All(record.stageRecords[0].questionRecords, q => Assert.Null(q.questionDetailRecords[0].embroidery_attr.top_index));
        app.PlayAgain("繼續訓練");
        // Continuing the training starts the score again from 0.
        Assert.Equal(0, GameGM.instance.gameDataModel.currentScore);
        Play(app.Ended, q => false, q => false);
        app.Leave();
        // Each finished round uploads one record, so the first training and its continuation give
        // two.
        Assert.Equal(2, app.Uploaded.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPlayIsTheTutorialThenTheGame()
    {
        var play = new GamePlay(Game, 1, new[] { -1, -1 });
        // A first play (progress -1) starts in the interactive tutorial once the engine is chosen,
        // within 120 frames.
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GameGM.instance.currentGameEngine != 0, 120));
        Assert.Equal(GameController.GameEngine.interactiveTutorial, GameGM.instance.currentGameEngine);
        // Same for the second embroidery, Different for the third.
        play.Tutorial(Game, engine => !GamePlay.Accepts(engine) ? null : () =>
        {
            EmbroideryViewPresenter embro = GameGM.instance.embroideryViewPresenter;
            // Step 5 asks for Same (left); every other step asks for Different (right).
            GameScenes.Tap(GamePlay.Get<int>(engine, "tutStepNum") == 5 ? embro.leftButton : embro.rightButton);
        });
        // Only tutorial part 1 is marked done; part 2 stays at -1.
        Assert.Equal(new System.Collections.Generic.List<int> { 1, -1 }, play.tutorialProgress);
        Assert.Equal(GameController.GameEngine.normal, GameGM.instance.currentGameEngine);
        Play(play, q => false, q => false);
        Assert.Equal(1, Assert.Single(play.records).start_level);
        Assert.Empty(Engine.Exceptions);
    }

    // Tutorial part 2 shows embroideries with a centre motif; part 1, chosen next from the window, shows none.
    [Fact]
    public void AnEmbroideryWithoutAMotifHidesTheMotifOfTheOneBefore()
    {
        new GamePlay(Game, 11, new[] { -1, -1 });
        Assert.True(Engine.RunUntil(() => GameGM.instance != null && GameGM.instance.currentGameEngine != 0, 120));
        EmbroideryViewPresenter embro = GameGM.instance.embroideryViewPresenter;
        MonoBehaviour engine = GamePlay.Engine_(Game);
        TutorialDialogView dialog = GamePlay.Get<TutorialDialogView>(GamePlay.UI, "tutorialDialogView");
        bool motif = false;
        // The loop ends once tutGoalNum is 0 and tutStepNum is at least 2; the guard fails the
        // test after 30 UI states.
        for (int guard = 0; GamePlay.Get<int>(engine, "tutGoalNum") != 0 || GamePlay.Get<int>(engine, "tutStepNum") < 2; guard++)
        {
            Assert.True(guard < 30);
            TutorialWindowView window = null;
            // Waits for either a question open for input or a tutorial window or dialog with its
            // continue button shown on the common UI.
            Assert.True(Engine.RunUntil(() => GamePlay.Accepts(engine) || GamePlay.Accepts(engine, "commonUI")
                && ((window = GamePlay.UI.tutorWindowList.FirstOrDefault(w => w.windowView.activeSelf)) != null
                    || GamePlay.Get<GameObject>(dialog, "dialog").activeSelf && GamePlay.Get<Button>(dialog, "continueBtn").gameObject.activeInHierarchy), 60 * 30));
            // Notes whether the motif sprite fgList[2] was ever shown enabled along the way.
            motif |= embro.embroItem.fg.sprite == embro.fgList[2] && embro.embroItem.fg.enabled;
            if (GamePlay.Accepts(engine)) GameScenes.Tap(embro.rightButton);
            else if (window == GamePlay.UI.tutorWindowList[1]) GamePlay.Press(window.layoutGroupParent.GetChild(0).GetComponent<TutorialGoalView>(), "playBtn");
            else if (window != null) GamePlay.Press(window, "rightBtn");
            else GamePlay.Press(dialog, "continueBtn");
            // The two frames let the pressed view close, so the next wait does not handle the same
            // window or dialog again.
            Engine.RunFrames(2);
        }
        Engine.RunFrames(2);
        Assert.True(motif);
        // The last embroidery keeps its own bottom and middle, while its motif layer is turned off
        // rather than left showing the earlier one.
        Assert.Equal((embro.bgList[2], embro.mgList[4]), (embro.embroItem.bg.sprite, embro.embroItem.mg.sprite));
        Assert.False(embro.embroItem.fg.enabled);
        Assert.Empty(Engine.Exceptions);
    }

    // The launcher's replay of a game with a wrong answer and a missed question: each embroidery as recorded, the
    // answers in order, the recorded score at the end, nothing to the app.
    [Fact]
    public void ReplayPlaysTheRecordedGameBack()
    {
        var play = new GamePlay(Game, 12, new[] { 1, 1 });
        // Question 3 gets a wrong tap and question 5 none.
        Play(play, q => q == 3, q => q == 5);
        var record = (GameRecord)Assert.Single(play.records);
        var questions = record.stageRecords.Single().questionRecords;

        var replay = new Replay(Game);
        EmbroideryViewPresenter embro = GameGM.instance.embroideryViewPresenter;
        for (int k = 0; k < questions.Count; k++)
        {
            replay.Question(k);
            EmbroideryAttrRecord a = questions[k].questionDetailRecords.Single().embroidery_attr;
            // The recorded colour index is looked up in the presenter's private colorList; a
            // missing top_index is expected to show no sprite from fgList (index -1).
            Assert.Equal((GamePlay.Get<Color[]>(embro, "colorList")[a.color_index.Value], a.btm_index, a.mid_index, a.top_index ?? -1),
                         (embro.embroItem.bg.color, embro.bgList.IndexOf(embro.embroItem.bg.sprite), embro.mgList.IndexOf(embro.embroItem.mg.sprite), embro.fgList.IndexOf(embro.embroItem.fg.sprite)));
            // Also checks the taps and the score left by the questions before k.
            replay.PlayedBefore(k, questions, record.inputRecords, score: true);
        }
        replay.End();
        Assert.Equal(record.inputRecords.Count, replay.Inputs);
        Assert.Equal(record.marks.ToString(), Replay.Score);
        Assert.Empty(Engine.Exceptions);
    }
}
