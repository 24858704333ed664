/*
 * Creates, tracks and removes LeakageView instances under leakageParent, and Init must run first
 * to create the list. InstantiateLeakage spawns a view, sets its local z to 0, calls Create and
 * records it. Views leave the list one at a time through DisableLeakage plus the view's destroy
 * event, or all together through RemoveAllLeakage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace f008_colorshape
{
    public class LeakageViewPresenter : GameViewPresenterBase
    {
        public LeakageView leakagePrefab;
        public GameObject leakageParent;
        public List<LeakageView> listOfLeakage;
        
        public AudioClip lightningAppear;
        public AudioClip lightningHit;

        public void Init()
        {
            listOfLeakage = new List<LeakageView>();
        }
        
        public void InstantiateLeakage(int id, Vector2 position)
        {
            LeakageView _newLeakage = Instantiate( leakagePrefab, position, Quaternion.identity, leakageParent.transform );
            Vector3 pos = _newLeakage.transform.localPosition;
            pos.z = 0f;
            _newLeakage.transform.localPosition = pos;
            _newLeakage.Create(id);
            listOfLeakage.Add(_newLeakage);
        }

        public void DisableLeakage(LeakageView lv)
        {
            lv.Disappear();
            // Clearing first keeps DestroyLeakage registered only once, even if a view is disabled
            // twice.
            lv.onDestroyLeakage.RemoveAllListeners();
            lv.onDestroyLeakage.AddListener(DestroyLeakage);
        }

        private void DestroyLeakage(LeakageView lv)
        {
            listOfLeakage.Remove(lv);
            Destroy(lv.gameObject);
        }

        public void RemoveAllLeakage()
        {
            for(int i=0;i<listOfLeakage.Count;i++)
            {
                Destroy(listOfLeakage[i].gameObject);
            }
            // The list is replaced rather than emptied entry by entry. Destroy only takes effect
            // at the end of the frame, so the old objects still exist until then.
            listOfLeakage = new List<LeakageView>();
        }
	
        // Update is called once per frame
        void Update () {
            
        }
    }
}
