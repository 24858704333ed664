/*
 * Shows the score as text. When points are added, the text counts up to the new total over about
 * half a second; SetScore jumps straight to a value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreView : MonoBehaviour
{
    [SerializeField] Text scoreText;

    int currentScore;
    int targetScore;

    /// <summary>
    /// in seconds
    /// </summary>
    float animInterval;

    IEnumerator scoreAnim;

    bool isAnimating;

    public void Init()
    {
        animInterval = 0.05f;
        currentScore = targetScore = 0;
        isAnimating = false;
    }

    public void SetScore(int score)
    {
        targetScore = score;
        currentScore = score;
        scoreText.text = score.ToString();
    }

    /// <summary>
    /// Restarting the animation mid-run continues from the partly counted currentScore, so the new
    /// run covers only the remaining gap.
    /// </summary>
    public void AddScore(int score)
    {
        targetScore += score;

        if(score != 0)
        {
            if (isAnimating && scoreAnim != null)
            {
                StopCoroutine(scoreAnim);
            }
            scoreAnim = ScoreAnim();
            StartCoroutine(scoreAnim);
        }
    }

    IEnumerator ScoreAnim()
    {
        // 0.5 s / 0.05 s gives 10 steps. From 100 to 157, each step adds floor(5.7) = 5, and the
        // text is clamped between 0 and the target. The last step writes 157 exactly, while
        // currentScore stops at 150.
        float updateCount = Mathf.FloorToInt(0.5f / animInterval);
        int eachCountScore = Mathf.FloorToInt((targetScore - currentScore) / updateCount);
        isAnimating = true;
        for(int i = 0; i < updateCount; i++)
        {
            currentScore += eachCountScore;
            scoreText.text = (Mathf.Clamp(currentScore, 0, targetScore)).ToString();
            yield return new WaitForSeconds(animInterval);

            if(i == updateCount-1)
            {
                scoreText.text = targetScore.ToString();
            }
        }
        isAnimating = false;
    }
}
