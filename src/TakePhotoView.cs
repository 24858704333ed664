/*
 * Camera-screen view that routes its close, shoot and switch button clicks to callbacks supplied
 * through Init. Awake wires the buttons to private handlers, and each handler plays a click sound
 * before calling its callback. Closing, whether by the close button or by Close, first locks all
 * three buttons and acts only after a Wait delay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TakePhotoView : BaseView
{
	public Button closeButton;
	public Button shootButton;
	public Button switchButton;
	/// <summary>
	/// These callbacks stay null until Init runs; each handler checks for null, so a click before
	/// Init only logs and plays its sound.
	/// </summary>
	private System.Action onClose;
	private System.Action onClickShoot;
	private System.Action onClickSwitch;

	protected override void Awake()
	{
		base.Awake();

		closeButton.onClick.AddListener(OnClickClose);
		shootButton.onClick.AddListener(OnClickShoot);
		switchButton.onClick.AddListener(OnClickSwitch);
	}

	public void Init(System.Action onClose, System.Action onClickShoot, System.Action onClickSwitch)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::Init");
		this.onClose = onClose;
		this.onClickShoot = onClickShoot;
		this.onClickSwitch = onClickSwitch;
	}

	private void OnClickClose()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::OnClickClose");
		// The buttons are locked before the delay starts, so further clicks cannot fire while
		// onClose is pending.
		DisableButton();
		SoundManager.instance.PlayOtherButtonClick();
		Wait(WaitConst.Wait0500, () => {
			if (onClose != null)
				onClose();
		});
	}

	private void OnClickShoot()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::OnClickShoot");
		SoundManager.instance.PlayNormalButtonClick();
		if (onClickShoot != null)
			onClickShoot();
	}

	private void OnClickSwitch()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::OnClickSwitch");
		SoundManager.instance.PlayNormalButtonClick();
		if (onClickSwitch != null)
			onClickSwitch();
	}

	private void DisableButton()
	{
		closeButton.interactable = false;
		shootButton.interactable = false;
		switchButton.interactable = false;
	}

	public void Open()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::Open");
		gameObject.SetActive(true);
	}

	public void Close(System.Action callback)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TakePhotoView::Close");
		DisableButton();
		// The object is hidden, and callback runs, only after the Wait delay; the buttons stay
		// locked in the meantime.
		Wait(WaitConst.Wait0500, () => {
			gameObject.SetActive(false);
			if (callback != null)
				callback();
		});
	}
}
