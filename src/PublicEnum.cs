/*
 * Shared constants: PublicString holds Chinese display strings and lookup arrays, and PublicEnum
 * holds scope, member, login, level, page and menu enums. Several arrays have one entry per value
 * of a matching enum, so an enum value can serve as an index. ScopeTabType reuses ScopeKeyShort
 * numbers, so the two convert by a plain cast.
 */
using UnityEngine;
using System.Linq;
using System;
using Newtonsoft.Json;

public static class PublicString
{
	public const string ProMemberChinese = "專業版會員";
	/// <summary>
	/// {0} and {1} are format placeholders inside Unity rich-text size and color tags.
	/// </summary>
	public const string ProMemberDecs = "你已經是專業版會員，你的專業版到期日為\n<size=50><color=#115674>{0}日</color></size><size=35><color=#4d4d4d>(尚餘{1})</color></size>";
	  public const string GraceProMemberDecs   =   "你已經進入寬限期，你的寬限期到期日為\n<size=50><color=#115674>{0}日</color></size><size=35><color=#4d4d4d>(尚餘{1})</color></size>";

	public const string NotEnough1Min = "不足1分鐘";
	public const string Minutes = "分鐘";
	public const string Hour = "小時";

	public const string DayTian = "天";
	public const string DayRi = "日";
	public const string Month = "月";
	public const string Year = "年";

	public const string NonProMemberChinese = "一般會員";
	public const string NonProMemberDecs = "一次性的腦部訓練和評估欠缺預防效果，持續監察\n才是擊退認知障礙的最佳方法！";
	public const string Resend = "重新發送";

	/// <summary>
	/// Fourteen entries, matching the EducationalLevel enum values 0 through 13 in order.
	/// </summary>
	public static string[] EducationalLevel = { "未受教育", "學前教育", "小學", "初中", "高中", "預科", "專上教育 (副學位)", "專上教育 (文憑/證書)", "專上教育 (學位)",
												"小學或以下", "中學程度", "大專或大學以上", "三年或以下教育", "三年以上至小學畢業"};
	public static string[] ScopeName = { "記憶力", "專注力", "執行力", "靈活性", "視覺空間", "語言能力" };
	public static string[] ChineseDigit = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二" };
	public static string[] ScopeTabName = { "記憶力", "專注力", "執行力", "靈活性", "視覺空間", "語言能力", "喜好遊戲", "總體" };
	public static string[] ScopeKeyName = { "總體", "記憶力", "專注力", "執行力", "靈活性", "視覺空間", "語言能力" };
	public static string[] SleepHourString = { "<6", "6", "7", "8", "8<" };
	public static string[] EmotionString = { "happy", "smile", "normal", "sad", "angry"};
	public static string[] ChineseDay = { "日", "一", "二", "三", "四", "五", "六" };


	public static string[] qrTitle = { "禮品卡","QR Code 登入" };
	public static string[] menuBarButtonName = { "遊戲", "紀錄", "訓練", "表現", "設定" };
	public static string[] gameDefaultLevelName = { "低", "中", "高" };

}

public static class PublicEnum
{
	public enum ScopeKeyShort
	{
		m,
		a,
		e,
		f,
		v,
		l,
		Count
	}

	public static ScopeKeyShort GetScopeTypeShort(string scope)
	{		
		// Enum.Parse matches the name case-sensitively, so "m" gives m (0), while "M" or an
		// unknown name throws ArgumentException.
		ScopeKeyShort r = (ScopeKeyShort)Enum.Parse(typeof(ScopeKeyShort), scope);
		return r;
	}

	public enum ScopeKey
	{
		/// <summary>
		/// mvi takes 0, so every other name here sits one higher than in ScopeKeyShort; m is 1 here
		/// but 0 there.
		/// </summary>
		mvi,	
		m,		
		a,		
		e,	
		f,		
		v,	
		l,
		Count
	}

	public enum ScopeTabType
	{
		/// <summary>
		/// Each tab keeps the number of its ScopeKeyShort member; Favourite takes Count (6) and
		/// Overall follows as 7.
		/// </summary>
		Memory = ScopeKeyShort.m,
		Attention = ScopeKeyShort.a,
		Execution = ScopeKeyShort.e,
		Flexibility = ScopeKeyShort.f,
		VisualSpace = ScopeKeyShort.v,
		LanguageSkills = ScopeKeyShort.l,
		Favourite = ScopeKeyShort.Count,
		Overall
	}

	public static ScopeTabType ScopeShortTypeToTabType(ScopeKeyShort scope)
	{
		// A direct cast with no range check: v (4) becomes VisualSpace, and Count (6) becomes
		// Favourite.
		return (ScopeTabType)scope;
	}

	public enum UType
	{
		ot_staff,
		ot_member,
		member
	}

	public enum VerifyLoginType
	{
		phone = 0,
		email = 1
	}

	public enum LoginRecordType
	{
		logout = 0,
		auto = 8
	}

	public enum GameDefaltLevelType
	{
		low = 10,
		mid = 20,
		high = 30
	}

	public enum ScopeType
	{
		Memory,
		Attention,
		Execution,
		Flexibility,
		VisualSpace,
		LanguageSkills,
	}	

	public enum EducationalLevel
	{
		Uneducated = 0,
		PreschoolEducation = 1,
		PrimarySchool = 2,
		JuniorHighSchool = 3,
		HighSchool = 4,
		Precollege = 5,
		PostSecondaryEducationSubDegree = 6,
		PostSecondaryEducationDiplomaOrCertificate = 7,
		PostSecondaryEducationDegree = 8,
        PrimarySchoolOrBelow =9,//小學或以下
        SecondaryLevel = 10,//中學程度
        CollegeOrUniversityOrHigher = 11,//大專或大學以上
        ThreeYearsOrLessEducation = 12,//三年或以下教育
        MoreThanThreeYearsToGraduateElementarySchool = 13,//三年以上至小學畢業
	}

	public enum QRPageType
	{
		Upgrade = 0,
		Login = 1
	}

	public enum EnterTrainingPageMode
	{
		E_LoginToMainPage,
		E_ExitGameToMainPage,
		E_CompleteGameToMainPage,
		E_CompleteGameAndNextTrainingToMainPage,
		E_CompleteGameAndCompleteTrainingToMainPage,
		不顯示進入訓練的過場
	}

	public enum MenuBarButtonType
	{
		game = 0,
		record = 1,
		training = 2,
		preformance = 3,
		setting = 4,
		/// <summary>
		/// count (5) equals the number of named buttons and of entries in menuBarButtonName.
		/// </summary>
		count = 5,
	}


}
