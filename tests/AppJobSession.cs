using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Issue 7's tests: the app from the program's start against the backend stand-in, a member signed in through the init
// and login pages onto the main page; the pages, games and training they use there.
public class AppJobSession : IDisposable
{
    public readonly BackendServer Backend = AppHost.StartBackend();
    public static IFacade Facade { get { return AppFacade.Instance; } }
    public static DataProxy Data { get { return (DataProxy)Facade.RetrieveProxy(DataProxy.NAME); } }
    public const string Game = "m013_clickbyorder";

    public AppJobSession()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
    }

    public void Dispose() { Backend.Stop(); }

    public static bool Until(Func<bool> cond, int frames = 60 * 60) { return Engine.RunUntil(cond, frames); }

    // An account whose profile is complete (no login pop-ups) and who has been through m013's tutorial.
    public MemberRecord Member(string email = "ann@example.com", string name = "Ann")
    {
        MemberRecord m = Backend.State.AddMember(email: email, password: "secret123", nameDisplay: name);
        m.agreed = true; m.firstname = name; m.lastname = "Lee"; m.gender = "F"; m.birthdate = new DateTime(1950, 1, 1); m.el_id = 1;
        m.TutorialProgress[Game] = new JArray(1);
        return m;
    }

    // Starts the app (with m013's scene) and signs in with e-mail and password, through to the main page.
    public static void SignIn(string email = "ann@example.com")
    {
        AppHost.Register();
        GameScenes.Register(Game);
        AppHost.Start();
        Assert.True(Until(() => AppHost.FirstScreen() != null));
        Object.FindObjectOfType<InitPageView>().btnEnter.onClick.Invoke();
        Assert.True(Until(() => Object.FindObjectOfType<LoginPageView>() != null));
        LoginPageView login = Object.FindObjectOfType<LoginPageView>();
        login.username.text = email;
        login.password.text = "secret123";
        login.loginButton.onClick.Invoke();
        Assert.True(Until(() => Facade.HasMediator(PageGroupMediator.NAME) || Shown<EnterRefNoPageView>() != null));
        Engine.RunFrames(300);
    }

    public static T Shown<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().LastOrDefault(v => v.gameObject.activeInHierarchy);
    }

    // The player's tap on a button, then the frames its answer takes.
    public static void Tap(Button button, int frames = 120)
    {
        button.onClick.Invoke();
        Engine.RunFrames(frames);
    }

    public static void OpenPage(PublicEnum.MenuBarButtonType page)
    {
        Tap(Object.FindObjectsOfType<MenuBarButton>().First(b => b.index == (int)page).btnIcon, 300);
    }

    public static int CurrentPage { get { return ((PageGroupMediator)Facade.RetrieveMediator(PageGroupMediator.NAME)).PageGroupView.GetCurrentPage(); } }

    // A finger drags the pages sideways (dx < 0: towards the next page).
    public static void Drag(float dx)
    {
        GameObject pages = ((PageGroupMediator)Facade.RetrieveMediator(PageGroupMediator.NAME)).PageGroupView.gameObject;
        var data = new PointerEventData(EventSystem.current) { delta = new Vector2(dx, 0) };
        foreach (IBeginDragHandler h in pages.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        foreach (IDragHandler h in pages.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (IEndDragHandler h in pages.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        Engine.RunFrames(300);
    }

    // Answers the questionnaire on screen (each question's choice-th option) and confirms it.
    public static void Answer(int choice)
    {
        Assert.True(Until(() => Shown<QuestionaireView>() != null, 300));
        QuestionaireView q = Shown<QuestionaireView>();
        Engine.RunFrames(60);
        foreach (QuestionGroup g in q.GetComponentsInChildren<QuestionGroup>())
            Tap(g.GetComponentsInChildren<QuestionnaireOption>()[choice].btnAns, 30);
        Tap(q.btnConfirm, 600);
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
}
