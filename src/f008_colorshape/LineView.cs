/*
 * Drives one lane's visuals: SetMode shows at most one of two child objects and records the lane's
 * DiffCondition. StartAnim fires the Animator's start trigger, and ObjectEnable toggles the whole
 * lane.
 */
using DG.Tweening;
using UnityEngine;

namespace f008_colorshape
{
    public class LineView : GameViewBase
    {
        public GameObject mode1;
        public GameObject mode2;
        public DiffCondition condition;

        private Animator anim;

        public void SetMode(int mode, DiffCondition _condition)
        {
            anim = GetComponent<Animator>();
            // Mode 0 shows mode1 and mode 1 shows mode2. Any other value, such as the 2 that
            // TutorialActiveLine passes, hides both while still storing the condition.
            if (mode == 0) {
                mode1.SetActive(true);
                mode2.SetActive(false);
            } else if (mode == 1) {
                mode1.SetActive(false);
                mode2.SetActive(true);
            } else {
                mode1.SetActive(false);
                mode2.SetActive(false);
            }

            condition = _condition;
        }

        public void StartAnim() {
            anim = GetComponent<Animator>();
            anim.SetTrigger("start");
        }

        public void ObjectEnable(bool active)
        {
            this.gameObject.SetActive(active);
        }


    }
}
