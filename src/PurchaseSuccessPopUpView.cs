/*
 * Shows a one-button pop-up with a text message. Init passes the close and release callbacks to
 * the base pop-up, fills the text, stores the click callback and then calls PopOn. Pressing the
 * back button reports to that callback and closes the pop-up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseSuccessPopUpView : PopUpBaseView {
	public Text txtContent;
	public Button btnBack;

	private Action<bool> onClickClose;

	protected override void Awake() {
		base.Awake();

		btnBack.onClick.AddListener(OnClickClose);
	}

	/// <summary>
	/// 初始化
	/// </summary>
	/// <param name="content"></param>
	/// <param name="onClickClose"></param>
	/// <param name="onClose"></param>
	/// <param name="onGameObjectRelease"></param>
	public void Init(string content, Action<bool> onClickClose, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "PurchaseSuccessPopUpView::Init");

		Init(onClose, onGameObjectRelease);

		txtContent.text = content;
		this.onClickClose = onClickClose;

		PopOn();
	}

	/// <summary>
	/// The stored callback runs before Close and always receives true, because this pop-up offers
	/// no other choice.
	/// </summary>
	private void OnClickClose() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "PurchaseSuccessPopUpView::OnClickClose");
		if (this.onClickClose != null) {
			this.onClickClose(true);
		}
		Close();
	}
}
