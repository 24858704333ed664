/*
 * Holds a product id and, on click, passes itself to the handler given in Init so the handler can
 * read product.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPButton : MonoBehaviour
{
    public Button button;

    // 按鈕被按時執行的動作
    private Action<IAPButton> onClick;

    // 產品 ID
    public string product;

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void Init(string product, Action<IAPButton> onClick)
    {
        this.product = product;
        this.onClick = onClick;
    }

    void OnClick()
    {
        onClick?.Invoke(this);
    }
}
