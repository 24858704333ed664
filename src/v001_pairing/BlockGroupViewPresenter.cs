/*
 * Builds and runs the panel of unplaced pieces. It creates the panel and one group view per piece
 * type, assembles each draggable piece from part prefabs, and passes pointer and drag events from
 * the pieces to handlers supplied by the caller. SetupUnfilledPanel must run before SetupBlock and
 * SetUpResetButton, since both use the panel and its grid. blockGroupViews links each piece to the
 * group view whose type matches the piece's question type. AddBlockGroup, RemoveBlockGroup and
 * HasBlockGroup look that view up on every call. Clear destroys the panel and drops the view list,
 * so SetActive and the lookups need a fresh setup afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace v001_pairing
{
    public class BlockGroupViewPresenter : GameViewPresenterBase
    {
        /// <summary>
        /// Caller handlers stored by AssignEvents; any of them may be null, and the private
        /// forwarders at the end of the class skip a null one.
        /// </summary>
        private Action<BlockDragView, PointerEventData> onBeginDrag;
        private Action<BlockDragView, PointerEventData> onDrag;
        private Action<BlockDragView, PointerEventData> onEndDrag;
        private Action<BlockDragView, PointerEventData> onPointerUp;
        private Action<BlockDragView, PointerEventData> onPointerDown;
        /// <summary>
        /// The hat, face, body, bird and wing arrays are indexed by BlockData.imageIndex, while
        /// both beak types share the single blockBeakPrefab and ignore the index.
        /// </summary>
        public GameObject blockBeakPrefab;
        public GameObject[] blockBirdPrefab;
        public GameObject[] blockBodyPrefab;
        public GameObject[] blockFacesPrefab;
        public GameObject[] blockHatPrefab;
        public GameObject[] blockWingsPrefab;
        public GameObject dragPrefab;
        public GameObject emtryGridPrefab;
        public GameObject blockGroupPrefab;
        public UnfilledBlocksPanelView unfilledBlocksPanel;
        public RectTransform unfilledBlocksPanelParent;
        public RectTransform unfilledBlocksPanelRectTransform;
        public GameObject unfilledBlocksPanelPrefab;
        public GridLayoutGroup blockGroupGrid;
        /// <summary>
        /// One view per piece type, in the order of the key list given to SetupBlock; searched
        /// linearly by type.
        /// </summary>
        private List<BlockGroupView> blockGroupViews;
        public int index = -1;
        /// <summary>
        /// Only stores the handlers. The forwarders read these fields when an event fires, so this
        /// can run before or after SetupBlock.
        /// </summary>
        public void AssignEvents(Action<BlockDragView, PointerEventData> onPointerUp, Action<BlockDragView, PointerEventData> onPointerDown, Action<BlockDragView, PointerEventData> onBeginDrag, Action<BlockDragView, PointerEventData> onDrag, Action<BlockDragView, PointerEventData> onEndDrag)
        {
            this.onPointerUp = onPointerUp;
            this.onPointerDown = onPointerDown;
            this.onBeginDrag = onBeginDrag;
            this.onDrag = onDrag;
            this.onEndDrag = onEndDrag;
        }

        /// <summary>
        /// Instantiates the panel under unfilledBlocksPanelParent, keeping its local layout by
        /// passing false to SetParent, and calls PauseOut on it. It then takes the panel's grid and
        /// switches it to a fixed column count so SetupBlock can choose the number of columns.
        /// </summary>
        public void SetupUnfilledPanel()
        {
            GameObject boardPanel = GameObject.Instantiate(unfilledBlocksPanelPrefab);
            boardPanel.transform.SetParent(unfilledBlocksPanelParent, false);
            unfilledBlocksPanel = boardPanel.GetComponent<UnfilledBlocksPanelView>();
            unfilledBlocksPanel.PauseOut();
            blockGroupGrid = unfilledBlocksPanel.gridLayout;
            blockGroupGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            unfilledBlocksPanelRectTransform = boardPanel.GetComponent<RectTransform>();
        }

        /// <summary>
        /// With no callback the reset button is hidden; otherwise it is shown and the callback is
        /// registered on the panel. Needs SetupUnfilledPanel first.
        /// </summary>
        public void SetUpResetButton(Action<PointerEventData> onClickReset = null)
        {
            if (onClickReset == null)
            {
                unfilledBlocksPanel.ActiveResetButton(false);
            }
            else
            {
                unfilledBlocksPanel.ActiveResetButton(true);
                unfilledBlocksPanel.RegistEvent(onClickReset);
            }
        }

        /// <summary>
        /// First creates one group view per key and gives it the block layout of the gen data whose
        /// id equals that key, or null if none matches. Then it builds each question's draggable
        /// piece and files it under its type. Group views must exist before the pieces, because
        /// AddBlockGroup finds the target view by type.
        /// </summary>
        public void SetupBlock(List<int> totemCountKeyList, List<BlockQuestion> blockQuestions, BlockGroupGenData[] blockGroupGenDatas, BlocksColor[] blocksColors, float blockSpace, float blockSize)
        {
            blockGroupViews = new List<BlockGroupView>();
            GameObject blockGroupGo;
            for (int i = 0; i < totemCountKeyList.Count; i++)
            {
                blockGroupGo = GameObject.Instantiate(blockGroupPrefab);
                blockGroupGo.transform.SetParent(blockGroupGrid.transform, false);
                BlockGroupView blockGroupView = blockGroupGo.GetComponent<BlockGroupView>();
                blockGroupViews.Add(blockGroupView);
                BlockData[] blockDatas = null;
                // Linear search; the first gen data with a matching id wins.
                for (int j = 0; j < blockGroupGenDatas.Length; j++)
                {
                    if (blockGroupGenDatas[j].id == totemCountKeyList[i])
                    {
                        blockDatas = blockGroupGenDatas[j].blockDatas;
                        break;
                    }
                }

                blockGroupView.Init(blockSpace, blockSize, totemCountKeyList[i], blockDatas);
            }
            GameObject blockImageObj = null;
            for (int i = 0; i < blockQuestions.Count; i++)
            {
                GameObject go = GameObject.Instantiate(dragPrefab);
                BlockDragView blockDragView = go.GetComponent<BlockDragView>();
                BlockData[] blockDatas = blockQuestions[i].blockDatas;
                List<BlockView> blockViews = new List<BlockView>();
                Canvas birdCanvas = null;
                // Each BlockData becomes one part object, instantiated from the prefab chosen by
                // its image type, initialised with that data and parented under the piece.
                for (int j = 0; j < blockDatas.Length; j++)
                {
                    BlockData blockData = blockDatas[j];
                    if (blockData.blockImageType == BlockImageType.hat)
                    {
                        blockImageObj = GameObject.Instantiate(blockHatPrefab[blockData.imageIndex]);
                    }
                    else if(blockData.blockImageType == BlockImageType.face)
                    {
                        blockImageObj = GameObject.Instantiate(blockFacesPrefab[blockData.imageIndex]);
                    }
                    else if (blockData.blockImageType == BlockImageType.body)
                    {
                        blockImageObj = GameObject.Instantiate(blockBodyPrefab[blockData.imageIndex]);
                    }
                    else if (blockData.blockImageType == BlockImageType.leftBeak)
                    {
                        blockImageObj = GameObject.Instantiate(blockBeakPrefab);
                    }
                    else if (blockData.blockImageType == BlockImageType.rightBeak)
                    {
                        blockImageObj = GameObject.Instantiate(blockBeakPrefab);
                    }
                    else if (blockData.blockImageType == BlockImageType.leftBird)
                    {
                        blockImageObj = GameObject.Instantiate(blockBirdPrefab[blockData.imageIndex]);
                    }
                    else if (blockData.blockImageType == BlockImageType.rightBird)
                    {
                        blockImageObj = GameObject.Instantiate(blockBirdPrefab[blockData.imageIndex]);
                    }
                    else if (blockData.blockImageType == BlockImageType.leftWing)
                    {
                        blockImageObj = GameObject.Instantiate(blockWingsPrefab[blockData.imageIndex]);
                    }
                    else if (blockData.blockImageType == BlockImageType.rightWing)
                    {
                        blockImageObj = GameObject.Instantiate(blockWingsPrefab[blockData.imageIndex]);
                    }
                    if(blockImageObj != null)
                    {
                        // A bird part's child Canvas is kept so it can be handed to the drag view
                        // after Init.
                        if (blockData.blockImageType == BlockImageType.leftBird || blockData.blockImageType == BlockImageType.rightBird)
                        {
                            birdCanvas = blockImageObj.GetComponentInChildren<Canvas>();
                        }
                        blockImageObj.transform.SetParent(go.transform, false);
                        BlockView blockView = blockImageObj.GetComponent<BlockView>();
                        blockView.Init(blockData);
                        blockViews.Add(blockView);
                    }
                }
                // The presenter's own forwarders are passed rather than the caller's handlers, so
                // handlers assigned later still take effect.
                blockDragView.Init(blockQuestions[i], blockViews, OnPointerUp, OnPointerDown, OnBeginDrag, OnDrag, OnEngDrag);
                if(birdCanvas != null)
                {
                    blockDragView.birdCanvas = birdCanvas;
                }
                blockDragView.SetSize(blockSize, blockSpace);
                // The question's colorIndex must be a valid index into blocksColors.
                blockDragView.SetColor(blocksColors[blockQuestions[i].colorIndex]);
                AddBlockGroup(blockDragView);
            }

            RectTransform blockGroupRect = blockGroupGrid.GetComponent<RectTransform>();
            // Up to 8 types use 2 columns; more use 3.
            if (totemCountKeyList.Count <= 8)
            {
                blockGroupGrid.constraintCount = 2;
            }
            else
            {
                blockGroupGrid.constraintCount = 3;
            }


            // Cell width splits the grid width evenly across the columns. Cell height divides
            // three quarters of the grid height by the row count taken as a fraction. With 6 types
            // that is 2 columns and height×0.75/3; with 10 types it is 3 columns and
            // height×0.75/3.33.
            Vector2 size = new Vector2(blockGroupRect.rect.xMax - blockGroupRect.rect.xMin, blockGroupRect.rect.yMax - blockGroupRect.rect.yMin);
            blockGroupGrid.cellSize = new Vector2(size.x / blockGroupGrid.constraintCount, (size.y * 0.75f) / (totemCountKeyList.Count / (float)blockGroupGrid.constraintCount));
        }

        /// <summary>
        /// Returns the first view whose type equals id, or null when none does.
        /// </summary>
        private BlockGroupView GetBlockGroupViewById(int id)
        {
            for (int i = 0; i < blockGroupViews.Count; i++)
            {
                if (blockGroupViews[i].type == id)
                {
                    return blockGroupViews[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Turns on or off the GraphicRaycaster of each piece of the given type, which in Unity UI
        /// decides whether that piece receives pointer events. An unknown type, or a view with no
        /// piece list, changes nothing.
        /// </summary>
        public void ActiveAllBlockGroupViewBlock(int type, bool isActive)
        {
            BlockGroupView view = GetBlockGroupViewById(type);
            if(view != null && view.blockDragViews != null)
            {
                for (int i = 0; i < view.blockDragViews.Count; i++)
                {
                    view.blockDragViews[i].GetComponent<GraphicRaycaster>().enabled = isActive;
                }
            }
        }

        /// <summary>
        /// Routes the piece to the view of its question type. That type must match a view created
        /// by SetupBlock, since the lookup result is dereferenced directly.
        /// </summary>
        public void AddBlockGroup(BlockDragView blockDragView)
        {
            BlockGroupView view = GetBlockGroupViewById(blockDragView.blockQuestion.type);
            view.AddBlockGroup(blockDragView);
        }

        public void RemoveBlockGroup(BlockDragView blockDragView)
        {
            // Same type lookup and precondition as AddBlockGroup.
            BlockGroupView view = GetBlockGroupViewById(blockDragView.blockQuestion.type);
            view.RemoveBlockGroup(blockDragView);
        }

        public bool HasBlockGroup(BlockDragView blockDragView)
        {
            // Same type lookup and precondition as AddBlockGroup.
            BlockGroupView view = GetBlockGroupViewById(blockDragView.blockQuestion.type);
            return view.HasBlockGroup(blockDragView);
        }

        public void QuestionEnd()
        {
            // Calls Pause on the panel when a question ends.
            unfilledBlocksPanel.Pause();
        }

        /// <summary>
        /// Each part is skipped when already null, so a repeated call does nothing more. Afterwards
        /// SetupUnfilledPanel and SetupBlock must run again before the other members are used.
        /// </summary>
        public void Clear()
        {
            if (unfilledBlocksPanel != null)
            {
                Destroy(unfilledBlocksPanel.gameObject);
                unfilledBlocksPanel = null;
            }
            if (blockGroupViews != null)
            {
                for (int i = 0; i < blockGroupViews.Count; i++)
                {
                    Destroy(blockGroupViews[i]);
                }
                blockGroupViews = null;
            }
        }
        /// <summary>
        /// Shows or hides the panel and every group view; needs both set up, so it cannot follow
        /// Clear directly.
        /// </summary>
        public void SetActive(bool isActive)
        {
            unfilledBlocksPanel.gameObject.SetActive(isActive);
            for (int i = 0; i < blockGroupViews.Count; i++)
            {
                blockGroupViews[i].gameObject.SetActive(isActive);
            }

        }
        /// <summary>
        /// Forwarders handed to each BlockDragView; each calls the matching caller handler only if
        /// one was assigned.
        /// </summary>
        private void OnPointerDown(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (onPointerDown != null)
            {
                onPointerDown(blockDragView, pointerEventData);
            }
        }

        private void OnPointerUp(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (onPointerUp != null)
            {
                onPointerUp(blockDragView, pointerEventData);
            }
        }

        private void OnBeginDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (onBeginDrag != null)
            {
                onBeginDrag(blockDragView, pointerEventData);
            }
        }

        private void OnDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (onDrag != null)
            {
                onDrag(blockDragView, pointerEventData);
            }
        }

        private void OnEngDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (onEndDrag != null)
            {
                onEndDrag(blockDragView, pointerEventData);
            }
        }
    }
}
