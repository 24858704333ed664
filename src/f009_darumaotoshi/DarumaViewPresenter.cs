/*
 * Spawns a Daruma and keeps the latest one as currentDaruma. It starts the finish animation on
 * request and forwards the Daruma's finish event as its own onAfterDarumaFinish, so outside code
 * listens here rather than on each spawned Daruma.
 */
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class DarumaViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private DarumaView darumaPrefab;

        private DarumaView currentDaruma;

        // ---Event---
        public OnAfterDarumaFinishEvent onAfterDarumaFinish;

        public void Init()
        {
            // Setup Event
            onAfterDarumaFinish = new OnAfterDarumaFinishEvent();
        }

        private void OnDestroy()
        {
            if(onAfterDarumaFinish != null)
            {
                onAfterDarumaFinish.RemoveAllListeners();
            }
        }

        // -------- Daruma ----------
        public void SpawnDaruma (Transform _parent, Vector3 pos)
        {
            DarumaView newDaruma = Instantiate(darumaPrefab, _parent);
            newDaruma.Init();
            newDaruma.gameObject.GetComponent<RectTransform>().anchoredPosition3D = pos;
            // A later spawn overwrites this reference, so ClearDaruma and PlayDarumaFinishAnim
            // reach only the latest Daruma.
            currentDaruma = newDaruma;

            currentDaruma.onAfterDarumaFinish.RemoveAllListeners();
            currentDaruma.onAfterDarumaFinish.AddListener(OnAfterFinish);
        }

        public void ClearDaruma()
        {
            // Unity's overloaded null check treats a destroyed Daruma as null, so a second call
            // after the destroy does nothing.
            if(currentDaruma != null)
            {
                Destroy(currentDaruma.gameObject);
            }
        }

        public void PlayDarumaFinishAnim()
        {
            // SpawnDaruma must have run first.
            currentDaruma.PlayFinishAnim();
        }

        // ---Event Execution---
        private void OnAfterFinish()
        {
            if(onAfterDarumaFinish != null)
            {
                onAfterDarumaFinish.Invoke();
            }
        }
    }
}
