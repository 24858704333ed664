/*
 * Keeps this object alive across scene loads, exposes it through the static instance once Start
 * runs, and loads the "main" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class AppManager : MonoBehaviour
{
    public static bool _menu_page = false;
    void Start()
    {
        DontDestroyOnLoad(this);
        instance = this;
    }
    public static AppManager instance = null;

    public void LoadMain(bool _bool, bool _bool2)
    {
        SceneManager.LoadScene("main");
    }
}
