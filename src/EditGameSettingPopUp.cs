/*
 * Game-settings pop-up with a row of level buttons acting as one radio group, a switch, and one
 * button per PopUpVO callback. Init marks the level matching the current default and opens the
 * pop-up. Pressing a callback button reports whether it was the first button and closes the
 * pop-up. After the close, it builds a GameSettingContent from the highlighted level and the
 * switch state, passes it to that button's click callback, then runs its destroy callback.
 */
using System;
using UnityEngine;

public class EditGameSettingPopUp : PopUpBaseView
{
    public HighlightButton[] gameLevelButton;
    public SwitchButton switchButton;

    private PopUpButton[] buttons;
    public GameObject buttonPrefab;
    public Transform buttonParent;

    private PopUpVO popUpVO;
    private Action<bool> onClick;

    private int selectIndex = -1;

    public void Init(PopUpVO popUpVO, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease, PublicEnum.GameDefaltLevelType gameDefaltLevelType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditGameSettingPopUp::Init");
        }

        Init(onClose, onGameObjectRelease);

        this.popUpVO = popUpVO;
        this.onClick = onClick;

        int index = 0;
        Array types = Enum.GetValues(typeof(PublicEnum.GameDefaltLevelType));
        // Walks the enum in declaration order, pairing the i-th value with gameLevelButton[i] and
        // gameDefaultLevelName[i], so both arrays need at least as many entries as the enum has
        // values. Example: with three levels and the second as current, only button 1 starts
        // tagged.
        foreach (PublicEnum.GameDefaltLevelType element in types)
        {
            bool tag = element == gameDefaltLevelType;
            
            gameLevelButton[index].Init(
                index, (int)element, PublicString.gameDefaultLevelName[index], 
                tag, OnGameLevelButtonClick);

            index++;
        }

        switchButton.Init(OnSwitchChange);
        // The switch is reset to on at every Init, whatever its previous value.
        switchButton.Set(true);

        if (popUpVO.buttonCallbacks != null)
        {
            buttons = new PopUpButton[popUpVO.buttonCallbacks.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                var buttonGameObject = UnityEngine.Object.Instantiate(buttonPrefab);
                buttonGameObject.transform.SetParent(buttonParent, false);

                buttons[i] = buttonGameObject.GetComponent<PopUpButton>();
                buttons[i].Init(i, popUpVO.buttonCallbacks[i].name, OnClick);
            }
        }
        else
        {
            // Without callbacks, no buttons are made and the button row is hidden.
            buttonParent.gameObject.SetActive(false);
        }

        PopOn();
    }

    private int GetGameLevel()
    {
        return GetHighLightButtonElementIndex(gameLevelButton);
    }

    private int GetLangIsOn()
    {
        if(switchButton.isOn)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private int GetHighLightButtonElementIndex(HighlightButton[] highlightButtons)
    {
        for(int i = 0; i < highlightButtons.Length; i++)
        {
            if(highlightButtons[i].isOn)
            {
                // The first highlighted button wins; -1 means none is on.
                return highlightButtons[i].elementIndex;
            }
        }

        return -1;
    }

    protected virtual void OnClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditGameSettingPopUp::OnClick");
        }

        if (onClick != null)
        {
            // The owner's callback gets true only for the first button.
            onClick(index == 0 ? true : false);
        }

        selectIndex = index;

        Close(() =>
        {
            // Both run once the close completes, the click callback before the destroy callback.
            InvokeClickCallback();
            InvokeDestroyCallback();
        });
        
    }

    public void InvokeClickCallback()
    {
        GameSettingContent gameSettingContent = new GameSettingContent();
        gameSettingContent.gameSetting = new GameSetting() { defaultLevel = GetGameLevel(), isLangGameOn = GetLangIsOn() };

        // Because of the bounds checks, a selectIndex of -1 (no button clicked yet) invokes
        // nothing.
        if (selectIndex >= 0 && popUpVO.buttonCallbacks.Length > selectIndex && popUpVO.buttonCallbacks[selectIndex].clickCallback != null)
        {
            popUpVO.buttonCallbacks[selectIndex].clickCallback(gameSettingContent);
        }
    }

    public void InvokeDestroyCallback()
    {
        if (selectIndex >= 0 && popUpVO.buttonCallbacks.Length > selectIndex && popUpVO.buttonCallbacks[selectIndex].destroyCallback != null)
        {
            popUpVO.buttonCallbacks[selectIndex].destroyCallback();
        }
    }

    private void OnGameLevelButtonClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditGameSettingPopUp::OnGameLevelButtonClick");
        }

        for (int i = 0; i < gameLevelButton.Length; i++)
        {
            // Matches on each button's own index, not its array position, turning that one button
            // on and every other off.
            if (gameLevelButton[i].index == index)
            {
                gameLevelButton[i].On();
            }
            else
            {
                gameLevelButton[i].Off();
            }
        }
    }

    private void OnSwitchChange(bool isOn)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditGameSettingPopUp::OnSwitchChange");
        }

        SoundManager.instance.PlayNormalButtonClick();
    }

    
}
