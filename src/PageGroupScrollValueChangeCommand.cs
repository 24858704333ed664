/*
 * Reacts to the page group's scroll value, read as a float position in page units. User info is
 * fully visible only from 0.9 to 2.1 inclusive and hidden elsewhere, so 0.5 hides it and 1.5 shows
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class PageGroupScrollValueChangeCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        float value = (float)noti.Body;
        if (value < 0.9f || value > 2.1f)
        {
            SendNotification("V_UserInformationSetAlpha", 0f);
        }
        else
        {
            SendNotification("V_UserInformationSetAlpha", 1f);
        }
        
        MenuBarMediator menuBarMediator = (MenuBarMediator)Facade.RetrieveMediator("MenuBarMediator");
        // The menu bar moves to the nearest page: 1.6 rounds to 2, and 0.4 rounds to 0.
        menuBarMediator.ChangeIndex(Mathf.RoundToInt(value));
    }
}
