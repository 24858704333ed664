/*
 * Plain data holders: BlockQuestion describes one draggable piece by group index, type, color
 * index and block layout, and the two color classes hold a color pair as Color values or as
 * strings.
 */
using System;
using UnityEngine;

namespace v001_pairing
{
    [Serializable]
    public class BlockQuestion
    {
        public int blockGroupIndex;
        public int type;
        public int colorIndex;
        public BlockGroupGenData blockGroupGenData;
        public BlockData[] blockDatas;
    }

    public class BlocksColor
    {
        public Color colorSetA;
        public Color colorSetB;
    }

    public class BlocksColorCode
    {
        public string colorSetA;
        public string colorSetB;
    }
}
