/*
 * A bonus label that announces the end of its animation by passing itself through onAfterAnim.
 * Init replaces the event, which drops any earlier subscribers.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScoreBonusViewPrefab : MonoBehaviour
{
    public GameCommonUI.OnScoreBonusAnimEndEvent onAfterAnim;

    public void Init()
    {
        Debug.Log("Init the prefab");
        onAfterAnim = new GameCommonUI.OnScoreBonusAnimEndEvent();
    }

    void OnAfterAnim()
    {
        Debug.Log("Prefab: on after anim");
        if (onAfterAnim != null)
        {
            onAfterAnim.Invoke(this);
        }
    }
}
