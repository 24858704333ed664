/*
 * Wraps one shared WebCamTexture in static state. StartCam opens the device picked by camId,
 * GetRawData and CamShoot read frames from it, and StopCam stops it and clears the texture, buffer
 * and selection. SwitchCam only advances camId, so StartCam must run again to use the new device.
 * CamShoot crops a centred square, rotates or mirrors it by orientation and camera index, and
 * returns PNG bytes. The width, height and ratio getters need a started texture.
 */
using UnityEngine;

public class WebCamTool
{
    /// <summary>
    /// -1 means no selection; StartCam turns any value outside 0..1 into 0.
    /// </summary>
    private static int camId = -1;// 当前使用的摄像头
    private static WebCamTexture webcamTexture;

    private static Color32[] rawData;


    /// <summary>
    /// 启动摄像头
    /// </summary>
    /// <returns>true | 启动成功</returns>
    public static bool StartCam()
    {
        if (webcamTexture != null && webcamTexture.isPlaying)
        {
            webcamTexture.Stop();
        }

        // 获取可用设备
        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices != null && devices.Length > 0)
        {
            // 选择摄像头
            if (camId < 0 || camId > 1)
            {
                // This also wraps SwitchCam's increments: 0, then 1, then 2 becomes 0 on the next
                // start.
                camId = 0;
            }

            // 创建webcamTexture
            webcamTexture = new WebCamTexture(devices[camId].name, Screen.width, Screen.height);

            // 设置刷新率
            webcamTexture.requestedFPS = 30f;

            // 设置过滤模式
            webcamTexture.filterMode = FilterMode.Bilinear;

            // 开始工作
            webcamTexture.Play();

            // True only means a device existed and Play was called; IsWebCamReady reports when
            // real frames arrive.
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// 关闭摄像头
    /// </summary>
    public static void StopCam()
    {
        if (webcamTexture != null && WebCamTexture.devices.Length > 0)
        {
            webcamTexture.Stop();
        }

        camId = -1;
        // Clearing the buffer makes GetRawData allocate a fresh one after the next start.
        rawData = null;
        webcamTexture = null;
    }

    /// <summary>
    /// 获取摄像头数据
    /// </summary>
    /// <returns></returns>
    public static Color32[] GetRawData()
    {
        if (webcamTexture != null)
        {
            if (rawData == null || rawData.Length != webcamTexture.width * webcamTexture.height)
            {
                // The buffer is sized on first use and reused while the frame size holds, so
                // calls return the same array, overwritten.
                rawData = new Color32[webcamTexture.width * webcamTexture.height];
            }

            webcamTexture.GetPixels32(rawData);

            return rawData;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// 摄像头截图经旋转预览框内容
    /// </summary>
    /// <param name="imageHeight"></param>
    /// <returns></returns>
    public static byte[] CamShoot(float imageHeight)
    {
        float radio = 820 / imageHeight; // 以820为长宽缩放比例

        // 裁切摄像头画面为正方形
        if (webcamTexture != null)
        {
            // Example: imageHeight 1640 with a 1280x720 feed gives radio 0.5, a square side of
            // 360, a bottom offset of 180 and a left offset of 460, so the crop is centred.
            float sizeSide = Mathf.FloorToInt(webcamTexture.height * radio);
            float h = Mathf.FloorToInt((webcamTexture.height - sizeSide) * 0.5f);
            Texture2D tex = new Texture2D((int)sizeSide, (int)sizeSide, TextureFormat.RGB24, false);

            // 确定边缘点
            float sizeLeft = (float)(webcamTexture.width - sizeSide) / 2;
            // GetPixels reads the block from the lower-left offsets, and SetPixels fills the
            // square texture of the same size.
            tex.SetPixels(webcamTexture.GetPixels((int)sizeLeft, (int)h, (int)sizeSide, (int)sizeSide));
            tex.Apply();
            // 旋转图片
            if (Screen.orientation == ScreenOrientation.LandscapeLeft) // 横向
            {
                // 前置摄像头
                if (camId == 0)
                {
                    // Camera 0 is rotated and then mirrored, camera 1 only rotated; LandscapeLeft
                    // uses 90 degrees, LandscapeRight 270, and other orientations keep the crop
                    // unrotated.
                    tex = RotateTexture(tex, 90);
                    tex = FlipTexture(tex);
                }
                else if (camId == 1)
                {
                    tex = RotateTexture(tex, 90);
                }
            }
            else if (Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                if (camId == 0)
                {
                    tex = RotateTexture(tex, 270);
                    tex = FlipTexture(tex);
                }
                else if (camId == 1)
                {
                    tex = RotateTexture(tex, 270);
                }
            }

            byte[] bytes = tex.EncodeToPNG();
            // Each helper destroys its input texture, so only the final one remains to destroy
            // here after encoding.
            Object.Destroy(tex);

            return bytes;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// 返回摄像头纹理
    /// </summary>
    /// <returns></returns>
    public static WebCamTexture GetWebcamTexture()
    {
        return webcamTexture;
    }

    /// <summary>
    /// 是否有摄像头权限
    /// </summary>
    /// <returns></returns>
    public static bool HasPremission()
    {
        return UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA);
    }

    /// <summary>
    /// 请求摄像头权限
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFail"></param>
    public static void RequestPremission(System.Action onSuccess, System.Action onFail)
    {
        UniAndroidPermission.RequestPremission(AndroidPermission.CAMERA,
            () => {
                if (onSuccess != null)
                {
                    onSuccess.Invoke();
                }
            },
            () => {
                if (onFail != null)
                {
                    onFail.Invoke();
                }
            }
        );
    }

    /// <summary>
    /// 旋转
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    static Texture2D RotateTexture(Texture2D tex, float angle)
    {
        Texture2D rotImage = new Texture2D(tex.width, tex.height);
        int x;
        int y;
        float i;
        float j;
        int w = tex.width;
        int h = tex.height;
        // Each destination pixel is mapped back into the source. The start is the bottom-left
        // corner rotated about the centre; each step in y adds the rotated unit x vector, each new
        // column the rotated unit y vector. For 90 degrees these steps are (0, 1) and (-1, 0).
        float x1 = rotX(angle, -w / 2.0f, -h / 2.0f) + w / 2.0f;
        float y1 = rotY(angle, -w / 2.0f, -h / 2.0f) + h / 2.0f;
        float x2 = rotX(angle, 1, 0);
        float y2 = rotY(angle, 1, 0);
        float x3 = rotX(angle, 0, 1);
        float y3 = rotY(angle, 0, 1);
        i = x1;
        j = y1;
        for (x = 0; x < tex.width; ++x)
        {
            float rowi = i;
            float rowj = j;
            for (y = 0; y < tex.height; ++y)
            {
                // The sample point advances before the first read, so each column's first sample
                // is one step past its start point.
                i += x2;
                j += y2;
                rotImage.SetPixel((int)Mathf.Floor(x), (int)Mathf.Floor(y), getPixel(tex, i, j));
            }
            i = rowi + x3;
            j = rowj + y3;
        }
        rotImage.Apply();
        // The input texture is destroyed here, so callers must keep only the returned one.
        Object.Destroy(tex);
        return rotImage;
    }

    /// <summary>
    /// 获取像素颜色
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    private static Color getPixel(Texture2D tex, float x, float y)
    {
        Color c;
        int rx = (int)Mathf.Floor(x);
        int ry = (int)Mathf.Floor(y);
        // Negative coordinates, or ones past the width or height, yield Color.clear instead of a
        // read.
        if (rx > tex.width || rx < 0 || ry > tex.height || ry < 0)
        {
            c = Color.clear;
        }
        else
        {
            c = tex.GetPixel(rx, ry);
        }
        return c;
    }

    /// <summary>
    /// 翻转
    /// </summary>
    /// <param name="original"></param>
    /// <returns></returns>
    private static Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);

        int xN = original.width;
        int yN = original.height;


        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                // Mirrors horizontally: column i goes to xN - i - 1, e.g. with width 360 column 0
                // lands at 359.
                flipped.SetPixel(xN - i - 1, j, original.GetPixel(i, j));
            }
        }
        flipped.Apply();
        Object.Destroy(original);

        return flipped;
    }

