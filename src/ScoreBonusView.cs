/*
 * Pops up floating "+n" bonus labels and reuses finished ones from a pool. AddScoreBonus takes a
 * pooled label or instantiates one under this transform, places it at a random x, sets the text
 * and re-subscribes to its end-of-animation event. When that event fires, the callback hides the
 * label and returns it to the pool. Init must run first to create the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreBonusView : MonoBehaviour
{
    List<ScoreBonusViewPrefab> scoreBonusPool;
    [SerializeField] ScoreBonusViewPrefab scoreBonusTextPrefab;

    public void Init()
    {
        scoreBonusPool = new List<ScoreBonusViewPrefab>();
    }

    public void AddScoreBonus(int bonusScore)
    {
        // A zero bonus shows no label.
        if(bonusScore != 0)
        {
            if(scoreBonusPool.Count == 0)
            {
                ScoreBonusViewPrefab scoreBonusPrefab = Instantiate(scoreBonusTextPrefab, this.transform);
                Text scoreText = scoreBonusPrefab.GetComponent<Text>();

                RectTransform rt = scoreText.GetComponent<RectTransform>();
                Vector2 defaultPos = rt.anchoredPosition;
                float randomX = Random.Range(0f, 50f);
                rt.anchoredPosition = new Vector2(randomX, 0);

                scoreText.text = "+" + bonusScore.ToString();
                // Init replaces the label's event object, so the callback must be added after it.
                scoreBonusPrefab.Init();
                scoreBonusPrefab.onAfterAnim.RemoveAllListeners();
                scoreBonusPrefab.onAfterAnim.AddListener(OnAfterAnimCallback);

                scoreText.gameObject.SetActive(true);
            }
            else
            {
                // Reuses the first label in the pool, the one returned earliest; both branches
                // then configure the label identically.
                ScoreBonusViewPrefab scoreBonusPrefab = scoreBonusPool[0];
                scoreBonusPool.RemoveAt(0);
                Text scoreText = scoreBonusPrefab.GetComponent<Text>();


                RectTransform rt = scoreText.GetComponent<RectTransform>();
                Vector2 defaultPos = rt.anchoredPosition;
                float randomX = Random.Range(0f, 50f);
                rt.anchoredPosition = new Vector2(randomX, 0);

                

                scoreText.text = "+" + bonusScore.ToString();
                scoreBonusPrefab.Init();
                scoreBonusPrefab.onAfterAnim.RemoveAllListeners();
                scoreBonusPrefab.onAfterAnim.AddListener(OnAfterAnimCallback);

                scoreText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs when a label's animation ends; hiding the label before pooling keeps it off screen
    /// until it is reused.
    /// </summary>
    void OnAfterAnimCallback(ScoreBonusViewPrefab thePrefab)
    {
        Debug.Log("CallBack: on after anim");
        thePrefab.gameObject.SetActive(false);
        scoreBonusPool.Add(thePrefab);
    }
}
