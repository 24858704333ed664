using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The app-job tests' session: a freshly installed app (nothing under persistentDataPath from earlier tests, nobody signed
// in to Facebook on the device) against the backend stand-in, started as the engine runs it, driven through its views'
// buttons and fields and checked by what the user sees.
public class AppSession : IDisposable
{
    public readonly BackendServer Backend = AppHost.StartBackend();
    public static IFacade Facade => AppFacade.Instance;
    public static DataProxy Data => (DataProxy)Facade.RetrieveProxy(DataProxy.NAME);
    public const string Game = "m013_clickbyorder";
    public static m013_clickbyorder.GameGM GM => m013_clickbyorder.GameGM.instance;
    public MemberRecord Account;   // the member on the account page

    public AppSession()
    {
        Reinstall();
        Facebook.Unity.FacebookStandIn.SignOut();
    }

    // The app removed and installed again: nothing left under persistentDataPath, the engine fresh, the last requests
    // of the removed app answered.
    public static void Reinstall()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
        Assert.True(Until(() => Engine.RequestsInFlight == 0, 600));
    }

    public void Dispose() { Facebook.Unity.FacebookStandIn.SignOut(); Backend.Stop(); }

    public static bool Until(Func<bool> cond, int frames = 60 * 60) => Engine.RunUntil(cond, frames);

    // The app (with m013's scene) started up to its first screen, or to a box or the maintenance pop-up before it.
    public static void StartApp()
    {
        AppHost.Register();
        GameScenes.Register(Game);
        AppHost.Start();
        Assert.True(Until(() => AppHost.FirstScreen() != null || Box() != null || Shown<MaintenancePopUpView>() != null));
    }

    public static void Restart() { Engine.Reset(); StartApp(); }

    public static bool MainPage() => Facade.HasMediator(PageGroupMediator.NAME);

    public static T Shown<T>() where T : Component => Object.FindObjectsOfType<T>().LastOrDefault(v => v.gameObject.activeInHierarchy);

    // The view of type T, once it shows.
    public static T WaitFor<T>(int frames = 60 * 60) where T : Component
    {
        Assert.True(Until(() => Shown<T>() != null, frames));
        return Shown<T>();
    }

    // An account that has agreed to the terms, has a full profile (no pop-ups at sign-in) and has been through m013's tutorial.
    public MemberRecord Member(string email = "ann@example.com", string phone = null, string username = null, string fbid = null, string name = "Ann")
    {
        MemberRecord m = Backend.State.AddMember(email, phone, username, "secret123", fbid, name);
        m.agreed = true; m.firstname = name; m.lastname = "Lee"; m.gender = "F"; m.birthdate = new DateTime(1950, 1, 1); m.el_id = 1;
        m.TutorialProgress[Game] = new JArray(1);
        return m;
    }

    // The init page's enter button: the login page.
    public static LoginPageView LoginPage()
    {
        Shown<InitPageView>().btnEnter.onClick.Invoke();
        return WaitFor<LoginPageView>();
    }

    public static void Login(BaseLoginView page, string name, string password = "secret123")
    {
        page.username.text = name;
        page.password.text = password;
        page.loginButton.onClick.Invoke();
    }

    // Starts the app and signs in with e-mail (phone, username) and password, to the main page (and closes the day's
    // welcome page there, if asked).
    public static void SignIn(string name = "ann@example.com", bool closeWelcome = false)
    {
        StartApp();
        Login(LoginPage(), name);
        Assert.True(Until(MainPage));
        Engine.RunFrames(300);
        if (closeWelcome) Tap(Shown<WelcomePageView>().btnClose, 300);
    }

    // Starts the app and signs in with the Facebook account signed in on the device, to the main page.
    public static void SignInWithFacebook(string fbid)
    {
        Facebook.Unity.FacebookStandIn.SignIn(fbid, "Ann Lee", "Ann", "Lee");
        StartApp();
        LoginPage().fbLoginButton.onClick.Invoke();
        Assert.True(Until(MainPage));
    }

    // OT staff of unit 7 sign in and open their client (Chan, reference number R001) onto the main page: the client.
    public MemberRecord SignInOtClient()
    {
        Backend.State.MakeOtStaff(Member("ot@example.com", name: "Staff").m_id, 7);
        MemberRecord client = Member("client@example.com", name: "Chan");
        client.u_type = "ot_member"; client.ref_code = "R001"; client.unit_id = 7;
        StartApp();
        Login(LoginPage(), "ot@example.com");
        EnterRefNoPageView refNo = WaitFor<EnterRefNoPageView>();
        Engine.RunFrames(300);
        refNo.inputField.text = "R001";
        Tap(refNo.btnOldUser);
        Assert.True(Until(MainPage));
        Engine.RunFrames(300);
        return client;
    }

    // Ann signs in and opens the account page.
    public AcountView SignInToAccountPage()
    {
        Account = Member();
        SignIn();
        return AccountPage();
    }

    // The main page -> the account tab of the menu bar (the day's welcome page, shown on reaching the training page, is
    // closed first).
    public static AcountView AccountPage()
    {
        Assert.True(Until(MainPage));
        MenuBarButton tab = Object.FindObjectsOfType<MenuBarButton>().First(t => t.index == (int)PublicEnum.MenuBarButtonType.setting);
        for (int i = 0; i < 3 && CurrentPage != tab.i; i++)
        {
            Engine.RunFrames(300);
            if (Facade.HasMediator(WelcomePageMediator.NAME)) Tap(Object.FindObjectOfType<WelcomePageView>().btnClose);
            Tap(tab.btnIcon, 300);
        }
        Assert.Equal(tab.i, CurrentPage);
        return (AcountView)Facade.RetrieveMediator(AcountMediator.NAME).ViewComponent;
    }

    // The player's tap on a button, then the frames its answer takes.
    public static void Tap(Button button, int frames = 120)
    {
        button.onClick.Invoke();
        Engine.RunFrames(frames);
    }

    public static void OpenPage(PublicEnum.MenuBarButtonType page) => Tap(Object.FindObjectsOfType<MenuBarButton>().First(b => b.index == (int)page).btnIcon, 300);

    public static int CurrentPage => ((PageGroupMediator)Facade.RetrieveMediator(PageGroupMediator.NAME)).GetCurrentPage();

    // The loading page a request shows, until it closes.
    public static void UntilLoaded()
    {
        Assert.True(Until(() => Facade.HasMediator(LoadingPageMediator.NAME)));
        Assert.True(Until(() => !Facade.HasMediator(LoadingPageMediator.NAME)));
    }

    // The message box on screen (the last one opened), or null.
    public static MessageBoxView Box() => Shown<MessageBoxView>();

    // The text of the message box on screen, once one is up.
    public static string BoxText() => WaitFor<MessageBoxView>().txtMessage.text;

    // Presses the pop-up's button labelled name and lets the pop-up close.
    public static void Press(string name, PopUpBaseView popUp = null)
    {
        (popUp ?? Box()).GetComponentsInChildren<PopUpButton>().First(b => b.text.text == name).button.onClick.Invoke();
        Engine.RunFrames(120);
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

    // Plays m013 right through to its result screen.
    public static ResultPopupView PlayGame()
    {
        m013_clickbyorderTests.Play(() => GamePlay.UI != null && GamePlay.UI.uiBlocker.blocksRaycasts);
        return GamePlay.Result();
    }

    // A training record of the member's as the app uploads it (dates as the app writes them).
    public static JObject Record(MemberRecord m, string game, DateTime start, int endLevel)
    {
        return new JObject { ["m_id"] = m.m_id, ["t_name"] = game, ["scope"] = game.Substring(0, 1), ["start_datetime"] = start.ToString("s"),
            ["end_datetime"] = start.AddMinutes(1).ToString("s"), ["isTraining"] = true, ["start_level"] = 1, ["end_level"] = endLevel, ["marks"] = 100, ["play_time"] = 60 };
    }

    // A day's training target as the app uploads it: the games with their progress (target 100 marks each).
    public static JObject Target(MemberRecord m, DateTime day, long mttId, params (string game, float progress)[] games)
    {
        string d = day.ToString("yyyy-MM-dd");
        var progresses = new JArray(games.Select(g => new JObject { ["scope"] = g.game.Substring(0, 1), ["date"] = d, ["t_name"] = g.game, ["progress"] = g.progress,
            ["target"] = 100, ["progress_count"] = g.progress > 0 ? 1 : 0, ["progress_start_level"] = 1 }));
        return new JObject { ["mtt_id"] = mttId, ["m_id"] = m.m_id, ["start_date"] = d, ["end_date"] = d, ["total_progress"] = games.Sum(g => g.progress), ["progresses"] = progresses };
    }

    // The day's questionnaire before training (mood, hours of sleep), answered on another device.
    public static void Answered(MemberRecord m, DateTime day, string mood, string sleep)
    {
        m.Questionnaires.Add(new JObject { ["m_id"] = m.m_id, ["oncreate_datetime"] = day.ToString("yyyy-MM-dd"), ["questions"] = new JArray(
            new JObject { ["question"] = "你現在的心情如何？", ["choices"] = new JArray(PublicString.EmotionString), ["response"] = mood },
            new JObject { ["question"] = "你每晚睡多久？(小時)", ["choices"] = new JArray(PublicString.SleepHourString), ["response"] = sleep }) });
    }
}
