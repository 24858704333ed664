/*
 * Endpoint view that shows a box type's top and bottom colors and, when a box count limit is set,
 * a countdown label. When the count runs out, the endpoint becomes inactive and both images turn
 * noUseColor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class EndPointView : RoadViewBase {
        //for tracking current countingnumber and limitexit
        public bool limitExit;
        public bool isActive;
        public GameObject count;
        public Text countNum;
        public int countingNumber;
        public Color noUseColor;

        public Color topColor;
        public Color bottomColor;
        public Image[] end;
        public EndPointAttr attr;

        private void Start() {

        }

        /// <summary>
        /// end[1] holds the top image and end[0] the bottom one. boxCount is nullable, so a null
        /// count compares as not greater than 0 and the counter stays hidden.
        /// </summary>
        public void Init(EndPointAttr _attr, Sprite top, Sprite bottom, Color _noUseColor) {
            isActive = true;

            attr = _attr;

            end[1].sprite = top;
            end[0].sprite = bottom;

            topColor = attr.boxAttr.topColor;
            bottomColor = attr.boxAttr.bottomColor;
            noUseColor = _noUseColor;

            end[1].color = topColor;
            end[0].color = bottomColor;

            limitExit = false;
            if(_attr.boxCount > 0) {
                CountOn(attr.boxCount.Value);
            } else {
                count.SetActive(false);
            }
        }

        public void CountOn(int limit) {
            limitExit = true;
            count.SetActive(true);
            countingNumber = limit;
            countNum.text = (countingNumber).ToString();
        }

        /// <summary>
        /// The label is shown even when limitExit is false. CountOff runs only when the value lands
        /// exactly on zero.
        /// </summary>
        public void CountChange() {
            count.SetActive(true);
            countingNumber--;
            countNum.text = (countingNumber).ToString();
            if (countingNumber == 0) {
                CountOff();
            }
        }
        /// <summary>
        /// Marks the endpoint inactive and grays out both images.
        /// </summary>
        public void CountOff() {
            isActive = false;
            count.SetActive(false);
            end[0].color = noUseColor;
            end[1].color = noUseColor;
        }

        private void Update() {

        }
    }
}
