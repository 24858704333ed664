using System.Collections;
using GameCommonUI;

namespace m010_hiking
{
    /// <summary>
    /// The training-plan game: the normal game with the mini training progress bar, the training
    /// result (progress bar, next / continue / finish buttons) and the app's training hand-offs.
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
        /// With today's progress finished only Finish is offered; otherwise Next once this training
        /// reached its target (progress 1), else Continue, each beside Exit.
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
            else if (endData.endProgress >= 1f)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                data.btnLeftAction = ResultViewStartNextTraining;
            }
            else
            {
                data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                data.btnLeftAction = ResultViewRestartGame;
            }
            ui.MiniTrainingProgressViewSetup(endData.todayProgress);
        }

        protected override IEnumerator PlayGameEndResultAnim(int star)
        {
            ui.ShowMiniTrainingProgressView();
            yield return StartCoroutine(base.PlayGameEndResultAnim(star));
            yield return StartCoroutine(ui.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));
        }

        /// <summary>
        /// Continue: the same training again, through the app.
        /// </summary>
        protected override void ResultViewRestartGame()
        {
            LeaveResultView(OnRestart, () =>
            {
                ui.ResultViewRestartGame();
                ui.MiniTrainingProgressBarOut();
            }, onContinueTraining.Invoke);
        }

        void ResultViewStartNextTraining()
        {
            LeaveResultView(OnExit, ui.ResultViewNextTraining, onNextTraining.Invoke);
        }

        void ResultViewFinishTraining()
        {
            LeaveResultView(OnExit, ui.ResultViewFinishTraining, onEngineExit.Invoke);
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
