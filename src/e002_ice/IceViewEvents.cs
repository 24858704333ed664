/*
 * Declares the UnityEvent types used for ice clicks, reset clicks, deadline touches and ice
 * collisions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace e002_ice
{
    [System.Serializable] public class OnIceClickedEvent : UnityEvent<IceView, Vector3> { }
    public class OnResetClickedEvent : UnityEvent<Vector3> { }
    public class OnDeadlineTouchedEvent : UnityEvent { }
    public class OnIceCollidedEvent : UnityEvent { }
}
