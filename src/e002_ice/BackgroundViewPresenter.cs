/*
 * Hosts the in-game background. It places supplied background objects under the scene transform,
 * drives the scene Animator through named triggers, shakes the game area, and passes the deadline
 * view's touch event on through its own event. Init must run before any Play method, because those
 * methods use the Animator that Init caches. Init must also run after the deadline view's Awake,
 * which creates the event Init subscribes to. Anything listening to onDeadlineTriggered must
 * subscribe after Init, since Init replaces that event object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace e002_ice
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
       [SerializeField] Transform gameSceneTransform;
       [SerializeField] Transform gameAreaTransform;
       Animator anim;
       List<GameObject> currentBackground;
       public deadlineView deadline;
       public AudioClip bgm;

        [Header("setup by script")]
        public OnDeadlineTouchedEvent onDeadlineTriggered;

        /// <summary>
        /// Coroutine that runs each frame until about 0.5 s of frame time has built up. Each frame
        /// it moves the game area to its starting position plus a random x and y offset in [-0.05,
        /// 0.05]. The offset is always measured from the position captured at the start, so it does
        /// not drift while the loop runs.
        /// </summary>
        public IEnumerator Shake()
        {
            float elapsed = 0.0f;
            float duration = 0.5f;
            float magnitude = 0.05f;

            Vector3 originalCamPos = gameAreaTransform.transform.position;
            
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float percentComplete = elapsed / duration;
                float damper = 1.0f;

                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                gameAreaTransform.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

                yield return null;
            }
        }

        public void Init()
        {
            if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Animator not found!");
            }

            onDeadlineTriggered = new OnDeadlineTouchedEvent();
            // Clearing the listeners first keeps repeated Init calls from registering
            // DeadTriggered more than once.
            deadline.onDeadlineTriggered.RemoveAllListeners();
            deadline.onDeadlineTriggered.AddListener(DeadTriggered);
        }
        public void DeadTriggered()
        {
            onDeadlineTriggered.Invoke();
        }
        void OnDestroy()
        {
            if (onDeadlineTriggered != null)
            {
                onDeadlineTriggered.RemoveAllListeners();
            }
        }

        /// <summary>
        /// A null list leaves the current background unchanged. Each object is reparented, moved to
        /// first sibling, scaled to one, and has its anchored x and z set to zero while y is kept.
        /// Because each object is moved to first in turn, a list [A, B] ends up as B, A ahead of
        /// the existing children. Every object needs a RectTransform.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform rect = currentBackground[i].GetComponent<RectTransform>();
                    Vector3 t1 = new Vector3(0, rect.anchoredPosition.y, 0);
                    rect.anchoredPosition3D = t1;

                }
            }
        }

        public void PlayStartAnim()
        {
            anim.SetTrigger("start");
        }
        public void PlayStart2Anim()
        {
            anim.SetTrigger("start2");
        }

        public void PlayPauseAnim()
        {
            Debug.Log("pause");
            anim.SetTrigger("pause");
        }

        public void PlayResumeAnim()
        {
            anim.SetTrigger("resume");
        }

        public void PlayRestartAnim()
        {
            anim.SetTrigger("restart");
        }

        public void PlayEndAnim()
        {
            anim.SetTrigger("end");
        }

        /// <summary>
        /// True once SetupBackground has received a non-null list.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if(currentBackground == null)
            {
                return false;
            }
            return true;
    }
}
}
