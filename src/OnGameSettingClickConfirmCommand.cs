/*
 * Applies a new GameSetting taken from the notification body. Switching isLangGameOn to 0 while
 * DataProxy reports that non-language targets must be generated first asks the user to confirm
 * that today's training will be regenerated. OnConfirm closes the settings view, updates
 * DataProxy, and then either uploads all data (online) or applies the result locally. Online, the
 * success and failure callbacks of the upload do the same UI refresh.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using static PublicEnum;
using PelraVio;
using UnityEngine;

public class OnGameSettingClickConfirmCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		GameSetting newGameSetting = (GameSetting)noti.Body;
		GameSetting originalGameSetting = dataProxy.GetGameSetting();
		// Only a change to 0 can prompt. For example, original 1 and new 0 leads to the check,
		// while 0 to 1 or an unchanged value goes straight to OnConfirm with false.
		if (newGameSetting.isLangGameOn != originalGameSetting.isLangGameOn && newGameSetting.isLangGameOn == 0)
		{
			if (dataProxy.NeedToGenNonLangTrainingTarget())
			{
				SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
				{
					message = "今天的訓練將會重新生成，是否繼續？"
					,buttonCallbacks = new ActionStringPair[]
					{
							new ActionStringPair()
							{
								name = "是"
								,clickCallback = (content)=>
								{
									OnConfirm(newGameSetting, true);
								}
							}
							,new ActionStringPair()
							{
								name = "否" 
							}
					}
				});
				// The return stops the call below from running. The 否 button has no callback, so
				// choosing it leaves the setting unapplied.
				return;
			}
		}
		OnConfirm(newGameSetting,false);		
	}

	void OnConfirm(GameSetting newGameSetting, bool isChangeTrainingTarget)
	{		
        AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
        acountMediator.CloseGameSetting();
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");        
		// The proxy is updated before the network check, so the online callbacks read the
		// already-updated setting back with GetGameSetting.
		bool success = dataProxy.UpdateGameSetting(newGameSetting, isChangeTrainingTarget);
		if (Server.instance.isNetworking)
        {
            SendNotification("E_ShowLoadingPage");
            // The success and failure callbacks run identical steps, so the user sees the success
            // popup even when the upload fails. The online path does not look at success.
            dataProxy.UploadAllOTData(()=>
                {
                	if (isChangeTrainingTarget)
					{
						SendNotification("E_UpdateTrainingProgressUI");
					}					
					acountMediator.SetGameSetting(dataProxy.GetGameSetting());
                    SuccessPopUp();                    
					SendNotification("E_CloseLoadingPage");
				}, (s)=>
				{
                    if (isChangeTrainingTarget)
					{
						SendNotification("E_UpdateTrainingProgressUI");
					}					
					acountMediator.SetGameSetting(dataProxy.GetGameSetting());
                    SuccessPopUp();                    
                    SendNotification("E_CloseLoadingPage");
				}, null);
        }
        else
        {
			// Offline, the popup and UI refresh happen only if UpdateGameSetting returned true;
			// otherwise nothing is shown.
			if (success)
			{
				if (isChangeTrainingTarget)
				{
					SendNotification("E_UpdateTrainingProgressUI");
				}				
				acountMediator.SetGameSetting(newGameSetting);
				SuccessPopUp();
			}
        }
    }

    void SuccessPopUp()
    {
        SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
            {
                title = "更改成功"
                ,message = "已成功變更遊戲設定。"
                ,buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair()
                    {
                        name = "確定"
                    }
                }
            });
    }
}
