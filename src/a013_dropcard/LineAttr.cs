/*
 * Per-line settings handed to cards: speed sets a card's animator speed and direction its trigger.
 */
using UnityEngine;

namespace a013_dropcard
{
    [System.Serializable]
    public class LineAttr
    {
        public int lineID;
        public float speed;
        public float minInterval;
        public float maxInterval;
		public LineDirection direction;
		
    }
}
