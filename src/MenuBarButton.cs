/*
 * Drives one menu bar tab. Init sets the label from the index, a click reports the i value to the
 * callback, and Active or Inactive switch between the enlarged highlighted look and the small
 * plain one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuBarButton : MonoBehaviour
{
    public Image icon;
    public Image iconBg;
    public Sprite[] onSprite;
    public Sprite[] offSprite;
    public Button btnIcon;
    public Text title;

    public int index = -1;
    public int i = -1;

    Action<int> onClick;

    void Awake()
    {
        btnIcon.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Init menu bar button
    /// </summary>
    /// <param name="i"></param>
    /// <param name="index"></param>
    /// <param name="onClick"></param>
    public void Init(int i, int index, Action<int> onClick)
    {
        this.i = i;
        this.index = index;
        this.onClick = onClick;

        // index selects the label here and the sprites in Active and Inactive, so it must be valid
        // for all three arrays; the callback receives i instead.
        title.text = PublicString.menuBarButtonName[index];
    }

    private void OnClick()
    {
        if (onClick != null)
        {
            onClick(i);
        }
    }

    public void Active()
    {
        icon.sprite = onSprite[index];
        title.gameObject.SetActive(true);
        iconBg.gameObject.SetActive(true);
        // The active icon is 70 units square and raised by 40; Inactive restores 60 and the
        // origin.
        icon.rectTransform.sizeDelta = new Vector2(70, 70);
        icon.transform.localPosition = Vector3.up * 40;
    }

    public void Inactive()
    {
        icon.sprite = offSprite[index];
        title.gameObject.SetActive(false);
        iconBg.gameObject.SetActive(false);
        icon.rectTransform.sizeDelta = new Vector2(60, 60);
        icon.transform.localPosition = Vector3.zero;
    }
}
