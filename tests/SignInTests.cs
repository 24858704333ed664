using System;
using System.IO;
using System.Linq;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Signing in and reaching an account (issue 6: A1-A10, A35-A37), from the program's start against the backend stand-in.
public class SignInTests : IDisposable
{
    readonly BackendServer backend = AppHost.StartBackend();
    static IFacade Facade { get { return AppFacade.Instance; } }

    public SignInTests()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
    }

    public void Dispose() { backend.Stop(); }

    static void StartApp()
    {
        AppHost.Register();
        AppHost.Start();
        Assert.True(Engine.RunUntil(() => AppHost.FirstScreen() != null || Box() != null, 60 * 60));
    }

    static bool Until(Func<bool> cond, int frames = 60 * 60) { return Engine.RunUntil(cond, frames); }

    // The message box on screen (the last one opened), or null.
    static MessageBoxView Box()
    {
        return Object.FindObjectsOfType<MessageBoxView>().LastOrDefault(b => b.gameObject.activeInHierarchy && b.txtMessage.text != null);
    }

    static string BoxText() { MessageBoxView b = Box(); return b == null ? null : b.txtMessage.text; }

    // Presses the box button labelled name and lets the box close.
    static void Press(string name)
    {
        PopUpButton button = Box().GetComponentsInChildren<PopUpButton>().First(b => b.text.text == name);
        button.button.onClick.Invoke();
        Engine.RunFrames(120);
    }

    static LoginPageView LoginPage()
    {
        Object.FindObjectOfType<InitPageView>().btnEnter.onClick.Invoke();
        Assert.True(Until(() => Object.FindObjectOfType<LoginPageView>() != null));
        return Object.FindObjectOfType<LoginPageView>();
    }

    [Fact]
    public void Explore()
    {
        backend.State.AddMember(email: "ann@example.com", password: "secret123");
        StartApp();
        LoginPageView login = LoginPage();
        login.username.text = "ann@example.com";
        login.password.text = "wrong";
        login.loginButton.onClick.Invoke();
        Until(() => Box() != null);
        foreach (var e in Engine.Exceptions) Console.WriteLine("EXC " + e);
        foreach (Transform t in UIRoot.ScreenPopUp) Console.WriteLine("POP " + t.name + " " + t.gameObject.activeInHierarchy);
        foreach (var b in Object.FindObjectsOfType<MessageBoxView>()) Console.WriteLine("MB " + b.name + " " + b.gameObject.activeInHierarchy + " " + b.txtMessage.text);
        Console.WriteLine("BOX: " + BoxText());
        Assert.Empty(Engine.Exceptions);
    }
}
