using System.Collections;
using GameCommonUI;

namespace a013_dropcard
{
    /// <summary>
    /// The normal game played as a daily training: the mini progress bar, the training result
    /// buttons (next, continue or finish) and the training bar in the result animation.
    /// </summary>
    public class GameEngineTraining : GameEngineNormal
    {
        public OnNextTrainingEvent onNextTraining;
        public OnContinueTrainingEvent onContinueTraining;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            onNextTraining.RemoveAllListeners();
            onContinueTraining.RemoveAllListeners();
        }

        protected override void SetupCommonUI()
        {
            base.SetupCommonUI();
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        /// <summary>
        /// When today's training is done only Finish is shown; otherwise a full bar offers the next
        /// training and a partial one offers to continue this one, each beside Exit.
        /// </summary>
        protected override void SetupResultData(ResultMenuDataClass data)
        {
            data.engineType = GameController.GameEngine.training;
            data.nameSpace = dataModel.tName;
            data.startProgress = endData.startProgress;
            data.endProgress = endData.endProgress;
            data.btnRightAction = ResultViewExitEngine;
            if (endData.isFinishTodayProgress)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
                data.btnLeftAction = ResultViewFinishTraining;
                data.btnRightEnable = false;
            }
            else if (endData.endProgress >= 1.0f)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                data.btnLeftAction = ResultViewStartNextTraining;
            }
            else
            {
                data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                data.btnLeftAction = ResultViewRestartGame;
            }
            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);
        }

        protected override void OnResultViewShown()
        {
            GameGM.instance.commonUI.ShowMiniTrainingProgressView();
        }

        protected override IEnumerator ResultAnimEnd()
        {
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));
        }

        protected override IEnumerator _ResultViewRestartGame()
        {
            GameGM.instance.commonUI.MiniTrainingProgressBarOut();
            yield return new UnityEngine.WaitForSeconds(0.8f);
            onContinueTraining.Invoke();
        }

        void ResultViewStartNextTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(ResultViewLeave(GameGM.instance.commonUI.ResultViewNextTraining, onNextTraining.Invoke));
            }
        }

        void ResultViewFinishTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(ResultViewLeave(GameGM.instance.commonUI.ResultViewFinishTraining, onEngineExit.Invoke));
            }
        }

        /// <summary>
        /// The mini progress bar leaves through the result page's exit.
        /// </summary>
        void OnClickMiniProgressBar()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }
    }
}
