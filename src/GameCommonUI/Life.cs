/*
 * One life icon that tints its image a fixed on-color when active, or a mid gray when the life is
 * lost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommonUI
{
    public class Life : MonoBehaviour
    {
        public Image imgLife;

        public void UpdateLife(bool isOn)
        {
            if (isOn)
            {
                imgLife.color = new Color(0xFF / 255f, 0x3C / 255f, 0x3C / 255f);
            }
            else
            {
                float grayValue = 0x6F / 255f;
                imgLife.color = new Color(grayValue, grayValue, grayValue);
            }
        }
    }
}
