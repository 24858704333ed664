/*
 * Describes which pages the menu bar shows, whether daily updates apply and which page opens
 * first. It builds one layout for OT mode and another otherwise, and maps a button type to its
 * page index.
 */
using UnityEngine;

public class UICreateData
{
    public PublicEnum.MenuBarButtonType[] menuBarButtonTypes;
    public bool hasDailyUpdate;
    public int defultStartPage;
    /// <summary>
    /// Returns the position of the first matching entry, so page indices follow array order. A type
    /// absent from the layout, such as preformance in OT mode, falls back to defultStartPage.
    /// Requires menuBarButtonTypes to be set, as CreateUICreateData does.
    /// </summary>
    public int GetPageIndex(PublicEnum.MenuBarButtonType menuBarButtonType)
    {
        for (var i = 0; i < menuBarButtonTypes.Length; i++)
        {
            if (menuBarButtonType == menuBarButtonTypes[i])
                return i;
        }
        return defultStartPage;
    }

    public static UICreateData CreateUICreateData(bool isOTMode)
    {
        var result = new UICreateData();
        if(!isOTMode)
        {
            result.menuBarButtonTypes = new[] { PublicEnum.MenuBarButtonType.game, PublicEnum.MenuBarButtonType.record,  PublicEnum.MenuBarButtonType.training, PublicEnum.MenuBarButtonType.preformance ,PublicEnum.MenuBarButtonType.setting };
            result.hasDailyUpdate = true;
            // Index 2 is training in this five-entry layout.
            result.defultStartPage = 2;
        }
        else {
            result.menuBarButtonTypes = new[] { PublicEnum.MenuBarButtonType.game, PublicEnum.MenuBarButtonType.record, PublicEnum.MenuBarButtonType.training, PublicEnum.MenuBarButtonType.setting };
            result.hasDailyUpdate = false;
            // Index 0 is game in this four-entry layout.
            result.defultStartPage = 0;
        }
        return result;
    }
}
