/*
 * Runs one stage of the colour-and-shape game. While playing is set, Update sends a signal every
 * objectTimer seconds until totalQuestion have gone out, and places leakages on their own random
 * timer. PlayStart must run first, because it picks the two pole patterns, the wire mode and the
 * timers that Update reads. Collisions come back through SignalCollision: a pole hit goes to
 * SignalArrived for judging and scoring, and a leakage hit goes to Leak, which changes the signal.
 * flyingSignals and leakageQuestion are the shared state, and the stage ends only when
 * totalQuestion signals have reached the pole, not when the last one is sent.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace f008_colorshape
{
    /// <summary>
    /// The pole carries two patterns, one up and one down; a tap on the screen swaps them.
    /// Signals travel along the wires to the pole, and each wire's rule (colour or shape) says
    /// which feature of the signal must match the pattern it meets. Each signal is one question.
    /// From ChangeLine the rules swap now and then; leakages change the colour and shape of a
    /// signal passing them.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Unscaled time of the previous valid tap, or of the start; each tap's reaction time is
        /// measured from it.
        /// </summary>
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharedPresenter;
        BackgroundViewPresenter backgroundPresenter;
        TargetViewPresenter targetPresenter;
        SignalViewPresenter signalPresenter;
        LineViewPresenter linePresenter;
        LeakageViewPresenter leakagePresenter;
        ScreenDetectorView detectorView;
        protected GameRecordModel recordModel;

        /// <summary>
        /// Kind labels put on the detail records, so signal rows and leakage rows can be told
        /// apart.
        /// </summary>
        const string signalType = "signal";
        const string leakageType = "leakage";
        /// <summary>
        /// Gates spawning in Update and the handling of collisions; it is set at the end of
        /// PlayStart and cleared by StopPlay.
        /// </summary>
        bool playing;
        /// <summary>
        /// The two pole patterns. Index 0 or 1 is what target.currentTypeNum picks and what
        /// ChoiceRecord writes as the choice index.
        /// </summary>
        SignalAttr[] patterns;
        /// <summary>
        /// Always 0 or 1; flipping it with 1 - lineMode and passing it to ActiveLines swaps the
        /// rules of the wires.
        /// </summary>
        int lineMode;
        /// <summary>
        /// Number of signals sent so far; its value before each spawn is that signal's id and
        /// question number.
        /// </summary>
        int spawnedSignals;
        /// <summary>
        /// Countdown of signals left before the next rule swap; only used when changeLine is on.
        /// </summary>
        int signalsToRuleChange;
        /// <summary>
        /// Both times are on the scaled clock and compared in Update against GetScaledGameTime.
        /// </summary>
        float nextSignalTime;
        float nextLeakageTime;
        /// <summary>
        /// Id for the next leakage. It is passed to InstantiateLeakage and the records, and it
        /// keeps rising, so ids are never reused.
        /// </summary>
        int leakageCount;
        // The rule a signal was sent under, by signal id; a signal leaves this when it reaches the pole.
        Dictionary<int, DiffCondition> flyingSignals;
        /// <summary>
        /// Each standing leakage, mapped to the question that was current when it appeared; its
        /// Count is the number standing, checked against leakageNum.
        /// </summary>
        Dictionary<LeakageView, int> leakageQuestion;

        protected override void Update()
        {
            base.Update();
            if (playing)
            {
                // Signals every ObjectTimer seconds and leakages between the leakage timers, on the
                // scaled clock so that a pause stops them.
                float now = GameGM.instance.GetScaledGameTime();
                // Once totalQuestion signals are out, no more are sent; the stage then waits for
                // the flying ones to arrive.
                if (spawnedSignals < dataModel.totalQuestion && now >= nextSignalTime)
                {
                    // At most one signal per frame, and the next time is set from now, so a late
                    // frame delays the stream instead of bursting several signals.
                    SpawnSignal();
                }
                // A leakageNum of 0 turns leakages off altogether.
                if (dataModel.leakageNum > 0 && now >= nextLeakageTime)
                {
                    SpawnLeakage();
                }
            }
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            targetPresenter = GameGM.instance.targetPresenter;
            signalPresenter = GameGM.instance.signalPresenter;
            linePresenter = GameGM.instance.linePresenter;
            leakagePresenter = GameGM.instance.leakagePresenter;
            detectorView = GameGM.instance.detectorView;
            recordModel = GameGM.instance.gameRecordModel;
            // dataModel is set here, so nothing that reads it may run before InitGame.
            dataModel = GameGM.instance.gameDataModel;

            sharedPresenter.Init();
            // The target and signal presenters take the shared presenter's dataClass, so
            // sharedPresenter.Init runs before them.
            targetPresenter.Init(sharedPresenter.dataClass);
            signalPresenter.Init(sharedPresenter.dataClass);
            linePresenter.Init();
            leakagePresenter.Init();
            backgroundPresenter.Init();
            // An existing background is kept; the passed list is only used when there is none yet.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Nothing spawns until PlayStart sets playing again.
            playing = false;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Listeners are cleared before they are added, so a second InitGame does not call each
            // handler twice.
            detectorView.onScreenClicked.RemoveAllListeners();
            detectorView.onScreenClicked.AddListener(ScreenClicked);
            signalPresenter.onSignalCollision.RemoveAllListeners();
            signalPresenter.onSignalCollision.AddListener(SignalCollision);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Presses on the canvas itself are only logged as invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type1;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;
            return hudData;
        }

        /// <summary>
        /// The pause menu's recap comes from the tutorial data, not from the game data.
        /// </summary>
        protected override void QuickRecapData(PauseMenuDataClass pauseData)
        {
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        }

        //------Game----------
        protected override IEnumerator PlayStartAnim(bool startFromStart2)
        {
            // The start2 path plays its own animation and waits 0.5 s, leaving the BGM as it is.
            // The other path starts the BGM and waits 1 s.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
        }

        protected override IEnumerator PlayStart()
        {
            // The game record must exist before the stage and question records below are written
            // into it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            // Stage score and limit restart at 0 and are added up per signal in ScoreCalculation.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());

            // The two pole patterns differ in both colour and shape, so either rule tells them apart.
            List<int> colors = PoolIds(dataModel.colorPoolNum), types = PoolIds(dataModel.typePoolNum);
            // PoolIds gives distinct shuffled ids, so index 0 and 1 differ in both features. This
            // needs colorPoolNum and typePoolNum of at least 2.
            patterns = new SignalAttr[] { new SignalAttr(colors[0], types[0], 0), new SignalAttr(colors[1], types[1], 0) };
            targetPresenter.CreateTarget(patterns[0], patterns[1]);
            // Random.Range with ints excludes the top, so this is 0 or 1.
            lineMode = Random.Range(0, 2);
            linePresenter.ActiveLines(dataModel.lineNum, lineMode);
            linePresenter.LinesAnimation();

            flyingSignals = new Dictionary<int, DiffCondition>();
            leakageQuestion = new Dictionary<LeakageView, int>();
            spawnedSignals = 0;
            leakageCount = 0;
            // Gives 4 to 7 signals before the first swap.
            signalsToRuleChange = Random.Range(4, 8);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            // The first signal is due at once and goes out on the next Update.
            nextSignalTime = GameGM.instance.GetScaledGameTime();
            // The first leakage waits a random minLeakageTimer to maxLeakageTimer after the start.
            nextLeakageTime = nextSignalTime + Random.Range(dataModel.minLeakageTimer, dataModel.maxLeakageTimer);
            playing = true;
            // Input opens only after all the state above is set, so a tap cannot find patterns
            // still null.
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            yield break;
        }

        /// <summary>
        /// Returns the ids 0 to poolNum-1 in random order; for example poolNum 3 may give [2, 0,
        /// 1]. A poolNum of 0 gives an empty list.
        /// </summary>
        List<int> PoolIds(int poolNum)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < poolNum; i++)
            {
                ids.Add(i);
            }
            HelperFunctions.Shuffle(ids);
            return ids;
        }

        /// <summary>
        /// Any condition other than Color reads the shape (typeId).
        /// </summary>
        static int Feature(SignalAttr attr, DiffCondition condition)
        {
            return condition == DiffCondition.Color ? attr.colorId : attr.typeId;
        }

        /// <summary>
        /// A signal on a random wire: the feature its wire's rule asks for is that of one of the two
        /// pole patterns, the other feature is any from the pool (with MustDifferent, not the one of
        /// that pattern). From ChangeLine the wires' rules swap every 4 to 7 signals; a signal keeps
        /// the rule it was sent under.
        /// </summary>
        void SpawnSignal()
        {
            // Pre-decrement: starting from 5, the fifth call reaches 0 and swaps before that
            // signal is built. The first four go out under the old rules and the fifth under the
            // new ones.
            if (dataModel.changeLine && --signalsToRuleChange <= 0)
            {
                lineMode = 1 - lineMode;
                linePresenter.ActiveLines(dataModel.lineNum, lineMode);
                signalsToRuleChange = Random.Range(4, 8);
            }
            // q is the id before the increment, so ids run 0, 1, 2 and so on.
            int q = spawnedSignals++;
            int line = Random.Range(0, dataModel.lineNum);
            // The rule is read now, for the wire under the current lineMode, and kept in
            // flyingSignals. A later swap does not change it.
            DiffCondition condition = linePresenter.Condition(line);
            SignalAttr match = patterns[Random.Range(0, 2)];
            // A shuffled pool of the feature the rule ignores; its first entry becomes the
            // signal's other feature.
            List<int> others = PoolIds(condition == DiffCondition.Color ? dataModel.typePoolNum : dataModel.colorPoolNum);
            if (dataModel.mustDifferent)
            {
                // Example with the Color rule: match is (colour 2, shape 1) and the type pool
                // shuffles to [1, 0, 2]. Removing 1 leaves [0, 2], so the signal is (colour 2,
                // shape 0). This needs a pool of at least 2.
                others.Remove(condition == DiffCondition.Color ? match.typeId : match.colorId);
            }
            SignalAttr attr = condition == DiffCondition.Color ? new SignalAttr(match.colorId, others[0], line) : new SignalAttr(others[0], match.typeId, line);
            // objectId carries q on the view, so SignalCollision can find the rule again.
            attr.objectId = q;
            flyingSignals[q] = condition;
            // currentQuestion follows the newest signal; taps and new leakages are recorded
            // against it.
            dataModel.currentQuestion = q;

            // Two wires share one pole part: wires 0 and 1 use target 0, wires 2 and 3 use target
            // 1. The returned start position is recorded as start.x.
            Vector3 start = signalPresenter.CreateSignal(attr, targetPresenter.listOfTargets[line / 2].transform.position, dataModel.speed);
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, q, now);
            // Both pole patterns are saved as the two choices, together with the rule name.
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, q, ChoiceRecord(0), ChoiceRecord(1), condition.ToString());
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, q, now, signalType, q.ToString(), line, ItemRecord(attr), start.x);
            // The next signal is timed from this spawn, objectTimer seconds later.
            nextSignalTime = GameGM.instance.GetScaledGameTime() + dataModel.objectTimer;
        }

        /// <summary>
        /// index 0 or 1 selects the pattern; the shape is stored as the typeId's number text.
        /// </summary>
        ChoiceAttrRecord ChoiceRecord(int index)
        {
            ChoiceAttrRecord choice = new ChoiceAttrRecord();
            choice.choice_index = index;
            choice.color_index = patterns[index].colorId;
            choice.shape = patterns[index].typeId.ToString();
            return choice;
        }

        ItemAttrRecord ItemRecord(SignalAttr attr)
        {
            ItemAttrRecord item = new ItemAttrRecord();
            item.item_index = attr.objectId;
            item.line_index = attr.lineId;
            item.color_index = attr.colorId;
            item.shape = attr.typeId.ToString();
            return item;
        }

        /// <summary>
        /// Up to LeakageNum leakages stand at once, each on a random wire between
        /// minLeakagePosition and maxLeakagePosition of the way to the pole.
        /// </summary>
        void SpawnLeakage()
        {
            // The timer is reset before the cap check, so a full field skips this slot instead of
            // retrying every frame.
            nextLeakageTime = GameGM.instance.GetScaledGameTime() + Random.Range(dataModel.minLeakageTimer, dataModel.maxLeakageTimer);
            if (leakageQuestion.Count >= dataModel.leakageNum)
            {
                return;
            }
            int line = Random.Range(0, dataModel.lineNum);
            Vector3 from = linePresenter.listOfLines[line].transform.position;
            // Lerp places the leakage a random fraction of the way from the wire's start to its
            // pole part. For example, from.x -5, pole x 5 and fraction 0.3 give x -2. y stays the
            // wire's.
            float x = Mathf.Lerp(from.x, targetPresenter.listOfTargets[line / 2].transform.position.x, Random.Range(dataModel.minLeakagePosition, dataModel.maxLeakagePosition));
            leakagePresenter.InstantiateLeakage(leakageCount, new Vector2(x, from.y));
            // The last entry of listOfLeakage is taken as the one just made. It is tied to the
            // current question, which is the newest signal.
            leakageQuestion[leakagePresenter.listOfLeakage[leakagePresenter.listOfLeakage.Count - 1]] = dataModel.currentQuestion;
            GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningAppear);
            // A leakage has no item attributes, so null is passed where signals pass ItemRecord.
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), leakageType, leakageCount.ToString(), line, null, x);
            leakageCount++;
        }

        void ScreenClicked(PointerEventData data)
        {
            // Taps count only while game input is on, between PlayStart and StageEnd.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // The swap applies at once to every signal still in flight; they are judged by
                // what the pole shows when they arrive.
                targetPresenter.ChangeTarget();
                float now = GameGM.instance.GetUnscaledGameTime();
                // Reaction time is the gap since the previous valid tap or the start. The tap
                // point is turned into world coordinates.
                recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, now, Camera.main.ScreenToWorldPoint(data.position));
                lastReactTime = now;
            }
        }

        void SignalCollision(SignalView sv, Collider2D obj)
        {
            int q = sv.attr.objectId;
            // Signals already judged have left flyingSignals, so a second touch with the pole does
            // nothing. After StopPlay, all collisions are ignored.
            if (!playing || !flyingSignals.ContainsKey(q))
            {
                return;
            }
            TargetView target = obj.GetComponent<TargetView>();
            LeakageView leakage = obj.GetComponent<LeakageView>();
            // A pole hit is checked first; a leakage hit counts only while that leakage is still
            // in leakageQuestion.
            if (target != null)
            {
                SignalArrived(sv, target, q);
            }
            else if (leakage != null && leakageQuestion.ContainsKey(leakage))
            {
                Leak(sv, leakage, q);
            }
        }

        /// <summary>
        /// The leakage flips the asked feature to that of the other pole pattern and gives the other
        /// feature another value, so the signal now needs the other pattern.
        /// </summary>
        void Leak(SignalView sv, LeakageView leakage, int q)
        {
            DiffCondition condition = flyingSignals[q];
            // The signal's asked feature always equals one pattern's, from spawn or an earlier
            // leak, so this picks the other pattern. Example with the Type rule: patterns of
            // shapes 0 and 2 and a signal of shape 0 give patterns[1], and the signal's shape
            // becomes 2.
            SignalAttr other = Feature(patterns[0], condition) == Feature(sv.attr, condition) ? patterns[1] : patterns[0];
            List<int> otherValues = PoolIds(condition == DiffCondition.Color ? dataModel.typePoolNum : dataModel.colorPoolNum);
            // The current value of the ignored feature is removed, so that feature changes as
            // well.
            otherValues.Remove(condition == DiffCondition.Color ? sv.attr.typeId : sv.attr.colorId);
            SignalAttr changed = condition == DiffCondition.Color ? new SignalAttr(other.colorId, otherValues[0], sv.attr.lineId) : new SignalAttr(otherValues[0], other.typeId, sv.attr.lineId);
            changed.objectId = q;
            signalPresenter.SwitchSignal(sv, changed);
            // The view's attr is replaced so SignalArrived compares the new features.
            sv.attr = changed;
            leakagePresenter.DisableLeakage(leakage);
            GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningHit);

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveQuestionDetailChange(dataModel.currentStage, q, q.ToString(), signalType, true);
            // The leakage's record is closed under the question it appeared with, which may be
            // older than q.
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, leakageQuestion[leakage], leakage.id.ToString(), leakageType, now, null);
            // Removal stops this leakage from acting again and frees a slot for SpawnLeakage.
            leakageQuestion.Remove(leakage);
        }

        /// <summary>
        /// The signal is right when the feature its rule asks for equals that of the pattern shown
        /// on the pole part it reached.
        /// </summary>
        void SignalArrived(SignalView sv, TargetView target, int q)
        {
            // The rule is removed before scoring, so further collisions of this signal are
            // ignored.
            DiffCondition condition = flyingSignals[q];
            flyingSignals.Remove(q);
            // currentTypeNum tells which of the two patterns this pole part shows now, after any
            // taps.
            SignalAttr shown = patterns[target.currentTypeNum];
            bool isCorrect = Feature(shown, condition) == Feature(sv.attr, condition);
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, q, q.ToString(), signalType, now, isCorrect);
            // Scoring runs before the animations, because it updates the combo they read. combo >
            // 1 means the second right answer in a row or later.
            ScoreCalculation(isCorrect, q);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, now);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                if (dataModel.combo > 1)
                {
                    sv.ComboAnim();
                }
                else
                {
                    sv.CorrectAnim();
                }
                // The correct sound is given combo - 1, so the first right answer passes 0.
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.correct, dataModel.combo - 1);
            }
            else
            {
                dataModel.wrongQuestion++;
                sv.IncorrectAnim();
                target.WrongAnim();
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect);
            }

            // gameDataQ counts arrivals, not spawns. The stage ends on the totalQuestion-th
            // arrival, even with leakages still standing.
            dataModel.gameDataQ++;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.gameDataQ);
            if (dataModel.gameDataQ >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
            }
        }

        /// <summary>
        /// A right signal earns baseScore plus the combo bonus (none on the first in a row,
        /// comboBaseBonus on the second, then comboPlusBonus more each up to maxComboCount). The
        /// limit is what a right signal would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, int q)
        {
            // The combo this signal would reach if right; the limit is computed from it whether or
            // not the answer is right.
            int combo = dataModel.combo + 1;
            // Example with baseScore 10, comboBaseBonus 5, comboPlusBonus 2 and maxComboCount 5:
            // combo 1 gives 10, 2 gives 15, 3 gives 17, and 6 gives 10 + 5 + 2 × 3 = 21, because
            // the clamp stops at 3.
            int limit = dataModel.baseScore + (combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2));
            int marks = isCorrect ? limit : 0;
            // A wrong signal earns 0 and resets the combo, but its limit is still added to
            // stageScoreLimit.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, q, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, q, q.ToString(), signalType, marks, dataModel.currentScore, limit);
        }

        IEnumerator StageEnd()
        {
            // Spawns and input stop before the base stage end runs, so no new signal or tap lands
            // during it.
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            // Signals and leakages are cleared only after the base end and a further 1 s wait.
            signalPresenter.DisappearAllSignal();
            leakagePresenter.RemoveAllLeakage();
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Accuracy is right arrivals out of totalQuestion as a rounded percentage; for example
            // 17 of 20 gives 85.
            int accuracy = Mathf.RoundToInt(dataModel.correctQuestion * 100f / dataModel.totalQuestion);
            // Stats slots in order: right answers, highest combo, accuracy.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = accuracy.ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void StopPlay()
        {
            playing = false;
        }

        /// <summary>
        /// SceneClear removes signals at once, unlike the disappear animation used in StageEnd.
        /// </summary>
        protected override void SceneClear()
        {
            StopPlay();
            signalPresenter.RemoveAllSignal();
            leakagePresenter.RemoveAllLeakage();
        }

        protected override void PlayEndAnim(int starNum)
        {
            // Two stars or more play the win animation; fewer play the lose one.
            if (starNum >= 2)
            {
                backgroundPresenter.PlayEndWinAnim();
            }
            else
            {
                backgroundPresenter.PlayEndLoseAnim();
            }
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Logs the press position of input that reached the canvas instead of the screen
            // detector.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            backgroundPresenter.PlayPauseAnim();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
