/*
 * Shows and closes the login page; a single LoginMediator is created on the first show, reset on
 * later shows, and stays registered after closing.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class LoginPageCommand : SimpleCommand {
    public LoginPageCommand() : base() { }
    // ======== ======== APIs ======== ======== //
    public override void Execute(INotification noti) {
        if (noti.Name == "E_ShowLoginPage") {
            LoginMediator loginMediator;
            if (Facade.HasMediator("LoginMediator")) {
                loginMediator = (LoginMediator)(Facade.RetrieveMediator("LoginMediator"));
                loginMediator.PageReset();
            } else {
                loginMediator = new LoginMediator();
                loginMediator.CreateView(UIRoot.ScreenDeafult, null);
                Facade.RegisterMediator(loginMediator);
                loginMediator.Init();
            }
            // The body is optional and is cast with as, so a body that is not a LoginDataVO passes
            // null to SetUserNameAndPassword.
            if (noti.Body != null) {
                loginMediator.SetUserNameAndPassword(noti.Body as LoginDataVO);
            }
            loginMediator.Show();
        } else if(noti.Name == "E_CloseLoginPage") {
            // Closing does nothing when no login mediator is registered.
            if (Facade.HasMediator("LoginMediator")) {
                LoginMediator loginMediator = (LoginMediator)(Facade.RetrieveMediator("LoginMediator"));
                loginMediator.Close();
            }
        }
    }
}
