// The start command: the backend stand-in, the app's prefabs, the start scene with App, then frames until the first
// screen is up (or a minute of frames has run). The engine stand-in prints what the app logs; then what is on screen.
// With "launcher": the developer launcher (init -> Main) with every game's scene, until Main's game list is up.
using System;
using StandIn;
using StandIn.Backend;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "launcher") return Launcher();
        BackendServer backend = AppHost.StartBackend();
        Console.WriteLine("backend stand-in at " + backend.BaseUrl);
        try
        {
            AppHost.Register();
            AppHost.Start();
            bool up = Engine.RunUntil(() => AppHost.FirstScreen() != null, 60 * 60);
            Console.WriteLine(up ? "first screen: " + AppHost.FirstScreen() + " (after " + Time.time.ToString("0.00") + " s of frames)"
                                 : "no first screen after " + Time.time.ToString("0") + " s of frames");
            foreach (RectTransform layer in new[] { UIRoot.ScreenDeafult, UIRoot.ScreenMid, UIRoot.ScreenTop, UIRoot.ScreenPopUp })
                foreach (Transform view in layer)
                    if (view.gameObject.activeInHierarchy) Console.WriteLine("  " + layer.name + ": " + view.name);
            return up ? 0 : 1;
        }
        finally { backend.Stop(); }
    }

    static int Launcher()
    {
        GameScenes.RegisterLauncher();
        foreach (LocalGameInfo info in new GameData().training_infos) GameScenes.Register(info.name);
        UnityEngine.SceneManagement.SceneManager.LoadScene("init");
        global::Main main = null;
        bool up = Engine.RunUntil(() => (main = UnityEngine.Object.FindObjectOfType<global::Main>()) != null && main.title.text != "", 60 * 60);
        Console.WriteLine(up ? "launcher: " + main.title.text : "no launcher after " + Time.time.ToString("0") + " s of frames");
        if (up) main.dropdownGameScene.options.ForEach(o => Console.WriteLine("  " + o.text));
        return up ? 0 : 1;
    }
}
