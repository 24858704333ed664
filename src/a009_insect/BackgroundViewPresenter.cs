/*
 * Places the background and front-leaf objects and drives the leaf animation used by the pause and
 * resume hooks. Init makes sure existingBackground exists, instantiating backgroundPrefab under
 * gameSceneTransform when none is assigned. SetupBackground takes the caller's list, inserts
 * existingBackground at index 0 as the backmost child, and moves whatever lands at index 1 under
 * frontLeafParent, caching its Animator. The pause and resume hooks close and open the leaves
 * through that cached Animator, so SetupBackground must run first with a non-null list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace a009_insect
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField] private Transform gameSceneTransform = null;
        /// <summary>
        /// Set by SetupBackground to the list element at index 1 after existingBackground has been
        /// inserted.
        /// </summary>
        private Transform leafTransfrom;

        [SerializeField] private GameObject existingBackground = null;
        [SerializeField] private GameObject frontLeafParent = null;

        [SerializeField] private GameObject backgroundPrefab = null;
        /// <summary>
        /// Holds the caller's own list, not a copy, so the insert in SetupBackground also changes
        /// the list the caller still holds.
        /// </summary>
        private List<GameObject> currentBackground = null;

        public AudioClip bgm;

        Animator anim;
        Animator leafAnim;

        public void Init()
        {
            if (existingBackground == null)
            {
                existingBackground = Instantiate(backgroundPrefab, gameSceneTransform);
            }
        }

        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;

                // Inserting at 0 shifts every caller element up by one. The caller's first element
                // becomes index 1 and is treated as the leaf object, so the list must contain at
                // least one element.
                currentBackground.Insert(0, existingBackground);

                currentBackground[0].transform.SetParent(gameSceneTransform);
                currentBackground[0].transform.SetAsFirstSibling();
                currentBackground[0].transform.localScale = Vector3.one;
                RectTransform RefX = currentBackground[0].GetComponent<RectTransform>();
                // Keeps the anchored x but zeroes y and z, which pins the background vertically to
                // its anchor.
                var newPosition = new Vector3(RefX.anchoredPosition.x, 0, 0);
                RefX.anchoredPosition3D = newPosition;

                leafTransfrom = currentBackground[1].transform;
                leafTransfrom.SetParent(frontLeafParent.transform);
                leafTransfrom.localScale = new Vector3(2.28f, 2.28f, 2.28f);
                RectTransform leafRefX = leafTransfrom.GetComponent<RectTransform>();
                var leafNewPosition = new Vector3(leafRefX.anchoredPosition.x, 0, 0);
                leafRefX.anchoredPosition3D = leafNewPosition;

                if (leafTransfrom.GetComponent<Animator>() != null)
                {
                    leafAnim = leafTransfrom.GetComponent<Animator>();
                }
                else
                {
                    Debug.LogError("Animator not found!");
                }
            }
        }

        public void OpenLeaves()
        {
            // Clears any pending close trigger so that a queued close does not fire right after
            // the open.
            leafAnim.ResetTrigger("close");
            leafAnim.SetTrigger("open");
        }

        public void CloseLeaves()
        {
            leafAnim.SetTrigger("close");
        }

        public void PlayStartAnim()
        {

        }

        public void PlayStart2Anim()
        {

        }

        public void PlayPauseAnim()
        {
            CloseLeaves();
        }

        public void PlayResumeAnim()
        {
            OpenLeaves();
        }

        public void PlayRestartAnim()
        {
        }

        public void PlayEndAnim()
        {

        }

        /// <summary>
        /// Reports only whether SetupBackground has stored a list; it does not return the list.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }
            return true;
        }
    }
}
