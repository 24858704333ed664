/*
 * Supplies the tutorial content for the antonym game: one tutorial goal, its title, a quick-recap
 * line and hint lines shown step by step. Init must run before SetTutorial, since SetTutorialText
 * sizes tutString by tutorialGoalsCount; with the count still 0 the array is empty and writing
 * tutString[0] throws IndexOutOfRangeException.
 */
using ELLEVO;
using UnityEngine;

namespace l002_antonym {
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {

        public TutorialDataModel.TutStringGroup[] tutString;
        [System.Serializable]
        public class TutStringGroup {
            public string[] hintTxt;
        }

        int tutorialGoalsCount = 0;

        /// <summary>
        /// tutorialGoalsCount is the sum of totalList, here {1} giving 1; adding a goal means
        /// extending totalList and filling the matching tutString slot.
        /// </summary>
        public void Init() {
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };

            tutorialGoalsCount = 0;
            for(int j = 0; j < totalList.Length; j++) {
                tutorialGoalsCount += totalList[j];
            }
        }

        public void SetTutorial() {
            SetTutorialTitles();
            SetTutorialText();

            LoadGameInfo();
        }

        private void SetTutorialTitles() {
            tutorialTitles = new string[1] {
                "教學1 ：「相反詞」配對教學"
            };
        }

        /// <summary>
        /// SetTutorial does not call this, so the recap is set separately before
        /// GetQuickRecapString returns it.
        /// </summary>
        public void SetQuickRecapString() {
            quickRecapString = new string[1] {
                "1. 點選意思相反的氣泡以將氣泡擊破。"
            };
        }

        public string[] GetQuickRecapString() {
            return quickRecapString;
        }

        private void SetTutorialText() {
            tutString = new TutStringGroup[tutorialGoalsCount];
            // l002 "Antonyms"

            // ##1-1 ## interactive tutorial (introduction)
            tutString[0] = new TutStringGroup();
            // Seven hint lines for goal 0, keeping rich-text color tags and \n line breaks inside
            // the strings.
            tutString[0].hintTxt = new string[]{
                "「泡泡配對」是一款考驗<color=#F05B5BFF>語文能力</color>的遊戲。",
                "畫面會浮起文字泡泡。\n一種是「<color=#97DBD3FF>藍色</color>」，另一種是「<color=#FFB76BFF>橙色</color>」。",
                "你需要找出兩個<color=#F05B5BFF>意思相反</color>，\n而且是一個「<color=#97DBD3FF>藍色</color>」配搭一個「<color=#FFB76BFF>橙色</color>」的泡泡。",
                "先「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>大</color>」字，\n你會看到「大」字的泡泡有一個光圈，代表正等待配對。",
                "再「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>小</color>」字。\n<color=#F05B5BFF>註: 如果你覺得選擇錯誤，可以再次點擊有光圈的泡泡取消。</color>",
                "對了! 但請注意，如果<color=#F05B5BFF>配對錯誤</color>，泡泡會<color=#F05B5BFF>變大</color>。\n若畫面被泡泡<color=#F05B5BFF>填滿</color>，遊戲會被<color=#F05B5BFF>強制結束</color>。",
                "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>"
            };
        }


        private void LoadGameInfo() {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
