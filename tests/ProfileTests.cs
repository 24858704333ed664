/*
 * Each test signs in to the account page, presses the page's buttons by invoking their onClick
 * handlers and waits for the loading page to close. It then checks that three places agree: the
 * member record in Backend.State (Account), the app's local member (Data.GetMember()) and the
 * labels on the page. CameraPage, RequestPhone, PasswordPage and ChangePassword are shared
 * navigation steps that later assertions depend on. Each test ends by asserting that the engine
 * recorded no exception.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The profile photo, display name, personal profile, e-mail and phone, Facebook and password, from the account page.
public class ProfileTests : AppSession
{
    /// <summary>
    /// Builds a row-major pixel array of w*h copies of one colour; for example, 640×480 gives
    /// 307200 entries, which is the shape SetCameraFrame takes along with the width and height.
    /// </summary>
    static Color32[] Frame(int w, int h, Color32 c) { return Enumerable.Repeat(c, w * h).ToArray(); }

    static CameraPageView CameraPage(AcountView page)
    {
        page.btnTakePhoto.onClick.Invoke();
        // Until only waits for the view object to exist; the 60 frames after it let the page run
        // its own startup before the caller presses its buttons.
        Assert.True(Until(() => Object.FindObjectOfType<CameraPageView>() != null));
        Engine.RunFrames(60);
        return Object.FindObjectOfType<CameraPageView>();
    }

    // Camera page: take a photo (the camera stand-in shows red), confirm the preview: the photo is uploaded and becomes
    // the avatar; then delete it (confirmed): the server drops it and the default avatar is back.
    [Fact]
    public void TakenPhotoIsUploadedAndDeleted()
    {
        AcountView page = SignInToAccountPage();
        // The default sprite is kept so that Assert.Same at the end can prove deletion brings back
        // that same sprite object, not just an equal-looking one.
        Sprite noPhoto = page.icon.sprite;
        Color32 red = new Color32(200, 40, 40, 255);
        // The frame is set before the camera page opens, so the first frame the camera reads is
        // already red.
        Engine.SetCameraFrame(Frame(640, 480, red), 640, 480);
        CameraPageView camera = CameraPage(page);
        camera.cameraPopUp.btnTakePhoto.onClick.Invoke();
        // The frame is pushed again on every poll, so whatever frame the camera reads while
        // starting up is red.
        Assert.True(Until(() => { Engine.SetCameraFrame(Frame(640, 480, red), 640, 480); return WebCamTool.IsWebCamReady(); }));
        camera.takePhotoView.shootButton.onClick.Invoke();
        Assert.True(Until(() => camera.photoPreviewView.image.sprite != null));
        camera.photoPreviewView.confirmButton.onClick.Invoke();
        UntilLoaded();

        // The camera page's mediator being gone shows that confirming the preview closed the page.
        Assert.False(Facade.HasMediator(CameraPageMediator.NAME));
        Texture2D uploaded = new Texture2D(2, 2);
        uploaded.LoadImage(Account.Photo);
        // The 640×480 frame comes back 480 wide, which matches the square crop that
        // PickedPhotoIsUploaded sees (300×200 becomes 200×200); pixel (240, 240) lies inside it.
        Assert.Equal(480, uploaded.width);
        Assert.Equal((Color)red, uploaded.GetPixel(240, 240));
        Assert.NotSame(noPhoto, page.icon.sprite);
        Assert.Equal((Color)red, page.icon.sprite.texture.GetPixel(240, 240));

        camera = CameraPage(page);
        camera.cameraPopUp.btnDeletePhoto.onClick.Invoke();
        Assert.Equal("你是否確認刪除現時的頭像？", BoxText());
        Press("是");
        UntilLoaded();

        Assert.Null(Account.Photo);
        // Assert.Same, not Equal: the page must reuse the original default sprite.
        Assert.Same(noPhoto, page.icon.sprite);
        Assert.Empty(Engine.Exceptions);
    }

    // Camera page: photo library -> the Android image picker (asked through its Java class) answers with a file; the
    // square middle of the picture is previewed and uploaded.
    [Fact]
    public void PickedPhotoIsUploaded()
    {
        AcountView page = SignInToAccountPage();
        Texture2D picture = new Texture2D(300, 200);
        picture.SetPixels(Enumerable.Repeat((Color)new Color32(40, 200, 40, 255), 300 * 200).ToArray());
        // The picture is written to a real file because ImagePicked is handed a path, not pixels.
        string path = Path.Combine(Application.persistentDataPath, "picked.png");
        File.WriteAllBytes(path, picture.EncodeToPNG());
        CameraPageView camera = CameraPage(page);
        camera.cameraPopUp.btnPhotoLibrary.onClick.Invoke();
        // The library button only asks the Android picker, passing the receiving object's name and
        // callback name; the next line plays the picker's part by calling that callback directly.
        Assert.Contains(Engine.AndroidCalls, c => c.StartsWith("mindvivid.com.imagepicker.ImagePicker.Call(") && c.Contains("MainSceneController") && c.Contains("ImagePicked"));

        GameObject.Find("MainSceneController").GetComponent<PhotoLibraryTool>().ImagePicked(path);
        Assert.True(Until(() => camera.photoPreviewView.image.sprite != null));
        // The middle square of a 300×200 picture is 200×200, so the preview is 200 wide.
        Assert.Equal(200, camera.photoPreviewView.image.sprite.texture.width);
        camera.photoPreviewView.confirmButton.onClick.Invoke();
        UntilLoaded();

        Texture2D uploaded = new Texture2D(2, 2);
        uploaded.LoadImage(Account.Photo);
        Assert.Equal(200, uploaded.width);
        Assert.Equal(200, uploaded.height);
        Assert.Equal(200, page.icon.sprite.texture.width);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DisplayNameIsChanged()
    {
        AcountView page = SignInToAccountPage();
        page.btnEditDisplayName.onClick.Invoke();
        EditNameView edit = WaitFor<EditNameView>();
        // The edit field starts filled with the signed-in member's current display name.
        Assert.Equal("Ann", edit.inputField.text);
        edit.inputField.text = "Annie";
        edit.btnComfirm.onClick.Invoke();
        UntilLoaded();

        Assert.Equal("我們已成功更新你的顯示名稱", BoxText());
        Assert.Equal("Annie", Account.name_display);
        Assert.Equal("Annie", Data.GetMember().name_display);
        Assert.Equal("Annie", page.txtDisplayName.text);
        // The edit dialog's mediator is removed once the update succeeds.
        Assert.False(Facade.HasMediator(EditNameMediator.NAME));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ProfileIsEdited()
    {
        AcountView page = SignInToAccountPage();
        Tap(page.btnProfile, 60);
        Tap(page.profileView.btnEditInfo, 60);
        EditProfileView edit = page.editProfileView;
        Assert.Equal("Lee", edit.lastNameField.text);
        edit.lastNameField.text = "Wong";
        // In Unity, setting text does not raise onEndEdit, so the handler is invoked by hand, as a
        // user leaving the field would trigger it.
        edit.lastNameField.onEndEdit.Invoke("Wong");
        edit.maleButton.onClick.Invoke();
        edit.yearField.text = "1948";
        edit.yearField.onEndEdit.Invoke("1948");
        edit.educationLeveDropdown.value = 3;
        edit.changeButton.onClick.Invoke();
        UntilLoaded();

        Assert.Equal("我們已成功更新你的個人資料", BoxText());
        // Only a year is entered, so the birth date becomes 1 January of that year.
        Assert.Equal(("Wong", "M", new DateTime(1948, 1, 1), 14), (Account.lastname, Account.gender, Account.birthdate.Value, Account.el_id.Value));
        // The name label shows the last name first, then the first name.
        Assert.Equal("Wong Ann", page.profileView.txtName.text);
        Assert.Equal("男", page.profileView.txtGender.text);
        Assert.Equal("1948年1月1日", page.profileView.txtBirthday.text);
        Assert.Equal(PublicString.EducationalLevel[13], page.profileView.txtEducation.text);
        Assert.Equal("Wong", Data.GetMember().lastname);
        Assert.Empty(Engine.Exceptions);
    }

    // Profile page -> mobile -> the verify view: a phone number, then the code the server sent to it.
    static VerifyComponent RequestPhone(AcountView page, string phone)
    {
        Tap(page.btnProfile, 60);
        Tap(page.profileView.btnMobile, 60);
        VerifyComponent verify = page.verifyView.verifyComponent;
        Assert.Equal("新增手機號碼", verify.title.text);
        verify.inputField.text = phone;
        verify.confirmButton.onClick.Invoke();
        UntilLoaded();
        return verify;
    }

    [Fact]
    public void AddedPhoneIsVerified()
    {
        AcountView page = SignInToAccountPage();
        VerifyComponent verify = RequestPhone(page, "91234567");
        Assert.Equal("我們已發送認證碼至你的手機短訊", BoxText());
        Press("確定");
        Assert.Equal("驗證手機號碼", verify.title.text);
        Assert.True(page.profileView.mobileIsVerified.activeSelf);

        // The code is read from the backend's record of what it sent to that number, in place of
        // an SMS.
        verify.inputField.text = Backend.State.LastCodeSentTo("91234567");
        verify.confirmButton.onClick.Invoke();
        UntilLoaded();

        Assert.Equal("你的手機號碼已成功連結智活無限。", BoxText());
        Assert.Equal("91234567", Account.phone_mobile);
        Assert.Equal("91234567", Data.GetMember().phone_mobile);
        Assert.Equal("91234567", page.profileView.txtMobile.text);
        Assert.False(page.profileView.mobileIsVerified.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // A number another account uses is refused; a wrong code is refused; a pending number is removed on request.
    [Fact]
    public void PhoneRefusalsAndRemoval()
    {
        // Another member already holds the number before Ann signs in, so the request hits the
        // duplicate check.
        Backend.State.AddMember(phone: "98765432");
        AcountView page = SignInToAccountPage();
        RequestPhone(page, "98765432");
        Assert.Equal("手機號碼 已被使用。", BoxText());
        Press("確定");
        // A refused number never reaches the server record.
        Assert.Null(Account.phone_mobile);

        VerifyComponent verify = RequestPhone(page, "91234567");
        Press("確定");
        string code = Backend.State.LastCodeSentTo("91234567");
        // This picks a code that is sure to differ from the real one: 654321 if the sent code is
        // 123456, otherwise 123456.
        verify.inputField.text = code == "123456" ? "654321" : "123456";
        verify.confirmButton.onClick.Invoke();
        UntilLoaded();
        Assert.Equal("認證碼錯誤。", BoxText());
        Press("確定");
        Assert.Null(Account.phone_mobile);

        // With a number still pending, the mobile button opens the verify step directly, which is
        // where the remove button is.
        Tap(page.profileView.btnMobile, 60);
        Assert.Equal("驗證手機號碼", verify.title.text);
        verify.removeButton.onClick.Invoke();
        Assert.Contains("91234567", BoxText());
        Press("是");
        UntilLoaded();
        Assert.Equal("你已成功取消認證。", BoxText());
        Assert.Equal("尚未同步", page.profileView.txtMobile.text);
        // Removal clears both the server's pending verification and the app's local pending login.
        Assert.DoesNotContain(Backend.State.Verifications, v => v.to == "91234567");
        Assert.Null(Data.GetVerifyingLogin("phone"));
        Assert.Empty(Engine.Exceptions);
    }

    // Profile page -> connect Facebook, with the Facebook account signed in on the device (the stand-in's test call).
    [Fact]
    public void FacebookIsConnected()
    {
        AcountView page = SignInToAccountPage();
        Tap(page.btnProfile, 60);
        Assert.True(page.profileView.fbNotConnected.activeSelf);
        // The device's Facebook session must exist before the connect button is pressed, because
        // connecting uses whoever is signed in.
        Facebook.Unity.FacebookStandIn.SignIn("fb-ann", "Ann Lee", "Ann", "Lee");
        page.profileView.btnConnectFB.onClick.Invoke();
        UntilLoaded();

        Assert.Equal("你的Facebook已成功連結智活無限。", BoxText());
        Assert.Equal("fb-ann", Account.fbid);
        Assert.Equal("fb-ann", Data.GetMember().fbid);
        Assert.True(page.profileView.fbConnected.activeSelf);
        Assert.False(page.profileView.fbNotConnected.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // Settings -> edit password: a new password (6 to 20 characters, typed twice) replaces the old one on the server.
    static UpdatePassswordView PasswordPage(AcountView page)
    {
        Tap(page.btnSetting, 60);
        Tap(page.settingView.btnEditPassword, 60);
        return page.updatePassswordView;
    }

    static void ChangePassword(UpdatePassswordView view, string password, string confirm)
    {
        view.newPasswordField.text = password;
        view.newPasswordConfirmField.text = confirm;
        // The new password and its confirmation are both filled in before a single tap of the
        // change button.
        Tap(view.changeButton, 30);
    }

    [Fact]
    public void PasswordIsChanged()
    {
        AcountView page = SignInToAccountPage();
        UpdatePassswordView view = PasswordPage(page);
        ChangePassword(view, "newpass77", "newpass77");
        UntilLoaded();

        Assert.Equal("我們已成功更新你的密碼。", BoxText());
        // The server keeps the hash from Sec.GetHashString, not the plain password, and the local
        // member holds the same hash.
        Assert.Equal(PelraVio.Sec.GetHashString("newpass77"), Account.password);
        Assert.Equal(Account.password, Data.GetMember().password);
        Assert.Empty(Engine.Exceptions);
    }

    // Empty, too short and mismatched passwords are refused before the server; so is a member with no e-mail or phone.
    [Fact]
    public void PasswordChecks()
    {
        AcountView page = SignInToAccountPage();
        // The old hash is kept so the end of the test can show that none of the refused attempts
        // changed it.
        string old = Account.password;
        UpdatePassswordView view = PasswordPage(page);
        ChangePassword(view, "", "");
        Assert.Equal("請先輸入及確認新密碼", BoxText());
        Press("確定");
        ChangePassword(view, "abc", "abc");
        Assert.Equal("新密碼格式不正確", BoxText());
        // The format and mismatch boxes offer a retry button, unlike the empty-field box's OK
        // button.
        Press("重試");
        ChangePassword(view, "newpass77", "newpass78");
        Assert.Equal("密碼與確認密碼不相符", BoxText());
        Press("重試");
        Assert.Equal(old, Account.password);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PasswordNeedsALinkedEmailOrPhone()
    {
        // The account has only a Facebook id, so there is no e-mail or phone to fall back on.
        Account = Member(null, fbid: "fb-ann");
        SignInWithFacebook("fb-ann");
        AcountView page = AccountPage();
        while (Box() != null) Press(Box().GetComponentsInChildren<PopUpButton>().First().text.text);
        PasswordPage(page);
        Assert.Equal("請先同步手機﹑電郵。", BoxText());
        // Alpha 0 shows that the password view never became visible.
        Assert.Equal(0f, page.updatePassswordView.rootCanvasGroup.alpha);
        Assert.Empty(Engine.Exceptions);
    }
}
