/*
 * Plays a level-up animation from lastLevel to newLevel and cleans up when it ends. Init passes
 * the two levels and three callbacks to the view. The two fly-text callbacks have empty bodies
 * here, so only the end callback has any effect. When the animation ends, the mediator removes
 * itself, sends E_OnLevelUpAnimationEnd, and then sends V_UserInfoSetOverrideSorting with false.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpAnimationMediator : Mediator, IMediator
{
	public new const string NAME = "LevelUpAnimationMediator";
    public new const string PREFAB_NAME = "LevelUpAnimation";


    public LevelUpAnimationMediator() : base(LevelUpAnimationMediator.NAME)
    {

    }

    private LevelUpAnimationView LevelUpAnimationView
    {
        get
        {
            return (LevelUpAnimationView)ViewComponent;
        }
    }
    
    public override void OnRegist()
    {
        base.OnRegist();
    }

    //----------------------------create&destroy--------------------------------------

    public override void CreateView(Transform root, string prefabName = null)
    {
        // The prefabName argument is ignored in favour of PREFAB_NAME.
        base.CreateView(root, LevelUpAnimationMediator.PREFAB_NAME);
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        return notifications;
    }

    public override void HandleNotification(INotification notification)
    {
        string name = notification.Name;
    }


    public override void OnRemove()
    {
        base.OnRemove();
    }

    
    public void Init(int lastLevel, int newLevel)
     {
         if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
                Debugger.Log(Debugger.LogType.Mediator,
                    "LevelUpAnimationMediator::Init", null);
        }
            
         // Both levels go to the view unchanged, and nothing here checks that newLevel is above
         // lastLevel.
         LevelUpAnimationView.Init(lastLevel, newLevel, OnCallFlyText, OnPlayFlyTextComplete, OnAnimationEnd);
     }

    void RegisterCallback()
    {
    }

    void OnCallFlyText()
    {
    }

    void OnPlayFlyTextComplete()
    {
    }

    void OnAnimationEnd()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                    "LevelUpAnimationMediator::OnAnimationEnd", null);
        }

        // Removal comes first, and the two notifications follow in this fixed order.
        Facade.RemoveMediator(LevelUpAnimationMediator.NAME);
        SendNotification("E_OnLevelUpAnimationEnd");
        // The body is a boxed false.
        SendNotification("V_UserInfoSetOverrideSorting", false);
    }
}
