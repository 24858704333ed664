/*
 * Serializable holder pairing an end point index with the BoxAttr it takes and an optional box
 * count, which stays null when the constructor omits it.
 */
using UnityEngine;

namespace a003_conveyorbelt
{
    [System.Serializable]
    public class EndPointAttr
    {
        public int endPointIndex { get; set; }
        public BoxAttr boxAttr { get; set; }
        public int? boxCount { get; set; }

        public EndPointAttr(int _endPointIndex, BoxAttr _boxAttr, int? _boxCount = null)
        {
            endPointIndex = _endPointIndex;
            boxAttr = _boxAttr;
            boxCount = _boxCount;
        }
    }
}
