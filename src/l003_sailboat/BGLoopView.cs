/*
 * Scrolls the object left at speed units per second while moving is true. Once x drops below dest,
 * it shifts the object right by regenPoint minus dest, so the strip wraps around.
 */
using UnityEngine;

namespace l003_sailboat
{
    public class BGLoopView : GameViewBase
    {
        public bool moving;
        public float speed;
        public float dest;
        public float regenPoint;

        void Start()
        {
        }

        public void InitDetails(float _speed, float _dest, float _regenPoint)
        {
            // Scaled by 60, so an argument of 2 moves the object 120 units per second.
            speed = _speed * 60;
            dest = _dest;
            regenPoint = _regenPoint;
        }

        void Update()
        {
            if (moving)
            {
                float newPos = transform.localPosition.x - speed * Time.deltaTime;

                if (newPos < dest)
                {
                    newPos -= (dest - regenPoint);
                }

                transform.localPosition = new Vector3(newPos, transform.localPosition.y, transform.localPosition.z);
            }
        }
    }
}
