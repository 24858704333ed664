/*
 * On the show notification, registers a new mini loading mediator with its view on the popup
 * layer. On the close notification, removes that mediator by name if one is registered.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class MiniLoadingCommand : SimpleCommand
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification noti )
	{
        if (noti.Name == "E_ShowMiniLoading")
        {
            MiniLoadingMediator miniLoadingMediator = new MiniLoadingMediator();
            Facade.RegisterMediator(miniLoadingMediator);
            miniLoadingMediator.CreateView(UIRoot.ScreenPopUp);
        }else if (noti.Name == "E_CloseMiniLoading")
        {
            MiniLoadingMediator miniLoadingMediator = Facade.RetrieveMediator("MiniLoadingMediator") as MiniLoadingMediator;
            if (miniLoadingMediator != null)
            {
                // Removal goes through the facade by name, so any sender can close it without
                // holding the instance.
                Facade.RemoveMediator("MiniLoadingMediator");
            }
        }
	}
}
