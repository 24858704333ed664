/*
 * Handles QR code scanning for two purposes, membership upgrade and login, and chooses the path by
 * notification name. The show notifications reuse or create the shared QRScanMediator and open its
 * page in upgrade or login mode. An upgrade scan first sends the code to the server with a false
 * flag. A reply with info opens a confirmation popup whose use button resends the same code with
 * the flag set to true, and a done reply writes the new premium expiry into the member and saves
 * it. A login scan may first upload old local save data, then posts the code and routes each
 * server outcome to a popup or a login notification.
 */
using System;
using UnityEngine;
using PelraVio;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class QRCommand : SimpleCommand {
	public QRCommand() { }
	
	public override void Execute(INotification noti) {
		// Fetched up front for the upgrade branch, whose server callback reads the member id and
		// later writes the new expiry and saves through this proxy.
		var dataProxy = (DataProxy)Facade.RetrieveProxy(DataProxy.NAME);
		
		if (noti.Name == NotiConst.E_ShowQRUpgrade) {
			QRScanMediator qrScanMediator;
			// The scan mediator is created, registered, given its view and initialised only once;
			// later show notifications reuse the registered instance, so the view is not built
			// twice.
			if (!Facade.HasMediator(QRScanMediator.NAME)) {
				qrScanMediator = new QRScanMediator();
				Facade.RegisterMediator(qrScanMediator);
				qrScanMediator.CreateView(UIRoot.ScreenDeafult);
				qrScanMediator.Init();
			}
			else {
				qrScanMediator = (QRScanMediator)Facade.RetrieveMediator(QRScanMediator.NAME);
			}
			qrScanMediator.OpenPage(PublicEnum.QRPageType.Upgrade);
		}
		if (noti.Name == NotiConst.E_ShowQRLogin) {
			QRScanMediator qrScanMediator;
			// Same reuse rule as the upgrade show; only the page type passed to OpenPage differs.
			if (!Facade.HasMediator(QRScanMediator.NAME)) {
				qrScanMediator = new QRScanMediator();
				Facade.RegisterMediator(qrScanMediator);
				qrScanMediator.CreateView(UIRoot.ScreenDeafult);
				qrScanMediator.Init();
			}
			else {
				qrScanMediator = (QRScanMediator)Facade.RetrieveMediator(QRScanMediator.NAME);
			}
			qrScanMediator.OpenPage(PublicEnum.QRPageType.Login);
		}
		else if (noti.Name == NotiConst.E_OnQRUpgradeScanSuccess) {
			// Without a network only the no-network error is shown, and no loading page is opened.
			if (Server.instance.isNetworking) {
				var qr = noti.Body as string;
				SendNotification(NotiConst.E_ShowLoadingPage);
				// The false flag marks the first pass. A reply with a non-empty done is applied
				// directly. When done is empty, the reply's info feeds the confirmation popup
				// built by UpgradePopUp, which sends the code again with true.
				Server.instance.QRScan(dataProxy.GetMember().m_id, qr, false, (string json) => {
					if (!string.IsNullOrEmpty(json)) {
						var data = JsonHandler.Deserialize<ServerQRScanData>(json);
						if (data != null) {
							// A login-type code cannot be used for an upgrade, so the user is told
							// it is for login only.
							if (data.qr_type == "login") {
								UseForLoginPopUp();
							}
							else if (data.qr_type == "gift_card_subscription") {
								// A non-empty done has effect only when the record carries a
								// premium expiry. The member is updated in memory, the success
								// popup shows that date, then local data is saved and the account
								// page is told to refresh.
								if (!string.IsNullOrEmpty(data.done)) {
									if (data.record != null) {
										if (data.record.premium_expiry != null) {
											var member = dataProxy.GetMember();
											member.premium_expiry = data.record.premium_expiry;
											
											SuccessUpgrade(member.premium_expiry.Value);

											dataProxy.SaveLocalData();
											SendNotification(NotiConst.E_UpdateAcountPageData);
										}
									}
								}
								else {
									if (data.info != null) {
										var member = dataProxy.GetMember();
										// The shown date extends the member's current expiry, or
										// the current time when there is none, by info.duration
										// days parsed as a float. Example: an expiry 10 days from
										// today and duration "30" give a date 40 days out, and the
										// label shows 40 remaining whole days. When
										// TimeTool.DayOneEarly(date_time, today) is true, the
										// expired label is used instead.
										var date_time = member.premium_expiry != null ? member.premium_expiry.Value : TimeTool.CurrentTime;
										date_time = date_time.AddDays(float.Parse(data.info.duration));

										var expiry_date = $"{date_time.Year}年{date_time.Month}月{date_time.Day}日({(TimeTool.DayOneEarly(date_time, dataProxy.GetTodayDateTime()) ? "已過期" : "餘下" + (date_time - dataProxy.GetTodayDateTime()).Days.ToString() + "天")})";
										var price = "HKD $" + data.info.price;
										UpgradePopUp(data.info.product_name, expiry_date, price, qr);
									}
								}

							}
							else {
								// A reply of another type with an empty error shows no popup, but
								// the loading page is still closed below.
								if (!string.IsNullOrEmpty(data.error)) {
									// invalid_qrcode, purchase_exist and any unrecognised error
									// all share the UpgradeError popup.
									if (data.error == "invalid_qrcode") {
										UpgradeError();
									}
									else if (data.error == "unit_member_exist") {
										UnitMemberExist();
									}
									else if (data.error == "purchase_exist") {
										UpgradeError();
									}
									else if (data.error == "no_upgrade_required") {
										NoUpgradeRequired();
									}
									else {
										UpgradeError();
									}
								}
							}
						}
						else {
							// A body that fails to deserialise is treated as an unusable QR code.
							TryOtherQRPopUp();
						}
					}
					else {
						SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
					}
					// Reached on every path of the callback, so the loading page opened before the
					// request is closed.
					SendNotification(NotiConst.E_CloseLoadingPage);
				});
			}
			else {
				SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
			}
		}
		else if (noti.Name == NotiConst.E_QRLogin) {
			if (Server.instance.isNetworking) {
				var qr = noti.Body as string;
				SendNotification(NotiConst.E_ShowLoadingPage);
				var proxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
				// Old save data is uploaded before QR login. Login proceeds only when the restore
				// returns a body with no error, and the old save is deleted first. Otherwise the
				// loading page is closed and a null error is shown.
				if (proxy.oldGameData != null) {
					//(1.0.1 or older) Transfer old offline/nologin data to new version
					Server.instance.AppUpgradedDataRestore((string s) => {
						bool succeed = false;
						if (!string.IsNullOrEmpty(s)) {
							var data = JsonHandler.Deserialize<ServerBaseData>(s);
							if (data != null) {
								if (string.IsNullOrEmpty(data.error)) {
									proxy.DeleteOldSave();
									succeed = true;
									// CloseLoadingPage is passed as onFail, so the failure paths
									// of QRLogin close the loading page opened above.
									QRLogin(qr, CloseLoadingPage);
								}
							}
						}
						if (!succeed) {
							SendNotification(NotiConst.E_CloseLoadingPage);
							SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
						}
					}, proxy.GetUploadServerDatasFromOldSave(proxy.oldGameData));
				}
				else {
					QRLogin(qr, CloseLoadingPage);
				}
			}
			else {
				SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
			}
		}
	}

	/// <summary>
	/// Posts the QR code with the data proxy's request dictionary and routes the reply. onFail may
	/// be null and is called on each failure path. The normal-login path neither calls it nor sends
	/// a loading close here.
	/// </summary>
	void QRLogin(string qr, Action onFail) {
		if (Server.instance.isNetworking) {
			var dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
			Server.instance.QRScanLogin(qr, dataProxy.GetAllRequestDict(null, 511), (string json) => {
				if (!string.IsNullOrEmpty(json)) {
					var data = JsonHandler.Deserialize<ServerQRScanData>(json);
					if (data != null) {
						if (data.qr_type == "login") {
							// The scanner page is removed before either login outcome, normal or
							// expired.
							Facade.RemoveMediator(QRScanMediator.NAME);

							// A missing is_expiried counts as not expired.
							if (data.is_expiried == null || data.is_expiried.Value == false) {
								//這邊處理正常登入
								SendNotification(NotiConst.E_LoginFromQR, data);
							}
							else {
								//這邊處理QR過期登入
								var success = dataProxy.ConvertServerDataToLocalData(new NewSaveUploadServerDatas(), data);
								PopUpLoginExpiry();

								// After the server data is converted, the member's linked contacts
								// decide the next popup. Non-empty ones are joined in the fixed
								// order facebook, email, phone, with " / " between them. For
								// example, fbid and phone set give "facebook / " followed by the
								// phone label.
								var member = dataProxy.GetMember();
								string types = null;
								bool hasFbid = !string.IsNullOrEmpty(member.fbid);
								bool hasEmail = !string.IsNullOrEmpty(member.email);
								bool hasPhone = !string.IsNullOrEmpty(member.phone_mobile);
								if (hasFbid || hasEmail || hasPhone) {
									if (hasFbid)
										types = "facebook";
									if (hasEmail) {
										if (!string.IsNullOrEmpty(types)) {
											types += " / ";
										}
										types += "電郵地址";
									}
									if (hasPhone) {
										if (!string.IsNullOrEmpty(types)) {
											types += " / ";
										}
										types += "手機號碼";
									}
									PopUpLoginWithLinkAcount(types);
									SendNotification(NotiConst.E_CloseLoadingPage);
								}
								else {
									// With no linked contact, the loading page stays open until
									// the user confirms PopUpLinkAcount, whose button opens the
									// link page and then closes it.
									PopUpLinkAcount();
								}
							}

						}
						else if (data.qr_type == "gift_card_subscription") {
							// A gift card upgrade code is rejected on the login path.
							NotLoginQRCodeError();
							if (onFail != null) {
								onFail();
							}
						}
						else {
							// invalid_qrcode and unit_member_exist both ask for another code; any
							// other error, including a null one, shows the unknown error.
							if (data.error == "invalid_qrcode") {
								TryOtherQRPopUp();
							}
							else if (data.error == "unit_member_exist") {
								TryOtherQRPopUp();
							}
							else {
								SendNotification(NotiConst.E_ErrorPopUp, ErrorType.unknown_error);
							}
							if (onFail != null) {
								onFail();
							}
						}
					}
					else {
						SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
						if (onFail != null) {
							onFail();
						}
					}
				}
				else {
					SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
					if (onFail != null) {
						onFail();
					}
				}
			});
		}
		else {
			SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
			if (onFail != null) {
				onFail();
			}
		}
	}
	//==== QR Login ====
	void PopUpLoginExpiry() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "通知",
			message = $"您的QR Code已到期，不能使用此QR code登入",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() { name = "確認" }
			}
		});
	}

	void PopUpLoginWithLinkAcount(string types) {
		SendNotification(NotiConst.E_PopUpMessageBoxToNextAction, new PopUpVO() {
			title = "通知",
			message = $"請嘗試以{types}方式登入。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() { name = "確認" }
			}
		});
	}

	void PopUpLinkAcount() {
		SendNotification(NotiConst.E_PopUpMessageBoxToNextAction, new PopUpVO() {
			title = "通知",
			message = "請以Facebook，電郵或手機方式同步帳戶，然後登入。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認",
					clickCallback = (BaseClickContent content) => {
						SendNotification(NotiConst.E_ShowLinkPage);
						SendNotification(NotiConst.E_CloseLoadingPage);
					}
				}
			}
		});
	}

	void TryOtherQRPopUp() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "認證失敗",
			message = $"QR code無效，請嘗試另一組條碼。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	//==== QR Upgrade Message ====
	void UseForLoginPopUp() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "通知",
			message = $"QR code為登入用途，此處無法使用。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	void MemberNotFound() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "錯誤",
			message = $"找不到此帳戶，請重新輸入。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	/// <summary>
	/// Only the year, month and day of the new expiry are shown; the time part is dropped.
	/// </summary>
	void SuccessUpgrade(DateTime dateTime) {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "認證完成",
			message = $"會籍已延長到：\n{dateTime.Year}年{dateTime.Month}月{dateTime.Day}日",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	void UpgradeError() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "認證失敗",
			message = $"QR code已被使用或不存在，\n請嘗試另一組條碼。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}
	void UnitMemberExist() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "認證失敗",
			message = $"QR code已被使用或不存在，\n請嘗試另一組條碼。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	void NoUpgradeRequired() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "認證失敗",
			message = $"此帳戶已被升級為專業版，不能再升級。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "確認"
				}
			}
		});
	}

	//==== QR Login Message ====
	void NotLoginQRCodeError() {
		SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
			title = "登入失敗",
			message = $"此為專業版功能，請檢查你的QR Code是否\n智活無限專業版QR Code。",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "知道"
				}
			}
		});
	}

	/// <summary>
	/// Builds the upgrade confirmation popup. association, expiry_date and price go to
	/// AddPopUpUpgrade for display, and qr is captured by the use button for the second request.
	/// </summary>
	void UpgradePopUp(string association, string expiry_date, string price, string qr)
	{
		PopUpMediator popUpMediator = (PopUpMediator)Facade.RetrieveMediator(PopUpMediator.NAME);
		// The retrieved popup mediator is replaced with a newly created, registered and
		// initialised one only when none is registered.
		if (!Facade.HasMediator(PopUpMediator.NAME))
		{
			popUpMediator = new PopUpMediator();
			Facade.RegisterMediator(popUpMediator);
			popUpMediator.CreateView(UIRoot.ScreenPopUp);
			popUpMediator.Init();
		}
		PopUpVO popUpVO = new PopUpVO() {
			title = "QR Code 會藉確認",
			buttonCallbacks = new ActionStringPair[] {
				new ActionStringPair() {
					name = "使用",
					clickCallback = (BaseClickContent content) => {
						if (Server.instance.isNetworking)
						{
							SendNotification(NotiConst.E_ShowLoadingPage);
							var dataProxy = (DataProxy)Facade.RetrieveProxy(DataProxy.NAME);
							// The same QR code is sent again with the flag set to true. As in the
							// first pass, only a gift card reply with done and a record expiry
							// updates and saves the member.
							Server.instance.QRScan(dataProxy.GetMember().m_id, qr, true, (string json) =>
							{
								if (!string.IsNullOrEmpty(json))
								{
									var data = JsonHandler.Deserialize<ServerQRScanData>(json);
									if (data != null)
									{
										if (data.qr_type == "gift_card_subscription")
										{
											if (!string.IsNullOrEmpty(data.done))
											{
												if (data.record != null)
												{
													if (data.record.premium_expiry != null)
													{
														var member = dataProxy.GetMember();
														member.premium_expiry = data.record.premium_expiry;
														
														SuccessUpgrade(member.premium_expiry.Value);

														dataProxy.SaveLocalData();
														SendNotification(NotiConst.E_UpdateAcountPageData);
													}
												}
											}
										}
										else
										{
											// A reply of another type shows UpgradeError only when
											// error is non-null; otherwise only the loading close
											// below runs.
											if (data.error != null)
											{
												UpgradeError();
											}
										}
									}
									else
									{
										// Here a failed deserialise shows a normal error, whereas
										// the first pass asks for another code.
										SendNotification(NotiConst.E_ErrorPopUp, ErrorType.normal_error);
									}
								}
								else
								{
									SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
								}
								// Closes the loading page on every callback path; the cancel
								// button sends no request and opens no loading page.
								SendNotification(NotiConst.E_CloseLoadingPage);
							});
						}
						else {
							SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
						}
					}
				},
				new ActionStringPair() {
					name = "取消"
				}
			}
		};

		popUpMediator.AddPopUpUpgrade(popUpVO, association, expiry_date, price);
	}

	/// <summary>
	/// Has the Action shape that QRLogin expects for onFail.
	/// </summary>
	void CloseLoadingPage() {
		SendNotification(NotiConst.E_CloseLoadingPage);
	}
}
