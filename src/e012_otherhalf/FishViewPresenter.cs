/*
 * Builds a palette of seven color sets from hex strings at Init and uses it to color fish views.
 * ColorPoolSetup parses six strings per set into the body, pattern, tail and fin arrays. SetupFish
 * then picks the pattern sprite and colors by the attribute's colorId and patternId and hands them
 * to the view. Init must run before SetupFish, or fishColor is null.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace e012_otherhalf
{
	public class FishViewPresenter : GameViewPresenterBase
	{
		public Sprite[] fishType;
		
		[Header("Setup by Script")]
		private string[,] _colorStringArray;
		private FishColor[] _fishColor;
		private int totalColorNum;
		public FishColor[] fishColor
		{
			get { return _fishColor; }
		}
		
		public void Init()
		{
			base.Init();
			ColorPoolSetup();
		}
		
		public void SetupFish(FishView _view, FishAttr _attr)
		{
			// The view receives a FishAttr built from _attr rather than _attr itself.
			FishAttr tempFish = new FishAttr(_attr);
			Sprite pattern_img = fishType[_attr.patternId];
			// colorId must be 0 to 6. patternId indexes fishType and the three-slot pattern and
			// body arrays, so it must be 0 to 2 and within fishType. Slot 0 of those arrays is
			// never filled, so patternId 0 gives the all-zero default Color32.
			Color32 pattern = fishColor[_attr.colorId].pattern[_attr.patternId];
			Color32 body = fishColor[_attr.colorId].body[_attr.patternId];
			// Fin and tail arrays have two slots, and only slot 1 is parsed, so index 1 is the one
			// holding a color.
			Color32 fin = fishColor[_attr.colorId].fin[1];
			Color32 tail = fishColor[_attr.colorId].tail[1];

			_view.SetupFish(tempFish, pattern_img, pattern, body, fin, tail);
		}
		
		//The setup of the final Color.
		private void ColorPoolSetup()
		{
			totalColorNum = 7;
			
			// One row per color set, six strings per row, read in order by the loops below.
			_colorStringArray = new string[totalColorNum, 6];
			
				//Orange
				_colorStringArray[0,0] = "#f0a941";
				_colorStringArray[0,1] = "#ffe9c7";
				_colorStringArray[0,2] = "#d48d3d";
				
				_colorStringArray[0,3] = "#f0a941";
				_colorStringArray[0,4] = "#d48d3d";
				_colorStringArray[0,5] = "#d48d3d";

				//Gray
				_colorStringArray[1,0] = "#596c71";
				_colorStringArray[1,1] = "#d6e5e8";
				_colorStringArray[1,2] = "#89a5ab";
				
				_colorStringArray[1,3] = "#596c71";
				_colorStringArray[1,4] = "#89a5ab";
				_colorStringArray[1,5] = "#89a5ab";

				//Green
				_colorStringArray[2,0] = "#42ad7f";
				_colorStringArray[2,1] = "#d4ffef";
				_colorStringArray[2,2] = "#bdffea";

				_colorStringArray[2,3] = "#42ad7f";
				_colorStringArray[2,4] = "#bdffea";
				_colorStringArray[2,5] = "#bdffea";

				//Blue
				_colorStringArray[3,0] = "#2080ad";
				_colorStringArray[3,1] = "#edf3ff";
				_colorStringArray[3,2] = "#bddaff";
				
				_colorStringArray[3,3] = "#2080ad";
				_colorStringArray[3,4] = "#bddaff";
				_colorStringArray[3,5] = "#bddaff";

				//Red Yellow
				_colorStringArray[4,0] = "#d1642e";
				_colorStringArray[4,1] = "#fce4d4";
				_colorStringArray[4,2] = "#ffcca8";
				
				_colorStringArray[4,3] = "#d1642e";
				_colorStringArray[4,4] = "#ffcca8";
				_colorStringArray[4,5] = "#ffcca8";
				
				//Red
				_colorStringArray[5,0] = "#a64646";
				_colorStringArray[5,1] = "#ffd6cf";
				_colorStringArray[5,2] = "#f7c3c3";
				
				_colorStringArray[5,3] = "#b0423e";
				_colorStringArray[5,4] = "#f7c3c3";
				_colorStringArray[5,5] = "#f7c3c3";

				//Purple
				_colorStringArray[6,0] = "#7852a1";
				_colorStringArray[6,1] = "#efe6ff";
				_colorStringArray[6,2] = "#e7cfff";
				
				_colorStringArray[6,3] = "#7852a1";
				_colorStringArray[6,4] = "#e7cfff";
				_colorStringArray[6,5] = "#e7cfff";
			
				
				int patternOneColorCount = 3;
				int patternTwoColorCount = 3;
				int tailColorCount = 2;
				int finColorCount = 2;
				
				_fishColor = new FishColor[totalColorNum];
				
					// stringArrayCounter walks a row in order. body[1] and body[2] take strings 0
					// and 1, pattern[1] and pattern[2] take 2 and 3, tail[1] takes 4 and fin[1]
					// takes 5. Every loop skips j = 0, so that slot keeps its default.
					for (int i = 0; i < _colorStringArray.GetLength(0); i++)
					{
						int stringArrayCounter = 0;
					
						_fishColor[i] = new FishColor();
					
						_fishColor[i].body = new Color32[patternOneColorCount];
						for (int j = 0; j < patternOneColorCount; j++)
						{
							if (j != 0)
							{
								Color tempColor;
								// The counter advances only on a successful parse. A string that
								// fails leaves its slot at the default, and every later part of
								// that row reads one string earlier.
								if (ColorUtility.TryParseHtmlString(_colorStringArray[i,stringArrayCounter], out tempColor))
								{
									_fishColor[i].body[j] = tempColor;
									stringArrayCounter++;
								}
							}
						}
					
						_fishColor[i].pattern = new Color32[patternTwoColorCount];
						for (int j = 0; j < patternTwoColorCount; j++)
						{
							if (j != 0)
							{
								Color tempColor;
								if (ColorUtility.TryParseHtmlString(_colorStringArray[i,stringArrayCounter], out tempColor))
								{
									_fishColor[i].pattern[j] = tempColor;
									stringArrayCounter++;
								}
							}
						}
					
						_fishColor[i].tail = new Color32[tailColorCount];
						for (int j = 0; j < tailColorCount; j++)
						{
							if (j != 0)
							{
								Color tempColor;
								if (ColorUtility.TryParseHtmlString(_colorStringArray[i,stringArrayCounter], out tempColor))
								{
									_fishColor[i].tail[j] = tempColor;
									stringArrayCounter++;
								}
							}
						}
						
						_fishColor[i].fin = new Color32[finColorCount];
						for (int j = 0; j < finColorCount; j++)
						{
							if (j != 0)
							{
								Color tempColor;
								if (ColorUtility.TryParseHtmlString(_colorStringArray[i,stringArrayCounter], out tempColor))
								{
									_fishColor[i].fin[j] = tempColor;
									stringArrayCounter++;
								}
							}
						}
					}
		}
	}
}
