/*
 * Declares serialisable card data (a type and a position index) and two UnityEvent types: one
 * carries a clicked CardView with a Vector3, the other only a Vector3.
 */
using UnityEngine;
using UnityEngine.Events;
using m006_memorycard;
using UnityEngine.EventSystems;

namespace m006_memorycard
{
    [System.Serializable]
    public class CardAttr
    {
        public int type;
        public int pos_index;

        public CardAttr()
        {

        }

        public CardAttr(int _cardType, int _pos)
        {
            type = _cardType;
            pos_index = _pos;
        }
    }

    [System.Serializable]
    public class OnCardClickedEvent : UnityEvent<CardView, Vector3>
    {
    }

    [System.Serializable]
    public class OnScreenClickedEvent : UnityEvent<Vector3>
    {
    }
}
