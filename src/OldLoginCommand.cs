/*
 * Shows the old login page, creating, registering and initialising its mediator on the default
 * screen only the first time. On the close notification it closes the page if the mediator exists.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class OldLoginCommand : SimpleCommand 
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification noti )
	{
        if (noti.Name == "E_ShowOldLoginPage")
        {
            OldLoginMediator oldLoginMediator;
            if (Facade.HasMediator("OldLoginMediator"))
            {
                oldLoginMediator = (OldLoginMediator)Facade.RetrieveMediator("OldLoginMediator");
            }
            else
            {
                oldLoginMediator = new OldLoginMediator();
                Facade.RegisterMediator(oldLoginMediator);
                oldLoginMediator.CreateView(UIRoot.ScreenDeafult);
                oldLoginMediator.Init();
            }
            // Show runs on both paths, so a page closed earlier is shown again without rebuilding
            // its view.
            oldLoginMediator.Show();
        }else if (noti.Name == "E_CloseOldLoginPage")
        {
            if (Facade.HasMediator("OldLoginMediator"))
            {
                OldLoginMediator oldLoginMediator = (OldLoginMediator)(Facade.RetrieveMediator("OldLoginMediator"));
                oldLoginMediator.Close();
            }
        }
	}
}
