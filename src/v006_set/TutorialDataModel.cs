/*
 * Supplies the fixed text for this game's four tutorials: titles, per-step hint strings, a short
 * rule recap, and the Chinese game name from gameSettings. Init must run before SetTutorial,
 * because SetTutorialText sizes tutString from the tutorialGoalsCount that Init computes; with a
 * count of zero, the writes to indexes 0 to 3 would throw. SetTutorial fills the titles, hints and
 * name in one call. The recap is filled separately by SetQuickRecapString and read through
 * GetQuickRecapString. In every array, indexes 0 to 3 are the color, shape, pattern and quantity
 * tutorials, in that order.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace v006_set
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        public TutorialDataModel()
        {
        }

        #region EventArgument

        #endregion

        #region VariableSetup
        /// <summary>
        /// One TutStringGroup per tutorial, indexed like tutorialTitles and built by
        /// SetTutorialText.
        /// </summary>
        public TutStringGroup[] tutString;
        /// <summary>
        /// Sum of totalList, computed in Init and used as the length of tutString.
        /// </summary>
        int tutorialGoalsCount;
        /// <summary>
        /// totalList gives one goal per tutorial. With four entries of 1, the loop below sums
        /// tutorialGoalsCount to 4, which matches the four groups SetTutorialText fills.
        /// </summary>
        public void Init()
        {
            //index 0 => COLORTUTORIAL
            //index 1 => SHAPETUTORIAL
            //index 2 => PATTERNTUTORIAL
            //index 3 => QUANTITYTUTORIAL
            totalList = new[] { 1, 1, 1, 1 };

            // Entry i is the difficulty level where tutorial i starts: 1, 4, 7 and 10, the same
            // levels written into tutorialTitles.
            tutLevelList = new[] { 1, 4, 7, 10 };// bind tutsubmode index with difficulty level
            // Reset before summing, so calling Init twice still yields 4 rather than 8.
            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
            }
        }

        #endregion

        #region UI Setup
        /// <summary>
        /// Each of these three calls writes a different field, so their order does not matter;
        /// SetTutorialText depends only on Init having run.
        /// </summary>
        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }
        /// <summary>
        /// Each title names the feature that tutorial teaches and, from the second on, the
        /// difficulty level where it starts. These level numbers repeat tutLevelList by hand, so
        /// both must be changed together.
        /// </summary>
        void SetTutorialTitles()
        {
            tutorialTitles = new string[4];
            tutorialTitles[0] = "教學1 ：「顏色」特徵教學";
            tutorialTitles[1] = "教學2 ：難度等級4「形狀」特徵教學";
            tutorialTitles[2] = "教學3 ：難度等級7「花紋」特徵教學";
            tutorialTitles[3] = "教學4 ：難度等級10「數量」特徵教學";
        }
        
        /// <summary>
        /// Six lines: the scoring rule first, then three valid and two invalid three-mushroom
        /// examples. A '\n' char is concatenated to break each line in the displayed text.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[6];
            quickRecapString[0] = "只要正確揀選三組特徵完全一致或完全不同的蘑菇" + '\n' + "便能獲得分數。";
            quickRecapString[1] = "得分例子(一)：三組蘑菇顏色、形狀、數量完全一樣，" + '\n' + "但花紋完全不同。";
            quickRecapString[2] = "得分例子(二)：三組蘑菇花紋完全一樣，" + '\n' + "但顏色、形狀、數量完全不同。";
            quickRecapString[3] = "得分例子(三)：三組蘑菇顏色、形狀、數量、花紋" + '\n' + "都完全不同。";
            quickRecapString[4] = "錯誤例子(一)：三組蘑菇數量、形狀完全一樣，" + '\n' + "顏色完全不同，但有兩組花紋一樣。";
            quickRecapString[5] = "錯誤例子(二)：三組蘑菇數量、形狀完全一樣，" + '\n' + "花紋完全不同，但有兩組顏色一樣。";
        }
        /// <summary>
        /// Returns the field itself, not a copy. It holds nothing set by this class until
        /// SetQuickRecapString has run, since SetTutorial does not fill it.
        /// </summary>
        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }
        /// <summary>
        /// Each hint array is one tutorial script, indexed by step: an introduction, a demo of the
        /// all-same rule with three click prompts, a demo of the all-different rule with three
        /// click prompts, and a closing line. Highlights use Unity rich-text color tags.
        /// </summary>
        void SetTutorialText()
        {
            // Length comes from tutorialGoalsCount, which Init sets to 4; the four explicit
            // assignments below need at least that many slots.
            tutString = new TutStringGroup[tutorialGoalsCount];
            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();
            tutString[2] = new TutStringGroup();
            tutString[3] = new TutStringGroup();

            //index 0 => COLORTUTORIAL
            tutString[0].hintTxt = new string[16];
            // The color tutorial has 16 steps: introduction at 0 to 2, same-color demo at 3 to 5,
            // clicks at 6 to 8, different-color demo at 9 to 11, clicks at 12 to 14, and the
            // closing line at 15.
            tutString[0].hintTxt[0] = "「種菇得菇」是一款考驗<color=#F05B5BFF>視覺空間</color>的遊戲。";
            tutString[0].hintTxt[1] = "畫面上會長出不同「<color=#F05B5BFF>顏色</color>」的蘑菇。";
            tutString[0].hintTxt[2] = "每次你需要採集 3個「<color=#F05B5BFF>完全相同顏色</color>」" + '\n' + "或 3個「<color=#F05B5BFF>完全不同顏色</color>」的蘑菇。";

            tutString[0].hintTxt[3] = "現在請先嘗試「<color=#F05B5BFF>完全相同顏色</color>」的規則吧！";
            tutString[0].hintTxt[4] = "蘑菇之中有1個是「<color=#4B7CF0FF>藍色</color>」，另外3個是「<color=#DDC356FF>黃色</color>」。";
            tutString[0].hintTxt[5] = "有三個蘑菇的「<color=#F05B5BFF>顏色</color>」一樣，因此符合「<color=#F05B5BFF>完全相同</color>」的條件。";
            // One prompt per mushroom to tap, in tapping order; the different-color clicks at 12
            // to 14 follow the same pattern.
            tutString[0].hintTxt[6] = "請「<color=#F05B5BFF>點擊</color>」第一個「<color=#DDC356FF>黃色</color>」蘑菇。";
            tutString[0].hintTxt[7] = "請「<color=#F05B5BFF>點擊</color>」第二個「<color=#DDC356FF>黃色</color>」蘑菇。";
            tutString[0].hintTxt[8] = "請「<color=#F05B5BFF>點擊</color>」第三個「<color=#DDC356FF>黃色</color>」蘑菇。";

            tutString[0].hintTxt[9] = "做得好！" + '\n' + "現在請嘗試「<color=#F05B5BFF>完全不同顏色</color>」的規則吧！";
            tutString[0].hintTxt[10] = "蘑菇之中有1個是「<color=#F05B5BFF>紅色</color>」，1個是「<color=#4B7CF0FF>藍色</color>」，2個是「<color=#DDC356FF>黃色</color>」。";
            tutString[0].hintTxt[11] = "「<color=#F05B5BFF>紅</color>」「<color=#4B7CF0FF>藍</color>」「<color=#DDC356FF>黃</color>」這三個蘑菇" + '\n' + "符合了「<color=#F05B5BFF>完全不同顏色</color>」的條件。";
            tutString[0].hintTxt[12] = "請「<color=#F05B5BFF>點擊</color>」<color=#F05B5BFF>紅色</color>蘑菇。";
            tutString[0].hintTxt[13] = "請「<color=#F05B5BFF>點擊</color>」<color=#4B7CF0FF>藍色</color>蘑菇。";
            tutString[0].hintTxt[14] = "請「<color=#F05B5BFF>點擊</color>」<color=#DDC356FF>黃色</color>蘑菇。";

            // Closing line shared word for word by all four tutorials, pointing the player to the
            // replay option on the next page.
            tutString[0].hintTxt[15] = "做得好！你已經完成教學。" + '\n' + "<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁" + '\n' + "點擊「重溫」來重新開始教學。)</color>";


            //index 1 => SHAPETUTORIAL
            tutString[1].hintTxt = new string[14];
            // The shape, pattern and quantity tutorials use 14 steps: introduction at 0 and 1,
            // same-rule demo at 2 and 3, clicks at 4 to 6, different-rule demo at 7 to 9, clicks
            // at 10 to 12, and the closing line at 13.
            tutString[1].hintTxt[0] = "恭喜你！你已經在「種菇得菇」中達到<color=#F05B5BFF>難度等級4</color>。" + '\n' + "由這個難度開始你將會遇到一個新挑戰：「<color=#F05B5BFF>形狀</color>」特徵。";
            tutString[1].hintTxt[1] = "「<color=#F05B5BFF>形狀</color>」同樣需要符合「<color=#F05B5BFF>完全相同</color>」，或「<color=#F05B5BFF>完全不同</color>」的條件。" + '\n' + "先嘗試「<color=#F05B5BFF>完全相同形狀</color>」的規則吧。";
            tutString[1].hintTxt[2] = "畫面上長出了四個「<color=#F05B5BFF>圓形</color>」蘑菇。" + '\n' + "請留意它們的「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」。";
            tutString[1].hintTxt[3] = "這3個蘑菇「<color=#F05B5BFF>形狀</color>」完全一樣，符合「<color=#F05B5BFF>完全相同</color>」條件；" + '\n' + "另外「<color=#F05B5BFF>顏色</color>」完全不一樣，符合「<color=#F05B5BFF>完全不同</color>」條件。";
            tutString[1].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」第一個「<color=#F05B5BFF>圓形</color>」蘑菇。";
            tutString[1].hintTxt[5] = "請「<color=#F05B5BFF>點擊</color>」第二個「<color=#F05B5BFF>圓形</color>」蘑菇。";
            tutString[1].hintTxt[6] = "請「<color=#F05B5BFF>點擊</color>」第三個「<color=#F05B5BFF>圓形</color>」蘑菇。";

            tutString[1].hintTxt[7] = "做得好！" + '\n' + "現在請嘗試「<color=#F05B5BFF>完全不同形狀</color>」的規則吧！";
            tutString[1].hintTxt[8] = "蘑菇之中有1個是「<color=#F05B5BFF>長形</color>」，1個是「<color=#F05B5BFF>傘形</color>」，2個是「<color=#F05B5BFF>圓形</color>」。";
            tutString[1].hintTxt[9] = "「<color=#F05B5BFF>長形</color>」「<color=#F05B5BFF>傘形</color>」「<color=#F05B5BFF>圓形</color>」三個蘑菇" + '\n' +"符合「<color=#F05B5BFF>完全不同形狀</color>」條件；" + '\n' + "另外「<color=#F05B5BFF>顏色</color>」完全一樣，符合「<color=#F05B5BFF>完全相同顏色</color>」條件。";
            tutString[1].hintTxt[10] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>長形</color>」蘑菇。";
            tutString[1].hintTxt[11] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>傘形</color>」蘑菇。";
            tutString[1].hintTxt[12] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>圓形</color>」蘑菇。";

            tutString[1].hintTxt[13] = "做得好！你已經完成教學。" + '\n' + "<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁" + '\n' + "點擊「重溫」來重新開始教學。)</color>";


            //index 2 => PATTERNTUTORIAL
            tutString[2].hintTxt = new string[14];
            // Same 14-step layout as the shape tutorial. From here on, the explanation lines give
            // the state of every feature introduced so far.
            tutString[2].hintTxt[0] = "恭喜你！你已經在「種菇得菇」中達到<color=#F05B5BFF>難度等級7</color>。" + '\n' + "由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>花紋</color>」特徵。";
            tutString[2].hintTxt[1] = "「<color=#F05B5BFF>花紋</color>」同樣需要符合「<color=#F05B5BFF>完全相同</color>」，" + '\n' + "或「<color=#F05B5BFF>完全不同</color>」的條件。" + '\n' + "先嘗試「<color=#F05B5BFF>完全相同花紋</color>」的規則吧。";
            tutString[2].hintTxt[2] = "畫面上長出了四個蘑菇。" + '\n' + "請留意它們的「<color=#F05B5BFF>花紋</color>」、「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」。";
            tutString[2].hintTxt[3] = "其中這3個蘑菇的花紋:「<color=#F05B5BFF>完全相同</color>」；" + '\n' + "形狀:「<color=#F05B5BFF>完全不同</color>」；顏色:「<color=#F05B5BFF>完全相同</color>」。";
            tutString[2].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」第一個「<color=#F05B5BFF>波點</color>」蘑菇。";
            tutString[2].hintTxt[5] = "請「<color=#F05B5BFF>點擊</color>」第二個「<color=#F05B5BFF>波點</color>」蘑菇。";
            tutString[2].hintTxt[6] = "請「<color=#F05B5BFF>點擊</color>」第三個「<color=#F05B5BFF>波點</color>」蘑菇。";

            tutString[2].hintTxt[7] = "做得好！現在請嘗試「<color=#F05B5BFF>完全不同花紋</color>」的規則吧！";
            tutString[2].hintTxt[8] = "蘑菇中有1個是「<color=#F05B5BFF>無花紋</color>」，2個是「<color=#F05B5BFF>波點</color>」，1個是「<color=#F05B5BFF>直紋</color>」。" + '\n' + "請同時留意它們的「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」。";
            tutString[2].hintTxt[9] = "其中這3個蘑菇的花紋:「<color=#F05B5BFF>完全不同</color>」；" + '\n' + "形狀:「<color=#F05B5BFF>完全相同</color>」；顏色:「<color=#F05B5BFF>完全不同</color>」。";
            tutString[2].hintTxt[10] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>無花紋</color>」蘑菇。";
            tutString[2].hintTxt[11] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>波點</color>」蘑菇。";
            tutString[2].hintTxt[12] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>直紋</color>」蘑菇。";

            tutString[2].hintTxt[13] = "做得好！你已經完成教學。" + '\n' + "<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁" + '\n' + "點擊「重溫」來重新開始教學。)</color>";


            //index 3 => QUANTITYTUTORIAL
            tutString[3].hintTxt = new string[14];
            // Quantity is the last feature added, so its explanation lines at 3 and 9 cover all
            // four features.
            tutString[3].hintTxt[0] = "恭喜你！你已經在「種菇得菇」中達到<color=#F05B5BFF>難度等級10</color>。" + '\n' + "由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>數量</color>」特徵。";
            tutString[3].hintTxt[1] = "「<color=#F05B5BFF>數量</color>」同樣需要符合「<color=#F05B5BFF>完全相同</color>」，" + '\n' + "或「<color=#F05B5BFF>完全不同</color>」的條件。" + '\n' + "先嘗試「<color=#F05B5BFF>完全相同數量</color>」的規則吧。";
            tutString[3].hintTxt[2] = "畫面上長出了四個蘑菇。" + '\n' + "請留意它們的「<color=#F05B5BFF>數量</color>」、「<color=#F05B5BFF>花紋</color>」、「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」。";
            tutString[3].hintTxt[3] = "其中這3個蘑菇的" + '\n' + "數量:「<color=#F05B5BFF>完全相同</color>」；花紋:「<color=#F05B5BFF>完全相同</color>」；" + '\n' + "形狀:「<color=#F05B5BFF>完全相同</color>」；顏色:「<color=#F05B5BFF>完全不同</color>」。";
            tutString[3].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」第一個「<color=#F05B5BFF>數量2個一組</color>」蘑菇。";
            tutString[3].hintTxt[5] = "請「<color=#F05B5BFF>點擊</color>」第二個「<color=#F05B5BFF>數量2個一組</color>」蘑菇。";
            tutString[3].hintTxt[6] = "請「<color=#F05B5BFF>點擊</color>」第三個「<color=#F05B5BFF>數量2個一組</color>」蘑菇。";

            tutString[3].hintTxt[7] = "做得好！現在請嘗試「<color=#F05B5BFF>完全不同數量</color>」的規則吧！";
            tutString[3].hintTxt[8] = "蘑菇之中有1個是「<color=#F05B5BFF>1個1組</color>」，" + '\n' + "1個是「<color=#F05B5BFF>2個1組</color>」，2個是「<color=#F05B5BFF>3個1組</color>」。" + '\n' + "請同時留意它們的「<color=#F05B5BFF>花紋</color>」、「<color=#F05B5BFF>形狀</color>」和「<color=#F05B5BFF>顏色</color>」。";
            tutString[3].hintTxt[9] = "其中這3個蘑菇的" + '\n' + "數量:「<color=#F05B5BFF>完全不同</color>」；花紋:「<color=#F05B5BFF>完全相同</color>」；" + '\n' + "形狀:「<color=#F05B5BFF>完全不同</color>」；顏色:「<color=#F05B5BFF>完全不同</color>」。";
            tutString[3].hintTxt[10] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>數量1個一組</color>」蘑菇。";
            tutString[3].hintTxt[11] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>數量2個一組</color>」蘑菇。";
            tutString[3].hintTxt[12] = "請「<color=#F05B5BFF>點擊</color>」「<color=#F05B5BFF>數量3個一組</color>」蘑菇。";

            tutString[3].hintTxt[13] = "做得好！你已經完成教學。" + '\n' + "<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁" + '\n' + "點擊「重溫」來重新開始教學。)</color>";
        }

        #endregion

        #region EventHandling
        /// <summary>
        /// Copies the Chinese game name from gameSettings into _gameChineseName; gameSettings must
        /// be set before SetTutorial runs.
        /// </summary>
        void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
        #endregion

        #region APIs
        #endregion

        #region Class

        /// <summary>
        /// System.Serializable lets Unity serialize this nested class, so the public tutString
        /// array can be stored and shown in the Inspector.
        /// </summary>
        [System.Serializable]
        public class TutStringGroup
        {
            /// <summary>
            /// One string per tutorial step; the array index is the step number within that
            /// tutorial.
            /// </summary>
            public string[] hintTxt;
        }


        #endregion
    }
}
