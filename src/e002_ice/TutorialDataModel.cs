/*
 * Supplies the game's tutorial content. Init fixes how many tutorials there are, and SetTutorial
 * then fills in the titles, the hint lines for each tutorial and the game's display name from
 * settings. Init must run first, since SetTutorialText sizes its array from the count Init
 * computes.
 */
using UnityEngine;

namespace e002_ice
{
    /// <summary>
    /// Tutorial data container + helper methods
    /// </summary>
    public class TutorialDataModel : TutorialDataModelBase< TutorialDataModel >
    {
        public RectTransform hintBox;
        
        /// <summary>
        /// Serializable so the hint groups can be shown and edited in the Inspector; each group
        /// holds one tutorial's hint lines.
        /// </summary>
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
        
        public TutStringGroup[] tutString;

        //total number of tutorials to play
        private int tutorialGoalsCount;		
        public TutorialDataModel()
        {
        }
        public void Init()
		{
            // One group of 2 tutorials, so the loop below sums tutorialGoalsCount to 2.
            totalList = new int[] { 2 };
            tutLevelList = new int[] { 1, 1 };
            tutorialGoalsCount = 0;
            for(int i=0;i<totalList.Length;i++)
			{
                tutorialGoalsCount = tutorialGoalsCount + totalList[i];
            }
        }

        /// <summary>
        /// The quick-recap lines are not set here; SetQuickRecapString is called separately.
        /// </summary>
        public void SetTutorial()
        {
            SetTutorialTitles();         
            SetTutorialText();
            LoadGameInfo();
        }

        void SetTutorialTitles()
        {
            tutorialTitles = new string[2];
            tutorialTitles[0] = "教學1 ：「點擊冰塊」作答";
            tutorialTitles[1] = "教學2 ：「炸彈」冰塊";

        }
        
        /// <summary>
        /// Three recap lines; GetQuickRecapString returns whatever this method last stored.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[3];
            quickRecapString[0] = "1. 根據上方的算式，\n點選含正確答案的冰粒，從而將冰粒擊破。";
            quickRecapString[1] = "2. 如正確點選有特別圖案的冰粒，\n爆破效果將會加強。";
            quickRecapString[2] = "3. 如冰粒疊至高於警界線，遊戲便會完結。";
        }
        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }
        
        /// <summary>
        /// Builds two groups with 8 and 7 lines. The hard-coded indices 0 and 1 need
        /// tutorialGoalsCount to be at least 2, which holds after Init. The lines use rich-text
        /// color tags and \n breaks, so they rely on rich-text rendering where they are shown.
        /// </summary>
        void SetTutorialText()
        {
        	tutString = new TutStringGroup[tutorialGoalsCount];

            tutString[0] = new TutStringGroup();tutString[1] = new TutStringGroup();

            tutString[0].hintTxt = new string[8];tutString[1].hintTxt = new string[7];

            tutString[0].hintTxt[0] = "「雪地破冰」是一款考驗<color=#F05B5BFF>執行力</color>的遊戲。";
            tutString[0].hintTxt[1] = "遊戲過程中，數字冰塊會從上方掉下。\n若冰塊<color=#F05B5BFF>堆疊至頂</color>，遊戲便會<color=#F05B5BFF>結束</color>。";
            tutString[0].hintTxt[2] = "在畫面下方，會出現一條<color=#F05B5BFF>算式</color>。\n你需要計算出算式的答案：<color=#F05B5BFF>4+6=10</color>";
            tutString[0].hintTxt[3] = "請你在冰塊之中找出正確答案的冰塊。\n請「<color=#F05B5BFF>點擊</color>」寫有<color=#F05B5BFF>數字1</color>的冰塊。";
            tutString[0].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」寫有<color=#F05B5BFF>數字0</color>的冰塊。";
            tutString[0].hintTxt[5] = "答對了！當你答對題目，冰塊會消失。";
            tutString[0].hintTxt[6] = "<color=#F05B5BFF>註: 如果你發現選擇錯誤，\n可以點擊題目右邊的交叉按鈕，消除錯誤的數字。</color>";
            tutString[0].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            tutString[1].hintTxt[0] = "除了一般的冰塊之外，\n你會發現當中會有一種特別的「<color=#F05B5BFF>炸彈冰塊</color>」。";
            tutString[1].hintTxt[1] = "如果算式的答案包含了與「<color=#F05B5BFF>炸彈冰塊</color>」一樣的數字，\n你可以用它來引爆更多冰塊！";
            tutString[1].hintTxt[2] = "請計算出算式的答案：<color=#F05B5BFF>7+5=12</color>";
            tutString[1].hintTxt[3] = "請你在冰塊之中找出正確答案的冰塊。\n請「<color=#F05B5BFF>點擊</color>」寫有<color=#F05B5BFF>數字1</color>的冰塊。";
            tutString[1].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」寫有<color=#F05B5BFF>數字2</color>的炸彈冰塊。";
            tutString[1].hintTxt[5] = "留意到嗎？炸彈冰塊將四周的冰塊消除了！";
            tutString[1].hintTxt[6] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
        
    }
}
