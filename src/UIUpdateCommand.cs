/*
 * Accepts its notification and does nothing in Execute.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class UIUpdateCommand : SimpleCommand
{
	public UIUpdateCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		
	}
}
