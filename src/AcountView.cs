/*
 * Runs the account page and its sub-pages, such as settings, profile, edit profile, notification,
 * game setting, password, verify, FAQ, terms and about. Button taps either go to a sub-page or are
 * forwarded to callbacks that a controller supplies through Init, RegistEvent and the Init*
 * methods, and SetData fills the page. Awake binds the buttons before any callback exists, so
 * handlers that forward to a callback skip it while it is unset. One shared ScrollRect scrolls
 * whichever page is current, so each navigation step repoints its content. Most navigation
 * handlers end in OnPageSwitching, which blocks input on the root canvas group for a short wait.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static PublicEnum;

public class AcountView : BaseView
{
    /// <summary>
    /// OnPageSwitching turns this group's interactable flag off and back on, which blocks taps on
    /// everything under it during a page change.
    /// </summary>
    public CanvasGroup rootCanvasGroup;
    public Button btnSetting;
    public Button btnTakePhoto;
    public Button btnEditDisplayName;
    public Button btnProfile;
    public Button btnPurchase;
    public Button btnRestore;
    public Button btnGameSetting;
    public Button btnChangeOTUser;

    public GameObject purchaseButton;
    public GameObject restoreButton;

    public Image icon;
    public Text txtDisplayName;
    public Text txtUserType;
    public Text txtProText;

    public Sprite defultIcon;

    
    /// <summary>
    /// Initialised with the ScrollStepManager passed to Init.
    /// </summary>
    public UnityEngine.UI.Extensions.ScrollConflictManager scrollConflictManager;
    /// <summary>
    /// A single ScrollRect is shared by the account page and the setting and profile pages; its
    /// content is swapped to match the page on screen, or set to null while a page should not
    /// scroll.
    /// </summary>
    public ScrollRect scrollRect;
    /// <summary>
    /// The account page's own content, which the setting and profile back handlers and
    /// BackToAcountPage restore.
    /// </summary>
    public RectTransform scrollTransform;
    public SettingView settingView;
    public ProfileView profileView;
    public EditProfileView editProfileView;
    public NotificationView notificationView;
    public GameSettingView gameSettingView;
    public UpdatePassswordView updatePassswordView;
    public VerifyView verifyView;
    public ProblemPageView problemPageView;
    public TermsView termsView;
    public PolicyView policyView;
    public PrivacyView privacyView;
    public PayView payView;
    public AboutUsView aboutUsView;

    /// <summary>
    /// Each zone/space pair is switched on or off by Init: the upgrade pair shows only when
    /// isOTMode is false, and the game-setting and change-user pairs show only when it is true.
    /// </summary>
    public GameObject upgradeProZone;
    public GameObject upgradeSpace;
    public GameObject gameSettingZone;
    public GameObject gameSettingSpace;
    public GameObject changeOTUserZone;
    public GameObject changeOTUserSpace;

    /// <summary>
    /// These stay null until Init, InitProfilePage or RegistEvent sets them, and every handler that
    /// forwards one checks for null first.
    /// </summary>
    System.Action onClickTakePhoto = null;
    System.Action onEditDisplayName = null;
    System.Action onClickOpenPuchase = null;
	System.Action onClickEmail = null;
	System.Action onClickPhone = null;
	System.Action onClickConnectFB = null;
    System.Action onClickChangeOTUser = null;
    System.Action onClicRestorePurchase = null;

    protected override void Awake()
    {
        base.Awake();
        btnSetting.onClick.AddListener(OnClickSetting);
        btnTakePhoto.onClick.AddListener(OnClickTakePhoto);
        btnEditDisplayName.onClick.AddListener(OnClickEditDisplayName);
        btnProfile.onClick.AddListener(OnClickOpenProfile);
        btnPurchase.onClick.AddListener(OnClickOpenPuchase);
        btnGameSetting.onClick.AddListener(OnClickGameSetting);
        btnChangeOTUser.onClick.AddListener(OnClickChangeOTUser);
        // The restore button starts hidden; nothing else in this class changes its active state.
        restoreButton.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// For example, isOTMode true hides the upgrade zone and its spacer and shows the game-setting
    /// and change-user zones with theirs; false does the reverse.
    /// </summary>
    public void Init(bool isOTMode, ScrollStepManager scrollStepManager, System.Action onClickChangeOTUser, System.Action onClicRestorePurchase)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::Init");
        this.onClickChangeOTUser = onClickChangeOTUser;
        this.onClicRestorePurchase = onClicRestorePurchase;
        this.scrollConflictManager.Init(scrollStepManager);

        upgradeProZone.SetActive(!isOTMode);
        upgradeSpace.SetActive(!isOTMode);
        gameSettingZone.SetActive(isOTMode);
        gameSettingSpace.SetActive(isOTMode);
        changeOTUserZone.SetActive(isOTMode);
        changeOTUserSpace.SetActive(isOTMode);
    }

    /// <summary>
    /// Mixes two kinds of handler: back, notice, FAQ, terms and about are this class's own methods
    /// and navigate inside this view, while upgrade, gift card, password, website, contact, logout
    /// and sound are forwarded unchanged. The argument order must match SettingView.Init.
    /// </summary>
    public void InitSettingPage(
        bool isOTMode,
        System.Action onClickUpgrade, 
        System.Action onClickGiftCard, 
        System.Action onClickEditPassword, 
        System.Action<bool> onClickSoundButton, 
        System.Action onClickWebsite, 
        System.Action onClickContactus, 
        System.Action onClickLogout)
      
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitSettingPage");
        settingView.Init(
            isOTMode,
            OnSettingPageBack, 
            OnClickNotice, 
            onClickUpgrade, 
            onClickGiftCard, 
            onClickEditPassword, 
            OnClickFAQ, 
            OnClickTerms, 
            onClickWebsite, 
            OnClickAboutUs, 
            onClickContactus, 
            onClickLogout, 
            onClickSoundButton);
    }

    /// <summary>
    /// The profile view receives local wrappers rather than the stored callbacks, so each tap first
    /// adjusts scrolling, plays a sound and locks input before the external callback runs.
    /// </summary>
    public void InitProfilePage(bool isOTMode, System.Action onClickEmail, System.Action onClickPhone, System.Action onClickConnectFB )
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitProfilePage");
        this.onClickEmail = onClickEmail;
        this.onClickPhone = onClickPhone;
        this.onClickConnectFB = onClickConnectFB;

        profileView.Init(isOTMode, OnProfileClickBack, OnClickEditProfile, OnClickEmail, OnClickPhone, OnClickConnectFB);
    }

    public void InitEditProfilePage(System.Action<PopUpVO> onNeedConfirm, System.Action<EditProfileVO> onEditProfileClickChange)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitEditProfilePage");
        editProfileView.Init(OnEditProfileCickBack, onNeedConfirm, onEditProfileClickChange);
    }

    public void InitFAQ()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitFAQ");
        problemPageView.Init(OnProblemClickBack);
    }

    /// <summary>
    /// Wires the terms page's three links to local handlers that open the policy, privacy and pay
    /// pages, and gives each of those pages its own back handler, so all four must be initialised
    /// together.
    /// </summary>
    public void InitTermsView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitTermsView");
        termsView.Init(OnTermsClickPolicy, OnTermsClickPrivacy, OnTermsClickPay, OnTermsClickBack);
        policyView.Init(OnPolicyClickBack);
        privacyView.Init(OnPrivacyClickBack);
        payView.Init(OnPayClickBack);
    }

    public void InitAboutUsView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitAboutUsView");
        aboutUsView.Init(OnAboutUsClickBack);
    }

    /// <summary>
    /// A later call replaces all three earlier callbacks, including with null, which turns the
    /// matching button into a no-op.
    /// </summary>
    public void RegistEvent( System.Action onClickTakePhoto, System.Action onEditDisplayName, System.Action onClickOpenPuchase)
    {
        this.onClickTakePhoto = onClickTakePhoto;
        this.onEditDisplayName = onEditDisplayName;
        this.onClickOpenPuchase = onClickOpenPuchase;
    }

    public void SetIcon(Sprite img)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetIcon");
        // A null sprite falls back to defultIcon, so the icon never shows an empty image.
        if(img == null)
        {
            icon.sprite = defultIcon;
        }
        else
        {
            icon.sprite = img;
        }
    }

    public void SetName(string name)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetName");
        // Null and empty names both leave the label blank rather than passing null to the Text
        // component.
        if (!string.IsNullOrEmpty(name))
        {
            txtDisplayName.text = name;
        }
        else
        {
            txtDisplayName.text = string.Empty;
        }
    }

    public void SetUserType(string type)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetUserType");
        txtUserType.text = type;
    }

    /// <summary>
    /// Points the shared scroll rect at the settings content and scrolls it to the top (normalized
    /// position 1) before opening, so the settings page always starts at its first row.
    /// </summary>
    void OnClickSetting()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickSetting");
        scrollRect.content = settingView.scrollTransform;
        scrollRect.verticalNormalizedPosition = 1;
        settingView.Open();
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnClickTakePhoto()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickTakePhoto");
        if (onClickTakePhoto != null)
            onClickTakePhoto();
    }

    void OnClickEditDisplayName()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickEditDisplayName");
        if (onEditDisplayName != null)
            onEditDisplayName();

    }

    void OnClickOpenProfile()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickOpenProfile");
        scrollRect.content = profileView.scrollTransform;
        scrollRect.verticalNormalizedPosition = 1;
        profileView.Open();
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnClickOpenPuchase()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickOpenPuchase");
        if (onClickOpenPuchase != null)
            onClickOpenPuchase();
    }

    /// <summary>
    /// Only hands scrolling back to the account page content; the setting view itself is not closed
    /// here.
    /// </summary>
    void OnSettingPageBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnSettingPageBack");
        scrollRect.content = scrollTransform;
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    /// <summary>
    /// Unlike OnClickSetting, this plays no click sound and leaves the scroll content unchanged.
    /// </summary>
    void OnClickNotice()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickNotice");
        notificationView.Open();
        OnPageSwitching();
    }

    void OnClickGameSetting()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickGameSetting");
        PlayOtherButtonSound();
        gameSettingView.Open();
        OnPageSwitching();
    }

    /// <summary>
    /// Forwards to the callback stored by Init, if one was given.
    /// </summary>
    void OnClickChangeOTUser()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickChangeOTUser");
        if (onClickChangeOTUser != null)
            onClickChangeOTUser();
    }

    /// <summary>
    /// Public, so the controller can open the password page itself rather than through a button in
    /// this view.
    /// </summary>
    public void OpenEditPassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OpenEditPassword");
        updatePassswordView.Open();
        OnPageSwitching();
    }

    void OnClickFAQ()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickFAQ");
        problemPageView.Open();
        OnPageSwitching();
    }
    void OnClickTerms()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickTerms");
        termsView.Open();
        OnPageSwitching();
    } 

    void OnClickAboutUs()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickAboutUs");
        aboutUsView.Open();
        OnPageSwitching();
    }

    void OnTermsClickPolicy()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnTermsClickPolicy");
        PlayOtherButtonSound();
        policyView.Open();
        OnPageSwitching();
    }

    void OnTermsClickPrivacy()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnTermsClickPrivacy");
        PlayOtherButtonSound();
        privacyView.Open();
        OnPageSwitching();
    }

    void OnTermsClickPay()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnTermsClickPay");
        PlayOtherButtonSound();
        payView.Open();
        OnPageSwitching();
    }

    /// <summary>
    /// This and the back handlers below for terms, policy, privacy, pay and about only play a sound
    /// and lock input, because opening those pages never changed the scroll content.
    /// </summary>
    void OnProblemClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnProblemClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnTermsClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnTermsClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnPolicyClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnPolicyClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnPrivacyClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnPrivacyClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnPayClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnPayClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnAboutUsClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnAboutUsClickBack");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    /// <summary>
    /// Returns scrolling to the account page, mirroring OnClickOpenProfile, which moved it to the
    /// profile content.
    /// </summary>
    void OnProfileClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnProfileClickBack");
        scrollRect.content = scrollTransform;
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    void OnClickEditProfile()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickEditProfile");
        // Clearing the content keeps the shared scroll rect from moving anything while edit
        // profile is open; OnEditProfileCickBack and CloseEditProfilePage set it back to the
        // profile content.
        scrollRect.content = null;
        editProfileView.Open();
        PlayNormalButtonSound();
        OnPageSwitching();
    }

    /// <summary>
    /// Scrolling is cleared and input locked before the external callback runs, so whatever the
    /// callback opens starts with the account page frozen.
    /// </summary>
    void OnClickEmail()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickEmail");
        scrollRect.content = null;
        PlayNormalButtonSound();
        OnPageSwitching();
        if (onClickEmail != null)
            onClickEmail();
    }

    void OnClickPhone()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickPhone");
        scrollRect.content = null;
        PlayNormalButtonSound();
        OnPageSwitching();
        if (onClickPhone != null)
            onClickPhone();
    }

    /// <summary>
    /// Unlike email and phone, this leaves the profile content attached to the scroll rect.
    /// </summary>
    void OnClickConnectFB()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickConnectFB");
        PlayNormalButtonSound();
        OnPageSwitching();
        if (onClickConnectFB != null)
            onClickConnectFB();
    }

    /// <summary>
    /// Restores the profile page's scrolling and locks input, with no click sound.
    /// </summary>
    void OnEditProfileCickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnEditProfileCickBack");
        scrollRect.content = profileView.scrollTransform;
        OnPageSwitching();
    }

    public void InitNotification(Action<NotificationSetting> onClickConfirm, Action<PopUpVO> onNeedConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitNotification");
        // OnPageSwitching is passed in so the notification view can lock this page's input on its
        // own page changes.
        notificationView.Init(onClickConfirm, onNeedConfirm, OnPageSwitching);
    }

    /// <summary>
    /// Calls Out, while BackToAcountPage calls Close on the same view.
    /// </summary>
    public void CloseNotification()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::CloseNotification");
        notificationView.Out();
    }

    public void SetNotigicationSetting(NotificationSetting notificationSetting)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetNotigicationSetting");
        notificationView.SetSetting(notificationSetting);
    }

    public void InitGameSetting(Action<GameSetting> onClickConfirm, Action<PopUpVO> onNeedConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitGameSetting");
        // Same pattern as InitNotification: the game-setting view receives OnPageSwitching to lock
        // input itself.
        gameSettingView.Init(onClickConfirm, onNeedConfirm, OnPageSwitching);
    }

    public void CloseGameSetting()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::CloseGameSetting");
        gameSettingView.Out();
    }

    public void SetGameSetting(GameSetting gameSetting)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetGameSetting");
        gameSettingView.SetSetting(gameSetting);
    }

    public void InitUpdatePasssword(Action<string, string> onClickConfirm, Action<PopUpVO> onNeedComfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitUpdatePasssword");
        // Confirm is forwarded to the controller, while cancel is handled here with a sound and an
        // input lock.
        updatePassswordView.Init(onClickConfirm, OnUpdatePassswordClickCancel, onNeedComfirm);
    }

    public void CloseUpdatePassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::CloseUpdatePassword");
        updatePassswordView.Out();
    }

    void OnUpdatePassswordClickCancel()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnUpdatePassswordClickCancel");
        PlayOtherButtonSound();
        OnPageSwitching();
    }

    public void InitVerifyView(Action<VerifyingLogin> onClickResend, Action<VerifyingLogin> onClickRemove, Action<PopUpVO> onPopUpError, Action<VerifyingLogin, string, VerifyLoginType> onClickConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::InitVerifyView");
        verifyView.Init(OnVerifyViewClickBack, onClickResend, onClickRemove, onPopUpError, onClickConfirm);
    }

    /// <summary>
    /// The login and type are set before Open so the page has its data when it appears.
    /// </summary>
    public void OpenVerify(VerifyingLogin verifyingLogin, VerifyLoginType verifyLoginType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OpenVerify");
        verifyView.SetVerifyLogin(verifyingLogin, verifyLoginType);
        verifyView.Open();
    }

    /// <summary>
    /// Puts the profile content back under the scroll rect before closing, with no sound or input
    /// lock.
    /// </summary>
    public void CloseVerifyView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::CloseVerifyView");
        scrollRect.content = profileView.scrollTransform;
        verifyView.Close();
    }

    public void OnVerifyViewClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnVerifyViewClickBack");
        scrollRect.content = profileView.scrollTransform;
        OnPageSwitching();
    }

    private void PlayOtherButtonSound()
    {
        SoundManager.instance.PlayOtherButtonClick();
    }

    private void PlayNormalButtonSound()
    {
        SoundManager.instance.PlayNormalButtonClick();
    }

    /// <summary>
    /// Every navigation handler that calls this freezes the whole page until the WaitConst.Wait1000
    /// wait passed to the base class's Wait completes, so further taps are ignored while a page
    /// change is under way.
    /// </summary>
    private void OnPageSwitching()
    {
        rootCanvasGroup.interactable = false;
        Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    /// <summary>
    /// Chooses one of three cases. When not in OT mode, a premium member gets the member label,
    /// expiry date and time remaining, and anyone else gets the basic label and a fixed message. In
    /// OT mode the label is cleared and txtProText and the purchase button are left as they were.
    /// The shared updates after the branch run in all three cases, and they read member without a
    /// null check, so member must be set.
    /// </summary>
    public void SetData(SettingPageDataGroup settingPageDataGroup)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetData");

        if (!settingPageDataGroup.isOTMode)
        {
            if (settingPageDataGroup.isInPremiumExpiry)
            {
                #region Days Count
                int year = 0;
                int month = 0;
                int day = 0;
                string daysFormat = string.Empty;
                SetUserType("專業版會員");
                DateTime nowUTCTime = TimeTool.CurrentTime;
                // When premium_expiry has no value the expiry falls back to the current time, so
                // if both reads return the same instant, year, month and day all come out zero and
                // the text falls through to the hour and minute branch.
                DateTime premiumExpiry = TimeTool.CurrentTime;
                if(settingPageDataGroup.member.premium_expiry.HasValue)
                {
                    premiumExpiry = settingPageDataGroup.member.premium_expiry.Value;
                }
                // Calculate year, month, and day
                year = premiumExpiry.Year - nowUTCTime.Year;
                // Each field is subtracted on its own, and the two checks below then borrow from
                // the next larger unit.
                month = premiumExpiry.Month - nowUTCTime.Month;
                day = premiumExpiry.Day - nowUTCTime.Day;

                // Adjust day and month if necessary
                if (day < 0)
                {
                    // A negative day borrows the length of the month after the current month.
                    // Example: now 31 Jan 2023 and expiry 5 Mar 2023 give month 2 and day -26.
                    // Adding 28 (February 2023) gives day 2 and month 1, so the text reads 1 month
                    // 2 days.
                    day += DateTime.DaysInMonth(nowUTCTime.Date.AddMonths(1).Year, nowUTCTime.Date.AddMonths(1).Month);
                    month--;
                }

                // A negative month borrows a year. Example: now 10 Nov 2023 and expiry 20 Feb 2024
                // give year 1, month -9 and day 10, which become year 0, month 3 and day 10.
                if (month < 0)
                {
                    month += 12;
                    year--;
                }


                if (year > 0)
                {
                    daysFormat += $"{year}年";
                }
                if (month > 0)
                {
                    daysFormat += $"{month}月";
                }
                if (day > 0)
                {
                    daysFormat += $"{day}天";
                }
                // When no whole day is left, the TimeSpan Hours and Minutes components (0–23 and
                // 0–59, not totals) add one finer unit. Example: same day, 10:00 to 15:30 gives 5
                // hours. With hours and minutes both zero, the under-a-minute text is used. When
                // day is 0 but month is positive, the hour or minute part follows the month part.
                if (day <= 0)
                {
                    int hours = (premiumExpiry - nowUTCTime).Hours;
                    int minutes = (premiumExpiry - nowUTCTime).Minutes;
                    if(hours > 0)
                    {
                        daysFormat += $"{hours}小時";
                    }else if(minutes > 0)
                    {
                        daysFormat += $"{minutes}分鐘";
                    }
                    else
                    {
                        daysFormat += "不足1分鐘";
                    }
                }
                #endregion

                // The displayed date uses the local-time form of the expiry, while the countdown
                // above uses the stored values unchanged.
                string expireDate = string.Format("{0}年{1}月{2}", premiumExpiry.ToLocalTime().Year, premiumExpiry.ToLocalTime().Month, premiumExpiry.ToLocalTime().Day);
                // The first argument is the expiry date and the second is the remaining-time text;
                // Unity rich-text tags size and colour the two parts.
                txtProText.text = string.Format("你已經是專業版會員，你的專業版到期日為\n<size=50><color=#115674>{0}日</color></size><size=35><color=#4d4d4d>(尚餘{1})</color></size>", expireDate, daysFormat);
                purchaseButton.SetActive(true);
            }
            else
            {
                SetUserType("一般會員");
                txtProText.text = "一次性的腦部訓練和評估欠缺預防效果，持續監察\n才是擊退認知障礙的最佳方法！";
                purchaseButton.SetActive(true);
            }
        }
        else
        {
            SetUserType(string.Empty);
        }

        // Sound state, profile info, edit-profile data, icon and name are refreshed in every mode.
        settingView.SetSoundEffect(settingPageDataGroup.isSoundOn);
        profileView.SetInfo(settingPageDataGroup.isOTMode, settingPageDataGroup.member, settingPageDataGroup.verifyingLogins);
        editProfileView.SetEditProfileVO(settingPageDataGroup.editProfileVO);
        SetIcon(settingPageDataGroup.userIcon);
        SetName(settingPageDataGroup.member.GetDisplayName());
    }

    /// <summary>
    /// Hard reset to the account page: scrolling goes back to the main content at the top and every
    /// sub-page is closed, with no sound and no input lock.
    /// </summary>
    public void BackToAcountPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::BackToAcountPage");
        scrollRect.content = scrollTransform;
        scrollRect.verticalNormalizedPosition = 1;
        settingView.Close();
        notificationView.Close();
        updatePassswordView.Close();
        problemPageView.Close();
        termsView.Close();
        policyView.Close();
        privacyView.Close();
        payView.Close();
        aboutUsView.Close();
        profileView.Close();
        editProfileView.Close();
        verifyView.Close();
        gameSettingView.Close();
    }

    /// <summary>
    /// Scrolling returns to the profile page, because opening edit profile had cleared it.
    /// </summary>
    public void CloseEditProfilePage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::CloseEditProfilePage");
        scrollRect.content = profileView.scrollTransform;
        editProfileView.Out();
    }

    public void SetEditProfileVO(EditProfileVO editProfileVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetEditProfileVO");
        // The profile page gets only the individual fields it displays, while the editor gets the
        // whole object so both show the same saved values.
        profileView.SetMemberInfo(editProfileVO.lastname, editProfileVO.firstname, editProfileVO.birthdate, editProfileVO.gender, editProfileVO.el_id);
        editProfileView.SetEditProfileVO(editProfileVO);
    }

    public void SetVerifyLogin(VerifyingLogin verifyingLogin, bool isVerified)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::SetVerifyLogin");
        profileView.SetVerifyingLogin(verifyingLogin, isVerified);
    }

    public void ResetVerifyLogin(string type)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::ResetVerifyLogin");
        profileView.ResetVerifyLogin(type);
    }

    /// <summary>
    /// Public and not bound in Awake; it forwards to the restore callback stored by Init, if any.
    /// </summary>
    public void OnClickRestorePurchase()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AcountView::OnClickRestorePurchase");
        if (onClicRestorePurchase != null)
            onClicRestorePurchase();
    }
}
