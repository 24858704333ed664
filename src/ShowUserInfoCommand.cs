/*
 * Creates and refreshes the user-information panel. E_ShowUserInfo builds the panel once and
 * initializes it for OT or regular members. For regular members it also seeds MVI, seven-day
 * progress and the experience shown before the latest gain. The other notifications update the
 * existing mediator, so they expect E_ShowUserInfo to have registered it first.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowUserInfoCommand : SimpleCommand
{
	public ShowUserInfoCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		UserInfomationMediator mediator = (UserInfomationMediator)Facade.RetrieveMediator("UserInfomationMediator");
        if (noti.Name == "E_ShowUserInfo")
        {
            if (mediator == null)
            {
                bool isOTMode = dataProxy.IsOTMember;
                mediator = new UserInfomationMediator();
                Facade.RegisterMediator(mediator);
                mediator.CreateView(UIRoot.ScreenDeafult);
                MemberCard memberCard = dataProxy.GetMemberCard();
                Member member = memberCard.member;
                mediator.Init(isOTMode);
                // OT members skip MVI, seven-day progress and experience entirely.
                if (!isOTMode)
                {
                    int mbi = dataProxy.GetLastMVIBPI();

                    // 這邊需要為了動畫做處理
                    PlayerLevelResultVO playerLevelResultVO = dataProxy.GetPlayerLevelResultVO();
                    int originExp = 0;
                    int originLevel = 1;
                    // With a level result present, the bar starts where the player was before the
                    // gain: level 8 with addedLevel 2 starts at 6, with experience recomputed by
                    // PlayerLevelCalculater from newExp and precentage. Without one, the current
                    // level and stored exp are used, and a null exp leaves 0.
                    if (playerLevelResultVO != null)
                    {
                        originLevel = member.level - playerLevelResultVO.addedLevel;
                        originExp = PlayerLevelCalculater.GetOriganExp(member.level, playerLevelResultVO.addedLevel, playerLevelResultVO.newExp, playerLevelResultVO.precentage);
                    }
                    else
                    {
                        originLevel = member.level;
                        if (member.exp.HasValue)
                        {
                            originExp = member.exp.Value;
                        }
                    }
                    mediator.SetMVI(mbi);
                    mediator.UpdateSevenDayProgress(dataProxy.GetSevenDayProgress(), dataProxy.GetTodayDateTime());
                    mediator.SetExp(originExp, originLevel, false, true);
                }

                UpdateDisplayName(dataProxy, mediator);

                mediator.PlayAnimation();
            }
        }else if(noti.Name == "E_UpdateSevenDayProgress")
        {
            mediator.UpdateSevenDayProgress(dataProxy.GetSevenDayProgress(), dataProxy.GetTodayDateTime());
        }else if(noti.Name == "E_PlayAnimationUserInfo")
        {
            // Moves the bar, with animation, to newExp at the current level, starting from the
            // pre-gain values set when the panel was built; a level result must be present.
            mediator.SetExp(dataProxy.GetPlayerLevelResultVO().newExp, dataProxy.GetMember().level,is_animated:true, skip:false);
        }
        else if(noti.Name == "E_UpdateUserInfo")
        {
            UpdateDisplayName(dataProxy, mediator);
        }
    }

    /// <summary>
    /// Refreshes the upper display name plus the OT member name and reference code; shared by the
    /// first display and by E_UpdateUserInfo.
    /// </summary>
    private void UpdateDisplayName(DataProxy dataProxy, UserInfomationMediator mediator)
    {
        mediator.UpdateDisplayName(dataProxy.GetUpperDisplayName());
        mediator.UpdateOTMemberDisplayName(dataProxy.GetDisplayName());
        mediator.UpdateOTMemberRefNo(dataProxy.GetRefCode());
    }
}
