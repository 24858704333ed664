/*
 * Holds a prefab reference for a blocking overlay and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlockingView : BaseView
{
    public GameObject blockingPrefab;
}
