// The start command: the backend stand-in, the app's prefabs, the start scene with App, then frames until the first
// screen is up (or a minute of frames has run). The engine stand-in prints what the app logs; then what is on screen.
using System;
using StandIn;
using StandIn.Backend;
using UnityEngine;

static class Program
{
    static int Main()
    {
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
}
