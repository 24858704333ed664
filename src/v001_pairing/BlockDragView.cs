/*
 * A draggable group of block views that passes pointer and drag events to the callbacks given in
 * Init. One pointer owns a drag at a time. Pointer-down or begin-drag claims it by storing that
 * pointer's id and raising the canvas sorting order. Later drag events are passed on only for that
 * id, and pointer-up or end-drag from the same id releases the claim and lowers the order again.
 * Size, colour and flip calls go to every BlockView in the list. The nullable answer position
 * records where the group currently sits as an answer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using ELLEVO;
using DG.Tweening;

namespace v001_pairing
{
    public class BlockDragView : GameViewBase
    {
        public Canvas canvas;
        public Canvas birdCanvas;
        /// <summary>
        /// Null means the group is not placed at an answer position; SetAnsPos and ResetAnsPos
        /// switch between the two states.
        /// </summary>
        public UnityEngine.Vector2? currentAnsPos;
        public BlockQuestion blockQuestion;

        Action<BlockDragView, PointerEventData> onBeginDrag;
        Action<BlockDragView, PointerEventData> onDrag;
        Action<BlockDragView, PointerEventData> onEndDrag;

        Action<BlockDragView, PointerEventData> onPointerUp;
        Action<BlockDragView, PointerEventData> onPointerDown;

        List<BlockView> blockViews;
        private bool isDrag = false;    //To avoid TI running any button click during dragging
        /// <summary>
        /// -10 means no pointer owns the drag; any other value is the pointerId that claimed it.
        /// </summary>
        private int lastBeginDragId = -10;

        /// <summary>
        /// Must run before input arrives. Callbacks left null are skipped, and the blockViews list
        /// is held by reference, so later changes to it by the caller show here.
        /// </summary>
        public void Init(BlockQuestion blockQuestion, List<BlockView> blockViews, Action<BlockDragView, PointerEventData> onPointerUp, Action<BlockDragView, PointerEventData> onPointerDown, Action<BlockDragView, PointerEventData> onBeginDrag, Action<BlockDragView, PointerEventData> onDrag, Action<BlockDragView, PointerEventData> onEndDrag)
        {
            this.blockQuestion = blockQuestion;
            this.onBeginDrag = onBeginDrag;
            this.onDrag = onDrag;
            this.onEndDrag = onEndDrag;
            this.blockViews = blockViews;
            this.onPointerDown = onPointerDown;
            this.onPointerUp = onPointerUp;
        }

        /// <summary>
        /// Does nothing until Init has supplied blockViews.
        /// </summary>
        public void SetSize(float blockSize, float blockSpace)
        {
            if (blockViews != null)
            {
                for (int i = 0; i < blockViews.Count; i++)
                {
                    blockViews[i].SetSize(blockSize, blockSpace);
                }
            }
        }

        public void SetColor(BlocksColor blocksColor)
        {
            if (blockViews != null)
            {
                for (int i = 0; i < blockViews.Count; i++)
                {
                    blockViews[i].SetColor(blocksColor.colorSetA, blocksColor.colorSetB);
                }
            }
        }

        /// <summary>
        /// Moves in world space but keeps the current world z.
        /// </summary>
        public void SetPos(UnityEngine.Vector2 pos)
        {
            UnityEngine.Vector3 posIn3d = new UnityEngine.Vector3(pos.x, pos.y, transform.position.z);
            this.transform.position = posIn3d;
        }

        /// <summary>
        /// Assigning a Vector2 to localPosition sets local z to 0, which discards any depth set by
        /// SetZPosition.
        /// </summary>
        public void SetLocalPos(UnityEngine.Vector2 pos)
        {
            this.transform.localPosition = pos;
        }

        public void SetZPosition(float z)
        {
            UnityEngine.Vector3 thePos = this.transform.localPosition;
            thePos.z = z;
            this.transform.localPosition = thePos;
        }

        public float GetZPosition()
        {
            return this.transform.localPosition.z;
        }

        public void SetAnsPos(UnityEngine.Vector2 pos)
        {
            currentAnsPos = pos;
        }
        public void ResetAnsPos()
        {
            currentAnsPos = null;
        }

        /// <summary>
        /// Pointer-down and begin-drag both try to claim the drag, and whichever arrives first
        /// wins. The other then finds isDrag set and does nothing, so only one of onPointerDown or
        /// onBeginDrag fires per gesture. Sorting orders 3 and 4 lift this block and its bird
        /// canvas above groups left at 1 and 2.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            base.OnPointerDownDelegate(data);

            if (!isDrag)
            {
                if (lastBeginDragId == -10)
                {
                    canvas.sortingOrder = 3;
                    if (birdCanvas != null) birdCanvas.sortingOrder = 4;
                    lastBeginDragId = data.pointerId;

                    isDrag = true;

                    if (onPointerDown != null) onPointerDown(this, data);
                }
            }
        }

        protected override void OnBeginDragDelegate(PointerEventData data)
        {
            base.OnBeginDragDelegate(data);

            if (!isDrag)
            {
                if (lastBeginDragId == -10)
                {
                    canvas.sortingOrder = 3;
                    if (birdCanvas != null) birdCanvas.sortingOrder = 4;
                    lastBeginDragId = data.pointerId;

                    isDrag = true;

                    if (onBeginDrag != null) onBeginDrag(this, data);
                }
            }
        }

        /// <summary>
        /// Release mirrors the claim: only the owning pointer can end the drag. Whichever of
        /// end-drag or pointer-up comes first resets the -10 marker and the sorting orders, and the
        /// other then has no effect.
        /// </summary>
        protected override void OnEndDragDelegate(PointerEventData data)
        {
            base.OnEndDragDelegate(data);

            if (isDrag)
            {
                if (lastBeginDragId == data.pointerId)
                {
                    lastBeginDragId = -10;
                    canvas.sortingOrder = 1;
                    if (birdCanvas != null) birdCanvas.sortingOrder = 2;

                    isDrag = false;

                    if (onEndDrag != null) onEndDrag(this, data);
                }
            }
        }

        protected override void OnPointerUpDelegate(PointerEventData data)
        {
            base.OnPointerUpDelegate(data);

            if (isDrag)
            {
                if (lastBeginDragId == data.pointerId)
                {
                    lastBeginDragId = -10;
                    canvas.sortingOrder = 1;
                    if (birdCanvas != null) birdCanvas.sortingOrder = 2;

                    isDrag = false;

                    if (onPointerUp != null) onPointerUp(this, data);
                }
            }
        }

        /// <summary>
        /// Drag events from any other pointer, or arriving before a claim, are dropped.
        /// </summary>
        protected override void OnPointerDragDelegate(PointerEventData data)
        {
            base.OnPointerDragDelegate(data);

            if (isDrag)
            {
                if (lastBeginDragId == data.pointerId)
                {
                    if (onDrag != null) onDrag(this, data);
                }
            }
        }

        public void BlockFlip()
        {
            for (int i = 0; i < blockViews.Count; i++)
            {
                blockViews[i].BlockFlip();
            }
        }
    }
}
