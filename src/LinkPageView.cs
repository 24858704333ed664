/*
 * Shows the state of an account's links: the member id, whether Facebook is linked, and the mobile
 * and email entries. SetData takes each entry from the member's own field first, then from a
 * pending verifying login with a matching by value, and otherwise shows a placeholder.
 * SetVerifyingLogin and ResetVerifyLogin update one entry later. Email and mobile taps hide the
 * page and then run their callbacks. The Facebook tap runs its callback without hiding.
 */
using System;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class LinkPageView : BaseLoginFlowView
 {
     [Header("Id")]
     public Text txtId;
 
     [Header("Button")]
     public Button btnEmail;
     public Button btnMobile;
     public Button btnConnectFB;
 
     [Header("Verified")]
     public GameObject emailIsVerified;
     public GameObject mobileIsVerified;
     public GameObject fbConnected;
     public GameObject fbNotConnected;
 
     [Header("Contact")]
     public Text txtEmail;
     public Text txtMobile;
 
     private Action onClickEmail;
     private Action onClickMobile;
     private Action onClickConnectFB;
 
     protected override void Awake()
     {
         base.Awake();
         btnEmail.onClick.AddListener(OnClickEmail);
         btnMobile.onClick.AddListener(OnClickMobile);
         btnConnectFB.onClick.AddListener(OnClickConnectFB);
     }
 
     public void Init(Action onBack, Action onClickEmail, Action onClickMobile, Action onClickConnectFB)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::Init");
 
         base.Init(onBack);
 
         this.onClickEmail = onClickEmail;
         this.onClickMobile = onClickMobile;
         this.onClickConnectFB = onClickConnectFB;
     }
 
     public void SetData(Member member, VerifyingLogin[] verifyingLogins)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::SetData");
 
         txtId.text = member.m_id;
 
         // Facebook counts as linked whenever fbid is non-null, including an empty string.
         SetFacebook(!(member.fbid == null));
 
         VerifyingLogin mobileVerifyingLogin = null;
         VerifyingLogin emailVerifyingLogin = null;
 
         if(verifyingLogins != null)
         {
             // Entries with other by values are ignored, and if several share a by value, the last
             // one wins.
             for(int i = 0;i < verifyingLogins.Length; i++)
             {
                 if(verifyingLogins[i].by == "phone")
                 {
                     mobileVerifyingLogin = verifyingLogins[i];
                 }
                 else if(verifyingLogins[i].by == "email")
                 {
                     emailVerifyingLogin = verifyingLogins[i];
                 }
             }
         }
 
         // There are three states. A stored number is shown with the mark hidden and the button
         // disabled. A pending login shows its target with the mark shown and the button enabled.
         // With neither, the placeholder shows and the button is enabled.
         if (!string.IsNullOrEmpty(member.phone_mobile))
         {
             SetMobile(member.phone_mobile, false, false);
         }
         else
         {
             if (mobileVerifyingLogin != null)
             {
                 SetMobile(mobileVerifyingLogin.to, true, true);
             }
             else
             {
                 SetMobile("尚未同步", false, true);
             }
         }
 
         // Email follows the same three states as mobile.
         if (!string.IsNullOrEmpty(member.email))
         {
             SetEmail(member.email, false, false);
         }
         else
         {
             if (emailVerifyingLogin != null)
             {
                 SetEmail(emailVerifyingLogin.to, true, true);
             }
             else
             {
                 SetEmail("尚未同步", false, true);
             }
         }
     }
 
     public void SetVerifyingLogin(VerifyingLogin verifyingLogin, bool isVerified)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::SetVerifyingLogin");
 
         // Ignores a null login or an empty target. isVerified true hides the mark and disables
         // the button; false shows the mark and enables the button.
         if (verifyingLogin != null && !string.IsNullOrEmpty(verifyingLogin.to))
         {
             if (verifyingLogin.by == "phone")
             {
                 SetMobile(verifyingLogin.to, !isVerified, !isVerified);
             }
             else if (verifyingLogin.by == "email")
             {
                 SetEmail(verifyingLogin.to, !isVerified, !isVerified);
             }
         }
     }
 
     /// <summary>
     /// Only "phone" and "email" change anything; any other type leaves the view as it is.
     /// </summary>
     public void ResetVerifyLogin(string type)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::ResetVerifyLogin");
 
         if (type == "phone")
         {
             SetMobile("尚未同步", false, true);
         }
         else if (type == "email")
         {
             SetEmail("尚未同步", false, true);
         }
     }
 
     /// <summary>
     /// showHasNotVerify directly sets emailIsVerified's active state, and canClick sets the
     /// button's interactable.
     /// </summary>
     public void SetEmail(string _email, bool showHasNotVerify, bool canClick)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::SetEmail");
 
         txtEmail.text = _email;
         emailIsVerified.SetActive(showHasNotVerify);
         btnEmail.interactable = canClick;
     }
 
     public void SetMobile(string _mobile, bool showHasNotVerify, bool canClick)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::SetMobile");
 
         txtMobile.text = _mobile;
         mobileIsVerified.SetActive(showHasNotVerify);
         btnMobile.interactable = canClick;
     }
 
     public void SetFacebook(bool connected)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::SetFacebook");
 
         fbConnected.SetActive(connected);
         fbNotConnected.SetActive(!connected);
     }
 
     private void OnClickEmail()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::OnClickEmail");
 
         // The callback is handed to the base class's Hide rather than run here.
         Hide(() =>
         {
             if (onClickEmail != null)
             {
                 onClickEmail();
             }
         });
     }
 
     private void OnClickMobile()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::OnClickMobile");
 
         Hide(() =>
         {
             if (onClickMobile != null)
             {
                 onClickMobile();
             }
         });
     }
 
     private void OnClickConnectFB()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LinkPageView::OnClickConnectFB");
 
         // Unlike email and mobile, this runs the callback directly without calling Hide.
         if (onClickConnectFB != null)
         {
             onClickConnectFB();
         }
     }
 }
