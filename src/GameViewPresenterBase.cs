using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for screen presenters; Init is the hook a screen overrides to set itself up.
/// </summary>
public class GameViewPresenterBase : MonoBehaviour {
    
    public GameViewPresenterBase()
    {
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
		
	}
    
    /// <summary>
    /// 初始化界面
    /// </summary>
    public virtual void Init()
    {

    }
}
