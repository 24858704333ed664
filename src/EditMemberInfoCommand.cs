/*
 * Handles three profile-editing notifications: opening the display-name editor, saving a new
 * display name, and saving profile fields. Each branch gets the DataProxy from the facade. Server
 * work is wrapped between E_ShowLoadingPage and E_CloseLoadingPage, and each branch ends in a
 * success popup or an E_ErrorPopUp. For OT members, changes go into the DataProxy and
 * UploadAllOTData sends them, and both upload callbacks run the success handling. Other members
 * call Server.instance.EditMemberInfo, and a response counts as success when its done field is
 * non-empty. The profile path ends by asking AcountMediator to refresh and close its edit page.
 */
using PureMVC.Patterns;
using PelraVio;
using UnityEngine;
using PureMVC.Interfaces;

public class EditMemberInfoCommand : SimpleCommand
{
    public EditMemberInfoCommand()
    {

    }

    /// <summary>
    /// Branches on noti.Name, and a name matching none of the three constants does nothing. The
    /// body type differs per branch: it is unused, a string, or an EditProfileVO.
    /// </summary>
    public override void Execute(INotification noti)
    {
        if (noti.Name == NotiConst.E_OnClickEditNamePage)
        {
            DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;

            // Only one editor is created, so a repeat click while the mediator is still registered
            // is ignored. Registering comes before CreateView and Init, so the facade knows the
            // mediator before its view is built and filled with the current display name.
            if (!Facade.HasMediator(EditNameMediator.NAME))
            {
                EditNameMediator mediator = new EditNameMediator();
                Facade.RegisterMediator(mediator);
                mediator.CreateView(UIRoot.ScreenDeafult);
                mediator.Init(dataProxy.GetDisplayName());
            }
        }
        else if (noti.Name == NotiConst.E_EditName)
        {
            // The 'as' cast gives null for any body that is not a string, and that null is then
            // stored and sent as the new name.
            string name_display = noti.Body as string;
            DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;

            // 如果是OT會員
            if (dataProxy.IsOTMember == true)
            {
                SendNotification(NotiConst.E_ShowLoadingPage);

                // OT members get the new name written and saved locally before any network call,
                // so the local change holds whether the upload later succeeds, fails or is skipped
                // offline.
                dataProxy.GetMember().name_display = name_display;
                dataProxy.SaveLocalData();

                // Both callbacks show the same success popup and close the loading page. When
                // offline, EditOTMemberInfoDisplayName calls onSuccess at once, which closes the
                // loading page opened above.
                EditOTMemberInfoDisplayName(dataProxy, name_display,
                    () => // OnSuccess                        
                    {
                        OnEditMemberInfoSuccessDisplayName(dataProxy, name_display);

                        SendNotification(NotiConst.E_CloseLoadingPage);
                    },
                    (string s) => // onError
                    {
                        OnEditMemberInfoSuccessDisplayName(dataProxy, name_display);

                        SendNotification(NotiConst.E_CloseLoadingPage);
                    });


            }
            else
            {
                // Non-OT members need a connection. Offline they only get a no-network popup, and
                // no local data is touched.
                if (Server.instance.isNetworking)
                {
                    SendNotification(NotiConst.E_ShowLoadingPage);

                    EditMemberInfoDisplayName(dataProxy, name_display,
                        () => // OnSuccess                        
                        {
                            // The local copy is changed only after the server confirms, the
                            // reverse order of the OT path above.
                            dataProxy.GetMember().name_display = name_display;
                            dataProxy.SaveLocalData();

                            OnEditMemberInfoSuccessDisplayName(dataProxy, name_display);

                            SendNotification(NotiConst.E_CloseLoadingPage);
                        },
                        (string s) => // onError
                        {
                            // The error popup is sent before the loading page is closed. The local
                            // member name stays as it was.
                            SendNotification(NotiConst.E_ErrorPopUp, ErrorType.normal_error);

                            SendNotification(NotiConst.E_CloseLoadingPage);
                        });
                }
                else
                {
                    SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
                    return;
                }
            }
        }
        else if (noti.Name == NotiConst.E_EditMemberInfo)
        {
            DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
            // The cast gives null for any body that is not an EditProfileVO. The field checks
            // further down read from this object.
            EditProfileVO editProfileVO = noti.Body as EditProfileVO;

            // Here the network check covers both member kinds, unlike E_EditName, where OT members
            // can save while offline.
            if (Server.instance.isNetworking)
            {
                SendNotification(NotiConst.E_ShowLoadingPage);

                Member member = dataProxy.GetMember();

                if (dataProxy.IsOTMember == true)
                {
                    // The whole submitted VO goes to the proxy before the upload, and
                    // OnOTEditSuccess runs for both the success and the error outcome.
                    dataProxy.SetEditProfileVO(editProfileVO);
                    dataProxy.UploadAllOTData(() =>
                    {
                        OnOTEditSuccess(dataProxy, editProfileVO);

                        SendNotification(NotiConst.E_CloseLoadingPage);
                    }, (string s) =>
                    {
                        OnOTEditSuccess(dataProxy, editProfileVO);

                        SendNotification(NotiConst.E_CloseLoadingPage);
                    });
                }
                else
                {
                    // The flags are taken before the request. A string field is valid when
                    // non-empty, and birthdate and el_id are valid when non-null. For example,
                    // firstname "Amy" with lastname "" gives firstnameValid true and lastnameValid
                    // false.
                    bool firstnameValid = !string.IsNullOrEmpty(editProfileVO.firstname);
                    bool lastnameValid = !string.IsNullOrEmpty(editProfileVO.lastname);
                    bool birthdayValid = editProfileVO.birthdate != null;
                    bool genderValid = !string.IsNullOrEmpty(editProfileVO.gender);
                    bool elValid = editProfileVO.el_id != null;

                    // The callback closes the loading page first and then sorts the reply. An
                    // empty reply gives null_error, a reply that does not deserialize gives
                    // unknown_error, and a reply whose done is empty gives normal_error.
                    Server.instance.EditMemberInfo(member.m_id, editProfileVO, (string s) =>
                    {
                        SendNotification(NotiConst.E_CloseLoadingPage);

                        if (!string.IsNullOrEmpty(s))
                        {
                            ServerBaseData ret = JsonHandler.Deserialize<ServerBaseData>(s);
                            if (ret != null)
                            {
                                if (!string.IsNullOrEmpty(ret.done))
                                {
                                    PopUpSuccess(firstnameValid, lastnameValid, genderValid, birthdayValid, elValid);

                                    // This copy takes only the fields whose flag is true and
                                    // leaves the rest unassigned. For example, if gender is empty,
                                    // the other four fields are copied and gender is left out.
                                    EditProfileVO editProfileVOReal = new EditProfileVO();

                                    if (firstnameValid == true)
                                    {
                                        editProfileVOReal.firstname = editProfileVO.firstname;
                                    }

                                    if (lastnameValid == true)
                                    {
                                        editProfileVOReal.lastname = editProfileVO.lastname;
                                    }

                                    if (birthdayValid == true)
                                    {
                                        editProfileVOReal.birthdate = editProfileVO.birthdate;
                                    }

                                    if (genderValid == true)
                                    {
                                        editProfileVOReal.gender = editProfileVO.gender;
                                    }

                                    if (elValid == true)
                                    {
                                        editProfileVOReal.el_id = editProfileVO.el_id;
                                    }

                                    // The proxy receives the full submitted VO, while
                                    // OnEditSeccess below receives only the filtered copy.
                                    dataProxy.SetEditProfileVO(editProfileVO);
                                    OnEditSeccess(dataProxy, editProfileVOReal);
                                }
                                else
                                {
                                    OnEditFail(ErrorType.normal_error);
                                }
                            }
                            else
                            {
                                OnEditFail(ErrorType.unknown_error);
                            }
                        }
                        else
                        {
                            OnEditFail(ErrorType.null_error);
                        }
                    });
                }
            }
            else
            {
                OnEditFail(ErrorType.no_network_error);
            }
        }
    }

