/*
 * Sets up the game's two tutorials. Init fixes the per-tutorial goal counts and the levels where
 * they appear. SetTutorial then fills the titles, hint texts and game name. Init must come first,
 * because the titles read tutLevelList and the hint array is sized from the summed goal count.
 */
using ELLEVO;
using UnityEngine;

namespace a013_dropcard
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }

        public TutStringGroup[] tutString;

        private int tutorialGoalsCount;

        public TutorialDataModel():base() { }

        public void Init()
        {
            // Each tutorial counts one goal, and tutLevelList holds the levels where they appear:
            // 1 and 11.
            totalList = new int[2] { 1, 1 };
            tutLevelList = new int[2] { 1, 11 };

            tutorialGoalsCount = 0;
            // Sums totalList: {1, 1} gives 2. SetTutorialText writes to indexes 0 and 1, so the
            // sum must stay at least 2.
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount = tutorialGoalsCount + totalList[i];
            }

        }

        public void SetTutorial()
        {

            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();

        }

        private void SetTutorialTitles()
        {
            tutorialTitles = new string[2];

            tutorialTitles[0] = "教學1 ：「點擊」提示要求的底片";
            // The level number is read from tutLevelList[1], while tutString[1].hintTxt[0] writes
            // 11 as literal text, so the two must be changed together.
            tutorialTitles[1] = "教學2 ：難度等級" + tutLevelList[1] + "\n「點擊」所有提示要求的底片";

        }

        /// <summary>
        /// SetTutorial does not call this, so it has to be called separately before
        /// GetQuickRecapString returns these lines.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[2];

            quickRecapString[0] = "1. 畫面上方提示要求的菲林底片，\n分別會有「顏色」及「圖案」的要求。";
            quickRecapString[1] = "2. 你需要「點擊」畫面上方提示的菲林底片。";
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        private void SetTutorialText()
        {
            tutString = new TutStringGroup[tutorialGoalsCount];

            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();


            // Eight hints for the first tutorial and five for the second. The color tags are
            // rich-text markup inside the strings.
            tutString[0].hintTxt = new string[8];
            tutString[1].hintTxt = new string[5];

            tutString[0].hintTxt[0] = "「昔日光影」是一款考驗<color=#F05B5BFF>專注力</color>的遊戲。";
            tutString[0].hintTxt[1] = "當遊戲開始後，畫面上會有多條菲林在不斷捲動。";
            tutString[0].hintTxt[2] = "畫面上方出現了一個「<color=#4098C7FF>藍色</color>」的提示，\n代表你需要找出菲林上同樣是「<color=#4098C7FF>藍色</color>」的底片。";
            tutString[0].hintTxt[3] = "請「<color=#F05B5BFF>點擊</color>」一下「<color=#4098C7FF>藍色</color>」底片。";
            tutString[0].hintTxt[4] = "做得好！接下來會出現另一種提示。";
            tutString[0].hintTxt[5] = "畫面上方出現了一個「<color=#F05B5BFF>四葉草</color>」的圖案提示，\n代表你需要找出菲林上同樣有「<color=#F05B5BFF>四葉草</color>」圖案的底片。";
            tutString[0].hintTxt[6] = "請「<color=#F05B5BFF>點擊</color>」一下有「<color=#F05B5BFF>四葉草</color>」圖案的底片。";
            tutString[0].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";


            tutString[1].hintTxt[0] = "恭喜你！你已經在遊戲「昔日光影」中達到<color=#F05B5BFF>難度等級11</color>。\n由這個難度開始你將會遇到一個新挑戰：「<color=#F05B5BFF>多種要求</color>」。";
            tutString[1].hintTxt[1] = "畫面上方同時出現了兩個提示：「<color=#4098C7FF>藍色</color>」和「<color=#F05B5BFF>樹葉</color>」圖案，\n代表你需要找出一格底片上<color=#F05B5BFF>同時符合所有要求</color>的底片。";
            tutString[1].hintTxt[2] = "雖然第一張和第二張底片是「<color=#4098C7FF>藍色</color>」，\n但是底片上的<color=#F05B5BFF>圖案與提示不相同</color>，\n因此並<color=#F05B5BFF>不符合所有提示要求</color>。";
            tutString[1].hintTxt[3] = "請「<color=#F05B5BFF>點擊</color>」符合所有要求的底片。";
            tutString[1].hintTxt[4] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

        }

        private void LoadGameInfo()
        {
            // Copies the Chinese game name from gameSettings.
            _gameChineseName = gameSettings.nameChinese;
        }

    }
}
