/*
 * Drives the training page's progress UI through four notifications that share the mediator and
 * DataProxy fetched at the start. Readying the schedule and refreshing the UI both build four
 * buttons from today's trainings. Generating the next progress compares today's completed count
 * with the UI progress kept in DataProxy, then either generates another game or moves on to the
 * splash page.
 */
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
public class TrainingPageCommand : SimpleCommand
{
	public TrainingPageCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		TrainingPageMediator mediator = (TrainingPageMediator)Facade.RetrieveMediator("TrainingPageMediator");
		DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        
        if (noti.Name == "E_GameSplashToTrainingPage")
        {
            mediator.FromSplashGameToTrainingPage();
            SendNotification("E_EnableDragPage");
        }
        else if (noti.Name == "E_ReadyTodaySchedule")
        {
            // The mediator is looked up before this check, so this branch does nothing when the
            // training page is not registered.
            if (Facade.HasMediator("TrainingPageMediator"))
            {
                dataProxy.ReadyTodaySchedule();
                List<TrainingProgress> todayTrainings = dataProxy.GetTodayTrainings();
                // Exactly four buttons are built, so today's trainings must hold at least four
                // entries; each button starts and ends on the same progress.
                TrainingProgressButtonVO[] trainingProgressButtonVOs = new TrainingProgressButtonVO[4];

                for(int i=0;i< trainingProgressButtonVOs.Length;i++)
                {
                    trainingProgressButtonVOs[i] = new TrainingProgressButtonVO{
                        startTrainingProgress = todayTrainings[i],
                        endTrainingProgress = todayTrainings[i],
                        localTrainingInfo = dataProxy.gameData.GetLocalTrainingInfo(todayTrainings[i].t_name)
                    };
                }

                mediator.SetTrainingProgressButtonVOs(trainingProgressButtonVOs);
                dataProxy.SetUIProgress(0);
                mediator.SetProgress(0, 0);
                SendNotification("E_DisableDragPage");
                // UI progress is reset to 0 both before generation and in the callback, whatever
                // value the callback receives.
                mediator.GenerateGame((int p)=>{
                    dataProxy.SetUIProgress(0);
				});
            }
        }
        else if (noti.Name == "E_GenNextTrainingProgress")
        {
			var todayProgress = dataProxy.GetTodayCompletedProgress();
            mediator.SetSubmitButtonText(todayProgress);
            int localProgress = dataProxy.GetUIProgress();
            // When completed progress is ahead of the UI, a game is generated unless the count
            // equals 4. For example, 2 completed with the UI at 1 sets the bar to (2, 2), and the
            // callback stores the value it is given. Otherwise the bar moves to the corner, UI
            // progress catches up to the floored count and the splash page opens.
            if (todayProgress > localProgress)
            {
                if(todayProgress != 4)
                {
                    int updateProgress = Mathf.FloorToInt(todayProgress);
                    mediator.SetProgress(todayProgress, updateProgress);
                    SendNotification("E_DisableDragPage");
                    mediator.GenerateGame((int p)=>{
                        dataProxy.SetUIProgress(p);
					});
                }
            }
            else{
                mediator.ProgressBarToRightTop();
                dataProxy.SetUIProgress(Mathf.FloorToInt(todayProgress));
                mediator.SetProgress(todayProgress, localProgress);
                SendNotification("E_ShowTrainingGameSplashPage");
            }
        }
		else if (noti.Name == "E_UpdateTrainingProgressUI")
		{
			List<TrainingProgress> todayTrainings = dataProxy.GetTodayTrainings();
			TrainingProgressButtonVO[] trainingProgressButtonVOs = new TrainingProgressButtonVO[4];

			for (int i = 0; i < trainingProgressButtonVOs.Length; i++)
			{
				trainingProgressButtonVOs[i] = new TrainingProgressButtonVO
				{
					startTrainingProgress = todayTrainings[i],
					endTrainingProgress = todayTrainings[i],
					localTrainingInfo = dataProxy.gameData.GetLocalTrainingInfo(todayTrainings[i].t_name)
				}; 

			}
			mediator.SetTrainingProgressButtonVOs(trainingProgressButtonVOs);
			var todayTrainingTarget = dataProxy.GetTodayTrainingTarget();
			var todayProgress = todayTrainingTarget.GetTodayTrainingProgress();
			int localProgress = todayProgress;
			bool progressing = todayTrainingTarget.IsProgressing();
			// When the target is not progressing, UI progress is kept one behind: 3 completed
			// gives a UI progress of 2.
			if (!progressing)
			{
				localProgress--;
			}
			dataProxy.SetUIProgress(localProgress);
			mediator.SetProgress(todayProgress, localProgress);
			mediator.ForceShowProgressBar();
		}
	}
}
