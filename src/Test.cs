/*
 * Debug helper. On start it sets the frame rate target, hooks its own Button if one is present and
 * unloads unused assets. It also holds a coroutine that saves a half-size PNG of the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour
{
    private float m_LastUpdateShowTime = 0f; // 上次更新帧率的时间;  
    private int m_FrameUpdate = 0;          // 帧数;  
    private float m_FPS = 0f;               // 帧率  
    private float m_UpdateShowDeltaTime = 0.5f; // 帧率更新时间间隔, 0.5s更新一次

    public Text txtFPS;
    private DateTime currentTime;


    void Start()
    {
        currentTime = TimeTool.CurrentTimeInTraining;
        // 不限幀
        Application.targetFrameRate = -1;
        var _button = gameObject.GetComponent<Button>();
        if (_button != null)
        {
            _button.onClick.AddListener(OnClick);

        }
    	Resources.UnloadUnusedAssets();
    	System.GC.Collect();
    }


    IEnumerator screenShot()
    {
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
        // ReadPixels has to wait until the end of the frame so that the whole screen has been
        // rendered.
        yield return new WaitForEndOfFrame();
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply(); //截取目前的画面存进截图

        Texture2D newScreenshot = new Texture2D(screenshot.width / 2, screenshot.height / 2);
        // The source texture was created with mipmaps, so mip level 1 is already half the width
        // and height, which matches the size of the new texture.
        newScreenshot.SetPixels(screenshot.GetPixels(1));
        newScreenshot.Apply(); //将截图的内容缩小为1/2,再将截图的图档大小降为1/2,减少图档大小
        byte[] bytes = newScreenshot.EncodeToPNG();
        string localURL = Application.dataPath + Time.time + ".png";
        System.IO.File.WriteAllBytes(localURL, bytes); //将截图的PNG图档存回到我们指定的路径
    }

    private void OnClick()
    {
    }
}
