using UnityEngine;
using UnityEngine.UI;


namespace m014_sushimi
{
    public class BeltView : GameViewBase
    {
        public RectTransform startPos;
        public RectTransform endPos;
        public GameObject parentForSushi;

        [Header("setup by script")]
        public int beltId;
        public float time;
        public float displacement; // the displacement between start and end pos
        public bool reverseBelt; // false = arrow heads left; true = arrow heads right

        public bool beltActive;


        /// <summary>
        /// Called by BeltViewPresenter. _displacement is negative when the belt runs left to right,
        /// and _reverseBelt follows the same rule.
        /// </summary>
        public void CreateBelt(int _id, float _time, float _displacement, bool _reverseBelt)
        {
            // basic setup
            beltActive = true;
            this.beltId = _id;
            this.time = _time;
            this.displacement = _displacement;
            reverseBelt = _reverseBelt;
        }

        private void Update()
        {

        }
    }
}
