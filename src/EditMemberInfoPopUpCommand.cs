/*
 * Handles the edit-member-info box during login. It opens the box through a shared popup mediator,
 * closes it, and resolves the skip and confirm choices. On confirm, an OT member's profile is
 * applied locally and login continues at once. Other members need the network, and the server
 * reply decides between continuing login and reopening the box. Failures go through OnEditFail,
 * which either continues login for OT members or raises an error popup.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EditMemberInfoPopUpCommand : SimpleCommand {
	public EditMemberInfoPopUpCommand() {

	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_PopUpEditMemberInfo) {
			PopUpMediator popUpMediator;
			// The popup mediator is built only on first use, so CreateView and Init run once;
			// later calls reuse the registered instance.
			if(!Facade.HasMediator(PopUpMediator.NAME)){
				popUpMediator = new PopUpMediator();
				Facade.RegisterMediator(popUpMediator);
				popUpMediator.CreateView(UIRoot.ScreenPopUp);
				popUpMediator.Init();
			}
			else{
				popUpMediator = Facade.RetrieveMediator(PopUpMediator.NAME) as PopUpMediator;
			}
			popUpMediator.AddPresonalInfoBox(noti.Body as EditProfileVO);
		}
		else if (noti.Name == NotiConst.E_OnCloseEditMemberInfoInLogin) {
			DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
			// Only non-OT members get the skip time recorded and saved. Login continues in both
			// cases.
			if (!dataProxy.IsOTMember) {
				dataProxy.gameData.localData.lastHasNotEditMemberInfoDateTime = TimeTool.CurrentTimeInTraining;
				dataProxy.SaveLocalData ();
			}
			dataProxy.NextLoginSuccessAction();
		}
		else if (noti.Name == NotiConst.E_CloseEditMemberInfoPopUP){
			PopUpMediator popUpMediator = Facade.RetrieveMediator(PopUpMediator.NAME) as PopUpMediator;
			popUpMediator.ClosePresonalInfoBox();
		}
		else if (noti.Name == NotiConst.E_OnConfirmEditMemberInfoInLogin) {
			EditProfileVO data = noti.Body as EditProfileVO;
			DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;

			if (dataProxy.IsOTMember) {
				// The box is closed before the profile is applied, and login continues without any
				// server call.
				SendNotification (NotiConst.E_CloseEditMemberInfoPopUP);
				dataProxy.SetOTMemberDisplayName (data);
				dataProxy.SetEditProfileVO(data);
				dataProxy.NextLoginSuccessAction ();
			} else {
				if (Server.instance.isNetworking) {
					// The box closes before the request is sent, so a failed reply has to reopen
					// it through E_PopUpEditMemberInfo.
					SendNotification (NotiConst.E_CloseEditMemberInfoPopUP);
					Server.instance.EditMemberInfo (dataProxy.GetMember ().m_id, data, (string s) => {
						bool isSuccess = false;
						// An empty reply counts as null_error. A reply that does not parse, or has
						// an empty done field, counts as normal_error. Only a non-empty done
						// stores the new profile.
						if (!string.IsNullOrEmpty (s)) {
							ServerBaseData serverBaseData = PelraVio.JsonHandler.Deserialize<ServerBaseData> (s);
							if (serverBaseData != null) {
								if (!string.IsNullOrEmpty (serverBaseData.done)) {
									isSuccess = true;
									dataProxy.SetEditProfileVO (data);
								} else {
									this.OnEditFail (dataProxy, data, ErrorType.normal_error);
								}
							} else {
								this.OnEditFail (dataProxy, data, ErrorType.normal_error);
							}
						} else {
							this.OnEditFail (dataProxy, data, ErrorType.null_error);
						}

						if (isSuccess) {
							dataProxy.NextLoginSuccessAction ();
						} else {
							// On failure the box reopens with the profile currently stored in the
							// proxy, not with the rejected input.
							SendNotification (NotiConst.E_PopUpEditMemberInfo, dataProxy.GetEditProfileVO ());
						}
					});
				} else {
					// Passing false marks the box as still open. For a non-OT member this only
					// shows the no-network error and leaves the box up for another try.
					this.OnEditFail (dataProxy, data, ErrorType.no_network_error, false);
				}
			}
		}
	}

	/// <summary>
	/// isPopUpClosed matters only for OT members, whose box is closed here if it is still open
	/// before login continues.
	/// </summary>
	private void OnEditFail(DataProxy dataProxy, EditProfileVO editProfileVO, ErrorType errorType, bool isPopUpClosed = true){
		if (dataProxy.IsOTMember) {
			if (!isPopUpClosed) {
				SendNotification (NotiConst.E_CloseEditMemberInfoPopUP);
			}
			dataProxy.SetEditProfileVO(editProfileVO);
			dataProxy.NextLoginSuccessAction ();
		} else {
			SendNotification (NotiConst.E_ErrorPopUp, errorType);
		}
	}
}
