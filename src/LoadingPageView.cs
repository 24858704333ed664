/*
 * Drives a loading screen with rotating hints and a fade-out that waits for a minimum display
 * time. Init stores the hint source and the out callback and shows a first hint. Update then swaps
 * hints each time the timer passes a length-based interval. PageIn fades the page in and sets
 * isPageIn until a Wait0330 coroutine clears it, and PageOut requests the fade-out. Update fades
 * out only once 2 seconds have passed since PageIn and isPageIn is clear, then calls onPageOut.
 */
using DG.Tweening;
 using System;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class LoadingPageView : BaseView
 {
     [Header("CanvasGroup")]
     public CanvasGroup canvasGroup;
 
     [Header("Image")]
     public Image imgIcon;
 
     [Header("Text")]
     public Text titleText;
     public Text contextText;
 
     [Header("Sprite")]
     public Sprite[] hintIcon;
 
     private float timer;
     /// <summary>
     /// Starts at 3 seconds; UpdateContent replaces it with a value based on the hint's length.
     /// </summary>
     private float switchTimeCounter = 3;
 
     private LoadingHint loadingHint;
     private HintContext hint;
 
     private float pageLoadingTime;
     private const float pageLoadingTimer = 2f;
 
     private bool isPageOut;
     private bool isPageIn;
 
     private Action onPageOut;
     private Coroutine coFade;
 
     protected override void Update()
     {
         // Before Init, nothing runs, including fade-out handling.
         if (loadingHint == null)
             return;
 
         timer += Time.deltaTime;
         if (timer > switchTimeCounter)
         {
             UpdateContent();
 
             timer = 0;
         }
 
         if (pageLoadingTime < pageLoadingTimer)
         {
             pageLoadingTime += Time.deltaTime;
         }
         else
         {
             if (!isPageIn && isPageOut)
             {
                 // Cleared before the fade, so the fade-out and onPageOut start only once per
                 // PageOut.
                 isPageOut = false;
                 canvasGroup.DoFade(0, 0.33f).OnComplete(() =>
                 {
                     OnPageOut();
                 });
             }
         }
     }
 
     private void UpdateContent()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LoadingPageView::UpdateContent");
 
         // GetHint receives the previous hint.
         hint = loadingHint.GetHint(hint);
         titleText.text = hint.title;
         contextText.text = hint.context;
         // For example, a 4-character title and a 20-character context give 1 + 0.6 + 3.0 = 4.6
         // seconds.
         switchTimeCounter = 1f + (hint.title.Length) * 0.15f + (hint.context.Length) * 0.15f;
         // The icon is picked by loadingHint.currentLoadHintIndex, which must fall within
         // hintIcon.
         imgIcon.sprite = hintIcon[loadingHint.currentLoadHintIndex];
     }
 
     public void Init(LoadingHint loadingHint, Action onPageOut)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LoadingPageView::Init");
 
         this.loadingHint = loadingHint;
         this.onPageOut = onPageOut;
 
         UpdateContent();
     }
 
     public void PageIn()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LoadingPageView::PageIn");
 
         // Resets the minimum-display timer, so the fade-out waits 2 seconds from this call.
         pageLoadingTime = 0;
         isPageOut = false;
         isPageIn = true;
         canvasGroup.DoFade(1, 0.33f);
 
         // Stops an earlier wait, so its callback cannot clear isPageIn partway through this
         // fade-in.
         FreeCoFade();
 
         coFade = Wait(WaitConst.Wait0330, () => 
         {
             isPageIn = false;
             coFade = null;
         });
     }
 
     public void PageOut()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LoadingPageView::PageOut");
 
         isPageOut = true;
 
         // A PageOut during fade-in cancels the wait and clears isPageIn, so Update can fade out
         // once 2 seconds have passed.
         if (isPageIn)
         {
             FreeCoFade();
             isPageIn = false;
         }
     }
 
     private void FreeCoFade()
     {
         if (coFade != null)
         {
             StopCoroutine(coFade);
             coFade = null;
         }
     }
 
     private void OnPageOut()
     {
         if (onPageOut != null)
         {
             onPageOut();
         }
     }
 }
