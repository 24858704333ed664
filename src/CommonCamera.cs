using UnityEngine;

public class CommonCamera : MonoBehaviour
{
    public static CommonCamera instance;
    private Camera _camera;
    public Camera camera
    {
        get { return _camera; }
    }
    /// <summary>
    /// Keeps the first instance across scenes and destroys any later duplicate.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // DontDestroyOnLoad below still runs on the object that is about to be destroyed.
            Destroy(gameObject);
        }

        //Optional – used if you want to transition to a new scene but continue using the same manager object.
        //可選 - 如果要轉換到一個新的場景，但仍需要使用同樣的管理器，用此法保留。
        DontDestroyOnLoad(gameObject);
        _camera = gameObject.GetComponent<Camera>();
    }
}
