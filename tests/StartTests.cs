using System.IO;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The start as the engine runs it (example/AppHost: backend stand-in, the app's prefabs, the start scene with App),
// through the frame loop to the first screen: the init page on a device with no saved account, the main page when a
// saved account signs in.
public class StartTests
{
    static IFacade Facade { get { return AppFacade.Instance; } }

    // A freshly installed app: nothing under persistentDataPath (saves, PlayerPrefs) from earlier runs in this process.
    static void Install()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
    }

    static void StartApp()
    {
        AppHost.Register();
        AppHost.Start();
        Assert.True(Engine.RunUntil(() => AppHost.FirstScreen() != null, 60 * 60));
    }

    [Fact]
    public void NoSavedAccountStartsOnInitPage()
    {
        BackendServer backend = AppHost.StartBackend();
        try
        {
            Install();
            StartApp();

            IMediator init = Facade.RetrieveMediator(InitPageMediator.NAME);
            Assert.NotNull(init);
            Assert.IsType<InitPageView>(init.ViewComponent);
            Assert.True(init.ViewComponent.gameObject.activeInHierarchy);
            Assert.Same(UIRoot.ScreenDeafult, init.ViewComponent.transform.parent);
            Assert.False(Facade.HasMediator(PageGroupMediator.NAME));
            Assert.Empty(Engine.Exceptions);
        }
        finally { backend.Stop(); }
    }

    // Signed in once through the init and login pages, the next start signs the saved account in by itself.
    [Fact]
    public void SavedAccountSignsInToMainPage()
    {
        BackendServer backend = AppHost.StartBackend();
        try
        {
            MemberRecord m = backend.State.AddMember(email: "ann@example.com", password: "secret123");
            m.agreed = true; m.firstname = "Ann"; m.lastname = "Lee"; m.gender = "F"; m.birthdate = new System.DateTime(1950, 1, 1); m.el_id = 1;
            Install();
            StartApp();
            Object.FindObjectOfType<InitPageView>().btnEnter.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<LoginPageView>() != null, 600));
            LoginPageView login = Object.FindObjectOfType<LoginPageView>();
            login.username.text = "ann@example.com";
            login.password.text = "secret123";
            login.loginButton.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Facade.HasMediator(PageGroupMediator.NAME), 60 * 60));

            Engine.Reset();
            StartApp();

            Assert.Equal("main page", AppHost.FirstScreen());
            Assert.False(Facade.HasMediator(InitPageMediator.NAME));
            Assert.True(Facade.RetrieveMediator(PageGroupMediator.NAME).ViewComponent.gameObject.activeInHierarchy);
            Assert.Contains(m.LoginRecords, r => (string)r["login_mode"] == "auto");
            Assert.Empty(Engine.Exceptions);
        }
        finally { backend.Stop(); }
    }
}
