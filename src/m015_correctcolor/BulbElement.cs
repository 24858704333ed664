/*
 * Gives a bulb six UnityEvents that relay particle-effect cues to the listeners passed in, plus
 * two coroutines that move the bulb through its Fly component. Init must run first, because it
 * creates the events and caches Fly. SetupBulbElement can then be called again at any time to swap
 * the listeners. The private parameterless methods each fire one event. They do nothing before
 * Init, and OnDestroy removes the listeners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace m015_correctcolor
{
    public class BulbElement : MonoBehaviour
    {
        /// <summary>
        /// These six events stay null until Init runs. After SetupBulbElement, each one holds
        /// exactly one listener.
        /// </summary>
        private UnityEvent playStartPS;
        private UnityEvent playIdleStartPS;
        private UnityEvent playIdleStopPS;
        private UnityEvent playCorrectPS;
        private UnityEvent playIncorrectPS;
        private UnityEvent onMoreAnsOff;
        private Fly goUp;

        /// <summary>
        /// Creates fresh events, which drops any earlier listeners. If the Fly component is
        /// missing, it logs an error and leaves goUp null, so BulbUp and BulbDown would throw.
        /// </summary>
        public void Init()
        {
            playStartPS = new UnityEvent();
            playIdleStartPS = new UnityEvent();
            playIdleStopPS = new UnityEvent();
            playCorrectPS = new UnityEvent();
            playIncorrectPS = new UnityEvent();
            onMoreAnsOff = new UnityEvent();

            if (this.GetComponent<Fly>() != null)
            {
                goUp = this.GetComponent<Fly>();
            }
            else
            {
                Debug.LogError("Cannot Find Fly Script!");
            }
        }

        /// <summary>
        /// The null checks are needed because the object can be destroyed before Init ever ran.
        /// </summary>
        private void OnDestroy()
        {
            if (playStartPS != null)
            {
                playStartPS.RemoveAllListeners();
            }
            if (playIdleStartPS != null)
            {
                playIdleStartPS.RemoveAllListeners();
            }
            if (playIdleStopPS != null)
            {
                playIdleStopPS.RemoveAllListeners();
            }
            if (playCorrectPS != null)
            {
                playCorrectPS.RemoveAllListeners();
            }
            if (playIncorrectPS != null)
            {
                playIncorrectPS.RemoveAllListeners();
            }
            if (onMoreAnsOff != null)
            {
                onMoreAnsOff.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Clearing before each AddListener stops repeated setups from stacking callbacks, so a
        /// second call replaces the first set instead of adding to it. Calling this before Init
        /// throws, because the events are still null.
        /// </summary>
        public void SetupBulbElement(UnityAction start, UnityAction idleStart, UnityAction idleStop, UnityAction correct, UnityAction incorrect, UnityAction moreAnsOff)
        {
            playStartPS.RemoveAllListeners();
            playStartPS.AddListener(start);
            playIdleStartPS.RemoveAllListeners();
            playIdleStartPS.AddListener(idleStart);
            playIdleStopPS.RemoveAllListeners();
            playIdleStopPS.AddListener(idleStop);
            playCorrectPS.RemoveAllListeners();
            playCorrectPS.AddListener(correct);
            playIncorrectPS.RemoveAllListeners();
            playIncorrectPS.AddListener(incorrect);
            onMoreAnsOff.RemoveAllListeners();
            onMoreAnsOff.AddListener(moreAnsOff);
        }

        /// <summary>
        /// The null guard turns a call made before Init into a no-op instead of an exception.
        /// </summary>
        void StartParticles()
        {
            if (playStartPS != null)
            {
                playStartPS.Invoke();
            }
        }
        void IdleStartParticles()
        {
            if (playIdleStartPS != null)
            {
                playIdleStartPS.Invoke();
            }
        }
        void IdleStopParticles()
        {
            if (playIdleStopPS != null)
            {
                playIdleStopPS.Invoke();
            }
        }
        void CorrectParticles()
        {
            if (playCorrectPS != null)
            {
                playCorrectPS.Invoke();
            }
        }
        void IncorreectParticles()
        {
            if (playIncorrectPS != null)
            {
                playIncorrectPS.Invoke();
            }
        }

        void MoreAnsOff()
        {
            if (onMoreAnsOff != null)
            {
                onMoreAnsOff.Invoke();
            }
        }


        #region Antimation
        /// <summary>
        /// Coroutine timeline: wait 0.5 s, fly to (0, -80, 0) over 0.1 s, wait 0.2 s, then fly back
        /// to defaultPos over 0.3 s. The final flight starts 0.7 s after the coroutine begins.
        /// </summary>
        public IEnumerator BulbUp(Vector3 defaultPos)
        {
            yield return new WaitForSeconds(0.5f);

            goUp.startfly(new Vector3(0, -80, 0), 0.1f, false, true, false);

            yield return new WaitForSeconds(0.2f);

            goUp.startfly(defaultPos, 0.3f, false, true, false);

        }

        /// <summary>
        /// Makes the body dynamic with mass 20 while it flies toward (0, -80, 0) over 0.3 s. After
        /// 0.8 s it stops that flight and flies toward (0, 170, 0) over 0.15 s. After another 0.3 s
        /// the mass drops to 5, and the body stays dynamic. This needs a Rigidbody2D on the same
        /// object, and it looks the component up on each access.
        /// </summary>
        public IEnumerator BulbDown()
        {
            this.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
            this.GetComponent<Rigidbody2D>().mass = 20f;
            goUp.startfly(new Vector3(0, -80, 0), 0.3f, false, true, false);

            yield return new WaitForSeconds(0.8f);

            goUp.stopfly();
            goUp.startfly(new Vector3(0f, 170, 0), 0.15f, false, true, false);

            yield return new WaitForSeconds(0.3f);
            this.GetComponent<Rigidbody2D>().mass = 5f;
        }
        #endregion
    }

}
