/*
 * Keeps a MonoBehaviour singleton that fetches a URL with Unity's WWW class and passes the
 * response text to a callback. The first instance to wake survives scene loads; later instances do
 * not replace it. Only one download runs at a time: starting a new one stops the current
 * coroutine, and that coroutine's callback then never fires.
 */
using UnityEngine;

using System.Collections;

public class GameDebugModeServer : MonoBehaviour
{

    public Coroutine coDownload;

    public static GameDebugModeServer instance;

    public void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }

    }

    public void FreeCoDownload()
    {
        if (coDownload != null)
        {
            StopCoroutine(coDownload);
            coDownload = null;
        }
    }

    public void StartDownloadFile(string url, System.Action<string> handler)
    {
        FreeCoDownload();
        coDownload = StartCoroutine(DownloadFile(url, handler));

    }

    public IEnumerator DownloadFile(string url, System.Action<string> handler)
    {
        WWW www = new WWW(url);

        while (!www.isDone)
        {
            yield return null;
        }

        // On success the handler gets the text; on failure it gets null, so callers must treat
        // null as a failed read.
        if (string.IsNullOrEmpty(www.error))
        {
            if (handler != null)
            {
                handler(www.text);
            }
        }
        else
        {
            Debug.Log(www.error);
            if (handler != null)
            {
                handler(null);
            }
        }
        www.Dispose();
    }

}
