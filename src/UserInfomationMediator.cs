/*
 * Drives the user information panel loaded from the UserInformation prefab. Two notifications
 * change the panel from anywhere in the app: one sets override sorting from a bool body, and the
 * other sets alpha from a float body. Otherwise, callers use the public update methods
 * (experience, seven-day progress, display names, reference number, MVI). Each of them logs when
 * mediator logging is on and then calls the view. Taps on the leaderboard and
 * change-reference-number controls come back through callbacks given to the view in Init and leave
 * as notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

#region PageMediator
public class UserInfomationMediator : Mediator, IMediator
{
    public new const string NAME = "UserInfomationMediator";
    public const string PREFAB_NAME = "UserInformation";

    public UserInfomationMediator() : base(NAME)
    {
        // leave empty
    }

    /// <summary>
    /// Typed access to ViewComponent; the cast throws if the component is another view type.
    /// </summary>
    private UserInfomationView UserInfomationView { get { return (UserInfomationView)ViewComponent; } }


    #region struct function
    public override void OnRegist()
    {
        base.OnRegist();
        // leave empty
    }
    /// <summary>
    /// The prefabName argument is ignored, so this mediator always loads UserInformation.
    /// </summary>
    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        notifications.Add(NotiConst.V_UserInfoSetOverrideSorting);
        notifications.Add(NotiConst.V_UserInformationSetAlpha);
        return notifications;
    }
    /// <summary>
    /// The bodies are unboxed, and unboxing needs the exact type. For example, a body of 0.5 (a
    /// double) throws at the float cast, while 0.5f works. A null body throws at either cast.
    /// </summary>
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case NotiConst.V_UserInfoSetOverrideSorting:
                {
                    UserInfoSetOverrideSorting((bool)notification.Body);
                    break;
                }
            case NotiConst.V_UserInformationSetAlpha:
                {
                    SetAlpha((float)notification.Body);
                    break;
                }
        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
        // leave empty
    }
    #endregion

    /// <summary>
    /// Two private handlers are given to the view, and its clicks return through them; isOTMode is
    /// passed on unchanged.
    /// </summary>
    public void Init(bool isOTMode)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::Init");
        }
        UserInfomationView.Init(isOTMode, OnClickLeaderBoard, OnClickChangeRefNo);
    }
    public void PlayAnimation()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::PlayAnimation");
        }
        UserInfomationView.PlayAnimation();
    }
    /// <summary>
    /// The caller supplies today rather than this method reading the clock, so the caller chooses
    /// the reference date for the seven-day display.
    /// </summary>
    public void UpdateSevenDayProgress(SevenDayProgress sevenDayProgress, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::UpdateSevenDayProgress");
        }
        UserInfomationView.UpdateSevenDayProgress(sevenDayProgress, today);
    }
    /// <summary>
    /// By default the change is animated and not skipped; both flags go to the view unchanged.
    /// </summary>
    public void SetExp(int targetExp, int targetLevel, bool is_animated = true, bool skip = false)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::SetExp");
        }
        UserInfomationView.SetExp(targetExp, targetLevel, is_animated, skip);
    }

    public void UserInfoSetOverrideSorting(bool isOverride)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::UserInfoSetOverrideSorting");
        }
        UserInfomationView.UserInfoSetOverrideSorting(isOverride);
    }

    /// <summary>
    /// This is the same call that V_UserInformationSetAlpha triggers, for callers holding this
    /// mediator directly.
    /// </summary>
    public void SetAlpha(float value)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::SetAlpha");
        }
        UserInfomationView.SetAlpha(value);
    }


    /// <summary>
    /// No body is sent; listeners of E_ShowLeaderBoard open the board without data from this panel.
    /// </summary>
    private void OnClickLeaderBoard()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::OnClickLeaderBoard");
        }
        SendNotification(NotiConst.E_ShowLeaderBoard);
    }

    private void OnClickChangeRefNo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::OnClickChangeRefNo");
        }
        this.SendNotification(NotiConst.E_OnClickChangeRefNo);
    }

    public void UpdateDisplayName(string displayName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::UpdateDisplayName");
        }

        UserInfomationView.UpdateDisplayName(displayName);
    }

    public void UpdateOTMemberDisplayName(string displayName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::UpdateOTMemberDisplayName");
        }

        // This calls the view's UpdatOTMemberDisplayName, spelled as it stands.
        UserInfomationView.UpdatOTMemberDisplayName(displayName);
    }

    public void UpdateOTMemberRefNo(string refNo)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::UpdateOTMemberRefNo");
        }

        UserInfomationView.UpdateOTMemberRefNo(refNo);
    }

    public void SetMVI(int mvi)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "UserInfomationMediator::SetMVI");
        }

        UserInfomationView.SetMVI(mvi);
    }
}
#endregion

#region ComponentMediator
#endregion
