/*
 * Tutorial data for the game. Init sets up one tutorial with one goal, and SetTutorial fills in
 * the title, the six hint strings and the game's Chinese name. The quick recap string is set and
 * read through its own pair of methods.
 */
using UnityEngine;

namespace l003_sailboat
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [System.Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }

        public TutStringGroup[] tutString;
        private int tutorialGoalsCount;

        public void Init()
        {
            // One entry of 1 makes tutorialGoalsCount 1, which sizes tutString.
            totalList = new int[] { 1 };
            tutLevelList = new int[] { 1 };
            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
            {
                tutorialGoalsCount += totalList[i];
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
            tutorialTitles = new string[1] { "教學1 ：分辨「錯別字」" };
        }

        public void SetQuickRecapString()
        {
            quickRecapString = new string[1] { "點選兩組詞語中屬「正字」的一組。" };
        }

        public string[] GetQuickRecapString()
        {
            // SetTutorial does not fill this, so it holds whatever SetQuickRecapString last set.
            return quickRecapString;
        }

        private void SetTutorialText()
        {
            // Init must run first; with a count of 0 the array is empty and the write to index 0
            // fails.
            tutString = new TutStringGroup[tutorialGoalsCount];

            // tut 1
            tutString[0] = new TutStringGroup();

            // The hint text uses rich-text color tags and newline escapes.
            tutString[0].hintTxt = new string[6];
            tutString[0].hintTxt[0] = "「別字風浪」是一款考驗<color=#F05B5BFF>語文能力</color>的遊戲。";
            tutString[0].hintTxt[1] = "遊戲開始時，在畫面上會出現一艘帆船，並會慢慢向後移動。\n<color=#F05B5BFF>(注意: 小心巨浪！當巨浪碰到帆船，便會將帆船擊沈。)</color>";
            tutString[0].hintTxt[2] = "畫面中央會出現兩組中文字，當中會有一組是錯別字。";
            tutString[0].hintTxt[3] = "留意到嗎？「<color=#F05B5BFF>毫氣</color>」是一個<color=#F05B5BFF>錯別字</color>！";
            tutString[0].hintTxt[4] = "這一題題目的正確答案是：「<color=#F05B5BFF>豪氣</color>」。請你「<color=#F05B5BFF>點擊</color>」答案。";
            tutString[0].hintTxt[5] = "答對了！做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

        }

        private void LoadGameInfo()
        {
            _gameChineseName = gameSettings.nameChinese;
        }
    }
}
