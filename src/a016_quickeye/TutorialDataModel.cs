/*
 * Supplies tutorial settings and text for the game. Init sets up two tutorials, one goal each,
 * opened at levels 1 and 13, and SetTutorial then fills the titles, hint text and the game's
 * display name. Init must come first, because SetTutorialText sizes tutString from the goal count
 * that Init computes. The quick recap lines are filled separately by SetQuickRecapString.
 */
using UnityEngine;

namespace a016_quickeye
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
        public TutStringGroup[] tutString;
        int tutorialGoalsCount;
        public void Init()
        {
            totalList = new[] { 1, 1 };
            tutLevelList = new[] { 1, 13 };
            tutorialGoalsCount = 0;
            // Sums the goals per tutorial, here 1 + 1 = 2, which becomes the length of tutString.
            for (int i = 0; i < totalList.Length; i++)
            {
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
            tutorialTitles = new string[2];
            tutorialTitles[0] = "教學1 ：採集「正確蜂蜜」";
            tutorialTitles[1] = "教學2 ：難度等級13：趕走「蜂鳥」";
        }

        public void SetQuickRecapString()
        {
            quickRecapString = new string[3];
            quickRecapString[0] = "1. 蜂蜜存量會隨時間減少，\n你需要採集蜂蜜以作補充。";
            quickRecapString[1] = "2. 點擊與蜂巢數字相同的蜂格可補充蜂蜜。";
            quickRecapString[2] = "3. 蜂鳥會隨機在蜂巢附近出現，並偷吃蜂蜜。\n點擊一下蜂鳥可趕走牠。";
        }

        /// <summary>
        /// Returns the same array, not a copy, so changes made by callers show here.
        /// </summary>
        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        void SetTutorialText()
        {
            // Slots 0 and 1 are written directly, so the goal count must be at least 2. With the
            // count left at 0 the array is empty and the first write throws
            // IndexOutOfRangeException.
            tutString = new TutStringGroup[tutorialGoalsCount];

            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();

            // The first tutorial has six hint lines and the second has four; the color tags are
            // rich-text markup for the UI Text.
            tutString[0].hintTxt = new string[6];
            tutString[1].hintTxt = new string[4];

            tutString[0].hintTxt[0] = "「採蜂蜜」是一款考驗<color=#F05B5BFF>專注力</color>的遊戲。";
            tutString[0].hintTxt[1] = "畫面上有一堆蜂格。蜂格上會出現不同數字。";
            tutString[0].hintTxt[2] = "這是蜂巢的蜂蜜存量，蜂蜜會隨時間<color=#F05B5BFF>持續減少</color>，\n你需要在畫面下方採集蜂蜜以作補充。\n<color=#F05B5BFF>(註：當蜂蜜存量為沒有蜂蜜時，遊戲便會結束。)</color>";
            tutString[0].hintTxt[3] = "請注意，蜂巢需要採集寫有數字「<color=#F05B5BFF>2</color>」的蜂蜜。";
            tutString[0].hintTxt[4] = "留意到嗎？其中一個蜂格有數字「2」的蜂蜜，\n請「<color=#F05B5BFF>點擊</color>」數字「<color=#F05B5BFF>2</color>」的蜂格補充蜂蜜。";
            tutString[0].hintTxt[5] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            tutString[1].hintTxt[0] = "恭喜你！你已經在「採蜂蜜」達到<color=#F05B5BFF>難度等級13</color>。\n由這個等級開始，您將會遇到一個新挑戰：「<color=#F05B5BFF>蜂鳥</color>」。";
            tutString[1].hintTxt[1] = "蜂鳥會隨機在蜂巢附近出現，並偷吃蜂蜜。";
            tutString[1].hintTxt[2] = "如果不趕走牠，蜂蜜存量會減少得更快，\n請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>蜂鳥</color>」趕走牠。";
            tutString[1].hintTxt[3] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }
        void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
