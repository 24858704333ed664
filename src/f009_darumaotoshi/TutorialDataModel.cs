using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace f009_darumaotoshi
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

        //Dragging Checks
        private List<ArrowDirection> _totalPossibleDirection;
        public List<ArrowDirection> totalPossibleDirection { get { return _totalPossibleDirection; } }

        private List<CorrectAction> _totalPossibleAction;
        public List<CorrectAction> totalPossibleAction { get { return _totalPossibleAction; } }

        private int _remainBoardsToGenDaruma;
        public int remainBoardsToGenDaruma { get { return _remainBoardsToGenDaruma; } }

        private int _maxShowingBoards;
        public int maxShowingBoards { get { return _maxShowingBoards; } }

        private float _validDragDistance;
        public float validDragDistance { get { return _validDragDistance; } }

        public int combo = 0;

        /* 
         * Init() called by GameController.
         * Set game settings after gameSettings class is initialized.
         * Must call SetTutorial() after Init().
         */
        public void Init()
        {
            // totalList and tutLevelList run in parallel: entry i gives the page-group count and
            // the unlock level for tutorial i. Here that is one group at level 1 and one at level
            // 3.
            totalList = new int[] { 1, 1 };
            tutLevelList = new int[] { 1, 3 };

            // The sum of totalList sets the length of tutString. With {1, 1} the total is 2,
            // matching the two groups filled in SetTutorialText.
            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
                tutorialGoalsCount += totalList[i];

            // These are fixed tuning values for the tutorial. The drag distance is in the units
            // the drag code compares against.
            _remainBoardsToGenDaruma = 6;
            _maxShowingBoards = 14;
            _validDragDistance = 0.4f;

            // The enum lists must exist before anything reads totalPossibleDirection or
            // totalPossibleAction.
            InitEnumLists();
        }

        public void SetTutorial()
        {
            // The order matters: the titles read tutLevelList, so Init has to have run first.
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }

        /*
         * Only need to set titles for each tutorial page.
         * Tutorial group titles are titles that are shared for a number of tutorial pages.
         */
        void SetTutorialTitles()
        {
            tutorialTitles = new string[2] {
                "教學1 ：「方塊」和「貼紙」的顏色",
                /*
                 * Use "\n" for a newline, no action needed for <color> tag, however end tag must be included.
                 * Use string.Format(...) to format dynamic text.
                 */
                "教學2 ：\n難度等級" + tutLevelList[1] + "：「炸彈」與「箭咀提示」",
            };
        }

        public void SetQuickRecapString()
        {
            quickRecapString = new string[] {
                "1. 請留意遊戲畫面兩邊圖案的形狀及其顏色。",
                "2. 將最底的方塊向特徵相同的圖案的方向滑動。",
                "3. 如果方塊跟兩邊的圖案都不相符，\n則點擊方塊以獲得分數。"
            };
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        /*
         * tutString needs to have the same size for the respective list that set in Init().
         * Example:
         * int[] totalList = {2, 2};
         * int[] tutLevelList = {1, 3};
         * Should be:
         * tutString = new TutorialTemplate.TutStringGroup[4];
         * So each tutString has its own element in the array.
         * tutString[i].hintTxt can have any size, but make sure all are corresponding to ALL the lists above.
         * Correct:
         * tutString[0].hintTxt = new string[size1];
         * tutString[1].hintTxt = new string[size2];
         * ...
         * Incorrect:
         * tutString[0].hintTxt = new string[size1];
         * tutString[1].hintTxt = new string[size1];
         * ...
         */
        void SetTutorialText()
        {
            // Groups 0 and 1 are filled by hand below, so a totalList total other than 2 leaves
            // null groups or throws an index error.
            tutString = new TutStringGroup[tutorialGoalsCount];
            tutString[0] = new TutStringGroup();
            tutString[1] = new TutStringGroup();

            // These array sizes must match the highest hint index written below plus one: 11 + 1 =
            // 12 and 12 + 1 = 13.
            tutString[0].hintTxt = new string[12];
            tutString[1].hintTxt = new string[13];

            tutString[0].hintTxt[0] = "「達摩公仔」是一款考驗<color=#F05B5BFF>靈活性</color>的遊戲。";
            tutString[0].hintTxt[1] = "在畫面中央會降下不同顏色的方塊。";
            tutString[0].hintTxt[2] = "左邊掛畫出現了「<color=#5E81B8FF>藍色方塊</color>」的提示，\n而畫面中央「<color=#F05B5BFF>最底一層</color>」的方塊同樣是「<color=#5E81B8FF>藍色</color>」。";
            tutString[0].hintTxt[3] = "請你「<color=#F05B5BFF>按緊</color>」最底一層的方塊，並向左方拉動。";
            tutString[0].hintTxt[4] = "做得好！現在請你嘗試新的規則吧！";
            tutString[0].hintTxt[5] = "右邊掛畫出現了「<color=#148263FF>綠色</color>」菱形貼紙的提示，\n而畫面中央「<color=#F05B5BFF>最底一層</color>」方塊中間的貼紙同樣是「<color=#148263FF>綠色</color>」。";
            tutString[0].hintTxt[6] = "請你「<color=#F05B5BFF>按緊</color>」最底一層的方塊，並向右方拉動。";
            tutString[0].hintTxt[7] = "做得好！現在請你嘗試新的規則吧！";
            tutString[0].hintTxt[8] = "這次「<color=#F05B5BFF>最底一層</color>」的方塊並不是「<color=#5E81B8FF>藍色</color>」，\n因此你不能將方塊拉到左邊出口。";
            tutString[0].hintTxt[9] = "「<color=#F05B5BFF>最底一層</color>」的方塊也不是「<color=#148263FF>綠色</color>」，\n因此你不能將方塊拉到右邊出口。";
            tutString[0].hintTxt[10] = "在未能符合任何一邊的要求時，請「<color=#F05B5BFF>點擊</color>」方塊將它清除。";
            tutString[0].hintTxt[11] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            tutString[1].hintTxt[0] = "恭喜你！你已經在遊戲「達摩公仔」中達到<color=#F05B5BFF>難度等級3</color>。\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>炸彈</color>」。";
            tutString[1].hintTxt[1] = "「<color=#F05B5BFF>最底一層</color>」出現了一件黑色的方塊，那便是「<color=#F05B5BFF>炸彈</color>」。\n當「<color=#F05B5BFF>炸彈</color>」接觸到平台，便會產生震動。";
            tutString[1].hintTxt[2] = "留意到嗎？當炸彈引爆後，\n掛畫會轉變成另一種要求：「<color=#F05B5BFF>箭咀</color>」。";
            tutString[1].hintTxt[3] = "左邊掛畫現在轉換成一個「<color=#F05B5BFF>向上</color>」箭咀。\n而「<color=#F05B5BFF>最底一層</color>」的方塊同樣有「<color=#F05B5BFF>向上</color>」箭咀。";
            tutString[1].hintTxt[4] = "請你「<color=#F05B5BFF>按緊</color>」最底一層的方塊，並向左方拉動。";
            tutString[1].hintTxt[5] = "做得好！現在請你嘗試新的規則吧！";
            tutString[1].hintTxt[6] = "右邊掛畫現在轉換成一個「<color=#F05B5BFF>向下</color>」箭咀。\n而「<color=#F05B5BFF>最底一層</color>」的方塊同樣有「<color=#F05B5BFF>向下</color>」的箭咀。";
            tutString[1].hintTxt[7] = "請你「<color=#F05B5BFF>按緊</color>」最底一層的方塊，並向右方拉動。";
            tutString[1].hintTxt[8] = "做得好！現在請你嘗試新的規則吧！";
            tutString[1].hintTxt[9] = "「<color=#F05B5BFF>最底一層</color>」的方塊是一個「<color=#F05B5BFF>向右</color>」的箭咀。";
            tutString[1].hintTxt[10] = "左邊掛畫是一個「<color=#F05B5BFF>向上</color>」箭咀，右邊掛畫是一個「<color=#F05B5BFF>向下</color>」箭咀。\n兩邊都與「<color=#F05B5BFF>向右</color>」箭咀不符合。";
            tutString[1].hintTxt[11] = "在未能符合任何一邊的要求時，請「<color=#F05B5BFF>點擊</color>」方塊將它清除。";
            tutString[1].hintTxt[12] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        /*
         * Example:
         * _gameChineseName = gameSettings.nameChinese;
         */
        void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }

        /*
         * Initiate lists of enum from normal arrays.
         */
        private void InitEnumLists()
        {
            _totalPossibleDirection = new List<ArrowDirection>();
            // This assumes ArrowDirection's first 4 underlying values are 0 to 3, and
            // CorrectAction's first 3 are 0 to 2. Adding enum members without changing these
            // counts leaves the new ones out.
            for (int i = 0; i < 4; i++)
            {
                _totalPossibleDirection.Add((ArrowDirection)i);
            }

            _totalPossibleAction = new List<CorrectAction>();
            for (int i = 0; i < 3; i++)
            {
                _totalPossibleAction.Add((CorrectAction)i);
            }
        }
    }
}
