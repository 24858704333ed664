/*
 * Builds the tutorial text for this game. Init sets up one tutorial with a single goal, and
 * SetTutorial then fills in the title, the ten hint entries and the game's Chinese name. Init must
 * run first, because the hint array is sized from the goal count that Init computes.
 */
using System;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace m013_clickbyorder
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        public TutStringGroup[] tutString;
        private int tutorialGoalsCount;

        [Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }

        public void Init()
        {
            // With totalList = {1}, the loop below sums to a goal count of 1, which sets the size
            // of tutString.
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };

            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount = tutorialGoalsCount + totalList[i];
                   
            }
        }

        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }

        private void SetTutorialTitles()
        {
            tutorialTitles = new string[1];
            tutorialTitles[0] = "教學1 ：認識「順序」「倒序」記憶";
        }

        /// <summary>
        /// SetTutorial does not call this, so GetQuickRecapString returns whatever this method last
        /// stored.
        /// </summary>
        public void SetQuickRecapString()
        {
            quickRecapString = new string[3];
            quickRecapString[0] = "1. 請記住畫面中星星出現的次序。";
            quickRecapString[1] = "2. 當星星轉成<color=#64C5CCFF>藍色</color>，\n你需要順序點擊剛才星星出現的次序。";
            quickRecapString[2] = "3. 如星星轉成<color=#FF804AFF>橙色</color>，\n你則需要倒序點擊剛才星星出現的次序。";
        }


        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        private void SetTutorialText()
        {
            // If Init has not run, tutorialGoalsCount is 0, the array is empty, and the write to
            // index 0 throws IndexOutOfRangeException.
            tutString = new TutStringGroup[tutorialGoalsCount]; 

            tutString[0] = new TutStringGroup();
            // The ten hints appear in display order. Entries 2–4 ask for taps in the order the
            // stars appeared once they turn blue, and entries 6–8 ask for reverse order once they
            // turn orange. The text uses rich-text colour tags.
            tutString[0].hintTxt = new string[10];
            tutString[0].hintTxt[0] = "「點點星光」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。";
            tutString[0].hintTxt[1] = "遊戲過程中，星星會逐一出現。\n請<color=#F05B5BFF>留意星星出現的次序</color>。";
            tutString[0].hintTxt[2] = "若星星的顏色轉換成「<color=#64C5CCFF>藍色</color>」，\n您需要以「<color=#64C5CCFF>順序</color>」的方式「<color=#F05B5BFF>點擊</color>」星星。\n請「<color=#F05B5BFF>點擊</color>」第一顆出現的星星。";
            tutString[0].hintTxt[3] = "請「<color=#F05B5BFF>點擊</color>」第二顆出現的星星。";
            tutString[0].hintTxt[4] = "請「<color=#F05B5BFF>點擊</color>」第三顆出現的星星。";
            tutString[0].hintTxt[5] = "做得好！現在請你嘗試新的規則。請<color=#F05B5BFF>留意星星出現的次序</color>。";
            tutString[0].hintTxt[6] = "若星星的顏色轉換成「<color=#FF804AFF>橙色</color>」，\n您需要以「<color=#FF804AFF>倒序</color>」的方式「<color=#F05B5BFF>點擊</color>」星星。\n請「<color=#F05B5BFF>點擊</color>」第三顆出現的星星。";
            tutString[0].hintTxt[7] = "請「<color=#F05B5BFF>點擊</color>」第二顆出現的星星。";
            tutString[0].hintTxt[8] = "請「<color=#F05B5BFF>點擊</color>」第一顆出現的星星。";
            tutString[0].hintTxt[9] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
        }

        private void LoadGameInfo()
        {
            // Copies the Chinese display name from the game settings held by the base model.
            _gameChineseName = gameSettings.nameChinese;
        }
            
    }
}
