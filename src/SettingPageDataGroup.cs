/*
 * Bundles the data a settings page shows: premium, sound and OT mode flags, a user icon sprite,
 * the profile, verifying logins, notification and game settings, and the member.
 */
using UnityEngine;

public class SettingPageDataGroup
{
	public bool isInPremiumExpiry;
	public Sprite userIcon;
	public EditProfileVO editProfileVO;
	public bool isSoundOn;
	public VerifyingLogin[] verifyingLogins;
	public NotificationSetting notificationSetting;
	public Member member;
	public GameSetting gameSetting;
	public bool isOTMode;
}
