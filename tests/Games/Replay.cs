using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The developer launcher's replay of a game just played: the record the game's record model keeps, written where a
// developer puts it (StreamingAssets/test_record.json); the launcher (init -> Main) with the game's scene, the game
// chosen and CallReplay pressed; what reaches the app meanwhile (nothing should).
sealed class Replay
{
    public readonly List<string> toApp = new List<string>();
    public readonly MonoBehaviour engine;
    readonly string game;

    public Replay(string game)
    {
        this.game = game;
        object model = GamePlay.Get<object>(GamePlay.GM(game), "gameRecordModel");
        object record = model.GetType().GetProperty("record", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).GetValue(model);
        Directory.CreateDirectory(Application.streamingAssetsPath);
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "test_record.json"), PelraVio.JsonHandler.Serialize(record));

        Engine.Reset();
        GameScenes.Register(game);
        GameScenes.RegisterLauncher();
        UnityEngine.SceneManagement.SceneManager.LoadScene("init");
        Main main = null;
        Assert.True(Engine.RunUntil(() => (main = Object.FindObjectOfType<Main>()) != null && main.title.text != "", 10));
        main.dropdownGameScene.value = main.dropdownGameScene.options.FindIndex(o => o.text == game);
        main.CallReplay();
        GameController.instance.RegistEvent(r => toApp.Add("record"), bg => toApp.Add("back"), bg => toApp.Add("next"), (n, p) => toApp.Add("tutorial"), () => toApp.Add("continue"));
        Assert.True(Engine.RunUntil(() => GamePlay.GM(game) != null && GamePlay.Engine_(game) != null, 120));
        Assert.Equal(GameController.GameEngine.replay, GamePlay.Get<GameController.GameEngine>(GamePlay.GM(game), "currentGameEngine"));
        engine = GamePlay.Engine_(game);
    }

    // Runs until the replay has shown recorded question k (in record order), then returns the game time.
    public float Question(int k)
    {
        Assert.True(Engine.RunUntil(() => GamePlay.Get<List<bool>>(engine, "questionReadyList")?.Count > k && GamePlay.Get<List<bool>>(engine, "questionReadyList")[k], 60 * 120),
                    "question " + k + " never showed");
        return (float)GamePlay.GM(game).GetType().GetMethod("GetUnscaledGameTime").Invoke(GamePlay.GM(game), null);
    }

    // The inputs played so far.
    public int Inputs => GamePlay.Get<int>(engine, "inputDetailNum");

    // The score on the HUD.
    public static string Score => GamePlay.Get<Text>(GamePlay.Get<ScoreView>(GamePlay.UI.hud, "scoreView"), "scoreText").text;

    // At recorded question k: the inputs of the earlier questions have played, no more (inputs play in order); with
    // score, the HUD shows the score the earlier answers left.
    public void PlayedBefore(int k, IReadOnlyList<GameQuestionRecordBase> questions, IEnumerable<GameInputRecordBase> inputs, bool score = false)
    {
        Assert.Equal(inputs.Count(i => questions.ToList().FindIndex(q => q.stage_index == i.stage_index && q.question_index == i.question_index) < k), Inputs);
        if (score)
            Assert.Equal((k == 0 ? 0 : questions[k - 1].marks_cumulative).ToString(), Score);
    }

    // Runs until the replay has played every recorded question and input and shows its end state; nothing reached the app.
    public void End()
    {
        Assert.True(Engine.RunUntil(() => GamePlay.Get<bool>(engine, "finishAllRecord") && GamePlay.Get<GameObject>(GamePlay.UI, "gameEndStatePopup").activeSelf, 60 * 300),
                    "the replay never ended");
        Engine.RunFrames(120);
        Assert.Empty(toApp);
    }
}
