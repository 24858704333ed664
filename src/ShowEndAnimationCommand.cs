/*
 * Opens the end-of-training animation once, passing OT membership and the body scaled to a whole
 * percentage.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowEndAnimationCommand : SimpleCommand
{
	public ShowEndAnimationCommand()
	{

	}

	public override void Execute(INotification noti)
	{

		if (Facade.HasMediator("EndTrainingAnimationMediator"))
			return;
		DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
		EndTrainingAnimationMediator mediator = new EndTrainingAnimationMediator();
		Facade.RegisterMediator(mediator);
		mediator.CreateView(UIRoot.ScreenDeafult);
		// The body must be a boxed float, since unboxing another numeric type throws; 0.756
		// becomes 75.6 and is floored to 75.
		mediator.Init(dataProxy.IsOTMember, Mathf.FloorToInt((float)noti.Body*100));


	}
}
