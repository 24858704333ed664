/*
 * Declares SushiAttr, a serializable pair of a type id and a number id. It also declares
 * UnityEvent subclasses raised when a sushi is clicked, when it reaches the end or the dish, and
 * when the screen is clicked.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace m014_sushimi
{
    #region subClass
    [System.Serializable]
    public class SushiAttr
    {
        public int numberId;
        public int typeId;

        /// <summary>
        /// Takes the type first and the id second, the reverse of the field order.
        /// </summary>
        public SushiAttr(int _type, int _id)
        {
            numberId = _id;
            typeId = _type;
        }
    }

    [System.Serializable]
    public class OnSushiClickedEvent : UnityEvent<SushiView, int, Vector3> { };

    [System.Serializable]
    public class OnSushiReachTheEndEvent : UnityEvent<SushiView, int> { };

    [System.Serializable]
    public class OnSushiReachTheDishEvent : UnityEvent { };

    [System.Serializable]
    public class OnScreenClickedEvent : UnityEvent { };
    #endregion subClass
}
