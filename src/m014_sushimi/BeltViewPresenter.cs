using System.Collections.Generic;
using UnityEngine;

namespace m014_sushimi
{
    /// <summary>
    /// Picks which belts already built into the prefab take part in a lesson. Index 0 is the single
    /// belt, and indices 1 and 2 are the pair.
    /// </summary>
    public class BeltViewPresenter : GameViewPresenterBase
    {
        #region variables
        // im setting these belts in prefabs, so no need to instantiate again,
        // just choose which belt to use.

        // 所有的belt, 在工廠裡設定好的, 按照index 排列
        public List<BeltView> listOfBelts;

        [Header("setup by script")]
        public List<BeltView> listOfUsingBelts;
        #endregion

        /// <summary>
        /// amtOfBelts other than 1 or 2 leaves listOfUsingBelts empty. Belt ids are given by their
        /// position in the using list, so in the two-belt case prefab belts 1 and 2 become ids 0
        /// and 1.
        /// </summary>
        public void Init(int amtOfBelts)
        {
            base.Init();

            // list belts that is going to use.
            listOfUsingBelts = new List<BeltView>();

            if (amtOfBelts == 1)
            {
                listOfUsingBelts.Add(listOfBelts[0]);
            }
            else if (amtOfBelts == 2)
            {
                listOfUsingBelts.Add(listOfBelts[1]);
                listOfUsingBelts.Add(listOfBelts[2]);
            }

            // pick the belt depends on startPos and endPos is left or right
            for (int i = 0; i < listOfUsingBelts.Count; i++)
            {
                // The direction is read from the world x positions of the two markers. A belt
                // running right to left gets +600, and left to right gets -600, both with a time
                // of 13.
                if (listOfUsingBelts[i].startPos.transform.position.x > listOfUsingBelts[i].endPos.transform.position.x) // start on right, end on left
                {
                    // arrow heads left
                    listOfUsingBelts[i].CreateBelt(i, 13f, 600f, false);
                }
                else // start on left, end on right
                {
                    // arrow heads right
                    listOfUsingBelts[i].CreateBelt(i, 13f, -600f, true);
                }
            }
        }    
    }
}
