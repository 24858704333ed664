/*
 * Toggles the hint visuals, which are two finger pointers and a border, by setting each one's
 * GameObject active or inactive.
 */
using UnityEngine;

namespace v001_pairing
{
    public class HintView : MonoBehaviour
    {
        public GameObject finger1;
        public GameObject finger2;
        /// <summary>
        /// Toggled through SetActiveBoarder; HintViewPresenter reaches it through SetActiveBoard.
        /// </summary>
        public GameObject boarder;

        public void SetActiveFinger1(bool isActive)
        {
            finger1.SetActive(isActive);
        }

        public void SetActiveFinger2(bool isActive)
        {
            finger2.SetActive(isActive);
        }

        public void SetActiveBoarder(bool isActive)
        {
            boarder.SetActive(isActive);
        }
    }
}
