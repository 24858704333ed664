/*
 * Ordinary belt segment. InitAnim enables its Animator and sets both roadSpeed and the animation
 * speed to the given value.
 */
using UnityEngine;

namespace a003_conveyorbelt {
    public class NormalRoadView : RoadViewBase {
        public void InitAnim(float _speed) {
            anim = GetComponent<Animator>();
            anim.enabled = true;
            roadSpeed = _speed;
            anim.speed = roadSpeed;
        }
    }
}
