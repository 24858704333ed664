/*
 * Chooses what follows the end-of-training animation. If the level result added any levels, the
 * level-up animation plays. Otherwise the level-up-end step runs at once and user info override
 * sorting is turned off.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class OnEndTrainingAnimationEndCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        if (dataProxy.GetPlayerLevelResultAddedLevel() != 0)
        {
            SendNotification("E_ShowLevelUpAnimation");
        }
        else
        {
            SendNotification("E_OnLevelUpAnimationEnd");                        
            SendNotification("V_UserInfoSetOverrideSorting", false);
        }
    }
}
