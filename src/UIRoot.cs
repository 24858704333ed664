using UnityEngine;

/// <summary>
/// The canvas every mediator view is put under. It builds its own layers when it is added, so a
/// bare GameObject is enough. Later layers draw over earlier ones: ScreenDeafult (pages),
/// ScreenMid (menu bar), ScreenTop (status and questionnaire), ScreenPopUp (pop-ups).
/// </summary>
public class UIRoot : MonoBehaviour
{
    public static RectTransform ScreenRoot;
    public static RectTransform ScreenDeafult;
    public static RectTransform ScreenMid;
    public static RectTransform ScreenTop;
    public static RectTransform ScreenPopUp;

    void Awake()
    {
        ScreenRoot = GetComponent<RectTransform>();
        if (ScreenRoot == null)
        {
            ScreenRoot = gameObject.AddComponent<RectTransform>();
        }
        if (GetComponent<Canvas>() == null)
        {
            gameObject.AddComponent<Canvas>();
        }
        // The root canvas covers the whole screen; every layer stretches over it.
        ScreenRoot.sizeDelta = new Vector2(Screen.width, Screen.height);

        ScreenDeafult = CreateLayer("ScreenDeafult");
        ScreenMid = CreateLayer("ScreenMid");
        ScreenTop = CreateLayer("ScreenTop");
        ScreenPopUp = CreateLayer("ScreenPopUp");
    }

    private RectTransform CreateLayer(string layerName)
    {
        GameObject go = new GameObject(layerName);
        RectTransform layer = go.AddComponent<RectTransform>();
        layer.SetParent(ScreenRoot, false);
        layer.anchorMin = Vector2.zero;
        layer.anchorMax = Vector2.one;
        layer.sizeDelta = Vector2.zero;
        layer.anchoredPosition = Vector2.zero;
        return layer;
    }
}
