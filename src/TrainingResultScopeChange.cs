/*
 * Fills one result row with a skill's tinted icon, its name and its change value. The layout
 * follows the sign of the change: an up arrow with an optional percentage for gains, no arrow for
 * zero, and an arrow turned 180 degrees for losses.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingResultScopeChange : MonoBehaviour
{
    // 技能图
    public Image imgIcon;
    // 技能名
    public Text txtScopeNAme;
    // 变化方向
    public Image imgChangeName;
    // 变化值
    public Text txtChangeText;

    public void Init(Sprite iconSprite, PublicEnum.ScopeType scopeType, int mviChange, int mviTotal)
    {
        imgIcon.sprite = iconSprite;
        imgIcon.color = PublicColor.ScopeGameButton[(int)scopeType];
        txtScopeNAme.text = PublicString.ScopeName[(int)scopeType];

        if(mviChange > 0)
        {
            imgChangeName.gameObject.SetActive(true);
            imgChangeName.transform.localEulerAngles = Vector3.zero;

            imgChangeName.color = PublicColor.TrangleUp;

            // 计算增长百分比
            if (mviChange < mviTotal)
            {
                // The percentage is relative to the value before the change, total minus change.
                // For example, change 5 with total 105 gives 5/100, shown as 5(+5%), and 1 of 1000
                // rounds to 0 and is lifted to 1%. When the change is not below the total, only
                // the number is shown.
                int progress = Mathf.RoundToInt((float)mviChange / (mviTotal - mviChange) * 100);
                if(progress <= 1)
                {
                    progress = 1;
                }
                txtChangeText.text = Mathf.Abs(mviChange) + "(+"+ progress + "%)";
            }
            else
            {
                txtChangeText.text = Mathf.Abs(mviChange).ToString();
            }

            // 让下移
            txtChangeText.rectTransform.anchoredPosition = new Vector2(65, -50);
        }
        else if (mviChange == 0)
        {
            imgChangeName.gameObject.SetActive(false);
            txtChangeText.text = "0";
            // 让左移
            txtChangeText.rectTransform.anchoredPosition = new Vector2(0, -50);
        }
        else
        {
            imgChangeName.gameObject.SetActive(true);
            imgChangeName.transform.localEulerAngles = Vector3.forward * 180;

            imgChangeName.color = PublicColor.TrainingPageTrangleDown;

            txtChangeText.text = Mathf.Abs(mviChange).ToString();
            // 让下移
            txtChangeText.rectTransform.anchoredPosition = new Vector2(65, -50);


        }
    }
}
