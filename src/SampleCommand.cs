/*
 * A command that ignores every notification it is given.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class SampleCommand : SimpleCommand
{
	public SampleCommand()
	{
	}

	public override void Execute(INotification noti)
	{
		
	}
}
