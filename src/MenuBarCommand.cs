/*
 * Forces the menu bar shown or hidden depending on which of the two notifications arrived; it does
 * nothing if no menu bar mediator is registered or the name matches neither.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class MenuBarCommand : SimpleCommand 
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification noti )
	{
        MenuBarMediator pageMediator = Facade.RetrieveMediator("MenuBarMediator") as MenuBarMediator;
        if (pageMediator != null)
        {
            if (noti.Name == "E_ForceShowMenuBar"){
                pageMediator.ForceShow();
            }else if (noti.Name == "E_ForceHideMenuBar"){
                pageMediator.ForceHide();
            }
        }
	}
}
