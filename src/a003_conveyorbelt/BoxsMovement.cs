/*
 * Drives a box in FixedUpdate along RoadConventer segments using its own waypoint list. On each
 * new road the box takes that road's roadSpeed. At a road with no successor it plays the destroy
 * animation, updates that road's counter and destroys itself half a second later. Start seeds the
 * path from next, so next must be assigned before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {

    public class BoxsMovement : MonoBehaviour {

        public List<Transform> path;
        public int currntPoint;
        public float speed = 1.0f;
        /// <summary>
        /// Arrival threshold in world units, compared against the distance measured before each
        /// move.
        /// </summary>
        public float reachDist = 0.03f;
        private bool isEnd;
        public RoadConventer next;

        public string boxType;
        public int boxindex;

        public Color _color1;
        public Color _color2;
        public Image bot;
        public Image top;
        public bool isExpress;
        public bool is_correct;

        public int base_score;
        public int combo_base_bonus;
        private int combo_plus_bonus;
        private int score;

        private bool tut_stop;

        void Start() {
            isEnd = false;

            path.Add(next.inRoad);
            path.Add(next.outRoad);
        }

        public void Init() {
            _color1 = bot.color;
            _color2 = top.color;
        }

        void FixedUpdate() {
            if (isEnd) {
                return;
            }

            // Distance is taken before the move, so arrival is handled on the step after the box
            // has come within reachDist.
            float dist = Vector3.Distance(path[currntPoint].position, transform.position);

            transform.position = Vector3.MoveTowards(transform.position, path[currntPoint].position, Time.deltaTime * speed);

            if (dist <= reachDist) {
                // Only outRoad points trigger a road change; reaching an inRoad point just
                // advances the index.
                if (path[currntPoint] == next.outRoad) {
                    if (next.nextRoad.Length != 0) {
                        // This compares the z components of the two local rotation quaternions,
                        // not Euler angles. When they are equal, no torque is added.
                        if (path[currntPoint].transform.parent.localRotation.z < next.nextRoad[0].transform.localRotation.z) {
                            GetComponent<Rigidbody2D>().AddTorque(Random.Range(0f, 30f));
                        } else if (path[currntPoint].transform.parent.localRotation.z > next.nextRoad[0].transform.localRotation.z) {
                            GetComponent<Rigidbody2D>().AddTorque(Random.Range(0f, -30f));
                        }
                        next = next.nextRoad[0];
                        path.Add(next.inRoad);
                        path.Add(next.outRoad);
                        // The box adopts the new road's speed as soon as it enters it.
                        speed = next.roadSpeed;
                    } else {
                        isEnd = true;
                        CorrectAnswer();
                    }
                }
                // The index advances in every arrival case, including the end; isEnd then stops
                // any further use of it.
                currntPoint++;
            }
        }

        /// <summary>
        /// counting_number is decremented even when counting_exit is false, but the label and
        /// countOff react only when counting. The 0.5 second delay on Destroy leaves time for the
        /// destroy animation.
        /// </summary>
        void CorrectAnswer() {
            score = base_score;
            Animator tmp_anim = GetComponent<Animator>();
            tmp_anim.SetTrigger("destroy");
            next.CorrectGen();
            next.counting_number--;
            if (next.counting_exit) {
                next.count_num.text = (next.counting_number).ToString();
                if (next.counting_number <= 0) {
                    next.countOff();
                }
            }
            Destroy(gameObject, 0.5f);
        }

        IEnumerator DelayContinue() {
            yield return new WaitForSeconds(2f);
        }
    }
}
