/*
 * Declares an empty settings view whose behavior all comes from SettingBaseView.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class AboutUsView : SettingBaseView
{
    public AboutUsView()
    {
    }
}
