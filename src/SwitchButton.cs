/*
 * Two-state toggle. A click flips the state, shows the on-color base, moves the knob to x 30 when
 * on or -30 when off, and reports the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SwitchButton : MonoBehaviour
{

    private static Vector3 leftEnd = new Vector3(-30f, 0f);
    public Button _button;
    public Image onColorBase;
    public Image switchPoint;

    public bool isOn = false;
    public Action<bool> onSwitchChange = null;

    private void Awake()
    {
        _button.onClick.AddListener(OnClick);
        // Always starts off, whatever isOn was serialized as.
        _Set(false);
    }

    public void Init(Action<bool> onSwitchChange)
    {
        this.onSwitchChange = onSwitchChange;
    }

    public void Set(bool value)
    {
        // Setting the state from code skips an unchanged value and, unlike a click, never calls
        // onSwitchChange.
        if (value == isOn) return;
        _Set(value);
    }

    public void OnClick()
    {
        _Set(!isOn);
        if (onSwitchChange != null)
            onSwitchChange(isOn);
    }

    private void _Set(bool isOn)
    {
        this.isOn = isOn;
        onColorBase.gameObject.SetActive(isOn);
        if (isOn)
            switchPoint.transform.localPosition = -leftEnd;
        else
            switchPoint.transform.localPosition = leftEnd;
    }

}
