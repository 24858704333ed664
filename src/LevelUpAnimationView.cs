/*
 * Plays a level-up sequence. Init stores the old and new level and three callbacks, sets the
 * message text and fires the animator's in trigger. It shows the old level, with the new level
 * held in txtFadeText. GetNewLevel swaps the shown number to the new level. CallFlyText flies the
 * new-level text into targetLocation while shrinking it, then hides it, plays a sound and calls
 * onPlayFlyTextComplete. A screen tap fires the out trigger and calls onAnimationEnd from a
 * Wait2500 callback.
 */
using DG.Tweening;
 using System;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class LevelUpAnimationView : BaseView
 {
     [Header("Animator")]
     public Animator animator;
 
     [Header("Text")]
     public Text txtLevelUp;
     public Text txtLevel;
     public Transform targetLocation;
     public Text txtFadeText;
 
     [Header("Button")]
     public Button btnScreen;
 
     private Action onCallFlyText;
     private Action onPlayFlyTextComplete;
     private Action onAnimationEnd;
 
     private int lastLevel;
     private int newLevel;
 
     protected override void Awake()
     {
         base.Awake();
         btnScreen.onClick.AddListener(OnClickScreen);
     }
 
     public void Init(int lastLevel, int newLevel, Action onCallFlyText, Action onPlayFlyTextComplete, Action onAnimationEnd)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LevelUpAnimationView::Init");
 
         this.lastLevel = lastLevel;
         this.newLevel = newLevel;
         this.onCallFlyText = onCallFlyText;
         this.onPlayFlyTextComplete = onPlayFlyTextComplete;
         this.onAnimationEnd = onAnimationEnd;
 
         // The new level sits inside a rich-text colour tag in the message.
         this.txtLevelUp.text = "你的熟練度等級上升至<color=#EEA35B> " + newLevel + "</color>!";
 
         In();
 
         this.txtLevel.text = lastLevel.ToString();
         this.txtFadeText.text = newLevel.ToString();
     }
 
     private void In()
     {
         animator.SetTrigger("in");
     }
 
     private void Out()
     {
         animator.SetTrigger("out");
     }
 
     public void GetNewLevel()
     {
         txtLevel.text = newLevel.ToString();
     }
 
     public void CallFlyText()
     {
         PlayFlyTextAnimation();
         // The fly animation starts before onCallFlyText runs.
         if (onCallFlyText != null)
             onCallFlyText();
     }
 
     public void PlayFlyTextAnimation()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LevelUpAnimationView::PlayFlyTextAnimation");
 
         // Resets scale, position and alpha so the animation starts from the same state each time
         // it runs.
         txtFadeText.transform.localScale = Vector3.one;
         txtFadeText.transform.localPosition = Vector3.zero;
         txtFadeText.SetAlpha(1);
         // SetParent without a second argument keeps the world position, so the local position
         // becomes relative to targetLocation. The tween to zero then moves the text onto the
         // target.
         txtFadeText.rectTransform.SetParent(targetLocation);
 
         txtFadeText.rectTransform.DOLocalMove(Vector3.zero, 0.5f);
         // Both tweens last 0.5 seconds, and the text ends at a quarter of its size before it is
         // hidden.
         txtFadeText.rectTransform.DOScale(new Vector3(0.25f, 0.25f, 0.25f), 0.5f).OnComplete(() =>
         {
             txtFadeText.SetAlpha(0);
             SoundManager.instance.PlayLevelChangeText();
             if (onPlayFlyTextComplete != null)
                 onPlayFlyTextComplete();
         });
     }
 
     private void OnClickScreen()
     {
         // Disabling the button stops a second tap from firing out again or queuing onAnimationEnd
         // twice.
         btnScreen.interactable = false;
         Out();
         SoundManager.instance.PlayNormalButtonClick();
         Wait(WaitConst.Wait2500, () =>
         {
             if (onAnimationEnd != null)
                 onAnimationEnd();
         });
     }
 }
