/*
 * Declares the serializable signal attribute record and the UnityEvent types through which
 * signals, leakages and screen input report to their listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using PelraVio;

namespace f008_colorshape
{
    #region Serializable類別與事件
        [System.Serializable]
        public class SignalAttr
        {
            public int objectId;
            public int colorId; //上面是顏色池indexId
            public int typeId;  //上面是圖形池indexId
            public int lineId;
            public SignalAttr( int _colorId, int _typeId, int _lineId)
            {
                objectId = -1;  //這個要等到materialPool的位置被找到才會改變
                colorId = _colorId;
                typeId = _typeId;
                lineId = _lineId;
            }
        }

        /// <summary>
        /// Each event is a serializable subclass because Unity cannot serialize generic UnityEvent
        /// types directly, and a subclass lets the event appear in the Inspector.
        /// </summary>
        [System.Serializable]
        public class OnExampleEvent : UnityEvent<bool, PointerEventData> { } 

        [System.Serializable]
        public class OnSignalCollisionEvent : UnityEvent<SignalView, Collider2D> { }

        [System.Serializable]
        public class OnDestroySignalEvent : UnityEvent<SignalView> { }

        [System.Serializable]
        public class OnDestroyLeakageEvent : UnityEvent<LeakageView> { }

        [System.Serializable]
        public class OnScreenClickedEvent : UnityEvent<PointerEventData> { }

        [System.Serializable]
        public class OnLeakageCollideredEvent : UnityEvent<SignalView, LeakageView> { }
    #endregion
}
