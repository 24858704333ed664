/*
 * Restores the training page after the training result is dismissed: it removes the animation
 * front block, enables the submit button based on today's completed progress, and turns page
 * dragging back on.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using static PublicEnum;
using PelraVio;
using UnityEngine;

public class OnClickTrainingResultBackCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		SendNotification("E_DeactiveAnimationFrontBlock");
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		TrainingPageMediator trainingPageMediator = (TrainingPageMediator)Facade.RetrieveMediator("TrainingPageMediator");
		float progress = dataProxy.GetTodayCompletedProgress();        
		trainingPageMediator.EnableSubmitButton(progress);        
		SendNotification("E_EnableDragPage");
    }
}
