/*
 * Clickable switch road. Pointer down raises onSwitchClicked with the view and the event data.
 * Switch swaps the onward roads and animates a 90-degree turn, while TutSwitch makes the same
 * change instantly. MultiSwitchBlockage clears canSwitch for one second; this class sets canSwitch
 * but never checks it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt {
    public class SwitchView : RoadViewBase {
        public bool clockWise;
        public bool canSwitch;
        public Quaternion tarRotation;

        public OnSwitchClickedEvent onSwitchClicked;

        /// <summary>
        /// Calls the base Start first. It then allows switching and takes the current rotation as
        /// the target.
        /// </summary>
        private void Start() {
            base.Start();

            canSwitch = true;
            tarRotation = transform.rotation;
        }

        public IEnumerator MultiSwitchBlockage() {
            canSwitch = false;
            yield return new WaitForSeconds(1f);
            canSwitch = true;
        }

        /// <summary>
        /// The swap happens before any turning, so a box reading nextRoad[0] during the turn
        /// already gets the new route.
        /// </summary>
        public IEnumerator Switch() {
            //update target rotation
            RoadViewBase tmp = nextRoad[0];
            nextRoad[0] = nextRoad[1];
            nextRoad[1] = tmp;

            if (clockWise == true) {
                tarRotation = Quaternion.Euler(
                    new Vector3(
                        0f,
                        0f,
                        tarRotation.eulerAngles.z - 90f));
                clockWise = !clockWise;
            } else {
                tarRotation =
                  Quaternion.Euler(
                      new Vector3(
                          0f,
                          0f,
                          tarRotation.eulerAngles.z + 90f));
                clockWise = !clockWise;
            }

            // time grows by deltaTime*8 and also serves as the slerp fraction from the current
            // rotation. At 60 fps it passes 1 after about 8 frames, and the final assignment snaps
            // the rotation to the target.
            float time = 0f;
            while(time < 1f) {
                time += Time.deltaTime * 8f;
                transform.rotation
                    = Quaternion.Slerp(
                    transform.rotation,
                    tarRotation,
                    time);
                yield return null;
            }

            //ensure exact position, akin to destroy after lerp
            transform.rotation = tarRotation;
        }

        /// <summary>
        /// Applies the swap and the 90-degree turn at once, with no animation.
        /// </summary>
        public void TutSwitch() {
            RoadViewBase tmp = nextRoad[0];
            nextRoad[0] = nextRoad[1];
            nextRoad[1] = tmp;

            if (clockWise == true) {
                tarRotation = Quaternion.Euler(
                    new Vector3(
                        0f,
                        0f,
                        tarRotation.eulerAngles.z - 90f));
                clockWise = !clockWise;
            } else {
                tarRotation =
                  Quaternion.Euler(
                      new Vector3(
                          0f,
                          0f,
                          tarRotation.eulerAngles.z + 90f));
                clockWise = !clockWise;
            }
            transform.rotation = tarRotation;
        }

        /// <summary>
        /// This class never creates onSwitchClicked, so it must be assigned before the first press.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data) {
            onSwitchClicked.Invoke(this, data);
        }
        private void Update() {

        }
    }
}
