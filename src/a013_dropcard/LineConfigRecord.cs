/*
 * Direction and speed of one moving line, saved in a stage record.
 */
using UnityEngine;

namespace a013_dropcard
{
    public class LineConfigRecord
    {
        public int line_index;
        public string direction;
        public float speed;
    }
}
