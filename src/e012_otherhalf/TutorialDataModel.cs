/*
 * Supplies the tutorial setup and its on-screen text. Init fixes three tutorials with one goal
 * each, starting at levels 1, 13 and 20, and SetTutorial then fills the titles, the hint text and
 * the game's display name. Init must run before SetTutorial, since the titles read tutLevelList
 * and the hint array is sized from the goal count that Init computes. The quick recap lines are
 * filled only by a separate SetQuickRecapString call.
 */
using UnityEngine;

namespace e012_otherhalf
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        /// <summary>
        /// Sum of totalList, which is 3 after Init; it sets the size of tutString. Before Init it
        /// is 0, so SetTutorialText would throw IndexOutOfRangeException at tutString[0].
        /// </summary>
        private int tutorialGoalsCount;

        /// <summary>
        /// Hint lines for one tutorial, in display order.
        /// </summary>
        [System.Serializable]
        public class TutStringGroup{
            public string[] hintTxt;
        }
        /// <summary>
        /// Indexed first by tutorial, then by hint step; rebuilt on every SetTutorialText call.
        /// </summary>
        public TutStringGroup[] tutString;


        public TutorialDataModel()
        {

        }

        public void Init()
        {
            // Each totalList entry is 1, so the goal count is 1 + 1 + 1 = 3. tutLevelList holds
            // the level at which each tutorial starts.
            totalList = new int[] { 1, 1, 1 };
            tutLevelList = new int[] { 1, 13, 20 };

            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
            }           
        }


        /// <summary>
        /// Titles first, then the text, then the name. Each call rebuilds the titles and text from
        /// scratch.
        /// </summary>
        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();
            GetGameInfo();

        }

        /// <summary>
        /// Tutorials 2 and 3 take their level numbers from tutLevelList (13 and 20 after Init); the
        /// first title shows no level.
        /// </summary>
        void SetTutorialTitles()
        {
            tutorialTitles = new string[3];
            tutorialTitles[0] = "教學1 ：「移動區域」和「旋轉區域」";
            tutorialTitles[1] = "教學2 ：難度等級" + tutLevelList[1] + "：「無限制區域」";
            tutorialTitles[2] = "教學3 ：難度等級" + tutLevelList[2] + "：「鎖定區域」";
        }

        /// <summary>
        /// Not called by SetTutorial, so the recap lines exist only after this runs.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[3];
            quickRecapString[0] = "1. 你可以跟據版塊上圖案的指示，\n令相同顏色但不同花紋的魚相遇。";
            quickRecapString[1] = "2. 圖案會有四款，各有不同的提示。\n點擊旋轉圖案可讓魚群旋轉換位。\n拖拉十字圖案的魚群，能和可移動的魚群換位。";
            quickRecapString[2] = "3. 有圓形及箭咀圖案的版塊可以旋轉及換位。\n有鎖形圖案的版塊則不能進行任何動作。";
        }
        /// <summary>
        /// Returns whatever SetQuickRecapString last stored.
        /// </summary>
        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }
        /// <summary>
        /// The three groups are filled by fixed index, so tutorialGoalsCount must be at least 3; a
        /// larger count leaves extra null entries. The arrays hold 13, 9 and 9 lines, and every
        /// slot is assigned. The opening hints of tutorials 2 and 3 write their level numbers into
        /// the text directly, so unlike the titles they do not follow tutLevelList.
        /// </summary>
        void SetTutorialText()
        {
            tutString = new TutStringGroup[tutorialGoalsCount];

            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();
            tutString[2] = new TutStringGroup();

            tutString[0].hintTxt = new string[13];
            tutString[1].hintTxt = new string[9];
            tutString[2].hintTxt = new string[9];

            //Main
            tutString[0].hintTxt[0] = "「魚樂無窮」是一款考驗<color=#F05B5BFF>執行力</color>的遊戲。";
            tutString[0].hintTxt[1] = "池塘裡出現了三群鯉魚。";
            tutString[0].hintTxt[2] = "你的目標是令「相同顏色，但不同花紋」的鯉魚，\n在所有<color=#F05B5BFF>魚群交匯處</color>相遇。";

            //First section
            tutString[0].hintTxt[3] = "留意到嗎？池塘裡有兩尾<color=#42AD7FFF>綠色</color>鯉魚是符合\n「<color=#F05B5BFF>相同顏色，但不同花紋</color>」的條件。";
            tutString[0].hintTxt[4] = "請注意魚群中央的圖案，代表這個範圍的魚群「<color=#F05B5BFF>只可以移動</color>」。";
            tutString[0].hintTxt[5] = "請你「<color=#F05B5BFF>按緊</color>」左方魚群，拉動到\n另一個可移動的魚群，來<color=#F05B5BFF>交換位置</color>。";
            tutString[0].hintTxt[6] = "當<color=#F05B5BFF>配對正確</color>時，交匯處的<color=#F05B5BFF>魚就會游動</color>。\n只要全部交匯處的鯉魚都游動便成功過關。";

            //Second section
            tutString[0].hintTxt[7] = "在另一邊，也有兩尾<color=#596C71FF>灰色</color>鯉魚是符合\n「<color=#F05B5BFF>相同顏色，但不同花紋</color>」的條件。";
            tutString[0].hintTxt[8] = "請注意魚群中央的圖案，\n代表這個範圍的魚群「<color=#F05B5BFF>只可以旋轉</color>」。";
            tutString[0].hintTxt[9] = "請你「<color=#F05B5BFF>點擊</color>」一下右方魚群，作出順時針轉向。";
            tutString[0].hintTxt[10] = "請你再「<color=#F05B5BFF>點擊</color>」一下右方魚群，作出順時針轉向。";
            tutString[0].hintTxt[11] = "所有魚群交匯處的鯉魚都在游動，你成功了!";
            tutString[0].hintTxt[12] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            //Tut 2
            tutString[1].hintTxt[0] = "恭喜你！你已經在遊戲「魚樂無窮」中達到<color=#F05B5BFF>難度等級13</color>。\n由這個難度開始你將會遇到一個新挑戰：「<color=#F05B5BFF>無限制區域</color>」。";
            tutString[1].hintTxt[1] = "池塘裡出現了三群鯉魚。";
            tutString[1].hintTxt[2] = "留意到嗎？池塘裡能夠找到兩尾<color=#42AD7FFF>綠色</color>鯉魚\n是符合「相同顏色，但不同花紋」的條件。";
            tutString[1].hintTxt[3] = "另外，也有兩尾<color=#2080ADFF>藍色</color>鯉魚\n是符合「相同顏色，但不同花紋」的條件。";
            tutString[1].hintTxt[4] = "請注意這邊魚群中央的圖案，\n代表這個範圍的魚群「<color=#F05B5BFF>同時可移動和旋轉</color>」。";
            tutString[1].hintTxt[5] = "請你「<color=#F05B5BFF>按緊</color>」後，\n將魚群拉動到另一個可移動的魚群中作出交替。";
            tutString[1].hintTxt[6] = "接著，請你「<color=#F05B5BFF>點擊</color>」一下中央魚群，作出順時針轉向。";
            tutString[1].hintTxt[7] = "最後，請你「<color=#F05B5BFF>點擊</color>」一下右方魚群，作出順時針轉向。";
            tutString[1].hintTxt[8] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            //Tut 3
            tutString[2].hintTxt[0] = "恭喜你！你已經在遊戲「魚樂無窮」中達到<color=#F05B5BFF>難度等級20</color>。\n由這個難度開始你將會遇到：「<color=#F05B5BFF>鎖定區域</color>」。";
            tutString[2].hintTxt[1] = "池塘裡出現了兩群鯉魚。";
            tutString[2].hintTxt[2] = "請注意這邊魚群中央的圖案，\n代表這個範圍的魚群「<color=#F05B5BFF>不能移動和旋轉</color>」。";
            tutString[2].hintTxt[3] = "隨著難度提升，池塘的魚群會越來越多。\n因此，遇到了「<color=#F05B5BFF>鎖定區域</color>」便是最好的<color=#F05B5BFF>提示</color>。";
            tutString[2].hintTxt[4] = "請你「<color=#F05B5BFF>點擊</color>」一下魚群，是不能作出旋轉。";
            tutString[2].hintTxt[5] = "接著，請你「<color=#F05B5BFF>按緊</color>」後拉動，是不能作出移動。";
            tutString[2].hintTxt[6] = "由於此區域不能移動和旋轉，\n所以與它連接的鯉魚便是正確配對。";
            tutString[2].hintTxt[7] = "請你「<color=#F05B5BFF>點擊</color>」一下右方魚群，作出順時針轉向。";
            tutString[2].hintTxt[8] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        /// <summary>
        /// Copies the Chinese display name from gameSettings, which must already be set when
        /// SetTutorial runs.
        /// </summary>
        void GetGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
