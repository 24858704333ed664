/*
 * One answer option: a button whose content and back graphics swap between the on and off color
 * pairs given to Init, with clicks passed to the callback stored there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestionnaireOption : MonoBehaviour
{
    public MaskableGraphic content;
    public MaskableGraphic back;
    public Button btnAns;
    public Animator animator;

    private Color contentOn;
    private Color contentOff;
    private Color backOn;
    private Color backOff;
    private Action<QuestionnaireOption> onClickAns;

    void Awake()
    {
        // The listener is added here, but clicks reach the owner only after Init stores a
        // callback; clicks before that are dropped.
        this.btnAns.onClick.AddListener(OnClickAns);
        // The Animator on this object replaces any one assigned in the inspector.
        this.animator = GetComponent<Animator>();
    }

    public void Init(Color contentOn, Color contentOff, Color backOn, Color backOff, Action<QuestionnaireOption> onClickAns)
    {
        this.contentOn = contentOn;
        this.contentOff = contentOff;
        this.backOn = backOn;
        this.backOff = backOff;
        this.onClickAns = onClickAns;
    }

    public void Off()
    {
        this.content.color = contentOff;
        this.back.color = backOff;
    }

    public void On()
    {
        this.content.color = contentOn;
        this.back.color = backOn;
    }

    public void Enable()
    {
        this.btnAns.enabled = true;
    }

    /// <summary>
    /// Only the Button component is switched off, so the colors stay as they are.
    /// </summary>
    public void Disable()
    {
        this.btnAns.enabled = false;
    }

    public void PlayAnimation()
    {
        this.animator.SetTrigger("on");
    }

    private void OnClickAns()
    {
        if (onClickAns != null)
        {
            onClickAns(this);
        }
    }
}