    /// <summary>
    /// Applies the same validity rules as the non-OT branch, but it passes the unfiltered VO on to
    /// the mediator.
    /// </summary>
    private void OnOTEditSuccess(DataProxy dataProxy, EditProfileVO editProfileVO)
    {
        bool firstnameValid = !string.IsNullOrEmpty(editProfileVO.firstname);
        bool lastnameValid = !string.IsNullOrEmpty(editProfileVO.lastname);
        bool birthdayValid = editProfileVO.birthdate != null;
        bool genderValid = !string.IsNullOrEmpty(editProfileVO.gender);
        bool elValid = editProfileVO.el_id != null;

        PopUpSuccess(firstnameValid, lastnameValid, genderValid, birthdayValid, elValid);
        OnEditSeccess(dataProxy, editProfileVO);
    }

    /// <summary>
    /// Every failure path funnels through this method, so each failure shows one error popup typed
    /// by the ErrorType given.
    /// </summary>
    private void OnEditFail(ErrorType errorType)
    {
        SendNotification(NotiConst.E_ErrorPopUp, errorType);
    }

    /// <summary>
    /// AcountMediator must be registered. Otherwise the cast yields null and the two calls that
    /// follow throw.
    /// </summary>
    private void OnEditSeccess(DataProxy dataProxy, EditProfileVO editProfileVO)
    {
        AcountMediator mediator = Facade.RetrieveMediator(AcountMediator.NAME) as AcountMediator;
        mediator.ProfileUpdate(editProfileVO);
        mediator.CloseEditProfilePage();
    }


