/*
 * Unity component whose Start turns off every listed debug log category and then calls StartApp on
 * the AppFacade singleton. Wait runs a callback after a delay through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class App : MonoBehaviour {

    public App()
    {
       
    }

    // Use this for initialization
    void Start () {
        Debugger.SetLogConfig(new Debugger.LogConfig
        {
            Other = false,
            Proxy = false,
            VO = false,
            View = false,
            Command = false,
            Server = false,
            Input = false,
            Mediator = false
        });
        StartApp();
    }

    private void StartApp()
    {
		AppFacade facade = (AppFacade)AppFacade.Instance;
		facade.StartApp();
    }

    void Wait(float time, System.Action callback)
    {
        StartCoroutine(_Wait(time, callback));
    }

    IEnumerator _Wait(float time, System.Action callback)
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay still runs out while the
        // game is paused or slowed.
        yield return new WaitForSecondsRealtime(time);
        if (callback != null)
        {
            callback();
        }
    }
}
