/*
 * Groups picture attributes with a board id; the list starts empty, never null.
 */
using System;
using System.Collections.Generic;

namespace f009_darumaotoshi
{
    [Serializable]
    public class PictureSets
    {
        public List<PictureAttr> pics;
        public int boardId;

        public PictureSets()
        {
            pics = new List<PictureAttr>();
        }
    }
}
