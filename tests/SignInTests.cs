using System;
using System.IO;
using System.Linq;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Signing in and reaching an account (issue 6: jobs A1-A10, A35-A37): the app started as the engine runs it, against the
// backend stand-in, driven through its views' buttons and fields, checked by what the user sees.
public class SignInTests : IDisposable
{
    readonly BackendServer backend = AppHost.StartBackend();
    static IFacade Facade { get { return AppFacade.Instance; } }
    static DataProxy Proxy { get { return (DataProxy)Facade.RetrieveProxy(DataProxy.NAME); } }

    // A freshly installed app: nothing under persistentDataPath (saves, PlayerPrefs) from earlier tests; nobody signed in
    // to Facebook on the device.
    public SignInTests()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
        Facebook.Unity.FacebookStandIn.SignOut();
    }

    public void Dispose() { Facebook.Unity.FacebookStandIn.SignOut(); backend.Stop(); }

    static void StartApp()
    {
        AppHost.Register();
        AppHost.Start();
        Assert.True(Until(() => AppHost.FirstScreen() != null || Box() != null || Shown<MaintenancePopUpView>() != null));
    }

    static void Restart() { Engine.Reset(); StartApp(); }

    static bool Until(Func<bool> cond) { return Engine.RunUntil(cond, 60 * 60); }

    static bool MainPage() { return Facade.HasMediator(PageGroupMediator.NAME); }

    static T Shown<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().LastOrDefault(v => v.gameObject.activeInHierarchy);
    }

    static MessageBoxView Box() { return Shown<MessageBoxView>(); }

    // The text of the message box on screen, once one is up.
    static string BoxText()
    {
        Assert.True(Until(() => Box() != null));
        return Box().txtMessage.text;
    }

    // Presses the pop-up's button labelled name and lets the pop-up close.
    static void Press(string name, PopUpBaseView popUp = null)
    {
        (popUp ?? Box()).GetComponentsInChildren<PopUpButton>().First(b => b.text.text == name).button.onClick.Invoke();
        Engine.RunFrames(60);
    }

    static LoginPageView LoginPage()
    {
        Shown<InitPageView>().btnEnter.onClick.Invoke();
        Assert.True(Until(() => Shown<LoginPageView>() != null));
        return Shown<LoginPageView>();
    }

    static void SignIn(BaseLoginView page, string name, string password)
    {
        page.username.text = name;
        page.password.text = password;
        page.loginButton.onClick.Invoke();
    }

    // An account that has agreed to the terms and has a full profile (no pop-ups at sign-in).
    MemberRecord Member(string email = null, string phone = null, string username = null, string fbid = null)
    {
        MemberRecord m = backend.State.AddMember(email, phone, username, "secret123", fbid, "Ann");
        m.agreed = true; m.firstname = "Ann"; m.lastname = "Lee"; m.gender = "F"; m.birthdate = new DateTime(1950, 1, 1); m.el_id = 1;
        return m;
    }

    // The login page's QR button, with the camera showing a QR code of text until the scanner closes.
    static void Scan(string text)
    {
        ZXing.Common.BitMatrix bits = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 200, 200);
        Color32[] pixels = new Color32[200 * 200];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = bits[i % 200, i / 200] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
        Engine.SetCameraFrame(pixels, 200, 200);
        Shown<LoginPageView>().qrLoginButton.onClick.Invoke();
        Assert.True(Until(() => Shown<QRScanView>() != null));
        Assert.True(Engine.RunUntil(() => { Engine.SetCameraFrame(pixels, 200, 200); System.Threading.Thread.Sleep(1); return Shown<QRScanView>() == null; }, 3000));
        Engine.SetCameraFrame(null, 0, 0);
    }

    // ---- A1: start with a saved account ----

    // A3 and A1: Facebook sign-in from the login page, then the next start signs the Facebook account in by itself.
    [Fact]
    public void FacebookAccountSignsInAndAgainAtNextStart()
    {
        MemberRecord m = Member(fbid: "fb55");
        Facebook.Unity.FacebookStandIn.SignIn("fb55", "Ann Lee", "Ann", "Lee");
        StartApp();
        LoginPage().fbLoginButton.onClick.Invoke();
        Assert.True(Until(MainPage));

        Restart();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.Equal(new[] { "fb", "auto" }, m.LoginRecords.Take(2).Select(r => (string)r["login_mode"]));
        Assert.Equal(m.m_id, Proxy.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // A save of the old app version is uploaded, deleted, and its account signed in.
    [Fact]
    public void OldSaveIsRestoredAndItsAccountSignedIn()
    {
        MemberRecord m = Member(email: "ann@example.com");
        string save = "{\"currentMember\":{\"member\":{\"m_id\":\"" + m.m_id + "\",\"password\":\"" + m.password + "\"}},"
                    + "\"v001_pairing\":[{\"m_id\":\"" + m.m_id + "\",\"t_name\":\"v001_pairing\",\"marks\":5}]}";
        File.WriteAllBytes(AppConst.SavePath, PelraVio.Sec.encryptToBytes(save));

        StartApp();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.False(File.Exists(AppConst.SavePath));
        Assert.Single(m.GameRecords);
        Assert.Equal("m_id", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Empty(Engine.Exceptions);
    }

    // Under maintenance a saved account may go on offline, after a warning.
    [Fact]
    public void MaintenanceOffersOfflineModeToSavedAccount()
    {
        Member(email: "ann@example.com");
        StartApp();
        SignIn(LoginPage(), "ann@example.com", "secret123");
        Assert.True(Until(MainPage));
        backend.State.SetMaintenance(true);

        Restart();
        Assert.Equal("伺服器維護中，請稍後賞試。", BoxText());
        Press("離線模式");
        Assert.StartsWith("如果進入離線模式", BoxText());
        Press("進入離線模式");

        Assert.True(Until(MainPage));
        Assert.Equal("ann@example.com", Proxy.GetMember().email);
    }

    // Without a save, the maintenance box stays until the retried version check finds the server back.
    [Fact]
    public void MaintenanceBoxStaysUntilServerIsBack()
    {
        backend.State.SetMaintenance(true);
        StartApp();
        Engine.RunFrames(60);
        Assert.NotNull(Shown<MaintenancePopUpView>());
        Assert.Null(AppHost.FirstScreen());

        backend.State.SetMaintenance(false);

        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));
        Engine.RunFrames(60);
        Assert.Null(Shown<MaintenancePopUpView>());
        Assert.Empty(Engine.Exceptions);
    }

    // A30: an obsolete version only offers the update, which opens the store and quits.
    [Fact]
    public void ObsoleteVersionSendsToTheStore()
    {
        backend.State.SetLatestVersion("v99.0");
        StartApp();

        Assert.Equal("你的應用程式版本需要更新。", BoxText());
        Press("前往更新");

        Assert.Null(AppHost.FirstScreen());
        Assert.Equal("market://details?id=com.syrevia.brainastic", Engine.OpenedUrls.Single());
        Assert.True(Engine.QuitRequested);
    }

    // ---- A2: password sign-in ----

    // The username page: a wrong password gives the error pop-up; the name is taken trimmed and in any case.
    [Fact]
    public void UsernamePageSignsInAfterWrongPassword()
    {
        MemberRecord m = Member(email: "ann@example.com", username: "annlee1");
        StartApp();
        LoginPage().loginUsernameButton.onClick.Invoke();
        Assert.True(Until(() => Shown<OldLoginView>() != null));
        OldLoginView page = Shown<OldLoginView>();

        SignIn(page, "annlee1", "secret999");
        Assert.Equal("找不到此帳戶或密碼不正確，請重新輸入。", BoxText());
        Press("確認");
        Assert.False(MainPage());

        SignIn(page, " AnnLee1 ", "secret123");
        Assert.True(Until(MainPage));
        Assert.Equal("username", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A3/A4: Facebook ----

    // Nobody signed in to Facebook: an error; an unknown Facebook user registers after agreeing, then completes the profile later.
    [Fact]
    public void UnknownFacebookUserRegistersAfterAgreeing()
    {
        StartApp();
        LoginPageView login = LoginPage();
        login.fbLoginButton.onClick.Invoke();
        Assert.Equal("無法連結Facebook，請重試。", BoxText());
        Press("確認");

        Facebook.Unity.FacebookStandIn.SignIn("fb77", "Bo Chan", "Bo", "Chan");
        login.fbLoginButton.onClick.Invoke();
        Assert.True(Until(() => Shown<AgreementView>() != null));
        Shown<AgreementView>().btnAgree.onClick.Invoke();
        Assert.StartsWith("恭喜你已註冊成功!", BoxText());
        Press("確認");
        Assert.True(Until(() => Shown<PresonalInfoView>() != null));
        Shown<PresonalInfoView>().btnSkip.onClick.Invoke();

        Assert.True(Until(MainPage));
        MemberRecord m = backend.State.Members.Single();
        Assert.Equal(("fb77", "Bo Chan", true), (m.fbid, m.name_display, m.agreed));
        Assert.Equal(m.m_id, Proxy.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A5: register with a verification code ----

    // A phone in use is refused; a wrong code is refused; the right one makes the account, whose code signs it in.
    [Fact]
    public void PhoneRegistrationWithCodeSignsIn()
    {
        Member(phone: "91234567");
        StartApp();
        LoginPage().registerButton.onClick.Invoke();
        Assert.True(Until(() => Shown<RegisterView>() != null));
        RegisterView page = Shown<RegisterView>();
        page.usernameInputfield.text = "91234567";
        page.registerNext.onClick.Invoke();
        Assert.Equal("手機號碼 已被使用。", BoxText());
        Press("確認");

        page.usernameInputfield.text = "92345678";
        page.registerNext.onClick.Invoke();
        Assert.True(Until(() => page.verifyGuideText.text.Contains("92345678")));
        page.verifyCode.text = "000000";
        page.registerButton.onClick.Invoke();
        Assert.Equal("驗證碼錯誤。", BoxText());
        Press("確認");
        string code = backend.State.LastCodeSentTo("92345678");
        page.verifyCode.text = code;
        page.registerButton.onClick.Invoke();
        Assert.Contains(code, BoxText());
        Press("繼續");

        Assert.True(Until(() => Shown<AgreementView>() != null));
        MemberRecord m = backend.State.Members.Single(x => x.phone_mobile == "92345678");
        Assert.Equal("phone", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Equal(m.m_id, Proxy.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // E-mail registration: a resend too soon is refused, a later one sends a new code, and past the limit the reset-over page shows.
    [Fact]
    public void EmailRegistrationResendsUpToTheLimit()
    {
        StartApp();
        LoginPage().registerButton.onClick.Invoke();
        Assert.True(Until(() => Shown<RegisterView>() != null));
        RegisterView page = Shown<RegisterView>();
        page.acTabButton[1].button.onClick.Invoke();
        page.usernameInputfield.text = "dan@example.com";
        page.registerNext.onClick.Invoke();
        Assert.True(Until(() => page.verifyGuideText.text.Contains("dan@example.com")));
        page.btnResend.onClick.Invoke();
        Assert.Equal("請稍後再嘗試。", BoxText());
        Press("確認");

        for (int i = 0; i < 5; i++)   // the backend stand-in's resend limit
        {
            string before = backend.State.LastCodeSentTo("dan@example.com");
            backend.State.Verifications.Single().next_resend_datetime = DateTime.Now;
            page.btnResend.onClick.Invoke();
            Assert.Equal("成功重發驗證碼。", BoxText());
            Press("確認");
            Assert.Equal(i + 1, backend.State.Verifications.Single().resent_count);
            Assert.NotEqual(before, backend.State.LastCodeSentTo("dan@example.com"));
        }
        backend.State.Verifications.Single().next_resend_datetime = DateTime.Now;
        page.btnResend.onClick.Invoke();

        Assert.True(Until(() => Facade.HasMediator(ResetOverMediator.NAME)));
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A6: reset a forgotten password ----

    // An unknown address is refused; the code sent to a known one becomes the password, pre-filled on the login page.
    [Fact]
    public void ForgottenPasswordIsResetWithCode()
    {
        MemberRecord m = Member(email: "ann@example.com");
        StartApp();
        LoginPage().forgotPasswordButton.onClick.Invoke();
        Assert.True(Until(() => Shown<ForgetPasswordView>() != null));
        ForgetPasswordView page = Shown<ForgetPasswordView>();
        page.user_name.text = "nobody@example.com";
        page.confirm_button.onClick.Invoke();
        Assert.Equal("找不到此帳戶，請重新輸入。", BoxText());
        Press("確認");

        page.user_name.text = "ann@example.com";
        page.confirm_button.onClick.Invoke();
        Assert.True(Until(() => Shown<RequestResetVerifyView>() != null));
        RequestResetVerifyView verify = Shown<RequestResetVerifyView>();
        verify.ver_code.text = "000000";
        verify.verify_btn.onClick.Invoke();
        Assert.Equal("驗證碼錯誤。", BoxText());
        Press("確認");
        string code = backend.State.LastCodeSentTo("ann@example.com");
        verify.ver_code.text = code;
        verify.verify_btn.onClick.Invoke();
        Assert.Contains(code, BoxText());
        Press("回到登入頁");

        LoginPageView login = Shown<LoginPageView>();
        Assert.Equal(("ann@example.com", code), (login.username.text, login.password.text));
        login.loginButton.onClick.Invoke();
        Assert.True(Until(MainPage));
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A7/A8: QR code ----

    // A login QR code read by the camera signs its account in, once.
    [Fact]
    public void LoginQrCodeSignsIn()
    {
        MemberRecord m = Member(email: "ann@example.com");
        backend.State.RegisterLoginCode("LOGIN-1", m.m_id);
        StartApp();
        LoginPage();

        Scan("<mv>LOGIN-1</mv>");

        Assert.True(Until(MainPage));
        Engine.RunFrames(60);
        Assert.Equal("qrcode", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Equal(m.m_id, Proxy.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // Codes that sign nobody in: a gift card, an unknown code, an untagged code, an expired code of an account with an e-mail.
    [Fact]
    public void QrCodesThatDoNotSignIn()
    {
        MemberRecord m = Member(email: "ann@example.com");
        backend.State.RegisterGiftCode("GIFT-1", 30, "1 month", "100");
        backend.State.RegisterLoginCode("OLD-1", m.m_id, expired: true);
        StartApp();
        LoginPage();

        Scan("<mv>GIFT-1</mv>");
        Assert.StartsWith("此為專業版功能", BoxText());
        Press("知道");
        Scan("<mv>NOPE-1</mv>");
        Assert.Equal("QR code無效，請嘗試另一組條碼。", BoxText());
        Press("確認");
        Scan("NOPE-2");
        Assert.StartsWith("QR條碼無法讀取", BoxText());
        Press("確認");
        Scan("<syrevia>OLD-1</syrevia>");
        Assert.Equal("您的QR Code已到期，不能使用此QR code登入", BoxText());
        Press("確認");
        Assert.Equal("請嘗試以電郵地址方式登入。", BoxText());
        Press("確認");

        Assert.False(MainPage());
        Assert.Empty(m.LoginRecords);
        Assert.Empty(Engine.Exceptions);
    }

    // A8: an expired code of an account with no e-mail, phone or Facebook leads to the link page; a verified e-mail signs in.
    [Fact]
    public void ExpiredQrCodeLinksAnEmailThenSignsIn()
    {
        MemberRecord m = Member(username: "eddie1");
        backend.State.RegisterLoginCode("OLD-2", m.m_id, expired: true);
        StartApp();
        LoginPage();
        Scan("<mv>OLD-2</mv>");
        Assert.StartsWith("您的QR Code已到期", BoxText());
        Press("確認");
        Assert.Equal("請以Facebook，電郵或手機方式同步帳戶，然後登入。", BoxText());
        Press("確認");
        Assert.True(Until(() => Shown<LinkPageView>() != null));
        Shown<LinkPageView>().btnEmail.onClick.Invoke();
        Assert.True(Until(() => Shown<LinkVerifyView>() != null));
        VerifyComponent verify = Shown<LinkVerifyView>().verifyComponent;
        verify.inputField.text = "eddie@example.com";
        verify.confirmButton.onClick.Invoke();
        Assert.Equal("我們已發送認證碼至你的電郵", BoxText());
        Press("確定");
        verify.inputField.text = backend.State.LastCodeSentTo("eddie@example.com");
        verify.confirmButton.onClick.Invoke();

        Assert.Equal("你的電郵地址已成功連結智活無限。", BoxText());
        Assert.True(Until(MainPage));
        Assert.Equal("eddie@example.com", m.email);
        Assert.Equal("eddie@example.com", Proxy.GetMember().email);
        Assert.Empty(Engine.Exceptions);
    }

    // A35: going back from the link page drops the account's data and returns to the login page.
    [Fact]
    public void LinkPageBackResetsToLoginPage()
    {
        MemberRecord m = Member(username: "eddie1");
        backend.State.RegisterLoginCode("OLD-2", m.m_id, expired: true);
        StartApp();
        LoginPage();
        Scan("<mv>OLD-2</mv>");
        Assert.StartsWith("您的QR Code已到期", BoxText());
        Press("確認");
        BoxText();
        Press("確認");
        Assert.True(Until(() => Shown<LinkPageView>() != null));

        Shown<LinkPageView>().btnBack.onClick.Invoke();

        Assert.True(Until(() => !Facade.HasMediator(LinkPageMediator.NAME) && Shown<LinkPageView>() == null));
        Assert.True(Facade.HasMediator(LoginMediator.NAME));
        Assert.Null(Proxy.gameData);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A9/A10: the sign-in pop-ups ----

    // Terms, profile, pro-expired notice and link reminder come one after another; at the next start none comes again.
    [Fact]
    public void SignInPopUpsComeInTurnOnce()
    {
        MemberRecord m = backend.State.AddMember(username: "carlwong", password: "secret123");
        m.premium_expiry = DateTime.Now.AddDays(-3);
        StartApp();
        LoginPage().loginUsernameButton.onClick.Invoke();
        Assert.True(Until(() => Shown<OldLoginView>() != null));
        SignIn(Shown<OldLoginView>(), "carlwong", "secret123");

        Assert.True(Until(() => Shown<AgreementView>() != null));
        Shown<AgreementView>().btnAgree.onClick.Invoke();
        Assert.True(Until(() => Shown<PresonalInfoView>() != null));
        PresonalInfoView profile = Shown<PresonalInfoView>();
        profile.btnConfirm.onClick.Invoke();
        Assert.Equal("請輸入所有資料", BoxText());
        Press("確定");
        profile.firstNameField.text = "Carl"; profile.lastNameField.text = "Wong";
        profile.yearField.text = "1950"; profile.monthField.text = "3"; profile.dayField.text = "4";
        profile.maleButton.onClick.Invoke();
        profile.educationLeveDropdown.value = 2;
        profile.btnConfirm.onClick.Invoke();
        Assert.Equal("您的專業版已經到期。", BoxText());
        Press("確定");
        Assert.Equal("為了保障您帳戶資料的安全，請務必於個人資料頁輸入聯絡資訊", BoxText());
        Press("確定");
        Assert.True(Until(MainPage));
        Assert.Equal((true, "Carl", "Wong", "M", new DateTime(1950, 3, 4)), (m.agreed, m.firstname, m.lastname, m.gender, m.birthdate));

        Restart();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.Null(Box());
        Assert.Empty(Engine.Exceptions);
    }

    // A9/A35: declining the terms logs out to the init page, and nothing is kept for the next start.
    [Fact]
    public void DecliningTermsLogsOut()
    {
        backend.State.AddMember(email: "gus@example.com", password: "secret123");
        StartApp();
        SignIn(LoginPage(), "gus@example.com", "secret123");
        Assert.True(Until(() => Shown<AgreementView>() != null));

        Shown<AgreementView>().btnDisagress.onClick.Invoke();

        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));
        Assert.Null(Proxy.gameData);
        Restart();
        Assert.Equal("init page", AppHost.FirstScreen());
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A35: log out ----

    // The demo account logs out only with its password; then the next start shows the init page.
    [Fact]
    public void DemoAccountLogsOutWithItsPassword()
    {
        MemberRecord m = Member(email: "ann@example.com");
        m.is_demo = true;
        StartApp();
        SignIn(LoginPage(), "ann@example.com", "secret123");
        Assert.True(Until(MainPage));

        Shown<AcountView>().settingView.btnLogout.onClick.Invoke();
        Assert.True(Until(() => Shown<MessageBoxWithPasswordView>() != null));
        MessageBoxWithPasswordView box = Shown<MessageBoxWithPasswordView>();
        Assert.Equal("是否確定登出?", box.txtMessage.text);
        box.inputField.text = "secret999";
        Press("是", box);
        Assert.True(box.warning.activeSelf);
        Assert.True(MainPage());
        box.inputField.text = "secret123";
        Press("是", box);

        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));
        Assert.False(MainPage());
        Restart();
        Assert.Equal("init page", AppHost.FirstScreen());
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A36/A37: OT staff ----

    // OT staff create a client, switch client, and open a client by its reference number (a wrong one is refused).
    [Fact]
    public void OtStaffCreatesSwitchesAndOpensClients()
    {
        MemberRecord staff = Member(email: "ot@example.com", username: "otstaff1");
        backend.State.MakeOtStaff(staff.m_id, 7);
        StartApp();
        SignIn(LoginPage(), "ot@example.com", "secret123");
        Assert.True(Until(() => Shown<EnterRefNoPageView>() != null));

        Shown<EnterRefNoPageView>().btnNewUser.onClick.Invoke();
        Assert.True(Until(() => Shown<PresonalInfoView>() != null));
        PresonalInfoView profile = Shown<PresonalInfoView>();
        profile.firstNameField.text = "Kit"; profile.lastNameField.text = "Lam";
        profile.yearField.text = "1940"; profile.monthField.text = "5"; profile.dayField.text = "6";
        profile.femaleButton.onClick.Invoke();
        profile.educationLeveDropdown.value = 1;
        profile.btnConfirm.onClick.Invoke();
        Assert.True(Until(() => Shown<EditGameSettingPopUp>() != null));
        Press("確定", Shown<EditGameSettingPopUp>());
        Assert.True(Until(MainPage));
        MemberRecord client = backend.State.Members.Single(x => x.u_type == "ot_member");
        Assert.Equal((7, "Kit"), (client.unit_id, client.firstname));
        Assert.Contains(client.ref_code, BoxText());
        Press("確定");

        Shown<UserInfomationView>().btnChangeRefNo.onClick.Invoke();
        Assert.Equal("是否確認切換個案並退出至輸入編號頁面？", BoxText());
        Press("是");
        Assert.True(Until(() => Shown<EnterRefNoPageView>() != null));
        EnterRefNoPageView page = Shown<EnterRefNoPageView>();
        page.inputField.text = staff.m_id + "-9-9";
        page.btnOldUser.onClick.Invoke();
        Assert.Equal("參考編號錯誤", BoxText());
        Press("確認");
        page.inputField.text = client.ref_code;
        page.btnOldUser.onClick.Invoke();

        Assert.True(Until(() => MainPage() && !Facade.HasMediator(EnterRefNoPageMediator.NAME)));
        Assert.Equal(client.m_id, Proxy.GetMember().m_id);
        Assert.True(Proxy.IsOTMember);
        Assert.Empty(Engine.Exceptions);
    }
}
