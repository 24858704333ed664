/*
 * Supplies the tutorial's titles, hint strings and quick-recap lines to the tutorial base. Init
 * must run before SetTutorial, because tutorialGoalsCount, the sum of totalList, sets the size of
 * the tutString array that SetTutorialText fills. SetTutorial then fills titles and hints and
 * copies the Chinese game name from gameSettings.
 */
using UnityEngine;
using ELLEVO;

namespace m010_hiking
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

		public TutorialDataModel(){

		}

		public void Init(){
			this.totalList = new int[]{1};
			this.tutLevelList = new int[]{1}; 

			this.tutorialGoalsCount = 0;
			// With totalList {1}, the count is 1, so tutString has only index 0.
			for (int i = 0; i < this.totalList.Length; i++) {
				this.tutorialGoalsCount += this.totalList [i];
			}
		}

		public void SetTutorial()
		{
			this.SetTutorialTitles ();
			this.SetTutorialText ();

			this.LoadGameInfo ();
		}

	    private void SetTutorialTitles()
	    {
	        this.tutorialTitles = new string[]
	        {
	            "教學1 ：點選「新」的用品"
	        };
	    }

		/// <summary>
		/// SetTutorial does not call this, so it must be called on its own before
		/// GetQuestionRecapString returns these lines.
		/// </summary>
		public void SetQuickRecapString() {
			this.quickRecapString = new string[]
			{ 
				"1. 記住當前版面出現過的行山用品",
				"2. 到下一版面時，\n點選上一版面沒有出現過的行山用品。"
			}; 
		} 

		public string[] GetQuickRecapString() {
			return this.quickRecapString;
		}

		private void SetTutorialText()
		{
			// To add another tutorial, extend totalList in Init and fill the new index here;
			// otherwise writing past index 0 goes out of range.
			tutString = new TutStringGroup[this.tutorialGoalsCount];

			tutString[0] = new TutStringGroup();				
			tutString [0].hintTxt = new string[] { 
				"「行山用品」是一款考驗<color=#F05B5BFF>記憶力</color>的遊戲。",
				"畫面上出現了3種行山用品，\n分別是「<color=#F05B5BFF>繩</color>」、「<color=#F05B5BFF>手電筒</color>」和「<color=#F05B5BFF>火柴</color>」。",
				"請你記著現時出現的行山用品，\n之後所有用品會收起，並會出現另一組用品。",
				"留意到嗎？現在重新出現了3件行山用品，\n而其中一件是上一頁不存在的。",
				"「<color=#F05B5BFF>繩</color>」剛才有出現過的。", 
				"「<color=#F05B5BFF>手電筒</color>」剛才有出現過的。", 
				"「<color=#F05B5BFF>萬用刀</color>」是唯一一件用品在<color=#F05B5BFF>上一頁不存在</color>的。\n請「<color=#F05B5BFF>點擊</color>」上一頁不存在的用品。", 
				"做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>"
			};

		}

		private void LoadGameInfo()
		{
			this._gameChineseName = this.gameSettings.nameChinese;
		}
    }
}
