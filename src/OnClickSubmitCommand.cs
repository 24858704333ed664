/*
 * Decides what the submit button does from today's state in DataProxy. When today's question count
 * is 0, it opens the first local questionnaire (index 0) on the top screen layer. When completed
 * progress is below 4, it either prepares today's schedule or generates the next training
 * progress. Otherwise it jumps to page 0 for OT members, or shows the training report.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using static PublicEnum;
using PelraVio;

public class OnClickSubmitCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		if (dataProxy.GetTodayQuestionCount() == 0)
		{
			// This guard keeps a repeated click from registering a second QuestionaireMediator
			// while one already exists.
			if (!Facade.HasMediator("QuestionaireMediator"))
			{
				QuestionaireMediator questionaireMediator = new QuestionaireMediator();
				Facade.RegisterMediator(questionaireMediator);
				// create view                
				questionaireMediator.CreateView(UIRoot.ScreenTop);
				LocalQuestionnireInfo info = dataProxy.GetLocalQuestionnireInfo(0);
				questionaireMediator.Init(info.localQuestionInfos);
				SendNotification("E_ActiveAnimationFrontBlock");
			}
		}
		else if (dataProxy.GetTodayCompletedProgress() < 4)
		{
			// A null training target means today's schedule has not been prepared yet; otherwise
			// the next progress is generated from the existing target.
			if (dataProxy.GetTodayTrainingTarget() == null)
			{
				SendNotification("E_ReadyTodaySchedule");
			}
			else
			{
				SendNotification("E_GenNextTrainingProgress");
			}
		}
		else
		{
			if (dataProxy.IsOTMember)
			{
				SendNotification("E_JumpPage", 0);
			}
			else
			{
				SendNotification("E_ShowTrainingReport");
				SendNotification("E_ActiveAnimationFrontBlock");
			}			
		}
	}    
}
