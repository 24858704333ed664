/*
 * Shows a two-button upgrade pop-up from a PopUpVO. Init fills the title and the two button labels
 * from the VO, and fills the association, expiry date and price from the strings passed in. Both
 * buttons go through ExcuteButton, with index 0 for confirm and 1 for close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QRUpgradePopUpView : PopUpBaseView {
	public Text association;
	public Text expiryDate;
	public Text price;
	public Text title;

	public Text confrimText;
	public Text closeText;

	public Button btnConfirm;
	public Button btnClose;

	private PopUpVO popUpVO;
	private Action<bool> onClick;

	protected override void Awake() {
		base.Awake();

		btnConfirm.onClick.AddListener(OnClickConfrim);
		btnClose.onClick.AddListener(OnClickClose);

	}

	/// <summary>
	/// 初始化
	/// </summary>
	/// <param name="popUpVO"></param>
	/// <param name="association"></param>
	/// <param name="expiry_date"></param>
	/// <param name="price"></param>
	/// <param name="onClick"></param>
	/// <param name="onClose"></param>
	/// <param name="onGameObjectRelease"></param>
	public void Init(PopUpVO popUpVO, string association, string expiry_date, string price, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QRUpgradePopUpView::Init");

		Init(onClose, onGameObjectRelease);

		this.popUpVO = popUpVO;

		this.title.text = popUpVO.title;
		this.association.text = association;
		this.expiryDate.text = expiry_date;
		this.price.text = price;
		this.onClick = onClick;

		// buttonCallbacks must hold at least two entries: entry 0 labels and drives confirm, and
		// entry 1 labels and drives close.
		this.confrimText.text = popUpVO.buttonCallbacks[0].name;
		this.closeText.text = popUpVO.buttonCallbacks[1].name;

		PopOn();
	}

	private void OnClickConfrim() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QRUpgradePopUpView::OnClickConfrim");

		ExcuteButton(0);
	}

	private void OnClickClose() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QRUpgradePopUpView::OnClickClose");

		ExcuteButton(1);
	}

	/// <summary>
	/// Both buttons are disabled first so that a second click can't run the callbacks again. The
	/// entry's click callback runs with null. onClick then gets true only for index 0. The entry's
	/// destroy callback waits until Close calls back.
	/// </summary>
	private void ExcuteButton(int index) {
		btnConfirm.interactable = false;
		btnClose.interactable = false;

		if (popUpVO.buttonCallbacks[index].clickCallback != null) {
			popUpVO.buttonCallbacks[index].clickCallback(null);
		}
		if (this.onClick != null) {
			this.onClick(index == 0);
		}

		Close(() => {
			if (popUpVO.buttonCallbacks[index].destroyCallback != null) {
				popUpVO.buttonCallbacks[index].destroyCallback();
			}
		});
	}
}
