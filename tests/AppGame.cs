using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PublicEnum;

// A game as the app runs it: Ann signs in and starts the game from its splash — from the games page, or in
// training from the training page as today's first game; the test plays it (its Play with Ended) to the result screen,
// then leaves it or plays again in place.
sealed class AppGame : AppSession
{
    readonly string game;
    readonly bool training;
    readonly MemberRecord ann;
    readonly int earlier;

    // Ann has been through the game's tutorial (tutorialProgress), plays it at level (her last record's end level, and a
    // level select's unlock level) and has pro time for a pro game; in training, today's target holds the game first,
    // reached at trainingTarget marks.
    public AppGame(string game, int level, int[] tutorialProgress, int? trainingTarget = null)
    {
        this.game = game;
        training = trainingTarget != null;
        LocalGameInfo info = Array.Find(new GameData().training_infos, i => i.name == game);
        ann = Member();
        ann.TutorialProgress[game] = new JArray(tutorialProgress);
        JObject last = Record(ann, game, DateTime.Now.AddDays(-1), level);
        if (info.isLevelSelect) last["unlock_level"] = level;
        ann.GameRecords.Add(last);
        earlier = ann.GameRecords.Count;
        if (info.isPro) ann.premium_expiry = DateTime.Now.AddDays(30);
        if (training)
        {
            Answered(ann, DateTime.Now, "happy", "8");
            var games = new[] { game, "m013_clickbyorder", "a009_insect", "e002_ice", "f003_pietmondrianmansion" }.Distinct().Take(4);
            JObject target = Target(ann, DateTime.Now, 5, games.Select(g => (g, 0f)).ToArray());
            target["progresses"][0]["target"] = trainingTarget;
            ann.TrainingTargets.Add(target);
        }
        SignIn(closeWelcome: !training);
        GameScenes.Register(game);
        if (training)
        {
            TrainingPageView page = Shown<TrainingPageView>();
            Assert.True(Until(() => page.btnSubmit.gameObject.activeInHierarchy && page.txtSubmit.text == "繼續", 600));
            Tap(page.btnSubmit, 300);
        }
        else
        {
            OpenPage(MenuBarButtonType.game);
            GamePageView page = Shown<GamePageView>();
            Tap(page.tabButtonGroup.GetComponentsInChildren<FilterButton>()[(int)Enum.Parse<ScopeKeyShort>(info.scope)].button, 60);
            Tap(page.gameButtonGruop.GetComponentsInChildren<GameButton>().First(b => b.gameInfoGroupVO.localTrainingInfo.name == game).btnGameButton);
        }
        Assert.True(Until(() => Shown<GameSplashView>() != null, 600));
        Tap(Shown<GameSplashView>().btnStart, 300);
        Assert.True(Until(() => GamePlay.GM(game) != null && GamePlay.Get<GameController.GameEngine>(GamePlay.GM(game), "currentGameEngine")
            == (training ? GameController.GameEngine.training : GameController.GameEngine.normal)));
    }

    // The game has handed its record to the app and has the app's end data: the result screen comes.
    public bool Ended() => GamePlay.GM(game) != null && GamePlay.Engine_(game) is MonoBehaviour engine && GamePlay.Get<bool>(engine, "receivedGameEndDataFromApp");

    // The records of this game the app has uploaded.
    public List<JObject> Uploaded => ann.GameRecords.Skip(earlier).ToList();

    // The result screen's left button (its label given): the game starts again in place.
    public void PlayAgain(string label)
    {
        ResultPopupView result = GamePlay.Result();
        Text text = result.btnLeft.GetComponentInChildren<Text>();
        Assert.True(Until(() => text.text == label && GamePlay.UI.uiBlocker.blocksRaycasts), text.text);
        GamePlay.Press(result, "btnLeft");
        Assert.True(Until(() => !Ended()));
    }

    // The result screen's exit: the record the game kept is on the backend, the game's scenes are gone and Ann is back on
    // the page she started from.
    public void Leave()
    {
        object model = GamePlay.Get<object>(GamePlay.GM(game), "gameRecordModel");
        var kept = (TrainingGameRecord)model.GetType().GetProperty("record", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly).GetValue(model);
        GamePlay.Press(GamePlay.Result(), "btnRight");
        Assert.True(Until(() => MainPage() && (training ? Shown<TrainingPageView>() : (Component)Shown<GamePageView>()) != null), string.Join("\n", Engine.Exceptions));
        Engine.RunFrames(300);
        Assert.True(GamePlay.GM(game) == null && GamePlay.UI == null, string.Join("\n", Engine.Exceptions));
        JObject uploaded = Uploaded.Last();
        Assert.Equal((kept.marks, kept.end_level), ((int?)uploaded["marks"], (int?)uploaded["end_level"]));
    }
}
