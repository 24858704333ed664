using System;
using System.IO;
using System.Linq;
using StandIn;
using StandIn.Backend;
using Xunit;

// Signing in and reaching an account: the app started as the engine runs it, against the
// backend stand-in, driven through its views' buttons and fields, checked by what the user sees.
public class SignInTests : AppSession
{
    // The login page's QR button, with the camera showing a QR code of text until the scanner closes.
    static void Scan(string text)
    {
        ShowQRCode(text);
        Shown<LoginPageView>().qrLoginButton.onClick.Invoke();
        WaitFor<QRScanView>();
        Assert.True(Engine.RunUntil(() => { ShowQRCode(text); System.Threading.Thread.Sleep(1); return Shown<QRScanView>() == null; }, 3000));
        Engine.SetCameraFrame(null, 0, 0);
    }

    // ---- A1: start with a saved account ----

    // A3 and A1: Facebook sign-in from the login page, then the next start signs the Facebook account in by itself.
    [Fact]
    public void FacebookAccountSignsInAndAgainAtNextStart()
    {
        MemberRecord m = Member(null, fbid: "fb55");
        SignInWithFacebook("fb55");

        Restart();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.Equal(new[] { "fb", "auto" }, m.LoginRecords.Take(2).Select(r => (string)r["login_mode"]));
        Assert.Equal(m.m_id, Data.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // A save of the old app version is uploaded, deleted, and its account signed in.
    [Fact]
    public void OldSaveIsRestoredAndItsAccountSignedIn()
    {
        MemberRecord m = Member();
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
        Member();
        SignIn();
        Backend.State.SetMaintenance(true);

        Restart();
        Assert.Equal("伺服器維護中，請稍後賞試。", BoxText());
        Press("離線模式");
        Assert.StartsWith("如果進入離線模式", BoxText());
        Press("進入離線模式");

        Assert.True(Until(MainPage));
        Engine.RunFrames(300);   // the sync's answer
        Assert.Equal("ann@example.com", Data.GetMember().email);
        Assert.Empty(Engine.Exceptions);
    }

    // Without a save, the maintenance box stays until the retried version check finds the server back.
    [Fact]
    public void MaintenanceBoxStaysUntilServerIsBack()
    {
        Backend.State.SetMaintenance(true);
        StartApp();
        Engine.RunFrames(60);
        Assert.NotNull(Shown<MaintenancePopUpView>());
        Assert.Null(AppHost.FirstScreen());

        Backend.State.SetMaintenance(false);

        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));
        Engine.RunFrames(60);
        Assert.Null(Shown<MaintenancePopUpView>());
        Assert.Empty(Engine.Exceptions);
    }

    // A30: an obsolete version only offers the update, which opens the store and quits.
    [Fact]
    public void ObsoleteVersionSendsToTheStore()
    {
        Backend.State.SetLatestVersion("v99.0");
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
        MemberRecord m = Member(username: "annlee1");
        StartApp();
        LoginPage().loginUsernameButton.onClick.Invoke();
        OldLoginView page = WaitFor<OldLoginView>();

        Login(page, "annlee1", "secret999");
        Assert.Equal("找不到此帳戶或密碼不正確，請重新輸入。", BoxText());
        Press("確認");
        Assert.False(MainPage());

        Login(page, " AnnLee1 ");
        Assert.True(Until(MainPage));
        Assert.Equal("username", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Empty(Engine.Exceptions);
    }

    // An old save the start could not upload (server down) goes up at the password sign-in; a wrong password then gives
    // the error pop-up and the loading page closes.
    [Fact]
    public void OldSaveUploadedAtSignInThenWrongPasswordClosesLoading()
    {
        MemberRecord m = Member();
        string save = "{\"v001_pairing\":[{\"m_id\":\"" + m.m_id + "\",\"t_name\":\"v001_pairing\",\"marks\":5}]}";
        File.WriteAllBytes(AppConst.SavePath, PelraVio.Sec.encryptToBytes(save));
        Backend.State.SetMaintenance(true);
        StartApp();
        Backend.State.SetMaintenance(false);
        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));

