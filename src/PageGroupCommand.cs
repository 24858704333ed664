/*
 * Forwards page-navigation notifications to PageGroupMediator. The jump and force-jump
 * notifications carry a page index, and the enable and disable notifications toggle the scroll
 * rect that lets pages be dragged. If PageGroupMediator is not registered, every notification is
 * ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class PageGroupCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        if (Facade.HasMediator("PageGroupMediator"))
        {
            PageGroupMediator pageGroupMediator = (PageGroupMediator)Facade.RetrieveMediator("PageGroupMediator");
            if (noti.Name == "E_JumpPage")
            {
                // The body must be a boxed int; any other type makes this cast throw.
                pageGroupMediator.JumpPage((int)noti.Body);
            }
            else if (noti.Name == "E_ForceJumpPage")
            {
                pageGroupMediator.ForceJumpPage((int)noti.Body);
            }
            else if (noti.Name == "E_EnableDragPage")
            {
                pageGroupMediator.EnableScrollRect();
            }
            else if (noti.Name == "E_DisableDragPage")
            {
                pageGroupMediator.DisableScrollRect();
            }
        }
    }
}
