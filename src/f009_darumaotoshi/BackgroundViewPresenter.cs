/*
 * Shows the game scene's background and drives two Animators by named triggers. Init must run
 * before any scene animation call, because the scene Animator is only fetched there from
 * gameSceneTransform; the box group Animator is assigned in the Inspector instead. SetupBackground
 * moves the given background objects under the scene transform, and GetCurrentBackground reports
 * whether such a list has been handed over.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


namespace f009_darumaotoshi
{
    public class BackgroundViewPresenter : MonoBehaviour
    {
        [SerializeField]
        Transform gameSceneTransform;
        GameObject backgroundPrefab;
        List<GameObject> currentBackground = null;

        public AudioClip bgm = null;

        Animator anim;
        [SerializeField] Animator boxGroupAnim;

        void Start()
        {
        }

        void OnDestroy()
        {
        }

        public void Init()
        {
            // If the scene transform has no Animator, anim stays null, and every scene Play...Anim
            // call then throws a NullReferenceException.
            if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Animator not found!");
            }
        }

        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;

                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // In a Canvas, earlier siblings are drawn first, so this puts each object
                    // behind the rest; the list is walked in order, so its last item ends up
                    // furthest back.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;

                    RectTransform rect = currentBackground[i].GetComponent<RectTransform>();

                    // Centres the object horizontally on its anchor, keeps its height and clears
                    // depth; for example, an anchored position of (120, -40) becomes (0, -40, 0).
                    Vector3 pos = new Vector3(0, rect.anchoredPosition.y, 0);
                    rect.anchoredPosition3D = pos;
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
        /// Returns true once any non-null list, even an empty one, has been passed to
        /// SetupBackground; it does not return the list itself.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }

            return true;
        }

        public void PlayBoxGroupUpAnim()
        {
            boxGroupAnim.SetTrigger("up");
        }

        public void PlayBoxGroupDownAnim()
        {
            boxGroupAnim.SetTrigger("down");
        }
    }
}
