/*
 * A serializable description of one board: its ids, arrow direction, bomb flag and expected player
 * action.
 */
using System;
using UnityEngine;

namespace f009_darumaotoshi
{
    [Serializable]
    public class BoardAttr
    {
        public int boardId;
        public int boardColorId;
        public int rhombusColorId;
        public ArrowDirection direction;
        public bool isBomb;
        public CorrectAction correctAction;

        public BoardAttr()
        {
            // Color ids start at -1 so an unset id is distinct from color 0; correctAction keeps
            // its default zero enum value.
            this.boardColorId = -1;
            this.rhombusColorId = -1;
            this.direction = ArrowDirection.none;
            this.isBomb = false;
        }
    }
}