    /// <summary>
    /// 2D rotation of (x, y) by angle degrees counterclockwise; rotX gives the new x and rotY the
    /// new y.
    /// </summary>
    static float rotX(float angle, float x, float y)
    {
        float cos = Mathf.Cos(angle / 180.0f * Mathf.PI);
        float sin = Mathf.Sin(angle / 180.0f * Mathf.PI);
        return (x * cos + y * (-sin));
    }
    static float rotY(float angle, float x, float y)
    {
        float cos = Mathf.Cos(angle / 180.0f * Mathf.PI);
        float sin = Mathf.Sin(angle / 180.0f * Mathf.PI);
        return (x * sin + y * cos);
    }

    /// <summary>
    /// 获取摄像头编号
    /// </summary>
    /// <returns></returns>
    public static int GetCamId()
    {
        return camId;
    }

    /// <summary>
    /// 摄像头是否准备好
    /// </summary>
    /// <returns></returns>
    public static bool IsWebCamReady()
    {
        // WebCamTexture reports a small placeholder size before real frames come in, so a width of
        // at least 100 plus a fresh frame marks the feed as ready.
        if (webcamTexture != null && webcamTexture.width >= 100 && webcamTexture.didUpdateThisFrame)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 获取摄像头画面高/长的比例
    /// </summary>
    /// <returns></returns>
    public static float GetRadio()
    {
        // Width over height, e.g. 1280x720 gives about 1.78; webcamTexture must not be null.
        return (float)webcamTexture.width / webcamTexture.height;
    }

    public static bool SwitchCam()
    {
        // Only the index moves; the running texture keeps its device until StartCam is called
        // again.
        if(WebCamTexture.devices.Length >= 2)
        {
            camId = camId + 1; // 切换到下一个摄像头
            return true;
        }
        else
        {
            return false;
        }
    }

    public static int GetWidth()
    {
        return webcamTexture.width;
    }

    public static int GetHeight()
    {
        return webcamTexture.height;
    }
}
