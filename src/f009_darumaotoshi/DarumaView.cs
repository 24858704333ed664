/*
 * Plays the Daruma's finish animation and win particle, and raises onAfterDarumaFinish when the
 * animation reports that it is done. WinParticle and AfterFinishAnim take no arguments and sit
 * beside the Animator, so animation events can call them by name.
 */
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class DarumaView : GameViewBase
    {
        private Animator anim;

        [SerializeField]
        private ParticleSystem winParticle;

        // ---Event Action---
        public OnAfterDarumaFinishEvent onAfterDarumaFinish;

        public void Init()
        {
            if(gameObject.GetComponent<Animator>() != null)
            {
                anim = GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Cannot Find Animator!");
            }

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

        public void PlayFinishAnim()
        {
            anim.SetTrigger("finish");
        }

        // ----- Event Implement -----
        private void WinParticle()
        {
            winParticle.Play();
        }

        private void AfterFinishAnim()
        {
            // There is no null check here, so Init must have run before the finish animation
            // reaches this callback.
            onAfterDarumaFinish.Invoke();
        }
    }

}
