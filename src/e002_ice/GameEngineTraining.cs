using System.Collections;
using UnityEngine;

namespace e002_ice
{
    /// <summary>
    /// Training mode: the normal game plus the mini training progress bar and the training result
    /// buttons (next, continue, finish), which hand control back to the app.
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
            ui.MiniTrainingProgressInit();
            ui.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        /// <summary>
        /// Finishing today's progress leaves only Finish; otherwise a full progress offers the next
        /// training and a partial one continues this game, both beside Exit.
        /// </summary>
        protected override void SetupResultButtons(ResultMenuDataClass data)
        {
            data.engineType = GameController.GameEngine.training;
            data.nameSpace = dataModel.tName;
            data.startProgress = endData.startProgress;
            data.endProgress = endData.endProgress;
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
            }
            ui.MiniTrainingProgressViewSetup(endData.todayProgress);
        }

        protected override IEnumerator PlayGameEndResultAnim(int star)
        {
            ui.CanShine(star >= 2);
            ui.ShowResultView();
            yield return new WaitForSeconds(1f);
            ui.ShowMiniTrainingProgressView();
            yield return StartCoroutine(ResultAnimSteps(star));
            yield return StartCoroutine(ui.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));
        }

        protected override void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(LeaveResultView(() => { ui.ResultViewRestartGame(); ui.MiniTrainingProgressBarOut(); }, onContinueTraining.Invoke));
            }
        }

        void ResultViewStartNextTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(LeaveResultView(ui.ResultViewNextTraining, onNextTraining.Invoke));
            }
        }

        void ResultViewFinishTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(LeaveResultView(ui.ResultViewFinishTraining, onEngineExit.Invoke));
            }
        }

        void OnClickMiniProgressBar()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                ui.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }
    }
}
