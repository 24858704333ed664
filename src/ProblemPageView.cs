/*
 * A settings page that scrolls its content back to the top each time it opens.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProblemPageView : SettingBaseView
{
    #region Serializable Field
    public RectTransform scrollTransform;
    #endregion

    #region Implement public function
	/// <summary>
	/// 每次重開Page時，ScrollView 設定回最上面
	/// </summary>
    public override void Open()
    {
        // Keeps x and sets y and z to 0 before the base Open, so the page appears already scrolled
        // to the top.
        scrollTransform.localPosition = new Vector3(scrollTransform.localPosition.x, 0);
        base.Open();
    }
    #endregion
}
