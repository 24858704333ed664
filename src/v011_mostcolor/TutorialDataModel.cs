/*
 * Holds the data for a single-round tutorial. Init sets the goal counts, and SetTutorial then
 * fills in the title, the four hint lines for that round and the game's Chinese name from
 * gameSettings. Init must come first, because SetTutorialText sizes tutString by the goal count
 * summed there.
 */
using UnityEngine;

namespace v011_mostcolor {
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {
        public TutStringGroup[] tutString;
        int tutorialGoalsCount;

        public TutorialDataModel () : base() {
        }

        public void Init () {
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };
            tutorialGoalsCount = 0;

            // Sums the goals of all rounds. With { 1 } the count is 1, which gives tutString one
            // group.
            for (int i = 0; i < totalList.Length; i++) {
                tutorialGoalsCount += totalList[i];
            }
        }

        public void SetTutorial () {
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
		}

		void SetTutorialTitles () {
			tutorialTitles = new string[1];
			tutorialTitles[0] = "教學1 ：點擊「最多顏色」教學";
		}

        /// <summary>
        /// SetTutorial does not call this method, so it has to be called on its own.
        /// </summary>
        public void SetQuickRecapString () {
            quickRecapString = new string[1];
            quickRecapString[0] = "1. 你需要「點擊」電視屏幕中，\n出現最多一種顏色的色格來進行維修。";
        }

        public string[] GetQuickRecapString () {
            return quickRecapString;
        }

        /// <summary>
        /// Sets the tutorial TextMessageToShow.
        /// </summary>
        void SetTutorialText () {
            // The assignment to tutString[0] below needs a goal count of at least 1.
            tutString = new TutStringGroup[tutorialGoalsCount];

            //Round0 (Tutorial Section)
            tutString[0] = new TutStringGroup();
            tutString[0].hintTxt = new string[4];
            // The hint lines use rich-text colour tags to highlight key words.
            tutString[0].hintTxt[0] = "「彩色電視」是一款考驗<color=#F05B5BFF>視覺空間</color>的遊戲。";
            tutString[0].hintTxt[1] = "在畫面中央的電視出現了雜亂的色格。\n一種是「<color=#0BB9B5FF>藍色</color>」，另一種是「<color=#F4642FFF>橙色</color>」。";
            tutString[0].hintTxt[2] = "留意到嗎？<color=#F4642FFF>橙色</color>色格的<color=#F05B5BFF>數量最多</color>！\n請「<color=#F05B5BFF>點擊</color>」數量<color=#F05B5BFF>最多</color>的顏色色格。";
            tutString[0].hintTxt[3] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        #region Load Game Info
        /// <summary>
        /// Loads the properties of the game SO(ScriptableObject) and store the info into game data model
        /// </summary>
        void LoadGameInfo () {
            _gameChineseName = gameSettings.nameChinese;
        }
        #endregion

        #region TutorialData Structure Setting
        [System.Serializable]
        public class TutStringGroup {
            public string[] hintTxt;
        }
        #endregion
    }
}
