/*
 * Singleton that turns off multi-touch input when it awakes and calls AppEscape on each frame the
 * Escape key is released.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class InputManager : Singleton<InputManager>
{
    protected override void Awake()
    {
        base.Awake();
        Input.multiTouchEnabled = false;
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            AppEscape();
        }
    }

    public void AppEscape()
    {
    }
}
