/*
 * Builds the PopUpVO for the game-setting and reference-number prompts from an array of click
 * callbacks in the notification body. It fixes the button labels and forwards the result to the
 * matching ToNextAction notification, which PopUpCommand turns into mediator calls.
 */
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PopUpSettingCommand : SimpleCommand
{
    public PopUpSettingCommand() : base() {
    }

    public override void Execute(INotification noti)
    {
        if (noti.Name == "E_PopUpEditGameSetting")
        {
            // The body must hold at least two callbacks, in confirm then cancel order. The as-cast
            // gives null for any other type, and the indexing that follows then fails.
            Action<BaseClickContent>[] clickCallbackParas = noti.Body as Action<BaseClickContent>[];
            SendNotification("E_PopUpEditGameSettingToNextAction", new PopUpVO
            {
                buttonCallbacks = new ActionStringPair[]{
                    new ActionStringPair{name = "確定",clickCallback = clickCallbackParas[0]},
                    new ActionStringPair{name = "取消",clickCallback = clickCallbackParas[1]}
                }
            });
        }
        else if (noti.Name == "E_PopUpEnterRefNo")
        {
            // Three callbacks are required, mapped by index to the existing-user, new-user and
            // logout buttons.
            Action<BaseClickContent>[] clickCallbackParas = noti.Body as Action<BaseClickContent>[];
            SendNotification("E_PopUpEnterMessageBoxToNextAction", new PopUpVO
            {
                title = "請輸入參考編號",
                buttonCallbacks = new ActionStringPair[]
                {
                     new ActionStringPair{name = "舊用戶",clickCallback = clickCallbackParas[0]},
                    new ActionStringPair{name = "新用戶",clickCallback = clickCallbackParas[1] },
                     new ActionStringPair{name = "登出",clickCallback = clickCallbackParas[2]},
                }
            });
        }
        else if (noti.Name == "E_PopUpEnterRefNoCanBack")
        {
            // Same as the branch above, except the third callback is bound to a back button
            // instead of logout.
            Action<BaseClickContent>[] clickCallbackParas = noti.Body as Action<BaseClickContent>[];
            SendNotification("E_PopUpEnterMessageBoxToNextAction", new PopUpVO
            {
                title = "請輸入參考編號",
                buttonCallbacks = new ActionStringPair[]
                {
                     new ActionStringPair{name = "舊用戶",clickCallback = clickCallbackParas[0]},
                    new ActionStringPair{name = "新用戶",clickCallback = clickCallbackParas[1] },
                     new ActionStringPair{name = "返回",clickCallback = clickCallbackParas[2]},
                }
            });
        }
    }
}
