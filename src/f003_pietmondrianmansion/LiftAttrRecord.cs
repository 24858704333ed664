/*
 * Holds a lift's light state, character and color, all starting null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace f003_pietmondrianmansion
{
    public class LiftAttrRecord
    {
        public bool? is_light_on;
        public string lift_char;
        public string lift_color;

        public LiftAttrRecord()
        {
            is_light_on = null;
        }
    }
}
