/*
 * Drives three WaveElement waves and a medium wave, and maps a 0-to-1 progress value onto a
 * horizontal path from rightEnd to leftEnd. LostAnim hooks wave1's events before firing its
 * animation, so the medium wave hide, particle play and reset can follow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace l003_sailboat
{
    public class WaveView : GameViewBase
    {
        public GameObject mediumWave;
        public WaveElement wave1;
        public WaveElement wave2;
        public WaveElement wave3;

        public Transform leftEnd;
        public Transform rightEnd;

        public ParticleSystem ps;

        public AudioClip waveSFX;

        void Start()
        {

        }

        public void Init()
        {
        }

        public IEnumerator Starts()
        {
            mediumWave.SetActive(true);
            wave1.IdleAnim();
            // The delays make wave2 start half a second after wave1 and wave3 a full second after.
            yield return new WaitForSeconds(0.5f);
            wave2.IdleAnim();
            yield return new WaitForSeconds(0.5f);
            wave3.IdleAnim();
        }

        public void LostAnim()
        {
            // Each event is cleared before the handler is added, so calling LostAnim again does
            // not stack handlers.
            wave1.onMWaveEvent.RemoveAllListeners();
            wave1.onMWaveEvent.AddListener(MWave);
            wave1.onNormalWaveEvent.RemoveAllListeners();
            wave1.onNormalWaveEvent.AddListener(ResetNormalWave);
            wave1.onParticleEvent.RemoveAllListeners();
            wave1.onParticleEvent.AddListener(ParticleEvent);

            wave2.ExitAnim();
            wave3.ExitAnim();
            wave1.GGAnim();
        }

        public void MoveWave(float percent)
        {
            // A percent of 0 puts the view at rightEnd, 1 at leftEnd and 0.5 halfway; Lerp clamps
            // values outside that range.
            transform.localPosition = Vector3.Lerp(rightEnd.localPosition, leftEnd.localPosition, percent);
        }

        public float GetPosition()
        {
            // Reverses MoveWave on x alone, clamped to 0 to 1: at rightEnd it returns 0, at
            // leftEnd 1.
            return Mathf.InverseLerp(rightEnd.localPosition.x, leftEnd.localPosition.x, transform.localPosition.x);
        }

        void ParticleEvent()
        {
            ps.Play();
        }

        void ResetNormalWave()
        {
            wave1.ExitAnim();
            // This sets the world position, whereas MoveWave works in local positions.
            transform.position = leftEnd.position;
        }

        void MWave()
        {
            mediumWave.SetActive(false);
        }

        void Update()
        {

        }
    }
}
