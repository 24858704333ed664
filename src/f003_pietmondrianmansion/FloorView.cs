/*
 * Draws one building floor by showing a single window variant, tinting the walls and window
 * frames, and fading the window lights through alpha. CreateFloor must run first, because every
 * window method indexes windows by attr.windowType. A new floor starts shaded and unlit. On the
 * active window, children 0 and 1 take windowColor and children 2 and 3 take the light color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace f003_pietmondrianmansion {
public class FloorView : GameViewBase {
    public int walltype;
    public string colorname;
    public Color wallcolor;
    public Color windowColor;
    public Color windowLightColor;
    public FloorAttr attr;
    public Image[] walls;
    public GameObject[] windows;
    public Image[] shadowblack;
    public GameObject FloorNumber;
    public int FloorNum;

    /// <summary>
    /// Hides every window, then activates only windows[attr.windowType], so a windowType outside
    /// the array's range throws here.
    /// </summary>
    public void CreateFloor(FloorAttr _attr,Color _wallColor, Color _windowColor, 
    Color _windowLightColor) {
        attr = _attr;
        for(var i = 0; i < windows.Length; i++) {
            windows[i].SetActive(false);
        }
        windows[attr.windowType].SetActive(true);
        wallcolor = _wallColor;
        windowColor = _windowColor;
        windowLightColor = _windowLightColor;
        ChangeWallColor();
        ChangeWindowsColor();
        BlackIn();
        LightsOff();
    }

    public void ShowFloorNum(int num) {
        FloorNumber.SetActive(true);
        FloorNumber.GetComponentInChildren<Text>().text = string.Format("{0}", num);
    }

    public void ChangeWallColor() {
        foreach(var item in walls) {
            item.color = wallcolor;
        }
    }

    public void ChangeWindowsColor() {
        for(var i = 0; i < 2; i++) {
            windows[attr.windowType].transform.GetChild(i).GetComponent<Image>().color 
            = windowColor;
        }
    }

    /// <summary>
    /// Keeps the light's RGB and uses the given value as alpha, so 0 matches LightsOff. For
    /// example, 0.5 gives a half-transparent light, and with an opaque light color 1 matches
    /// LightsOn.
    /// </summary>
    public void ChangeWindowsLightColor(float percentageOfLight) {
        Color NewColor = new Color(windowLightColor.r,windowLightColor.g,
        windowLightColor.b);
        NewColor.a = percentageOfLight;
        for(var i = 2; i < 4; i++) {
            windows[attr.windowType].transform.GetChild(i).GetComponent<Image>().color =
            NewColor;
        }
    }

    void Awake() {

    }

    void Start() {

    }

    public void LightsOn() {
        for(var i = 2; i < 4; i++) {
            windows[attr.windowType].transform.GetChild(i).GetComponent<Image>().color =
            windowLightColor;
        }
    }

    public void LightsOff() {
        Color newColor = new Color(windowLightColor.r, windowLightColor.g,
        windowLightColor.b);
        newColor.a = 0;
        for(var i = 2; i < 4; i++) {
            windows[attr.windowType].transform.GetChild(i).GetComponent<Image>().color =
            newColor;
        }
    }

    /// <summary>
    /// BlackIn enables the shadow images and BlackOut disables them.
    /// </summary>
    public void BlackIn() {
        foreach(var item in shadowblack) {
            item.enabled = true;
        }
    }

    public void BlackOut() {
        foreach(var item in shadowblack) {
            item.enabled = false;
        }
    }

}

}
