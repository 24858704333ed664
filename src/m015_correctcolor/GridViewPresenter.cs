/*
 * Places each grid's bulb at a fixed anchored offset during Init and keeps a per-round list of
 * active grids. Reset replaces that list with an empty one, and AddViewToActiveList appends to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m015_correctcolor
{
  public class GridViewPresenter : GameViewPresenterBase
  {
        public GridView gridPrefab;
        private List<Vector2> hardcodeBulbOffsetList;
        /* bulb offset list: t=1)(120, 135), t=2)(55, 75), t=3)(-115, 120), t=4)(-150, 25), t=5)(130, -35),
         * 					 t=6)(58, 0), t=7)(170, 85), t=8)(35, 135), t=9)(-20, 35), t=10)(-235, 0), 
         *					 t=11)(170, 0), t=12)(35, -85). */

        public List<GridView> gridTotalList;
        public List<GridView> gridActiveList;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Init()
        {
            SetHardcodeOffsetList();
        }

        public void Reset()
        {
            // Each call replaces the list, so Reset must run before AddViewToActiveList; otherwise
            // the list may not have been created yet.
            gridActiveList = new List<GridView>();
        }

        public void AddViewToActiveList(GridView view)
        {
            gridActiveList.Add(view);
        }

        void SetHardcodeOffsetList()
        {
            hardcodeBulbOffsetList = new List<Vector2>();
            hardcodeBulbOffsetList.Add(new Vector2(120, 135));
            hardcodeBulbOffsetList.Add(new Vector2(55, 75));
            hardcodeBulbOffsetList.Add(new Vector2(-115, 120));
            hardcodeBulbOffsetList.Add(new Vector2(-150, 25));
            hardcodeBulbOffsetList.Add(new Vector2(130, -35));
            hardcodeBulbOffsetList.Add(new Vector2(58, 0));
            hardcodeBulbOffsetList.Add(new Vector2(170, 85));
            hardcodeBulbOffsetList.Add(new Vector2(35, 135));
            hardcodeBulbOffsetList.Add(new Vector2(-20, 35));
            hardcodeBulbOffsetList.Add(new Vector2(-235, 0));
            hardcodeBulbOffsetList.Add(new Vector2(170, 0));
            hardcodeBulbOffsetList.Add(new Vector2(35, -85));

            // Grid i receives offset i. For example, grid 0 is placed at (120, 135). If
            // gridTotalList holds more than the twelve offsets, indexing the offset list throws
            // ArgumentOutOfRangeException.
            for(int i = 0; i < gridTotalList.Count; i++)
            {
                // A bulb view without a RectTransform is not moved; an error is logged instead and
                // the loop continues with the next grid.
                if(gridTotalList[i].bulbView.GetComponent<RectTransform>() != null)
                {
                    gridTotalList[i].bulbView.GetComponent<RectTransform>().anchoredPosition = hardcodeBulbOffsetList[i];
                }
                else
                {
                    Debug.LogError("Cannot get Rect Transform!");
                }
            }
        }
    }
}
