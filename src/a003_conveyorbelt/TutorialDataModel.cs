/*
 * Holds the conveyor-belt tutorial content. Init sets three tutorial goals, the level at which
 * each tutorial appears and the box colour palettes. SetTutorial then builds the titles, the
 * per-step hint texts and the game's Chinese name. Init must run before SetTutorial, because the
 * titles read tutLevelList and the hint array is sized from the goal count that Init computes.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace a003_conveyorbelt {
    //[Needed] Tutorial Data -> different from Game Data
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {

        /* -------- Variables --------*/

        //tutorial string 
        [Serializable]
        public class TutStringGroup {
            //hint text for the tutorial
            public string[] hintTxt;

            /// <summary>
            /// One group per tutorial, holding one hint string per step.
            /// </summary>
            public TutStringGroup() {
            }
        }
        public TutStringGroup[] tutString;

        /// <summary>
        /// Sum of totalList, computed in Init; it sets the length of tutString.
        /// </summary>
        private int tutorialGoalsCount;

        //colours for game
        private string[] _boxColor;
        /// <summary>
        /// Hex RGBA strings. The first entry, #00BBC4FF, is the same value the first tutorial's
        /// hint texts use in their color tags.
        /// </summary>
        public string[] boxColor {
            get {
                return _boxColor;
            }
        }

        private string[] _doubleBoxColor;
        public string[] doubleBoxColor {
            get {
                return _doubleBoxColor;
            }
        }

        //General text colours
        private string _noUseColor = "#696969";
        /// <summary>
        /// Written without an alpha byte, unlike the box palettes; the hint texts use #696969FF for
        /// this grey.
        /// </summary>
        public string noUseColor {
            get {
                return _noUseColor;
            }
        }

        private string _indexBlinkColor = "#7AB550";
        public string indexBlinkColor {
            get {
                return _indexBlinkColor;
            }
        }

        private string _indexOrigColor = "#49563D";
        public string indexOrigColor {
            get {
                return _indexOrigColor;
            }
        }


        public void Init() {
            //set goals
            totalList = new int[] { 1, 1, 1 };

            //set levels
            tutLevelList = new int[] { 1, 10, 21 };

            //set goals count
            tutorialGoalsCount = 0;
            // With totalList {1, 1, 1}, the count becomes 1 + 1 + 1 = 3, matching the three hint
            // groups that SetTutorialText fills.
            for (int i = 0; i < totalList.Length; i++) {
                tutorialGoalsCount += totalList[i];
            }
            //set box colors
            _boxColor = new string[] {
                "#00BBC4FF",
                "#FF6828FF",
                "#FFB835FF",
                "#A2C934FF",
            };

            _doubleBoxColor = new string[] {
                "#36697DFF",
            };
        }


        // -=-= Setting Tutorial data =-=-
        public void SetTutorial() {
            // Both text setters depend on values set by Init, so calling this before Init leaves
            // them without a level list or goal count.
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }

        //hint header
        private void SetTutorialTitles() {
            // Titles 2 and 3 splice in tutLevelList[1] and [2], which give 10 and 21 with Init's
            // values. Their hint texts spell these levels out as fixed text, so changing
            // tutLevelList does not update them.
            tutorialTitles = new[] {
                "教學1 ：將貨物運送到「正確入口」",
                "教學2 ：難度等級" + tutLevelList[1] + "「急件」運送",
                "教學3 ：難度等級" + tutLevelList[2] + "「數量限制」入口"
            };
        }

        public void SetQuickRecapString() {
            quickRecapString = new string[] {
                "1. 貨物出口會輸出不同顏色和形狀的貨物。",
                "2. 點選輸送帶的分叉處從而控制貨物的移動方向，\n將貨物送進顏色和形狀一致的收集箱。",
            };
        }

        /// <summary>
        /// Returns whatever SetQuickRecapString last stored.
        /// </summary>
        public string[] GetQuickRecapString() {
            return quickRecapString;
        }

        // setting tutorial text
        void SetTutorialText() {
            // Sized from tutorialGoalsCount, but entries 0 to 2 are set directly, so the count
            // must be at least 3; with Init's values it is exactly 3.
            tutString = new TutStringGroup[tutorialGoalsCount];
            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();
            tutString[2] = new TutStringGroup();

            //Tutorial text hint for each step
            tutString[0].hintTxt = new string[8];
            // The step counts are 8, 8 and 11, and each slot below is filled exactly once, so
            // adding a step also means growing the size here.
            tutString[1].hintTxt = new string[8];
            tutString[2].hintTxt = new string[11];


            // The color tags are Unity rich-text markup, and several of them reuse the palette
            // values from Init.
            tutString[0].hintTxt[0] = "「集運中心」是一款考驗<color=#F05B5BFF>專注力</color>的遊戲。";
            tutString[0].hintTxt[1] = "畫面上有一個貨物出口。\n不同「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」的貨物會從貨物出口輸出。";
            tutString[0].hintTxt[2] = "請注意一件「<color=#00BBC4FF>藍色圓形</color>」的貨物從出口輸出。";
            tutString[0].hintTxt[3] = "留意到嗎？其中一個貨物入口處也是「<color=#00BBC4FF>藍色圓形</color>」。";
            tutString[0].hintTxt[4] = "你必須「<color=#F05B5BFF>點擊</color>」一下「接駁橋」以切換它的方向，\n使<color=#00BBC4FF>藍色圓形</color>的貨物運至<color=#00BBC4FF>藍色圓形</color>的入口。";
            tutString[0].hintTxt[5] = "再「<color=#F05B5BFF>點擊</color>」另一條「接駁橋」以切換它的方向，\n使<color=#00BBC4FF>藍色圓形</color>的貨物運至<color=#00BBC4FF>藍色圓形</color>的入口。";
            tutString[0].hintTxt[6] = "貨物正在輸送帶上移動。";
            tutString[0].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";


            tutString[1].hintTxt[0] = "恭喜你！你已經在「集運中心」達到<color=#F05B5BFF>難度等級10</color>。\n由這個等級開始，你將會遇到一個新挑戰：「<color=#F05B5BFF>急件</color>」。";
            tutString[1].hintTxt[1] = "在等級10以上的關卡中，如果達成「升級條件」，\n在遊戲尾聲會響起一陣警報訊號。";
            tutString[1].hintTxt[2] = "這代表「急件」即將出現。所有的<color=#F05B5BFF>運輸帶會加速</color>運送貨物。";
            tutString[1].hintTxt[3] = "急件出現！這件急件的特徵是「<color=#A2C934FF>綠色圓形</color>」。";
            tutString[1].hintTxt[4] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>接駁橋</color>」切換成正確方向。";
            tutString[1].hintTxt[5] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>接駁橋</color>」切換成正確方向。";
            tutString[1].hintTxt[6] = "貨物正在輸送帶上移動。";
            tutString[1].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";


            tutString[2].hintTxt[0] = "恭喜你！你已經在「集運中心」達到<color=#F05B5BFF>難度等級21</color>。\n由這個等級開始，你將會遇到一個新挑戰：<color=#F05B5BFF>入口的數量限制</color>。";
            tutString[2].hintTxt[1] = "請注意貨物入口處出現的數字。\n「1」即代表這個入口只能放置「1」件貨物。";
            tutString[2].hintTxt[2] = "出現一件「<color=#FF6828FF>橙色方形</color>」的貨物。";
            tutString[2].hintTxt[3] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>接駁橋</color>」切換成正確方向。";
            tutString[2].hintTxt[4] = "貨物正在輸送帶上移動。";
            tutString[2].hintTxt[5] = "留意到嗎？限制數量的入口變成了「<color=#696969FF>灰色</color>」，\n代表這個入口已<color=#F05B5BFF>達到上限</color>，不能夠再放置貨物了。";
            tutString[2].hintTxt[6] = "第二件貨物同樣是「<color=#FF6828FF>橙色方形</color>」的貨物。\n在集運中心內只餘下一個「<color=#FF6828FF>橙色方形</color>」的入口。";
            tutString[2].hintTxt[7] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>接駁橋</color>」切換成正確方向。";
            tutString[2].hintTxt[8] = "請你「<color=#F05B5BFF>點擊</color>」一下「<color=#F05B5BFF>接駁橋</color>」切換成正確方向。";
            tutString[2].hintTxt[9] = "貨物正在輸送帶上移動。";
            tutString[2].hintTxt[10] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        //setting Chinese game title name
        private void LoadGameInfo() {
            // Copies the Chinese display name from gameSettings into the inherited field.
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
