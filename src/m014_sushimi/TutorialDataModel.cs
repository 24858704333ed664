/*
 * Supplies the sushi game's tutorial content. Init sets the goal and level arrays and counts the
 * goals. SetTutorial then fills in the title, the hint strings and the game's Chinese name, mostly
 * in fields from the base class, and Init must run before it because the hint array is sized from
 * that count.
 */
using System;
using UnityEngine;

namespace m014_sushimi {
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {
        #region Tutorial
            #region TutString
            /// <summary>
            /// One group of hint lines per tutorial goal, filled in by SetTutorialText.
            /// </summary>
            public TutStringGroup[] tutString;
            
            [System.Serializable]
            public class TutStringGroup{
                public string[] hintTxt;
            }

            #endregion

        /// <summary>
        /// Sum of the totalList entries; it sets the length of tutString.
        /// </summary>
        private int tutorialGoalsCount;
        #endregion

        public TutorialDataModel() {
            
        }

        #region Tutorial
        /// <summary>
        /// With totalList = {1}, the loop adds 1 once, so tutorialGoalsCount is 1.
        /// </summary>
        public void Init() {
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };

            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++) {
                tutorialGoalsCount = tutorialGoalsCount + totalList[i];
            }
        }
       
        public void SetTutorial() {
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }
        
        private void SetTutorialTitles() {
            tutorialTitles = new string[1];
            tutorialTitles[0] = "教學1 ：「不能重覆」同款壽司";
        }
        /// <summary>
        /// SetTutorial does not call this, so GetQuickRecapString returns whatever quickRecapString
        /// held until this method runs.
        /// </summary>
        public void SetQuickRecapString() {
            quickRecapString = new string[2];
            quickRecapString[0] = "1. 請點選不同的食品，每款食品只能點選一次。";
            quickRecapString[1] = "2. 若點選重複的食品，關卡即結束。";
        }
        public string[] GetQuickRecapString() {
            return quickRecapString;
        }

        #region Tutorial Text
        private void SetTutorialText() {
            // If Init has not run, the count is 0, the array is empty and the write to index 0
            // throws IndexOutOfRangeException. The hints use Unity rich-text color tags.
            tutString = new TutStringGroup[tutorialGoalsCount];
            tutString[0] = new TutStringGroup();
            tutString[0].hintTxt = new string[7];
            tutString[0].hintTxt[0] = "「迴轉壽司」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。";
            tutString[0].hintTxt[1] = "你可以在畫面的輸送帶上隨意選擇你喜愛的壽司款式，\n但「<color=#F05B5BFF>不能重複</color>」選擇一樣的壽司。";
            tutString[0].hintTxt[2] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>炸蝦壽司</color>」。";
            tutString[0].hintTxt[3] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>三文魚壽司</color>」。";
            tutString[0].hintTxt[4] = "留意到嗎？這一件「<color=#F05B5BFF>炸蝦壽司</color>」我們已經有點選過了，\n所以請「<color=#F05B5BFF>不要點擊</color>」。";
            tutString[0].hintTxt[5] = "現在，請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>丸子串</color>」。";
            tutString[0].hintTxt[6] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

        }
        #endregion

        /// <summary>
        /// gameSettings must be assigned before SetTutorial reaches this call.
        /// </summary>
        private void LoadGameInfo(){
            _gameChineseName = gameSettings.nameChinese;    
        }
        
        #endregion
    }

}