    /// <summary>
    /// Any false flag swaps the plain success popup for a partial-success notice. The notice lists
    /// the rejected fields in a fixed order: surname, given name, birth date, gender, education.
    /// For example, lastname and gender both invalid give two lines. The early return keeps the
    /// plain popup from also appearing.
    /// </summary>
    private void PopUpSuccess(bool firstnameValid, bool lastnameValid, bool genderValid, bool birthdayValid, bool elValid)
    {
        if (firstnameValid == false || lastnameValid == false || genderValid == false || birthdayValid == false || elValid == false)
        {
            SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO
            {
                title = "通知",
                message = "我們已成功更新你部分的個人資料,\n" +
                          "但以下更改資料並不正確並沒儲存\n\n" +
                          (lastnameValid == true ? string.Empty : "姓氏\n") +
                          (firstnameValid == true ? string.Empty : "名字\n") +
                          (birthdayValid == true ? string.Empty : "生日日期\n") +
                          (genderValid == true ? string.Empty : "性別\n") +
                          (elValid == true ? string.Empty : "學歷\n") +
                          "",
                buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair
                    {
                        // The only button has a label and no callback set.
                        name = "關閉"
                    }
                }
            });

            return;
        }

        PopUpSuccess();
    }
    /// <summary>
    /// This overload is used when every field was valid.
    /// </summary>
    private void PopUpSuccess()
    {
        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO
        {
            title = "更改成功",
            message = "我們已成功更新你的個人資料",
            buttonCallbacks = new ActionStringPair[]
            {
                new ActionStringPair
                {
                    name = "確認"
                }
            }
        });
    }

    /// <summary>
    /// Turns the raw server reply into a callback call. Success needs a non-empty reply that
    /// deserializes and has a non-empty done field, and anything else goes to onError. Because
    /// message is never reassigned, onError always receives null. Either callback may be null.
    /// </summary>
    private void EditMemberInfoDisplayName(DataProxy dataProxy, string name_display, System.Action onSuccess, System.Action<string> onError)
    {
        Server.instance.EditMemberInfo(dataProxy.GetMember().m_id, name_display, (string s) =>
        {
            bool isSuccess = false;
            string message = null;

            if (!string.IsNullOrEmpty(s))
            {
                ServerBaseData ret = JsonHandler.Deserialize<ServerBaseData>(s);
                if (ret != null)
                {
                    if (!string.IsNullOrEmpty(ret.done))
                    {
                        isSuccess = true;
                    }
                }
            }

            if (isSuccess)
            {
                if (onSuccess != null)
                {
                    onSuccess.Invoke();
                }
            }
            else
            {
                if (onError != null)
                {
                    onError.Invoke(message);
                }
            }
        });
    }

    /// <summary>
    /// After the popup, E_UpdateUserInfo is sent with no body, followed by E_PageActive carrying
    /// currentPageNum -1 and nextPageNum 4.
    /// </summary>
    private void OnEditMemberInfoSuccessDisplayName(DataProxy dataProxy, string name_display)
    {
        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO
        {
            title = "更改成功",
            message = "我們已成功更新你的顯示名稱",
            buttonCallbacks = new ActionStringPair[]
                {
                            new ActionStringPair
                            {
                                name = "確定"
                            }
                }
        });

        SendNotification(NotiConst.E_UpdateUserInfo);
        SendNotification(NotiConst.E_PageActive, new DragPageInfo
        {
            currentPageNum = -1,
            nextPageNum = 4
        });
    }

    /// <summary>
    /// Offline OT members skip the upload and get onSuccess at once, which depends on the caller
    /// having already saved the change locally.
    /// </summary>
    private void EditOTMemberInfoDisplayName(DataProxy dataProxy, string name_display, System.Action onSuccess, System.Action<string> onError)
    {
        Member member = dataProxy.GetMember();

        if (Server.instance.isNetworking)
        {
            dataProxy.UploadAllOTData(onSuccess, onError);
        }
        else
        {
            if (onSuccess != null)
            {
                onSuccess.Invoke();
            }
        }
    }
}
