/*
 * Replays a recorded colour-and-shape game run without live input. Init flattens the record's
 * stages into one question list, with parallel start-time, started and ready flags and a
 * time-sorted leakage list. GameStart plays the intro, target popup and countdown, then sets
 * gameStarted and launches the first signal. After that, Update drives ReplayActions, which each
 * frame plays at most one recorded tap, leakage or signal launch by comparing the unscaled game
 * time with recorded times. SignalCollision looks up each signal's question by its objectId and
 * shows the recorded change, result, combo and score. When all taps are played and every signal
 * with a recorded end has arrived, ReplayEnd clears the field and shows the end popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace f008_colorshape
{
    /// <summary>
    /// Init must finish before GameStart, because the countdown callback and ReplayActions read the
    /// record and the lists that Init fills.
    /// </summary>
    public class GameEngineReplay : GameEngineBase
    {
        /// <summary>
        /// Shortcuts to GameGM's presenters, filled by SetupShortCut during Init.
        /// </summary>
        private BackgroundViewPresenter backgroundPresenter;
        private SharedGameViewPresenter sharedPresenter;
        private TargetViewPresenter targetPresenter;
        private SignalViewPresenter signalPresenter;
        private LineViewPresenter linePresenter;
        private LeakageViewPresenter leakagePresenter;

        private GameDataModel dataModel;
        /// <summary>
        /// Becomes true only when the 3-2-1 countdown ends; until then ReplayActions does nothing.
        /// </summary>
        private bool gameStarted;

        private GameRecord record;

        /// <summary>
        /// Start times in flattened stage-then-question order, so index k here matches index k in
        /// questions and in both flag lists.
        /// </summary>
        private List<float> questionStartTimeList;

        /// <summary>
        /// Started marks a signal as launched; ready marks its signal as created, which lets that
        /// question's recorded taps play.
        /// </summary>
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        /// <summary>
        /// Set once the end is reached, so the end sequence runs only once.
        /// </summary>
        private bool finishAllRecord;

        /// <summary>
        /// Index of the next tap in record.inputRecords; inputActionDetailNum picks which action
        /// detail of that tap is timed and stays 0 here.
        /// </summary>
        private int inputDetailNum;
        private int inputActionDetailNum;

        List<Vector2> finalStep = new List<Vector2>();

        // The signals (one a question), the leakages as they appeared, and the signals that have
        // reached the pole.
        private List<GameQuestionRecord> questions;
        private List<GameQuestionDetailRecord> leakages;
        /// <summary>
        /// leakageNum walks the sorted leakages; arrived counts signals that reached the pole and
        /// feeds the HUD and the end check.
        /// </summary>
        private int leakageNum;
        private int arrived;
        /// <summary>
        /// Wire mode 0 or 1, starting at 0 and flipped by QuestionSetup.
        /// </summary>
        private int lineMode;
        /// <summary>
        /// The two pole patterns from the stage's first question, set by QuestionSetup with
        /// stageUpdate.
        /// </summary>
        private SignalAttr[] patterns;

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded tap once its signal is out and its time has come; else the
        /// next leakage at its recorded start; else the next signal at its recorded start; else,
        /// with all played and every signal at the pole, the end. The signals meet the leakages
        /// and the pole on their own.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            float time = GameGM.instance.GetUnscaledGameTime();
            // -1 once every signal has been launched, which opens the end branch below.
            int next = questionStartedList.IndexOf(false);
            // A tap waits until its question's signal exists. Each branch returns, so a tap and a
            // leakage due in the same frame play on consecutive frames, tap first.
            if (inputDetailNum < record.inputRecords.Count && questionReadyList[record.inputRecords[inputDetailNum].question_index.Value] && time >= record.inputRecords[inputDetailNum].action_detail[inputActionDetailNum].t)
            {
                targetPresenter.ChangeTarget();
                inputDetailNum++;
                return;
            }
            if (leakageNum < leakages.Count && time >= leakages[leakageNum].start_time)
            {
                GameQuestionDetailRecord leakage = leakages[leakageNum++];
                // x comes from the record; y is taken from the wire's current position, so the
                // leakage sits on its wire.
                leakagePresenter.InstantiateLeakage(int.Parse(leakage.element_index), new Vector2(leakage.pos_x.Value, linePresenter.listOfLines[leakage.line_index.Value].transform.position.y));
                GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningAppear);
                return;
            }
            if (next >= 0)
            {
                if (time >= questionStartTimeList[next])
                {
                    // StartCoroutine runs QuestionSetup up to its yield break at once, so the
                    // started flag is set before the next frame and no signal launches twice.
                    StartCoroutine(QuestionSetup());
                }
            }
            else if (inputDetailNum == record.inputRecords.Count && arrived == questions.Count(q => Signal(q).end_time != null))
            {
                finishAllRecord = true;
                StartCoroutine(ReplayEnd());
            }
        }

        /// <summary>
        /// Returns the first detail record of type "signal", or null if there is none.
        /// </summary>
        private GameQuestionDetailRecord Signal(GameQuestionRecord question)
        {
            return question.questionDetailRecords.Find(d => d.element_type == "signal");
        }

        /// <summary>
        /// A signal meeting a leakage it changed at in the record takes the other pole pattern's
        /// asked feature (its other feature, random in the game, the lowest other one here); one
        /// reaching the pole shows its recorded result with the game's feedback and score.
        /// </summary>
        private void SignalCollision(SignalView sv, Collider2D obj)
        {
            // objectId holds the flat question index given by QuestionSetup.
            GameQuestionRecord question = questions[sv.attr.objectId];
            GameQuestionDetailRecord signal = Signal(question);
            LeakageView leakage = obj.GetComponent<LeakageView>();
            if (leakage != null && signal.is_changed == true)
            {
                bool color = question.line_mode == DiffCondition.Color.ToString();
                // Picks the pattern whose asked feature differs from the signal's. Example in
                // colour mode: patterns with colours 2 and 5 and a signal of colour 2 give
                // patterns[1].
                SignalAttr other = (color ? patterns[0].colorId == sv.attr.colorId : patterns[0].typeId == sv.attr.typeId) ? patterns[1] : patterns[0];
                // The asked feature comes from that pattern; the other feature becomes 1 if it was
                // 0, else 0. Example: colour 2, type 3 becomes colour 5, type 0.
                SignalAttr changed = color ? new SignalAttr(other.colorId, sv.attr.typeId == 0 ? 1 : 0, sv.attr.lineId) : new SignalAttr(sv.attr.colorId == 0 ? 1 : 0, other.typeId, sv.attr.lineId);
                changed.objectId = sv.attr.objectId;
                signalPresenter.SwitchSignal(sv, changed);
                // Storing the new attributes lets a later leakage or the pole compare against the
                // changed signal.
                sv.attr = changed;
                leakagePresenter.DisableLeakage(leakage);
                GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningHit);
            }
            else if (obj.GetComponent<TargetView>() != null)
            {
                // Correct, correct, correct gives combo 1, 2, 3: the first plays CorrectAnim, the
                // next two ComboAnim, with sound levels 0, 1, 2; a wrong result resets the combo
                // to 0.
                dataModel.combo = signal.is_correct == true ? dataModel.combo + 1 : 0;
                if (signal.is_correct == true)
                {
                    if (dataModel.combo > 1)
                    {
                        sv.ComboAnim();
                    }
                    else
                    {
                        sv.CorrectAnim();
                    }
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, dataModel.combo - 1);
                }
                else
                {
                    sv.IncorrectAnim();
                    obj.GetComponent<TargetView>().WrongAnim();
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                }
                // The score is the recorded running total, not recomputed here.
                GameGM.instance.commonUI.hud.SetGameScore(signal.marks_cumulative.Value);
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(++arrived);
            }
        }

        /// <summary>
        /// After a one-second wait, clears signals and leakages and shows record.marks. The popup
        /// state is complete only when record.active is true.
        /// </summary>
        private IEnumerator ReplayEnd()
        {
            yield return new WaitForSeconds(1f);
            signalPresenter.DisappearAllSignal();
            leakagePresenter.RemoveAllLeakage();
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            //shortcut
            SetupShortCut();
            backgroundPresenter.Init();
            sharedPresenter.Init();
            targetPresenter.Init(sharedPresenter.dataClass);
            signalPresenter.Init(sharedPresenter.dataClass);
            linePresenter.Init();
            leakagePresenter.Init();
            // A background is built only if none is showing, so an existing one is kept.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            // Without a record in the model, the record already held is reused.
            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();

            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Leakages from all questions are merged and sorted by start time, so ReplayActions
            // can play them in order with one index.
            leakages = questions.SelectMany(q => q.questionDetailRecords).Where(d => d.element_type == "leakage").OrderBy(d => d.start_time).ToList();

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            targetPresenter = GameGM.instance.targetPresenter;
            signalPresenter = GameGM.instance.signalPresenter;
            linePresenter = GameGM.instance.linePresenter;
            leakagePresenter = GameGM.instance.leakagePresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on the screen swaps nothing. The signals' collisions are shown.
        private void AssignViewEvents()
        {
            GameGM.instance.detectorView.onScreenClicked.RemoveAllListeners();
            signalPresenter.onSignalCollision.RemoveAllListeners();
            signalPresenter.onSignalCollision.AddListener(SignalCollision);
        }

        /// <summary>
        /// The HUD starts at question 0 and score 0, and SignalCollision fills it in. The
        /// quick-recap drag and pause-button listeners are cleared and none are added.
        /// </summary>
        private void SetupCommonUI()
        {
            //set common UI
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        /// <summary>
        /// With startFromStart2 the shorter start-2 animation plays with a 0.5 s wait and no BGM is
        /// started; otherwise BGM starts and a 1 s intro plays.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }

            //show start target
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            //show 321 count
            GameGM.instance.commonUI.Show321();
            // Clearing first keeps a single countdown handler when GameStart runs again.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
            {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                // The first launch passes stageUpdate, so the pole and wires are built before its
                // signal.
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Waits for the target popup's end event, then another half second.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isPopupEnd = false;

            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate { isPopupEnd = true; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => isPopupEnd);

            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// The next recorded signal sets out on its wire towards the pole; at the stage's start
        /// the pole takes the recorded patterns and the wires run. The wires' rules swap where the
        /// signal's wire asks for another feature than before.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // Launches the earliest unlaunched question, so launches follow the flattened order.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = questions[k];
            ItemAttrRecord item = Signal(question).item_attr;
            if (stageUpdate)
            {
                patterns = new SignalAttr[] { Pattern(question.choice_attr1), Pattern(question.choice_attr2) };
                targetPresenter.CreateTarget(patterns[0], patterns[1]);
                linePresenter.ActiveLines(dataModel.lineNum, lineMode);
                linePresenter.LinesAnimation();
            }
            // If the signal's wire tests a different feature than the recorded line_mode, lineMode
            // flips and the wires are rebuilt before the signal appears.
            if (linePresenter.Condition(item.line_index.Value).ToString() != question.line_mode)
            {
                lineMode = 1 - lineMode;
                linePresenter.ActiveLines(dataModel.lineNum, lineMode);
            }
            SignalAttr attr = new SignalAttr(item.color_index.Value, int.Parse(item.shape), item.line_index.Value);
            attr.objectId = k;
            // Two wires share one target: wires 2 and 3 both start from target 1.
            signalPresenter.CreateSignal(attr, targetPresenter.listOfTargets[attr.lineId / 2].transform.position, dataModel.speed);
            // From here on, ReplayActions may play this question's taps.
            questionReadyList[k] = true;
            yield break;
        }

        /// <summary>
        /// Pole patterns carry colour and parsed shape with wire id 0.
        /// </summary>
        private SignalAttr Pattern(ChoiceAttrRecord choice)
        {
            return new SignalAttr(choice.color_index.Value, int.Parse(choice.shape), 0);
        }
    }
}
