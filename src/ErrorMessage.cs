/*
 * A singleton message banner, hidden in Awake, that static calls show in the error color or the
 * clear color. Show and ShowClear recolor the first Image child, set the first Text child and then
 * re-enable the object. Show substitutes a default connection-failure text for an empty or null
 * message. Both calls do nothing when no instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorMessage : MonoBehaviour {

    public static ErrorMessage instance;
    public Color errorColor = new Color(1f,0.44705883f,0.44705883f, 1f);
    public Color clearColor = new Color(0.40392157f,0.75294118f,0.69019608f, 1);
    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    //on destroy errror message
    private void OnDestroy()
    {
        instance = null;
    }

    public static void Show(string message = null)
    {
        if (instance!=null&&instance.gameObject!=null)
        {
            instance.GetComponentInChildren<Image>(true).color = instance.errorColor;
            if (string.IsNullOrEmpty(message))
            {
                message = "無法連接伺服器";
            }
            Text t = instance.GetComponentInChildren<Text>(true);
            if (t != null)
            {
                t.text = message;
                // Switching the object off and then on again makes OnDisable and OnEnable run even
                // when the banner is already visible, so enable-time behaviour replays for each
                // new message.
                instance.gameObject.SetActive(false);
                instance.gameObject.SetActive(true);
            }
        }
    }

    public static void ShowClear(string message)
    {
        if (instance != null && instance.gameObject != null)
        {
            instance.GetComponentInChildren<Image>(true).color = instance.clearColor;
            Text t = instance.GetComponentInChildren<Text>(true);
            if (t != null)
            {
                t.text = message;
                instance.gameObject.SetActive(false);
                instance.gameObject.SetActive(true);
            }
        }
    }
}
