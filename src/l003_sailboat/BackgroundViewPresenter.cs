/*
 * Drives the game scene's background. Init caches the scene Animator, sets up two river plates and
 * a mountain as looping strips, and resets the end-island animators. SetupBackground reparents
 * supplied objects under the scene, the Play...Anim methods fire scene Animator triggers, and
 * BGMoving starts or stops all three strips together. Init must run before the Play...Anim
 * methods, since they use the cached Animator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace l003_sailboat
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField] private Transform gameSceneTransform;
        [SerializeField] private Animator endArea;
        [SerializeField] private Animator endPier;
        [SerializeField] private BGLoopView riverPlate1;
        [SerializeField] private BGLoopView riverPlate2;
        [SerializeField] private BGLoopView mountain1;
        private List<GameObject> currentBackground;

        public AudioClip bgm;
        private Animator anim;


        public void Init()
        {
            // anim is assigned only when the scene transform has an Animator; otherwise only an
            // error is logged.
            if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Animator not found!");
            }

            // With these values a plate moves 120 units per second and, on passing x = -2909.5,
            // jumps right by 5819 units.
            riverPlate1.InitDetails(2, -2909.5f, 2909.5f);
            riverPlate2.InitDetails(2, -2909.5f, 2909.5f);
            // The mountain moves 1.02 units per second and jumps right by 46.5 units once it is
            // below -64.69.
            mountain1.InitDetails(0.017f, -64.69f, -18.19f);

            EndIslandResetAnim();
        }

        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;

                // Each object is moved under the scene and sent to the first sibling slot, so it
                // draws behind existing children; later list entries end up furthest back.
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    currentBackground[i].transform.SetAsFirstSibling();

                    currentBackground[i].transform.localScale = Vector3.one;

                    RectTransform rect = currentBackground[i].GetComponent<RectTransform>();
                    // Keeps the anchored x but zeroes y and z.
                    Vector3 tempPos = new Vector3(rect.anchoredPosition.x, 0, 0);
                    rect.anchoredPosition3D = tempPos;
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

        public void EndIslandResetAnim()
        {
            endArea.SetTrigger("reset");
            endPier.SetTrigger("reset");
        }

        public void EndIslandEnterAnim()
        {
            endArea.SetTrigger("moveIn");
            endPier.SetTrigger("moveIn");
        }

        /// <summary>
        /// True once SetupBackground has received a non-null list.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }
            return true;
        }

        public void BGMoving(bool active)
        {
            if (active)
            {
                riverPlate1.moving = true;
                riverPlate2.moving = true;
                mountain1.moving = true;
            }
            else
            {
                riverPlate1.moving = false;
                riverPlate2.moving = false;
                mountain1.moving = false;
            }
        }
    }
}
