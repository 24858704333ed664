/*
 * Generic singleton base for record models; Awake stores the latest instance as T.
 */
using UnityEngine;

public class GameRecordModelBase<T> : MonoBehaviour where T : GameRecordModelBase<T>
{
    public static T instance { get; set; }

    void Awake()
    {
        instance = (T)this;
    }
}
