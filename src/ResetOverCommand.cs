/*
 * Opens the reset-over screen on E_ShowResetOver, registering its mediator only once, then
 * creating the view in the default layer, initializing it and showing it.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
public class ResetOverCommand : SimpleCommand
{
	public ResetOverCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		if (noti.Name == "E_ShowResetOver")
		{
			if (Facade.HasMediator("ResetOverMediator"))
				return;
			ResetOverMediator mediator = new ResetOverMediator();
			Facade.RegisterMediator(mediator);
			mediator.CreateView(UIRoot.ScreenDeafult);
			mediator.Init();
			mediator.Show();
		}
	}
}
