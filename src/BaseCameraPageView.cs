/*
 * Shows a device camera feed in a RawImage and captures stills from it, all through WebCamTool.
 * Subclasses call ReadyPremission first and then StartCam, which binds the camera texture to
 * rawImage. SwitchCam restarts on the other camera, and ShootCam stores the photo in imageData and
 * stops the feed. While the camera is ready, Update keeps the image's mirror and flip scale in
 * step with screen orientation and camera id, and keeps the aspect fitter matched to the camera's
 * ratio.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseCameraPageView : BaseView
{
    //相機
    public AspectRatioFitter camRatio;
    public RawImage rawImage;

    /// <summary>
    /// Captured image bytes, filled by ShootCam or by a subclass and read back by subclasses.
    /// </summary>
    protected byte[] imageData;
    private ScreenOrientation lastOrientation;
    /// <summary>
    /// Starts at -1, so the first frame with a valid camera id always triggers RefreshCameraScale.
    /// </summary>
    private int lastCamId = -1;
    
    protected virtual void SetWebCamTextureToRawImage()
    {
        var wct = WebCamTool.GetWebcamTexture();
        if (wct != null)
        {
            rawImage.texture = wct;
        }
    }

    protected virtual void ReadyPremission(Action onPremissionPass, Action onPremissionFail)
    {
        if (WebCamTool.HasPremission())
        {
            if(onPremissionPass != null)
            {
                onPremissionPass();
            }
            return;
        }

        WebCamTool.RequestPremission(
            () =>
            {
                if (onPremissionPass != null)
                {
                    onPremissionPass();
                }
            },
            () =>
            {
                if (onPremissionFail != null)
                {
                    onPremissionFail();
                }
            }
        );
    }

    protected virtual bool StartCam()
    {
        var result = WebCamTool.StartCam();
        if (result)
        {
            SetWebCamTextureToRawImage();
        }
        return result;
    }

    protected virtual void StopCam()
    {
        WebCamTool.StopCam();
    }

    protected virtual void SwitchCam()
    {
        if (WebCamTool.SwitchCam())
        {
            StartCam();
        }
    }

    protected virtual void ShootCam()
    {
        // The RawImage's current height is passed to CamShoot. The feed is stopped right after, so
        // StartCam is needed before another shot.
        imageData = WebCamTool.CamShoot(rawImage.rectTransform.rect.height);
        WebCamTool.StopCam();
    }

    protected override void Update()
    {
        base.Update();

        if (WebCamTool.IsWebCamReady())
        {
            var camId = WebCamTool.GetCamId();
            
            if (camId != -1)
            {
                if (lastOrientation != Screen.orientation || lastCamId != camId)
                {
                    lastCamId = camId;
                    lastOrientation = Screen.orientation;
                    RefreshCameraScale();
                }   
            }
            
            if (camRatio != null)
            {
                var radio = WebCamTool.GetRadio();
                camRatio.aspectRatio = radio;
                
                // Example: a 16:9 camera (about 1.78) on a 1080x1920 portrait screen (0.5625) is
                // wider than the screen, so width drives height.
                var screenRadio = (float) Screen.width / (float) Screen.height;
                    
                if (radio > screenRadio)
                {
                    camRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                }
                else
                {
                    camRatio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                }
            }
        }
    }

    private void RefreshCameraScale()
    {
        var camId = WebCamTool.GetCamId();
        
        // Keyed on lastCamId, which Update sets just before the call. Camera 0 is left as is in
        // LandscapeLeft and flipped on both axes in LandscapeRight. Camera 1 is mirrored
        // horizontally in LandscapeLeft and vertically in LandscapeRight. Other ids and
        // orientations keep the previous scale.
        if (lastCamId == 0)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                rawImage.rectTransform.localScale = new Vector3(1, 1, 1);
            }
            else if (Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                rawImage.rectTransform.localScale = new Vector3(-1, -1, 1);
            }
        }
        else if (lastCamId == 1)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                rawImage.rectTransform.localScale = new Vector3(-1, 1, 1);
            }
            else if (Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                rawImage.rectTransform.localScale = new Vector3(1, -1, 1);
            }
        }
    }
}
