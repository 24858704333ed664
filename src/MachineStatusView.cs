using UnityEngine;
using UnityEngine.UI;

public class MachineStatusView : BaseView
{
    public Image battery;
    public Image network;
    public Text time;
    public Text batteryPercentage;
    public Text deviceText;

    public Sprite spriteNoNet;
    public Sprite spriteData;
    public Sprite spriteWifi;

    public RectTransform chargeLogo;
    public RectTransform batteryImg;

    private Color healthColor = PublicColor.White;
    private Color badColor = PublicColor.Red;

    private float updateTimer;
    private const float updateTime = 1f;

    protected override void Start()
    {
        base.Awake();
#if UNITY_IOS
        deviceText.text = "IOS";
#elif UNITY_ANDROID
        deviceText.text = "Android";
#else
        deviceText.text = "PC";
#endif
        GetMachineStatus();
    }

    protected override void Update()
    {
        updateTimer += Time.deltaTime;
        if (updateTimer > updateTime)
        {
            GetMachineStatus();
            updateTimer-= 1f;
        }
    }

    public void GetMachineStatus()
    {
        if (Server.instance.isNetworking == false)
        {
            network.sprite = spriteNoNet;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            network.sprite = spriteWifi;
        }
        else
        {
            network.sprite = spriteData;
        }
        battery.fillAmount = SystemInfo.batteryLevel;
        if (battery.fillAmount >= 0.8f)
        {
            battery.color = healthColor;
        }
        else if (battery.fillAmount <= 0.2f)
        {
            battery.color = badColor;
        }
        else
        {
            battery.color = healthColor;
        }
        batteryPercentage.text = Mathf.RoundToInt(battery.fillAmount * 100f).ToString() + "%";
        if (SystemInfo.batteryStatus == BatteryStatus.Charging || SystemInfo.batteryStatus == BatteryStatus.Full)
        {
            chargeLogo.gameObject.SetActive(true);
            batteryImg.anchoredPosition = Vector3.left * 35f;
        }
        else
        {
            chargeLogo.gameObject.SetActive(false);
            batteryImg.anchoredPosition = Vector3.left * 10f;
        }

        // time
        int hour = TimeTool.CurrentTimeInTraining.Hour;
        int minute = TimeTool.CurrentTimeInTraining.Minute;

        bool isAm = false;
        if (hour > 11)
        {
            isAm = false;
        }
        else
        {
            isAm = true;
        }
        
        hour = hour > 12 ? hour - 12 : hour;
        hour = hour == 0 ? 12 : hour;
        
        time.text =  (isAm ? "上午" : "下午") + hour.ToString() + ":" + (minute > 9 ? string.Empty : "0") + minute.ToString();
    }

}
