/*
 * Switches the game screen between several prebuilt HUD layouts and forwards game events to the
 * view components of the active one. Init must run first to map each HUDTypeName to its serialized
 * layout. SetHUDType or SetTutorialHUDType then picks a layout, caches and initialises its views,
 * shows only that layout and rewires its buttons. After that, the Update, Add and Set methods
 * forward to whichever views the last setup cached, and button clicks reach outside code through
 * onPauseButtonClick and onSkipTutButtonClick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameCommonUI
{
    public class HUD : MonoBehaviour
    {
        public HUDType hudType0;
        public HUDType hudType1;
        public HUDType hudType2;
        public HUDType hudType3;
        public HUDType hudType4;

        public HUDType tutHudType0;

        /// <summary>
        /// Filled by Init; every setup indexes it directly, so an enum value without an entry
        /// throws KeyNotFoundException.
        /// </summary>
        Dictionary<HUDTypeName, HUDType> hudNameToHud;

        int currentHudTypeNum;

        QuestionTimerView questionTimerView;
        QuestionCounterView questionCounterView;
        StarProgressView starProgressView;
        ScoreView scoreView;
        HUDButtonView pauseButtonView;
        ScoreBonusView scoreBonusView;
        ComboView comboView;
        HintsView hintsView;
        LifeView lifeView;

        HUDButtonView skipButtonView;

        Text goalText;

        /// <summary>
        /// The layout chosen by the last setup call; the activation loops compare each map entry
        /// against it by reference.
        /// </summary>
        HUDType currentHud;
        Animator hudAnim;
        /// <summary>
        /// Listeners on these events outlive layout switches, because each setup rewires the active
        /// layout's buttons to raise them.
        /// </summary>
        public OnBasicBtnClickEvent onPauseButtonClick;
        public OnBasicBtnClickEvent onSkipTutButtonClick;

        /// <summary>
        /// The click events are created here, so outside code can subscribe only after Init has
        /// run.
        /// </summary>
        public void Init()
        {
            hudNameToHud = new Dictionary<HUDTypeName, HUDType>();
            hudNameToHud.Add(HUDTypeName.Type0, hudType0);
            hudNameToHud.Add(HUDTypeName.Type1, hudType1);
            hudNameToHud.Add(HUDTypeName.Type2, hudType2);
            hudNameToHud.Add(HUDTypeName.Type3, hudType3);
            hudNameToHud.Add(HUDTypeName.Type4, hudType4);
            hudNameToHud.Add(HUDTypeName.TutType0, tutHudType0);

            onPauseButtonClick = new OnBasicBtnClickEvent();
            onSkipTutButtonClick = new OnBasicBtnClickEvent();
        }

        /// <summary>
        /// Drops any listeners still attached to the outward click events when this object is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (onPauseButtonClick != null)
            {
                onPauseButtonClick.RemoveAllListeners();
            }

            if (onSkipTutButtonClick != null)
            {
                onSkipTutButtonClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Order matters: SetupHUDType caches the views that SetupHUDElements then fills with the
        /// game's data.
        /// </summary>
        public void SetHUDType(HUDDataClass hudData)
        {
            SetupHUDType(hudData.hudType);
            SetupHUDElements(hudData);
        }

        private void SetupHUDType(HUDTypeName selectedType)
        {
            currentHud = hudNameToHud[selectedType];

            //Get Components
            questionCounterView = currentHud.questionCounterView;
            starProgressView = currentHud.starProgressView;
            scoreView = currentHud.scoreView;
            pauseButtonView = currentHud.pauseButtonView;
            lifeView = currentHud.lifeView;

            //Init Components
            questionCounterView.Init(0);
            // Placeholder values keep the views consistent until SetupHUDElements reinitialises
            // the question total and the star thresholds from the game data.
            starProgressView.Init(1, 1, 1, 1);
            scoreView.Init();
            pauseButtonView.Init();

            scoreBonusView = currentHud.scoreBonusView;
            scoreBonusView.Init();

            // Only the views a layout uses are fetched: combo for Type1 and Type3, timer for Type2
            // and Type3, hints for Type4. The combo, timer and hint forwarders below therefore
            // depend on one of those layouts having been set up.
            switch (selectedType)
            {
                case HUDTypeName.Type0:
                    break;
                case HUDTypeName.Type1:
                    comboView = currentHud.comboView;
                    comboView.Init();
                    break;
                case HUDTypeName.Type2:
                    questionTimerView = currentHud.questionTimerView;
                    questionTimerView.Init();
                    break;
                case HUDTypeName.Type3:
                    comboView = currentHud.comboView;
                    comboView.Init();
                    questionTimerView = currentHud.questionTimerView;
                    questionTimerView.Init();
                    break;
                case HUDTypeName.Type4:
                    hintsView = currentHud.hintsView;
                    hintsView.Init();
                    break;
                default:
                    break;
            }

            // Shows only the chosen layout and hides every other entry in the map.
            foreach (var hudKeyPair in hudNameToHud)
            {
                if(hudKeyPair.Value != currentHud)
                {
                    hudKeyPair.Value.gameObject.SetActive(false);
                }
                else
                {
                    hudKeyPair.Value.gameObject.SetActive(true);
                }
            }

            // PlayHUDAnim fires triggers on this Animator, so a layout without one leaves hudAnim
            // as it was after an earlier setup, or null.
            if(currentHud.gameObject.GetComponent<Animator>() != null)
            {
                hudAnim = currentHud.gameObject.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("No Animator Found on Current HUD!");
            }
            
            // Must follow pauseButtonView.Init, which replaces the button's click event and so
            // discards any listener added before it.
            AssignPauseButtonEvent();
        }

        public void SetTutorialHUDType(HUDDataClass hudData)
        {
            SetupTutorialHUDType(hudData.hudType);
        }

        /// <summary>
        /// Sets up only the pause button for tutorial layouts, plus the skip button and goal text
        /// for TutType0; no score, question or timer views are initialised here.
        /// </summary>
        private void SetupTutorialHUDType(HUDTypeName selectedType)
        {
            pauseButtonView = hudNameToHud[selectedType].pauseButtonView;
            pauseButtonView.Init();
            switch (selectedType)
            {
                case HUDTypeName.TutType0:
                    skipButtonView = hudNameToHud[selectedType].skipButtonView;
                    skipButtonView.Init();
                    goalText = hudNameToHud[selectedType].goalText;
                    break;
            }
            currentHud = hudNameToHud[selectedType];

            foreach (var hudKeyPair in hudNameToHud)
            {
                if (hudKeyPair.Value != currentHud)
                {
                    hudKeyPair.Value.gameObject.SetActive(false);
                }
                else
                {
                    hudKeyPair.Value.gameObject.SetActive(true);
                }
            }

            if (currentHud.gameObject.GetComponent<Animator>() != null)
            {
                hudAnim = currentHud.gameObject.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("No Animator Found on Current HUD!");
            }

            // Both rewires run after the views' Init calls; AssignSkipTutButtonEvent does nothing
            // when no skip button was fetched.
            AssignPauseButtonEvent();
            AssignSkipTutButtonEvent();
        }

        private void SetupHUDElements(HUDDataClass data)
        {
            // Lives start at three. LifeView builds its icons only on its first Init, so later
            // calls just refill them.
            if (data.hasLife)
            {
                lifeView.Init(3);
            }

            UpdateTotalQuestion(data.totalQuestion);
            UpdateCurrentQuestion(data.currentQuestion);
            SetGameScore(data.currentScore);
            // Star thresholds and the maximum come from the data, replacing the placeholders set
            // in SetupHUDType.
            starProgressView.Init(data.firstStarScore, data.secondStarScore, data.thirdStarScore, data.maxScore);
            questionCounterView.SetQuestionProgressIcon(data.hudIcon);

            // Only timed layouts fetched a timer view, so the initial timer ratio is applied just
            // for Type2 and Type3.
            switch (data.hudType)
            {
                case HUDTypeName.Type2:
                case HUDTypeName.Type3:
                    UpdateQuestionTimer(data.questionTimer);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// goalText is assigned only by the TutType0 tutorial setup.
        /// </summary>
        public void SetupHUDTutGoalText(string _txt)
        {
            goalText.text = _txt;
        }

        public void PlayHUDAnim(string animatorParameter)
        {
            hudAnim.SetTrigger(animatorParameter);
        }

        public void UpdateQuestionTimer(float timeRatio)
        {
            questionTimerView.UpdateBarView(timeRatio);
        }

        public void ResetQuestionTimer()
        {
            questionTimerView.UpdateBarView(1);
        }

        public void UpdateCurrentQuestion(int currentQuestion)
        {
            questionCounterView.UpdateCurrentQuestion(currentQuestion);
        }

        public void UpdateTotalQuestion(int totalQuestion)
        {
            questionCounterView.UpdateTotalQuestion(totalQuestion);
        }

        public void SetGameScore(int scoreToSet)
        {
            scoreView.SetScore(scoreToSet);
        }

        /// <summary>
        /// Adds the same delta to both the animated score and the star progress.
        /// </summary>
        public void AddGameScore(int scoreToAdd)
        {
            scoreView.AddScore(scoreToAdd);
            starProgressView.UpdateScore(scoreToAdd);
        }

        public void AddGameScoreBonus(int scoreBonusToAdd)
        {
            scoreBonusView.AddScoreBonus(scoreBonusToAdd);
        }

        /// <summary>
        /// skipButtonView is set only by a TutType0 tutorial setup, hence the null check; the pause
        /// button must exist.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            pauseButtonView.SetInteractable(interactable);
            if (skipButtonView != null)
            {
                skipButtonView.SetInteractable(interactable);
            }
        }

        /// <summary>
        /// Clearing the button's listeners first keeps repeated setups from stacking duplicate
        /// callbacks.
        /// </summary>
        public void AssignPauseButtonEvent()
        {
            pauseButtonView.onButtonClick.RemoveAllListeners();
            pauseButtonView.onButtonClick.AddListener(PauseButtonEventCallback);
        }

        void PauseButtonEventCallback()
        {
            if (onPauseButtonClick != null)
            {
                onPauseButtonClick.Invoke();
            }
        }

        public void AssignSkipTutButtonEvent()
        {
            if(skipButtonView != null)
            {
                skipButtonView.onButtonClick.RemoveAllListeners();
                skipButtonView.onButtonClick.AddListener(SkipTutButtonEventCallback);
            }
        }

        void SkipTutButtonEventCallback()
        {
            if (onSkipTutButtonClick != null)
            {
                onSkipTutButtonClick.Invoke();
            }
        }

        /// <summary>
        /// comboView is set only by a Type1 or Type3 setup.
        /// </summary>
        public void SetHighestCombo(int highest)
        {
            comboView.SetHighestCombo(highest);
        }

        public void UpdateCombo(int currentCombo)
        {
            comboView.UpdateCombo(currentCombo);
        }

        public void ClearCombo()
        {
            comboView.ClearCombo();
        }

        /// <summary>
        /// hintsView is set only by a Type4 setup.
        /// </summary>
        public void UpdateTotalHints(int totalHints)
        {
            hintsView.UpdateTotalHints(totalHints);
        }

        public void UpdateUsedHints(int usedHints)
        {
            hintsView.UpdateUsedHints(usedHints);
        }

        /// <summary>
        /// Every SetupHUDType caches lifeView, but its icons exist only once SetupHUDElements has
        /// run with hasLife; before that, UpdateLifes does nothing.
        /// </summary>
        public void UpdateLife(int count)
        {
            lifeView.UpdateLifes(count);
        }
    }
}
