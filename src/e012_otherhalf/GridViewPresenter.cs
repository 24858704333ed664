using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace e012_otherhalf
{ 
	/// <summary>
	/// Builds grid cells and keeps them by row and column.
	/// </summary>
	public class GridViewPresenter : GameViewPresenterBase
	{
		//Grid Pool.
		public List<GridView> usedGridList;									//including all the grid in the unlocked region.
		public List<GridView> unusedGridList;								//including all the grid in the lockedRegion.
		public List<GridView> totalGridList;													//the total amount of grid
		public GridView[,] gridPosArray;									//2D grid to build up the whole grid.
		public GridView gridViewPrefab;										//gridObject

		public void Init()
		{
			base.Init();
			
			usedGridList = new List<GridView>();
			unusedGridList = new List<GridView>();
			totalGridList = new List<GridView>();

			gridPosArray = new GridView[0,0];
		}

		//Create a 2D girid array by inputting the GameSetting.
		public void CreateGridPosArray(int _row, int _column)
		{
			// Replaces the array, so cells made earlier are no longer reachable through it.
			gridPosArray = new GridView[_row,_column];
		}
		
		//Create the GridObj by using Instantiate()
		public void CreateGrid(GridAttr _attr, Transform _transform)
		{
			GridView tempGridView = Instantiate(gridViewPrefab, _transform);
			tempGridView.attr = _attr;
			// Row and column must be inside the size given to CreateGridPosArray.
			gridPosArray[tempGridView.attr.gridRowPosIndex,tempGridView.attr.gridColumnPosIndex] = tempGridView;
		}

		//The function need to be called when the game is initiated.
		public void InitGridList()
		{
			// Clears the used and unused lists; totalGridList and the position array are left as
			// they are.
			unusedGridList = new List<GridView>();
			usedGridList = new List<GridView>();
		}
	}
}
