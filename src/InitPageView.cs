/*
 * Runs an intro carousel. Show fades the page in, slides the image group down 150 units into place
 * and fades in the first article image. While the lerping flag is set, card input is ignored.
 * Right and left input from initPageInputEvent go to IndexChange, which wraps currentIndex around
 * the card count, recolours the index marks and has ButtonLerp slide the old card out and the new
 * one in. The enter button fades the whole page out, then kills all tweens and calls the close
 * callback given to Init.
 */
using DG.Tweening;
 using System;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class InitPageView : BaseView
 {
     [Header("CanvasGroup")]
     public CanvasGroup canvasGroup;
 
     [Header("Button")]
     public Button btnEnter;
 
     [Header("InitPageRoot")]
     public RectTransform imageGroup;
 
     [Header("NewInitPage")]
     public RectTransform[] cards;
     public Image[] indexMark;
 
     [Header("ArticleImages")]
     public CanvasGroup[] imagesCanvasGroups;
 
     /// <summary>
     /// Card being moved out, derived by ButtonLerp from currentIndex and the step direction.
     /// </summary>
     private int lastIndex;
     private int currentIndex;
 
     /// <summary>
     /// Horizontal distance in local units that cards slide in and out.
     /// </summary>
     private const float limit = 300;
     public InitPageInputEvent initPageInputEvent;
     /// <summary>
     /// True while a transition runs; only the last fade's OnComplete in Show or ButtonLerp clears
     /// it.
     /// </summary>
     private bool lerping = false;
 
     private Action onClosePage;
 
     protected override void Awake()
     {
         base.Awake();
         btnEnter.onClick.AddListener(OnEnterClick);
         // Init takes OnRight first and OnLeft second.
         initPageInputEvent.Init(OnRight, OnLeft);
 
         // Every article image starts invisible, so Show and ButtonLerp can fade them in from
         // zero.
         for (int i = 0; i < imagesCanvasGroups.Length; i++)
         {
             imagesCanvasGroups[i].alpha = 0;
         }
     }
 
     public void Init(Action onClosePage)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "InitPageView::Init");
 
         this.onClosePage = onClosePage;
     }
 
     private void OnEnterClick()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "InitPageView::OnEnterClick");
 
         // Blocks further clicks during the half-second fade, so the close path cannot be queued
         // twice.
         canvasGroup.interactable = false;
 
         SoundManager.instance.PlayNormalButtonClick();
         canvasGroup.DoFade(0, 0.5f).OnComplete(() =>
         {
             if (onClosePage != null)
             {
                 // Kills every running DOTween tween, not only this view's, before control passes
                 // on. With no callback set, the page stays faded and non-interactive.
                 DOTween.KillAll();
 
                 onClosePage();
             }
         });
     }
 
     public void Show()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "InitPageView::Show");
 
         lerping = true;
         canvasGroup.DoFade(1.0f, 0.5f);
         // Keeps the resting Y. If it is 0, the group jumps to 150 and tweens back to 0 over 0.5
         // seconds.
         var localPosition = imageGroup.localPosition.y;
         imageGroup.localPosition = new Vector3(0, localPosition + 150, 0);
         imageGroup.DOLocalMoveY(localPosition, 0.5f);
 
         // Only this fade clears lerping, so card input is ignored for the first half-second after
         // Show.
         imagesCanvasGroups[0].DoFade(1.0f, 0.5f).OnComplete(() =>
         {
             lerping = false;
         });
     }
 
     public void IndexChange(int change)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "InitPageView::IndexChange");
 
         // IndexChange is public, so this guard also covers callers other than OnRight and OnLeft.
         if (lerping == false)
         {
             lerping = true;
             currentIndex += change;
             // Wraps the index. With 4 cards, 0 plus -1 becomes 3, and 3 plus 1 becomes 0.
             if (currentIndex < 0)
             {
                 currentIndex = cards.Length - 1;
             }
             else if (currentIndex >= cards.Length)
             {
                 currentIndex = 0;
             }
 
             // Both calls rely on currentIndex already being updated. The marks change at once and
             // are set again after the outgoing fade.
             IntroUpdate();
             ButtonLerp(change);
         }
     }
 
     private void IntroUpdate()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "InitPageView::IntroUpdate");
 
         // Lights only the mark whose position equals currentIndex and dims every other mark.
         for (int i = 0; i < indexMark.Length; i++)
         {
             if (i == currentIndex)
             {
                 indexMark[i].color = PublicColor.InitPageOnColor;
             }
             else
             {
                 indexMark[i].color = PublicColor.InitPageOffColor;
             }
         }
     }
 
     private void ButtonLerp(int dir)
     {
         // Undoes the step and wraps the same way as IndexChange. For example, currentIndex 0 with
         // dir 1 gives -1, which wraps to the last card.
         lastIndex = currentIndex - dir;
 
         if (lastIndex < 0)
         {
             lastIndex = cards.Length - 1;
         }
         else if (lastIndex >= cards.Length)
         {
             lastIndex = 0;
         }
 
         // Snaps the outgoing card to the centre and slides it to -300 times dir. That is left for
         // dir 1 and right for dir -1, over 0.5 seconds.
         cards[lastIndex].localPosition = Vector3.zero;
         cards[lastIndex].DOLocalMoveX(cards[lastIndex].localPosition.x - (limit * dir), 0.5f);
 
         // The incoming card starts only after this fade ends, so a full transition takes about
         // one second.
         imagesCanvasGroups[lastIndex].DoFade(0, 0.5f).OnComplete(() =>
         {
             // The incoming card enters from the opposite side, at +300 for dir 1, and slides to
             // 0.
             cards[currentIndex].localPosition = new Vector3(limit * dir, 0, 0);
             cards[currentIndex].DOLocalMoveX(0, 0.5f);
 
             imagesCanvasGroups[currentIndex].DoFade(1, 0.5f).OnComplete(() =>
             {
                 lerping = false;
             });
 
             IntroUpdate();
         });
     }
 
     private void OnRight()
     {
         if (lerping == false)
         {
             IndexChange(1);
         }
     }
 
     private void OnLeft()
     {
         if (lerping == false)
         {
             IndexChange(-1);
         }
     }
 }
