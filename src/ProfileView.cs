/*
 * A profile page that shows the member's id, name, gender, birthday and education, along with
 * email, mobile and Facebook link status, and forwards each button click to a caller callback.
 * Init stores the callbacks and, in OT mode, hides the verification area. SetInfo then fills the
 * page, and in OT mode it skips the email, mobile and Facebook parts. Visibility is driven by the
 * root CanvasGroup's alpha together with the animator's in and out states.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// 個人檔案、電子郵件、手機號碼、連結facebook、一般設定頁面
/// </summary>
public class ProfileView : BaseView
{
	#region Serializable Field
    /// <summary>
    /// Its alpha is set to 1 when the page comes in and to 0 when it leaves.
    /// </summary>
    public CanvasGroup rootCanvasGroup;
	public Animator animator;
	public RectTransform scrollTransform;
	public Button btnBack;
	public Text txtId;
	public Text txtName;
	public Text txtGender;
	public Text txtBirthday;
	public Text txtEducation;
	public Button btnEditInfo;
	public Button btnEmail;
	public Button btnMobile;
	public Button btnConnectFB;
	public GameObject emailIsVerified;
	public GameObject mobileIsVerified;
	public GameObject fbConnected;
	public GameObject fbNotConnected;
	public Text txtEmail;
	public Text txtMobile;
	public GameObject verifyZone;
	#endregion

	System.Action onClickBack;
	System.Action onClickInfo;
	System.Action onClickEmail;
	System.Action onClickMobile;
	System.Action onClickConnectFB;

	protected override void Awake ()
	{
		base.Awake ();
		btnBack.onClick.AddListener (OnClickBack);
		btnEditInfo.onClick.AddListener (OnClickInfo);
		btnEmail.onClick.AddListener (OnClickEmail);
		btnMobile.onClick.AddListener (OnClickMobile);
		btnConnectFB.onClick.AddListener (OnClickConnectFB);
	}

	public void Init(bool isOTMode,System.Action onClickBack,System.Action onClickInfo,System.Action onClickEmail,System.Action onClickMobile,System.Action onClickConnectFB)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::Init");
		}
		this.onClickBack = onClickBack;
		this.onClickInfo = onClickInfo;
		this.onClickEmail = onClickEmail;
		this.onClickMobile = onClickMobile;
		this.onClickConnectFB = onClickConnectFB;
		// In OT mode the email, mobile and Facebook area is hidden.
		verifyZone.SetActive (!isOTMode);
	}

	public void Open()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
            Debugger.Log(Debugger.LogType.View, "ProfileView::Open");
		}
		In ();
	}

	public void Close()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View))
		{
			Debugger.Log (Debugger.LogType.View, "ProfileView::Close");
		}
        // Hides the page at once: alpha drops to 0 and the Out state is played from its end
        // (normalized time 1). Out, by contrast, animates first and hides later.
        rootCanvasGroup.alpha = 0f;
        animator.Play ("Out", 0, 1.0f);
	}

	private void In()
	{
		rootCanvasGroup.alpha = 1f;
		animator.SetTrigger ("in");
	}

	public void Out()
	{
		animator.SetTrigger ("out");
		// Hides the page only after WaitConst.Wait1000, giving the out animation time to play.
		Wait (WaitConst.Wait1000, ()=>{
			rootCanvasGroup.alpha = 0;
		});
	}

	/// <summary>
	/// Builds "last first" with a space only when both parts are present: ("A", "B") gives "A B",
	/// ("A", "") gives "A", and two empty parts give "--".
	/// </summary>
	public void SetMemberInfo(string lastname, string firstname, DateTime? birthdate, string gender, int? el_id)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View))
		{
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetMemberInfo");
		}
		string _name = string.Empty;
		if (!string.IsNullOrEmpty (lastname)) {
			_name = lastname;
			if (!string.IsNullOrEmpty (firstname)) {
				_name += " ";
			}
		}
		if (!string.IsNullOrEmpty (firstname)) {
			_name += firstname;
		} else
		{
			if (string.IsNullOrEmpty (lastname)) {
				_name = "--";
			}
		}
		txtName.text = _name;
		// Gender is matched without regard to case; null or any other code shows "--".
		txtGender.text = gender != null ? (gender.ToLower () == "m" ? "男" : (gender.ToLower () == "f" ? "女" : "--")) : "--";
		txtBirthday.text = birthdate != null ? birthdate.Value.Year.ToString () + "年" + birthdate.Value.Month.ToString () + "月" + birthdate.Value.Day.ToString () + "日" : "--";
		// el_id is indexed the same way as in the edit form: el_id 1 reads EducationalLevel[0].
		txtEducation.text = el_id != null ? PublicString.EducationalLevel [el_id.Value - 1] : "--";
	}

	/// <summary>
	/// A later pending login of the same kind replaces an earlier one. For each channel, a value
	/// already on the member is shown with its badge hidden and its button disabled. Failing that,
	/// a pending verification target is shown with the badge and a clickable button. Otherwise the
	/// placeholder text is shown and the button stays clickable.
	/// </summary>
	private void SetVerifyData(Member member,VerifyingLogin[] verifyingLogins)
	{
		VerifyingLogin _mobileVerify = null;
		VerifyingLogin _emailVerify = null;
		if (verifyingLogins != null) {
			for (int i = 0; i < verifyingLogins.Length; i++) {
				if (verifyingLogins [i].by == "phone") {
					_mobileVerify = verifyingLogins [i];
				} else if (verifyingLogins [i].by == "email") {
					_emailVerify = verifyingLogins [i];
				}
			}
		}
		if (!string.IsNullOrEmpty (member.phone_mobile)) {
			SetMobile (member.phone_mobile, false, false);
		} else if (_mobileVerify != null) {
			SetMobile (_mobileVerify.to, true, true);
		} else {
			SetMobile ("尚未同步", false, true);
		}
		if (!string.IsNullOrEmpty (member.email)) {
			SetEmail (member.email, false, false);
		} else if (_emailVerify != null) {
			SetEmail (_emailVerify.to, true, true);
		} else {
			SetEmail ("尚未同步", false, true);
		}
	}


    /// <summary>
    /// 重設 undo verifying login
    /// </summary>
	public void SetVerifyingLogin(VerifyingLogin verifyingLogin, bool isVerified)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View))
		{
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetVerifyingLogin");
		}
		// Does nothing for a null login, an empty target or any kind other than "phone" or
		// "email". isVerified true hides the badge and disables the button.
		if(verifyingLogin != null && !string.IsNullOrEmpty(verifyingLogin.to))
		{
			if( verifyingLogin.by == "phone" )
			{
				SetMobile(verifyingLogin.to, !isVerified, !isVerified);
			}
			else if( verifyingLogin.by == "email" )
			{
				SetEmail(verifyingLogin.to, !isVerified, !isVerified);
			}
		}
	}

    /// <summary>
    /// 會重設 undo verifying login 白等的重設
    /// </summary>
	public void ResetVerifyLogin(string type)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View))
		{
			Debugger.Log (Debugger.LogType.View, "ProfileView::ResetVerifyLogin");
		}
		// Puts the channel back to the placeholder text with a clickable button; other type values
		// are ignored.
		if (type == "phone") {
			SetMobile ("尚未同步", false, true);
		} else if (type == "email") {
			SetEmail ("尚未同步", false, true);
		}
	}

	public void SetInfo(bool isOTMode, Member member, VerifyingLogin[] verifyingLogins)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetInfo");
		}
		// The id and profile fields are set in every mode; the contact and Facebook parts are set
		// only outside OT mode.
		var _pc_id = member.m_id;
		txtId.text = _pc_id;
		SetMemberInfo (member.lastname, member.firstname, member.birthdate, member.gender, member.el_id);
		if (!isOTMode) {
			SetVerifyData (member, verifyingLogins);
			// The link counts as connected whenever fbid is not null.
			SetFacebook(member.fbid != null);
		}
	}

	public void SetEmail(string _email,bool showHasNotVerify,bool canClick)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetEmail");
		}
		// The first flag toggles the emailIsVerified object; the second one enables or disables
		// the email button.
		txtEmail.text = _email;
		emailIsVerified.SetActive (showHasNotVerify);
		btnEmail.interactable = canClick;
	}

	public void SetMobile(string _mobile,bool showHasNotVerify,bool canClick)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetMobile");
		}
		txtMobile.text = _mobile;
		mobileIsVerified.SetActive (showHasNotVerify);
		btnMobile.interactable = canClick;
	}

	public void SetFacebook(bool connected)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::SetFacebook");
		}
		// Exactly one of the two objects is active at any time.
		fbConnected.SetActive (connected);
		fbNotConnected.SetActive (!connected);
	}

	private void OnClickBack()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::OnClickBack");
		}
		// The out animation starts before the caller's callback runs.
		Out ();
		if(onClickBack != null)
			onClickBack();
	}

	private void OnClickInfo()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::OnClickInfo");
		}
		if (onClickInfo != null)
			onClickInfo ();
	}

	private void OnClickEmail()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::OnClickEmail");
		}
		if(onClickEmail != null)
			onClickEmail();
	}

	private void OnClickMobile()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::OnClickMobile");
		}
		if (onClickMobile != null)
			onClickMobile ();
	}

	private void OnClickConnectFB()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "ProfileView::OnClickConnectFB");
		}
		if (onClickConnectFB != null)
			onClickConnectFB ();
	}
}
