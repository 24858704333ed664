/*
 * Runs the registration page. Init wires nine view callbacks, and each of them either raises a
 * notification for the registration logic (phone or email sign-up, verify, resend, show terms) or
 * builds a PopUpVO message box right here. Results come back through public methods: GoStepTwo
 * moves the view on, and SetVerifyLogin refreshes its login data. There are two ways to leave.
 * OnBack removes the mediator and asks for the login page. OnClickBack first asks for
 * confirmation, and only a confirmed answer reaches the view's own back handling.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RegisterMediator : Mediator, IMediator
{
    public new const string NAME = "RegisterMediator";
    public const string PREFAB_NAME = "RegisterPage";

    public RegisterMediator() : base(NAME)
    {
    }

    RegisterView RegisterView => (RegisterView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    public override void CreateView(Transform root, string prefabName= null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> interests = new List<string>();

        return interests;
    }

    public override void HandleNotification(INotification notification)
    {
        string noteName = notification.Name;
        switch (noteName)
        {

        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
    }

    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::Init");
        }
        // Arguments are positional. Five handlers take no parameters and two take a string, so
        // swapping any two of the same shape still compiles but wires the wrong action. Keep this
        // order in step with RegisterView.Init.
        RegisterView.Init(OnBack, OnClickBack, OnClickRead, OnClickRegisterButNotAgree, OnClickPhoneRegister, OnClickEmailRegister, OnClickVerifyButVerifyCodeNotVaild, OnClickVerify, OnClickResend);
    }


    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnBack");
        }
        // The mediator is removed before E_ShowLoginPage goes out, so the login page handler runs
        // with this mediator already unregistered.
        Facade.RemoveMediator(RegisterMediator.NAME);
        SendNotification("E_ShowLoginPage");
    }

    void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickBack");
        }
        // Unlike the plain message boxes below, this one goes out as
        // E_PopUpMessageBoxToNextAction. Its first button carries OnConfirmBack; the second has no
        // callback, so nothing in this mediator runs when it is chosen.
        SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
        {
            title = "離開",
            message = "你是否確認離開?",
            buttonCallbacks = new ActionStringPair[]
            {
                new ActionStringPair()
                {
                    name = "是",
                    clickCallback = OnConfirmBack
                },
                new ActionStringPair()
                {
                    name = "否"
                }
            }
        });
    }
    void OnConfirmBack(BaseClickContent baseClickContent)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnConfirmBack");
        }
        // Hands the confirmed exit back to the view instead of calling OnBack, so whether and when
        // this mediator is removed then depends on the view.
        RegisterView.OnConfrimBack();
    }



    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::Show");
        }
        RegisterView.Show();
    }


    void OnClickResend(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickResend");
        }
        SendNotification("E_RegisterResend", verifyLogin);
    }
    void OnClickVerify(VerifyingLoginAndCode code)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickVerify");
        }
        // The view supplies the login and code already paired, so the pair is forwarded unchanged.
        SendNotification("E_RegisterVerify", code);
    }
    /// <summary>
    /// Sends no verify request: it only shows a titled, single-button message box whose button has
    /// no callback.
    /// </summary>
    void OnClickVerifyButVerifyCodeNotVaild()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickVerifyButVerifyCodeNotVaild");
        }
        //show message box
        SendNotification("E_PopUpMessageBox", new PopUpVO()
        {
            title = "提交失敗",
            message = "請先輸入你的6位數字驗證碼。",
            buttonCallbacks = new ActionStringPair[]
            {
                new ActionStringPair()
                {
                    name = "確認"
                }
            }
        });
    }
    void OnClickEmailRegister(string username)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickEmailRegister");
        }
        SendNotification("E_EmailRegister", username);
    }
    void OnClickPhoneRegister(string phoneNum)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickPhoneRegister");
        }
        SendNotification("E_PhoneRegister", phoneNum);
    }
    /// <summary>
    /// Follows the same pattern with a title-less single-button notice; no registration
    /// notification is sent.
    /// </summary>
    void OnClickRegisterButNotAgree()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickRegisterButNotAgree");
        }
        //show message box
        SendNotification("E_PopUpMessageBox", new PopUpVO()
        {
            message = "請先勾選已閱讀並同意晨光科技的服務條款與約束。",
            buttonCallbacks = new ActionStringPair[]
            {
                new ActionStringPair()
                {
                    name = "明白"
                }
            }
        });
    }
    void OnClickRead()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::OnClickRead");
        }
        SendNotification("E_PopUpAgreementTermsBox");
    }

    /// <summary>
    /// Passes step index 1 and the given login data to the view.
    /// </summary>
    public void GoStepTwo(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::GoStepTwo");
        }
        RegisterView.GoStep(1, verifyLogin);
    }

    /// <summary>
    /// Updates the view's login data without changing its step.
    /// </summary>
    public void SetVerifyLogin(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RegisterMediator::SetVerifyLogin");
        }
        RegisterView.SetVerifyLogin(verifyLogin);
    }
}
