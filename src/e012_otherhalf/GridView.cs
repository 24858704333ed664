using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace e012_otherhalf
{ 
	/// <summary>
	/// One cell of the board; holds its attributes and the fish group now placed in it.
	/// </summary>
	public class GridView : GameViewBase
	{
		public GridAttr attr;
		public FishGroupView fishGroupView;
		
		//Use to check what the current item is placed in the grid.
		public void FishGroupUpdate(FishGroupView _view)
		{
			fishGroupView = _view;
		}
	}
}
