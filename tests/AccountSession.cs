using System;
using System.IO;
using System.Linq;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Issue 8's tests: a member signed in from the program's start (init page, login page) against the backend stand-in,
// on the account page; the pop-ups they see.
public class AccountSession : IDisposable
{
    public readonly BackendServer Backend = AppHost.StartBackend();
    public MemberRecord Member;
    public static IFacade Facade { get { return AppFacade.Instance; } }

    public AccountSession()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
    }

    public void Dispose() { Backend.Stop(); }

    public static DataProxy Data { get { return (DataProxy)Facade.RetrieveProxy(DataProxy.NAME); } }

    public static bool Until(Func<bool> cond, int frames = 60 * 60) { return Engine.RunUntil(cond, frames); }

    // The loading page a request shows, until it closes.
    public static void UntilLoaded()
    {
        Assert.True(Until(() => Facade.HasMediator(LoadingPageMediator.NAME)));
        Assert.True(Until(() => !Facade.HasMediator(LoadingPageMediator.NAME)));
    }

    // The app started on a fresh install: init page -> login page, filled in.
    static LoginPageView LoginPage(string name, string password)
    {
        AppHost.Register();
        AppHost.Start();
        Assert.True(Until(() => AppHost.FirstScreen() != null));
        Object.FindObjectOfType<InitPageView>().btnEnter.onClick.Invoke();
        Assert.True(Until(() => Object.FindObjectOfType<LoginPageView>() != null));
        LoginPageView login = Object.FindObjectOfType<LoginPageView>();
        login.username.text = name;
        login.password.text = password;
        return login;
    }

    // A member with a complete profile signs in with e-mail and password (or with Facebook, given its user id) and opens
    // the account page.
    public AcountView SignIn(string email = "ann@example.com", string password = "secret123", string fbid = null)
    {
        Member = fbid == null ? Backend.State.AddMember(email: email, password: password, nameDisplay: "Ann") : Backend.State.AddMember(fbid: fbid, nameDisplay: "Ann");
        Member.agreed = true; Member.firstname = "Ann"; Member.lastname = "Lee"; Member.gender = "F"; Member.birthdate = new DateTime(1950, 1, 1); Member.el_id = 1;
        LoginPageView login = LoginPage(email, password);
        if (fbid == null) login.loginButton.onClick.Invoke();
        else
        {
            Facebook.Unity.FacebookStandIn.SignIn(fbid, "Ann Lee", "Ann", "Lee");
            login.fbLoginButton.onClick.Invoke();
        }
        return AccountPage();
    }

    // The main page -> the account tab of the menu bar (the day's welcome page, shown on reaching the training page, is
    // closed first).
    static AcountView AccountPage()
    {
        Assert.True(Until(() => Facade.HasMediator(PageGroupMediator.NAME)));
        PageGroupMediator pages = (PageGroupMediator)Facade.RetrieveMediator(PageGroupMediator.NAME);
        MenuBarButton tab = Object.FindObjectsOfType<MenuBarButton>().First(t => t.index == (int)PublicEnum.MenuBarButtonType.setting);
        for (int i = 0; i < 3 && pages.GetCurrentPage() != tab.i; i++)
        {
            Engine.RunFrames(300);
            if (Facade.HasMediator(WelcomePageMediator.NAME))
            {
                Object.FindObjectOfType<WelcomePageView>().btnClose.onClick.Invoke();
                Engine.RunFrames(120);
            }
            tab.btnIcon.onClick.Invoke();
            Engine.RunFrames(300);
        }
        Assert.Equal(tab.i, pages.GetCurrentPage());
        return (AcountView)Facade.RetrieveMediator(AcountMediator.NAME).ViewComponent;
    }

    // An OT staff member signs in and opens an existing client of the unit by reference code; then the account page.
    public AcountView SignInOtClient(string refCode = "R100")
    {
        MemberRecord staff = Backend.State.AddMember(email: "ot@example.com", password: "secret123");
        Backend.State.MakeOtStaff(staff.m_id, 7);
        Member = Backend.State.AddMember(nameDisplay: "Kit");
        Member.u_type = "ot_member"; Member.ref_code = refCode; Member.unit_id = 7; Member.agreed = true;
        Member.firstname = "Kit"; Member.lastname = "Lam"; Member.gender = "F"; Member.birthdate = new DateTime(1940, 5, 6); Member.el_id = 1;
        LoginPageView login = LoginPage("ot@example.com", "secret123");
        login.loginButton.onClick.Invoke();
        Assert.True(Until(() => Object.FindObjectOfType<EnterRefNoPageView>() != null));
        Engine.RunFrames(60);
        EnterRefNoPageView refNo = Object.FindObjectOfType<EnterRefNoPageView>();
        refNo.inputField.text = refCode;
        refNo.btnOldUser.onClick.Invoke();
        return AccountPage();
    }

    // The camera sees a QR code of this text.
    public static void ShowQRCode(string text)
    {
        ZXing.Common.BitMatrix bits = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 200, 200);
        Color32[] pixels = new Color32[bits.Width * bits.Height];
        for (int y = 0; y < bits.Height; y++)
            for (int x = 0; x < bits.Width; x++) { byte v = bits[x, y] ? (byte)0 : (byte)255; pixels[y * bits.Width + x] = new Color32(v, v, v, 255); }
        Engine.SetCameraFrame(pixels, bits.Width, bits.Height);
    }

    // The message box on screen (the last one opened), or null.
    public static MessageBoxView Box()
    {
        return Object.FindObjectsOfType<MessageBoxView>().LastOrDefault(b => b.gameObject.activeInHierarchy && b.txtMessage.text != null);
    }

    public static string BoxText() { MessageBoxView b = Box(); return b == null ? null : b.txtMessage.text; }

    // Presses the box button labelled name and lets the box close.
    public static void Press(string name)
    {
        PopUpButton button = Box().GetComponentsInChildren<PopUpButton>().First(b => b.text.text == name);
        button.button.onClick.Invoke();
        Engine.RunFrames(120);
    }
}
