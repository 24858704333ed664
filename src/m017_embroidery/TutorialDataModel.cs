/*
 * Supplies the tutorial content for the embroidery game: two tutorials, one for level 1 and one
 * for level 11, with their titles, step hints and a two-line quick recap, stored mostly in
 * base-class fields. Init must run before SetTutorial, because SetTutorialText sizes the hint
 * groups from the goal count that Init adds up.
 */
using UnityEngine;

namespace m017_embroidery
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {

        #region Variables
        /// <summary>
        /// One group per tutorial, each holding that tutorial's hint lines in display order.
        /// </summary>
        public TutStringGroup[] tutString;

        /// <summary>
        /// Sum of totalList and the size of tutString.
        /// </summary>
        private int tutorialGoalsCount;

        #endregion

        #region METHODS
        public void Init()
        {
            // The two arrays line up by position: entry i gives tutorial i's goal count and the
            // level it belongs to, here one goal at level 1 and one at level 11.
            totalList = new int[] { 1, 1 };
            tutLevelList = new int[] { 1, 11 };

            //game goal counts related to tutorial levels
            tutorialGoalsCount = 0;
            // Adds up the goals, 1 + 1 = 2.
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
            }
        }

        /// <summary>
        /// Sets titles, then hint text, then the game name.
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
            tutorialTitles[0] = "教學1 ：「判斷」刺繡是否相同";
            // Takes the level number from tutLevelList[1], which gives 11 and matches the level
            // named in the second group's first hint.
            tutorialTitles[1] = "教學2 ：難度等級" + tutLevelList[1] + "：更多變的刺繡造型";
        }

        /// <summary>
        /// SetTutorial does not call this, so the recap lines are filled only when this method is
        /// called.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[2];
            quickRecapString[0] = "1. 在畫面上會出現刺繡，\n請你記著刺繡造型。";
            quickRecapString[1] = "2. 然後判斷剛出現的刺繡，\n與前一款出現的刺繡是「相同」還是「不相同」。";
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        void SetTutorialText()
        {
            //原套用「1lv 1tut, 2tut, 3tut」結構；「1lv 1tut」
            //tutString[n] is each level
            //n => 1~totalList.Length
            tutString = new TutStringGroup[tutorialGoalsCount];
            // Only positions 0 and 1 are filled, so tutorialGoalsCount must be at least 2. If Init
            // has not run, the array has length 0 and this line throws.
            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();

            //tutString[0].hintTxt[0] is each goal, "1lv 1tut, 2tut, 3tut"
            tutString[0].hintTxt = new string[9];
            // The sizes 9 and 7 match the number of hint lines assigned below, so adding a hint
            // line means raising the size as well.
            tutString[1].hintTxt = new string[7];

            /**********Tuto Data [Lv.1]**********/
            tutString[0].hintTxt[0] = "「中華刺繡」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。";
            // Color tags in these strings highlight words through rich text.
            tutString[0].hintTxt[1] = "你需要判斷新出現的刺繡和\n<color=#F05B5BFF>上一個刺繡圖案</color>是「<color=#F05B5BFF>相同</color>」或「<color=#F05B5BFF>不相同</color>」。";
            tutString[0].hintTxt[2] = "第一款刺繡出現，是「<color=#1F8F6BFF>綠色方形絨布</color>」和「<color=#F05B5BFF>圓圈組合圖案</color>」。";
            tutString[0].hintTxt[3] = "請你記著這款刺繡，然後判斷下一款\n刺繡和它是「<color=#F05B5BFF>相同</color>」還是「<color=#F05B5BFF>不相同</color>」。";
            tutString[0].hintTxt[4] = "第二款刺繡出現。留意到嗎？\n這刺繡同樣是「<color=#1F8F6BFF>綠色方形絨布</color>」和「<color=#F05B5BFF>圓圈組合圖案</color>」。";
            tutString[0].hintTxt[5] = "請「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>相同</color>」按鈕。";
            tutString[0].hintTxt[6] = "新刺繡出現。這款刺繡是由「<color=#6DA5EDFF>藍色六角形絨布</color>」\n和「<color=#F05B5BFF>圓圈組合圖案</color>」所組成，和上一款刺繡<color=#F05B5BFF>不相同</color>。";
            tutString[0].hintTxt[7] = "請「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>不相同</color>」按鈕。";
            tutString[0].hintTxt[8] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            /**********Tuto Data [Lv.2]**********/
            tutString[1].hintTxt[0] = "恭喜你！你已經在「中華刺繡」中達到<color=#F05B5BFF>難度等級11</color>。\n由這個等級開始，你將會遇到一個\n新挑戰：「<color=#F05B5BFF>更多變的刺繡造型</color>」。";
            tutString[1].hintTxt[1] = "刺繡的造型除了原來的組合，會再加一組圖案在刺繡之間。";
            tutString[1].hintTxt[2] = "請你記著這款刺繡是由\n「<color=#1F8F6BFF>綠色星形絨布</color>」、「<color=#F05B5BFF>六角形組合圖案</color>」、\n「<color=#F05B5BFF>圓形中央圖案</color>」所組成。";
            tutString[1].hintTxt[3] = "第二款刺繡出現，留意到嗎？這款刺繡和前一款刺繡造型，\n同樣是「<color=#1F8F6BFF>綠色星形絨布</color>」、「<color=#F05B5BFF>六角形組合圖案</color>」。";
            tutString[1].hintTxt[4] = "但是，刺繡中央的圖案則是「<color=#F05B5BFF>方形</color>」，\n因此兩款刺繡是「<color=#F05B5BFF>不相同</color>」。";
            tutString[1].hintTxt[5] = "請「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>不相同</color>」按鈕。";
            tutString[1].hintTxt[6] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

        }
        /// <summary>
        /// Copies the Chinese display name from gameSettings into the base-class field.
        /// </summary>
        void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
        

        #endregion
        /// <summary>
        /// Marked Serializable so Unity can serialize the public tutString array of this nested
        /// type.
        /// </summary>
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
    }
}
