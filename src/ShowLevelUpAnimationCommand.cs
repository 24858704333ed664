/*
 * Opens the level-up animation once, running from the level before the latest gain up to the
 * member's current level.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowLevelUpAnimationCommand : SimpleCommand
{
	public ShowLevelUpAnimationCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		if (Facade.HasMediator("LevelUpAnimationMediator"))
			return;
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		Member member = dataProxy.GetMember();
		int addLevel = dataProxy.GetPlayerLevelResultAddedLevel();
		LevelUpAnimationMediator mediator = new LevelUpAnimationMediator();
		Facade.RegisterMediator(mediator);
		mediator.CreateView(UIRoot.ScreenDeafult);
		// The start level is the current level minus the added levels, so level 7 with 2 added
		// levels animates from 5 to 7.
		mediator.Init(member.level-addLevel,member.level);
	}
}
