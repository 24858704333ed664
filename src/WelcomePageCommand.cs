/*
 * Shows the welcome page and reacts to its click. On show, it creates and registers
 * WelcomePageMediator with the display name, jumps to the training page and disables page
 * dragging. On click, it shows the training progress bar if that page exists and enables dragging
 * again.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class WelcomePageCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        if ("E_OnClickWelcome" == noti.Name)
        {
            if (Facade.HasMediator("TrainingPageMediator"))
            {
                TrainingPageMediator trainingPageMediator = (TrainingPageMediator)Facade.RetrieveMediator("TrainingPageMediator");
                trainingPageMediator.ShowProgressBar();
            }
            SendNotification("E_EnableDragPage");
        }
        else if (noti.Name == "E_ShowWelcomePage")
        {
            // The guard makes repeated show notifications no-ops while the mediator stays
            // registered.
            if (!Facade.HasMediator("WelcomePageMediator"))
            {
                DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
                WelcomePageMediator welcomePageMediator = new WelcomePageMediator();
                Facade.RegisterMediator(welcomePageMediator);
                welcomePageMediator.CreateView(UIRoot.ScreenDeafult);
                welcomePageMediator.Init(dataProxy.GetDisplayName());
                welcomePageMediator.Show();
                UICreateData uICreateData = UICreateData.CreateUICreateData(dataProxy.IsOTMember);
                // The training page index comes from a layout built for the member's IsOTMember
                // flag.
                int targetPage = uICreateData.GetPageIndex(PublicEnum.MenuBarButtonType.training);
                SendNotification("E_ForceJumpPage", targetPage);
                SendNotification("E_DisableDragPage");
            }
        }
    }
}
