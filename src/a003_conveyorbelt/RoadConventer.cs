/*
 * Clickable belt segment. Each click swaps its two onward roads and moves the target rotation by
 * 90 degrees, alternating direction, while Update slerps toward that target. It also holds the
 * count label, end images and score animation that BoxsMovement updates when a box finishes here.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt {
    public class RoadConventer : MonoBehaviour, IPointerClickHandler {
        public EndPointAttr end_attr;
        public Transform inRoad;
        public Transform outRoad;
        public RoadConventer[] nextRoad;
        public bool ClockWise;
        public float roadSpeed;
        public Animator anim;
        public Image smoke;

        public GameObject count;
        public Text count_num;
        public int counting_number;

        public Quaternion tar_rotation;

        public string type;

        public Image[] end;

        public Color secondColor;
        public Color nouseColor;
        public bool counting_exit;

        public int endindex;

        public bool changedspeed;

        // Use this for initialization
        void Start() {
            anim = GetComponent<Animator>();
            // The target starts at the current rotation, so Update does not turn the road until a
            // click. roadSpeed is set to 1.5 here, replacing any value set beforehand.
            tar_rotation = transform.rotation;
            roadSpeed = 1.5f;
            if (anim != null) {
                anim.speed = roadSpeed;
            }
        }
        void ChangeSpeed() {
            if (anim != null) {
                anim.speed = roadSpeed;
            }
        }
        void Update() {
            // Each frame covers a fraction of Time.deltaTime*8 of the remaining angle, about 0.13
            // at 60 fps, so the turn eases out rather than ending exactly.
            transform.rotation
              = Quaternion.Slerp(
                  transform.rotation,
                  tar_rotation,
                  Time.deltaTime * 8f);
        }

        /// <summary>
        /// nextRoad needs at least two entries. Clockwise subtracts 90 degrees and the other way
        /// adds 90, so two clicks restore the orientation. Angles build on the target rather than
        /// the current rotation, so rapid clicks do not lose a turn.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            RoadConventer tmp = nextRoad[0];
            nextRoad[0] = nextRoad[1];
            nextRoad[1] = tmp;
            if (ClockWise == true) {
                tar_rotation = Quaternion.Euler(
                    new Vector3(
                        0f,
                        0f,
                        tar_rotation.eulerAngles.z - 90f));
                ClockWise = !ClockWise;
            } else {
                tar_rotation =
                  Quaternion.Euler(
                      new Vector3(
                          0f,
                          0f,
                          tar_rotation.eulerAngles.z + 90f));
                ClockWise = !ClockWise;
            }
        }

        /// <summary>
        /// Shows the counter and sets its starting value; counting_exit is left unchanged.
        /// </summary>
        public void countOn(int limit) {
            count.SetActive(true);
            counting_number = limit;
            count_num.text = (counting_number).ToString();
        }

        /// <summary>
        /// Hides the counter and grays both end images with nouseColor.
        /// </summary>
        public void countOff() {
            count.SetActive(false);
            end[0].color = nouseColor;
            end[1].color = nouseColor;
        }

        public void CorrectGen() {
        }

        public void WrongGen() {
        }

        /// <summary>
        /// Score needs a child Text and a "score" trigger.
        /// </summary>
        public void AddScoreAnimation(string score) {
            Score.GetComponentInChildren<Text>().text = score;
            Score.SetTrigger("score");
        }

        #region TUTORIAL
        public Animator Score;

        /// <summary>
        /// Same swap and turn as a click, without needing a pointer event.
        /// </summary>
        public void TutNextMove() {
            RoadConventer tmp = nextRoad[0];
            nextRoad[0] = nextRoad[1];
            nextRoad[1] = tmp;
            if (ClockWise == true) {
                tar_rotation = Quaternion.Euler(
                    new Vector3(
                        0f,
                        0f,
                        tar_rotation.eulerAngles.z - 90f));
                ClockWise = !ClockWise;
            } else {
                tar_rotation =
                  Quaternion.Euler(
                      new Vector3(
                          0f,
                          0f,
                          tar_rotation.eulerAngles.z + 90f));
                ClockWise = !ClockWise;
            }
        }

        /// <summary>
        /// Sets both the stored speed and the Animator speed directly.
        /// </summary>
        public void TutChangeSpeed(float _spd) {
            roadSpeed = _spd;
            if (anim != null) {
                anim.speed = roadSpeed;
            }
        }
        #endregion TUTORIAL
    }
}
