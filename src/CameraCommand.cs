/*
 * Handles camera-page notifications: opening the photo page registers and shows a
 * CameraPageMediator once, while delete and update both go through UploadPhotoToServer, with null
 * data for delete. An upload needs a network connection and shows the loading page; for OT members
 * it runs UploadAllOTData before UploadPhoto. Every success or error callback closes the loading
 * page.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using System;

public class CameraCommand : SimpleCommand
{
	public CameraCommand()
	{
	}

	public override void Execute(INotification noti)
	{
		if (noti.Name == "E_OnClickOpenTakePhoto")
		{
			// The mediator is built only when none is registered, so repeated open clicks reuse
			// the page already shown.
			if (!Facade.HasMediator("CameraPageMediator")) {
				CameraPageMediator m = new CameraPageMediator();
				Facade.RegisterMediator (m);
				m.CreateView (UIRoot.ScreenDeafult);
				m.Init ();
				m.ShowPopUp ();

			}

		}
		else if (noti.Name == "E_OnClickDetelePhoto")
		{
			UploadPhotoToServer (null);
		}
		else if (noti.Name == "E_OnClickUpdatePhoto")
		{
			// The body must be a byte array; any other type makes this cast throw.
			byte[] data = (byte[])noti.Body;
			UploadPhotoToServer (data);

		}
	}

	public void UploadPhotoToServer(byte[] data){
		if (Server.instance.isNetworking) {
			
			SendNotification("E_ShowLoadingPage");
			DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");

			if (dataProxy.IsOTMember) {
				System.Action _callbackSuccess = () => {
					OnReadyToUploadPhoto(dataProxy, data);
				};
				System.Action<string> _callbackError = (string s) => {
					SendNotification ("E_ErrorPopUp", ErrorType.normal_error);
					SendNotification ("E_CloseLoadingPage");
				};

				dataProxy.UploadAllOTData (_callbackSuccess, _callbackError);
			} else {
				OnReadyToUploadPhoto(dataProxy, data);
			}

		
		

		}
		else
		{
			// No loading page was opened on this path, so only the error popup is sent.
			SendNotification ("E_ErrorPopUp", ErrorType.no_network_error);
		}

	}

	public void OnReadyToUploadPhoto(DataProxy dataProxy,byte[] data){
		System.Action _callbackSuccess = () => {
			SendNotification("E_PageActive", new DragPageInfo(){currentPageNum = -1,nextPageNum = 4});
			SendNotification("E_CloseLoadingPage");
		};				
		System.Action<string> _callbackError = (string s) =>
		{
			// A non-empty message gives normal_error, and a null or empty one gives null_error.
			if(!string.IsNullOrEmpty(s))
			{
				SendNotification("E_ErrorPopUp", ErrorType.normal_error);
			}
			else
			{
				SendNotification("E_ErrorPopUp", ErrorType.null_error);
			}
			SendNotification("E_CloseLoadingPage");				
		};
        dataProxy.UploadPhoto(data, _callbackSuccess, _callbackError);
	}


}
