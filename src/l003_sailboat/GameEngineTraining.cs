using System.Collections;
using UnityEngine.Events;

namespace l003_sailboat
{
    /// <summary>
    /// The game played as a training: the normal game plus the mini training progress bar, the
    /// training result (progress and the finish, next or continue button) and the hand-back to
    /// the app through onNextTraining and onContinueTraining.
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
        /// Today's progress finished: only Finish. Otherwise a full progress leads on to the next
        /// training and anything less continues this one; Exit is the right button.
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
            else
            {
                bool next = endData.endProgress >= 1f;
                data.btnLeftTextType = next ? ResultMenuBtnTextType.NextTraining : ResultMenuBtnTextType.ContinueTraining;
                data.btnLeftAction = next ? (UnityAction)ResultViewStartNextTraining : ResultViewRestartGame;
                data.btnRightAction = ResultViewExitEngine;
            }
            ui.MiniTrainingProgressViewSetup(endData.todayProgress);
        }

        protected override IEnumerator PlayGameEndResultAnim(int star)
        {
            ui.ShowMiniTrainingProgressView();
            yield return StartCoroutine(base.PlayGameEndResultAnim(star));
            yield return StartCoroutine(ui.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));
        }

        protected override void ResultViewRestartGame()
        {
            LeaveResultView(() => { ui.ResultViewRestartGame(); ui.MiniTrainingProgressBarOut(); }, onContinueTraining.Invoke);
        }

        void ResultViewStartNextTraining()
        {
            LeaveResultView(ui.ResultViewNextTraining, onNextTraining.Invoke);
        }

        void ResultViewFinishTraining()
        {
            LeaveResultView(ui.ResultViewFinishTraining, onEngineExit.Invoke);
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
