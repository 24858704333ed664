/*
 * Holds the tutorial text for three tutorial steps and the tables behind it. Init must run before
 * SetTutorial: it sets the per-step counts and unlock levels and sums the counts into
 * tutorialGoalsCount, which sizes the hint array. SetTutorial then builds the titles, fills each
 * step's hint strings and copies the game's Chinese name from gameSettings. The quick-recap prompt
 * is set separately.
 */
using System;
using UnityEngine;

namespace e008_fromsmalltobig
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel> {

        public TutStringGroup[] tutString;
        public string[,] chineseWords;

        private int tutorialGoalsCount;

        public TutorialDataModel() {
        }

        public void Init() {
            // Three steps with one goal each. tutLevelList holds levels 1, 6 and 18, and the
            // titles read entries 1 and 2, so the second and third titles show 6 and 18.
            totalList = new int[] { 1, 1, 1 };
            tutLevelList = new int[] { 1, 6, 18 };
			tutorialGoalsCount = 0;
			// Sum of totalList: 1 + 1 + 1 = 3, which becomes the length of tutString.
			for (int i = 0; i < totalList.Length; i++) {
				tutorialGoalsCount += totalList[i];
			}
        
			// Two rows of Chinese numerals indexed by row and digit: row 0 holds the ones at
			// columns 1 to 9, row 1 the matching tens, and column 0 of each row is string.Empty.
			chineseWords = new string[,] {
				{ string.Empty , "一", "二", "三", "四", "五", "六", "七", "八", "九" },
				{ string.Empty , "十", "二十", "三十", "四十", "五十", "六十", "七十", "八十", "九十" }
			};
		}

        /// <summary>
        /// Runs titles, then text, then game info. SetTutorialText needs tutorialGoalsCount from
        /// Init; with a count of 0, the array would be empty and the write to tutString[0] would
        /// throw.
        /// </summary>
        public void SetTutorial() {
            SetTutorialTitles();
            SetTutorialText();
            LoadGameInfo();
        }

        /// <summary>
        /// Builds the three titles in a local array and assigns them once; titles 2 and 3 read
        /// tutLevelList, which Init fills.
        /// </summary>
        private void SetTutorialTitles() {
			string[] t = new string[3];

			// ------ Step 1  ------
			t[0] = "教學1 ：「由小到大」排列";
			
			// ------ Step 2  ------
			t[1] = "教學2 ：難度等級" + tutLevelList[1] + "：「算式」標籤";

			// ------ Step 3  ------
			t[2] = "教學3 ：難度等級" + tutLevelList[2] + "：「折扣」小標籤";
			tutorialTitles = t;
		}

		#region Quick Recap

		/// <summary>
		/// Holds a single prompt; GetQuickRecapString returns this same array object, not a copy.
		/// </summary>
		public void SetQuickRecapString() {
			quickRecapString = new string[1];

			//Large Prompt string - Quick Recap            
			quickRecapString[0] = "以小至大的次序點選標籤";
        }

		public string[] GetQuickRecapString() {
			return quickRecapString;
		}
		#endregion

		/// <summary>
		/// Each step's hint array has a fixed length of 12, 8 and 13. The same prompt is repeated
		/// across consecutive slots, such as step 1 slots 1 to 4, so every slot up to the last
		/// holds text.
		/// </summary>
		private void SetTutorialText() {
			
			//Step 1			                			
			tutString = new TutStringGroup[tutorialGoalsCount];
			// Only three groups are created, so the fixed indices 0 to 2 rely on
			// tutorialGoalsCount being 3.
			tutString[0] = new TutStringGroup();
			tutString[1] = new TutStringGroup();
			tutString[2] = new TutStringGroup();
			
			tutString[0].hintTxt = new string[12];
			tutString[1].hintTxt = new string[8];
			tutString[2].hintTxt = new string[13];

            tutString[0].hintTxt[0] = "「從小到大」是一款考驗<color=#F05B5BFF>執行力</color>的遊戲。";
			tutString[0].hintTxt[1] = "請你留意每一個數字，並由「<color=#F05B5BFF>最小</color>」的數目開始，\n一直「<color=#F05B5BFF>點擊</color>」到「<color=#F05B5BFF>最大</color>」的數目。";
            tutString[0].hintTxt[2] = tutString[0].hintTxt[1];
            tutString[0].hintTxt[3] = tutString[0].hintTxt[1];
            tutString[0].hintTxt[4] = tutString[0].hintTxt[1];

            tutString[0].hintTxt[5] = "做得好！現在請你再嘗試一次，而今次將會出現一些變化。";
            tutString[0].hintTxt[6] = "標籤內除了數字，還有機會出現「點數」和「漢字數字」。";
            tutString[0].hintTxt[7] = "請你由「<color=#F05B5BFF>最小</color>」的數目開始，\n一直「<color=#F05B5BFF>點擊</color>」到「<color=#F05B5BFF>最大</color>」的數目。";
            tutString[0].hintTxt[8] = tutString[0].hintTxt[7];
            tutString[0].hintTxt[9] = tutString[0].hintTxt[7];
            tutString[0].hintTxt[10] = tutString[0].hintTxt[7];

            tutString[0].hintTxt[11] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";

            // ------ Step 2  ------
            tutString[1].hintTxt[0] = "恭喜你！你已經在遊戲「從小到大」中達到<color=#F05B5BFF>難度等級6</color>。" +
                "\n由這個難度等級你將會遇到一個新挑戰：「<color=#F05B5BFF>算式</color>」標籤。";
			tutString[1].hintTxt[1] = "標籤內除了「數字」、「點數」和「漢字數字」之外，" +
				"\n還有可能是一條<color=#F05B5BFF>算式</color>。";
			tutString[1].hintTxt[2] = "請你先計算出標籤上算式的答案：<color=#F05B5BFF>4+5=9</color>；" + 
				"\n即是這張標籤的數目是<color=#F05B5BFF>9</color>。";
            
            tutString[1].hintTxt[3] = "請你由「<color=#F05B5BFF>最小</color>」的數目開始，\n一直「<color=#F05B5BFF>點擊</color>」到「<color=#F05B5BFF>最大</color>」的數目。";
            tutString[1].hintTxt[4] = tutString[1].hintTxt[3];
            tutString[1].hintTxt[5] = tutString[1].hintTxt[3];
            tutString[1].hintTxt[6] = tutString[1].hintTxt[3];

            tutString[1].hintTxt[7] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";


            // ------ Step 3  ------
            tutString[2].hintTxt[0] = "恭喜你！你已經在遊戲「從小到大」中達到<color=#F05B5BFF>難度等級18</color>。" +
				"\n由這個等級開始你將會遇到一個新挑戰：「<color=#F05B5BFF>折扣</color>」標籤。";
            // The step 3 hints work their examples in the text: 70 gives 14 here, and 80 gives 16
            // in the second form at hint 7.
            tutString[2].hintTxt[1] = "現在標籤內可能會貼有折扣的標籤。" +
                "\n你需要計算「折扣」小標籤：<color=#F05B5BFF>70的二折=14</color>；" +
                "\n即是這張標籤的數目是<color=#F05B5BFF>14</color>。";
            tutString[2].hintTxt[2] = "請你由「<color=#F05B5BFF>最小</color>」的數目開始，\n一直「<color=#F05B5BFF>點擊</color>」到「<color=#F05B5BFF>最大</color>」的數目。";
            tutString[2].hintTxt[3] = tutString[2].hintTxt[2];
            tutString[2].hintTxt[4] = tutString[2].hintTxt[2];
            tutString[2].hintTxt[5] = tutString[2].hintTxt[2];

            tutString[2].hintTxt[6] = "對了！恭喜你！現在請你再嘗試一次。" +
				"\n而今次「折扣」標籤會有所變化。";
            tutString[2].hintTxt[7] = "你需要計算「折扣」小標籤： <color=#F05B5BFF>80減去80%等於16</color>；" +
				"\n即是這張標籤的數目是<color=#F05B5BFF>16</color>。";

            tutString[2].hintTxt[8] = "請你由「<color=#F05B5BFF>最小</color>」的數目開始，\n一直「<color=#F05B5BFF>點擊</color>」到「<color=#F05B5BFF>最大</color>」的數目。";
            tutString[2].hintTxt[9] = tutString[2].hintTxt[8];
            tutString[2].hintTxt[10] = tutString[2].hintTxt[8];
            tutString[2].hintTxt[11] = tutString[2].hintTxt[8];

            tutString[2].hintTxt[12] = "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>";
		}

        /// <summary>
        /// Reads the inherited gameSettings, so it must be set by the time SetTutorial runs.
        /// </summary>
        private void LoadGameInfo() {
            _gameChineseName = gameSettings.nameChinese;
        }

		/// <summary>
		/// Serializable holder for one step's hint strings.
		/// </summary>
		[Serializable]
		public class TutStringGroup {
			public string[] hintTxt;
		}
    }
}
