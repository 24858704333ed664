using UnityEngine;

namespace f003_pietmondrianmansion
{
/// <summary>
/// Manages the Tutorial Text. Displays the text based on the number displayed.
/// </summary>

public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {
/// <summary>
/// the text to be displayed for the individual tutorial page
/// </summary>
[System.Serializable]
public class TutStringGroup
{
	public string[] hintTxt;
}
public TutStringGroup[] tutString;

	private int tutorialGoalsCount;
	public TutorialDataModel() : base()
	{
	}

  
	/// <summary>
	/// Initialise the Array Count
	/// </summary>
	public void Init()
  {
    // One goal with 2 options, so tutorialGoalsCount becomes 2. This sets the size of tutString
    // below.
    totalList = new int[1]{ 2 }; // option consists of 2, 
  tutLevelList = new int[1]{1}; // different stage - 1 "stage"/no different option for this game

    tutorialGoalsCount = 0;
    for (int i = 0; i < totalList.Length; i++)
    {
      tutorialGoalsCount += totalList[i];
    }
  }
  // tutorials are based on the number of pages for each tutorial

  /// <summary>
	/// Initialise the Tutorial Texts with strings.
	/// </summary>
	public void SetTutorial()
	{
    // titles
    SetTutorialTitles();
    // tutorial hints
    SetTutorialText();

    // Load Game Datas( after class was being initted.) Everything has to be done after background being loaded)
    LoadGameInfo();
  }

  /// <summary>
	/// Initialise the Tutorial Titles of different stages, since a single tutorial with single goal will sharing the same tutString[0].hintTxt[]
	/// </summary>
	private void SetTutorialTitles()
    {
      tutorialTitles = new string[2];
      tutorialTitles[0] = "教學1 ：「出現顏色提示」時的判斷";
      tutorialTitles[1] = "教學2 ：「沒有顏色提示」時的判斷";

    }

    public void SetQuickRecapString()
    {
        quickRecapString = new string[2];

        quickRecapString[0] = "1. 當出現顏色提示時，\n請判斷文字的顏色是否跟牆的顏色相同。";
        quickRecapString[1] = "2. 當沒有顏色提示時，\n請判斷文字的意思是否跟牆的顏色相同。";
    }
    public string[] GetQuickRecapString()
    {
        return quickRecapString;
    }
	private void SetTutorialText()
    {
        // The size comes from tutorialGoalsCount, which is 2 only after Init. If Init has not run,
        // the count is 0 and the index assignments below throw.
        tutString = new TutStringGroup[tutorialGoalsCount];

      tutString[0] = new TutStringGroup();
      tutString[1] = new TutStringGroup();

      tutString[0].hintTxt = new string[8];
      tutString[1].hintTxt = new string[7];

      tutString[0].hintTxt[0] = "「升降機」是一款考驗<color=#F05B5BFF>靈活性</color>的遊戲。";
      tutString[0].hintTxt[1] = "請留意大廈外牆的顏色，現在是「<color=#0E74E3FF>藍色</color>」。";
      tutString[0].hintTxt[2] = "當「<color=#F05B5BFF>出現顏色提示</color>」時，\n你需要判斷升降機內「<color=#F05B5BFF>文字顏色</color>」是否與大廈<color=#F05B5BFF>牆身顏色</color>相同。";
      tutString[0].hintTxt[3] = "留意到嗎？你正在「<color=#0E74E3FF>藍色</color>」樓層，而字的顏色是「<color=#0E74E3FF>藍色</color>」！\n當升降機指示與牆身顏色<color=#F05B5BFF>配合</color>，請「<color=#F05B5BFF>點擊</color>」「✓」。";
      tutString[0].hintTxt[4] = "對了！現在請你再嘗試一次。";
      tutString[0].hintTxt[5] = "當「<color=#F05B5BFF>出現顏色提示</color>」時，\n你需要判斷升降機內「<color=#F05B5BFF>文字顏色</color>」是否與大廈牆身顏色相同。";
      tutString[0].hintTxt[6] = "留意到嗎？你正在「<color=#0E74E3FF>藍色</color>」樓層，而字的顏色是「<color=#24874CFF>綠色</color>」！\n當升降機指示與牆身顏色<color=#F05B5BFF>不配合</color>，請「<color=#F05B5BFF>點擊</color>」「X」。";
      tutString[0].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

      // The second tutorial has no opening line, so its pages are shifted down by one. The n-1
      // index maps the first tutorial's page numbers onto this array of 7.
      tutString[1].hintTxt[1-1] = "請留意大廈外牆的顏色，現在是「<color=#0E74E3FF>藍色</color>」。";
      tutString[1].hintTxt[2-1] = "當「<color=#F05B5BFF>沒有顏色提示</color>」時，\n你只需判斷升降機內「<color=#F05B5BFF>文字意思</color>」是否與大廈<color=#F05B5BFF>牆身顏色</color>相同。";
      tutString[1].hintTxt[3-1] = "留意到嗎？你正在「<color=#0E74E3FF>藍色</color>」樓層，而升降機內是一個「藍」字！\n當升降機指示與牆身顏色<color=#F05B5BFF>配合</color>，請「<color=#F05B5BFF>點擊</color>」「✓」。";
      tutString[1].hintTxt[4-1] = "對了！現在請你再嘗試一次。";
      tutString[1].hintTxt[5-1] = "當「<color=#F05B5BFF>沒有顏色提示</color>」時，\n你只需判斷升降機內「<color=#F05B5BFF>文字意思</color>」是否與大廈<color=#F05B5BFF>牆身顏色</color>相同。";
      tutString[1].hintTxt[6-1] = "留意到嗎？你正在「<color=#0E74E3FF>藍色</color>」樓層，而升降機內是一個「綠」字！\n當升降機指示與牆身顏色<color=#F05B5BFF>不配合</color>，請「<color=#F05B5BFF>點擊</color>」「X」。";
      tutString[1].hintTxt[7-1] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

    }

    /// <summary>
    /// Load Game Datas( after class was being initted.) Everything has to be done after background being loaded)
    /// </summary>
    private void LoadGameInfo() 
    {
        // gameSettings must already be loaded, which is why this runs last in SetTutorial.
        _gameChineseName = gameSettings.nameChinese;
    }
}
}
