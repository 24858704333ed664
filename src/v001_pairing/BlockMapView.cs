/*
 * Fires the board_on and board_off triggers on a board cell's Animator to flip the cell in and
 * out.
 */
using UnityEngine;

namespace v001_pairing
{
    public class BlockMapView : MonoBehaviour
    {
        public Animator animator;

        public void BoardFilpOn()
        {
            animator.SetTrigger("board_on");
        }

        public void BoardFlipOff()
        {
            animator.SetTrigger("board_off");
        }
    }
}
