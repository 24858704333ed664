/*
 * Supplies the tutorial text for the memory card game. Init fills the level lists and derives
 * tutorialGoalsCount as the sum of totalList. SetTutorial then builds the title, the per-goal hint
 * strings and the game name from gameSettings. Init must run before SetTutorial, because
 * SetTutorialText sizes tutString from tutorialGoalsCount and writes index 0, which fails while
 * the count is still zero.
 */
using System;
using UnityEngine;

namespace m006_memorycard
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        public TutStringGroup[] tutString;
        private int tutorialGoalsCount;
        public void Init()
        {
                totalList = new int[]{1};
    		tutLevelList = new int[]{1};
    		tutorialGoalsCount = 0;
    		// With totalList = {1}, the sum is 1, which gives exactly one hint group.
    		for (int i = 0; i < totalList.Length; i++) {
    			tutorialGoalsCount += totalList[i];
    		}
        }
        public void SetTutorial()
        {
    		SetTutorialTitles();
    		SetTutorialText();
    		LoadGameInfo();
        }
        void SetTutorialTitles(){
    		tutorialTitles = new string[1];
    		tutorialTitles[0] = "教學1 ：記憶咭牌位置";
        }

        /// <summary>
        /// SetTutorial does not call this, so GetQuickRecapString returns whatever this method last
        /// stored.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[3];
            quickRecapString[0] = "1.\n憑記憶點選「植物」的咭牌，不要點選「火」的咭牌。";
            quickRecapString[1] = "2.如點選了「火」的咭牌，遊戲便會完結。";
            quickRecapString[2] = "3.如能連續點選相同的「植物」可獲取更多分數。";
        }

        public string[] GetQuickRecapString()
        {

            return quickRecapString;
        }

        void SetTutorialText(){
    		tutString = new TutStringGroup[tutorialGoalsCount];
    		tutString [0] = new TutStringGroup ();
    		// The array holds exactly nine entries, so a new hint needs both a larger size here
    		// and a new assignment below.
    		tutString [0].hintTxt = new string[9];
            tutString[0].hintTxt[0] = "「記憶森林」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。";
            tutString[0].hintTxt[1] = "請你記著「火焰」咭牌的位置，\n<color=#F05B5BFF>千萬不可以</color>點擊它。";
            tutString[0].hintTxt[2] = "要順利<color=#F05B5BFF>升級</color>，你需要先翻開<color=#F05B5BFF>相同圖案</color>的咭牌，\n然後再翻開另一款圖案的咭牌。";
            tutString[0].hintTxt[3] = "若你已記好咭牌的位置，\n你可以「<color=#F05B5BFF>點擊</color>」遊戲畫面，將咭牌反轉。\n<color=#F05B5BFF>注意：咭牌亦會在特定時間內自動反轉。</color>";
            tutString[0].hintTxt[4] = "現在，請你先「<color=#F05B5BFF>點擊</color>」樹葉圖案咭牌。";
            tutString[0].hintTxt[5] = "現在，請你再「<color=#F05B5BFF>點擊</color>」其他的樹葉圖案咭牌。";
            tutString[0].hintTxt[6] = "然後，請你「<color=#F05B5BFF>點擊</color>」松果圖案的咭牌。";
            tutString[0].hintTxt[7] = "現在，請你再「<color=#F05B5BFF>點擊</color>」其他的松果圖案咭牌。";
            tutString[0].hintTxt[8] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }
    	void LoadGameInfo(){
    		_gameChineseName 	= gameSettings.nameChinese;
    	}

        /// <summary>
        /// Marked Serializable so Unity can store and show tutString arrays in the inspector.
        /// </summary>
        [Serializable]
		public class TutStringGroup
		{
			public string[] hintTxt;
		}
    }
}
