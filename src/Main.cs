/*
 * Runs a test launcher scene for the mini-games. It fills a dropdown with the game scenes from the
 * build settings and shows the chosen game's entry from the local game table with its level
 * setting version. A difficulty from 1 to 30 can be picked. Every launch button goes through
 * LoadSceneAsync, which builds an EnterGameVO with locally built server data, hands it to
 * GameController and hides the menu root until a back or next callback shows it again. When a game
 * reports its record, OnRecordReady builds end-of-game data from randomly generated past records
 * and the level settings loaded by GameLocalData.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using System.Linq;
using System.Globalization;
using UnityEngine.EventSystems;

public class Main : MonoBehaviour {
    public Text title;
    public Text level_txt;
    /// <summary>
    /// Difficulty passed to the game. Start resets it to 1, and UpLevel and DownLevel keep it
    /// within 1 to 30. It also picks the level setting row for the training target and for the
    /// first generated past record.
    /// </summary>
    public int hardLevel;
    public GameObject root;
    /// <summary>
    /// Built anew by each LoadSceneAsync call and read again by the callbacks GameController fires
    /// later, so those callbacks act on the most recently launched game.
    /// </summary>
    private EnterGameVO enterGameVO;

    /// <summary>
    /// Chooses todayProgress in OnRecordReady for training records: 3 when set, otherwise 0.
    /// </summary>
    public bool isFinalTodayTrainingProgress;


    public Dropdown dropdownGameScene;

    /// <summary>
    /// Name of the scene chosen in the dropdown. It is also the key looked up in training_infos,
    /// PrefabTool and GameLocalData, and an empty value makes LoadSceneAsync return without doing
    /// anything.
    /// </summary>
    public string selectGameName;
    public Button btnDownloadData;

    /// <summary>
    /// Local game table searched by exact name in GetLocalTrainingInfo; a scene without an entry
    /// here shows a not-found title. Each entry's scope letter matches the prefix of its name, and
    /// each carries three ascending default levels starting at 1.
    /// </summary>
    public LocalGameInfo[] training_infos = new LocalGameInfo[]{
		new LocalGameInfo(){name =  "v001_pairing" , t_id=6,scope="v",nameChinese="圖騰拼圖",description="拼切不同的圖騰柱來填滿空牆，\n訓練對視覺空間的敏感度。",hasIdleChecker=true, defaultLevels=new int[3] {1, 8, 15}},
		new LocalGameInfo(){name =  "m006_memorycard", t_id=13,scope="m",nameChinese="記憶森林",description="在短時間內反覆記住卡牌位置，\n訓練短期記憶力。",hasIdleChecker=true, defaultLevels=new int[3] {1, 7, 13}},
		new LocalGameInfo(){name =  "e002_ice", t_id=15,scope="e",nameChinese="雪地破冰",description="尋找含算式答案的冰塊，\n訓練迅速邏輯思考力。",hasIdleChecker=false, defaultLevels=new int[3] {1, 8, 14}},
		new LocalGameInfo(){name =  "l002_antonym", t_id=16,scope="l",nameChinese="泡泡配對",description="配對含相反詞義的氣泡，\n訓練詞彙熟練度。",hasIdleChecker=false, isPro=true, defaultLevels=new int[3] {1, 6, 11}},
		new LocalGameInfo(){name =  "a003_conveyorbelt", t_id=17,scope="a",nameChinese="集運中心",description="將貨物分類到合適的位置，\n訓練多項任務處理能力。",hasIdleChecker=false, isPro=true, isLevelSelect = true, defaultLevels=new int[3] {1, 7, 15}},
		new LocalGameInfo(){name =  "f003_pietmondrianmansion", t_id=18,scope="f",nameChinese="升降機",description="判斷升降機和大樓外牆在顏色和詞義上的一致性，\n訓練快速轉換思考力。",hasIdleChecker=false, defaultLevels=new int[3] {1, 7, 12}},
		new LocalGameInfo(){name =  "m010_hiking" , t_id=19,scope="m",nameChinese="行山用品",description="快速記住曾出現的行山用品，\n訓練短期記憶力。",hasIdleChecker=true, defaultLevels=new int[3] {1, 8, 15}},
		new LocalGameInfo(){name =  "v006_set", t_id=20,scope="v",nameChinese="種菇得菇",description="通過組合不同的蘑菇，\n訓練對視覺空間的判斷力。", isPro=true,  hasIdleChecker=true, defaultLevels=new int[3] {1, 8, 17}},
		new LocalGameInfo(){name =  "a009_insect" ,t_id=21,scope="a",nameChinese="點蟲蟲",description="找出與眾不同的昆蟲，\n訓練專注力及過濾訊息的能力。",hasIdleChecker=true, defaultLevels=new int[3] {1, 8, 16}},
		new LocalGameInfo(){name =  "l003_sailboat" , t_id=22,scope="l",nameChinese="別字風浪",description="選擇正字來協助帆船躲避風浪，\n訓練對文字的辨別能力。",hasIdleChecker=false, defaultLevels=new int[3] {1, 7, 17}},
		new LocalGameInfo(){name =  "e008_fromsmalltobig", t_id=23,scope="e",nameChinese="從小到大",description="從小到大的順序點選標籤，\n訓練迅速邏輯思考力。",hasIdleChecker=true, defaultLevels=new int[3] {1, 7, 14}},
		new LocalGameInfo(){name =  "m013_clickbyorder" , t_id=24,scope="m",nameChinese="點點星光",description="記住星星出現的次序，\n訓練記憶和邏輯思考力。",hasIdleChecker=true, defaultLevels=new int[3] {1, 5, 14}},
		new LocalGameInfo(){name =  "m014_sushimi" , t_id=25,scope="m",nameChinese="迴轉壽司",description="記住曾經出現及點選過的壽司，\n訓練長期記憶力。", isPro=true,hasIdleChecker=true, defaultLevels=new int[3] {1, 7, 15}},
		new LocalGameInfo(){name =  "m015_correctcolor", t_id=26,scope="m",nameChinese="變色燈泡",description="記住不斷變顏色的燈泡，\n訓練短期記憶力。", isPro=true,hasIdleChecker=true, defaultLevels=new int[3] {1, 6, 14}},
		new LocalGameInfo(){name =  "v009_cantseeme", t_id=28,scope="v",nameChinese="下雨天",description="找出特定的雨傘，\n訓練對多重視覺空間的敏感度。",hasIdleChecker=false, defaultLevels=new int[3] {1, 7, 12}},
		new LocalGameInfo(){name =  "f008_colorshape", t_id=29,scope="f",nameChinese="電線桿",description="配對電子和電線桿上的圖案，\n訓練快速轉換思考力。",hasIdleChecker=false, isPro=true, defaultLevels=new int[3] {1, 5, 11}},
		new LocalGameInfo(){name =  "f009_darumaotoshi", t_id=30,scope="f",nameChinese="達摩公仔",description="辨別磚塊上的顏色和圖案，\n訓練快速轉換思考力。",hasIdleChecker=false, defaultLevels=new int[3] {1, 5, 11}},
		new LocalGameInfo(){name =  "v011_mostcolor", t_id=37,scope="v",nameChinese="彩色電視",description="辨別電視畫面的主導顏色，\n訓練色彩辨別的能力。", isPro=true,hasIdleChecker=false, defaultLevels=new int[3] {1, 7, 12}},
		new LocalGameInfo(){name =  "e012_otherhalf", t_id=38,scope="e",nameChinese="魚樂無窮",description="將適當的鯉魚配成一對，\n訓練多項條件處理能力。", isPro=true, hasIdleChecker=false, defaultLevels=new int[3] {1, 6, 11}},
		new LocalGameInfo(){name =  "a013_dropcard", t_id=39,scope="a",nameChinese="昔日光影",description="點選正確的底片，\n訓練對移動物件的即時反應。",hasIdleChecker=false, defaultLevels=new int[3] {1, 7, 16}},
		new LocalGameInfo(){name =  "m017_embroidery", t_id=45,scope="m",nameChinese="中華刺繡",description="辨認不同的刺繡，\n訓練瞬間記憶力。", isPro=true,hasIdleChecker=false, defaultLevels=new int[3] {1, 9, 19}},
		new LocalGameInfo(){name =  "a016_quickeye", t_id=46,scope="a",nameChinese="採蜂蜜",description="採集正確的蜂蜜，\n訓練專注力和過濾訊息的能力。",hasIdleChecker=false, isPro=true, defaultLevels=new int[3] {1, 7, 13}},
	};



    public bool showFPS;
    /// <summary>
    /// Smoothed seconds per frame, updated only while showFPS is on and drawn by OnGUI.
    /// </summary>
    float fpsDeltaTime = 0f;
	// Use this for initialization
	void Start () {
        btnDownloadData.onClick.AddListener(OnClickDataUpdate);
        List<string> scene_names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string build_scene_path = SceneUtility.GetScenePathByBuildIndex(i);
            // Turns a build scene path into a bare name. For "Assets/Games/v001_pairing.unity",
            // dropping the last 6 characters removes ".unity". Cutting after the last '/' of the
            // full path (index 12) then skips the folders and gives "v001_pairing". Launcher and
            // shared scenes are left out of the list.
            string build_scene_name = build_scene_path.Substring(0, build_scene_path.Length - 6).Substring(build_scene_path.LastIndexOf('/') + 1);
            if (build_scene_name == "Start" || build_scene_name == "init" || build_scene_name == "main" || build_scene_name == "CommonUI"){continue;}
            scene_names.Add(build_scene_name);
        }
        List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();
        for (int i = 0; i < scene_names.Count; i++)
        {
            datas.Add(new Dropdown.OptionData(scene_names[i]));
        }
        if (datas.Count > 0)
        {
            dropdownGameScene.AddOptions(datas);
        }
        dropdownGameScene.onValueChanged.AddListener(OnValueChangedDropdownGameScene);

        // Calling the handler directly sets selectGameName and the title for the first entry
        // before any button is pressed.
        OnValueChangedDropdownGameScene(0);

        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        print("Application.persistentDataPath : " + Application.persistentDataPath);
        print("Application.dataPath : " + Application.dataPath);
        print("Application.streamingAssetsPath : " + Application.streamingAssetsPath);
        // Overrides any value set in the inspector, so every run starts at difficulty 1.
        hardLevel = 1;

        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Reads the option text at the given index, loads that game's level settings through
    /// GameLocalData and shows the name, nameChinese and loaded levelSettingVersion. A name missing
    /// from training_infos skips the loading and shows a not-found title.
    /// </summary>
    private void OnValueChangedDropdownGameScene(int index)
    {
        selectGameName = dropdownGameScene.options[index].text;
        LocalGameInfo localGameInfo = GetLocalTrainingInfo(selectGameName);
        if (localGameInfo != null)
        {
            GameLocalData.LoadSetting(selectGameName);
            title.text = selectGameName + " " + localGameInfo.nameChinese + " ";
            title.text += GameLocalData.levelSettingVersion;
        }
        else
        {
            title.text = "LocalGameInfo not found";
        }
    }

    /// <summary>
    /// Same title refresh as the dropdown handler, but it calls GameLocalData.RemoveCache before
    /// loading and reads the dropdown's current value. It runs after OnClickDataUpdate finishes.
    /// </summary>
    void UpdateTitle()
    {
        GameLocalData.RemoveCache();
        selectGameName = dropdownGameScene.options[dropdownGameScene.value].text;
        LocalGameInfo localGameInfo = GetLocalTrainingInfo(selectGameName);
        if (localGameInfo != null)
        {
            GameLocalData.LoadSetting(selectGameName);
            title.text = selectGameName + " " + localGameInfo.nameChinese + " ";
            title.text += GameLocalData.levelSettingVersion;
        }
        else
        {
            title.text = "LocalGameInfo not found";
        }
    }

    void Update()
    {
        if (showFPS)
        {
            UpdateFPSTime();

        }

    }

    /// <summary>
    /// The five launch entry points differ only in the training, tutorial and replay flags they
    /// pass to LoadSceneAsync.
    /// </summary>
    public void StartGame()
    {
        LoadSceneAsync(false, false);
    }
    public void Tutorial()
    {
        LoadSceneAsync(false, true);
    }

    public void Training()
    {
        LoadSceneAsync(true, false);
    }

    public void TrainingTutorial()
    {
        LoadSceneAsync(true, true);
    }

    public void CallReplay()
    {
        LoadSceneAsync(false, false, true);

    }

    /// <summary>
    /// Clamps after incrementing, so pressing at 30 leaves 30, and the label shows the clamped
    /// value; DownLevel clamps the same way at 1.
    /// </summary>
    public void UpLevel()
    {
        hardLevel++;
        if (hardLevel > 30)
        {
            hardLevel = 30;
        }
        level_txt.GetComponent<Text>().text = hardLevel.ToString();
    }

    public void DownLevel()
    {
        hardLevel--;
        if (hardLevel < 1)
        {
            hardLevel = 1;
        }
        level_txt.GetComponent<Text>().text = hardLevel.ToString();
    }

    /// <summary>
    /// Sets the start level from the text label of the UI object just clicked. int.Parse throws a
    /// FormatException if that label is not an integer.
    /// </summary>
    public void SelectLevel()
    {
        init.instance.startLevel = int.Parse(
            EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text
        );

    }

    /// <summary>
    /// Builds a fresh EnterGameVO with the icon, cloned backgrounds and a ServerGameInfo holding
    /// only the current hardLevel. It then registers this object's callbacks and asks
    /// GameController to start. The root menu is hidden here and shown again by OnBackToApp or
    /// OnNextTraining.
    /// </summary>
    public void LoadSceneAsync(bool is_training_mode, bool is_tutorial, bool is_replay = false)
    {


        if (string.IsNullOrEmpty(selectGameName))
        {
            return;
        }
        root.SetActive(false);

        enterGameVO = new EnterGameVO();

        enterGameVO.icon = PrefabTool.GetIcon(selectGameName);
        if (enterGameVO.bg == null)
        {
            enterGameVO.bg = new List<GameObject>();
        }
        // The backgrounds are instantiated as new scene objects, so the game receives those clones
        // rather than the prefabs.
        List<GameObject> gos = PrefabTool.GetBackgrounds(selectGameName);
        for (int i = 0; i < gos.Count; i++)
        {
            enterGameVO.bg.Add(Instantiate(gos[i]));
        }

        enterGameVO.isTutorial = is_tutorial;

        enterGameVO.gameSplashVO = new GameSplashVO();

        enterGameVO.gameSplashVO.gameInfoGroupVO = new GameInfoGroupVO();
        enterGameVO.gameSplashVO.gameInfoGroupVO.localTrainingInfo = GetLocalTrainingInfo(selectGameName);
        enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo = new ServerGameInfo();
        // The conveyor belt game, the only entry marked isLevelSelect, gets the level passed
        // twice; every other game gets the one-argument form.
        if (selectGameName == "a003_conveyorbelt")
        {
            enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.CreateNonUploadGameLevel(hardLevel, hardLevel);
        } else {
            enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.CreateNonUploadGameLevel(hardLevel);
        }

        // A one-element tutorial progress array; OnTutorialProgressUpdate replaces it with
        // whatever the game reports.
        enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.tutorial_progress = new int[1];


        // The capacity of 30000 only reserves space: the list starts empty, so no top score exists
        // yet.
        enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.top_score = new List<int>(30000);

        // Only training launches get a target from GetTrainingProgress; other launches leave
        // trainingProgress as the new GameSplashVO set it.
        if (is_training_mode)
        {
            enterGameVO.gameSplashVO.trainingProgress = GetTrainingProgress();
        }



        GameController.instance.SetBGMVolume(0.5f);
        GameController.instance.SetSFXVolume(0.35f);
        GameController.instance.SetData(enterGameVO);

        // The callbacks are registered on every launch, before StartGame, so the game can report
        // records, tutorial steps and exits back to this launcher.
        GameController.instance.RegistEvent(OnRecordReady, OnBackToApp, OnNextTraining, OnTutorialProgressUpdate);

        GameController.instance.StartGame(
            OnStartLoadScene,
            OnCompleteLoadScene,
            is_replay
        );
    }

    private void OnStartLoadScene()
    {
    }

    private void OnCompleteLoadScene()
    {
    }

    private void OnBackToApp(List<GameObject> go)
    {
        root.SetActive(true);
    }

    private void OnNextTraining(List<GameObject> go)
    {
        root.SetActive(true);
    }

    /// <summary>
    /// Puts the finished game's record in front of ten randomly generated records and takes the
    /// highest marks of all eleven as highestSelfScore. For training runs it sets endProgress to
    /// marks over the target; for example, 90 marks against a target of 120 gives 0.75. It then
    /// stores the record's levels in ServerGameInfo and passes the data to GameController.
    /// </summary>
    private void OnRecordReady(TrainingGameRecord trainingGameRecord)
    {
        TrainingGameEndData trainingGameEndData = new TrainingGameEndData();
        trainingGameEndData.lastTrainings = GetTenLocalLastTrainingLevel(hardLevel);
        trainingGameEndData.lastTrainings.Insert(0, trainingGameRecord);
        int highestSelfScore = 0;
        for (int i = 0; i < trainingGameEndData.lastTrainings.Count; i++)
        {
            if (trainingGameEndData.lastTrainings[i].marks.Value > highestSelfScore)
            {
                highestSelfScore = trainingGameEndData.lastTrainings[i].marks.Value;
            }
        }
        trainingGameEndData.highestSelfScore = highestSelfScore;

        // isTraining is nullable; a record without a value leaves the progress fields as the new
        // TrainingGameEndData set them, like a non-training record.
        if (trainingGameRecord.isTraining.HasValue)
        {
            if (trainingGameRecord.isTraining.Value)
            {
                trainingGameEndData.startProgress = 0;
                trainingGameEndData.endProgress = ((float)trainingGameRecord.marks.Value / (float)enterGameVO.currentTrainingProgress.target.Value);
                if (!isFinalTodayTrainingProgress)
                {
                    trainingGameEndData.todayProgress = 0;
                }
                else
                {
                    trainingGameEndData.todayProgress = 3;
                }

            }
        }

        // Replaces the level info with the record's end_level, unlock_level and unlock_factor, so
        // later reads of ServerGameInfo see the levels this run ended with.
        enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.CreateNonUploadGameLevel(trainingGameRecord.end_level, trainingGameRecord.unlock_level, trainingGameRecord.unlock_factor);

        GameController.instance.SetAfterGameData(trainingGameEndData);
    }

    /// <summary>
    /// Linear search returning the first entry whose name equals game_name exactly, or null when
    /// none does.
    /// </summary>
    public LocalGameInfo GetLocalTrainingInfo(string game_name)
    {
        for (int i = 0; i < training_infos.Length; i++)
        {
            if (training_infos[i].name == game_name)
            {
                return training_infos[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The first record uses the given level and the others a random level from 1 to 29, because
    /// the int overload of Random.Range excludes its maximum. A record gets random marks in [0,
    /// MaxScore) only when levelSetting has a row for its level string with a MaxScore key.
    /// </summary>
    public List<TrainingGameRecord> GetTenLocalLastTrainingLevel(int level)
    {
        List<TrainingGameRecord> trainingGameRecords = new List<TrainingGameRecord>();
        for (int i = 0; i < 10; i++)
        {
            TrainingGameRecord trainingGameRecord = new TrainingGameRecord();
            if (i == 0)
            {
                trainingGameRecord.end_level = level;
                trainingGameRecords.Add(trainingGameRecord);
            }
            else
            {
                trainingGameRecord.end_level = UnityEngine.Random.Range(1, 30);
                trainingGameRecords.Add(trainingGameRecord);
            }
            if (GameLocalData.levelSetting.ContainsKey(trainingGameRecords[i].end_level.ToString()))
            {
                if (GameLocalData.levelSetting[trainingGameRecords[i].end_level.ToString()].ContainsKey("MaxScore"))
                {
                    trainingGameRecords[i].marks = UnityEngine.Random.Range(0, int.Parse(GameLocalData.levelSetting[trainingGameRecords[i].end_level.ToString()]["MaxScore"]));
                }

            }
        }
        return trainingGameRecords;
    }

    /// <summary>
    /// Target is MaxScore times Excellent for the current hardLevel, rounded down: MaxScore 200 and
    /// Excellent 0.65 give 130. Excellent is parsed with the invariant culture, so a '.' decimal
    /// point reads the same under any device locale. If the row or either key is missing, target
    /// keeps its constructed value.
    /// </summary>
    public TrainingProgress GetTrainingProgress()
    {
        TrainingProgress trainingProgress = new TrainingProgress();
        if (GameLocalData.levelSetting.ContainsKey(hardLevel.ToString()) &&
            GameLocalData.levelSetting[hardLevel.ToString()].ContainsKey("MaxScore") &&
            GameLocalData.levelSetting[hardLevel.ToString()].ContainsKey("Excellent"))
        {
            trainingProgress.target = Mathf.FloorToInt((int.Parse(GameLocalData.levelSetting[hardLevel.ToString()]["MaxScore"]) * float.Parse(GameLocalData.levelSetting[hardLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture)));
        }
        trainingProgress.progress = 0;
        trainingProgress.t_name = enterGameVO.localGameInfo.name;

        return trainingProgress;
    }

    /// <summary>
    /// Called by GameController as the game advances its tutorial; the list is copied into the
    /// ServerGameInfo array of the current launch.
    /// </summary>
    public void OnTutorialProgressUpdate(string gameName, List<int> tutorialProgress)
    {
        enterGameVO.gameSplashVO.gameInfoGroupVO.serverGameInfo.tutorial_progress = tutorialProgress.ToArray();
    }

    /// <summary>
    /// Hides the download button while GameLocalData.DataUpdate runs for the selected game, then
    /// shows it and refreshes the title in the completion callback. With no game selected, it only
    /// shows the button and refreshes.
    /// </summary>
    void OnClickDataUpdate()
    {
        if (!string.IsNullOrEmpty(selectGameName))
        {
            btnDownloadData.gameObject.SetActive(false);
            GameLocalData.DataUpdate(selectGameName, () => {
                btnDownloadData.gameObject.SetActive(true);
                UpdateTitle();
            });
        }
        else
        {
            btnDownloadData.gameObject.SetActive(true);            
            UpdateTitle();
        }
    }



    void UpdateFPSTime()
    {
        // Exponential moving average with weight 0.1: a stored 0.016 s and a 0.026 s frame give
        // 0.017 s, so single spikes barely move the readout. Unscaled time keeps it independent of
        // Time.timeScale.
        fpsDeltaTime += (Time.unscaledDeltaTime - fpsDeltaTime) * 0.1f;
    }
    /// <summary>
    /// Draws the readout in the top-right corner. Sizes come from integer arithmetic on screen
    /// height; for example, 1080 gives a rect 21 pixels high and font size 43.
    /// </summary>
    void OnGUI()
    {
        if (showFPS)
        {
            int w = Screen.width, h = Screen.height;
            GUIStyle style = new GUIStyle();
            Rect rect = new Rect(0, 0, w, h * 2 / 100);
            style.alignment = TextAnchor.UpperRight;
            style.fontSize = h * 2 / 50;
            style.normal.textColor = new Color(1.0f, 1.0f, 0.2f, 1.0f);
            float msec = fpsDeltaTime * 1000.0f;
            float fps = 1.0f / fpsDeltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, style);
        }


    }
}
