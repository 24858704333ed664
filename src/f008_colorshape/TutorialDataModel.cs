/*
 * Supplies the colour-shape game's tutorial content: titles, step-by-step hint lines, recap lines
 * and the game's Chinese name. Init declares two tutorials in totalList and tutLevelList and sums
 * their goals into tutorialGoalsCount. SetTutorial then builds the titles and hint text and reads
 * the name from gameSettings, so Init must run first. Quick recap lines are filled separately by
 * SetQuickRecapString.
 */
using UnityEngine;
using ELLEVO;

namespace f008_colorshape
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [System.Serializable]
        public class TutStringGroup
        {
            /// <summary>
            /// One line per tutorial step, indexed in the order the steps are shown.
            /// </summary>
            public string[] hintTxt;
        }

        public TutStringGroup[] tutString;

        int tutorialGoalsCount;

        public void Init()
        {
            // Each tutorial has one goal, so tutorialGoalsCount comes to 1 + 1 = 2.
            totalList = new int[]{ 1,1 };
            tutLevelList = new int[]{ 1,5 };

            tutorialGoalsCount = 0;
            for(int i=0;i<totalList.Length;i++)
            {
                tutorialGoalsCount += totalList[i];
            }
        }

        public void SetTutorial()
        {
            // Titles must be set after Init, because the second title reads tutLevelList.
            SetTutorialTitles ();
            SetTutorialText ();
            LoadGameInfo ();
        }

        private void SetTutorialTitles()
        {
            tutorialTitles = new string[2];
            tutorialTitles [0] = "教學1 ：「顏色」和「形狀」的配合";
            // Embeds tutLevelList[1], which Init sets to 5, as the difficulty level in the title.
            tutorialTitles [1] = "教學2 ：難度等級" + tutLevelList[1] + "：「漏電」狀態";
        }

        public void SetQuickRecapString()
        {
            // SetTutorial does not call this, and GetQuickRecapString returns the field as it
            // stands, so this must run first to get these three lines.
            quickRecapString = new string[3];
            quickRecapString [0] = "1. 記住左右兩邊電線上的圖案，\n他們各自代表不同的得分條件。";
            quickRecapString [1] = "2. 點擊電線桿中央來切換圖案，\n以配合出現的圖案的條件獲得分數。";
            quickRecapString [2] = "3. 當圖案接觸電球，圖案的形狀和顏色會一起改變。";
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        private void SetTutorialText()
        {
            // The array is sized by tutorialGoalsCount, but slots 0 and 1 are filled by fixed
            // index, so totalList must sum to at least 2.
            tutString = new TutStringGroup[ tutorialGoalsCount ];
            tutString [0] = new TutStringGroup ();
            tutString [1] = new TutStringGroup ();

            // Slot 0 holds the 12 steps of the first tutorial and slot 1 the 7 steps of the
            // second, and reading past those sizes throws.
            tutString [0].hintTxt = new string[12];
            tutString [1].hintTxt = new string[7];

            tutString [0].hintTxt [0] = "「電線桿」是一款考驗<color=#F05B5BFF>靈活性</color>的遊戲。";
            tutString [0].hintTxt [1] = "在畫面中央的電線桿上，會連繫著左、右兩邊的電線。";
            tutString [0].hintTxt [2] = "請留意畫面上的三角形，代表這邊出現的圖案\n需要與電線桿的「<color=#F05B5BFF>顏色</color>」一樣。";
            tutString [0].hintTxt [3] = "電線上出現了一個「<color=#5BF0B7FF>綠色</color>」圖案，\n而電線桿上也有一個「<color=#5BF0B7FF>綠色</color>」圖案。";
            tutString [0].hintTxt [4] = "請「<color=#F05B5BFF>點擊</color>」畫面，令電線桿的「<color=#5BF0B7FF>綠色</color>」圖案轉換到上方，\n與電線的「<color=#5BF0B7FF>綠色</color>」圖案配合。";
            tutString [0].hintTxt [5] = "圖案會一直向中央移動。";
            tutString [0].hintTxt [6] = "做得好！現在請你嘗試下一個不同的規則。";
            tutString [0].hintTxt [7] = "請留意畫面上的三角形，代表這邊出現的圖案\n需要與電線桿的「<color=#F05B5BFF>形狀</color>」一樣。";
            tutString [0].hintTxt [8] = "電線上出現了一個「<color=#F05B5BFF>菱形</color>」圖案，\n而電線桿上也有一個「<color=#F05B5BFF>菱形</color>」圖案。";
            tutString [0].hintTxt [9] = "請「<color=#F05B5BFF>點擊</color>」畫面，令電線桿的「<color=#F05B5BFF>菱形</color>」圖案轉換到上方，\n與電線的「<color=#F05B5BFF>菱形</color>」圖案配合。";
            tutString [0].hintTxt [10] = "圖案會一直向中央移動。";
            tutString [0].hintTxt [11] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            tutString [1].hintTxt [0] = "恭喜你！你已經在「電線桿」達到<color=#F05B5BFF>難度等級5</color>。\n由這個等級開始，你將會遇到一個新挑戰：「<color=#F05B5BFF>漏電</color>」狀態。";
            tutString [1].hintTxt [1] = "噢！閃電擊中了電線，令電線出現了<color=#F05B5BFF>漏電</color>的狀態。";
            tutString [1].hintTxt [2] = "當任何圖案接觸到「漏電」時，\n該圖案的「顏色」和「形狀」便會一起改變。";
            tutString [1].hintTxt [3] = "留意到嗎？原本「<color=#5BF0B7FF>綠色菱形</color>」的圖案，\n當到達漏電位置時，會轉換成「<color=#F79A28FF>橙色圓形</color>」圖案。";
            tutString [1].hintTxt [4] = "請「<color=#F05B5BFF>點擊</color>」一下畫面，\n令電線桿下方的「<color=#F05B5BFF>圓形</color>」圖案轉換到上方，\n與正在接近的「<color=#F05B5BFF>圓形</color>」圖案配合。";
            tutString [1].hintTxt [5] = "圖案會一直向中央移動。";
            tutString [1].hintTxt [6] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        private void LoadGameInfo()
        {
            // Copies the Chinese name from gameSettings, so those settings must be in place before
            // SetTutorial runs.
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
