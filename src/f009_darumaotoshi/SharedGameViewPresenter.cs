/*
 * Builds the game's fixed color palette from HTML hex strings and bundles it into one shared
 * BoardColorDataClass. Init runs the base setup, sets the palette size, then calls SetupColorPool
 * to fill the string and Color32 arrays. Only after that does it copy the parsed colors into
 * colorData; building colorData first would capture null arrays and default colors.
 */
using UnityEngine;

namespace f009_darumaotoshi{
	public class SharedGameViewPresenter : GameViewPresenterBase {
		/// <summary>
		/// Palette size: SetupColorPool sizes all four arrays from it and writes indices 0 to 4
		/// directly, so it must be at least 5 when that runs.
		/// </summary>
		int totalColors;

		string[] boardColorStrings;
		string[] rhombusColorStrings;
		Color32[] _boardColors;
		Color32[] _rhombusColors;

		string bombBoardColorString;
		string bombRhombusColorString;
		string bombOutterRhombusColorString;
		Color32 _bombBoardColor;
		Color32 _bombRhombusColor;
		Color32 _bombOutterRhombusColor;

		string wrongBoardColorString;
		string wrongRhombusColorString;
		Color32 _wrongBoardColor;
		Color32 _wrongRhombusColor;

		/// <summary>
		/// Holds references to the same Color32 arrays, so later writes to _boardColors or
		/// _rhombusColors show through it.
		/// </summary>
		public BoardColorDataClass colorData;

		public SharedGameViewPresenter(){
		}
		public void Init(){
			base.Init();

			this.totalColors = 5;
			SetupColorPool();
			this.colorData = new BoardColorDataClass(){
				bombBoardColor = this._bombBoardColor,
				bombRhombusColor = this._bombRhombusColor,
				bombOutterRhombusColor = this._bombOutterRhombusColor,
				wrongBoardColor = this._wrongBoardColor,
				wrongRhombusColor = this._wrongRhombusColor,
				boardColors = this._boardColors,
				rhombusColors = this._rhombusColors
			};
		}
		void SetupColorPool(){
			this.boardColorStrings = new string[this.totalColors];
			this.rhombusColorStrings = new string[this.totalColors];
			this._boardColors = new Color32[this.totalColors];
			this._rhombusColors = new Color32[this.totalColors];

			this.boardColorStrings[0] = "#B85E5EFF"; //red
			this.boardColorStrings[1] = "#A9B85EFF"; //yellow
			this.boardColorStrings[2] = "#5E81B8FF"; //blue
			this.boardColorStrings[3] = "#8D58A1FF"; //magenta
			this.boardColorStrings[4] = "#65B8B4FF"; //cyan

			this.rhombusColorStrings[0] = "#A25353FF"; 
			this.rhombusColorStrings[1] = "#94A253FF";
			this.rhombusColorStrings[2] = "#5371A2FF";
			this.rhombusColorStrings[3] = "#7C4D8DFF";
			this.rhombusColorStrings[4] = "#59A29EFF";

			Color c;
			// Board and rhombus strings share an index, so entry i of each array forms a matched
			// pair. A string that fails to parse leaves its slot at default(Color32), with all
			// channels zero.
			for (int i = 0; i < this.boardColorStrings.Length; i++) {
				if(ColorUtility.TryParseHtmlString(this.boardColorStrings[i], out c)){
					// Color converts implicitly to Color32, scaling each 0–1 channel to 0–255.
					this._boardColors[i] = c;
				}
				if(ColorUtility.TryParseHtmlString(this.rhombusColorStrings[i], out c)){
					this._rhombusColors[i] = c;
				}
			}

			this.bombBoardColorString = "#3B3937FF";
			this.bombRhombusColorString = "#EAB54BFF";
			this.bombOutterRhombusColorString = "#BD8631FF";

			// Each special color is parsed on its own, and on failure its field keeps its default
			// value.
			if(ColorUtility.TryParseHtmlString(this.bombBoardColorString, out c)){
				this._bombBoardColor = c;
			}
			if(ColorUtility.TryParseHtmlString(this.bombRhombusColorString, out c)){
				this._bombRhombusColor = c;
			}
			if(ColorUtility.TryParseHtmlString(this.bombOutterRhombusColorString, out c)){
				this._bombOutterRhombusColor = c;
			}

			this.wrongBoardColorString = "#B52C2CFF"; //red
			this.wrongRhombusColorString = "#612222FF";
			if(ColorUtility.TryParseHtmlString(this.wrongBoardColorString, out c)){
				this._wrongBoardColor = c;
			}
			if(ColorUtility.TryParseHtmlString(this.wrongRhombusColorString, out c)){
				this._wrongRhombusColor = c;
			}
		}
	}
}
