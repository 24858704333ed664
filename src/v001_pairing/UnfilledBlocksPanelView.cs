/*
 * Panel that holds the BlockGroupView slots. It drives the pause and pauseout animator triggers,
 * shows or hides the reset button, and passes the reset callback on to its ResetView.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class UnfilledBlocksPanelView : MonoBehaviour
    {

        public Animator animator;
        public GridLayoutGroup gridLayout;
        public List<BlockGroupView> blockGroupViews;
        public Button btnReset;
        public GameObject goResetButton;

        public ResetView resetView;

        public void RegistEvent(System.Action<PointerEventData> onClickReset)
        {
            // Replaces any callback that ResetView held before.
            resetView.RegistEvent(onClickReset);
        }

        public void PauseOut()
        {
            animator.SetTrigger("pauseout");
        }


        public void Pause()
        {
            animator.SetTrigger("pause");
        }

        public void ActiveResetButton(bool isActive)
        {
            // Toggles goResetButton, not btnReset.
            goResetButton.SetActive(isActive);
        }
    }
}
