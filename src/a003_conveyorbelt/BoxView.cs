/*
 * Moves one box along a chain of roads by walking a waypoint list that grows two points at a time:
 * the inRoad and then the outRoad of each road. Init seeds the list from the starting road. On
 * each arrival, Update either appends the next road's points, steps on to the out point, or stops
 * and raises onBoxReachEnd. onBoxDestroy is raised only from an animation callback after
 * DestroyAnim starts the destroy animation, so a listener does the actual removal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class BoxView : GameViewBase {
        public float speed = 1.0f;
        /// <summary>
        /// Distance in world units under which the current waypoint counts as reached. MoveTowards
        /// never overshoots, so the final step of an approach lands inside it.
        /// </summary>
        private float reachDist = 0.0015f;
        public BoxAttr attr;
        Animator anim;
        public List<Transform> path;
        public RoadViewBase current;
        public RoadViewBase next;

        public OnBoxReachEndEvent onBoxReachEnd;
        public OnBoxDestroyEvent onBoxDestroy;

        /// <summary>
        /// Index into path of the waypoint being approached. Points are always added in pairs, so
        /// even indices are inRoad points and odd indices are outRoad points.
        /// </summary>
        public int currentPoint;
        public int boxId;
        public bool reachEnd;

        public Color _color1, _color2;
        public Image bot, top;

        private void Start() {

        }

        /// <summary>
        /// Init replaces both event objects, so listeners must be attached after it returns.
        /// currentRoad needs at least one entry in nextRoad or the read of nextRoad[0] throws. path
        /// is appended to, not cleared.
        /// </summary>
        public void Init(int _id, BoxAttr _attr, RoadViewBase currentRoad) {
            boxId = _id;
            anim = GetComponent<Animator>();
            onBoxDestroy = new OnBoxDestroyEvent();
            onBoxReachEnd = new OnBoxReachEndEvent();
            reachEnd = false;

            attr = _attr;
            _color1 = attr.bottomColor;
            _color2 = attr.topColor;

            bot.color = attr.bottomColor;
            top.color = attr.topColor;

            current = currentRoad;
            next = currentRoad.nextRoad[0];
            path.Add(currentRoad.inRoad);
            path.Add(currentRoad.outRoad);
            currentPoint = 0;
        }

        /// <summary>
        /// The box is not removed here. The "destroy" animation must later call
        /// DestroyGameObjectTrigger, which raises onBoxDestroy.
        /// </summary>
        public void DestroyAnim() {
            anim.SetTrigger("destroy");
        }

        public void SpeedControl(float _speed) {
            speed = _speed;
        }

        //called by animatest in droptoraise animation
        public void DestroyGameObjectTrigger() {
            Debug.Log("DestroyGameObjectTrigger");
            onBoxDestroy.Invoke(this);
        }

        /// <summary>
        /// Drops every listener when the box dies, so the events no longer reference their
        /// subscribers.
        /// </summary>
        private void OnDestroy() {
            if (onBoxDestroy != null) {
                onBoxDestroy.RemoveAllListeners();
            }

            if (onBoxReachEnd != null) {
                onBoxReachEnd.RemoveAllListeners();
            }
        }

        private void Update() {
            if (!reachEnd) {
                //moving box
                transform.position = Vector3.MoveTowards(transform.position, path[currentPoint].position, Time.deltaTime * speed);

                // Distance is taken after this frame's move, so a box that reaches the point this
                // frame also handles the arrival this frame.
                float dist = Vector3.Distance(path[currentPoint].position, transform.position);
                if (dist < reachDist) {
                    // This branch runs when the reached point is the last one in path (an outRoad)
                    // and the road has a successor. For example, path [in0,out0] at currentPoint 1
                    // becomes [in0,out0,in1,out1] and currentPoint becomes 2.
                    if (path.Count <= currentPoint + 1 && current.nextRoad.Length > 0) {
                        //this runs when next point in path is inRoad but is not exists yet
                        next = current.nextRoad[0];
                        path.Add(next.inRoad);
                        path.Add(next.outRoad);

                        if (current.nextRoad.Length > 0) {
                            Debug.Log(path[currentPoint].transform.parent.name + "   " + next.transform.name);
                            Debug.Log(path[currentPoint].transform.parent.localEulerAngles.z + " " + next.transform.localEulerAngles.z);
                            // Torque is applied only when the two roads' z angles differ by more
                            // than 45 degrees; for example, 0 against 90 qualifies. The dot of
                            // their up vectors picks the spin: a negative dot gives a random 0 to
                            // 30 torque, a dot between 0 and 1 gives 0 to -30, and exactly 0 or 1
                            // gives none.
                            if (Mathf.Abs(path[currentPoint].transform.parent.localEulerAngles.z - next.transform.localEulerAngles.z) > 45f) {
                                float dot = Vector3.Dot(path[currentPoint].transform.parent.up, next.transform.up);
                                Debug.Log(dot);
                                if (dot < 0) {
                                    GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(0f, 30f));
                                } else if (dot > 0 && dot < 1) {
                                    GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(0f, -30f));
                                }
                            }
                            // The successor becomes the current road. next moves to its first
                            // onward road only if it has one; otherwise next is left as it was.
                            current = next;
                            if (current.nextRoad.Length > 0) {
                                next = current.nextRoad[0];
                            }
                        }
                        // Steps onto the inRoad point appended above.
                        currentPoint++;
                    } else if (path.Count <= currentPoint + 1 && current.nextRoad.Length == 0) {
                        //reach end
                        current = next;
                        // Setting reachEnd stops all further movement in Update. The event carries
                        // the box so the listener can act on it.
                        reachEnd = true;
                        onBoxReachEnd.Invoke(this);
                    } else {
                        //this runs when next point in path is outRoad
                        currentPoint++;
                    }
                }
            }
        }
    }
}