        Login(LoginPage(), "ann@example.com", "secret999");
        Assert.Equal("找不到此帳戶或密碼不正確，請重新輸入。", BoxText());
        Assert.True(Until(() => !Facade.HasMediator(LoadingPageMediator.NAME)));
        Assert.False(File.Exists(AppConst.SavePath));
        Assert.Single(m.GameRecords);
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
        WaitFor<AgreementView>().btnAgree.onClick.Invoke();
        Assert.StartsWith("恭喜你已註冊成功!", BoxText());
        Press("確認");
        WaitFor<PresonalInfoView>().btnSkip.onClick.Invoke();

        Assert.True(Until(MainPage));
        MemberRecord m = Backend.State.Members.Single();
        Assert.Equal(("fb77", "Bo Chan", true), (m.fbid, m.name_display, m.agreed));
        Assert.Equal(m.m_id, Data.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A5: register with a verification code ----

    // A phone in use is refused; a wrong code is refused; the right one makes the account, whose code signs it in.
    [Fact]
    public void PhoneRegistrationWithCodeSignsIn()
    {
        Member(null, "91234567");
        StartApp();
        LoginPage().registerButton.onClick.Invoke();
        RegisterView page = WaitFor<RegisterView>();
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
        string code = Backend.State.LastCodeSentTo("92345678");
        page.verifyCode.text = code;
        page.registerButton.onClick.Invoke();
        Assert.Contains(code, BoxText());
        Press("繼續");

        WaitFor<AgreementView>();
        MemberRecord m = Backend.State.Members.Single(x => x.phone_mobile == "92345678");
        Assert.Equal("phone", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Equal(m.m_id, Data.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // E-mail registration: a resend too soon is refused, a later one sends a new code, and past the limit the reset-over page shows.
    [Fact]
    public void EmailRegistrationResendsUpToTheLimit()
    {
        StartApp();
        LoginPage().registerButton.onClick.Invoke();
        RegisterView page = WaitFor<RegisterView>();
        page.acTabButton[1].button.onClick.Invoke();
        page.usernameInputfield.text = "dan@example.com";
        page.registerNext.onClick.Invoke();
        Assert.True(Until(() => page.verifyGuideText.text.Contains("dan@example.com")));
        page.btnResend.onClick.Invoke();
        Assert.Equal("請稍後再嘗試。", BoxText());
        Press("確認");

        for (int i = 0; i < 5; i++)   // the backend stand-in's resend limit
        {
            string before = Backend.State.LastCodeSentTo("dan@example.com");
            Backend.State.Verifications.Single().next_resend_datetime = DateTime.Now;
            page.btnResend.onClick.Invoke();
            Assert.Equal("成功重發驗證碼。", BoxText());
            Press("確認");
            Assert.Equal(i + 1, Backend.State.Verifications.Single().resent_count);
            Assert.NotEqual(before, Backend.State.LastCodeSentTo("dan@example.com"));
        }
        Backend.State.Verifications.Single().next_resend_datetime = DateTime.Now;
        page.btnResend.onClick.Invoke();

        Assert.True(Until(() => Facade.HasMediator(ResetOverMediator.NAME)));
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A6: reset a forgotten password ----

    // An unknown address is refused; the code sent to a known one becomes the password, pre-filled on the login page.
    [Fact]
    public void ForgottenPasswordIsResetWithCode()
    {
        MemberRecord m = Member();
        StartApp();
        LoginPage().forgotPasswordButton.onClick.Invoke();
        ForgetPasswordView page = WaitFor<ForgetPasswordView>();
        page.user_name.text = "nobody@example.com";
        page.confirm_button.onClick.Invoke();
        Assert.Equal("找不到此帳戶，請重新輸入。", BoxText());
        Press("確認");

        page.user_name.text = "ann@example.com";
        page.confirm_button.onClick.Invoke();
        RequestResetVerifyView verify = WaitFor<RequestResetVerifyView>();
        verify.ver_code.text = "000000";
        verify.verify_btn.onClick.Invoke();
        Assert.Equal("驗證碼錯誤。", BoxText());
        Press("確認");
        string code = Backend.State.LastCodeSentTo("ann@example.com");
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
        MemberRecord m = Member();
        Backend.State.RegisterLoginCode("LOGIN-1", m.m_id);
        StartApp();
        LoginPage();

        Scan("<mv>LOGIN-1</mv>");

        Assert.True(Until(MainPage));
        Engine.RunFrames(60);
        Assert.Equal("qrcode", (string)m.LoginRecords.Single()["login_mode"]);
        Assert.Equal(m.m_id, Data.GetMember().m_id);
        Assert.Empty(Engine.Exceptions);
    }

    // Codes that sign nobody in: a gift card, an unknown code, an untagged code, an expired code of an account with an e-mail.
    [Fact]
    public void QrCodesThatDoNotSignIn()
    {
        MemberRecord m = Member();
        Backend.State.RegisterGiftCode("GIFT-1", 30, "1 month", "100");
        Backend.State.RegisterLoginCode("OLD-1", m.m_id, expired: true);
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

    // A8: an expired code of an account with no e-mail, phone or Facebook: two boxes, then the link page; the account.
    MemberRecord ExpiredQrCodeToLinkPage()
    {
        MemberRecord m = Member(null, username: "eddie1");
        Backend.State.RegisterLoginCode("OLD-2", m.m_id, expired: true);
        StartApp();
        LoginPage();
        Scan("<mv>OLD-2</mv>");
        Assert.StartsWith("您的QR Code已到期", BoxText());
        Press("確認");
        Assert.Equal("請以Facebook，電郵或手機方式同步帳戶，然後登入。", BoxText());
        Press("確認");
        return m;
    }

    // A8: from the link page, a verified e-mail signs in.
    [Fact]
    public void ExpiredQrCodeLinksAnEmailThenSignsIn()
    {
        MemberRecord m = ExpiredQrCodeToLinkPage();
        WaitFor<LinkPageView>().btnEmail.onClick.Invoke();
        VerifyComponent verify = WaitFor<LinkVerifyView>().verifyComponent;
        verify.inputField.text = "eddie@example.com";
        verify.confirmButton.onClick.Invoke();
        Assert.Equal("我們已發送認證碼至你的電郵", BoxText());
        Press("確定");
        verify.inputField.text = Backend.State.LastCodeSentTo("eddie@example.com");
        verify.confirmButton.onClick.Invoke();

        Assert.Equal("你的電郵地址已成功連結智活無限。", BoxText());
        Assert.True(Until(MainPage));
        Assert.Equal("eddie@example.com", m.email);
        Assert.Equal("eddie@example.com", Data.GetMember().email);
        Assert.Empty(Engine.Exceptions);
    }

    // A35: going back from the link page drops the account's data and returns to the login page.
    [Fact]
    public void LinkPageBackResetsToLoginPage()
    {
        ExpiredQrCodeToLinkPage();
        WaitFor<LinkPageView>().btnBack.onClick.Invoke();

        Assert.True(Until(() => !Facade.HasMediator(LinkPageMediator.NAME) && Shown<LinkPageView>() == null));
        Assert.True(Facade.HasMediator(LoginMediator.NAME));
        Assert.Null(Data.gameData);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A9/A10: the sign-in pop-ups ----

    // Terms, profile, pro-expired notice and link reminder come one after another; at the next start none comes again.
    [Fact]
    public void SignInPopUpsComeInTurnOnce()
    {
        MemberRecord m = Backend.State.AddMember(username: "carlwong", password: "secret123");
        m.premium_expiry = DateTime.Now.AddDays(-3);
        StartApp();
        LoginPage().loginUsernameButton.onClick.Invoke();
        Login(WaitFor<OldLoginView>(), "carlwong");

        WaitFor<AgreementView>().btnAgree.onClick.Invoke();
        PresonalInfoView profile = WaitFor<PresonalInfoView>();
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

    // A9: the terms opened from the agreement box and closed just before agreeing: each box takes its own backdrop away.
    [Fact]
    public void TermsClosedJustBeforeAgreeingLeaveNoBackdrop()
    {
        Member().agreed = false;
        StartApp();
        Login(LoginPage(), "ann@example.com");
        AgreementView agreement = WaitFor<AgreementView>();
        Engine.RunFrames(60);
        agreement.btnDetail.onClick.Invoke();
        AgreementTermsView terms = WaitFor<AgreementTermsView>();
        Engine.RunFrames(60);
        terms.btnClose.onClick.Invoke();
        Engine.RunFrames(20);   // a third of a second
        agreement.btnAgree.onClick.Invoke();

        Assert.True(Until(MainPage));
        Engine.RunFrames(120);
        Assert.Null(Shown<ImageFade>());
        Assert.Empty(Engine.Exceptions);
    }

    // A9/A35: declining the terms logs out to the init page, and nothing is kept for the next start.
    [Fact]
    public void DecliningTermsLogsOut()
    {
        Backend.State.AddMember(email: "gus@example.com", password: "secret123");
        StartApp();
        Login(LoginPage(), "gus@example.com");
        WaitFor<AgreementView>().btnDisagress.onClick.Invoke();

        Assert.True(Until(() => AppHost.FirstScreen() == "init page"));
        Assert.Null(Data.gameData);
        Restart();
        Assert.Equal("init page", AppHost.FirstScreen());
        Assert.Empty(Engine.Exceptions);
    }

    // ---- A35: log out ----

    // The demo account logs out only with its password; then the next start shows the init page.
    [Fact]
    public void DemoAccountLogsOutWithItsPassword()
    {
        MemberRecord m = Member();
        m.is_demo = true;
        SignIn();

        Shown<AcountView>().settingView.btnLogout.onClick.Invoke();
        MessageBoxWithPasswordView box = WaitFor<MessageBoxWithPasswordView>();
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
        MemberRecord staff = Member("ot@example.com", username: "otstaff1");
        Backend.State.MakeOtStaff(staff.m_id, 7);
        StartApp();
        Login(LoginPage(), "ot@example.com");
        WaitFor<EnterRefNoPageView>().btnNewUser.onClick.Invoke();
        PresonalInfoView profile = WaitFor<PresonalInfoView>();
        profile.firstNameField.text = "Kit"; profile.lastNameField.text = "Lam";
        profile.yearField.text = "1940"; profile.monthField.text = "5"; profile.dayField.text = "6";
        profile.femaleButton.onClick.Invoke();
        profile.educationLeveDropdown.value = 1;
        profile.btnConfirm.onClick.Invoke();
        Press("確定", WaitFor<EditGameSettingPopUp>());
        Assert.True(Until(MainPage));
        MemberRecord client = Backend.State.Members.Single(x => x.u_type == "ot_member");
        Assert.Equal((7, "Kit"), (client.unit_id, client.firstname));
        Assert.Contains(client.ref_code, BoxText());
        Press("確定");

        Shown<UserInfomationView>().btnChangeRefNo.onClick.Invoke();
        Assert.Equal("是否確認切換個案並退出至輸入編號頁面？", BoxText());
        Press("是");
        EnterRefNoPageView page = WaitFor<EnterRefNoPageView>();
        page.inputField.text = staff.m_id + "-9-9";
        page.btnOldUser.onClick.Invoke();
        Assert.Equal("參考編號錯誤", BoxText());
        Press("確認");
        page.inputField.text = client.ref_code;
        page.btnOldUser.onClick.Invoke();

        Assert.True(Until(() => MainPage() && !Facade.HasMediator(EnterRefNoPageMediator.NAME)));
        Assert.Equal(client.m_id, Data.GetMember().m_id);
        Assert.True(Data.IsOTMember);
        Assert.Empty(Engine.Exceptions);
    }
}
