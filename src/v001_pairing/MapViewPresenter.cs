/*
 * Builds and tears down the puzzle board. Init turns a grid of 0 and 1 values into empty cells or
 * board-block cells under rtMapGrid, where a GridLayoutGroup lays them out, and keeps each cell in
 * map for AddHint. Dragged pieces live under dragParent, so Clear, SetActive and the
 * end-of-question flip also act on its children. Clear releases every cell and sets map to null,
 * so AddHint needs a fresh Init afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class MapViewPresenter : GameViewPresenterBase
    {
        public GameObject goMapGrid;
        public RectTransform rtMapGrid;
        public RectTransform dragParent;
        public GameObject emptyPrefab;
        public GameObject blockPrefab;
        public AudioClip blockPlaceSFX;

        public GridLayoutGroup gridLayoutGroup;

        List<BlockMapView> blocks = new List<BlockMapView>();
        List<GameObject> blocksEmpty = new List<GameObject>();

        /// <summary>
        /// Cell objects indexed as [row, column], matching mapData.
        /// </summary>
        GameObject[,] map;

        public void Init(int[,] mapData, int space, int size)
        {
            GameObject go = null;

            // Both loops run up to the row count, so mapData is read as a square grid.
            int n = mapData.GetLength(0);
            map = new GameObject[mapData.GetLength(0), mapData.GetLength(1)];

            for (int row = 0; row < n; row++)
            {
                for (int column = 0; column < n; column++)
                {
                    if (mapData[row, column] == 0)
                    {
                        go = Instantiate(emptyPrefab);
                        blocksEmpty.Add(go);
                    }
                    else if (mapData[row, column] == 1)
                    {
                        go = Instantiate(blockPrefab);
                        BlockMapView blockMapView = go.GetComponent<BlockMapView>();
                        blocks.Add(blockMapView);

                        blockMapView.BoardFilpOn();
                    }

                    // Cells are parented in row-major order, and that sibling order is the order
                    // in which the GridLayoutGroup places them.
                    go.transform.SetParent(rtMapGrid, false);

                    map[row, column] = go;
                }
            }

            gridLayoutGroup.spacing = new Vector2(space, space);
            gridLayoutGroup.cellSize = new Vector2(size, size);
        }

        public void Clear()
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                Destroy(blocks[i].gameObject);
            }
            blocks.Clear();

            for (int i = 0; i < blocksEmpty.Count; i++)
            {
                Destroy(blocksEmpty[i]);
            }

            blocksEmpty.Clear();

            map = null;

            // Pieces under dragParent are destroyed together with the board cells.
            foreach (Transform item in dragParent)
            {
                Destroy(item.gameObject);
            }
        }



        public void SetActive(bool isActive)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                blocks[i].gameObject.SetActive(isActive);
            }

            for (int i = 0; i < blocksEmpty.Count; i++)
            {
                blocksEmpty[i].gameObject.SetActive(isActive);
            }

            foreach (Transform item in dragParent)
            {
                item.gameObject.SetActive(isActive);
            }
        }


        public void AddHint(Vector2 pos, Color color)
        {
            // pos.x selects the row and pos.y the column, and the cell's Image is recoloured; for
            // example, (2,3) tints map[2,3].
            map[(int)pos.x, (int)pos.y].GetComponent<Image>().color = color;
        }

        public void QuestionEnd()
        {
            BoardFlipOff();
        }

        private void BoardFlipOff()
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                blocks[i].BoardFlipOff();
            }

            // Every child of dragParent needs a BlockDragView component, because the result of
            // GetComponent is used here without a check.
            foreach (Transform item in dragParent)
            {
                item.GetComponent<BlockDragView>().BlockFlip();
            }
        }
    }
}
