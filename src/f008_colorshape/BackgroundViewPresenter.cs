/*
 * Drives the game scene's background. Init caches the Animator on gameSceneTransform and hides
 * both particle objects, and SetupBackground moves two supplied background objects under their
 * holders. The Play*Anim methods fire named triggers on that Animator, so Init must run before any
 * of them: anim is only assigned there and stays null if no Animator is found.
 * GetCurrentBackground reports whether a background list has been stored, and ParticlesActive
 * chooses which particle object is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace f008_colorshape
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private Transform gameSceneTransform;
        [SerializeField]
        private Transform background0Parent;
        [SerializeField]
        private Transform background1Parent;
        [SerializeField]
        private GameObject particle1;
        [SerializeField]
        private GameObject particle2;
        
        private GameObject backgroundPrefab;
        private List<GameObject> currentBackground;

        public AudioClip bgm;

        private Animator anim;

        public void Init()
        {   
            if(gameSceneTransform.GetComponent<Animator>() != null){
                anim = gameSceneTransform.GetComponent<Animator>();
            }else{
                Debug.LogError("Animator not found!");
            }
           // Starts with both particle objects hidden, the same as case 0 of ParticlesActive.
           ParticlesActive(0);
        }

        /// <summary>
        /// A null argument leaves currentBackground as it was, so GetCurrentBackground's answer
        /// does not change.
        /// </summary>
        public void SetupBackground( List<GameObject> background = null )
        {
            if(background != null)
            {
                currentBackground = background;
                // Each pass places elements 0 and 1, so a non-empty list must hold at least two
                // entries, and any further passes repeat the same placement.
                for(int i=0; i < currentBackground.Count;i++)
                {
                    currentBackground[0].transform.SetParent(background0Parent);
                    // Putting the background first among its siblings draws it behind the holder's
                    // other UI children, since UI draws in hierarchy order.
                    currentBackground[0].transform.SetAsFirstSibling();
                    currentBackground[0].transform.localScale = Vector3.one;
                    RectTransform _rect = currentBackground[0].GetComponent<RectTransform>();
                    // Keeps the anchored y but zeroes x and z, so for example (120, -40, 5)
                    // becomes (0, -40, 0), which centres it horizontally on its anchor.
                    Vector3 temp = new Vector3(0 ,_rect.anchoredPosition.y ,0 );
                    _rect.anchoredPosition3D = temp;

                    currentBackground[1].transform.SetParent(background1Parent);
                    currentBackground[1].transform.SetAsFirstSibling();
                    currentBackground[1].transform.localScale = Vector3.one;
                    RectTransform _rect2 = currentBackground[1].GetComponent<RectTransform>();
                    Vector3 temp2 = new Vector3(0 ,_rect2.anchoredPosition.y ,0 );
                    _rect2.anchoredPosition3D = temp2;
                }
            }
        }

        public void PlayStartAnim(){
            anim.SetTrigger("start");
        }
        public void PlayTutStartAnim(){
            anim.SetTrigger("tutstart");
        }
        public void PlayStart2Anim(){
            anim.SetTrigger("start2");
        }
        public void PlayPauseAnim(){
            anim.SetTrigger("pause");
        }
        public void PlayResumeAnim(){
            anim.SetTrigger("resume");
        }
        public void PlayRestartAnim(){
            anim.SetTrigger("restart");
        }
        public void PlayEndWinAnim(){
            anim.SetTrigger("endwin");
        }
        public void PlayEndLoseAnim(){
            anim.SetTrigger("endlose");
        }
        public bool GetCurrentBackground(){
            if( currentBackground == null){
                return false;
            }
            return true;
        }
        /// <summary>
        /// 0 hides both, 1 shows only particle1 and 2 shows only particle2. Any other value logs an
        /// error and hides both, so 3 behaves like 0.
        /// </summary>
        public void ParticlesActive(int particleNum){
            if(particleNum == 0){
                particle1.SetActive(false);
                particle2.SetActive(false);
            }else if( particleNum == 1){
                particle1.SetActive(true);
                particle2.SetActive(false);
            }else if( particleNum == 2){
                particle1.SetActive(false);
                particle2.SetActive(true);
            }else{
                 Debug.LogError("wrong input , disable both particles");
                particle1.SetActive(false);
                particle2.SetActive(false);
            }
        }
    }
}
