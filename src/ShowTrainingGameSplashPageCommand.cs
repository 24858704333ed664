/*
 * Builds the splash-page data for today's current training and sends it with E_ShowGameSplash,
 * after disabling page dragging.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowTrainingGameSplashPageCommand : SimpleCommand
{
	public ShowTrainingGameSplashPageCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		TrainingTarget todayTrainingTarget = dataProxy.GetTodayTrainingTarget();
		// tp is used only to select game info by its t_name. The VO asks the target for its
		// current progress again and passes target.Clone() as startTrainingTarget next to the
		// target itself.
		TrainingProgress tp = todayTrainingTarget.GetCurrentTrainingProgress();
		SendNotification("E_DisableDragPage");
		SendNotification("E_ShowGameSplash", new GameSplashVO()
		{
			gameInfoGroupVO = dataProxy.GetGameInfoGroupVO(tp.t_name),
			todayTrainingTarget = todayTrainingTarget,
			trainingProgress = todayTrainingTarget.GetCurrentTrainingProgress(),
			startTrainingTarget = todayTrainingTarget.Clone(),
			isOTMode = dataProxy.IsOTMember
		});

	}
}
