/*
 * A pop-up that sells subscriptions through three IAPButtons for one month, six months and one
 * year, and links to the terms and privacy pages. Init gives each button its product code and a
 * shared handler, which passes the chosen product code to the caller. Close reports false to the
 * caller and then closes the pop-up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseBoxView : PopUpBaseView
{
    #region Serializable Field
    public IAPButton monthButton;
    public IAPButton sixMonthButton;
    public IAPButton yearButton;
    public Button btnTeam;
    public Button btnPrivacyPolicy;
	public Button btnClose;
    #endregion

    /// <summary>
    /// onClickPurchase receives the product code of the button pressed; onClick receives false when
    /// the pop-up is closed.
    /// </summary>
    System.Action<string> onClickPurchase;
    System.Action<bool> onClick;


    protected override void Awake()
    {
        base.Awake();
        btnClose.onClick.AddListener(OnClickClose);
        btnTeam.onClick.AddListener(OnClickTeam);
        btnPrivacyPolicy.onClick.AddListener(OnClickPrivacy);
    }

    /// <summary>
    /// 存入 month,sixMonth,year 訂閱商品代碼以供表現 UI及提供購買使用
    /// </summary>
    public void Init(string product1Month, string product6Month, string product1Year, Action<string> onClickPurchase, Action<bool> onClick, Action<PopUpBaseView> onClose,Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PurchaseBoxView::Init");
        }
        Init(onClose,onGameObjectRelease);
        this.onClickPurchase = onClickPurchase;
        this.onClick = onClick;
        // All three buttons share one handler; the code stored on each button tells the purchases
        // apart.
        monthButton.Init(product1Month, OnClickPurchase);
        sixMonthButton.Init(product6Month, OnClickPurchase);
        yearButton.Init(product1Year, OnClickPurchase);
    }

    /// <summary>
    /// 點擊購買
    /// </summary>
    private void OnClickPurchase(IAPButton iapButton)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PurchaseBoxView::OnClickPurchase");
        }
        if (onClickPurchase != null)
        {
            // Passing iapButton.product tells the caller which plan was chosen. The pop-up stays
            // open after a purchase click.
            onClickPurchase(iapButton.product);
        }
    }

    /// <summary>
    /// 點擊關閉
    /// </summary>
    private void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PurchaseBoxView::OnClickClose");
        }
        // Reports false to the caller, then closes.
        onClick(false);
        Close();
    }

    /// <summary>
    /// 點擊條款
    /// </summary>
    private void OnClickTeam()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PurchaseBoxView::OnClickTeam");
        }
        // Opens the terms page in the external browser and leaves the pop-up open.
        Application.OpenURL("http://www.sample-vendor.example/term.html");
    }

    /// <summary>
    /// 點擊隱私權
    /// </summary>
    private void OnClickPrivacy()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PurchaseBoxView::OnClickPrivacy");
        }
        // Opens the privacy page in the external browser and leaves the pop-up open.
        Application.OpenURL("http://www.sample-vendor.example/privacy.html");
    }
}
