/*
 * Stores the sound-effect setting from a notification body that must be a boxed bool.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class SoundSwitchCommand : SimpleCommand
{
	public SoundSwitchCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		dataProxy.SetSoundEffect((bool)noti.Body);
	}
}
