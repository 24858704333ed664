/*
 * FloorAttr holds a floor's number, window type and color id as ints. FloorAttrRecord copies the
 * first two into nullable fields and keeps the color as a string, and its empty constructor leaves
 * all three null.
 */
using UnityEngine;

namespace f003_pietmondrianmansion
{
    public class FloorAttr
    {
        public int floorNum;
        public int windowType;
        public int floorColorId;

        public FloorAttr(int _floor, int _window, int _floorColor)
        {
            floorNum = _floor;
            windowType = _window;
            floorColorId = _floorColor;
        }
    }

    public class FloorAttrRecord
    {
        public int? floor_index;
        public int? window_index;
        public string floor_color;

        public FloorAttrRecord(FloorAttr _attr, string color)
        {
            floor_index = _attr.floorNum;
            window_index = _attr.windowType;
            floor_color = color;
        }

        public FloorAttrRecord()
        {
            floor_color = null;
            floor_index = null;
        }
    }
}
