/*
 * Forwards hint visibility calls to the assigned HintView, and adds Clear to hide every part of it
 * at once.
 */
using UnityEngine;

namespace v001_pairing
{
    public class HintViewPresenter : MonoBehaviour
    {
        public HintView hintView;

        public void SetActiveFinger1(bool isActive)
        {
            hintView.SetActiveFinger1(isActive);
        }

        public void SetActiveFinger2(bool isActive)
        {
            hintView.SetActiveFinger2(isActive);
        }

        public void SetActiveBoard(bool isActive)
        {
            hintView.SetActiveBoarder(isActive);
        }

        public void Clear()
        {
            // Hides the border and both fingers. The order of these calls does not affect the
            // result.
            SetActiveBoard(false);
            SetActiveFinger1(false);
            SetActiveFinger2(false);
        }
    }
}
