/*
 * Persistent singleton that starts a minigame and hands control back to the app. The caller
 * registers callbacks with RegistEvent, supplies an EnterGameVO with SetData, then calls
 * StartGame. StartGame picks an engine mode, unloads the "main" bundle and runs a coroutine that
 * additively loads the game scene and "CommonUI", builds a data dictionary and initializes the
 * game's GameGM through reflection. The restart, continue and tutorial-switch paths rebuild the
 * dictionary and re-initialize without loading scenes. BackToApp and OnNextTraining reload the
 * "main" assets, fire their callbacks, then unload both scenes and clear the session state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;
//游戏启动控制器
public class GameController : MonoBehaviour
{
    public enum GameMode
    {
        PlayGame,               //正常启动游戏
        Tutorial,               //启动游戏新手引导
        RestartGame,            //重玩2
    }
    /// <summary>
    /// Numbering starts at 1, so normal, training and replay are 2, 3 and 4.
    /// </summary>
    public enum GameEngine
    {
        interactiveTutorial = 1,
        normal,
        training,
        replay
    }

    //****Event Parameter****//
    private Action<List<GameObject>> onBackToApp;
    private Action<TrainingGameRecord> onRecordReady;
    private System.Action<List<GameObject>> onNextTraining;
    private System.Action onContinueGame;
    private System.Action<string, List<int>> onTutorialProgressUpdate;
    private System.Action onStartLoadScene;
    public System.Action<TrainingGameEndData> onAfterGameDataProcessFinish;
    //**************************
	
	public static GameController instance;
    
    private EnterGameVO enterGameVO;
    private float _sfxVolume;
    private float _bgmVolume;

    /// <summary>
    /// Both volumes stay 0 until SetSFXVolume or SetBGMVolume is called, and they reach the game
    /// only through GameStartBasicSetupWithBG.
    /// </summary>
    public float sfxVolume { get { return _sfxVolume; } }
    public float bgmVolume { get { return _bgmVolume; } }

    //**********vo*****************/
    private bool isTraining { get { return enterGameVO.isTraining; } }
    /// <summary>
    /// These properties read enterGameVO directly, so each one throws if SetData has not been
    /// called or the session has been cleared by returning to the app.
    /// </summary>
    private string gameName { get { return enterGameVO.gameName; } }
    private bool isTutorial { get { return enterGameVO.isTutorial; } }
    private Sprite gameIcon { get { return enterGameVO.icon; } }
    private List<GameObject> goBG { get { return enterGameVO.bg; } }
    private TrainingProgress currentTrainingProgress { get { return enterGameVO.currentTrainingProgress; } }
    private LocalGameInfo localGameInfo { get { return enterGameVO.localGameInfo; } }
    private int[] tutorialProgress {get {return enterGameVO.tutorialProgress;} }

    /**************************************/
    
    void Awake()
    {
		// The last instance to wake becomes the static instance, and the object survives scene
		// loads so its coroutines and callbacks outlive the game scenes.
		instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Each call replaces all five callbacks, so any argument left out becomes null.
    /// </summary>
    public void RegistEvent(System.Action<TrainingGameRecord> onRecordReady = null,
        System.Action<List<GameObject>> onBackToApp = null,
        System.Action<List<GameObject>> onNextTraining = null,
        System.Action<string, List<int>> onTutorialProgressUpdate = null,
        Action onContinueGame = null)
    {
        this.onBackToApp = onBackToApp;
        this.onRecordReady = onRecordReady;
        this.onNextTraining = onNextTraining;
        this.onTutorialProgressUpdate = onTutorialProgressUpdate;
        this.onContinueGame = onContinueGame;
    }

    public void SetData(EnterGameVO enterGameVO)
    {
        this.enterGameVO = enterGameVO;
    }

    public void StartGame(System.Action onStartLoadScene = null, System.Action onComplete = null, bool isReplay = false)
    {
        // Replay overrides every other flag; otherwise tutorial wins over training, e.g.
        // isTutorial true with isTraining true gives interactiveTutorial.
        GameEngine gameEngine;
        if (!isReplay)
        {
            if (!isTutorial)
            {
                if (!isTraining)
                {
                    gameEngine = GameEngine.normal;
                }
                else
                {
                    gameEngine = GameEngine.training;
                }
            }
            else
            {
                gameEngine = GameEngine.interactiveTutorial;
            }
        }
        else
        {
            gameEngine = GameEngine.replay;
        }
        // The "main" bundle is unloaded before the game loads; BackToApp and OnNextTraining load
        // its assets again.
        AssetBundleManager.UnloadAssetBundle("main");
        OnLoadGameResource(gameName, gameEngine, onStartLoadScene, onComplete);

    }

    private void OnLoadGameResource(string gameName, GameEngine gameEngine, System.Action onStartLoadScene, System.Action onComplete)
    {
        // The collection runs before UnloadUnusedAssets so that assets whose managed references
        // have just been dropped can also be freed.
        GC.Collect();
        Resources.UnloadUnusedAssets();
        StartCoroutine(_StartGame(gameName, gameEngine, onStartLoadScene, onComplete));
    }

    public IEnumerator _StartGame(string gameName, GameEngine gameEngine, System.Action onStartLoadScene, System.Action onComplete)
    {
        // The game is found by namespace: gameName "X" needs a type X.GameGM. If gameName is empty
        // or that type is missing, nothing loads but onComplete still runs.
        System.Type GameGM_class = Type.GetType(gameName + ".GameGM");

        if (!string.IsNullOrEmpty(gameName) && GameGM_class != null)
        {
            GameLocalData.LoadSetting(gameName);

            Time.timeScale = 1f;

            if (onStartLoadScene != null)
                onStartLoadScene();
            //开始进入黑幕动态等待画面
            float lastTime = Time.unscaledTime;
            // Holds for 0.5 seconds of unscaled time, so the wait does not depend on
            // Time.timeScale.
            while (lastTime + 0.5f > Time.unscaledTime)
            {
                yield return null;
            }

            // Both scenes start loading before either is awaited, so they load side by side.
            AsyncOperation load1 = SceneManager.LoadSceneAsync(gameName, LoadSceneMode.Additive);
            AsyncOperation load2 = SceneManager.LoadSceneAsync("CommonUI", LoadSceneMode.Additive);

            yield return load1;
            yield return load2;

            SceneManager.SetActiveScene(SceneManager.GetSceneByName("CommonUI"));
            // The game scene is set last, so it ends up as the active scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(gameName));

            Debug.Log("game scene loaded");

            //场景加载完后重新设置设计缩放
            ScreenScaler.AutoScale();

            Dictionary<string, object> datas = null;
            GameStartBasicSetupWithBG(out datas);

            // The GameGM type is looked up again from localGameInfo.name, not from the gameName
            // parameter.
            InitGameGM(localGameInfo.name, gameEngine, datas);

            // One frame passes after initialization before onComplete fires.
            yield return null;
        }

        if (onComplete != null)
            onComplete();
    }

    //**********Event*********//
    public void TutSwitchToGame()
    {
		// Unlike _StartGame, this reuses the already loaded scenes and adds no backgrounds or
		// audio settings to the data.
		Dictionary<string, object> datas;
        GameStartBasicSetup(out datas);

		GameEngine gameEngine;
		if (!isTraining)
		{
			gameEngine = GameEngine.normal;
		} else {
			gameEngine = GameEngine.training;
		}

        InitGameGM(localGameInfo.name, gameEngine, datas);

    }

    public void OnEngineRestart(GameEngine engine)
    {
        // onContinueGame runs before the data is rebuilt and the GameGM is re-initialized with the
        // given engine.
        if (onContinueGame != null)
            onContinueGame();
		
        Dictionary<string, object> datas;
        GameStartBasicSetup(out datas);

        InitGameGM(localGameInfo.name, engine, datas);
    }

    public void OnContinueTraining()
    {
        if (onContinueGame != null)
            onContinueGame();

        Dictionary<string, object> datas;
        GameStartBasicSetup(out datas);

        InitGameGM(localGameInfo.name, GameEngine.training, datas);
    }

    private void GameStartBasicSetup(out Dictionary<string, object> datas)
    {
        List<int> copyTutorialProgress = null;
        if (tutorialProgress != null)
        {
            // Copying gives the game its own list, so changes to it leave the VO array untouched.
            copyTutorialProgress = new List<int>(tutorialProgress);
        }
        datas = new Dictionary<string, object>()
		{
			{"currentTrainingProgress", currentTrainingProgress},
			{"tutorialProgress", copyTutorialProgress},
			{"levelSetting", GameLocalData.levelSetting},
            {"inGameLevelSetting", GameLocalData.inGameLevelSetting},
            {"_gameIcon",gameIcon},
            {"gameSettings",localGameInfo}
        };
        // The "serverLevel" key holds unlockLevel, together with unlockFactor, in level-select
        // mode, and endLevel otherwise.
        if (enterGameVO.isLevelSelect)
        {
            datas.Add("serverLevel", enterGameVO.unlockLevel);
            datas.Add("unlockFactor", enterGameVO.unlockFactor);
        }
        else
        {
            datas.Add("serverLevel", enterGameVO.endLevel);
        }

    }

    private void GameStartBasicSetupWithBG(out Dictionary<string, object> datas)
    {
        GameStartBasicSetup(out datas);
        // The audio settings take the current volumes at this moment; later volume changes are not
        // passed on to the game.
        GameAudioSettings gameAudioSettings = new GameAudioSettings()
        {
            sfxVolume = _sfxVolume,
            bgmVolume = _bgmVolume
        };
        datas.Add("backgrounds", goBG);
        datas.Add("gameAudioSettings", gameAudioSettings);
    }

    private void InitGameGM(string gameName, GameEngine gameEngine, Dictionary<string, object> datas)
    {
        // Closes GameGMBase<> over the game's GameGM type and reads its static instance property,
        // which must implement IGameGMInit; if the type is not found, MakeGenericType throws.
        System.Type GameGM_class = Type.GetType(gameName + ".GameGM");
        System.Type Controller_Class_generic = typeof(GameGMBase<>);
        System.Type Controller_Class = Controller_Class_generic.MakeGenericType(GameGM_class);
        IGameGMInit gameGMInit = Controller_Class.GetProperty("instance").GetValue(null, null) as IGameGMInit;
        gameGMInit.Init(gameEngine, datas);
    }

    public void RecordReady(TrainingGameRecord record)
    {
        // Save runs before the callback receives the record.
        Save(record);
        if (onRecordReady != null)
        {
            onRecordReady(record);
        }
    }

    //***********Data**********//
    public void Save(TrainingGameRecord _record)
    {

    }


    //***********UI***********//
    private void OnLoadMainSceneResource()
    {
        GC.Collect();
        Resources.UnloadUnusedAssets();
        // Unloading both scenes and clearing the VO ends the session; the VO-backed properties
        // then throw until SetData is called again.
        SceneManager.UnloadSceneAsync("CommonUI");
        SceneManager.UnloadSceneAsync(localGameInfo.name);
        enterGameVO = null;
        onBackToApp = null;
        onRecordReady = null;
        onNextTraining = null;
        Time.timeScale = 1;
    }

    public void BackToApp()
    {
        // The callback reads goBG before OnLoadMainSceneResource clears enterGameVO; reversing
        // that order would make goBG throw.
        AssetBundleManager.Instance.LoadAllAssetAsyncCallback("main", typeof(UnityEngine.Object), (objects) =>
        {
            if (onBackToApp != null)
            {
                onBackToApp(goBG);
            }
            OnLoadMainSceneResource();
        });

    }

    public void OnNextTraining()
    {
        AssetBundleManager.Instance.LoadAllAssetAsyncCallback("main", typeof(UnityEngine.Object), (objects) =>
        {
            if (onNextTraining != null)
            {
                onNextTraining(goBG);
            }
            OnLoadMainSceneResource();
        });
    }

    public void OnTutorialProgressUpdate(List<int> tutorialProgress)
    {
        if (onTutorialProgressUpdate!=null)
        {
            // The current game's name is added so the receiver knows which game's progress
            // changed.
            onTutorialProgressUpdate(localGameInfo.name, tutorialProgress);
        }
    }

    public void SetAfterGameData(TrainingGameEndData trainingData)
    {
        if (onAfterGameDataProcessFinish != null)
            onAfterGameDataProcessFinish(trainingData);
    }

    //背景音乐 SFX
    public void SetSFXVolume(float targetVolume)
    {
        // Clamped to the range 0 to 1, e.g. 1.5 gives 1 and -0.2 gives 0.
        _sfxVolume = Mathf.Clamp01(targetVolume);
    }

    public void SetBGMVolume(float targetVolume)
    {
        _bgmVolume = Mathf.Clamp01(targetVolume);
    }
}
