/*
 * Runs a camera page that scans QR codes. OpenPage sets the title and waits for permission before
 * it starts the camera and shows the page. Update then gives camera frames to the shared QR tool
 * until it returns a result. Text wrapped in a known tag pair goes to the success callback with
 * the page type. Any other text goes to the fail callback. In both cases the scanner is turned off
 * and the page is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class QRScanView : BaseCameraPageView {
	public CanvasGroup rootCanvasGroup;
	public Button btnBack;
	public Text title;

	private QRTool qrTool;
	private Action<string, PublicEnum.QRPageType> onQRSuccess;
	private Action onQRFail;
	private Action onClose;

	private PublicEnum.QRPageType qrPageType;


	protected override void Awake() {
		base.Awake();

		qrTool = QRTool.instance;

		btnBack.onClick.AddListener(OnClickClose);
	}

	public void Init(Action<string, PublicEnum.QRPageType> onQRSuccess, Action onQRFail, Action onClose) {
		this.onQRSuccess = onQRSuccess;
		this.onQRFail = onQRFail;
		this.onClose = onClose;
	}

	public void OpenPage(PublicEnum.QRPageType qrPageType) {

		this.qrPageType = qrPageType;

		// The enum's integer value indexes the title table, so each page type needs an entry
		// there.
		title.text = PublicString.qrTitle[(int)qrPageType];

		// The callback for denied permission is empty, so the page stays hidden and the camera
		// stays off.
		ReadyPremission(() => {
			StartCam();
			Open();
		}, () => {
		});
	}

	private void Open() {
		gameObject.SetActive(true);
	}

	private void Close() {

		qrTool.QRTurnOff();

		gameObject.SetActive(false);
	}

	private void OnClickClose() {

		Close();

		if (onClose != null) {
			onClose();
		}

		PlayOtherButtonSound();
	}

	protected override void Update() {
		base.Update();
		if (WebCamTool.IsWebCamReady()) {
			//qr初始化
			if (!qrTool.IsInit()) {
				qrTool.Init(WebCamTool.GetWidth(), WebCamTool.GetHeight());
				qrTool.QRTurnOn();
			}

			Result result = qrTool.GetResult();
			if (result == null) {

				// While no result is pending, each available frame goes to the tool for decoding;
				// a null frame is skipped.
				Color32[] raw = WebCamTool.GetRawData();
				if(raw != null) {
					qrTool.SetColor32(raw);
				}
			} else {
				OnResultFound(result.Text);
			}
		}
	}

	private void OnResultFound(string result) {
		// Text is accepted when it contains both tags of either pair, and all four tags are then
		// removed. For example, "<mv>abc</mv>" becomes "abc".
		if ((result.Contains("<syrevia>") && result.Contains("</syrevia>")) || (result.Contains("<mv>") && result.Contains("</mv>"))) {
			string content = result.Replace("<syrevia>", string.Empty).Replace("</syrevia>", string.Empty)
				.Replace("<mv>", string.Empty).Replace("</mv>", string.Empty);
			if (onQRSuccess != null) {
				onQRSuccess(content, qrPageType);
			}
		} else {
			if(onQRFail != null) {
				onQRFail();
			}
		}

		Close();
	}

	private void PlayNormalButtonSound() {
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayNormalButtonClick();
		Wait(WaitConst.Wait0783, () => {
			rootCanvasGroup.interactable = true;
		});
	}

	private void PlayOtherButtonSound() {
		SoundManager.instance.PlayOtherButtonClick();
	}
}
