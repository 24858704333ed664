/*
 * Supplies the text for a single tutorial: its title, the hint lines of each step, and a two-line
 * quick recap. Init must run before SetTutorial. Init sets totalList to {1} and sums it into
 * tutorialGoalsCount, which sizes tutString. SetTutorial then fills the titles and hints and
 * copies the game's Chinese name from gameSettings. The recap is set by its own call, and
 * GetQuickRecapString returns null until that call.
 */
using System;
using UnityEngine;

namespace m015_correctcolor
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
        public TutStringGroup[] tutString;

        private int tutorialGoalsCount;

        public TutorialDataModel()
        {

        }
        /// <summary>
        /// tutorialGoalsCount is the sum of totalList. With {1}, the sum is 1, which gives one
        /// tutorial goal.
        /// </summary>
        public void Init()
        {
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };
            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
            }
        }

        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();

            GetGameInfo();
        }
        void SetTutorialTitles()
        {
            // The array length is the number of tutorials, here 1, matching the single entry in
            // totalList.
            tutorialTitles = new string[1]; //tutorial number
            tutorialTitles[0] = "教學1 ：記憶燈泡「原本顏色」的位置";    //first tutorial
        }

        public void SetQuickRecapString()
        {
            quickRecapString = new string[2];
            quickRecapString[0] = "1. 請記住畫面中燈泡的顏色。";
            quickRecapString[1] = "2. 一段時間後，所有燈泡會轉成相同顏色，\n你需要點選跟原本顏色相同的燈泡。";
        }
        /// <summary>
        /// Returns null until SetQuickRecapString has been called.
        /// </summary>
        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        /// <summary>
        /// Sizes tutString from tutorialGoalsCount but fills only index 0. If Init has not run, the
        /// count is 0 and tutString[0] throws IndexOutOfRangeException.
        /// </summary>
        void SetTutorialText()
        {
            tutString = new TutStringGroup[tutorialGoalsCount];

            tutString[0] = new TutStringGroup();
            tutString[0].hintTxt = new string[] {
                "「變色燈泡」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。",
                "在畫面上，會隨機掉下多個不同顏色的燈泡。",
                "請你細心<color=#F05B5BFF>記憶著每個燈泡的顏色</color>，\n當過了特定時間，所有燈泡便會轉變成同一顏色。",
                "留意到嗎？現在所有燈泡都變成了「<color=#6F98E3FF>藍色</color>」。",
                "還記得全部「<color=#6F98E3FF>藍色</color>」燈泡的位置嗎？\n請你「<color=#F05B5BFF>點擊</color>」原本是<color=#6F98E3FF>藍色</color>的燈泡吧。",
                "還記得全部「<color=#6F98E3FF>藍色</color>」燈泡的位置嗎？\n請你「<color=#F05B5BFF>點擊</color>」原本是<color=#6F98E3FF>藍色</color>的燈泡吧。",
                "做得好!你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>"
            };
        }

        /// <summary>
        /// Requires gameSettings to be set before SetTutorial runs.
        /// </summary>
        private void GetGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
