/*
 * Holds a static instance slot, network and timeout flags, an error count and UI references, with
 * no behavior; the nested class pairs a URL with a string callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NetworkDebug : MonoBehaviour
{
    public static NetworkDebug instance;

    public bool isTimeOut = false;
    public int errorNum = 0;
    public bool isNetwork = true;

    public Button btnNetwork;
    public Button btnTimeOut;
    public Button btnErrorSwitch;
    public Text txtStat;
    public Text txtURL;
    public Image imageResponceSettingTimeoutBar;

    public class ResponceCallbackGroup
    {
        public string url;
        public Action<string> callback;
    }
}
