/*
 * Wraps one wave's Animator triggers and turns calls into three UnityEvents that WaveView
 * subscribes to. PlayParticle, DestroyMWave and DestroyWave each raise one of these events.
 */
using UnityEngine;
using UnityEngine.Events;

namespace l003_sailboat
{
    public class WaveElement : MonoBehaviour
    {
        public OnParticleToBePlayEvent onParticleEvent;
        public OnMWaveToBeDestroyEvent onMWaveEvent;
        public OnNormalWaveToBeDestroyEvent onNormalWaveEvent;

        Animator anim;

        private void Awake()
        {
            // Creating the events here replaces any instances serialized on these public fields,
            // so listeners must attach at runtime after Awake.
            onParticleEvent = new OnParticleToBePlayEvent();
            onMWaveEvent = new OnMWaveToBeDestroyEvent();
            onNormalWaveEvent = new OnNormalWaveToBeDestroyEvent();

            anim = GetComponent<Animator>();
        }

        public void IdleAnim()
        {
            anim.SetTrigger("idle");
        }

        public void GGAnim()
        {
            anim.SetTrigger("gg2");
        }

        public void ExitAnim()
        {
            anim.SetTrigger("exit");
        }

        public void PlayParticle()
        {
            onParticleEvent.Invoke();
        }

        public void DestroyMWave()
        {
            onMWaveEvent.Invoke();
        }

        public void DestroyWave()
        {
            onNormalWaveEvent.Invoke();
        }
    }
}
