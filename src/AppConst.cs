/*
 * Collects fixed values the app reads from many places: storage file and folder locations under
 * the persistent data path, a server base address with relative endpoint paths, screen reference
 * sizes, UI timings and layout widths, audio volumes and key names. Plain literals are const.
 * Values built from Application at run time, and Vector values, are static readonly, because C#
 * allows const only for compile-time constants of built-in types. Those readonly fields are
 * computed once, when the class is first used.
 */
using UnityEngine;

/// <summary>
/// The AppConst class stores all constant variables used throughout the application.
/// </summary>
public static class AppConst
{
    /// <summary>
    /// Ends in a slash, so a file name can be appended directly.
    /// </summary>
    public const string SoundDir = "Assets/BundleAssets/Audio/";

    /// <summary>
    /// Ends in a slash while the endpoint paths below have no leading slash, so joining the two by
    /// plain concatenation leaves exactly one separator between them.
    /// </summary>
    public const string BaseUrl = "https://api.app.example/v1.10/";

    public const float TimeOutTime = 30;

    /// <summary>
    /// Width over height is 2048/1536 ≈ 1.333, a 4:3 reference size.
    /// </summary>
    public static readonly Vector2 DefaultResolution43 = new Vector2(2048, 1536);

    /// <summary>
    /// Width over height is 2426.493/1364.581 ≈ 1.778, close to the 16:9 ratio of 1.7778.
    /// </summary>
    public static readonly Vector2 DefaultResolution169 = new Vector2(2426.493f, 1364.581f);

    public static readonly Vector3 DefaultPosition = new Vector3(0, 0, -10);

    public static readonly Vector3 DefaultScale = Vector3.one;

    /// <summary>
    /// persistentDataPath is read once during static initialization, so this path and the ones
    /// below stay fixed for the session.
    /// </summary>
    public static readonly string SavePath = Application.persistentDataPath + "/GameData.save";

    public static readonly string LogPath = Application.persistentDataPath + "/Log.txt";

    public static readonly string SaveFolder = Application.persistentDataPath + "/s";

    public static readonly string pSaveFolder = Application.persistentDataPath + "/p";

    public static readonly string ImageFolder = Application.persistentDataPath + "/Image";

    /// <summary>
    /// Prefixes the player version with v. For example, an Application.version of 1.2.0 gives
    /// v1.2.0, the same form as OldSaveVersion.
    /// </summary>
    public static readonly string Version = "v" + Application.version;

    public static readonly int[] sleepHour = new int[] { 5, 6, 7, 8, 9 };

    public const string VersionUrl = "MVX/android";

    public const string GetTrainingTarget = "member/trainingTarget/";

    public const string GetMemberLeaderboard = "BPI/memberBPILeaderboard/";

    public const string GetMemberLeaderboardPhotos = "BPI/leaderboardPhotos/";

    public const string CreateMember = "account/createmember";

    public const string CreateUserRequest = "account/createRequest";

    public const string ResendCreateVerifCode = "account/resendVerifcode/create";

    public const string VerifyCreateUser = "account/verifyCreateUser";

    public const string MemberResetPwRequest = "account/resetPwRequest";

    public const string ResendResetPwVcode = "account/resendVerifcode/reset_pw";

    public const string VerifyMemberPwReset = "account/verifyResetPw";

    public const string MemberResetPw = "account/verifiedResetPw";

    public const string Login = "account/login";

    public const string OTLogin = "account/unitlogin";

    public const string CreateUnitMember = "unit/createunitmember";

    public const string FBLogin = "account/fblogin/";

    public const string QRLogin = "account/qrlogin";

    public const string UpdateFbInfo = "account/updateMemberFbInfo/";


    public const string EditMemberInfo = "member/edit/member";


    public const string UploadQuestionnaire = "member/questionnaire/put";


    public const string MemberAddLoginInfoRequest = "account/editLoginInfoRequest";

    public const string MemberDeleteLoginInfoRequest = "account/memberEditLoginInfoRequest/delete";

    public const string VerifyMemberEditLoginInfo = "account/verifyEditLoginInfo";

    public const string ResendAddLoginInfoVcode = "account/resendVerifcode/edit_login_info";

    public const string MemberConnectFb = "account/memberConnectFb/";

    public const string EditMemberPhoto = "member/edit/photo";

    public const string DeleteMemberPhoto = "member/edit/photo";
    public const string EditNotiSetting = "notification/editSetting/";

    public const string EditMemberPw = "member/editpw/";

    public const string IapPurchase = "IAP/purchase";

    public const string IapUpdate = "IAP/update";

    public const string QRCode = "qrcode/scan";

    public const string UploadTraining = "training/uploadone/";

    public const string EditFavoriteGames = "member/editFavoriteGames/";

    public const string AppUpgradedDataRestore = "brainastic/appUpgradedDataRestore";

    public const string BrainasticInfos = "brainastic/infos";

    public const string PushNotification = "PushNotification";

    public const string Gcm23 = "Gcm3Controller.php";

    public const string TimeOut = "timeout";

    public const string Client = "brainastic";

    /// <summary>
    /// Written in the same v-prefixed form as Version, so the two strings share one format.
    /// </summary>
    public const string OldSaveVersion = "v1.6.0";

    /// <summary>
    /// Same duration as WaitConst.Wait0330.
    /// </summary>
    public const float FadeTime = 0.33f;

    public const float GameButtonGroupMinusScreenWidth = 270;

    public const float TrainingProgressBarWidth = 1214;

    /// <summary>
    /// Same duration as WaitConst.Wait0500 and as PointProgressBarUpdateTime.
    /// </summary>
    public const float ShowProgressBarCompleteTime = 0.5f;

    public const float TrainingPointProgressBarX = 330;

    public const float PointProgressBarUpdateTime = 0.5f;

    /// <summary>
    /// Index 4 is the settings button only in the five-button layout from
    /// UICreateData.CreateUICreateData. The four-button layout has indices 0 to 3, and GetPageIndex
    /// looks pages up by type rather than by fixed index.
    /// </summary>
    public const int AcountPageIndex = 4;

    /// <summary>
    /// Game is the first entry in both layouts that UICreateData builds, so index 0 holds in either
    /// mode.
    /// </summary>
    public const int GamePageIndex = 0;

    public const float verstionCheckingTimeUpTime = 180;

    public const float RegularUpdateTime = 300;

    public const float BGMVolume = 0.5f;

    public const float SFXVolume = 0.35f;

    /// <summary>
    /// This field and DevId and UUID below each hold a fixed name string rather than data.
    /// </summary>
    public const string LastLoginMID = "LastLoginMID";

    public const string DevId = "dev_id";

    public const int gameMaxLevel = 30;

    public const int gameMinLevel = 1;

    public const string UUID = "uuid";
}
