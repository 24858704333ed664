/*
 * Raises onBubbleTouchedDeadline whenever any 2D collider enters this object's trigger, without
 * checking what entered; the event is created in Awake so listeners can subscribe before the first
 * contact.
 */
using UnityEngine;
using UnityEngine.Events;

namespace l002_antonym
{
    public class DeathBoundaryView : GameViewBase
    {
        public OnBubbleTouchedDeadlineEvent onBubbleTouchedDeadline;
        private BoxCollider2D box;
        private Vector3 startPos;
        private float speed = 15.0f;
        private void Awake()
        {
            onBubbleTouchedDeadline = new OnBubbleTouchedDeadlineEvent();
        }

        void OnTriggerEnter2D(Collider2D coll) 
        {
          onBubbleTouchedDeadline.Invoke();
        }
        void OnDestroy()
        {
            onBubbleTouchedDeadline.RemoveAllListeners();
        }

        void Update()
        {
        }

    }

}
