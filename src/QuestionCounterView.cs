/*
 * Shows question progress as "current/total" next to an icon. Every setter rewrites the whole
 * text, so current 3 with total 10 displays 3/10. Init resets the current count to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionCounterView : MonoBehaviour
{
    [SerializeField] Text questionProgressText;
    [SerializeField] Image questionIcon;

    int currentQuestion;
    int totalQuestion;

    public void Init(int _total)
    {
        currentQuestion = 0;
        totalQuestion = _total;
        UpdateText();
    }

    public void UpdateCurrentQuestion(int _current)
    {
        currentQuestion = _current;
        UpdateText();
    }

    public void UpdateTotalQuestion(int _total)
    {
        totalQuestion = _total;
        UpdateText();
    }

    void UpdateText()
    {
        questionProgressText.text = currentQuestion.ToString() + "/" + totalQuestion.ToString();
    }

    public void SetQuestionProgressIcon(Sprite icon)
    {
        questionIcon.sprite = icon;
    }
}
