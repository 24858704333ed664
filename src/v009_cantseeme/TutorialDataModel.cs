/*
 * Supplies the tutorial content: five tutorial titles, their pages of hint text and a one-line
 * quick recap, plus the game's display name from gameSettings. Init must run before SetTutorial,
 * because SetTutorialText sizes tutString from the count Init computes and the titles read
 * tutLevelList. SetQuickRecapString is not called by SetTutorial, so the recap is built only when
 * it is called separately.
 */
using UnityEngine;
namespace v009_cantseeme
{
public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
{
	/// <summary>
	/// Sum of totalList, used as the number of tutorial groups.
	/// </summary>
	int tutorialGoalsCount;

	public TutorialDataModel(){
	}

	public void Init()
	{
		// Each tutorial contributes one goal, so the sum here is 5. SetTutorialText fills exactly
		// indices 0 to 4, so a smaller sum makes it throw and a larger one leaves trailing null
		// groups.
		totalList = new int[5]{1,1,1,1,1}; //total = 5
		// Level at which each tutorial applies. Entries 1 to 4 are inserted into the titles, but
		// the hint texts carry their level numbers as fixed text, so changing this array does not
		// update them.
		tutLevelList = new int[5]{1, 11, 16, 21, 26};
		tutorialGoalsCount = 0;
		for(int i=0; i<totalList.Length; i++){
			tutorialGoalsCount += totalList[i];
		}
	}


    public void SetTutorial()
    {
        SetTutorialTitles();
        SetTutorialText();
        LoadGameInfo();
    }

    void SetTutorialTitles()
    {
        // The first title has no level number; the other four append tutLevelList[1] to
        // tutLevelList[4].
        tutorialTitles = new string[5]{ "教學1 ：「顏色」及「形狀」分辨", "教學2 ：難度等級" + tutLevelList[1] + "：「雙重顏色」分辨", "教學3 ：難度等級" + tutLevelList[2] + "：「花紋」分辨", "教學4 ：難度等級" + tutLevelList[3] + "：「傘頂形狀」分辨", "教學5 ：難度等級" + tutLevelList[4] + "：「轉向」分辨"};
    }

    public void SetQuickRecapString(){
        quickRecapString = new string[1];
        quickRecapString[0] = "1. 在限時內，根據提示內顏色、傘項、花紋、\n形狀及轉向，點選相應的傘。";
    }

    public string[] GetQuickRecapString(){
        return quickRecapString;
    }

	/// <summary>
	/// One group of hint lines per tutorial, indexed like tutorialTitles.
	/// </summary>
	public TutStringGroup[] tutString;

	/// <summary>
	/// Serializable so that Unity can serialize the nested arrays inside the public tutString
	/// field.
	/// </summary>
	[System.Serializable]
	public class TutStringGroup
	{
		public string[] hintTxt;
	}

	/// <summary>
	/// Builds five groups with 9, 5, 5, 5 and 6 hint lines, and each array's size must match the
	/// lines assigned below it. The strings use Unity rich-text color tags and \n line breaks.
	/// </summary>
	void SetTutorialText()
	{
        tutString = new TutStringGroup[tutorialGoalsCount];
		tutString[0] = new TutStringGroup();
		tutString[1] = new TutStringGroup();
		tutString[2] = new TutStringGroup();
		tutString[3] = new TutStringGroup();
		tutString[4] = new TutStringGroup();

		tutString[0].hintTxt = new string[9];
		tutString[1].hintTxt = new string[5];
		tutString[2].hintTxt = new string[5];
		tutString[3].hintTxt = new string[5];
		tutString[4].hintTxt = new string[6];

		tutString[0].hintTxt [0] = "「下雨天」是一款考驗<color=#F05B5BFF>視覺空間</color>的遊戲。";
		tutString[0].hintTxt [1] = "當遊戲開始，畫面會出現各款不同的雨傘。";
		tutString[0].hintTxt [2] = "你需要按照畫面上方的「提示」，\n找出正確特徵的雨傘。";
		tutString[0].hintTxt [3] = "現在提示要求點選「<color=#4C9C84FF>綠色</color>」雨傘，\n請你「<color=#F05B5BFF>點擊</color>」一下「<color=#4C9C84FF>綠色</color>」雨傘。";
		tutString[0].hintTxt [4] = "對了！做得好！接下來請你嘗試新的規則吧！";
		tutString[0].hintTxt [5] = "畫面上出現了3把雨傘。";
		tutString[0].hintTxt [6] = "提示要求點選「<color=#F05B5BFF>六角形</color>」的雨傘。";
		tutString[0].hintTxt [7] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>六角形</color>」雨傘確定。";
		tutString[0].hintTxt [8] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

		tutString[1].hintTxt [0] = "恭喜你！你已經在「下雨天」中達到<color=#F05B5BFF>難度等級11</color>。\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>雙重顏色</color>」分辨。";
		tutString[1].hintTxt [1] = "畫面上出現了3把雨傘。";
		tutString[1].hintTxt [2] = "現在，提示顯示「<color=#4C9C84FF>綠色</color>」及「<color=#5497C4FF>藍色</color>」。";
		tutString[1].hintTxt [3] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#4C9C84FF>綠色</color>」混搭「<color=#5497C4FF>藍色</color>」的雨傘。";
		tutString[1].hintTxt [4] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

		tutString[2].hintTxt [0] = "恭喜你！你已經在「下雨天」中達到<color=#F05B5BFF>難度等級16</color>。\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>花紋</color>」分辨。";
		tutString[2].hintTxt [1] = "畫面上出現了3把雨傘。";
		tutString[2].hintTxt [2] = "現在，提示中出現「<color=#F05B5BFF>圓點</color>」花紋。";
		tutString[2].hintTxt [3] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>圓點</color>」花紋雨傘確定。";
		tutString[2].hintTxt [4] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

		tutString[3].hintTxt [0] = "恭喜你！你已經在「下雨天」中達到<color=#F05B5BFF>難度等級21</color>。\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>傘頂形狀</color>」分辨。";
		tutString[3].hintTxt [1] = "畫面上出現了3把雨傘。";
		tutString[3].hintTxt [2] = "現在，提示中出現「<color=#F05B5BFF>花形傘頂</color>」的形狀。";
		tutString[3].hintTxt [3] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>花形傘頂</color>」的雨傘確定。";
		tutString[3].hintTxt [4] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

		tutString[4].hintTxt [0] = "恭喜你！你已經在「下雨天」中達到<color=#F05B5BFF>難度等級26</color>。\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>轉向</color>」分辨。";
		tutString[4].hintTxt [1] = "<color=#F05B5BFF>註：如果提示中沒有出現「轉向」提示，\n即是要求點選沒有旋轉的雨傘。</color>";
		tutString[4].hintTxt [2] = "畫面上出現了3把雨傘。";
		tutString[4].hintTxt [3] = "現在，提示中出現「<color=#F05B5BFF>向左轉</color>」花紋。";
		tutString[4].hintTxt [4] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>向左轉</color>」的雨傘確定。";
		tutString[4].hintTxt [5] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

	}

    /// <summary>
    /// Copies the Chinese name from gameSettings, which must already be set when SetTutorial runs.
    /// </summary>
    void LoadGameInfo(){
        _gameChineseName = gameSettings.nameChinese;
    }
}
}
