using System;
using System.Linq;
using StandIn;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;

// Buying the pro version, restoring purchases, redeeming a gift card, from the account page.
public class PurchaseTests : AppSession
{
    // Account page "buy" -> the purchase box -> a subscription button; waits for the loading page to close.
    static void Buy(AcountView page, Func<PurchaseBoxView, IAPButton> product)
    {
        page.btnPurchase.onClick.Invoke();
        product(WaitFor<PurchaseBoxView>()).button.onClick.Invoke();
        UntilLoaded();
    }

    [Fact]
    public void ConfirmedPurchaseExtendsProTime()
    {
        AcountView page = SignInToAccountPage();
        Assert.False(Data.IsInPremiumExpiry);
        StoreStandIn.ConfirmNextPurchase();
        Buy(page, box => box.sixMonthButton);

        PurchaseSuccessPopUpView success = Object.FindObjectOfType<PurchaseSuccessPopUpView>();
        Assert.NotNull(Account.premium_expiry);
        Assert.InRange(Account.premium_expiry.Value, DateTime.Now.AddMonths(6).AddMinutes(-1), DateTime.Now.AddMonths(6));
        DateTime shown = Account.premium_expiry.Value.AddHours(8);
        Assert.Equal(string.Format("有效期將由即日起至{0}年{1}月{2}日。", shown.Year, shown.Month, shown.Day), success.txtContent.text);
        Assert.Equal(Account.premium_expiry, Data.GetMember().premium_expiry);
        Assert.True(Data.IsInPremiumExpiry);
        Assert.Equal("專業版會員", page.txtUserType.text);
        Assert.Empty(Data.GetMemberCard().transactionReceipt);
        Assert.Empty(Engine.Exceptions);
    }

    // The billing stand-in answers unpaid: the box and loading page close, nothing reaches the server, pro stays locked.
    [Fact]
    public void UnpaidPurchaseFails()
    {
        AcountView page = SignInToAccountPage();
        Buy(page, box => box.monthButton);

        Assert.Null(Object.FindObjectOfType<PurchaseSuccessPopUpView>());
        Assert.DoesNotContain(Object.FindObjectsOfType<PurchaseBoxView>(), b => b.gameObject.activeInHierarchy);
        Assert.Null(Account.premium_expiry);
        Assert.Empty(Account.Receipts);
        Assert.False(Data.IsInPremiumExpiry);
        Assert.Equal("一般會員", page.txtUserType.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A purchase the store confirms while the server is down for maintenance: the app keeps resending the receipt and
    // warns not to remove the app, but it is removed and installed again before the server is back; Ann signs in again.
    AcountView BuyWhileServerIsDownThenReinstall(AcountView page, Func<PurchaseBoxView, IAPButton> product)
    {
        Backend.State.SetMaintenance(true);
        StoreStandIn.ConfirmNextPurchase();
        page.btnPurchase.onClick.Invoke();
        product(WaitFor<PurchaseBoxView>()).button.onClick.Invoke();
        Assert.StartsWith("為了保障您的利益，請不要退出或移除程式", BoxText());
        Reinstall();
        Backend.State.SetMaintenance(false);
        SignIn();
        return AccountPage();
    }

    // A purchase the store confirmed but the server did not count (it was down for maintenance): the restore button
    // (bound in the prefab to AcountView.OnClickRestorePurchase) sends the store's receipts, the sync brings the account
    // back, and the page shows pro.
    [Fact]
    public void RestoreCountsAPurchaseTheServerMissed()
    {
        AcountView page = BuyWhileServerIsDownThenReinstall(SignInToAccountPage(), box => box.monthButton);
        Assert.Null(Account.premium_expiry);
        Assert.Equal("一般會員", page.txtUserType.text);

        page.OnClickRestorePurchase();
        UntilLoaded();

        Assert.NotNull(Account.premium_expiry);
        Assert.True(Account.premium_expiry.Value > DateTime.Now.AddMonths(1).AddMinutes(-1));   // and the store's earlier purchases
        Assert.Equal(Account.premium_expiry, Data.GetMember().premium_expiry);
        Assert.Equal("專業版會員", page.txtUserType.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A22 offline: two purchases the server missed; the device goes offline while the restore sends the first receipt.
    // The second is passed over offline, the restore ends and the loading page closes; offline, the sync that would
    // bring the account back fails and the page stays as it was.
    [Fact]
    public void RestoreEndsWhenTheDeviceGoesOffline()
    {
        AcountView page = BuyWhileServerIsDownThenReinstall(SignInToAccountPage(), box => box.monthButton);
        page = BuyWhileServerIsDownThenReinstall(page, box => box.sixMonthButton);

        page.OnClickRestorePurchase();
        Engine.Offline = true;
        UntilLoaded();

        Assert.Single(Account.Receipts);
        Assert.Null(Box());
        Assert.False(Data.IsInPremiumExpiry);
        Assert.Equal("一般會員", page.txtUserType.text);

        Assert.Empty(Engine.Exceptions);
    }

    // Settings "gift card" -> the QR scanner, the camera held to the card (a frame each engine frame) -> the look-up.
    static void ScanGiftCard(AcountView page, string code)
    {
        ShowQRCode("<mv>" + code + "</mv>");
        page.settingView.btnGiftCard.onClick.Invoke();
        Assert.True(Until(() => { ShowQRCode("<mv>" + code + "</mv>"); return Facade.HasMediator(LoadingPageMediator.NAME); }));
        Assert.True(Until(() => !Facade.HasMediator(LoadingPageMediator.NAME)));
    }

    [Fact]
    public void GiftCardExtendsProTime()
    {
        AcountView page = SignInToAccountPage();
        Backend.State.RegisterGiftCode("GIFT-30", 30, "專業版 30 日", "88");
        ScanGiftCard(page, "GIFT-30");

        QRUpgradePopUpView lookUp = Object.FindObjectsOfType<QRUpgradePopUpView>().Single(v => v.gameObject.activeInHierarchy);
        Assert.Equal("專業版 30 日", lookUp.association.text);
        Assert.Equal("HKD $88", lookUp.price.text);
        Assert.Null(Account.premium_expiry);
        lookUp.btnConfirm.onClick.Invoke();
        Assert.True(Until(() => Box() != null && Box().txtMessage.text.StartsWith("會籍已延長到")));

        DateTime expiry = Account.premium_expiry.Value;
        Assert.InRange(expiry, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));
        Assert.Equal(string.Format("會籍已延長到：\n{0}年{1}月{2}日", expiry.Year, expiry.Month, expiry.Day), BoxText());
        Assert.True(Data.IsInPremiumExpiry);
        Assert.Equal("專業版會員", page.txtUserType.text);
        Assert.Empty(Engine.Exceptions);
    }

    // A code the server does not know, and a sign-in code, are refused; the account stays as it was.
    [Fact]
    public void GiftCardLookUpRefusals()
    {
        AcountView page = SignInToAccountPage();
        ScanGiftCard(page, "NO-SUCH-CARD");
        Assert.Equal("QR code已被使用或不存在，\n請嘗試另一組條碼。", BoxText());
        Press("確認");

        Backend.State.RegisterLoginCode("LOGIN-1", Account.m_id);
        ScanGiftCard(page, "LOGIN-1");
        Assert.Equal("QR code為登入用途，此處無法使用。", BoxText());

        Assert.DoesNotContain(Object.FindObjectsOfType<QRUpgradePopUpView>(), v => v.gameObject.activeInHierarchy);
        Assert.Null(Account.premium_expiry);
        Assert.Equal("一般會員", page.txtUserType.text);
        Assert.Empty(Engine.Exceptions);
    }
}
