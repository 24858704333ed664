/*
 * Owns one TipsView created from a prefab. Init instantiates it under tipsParent, passes on the
 * text and click callback, and starts it hidden. Active, Disactive and SetTips act on that
 * instance, so they need Init to have run and an instance that Clear has not yet removed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class TipsViewPresenter : MonoBehaviour
    {
        public GameObject tipsViewPrefab;
        public RectTransform tipsParent;

        TipsView tipsView;

        public void Init(string totalsTips, System.Action<PointerEventData> onClickTips)
        {
            GameObject instance = null;
            instance = Instantiate(tipsViewPrefab);
            instance.transform.SetParent(tipsParent, false);

            tipsView = instance.GetComponent<TipsView>();
            tipsView.Init(totalsTips, onClickTips);
            Disactive();
        }

        public void Active()
        {
            tipsView.gameObject.SetActive(true);
        }

        public void Disactive()
        {
            tipsView.gameObject.SetActive(false);
        }

        public void SetTips(string totalTips)
        {
            tipsView.SetTips(totalTips);
        }

        public void Clear()
        {
            // The null check lets Clear run before Init or twice in a row without error.
            if(tipsView != null)
            {
                Destroy(tipsView.gameObject);
                tipsView = null;
            }
        }

    }
}
