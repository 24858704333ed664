/*
 * Builds a row of menu buttons from a list of button types and tracks which one is highlighted.
 * Init must run first, since the highlight methods walk the button array it creates. A click is
 * forwarded only when its index differs from lastIndex, and it does not move the highlight itself;
 * ChangeIndex updates lastIndex, redraws the highlight and plays the page-swap sound.
 */
using System;
using UnityEngine;

public class MenuBarView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator animator;

    private MenuBarButton[] menuBarButtons;
    public GameObject menuBarButtonPrefab;
    public RectTransform menuBarButtonParent;

    private Action<int> onMenuButtonClick;
    /// <summary>
    /// Starts at -1 so that, before any start page is set, a click on any button index is
    /// forwarded.
    /// </summary>
    private int lastIndex = -1;

    public void Init(PublicEnum.MenuBarButtonType[] menuBarButtonTypes, Action<int> onMenuButtonClick)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MenuBarView::Init");
        }
        this.onMenuButtonClick = onMenuButtonClick;
        menuBarButtons = new MenuBarButton[menuBarButtonTypes.Length];
        for (int i = 0; i < menuBarButtonTypes.Length; i++)
        {
            GameObject newGo = Instantiate(menuBarButtonPrefab);
            newGo.transform.SetParent(menuBarButtonParent, false);
            menuBarButtons[i] = newGo.GetComponent<MenuBarButton>();
            // Each button gets its position i as its index and its type as an int; clicks come
            // back through OnMenuButtonClick with that index.
            menuBarButtons[i].Init(i, (int)menuBarButtonTypes[i], new Action<int>(OnMenuButtonClick));
        }
    }

    public void In()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MenuBarView::In");
        }
        // The in trigger fires only after the Wait0500 delay passes.
        Wait(WaitConst.Wait0500, () =>
        {
            animator.SetTrigger("in");
        });
    }

    public void ForceShow()
    {
        gameObject.SetActive(true);
    }

    public void ForceHide()
    {
        gameObject.SetActive(false);
    }

    private void OnMenuButtonClick(int index)
    {
        if (lastIndex == index)
        {
            return;
        }
        if (onMenuButtonClick != null)
        {
            onMenuButtonClick(index);
        }
    }

    private void DisplayButtons(int activeIndex)
    {
        for (int i = 0; i < menuBarButtons.Length; i++)
        {
            if (i == activeIndex)
            {
                menuBarButtons[i].Active();
            }
            else
            {
                menuBarButtons[i].Inactive();
            }
        }
    }

    public void SetStartPageNumber(int startPageNumber)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MenuBarView::SetStartPageNumber");
        }
        // Sets the highlight without the swap sound, unlike ChangeIndex.
        lastIndex = startPageNumber;
        DisplayButtons(startPageNumber);
    }

    public void ChangeIndex(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MenuBarView::ChangeIndex");
        }
        if (lastIndex != index)
        {
            lastIndex = index;
            DisplayButtons(index);
            PlaySwapPageSound();
        }
    }

    private void PlaySwapPageSound()
    {
        SoundManager.instance.PlayPageSwap();
    }
}
