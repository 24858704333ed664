/*
 * Runs one conveyor-belt game: it builds the level's entrances with random kinds, then spawns one
 * box per question on the scaled clock while the player's switch taps route the boxes. SetupLevel
 * runs from InitGame before PlayStart, because exitKinds is indexed by entrance position and read
 * by the start records, spawning and answer checking. Update spawns boxes only after PlayStart has
 * set the spawn flags and times. Each box's arrival event scores and counts it, and the stage ends
 * when arrivals, not spawns, reach totalQuestion. The base class calls the overridden hooks for
 * start, pause, end and clear, and the presenters and models used here are shortcuts taken from
 * GameGM.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt
{
    /// <summary>
    /// Boxes of a colour and shape leave the start point one by one on the level's conveyor roads;
    /// the player taps the bridges (switches) so that each box reaches an entrance of the same
    /// kind. Each box is one question; the game ends when the last box has reached an entrance.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Invoked once in InitGame after the level is chosen; OnDestroy clears its listeners.
        /// </summary>
        public OnDisableLevelSelectEvent onDisableLevelSelect;
        /// <summary>
        /// Unscaled time of the last switch tap, or of the game start; the gap to it is saved as
        /// each tap's reaction time.
        /// </summary>
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        SwitchViewPresenter switchPresenter;
        RoadViewPresenter roadPresenter;
        EndPointViewPresenter endPointPresenter;
        LevelPrefabViewPresenter levelPrefabPresenter;
        BoxViewPresenter boxPresenter;
        protected GameRecordModel recordModel;

        // A kind is the box shape, its colour index and its second colour index (-1 for one colour).
        List<(BoxType type, int c1, int c2)> exitKinds;
        /// <summary>
        /// Kind of each spawned box, indexed by box id, which is also its question number.
        /// </summary>
        List<(BoxType type, int c1, int c2)> boxKinds;
        /// <summary>
        /// Where every box is created; found in the level prefab by SetupLevel.
        /// </summary>
        StartPointView startPoint;
        /// <summary>
        /// Set by PlayStart and cleared after the last box is spawned or when play stops; Update
        /// spawns only while it is set.
        /// </summary>
        bool spawning;
        /// <summary>
        /// Set by the first express box, so the alarm and speed-up happen once per game.
        /// </summary>
        bool expressStarted;
        /// <summary>
        /// Scaled game time at which Update spawns the next box.
        /// </summary>
        float nextSpawnTime;
        /// <summary>
        /// Current belt speed, reapplied to all roads and boxes on every spawn; once express raises
        /// it, it stays raised.
        /// </summary>
        float beltSpeed;
        /// <summary>
        /// Boxes that have reached an entrance; the stage ends when it reaches totalQuestion, while
        /// boxKinds.Count counts spawned boxes.
        /// </summary>
        int answeredBoxes;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears the level select listeners so none is called for a destroyed engine.
            onDisableLevelSelect.RemoveAllListeners();
        }

        protected override void Update()
        {
            // Base update first, then at most one box per frame once its time has come.
            base.Update();
            // Boxes leave the start point on the scaled game clock, so a pause also pauses them.
            if (spawning && GameGM.instance.GetScaledGameTime() >= nextSpawnTime)
            {
                SpawnBox();
            }
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            switchPresenter = GameGM.instance.switchPresenter;
            roadPresenter = GameGM.instance.roadPresenter;
            endPointPresenter = GameGM.instance.endPointPresenter;
            levelPrefabPresenter = GameGM.instance.levelPrefabPresenter;
            boxPresenter = GameGM.instance.boxPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            // dataModel is the base class field read by HUDData and by every step below.
            dataModel = GameGM.instance.gameDataModel;

            sharePresenter.Init();
            backgroundPresenter.Init();
            // A restart keeps the background that was set up on the first run.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // Particles stay off until PlayStart turns them on.
            backgroundPresenter.ParticlesActive(false);
            // The level is chosen by now, so the level select page goes away.
            onDisableLevelSelect.Invoke();

            // No boxes before PlayStart, even on a restart that stopped in the middle of spawning.
            spawning = false;

            AssignEvents();
            // The level is built here, so the entrances and their kinds exist before PlayStart
            // records them.
            SetupLevel();
        }

        void AssignEvents()
        {
            // Each pair clears and then adds, so running InitGame again on a restart leaves one
            // listener per event.
            boxPresenter.onBoxReachEnd.RemoveAllListeners();
            boxPresenter.onBoxReachEnd.AddListener(BoxReached);
            switchPresenter.onSwitchClicked.RemoveAllListeners();
            switchPresenter.onSwitchClicked.AddListener(SwitchClicked);

            // Pointer-downs on the game canvas are logged by InvalidInputReceive as invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            // Star thresholds and the maximum come from the level data; the HUD counts
            // totalQuestion questions, one per box.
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

        protected override void QuickRecapData(PauseMenuDataClass pauseData)
        {
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        }

        /// <summary>
        /// Builds the level's roads (prefab level - 1, as the tutorial's level 1 layout is prefab 0)
        /// and gives the entrances their kinds: normal entrances get distinct colour and shape
        /// pairs, two-colour entrances a colour over the second colour, and limited entrances copy
        /// a normal entrance's kind with a count of limitExitCount, so a box of that kind always
        /// has an entrance left.
        /// </summary>
        void SetupLevel()
        {
            // A restart from the result page still shows the last game's level.
            levelPrefabPresenter.DestroyGameObject();
            // Also passes the light colours that LightsBlink uses on each spawn.
            levelPrefabPresenter.Init(dataModel.currentLevel - 1, sharePresenter.origColor, sharePresenter.blinkColor);
            LevelPrefabView level = levelPrefabPresenter.currentLevelGameObject;
            // The first StartPointView in the level; every box starts there.
            startPoint = level.GetComponentInChildren<StartPointView>();
            // PlayStart and SpawnBox read listOfCurrentEndPoint[i] against exitKinds[i], so the
            // entrances and exitKinds must share one order.
            endPointPresenter.Init(level.GetComponentsInChildren<EndPointView>(), sharePresenter.noUseColor);
            roadPresenter.Init(level.GetComponentsInChildren<NormalRoadView>());
            switchPresenter.Init(level.GetComponentsInChildren<SwitchView>());
            boxPresenter.Init(level.boxParent, sharePresenter.boxColors, sharePresenter.doubleBoxColors);
            // Belts stand still until PlayStart sets goodsSpeed.
            SpeedControl(0);

            // Every one-colour kind (c2 = -1) and every two-colour kind; for example, 2 shapes, 3
            // colours and 2 second colours give 6 singles and 12 doubles.
            List<(BoxType, int, int)> singles = new List<(BoxType, int, int)>();
            List<(BoxType, int, int)> doubles = new List<(BoxType, int, int)>();
            for (int s = 0; s < dataModel.goodsShapePool; s++)
            {
                for (int c = 0; c < dataModel.colorPoolNum; c++)
                {
                    singles.Add(((BoxType)s, c, -1));
                    for (int d = 0; d < dataModel.doubleColorGoodsPool; d++)
                    {
                        doubles.Add(((BoxType)s, c, d));
                    }
                }
            }
            // Shuffled so the kinds taken from the front are random and distinct while the pool
            // has enough entries.
            HelperFunctions.Shuffle(singles);
            HelperFunctions.Shuffle(doubles);

            exitKinds = new List<(BoxType type, int c1, int c2)>();
            List<int?> counts = new List<int?>();
            // Normal entrances take singles in order; with more entrances than singles, i % Count
            // wraps around and kinds repeat.
            for (int i = 0; i < dataModel.normalExitNum; i++)
            {
                exitKinds.Add(singles[i % singles.Count]);
                counts.Add(null);
            }
            // Two-colour entrances take doubles the same way.
            for (int i = 0; i < dataModel.doubleColorExitNum; i++)
            {
                exitKinds.Add(doubles[i % doubles.Count]);
                counts.Add(null);
            }
            // Limited entrances copy the normal ones in turn: with 3 normal and 2 limited
            // entrances, the limited ones get kinds 0 and 1. counts holds limitExitCount for them
            // and null, meaning no limit, for the rest.
            for (int i = 0; i < dataModel.limitExitNum; i++)
            {
                exitKinds.Add(exitKinds[i % dataModel.normalExitNum]);
                counts.Add(dataModel.limitExitCount);
            }
            // The entrances sit in a random order along the level.
            List<int> order = new List<int>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                order.Add(i);
            }
            HelperFunctions.Shuffle(order);

            List<EndPointAttr> attrs = new List<EndPointAttr>();
            List<(BoxType type, int c1, int c2)> placed = new List<(BoxType type, int c1, int c2)>();
            // Both exitKinds and counts are read through order, so placed[i] and attrs[i] describe
            // the same entrance i; for example, order [2,0,1] puts kind 2 first.
            for (int i = 0; i < order.Count; i++)
            {
                placed.Add(exitKinds[order[i]]);
                attrs.Add(new EndPointAttr(i, MakeBoxAttr(placed[i]), counts[order[i]]));
            }
            // From here on, exitKinds is indexed by entrance position.
            exitKinds = placed;
            endPointPresenter.AssignDetails(attrs);
        }

        BoxAttr MakeBoxAttr((BoxType type, int c1, int c2) kind)
        {
            // The top colour is always boxColors[c1]; the bottom is the same colour for a
            // one-colour kind (c2 < 0), otherwise doubleBoxColors[c2]. So (circle, 1, -1) has one
            // colour and (circle, 1, 0) has two.
            Color bottom = kind.c2 < 0 ? sharePresenter.boxColors[kind.c1] : sharePresenter.doubleBoxColors[kind.c2];
            return new BoxAttr(kind.type, sharePresenter.boxColors[kind.c1], bottom);
        }

        void SpeedControl(float speed)
        {
            // Stores the speed and pushes it to every road and box; SpawnBox calls this with
            // beltSpeed after each box is created.
            beltSpeed = speed;
            roadPresenter.SpeedControl(speed);
            boxPresenter.SpeedControl(speed);
        }

        //------Game----------
        protected override IEnumerator PlayStartAnim(bool startFromStart2)
        {
            // A start from the Start2 point skips the music and waits 0.5 s; a full start plays
            // the BGM and waits 1 s.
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
            // The record is opened with the game identity and level before any stage or question
            // data is added.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            backgroundPresenter.ParticlesActive(true);

            // Stage totals reset; ScoreCalculation adds to them for each box.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            // One stage detail per entrance: its attributes, its colour index, and its second
            // colour, or null for one colour.
            for (int i = 0; i < exitKinds.Count; i++)
            {
                recordModel.CreateStageDetails(dataModel.currentStage, i, new EndPointAttrRecord(endPointPresenter.listOfCurrentEndPoint[i].attr, exitKinds[i].c1, exitKinds[i].c2 < 0 ? (int?)null : exitKinds[i].c2));
            }

            // Fresh per-game box state; boxKinds.Count also serves as the next question number.
            boxKinds = new List<(BoxType type, int c1, int c2)>();
            answeredBoxes = 0;
            expressStarted = false;
            SpeedControl(dataModel.goodsSpeed);
            // The first tap's reaction time counts from here.
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            // Equal to the current time, so the first box spawns on the next Update.
            nextSpawnTime = GameGM.instance.GetScaledGameTime();
            spawning = true;
            // Both input groups open now; StageEnd closes them.
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            yield break;
        }

        /// <summary>
        /// One box a question: its kind is drawn from the entrances still open. The last
        /// expressGoodsNum boxes are express goods, but only when the score has reached the level-up
        /// score by then; the alarm sounds and every belt speeds up.
        /// </summary>
        void SpawnBox()
        {
            // q is the number of boxes spawned so far, so boxes are numbered 0 to totalQuestion -
            // 1.
            int q = boxKinds.Count;
            bool isExpress = false;
            // For example, totalQuestion 20 and expressGoodsNum 3 make boxes 17, 18 and 19
            // express, but only if currentScore has reached twoStarScore when each one spawns.
            if (q >= dataModel.totalQuestion - dataModel.expressGoodsNum && dataModel.currentScore >= dataModel.twoStarScore)
            {
                isExpress = true;
                if (!expressStarted)
                {
                    expressStarted = true;
                    backgroundPresenter.PlayExpress();
                    GameGM.instance.commonUI.PlaySFX(backgroundPresenter.alert);
                    // Only stored here; the SpeedControl call below applies it, and it stays for
                    // the remaining boxes.
                    beltSpeed = dataModel.expressGoodsSpeed;
                }
            }

            // Kinds of the active entrances; a kind open at several entrances appears once per
            // entrance.
            List<(BoxType type, int c1, int c2)> open = new List<(BoxType type, int c1, int c2)>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                if (endPointPresenter.listOfCurrentEndPoint[i].isActive)
                {
                    open.Add(exitKinds[i]);
                }
            }
            var kind = HelperFunctions.ChooseRandomly(open);
            boxKinds.Add(kind);
            // Clicks and invalid inputs are logged against the latest spawned box.
            dataModel.currentQuestion = q;

            // The box id is q, which BoxReached uses to look up boxKinds.
            boxPresenter.CreateBox(q, MakeBoxAttr(kind), startPoint);
            // Reapplied so the new box moves at beltSpeed too.
            SpeedControl(beltSpeed);
            levelPrefabPresenter.LightsBlink();

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, q, now);
            // PossibleAnswers lists the active entrances that would accept this box at spawn time.
            recordModel.CreateQuestionDetails(dataModel.currentStage, q, new BoxAttrRecord(q, isExpress, kind.type, kind.c1, kind.c2 < 0 ? (int?)null : kind.c2), now, PossibleAnswers(kind));

            // Spawning stops after totalQuestion boxes; the stage still waits for those boxes to
            // arrive.
            spawning = boxKinds.Count < dataModel.totalQuestion;
            // The next gap is random between minSpawnTime and maxSpawnTime on the scaled clock;
            // for example, 2 and 4 give a gap of 2 to 4 s.
            nextSpawnTime = GameGM.instance.GetScaledGameTime() + Random.Range(dataModel.minSpawnTime, dataModel.maxSpawnTime);
        }

        List<int> PossibleAnswers((BoxType type, int c1, int c2) kind)
        {
            // Indexes, in entrance order, of the active entrances whose kind equals the box's;
            // tuple == compares shape, c1 and c2 one by one.
            List<int> answers = new List<int>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                if (exitKinds[i] == kind && endPointPresenter.listOfCurrentEndPoint[i].isActive)
                {
                    answers.Add(i);
                }
            }
            return answers;
        }

        void SwitchClicked(SwitchView sv, PointerEventData data)
        {
            // Taps count only while the game input group is enabled, from PlayStart until
            // StageEnd.
            if (CheckInputEnabled(InputGroupType.game))
            {
                switchPresenter.Switch(sv);
                float now = GameGM.instance.GetUnscaledGameTime();
                // Logs the switch's index in listOfCurrentSwitch, the screen position, and the
                // time since the previous tap or the start.
                recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, switchPresenter.listOfCurrentSwitch.IndexOf(sv), data.position);
                lastReactTime = now;
            }
        }

        /// <summary>
        /// A box is right when the entrance it reached is open and of its kind; a limited entrance
        /// then counts down and greys out at 0.
        /// </summary>
        void BoxReached(BoxView bv)
        {
            // bv.current is the object the box stands on when it arrives; its EndPointView is the
            // entrance reached.
            EndPointView epv = bv.current.GetComponent<EndPointView>();
            // The entrance's position, the same index used by exitKinds.
            int exit = System.Array.IndexOf(endPointPresenter.listOfCurrentEndPoint, epv);
            // A greyed-out entrance counts as wrong even when its kind matches; the box's own kind
            // is looked up by its id.
            bool isCorrect = epv.isActive && exitKinds[exit] == boxKinds[bv.boxId];
            if (isCorrect && epv.limitExit)
            {
                epv.CountChange();
            }
            // The box is removed whether it is right or wrong.
            bv.DestroyAnim();

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateEndQuestionDetails(dataModel.currentStage, bv.boxId, isCorrect, bv.boxId, exit, now);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, bv.boxId, now);
            // Scoring runs before the feedback, so combo - 1 below already includes this box; the
            // first right box in a run passes 0.
            ScoreCalculation(isCorrect, bv.boxId);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                GameGM.instance.commonUI.AnswerCorrect(bv.transform.position, Vector3.one, dataModel.combo - 1, true);
            }
            else
            {
                GameGM.instance.commonUI.AnswerWrong(bv.transform.position, Vector3.one, true);
            }

            // Counted by arrival, not by box id.
            answeredBoxes++;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(answeredBoxes);
            // The arrival that brings the count to totalQuestion starts the stage end.
            if (answeredBoxes >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
            }
        }

        /// <summary>
        /// A right box earns baseScore plus the combo bonus (none on the first in a row,
        /// comboBaseBonus on the second, then comboPlusBonus more each, up to maxComboCount).
        /// The limit is what a right box would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, int q)
        {
            int combo = dataModel.combo + 1;
            // For example, with comboBaseBonus 5, comboPlusBonus 2 and maxComboCount 5, runs of 1
            // to 6 right boxes give bonuses of 0, 5, 7, 9, 11 and 11.
            int bonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            int limit = dataModel.baseScore + bonus;
            int marks = isCorrect ? limit : 0;
            // A wrong box resets the run to 0; stageScoreLimit still grows by the full limit.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, q, marks, dataModel.currentScore, limit);
        }

        IEnumerator StageEnd()
        {
            // Input closes first so no switch tap is logged after the last box.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            // Belts stop after the base stage end and a further 1 s wait.
            SpeedControl(0);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            // The levels unlocked (serverLevel, the highest so far) stay unlocked; the app keeps them with the level.
            recordModel.SaveUnlockInfo(Mathf.Max(GameGM.instance.serverLevel, endLevel), GameGM.instance.unlockFactor);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Rounded percentage of right boxes; for example, 17 of 20 gives 85.
            int accuracy = Mathf.RoundToInt(dataModel.correctQuestion * 100f / dataModel.totalQuestion);
            // Result stats go in fixed slots: right boxes, highest combo, accuracy.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = accuracy.ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void StopPlay()
        {
            // Stops new boxes only; belt speed is left as it is.
            spawning = false;
        }

        protected override void SceneClear()
        {
            StopPlay();
            // Switches stop and the level is destroyed; the next InitGame builds a new one through
            // SetupLevel.
            switchPresenter.StopAllSwitch();
            levelPrefabPresenter.DestroyGameObject();
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Logs the press position, turned into world space, against the latest box.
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
