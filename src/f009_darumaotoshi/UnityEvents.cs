/*
 * Declares concrete serializable UnityEvent subclasses so these events can be serialized and shown
 * in the Inspector. The detector events carry the pointer data, plus a bool on touch-up or a
 * Vector3 on drag. The platform and view events carry a BoardView, a PictureView, an int or
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace f009_darumaotoshi
{
    #region Inputs Events Class
    [Serializable]
    public class OnDetectorTouchDownEvent : UnityEvent<PointerEventData> { }

    [Serializable]
    public class OnDetectorTouchUpEvent : UnityEvent<PointerEventData, bool> { }

    [Serializable]
    public class OnDetectorDragEvent : UnityEvent<PointerEventData, Vector3> { }

    [Serializable]
    public class OnPlatformTouchBoardEvent : UnityEvent<BoardView> { }

    [Serializable]
    public class OnPlatformTouchDarumaEvent : UnityEvent { }
    #endregion

    #region View Events Class

    [Serializable]
    public class OnBoardInactiveEvent : UnityEvent<BoardView> { }

    [Serializable]
    public class OnChangePicQuestionEvent : UnityEvent<PictureView> { }

    [Serializable]
    public class OnAfterDarumaFinishEvent : UnityEvent { }

    [Serializable]
    public class OnAfterBombFinishEvent : UnityEvent { }

    /// <summary>
    /// The board-destroy event passes a single int to its listeners.
    /// </summary>
    [Serializable]
    public class OnAfterBoardDestroyEvent : UnityEvent<int> { }
    #endregion
}
