/*
 * Generic singleton base whose Awake stores the latest instance as the subclass type T.
 */
using UnityEngine;

public class GameObjectDataModelBase<T> : MonoBehaviour where T : GameObjectDataModelBase<T>
{
    public static T instance { get; set; }

    void Awake()
    {
        instance = (T)this;
    }
}
