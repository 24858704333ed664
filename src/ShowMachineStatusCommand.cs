/*
 * Registers one machine-status mediator and creates its view in the top UI layer; the command
 * itself calls neither Init nor Show.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowMachineStatusCommand : SimpleCommand
{
	public ShowMachineStatusCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		
		if (Facade.HasMediator("MachineStatusMediator"))
			return;
		MachineStatusMediator mediator = new MachineStatusMediator();
		Facade.RegisterMediator(mediator);
		mediator.CreateView(UIRoot.ScreenTop);
	}
}
