/*
 * Tips button view that shows the remaining-tips text and forwards pointer-down events to the
 * callback given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class TipsView : GameViewBase
    {
        public Button btnTips;
        public Text txtTipsCount;
        System.Action<PointerEventData> onClickTips;


        public void Init(string totalTips, System.Action<PointerEventData> onClickTips)
        {
            this.onClickTips = onClickTips;
            SetTips(totalTips);           
        }

        public void SetTips(string totalTips)
        {
            txtTipsCount.text = totalTips;
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            // Unlike ResetView, this does not call the base handler. If no callback is set, the
            // press is ignored.
            if (onClickTips != null)
                onClickTips(data);
        }
    }
}
