/*
 * Lets the player pick a photo on Android and returns it as square JPEG bytes. RequestImage checks
 * for read-storage permission, or requests it, and then opens a native picker. The picked file
 * path comes back through ImagePicked, which loads the file. The trimmed, encoded image then goes
 * to the onImageReady action stored by the last RequestImage call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhotoLibraryTool : MonoBehaviour
{
    public static PhotoLibraryTool instance;

    string path;
    byte[] rawImage;

    Action<byte[]> onImageReady;

    void Awake()
    {
        instance = this;
    }

    public void RequestImage(Action onSuccess, Action onFail, Action<byte[]> onImageReady)
    {
        this.onImageReady = onImageReady;
        if (HasPremission())
        {
            // onSuccess means the picker was opened, not that an image was chosen; the image
            // arrives later through onImageReady.
            OpenImagePicker();
            if (onSuccess != null)
            {
                onSuccess();
            }
        }
        else
        {
            RequestPremission(() =>
            {
                OpenImagePicker();
                if (onSuccess != null)
                {
                    onSuccess();
                }
            },
            () =>
            {
                if (onFail != null)
                {
                    onFail();
                }
            });
        }
    }

    private bool HasPremission()
    {
        return UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE);
    }

    private void RequestPremission(Action onSuccess, Action onFail)
    {
        UniAndroidPermission.RequestPremission(AndroidPermission.READ_EXTERNAL_STORAGE,
        () =>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        },
        () =>
        {
            if (onFail != null)
            {
                onFail();
            }
        });
    }

    private void OpenImagePicker()
    {
        // The picker gets a GameObject name and a method name, which matches ImagePicked below, so
        // it can send the path back by name.
        SelectImage("MainSceneController", "ImagePicked");
    }

    AndroidJavaObject currentActivity
    {
        get
        {
            AndroidJavaClass unity_player_class = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return unity_player_class.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    public void SelectImage(string callbackObjectName, string callbackMethodName)
    {
        // On other platforms nothing opens and no image callback runs.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaClass imagePicker_android = new AndroidJavaClass("mindvivid.com.imagepicker.ImagePicker");
        imagePicker_android.CallStatic("Call", currentActivity, callbackObjectName, callbackMethodName);
    }

    public void ImagePicked(string path)
    {
        LoadImage(path);
    }

    private void LoadImage(string path)
    {
        // A null or empty path ends the request without calling onImageReady.
        if (path != null && path != "")
        {
            StartCoroutine(WaitforImage(path));
        }
    }

    private IEnumerator WaitforImage(string path)
    {
        string wwwpath = "file://" + path;
        WWW www = new WWW(wwwpath);
        yield return www;
        if (www != null && www.isDone
            && www.bytes != null && www.bytes.Length > 0)
        {
            rawImage = (byte[])www.bytes.Clone();
            if (rawImage != null && rawImage.Length > 0)
            {
                if (onImageReady != null)
                {
                    onImageReady(TextureConvertTool.TrimToSquare(rawImage).EncodeToJPG());
                }
            }
        }
    }
} 
