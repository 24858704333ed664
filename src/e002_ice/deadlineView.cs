/*
 * Raises onDeadlineTriggered whenever any 2D collider enters this object's trigger, with no
 * filtering. Awake creates the event, so BackgroundViewPresenter.Init must subscribe after Awake,
 * or its listener is lost with the replaced object.
 */
using UnityEngine;

namespace e002_ice
{
    public class deadlineView : GameViewBase
    {
        private BoxCollider2D trigger;
        public OnDeadlineTouchedEvent onDeadlineTriggered;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (onDeadlineTriggered != null)
            {
                onDeadlineTriggered.Invoke();
            }
        }

        void Awake()
        {
            base.Start();

            trigger = GetComponent<BoxCollider2D>();
            onDeadlineTriggered = new OnDeadlineTouchedEvent();
        }

        void Update()
        {
        
        }

        void OnDestroy()
        {
            if (onDeadlineTriggered != null)
            {
                onDeadlineTriggered.RemoveAllListeners();
            }
        }
    }
}
