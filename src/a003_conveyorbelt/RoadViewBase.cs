/*
 * Base for road pieces. It holds the entry and exit waypoints, the onward roads (index 0 is the
 * one boxes follow), a speed and an optional Animator. ChangeSpeed stores the speed and applies it
 * to the Animator when one is present.
 */
using UnityEngine;

namespace a003_conveyorbelt {
    public class RoadViewBase : GameViewBase{
        public Transform inRoad;
        public Transform outRoad;
        public RoadViewBase[] nextRoad;

        //relay speed storage here for other roads to fetch
        public float roadSpeed;

        public Animator anim;

        public void ChangeSpeed(float _speed) {
            roadSpeed = _speed;
            if (anim != null) {
                anim.speed = _speed;
            }
        }
    }
}
