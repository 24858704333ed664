/*
 * Shows and hides the shared loading page. Its mediator is created and registered on the first
 * show and reused after that, and a close can carry a notification to send next.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class LoadingPageCommand : SimpleCommand {
    public LoadingPageCommand() : base() { }
    // ======== ======== APIs ======== ======== //
    public override void Execute(INotification noti) {
        if (noti.Name == "E_ShowLoadingPage") {
            LoadingPageMediator loadingPageMediator;
            // The first show builds the view under the default screen root and starts it with a
            // new hint; later shows go straight to PageIn.
            if (!Facade.HasMediator("LoadingPageMediator")) {
                loadingPageMediator = new LoadingPageMediator();
                Facade.RegisterMediator(loadingPageMediator);
                loadingPageMediator.CreateView(UIRoot.ScreenDeafult, null);
                loadingPageMediator.Init(LoadingHint.CreateLoadingHint());
            } else {
                loadingPageMediator = (LoadingPageMediator)(Facade.RetrieveMediator("LoadingPageMediator"));
            }
            loadingPageMediator.PageIn();
        } else if(noti.Name == "E_CloseLoadingPage") {
            // The body is an optional notification to continue with; a plain close passes null.
            INotification laterNoti = (INotification)(noti.Body);
            if (Facade.HasMediator("LoadingPageMediator")) {
                LoadingPageMediator loadingPageMediator = (LoadingPageMediator)(Facade.RetrieveMediator("LoadingPageMediator"));
                loadingPageMediator.PageOut(laterNoti);
            } else {
                // If no loading page was ever shown, the follow-up is sent at once instead of
                // being handed to PageOut.
                if(laterNoti != null) {
                    SendNotification(laterNoti);
                }
            }
        }
    }
}
