/*
 * Shows one questionnaire question with a row of single-choice answer options, built from either
 * the emoji or the text prefab set. Each option reports its clicks back here, and the group passes
 * the owner's Init callback its own index. Init must run before Enable, Disable or PlayAnimation,
 * because they walk the option array it creates.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestionGroup : MonoBehaviour
{
    public GameObject[] emojiPrefab;
    public GameObject[] textPrefab;
    public Transform questionParent;
    public Animator animator;
    public CanvasGroup canvasGroup;
    public Text txtQuestion;

    public LocalQuestionInfo localQuestionInfo;
    private QuestionnaireOption[] questionOption;
    private Action<QuestionGroup, int> onClickAns;

    public void Init(LocalQuestionInfo localQuestionInfo, Action<QuestionGroup, int> onClickAns)
    {
        this.localQuestionInfo = localQuestionInfo;
        this.onClickAns = onClickAns;
        this.txtQuestion.text = localQuestionInfo.question;

        // Type 0 uses the emoji set, where option i takes emoji color i, so
        // PublicColor.QuestionAnsEmoji needs at least as many entries as emojiPrefab; any other
        // type uses the text set with one shared color.
        if (localQuestionInfo.type == 0)
        {
            //emoji
            this.questionOption = new QuestionnaireOption[emojiPrefab.Length];
            for (int i = 0; i < emojiPrefab.Length; i++)
            {
                GameObject item = GameObject.Instantiate(emojiPrefab[i]);
                item.transform.SetParent(this.questionParent, false);
                this.questionOption[i] = item.GetComponent<QuestionnaireOption>();
                this.questionOption[i].Init(PublicColor.White, PublicColor.QuestionAnsEmoji[i], PublicColor.QuestionAnsBackOn,
                    PublicColor.QuestionAnsBackOff, OnClickAns);
            }
        }
        else
        {
            //text
            this.questionOption = new QuestionnaireOption[textPrefab.Length];
            for (int i = 0; i < textPrefab.Length; i++)
            {
                GameObject item = GameObject.Instantiate(textPrefab[i]);
                item.transform.SetParent(this.questionParent, false);
                this.questionOption[i] = item.GetComponent<QuestionnaireOption>();
                this.questionOption[i].Init(PublicColor.White, PublicColor.QuestionAnsText, PublicColor.QuestionAnsBackOn,
                    PublicColor.QuestionAnsBackOff, OnClickAns);
            }
        }

        // Every option starts unselected, so nothing is highlighted until the first click.
        for (int i = 0; i < questionOption.Length; i++)
        {
            this.questionOption[i].Off();
        }
    }

    /// <summary>
    /// The clicked option is turned on and all others off, then the owner gets its position in the
    /// array, or -1 if the sender is not one of this group's options.
    /// </summary>
    private void OnClickAns(QuestionnaireOption questionnaireOption)
    {
        int selectIndex = -1;

        for (int i = 0; i < questionOption.Length; i++)
        {
            if (questionOption[i] == questionnaireOption)
            {
                questionOption[i].On();
                selectIndex = i;
            }
            else
            {
                questionOption[i].Off();
            }
        }

        if (onClickAns != null)
        {
            onClickAns(this, selectIndex);
        }
    }

    public void Enable()
    {
        this.canvasGroup.alpha = 1f;
        for (int i = 0; i < questionOption.Length; i++)
        {
            questionOption[i].Enable();
        }
    }

    /// <summary>
    /// The quarter alpha dims the whole question while its option buttons stop taking clicks.
    /// </summary>
    public void Disable()
    {
        this.canvasGroup.alpha = 0.25f;

        for (int i = 0; i < questionOption.Length; i++)
        {
            questionOption[i].Disable();
        }
    }

    public void PlayAnimation()
    {
        StartCoroutine(_PlayAnimation());
    }

    /// <summary>
    /// Triggers the options in order, one WaitConst.Wait0167 apart, so they appear in a staggered
    /// sequence.
    /// </summary>
    IEnumerator _PlayAnimation()
    {
        for (int i = 0; i < questionOption.Length; i++)
        {
            this.questionOption[i].PlayAnimation();
            yield return WaitConst.Wait0167;
        }
    }
}
