/*
 * Builds and removes the board: rows are created under verticalGroup and cells under a row, and
 * each cell is recorded in CellLayout by row and in listOfExistCells or listOfEmptyCells. Init
 * must run first, because it creates the two cell colours and the empty lists that CreateRows and
 * the cell builders add to. CreateAllCells places cells from a list of CellAttr, while CreateCells
 * fills a row with randomly coloured cells that count as existing answer cells. Every cell's click
 * is relayed through onCellClicked, and lookups by answer number search only listOfExistCells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace a016_quickeye
{
    public class CellViewPresenter : GameViewPresenterBase
    {
        public GameObject verticalGroup;

        public GameObject rowsPrefab;
        public CellView cellsPrefab;

        public List<GameObject> listOfRows;

        public List<List<CellView>> CellLayout;

        public List<CellView> listOfExistCells;

        public List<CellView> listOfEmptyCells;

        public OnCellClickedEvent onCellClicked;

		[HideInInspector]
		public Color[] cellColors;

        /// <summary>
        /// Appends rather than replaces, adding one empty CellLayout entry per row, so that after a
        /// reset the same row number indexes both listOfRows and CellLayout.
        /// </summary>
        public void CreateRows(int amtOfRows)
        {
            
            for (int i = 0; i < amtOfRows; i++)
            {
                listOfRows.Add(Instantiate(rowsPrefab, verticalGroup.transform));
                CellLayout.Add(new List<CellView>());
            }
        }

        public void ResetRows()
        {
            if (listOfRows != null)
            {
                foreach (GameObject go in listOfRows)
                {
                    Destroy(go);
                }
            }

            listOfRows = new List<GameObject>();
        }

        /// <summary>
        /// Returns the posIndex of the first existing cell whose answer equals num, or -999 when
        /// none matches; GetAns throws if a cell checked before a match has a null answer.
        /// </summary>
        public int PosIndexOfNumber(int num)
        {
            foreach (CellView cv in listOfExistCells)
            {
                if (cv.GetAns() == num)
                {
                    return cv.attr.posIndex;
                }
            }

            return -999;
        }

        /// <summary>
        /// Same search as PosIndexOfNumber, but returns the cell itself, or null when none matches.
        /// </summary>
        public CellView AnswerCell(int num)
        {
            foreach (CellView cv in listOfExistCells)
            {
                if (cv.GetAns() == num)
                {
                    return cv;
                }
            }

            return null;
        }

        public void CreateAllCells(List<CellAttr> listOfAttr)
        {
            for (int i = 0; i < listOfAttr.Count; i++)
            {
                // Each attr's y picks the row, so y must be below the number of created rows;
                // inactive cells are still created and kept in CellLayout but hidden, and only
                // active ones are added to listOfEmptyCells.
                CellView cv = Instantiate(cellsPrefab, listOfRows[listOfAttr[i].y].transform);

                if (!listOfAttr[i].isActive)
                {
                    cv.DisableObject();
                }
                else
                {
                    listOfEmptyCells.Add(cv);
                }

                cv.InitCell(listOfAttr[i]);
                cv.onCellClicked.RemoveAllListeners();
                cv.onCellClicked.AddListener(CellClicked);

                CellLayout[listOfAttr[i].y].Add(cv);

                
            }
        }

        /// <summary>
        /// Cells are destroyed from each of the three lists that hold them, and then all three
        /// lists are replaced with empty ones.
        /// </summary>
        public void ResetCells()
        {
            if(CellLayout != null)
            {
                foreach (List<CellView> List in CellLayout)
                {
                    foreach(CellView cv in List)
                    {
                        Destroy(cv.gameObject);
                    }
                }
            }

            if (listOfExistCells != null)
            {
                foreach (CellView cv in listOfExistCells)
                {
                    Destroy(cv.gameObject);
                }
            }

            if (listOfEmptyCells != null)
            {
                foreach (CellView cv in listOfEmptyCells)
                {
                    Destroy(cv.gameObject);
                }
            }
            
            listOfExistCells = new List<CellView>();
            listOfEmptyCells = new List<CellView>();
            CellLayout = new List<List<CellView>>();
        }

        public void CreateCells(int startingId, int rowNo, int amtOfCell)
        {
            for (int i = 0; i < amtOfCell; i++)
            {
                CellView cv = Instantiate(cellsPrefab, listOfRows[rowNo].transform);

                // Random.Range with int arguments excludes the upper bound, so the result is 0 or
                // 1, picking one of the two colours set in Init.
                cv.InitCellDetail(cellColors[UnityEngine.Random.Range(0, 2)], startingId + i, i, rowNo);
 
                cv.onCellClicked.RemoveAllListeners();
                cv.onCellClicked.AddListener(CellClicked);
                CellLayout[rowNo].Add(cv);

                listOfExistCells.Add(cv);
            }
        }

        /// <summary>
        /// x indexes the row in CellLayout and y the cell within that row, the reverse of CellAttr,
        /// where y is the row.
        /// </summary>
        public void RemoveTutorialCell(int x, int y)
        {
            CellView tutorialCell = CellLayout[x][y];
            tutorialCell.DisableObject();
            listOfEmptyCells.Remove(tutorialCell);
        }

        public void CellClicked(CellView cv, PointerEventData data)
        {
            onCellClicked.Invoke(cv, data);
        }

        public void Init()
        {
			// Colours are parsed from hex strings; if a parse fails, that slot keeps the default
			// Color, whose channels are all zero.
			cellColors = new Color[2];

            ResetCells();
            ResetRows();

			Color color;

			if(ColorUtility.TryParseHtmlString("#D67C13", out color))
			{
				cellColors[0] = color;
			}

			if (ColorUtility.TryParseHtmlString("#C9631A", out color))
			{
				cellColors[1] = color;
			}


        }

        void OnDestroy()
        {
            if (onCellClicked != null)
            {
                onCellClicked.RemoveAllListeners();
            }
        }
    }
}
