using System;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Training reminders, sound effects, game settings of an OT client, and the FAQ, terms, privacy, about, web site and
// support e-mail, from the account page's settings.
public class SettingsTests : AppSession
{
    static SettingView Settings(AcountView page)
    {
        Tap(page.btnSetting, 60);
        return page.settingView;
    }

    // A reminder on today's weekday at 06:00: the server keeps it, and when the app goes to the background the local
    // notification is scheduled for that weekday at that hour: today before 06:00, else the same weekday next week.
    [Fact]
    public void RemindersAreScheduled()
    {
        AcountView page = SignInToAccountPage();
        Settings(page).btnNotice.onClick.Invoke();
        Engine.RunFrames(60);
        NotificationView notice = page.notificationView;
        int today = (int)DateTime.Today.DayOfWeek;
        for (int day = 0; day < 7; day++)
            if (notice.weekDayButton[day].isOn != (day == today)) notice.weekDayButton[day].button.onClick.Invoke();
        notice.timeDropdown.value = notice.timeDropdown.options.FindIndex(o => o.text == "06:00");
        notice.btnComfirm.onClick.Invoke();
        UntilLoaded();

        string days = "0000000".Remove(today, 1).Insert(today, "1");
        Assert.Equal("已成功變更訓練提醒設定。", BoxText());
        Assert.Equal(days, (string)Account.NotiSetting["days"]);
        Assert.Equal("06:00", (string)Account.NotiSetting["time"]);
        Assert.Equal(days, Data.GetNotificationSetting().days);

        NotificationManager.Calls.Clear();
        Engine.SendPause(true);
        DateTime at = DateTime.Now + Assert.Single(NotificationManager.Calls, c => c.Method == "SendWithAppIcon").Delay;
        Assert.InRange(at - DateTime.Today.AddDays(DateTime.Now.Hour < 6 ? 0 : 7).AddHours(6), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Empty(Engine.Exceptions);
    }

    // The sound switch turns the effects off (kept on the device) and on again.
    [Fact]
    public void SoundEffectsSwitch()
    {
        AcountView page = SignInToAccountPage();
        SwitchButton sound = Settings(page).btnSound;
        Assert.True(sound.isOn);
        sound._button.onClick.Invoke();
        Assert.False(sound.isOn);
        Assert.Equal(0f, SoundManager.instance.sfxVolume);
        Assert.Equal(0f, PlayerPrefs.GetFloat("soundSFX"));
        sound._button.onClick.Invoke();
        Assert.Equal(0.35f, SoundManager.instance.sfxVolume);
        Assert.Equal(0.35f, PlayerPrefs.GetFloat("soundSFX"));
        Assert.Empty(Engine.Exceptions);
    }

    // An OT client's game settings: default difficulty high, language games off; the client's data is uploaded.
    [Fact]
    public void OtClientGameSettingsAreChanged()
    {
        Account = SignInOtClient();
        AcountView page = AccountPage();
        Assert.True(page.gameSettingZone.activeSelf);
        Tap(page.btnGameSetting, 60);
        GameSettingView setting = page.gameSettingView;
        setting.gameLevelButton.First(b => b.elementIndex == (int)PublicEnum.GameDefaltLevelType.high).button.onClick.Invoke();
        Assert.True(setting.switchButton.isOn);
        setting.switchButton._button.onClick.Invoke();
        Tap(setting.btnComfirm, 30);
        if (Box()?.txtMessage.text == "今天的訓練將會重新生成，是否繼續？") Press("是");
        UntilLoaded();

        Assert.Equal("已成功變更遊戲設定。", BoxText());
        Assert.Equal((30, 0), (Data.GetGameSetting().defaultLevel, Data.GetGameSetting().isLangGameOn));
        Assert.Equal((30, 0), (Account.default_level, Account.language_on));
        Assert.Empty(Engine.Exceptions);
    }

    // The server answers the client's upload with an error (the client's account is gone there): the change is kept and
    // the loading page closes.
    [Fact]
    public void OtClientGameSettingsAreKeptWhenTheServerRefusesTheUpload()
    {
        Account = SignInOtClient();
        AcountView page = AccountPage();
        Backend.State.Members.Remove(Account);
        Tap(page.btnGameSetting, 60);
        page.gameSettingView.switchButton._button.onClick.Invoke();
        Tap(page.gameSettingView.btnComfirm, 30);
        if (Box()?.txtMessage.text == "今天的訓練將會重新生成，是否繼續？") Press("是");
        UntilLoaded();

        Assert.Equal("已成功變更遊戲設定。", BoxText());
        Assert.Equal(0, Data.GetGameSetting().isLangGameOn);
        Assert.Empty(Engine.Exceptions);
    }

    // The information pages open over the settings and close with their back button; the web site, support e-mail (with
    // the member's id) and the purchase box's terms and privacy open outside the app.
    [Fact]
    public void InformationPagesAndLinks()
    {
        AcountView page = SignInToAccountPage();
        SettingView settings = Settings(page);
        foreach (var (button, view) in new (UnityEngine.UI.Button, SettingBaseView)[]
            { (settings.btnFAQ, page.problemPageView), (settings.btnTerms, page.termsView), (settings.btnAboutus, page.aboutUsView) })
        {
            Tap(button, 90);
            Assert.Equal(1f, view.rootCanvasGroup.alpha);
            Tap(view.backButton, 90);
            Assert.Equal(0f, view.rootCanvasGroup.alpha);
        }
        Tap(settings.btnTerms, 90);
        Tap(page.termsView.privacyButton, 90);
        Assert.Equal(1f, page.privacyView.rootCanvasGroup.alpha);

        settings.btnWebsite.onClick.Invoke();
        settings.btnContactus.onClick.Invoke();
        Tap(page.btnPurchase, 60);
        PurchaseBoxView box = Object.FindObjectsOfType<PurchaseBoxView>().Last(b => b.gameObject.activeInHierarchy);
        box.btnTeam.onClick.Invoke();
        box.btnPrivacyPolicy.onClick.Invoke();

        Assert.Equal(4, Engine.OpenedUrls.Count);
        Assert.Equal("http://www.vendor.example", Engine.OpenedUrls[0]);
        Assert.StartsWith("mailto:support@vendor.example?subject=Report%20a%20Problem&body=", Engine.OpenedUrls[1]);
        Assert.EndsWith("=Member%20ID%20%3A%20%23" + Account.m_id + "%0AMember%20Name%20%3A%20Ann%20Lee", Engine.OpenedUrls[1]);
        Assert.Equal("http://www.sample-vendor.example/term.html", Engine.OpenedUrls[2]);
        Assert.Equal("http://www.sample-vendor.example/privacy.html", Engine.OpenedUrls[3]);
        Assert.Empty(Engine.Exceptions);
    }
}
