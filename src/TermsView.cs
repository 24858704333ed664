/*
 * Terms settings page that forwards policy, privacy and payment button clicks to callbacks set by
 * Init, and hands the back callback to its SettingBaseView base.
 */
using UnityEngine;
using UnityEngine.UI;

public class TermsView : SettingBaseView
{
	public Button policyButton;
	public Button privacyButton;
	public Button payButton;
	private System.Action onClickPolicy;
	private System.Action onClickPrivacy;
	private System.Action onClickPay;

	protected override void Awake()
	{
		base.Awake();

		policyButton.onClick.AddListener(OnClickPolicy);
		privacyButton.onClick.AddListener(OnClickPrivacy);
		payButton.onClick.AddListener(OnClickPay);
	}

	public void Init(System.Action onClickPolicy, System.Action onClickPrivacy, System.Action onClickPay, System.Action onClickBack)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TermsView::Init");
		this.onClickPolicy = onClickPolicy;
		this.onClickPrivacy = onClickPrivacy;
		this.onClickPay = onClickPay;
		// The back callback goes to the inherited single-argument Init overload rather than being
		// stored in this class.
		Init(onClickBack);
	}

	private void OnClickPolicy()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TermsView::OnClickPolicy");
		// These handlers play no sound and lock no buttons; a click before Init sets the callback
		// does nothing beyond logging.
		if (onClickPolicy != null)
			onClickPolicy();
	}

	private void OnClickPrivacy()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TermsView::OnClickPrivacy");
		if (onClickPrivacy != null)
			onClickPrivacy();
	}

	private void OnClickPay()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "TermsView::OnClickPay");
		if (onClickPay != null)
			onClickPay();
	}
}
