/*
 * Data types for the insect game. InsectAttr describes one insect's grid cell and look as ids and
 * enums. InsectAttrRecord converts it into record form: shape name, rotation sign, direction
 * angle. LevelFactorRecord holds level factors, and OnInsectClickedEvent carries a clicked
 * InsectView with a Vector3.
 */
using System;
using UnityEngine;
using ELLEVO;

namespace a009_insect
{
    #region 表現數據
    [Serializable]
    public class InsectAttr
    {
        public int x;
        public int y;

        public int colorId;
        public int patternId;
        public int shapeId;
        public Direction directionId;
        public Rotation rotationId;

        /// <summary>
        /// Must be set before building an InsectAttrRecord; casting a null int? to int throws.
        /// </summary>
        public int? insectIndex = null;

        public InsectAttr() { }

        public InsectAttr(int _colorId, int _patternId, int _shapeId, Direction _directionId, Rotation _rotationId)
        {
            this.colorId = _colorId;
            this.patternId = _patternId;
            this.shapeId = _shapeId;
            this.directionId = _directionId;
            this.rotationId = _rotationId;
        }
    }
    #endregion

    #region 紀錄數據

    public class InsectAttrRecord
    {
        public int insect_index;
        public int color_index;        
        public int pattern_index;
        public int rotation;

        /// <summary>
        /// Qualified to keep it apart from UnityEngine.Vector2.
        /// </summary>
        public ELLEVO.Vector2 pos_index;
        public string shape;
        public float direction;        

        public InsectAttrRecord() { }

        public InsectAttrRecord(InsectAttr attr)
        {
            insect_index = (int)attr.insectIndex;
            pos_index = new ELLEVO.Vector2(attr.x, attr.y);

            pattern_index = attr.patternId;

            // Stores the Shape member name; an id with no matching member becomes its number as
            // text.
            shape = ((Shape)attr.shapeId).ToString();

            // Anticlockwise gives -1, clockwise 1, none 0; any other value keeps the default 0.
            if (attr.rotationId == Rotation.anticlockwise)
            {
                rotation = -1;
            }
            else if (attr.rotationId == Rotation.clockwise)
            {
                rotation = 1;
            }
            else if (attr.rotationId == Rotation.none)
            {
                rotation = 0;
            }

            color_index = attr.colorId;     

            // Angles in degrees: north 0, east -90, west 90, south 180.
            if (attr.directionId == Direction.north)
            {
                direction = 0;
            }
            else if (attr.directionId == Direction.east)
            {
                direction = -90;
            }
            else if (attr.directionId == Direction.west)
            {
                direction = 90;
            }
            else if (attr.directionId == Direction.south)
            {
                direction = 180;
            }
            
        }
    }

    public class LevelFactorRecord
    {
        public float color_factor;
        public float pattern_factor;
        public float shape_factor;
        public float direction_factor;
        public float insect_num;

        public LevelFactorRecord() { }
    }
    #endregion

    [Serializable]
    public class OnInsectClickedEvent : UnityEngine.Events.UnityEvent<InsectView, UnityEngine.Vector3> { }
}
