/*
 * Wraps a VerifyComponent for the link verification step. Init stores the resend, remove and
 * confirm callbacks and gives the component this view's handlers. Confirm and resend pass through
 * local wrappers that play a click sound with a short input lock. Confirm also adds the
 * component's current verifyLoginType before forwarding. SetVerifyLogin hands the login and type
 * straight to the component.
 */
using System;
 using UnityEngine;
 
 public class LinkVerifyView : BaseLoginFlowView
 {
     //Verify
     public VerifyComponent verifyComponent;
 
     //OnClick
     private Action<VerifyingLogin> onClickResend;
     private Action<VerifyingLogin> onClickRemove;
     private Action<VerifyingLogin, string, PublicEnum.VerifyLoginType> onClickConfirm;
 
     public void Init(Action onBack, Action<VerifyingLogin> onClickResend, Action<VerifyingLogin> onClickRemove, 
         Action<PopUpVO> onPopUpError, Action<VerifyingLogin, string, PublicEnum.VerifyLoginType> onClickConfirm)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkVerifyView::Init");
 
         // The base Init stores onBack, and OnClickBack from the base is handed to the component.
         Init(onBack);
 
         this.onClickResend = onClickResend;
         this.onClickRemove = onClickRemove;
         this.onClickConfirm = onClickConfirm;
 
         // onClickRemove and onPopUpError go to the component as given, so they get no sound or
         // lock from this view.
         verifyComponent.Init(OnClickBack, OnClickResend, onClickRemove, onPopUpError, OnClickConfirm);
     }
 
     public void SetVerifyLogin(VerifyingLogin verifyingLogin, PublicEnum.VerifyLoginType verifyLoginType)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkVerifyView::SetVerifyLogin");
 
         verifyComponent.SetVerifyLogin(verifyingLogin, verifyLoginType);
     }
 
     private void OnClickConfirm(VerifyingLogin verifyingLogin, string inputValue)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkVerifyView::OnClickConfirm");
 
         PlayOtherButtonSound();
 
         if (onClickConfirm != null)
             onClickConfirm(verifyingLogin, inputValue, verifyComponent.verifyLoginType);
     }
 
     private void OnClickResend(VerifyingLogin verifyingLogin)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkVerifyView::OnClickResend");
 
         PlayOtherButtonSound();
 
         if (onClickResend != null)
             onClickResend(verifyingLogin);
     }
 
     private void PlayOtherButtonSound()
     {
         // 防止在此時快速點擊並發出兩次audio
         rootCanvasGroup.interactable = false;
         SoundManager.instance.PlayOtherButtonClick();
         // The root group becomes interactive again in the Wait0261 callback.
         Wait(WaitConst.Wait0261, () =>
         {
             rootCanvasGroup.interactable = true;
         });
     }
 
     private void PlayNormalButtonSound()
     {
         SoundManager.instance.PlayNormalButtonClick();
     }
 }
