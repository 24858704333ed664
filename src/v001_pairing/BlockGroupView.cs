/*
 * Shows one slot of the unfilled-blocks panel. Init draws an outline from block-line prefabs, and
 * AddBlockGroup and RemoveBlockGroup treat blockDragViews as a stack of dragged pieces parked in
 * this slot. Only the most recently added piece stays visible, and the outline is hidden while any
 * piece is present. The label shows the stack size in parentheses. Init must run before the
 * outline can be toggled.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

namespace v001_pairing
{
    public class BlockGroupView : MonoBehaviour
    {

        public GameObject blockLinePrefab;
        public RectTransform rectTransform;
        public Text txtRemainNumber;

        public int type;
        /// <summary>
        /// Outline objects created by Init; this stays null until then, which ActiveBlockLine
        /// checks before toggling them.
        /// </summary>
        List<GameObject> goBlockLine;

        public List<BlockDragView> blockDragViews;

        private void Awake()
        {
            blockDragViews = new List<BlockDragView>();
            // Replaces any inspector-assigned rectTransform with this object's own component.
            rectTransform = GetComponent<RectTransform>();
        }

        public void Init(float blockSpace, float blockSize, int index, BlockData[] blockDatas)
        {
            goBlockLine = new List<GameObject>();
            GameObject go;
            for (int i = 0; i < blockDatas.Length; i++)
            {
                go = Instantiate(blockLinePrefab);
                go.transform.SetParent(rectTransform, false);
                // Each outline piece sits at its grid cell times the pitch: with blockSize 80 and
                // blockSpace 10, position (1,0) lands at (90,0) and the scale becomes 0.8.
                go.transform.localPosition = blockDatas[i].position * (blockSize + blockSpace);
                go.transform.localScale = Vector2.one * blockSize / 100;
                goBlockLine.Add(go);
            }

            // Same factor that BlockView uses for image size. With blockSize 80 and fontSize 20,
            // the label sits at y = -57.85 - 10 = -67.85, just below the scaled image.
            blockSize *= 1.4463277f;
            txtRemainNumber.transform.localPosition = new Vector2(0, -blockSize / 2 - txtRemainNumber.fontSize / 2f);
            type = index;
        }

        public void AddBlockLine(RectTransform[] rectTransform)
        {
            for (int i = 0; i < rectTransform.Length; i++)
            {
                // The parameter shadows the field, so this.rectTransform refers to the field and
                // each given transform is reparented under this slot.
                rectTransform[i].SetParent(this.rectTransform, false);
            }
        }

        public void AddBlockGroup(BlockDragView blockDragView)
        {
            blockDragView.transform.SetParent(transform, false);
            blockDragView.SetLocalPos(Vector2.zero);
            blockDragView.SetZPosition(0);

            // If the stack already has pieces, the visible ones are hidden so that only the new
            // piece shows. If this is the first piece, the outline is hidden instead.
            if (blockDragViews.Count > 0)
            {
                for (int i = 0; i < blockDragViews.Count; i++)
                {
                    if (blockDragViews[i].gameObject.activeSelf)
                    {
                        blockDragViews[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ActiveBlockLine(false);
            }

            blockDragViews.Add(blockDragView);
            SetRemainNumber(blockDragViews.Count);
        }

        public void RemoveBlockGroup(BlockDragView blockDragView)
        {
            blockDragViews.Remove(blockDragView);
            SetRemainNumber(blockDragViews.Count);

            // The new top of the stack is shown again. Removing a view that is not in the list
            // leaves the count unchanged but still reveals the top piece.
            if (blockDragViews.Count > 0)
            {
                blockDragViews[blockDragViews.Count - 1].gameObject.SetActive(true);
            }
            else
            {
                ActiveBlockLine(true);
            }
        }

        public bool HasBlockGroup(BlockDragView blockDragView)
        {
            for (int i = 0; i < blockDragViews.Count; i++)
            {
                if (blockDragViews[i] == blockDragView)
                    return true;
            }
            return false;
        }


        private void ActiveBlockLine(bool isActive)
        {
            if (goBlockLine != null)
            {
                for (int i = 0; i < goBlockLine.Count; i++)
                {
                    goBlockLine[i].SetActive(isActive);
                }
            }
        }

        public void SetRemainNumber(int remainNumber)
        {
            // A count of 3 is displayed as (3).
            txtRemainNumber.text = "(" + remainNumber + ")";
        }
    }
}
