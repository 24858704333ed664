/*
 * Holds plain card data and the typed events: CardAttr stores a card's IDs, answer flag and moving
 * speed. The concrete UnityEvent subclasses give the generic events serializable types;
 * OnCardCheckAnswerEvent passes card, user-input flag and pointer data.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.Events;

namespace a013_dropcard
{
    [System.Serializable]
    public class CardAttr
    {
        public int cardID;
        public int colorID;
        public int patternID;
        public int belongingLineID;
        public bool isAnswer;
        public float movingSpeed;
    }
    [System.Serializable]
    public class OnCardPointerDownEvent: UnityEvent <PointerEventData>
    {
    }
    [System.Serializable]
    public class OnCardCheckAnswerEvent : UnityEvent<CardView , bool , PointerEventData>
    {        
    }
    [System.Serializable]
    public class OnCardExitEvent : UnityEvent<CardView>
    {        
    }
}
