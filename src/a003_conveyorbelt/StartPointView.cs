/*
 * Starting road piece. Start fetches its Animator and sets roadSpeed to 1.
 */
using UnityEngine;

namespace a003_conveyorbelt {
    public class StartPointView : RoadViewBase {
        void Start() {
            anim = GetComponent<Animator>();
            roadSpeed = 1f;
        }

        void Update() {

        }
    }
}
