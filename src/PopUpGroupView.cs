/*
 * Manages a stack of pop-up windows under popUpGroupParent and pairs each with a dimming blocker
 * image. Requests made through AddBoxToNextAction open at once only when no pop-up is showing;
 * otherwise they wait in a queue. AddBox opens on top immediately. Most pop-ups are given
 * OnPopUpClose and OnPopUpRelease. Closing one removes it from popUpBaseViews and fades out a
 * blocker, and its release, after the close delay, opens the first queued request once nothing is
 * left open. Button and appear sounds briefly switch off input to the whole group through
 * rootCanvasGroup.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopUpGroupView : BaseView
{
    /// <summary>
    /// Input switch for the whole group. The sound helpers turn it off and back on after a delay.
    /// </summary>
    public CanvasGroup rootCanvasGroup;

    public RectTransform popUpGroupParent;         // 彈跳視窗的父層
    public GameObject messageBoxPrefab;            // 彈跳視窗
    public GameObject messageBoxWithPasswordPrefab;// 彈跳視窗 須輸入密碼
    public GameObject messageBoxWithLoadingPrefab; // 彈跳視窗 有Loading動畫
    public GameObject purchaseBoxPrefab;           // 購買彈跳視窗
    public GameObject purchaseIntroPreab;
    public GameObject purchaseSuccessPrefab;
    public GameObject qrUpgradePopUpPrefab;
    public GameObject maintenancePrefab;           // 維護彈跳視窗
    public GameObject agreementPrefab;             // 服務條款視窗
    public GameObject agreementUpdatePredfab;             // 服務條款更新視窗
    public GameObject agreementTermsPrefab;        // 服務條款細則
    public GameObject presonalInfoPrefab;          // 個人資料
    public GameObject enterMessageBoxPrefab;       // 彈跳視窗 須輸入數字
    public GameObject editGameSettingPrefab;       // 彈跳視窗 編輯遊戲進度條件

    /// <summary>
    /// Single-instance pop-ups. Each field is set when its box is created, and is used both to
    /// refuse a duplicate and to find the box again when closing it.
    /// </summary>
    PopUpBaseView maintenancePopUp; // 維護用彈跳視窗
    PopUpBaseView maintenanceLoadingPopUp;   // 維護SDK Loading
    PopUpBaseView maintenanceWarningPopUp;   // 維護週期警告
    PopUpBaseView messageBoxWithPasswordPopUp; // 需要輸入密碼的彈跳視窗
    PopUpBaseView presonalInfoPopUp; // 需要輸入個人資料的彈跳視窗
    PopUpBaseView iapWraningPopUp;

    // 擋板
    public GameObject imgBlockPrefab;             // 擋板
    public Image imgBlockTopest;                  // 最上層 不會被擋 跨場景切換的擋板

    /// <summary>
    /// popUpBaseViews holds the open pop-ups, nextPopUpBaseViewsAction the queued creations, and
    /// imgBlockList one blocker for each pop-up not yet closed.
    /// </summary>
    List<PopUpBaseView> popUpBaseViews = new List<PopUpBaseView>();
    List<Action> nextPopUpBaseViewsAction = new List<Action>();
    List<ImageFade> imgBlockList = new List<ImageFade>();


    Action onPurchaseIntroBoxClickGoPurchase;
    Action onPurchaseIntroBoxClickMoreIntro;


    #region Public function

    /// <summary>
    /// Stores the callbacks the purchase intro box forwards to. Until Init runs, those clicks only
    /// play sounds.
    /// </summary>
    public void Init(Action onPurchaseIntroBoxClickGoPurchase, Action onPurchaseIntroBoxClickMoreIntro)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::Init");

        this.onPurchaseIntroBoxClickGoPurchase = onPurchaseIntroBoxClickGoPurchase;
        this.onPurchaseIntroBoxClickMoreIntro = onPurchaseIntroBoxClickMoreIntro;
    }

    /// <summary>
    /// 加入維護Loading Popup
    /// </summary>
    /// <param name="PopUpVO">Popup內容</param>
    public void AddMaintenanceLoadingPopUp(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMaintenanceLoadingPopUp");

        // The guard only sees a box that has been created. While the request is still queued the
        // field stays null, so another call queues a second one.
        if (maintenanceLoadingPopUp == null)
            this.AddBoxToNextAction<MessageBoxView>(messageBoxWithLoadingPrefab, (popUpView) =>
            {
                maintenanceLoadingPopUp = popUpView;
                MessageBoxView loadingMessageBoxView = (MessageBoxView)popUpView;
                loadingMessageBoxView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            });
    }

    /// <summary>
    /// 加入維護Warning Popup
    /// </summary>
    /// <param name="PopUpVO">Popup內容</param>
    public void AddMaintenanceWarningPopUp(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMaintenanceWarningPopUp");

        if (maintenanceWarningPopUp == null)
            this.AddBoxToNextAction<MessageBoxView>(messageBoxPrefab, (popUpView) =>
            {
                maintenanceWarningPopUp = popUpView;
                MessageBoxView messageBoxView = (MessageBoxView)maintenanceWarningPopUp;
                messageBoxView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            });
    }

    /// <summary>
    /// 加入須輸入密碼的彈跳視窗
    /// </summary>
    /// <param name="popUpVO"></param>
    public void AddMessageBoxWithPassword(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMessageBoxWithPassword");

        if (messageBoxWithPasswordPopUp == null)
            this.AddBoxToNextAction<MessageBoxWithPasswordView>(messageBoxWithPasswordPrefab, (popUpView) =>
            {
                messageBoxWithPasswordPopUp = popUpView;
                MessageBoxWithPasswordView messageBoxView = (MessageBoxWithPasswordView)messageBoxWithPasswordPopUp;
                messageBoxView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            });
    }

    /// <summary>
    /// 加入維護Popup
    /// </summary>
    public void AddMaintenanceBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMaintenanceBox");

        if (maintenancePopUp == null)
            this.AddBoxToNextAction<MaintenancePopUpView>(maintenancePrefab, (popUpView) =>
            {
                // This box is not given Init here, so it reports neither close nor release to the
                // group.
                maintenancePopUp = popUpView;
            });
    }

    /// <summary>
    /// 關閉所有維護閃窗
    /// </summary>
    public void CloseAllMaintenanceBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::CloseAllMaintenanceBox");

        // Close reports through OnPopUpClose synchronously, so the current entry may already be
        // gone, and i-- makes the next pass re-read the same index. With [A, loading, B] and i =
        // 1, the loading box is removed, i drops to 0, the loop raises it to 1, and B is checked
        // next.
        for (int i = 0; i < popUpBaseViews.Count; i++)
        {
            if (maintenancePopUp != null && popUpBaseViews[i] == maintenancePopUp)
            {
                MaintenancePopUpView maintenancePopUpView = (MaintenancePopUpView)maintenancePopUp;
                maintenancePopUpView.Close(null);
                // The maintenance box is given no onClose, so Close reports nothing and this is its
                // only report.
                OnPopUpClose(maintenancePopUp);
                i--;
            }
            else if (maintenanceLoadingPopUp != null && popUpBaseViews[i] == maintenanceLoadingPopUp)
            {
                MessageBoxView messageBoxView = (MessageBoxView)maintenanceLoadingPopUp;
                messageBoxView.Close(null);
                // Close has normally removed the box already through its onClose. The check keeps
                // OnPopUpClose from running twice, which would fade out a second blocker.
                if (popUpBaseViews.Contains(maintenanceLoadingPopUp))
                    OnPopUpClose(maintenanceLoadingPopUp);
                i--;
            }
            else if (maintenanceWarningPopUp != null && popUpBaseViews[i] == maintenanceWarningPopUp)
            {
                 MessageBoxView messageBoxView = (MessageBoxView)maintenanceWarningPopUp;
                 messageBoxView.Close(null);
                if (popUpBaseViews.Contains(maintenanceWarningPopUp))
                    OnPopUpClose(maintenanceWarningPopUp);
                i--;
            }
        }
        // Dropping the queue means no pending pop-up opens when these boxes are later released.
        nextPopUpBaseViewsAction.Clear();
    }

    /// <summary>
    /// 加入通用彈跳視窗
    /// </summary>
    /// <param name="popUpVO">Popup內容</param>
    public void AddMessageBoxToNextAction(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMessageBoxToNextAction");

        // Queued behind any open pop-up. The sound plays when the box is actually created, not
        // when it is requested.
        this.AddBoxToNextAction<MessageBoxView>(messageBoxPrefab, (popUpView) =>
        {
            popUpView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    /// <summary>
    /// 加入輸入refNo彈跳視窗
    /// </summary>
    /// <param name="popUpVO">Popup內容</param>
    public void AddEnterMessageBoxToNextAction(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddEnterMessageBoxToNextAction");

        this.AddBoxToNextAction<EnterRefNoBoxView>(enterMessageBoxPrefab, (popUpView) =>
        {
            popUpView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    /// <summary>
    /// 加入編輯遊戲進度條件彈跳視窗
    /// </summary>
    /// <param name="popUpVO">Popup內容</param>
    /// <param name="gameDefaltLevelType">遊戲類別</param>
    public void AddEditGameSettingNextAction(PopUpVO popUpVO, PublicEnum.GameDefaltLevelType gameDefaltLevelType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddEditGameSettingNextAction");

        this.AddBoxToNextAction<EditGameSettingPopUp>(editGameSettingPrefab, (popUpView) =>
        {
            popUpView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease, gameDefaltLevelType);
            PlayPopUpSound();
        });
    }

    /// <summary>
    /// 加入通用彈跳視窗
    /// </summary>
    /// <param name="popUpVO">Popup內容</param>
    public void AddMessageBox(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddMessageBox");

        // Unlike AddMessageBoxToNextAction, this opens at once on top of whatever is showing, with
        // its own blocker.
        this.AddBox<MessageBoxView>(messageBoxPrefab, (popUpView) =>
        {
            popUpView.Init(popUpVO, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    /// <summary>
    /// 加入完善個人資料後續
    /// </summary>
    public void AddPresonalInfoBox(EditProfileVO editProfileVO, Action onClickSkip, Action<EditProfileVO, bool> onClickConfrim)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddPresonalInfoBox");

        this.AddBoxToNextAction<PresonalInfoView>(presonalInfoPrefab, (popUpView) =>
        {
            presonalInfoPopUp = popUpView;
            // The first callback runs onClickSkip and then the click sound for every click,
            // whatever flag is passed. onClickSkip must be non-null because it is called without a
            // check.
            popUpView.Init((b) =>
            {
                onClickSkip();
                OnPopUpClick(b);
            }, OnPopUpClose, OnPopUpRelease, onClickConfrim);
            popUpView.SetEditProfileVO(editProfileVO);
            PlayPopUpSound();
        });
    }

    /// <summary>
    /// 關閉完善個人資料後續
    /// </summary>
    public void ClosePresonalInfoBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::ClosePresonalInfoBox");

        for (int i = 0; i < popUpBaseViews.Count; i++)
        {
            if (presonalInfoPopUp != null && popUpBaseViews[i] == presonalInfoPopUp)
            {
                PresonalInfoView presonalInfoPopUpView = (PresonalInfoView)presonalInfoPopUp;
                // Close reports to OnPopUpClose at once, which removes the entry, so i-- re-reads
                // the same index.
                presonalInfoPopUpView.Close(null);
                i--;
            }
        }
        nextPopUpBaseViewsAction.Clear();
    }
    #endregion

    #region Private function

    /// <summary>
    /// 點擊彈跳視窗
    /// </summary>
    /// <param name="isConfirm">確認鍵是否被按下</param>
    void OnPopUpClick(bool isConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::OnPopUpClick");

        // Confirm and other buttons play different sounds, and each blocks group input for its own
        // delay.
        if (isConfirm)
            PlayNormalButtonSound();
        else
            PlayOtherButtonSound();
    }

    /// <summary>
    /// 通知彈跳視窗關閉
    /// </summary>
    /// <param name="popUpBaseView">彈跳視窗</param>
    void OnPopUpClose(PopUpBaseView popUpBaseView)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::OnPopUpClose");

        // Removes the pop-up and one blocker. Which blocker goes does not matter; only the paired
        // counts do.
        popUpBaseViews.Remove(popUpBaseView);
        TryBlockFadeOut();
    }

    /// <summary>
    /// 通知彈跳視窗要釋放
    /// </summary>
    /// <param name="popUpBaseView">彈跳視窗</param>
    void OnPopUpRelease(PopUpBaseView popUpBaseView)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::OnPopUpRelease");

        // Runs only when nothing is open, so a pop-up stacked with AddBox holds the queue until it
        // too is released. The action runs before RemoveAt(0) and adds to popUpBaseViews. Anything
        // it queues goes to the end, so index 0 is still the action just run.
        if (popUpBaseViews.Count == 0 && nextPopUpBaseViewsAction.Count > 0)
        {
            Action action = nextPopUpBaseViewsAction[0];
            action();
            nextPopUpBaseViewsAction.RemoveAt(0);
        }
    }

    void TryBlockFadeOut()
    {
        // Takes the newest blocker. The list must not be empty, which holds as long as every close
        // follows an AddBackground.
        ImageFade imageFade = imgBlockList[imgBlockList.Count - 1];
        // The blocker leaves the list at once, so a following close picks a different one while
        // this one is still fading. RemoveBackground's later Remove then finds nothing.
        imgBlockList.Remove(imageFade);
        imageFade.StartFade(0, 0.5f);
        Wait(WaitConst.Wait0500, () => {
            RemoveBackground(imageFade);
        });
    }
    #endregion

    #region Purchase

    public void AddPurchaseBox(string product1Month, string product6Month, string product1Year, Action<string> onClickPurchase)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddPurchaseBox");

        this.AddBox<PurchaseBoxView>(purchaseBoxPrefab, (popUpView) =>
        {
            popUpView.Init(product1Month, product6Month, product1Year, onClickPurchase, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    public void AddAgreementBox(Action onClickAgree, Action onClickDisagree = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddAgreementBox");

        this.AddBoxToNextAction<AgreementView>(agreementPrefab, (agreementView) =>
        {
            // AddAgreementTermsBox is passed as a callback. It uses AddBox, so the terms open on
            // top of the agreement box instead of waiting in the queue behind it.
            agreementView.Init(onClickAgree, onClickDisagree, AddAgreementTermsBox, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    public void AddAgreementUpdateBox(Action onClickAgree, Action onClickDisagree = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddAgreementUpdateBox");

        this.AddBoxToNextAction<AgreementView>(agreementUpdatePredfab, (agreementView) =>
        {
            agreementView.Init(onClickAgree, onClickDisagree, AddAgreementTermsBox, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    public void AddAgreementTermsBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddAgreementTermsBox");

        this.AddBox<AgreementTermsView>(agreementTermsPrefab, (agreementTermsView) =>
        {
            agreementTermsView.Init(OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    #endregion

    /// <summary>
    /// 加入彈跳視窗
    /// </summary>
    /// <typeparam name="T">彈跳視窗腳本類型</typeparam>
    /// <param name="prefab">預製物</param>
    /// <param name="onGameObjectCreate">生物件完成後執行此Action</param>
    void AddBoxToNextAction<T>(GameObject prefab, Action<T> onGameObjectCreate) where T : PopUpBaseView
    {
        // A null callback creates nothing at all, neither a pop-up nor a blocker.
        if (popUpBaseViews.Count == 0)
        {
            if (onGameObjectCreate != null)
            {
                AddBackground();
                onGameObjectCreate(GetBox<T>(prefab));
            }
        }
        else if (onGameObjectCreate != null)
        {
            // The closure keeps the prefab and callback. The blocker is added only when the action
            // runs, which keeps blockers paired with open pop-ups.
            nextPopUpBaseViewsAction.Add(() =>
            {
                AddBackground();
                onGameObjectCreate(GetBox<T>(prefab));
            });
        }
    }

    void AddBox<T>(GameObject prefab, Action<T> onGameObjectCreate) where T : PopUpBaseView
    {
        if (onGameObjectCreate != null)
        {
            AddBackground();
            onGameObjectCreate(GetBox<T>(prefab));
        }
    }

    T GetBox<T>(GameObject prefab) where T : PopUpBaseView
    {
        // The prefab must carry a T component, because the view is added to the list and has PopOn
        // called on it without a check.
        GameObject obj = Instantiate(prefab);
        // Passing false keeps the prefab's local layout under the parent. Being appended as the
        // last child, the pop-up draws above the blocker added just before it.
        obj.transform.SetParent(popUpGroupParent, false);
        T view = obj.GetComponent<T>();
        // Registered before PopOn, so the group counts it as open from the moment it starts
        // animating.
        popUpBaseViews.Add(view);

        view.PopOn();
        return view;
    }

    void AddBackground()
    {
        GameObject obj = Instantiate(imgBlockPrefab);
        obj.transform.SetParent(popUpGroupParent, false);
        ImageFade view = obj.GetComponent<ImageFade>();
        imgBlockList.Add(view);

        // Paired with the StartFade(0, 0.5f) call in TryBlockFadeOut.
        view.StartFade(0.5f, 0.5f);
    }
    void RemoveBackground(ImageFade imageFade)
    {
        // Called after the fade's delay. The Remove does nothing when TryBlockFadeOut has already
        // taken the blocker out.
        imageFade.Release();
        imgBlockList.Remove(imageFade);
    }

    /// <summary>
    /// 加入iap警告
    /// </summary>
    public void AddIAPWarning()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddIAPWarning");

        // Opens at once on top of other pop-ups. The field guard keeps a single warning until
        // RemoveIAPWarning clears it.
        if (iapWraningPopUp == null)
            this.AddBox<MessageBoxView>(messageBoxPrefab, (popUpView) =>
            {
                iapWraningPopUp = popUpView;
                popUpView.Init(new PopUpVO()
                {
                    message = "為了保障您的利益，請不要退出或移除程式，\n如有需要請聯絡我們。"
                }, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
                PlayPopUpSound();
            });
    }

    /// <summary>
    /// 除去iap警告
    /// </summary>
    public void RemoveIAPWarning()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::RemoveIAPWarning");

        if (iapWraningPopUp != null)
        {
            // Close reports to OnPopUpClose, which drops the box and one blocker. The field is
            // cleared so a later AddIAPWarning can open a new one.
            iapWraningPopUp.Close();
            iapWraningPopUp = null;
        }
    }

    public void ClosePurchasePopUp()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::ClosePurchasePopUp");

        for (int i = 0; i < popUpBaseViews.Count; i++)
        {
            // Only the first purchase box found is closed, because the break ends the scan.
            if (popUpBaseViews[i] is PurchaseBoxView)
            {
                PurchaseBoxView purchaseBoxView = (PurchaseBoxView)popUpBaseViews[i];
                purchaseBoxView.Close();
                i--;
                break;
            }
        }
    }

    #region purchase intro
    public void AddPurchaseIntroBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddPurchaseIntroBox");

        this.AddBox<ProIntroBoxView>(purchaseIntroPreab, (proIntroBoxViewView) =>
        {
            // The box receives separate hooks. OnPurchaseIntroBoxClickGoPurchase only plays the
            // confirm sound, OnPurchaseIntroBoxClickGoPurchaseClose only forwards to the Init
            // callback, and OnPurchaseIntroBoxClickMoreIntro does both for the more-intro choice.
            proIntroBoxViewView.Init(OnPurchaseIntroBoxClickGoPurchase, OnPurchaseIntroBoxClickGoPurchaseClose,
                OnPurchaseIntroBoxClickMoreIntro, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    public void AddPurchaseSuccesBox(string content)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddPurchaseSuccesBox");

        this.AddBox<PurchaseSuccessPopUpView>(purchaseSuccessPrefab, (purchaseSuccessPopUpView) =>
        {
            purchaseSuccessPopUpView.Init(content, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    void OnPurchaseIntroBoxClickGoPurchase()
    {
        PlayNormalButtonSound();
    }

    void OnPurchaseIntroBoxClickGoPurchaseClose()
    {
        onPurchaseIntroBoxClickGoPurchase?.Invoke();
    }

    void OnPurchaseIntroBoxClickMoreIntro()
    {
        PlayOtherButtonSound();
        onPurchaseIntroBoxClickMoreIntro?.Invoke();
    }

    #endregion
    /// <summary>
    /// 啟用最上層可穿透分場景的遮罩
    /// </summary>
    public void ActiveTopBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::ActiveTopBlock");

        // The topmost blocker is separate from imgBlockList and the pop-up pairing. It stays until
        // DisactiveTopBlock, whichever pop-ups open or close.
        imgBlockTopest.gameObject.SetActive(true);
    }

    /// <summary>
    /// 關閉最上層可穿透分場景的遮罩
    /// </summary>
    public void DisactiveTopBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::DisactiveTopBlock");

        imgBlockTopest.gameObject.SetActive(false);
    }

    public void AddPopUpUpgradePopUp(PopUpVO popUpVO, string association, string expiry_date, string price)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpGroupView::AddPopUpUpgradePopUp");

        // Opens immediately on top, like the purchase boxes, rather than waiting in the queue.
        this.AddBox<QRUpgradePopUpView>(qrUpgradePopUpPrefab, (boxView) =>
        {
            boxView.Init(popUpVO, association, expiry_date, price, OnPopUpClick, OnPopUpClose, OnPopUpRelease);
            PlayPopUpSound();
        });
    }

    #region sound
    void PlayNormalButtonSound()
    {
        // Each sound helper schedules its own re-enable. When calls overlap, the first delay to
        // end restores input even if a longer one is still running.
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () => {
            rootCanvasGroup.interactable = true;
        });
    }

    void PlayOtherButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayOtherButtonClick();
        Wait(WaitConst.Wait0261, () => {
            rootCanvasGroup.interactable = true;
        });
    }

    void PlayPopUpSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayPopUpAppear();
        Wait(WaitConst.Wait1000, () => {
            rootCanvasGroup.interactable = true;
        });
    }
    #endregion
}
