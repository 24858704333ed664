/*
 * Decodes QR codes from camera frames on a background thread. The caller sets the frame size with
 * Init, starts the thread with QRTurnOn, passes in frames with SetColor32 and polls GetResult.
 * QRTurnOff stops the thread and clears the frame flag and the result. The thread and the caller
 * share rawRGBA, the frame flag and the result.
 */
using System;
using System.Threading;
using UnityEngine;
using ZXing;

public class QRTool
{
    #region instance

    static QRTool _instance;

    public static QRTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new QRTool();
            }
            return _instance;
        }
    }

    #endregion

    public Color32[] rawRGBA;

    private Thread qrThread;
    private bool isQuit = true;

    private bool isFrameUpdate = false;

    private Result result;

    private bool isInit = false;

    int width;
    int height;

    public void Init(int width,int height)
    {
        isInit = true;
        this.width = width;
        this.height = height;
    }

    public void SetColor32(Color32[] rawRGBA)
    {
        this.rawRGBA = rawRGBA;
        isFrameUpdate = true;
    }

    public void QRTurnOn()
    {
        isQuit = false;
        isFrameUpdate = false;
        result = null;
        qrThread = new Thread(DecodeQR);
        qrThread.Start();
    }

    public void QRTurnOff()
    {
        isInit = false;
        isQuit = true;
        if(qrThread != null)
        {
            // The thread ends at its next check of isQuit (after a decode in progress); Join
            // waits for it, as .NET has no Thread.Abort.
            qrThread.Join();
            qrThread = null;
        }
        isFrameUpdate = false;
        result = null;
    }

    public Result GetResult()
    {
        return result;
    }

    public bool IsInit()
    {
        return isInit;
    }

    private void DecodeQR()
    {
        var barcodeReader = new BarcodeReader { AutoRotate = false, TryHarder = false };

        while (true)
        {
            if (isQuit)
                break;
            try
            {
                // decode the current frame
                if (isFrameUpdate && result == null)
                {
                    // Only the newest frame is decoded, since frames set between two checks
                    // replace each other. Once a result exists, no more frames are decoded until
                    // QRTurnOn or QRTurnOff clears it.
                    isFrameUpdate = false;
                    result = barcodeReader.Decode(rawRGBA, width, height);
                }
            }
            catch (Exception ex) { Debug.LogError(ex); }
            // The loop checks every 100 ms, so at most about ten frames are decoded per second.
            Thread.Sleep(100);
        }
    }
}
