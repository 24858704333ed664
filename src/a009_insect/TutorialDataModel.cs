/*
 * Holds the insect game's tutorial content. Init sets how many goals each of the three tutorials
 * has and the levels that trigger them, sums the goals and builds an insect colour palette.
 * SetTutorial then fills the tutorial titles, the hint text for each tutorial and the game's
 * Chinese name from gameSettings. Init must run before SetTutorial, because SetTutorialText sizes
 * tutString from the goal sum and SetTutorialTitles reads tutLevelList. The quick-recap lines are
 * built by their own public call and are not part of SetTutorial.
 */
using System.Collections.Generic;
using UnityEngine;

namespace a009_insect
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        /// <summary>
        /// Serializable so Unity can show and save the hint arrays on the component.
        /// SetTutorialText replaces tutString entirely, so any inspector values are overwritten
        /// when it runs.
        /// </summary>
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
        public TutStringGroup[] tutString;

        /// <summary>
        /// Sum of totalList, set in Init. It fixes the length of tutString.
        /// </summary>
        private int tutorialGoalsCount;

        /// <summary>
        /// Palette indexed as [group][part][shade]: five groups, each holding body (five colours),
        /// wing (four) and pattern (three) lists in that order. For example, colorStrings[2][1][0]
        /// is the first wing colour of the third group. It stays null until Init calls ColorSetup.
        /// </summary>
        private List<List<List<string>>> _colorStrings;
        public List<List<List<string>>> colorStrings
        {
            get { return _colorStrings; }
        }
        /// <summary>
        /// Rebuilds the whole palette on each call, so calling Init twice gives a fresh list rather
        /// than appended groups.
        /// </summary>
        private void ColorSetup()
        {   
            //Color01
            _colorStrings = new List<List<List<string>>>();
            List<List<string>> colorGroup01 = new List<List<string>>();

            List<string> bodySetC01 = new List<string>
            {
                "#FFBFED",
                "#9D80B8",
                "#E8A9D7",
                "#896AA6",
                "#EBB0DA",
            };

            List<string> wingSetC01 = new List<string>
            {
                "#B7ACCF",
                "#A796D9",
                "#AC88C4",
                "#BF8FB2",
            };

            List<string> patternSetC01 = new List<string>
            {
                "#705EA8",
                "#7E70C4",
                "#7566AD",
            };

            // The Add order fixes the part index as 0 body, 1 wing, 2 pattern, and every group
            // repeats that order.
            colorGroup01.Add(bodySetC01);
            colorGroup01.Add(wingSetC01);
            colorGroup01.Add(patternSetC01);
            _colorStrings.Add(colorGroup01);
            //Color02
            List<List<string>> colorGroup02 = new List<List<string>>();

            List<string> bodySetC02 = new List<string>
            {
                "#BAFFFF",
                "#93CFED",
                "#ABF0F5",
                "#5AC8DB",
                "#AFEFF0",
            };

            List<string> wingSetC02 = new List<string>
            {
                "#78C3CF",
                "#49B4C4",
                "#3BA8B8",
                "#1F83AB",
            };

            List<string> patternSetC02 = new List<string>
            {
                "#32A1BA",
                "#38B5D1",
                "#2395C2",
            };

            colorGroup02.Add(bodySetC02);
            colorGroup02.Add(wingSetC02);
            colorGroup02.Add(patternSetC02);
            _colorStrings.Add(colorGroup02);
            //Color03
            List<List<string>> colorGroup03 = new List<List<string>>();

            List<string> bodySetC03 = new List<string>
            {
                "#FFC98F",
                "#F78C65",
                "#FFBE78",
                "#E67C52",
                "#FFB669",
            };

            List<string> wingSetC03 = new List<string>
            {
                "#EB9E86",
                "#E38D72",
                "#D1764B",
                "#B84D3C",
            };

            List<string> patternSetC03 = new List<string>
            {
                "#E8614B",
                "#DB5C47",
                "#E35F49",
            };

            colorGroup03.Add(bodySetC03);
            colorGroup03.Add(wingSetC03);
            colorGroup03.Add(patternSetC03);
            _colorStrings.Add(colorGroup03);
            //Color04
            List<List<string>> colorGroup04 = new List<List<string>>();

            List<string> bodySetC04 = new List<string>
            {
                "#FED04F",
                "#F5AB3D",
                "#FEC459",
                "#ED9E2B",
                "#FFC654",
            };

            List<string> wingSetC04 = new List<string>
            {
                "#F7B048",
                "#E39E39",
                "#E6934E",
                "#E39564",
            };

            List<string> patternSetC04 = new List<string>
            {
                "#FFF38F",
                "#FFDC73",
                "#FBB64E",
            };

            colorGroup04.Add(bodySetC04);
            colorGroup04.Add(wingSetC04);
            colorGroup04.Add(patternSetC04);
            _colorStrings.Add(colorGroup04);
            //Color05
            List<List<string>> colorGroup05 = new List<List<string>>();

            List<string> bodySetC05 = new List<string>
            {
                "#F0F089",
                "#D1D17C",
                "#E6E683",
                "#B8B86D",
                "#DEDE7E",
            };

            List<string> wingSetC04_SUB = new List<string>
            {
                "#C2B962",
                "#ABAB57",
                "#8C8C40",
                "#82823A",
            };

            List<string> patternSetC05 = new List<string>
            {
                "#A7B82A",
                "#99A32A",
                "#909927",
            };

            colorGroup05.Add(bodySetC05);
            // The fifth group's wing shades come from the list declared just above under its own
            // name, not from wingSetC04.
            colorGroup05.Add(wingSetC04_SUB);
            colorGroup05.Add(patternSetC05);
            _colorStrings.Add(colorGroup05);
        }
        /// <summary>
        /// tutLevelList holds the level at which each tutorial appears and totalList the goals per
        /// tutorial. With {1,1,1} the goal count is 3, giving one hint group per tutorial.
        /// </summary>
        public void Init()
        {  
            totalList = new int[] { 1, 1, 1 };
            tutLevelList = new int[] { 1, 11, 24 };

            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
            }

            ColorSetup();
        }

        /// <summary>
        /// All three steps only need Init and gameSettings to be ready; none of them reads
        /// another's output.
        /// </summary>
        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();

            LoadGameInfo();
        }

        private void SetTutorialTitles()
        {
            // Titles 2 and 3 take their level numbers from tutLevelList, so they follow any change
            // there.
            tutorialTitles = new string[3];
            tutorialTitles[0] = "教學1 ："+"「獨特性」"+ "分辨";
            tutorialTitles[1] = "教學2 ："+ "難度等級" + tutLevelList[1].ToString() + "："+"「方向」"+ "分辨";
            tutorialTitles[2] = "教學3 ：" + "難度等級" + tutLevelList[2].ToString() + "：" + "「轉向」" + "分辨";
        }

        /// <summary>
        /// Two fixed lines: the five insect features and the rule to tap the one insect that
        /// differs.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[2];
            quickRecapString[0] = "1. 昆蟲有五個特徵，\n包括形狀、顏色、花紋、方向、轉向。";
            quickRecapString[1] = "2. 點選唯一一隻與別不同的昆蟲。";
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        /// <summary>
        /// Writes exactly indices 0 to 2, so tutorialGoalsCount must be at least 3 or the
        /// assignments throw IndexOutOfRangeException.
        /// </summary>
        private void SetTutorialText()
        {
            tutString = new TutStringGroup[tutorialGoalsCount];
            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();
            tutString[2] = new TutStringGroup();

            tutString[0].hintTxt = new string[13];
            tutString[1].hintTxt = new string[5];
            tutString[2].hintTxt = new string[5];

            // Key words are wrapped in Unity rich-text colour tags, so the text component showing
            // them must have rich text enabled.
            tutString[0].hintTxt[0] = "「點蟲蟲」是一款考驗" + "<color=#F05B5BFF>" + "專注力" + "</color>" + "的遊戲。";
            tutString[0].hintTxt[1] = "畫面上會出現各種昆蟲，你需要找出" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」的一隻。";
            tutString[0].hintTxt[2] = "有兩隻蝴蝶都是" + "<color=#F05B5BFF>" + "相同顏色" + "</color>" + "，\n因此這兩隻" + "<color=#F05B5BFF>" + "不是「最獨特」" + "</color>" + "的。";
            tutString[0].hintTxt[3] = "請你" + "「" + "<color=#F05B5BFF>" + "點擊" + "</color>" + "」" + "一下" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」" + "的昆蟲。";
            tutString[0].hintTxt[4] = "對了！做得好！現在請你嘗試另一個組合。";
            tutString[0].hintTxt[5] = "你需要找出" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」的一隻昆蟲。";
            tutString[0].hintTxt[6] = "有兩隻昆蟲是" + "<color=#F05B5BFF>" + "相同種類" + "</color>" + "，\n因此這兩隻" + "<color=#F05B5BFF>" + "不是「最獨特」" + "</color>" + "的。";
            tutString[0].hintTxt[7] = "請你" + "「" + "<color=#F05B5BFF>" + "點擊" + "</color>" + "」" + "一下" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」" + "的昆蟲。";
            tutString[0].hintTxt[8] = "對了！做得好！現在請你嘗試另一個組合。";
            tutString[0].hintTxt[9] = "你需要找出" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」的一隻昆蟲。";
            tutString[0].hintTxt[10] = "有兩隻昆蟲是" + "<color=#F05B5BFF>" + "相同花紋" + "</color>" + "，\n因此這兩隻" + "<color=#F05B5BFF>" + "不是「最獨特」" + "</color>" + "的。";
            tutString[0].hintTxt[11] = "請你" + "「" + "<color=#F05B5BFF>" + "點擊" + "</color>" + "」" + "一下" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」" + "的昆蟲。";
            tutString[0].hintTxt[12] = "做得好！你已經完成教學。" + "\n" + "<color=#F05B5BFF>" + "(如果你還未清楚玩法，可以在下一頁" + "\n" +"點擊" + "「" + "重溫" + "」" + "來重新開始教學。)" + "</color>";

            // The levels 11 and 24 are written into these hint lines as literals, so changing
            // tutLevelList updates the titles but not this text.
            tutString[1].hintTxt[0] = "恭喜你！你已經在「點蟲蟲」" + "中達到" + "<color=#F05B5BFF>" + "難度等級11" + "</color>" + "。" + "\n" + "由這個等級開始你將會遇到一個新挑戰：" + "「" + "<color=#F05B5BFF>" +"方向"+ "</color>" + "」分辨。";
            tutString[1].hintTxt[1] = "你需要找出" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」的一隻昆蟲。";
            tutString[1].hintTxt[2] = "畫面上有兩隻蝴蝶的面向" + "「" + "<color=#F05B5BFF>" + "方向" + "</color>" + "」是上方，" + "\n" + "因此這兩隻" + "<color=#F05B5BFF>" + "不是「最獨特」" + "</color>" + "的。";
            tutString[1].hintTxt[3] = "請你" + "「" + "<color=#F05B5BFF>" + "點擊" + "</color>" + "」" + "一下" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」" + "的昆蟲。";
            tutString[1].hintTxt[4] = "做得好！你已經完成教學。" + "\n" + "<color=#F05B5BFF>" + "(如果你還未清楚玩法，可以在下一頁" + "\n" + "點擊" + "「" + "重溫" + "」" + "來重新開始教學。)" + "</color>";

            tutString[2].hintTxt[0] = "恭喜你！你已經在「點蟲蟲」" + "中達到" + "<color=#F05B5BFF>" + "難度等級24" + "</color>" + "。" + "\n" + "由這個難度開始你將會遇到一個新挑戰：" + "「" + "<color=#F05B5BFF>" + "轉向" + "</color>" + "」分辨。";
            tutString[2].hintTxt[1] = "你需要找出" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」的一隻昆蟲。";
            tutString[2].hintTxt[2] = "畫面上有兩隻甲蟲是" + "「" + "<color=#F05B5BFF>" + "向右轉" + "</color>" + "」，" + "\n" + "因此這兩隻" + "<color=#F05B5BFF>" + "不是「最獨特」" + "</color>" + "的。";
            tutString[2].hintTxt[3] = "請你" + "「" + "<color=#F05B5BFF>" + "點擊" + "</color>" + "」" + "一下" + "「" + "<color=#F05B5BFF>" + "最獨特" + "</color>" + "」" + "的昆蟲。";
            tutString[2].hintTxt[4] = "做得好！你已經完成教學。" + "\n" + "<color=#F05B5BFF>" + "(如果你還未清楚玩法，可以在下一頁" + "\n" + "點擊" + "「" + "重溫" + "」" + "來重新開始教學。)" + "</color>";

        }
        /// <summary>
        /// Reads nameChinese from gameSettings, which must be assigned before SetTutorial runs.
        /// </summary>
        private void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
