/*
 * Serializable UnityEvent passing a GridView and a Vector3, so listeners can be assigned in the
 * inspector.
 */
using System;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace m010_hiking
{
    [Serializable]
    public class OnGridClickedEvent : UnityEvent<GridView, Vector3> { }
}
