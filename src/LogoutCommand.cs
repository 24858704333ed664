/*
 * Logs the user out after a confirmation popup, or at once on a forced logout, and also offers a
 * data-only reset that leaves the UI alone. A full logout clears DataProxy, removes every
 * mediator, stops all DOTween tweens and then asks for the machine-status and init pages.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class LogoutCommand : SimpleCommand {
    public LogoutCommand() : base() { }
    // ======== ======== APIs ======== ======== //
    public override void Execute(INotification noti) {
        if (noti.Name == "E_Logout") {
            DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
            // Demo sessions confirm with a password box that is given the member's stored
            // password. In either box, Logout runs only through the "是" button's destroyCallback.
            if (dataProxy .IsDemo) {
                SendNotification("E_PopUpMessageBoxWithPassword",
                    new MessageBoxWithPasswordPopUpVO() {
                        title = "登出",
                        message = "是否確定登出?",
                        password = dataProxy.GetMember().password,
                        buttonCallbacks = new ActionStringPair[] {
                            new ActionStringPair() { name = "是", destroyCallback = Logout },
                            new ActionStringPair() { name = "否" }
                        }
                    }
                );
            } else {
                SendNotification("E_PopUpMessageBox",
                    new PopUpVO() {
                        title = "登出",
                        message = "是否確定登出?",
                        buttonCallbacks = new ActionStringPair[] {
                            new ActionStringPair() { name = "是", destroyCallback = Logout },
                            new ActionStringPair() { name = "否" }
                        }
                    }
                );
            }
        }else if(noti.Name == "E_ForceLogout") {
            Logout();
        } else if(noti.Name == "E_DataResetLogout") {
            DataReset();
        }
    }
    private void Logout() {
        DataReset();
        // Data is reset before the mediators are removed, and the status and init pages are
        // requested only afterwards, once the old mediators are gone.
        Facade.RemoveAllMediator(null);
        DG.Tweening.DOTween.KillAll();
        SendNotification("E_ShowMachineStatus");
        SendNotification("E_ShowInitPage");
    }
    private void DataReset() {
        DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        dataProxy.OnLogout();
    }
}
